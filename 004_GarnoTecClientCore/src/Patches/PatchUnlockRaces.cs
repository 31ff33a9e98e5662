using GarnoTec.ClientCore.Mods;

namespace GarnoTec.ClientCore.Patches;

/// <summary>
/// Installs the races unlocker into the game directory, as the weather remover installs its files;
/// Verify checks the same directory.
/// </summary>
public sealed class PatchUnlockRaces(ModContentProvider modProvider,
                                     ModificationVerifier modVerifier,
                                     ModificationInstaller modInstaller,
                                     ModificationUninstaller modUninstaller)
    : PatchRemoveWeather(modProvider, modVerifier, modInstaller, modUninstaller, Communication.Constants.RacesUnlockerModIdentifier);
