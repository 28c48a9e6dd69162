/*
 * Defines the tool's root command line: one positional argument that defaults to "save", and four
 * options. Each option has a long and a short alias, a default value and the required flag. The
 * option values match SaveCommandHandler's BranchId, Format, Output and StorageEntities
 * properties.
 */
using System.CommandLine;
using NV.CLI.SyncStorage.CommandHandlers;
using NV.CLI.SyncStorage.Enums;

namespace NV.CLI.SyncStorage.Commands;

public class SaveCommand : RootCommand
{
    private readonly Func<string> defaultCommandValue = () => "save";
    private readonly Func<int> defaultBranchIdOption = () => 1;
    private readonly Func<FileFormatEnum> defaultFileFormatOption = () => FileFormatEnum.Json;
    /// <summary>
    /// The output directory defaults to the folder that holds the running executable.
    /// ExecutablePath comes from the base command type.
    /// </summary>
    private readonly Func<string> defaultOutputPathOption = () => new FileInfo(ExecutablePath).DirectoryName!;
    private readonly Func<string> defaultStorageEntitiesOption = () => "Host=localhost;Port=5432;Database=FLA_StorageDB;Username=postgres;Password=<password>;";

    public SaveCommand(string description)
        : base(description)
    {
        AddArgument(new Argument<string>(defaultCommandValue));

        var branchIdOption = new Option<int>(new[] { "--branchid", "-bid" }, defaultBranchIdOption,
            "Branch identifier.")
        {
            IsRequired = true
        };

        AddOption(branchIdOption);

        // Values are parsed into FileFormatEnum, so only that enum's member names are accepted,
        // such as Bin or Json.
        var formatOption = new Option<FileFormatEnum>(new[] { "--format", "-f" }, defaultFileFormatOption,
            "File format ('Bin' or 'Json').")
        {
            IsRequired = true
        };

        AddOption(formatOption);

        var outOption = new Option<string>(new[] { "--output", "-o" }, defaultOutputPathOption,
            "Output file path.")
        {
            IsRequired = true
        };

        AddOption(outOption);

        // ConnectionStringConfigurationExtensions looks for "-s" or "--storageentities" in the raw
        // arguments and throws without either. Keep these aliases in step with its constants.
        var storageEntitiesOption = new Option<string>(new[] { "--storageentities", "-s" }, defaultStorageEntitiesOption,
            "Url to FLA_StorageDB database")
        {
            IsRequired = true
        };

        AddOption(storageEntitiesOption);
    }
}
