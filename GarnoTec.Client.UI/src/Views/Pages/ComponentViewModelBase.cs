/*
 * Declares an empty view-model base that PageComponentViewModelBase derives from.
 */
using CommunityToolkit.Mvvm.Messaging;

namespace GarnoTec.Client.UI.Views.Pages;

public class ComponentViewModelBase : ViewModelBase
{
}
