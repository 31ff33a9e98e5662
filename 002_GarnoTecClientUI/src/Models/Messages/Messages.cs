using System.Linq.Expressions;
using Communication;
using GarnoTec.Client.UI.Views.Pages;
using GarnoTec.Client.UI.Views.Pages.Maps.MapItem;

namespace GarnoTec.Client.UI.Models.Messages;

public sealed record PageChangedMessage(PageViewModelBase OldPage, PageViewModelBase NewPage);

/// <summary>
/// Sent when the current game folder (Options.CurrentDir) changes.
/// </summary>
public sealed record PathChangedMessage;

public sealed record PlayersOpenMessage(bool PlayersOpen);

public sealed record ChatMessagesMessage(IReadOnlyList<ServerChatMessage> NewChatMessages);

public sealed record GamesMessage(List<GameModel> OpenedGames, List<GameModel> StartedGames);

public sealed record SearchTextChangedMessage(string[] Words);

public sealed record SearchCheckedMessage(bool IsChecked);

public sealed record AddMapTagMessage(string Tag);

/// <summary>
/// Messages from the map search panel to the map view; sent with this interface as their type.
/// </summary>
public interface IMapMessage
{
    public sealed class SearchQuery : IMapMessage
    {
        public string[] QueryWords { get; init; } = [];
        public string PlayersCount { get; init; }
        public string MapSize { get; init; }
        public Expression<Func<MapItemViewModel, IComparable>> SortBy { get; init; }
        public bool IsDesc { get; init; }
    }

    public sealed class Reset : IMapMessage;
    public sealed class InstallAllMaps : IMapMessage;
    public sealed class UninstallAllMaps : IMapMessage;
}
