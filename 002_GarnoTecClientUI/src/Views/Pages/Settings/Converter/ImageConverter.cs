using System;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using GarnoTec.ClientCore.Enums;

namespace GarnoTec.Client.UI.Views.Pages.Settings.Converter;

public static class ImageConverter
{
    public static readonly FuncValueConverter<AppLanguage, Bitmap?> ToFlagFromLanguage = new(lang =>
    {
        // Each conversion opens a new bitmap; the file must exist under Assets/Images.
        return new Bitmap(AssetLoader.Open(new Uri(
            "avares://" +
            Constants.CurrentAssemblyName +
            "/Assets/Images/" +
            GetFlagFile(lang))));
    });

    private static string GetFlagFile(AppLanguage lang)
    {
        // Any language other than Rus or Esp falls back to the US flag.
        return lang switch
        {
            AppLanguage.Rus => "FlagRU.png",
            AppLanguage.Esp => "FlagES.png",
            _ => "FlagUS.png"
        };
    }
}
