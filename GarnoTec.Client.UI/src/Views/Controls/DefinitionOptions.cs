/*
 * Adds attached IsVisible properties to grid columns and rows. Both static constructors hook the
 * property's Changed event and route into RowDefinitionOptions.SetSizeVisible. That method keeps
 * the visible size in a private attached VisibleSize property. Hiding saves the current width or
 * height there and sets it to zero; showing copies it back. For example, a "2*" column that is
 * hidden and then shown again returns to 2*.
 */
using Avalonia;
using Avalonia.Controls;

namespace GarnoTec.Client.UI.Views.Controls;

/// <summary>
/// IsVisible for a grid column: false collapses its width to 0, true puts the width back.
/// </summary>
public sealed class ColumnDefinitionOptions
{
    public static readonly AttachedProperty<bool> IsVisibleProperty =
        AvaloniaProperty.RegisterAttached<ColumnDefinitionOptions, ColumnDefinition, bool>("IsVisible", true);

    /// <summary>
    /// The handler is hooked once, when the type is first used, for example when XAML reads
    /// IsVisibleProperty.
    /// </summary>
    static ColumnDefinitionOptions() => IsVisibleProperty.Changed.AddClassHandler<ColumnDefinition>((c, e) =>
        RowDefinitionOptions.SetSizeVisible(c, ColumnDefinition.WidthProperty, e.GetNewValue<bool>()));

    public static bool GetIsVisible(ColumnDefinition c) => c.GetValue(IsVisibleProperty);
    public static void SetIsVisible(ColumnDefinition c, bool value) => c.SetValue(IsVisibleProperty, value);
}

/// <summary>
/// IsVisible for a grid row: false collapses its height to 0, true puts the height back.
/// </summary>
public sealed class RowDefinitionOptions
{
    public static readonly AttachedProperty<bool> IsVisibleProperty =
        AvaloniaProperty.RegisterAttached<RowDefinitionOptions, RowDefinition, bool>("IsVisible", true);
    private static readonly AttachedProperty<GridLength> s_visibleSizeProperty =
        AvaloniaProperty.RegisterAttached<RowDefinitionOptions, DefinitionBase, GridLength>("VisibleSize");

    static RowDefinitionOptions() => IsVisibleProperty.Changed.AddClassHandler<RowDefinition>((r, e) =>
        SetSizeVisible(r, RowDefinition.HeightProperty, e.GetNewValue<bool>()));

    public static bool GetIsVisible(RowDefinition r) => r.GetValue(IsVisibleProperty);
    public static void SetIsVisible(RowDefinition r, bool value) => r.SetValue(IsVisibleProperty, value);

    internal static void SetSizeVisible(DefinitionBase definition, StyledProperty<GridLength> size, bool visible)
    {
        if (visible) definition.SetValue(size, definition.GetValue(s_visibleSizeProperty));
        else
        {
            // Saving must come before zeroing; otherwise the zero would be stored and the
            // definition could never grow back.
            definition.SetValue(s_visibleSizeProperty, definition.GetValue(size));
            definition.SetValue(size, new GridLength(0));
        }
    }
}
