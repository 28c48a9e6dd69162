/*
 * Registers the storage data layer with a configuration whose ConnectionStrings:StorageEntities
 * key is read straight from the raw command-line arguments, separately from normal option parsing.
 * Environment variables are added first and the in-memory entry second, so the value from the
 * arguments overrides an environment setting with the same key.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Stepico.Storage.DAL.Repository.NpgsqlEF.Tracked.Extensions;

namespace NV.CLI.SyncStorage.Extensions;

public static class ConnectionStringConfigurationExtensions
{
    private const string StorageEntities = "-s";
    private const string StorageEntitiesLong = "--storageentities";

    /// <summary>
    /// This scans the raw arguments for the literal "-s" or "--storageentities" token. The token
    /// after it is taken as the connection string.
    /// </summary>
    public static void AddConnectionStringsToConfiguration(this IServiceCollection services, string[] args)
    {
        if (args == null)
        {
            throw new ArgumentNullException(nameof(args));
        }

        if (args.Length == 0)
        {
            throw new ArgumentException("Required arguments are absent.", nameof(args));
        }

        var list = args.ToList();
        var connectionDict = new Dictionary<string, string>();
        // Takes the first token that exactly equals either alias. For the args save -s X, i is 1,
        // and X at index 2 becomes the connection string. A joined form such as
        // --storageentities=X does not match.
        var i = list.FindIndex(arg => arg is StorageEntities or StorageEntitiesLong);

        // Throws both when no alias is present and when the alias is the last token, since there
        // is then no value after it to read.
        if (i == -1 || i + 1 == list.Count)
        {
            throw new ArgumentException("Mandatory option is missed", StorageEntities);
        }

        if (i > -1)
        {
            connectionDict["ConnectionStrings:StorageEntities"] = list[i + 1];
        }

        var configuration = new ConfigurationBuilder()
            .AddEnvironmentVariables()
            .AddInMemoryCollection(connectionDict)
            .Build();

        services.AddStorageDal(configuration);
    }
}
