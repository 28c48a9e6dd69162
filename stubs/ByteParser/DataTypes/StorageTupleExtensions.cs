// Stand-in for the maker's byte parser. Layout, little-endian: int32 entry count; for each entry
// int64 key, int32 data length, the data; then int32 last known version.
namespace Stepico.ByteParser.DataTypes;

public static class StorageTupleExtensions
{
    public static byte[] ToBytes(this (Dictionary<long, byte[]> storage, int lastKnownVersion) value)
    {
        using var stream = new MemoryStream();
        using (var writer = new BinaryWriter(stream))
        {
            writer.Write(value.storage.Count);
            foreach (var (key, data) in value.storage)
            {
                writer.Write(key);
                writer.Write(data.Length);
                writer.Write(data);
            }

            writer.Write(value.lastKnownVersion);
        }

        return stream.ToArray();
    }
}
