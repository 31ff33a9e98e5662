/*
 * Avalonia user control whose contents come from its paired XAML markup.
 */
namespace GarnoTec.Client.UI.Views.Pages.Main;

using Avalonia.Controls;
using Avalonia.Markup.Xaml;

public partial class MainPage : UserControl
{
  /// <summary>
  /// Without this call the control would render empty.
  /// </summary>
  public MainPage() => InitializeComponent();
}
