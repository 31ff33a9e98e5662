/*
 * Installs a mod by running validation, download and unpacking in that order over one shared
 * ModInstallerContext, whose FilesToDownload starts as the mod's file count. Each stage's output
 * feeds the next: the validator's invalid files go to the downloader, whose cached files go to the
 * unpacker. While unpacking runs, the three stage listeners are polled to report one combined
 * progress value. Archive paths the unpacker returns as corrupted are deleted at the end.
 */
using Communication;
using GarnoTec.ClientCore.Models;
using Serilog;

namespace GarnoTec.ClientCore.Mods;

public class ModificationInstaller
{
    private readonly ModificationCleaner _modCleaner;
    private readonly ModificationValidator _modValidator;
    private readonly ModificationFilesDownloader _modDownloader;
    private readonly ModificationFilesUnpacker _modUnpacker;

    public ModificationInstaller(ModificationCleaner modCleaner, ModificationValidator modValidator,
        ModificationFilesDownloader modDownloader, ModificationFilesUnpacker modUnpacker)
    {
        _modCleaner = modCleaner;
        _modValidator = modValidator;
        _modDownloader = modDownloader;
        _modUnpacker = modUnpacker;
    }

    public ProgressListenerModel? ProgressListener { get; set; }

    public async Task InstallAsync(ModContent modContent, string cacheDir, string installDir)
    {
        ProgressListener?.Setup(null, 1f);

        // Cleaning finishes before any stage starts reading installDir.
        _modCleaner.CleanExtraFiles(modContent, installDir);

        var context = new ModInstallerContext
        {
            FilesToDownload = modContent.Files.Count
        };

        // These null! placeholders are assigned inside the task delegates, and each task is
        // awaited before the next stage reads its result.
        IAsyncEnumerable<InvalidFileModel> invalidFilesEnumerable = null!;
        ProgressTask validationTask = ProgressTask.Run(_modValidator, async () =>
        {
            invalidFilesEnumerable = _modValidator.GetInvalidFilesAsync(context, modContent, installDir, true, true);
        });
        await validationTask.InternalTask;

        IAsyncEnumerable<KeyValuePair<string, ModContent.FileDescription>> loadedFilesEnumerable = null!;
        ProgressTask downloadTask = ProgressTask.Run(_modDownloader, async () =>
        {
            loadedFilesEnumerable = _modDownloader.DownloadFilesAsync(context, invalidFilesEnumerable, cacheDir);
        });
        await downloadTask.InternalTask;

        IEnumerable<string> corruptedFilePaths = null!;
        ProgressTask unpackingTask = ProgressTask.Run(_modUnpacker, async () =>
        {
            corruptedFilePaths = await _modUnpacker.UnpackFilesAsync(context, loadedFilesEnumerable!, cacheDir, installDir);
        });

        while (!unpackingTask.InternalTask.IsCompleted)
        {
            // Each stage's progress becomes a fraction of its own maximum and the three are
            // averaged: validation done (1), download half done (0.5), unpacking not started (0)
            // gives 1.5 / 3 = 0.5.
            float progress = _modValidator.ProgressListener.ProgressModel.CurrentProgress /
                             _modValidator.ProgressListener.ProgressModel.MaxProgress +
                             _modDownloader.ProgressListener.ProgressModel.CurrentProgress /
                             _modDownloader.ProgressListener.ProgressModel.MaxProgress +
                             _modUnpacker.ProgressListener.ProgressModel.CurrentProgress /
                             _modUnpacker.ProgressListener.ProgressModel.MaxProgress;
            // Operation text, extra info and speed come only from the download task's listener.
            ProgressListener?.Report(downloadTask.ProgressListener.ProgressModel.Operation,
                downloadTask.ProgressListener.ProgressModel.ExtraInfo,
                downloadTask.ProgressListener.ProgressModel.Speed,
                null, progress / 3, null);
            // Polls about ten times a second until unpacking finishes.
            await Task.Delay(100);
        }

        // Awaiting the finished task rethrows any unpacking exception, so on a hash mismatch the
        // deletion loop below never runs.
        await unpackingTask.InternalTask;

        // Deleting these archives makes a later install fetch them again instead of reusing empty
        // ones.
        foreach (string path in corruptedFilePaths)
        {
            Log.Information("File was corrupted during installation: {Path}", path);
            File.Delete(path);
        }
    }
}
