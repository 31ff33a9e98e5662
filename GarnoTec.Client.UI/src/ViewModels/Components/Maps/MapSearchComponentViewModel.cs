/*
 * Turns the map filter fields into messages on the default weak-reference messenger. Any change to
 * the query, size, player count or sort fields runs Search, which packs them into one SearchQuery
 * message. Tags announced by AddMapTagMessage are appended to the query text, and that change
 * searches in turn. ResetFilters clears every field with searching switched off, then sends a
 * single Reset message. Install and uninstall requests are forwarded as messages of their own.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Domain.Messages;
using GarnoTec.Client.UI.ViewModels.Items;

namespace GarnoTec.Client.UI.ViewModels.Components.Maps;

public sealed partial class MapSearchComponentViewModel : ComponentViewModelBase
{
    private bool _canSearch = true;

    public MapSearchComponentViewModel()
    {
        IMessengerExtensions.Register<AddMapTagMessage>(WeakReferenceMessenger.Default, this, (_, msg) =>
        {
            // The check is a case-insensitive substring test, so a tag that already appears, even
            // inside a longer word, is not added again.
            if (SearchQuery.Contains(msg.Tag, StringComparison.InvariantCultureIgnoreCase)) return;
            SearchQuery = string.IsNullOrWhiteSpace(SearchQuery) ? msg.Tag : SearchQuery + ' ' + msg.Tag;
        });
    }

    private bool CanSearch() => _canSearch;

    [RelayCommand(CanExecute = nameof(CanSearch))]
    public void Search()
    {
        // ResetFilters turns searching off while it clears the fields, and sends one Reset instead.
        if (!_canSearch) return;
        // A value of -1 means no filter and gives null. Otherwise PlayersCountIndex 0 gives "2",
        // and MapSizeIndex 2 gives (2 + 1) * 128 = "384". Split() with no arguments splits on
        // whitespace, so an empty query yields one empty word.
        Send(new IMapMessage.SearchQuery
        {
            QueryWords = SearchQuery.Trim().Split(),
            PlayersCount = PlayersCountIndex == -1 ? null : (PlayersCountIndex + 2).ToString(),
            MapSize = MapSizeIndex == -1 ? null : ((MapSizeIndex + 1) * 128).ToString(),
            SortFieldExpression = s_sortParams[SortParamIndex],
            IsDesc = SortIsDescending
        });
    }

    public void ResetFilters()
    {
        // Each assignment that changes a value fires its change handler. With _canSearch false,
        // those handlers return at once instead of sending up to five partial searches.
        _canSearch = false;
        SearchQuery = "";
        MapSizeIndex = -1;
        PlayersCountIndex = -1;
        SortParamIndex = 0;
        SortIsDescending = false;
        _canSearch = true;
        Send(new IMapMessage.Reset());
    }

    public void UninstallAllMaps() => Send(new IMapMessage.UninstallAllMaps());

    public void InstallAllMaps() => Send(new IMapMessage.InstallAllMaps());

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void Send(IMapMessage msg) => WeakReferenceMessenger.Default.Send(msg);

    [ObservableProperty]
    private string _searchQuery = "";

    [ObservableProperty] private int _mapSizeIndex = -1;
    [ObservableProperty] private int _playersCountIndex = -1;

    [ObservableProperty] private int _sortParamIndex;
    [ObservableProperty] private bool _sortIsDescending;

    /// <summary>
    /// Every property change runs a search at once, with no debounce, unless ResetFilters runs.
    /// </summary>
    partial void OnSearchQueryChanged(string value) => Search();
    partial void OnMapSizeIndexChanged(int value) => Search();
    partial void OnPlayersCountIndexChanged(int value) => Search();
    /// <summary>
    /// SortParamIndex indexes s_sortParams directly, so a value outside 0..1 throws inside Search.
    /// </summary>
    partial void OnSortParamIndexChanged(int value) => Search();
    partial void OnSortIsDescendingChanged(bool value) => Search();

    /// <summary>
    /// The order is the meaning of SortParamIndex: 0 sorts by Players and 1 sorts by Size.
    /// </summary>
    private static readonly Expression<Func<MapItemViewModel, IComparable>>[] s_sortParams =
    {
        x => x.Players, x => x.Size
    };
}
