/*
 * Works out once, when the class is first used, where the client keeps its files on this machine.
 * It reads the user's app-data, desktop and shared start-menu folders from the operating system.
 * All client data sits in one folder under app-data. Static readonly fields are set in the order
 * they are written, so each path can build on one declared above it.
 */
using System;
using System.IO;

namespace GarnoTec.ClientCore;

public static class Config
{
    public const string SeqAddress = "http://log.gamelobby.example:5341";
    
    /// <summary>
    /// Must stay above GarnoTecFolder: if the fields were reordered, Path.Combine would be given a
    /// null and the type initializer would throw.
    /// </summary>
    public static readonly string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
    public static readonly string DesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
    public static readonly string StartMenuPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);
    
    /// <summary>
    /// Ends in a directory separator, so a file name can be appended directly. Path.Combine accepts
    /// it either with or without one.
    /// </summary>
    public static readonly string GarnoTecFolder = Path.Combine(AppDataPath, "GarnoTec") + Path.DirectorySeparatorChar;
    public static readonly string OptionsPath = Path.Combine(GarnoTecFolder, "options.txt");
    public static readonly string CacheFolder = Path.Combine(GarnoTecFolder, "Cache");
    public static readonly string MapsCacheFolder = Path.Combine(CacheFolder, "Maps");
    public static readonly string Patch12Folder = Path.Combine(GarnoTecFolder, "Patch12");
    public static readonly string Patch12Exe = Path.Combine(Patch12Folder, @"Soulstorm.exe");
    public static readonly string UiStatePath = Path.Combine(GarnoTecFolder, "uistate.json");

    /// <summary>
    /// True only when 32 or more logical processors are reported; a 16-thread machine gets false.
    /// </summary>
    public static readonly bool CoreCountLimiterPatchDefault = Environment.ProcessorCount >= 32;
}
