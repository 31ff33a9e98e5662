/*
 * Installs, verifies and uninstalls a mod described by a ModContent in a target folder, and
 * fetches that ModContent from a local gzip cache or the storage server. The constructor chains
 * the stages so the game files scanner feeds the downloader, which feeds the unpacker, while a
 * separate deleter removes unlisted files; Install runs them concurrently. Verification either
 * checks file existence directly or reruns the scanner against a collecting output and counts what
 * it emits. Uninstall works in the background and reports through a progress model that the caller
 * polls.
 */
using Communication;
using Communication.Enums;
using GarnoTec.Api.Server;
using GarnoTec.ClientCore.CommonClientClasses;
using GarnoTec.ClientCore.Models;
using GarnoTec.Mods;
using Serilog;
using static Communication.ModContent;

namespace GarnoTec.ClientCore.Mods;

public class ModInstaller : IModInstaller
{
  private string path;
  public Communication.ModContent content;
  private GameFilesScanner gameFilesScanner;
  private string archPath;
  private ModFilesDownloader modFilesDownloader;
  private ModFilesUnpacker modFilesUnpacker;
  private StrictFilesDeleter strictFilesDeleter;
  /// <summary>
  /// Shared static client taken from Server.hc, used by GetContent to download content from
  /// storage.
  /// </summary>
  private static readonly ServerHttpClient _garnoTecHttpClient = Server.hc;

  /// <summary>
  /// Builds a new array on every read, in the order scanner, deleter, downloader, unpacker.
  /// </summary>
  public IProgressTask[] Progress { get { return new IProgressTask[] { gameFilesScanner, strictFilesDeleter, modFilesDownloader, modFilesUnpacker }; } }
  public ModInstaller(string path, Communication.ModContent content, string archPath)
  {
    this.content = content;
    // Relative paths are resolved against the current directory, so the deleter and IsInsideFolder
    // work from an absolute root.
    path = Path.IsPathRooted(path) ? path : Path.GetFullPath(path);
    this.path = path;
    this.archPath = archPath;
    // Each stage is created after the stage it outputs to: unpacker before downloader, downloader
    // before scanner.
    strictFilesDeleter = new StrictFilesDeleter(content, path);
    modFilesUnpacker = new ModFilesUnpacker(path, archPath);
    modFilesDownloader = new ModFilesDownloader(archPath, modFilesUnpacker);
    gameFilesScanner = new GameFilesScanner(content, modFilesDownloader, path, true);
  }

  /// <summary>
  /// Installs files from mod description to <paramref name="path"/>
  /// </summary>
  public async Task Install()
  {
    try
    {
      List<Task> tasks = new List<Task>();
      int thrCount = Environment.ProcessorCount;
      // Deleter and downloader run with one worker; scanner and unpacker get one worker per
      // processor.
      tasks.Add(strictFilesDeleter.Run(1));
      tasks.Add(gameFilesScanner.Run(thrCount));
      tasks.Add(modFilesDownloader.Run(1));
      // The unpacker starts only once the scanner's task has completed; if the scanner throws, the
      // exception surfaces here and the unpacker never starts.
      await tasks[1];
      tasks.Add(modFilesUnpacker.Run(thrCount));
      // Awaits in list order; the first faulted task ends the loop, and its exception is logged
      // and rethrown.
      foreach (Task task in tasks)
      {
        await task;
      }
    }
    catch (Exception ex)
    {
      Log.Error(ex, "Error while installing mod");
      throw;
    }
    finally
    {
      // Runs on success and failure alike; delete errors are swallowed so they cannot replace the
      // original exception.
      foreach (var file in modFilesUnpacker.corruptFiles)
      {
        try { File.Delete(file); } catch { }
      }
    }
  }

  /// <summary>
  /// Keys each need by the first character of the path, taken as a drive letter. Example: archPath
  /// "D:\cache" and path "D:\Games" both map to "d", which then needs packedSize plus unpackedSize.
  /// </summary>
  public string CheckFreeSpace(long packedSize, long unpackedSize)
  {
    Dictionary<string, long> spaceNeeded = new();
    spaceNeeded[archPath.Substring(0, 1).ToLower()] = packedSize;

    if (spaceNeeded.ContainsKey(path.Substring(0, 1).ToLower()))
    {
      spaceNeeded[path.Substring(0, 1).ToLower()] += unpackedSize;
    }
    else
    {
      spaceNeeded[path.Substring(0, 1).ToLower()] = unpackedSize;
    }


    // Returns the key of the first drive whose free space is below its need, or null when every
    // drive has enough.
    return spaceNeeded.FirstOrDefault(x => new DriveInfo(x.Key).AvailableFreeSpace < x.Value).Key;
  }

