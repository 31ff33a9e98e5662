/*
 * Checks a mod's listed files against what is already on disk under a base path and forwards the
 * entries whose file is missing or differs. Entries are drained from a concurrent bag, and each
 * existing file is hashed with SHA-256. A matching hash drops the entry; otherwise the file may be
 * deleted and the entry passed to the output.
 */
using Communication;
using Communication.Enums;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace GarnoTec.ClientCore.Mods;

internal class GameFilesScanner : PipelineProcessor<object, KeyValuePair<string, ModContent.FileDescription>>
{
    private ConcurrentBag<KeyValuePair<string, ModContent.FileDescription>> files;
    private ConcurrentBag<KeyValuePair<string, FolderType>> folders;
    private string path;
    private bool deleteFiles;

    public GameFilesScanner(ModContent modContent, IOutput<KeyValuePair<string, ModContent.FileDescription>> output, string path, bool deleteFiles = true)
    {
        Name = "ScanGameFiles";
        files = new ConcurrentBag<KeyValuePair<string, ModContent.FileDescription>>(modContent.Files);
        folders = new ConcurrentBag<KeyValuePair<string, FolderType>>(modContent.Folders);
        // The progress total counts both files and folders.
        totalCount = files.Count + folders.Count;
        this.output = output;
        this.path = path;
        this.deleteFiles = deleteFiles;
    }

    protected override void RunInternal()
    {
        var sha256 = SHA256.Create();
        // TryTake removes what it returns, so concurrent runs each get distinct entries, and the
        // loop ends once the bag is empty.
        while (files.TryTake(out var file))
        {
            Interlocked.Increment(ref curCount);
            if (File.Exists(path + "\\" + file.Key))
            {
                Operation = path + "\\" + file.Key;
                if (file.Value is not null)
                {
                    using var stream = File.Open(path + "\\" + file.Key, FileMode.Open, FileAccess.Read, FileShare.Read);
                    stream.Position = 0;
                    if (new Id32(sha256.ComputeHash(stream)) == new Id32(file.Value.FullFileHash))
                        continue;
                }
                // Reached when the hash differs or the entry has no description; with deleteFiles
                // set, the file on disk is removed.
                if (deleteFiles)
                    File.Delete(path + "\\" + file.Key);
            }
            // Entries without a description are never forwarded, so for them the only effect is
            // the deletion above.
            if (file.Value is not null)
                output.Add(file);
        }
    }
}
