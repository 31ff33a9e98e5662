/*
 * Implements user communication with no user interaction: every dialog completes at once, yes/no
 * questions answer yes, the directory picker returns an empty string, and progress tasks are
 * ignored.
 */
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Models;
using System.Threading.Tasks;

namespace GarnoTec.Client.UI.Services;

public sealed class UserCommunicationServiceNoOp : IUserCommunicationService
{
    public Task ShowText(string title = "", string text = "") => Task.CompletedTask;
    public Task ShowTextWindow(string title = "", string text = "") => Task.CompletedTask;
    public Task<bool> ShowYesNoText(string title, string text) => Task.FromResult(true);
    public Task<string> ShowSoulstormDirPicker(string title) => Task.FromResult(string.Empty);
    public void AttachProgressTask(ProgressTask progressTask) { }
}
