/*
 * Finds Dawn of War Soulstorm installs and the game files the client reads. Find walks every ready
 * drive depth-first with an explicit stack. It goes down only into folders whose names pass
 * CanContainSS and records each folder that IsGameLocation accepts. Progress, Done and Operation
 * change during the walk, so another caller can poll them. The static lookups first try the
 * working directory of a running Soulstorm process, found through shared process caches, and then
 * Options.CurrentDir. Is12 identifies a release by the SHA-256 of the file, and FromRegistry reads
 * the install path from the registry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Communication;
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using Serilog;

namespace GarnoTec.ClientCore;

public class GameSearcher : IProgressTask
{
    private static readonly SoulstormProcessCacheStorageService
        s_soulstormProcessCacheStorageService = SoulstormProcessCacheStorageService.Instance;

    private static readonly ProcessQueryCacheService s_processQueryCacheService = ProcessQueryCacheService.Instance;

    private int completed;

    public List<string> foundLocations;

    private int totalCount;

    /// <summary>
    /// totalCount grows as folders are found, so the ratio can drop mid-walk. For example, two
    /// drives start at 0/2; popping one that has three matching children gives 1/5. With no ready
    /// drive it reads 1 once Done is set.
    /// </summary>
    public float Progress
    {
        get
        {
            if (totalCount == 0)
                return Done ? 1 : 0;
            return (float) completed / totalCount;
        }
    }

    public string Name => "Поиск игры";

    public bool Done { get; private set; }

    public string Operation { get; private set; } = "";

    /// <summary>
    /// All state is reset at the start, so Find can be run again; foundLocations is a new list each
    /// time.
    /// </summary>
    public void Find()
    {
        Done = false;
        totalCount = 0;
        completed = 0;
        foundLocations = new List<string>();
        // Holds full child paths, so no folder is pushed twice even if it is reached again.
        var visitedDirectories = new HashSet<string>();
        var directories = new Stack<string>();
        foreach (var drive in DriveInfo.GetDrives())
            if (drive.IsReady)
            {
                totalCount++;
                directories.Push(drive.RootDirectory.FullName);
            }

        // The try wraps one folder. A folder that can't be listed is logged and skipped, and
        // completed has already counted it, so progress still moves.
        while (directories.Count > 0)
            try
            {
                completed++;
                Operation = directories.Pop();
                if (IsGameLocation(Operation))
                    foundLocations.Add(Operation);
                var subdirectories = Directory.GetDirectories(Operation);
                foreach (var childDirectory in subdirectories)
                {
                    // Takes the last part of a Windows path. The name filter tests only this child
                    // name; drive roots are always walked.
                    var parts = childDirectory.Split('\\');
                    var name = parts[parts.Length - 1];
                    // A game folder under a parent whose name fails the filter is never reached.
                    if (!CanContainSS(name) || !visitedDirectories.Add(childDirectory))
                        continue;
                    directories.Push(childDirectory);
                    totalCount++;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while starting the game");
            }

        Done = true;
    }

    /// <summary>
    /// Hashes the file's contents and compares the result, Base64-encoded, with a fixed set. A null
    /// path, a missing file or any read error gives false.
    /// </summary>
    public static bool Is12(string path)
    {
        if (path == null)
            return false;

        try
        {
            if (!File.Exists(path))
                return false;

            string[] releaseHashes12 =
            {
                "4FSAt/DCAPs+umm0ovQsS7fTDPqf1lAR8TaEs0Aa1TA=",
                "nY9XJR28EBmLu43jN99C5820tbd+O9jB8HdrSu50Gy0="
            };

            var hashes = new HashSet<string>(releaseHashes12);
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 81920))
            {
                var hash = Convert.ToBase64String(SHA256.HashData(stream));
                return hashes.Contains(hash);
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Error while checking if game directory is 1.2");
            return false;
        }
    }

    /// <summary>
    /// The configured directory is tried only if the process lookup gives null.
    /// </summary>
    public static LastFileOperationModel GetLatestTestStatsLua(int processScanDelay)
    {
        return GetLatestTestStatsLua(WorkingDirectoryFromGameProcess(processScanDelay))
               ?? GetLatestTestStatsLua(Options.CurrentDir?.Location);
    }

    public static string GetEngineUcs(int processScanDelay)
    {
        return GetEngineUcs(WorkingDirectoryFromGameProcess(processScanDelay))
               ?? GetEngineUcs(Options.CurrentDir.Location);
    }

    /// <summary>
    /// Gathers warnings.log candidates from both places and returns the path with the latest write
    /// time. On a tie, First keeps the process-directory one, which is added first.
    /// </summary>
    public static string GetWarningsLog(int processScanDelay)
    {
        var files = new List<LastFileOperationModel>();

        var fromProcess = WorkingDirectoryFromGameProcess(processScanDelay);
        if (!string.IsNullOrWhiteSpace(fromProcess))
        {
            files.Add(GetFileDate(Path.Combine(fromProcess, "warnings.log")));
        }

        if (Options.CurrentDir?.Location != null)
        {
            files.Add(GetFileDate(Path.Combine(Options.CurrentDir.Location, "warnings.log")));
        }

        files = files.Where(x => x != null).ToList();

        if (files.Count > 0)
        {
            return files
                .First(r => r.OperationDate.Ticks == files.Max(x => x.OperationDate.Ticks))
                .Path;
        }

        return null;
    }

    /// <summary>
    /// File.GetLastWriteTime does not throw for a missing file; it returns a 1601 date in local
    /// time. Such a path still comes back as a candidate, but it loses to any file that exists.
    /// </summary>
    private static LastFileOperationModel GetFileDate(string path)
    {
        try
        {
            var modified = File.GetLastWriteTime(path);

            return new LastFileOperationModel()
            {
                OperationDate = modified, 
                Path = path
            };
        }
        catch { }

        return null;
    }

    private static string GetEngineUcs(string path)
    {
        if (path == null)
            return null;

        var ucsPath = Path.Combine(path, "Engine", "Locale", "English", "Engine.ucs");
        if (!File.Exists(ucsPath))
            return null;

        return ucsPath;
    }

    /// <summary>
    /// Scans each profile folder under Profiles for testStats.Lua and keeps the newest. The 1950
    /// sentinel means none was found. A missing file reports a 1601 date, older than the sentinel,
    /// so it is never picked.
    /// </summary>
    private static LastFileOperationModel GetLatestTestStatsLua(string path)
    {
        if (path == null || !Directory.Exists(Path.Combine(path, "Profiles")))
            return null;

        var latest = new LastFileOperationModel
        {
            OperationDate = new DateTime(1950, 1, 1),
        };

        foreach (var directory in Directory.GetDirectories(Path.Combine(path, "Profiles")))
            try
            {
                var modified = File.GetLastWriteTime(Path.Combine(directory, "testStats.Lua"));
                if (modified > latest.OperationDate)
                {
                    latest.OperationDate = modified;
                    latest.Path = Path.Combine(directory, "testStats.Lua");
                }
            }
            catch
            {
            }

        if (latest.OperationDate == new DateTime(1950, 1, 1))
            return null;

        return latest;
    }

    /// <summary>
    /// Takes the first process named Soulstorm, with processScanDelay passed to the cache service.
    /// It then reads the working directory from the storage service after EnsureProcessCache.
    /// Errors are logged and give null.
    /// </summary>
    private static string WorkingDirectoryFromGameProcess(int processScanDelay)
    {
        try
        {
            var process = s_processQueryCacheService.GetProcesses("Soulstorm", processScanDelay)
                .FirstOrDefault();

            if (process == null)
                return null;
            s_soulstormProcessCacheStorageService.EnsureProcessCache(process);

            return s_soulstormProcessCacheStorageService.WorkingDirectory;
        }
        catch (Exception e)
        {
            Log.Error(e, "Error while finding game path from process");
        }

        return null;
    }

    /// <summary>
    /// Reads the 32-bit registry view of the machine key. Trailing backslashes are trimmed, so
    /// "C:\Games\SS\\" becomes "C:\Games\SS". A missing key or value, or any failure, gives null.
    /// </summary>
    public static string FromRegistry()
    {
        try
        {
            var path = (string)Registry.GetValue(
                "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\thq\\dawn of war - soulstorm",
                "installlocation", null);

            if (path == null)
                return null;

            while (path.EndsWith("\\"))
                path = path.Substring(0, path.Length - 1);

            return path;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// All four entries must exist. The executable alone isn't enough.
    /// </summary>
    public static bool IsGameLocation(string path)
    {
        if (path == null)
            return false;

        return File.Exists(Path.Combine(path, "Soulstorm.exe"))
               && Directory.Exists(Path.Combine(path, "DXP2"))
               && Directory.Exists(Path.Combine(path, "W40K"))
               && Directory.Exists(Path.Combine(path, "Engine"));
    }

    /// <summary>
    /// Lower-cases the name with the current culture, then matches substrings. "windows" anywhere
    /// rejects the name first, even if a keyword also matches. For example, "Program Files" passes
    /// on "program", and "Windows Kits" fails.
    /// </summary>
    public static bool CanContainSS(string directory)
    {
        if (directory == null)
            return false;
        var name = directory.ToLower();
        if (name.Contains("windows"))
            return false;
        return name.Contains("ss") ||
               name.Contains("сс") ||
               name.Contains("steam") ||
               name.Contains("game") ||
               name.Contains("игр") ||
               name.Contains("thq") ||
               name.Contains("buka") ||
               name.Contains("бука") ||
               name.Contains("program") ||
               name.Contains("прог") ||
               name.Contains("steam") ||
               name.Contains("common") ||
               name.Contains("dawn") ||
               name.Contains("dow") ||
               name.Contains("дов") ||
               name.Contains("warham") ||
               name.Contains("wah") ||
               name.Contains("вар") ||
               name.Contains("вах") ||
               name.Contains("соул") ||
               name.Contains("40") ||
               name.Contains("soul") ||
               name.Contains("library") ||
               name.Contains("play");
    }
}
