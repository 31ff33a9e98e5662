using System.Reflection.PortableExecutable;

namespace GarnoTec.Client.ClientHookCommon.PortableExecutable;

/// <summary>
/// Limits the processors the game runs on through the ProcessAffinityMask of the executable's load
/// configuration, which Windows applies when the process starts. Executables without a load
/// configuration can't be patched: CoreCountLimited gives null for them.
/// </summary>
public static class CoreCountLimitPatcher
{
    // IMAGE_LOAD_CONFIG_DIRECTORY32.ProcessAffinityMask; the directory's first field is its size.
    private const int AffinityMaskOffset = 48;
    private const uint LimitedAffinityMask = 0xFFFF;

    public static bool? CoreCountLimited(string exePath)
    {
        using var stream = File.OpenRead(exePath);
        var at = FindAffinityMask(stream);
        if (at == null)
            return null;
        var mask = new byte[4];
        stream.Position = at.Value;
        stream.ReadExactly(mask);
        return BitConverter.ToUInt32(mask) != 0;
    }

    public static void SetCoreCountLimited(string exePath, bool limited)
    {
        using var stream = File.Open(exePath, FileMode.Open, FileAccess.ReadWrite);
        var at = FindAffinityMask(stream) ?? throw new InvalidDataException("The executable has no load configuration");
        stream.Position = at;
        stream.Write(BitConverter.GetBytes(limited ? LimitedAffinityMask : 0u));
    }

    private static long? FindAffinityMask(Stream stream)
    {
        try
        {
            var headers = new PEHeaders(stream);
            var loadConfig = headers.PEHeader!.LoadConfigTableDirectory;
            if (loadConfig.Size < AffinityMaskOffset + 4)
                return null;
            return PeReader.ToOffset(headers, loadConfig.RelativeVirtualAddress) + AffinityMaskOffset;
        }
        catch (BadImageFormatException)
        {
            return null;
        }
    }
}
