using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Threading.Channels;
using Communication;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Models;

namespace GarnoTec.ClientCore.Mods;

public class ModificationValidator : IProgressReporter
{
    private readonly IResourceService _resourceService;
    private ModInstallerContext _context;
    public ModificationValidator(IResourceService resourceService)
    {
        _resourceService = resourceService;
    }
    public ProgressListenerModel? ProgressListener { get; set; }

    /// <summary>
    /// Returns at once while the files are checked on a background task, so results reach the
    /// caller in completion order, not list order.
    /// </summary>
    public IAsyncEnumerable<InvalidFileModel> GetInvalidFilesAsync(ModInstallerContext context, ModContent? modContent, string installDir, bool checkHash, bool deleteInvalid)
    {
        var channel = Channel.CreateUnbounded<InvalidFileModel>();
        var writer = channel.Writer;
        _context = context;
        // The total is the file count, and each ValidateFile call adds 1 toward it.
        ProgressListener?.Report(null, null, null, modContent.Files.Count);

        _ = Task.Run(async () =>
        {
            try
            {
                await Parallel.ForEachAsync(modContent.Files,
                    async (file, _) => await ValidateFile(file, installDir, checkHash, deleteInvalid, writer));
            }
            catch (Exception ex)
            {
                // A file check that throws fails the caller's await foreach, rather than leaving
                // it with part of the list.
                writer.TryComplete(ex);
            }
            finally
            {
                // Completing in finally lets the caller's await foreach end in any case.
                writer.TryComplete();
            }
        });


        return channel.Reader.ReadAllAsync();
    }
    public async Task ValidateFile(KeyValuePair<string, ModContent.FileDescription?> file, string installDir, bool checkHash, bool deleteInvalid, ChannelWriter<InvalidFileModel> writer)
    {
        string currentPath = Path.Combine(installDir, file.Key);
        ProgressListener?.Report(null, string.Format(_resourceService.GetString("PTask.ValidatingTemplate"), file.Key), null, progressIncrease: 1);

        // check if file exists
        if (!File.Exists(currentPath))
        {
            // A missing file has nothing to delete, so it returns straight away.
            await writer.WriteAsync(new(file, true, false));
            return;
        }
        else if (checkHash && file.Value is not null)
        {
            FileStream? stream = null;
            Exception? exception = null;
            var valid = 0;

            try
            {
                stream = File.OpenRead(currentPath);
                var fileHash = Id32.FromBytes(await SHA256.HashDataAsync(stream));
                var expectedHash = Id32.FromBytes(file.Value.FullFileHash);
                if (fileHash == expectedHash)
                {
                    valid = 1;
                }
                else
                {
                    await writer.WriteAsync(new(file, false, true));
                }
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            // The stream is closed before any rethrow or delete, so the file is not left open.
            if (stream is not null)
                await stream.DisposeAsync();

            // Rethrowing this way keeps the original stack trace.
            if (exception is not null)
                ExceptionDispatchInfo.Capture(exception).Throw();
            // A matching hash returns here and never reaches the delete below.
            if (valid == 1)
                return;
        }
        else
        {
            // Runs in parallel for every file that exists but gets no hash check, so the shared
            // counter has to be decremented atomically. Such a file counts as valid and stays.
            _ = Interlocked.Decrement(ref _context.FilesToDownload);
            return;
        }

        // delete file if marked as invalid from above
        if (deleteInvalid)
            File.Delete(currentPath);
    }
}
