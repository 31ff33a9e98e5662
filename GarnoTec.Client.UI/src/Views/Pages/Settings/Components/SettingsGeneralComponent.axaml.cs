/*
 * Code-behind for a user control whose layout and bindings live in its paired markup, so the
 * constructor's only job is to load that markup.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using GarnoTec.Client.UI.Views.Controls;
using GarnoTec.Client.UI.Views.Pages.Settings.Converter;
using GarnoTec.ClientCore.Enums;

namespace GarnoTec.Client.UI.Views.Pages.Settings.Components;

/// <summary>
/// Its compiled markup bindings expect a SettingsGeneralComponentViewModel as data context.
/// </summary>
public partial class SettingsGeneralComponent : UserControl
{
    public SettingsGeneralComponent()
    {
        // The generated method loads the .axaml markup when given true, building the child
        // controls and their compiled bindings; without this call the control would render
        // nothing.
        InitializeComponent(true);
    }
}
