// Stand-in for the maker's storage library: reads the table of stubs/schema.sql with Npgsql.
using Npgsql;
using Stepico.Storage.Branching.Interfaces;

namespace Stepico.Storage.Branching;

public class StorageLogic : IStorageLogic
{
    private readonly NpgsqlDataSource _dataSource;

    public StorageLogic(NpgsqlDataSource dataSource)
    {
        _dataSource = dataSource;
    }

    public async Task<Tuple<Dictionary<long, byte[]>, int>> SyncStorageAsync(int branchId, int fromVersion,
        HashSet<byte> storageTypes, CancellationToken cancellationToken)
    {
        var data = new Dictionary<long, byte[]>();
        await using (var command = _dataSource.CreateCommand(
                         "select distinct on (key) key, data from storage " +
                         "where branch_id = $1 and version >= $2 order by key, version desc"))
        {
            command.Parameters.Add(new NpgsqlParameter { Value = branchId });
            command.Parameters.Add(new NpgsqlParameter { Value = fromVersion });
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            while (await reader.ReadAsync(cancellationToken))
            {
                data[reader.GetInt64(0)] = (byte[])reader[1];
            }
        }

        await using var versionCommand = _dataSource.CreateCommand(
            "select coalesce(max(version), 0) from storage where branch_id = $1");
        versionCommand.Parameters.Add(new NpgsqlParameter { Value = branchId });
        var lastVersion = (int)(await versionCommand.ExecuteScalarAsync(cancellationToken))!;

        return Tuple.Create(data, lastVersion);
    }
}
