using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace GarnoTec.Client.UI.Views.Windows.Main.Components;

public class FooterComponent : UserControl
{
    #region Components
    
    internal Ellipse ServerStatus;
    internal TextBlock PlayersCountText;
    internal ComboBox PathComboBox;

    #endregion

    #region Constructor

    public FooterComponent()
    {
        InitializeComponent(true);
    }

    #endregion
    
    #region Methods

    /// <summary>
    /// Fields are found by name only after XAML loads; they stay null if an element is renamed or
    /// removed.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
        ServerStatus = this.FindNameScope()?.Find<Ellipse>("ServerStatus");
        PlayersCountText = this.FindNameScope()?.Find<TextBlock>("PlayersCountText");
        PathComboBox = this.FindNameScope()?.Find<ComboBox>("PathComboBox");
    }

    #endregion
}
