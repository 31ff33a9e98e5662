/*
 * Holds the map search filter and sort state and sends each change as a search message over the
 * default weak-reference messenger. It also appends tags received from other components to the
 * query. Each property change runs Search through the generated change hooks. ResetFilters turns
 * those hooks off through CanSearch while it clears the state, then sends one Reset message.
 * Install-all and uninstall-all requests are also sent on as messages.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Models.Messages;
using GarnoTec.Client.UI.Views.Pages.Maps.MapItem;
using Serilog;

namespace GarnoTec.Client.UI.Views.Pages.Maps.Components;

public sealed partial class MapSearchComponentViewModel : ComponentViewModelBase
{
  /// <summary>
  /// SortParamIndex indexes this array, so it must stay 0 or 1. Index 0 (Players) is the value
  /// ResetFilters restores.
  /// </summary>
  private static readonly Expression<Func<MapItemViewModel, IComparable>>[] s_sortParams =
  {
    x => x.Players,
    x => x.Size
  };

  [ObservableProperty]
  private int _sortParamIndex;
  [ObservableProperty]
  private bool _sortIsDescending;

  [ObservableProperty]
  private string _searchQuery = "";
  [ObservableProperty]
  private int _mapSizeIndex = -1;
  [ObservableProperty]
  private int _playersCountIndex = -1;

  private bool CanSearch { get; set; } = true;

  public MapSearchComponentViewModel() =>
    WeakReferenceMessenger.Default.Register<AddMapTagMessage>(this, (_, msg) =>
    {
      // This is a case-insensitive substring check, so a tag already in the query, even inside a
      // longer word, is not added again.
      if (SearchQuery.Contains(msg.Tag, StringComparison.InvariantCultureIgnoreCase))
        return;
      SearchQuery = string.IsNullOrWhiteSpace(SearchQuery)
        ? msg.Tag
        : $"{SearchQuery} {msg.Tag}";
    });

  partial void OnSearchQueryChanged(string value) => Search();
  partial void OnMapSizeIndexChanged(int value) => Search();
  partial void OnPlayersCountIndexChanged(int value) => Search();
  partial void OnSortParamIndexChanged(int value) => Search();
  partial void OnSortIsDescendingChanged(bool value) => Search();

  [RelayCommand(CanExecute = nameof(CanSearch))]
  public void Search()
  {
    if (!CanSearch)
      return;
    Log.Debug($@"Searched maps:
      Query: {SearchQuery}
      Players: {PlayersCountIndex,-7}
      Map size: {MapSizeIndex}
      Sort by: {s_sortParams[SortParamIndex],-7}
      Is desc: {SortIsDescending}
      ");
    // Index -1 means no filter and gives null. Players: index 0 gives "2" and index 2 gives "4".
    // Map size: index 2 gives 2^2 * 128 = "512". An empty query splits into a single empty word.
    Send(new IMapMessage.SearchQuery
    {
      QueryWords = SearchQuery.Trim().Split(),
      PlayersCount = PlayersCountIndex == -1 ? null : $"{PlayersCountIndex + 2}",
      MapSize = MapSizeIndex == -1 ? null : $"{Math.Pow(2, MapSizeIndex) * 128}",
      SortBy = s_sortParams[SortParamIndex],
      IsDesc = SortIsDescending,
    });
  }

  public void ResetFilters()
  {
    // Without this guard, each of the five assignments below would send its own search message.
    CanSearch = false;
    SearchQuery = "";
    MapSizeIndex = -1;
    PlayersCountIndex = -1;
    SortParamIndex = 0;
    SortIsDescending = false;
    CanSearch = true;
    Send(new IMapMessage.Reset());
  }

  public void UninstallAllMaps() => Send(new IMapMessage.UninstallAllMaps());
  public void InstallAllMaps() => Send(new IMapMessage.InstallAllMaps());

  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  private static void Send(IMapMessage msg) => WeakReferenceMessenger.Default.Send(msg);
}
