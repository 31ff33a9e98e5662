/*
 * Keeps a sortable grid of game entries in step with game lists and search words that arrive as
 * messages. Each GamesMessage, search change or filter flag change starts a processing run on the
 * thread pool. A run filters the opened games against the mod table built from
 * Options.SoulstormLocations, narrows both lists by the search words when search is on, and joins
 * them with an empty separator row. Runs are numbered, so only the most recent one replaces the
 * grid items and count on the UI thread. Filter flags are read from and written back to the shared
 * UiState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Models;
using GarnoTec.Client.UI.Models.Messages;
using GarnoTec.Client.UI.Models.SearchQueries;
using GarnoTec.Client.UI.Services.Locale;
using GarnoTec.Client.UI.Services.Tasks;
using GarnoTec.Client.UI.Services.Tasks.TaskConditions;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Util;
using GarnoTec.ClientCore.Util.Searcher;

namespace GarnoTec.Client.UI.Views.Pages.Main.Components
{
    public sealed partial class GameListComponentViewModel : PageComponentViewModelBase<MainPageViewModel>,
        IRecipient<GamesMessage>, IRecipient<SearchTextChangedMessage>
    {
        /// <summary>
        /// Maps each mod file name, compared ignoring case, to every version found for it;
        /// FilterOpenedGames reads it, and OnPathChanged replaces it whole.
        /// </summary>
        private Dictionary<string, string[]> _availableMods;
        private WordsSearchQuery<GameModel>? _searchQuery;

        private readonly ItemSearcher<GameModel, WordsSearchQuery<GameModel>> _gamesSearcher = new();
        /// <summary>
        /// One token manager per list, so resetting the token for a new opened-games search leaves
        /// the started-games search's manager untouched.
        /// </summary>
        private readonly CancellationTokenManager _openGamesSearcherTokenManager = new();
        private readonly CancellationTokenManager _startedGamesSearcherTokenManager = new();

        [ObservableProperty] private bool _searchChecked;

        /// <summary>
        /// Latest lists from GamesMessage; ProcessGames copies these references first, so a message
        /// arriving mid-run does not swap the lists that run works on.
        /// </summary>
        private List<GameModel> _openedGames = [];
        private List<GameModel> _startedGames = [];
        /// <summary>
        /// Rebuilt by every run; the grid is given the list captured by its own run, not this
        /// field.
        /// </summary>
        private List<GameModel> _currentGames = [];
        /// <summary>
        /// Number of the most recent run, raised atomically by ProcessGamesAndSet.
        /// </summary>
        private int _processRun;

        [ObservableProperty]
        private LocalizedText _openedGamesCountText;

        /// <summary>
        /// Counts opened plus started games, without the separator row.
        /// </summary>
        [ObservableProperty] private int _gamesCount;

        [ObservableProperty] private bool _filterByOpened;
        [ObservableProperty] private bool _filterByMod;
        [ObservableProperty] private bool _filterByVersion;
        public FlatTreeDataGridSource<GameModel> GamesSource { get; }

        private bool FilterEnabled => FilterByOpened || FilterByMod || FilterByVersion;

        public GameListComponentViewModel(LocaleManager localeManager,
            BackgroundTaskRunner<ReceiveGameInfoTask, PageChangedTaskCondition<MainPageViewModel>>
                receiveGameInfoTaskRunner)
        {
            WeakReferenceMessenger.Default.Register<PageChangedMessage>(this);
            WeakReferenceMessenger.Default.Register<PathChangedMessage>(this);
            WeakReferenceMessenger.Default.Register<GamesMessage>(this);
            WeakReferenceMessenger.Default.Register<SearchTextChangedMessage>(this);

            #region GamesSource

            var gameModeLoc = localeManager["GameList.GameMode"];
            var gameNameLoc = localeManager["GameList.GameName"];
            var modLoc = localeManager["GameList.ModName"];
            var mapLoc = localeManager["GameList.MapName"];
            var gameStateLoc = localeManager["GameList.GameState"];
            // Every column sort adds the type comparison to the sign of an ordinal text
            // comparison; the descending form subtracts only the text part, so the type term keeps
            // its sign in both directions while the text term flips. The mod column shows
            // ModAndVersion but sorts by Mod alone, and the state column uses GameModel's own
            // comparison.
            GamesSource = new FlatTreeDataGridSource<GameModel>(_currentGames)
            {
                Columns =
                {
                    new TextColumn<GameModel, string>(gameModeLoc, x => x.GameMode, GridLength.Auto, new TextColumnOptions<GameModel>
                    {
                        CanUserResizeColumn = false,
                        CompareAscending = (a, b) => a.CompareTypes(b) + Math.Sign(string.Compare(a.GameMode, b.GameMode, StringComparison.Ordinal)),
                        CompareDescending = (a, b) => a.CompareTypes(b) - Math.Sign(string.Compare(a.GameMode, b.GameMode, StringComparison.Ordinal)),
                    }),
                    new TextColumn<GameModel, string>(gameNameLoc, x => x.GameName, GridLength.Star, new TextColumnOptions<GameModel>
                    {
                        CompareAscending = (a, b) => a.CompareTypes(b) + Math.Sign(string.Compare(a.GameName, b.GameName, StringComparison.Ordinal)),
                        CompareDescending = (a, b) => a.CompareTypes(b) - Math.Sign(string.Compare(a.GameName, b.GameName, StringComparison.Ordinal)),
                    }),
                    new TextColumn<GameModel, string>(modLoc, x => x.ModAndVersion, GridLength.Star, new TextColumnOptions<GameModel>
                    {
                        CompareAscending = (a, b) => a.CompareTypes(b) + Math.Sign(string.Compare(a.Mod, b.Mod, StringComparison.Ordinal)),
                        CompareDescending = (a, b) => a.CompareTypes(b) - Math.Sign(string.Compare(a.Mod, b.Mod, StringComparison.Ordinal)),
                    }),
                    new TextColumn<GameModel, string>(mapLoc, x => x.MapName, GridLength.Star, new TextColumnOptions<GameModel>
                    {
                        CanUserResizeColumn = false,
                        CompareAscending = (a, b) => a.CompareTypes(b) + Math.Sign(string.Compare(a.MapName, b.MapName, StringComparison.Ordinal)),
                        CompareDescending = (a, b) => a.CompareTypes(b) - Math.Sign(string.Compare(a.MapName, b.MapName, StringComparison.Ordinal)),
                    }),
                    new TextColumn<GameModel, string>(gameStateLoc, x => x.GameProcessStatus.Value, new GridLength(70, GridUnitType.Pixel),
                        new TextColumnOptions<GameModel>
                        {
                            CanUserResizeColumn = false,
                            CompareAscending = (a, b) => a.CompareTo(b),
                            CompareDescending = (a, b) => -a.CompareTo(b),
                        })
                }
            };

            #endregion

            // Restored after GamesSource exists: the filter setters start a processing run.
            _availableMods = RescanAvailableMods();
            // The generated setters call the matching On...Changed hook only when a flag differs
            // from its current value, and each such hook starts a run that also saves the options.
            LoadFilterOptions();

            receiveGameInfoTaskRunner.RunForever(0, 3000);
        }

        public void Receive(GamesMessage message)
        {
            // While inactive, incoming lists are dropped rather than stored, so the grid keeps its
            // old items until a message arrives while active.
            if (!_isActive)
                return;
            _openedGames = message.OpenedGames;
            _startedGames = message.StartedGames;

            ProcessGamesAndSet();
        }

        public void ProcessGamesAndSet(bool saveOptions = false)
        {
            // Processing runs on the thread pool and returns at once. Failures are logged and
            // never reach the caller. Only the latest run sets the grid, whichever finishes last.
            var run = Interlocked.Increment(ref _processRun);
            Task.Run(
                async () =>
                {
                    try
                    {
                        var (openedGames, startedGames) = await ProcessGames();

                        // Capacity leaves one slot for the separator row.
                        _currentGames = new List<GameModel>(openedGames.Count + 1 + startedGames.Count);

                        _currentGames.AddRange(openedGames);

                        // The separator GameModel.Empty goes in only when both parts have entries,
                        // e.g. 3 opened and 2 started give 6 rows but a count of 5.
                        if (openedGames.Count > 0 && startedGames.Count > 0)
                            _currentGames.Add(GameModel.Empty);

                        _currentGames.AddRange(startedGames);


                        var count = openedGames.Count + startedGames.Count;
                        // Copied to a local because another run may replace _currentGames before
                        // the UI-thread delegate runs.
                        var games = _currentGames;
                        // Invoke blocks this pool thread until the UI thread has run the delegate.
                        // The run number is compared there: if run 1 finishes after run 2 has
                        // started, 1 != 2 and run 1's result is discarded.
                        Dispatcher.UIThread.Invoke(() => { if (run == _processRun) { GamesSource.Items = games; GamesCount = count; } });

                        // Saving happens even for a run whose result was discarded.
                        if (saveOptions)
                            SaveFilterOptions();
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Error(ex, "Error while processing players:");
                    }
                }
            );
        }

        public async Task<(List<GameModel> openedGames,
            List<GameModel> startedGames)> ProcessGames()
        {
            // Local copies keep this run on one pair of lists even if a new GamesMessage replaces
            // the fields.
            var openedGames = _openedGames;
            var startedGames = _startedGames;

            // Only opened games are filtered; started games pass through unchanged.
            if (FilterEnabled)
            {
                openedGames = FilterOpenedGames(openedGames);
            }

            // Without search checked, a query, or any query words, the filtered lists are returned
            // as they are.
            if (!SearchChecked || _searchQuery == null || _searchQuery.QueryWords.Length == 0)
                return (openedGames,
                    startedGames);

            // Both searches start before either is awaited, so they run concurrently; each Reset
            // supplies the token from that list's own manager.
            var openedGamesSearchTask = _gamesSearcher.Search(openedGames,
                _searchQuery, _openGamesSearcherTokenManager.Reset());
            var startedGamesSearchTask = _gamesSearcher.Search(startedGames,
                _searchQuery, _startedGamesSearcherTokenManager.Reset());

            await Task.WhenAll(openedGamesSearchTask, startedGamesSearchTask);

            // Result does not block here, since WhenAll has already completed both tasks.
            return (openedGamesSearchTask.Result,
                startedGamesSearchTask.Result);
        }

        public void Receive(SearchTextChangedMessage message)
        {
            // Unlike GamesMessage, this is handled even while inactive; it replaces the query and
            // reprocesses the stored lists.
            _searchQuery = new WordsSearchQuery<GameModel>(message.Words);
            ProcessGamesAndSet();
        }


        private void SaveFilterOptions()
        {
            // Writes the three flags into the shared UiState and persists it, on the pool thread
            // of the run that asked for it.
            var filterOptions = UiState.Instance.OpenedGamesFilterOptions;

            filterOptions.ByOpenedGames = FilterByOpened;
            filterOptions.ByMod = FilterByMod;
            filterOptions.ByVersion = FilterByVersion;

            UiState.Instance.Save();
        }

        private void LoadFilterOptions()
        {
            var filterOptions = UiState.Instance.OpenedGamesFilterOptions;

            FilterByOpened = filterOptions.ByOpenedGames;
            FilterByMod = filterOptions.ByMod;
            // Version filtering is restored only when mod filtering is too, since
            // FilterOpenedGames applies it only inside the mod check.
            FilterByVersion = filterOptions.ByMod && filterOptions.ByVersion;
        }

        private List<GameModel> FilterOpenedGames(IEnumerable<GameModel> openedGames)
        {
            var result = new List<GameModel>();
            foreach (var openedGame in openedGames)
            {
                // Entries whose type is not Room pass through every filter unchanged.
                if (openedGame.Type != GameModelType.Room)
                {
                    result.Add(openedGame);
                    continue;
                }

                // With FilterByOpened, password-protected rooms are dropped.
                if (FilterByOpened && openedGame.HasPassword)
                {
                    continue;
                }

                if (FilterByMod)
                {
                    // A room with an empty Mod is kept under the mod filters.
                    if (openedGame.Mod == string.Empty)
                    {
                        result.Add(openedGame);
                        continue;
                    }

                    // && binds tighter than ||, so the room is dropped if its mod is absent from
                    // _availableMods, or if version filtering is on and no listed version equals
                    // its ModVersion ignoring case. E.g. with modA mapped to [1.0, 1.1], a modA
                    // room on 1.2 is dropped only when FilterByVersion is set.
                    if (!_availableMods.TryGetValue(openedGame.Mod,
                            out var openedGameModVersions)
                        || FilterByVersion
                        && !openedGameModVersions.Contains(openedGame.ModVersion,
                            StringComparer.OrdinalIgnoreCase))
                        continue;
                }

                result.Add(openedGame);
            }

            return result;
        }

        protected override void OnPathChanged()
        {
            // Only rebuilds the table; the grid keeps its rows until the next run uses it.
            _availableMods = RescanAvailableMods();
        }

        /// <summary>
        /// Mods from every location are merged by file name, ignoring case as the keys do, and the
        /// version arrays can hold repeats.
        /// </summary>
        private static Dictionary<string, string[]> RescanAvailableMods()
        {
            return Options.SoulstormLocations
                .SelectMany(x => x.Value.Mods)
                .GroupBy(x => x.Value.FileName, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(x => x.Key,
                    x => x.Select(m => m.Value.Version).ToArray(), StringComparer.OrdinalIgnoreCase);
        }

        partial void OnSearchCheckedChanged(bool value)
        {
            // Only broadcasts the new state; no run starts here, so the grid changes when a later
            // message or flag change triggers processing.
            WeakReferenceMessenger.Default.Send(new SearchCheckedMessage(value));
        }

        partial void OnFilterByOpenedChanged(bool value)
        {
            // Each flag change reprocesses the stored lists and then saves the options.
            ProcessGamesAndSet(true);
        }

        partial void OnFilterByModChanged(bool value)
        {
            ProcessGamesAndSet(true);
        }

        partial void OnFilterByVersionChanged(bool value)
        {
            ProcessGamesAndSet(true);
        }
    }
}
