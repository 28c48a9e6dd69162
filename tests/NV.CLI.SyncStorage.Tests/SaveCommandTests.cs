/*
 * Tests the save command end to end: each test seeds rows or skips seeding, runs the entry point
 * through Run with the console captured, then reads back the written file or checks that none
 * appeared. xUnit makes a new instance for each test, so each test gets its own new temp folder
 * and its file searches see only its own output.
 */
using Newtonsoft.Json.Linq;
using Npgsql;
using Xunit;
using NV.CLI.SyncStorage.Commands;

namespace NV.CLI.SyncStorage.Tests;

// Runs the program's own entry point against the FLA_StorageDB that .ci/run sets up.
public class SaveCommandTests
{
    private const string ConnectionString =
        "Host=localhost;Port=5432;Database=FLA_StorageDB;Username=postgres;Password=postgres;";

    private readonly string _output = Directory.CreateTempSubdirectory().FullName;

    [Fact]
    public void HelpNeedsNoConnectionString()
    {
        var (exitCode, output) = Run("--help");

        Assert.Equal(0, exitCode);
        Assert.Contains("--storageentities", output);
    }

    [Fact]
    public async Task SaveAsJsonWritesNewestDataOfBranch()
    {
        await SeedAsync(9001);

        // This test passes the connection string with -s and the binary test uses
        // --storageentities, so both spellings are covered.
        var (exitCode, _) = Run("save", "-bid", "9001", "-f", "Json", "-o", _output, "-s", ConnectionString);

        Assert.Equal(0, exitCode);
        var json = JObject.Parse(File.ReadAllText(
            Assert.Single(Directory.GetFiles(_output, "SyncStorageResult_BranchId=9001_at_*.json"))));
        // The tuple's fields come out as item1 and item2, and each byte array is written as a
        // base64 string keyed by its number.
        var data = (JObject)json["item1"]!;
        Assert.Equal(["1", "2"], data.Properties().Select(p => p.Name).Order());
        // The seed gives key 1 versions 1 and 3, so the newest, 0x03, must win over 0x01.
        Assert.Equal(new byte[] { 3 }, Convert.FromBase64String((string)data["1"]!));
        Assert.Equal(new byte[] { 2 }, Convert.FromBase64String((string)data["2"]!));
        // 3 is the highest version of branch 9001; the version-7 row of branch 9101 must not leak
        // in.
        Assert.Equal(3, (int)json["item2"]!);
    }

    [Fact]
    public async Task SaveAsBinWritesNewestDataOfBranch()
    {
        await SeedAsync(9002);

        var (exitCode, _) = Run("save", "-bid", "9002", "-f", "Bin", "-o", _output, "--storageentities", ConnectionString);

        Assert.Equal(0, exitCode);
        using var reader = new BinaryReader(File.OpenRead(
            Assert.Single(Directory.GetFiles(_output, "SyncStorageResult_BranchId=9002_at_*.bin"))));
        var data = new Dictionary<long, byte[]>();
        // Reads the layout back: an entry count, then for each entry a key, a length and that many
        // bytes.
        for (var count = reader.ReadInt32(); count > 0; count--)
        {
            data[reader.ReadInt64()] = reader.ReadBytes(reader.ReadInt32());
        }

        Assert.Equal(new Dictionary<long, byte[]> { [1] = [3], [2] = [2] }, data);
        // The trailing int32 is the last version of the branch, again 3 and not the other branch's
        // 7.
        Assert.Equal(3, reader.ReadInt32());
        // Nothing may follow the version.
        Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
    }

    [Fact]
    public void RunWithoutConnectionStringFails()
    {
        // No -s is given, so setting up the connection string must fail before any file is
        // written.
        var (exitCode, output) = Run("save", "-bid", "9001", "-f", "Json", "-o", _output);

        Assert.NotEqual(0, exitCode);
        Assert.Contains("Mandatory option is missed", output);
        Assert.Empty(Directory.GetFiles(_output));
    }

    [Fact]
    public void SaveToMissingFolderFailsWithoutFile()
    {
        var missing = Path.Combine(_output, "missing");

        var (exitCode, output) = Run("save", "-bid", "9001", "-f", "Json", "-o", missing, "-s", ConnectionString);

        Assert.NotEqual(0, exitCode);
        // The type name reaches the output through the pipeline's default exception handling,
        // which also sets the nonzero exit code.
        Assert.Contains(nameof(DirectoryNotFoundException), output);
        // The save must neither write a file nor create the missing folder.
        Assert.False(Directory.Exists(missing));
    }

    private static (int ExitCode, string Output) Run(params string[] args)
    {
        // Both streams go to one writer so assertions can search either, and finally restores the
        // real ones even when the entry point throws.
        var (stdout, stderr) = (Console.Out, Console.Error);
        var writer = new StringWriter();
        Console.SetOut(writer);
        Console.SetError(writer);
        try
        {
            // args is passed as the entry point's single string[] parameter, and its int result is
            // the exit code.
            var exitCode = (int)typeof(SaveCommand).Assembly.EntryPoint!.Invoke(null, [args])!;
            return (exitCode, writer.ToString());
        }
        finally
        {
            Console.SetOut(stdout);
            Console.SetError(stderr);
        }
    }

    // The branch gets key 1 in versions 1 and 3 and key 2 in version 2; branch + 100 gets a newer row.
    private static async Task SeedAsync(int branchId)
    {
        await using var dataSource = NpgsqlDataSource.Create(ConnectionString);
        await using var batch = dataSource.CreateBatch();
        // Deleting first makes the seed repeatable on the same database, so reruns do not add
        // duplicate rows.
        batch.BatchCommands.Add(new NpgsqlBatchCommand("delete from storage where branch_id in ($1, $2)"));
        batch.BatchCommands.Add(new NpgsqlBatchCommand("insert into storage (branch_id, key, version, data) values " +
            "($1, 1, 1, '\\x01'), ($1, 1, 3, '\\x03'), ($1, 2, 2, '\\x02'), ($2, 1, 7, '\\x07')"));
        // Both statements use $1 and $2, so each command gets both values in that order: the
        // branch, then the branch plus 100.
        foreach (var command in batch.BatchCommands)
        {
            command.Parameters.Add(new NpgsqlParameter { Value = branchId });
            command.Parameters.Add(new NpgsqlParameter { Value = branchId + 100 });
        }

        await batch.ExecuteNonQueryAsync();
    }
}
