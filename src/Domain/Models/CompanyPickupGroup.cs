namespace Valsadex.Domain.Models;

/// <summary>
/// Links a company to a pickup group.
/// </summary>
public class CompanyPickupGroup : Entity
{
    public string CompanyId { get; set; } = null!;
    public string GroupId { get; set; } = null!;
}
