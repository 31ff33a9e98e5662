// Stand-in for the MsBox.Avalonia library (not served): a plain Avalonia message box with only the
// members the client's UserCommunicationService calls.
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using MsBox.Avalonia.Enums;

namespace MsBox.Avalonia.Enums
{
    public enum ButtonEnum { Ok, YesNo }
    public enum Icon { None }
    public enum ButtonResult { None, Ok, Yes, No }
}

namespace MsBox.Avalonia
{
    public static class MessageBoxManager
    {
        public static MessageBox GetMessageBoxStandard(string title, string text, ButtonEnum buttons = ButtonEnum.Ok,
            Icon icon = Icon.None, WindowStartupLocation location = WindowStartupLocation.CenterScreen)
            => new(title, text, buttons, location);
    }

    public sealed class MessageBox(string title, string text, ButtonEnum buttons, WindowStartupLocation location)
    {
        private readonly TaskCompletionSource<ButtonResult> _result = new();

        /// <summary>Shown in the owner window's overlay layer, not as a window of its own.</summary>
        public Task<ButtonResult> ShowAsPopupAsync(Window owner)
        {
            var layer = OverlayLayer.GetOverlayLayer(owner)!;
            var box = new Border
            {
                Child = Build(showTitle: true), Background = Brushes.DimGray, BorderBrush = Brushes.Gray,
                BorderThickness = new(1), CornerRadius = new(4), MaxWidth = 500,
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
            };
            var shade = new Panel { Background = new SolidColorBrush(Colors.Black, 0.4), Children = { box },
                Width = layer.Bounds.Width, Height = layer.Bounds.Height };
            layer.Children.Add(shade);
            return _result.Task.ContinueWith(t => { layer.Children.Remove(shade); return t.Result; },
                TaskScheduler.FromCurrentSynchronizationContext());
        }

        public Task<ButtonResult> ShowAsync() => ShowWindow(null);

        public Task<ButtonResult> ShowWindowDialogAsync(Window owner) => ShowWindow(owner);

        private Task<ButtonResult> ShowWindow(Window? owner)
        {
            var window = new Window
            {
                Title = title, Content = Build(showTitle: false), SizeToContent = SizeToContent.WidthAndHeight,
                MaxWidth = 500, CanResize = false, WindowStartupLocation = location
            };
            _result.Task.ContinueWith(_ => window.Close(), TaskScheduler.FromCurrentSynchronizationContext());
            window.Closed += (_, _) => _result.TrySetResult(ButtonResult.None);
            if (owner is { IsVisible: true }) window.ShowDialog(owner);
            else window.Show();
            return _result.Task;
        }

        private Control Build(bool showTitle)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var result in buttons == ButtonEnum.YesNo ? new[] { ButtonResult.Yes, ButtonResult.No } : new[] { ButtonResult.Ok })
            {
                var button = new Button { Content = result == ButtonResult.Ok ? "OK" : result.ToString(), MinWidth = 70 };
                button.Click += (_, _) => _result.TrySetResult(result);
                row.Children.Add(button);
            }
            var panel = new StackPanel { Spacing = 12, Margin = new(16) };
            if (showTitle) panel.Children.Add(new TextBlock { Text = title, FontWeight = FontWeight.SemiBold });
            panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(row);
            return panel;
        }
    }
}
