/*
 * Reinstalls mod content depending on verification: when the fast and slow verify counts match, it
 * installs only if fast verification fails; when they differ, it shows a translated yes/no prompt
 * and installs only on yes.
 */
using System.Resources;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Util;
using Microsoft.Extensions.DependencyInjection;

namespace GarnoTec.ClientCore.Mods;

public class ModContentInstallerDependOnVerify
{
    private readonly IModInstaller _modInstaller;
    private readonly IResourceService _resourceService;
    private readonly IUserCommunicationService _userCommunicationService;

    public ModContentInstallerDependOnVerify(
        IModInstaller modInstaller)
    {
        _modInstaller = modInstaller;
        _resourceService = DependencyInjector.Services.GetRequiredService<IResourceService>();
        _userCommunicationService = DependencyInjector.Services.GetRequiredService<IUserCommunicationService>();
       
    }
    public async Task InstallModContentAfterVerify(string messageBoxText)
    {
        int fastVerifyCount = await _modInstaller.VerifyFastCount();
        int slowVerifyCount = await _modInstaller.VerifySlowCount();
        // VerifyFast is awaited on every call, after both counts, since it is the left operand of
        // the condition.
        if (!await _modInstaller.VerifyFast() && (fastVerifyCount == slowVerifyCount))
        {
            await _modInstaller.Install();
            return;
        }
        if(fastVerifyCount == slowVerifyCount)
        {
            return;
        }
        // Reached only when the counts differ; messageBoxText is looked up as a resource key, not
        // shown as given.
        string messageBoxTextTranslated = _resourceService.GetString(messageBoxText);
        string caption = _resourceService.GetString("OverwriteConfirm");
        bool result = await _userCommunicationService.ShowYesNoText(messageBoxTextTranslated, caption);
        if (result)
        {
            await _modInstaller.Install();
        }
    }

}
