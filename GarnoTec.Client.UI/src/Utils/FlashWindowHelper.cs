using System.Runtime.InteropServices;
using GarnoTec.Client.UI.Views;

namespace GarnoTec.Client.UI.Utils;

/// <summary>
/// Flashes the main window's taskbar button until it comes to the front (Windows' FlashWindowEx;
/// other systems have no such call).
/// </summary>
public static class FlashWindowHelper
{
    public static void FlashApplicationWindow()
    {
        if (!OperatingSystem.IsWindows() || App.MainWindow.TryGetPlatformHandle() is not { } handle) return;
        var info = new FlashInfo { Size = (uint)Marshal.SizeOf<FlashInfo>(), Hwnd = handle.Handle, Flags = 3 | 12 };
        FlashWindowEx(ref info);
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct FlashInfo { public uint Size; public IntPtr Hwnd; public uint Flags; public uint Count; public uint Timeout; }

    [DllImport("user32.dll")]
    private static extern bool FlashWindowEx(ref FlashInfo info);
}
