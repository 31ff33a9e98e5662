/*
 * Applies, removes and verifies one patch. Each call fetches the mod content stored under the
 * patch's identifier and passes it, with the current game folder, to the installer, uninstaller or
 * verifier. IsApplied changes only after the operation completes, so a call that throws leaves it
 * as it was. Options.CurrentDir must be set before any of the three calls.
 */
using GarnoTec.ClientCore.Mods;
using System.Threading.Tasks;

namespace GarnoTec.ClientCore.Patches;

/// <summary>
/// Installs the races unlocker into the game directory; Verify checks the same directory.
/// </summary>
public sealed class PatchUnlockRaces : PatchBase
{
    private readonly ModContentProvider _modProvider;
    private readonly ModificationVerifier _modVerifier;
    private readonly ModificationInstaller _modInstaller;
    private readonly ModificationUninstaller _modUninstaller;

    public override bool CanBeRemoved => true;

    public PatchUnlockRaces(ModContentProvider modProvider,
                            ModificationVerifier modVerifier,
                            ModificationInstaller modInstaller,
                            ModificationUninstaller modUninstaller) : base("internal_racesUnlocker")
    {
        _modProvider = modProvider;
        _modVerifier = modVerifier;
        _modInstaller = modInstaller;
        _modUninstaller = modUninstaller;
    }

    public override async Task Apply()
    {
        var modContent = await _modProvider.GetByIdentifierAsync(Identifier);
        await _modInstaller.InstallAsync(modContent, Config.CacheFolder, Options.CurrentDir.Location);
        IsApplied = true;
    }

    public override async Task Remove()
    {
        var modContent = await _modProvider.GetByIdentifierAsync(Identifier);
        await _modUninstaller.UninstallAsync(modContent, Options.CurrentDir.Location);
        IsApplied = false;
    }

    public override async Task<bool> Verify()
    {
        var modContent = await _modProvider.GetByIdentifierAsync(Identifier);
        var result = await _modVerifier.Verify(Options.CurrentDir.Location, modContent, true);
        // Verify both returns the result and stores it, so a check also brings IsApplied in line
        // with the files on disk.
        return IsApplied = result.IsValid;
    }
}
