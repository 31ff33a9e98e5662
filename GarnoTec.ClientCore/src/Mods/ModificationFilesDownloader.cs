/*
 * Streams the files reported invalid and yields each one once its gzip archive is in a cache
 * directory keyed by the file's full hash. DownloadFilesAsync yields files already in the cache
 * straight away. It batches the rest until a chunk-based memory estimate passes 1 MB, then has
 * DownloadFilesFromServer fetch the batch with one POST and yields those files. The reply is read
 * as length-prefixed archives in request order, and each is written to the matching path. One 4 KB
 * buffer is reused across batches, and two fields keep a running throughput figure for the
 * progress listener.
 */
using System.Runtime.ExceptionServices;
using System.Runtime.CompilerServices;
using Serilog;
using Communication;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Util;
using GarnoTec.Api.Server;
using GarnoTec.ClientCore.Extensions;

namespace GarnoTec.ClientCore.Mods;

public class ModificationFilesDownloader : IProgressReporter
{
    private static readonly HttpClient s_httpClient = new HttpClient();

    /// <summary>
    /// Timer milliseconds at which the current throughput window began; reset after each speed
    /// report.
    /// </summary>
    private long _downloadStartedTimeStamp;
    
    /// <summary>
    /// Bytes received since that timestamp, including bytes from attempts that later failed.
    /// </summary>
    private long _downloadedBytes;

    public ProgressListenerModel ProgressListener { get; set; }


