/*
 * Removes folders and files under the mod's regular folders that the ModContent does not list,
 * comparing relative paths in lower case. The constructor loads the known names; one run makes a
 * folder pass and then a file pass, each counting one progress step per regular folder.
 */
using Communication.Enums;
using static Communication.ModContent;

namespace GarnoTec.ClientCore.Mods;

internal class StrictFilesDeleter : PipelineProcessor<object, object>
{
  private string path;
  private Communication.ModContent modContent;
  private HashSet<string> gameFolders = new HashSet<string>();
  private HashSet<string> gameFiles = new HashSet<string>();

  public StrictFilesDeleter(Communication.ModContent modContent, string path) : base()
  {
    Name = "DeleteExtraFiles";
    this.modContent = modContent;
    this.path = path;
    //loading recognized files and folders
    foreach (var i in modContent.Folders)
    {
      gameFolders.Add(i.Key.ToLower());
    }
    foreach (var i in modContent.Files)
    {
      gameFiles.Add(i.Key.ToLower());
    }
  }

  protected override void RunInternal()
  {
    string[] mainFolders = modContent.Folders.Where(x => x.Value == FolderType.Regular && IsInsideFolder(path, x.Key)).Select(x => x.Key).ToArray();
    // Two steps per folder, one in each pass; this overwrites any count made through Add.
    totalCount = mainFolders.Length * 2;
    //deleting folders
    for (int i = 0; i < mainFolders.Length; i++)
    {
      curCount++;
      if (Directory.Exists(path + "\\" + mainFolders[i]))
      {
        foreach (var j in Directory.GetDirectories(path + "\\" + mainFolders[i], "*.*", SearchOption.AllDirectories))
        {
          // Strips the root and its separator: with path "C:\Game", "C:\Game\Data\Extra" becomes
          // "data\extra". The existence check skips folders already removed when an unlisted
          // parent was deleted recursively.
          if (!gameFolders.Contains(j.Substring(path.Length + 1).ToLower()) && Directory.Exists(j))
          {
            Operation = j;
            Directory.Delete(j, true);
          }
        }
      }
    }
    //deleting files
    for (int i = 0; i < mainFolders.Length; i++)
    {
      curCount++;
      if (Directory.Exists(path + "\\" + mainFolders[i]))
      {
        foreach (var j in Directory.GetFiles(path + "\\" + mainFolders[i], "*.*", SearchOption.AllDirectories))
        {
          if (!gameFiles.Contains(j.Substring(path.Length + 1).ToLower()))
          {
            Operation = j;
            File.Delete(j);
          }
        }
      }
    }
  }

  private static bool IsInsideFolder(string basePath, string relativePath)
  {
    string root = Path.GetFullPath(basePath + "\\");
    if (!Path.EndsInDirectorySeparator(root)) root += Path.DirectorySeparatorChar;
    string full = Path.GetFullPath(basePath + "\\" + relativePath);
    return full.Length > root.Length && full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
  }
}
