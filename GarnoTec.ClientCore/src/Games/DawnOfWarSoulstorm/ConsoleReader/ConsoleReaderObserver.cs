/*
 * Base class for listeners of console reader events. ChangeState subscribes or unsubscribes this
 * instance with the given service, and subclasses handle each event in Update.
 */
namespace GarnoTec.ClientCore.Games.DawnOfWarSoulstorm.ConsoleReader;

public abstract class ConsoleReaderObserver {
    public void ChangeState(SoulstormConsoleReaderService consoleReaderService, bool enable) {
        if (enable) {
            consoleReaderService.Subscribe(this);
        } else {
            consoleReaderService.UnSubscribe(this);
        }
    }

    public abstract void Update(ConsoleReaderEvent consoleReaderEvent);
}
