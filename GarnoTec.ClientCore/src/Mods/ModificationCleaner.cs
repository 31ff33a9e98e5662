using Serilog;
using System.IO;

namespace GarnoTec.ClientCore.Mods
{
    public class ModificationCleaner
    {
        public void CleanExtraFiles(Communication.ModContent modContent, string installDir)
        {
            // Если все ОК - удаляем лишние файлы.
            if (modContent.Folders.Count == 0)
                return;

            // The root gets a trailing separator so that a sibling directory such as "game2" does
            // not pass the prefix check for "game".
            var installRoot = Path.TrimEndingDirectorySeparator(Path.GetFullPath(Path.Combine(installDir, ".")))
                + Path.DirectorySeparatorChar;

            // Получаем список файлов.
            foreach (var folder in modContent.ExclusiveFolderPaths)
            {
                var absoluteFolderPath = Path.Combine(installDir, folder);
                var fullFolderPath = Path.GetFullPath(absoluteFolderPath);
                if (fullFolderPath.Length <= installRoot.Length
                    || !fullFolderPath.StartsWith(installRoot, System.StringComparison.OrdinalIgnoreCase))
                {
                    Log.Error("Folder {Dir} is outside of install directory", absoluteFolderPath);
                    continue;
                }
                if (Directory.Exists(absoluteFolderPath))
                {
                    // Папки, присутствующие в папке, но не присутствующие в файле - удаляются.
                    foreach (var dir in Directory.EnumerateDirectories(absoluteFolderPath, "*", SearchOption.AllDirectories))
                    {
                        // Folders is keyed by each directory's path relative to the install folder.
                        if (!modContent.Folders.ContainsKey(Path.GetRelativePath(installDir, dir)))
                        {
                            Directory.Delete(dir, true);
                            Log.Information("Deleted extra dir {Dir}", dir);
                        }
                    }

                    // Файлы, присутствующие в папке, но не присутствующие в файле - удаляются.
                    foreach (var file in Directory.EnumerateFiles(absoluteFolderPath, "*", SearchOption.AllDirectories))
                    {
                        // Files are keyed by their path relative to the install folder.
                        if (!modContent.Files.ContainsKey(Path.GetRelativePath(installDir, file)))
                        {
                            File.Delete(file);
                            Log.Information("Deleted extra file {File}", file);
                        }
                    }
                }
            }
        }
    }
}
