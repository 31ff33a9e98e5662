/*
 * Avalonia user control whose code-behind only loads its markup-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace GarnoTec.Client.UI.Views.Pages.Main.Components;

public partial class GameListComponent : UserControl
{
	public GameListComponent()
	{
		// Builds the control's content from its paired markup.
		InitializeComponent();
	}
}
