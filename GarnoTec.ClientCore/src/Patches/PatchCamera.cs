/*
 * Installs a camera mod into the current game directory and then turns the game's camera detail
 * setting on in its local ini file. Apply installs the files first and edits the ini afterwards.
 * Remove only uninstalls the mod's files and leaves the ini edit in place. Verify checks the
 * installed files against the mod content.
 */
using GarnoTec.ClientCore.Mods;
using Serilog;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace GarnoTec.ClientCore.Patches;

public partial class PatchCamera : PatchBase
{
    private readonly ModContentProvider _modProvider;
    private readonly ModificationVerifier _modVerifier;
    private readonly ModificationInstaller _modInstaller;
    private readonly ModificationUninstaller _modUninstaller;

    public override bool CanBeRemoved => true;

    public PatchCamera(ModContentProvider modProvider,
                       ModificationVerifier modVerifier,
                       ModificationInstaller modInstaller,
                       ModificationUninstaller modUninstaller) : base("internal_cameraMod")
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
        // Enable3dCamera catches and logs its own errors, so a missing or locked ini never stops
        // Apply from marking the patch applied.
        Enable3dCamera();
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
        // Assigns and returns in one step, so IsApplied mirrors the verifier's result.
        return IsApplied = result.IsValid;
    }

    private static void Enable3dCamera()
    {
        try
        {
            var path = Options.CurrentDir.LocalIniPath;
            var text = File.ReadAllText(path);
            // Every case-insensitive match of cameradetail= followed by one digit is rewritten,
            // for example CameraDetail=0 becomes cameradetail=1.
            text = CameraDetailRegex().Replace(text, "cameradetail=1");
            File.WriteAllText(path, text);
        }
        catch (Exception e) //should succeed every time, and if not - it is not a big problem
        {
            Log.Error(e, "Can't enable 3d camera");
        }
    }

    [GeneratedRegex("cameradetail=\\d", RegexOptions.IgnoreCase)]
    private static partial Regex CameraDetailRegex();
}
