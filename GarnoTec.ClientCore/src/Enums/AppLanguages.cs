/*
 * The interface languages; SetLanguage loads Views/Locales/<name>.axaml for each one.
 */
namespace GarnoTec.ClientCore.Enums;

public enum AppLanguages
{
    English,
    Russian,
    Spanish,
}
