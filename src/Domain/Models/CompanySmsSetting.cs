namespace Valsadex.Domain.Models;

/// <summary>
/// The SMS setting of a company.
/// </summary>
public class CompanySmsSetting : Entity
{
    public string CompanyId { get; set; } = null!;
}
