/*
 * Immutable pairing of a flag image path with a display name.
 */
namespace GarnoTec.Client.UI.Views.Pages.Settings.Models;

public sealed record LanguageModel(string FlagPath, string Name);
