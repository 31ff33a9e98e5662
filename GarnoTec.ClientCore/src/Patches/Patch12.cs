/*
 * Installs, removes and checks a patch published as a server-side mod, placing its files in a
 * dedicated patch folder rather than the game directory. Apply looks up the mod id by the patch
 * identifier, then downloads the description and content and installs them with progress
 * reporting. Verify and Remove load the content by identifier instead. IsApplied is set by each
 * operation that completes.
 */
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Mods;
using System.Threading.Tasks;

namespace GarnoTec.ClientCore.Patches;

public sealed class Patch12 : PatchBase
{
    private readonly ModContentProvider _modProvider;
    private readonly ModificationVerifier _modVerifier;
    private readonly ModificationInstaller _modInstaller;
    private readonly ModificationUninstaller _modUninstaller;

    /// <summary>
    /// Must be set before Apply runs, because Apply dereferences it and hands it to the installer.
    /// </summary>
    public ProgressListenerModel? ProgressListener { get; set; }

    public override bool CanBeRemoved => true;

    public Patch12(ModContentProvider modProvider,
                   ModificationVerifier modVerifier,
                   ModificationInstaller modInstaller,
                   ModificationUninstaller modUninstaller) : base("internal_patch12")
    {
        _modProvider = modProvider;
        _modVerifier = modVerifier;
        _modInstaller = modInstaller;
        _modUninstaller = modUninstaller;
    }

    public override async Task Apply()
    {
        var modDescription = await Server.DownloadModDescription(await Server.GetModIdByIdentifier(Identifier), 0);
        var modContent = await _modProvider.GetByModDescriptionAsync(modDescription);

        ProgressListener!.Report("Installing patch 1.2", null, null, modDescription.PackedSize);
        _modInstaller.ProgressListener = ProgressListener;
        await _modInstaller.InstallAsync(modContent, Config.CacheFolder, Config.Patch12Folder);
        // Only reached when installation finishes without throwing, so a failed install leaves
        // IsApplied unchanged.
        IsApplied = true;
    }

    public override async Task Remove()
    {
        var modContent = await _modProvider.GetByIdentifierAsync(Identifier);
        await _modUninstaller.UninstallAsync(modContent, Config.Patch12Folder);
        IsApplied = false;
    }

    public override async Task<bool> Verify()
    {
        var modContent = await _modProvider.GetByIdentifierAsync(Identifier);
        // Passes false as the verifier's last argument, unlike the patches that install into the
        // game directory.
        var result = await _modVerifier.Verify(Config.Patch12Folder, modContent, false);
        IsApplied = result.IsValid;
        return IsApplied;
    }
}
