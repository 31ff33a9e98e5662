/*
 * Removes a mod from installDir: first every file listed in FilesToDelete, reporting progress per
 * entry, then the mod's exclusive folders together with anything still inside them.
 */
using Communication;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Models;

namespace GarnoTec.ClientCore.Mods;

public sealed class ModificationUninstaller
{
    private readonly IResourceService _resourceService;

    public ModificationUninstaller(IResourceService resourceService)
    {
        _resourceService = resourceService;
    }

    public ProgressListenerModel? ProgressListener { get; set; }

    public async Task UninstallAsync(ModContent modContent, string installDir)
    {
        foreach (var filePath in modContent.FilesToDelete.Select(pair => pair.Key))
        {
            string fullPath = Path.Combine(installDir, filePath);
            // Files already gone are skipped without error, yet progress is still reported for
            // them.
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }

            ProgressListener?.Report(
                operation: string.Format(_resourceService.GetString("PTask.DeletingTemplate"), filePath));
        }

        // When Folders is empty, ExclusiveFolders is not touched at all.
        if (modContent.Folders.Count == 0)
        {
            return;
        }

        var foldersToDelete = modContent.ExclusiveFolders.ToArray();

        // Sorting by descending path length puts nested folders ahead of their parents, so a/b/c
        // is handled before a/b.
        Array.Sort(foldersToDelete, (a, b) => -a.Key.Length.CompareTo(b.Key.Length));

        foreach (var folderToDelete in foldersToDelete)
        {
            string fullPath = Path.Combine(installDir, folderToDelete.Key);
            if (Directory.Exists(fullPath))
            {
                // The recursive delete also removes files inside that the mod did not list.
                Directory.Delete(fullPath, true);
            }
        }
    }
}
