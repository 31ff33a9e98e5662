/*
 * Describes one mod entry found for the game; the shared VanillaSoulstorm instance stands for the
 * base game, using the folder "dxp2".
 */
using System;
using System.Text.Json;

namespace GarnoTec.ClientCore.Models;

public class ModFileModel
{
    /// <summary>
    /// Its LastWrite is the UTC time the type was first initialized, not a file time.
    /// </summary>
    public static readonly ModFileModel VanillaSoulstorm = new(fileName: "dxp2", uiName: "Dawn of War - Soulstorm", modFolder: "dxp2", playable: true, datetime: DateTime.UtcNow);

    public string FileName { get; set; }
    public string UiName { get; set; }
    public string ModFolder { get; set; }
    public bool Playable { get; set; }
    public DateTime LastWrite { get; set; }
    public string Version { get; set; } = "";
    public string RequiredMods { get; set; } = "";

    /// <summary>
    /// Vanilla is detected by an exact, case-sensitive match on FileName only.
    /// </summary>
    public bool IsVanilla => FileName == "dxp2";

    public ModFileModel(string fileName, string uiName, string modFolder, bool playable, DateTime datetime)
    {
        FileName = fileName;
        UiName = uiName;
        ModFolder = modFolder;
        Playable = playable;
        LastWrite = datetime;
    }
}
