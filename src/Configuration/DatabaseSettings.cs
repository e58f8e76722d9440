/*
 * Settings the context reads on first construction: connection string, database name, query-log
 * switch.
 */
namespace Valsadex.Data.Mongo.Configuration;

public class DatabaseSettings
{
    public string ConnectionString { get; set; } = null!;
    public string DatabaseName { get; set; } = null!;
    public bool EnableQueryLogs { get; set; } = false;
}