  /// <summary>
  /// Checks if all required files exists in <paramref name="path"/>
  /// </summary>
  /// <returns>true if all files exist, false - otherwise</returns>
  public async Task<bool> VerifyFast()
  {
    // Runs on the thread pool and stops at the first missing file.
    return await Task.Run(new Func<bool>(() =>
    {
      bool returns = true;
      foreach (var i in content.Files)
      {
        if (!File.Exists(path + "\\" + i.Key))
        {
          returns = false;
          break;
        }
      }
      return returns;
    }));
  }

  /// <summary>
  /// Checks if all required files are contained in <paramref name="path"/>
  /// </summary>
  /// <returns></returns>
  public async Task<bool> VerifySlow()
  {
    DummyOutput<KeyValuePair<string, Communication.ModContent.FileDescription>> returns = new DummyOutput<KeyValuePair<string, Communication.ModContent.FileDescription>>();
    // Passing false and a collecting output means nothing is downloaded; every entry the scanner
    // emits counts as a mismatch.
    GameFilesScanner gameFilesScanner = new GameFilesScanner(content, returns, path, false);
    await gameFilesScanner.Run(Environment.ProcessorCount);
    return returns.values.Count == 0;
  }
  public async Task<int> VerifyFastCount()
  {
    return await Task.Run(new Func<int>(() =>
    {
      int returns = 0;
      foreach (var i in content.Files)
      {
        if (File.Exists(path + "\\" + i.Key))
        {
          returns++;
        }
      }
      return returns;
    }));
  }

  public async Task<int> VerifySlowCount()
  {
    DummyOutput<KeyValuePair<string, Communication.ModContent.FileDescription>> returns = new DummyOutput<KeyValuePair<string, Communication.ModContent.FileDescription>>();
    GameFilesScanner gameFilesScanner = new GameFilesScanner(content, returns, path, false);
    await gameFilesScanner.Run(Environment.ProcessorCount);
    // Example: 10 listed files with 3 emitted by the scanner gives 7.
    return content.Files.Count - returns.values.Count;
  }

  /// <summary>
  /// Deletes files and folder mentioned in <see cref="content"/> from <paramref name="path"/>
  /// </summary>
  public ProgressTaskModel Uninstall()
  {
    // The model is returned at once while deletion continues in the background; callers poll
    // Progress and Done.
    ProgressTaskModel returns = new ProgressTaskModel(0, "", "ModUninstalling", false);
    Task.Factory.StartNew(() =>
    {
      try
      {
        float filesCount = 0;
        //Delete only files that can be deleted.
        var regularFiles = content.Files.Where(x => x.Value.DeleteOnUninstall).ToArray();
        var regularFolders = content.Folders.Where(x => x.Value == FolderType.Regular).ToArray();

        //order in descending order by their lengths. This is done so that folders
        //will be deleted from the most nested
        Array.Sort(regularFolders, (a, b) => -a.Key.Length.CompareTo(b.Key.Length));

        foreach (var i in regularFiles)
        {
          filesCount++;
          // Files and folders share one scale: with 3 files and 1 folder, the first file gives
          // 0.25. If both are empty, neither loop runs and Progress stays 0.
          returns.Progress = filesCount / (regularFiles.Length + regularFolders.Length);
          if (IsInsideFolder(path, i.Key) && File.Exists(path + "\\" + i.Key))
          {
            File.Delete(path + "\\" + i.Key);
          }
        }
        foreach (var i in regularFolders.Where(x => x.Value == FolderType.Regular))
        {
          filesCount++;
          returns.Progress = filesCount / (regularFiles.Length + regularFolders.Length);
          // Entries that resolve outside the install folder, such as "..\x", are skipped.
          if (!IsInsideFolder(path, i.Key)) continue;
          //Try to delete folder even if it doesn't exist. Catch and handle exception in case we cannot delete directory.
          try { Directory.Delete(path + "\\" + i.Key, true); }
          catch (Exception ex)
          {
            Log.Error(ex, "Could not delete mod folder {modFolder}", i.Key);
          }
        }
        // Done is set on both success and failure, so a polling caller always sees the end.
        returns.Done = true;
      }
      catch (Exception ex)
      {
        returns.Done = true;
        Log.Error(ex, "Error occured while uninstalling mod");
      }
    });
    return returns;
  }