    /// <summary>
    /// A downloaded file is yielded only after its whole batch is written, so cached files can come
    /// out ahead of earlier uncached ones. Files still in the buffer are fetched only if the caller
    /// enumerates to the end.
    /// </summary>
    public async IAsyncEnumerable<KeyValuePair<string, Communication.ModContent.FileDescription>> DownloadFilesAsync(
        ModInstallerContext context,
        IAsyncEnumerable<InvalidFileModel> invalidFilesEnum,
        string cacheDir)
    {
        _downloadStartedTimeStamp = TimerProvider.Timer.ElapsedMilliseconds;
        ProgressListener?.Setup(null, context.FilesToDownload);

        List<KeyValuePair<string, Communication.ModContent.FileDescription>> filesBuffer = new();
        List<string> archivesOutputName = new();

        int memUsageEst = 0;

        byte[] writeReadBuffer = new byte[ByteSizeExtensions.Kb(4)];

        await using (IAsyncEnumerator<InvalidFileModel> enumer = invalidFilesEnum.GetAsyncEnumerator())
        {
            while (await enumer.MoveNextAsync())
            {
                var p = enumer.Current;
                
                ProgressListener?.Report(
                    null,
                    Path.GetFileName( p.File.Key),
                    null,
                    context.FilesToDownload,
                    null,
                    1);

                var modFileInfo = p.File;

                // Archives fan out by the first two hex pairs, e.g. a hash starting "ab12" maps to
                // cacheDir/ab/12/<hex>.gz.
                string hashHex = Id32.FromBytes(modFileInfo.Value.FullFileHash).Hex;

                var pathToArchive = Path.Combine(
                    cacheDir, hashHex[0..2], hashHex[2..4], hashHex + ".gz");

                if (File.Exists(pathToArchive))
                {
                    Log.Debug(
                        "Archive of: {FilePath} already in cache", modFileInfo.Key);

                    yield return modFileInfo;

                    continue;
                }

                filesBuffer.Add(modFileInfo);

                archivesOutputName.Add(pathToArchive);

                // Each chunk hash counts as Kb(4). If Kb and Mb are 1024 multiples, 256 chunks
                // make exactly 1 MB and do not flush, while 257 do.
                memUsageEst += modFileInfo.Value.FileChunkHash.Count
                    * ByteSizeExtensions.Kb(4);
                
                if(memUsageEst > ByteSizeExtensions.Mb(1))
                {
                    await DownloadFilesFromServer(
                            filesBuffer,
                            archivesOutputName,
                            writeReadBuffer);

                    foreach (var downloadedFile in filesBuffer)
                    {
                        Log.Debug(
                            "Downloaded archive for: {DownloadedFilePath}",
                            downloadedFile.Key);

                        yield return downloadedFile;
                    }

                    
                    // The lists are cleared only after every entry is yielded, because the loop
                    // above enumerates filesBuffer.
                    filesBuffer.Clear();
                    
                    archivesOutputName.Clear();

                    memUsageEst = 0;
                }
            }
        }

        // An empty buffer means every remaining file was either cached or already flushed, so no
        // empty request is sent. (Files without chunk hashes add nothing to the estimate.)
        if (filesBuffer.Count == 0)
            yield break;

        await DownloadFilesFromServer(
            filesBuffer,
            archivesOutputName,
            writeReadBuffer);

        foreach (var downloadedFile in filesBuffer)
        {
            Log.Verbose("Downloaded archive for: " + downloadedFile.Key);

            yield return downloadedFile;
        }
    }

    
    private async Task DownloadFilesFromServer(
        List<KeyValuePair<string, Communication.ModContent.FileDescription>> files,
        List<string> archivePaths,
        byte[] buffer)
    {
        Exception? lastEx = null;
        // Hashes go in buffer order, and the reply is matched to archivePaths purely by position,
        // so both lists must stay aligned.
        byte[] requestPayload = Serializer.Serialize(files.Select(x => x.Value.FullFileHash).ToArray());
        
        int retry = 0;
        // The post-increment allows five attempts; when they are exhausted, retry ends at 6.
        while (retry++ < 5)
        {
            // Attempts two to five wait one second first.
            if (retry > 1)
                await Task.Delay(1000);

            try
            {

                var respStream =
                    await s_httpClient
                    .PostAsync(Server.SiteAddr + "/api/GetStorageFiles", new ByteArrayContent(requestPayload))
                    .EnsureSuccessStatusCode()
                    .ReadContentAsStreamAsync();

                await using (respStream)
                using (var deserializer = new BinaryReader(respStream))
                {
                    foreach (var p in archivePaths)
                    {
                        // Each archive is preceded by a 64-bit length read through BinaryReader.
                        var fileLen = deserializer.ReadInt64();
                        Directory.CreateDirectory(Path.GetDirectoryName(p));
                        
                        // File.Create truncates, so a retry rewrites each archive from the start.
                        // An empty archive gets a 1-byte buffer instead of 32 KB.
                        await using var w = File.Create(
                            p, fileLen == 0 ? 1 : ByteSizeExtensions.Kb(32));
                        
                        int r = 0, b;
                        long bytesWritten = 0;
                        // The loop exits once fileLen bytes are counted; a read returning 0 means
                        // the reply ended early, and the attempt fails.
                        while (bytesWritten < fileLen)
                        {
                            // Reads are capped at what remains, e.g. 10,000 bytes with a 4096
                            // buffer read as 4096, 4096 and 1808.
                            b = (int)Math.Min(fileLen - bytesWritten, buffer.Length);
                            r = await respStream.ReadAsync(buffer.AsMemory(0, b));

                            if (r != 0)
                            {
                                w.Write(buffer, 0, r);

                                _downloadedBytes += r;
                            }
                            else
                                throw new EndOfStreamException();

                            bytesWritten += r;
                        }
                    }

                    // Speed is reported at most once per batch, and only after at least 500 ms of
                    // the window.
                    if (TimerProvider.Timer.ElapsedMilliseconds - _downloadStartedTimeStamp >= 500)
                    {
                        ProgressListener?.Report(
                            null, null,
                            $"{CoreExtensions.BytesLengthToString((_downloadedBytes * 8 * 1000)
                                / (TimerProvider.Timer.ElapsedMilliseconds - _downloadStartedTimeStamp))}it/s");
                        
                        _downloadedBytes = 0;
                        
                        _downloadStartedTimeStamp = TimerProvider.Timer.ElapsedMilliseconds;
                    }
                }

                return;
            }
            catch (HttpRequestException ex)
            {
                lastEx = ex;

                // Failed status codes from EnsureSuccessStatusCode land here; other errors, such
                // as a short reply, fall to the next handler, and both are retried.
                Log.Error(ex, $"Response was not successful. code:{ex.StatusCode}");
            }
            catch (Exception ex)
            {
                lastEx = ex;

                Log.Error(ex, "Error while downloading mod files");
            }
        }

        // An archive cut short would count as cached next time, so the batch's archives go.
        foreach (var p in archivePaths.Where(File.Exists))
            File.Delete(p);

        // After five failed attempts a plain exception is thrown, and the earlier errors are only
        // logged.
        if (retry >= 5)
            throw new Exception("retries count exceeded");

        if (lastEx != null)
            throw lastEx;
    }
}
