/*
 * Restores each downloaded mod file from the local cache: it finds the gzip archive by the file's
 * expected hash, decompresses it into the install folder, then hashes the written bytes to check
 * them. Files are handled in the order the async sequence yields them, and progress rises by one
 * per file out of context.FilesToDownload. An empty archive is recorded and skipped. A hash
 * mismatch deletes that archive and aborts the whole run with InvalidDataException, leaving files
 * already unpacked in place.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using Communication;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Models;
using Serilog;

namespace GarnoTec.ClientCore.Mods;

public class ModificationFilesUnpacker : IProgressReporter
{
    private readonly IResourceService _resourceService;

    public ModificationFilesUnpacker(IResourceService resourceService)
    {
        _resourceService = resourceService;
    }

    public ProgressListenerModel? ProgressListener { get; set; }

    public async Task<List<string>> UnpackFilesAsync(ModInstallerContext context,
        IAsyncEnumerable<KeyValuePair<string, ModContent.FileDescription>> downloadedFiles, string cacheDir,
        string installDir)
    {
        ProgressListener?.Setup(null, context.FilesToDownload);
        Directory.CreateDirectory(installDir);

        InvalidDataException? exception = null;
        var corruptedFilePaths = new List<string>();

        await using var downloadedFilesEnumerator = downloadedFiles.GetAsyncEnumerator();
        while (await downloadedFilesEnumerator.MoveNextAsync())
        {
            var file = downloadedFilesEnumerator.Current;

            ProgressListener?.Report(
                operation: string.Format(_resourceService.GetString("PTask.UnpackingTemplate"), file.Key),
                progressIncrease: 1,
                maxProgress: context.FilesToDownload);
            var hexHash = Id32.FromBytes(file.Value.FullFileHash).Hex;
            // Archives are sharded by the first two hex pairs of the hash, so a hash starting
            // AB12CD resolves to cacheDir/AB/12/AB12CD….gz.
            string archivePath = Path.Combine(cacheDir, hexHash[..2], hexHash.Substring(2, 2), hexHash + ".gz");
            string outputFilePath = Path.Combine(installDir, file.Key);
            Directory.CreateDirectory(Path.GetDirectoryName(outputFilePath) ?? string.Empty);

            // The output file is created, truncating any existing copy, before the checks below,
            // so a file skipped by either check still ends up present but empty.
            await using var outputStream = File.Create(outputFilePath);

            const string emptyFileHash = "E3B0C44298FC1C149AFBF4C8996FB92427AE41E4649B934CA495991B7852B855";
            // For this hash no archive is opened at all; the zero-length file just created is the
            // result.
            if (hexHash == emptyFileHash)
            {
                Log.Information("Archive hash equals to hash of empty file");
                continue;
            }

            await using var archiveStream = File.OpenRead(archivePath);

            // A zero-length archive holds no gzip data, so its path is returned for the installer
            // to delete and the run continues with the next file.
            if (archiveStream.Length == 0)
            {
                corruptedFilePaths.Add(archivePath);
                Log.Warning($"Archive file is empty\n{archivePath}\n{outputFilePath}");
                continue;
            }

            await using var gzipStream = new GZipStream(archiveStream, CompressionMode.Decompress);

            await gzipStream.CopyToAsync(outputStream);
            // Rewinding is needed because the copy leaves the position at the end, where hashing
            // would see no bytes.
            outputStream.Position = 0;
            string computedHash = Id32.FromBytes(await SHA256.HashDataAsync(outputStream)).Hex;
            // The file keeps its mismatched content on disk; only the archive is discarded below.
            if (hexHash != computedHash)
            {
                corruptedFilePaths.Add(archivePath);
                exception = new InvalidDataException();
                Log.Error(exception, $"InvalidDataException\n{archivePath}\n{outputFilePath}");
            }

            if (exception is not null)
            {
                // The bad archive goes now, since the throw skips the caller's deleting of the
                // returned paths; the next install downloads it again.
                await archiveStream.DisposeAsync();
                File.Delete(archivePath);
                throw exception;
            }
        }

        return corruptedFilePaths;
    }
}
