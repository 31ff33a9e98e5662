/*
 * Collects raw hardware identifier strings and converts them into an HWID made of GUIDs.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Communication;

namespace GarnoTec.ClientCore.Models;

public class RawHwid
{
    public string CpuIdentifier { get; set; }
    public string ProductIdentifier { get; set; }
    public string[] HddIdentifier { get; set; }
    public string BiosIdentifier { get; set; }

    public override string ToString() =>
        $"CPU >> {CpuIdentifier}\nProduct >> {ProductIdentifier}\nHDD >> {string.Join(", ", HddIdentifier)}\nBios >> {BiosIdentifier}";

    public HWID ToHWID()
    {
        // One hasher instance is reused for every field and disk.
        var sha256 = SHA256.Create();

        return new HWID
        {
            Assembler = StringToGuid(ProductIdentifier, sha256),
            Bios = StringToGuid(BiosIdentifier, sha256),
            Cpu = StringToGuid(CpuIdentifier, sha256),
            Disk = HddIdentifier.Select(x => StringToGuid(x, sha256)).ToList()
        };
    }

    private static Guid StringToGuid(string val, SHA256 hasher)
    {
        // The string is encoded as UTF-16, hashed with SHA-256, and the first 16 of the 32 bytes
        // form the Guid. Equal inputs therefore always give equal Guids.
        return new Guid(hasher.ComputeHash(Encoding.Unicode.GetBytes(val)).Take(16).ToArray());
    }
}
