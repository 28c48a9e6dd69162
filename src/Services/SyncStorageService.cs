/*
 * Adapts IStorageLogic to ISyncStorageService. It forwards the branch id, start version and token
 * to SyncStorageAsync and returns its tuple unchanged.
 */
using Stepico.Storage.Branching.Interfaces;
using NV.CLI.SyncStorage.Interfaces;

namespace NV.CLI.SyncStorage.Services;

public class SyncStorageService : ISyncStorageService
{
    private readonly IStorageLogic _storageLogic;

    public SyncStorageService(IStorageLogic storageLogic)
    {
        _storageLogic = storageLogic;
    }

    public async Task<Tuple<Dictionary<long, byte[]>, int>> GetStorageData(int branchId, CancellationToken cancellationToken,
        int fromVersion = 1)
    {
        // A new, empty byte set is passed on every call.
        return await _storageLogic.SyncStorageAsync(branchId, fromVersion, new HashSet<byte>(), cancellationToken);
    }
}
