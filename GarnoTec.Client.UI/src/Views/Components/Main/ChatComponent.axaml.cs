/*
 * Keeps a chat list pinned to the bottom: it loads the markup, finds the scroll viewer and item
 * list by name, tracks whether the view sits at the end, and scrolls down on new items only then.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using System.Collections.Specialized;

namespace GarnoTec.Client.UI.Views.Components.Main;

public class ChatComponent : UserControl
{
    internal ScrollViewer ChatScrollViewer;
    internal ItemsControl ChatControl;

    public ChatComponent()
    {
        InitializeComponent();

        // Starts true so that messages added before any scroll event still scroll into view.
        var isScrollAtEnd = true;
        // At bottom when offset plus viewport reaches extent within a pixel, e.g. 300 - 500 + 200 = 0.
        ChatScrollViewer.ScrollChanged += (_, _) => isScrollAtEnd =
            ChatScrollViewer.Offset.Y - ChatScrollViewer.Extent.Height + ChatScrollViewer.Viewport.Height > -1;

        ChatControl.Items.CollectionChanged += (_, args) =>
        {
            // Removals and resets never move the view.
            if (isScrollAtEnd && args.Action == NotifyCollectionChangedAction.Add) ChatScrollViewer.ScrollToEnd();
        };
    }

    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml) AvaloniaXamlLoader.Load(this);
        ChatScrollViewer = this.FindNameScope()?.Find<ScrollViewer>("ChatScrollViewer");
        ChatControl = this.FindNameScope()?.Find<ItemsControl>("ChatControl");
    }
}
