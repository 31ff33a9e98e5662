/*
 * Pipeline stage between the mod file list and the unpacker: it downloads gzip archives named by
 * each file's full hash into archPath and forwards every pair onward. Add keeps one pair per hash;
 * repeats are held and forwarded after the run. RunInternal skips archives already on disk and
 * gathers the rest into batches of about 16 MiB, each fetched by one POST with up to 20 attempts;
 * a failed attempt deletes the batch's files before retrying. Progress goes through curCount and
 * Operation.
 */
using Communication;
using GarnoTec.Api.Server;
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Util;
using GarnoTec.Mods;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Text;

namespace GarnoTec.ClientCore.Mods;

internal class ModFilesDownloader : PipelineProcessor<KeyValuePair<string, ModContent.FileDescription>, KeyValuePair<string, ModContent.FileDescription>>
{
    /// <summary>
    /// 131072 bytes; buffers and read chunks use a quarter, 32768 bytes, and the speed report fires
    /// past 8 times this, 1 MiB.
    /// </summary>
    const int megabit = 131072;
    object createDirLocker = new object();
    object updStatLocker = new object();
    public string archPath;
    private ConcurrentDictionary<Id32, object> uniqueFiles = new ConcurrentDictionary<Id32, object>();
    private ConcurrentBag<KeyValuePair<string, ModContent.FileDescription>> repeatedFiles = new ConcurrentBag<KeyValuePair<string, ModContent.FileDescription>>();
    long downloadedSinceLastSpdUpd = 0;
    Stopwatch downloadSW;
    /// <summary>
    /// Attempts per batch; attempt i first sleeps i*200 ms, so 20 attempts wait 38 s in total.
    /// </summary>
    int connRetryCount = 20;
    private GarnoTec.ClientCore.Interfaces.IResourceService _resourceService;



    public ModFilesDownloader(string archPath, ModFilesUnpacker output)
    {
        Name = "DownloadFiles";
        this.archPath = archPath;
        _resourceService = DependencyInjector.Services.GetRequiredService<GarnoTec.ClientCore.Interfaces.IResourceService>();
        this.output = output;
    }

    protected override void RunInternal()
    {
        downloadSW = Stopwatch.StartNew();
        List<string> filenames = new List<string>();
        List<KeyValuePair<string, ModContent.FileDescription>> files = new List<KeyValuePair<string, ModContent.FileDescription>>();
        byte[] buffer = new byte[megabit / 4];
        do
        {
            files.Clear();
            filenames.Clear();
            int selectedSize = 0;
            // Blocks until an item arrives or input completes; a break leaves the rest queued for
            // the next pass, and the do loop ends only after a pass selects no file to download.
            foreach (var file in inputData.GetConsumingEnumerable())
            {
                //проверка есть ли архив на диск
                if (CheckFileNeedsDownloading(file, out string filePath))
                {
                    files.Add(file);
                    filenames.Add(filePath);
                    // Estimated at 32768 bytes per chunk hash; the batch closes once the estimate
                    // passes 16777216, for example after 513 single-chunk files.
                    selectedSize += file.Value.FileChunkHash.Count * (megabit / 4);
                    if (selectedSize > megabit * 128) //пока не набирается макс размер запроса
                        break;
                }
                else
                {
                    // Archive already on disk: counted as done and forwarded without downloading.
                    Interlocked.Increment(ref curCount);
                    output.Add(file);
                }
            }

            GetMultipleFiles(files, filenames, buffer);

            // Batch files are forwarded only after the whole batch has downloaded.
            foreach (var file in files)
                output.Add(file);
        }
        while (filenames.Count > 0);
    }

