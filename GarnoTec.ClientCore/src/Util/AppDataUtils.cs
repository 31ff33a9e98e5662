/*
 * Measures the cache folder by summing the sizes of every file in all subfolders, in bytes. A
 * missing folder counts as 0, and deleting it then does nothing.
 */
namespace GarnoTec.ClientCore.Util;

public static class AppDataUtils
{
    public static long GetCacheSize() => Directory.Exists(Config.CacheFolder)
        ? new DirectoryInfo(Config.CacheFolder).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length)
        : 0;

    public static void DeleteCache()
    {
        if (Directory.Exists(Config.CacheFolder))
            Directory.Delete(Config.CacheFolder, true);
    }
}
