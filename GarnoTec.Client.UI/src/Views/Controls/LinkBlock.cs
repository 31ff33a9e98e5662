/*
 * Turns a TextBlock into a clickable link with a hand cursor. Releasing the pointer runs Command
 * with a null parameter, or opens Url through OpenPath when there is no command.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using GarnoTec.ClientCore.Util;

namespace GarnoTec.Client.UI.Views.Controls;

/// <summary>
/// Text that acts as a link: a click runs Command, or opens Url when there is no command.
/// </summary>
public class LinkBlock : TextBlock
{
    public static readonly StyledProperty<string> UrlProperty = AvaloniaProperty.Register<LinkBlock, string>(nameof(Url));
    public static readonly StyledProperty<ICommand> CommandProperty = AvaloniaProperty.Register<LinkBlock, ICommand>(nameof(Command));

    public string Url { get => GetValue(UrlProperty); set => SetValue(UrlProperty, value); }
    public ICommand Command { get => GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

    /// <summary>
    /// Reuses TextBlock's style key so the theme's TextBlock styles apply to this subclass.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(TextBlock);

    public LinkBlock() => Cursor = new Cursor(StandardCursorType.Hand);

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        // A set Command always wins and Url is ignored; with neither set, a click does nothing.
        if (Command is { } command) command.Execute(null);
        else Url?.OpenPath();
    }
}
