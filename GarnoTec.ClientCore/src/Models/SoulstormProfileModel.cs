/*
 * A game profile name with its folder; DirName is the path's last segment.
 */
using System.IO;

namespace GarnoTec.ClientCore.Models;

public sealed record SoulstormProfileModel
{
    public string Name { get; set; }
    public string DirPath { get; set; }
    public string DirName => Path.GetFileName(DirPath);
}
