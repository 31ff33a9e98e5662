namespace GarnoTec.Client.UI.Views.Pages.Main.Components
{
	using System.Diagnostics.CodeAnalysis;
	using Avalonia.Controls;
	using Avalonia.Markup.Xaml;

	/// <summary>
	/// The grid binds PlayersSource from the inherited DataContext, so whatever is assigned there
	/// must expose that property.
	/// </summary>
	public class PlayersListComponent : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PlayersListComponent"/> class.
		/// </summary>
		public PlayersListComponent()
		{
			this.InitializeComponent();
		}

		[SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Required by the AvaloniaXamlLoader.")]
		public void InitializeComponent(bool loadXaml = true)
		{
			if (loadXaml)
			{
				AvaloniaXamlLoader.Load(this);
			}
		}
	}
}
