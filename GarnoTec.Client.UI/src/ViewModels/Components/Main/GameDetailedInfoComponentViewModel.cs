/*
 * Empty main-page component; everything it does comes from its base class.
 */
using GarnoTec.Client.UI.ViewModels.Pages;

namespace GarnoTec.Client.UI.ViewModels.Components.Main;

public class GameDetailedInfoComponentViewModel : PageComponentViewModelBase<MainPageViewModel>
{
	public GameDetailedInfoComponentViewModel()
	{
		
	}	
}
