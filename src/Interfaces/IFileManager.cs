/*
 * Contract for naming a storage snapshot and writing it to a directory as JSON or binary. A
 * snapshot is a map from long keys to byte arrays, paired with the last known version.
 */
using Stepico.Storage.Branching.Interfaces;
using NV.CLI.SyncStorage.Enums;

namespace NV.CLI.SyncStorage.Interfaces;

public interface IFileManager
{
    bool DirectoryExist(string path);

    string GenerateFileName(int branchId, FileFormatEnum fileFormat);

    Task<bool> SaveAsJsonAsync(DirectoryInfo directoryInfo, string fileName,
        (Dictionary<long, byte[]> storage, int lastKnownVersion) storage, CancellationToken cancellationToken);

    Task<bool> SaveAsBinAsync(DirectoryInfo directoryInfo, string fileName,
        (Dictionary<long, byte[]> storage, int lastKnownVersion) storage, CancellationToken cancellationToken);
}
