namespace Valsadex.Common.Exceptions.Database;

/// <summary>
/// A failure of a database operation, naming the operation and the entity type it ran on.
/// </summary>
public class DatabaseException : Exception
{
    public DatabaseException(string message, Exception innerException, string operation, string entityName)
        : base(message, innerException)
    {
        Operation = operation;
        EntityName = entityName;
    }

    public string Operation { get; }
    public string EntityName { get; }
}
