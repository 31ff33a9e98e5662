namespace GarnoTec.Client.UI.Views.Pages.Main.Components
{
	using System.Diagnostics.CodeAnalysis;
	using Avalonia.Controls;
	using Avalonia.Markup.Xaml;

	/// <summary>
	/// The grid binds PlayersSource from the inherited DataContext, so whatever is assigned there
	/// must expose that property.
	/// </summary>
	public partial class PlayersListComponent : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PlayersListComponent"/> class.
		/// </summary>
		public PlayersListComponent()
		{
			this.InitializeComponent();
		}
	}
}
