/*
 * Copies text to the main window's clipboard, so App.MainWindow must exist before this is called.
 */
using GarnoTec.Client.UI.Views;
using GarnoTec.ClientCore.Interfaces;

namespace GarnoTec.Client.UI.Services;

public sealed class ClipboardService : IClipboardService
{
    public Task CopyTextAsync(string text) => App.MainWindow.Clipboard!.SetTextAsync(text);
}
