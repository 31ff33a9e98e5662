/*
 * Shows the main page's players list as a three-column grid: an in-game or online marker, the name
 * and the rating. The grid source is built on first load, and only then does the view model
 * subscribe to player info and open/close messages, so incoming player data always has a source to
 * write into.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Domain;
using GarnoTec.Client.UI.Domain.Messages;
using GarnoTec.Client.UI.Domain.Messages.ServerStateMessages;
using GarnoTec.Client.UI.ViewModels.Pages;
using GarnoTec.ClientCore.Interfaces;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Templates;
using Avalonia.Media;
using Avalonia.Controls.Shapes;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Controls;
using System;
using Avalonia.Threading;
using System.Linq;

namespace GarnoTec.Client.UI.ViewModels.Components.Main;

public partial class PlayersListComponentViewModel : PageComponentViewModelBase<MainPageViewModel>, IRecipient<PlayersInfoMessage>, IRecipient<PlayersOpenMessage>
{
    private readonly LocaleManager _localeManager;
    private readonly IResourceService _res;

    [ObservableProperty]
    private bool _playersOpen;

    public FlatTreeDataGridSource<PlayerModel> PlayersSource { get; private set; }

    public PlayersListComponentViewModel(LocaleManager localeManager, IResourceService res)
    {
        _localeManager = localeManager;
        _res = res;

        // Registered at construction rather than on first load; the handler for this message is
        // inherited, since this class does not itself implement the recipient interface for it.
        WeakReferenceMessenger.Default.Register<PageChangedMessage>(this);
    }

    protected override void OnFirstLoad()
    {
        InitPlayersSource();

        WeakReferenceMessenger.Default.Register<PlayersInfoMessage>(this);
        WeakReferenceMessenger.Default.Register<PlayersOpenMessage>(this);
    }

    private void InitPlayersSource()
    {
        var headerName = _localeManager["PlayersList.Name"];
        var headerRating = _localeManager["PlayersList.Rating"];

        var inGameIcon = _res.Get<StreamGeometry>("Icons.Game");
        var onlineColor = new DynamicResourceExtension("SystemBaseHighColor");

        PlayersSource = new FlatTreeDataGridSource<PlayerModel>(Array.Empty<PlayerModel>())
        {
            Columns =
            {
                new TemplateColumn<PlayerModel>(
                    null,
                    new FuncDataTemplate<PlayerModel>((x, _) => x?.InGame switch
                    {
                        true => new PathIcon
                        {
                            Width = 14,
                            Height = 14,
                            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                            Data = inGameIcon,
                        },
                        false => new Ellipse
                        {
                            Width = 9,
                            Height = 9,
                            [!Shape.FillProperty] = onlineColor,
                        },
                        _ => null
                    }),
                    null,
                    new GridLength(1, GridUnitType.Auto),
                    new()
                    {
                        CompareAscending = (a, b) => a.InGame.CompareTo(b.InGame),
                        CompareDescending = (a, b) => -a.InGame.CompareTo(b.InGame)
                    }
                ),
                new TextColumn<PlayerModel, string>(headerName, x => x.Name, new GridLength(1, GridUnitType.Star)),
                new TextColumn<PlayerModel, int>(
                    headerRating,
                    x => (int)x.Rating,
                    new GridLength(70),
                    new()
                    {
                        CanUserResizeColumn = false,
                    }
                ),
            },
        };
    }

    public void Receive(PlayersOpenMessage message)
    {
        PlayersOpen = message.PlayersOpen;
    }

    public void Receive(PlayersInfoMessage message)
    {
        // Updates arriving while the page is inactive or the list is closed are dropped, not
        // queued, so the grid keeps the previous list until a message arrives after reopening.
        if (!_isActive || !PlayersOpen)
            return;

        Dispatcher.UIThread.Post(() =>
        {
            // Negating the rating sorts highest first, e.g. 1200, 1500, 1350 become 1500, 1350,
            // 1200; OrderBy is stable, so equal ratings keep their incoming order.
            PlayersSource.Items = message.Players.OrderBy(x => -x.Rating).ToArray();
        });
    }
}
