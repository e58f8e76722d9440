namespace Valsadex.Domain.Models;

/// <summary>
/// A message about an issue with a pickup order.
/// </summary>
public class OrderIssueMessage : Entity
{
    public string OrderId { get; set; } = null!;
}
