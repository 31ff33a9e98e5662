/*
 * Shows the main page's game list in a flat tree data grid. The constructor registers with the
 * weak-reference messenger and builds four localized columns over an initially empty source. It
 * then starts the background game-info task. While the component is active, each GamesMessage
 * replaces the grid's items wholesale on the UI thread.
 */
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Domain;
using GarnoTec.Client.UI.Domain.Messages;
using GarnoTec.Client.UI.Library.TreeDataGridColumns;
using GarnoTec.Client.UI.Models;
using GarnoTec.Client.UI.Services.Tasks;
using GarnoTec.Client.UI.Services.Tasks.TaskConditions;
using GarnoTec.Client.UI.ViewModels.Pages;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Threading;
using System;

namespace GarnoTec.Client.UI.ViewModels.Components.Main;

public sealed class GameListComponentViewModel : PageComponentViewModelBase<MainPageViewModel>, IRecipient<GamesMessage>
{
	public FlatTreeDataGridSource<GameModel> GamesSource { get; }

	public GameListComponentViewModel(
		LocaleManager localeManager,
		BackgroundTaskRunner<ReceiveGameInfoTask, PageChangedTaskCondition<MainPageViewModel>> receiveGameInfoTaskRunner)
	{
		WeakReferenceMessenger.Default.Register<PageChangedMessage>(this);
		WeakReferenceMessenger.Default.Register<PathChangedMessage>(this);
		WeakReferenceMessenger.Default.Register<GamesMessage>(this);
		
		// Header texts are looked up once here, so the columns keep these strings even if the
		// locale later changes.
		var columnGameMode = localeManager.GetLocalizedText("GameList.GameMode");
		var columnGameName = localeManager.GetLocalizedText("GameList.GameName");
		var columnMapName = localeManager.GetLocalizedText("GameList.MapName");
		var columnState = localeManager.GetLocalizedText("GameList.GameState");

		// The mode column sizes to its content, and the state column is fixed at 70 pixels. Name
		// and map share the leftover width two to one. Only the name column can be resized by the
		// user.
		GamesSource = new FlatTreeDataGridSource<GameModel>(Array.Empty<GameModel>())
		{
			Columns =
			{
				new TextColumn<GameModel, string>(columnGameMode, x => x.GameMode, GridLength.Auto, new TextColumnOptions<GameModel>
				{
					CanUserResizeColumn = false
				}),
				new TextColumn<GameModel, string>(columnGameName, x => x.GameName, new GridLength(2, GridUnitType.Star)),
				new TextColumn<GameModel, string>(columnMapName, x => x.MapName, GridLength.Star, new TextColumnOptions<GameModel>
				{
					CanUserResizeColumn = false
				}),
				new TextColumn<GameModel, string>(columnState, x => x.GameProcessStatus.Value, new GridLength(70, GridUnitType.Pixel), new TextColumnOptions<GameModel>
				{
					CanUserResizeColumn = false,
					CompareAscending = (a, b) => a.CompareTo(b),
					CompareDescending = (a, b) => -a.CompareTo(b)
				} )
			}
		};
		
		// Started after GamesSource is built, so a GamesMessage from this task has a source to
		// assign to.
		receiveGameInfoTaskRunner.RunForever();
	}

	public void Receive(GamesMessage message)
	{
		if (!_isActive)
		{
			return;
		}
		
		// Invoke is synchronous, so the sender waits until the UI thread has swapped in the new
		// collection.
		Dispatcher.UIThread.Invoke(() =>
		{
			GamesSource.Items = message.Value.Games;
		});
	}
}
