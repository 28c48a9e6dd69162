/*
 * Runs the save command. It echoes the parsed options to the console, fetches a branch's storage
 * snapshot through ISyncStorageService, and writes it to a file in the chosen format through
 * IFileManager. InvokeAsync reads the four public properties directly, so they must hold the
 * option values before it runs. Invoke blocks on InvokeAsync, and the integer returned is the
 * process exit code.
 */
using System.CommandLine.Invocation;
using Spectre.Console;
using NV.CLI.SyncStorage.Enums;
using NV.CLI.SyncStorage.Interfaces;

namespace NV.CLI.SyncStorage.CommandHandlers;

public class SaveCommandHandler : ICommandHandler
{
    private readonly IFileManager _fileManager;
    private readonly ISyncStorageService _syncStorageService;

    public SaveCommandHandler(IFileManager fileManager,
        ISyncStorageService syncStorageService)
    {
        _fileManager = fileManager;
        _syncStorageService = syncStorageService;
    }

    public int BranchId { get; set; }
    public FileFormatEnum Format { get; set; }
    public string Output { get; set; }
    public string StorageEntities { get; set; }

    public int Invoke(InvocationContext context)
    {
        return InvokeAsync(context).GetAwaiter().GetResult();
    }

    public async Task<int> InvokeAsync(InvocationContext context)
    {
        var tokenSource = new CancellationTokenSource();
        var cancellationToken = tokenSource.Token;

        AnsiConsole.Write(
            new FigletText("NV save storage result:")
                .Centered()
                .Color(Color.Aqua));

        AnsiConsole.WriteLine(context.ParseResult.ToString());

        AnsiConsole.Write(
            new Text($"BranchId = {BranchId}", new Style(Color.Yellow)));
        AnsiConsole.WriteLine();

        AnsiConsole.Write(
            new Text($"FileFormat = {Format}", new Style(Color.Yellow)));
        AnsiConsole.WriteLine();

        AnsiConsole.Write(
            new Text($"OutputPath = {Output}", new Style(Color.Yellow)));
        AnsiConsole.WriteLine();

        AnsiConsole.Write(
            new Text($"StorageEntities = {StorageEntities}", new Style(Color.Yellow)));
        AnsiConsole.WriteLine();

        // Output is treated as a directory, not a file path. The file name inside it is generated,
        // so a later run writes a new file unless it shares the same branch, format and minute.
        var directoryInfo = new DirectoryInfo(Output);
        // The name is generated before the fetch, so an unknown Format throws here, before any
        // storage is read.
        var fileName = _fileManager.GenerateFileName(BranchId, Format);

        var storage = await _syncStorageService.GetStorageData(BranchId, cancellationToken);

        // Item1 is the key-to-bytes dictionary and Item2 is the last known version. They are
        // repacked into the named value tuple that the IFileManager save methods take.
        var writeResult = Format switch
        {
            FileFormatEnum.Bin => await _fileManager.SaveAsBinAsync(directoryInfo, fileName,
                (storage.Item1, storage.Item2), cancellationToken),
            FileFormatEnum.Json => await _fileManager.SaveAsJsonAsync(directoryInfo, fileName,
                (storage.Item1, storage.Item2), cancellationToken),
            _ => throw new ArgumentException("Unknown file format Format")
        };

        if (writeResult)
        {
            AnsiConsole.Write(
                new Text($"SyncStorage result saved to file: {Path.Combine(directoryInfo.FullName, fileName)}",
                    new Style(Color.Aqua)));
        }

        tokenSource.Cancel();
        tokenSource.Dispose();

        // The exit code is 0 on success and 1 when the writer returns false. With FileManager, a
        // failure arrives as an exception instead, because its save methods only ever return true.
        return writeResult ? 0 : 1;
    }
}
