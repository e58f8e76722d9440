namespace Valsadex.Domain.Models;

/// <summary>
/// A user's membership of a company, with its rights.
/// </summary>
public class CompanyUser : Entity
{
    public string CompanyId { get; set; } = null!;
    public string UserId { get; set; } = null!;
    public bool IsCompanyAdmin { get; set; }
    public bool IsPickupUser { get; set; }
}
