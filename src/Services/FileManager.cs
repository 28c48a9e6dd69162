/*
 * Writes storage snapshots to disk. GenerateFileName builds a name from the branch id, the local
 * time to the minute and the extension for the format. Each save method checks that the target
 * directory exists and throws DirectoryNotFoundException if it does not. Otherwise it creates or
 * overwrites the file and returns true.
 */
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NV.CLI.SyncStorage.Enums;
using NV.CLI.SyncStorage.Interfaces;
using Stepico.ByteParser.DataTypes;

namespace NV.CLI.SyncStorage.Services;

public class FileManager : IFileManager
{
    public bool DirectoryExist(string path)
    {
        return Directory.Exists(path);
    }

    public string GenerateFileName(int branchId, FileFormatEnum fileFormat)
    {
        var ext = fileFormat switch
        {
            FileFormatEnum.Bin => ".bin",
            FileFormatEnum.Json => ".json",
            _ => throw new ArgumentException("Unknown file format fileFormat")
        };

        // For branch 7 and Bin, the name has the shape
        // SyncStorageResult_BranchId=7_at_dd-MM-yyyy-HH-mm.bin, filled in with the current local
        // time. Two saves of the same branch and format within one minute therefore get the same
        // name.
        return
            $"SyncStorageResult_BranchId={branchId}_at_{DateTime.UtcNow.ToLocalTime():dd-MM-yyyy-HH-mm}{ext}";
    }

    public async Task<bool> SaveAsJsonAsync(
        DirectoryInfo directoryInfo,
        string fileName,
        (Dictionary<long, byte[]> storage, int lastKnownVersion) storage,
        CancellationToken cancellationToken)
    {
        // Assigning JsonConvert.DefaultSettings changes the settings for every later default
        // JsonConvert call in the process, not only this one.
        JsonConvert.DefaultSettings = () => new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Formatting = Formatting.Indented
        };

        // The value tuple's element names do not exist at run time, so the JSON uses item1 and
        // item2, and the byte arrays are written as Base64 strings.
        var jsonData = JsonConvert.SerializeObject(storage);

        if (!DirectoryExist(directoryInfo.FullName))
        {
            throw new DirectoryNotFoundException(directoryInfo.FullName);
        }

        var fileInfo = new FileInfo(Path.Combine(directoryInfo.FullName, fileName));
        await using var sw = fileInfo.CreateText();
        await sw.WriteAsync(new StringBuilder(jsonData), cancellationToken);
        return true;
    }

    public async Task<bool> SaveAsBinAsync(DirectoryInfo directoryInfo, string fileName,
        (Dictionary<long, byte[]> storage, int lastKnownVersion) storage, CancellationToken cancellationToken)
    {
        if (!DirectoryExist(directoryInfo.FullName))
        {
            throw new DirectoryNotFoundException(directoryInfo.FullName);
        }

        var fileInfo = new FileInfo(Path.Combine(directoryInfo.FullName, fileName));
        // ToBytes is an extension from the byte parser library, and that library defines the
        // binary layout.
        var result = storage.ToBytes();
        await using var fs = fileInfo.Create();
        await fs.WriteAsync(result, cancellationToken);
        return true;
    }
}
