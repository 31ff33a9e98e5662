using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using Communication;

namespace GarnoTec.Mods;

public static class GarnoTecMods
{
    /// <summary>
    /// A mod's content is stored as gzipped JSON; its hash is the SHA-256 of the JSON. With an
    /// expected hash given, other content is refused.
    /// </summary>
    public static ModContent ReadModContentFromGzippedStream(Stream stream, Id32? expectedHash = null)
    {
        using var gzip = new GZipStream(stream, CompressionMode.Decompress, true);
        using var json = new MemoryStream();
        gzip.CopyTo(json);
        if (expectedHash != null && Id32.FromBytes(SHA256.HashData(json.ToArray())) != expectedHash)
            throw new InvalidDataException($"Mod content does not match its hash {expectedHash}");
        return JsonSerializer.Deserialize<ModContent>(json.ToArray());
    }
}
