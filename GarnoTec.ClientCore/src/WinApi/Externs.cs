/*
 * Declares the Windows calls for opening another process, reading, writing and reprotecting its
 * memory, and for restoring a window, with the values they take. Memory addresses are passed as
 * int, so only the lower 32-bit address range can be reached. Handles from OpenProcess are
 * released with CloseHandle.
 */
using System.Runtime.InteropServices;

namespace GarnoTec.ClientCore.WinApi;

public static class Externs
{
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern IntPtr OpenProcess(uint processAccess, bool inheritHandle, int processId);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool CloseHandle(IntPtr handle);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool ReadProcessMemory(IntPtr process, int baseAddress, byte[] buffer, int size, out int bytesRead);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern unsafe bool ReadProcessMemory(IntPtr process, int baseAddress, byte* buffer, int size, out int bytesRead);

    public static unsafe bool ReadProcessMemory(IntPtr process, int baseAddress, Span<byte> buffer, int size, out int bytesRead)
    {
        // Slicing to size makes a size larger than the span, or a negative one, throw before the
        // native call, so the native side never writes past the buffer.
        fixed (byte* p = buffer[..size])
            return ReadProcessMemory(process, baseAddress, p, size, out bytesRead);
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool WriteProcessMemory(IntPtr process, int baseAddress, byte[] buffer, int size, out int bytesWritten);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool VirtualProtectEx(IntPtr process, int address, int size, int newProtect, out int oldProtect);

    [DllImport("user32.dll")]
    public static extern bool ShowWindow(IntPtr hWnd, WindowShowStyle cmdShow);

    [DllImport("user32.dll")]
    public static extern bool IsIconic(IntPtr hWnd);
}

/// <summary>
/// The values combine with |: VmRead | VmWrite gives 0x30 for OpenProcess.
/// </summary>
[Flags]
public enum ProcessAccess : uint
{
    VmOperation = 0x8,
    VmRead = 0x10,
    VmWrite = 0x20,
}

public enum WindowShowStyle
{
    /// <summary>
    /// ShowWindow with 9 brings a minimized window back to its earlier size and position.
    /// </summary>
    Restore = 9,
}
