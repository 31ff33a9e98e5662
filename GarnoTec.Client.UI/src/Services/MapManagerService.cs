/*
 * Turns a list of map ids into one ProgressTask that installs or uninstalls the maps in order,
 * awaiting each map before starting the next. For every id it resolves the installer or
 * uninstaller and the content provider from the container. It passes the task's progress listener
 * to that installer or uninstaller and fetches the map content by id.
 */
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Mods;
using Microsoft.Extensions.DependencyInjection;

namespace GarnoTec.Client.UI.Services;

/// <summary>
/// Installs and uninstalls maps by id, one after another, as one progress task.
/// </summary>
public sealed class MapManagerService(IServiceProvider services)
{
    public ProgressTask InstallMapsAsync(string cacheDir, string mapsDir, CancellationToken token, params int[] mapIds)
        => ForEachMap(token, mapIds, async (listener, id) =>
        {
            var installer = services.GetRequiredService<ModificationInstaller>();
            // Every map reports into the same listener, so the task shows one combined progress.
            installer.ProgressListener = listener;
            await installer.InstallAsync(await services.GetRequiredService<ModContentProvider>().GetByIdAsync(id), cacheDir, mapsDir);
        });

    public ProgressTask UninstallMapsAsync(string mapsDir, CancellationToken token, params int[] mapIds)
        => ForEachMap(token, mapIds, async (listener, id) =>
        {
            var uninstaller = services.GetRequiredService<ModificationUninstaller>();
            uninstaller.ProgressListener = listener;
            await uninstaller.UninstallAsync(await services.GetRequiredService<ModContentProvider>().GetByIdAsync(id), mapsDir);
        });

    private static ProgressTask ForEachMap(CancellationToken token, int[] mapIds, Func<ProgressListenerModel, int, Task> action)
        => ProgressTask.Run(async (listener, t) =>
        {
            foreach (var id in mapIds)
            {
                // Checked before each id, so cancelling stops between maps rather than inside one;
                // an empty id list finishes at once.
                t.ThrowIfCancellationRequested();
                await action(listener, id);
            }
        }, token);
}
