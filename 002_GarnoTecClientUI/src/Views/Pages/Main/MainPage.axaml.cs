namespace GarnoTec.Client.UI.Views.Pages.Main;

using Avalonia.Controls;
using Avalonia.Markup.Xaml;

public class MainPage : UserControl
{
  public MainPage() => InitializeComponent();

  /// <summary>
  /// Passing false skips loading the markup, leaving the page empty.
  /// </summary>
  public void InitializeComponent(bool loadXaml = true)
  {
    if (loadXaml)
    {
      AvaloniaXamlLoader.Load(this);
    }
  }
}
