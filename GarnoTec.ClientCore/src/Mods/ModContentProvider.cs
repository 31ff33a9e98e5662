/*
 * Loads mod content by identifier, id or description, all narrowed to a content hash, from a gzip
 * cache under _cacheDir or else from server storage. GetWithCleanup passes the new hash to Options
 * for the mod and deletes the cached archive of a different earlier hash. Get tries the cache
 * first, then downloads and saves the archive for later calls; a failed save is only logged.
 */
using GarnoTec.Api.Server;
using Communication;
using GarnoTec.Mods;
using Serilog;

namespace GarnoTec.ClientCore.Mods;

public sealed class ModContentProvider
{
    private static readonly ServerHttpClient s_garnoTecHttpClient = Server.hc;
    private readonly string _cacheDir;

    public ModContentProvider(string cacheDir)
    {
        _cacheDir = cacheDir;
    }

    public async Task<ModContent> GetByIdentifierAsync(string modIdentifier)
    {
        int modId = await Server.GetModIdByIdentifier(modIdentifier);
        return await GetByIdAsync(modId);
    }

    public async Task<ModContent> GetByIdAsync(int modId)
    {
        var modDesc = await Server.DownloadModDescription(modId);
        return await GetByModDescriptionAsync(modDesc);
    }

    public async Task<ModContent> GetByModDescriptionAsync(ModDescription modDesc)
    {
        var modContentHash = new Id32(modDesc.ModContentHash);
        return await GetWithCleanup(modDesc.Id, modContentHash);
    }

    public async Task<ModContent> GetWithCleanup(int modId, Id32 newHash)
    {
        // need to remove stored file because new content is being saved to this file
        if (Options.ModContents.TryGetValue(modId, out var oldHash))
        {
            if (oldHash != newHash)
            {
                var oldHashString = oldHash.ToHEXString();
                // Cache layout is <cacheDir>/<hex 0-1>/<hex 2-3>/<hex>.gz. It must match the path
                // built in Get, or stale files are left behind.
                var oldFileDir = Path.Combine(_cacheDir, oldHashString.Substring(0, 2), oldHashString.Substring(2, 2));
                var oldFilePath = Path.Combine(oldFileDir, oldHashString + ".gz");
                if (File.Exists(oldFilePath))
                {
                    File.Delete(oldFilePath);
                }
            }
        }
        // Called even when the hash is unchanged, and before the fetch, so it runs even if Get
        // then fails.
        Options.AddModContent(modId, newHash);
        return await Get(newHash);
    }

    public async Task<ModContent> Get(Id32 hash)
    {
        var hashStr = hash.ToHEXString();
        // Two folder levels by hex prefix: a hash whose hex starts with A1B2 maps to
        // <cacheDir>/A1/B2/<hex>.gz.
        var outDir = Path.Combine(_cacheDir, hashStr.Substring(0, 2), hashStr.Substring(2, 2));
        var archiveFilePath = Path.Combine(outDir, hashStr + ".gz");
    
        // Created up front so a downloaded archive has a folder to be saved into.
        Directory.CreateDirectory(outDir);
        return await TryGetModContentFromCache(hash, archiveFilePath) ?? await TryGetModContentFromServer(hash, archiveFilePath);
    }
    
    private static async Task<ModContent?> TryGetModContentFromCache(Id32 modContentHash, string archiveFilePath)
    {
        if (!File.Exists(archiveFilePath))
            return null;

        await using var fileStream = File.OpenRead(archiveFilePath);
        // The cache read passes the expected hash to the reader; the server path does not.
        return GarnoTecMods.ReadModContentFromGzippedStream(fileStream, modContentHash);
    }

    private static async Task<ModContent> TryGetModContentFromServer(Id32 modContentHash, string archiveFilePath)
    {
        Log.Information("Getting mod content from server...");
        var bytes = await s_garnoTecHttpClient.DownloadBytesFromStorage(modContentHash);
        // Saved before parsing; a save error is swallowed, so the downloaded bytes are still
        // parsed and returned.
        await TrySaveModArchive(bytes, archiveFilePath);
        
        await using var ms = new MemoryStream(bytes);
        return GarnoTecMods.ReadModContentFromGzippedStream(ms);
    }

    private static async Task TrySaveModArchive(byte[] bytes, string archiveFilePath)
    {
        try
        {
            await File.WriteAllBytesAsync(archiveFilePath, bytes);
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"Error occured during mod archive saving to {archiveFilePath}");
        }
    }
}
