/*
 * Pipeline stage that writes each file under path, at its relative key, by gunzipping the archive
 * named after the file's SHA-256 hash and then hashing the output to confirm it. Keys that resolve
 * outside path are logged and skipped. Empty archives, bad gzip data and hash mismatches add the
 * archive to corruptFiles and the loop goes on; after the loop the last InvalidDataException, if
 * any, is rethrown, while any other error stops the stage at once.
 */
using Communication;
using System.Collections.Concurrent;
using Serilog;
using System.Security.Cryptography;
using System.IO.Compression;
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Util;

namespace GarnoTec.ClientCore.Mods;

internal class ModFilesUnpacker : PipelineProcessor<KeyValuePair<string, ModContent.FileDescription>, KeyValuePair<string, ModContent.FileDescription>>
{
    string path;
    string archPath;
    object createDirLocker = new object();
    const int megabit = 131072;
    public ConcurrentBag<string> corruptFiles = new ConcurrentBag<string>();


    public ModFilesUnpacker(string path, string archPath)
    {
        Name = "UnpackFiles";
        this.archPath = archPath;
        this.path = path;
    }

    protected override void RunInternal()
    {
        InvalidDataException lastEx = null;
        using var sha = SHA256.Create();
        foreach (var file in inputData.GetConsumingEnumerable())
        {
            Interlocked.Increment(ref curCount);
            Operation = file.Key;
            var fileHash = new Id32(file.Value.FullFileHash);
            var hashStr = fileHash.ToHEXString();
            var filePath = $"{hashStr.Substring(0, 2)}\\{hashStr.Substring(2, 2)}\\{hashStr}.gz";

            if (!IsInsideInstallDir(file.Key))
            {
                Log.Error($"Mod file path is outside of install directory\n{path}\\{file.Key}");
                continue;
            }

            CheckFolder(Path.GetDirectoryName(path + "\\" + file.Key));
            try
            {
                // Handled before any archive is opened, so this hash needs no .gz file on disk.
                if (hashStr == "E3B0C44298FC1C149AFBF4C8996FB92427AE41E4649B934CA495991B7852B855")
                {
                    // File size 0 bytes
                    using var _ = new FileStream(
                        path + "\\" + file.Key, 
                        FileMode.Create,
                        FileAccess.ReadWrite,
                        FileShare.None);
                    continue;
                }

                using var zippedFile = new FileStream(
                    archPath + "\\" + filePath, 
                    FileMode.Open,
                    FileAccess.Read, 
                    FileShare.Read, 
                    megabit);

                zippedFile.Position = 0;

                using var unpackedFile = new FileStream(
                    path + "\\" + file.Key, 
                    FileMode.Create,
                    FileAccess.ReadWrite,
                    FileShare.None, 
                    megabit);

                using (var gZipStream = new GZipStream(zippedFile, CompressionMode.Decompress))
                {
                    // Leaving via continue still disposes the streams; the output file stays
                    // created and empty, and no exception is recorded.
                    if (zippedFile.Length == 0)
                    {
                        Log.Warning($"Archive file empty\n{archPath}\\{filePath}\n{path}\\{file.Key}");
                        corruptFiles.Add(archPath + "\\" + filePath);
                        continue;
                    }

                    gZipStream.CopyTo(unpackedFile);
                }

                // Rewound so the hash covers the bytes just written.
                unpackedFile.Position = 0;

                var newHash = new Id32(sha.ComputeHash(unpackedFile));
                if (hashStr != newHash.ToHEXString())
                {
                    // Thrown so a mismatch takes the same path as corrupt gzip data, which
                    // GZipStream reports as InvalidDataException.
                    throw new InvalidDataException();
                }
            }
            catch (InvalidDataException ex)
            {
                lastEx = ex;
                Log.Error(ex, $"InvalidDataException\n{archPath}\\{filePath}\n{path}\\{file.Key}");
                corruptFiles.Add(archPath + "\\" + filePath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while unpacking mod files");
                // Any other error, such as a missing archive, ends the stage at once.
                throw;
            }
        }
        if (lastEx != null)
            throw lastEx;
    }

    private bool IsInsideInstallDir(string relativePath)
    {
        // The trailing separator stops C:\Game2 matching base C:\Game\; a key ..\x under C:\Game
        // resolves to C:\x and fails; the length check rejects a key that resolves to the base
        // itself.
        var baseDir = Path.GetFullPath(path + "\\");
        var fullPath = Path.GetFullPath(path + "\\" + relativePath);
        return fullPath.Length > baseDir.Length
            && fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
    }

    private void CheckFolder(string folder)
    {
        if (!Directory.Exists(folder))
        {
            lock (createDirLocker)
            {
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
            }
        }
    }
}
