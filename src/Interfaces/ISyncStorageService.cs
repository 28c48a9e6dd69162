/*
 * Contract for fetching a branch's storage snapshot, starting from version 1 unless told
 * otherwise.
 */
namespace NV.CLI.SyncStorage.Interfaces;

public interface ISyncStorageService
{
    Task<Tuple<Dictionary<long, byte[]>, int>> GetStorageData(int branchId, CancellationToken cancellationToken, int fromVersion = 1);
}
