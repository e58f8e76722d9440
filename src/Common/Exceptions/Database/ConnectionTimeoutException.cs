namespace Valsadex.Common.Exceptions.Database;

/// <summary>
/// The database could not be reached in time.
/// </summary>
public class ConnectionTimeoutException : DatabaseException
{
    public ConnectionTimeoutException(string message, Exception innerException, string operation, string entityName)
        : base(message, innerException, operation, entityName)
    {
    }
}
