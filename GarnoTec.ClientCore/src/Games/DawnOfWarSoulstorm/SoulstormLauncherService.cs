/*
 * Starts Soulstorm with the chosen mod after bringing the executable's patches in line with the
 * game settings. LaunchSoulstorm first installs the 1.2 patch when a Steam install is launched
 * without Steam. It then builds the command line from GetArguments plus the mod name, applies the
 * LAA and core-count patches through EnsurePatchesApplied, and hands the process to the hook
 * service. Patch state is cached on the SoulstormDirModel, so every change is followed by
 * RefreshPatchesState.
 */
using System.Reflection;
using System.Text;
using GarnoTec.Client.ClientHookCommon.PortableExecutable;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Patches;
using GarnoTec.ClientCore.Services;
using GarnoTec.ClientCore.Util;

namespace GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;

public class SoulstormLauncherService
{
    private readonly HookService _hookService;
    private readonly IUserCommunicationService _userCommunicationService;
    private readonly Patch12 _patch12;

    public SoulstormLauncherService(HookService hookService, IUserCommunicationService userCommunicationService, Patch12 patch12)
    {
        _hookService = hookService;
        _userCommunicationService = userCommunicationService;
        _patch12 = patch12;
    }

    public async Task LaunchSoulstorm(string modName, bool useSteam, SoulstormDirModel soulstormDir)
    {
        string launchPath = soulstormDir.GetActualExePath(useSteam);
        
        if (soulstormDir.IsSteam && !useSteam)
        {
            // The task is attached to the user communication service before it is awaited, so the
            // install shows progress; Apply runs only when Verify fails.
            var progressTask = ProgressTask.Run(async progressListener =>
            {
                _patch12.ProgressListener = progressListener;
                if (!await _patch12.Verify())
                {
                    progressListener?.Setup("Installing 1.2...", 0);
                    await _patch12.Apply();
                    // The cached patch state was read before the 1.2 executable existed.
                    soulstormDir.RefreshPatchesState();
                }
            });
            _userCommunicationService.AttachProgressTask(progressTask);
            await progressTask.InternalTask;
        }
        
        string runOptions = GetArguments(soulstormDir)
            .Append($" -modname {modName}")
            .ToString();
        
        // Patches go onto launchPath, so they must be applied after the 1.2 install above has
        // produced that executable and before the game starts.
        await EnsurePatchesApplied(soulstormDir, launchPath, useSteam);
        await _hookService.StartGame(new System.Diagnostics.ProcessStartInfo(launchPath, runOptions)
        {
            WorkingDirectory = Options.CurrentDir.Location
        });
    }

    /// <summary>
    /// Turns each run option marked with RunArgumentAttribute whose value is true into a lowercase
    /// flag; for example, a true property Foo gives " -foo", while false and non-bool values are
    /// skipped. ExtraOptionsText is appended last after a space. The builder is returned so the
    /// caller can append more, as LaunchSoulstorm does with -modname.
    /// </summary>
    public StringBuilder GetArguments(SoulstormDirModel soulstormDir)
    {
        var stringBuilder = new StringBuilder();
        var props = typeof(SoulstormRunOptions)
            .GetProperties()
            .Where(x => x.GetCustomAttribute(typeof(SoulstormRunOptions.RunArgumentAttribute)) != null);

        foreach (PropertyInfo prop in props)
        {
            object? val = prop.GetValue(soulstormDir.GameSettings.SsRunOptions);
            if (val is bool { } boolVal && boolVal)
            {
                stringBuilder.Append($" -{prop.Name.ToLower()}");
            }
        }
        
        stringBuilder.Append($" {soulstormDir.GameSettings.SsRunOptions.ExtraOptionsText}");
        return stringBuilder;
    }


    /// <summary>
    /// Apply patches if patches selected are different from launchable patch state
    /// </summary>
    private async Task EnsurePatchesApplied(SoulstormDirModel soulstormDir, string launchPath, bool useSteam)
    {
        bool patchApplied = false;
        try
        {
            // Only the non-Steam executable is patched; launching the Steam executable of a Steam
            // install skips both patches.
            if (!useSteam || !soulstormDir.IsSteam)
            {
                // A null LaaPatch leaves the LAA state as it is, and so does a null state (an executable
                // it can't be told for). A null core-count setting falls back to the config default.
                if (soulstormDir.GameSettings.SsRunOptions.LaaPatch != null &&
                    await soulstormDir.IsLaaPatched is bool laaPatched && laaPatched != soulstormDir.GameSettings.SsRunOptions.LaaPatch.Value)
                {
                    patchApplied = true;
                    LaaPatcher.SetPatchEnabled(launchPath, soulstormDir.GameSettings.SsRunOptions.LaaPatch.Value);
                }
                bool expectedCoreCountLimiterPatch = soulstormDir.GameSettings.SsRunOptions.CoreCountLimiterPatch ??
                                                     Config.CoreCountLimiterPatchDefault;
                // Null: an executable this patch can't be set on (no load configuration); it starts as it is.
                if (await soulstormDir.IsCoreCountLimiterPatched is bool limited && limited != expectedCoreCountLimiterPatch)
                {
                    patchApplied = true;
                    CoreCountLimitPatcher.SetCoreCountLimited(launchPath, 
                        expectedCoreCountLimiterPatch);
                }
            }
        }
        finally
        {
            // Once a patch was attempted this runs even if the patcher throws, so the cached patch
            // state is re-read.
            if (patchApplied)
                soulstormDir.RefreshPatchesState();
        }
    }
}
