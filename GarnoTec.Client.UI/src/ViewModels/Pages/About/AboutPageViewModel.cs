/*
 * Backs the About page: the constructor gives the base class a localized tab title, an icon
 * geometry looked up by key and right docking, while the page exposes a fixed version string and
 * passes link urls to OpenPath.
 */
using Avalonia.Controls;
using Avalonia.Media;
using GarnoTec.Client.UI.Services.Locale;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Util;
using GarnoTec.Client.UI.Views.Pages;

namespace GarnoTec.Client.UI.ViewModels.Pages.About
{
    public sealed class AboutPageViewModel : PageViewModelBase
    {
        public AboutPageViewModel(
            LocaleManager localeManager,
            IResourceService resourceService
        )
            : base(
                localeManager["Tabs.About"],
                resourceService.Get<StreamGeometry>("Icons.About"),
                Dock.Right
            ) { }

        public string VersionText => "GarnoTec v3.1.3";

        public void GoToUrl(string url)
        {
            // The url is not checked here, so a null or malformed value goes straight to OpenPath.
            url.OpenPath();
        }
    }
}
