using System.Reflection.PortableExecutable;

namespace GarnoTec.Client.ClientHookCommon.PortableExecutable;

/// <summary>
/// Sets or clears IMAGE_FILE_LARGE_ADDRESS_AWARE in the COFF header, so a 32-bit game may use up
/// to 4 GB of address space on a 64-bit system.
/// </summary>
public static class LaaPatcher
{
    // Characteristics is the last field of the 20-byte COFF header.
    private const int CharacteristicsOffset = 18;

    /// <summary>
    /// Null for a file that is no PE executable: its state can't be told, and it can't be patched.
    /// </summary>
    public static bool? IsLargeAddressAware(string exePath)
    {
        using var stream = File.OpenRead(exePath);
        try
        {
            return new PEHeaders(stream).CoffHeader.Characteristics.HasFlag(Characteristics.LargeAddressAware);
        }
        catch (BadImageFormatException)
        {
            return null;
        }
    }

    public static void SetPatchEnabled(string exePath, bool enabled)
    {
        using var stream = File.Open(exePath, FileMode.Open, FileAccess.ReadWrite);
        var headers = new PEHeaders(stream);
        var characteristics = headers.CoffHeader.Characteristics;
        characteristics = enabled ? characteristics | Characteristics.LargeAddressAware : characteristics & ~Characteristics.LargeAddressAware;
        stream.Position = headers.CoffHeaderStartOffset + CharacteristicsOffset;
        stream.Write(BitConverter.GetBytes((ushort)characteristics));
    }
}
