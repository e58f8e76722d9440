namespace Valsadex.Domain.Models;

/// <summary>
/// A car, found by its colour.
/// </summary>
public class Car : Entity
{
    public string Color { get; set; } = null!;
}
