/*
 * Holds a page's fixed display data: its localized name, an optional icon geometry and a dock side
 * that defaults to left, all set once in the constructor.
 */
using Avalonia.Controls;
using Avalonia.Media;
using GarnoTec.Client.UI.Services.Locale;

namespace GarnoTec.Client.UI.Views.Pages;

public abstract class PageViewModelBase : ViewModelBase
{
    protected PageViewModelBase(
        LocalizedText pageName,
        StreamGeometry pageIcon = null,
        Dock dockDirection = Dock.Left)
    {
        PageName = pageName;
        PageIcon = pageIcon;
        DockDirection = dockDirection;
    }

    public LocalizedText PageName { get; }
    public StreamGeometry PageIcon { get; }
    public Dock DockDirection { get; }
}
