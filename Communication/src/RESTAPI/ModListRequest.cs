/*
 * Mod list query; a null ModType leaves the type unset.
 */
using Communication.Enums;

namespace Communication.RESTAPI;

public class ModListRequest
{
    public ModType? ModType { get; set; }
    public string[] Tags { get; set; }
}
