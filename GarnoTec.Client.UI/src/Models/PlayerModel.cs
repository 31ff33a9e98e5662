/*
 * Read-only player data that a word search matches by name.
 */
using GarnoTec.Client.UI.Models.SearchQueries;
using GarnoTec.ClientCore.Util.Searcher;

namespace GarnoTec.Client.UI.Models;

public sealed class PlayerModel(bool inGame, string name, float rating) : ISearchable<WordsSearchQuery<PlayerModel>>
{
    public bool InGame { get; } = inGame;
    public string Name { get; } = name;
    public float Rating { get; } = rating;

    /// <summary>
    /// Every query word must appear in the name, ignoring case; an empty word list matches every
    /// player.
    /// </summary>
    public bool CheckQueried(WordsSearchQuery<PlayerModel> query)
        => query.QueryWords.All(w => Name.Contains(w, StringComparison.InvariantCultureIgnoreCase));
}