  /// <summary>
  /// Adds a trailing separator so "C:\GameX" does not pass as inside "C:\Game"; full must be
  /// strictly longer than the root, so an empty relative path, resolving to the root itself,
  /// returns false. Example: base "C:\Game" with "..\Other\a.txt" resolves to "C:\Other\a.txt" and
  /// is rejected.
  /// </summary>
  private static bool IsInsideFolder(string basePath, string relativePath)
  {
    string root = Path.GetFullPath(basePath + "\\");
    if (!Path.EndsInDirectorySeparator(root)) root += Path.DirectorySeparatorChar;
    string full = Path.GetFullPath(basePath + "\\" + relativePath);
    return full.Length > root.Length && full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
  }
  /// <summary>
  /// Tries to get the modContent file. Firstly, tries to read it from <paramref name="archPath"/> cache. If this file is not existing, downloads it from the storage server
  /// </summary>
  public static async Task<ModContent> GetContent(Id32 hash, string archPath)
  {
    string curFileName = hash.ToHEXString();
    // Cache layout uses the first two and next two hex characters as folders: "ab12cd..." is
    // stored as archPath\ab\12\ab12cd....gz.
    string filePath = curFileName.Substring(0, 2) + "\\" + curFileName.Substring(2, 2);
    ModContent returns = null;
    if (archPath != null)
    {
      if (File.Exists($"{archPath}\\{filePath}\\{curFileName}.gz"))
      {
        try
        {
          // A read failure is only logged; returns stays null and the content is downloaded
          // instead.
          returns = ReadContentFromCache(hash, archPath);
        }
        catch (Exception ex)
        {
          Log.Error(ex, "Error occured during modcontent acquisition");
        }
      }
    }

    if (returns == null)
    {
      var bytes = await (_garnoTecHttpClient.DownloadBytesFromStorage(hash));
      // Parsing happens before caching, so bytes that fail to parse throw here and are never
      // written.
      returns = GarnoTecMods.ReadModContentFromGzippedStream(new MemoryStream(bytes) { Position = 0 }, null);


      if (archPath != null)
      {
        try
        {
          // Caching errors are logged and ignored; the parsed content is still returned. With a
          // null archPath nothing is read from or written to the cache.
          if (!Directory.Exists(archPath + "\\" + filePath)) Directory.CreateDirectory(archPath + "\\" + filePath);
          File.WriteAllBytes($"{archPath}\\{filePath}\\{curFileName}.gz", bytes);
        }
        catch (Exception ex)
        {
          Log.Error(ex, "Error occured during modcontent local caching");
        }
      }
    }
    return returns;
  }
  /// <summary>
  /// Wrapper function for ModContent acquisition. Firstly, downloads the mod description from the server.
  /// </summary>
  public static async Task<ModContent> ReadContentFromModId(int modId, string archPath)
  {
    ModDescription modDescription = await Server.DownloadModDescription(modId, 0);
    // Records the mod's content hash in Options before fetching the content itself.
    Options.AddModContent(modId, new Id32(modDescription.ModContentHash));
    return await GetContent(new Id32(modDescription.ModContentHash), archPath);
  }

  public static ModContent ReadContentFromCache(Id32 modContentHash, string archPath)
  {
    string fName = modContentHash.ToHEXString() + ".gz";
    // Uses the same two-level layout as GetContent; a missing file throws, and the stream is
    // disposed after parsing.
    using var fs = File.OpenRead($"{archPath}\\{fName.Substring(0, 2)}\\{fName.Substring(2, 2)}\\{fName}");
    return GarnoTecMods.ReadModContentFromGzippedStream(fs, modContentHash);
  }
}
