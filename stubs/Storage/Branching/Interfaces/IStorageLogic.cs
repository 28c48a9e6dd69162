// Stand-in for the maker's storage library: only the member that this program calls.
namespace Stepico.Storage.Branching.Interfaces;

public interface IStorageLogic
{
    /// <summary>
    /// Item1 holds the newest data of each key of the branch from fromVersion on, Item2 the last
    /// version of the branch.
    /// </summary>
    Task<Tuple<Dictionary<long, byte[]>, int>> SyncStorageAsync(int branchId, int fromVersion,
        HashSet<byte> storageTypes, CancellationToken cancellationToken);
}
