/*
 * Lists the two file formats, binary and JSON, that a save can write.
 */
namespace NV.CLI.SyncStorage.Enums;

public enum FileFormatEnum
{
    Bin,
    Json
}
