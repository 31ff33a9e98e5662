namespace GarnoTec.ClientCore.Util.Searcher;

public interface ISearchable<in TQuery>
{
    bool CheckQueried(TQuery query);
}

/// <summary>
/// Filters items by a query off the UI thread.
/// </summary>
public class ItemSearcher<T, TQuery> where T : ISearchable<TQuery>
{
    public Task<List<T>> Search(IEnumerable<T> items, TQuery query, CancellationToken token) =>
        Task.Run(() => items.Where(x =>
        {
            token.ThrowIfCancellationRequested();
            return x.CheckQueried(query);
        }).ToList(), token);
}

/// <summary>
/// A new search cancels the one still running.
/// </summary>
public class CancellableItemSearcher<T, TQuery> where T : ISearchable<TQuery>
{
    private readonly ItemSearcher<T, TQuery> _searcher = new();
    private readonly CancellationTokenManager _tokenManager = new();

    public Task<List<T>> Search(IEnumerable<T> items, TQuery query) => _searcher.Search(items, query, _tokenManager.Reset());

    /// <summary>
    /// Cancels the search still running or waiting; its SearchDelayed gives null.
    /// </summary>
    public void Cancel() => _tokenManager.CancelAndDispose();

    /// <summary>
    /// Waits the delay first, so quick typing runs one search; null when a newer call replaced this one.
    /// </summary>
    public async Task<List<T>?> SearchDelayed(IEnumerable<T> items, TQuery query, TimeSpan delay)
    {
        var token = _tokenManager.Reset();
        try
        {
            await Task.Delay(delay, token);
            return await _searcher.Search(items, query, token);
        }
        catch (OperationCanceledException)
        {
            return null;
        }
    }
}
