/*
 * Loads a whole PE image from a stream into memory, parses its headers with PEHeaders and walks
 * the import directory to list the names of the modules it imports. ReadPe copies the stream to
 * its end and disposes it unless leaveOpen was given, so a reader serves one read.
 */
using System.Reflection.PortableExecutable;
using System.Text;

namespace GarnoTec.Client.ClientHookCommon.PortableExecutable;

/// <summary>
/// Reads the headers and the import table of a PE file.
/// </summary>
public class PeReader
{
    private readonly Stream _stream;
    private readonly bool _leaveOpen;

    public PeReader(Stream stream, bool leaveOpen)
    {
        _stream = stream;
        _leaveOpen = leaveOpen;
    }

    public PeFile ReadPe()
    {
        var file = new MemoryStream();
        _stream.CopyTo(file);
        if (!_leaveOpen)
            _stream.Dispose();
        var image = file.ToArray();
        var headers = new PEHeaders(new MemoryStream(image));
        var modules = new List<string>();
        var importTable = headers.PEHeader!.ImportTableDirectory;
        if (importTable.Size > 0)
        {
            // IMAGE_IMPORT_DESCRIPTOR is 20 bytes; Name is the RVA at offset 12; a zero entry ends the table.
            for (int at = ToOffset(headers, importTable.RelativeVirtualAddress); BitConverter.ToInt32(image, at + 12) is var nameRva && nameRva != 0; at += 20)
            {
                int name = ToOffset(headers, nameRva);
                modules.Add(Encoding.ASCII.GetString(image, name, Array.IndexOf(image, (byte)0, name) - name));
            }
        }
        return new PeFile(headers, modules);
    }

    internal static int ToOffset(PEHeaders headers, int rva)
    {
        // A section's extent is the larger of VirtualSize and SizeOfRawData. For example, rva
        // 0x2010 in a section at 0x2000 whose raw data starts at 0x400 gives file offset 0x410.
        // First throws when no section holds rva.
        var section = headers.SectionHeaders.First(s => rva >= s.VirtualAddress && rva < s.VirtualAddress + Math.Max(s.VirtualSize, s.SizeOfRawData));
        return rva - section.VirtualAddress + section.PointerToRawData;
    }
}

public record PeFile(PEHeaders Headers, IEnumerable<string> ImportedModules);
