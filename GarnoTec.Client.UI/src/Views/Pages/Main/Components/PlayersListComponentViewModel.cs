/*
 * Keeps a sortable players grid on the main page in step with messenger updates: the player list
 * arrives in player-info messages, and the words to filter by arrive in search-text messages.
 * Every such update stores its input and calls ProcessPlayersAndSet. That method filters the
 * players through the word searcher on a background task, orders them by rating from highest to
 * lowest, and writes the result back to the grid on the UI thread. Whether the players panel is
 * open is tracked apart from this and only mirrors the open-state messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Models;
using GarnoTec.Client.UI.Models.Messages;
using GarnoTec.Client.UI.Models.Messages.ServerStateMessages;
using GarnoTec.Client.UI.Models.SearchQueries;
using GarnoTec.Client.UI.Services.Locale;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Util.Searcher;
using Serilog;

namespace GarnoTec.Client.UI.Views.Pages.Main.Components
{
    public partial class PlayersListComponentViewModel : PageComponentViewModelBase<MainPageViewModel>,
        IRecipient<PlayersInfoMessage>,
        IRecipient<PlayersOpenMessage>,
        IRecipient<SearchTextChangedMessage>
    {
        private readonly LocaleManager _localeManager;
        private readonly IResourceService _res;

        [ObservableProperty] private bool _playersOpened;


        /// <summary>
        /// Does the word matching for FilterPlayers. Its Search call is awaited, so a large list
        /// does not block the background task's thread.
        /// </summary>
        private readonly CancellableItemSearcher<PlayerModel, WordsSearchQuery<PlayerModel>> _playerSearcher =
            new();

        /// <summary>
        /// Stays null until the first search-text message arrives, and FilterPlayers treats that
        /// the same as a query with no words.
        /// </summary>
        private WordsSearchQuery<PlayerModel> _searchQuery;

        public FlatTreeDataGridSource<PlayerModel> PlayersSource { get; private set; }

        private PlayerModel[] _players = [];
        /// <summary>
        /// Counts processing runs. A run may set the grid only while its number is still the newest
        /// one.
        /// </summary>
        private int _processRun;


        public PlayersListComponentViewModel(LocaleManager localeManager, IResourceService res)
        {
            _localeManager = localeManager;
            _res = res;

            // Registered at construction, unlike the other messages, so page changes reach the
            // component even before its first load.
            WeakReferenceMessenger.Default.Register<PageChangedMessage>(this);
        }

        protected override void OnFirstLoad()
        {
            // The grid source is built before the message registrations below, so no handler can
            // run while PlayersSource is still null.
            InitPlayersSource();

            // Restores the panel's last open state from the shared UI state.
            PlayersOpened = UiState.Instance.PlayersOpened;

            WeakReferenceMessenger.Default.Register<PlayersInfoMessage>(this);
            WeakReferenceMessenger.Default.Register<PlayersOpenMessage>(this);
            WeakReferenceMessenger.Default.Register<SearchTextChangedMessage>(this);
        }

        private void InitPlayersSource()
        {
            var nameText = _localeManager["PlayersList.Name"];
            var ratingText = _localeManager["PlayersList.Rating"];

            var inGameIcon = _res.Get<StreamGeometry>("Icons.Game");
            var onlineColor = new DynamicResourceExtension("SystemBaseHighColor");

            // The grid has three columns: a status icon, the player name taking the remaining
            // width, and the rating at a fixed width of 70. It starts with no items. In the status
            // column, a true InGame shows the game icon, a false one shows a small dot, and a null
            // row shows nothing. Sorting that column ascending puts players who are not in game
            // first, because false compares below true.
            PlayersSource = new FlatTreeDataGridSource<PlayerModel>([])
            {
                Columns =
                {
                    new TemplateColumn<PlayerModel>(null, new FuncDataTemplate<PlayerModel>((x, _) => x?.InGame switch
                        {
                            true => new PathIcon
                            {
                                Width = 14,
                                Height = 14,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                Data = inGameIcon
                            },
                            false => new Ellipse
                            {
                                Width = 9,
                                Height = 9,
                                [!Shape.FillProperty] = onlineColor
                            },
                            _ => null
                        }, false),
                        width: GridLength.Auto,
                        options: new TemplateColumnOptions<PlayerModel>
                        {
                            CompareAscending = (a, b) => a.InGame.CompareTo(b.InGame),
                            CompareDescending = (a, b) => -a.InGame.CompareTo(b.InGame)
                        }
                    ),
                    new TextColumn<PlayerModel, string>(nameText, x => x.Name, width: GridLength.Star),
                    new TextColumn<PlayerModel, int>(ratingText, x => (int) x.Rating, width: new GridLength(70),
                        options: new TextColumnOptions<PlayerModel>
                        {
                            CanUserResizeColumn = false
                        })
                }
            };
        }


        public void Receive(PlayersOpenMessage message)
        {
            PlayersOpened = message.PlayersOpen;
        }

        public void Receive(PlayersInfoMessage message)
        {
            // While the component is inactive, player updates are dropped and _players keeps the
            // previous list. Search changes still refilter that older list.
            if (_isActive == false)
                return;

            _players = message.Players;
            ProcessPlayersAndSet();
        }

        public void Receive(SearchTextChangedMessage message)
        {
            _searchQuery = new WordsSearchQuery<PlayerModel>(message.Words);
            ProcessPlayersAndSet();
        }

        public void ProcessPlayersAndSet()
        {
            // Filtering and sorting run on the thread pool so the UI thread stays free. Each
            // incoming message starts its own run over the current _players and _searchQuery, and
            // only the latest run sets the grid, whichever finishes last.
            var run = Interlocked.Increment(ref _processRun);
            Task.Run(async () =>
            {
                try
                {
                    // _players and _searchQuery are read when the task starts, not when it was
                    // queued, so a run sees any update that came in before it began.
                    var filtered = await FilterPlayers(_players);

                    // Negating the rating sorts from highest to lowest. For example, ratings 1500
                    // and 1800 become -1500 and -1800, so the 1800 player comes first.
                    var players = filtered.OrderBy(x => -x.Rating).ToArray();

                    Dispatcher.UIThread.Invoke(() => { if (run == _processRun) PlayersSource.Items = players; });
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error while processing players:");
                }
            });
        }

        public async Task<IEnumerable<PlayerModel>> FilterPlayers(PlayerModel[] players)
        {
            // With no query words, the array is returned unchanged and the searcher is skipped.
            if (_searchQuery is null || _searchQuery.QueryWords.Length == 0)
                // don't do anything if search query is empty
                return players;

            return await _playerSearcher.Search(players, _searchQuery);
        }
    }
}
