using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using GarnoTec.Client.UI.Views.Windows.Main.Components.Tasks;

namespace GarnoTec.Client.UI.Views.Windows.Main.Components;

public partial class ProgressTasksComponent : UserControl
{
    /// <summary>
    /// Compiled bindings expect a ProgressTasksComponentViewModel DataContext; other types leave them
    /// unresolved.
    /// </summary>
    public ProgressTasksComponent()
        => InitializeComponent();
}
