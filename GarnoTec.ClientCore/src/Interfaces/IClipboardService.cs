/*
 * Copies text asynchronously; the desktop UI implements this as ClipboardService.
 */
namespace GarnoTec.ClientCore.Interfaces;

public interface IClipboardService
{
    Task CopyTextAsync(string text);
}
