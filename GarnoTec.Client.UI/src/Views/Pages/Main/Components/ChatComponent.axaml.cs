/*
 * Keeps the chat scrolled to its newest item: scroll changes record whether the viewer sits at the
 * bottom, and added items scroll to the end only while it did.
 */
using System.Collections.Specialized;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;

namespace GarnoTec.Client.UI.Views.Pages.Main.Components;

public partial class ChatComponent : UserControl
{
    public ChatComponent()
    {
        InitializeComponent();
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        // Handlers are attached on load and detached on unload, so reloading the control never
        // stacks duplicate subscriptions.
        ChatScrollViewer.ScrollChanged += ScrollViewerOnScrollChanged;
        ChatControl.Items.CollectionChanged += ItemsOnCollectionChanged;
        base.OnLoaded(e);
    }

    protected override void OnUnloaded(RoutedEventArgs e)
    {
        ChatScrollViewer.ScrollChanged -= ScrollViewerOnScrollChanged;
        ChatControl.Items.CollectionChanged -= ItemsOnCollectionChanged;
        base.OnUnloaded(e);
    }

    /// <summary>
    /// Static, so all instances share one flag; it starts true so the first items scroll into view.
    /// </summary>
    private static bool s_isScrollAtEnd = true;

    /// <summary>
    /// With extent 1000, viewport 400 and offset 599.5, 0.5 remains, so the viewer counts as at the
    /// end.
    /// </summary>
    private void ScrollViewerOnScrollChanged(object? sender, ScrollChangedEventArgs args)
    {
        // Counts as at the end when less than a pixel remains (scaling leaves fractions).
        s_isScrollAtEnd = ChatScrollViewer.Extent.Height - ChatScrollViewer.Viewport.Height - ChatScrollViewer.Offset.Y < 1;
    }

    private void ItemsOnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs args)
    {
        if (!s_isScrollAtEnd)
            return;

        // Removals, replacements and resets leave the scroll position unchanged.
        if (args.Action == NotifyCollectionChangedAction.Add)
        {
            ChatScrollViewer.ScrollToEnd();
        }
    }
}
