using Serilog;

namespace GarnoTec.ClientCore.Services;

/// <summary>
/// Removes the shortcuts an older installation put on the desktop and in the start menu.
/// </summary>
public class CleanupOldInstallationService
{
    public void CleanUp()
    {
        foreach (var folder in new[] { Config.DesktopPath, Path.Combine(Config.StartMenuPath, "Programs") })
        {
            var shortcut = Path.Combine(folder, "GarnoTec.lnk");
            if (Path.IsPathRooted(shortcut) && File.Exists(shortcut))
            {
                File.Delete(shortcut);
                Log.Information("Removed old shortcut {Shortcut}", shortcut);
            }
        }
    }
}
