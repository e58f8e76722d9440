namespace Valsadex.Domain.Models;

/// <summary>
/// A postal code with its municipality.
/// </summary>
public class PostNumber : Entity
{
    public string KommuneNavn { get; set; } = null!;
    public string KommuneNummer { get; set; } = null!;
}
