using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace GarnoTec.Client.UI.Views.Windows.Main.Components;

public class ProfilesComponent : UserControl
{
    public ProfilesComponent()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Passing false skips loading the markup, so no combo box or menu appears.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
            AvaloniaXamlLoader.Load(this);
    }
}
