/*
 * Stores game settings; the run options start as a fresh instance, not null.
 */
namespace GarnoTec.ClientCore.Models;

public sealed class GarnotecGameSettings
{
  public long LastInstalledMapsUpdateTime { get; set; }
  public SoulstormRunOptions SsRunOptions { get; set; } = new SoulstormRunOptions();
}
