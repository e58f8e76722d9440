namespace Valsadex.Domain.Models;

/// <summary>
/// A postal code that a company serves.
/// </summary>
public class CompanyPostNumber : Entity
{
    public string CompanyId { get; set; } = null!;
    public string Postnummer { get; set; } = null!;
    public string Kategori { get; set; } = null!;
    public string KommuneNavn { get; set; } = null!;
    public string KommuneNummer { get; set; } = null!;
}
