namespace Valsadex.Domain.Models;

/// <summary>
/// A company that takes part in pickups.
/// </summary>
public class Company : Entity
{
    public string Name { get; set; } = null!;
}
