using System.Diagnostics;

namespace GarnoTec.ClientCore.Util;

public static class CoreUtils
{
    /// <summary>
    /// Opens a folder, file or link with the system's default program.
    /// </summary>
    public static void OpenPath(this string path) =>
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true })?.Dispose();
}
