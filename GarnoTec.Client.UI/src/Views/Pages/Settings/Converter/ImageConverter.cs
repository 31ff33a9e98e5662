using System;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using GarnoTec.ClientCore.Enums;

namespace GarnoTec.Client.UI.Views.Pages.Settings.Converter;

public static class ImageConverter
{
    public static readonly FuncValueConverter<AppLanguages, Bitmap?> ToFlagFromLanguage = new(lang =>
    {
        // Each conversion opens a new bitmap; the file must exist under Assets/Images. The bitmap
        // is read whole, so its asset stream is closed afterwards.
        using var stream = AssetLoader.Open(new Uri(
            "avares://" +
            Constants.CurrentAssemblyName +
            "/Assets/Images/" +
            GetFlagFile(lang)));
        return new Bitmap(stream);
    });

    private static string GetFlagFile(AppLanguages lang)
    {
        // Any language other than Russian or Spanish falls back to the US flag.
        return lang switch
        {
            AppLanguages.Russian => "FlagRU.png",
            AppLanguages.Spanish => "FlagES.png",
            _ => "FlagUS.png"
        };
    }
}
