using Serilog;

namespace GarnoTec.ClientCore.Games.DawnOfWarSoulstorm.ConsoleReader;

/// <summary>
/// Follows the game's console log (warnings.log) from its end while anyone is subscribed and tells
/// the observers of the events its new lines show.
/// </summary>
public class SoulstormConsoleReaderService
{
    public static readonly SoulstormConsoleReaderService Instance = new();

    private const int ReadDelayMs = 1000;

    private static readonly (string Marker, ConsoleReaderEvent Event)[] s_markers =
    {
        ("GAME -- Starting mission", ConsoleReaderEvent.GameStartLoading),
        ("APP -- Game Start", ConsoleReaderEvent.GameStarted),
        ("has joined", ConsoleReaderEvent.PlayerJoined),
        ("has left", ConsoleReaderEvent.PlayerLeft),
    };

    private readonly List<ConsoleReaderObserver> _observers = new();
    private Task _reader;

    public void Subscribe(ConsoleReaderObserver observer)
    {
        lock (_observers)
        {
            if (!_observers.Contains(observer))
                _observers.Add(observer);
            _reader ??= Task.Run(ReadLoop);
        }
    }

    public void UnSubscribe(ConsoleReaderObserver observer)
    {
        lock (_observers)
            _observers.Remove(observer);
    }

    private async Task ReadLoop()
    {
        string path = null;
        long position = 0;
        while (true)
        {
            try
            {
                var log = GameSearcher.GetWarningsLog(ReadDelayMs);
                if (log != path || !File.Exists(log) || new FileInfo(log).Length < position)
                {
                    // A new or restarted log is read from its end: only what the game writes from now on counts.
                    path = log;
                    position = File.Exists(log) ? new FileInfo(log).Length : 0;
                }
                else
                {
                    using var stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                    stream.Position = position;
                    using var reader = new StreamReader(stream);
                    while (await reader.ReadLineAsync() is { } line)
                        foreach (var (marker, consoleEvent) in s_markers.Where(m => line.Contains(m.Marker, StringComparison.OrdinalIgnoreCase)))
                            Notify(consoleEvent);
                    position = stream.Position;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while reading the game console");
            }
            await Task.Delay(ReadDelayMs);
        }
    }

    private void Notify(ConsoleReaderEvent consoleEvent)
    {
        ConsoleReaderObserver[] observers;
        lock (_observers)
            observers = _observers.ToArray();
        // What an observer does with an event stays its own: the others are told, and the line is read once.
        foreach (var observer in observers)
            try
            {
                observer.Update(consoleEvent);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error in console reader observer {Observer}", observer.GetType().Name);
            }
    }
}
