/*
 * A mod catalogue entry, a map that points to its full mod entry, and a lite form that holds only
 * id, authors and name.
 */
using Communication.Enums;

namespace Communication;

public class ModDescription
{
    public int Id { get; set; }
    public string Authors { get; set; }
    public string Description { get; set; }
    public string WebPage { get; set; }
    public string ModName { get; set; }
    public byte[] ModContentHash { get; set; }
    public long UnpackedSize { get; set; }
    public long PackedSize { get; set; }
    public ModType Type { get; set; }
    public string[] Tags { get; set; }
    
    /// <summary>
    /// The sum of both sizes: 300 unpacked and 100 packed give 400.
    /// </summary>
    public long FullSize => UnpackedSize + PackedSize;
}

public class MapDescription
{
    public ModDescription Mod { get; set; }
    public int Id { get; set; }
    public int Players { get; set; }
    public string Size { get; set; }
}

public class ModDescriptionLite
{
    public int Id { get; set; }
    public string Authors { get; set; }
    public string ModName { get; set; }
}
