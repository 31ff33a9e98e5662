/*
 * Backs the main page by holding the players list, game list and chat view models, which are
 * injected and exposed as observable properties, and by wiring search through the default
 * weak-reference messenger. Incoming SearchCheckedMessage values toggle the search box's
 * visibility. Each edit to the search text is re-broadcast as its separate words.
 */
using System;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Models.Messages;
using GarnoTec.Client.UI.Services.Locale;
using GarnoTec.Client.UI.Views.Pages.Main.Components;
using Microsoft.Extensions.DependencyInjection;

namespace GarnoTec.Client.UI.Views.Pages.Main;

public partial class MainPageViewModel : PageViewModelBase, IRecipient<SearchCheckedMessage>
{
	[ObservableProperty] private PlayersListComponentViewModel _playersListComponent;
	[ObservableProperty] private GameListComponentViewModel _gameListComponent;
	[ObservableProperty] private ChatComponentViewModel _chatComponent;
	[ObservableProperty] private bool _searchTextVisible;
	[ObservableProperty] private string _searchText;

	public MainPageViewModel(LocaleManager localeManager, PlayersListComponentViewModel playersListComponent, GameListComponentViewModel gameListComponent, ChatComponentViewModel chatComponent) : base(localeManager["Tabs.Main"])
	{
		_playersListComponent = playersListComponent;
		_chatComponent = chatComponent;
		_gameListComponent = gameListComponent;
		
		// Registration routes every SearchCheckedMessage sent on the default messenger to Receive
		// below.
		WeakReferenceMessenger.Default.Register<SearchCheckedMessage>(this);
	}

	public void Receive(SearchCheckedMessage message)
	{
		SearchTextVisible = message.IsChecked;
	}

	/// <summary>
	/// The ObservableProperty generator calls this after SearchText changes. Split() with no
	/// arguments splits on whitespace, so "red fox" becomes ["red", "fox"].
	/// </summary>
	partial void OnSearchTextChanged(string value)
	{
		WeakReferenceMessenger.Default.Send(new SearchTextChangedMessage(value.Split()));
	}
}