    private void GetMultipleFiles(List<KeyValuePair<string, ModContent.FileDescription>> files, List<string> filenames, byte[] buffer)
    {
        Exception lastEx = null;
        // Serialized once and resent unchanged on every retry.
        byte[] requestBody = Serializer.Serialize(files.Select(x => x.Value.FullFileHash).ToArray());
        for (int i = 0; i < connRetryCount; i++)
        {
            if (i > 0)
                Thread.Sleep(i * 200);

            try
            {
                using var response = GetStreamResponse(Server.SiteAddr + "/api/GetStorageFiles", "POST", requestBody);
                var content = response.GetResponseStream();
                var reader = new BinaryReader(content);
                foreach (var filePath in filenames)
                {
                    // The reply holds, for each requested hash in order, an Int64 length followed
                    // by that many bytes.
                    var fileSize = reader.ReadInt64();
                    // Buffer size is clamped to 1..32768 so a zero-length file still opens.
                    using var locFile = new FileStream(archPath + "\\" + filePath, FileMode.OpenOrCreate,
                                    FileAccess.Write, FileShare.None, (int)Math.Min(fileSize == 0 ? 1 : fileSize, megabit / 4));
                    long downloadedFile = 0;
                    while (downloadedFile < fileSize)
                    {
                        int read = (int)Math.Min(fileSize - downloadedFile, megabit / 4);
                        read = content.Read(buffer, 0, read);
                        if (read > 0)
                        {
                            locFile.Write(buffer, 0, read);
                            UpdateSpdStats(read);
                        }
                        else
                        {
                            // The reply ended before the announced length: the attempt fails.
                            throw new EndOfStreamException();
                        }

                        downloadedFile += read;
                    }

                    Interlocked.Increment(ref curCount);
                }

                return;
            }
            catch (Exception ex) when (ex is WebException or IOException)
            {
                lastEx = ex;
                Log.Error(ex, "Error while downloading mod files");
                // A file cut short would count as downloaded next time, so the batch's files go.
                foreach (var filePath in filenames)
                    File.Delete(archPath + "\\" + filePath);
            }

        }
        // Every attempt failed; the last error goes to the caller.
        throw lastEx;
    }

    private WebResponse GetStreamResponse(string addr, string method, byte[] requestBody)
    {
        var request = WebRequest.Create(addr);
        request.Method = method;
        if (requestBody != null)
        {
            using var requestStream = request.GetRequestStream();
            requestStream.Write(requestBody, 0, requestBody.Length);
            requestStream.Flush();
        }

        return request.GetResponse();
    }

    private bool CheckFileNeedsDownloading(KeyValuePair<string, ModContent.FileDescription> file, out string filePath)
    {
        var fileHash = new Id32(file.Value.FullFileHash);
        var hashStr = fileHash.ToHEXString();
        // Relative to archPath, e.g. A1\B2\<hex>.gz, the same form the unpacker builds to find the
        // archive.
        filePath = $"{hashStr.Substring(0, 2)}\\{hashStr.Substring(2, 2)}\\{hashStr}.gz";

        //проверяем есть ли архив
        CheckFolder($"{archPath}\\{hashStr.Substring(0, 2)}\\{hashStr.Substring(2, 2)}");
        //качаем если нет
        return !File.Exists(archPath + "\\" + filePath);
    }

    void UpdateSpdStats(long downloadedBytes)
    {
        Interlocked.Add(ref downloadedSinceLastSpdUpd, downloadedBytes);
        // Checked again inside the lock so only one thread reports and resets the counter.
        if (downloadedSinceLastSpdUpd > megabit * 8)
        {
            lock (updStatLocker)
            {
                if (downloadedSinceLastSpdUpd > megabit * 8)
                {
                    // Bytes times 8 over elapsed seconds: 1 MiB in 0.5 s passes 16777216 to the
                    // formatter.
                    Operation = _resourceService.GetString("DownloadSpeed")+ " "+GarnoTec.ClientCore.CoreExtensions.BytesLengthToString(downloadedSinceLastSpdUpd * 8 / downloadSW.Elapsed.TotalSeconds) + "it/s";
                    downloadedSinceLastSpdUpd = 0;
                    downloadSW.Restart();
                }
            }
        }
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

    protected override void FinishRunST()
    {
        // Duplicates share an archive with their first pair, so they are forwarded only at the
        // end.
        foreach (var file in repeatedFiles)
        {
            output.Add(file);
        }
    }

    public override void Add(KeyValuePair<string, ModContent.FileDescription> file)
    {
        // Only the first pair per full hash is counted and queued; the rest wait in repeatedFiles.
        if (uniqueFiles.TryAdd(new Id32(file.Value.FullFileHash), file.Key))
        {
            Interlocked.Increment(ref totalCount);
            inputData.Add(file);
        }
        else
        {
            repeatedFiles.Add(file);
        }
    }
}
