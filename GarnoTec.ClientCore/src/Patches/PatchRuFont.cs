/*
 * Installs a Russian font mod into the game directory as a one-way patch. It cannot be removed,
 * and Verify judges it from the locale files on disk instead of from the mod content.
 */
using GarnoTec.ClientCore.Exceptions;
using GarnoTec.ClientCore.Mods;
using System.IO;
using System.Threading.Tasks;

namespace GarnoTec.ClientCore.Patches;

public sealed class PatchRuFont : PatchBase
{
    private readonly ModContentProvider _modProvider;
    private readonly ModificationInstaller _modInstaller;

    public override bool CanBeRemoved => false;

    public PatchRuFont(ModContentProvider modProvider,
                       ModificationInstaller modInstaller) : base("internal_ruFont")
    {
        _modProvider = modProvider;
        _modInstaller = modInstaller;
    }

    public override async Task Apply()
    {
        var modContent = await _modProvider.GetByIdentifierAsync(Identifier);
        await _modInstaller.InstallAsync(modContent, Config.CacheFolder, Options.CurrentDir.Location);
        IsApplied = true;
    }

    public override async Task<bool> Verify()
    {
        var dir = Options.CurrentDir.Location;
        // Counts as applied if either locale folder exists or if EnginLoc.sga does not have the
        // fixed byte length it is compared against; the file is only examined when neither folder
        // exists.
        IsApplied = Directory.Exists(Path.Combine(dir, "Engine", "Locale", "Russian"))
                    || Directory.Exists(Path.Combine(dir, "Engine", "Locale", "English", "data"))
                    || !(new FileInfo(Path.Combine(dir, "Engine", "Locale", "English", "EnginLoc.sga")).Length == 2820217);
        return IsApplied;
    }

    /// <summary>
    /// Always throws, in line with CanBeRemoved being false.
    /// </summary>
    public override Task Remove()
    {
        throw new PatchCantBeRemovedException();
    }
}
