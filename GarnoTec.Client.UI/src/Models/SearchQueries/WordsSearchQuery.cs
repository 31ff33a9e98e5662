namespace GarnoTec.Client.UI.Models.SearchQueries;

/// <summary>
/// A search by words; empty words (from repeated spaces) are dropped.
/// </summary>
public sealed class WordsSearchQuery<T>(string[] words)
{
    public string[] QueryWords { get; } = words.Where(w => w.Length > 0).ToArray();
}
