namespace Valsadex.Domain.Models;

/// <summary>
/// An external application, known by its id and secret key.
/// </summary>
public class ExternalApplication : Entity
{
    public string SecretKey { get; set; } = null!;
}
