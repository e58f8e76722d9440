namespace Valsadex.Domain.Models;

/// <summary>
/// Base of every stored type; MongoDBContext maps Id as an ObjectId.
/// </summary>
public class Entity
{
    public string Id { get; set; } = null!;
    public DateTime CreatedDate { get; set; }
    public DateTime LastUpdatedDate { get; set; }
}
