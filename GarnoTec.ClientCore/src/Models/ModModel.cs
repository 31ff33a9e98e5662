/*
 * Wraps a mod description with install and uninstall button labels and an uninstall flag for
 * display. The text properties forward to the description. The two size properties format byte
 * counts through BytesLengthToString, so they are recomputed on every read.
 */
using Communication;

namespace GarnoTec.ClientCore.Models;

public class ModModel
{
    public ModModel(ModDescription modDescription, string installButtonName, string uninstallButtonName, bool uninstallActive)
    {
        ModDescription = modDescription;
        InstallButtonName = installButtonName;
        UninstallButtonName = uninstallButtonName;
        UninstallActive = uninstallActive;
    }

    public ModDescription ModDescription { get; }
    public string InstallButtonName { get; }
    public string UninstallButtonName { get; }
    public bool UninstallActive { get; }

    public string Name => ModDescription.ModName;
    public string Desc => ModDescription.Description;
    public string Authors => ModDescription.Authors;
    public string Site => ModDescription.WebPage;
    public string PackedSize => ModDescription.PackedSize.BytesLengthToString();
    public string UnpackedSize => ModDescription.UnpackedSize.BytesLengthToString();
}
