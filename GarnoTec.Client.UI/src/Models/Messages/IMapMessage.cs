using System.Linq.Expressions;
using GarnoTec.Client.UI.Views.Pages.Maps.MapItem;

namespace GarnoTec.Client.UI.Models.Messages;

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
