using Avalonia;
using Avalonia.Controls;

namespace GarnoTec.Client.UI.Views.Controls;

/// <summary>
/// Shows the resource whose key is the value's name (e.g. an enum member) as the TextBlock's text,
/// following resource changes such as a language switch.
/// </summary>
public sealed class DynamicResourceBinding
{
    public static readonly AttachedProperty<object> TextProperty =
        AvaloniaProperty.RegisterAttached<DynamicResourceBinding, TextBlock, object>("Text");

    static DynamicResourceBinding() => TextProperty.Changed.AddClassHandler<TextBlock>((t, e) =>
        t.Bind(TextBlock.TextProperty, t.GetResourceObservable(e.NewValue?.ToString() ?? "")));

    public static object GetText(TextBlock t) => t.GetValue(TextProperty);
    public static void SetText(TextBlock t, object value) => t.SetValue(TextProperty, value);
}
