namespace GarnoTec.ClientCore.Util;

public static class DriveInfoHelper
{
    public static bool RequireFreeSpace(params (char drive, long bytes)[] requirements) =>
        requirements.GroupBy(x => GetDrive(x.drive).Name).All(g => DriveHasEnoughSpace(g.First().drive, g.Sum(x => x.bytes)));

    public static bool DriveHasEnoughSpace(char drive, long bytes) => GetDrive(drive).AvailableFreeSpace >= bytes;

    /// <summary>
    /// The drive of that letter; on a machine without one, the drive holding the app folder.
    /// </summary>
    private static DriveInfo GetDrive(char drive) =>
        DriveInfo.GetDrives().FirstOrDefault(d => d.Name.Equals($"{drive}:\\", StringComparison.OrdinalIgnoreCase))
        ?? DriveInfo.GetDrives().Where(d => Config.GarnoTecFolder.StartsWith(d.RootDirectory.FullName)).MaxBy(d => d.RootDirectory.FullName.Length);
}
