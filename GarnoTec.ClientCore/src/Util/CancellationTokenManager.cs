namespace GarnoTec.ClientCore.Util;

/// <summary>
/// Holds one cancellation source at a time: Reset cancels the running work and starts anew.
/// </summary>
public sealed class CancellationTokenManager
{
    private CancellationTokenSource? _source;
    private readonly object _locker = new();

    public CancellationToken Token => Init();

    public CancellationToken Init()
    {
        lock (_locker)
            return (_source ??= new CancellationTokenSource()).Token;
    }

    public CancellationToken Reset()
    {
        lock (_locker)
        {
            CancelAndDispose();
            return Init();
        }
    }

    public void CancelAndDispose()
    {
        lock (_locker)
        {
            _source?.Cancel();
            _source?.Dispose();
            _source = null;
        }
    }
}
