/*
 * Defines the app's named theme variants, each built on Avalonia's Light or Dark variant as its
 * base so that lookups fall back to that base.
 */
using Avalonia.Styling;

namespace GarnoTec.Client.UI.Models;

public static class AppThemeVariant
{
    public static readonly ThemeVariant BlindingRadiance = new(nameof(BlindingRadiance), ThemeVariant.Light);
    public static readonly ThemeVariant MidnightSky = new(nameof(MidnightSky), ThemeVariant.Dark);
    public static readonly ThemeVariant AbyssalDepth = new(nameof(AbyssalDepth), ThemeVariant.Dark);
    public static readonly ThemeVariant DowHub = new(nameof(DowHub), ThemeVariant.Dark);
}
