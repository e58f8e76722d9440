namespace Valsadex.Common.Exceptions.Database;

/// <summary>
/// The database collection could not be created or configured.
/// </summary>
public class ConfigurationException : DatabaseException
{
    public ConfigurationException(string message, Exception innerException, string operation, string entityName)
        : base(message, innerException, operation, entityName)
    {
    }
}
