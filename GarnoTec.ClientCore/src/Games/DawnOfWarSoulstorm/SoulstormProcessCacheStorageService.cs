/*
 * A process-wide singleton that caches data for the current Soulstorm process. It holds the base
 * addresses of soulstorm.exe and wxpmod.dll, a memory read/write handle, the main module path and
 * the derived working directory. EnsureProcessCache reloads everything when the process ID changes
 * or any required field is still empty. It closes the previous handle and clears FogDisabled
 * first.
 */
using System.Diagnostics;
using GarnoTec.ClientCore.WinApi;
using static GarnoTec.ClientCore.WinApi.Externs;

namespace GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;

public class SoulstormProcessCacheStorageService : IDisposable {
    public static readonly SoulstormProcessCacheStorageService Instance = new();

    private bool _disposedValue;
    private readonly object _locker = new();
    private int _lastProcessId = -1;

    private SoulstormProcessCacheStorageService() {
    }

    public void EnsureProcessCache(Process soulstormProcess) {
        // Fast path without the lock. It relies on _lastProcessId being set only after the fields
        // are filled.
        if (_lastProcessId == soulstormProcess.Id && AllFieldsProperlyInitialized()) {
            return;
        }
        lock (_locker) {
            // Checked again under the lock because another thread may have refreshed the cache
            // while this one waited.
            if (_lastProcessId == soulstormProcess.Id && AllFieldsProperlyInitialized()) {
                return;
            }
            // Refresh drops data the Process object cached earlier, so module and window info is
            // read fresh.
            soulstormProcess.Refresh();

            // Cleanup previous opened handle.
            if (OpenProcessHandle != 0) {
                CloseHandle(OpenProcessHandle);
            }

            // FogDisabled describes the old process, so it is cleared whenever the cache is
            // rebuilt.
            FogDisabled = default;

            UpdateAllFields(soulstormProcess);
            // Set last, so the check outside the lock never takes the old fields for the new process.
            _lastProcessId = soulstormProcess.Id;
        }
    }
    /// <summary>
    /// WorkingDirectory is not required here, so a process in the patch folder still counts as
    /// fully cached.
    /// </summary>
    public bool AllFieldsProperlyInitialized() => SoulstormExeBaseAddr != 0 &&
        WxpmodDllBaseAddr != 0 && OpenProcessHandle != 0 && MainModuleFileName != null;



    private void UpdateAllFields(Process process) {
        // Fields are cleared first, so a failed lookup leaves zero or null, and the next
        // EnsureProcessCache call retries.
        SoulstormExeBaseAddr = 0;
        WxpmodDllBaseAddr = 0;
        OpenProcessHandle = 0;
        MainModuleFileName = null;
        WorkingDirectory = null;


        // try to read soulstorm.exe base.
        SoulstormExeBaseAddr = TryGetModuleBaseAddr(process.Modules, "soulstorm.exe");
        // try to read wxpmod.dll base.
        WxpmodDllBaseAddr = TryGetModuleBaseAddr(process.Modules, "wxpmod.dll");

        // Opens the process with memory read, write and operation rights.
        OpenProcessHandle = OpenProcess((uint)ProcessAccess.VmRead | (uint)ProcessAccess.VmWrite | (uint)ProcessAccess.VmOperation, false, process.Id);


        MainModuleFileName = process.MainModule?.FileName;

        WorkingDirectory = TryGetWorkingDirectory(MainModuleFileName);
    }

    private string TryGetWorkingDirectory(string mainModuleFileName) {
        if (mainModuleFileName == null)
            return null;
        string path = Path.GetDirectoryName(mainModuleFileName);
        // An executable in Config.Patch12Folder gives no working directory, and callers treat that
        // as not found.
        if (path.Equals(Config.Patch12Folder, StringComparison.InvariantCultureIgnoreCase)) {
            return null;
        }
        return path;
    }

    private IntPtr TryGetModuleBaseAddr(ProcessModuleCollection processModules, string moduleName) {
        foreach (ProcessModule module in processModules) {
            // The file name is lower-cased before matching, so the match ignores case only because
            // the module names passed in are lowercase.
            if (module.FileName.ToLower().EndsWith(moduleName)) {
                return module.BaseAddress;
            }
        }
        return IntPtr.Zero;
    }

    public IntPtr SoulstormExeBaseAddr { get; private set; }
    public IntPtr WxpmodDllBaseAddr { get; private set; }
    public IntPtr OpenProcessHandle { get; private set; }
    public string MainModuleFileName { get; private set; }
    public string WorkingDirectory { get; private set; }

    public bool? FogDisabled { get; set; }

    /// <summary>
    /// The handle is closed at most once, guarded by _disposedValue.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
        if (!_disposedValue) {
            CloseHandle(OpenProcessHandle);
            _disposedValue = true;
        }
    }

    ~SoulstormProcessCacheStorageService() {
        Dispose(disposing: false);
    }

    public void Dispose() {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
