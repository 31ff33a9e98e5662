using GarnoTec.Client.UI.Views.Windows.Main.Components;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Models;

namespace ClientUI.Tests;

/// <summary>
/// The user's side of the dialogs: the folder picker answers with NextPickedFolder; progress goes
/// to the progress panel as in the program.
/// </summary>
public sealed class PickerDouble(ProgressTasksComponentViewModel progressTasks) : IUserCommunicationService
{
    public static string NextPickedFolder;
    public static readonly List<string> Shown = [];
    public Task ShowText(string title = "", string text = "")
    {
        Shown.Add(title + ": " + text);
        return Task.CompletedTask;
    }

    public Task ShowTextWindow(string title = "", string text = "") => Task.CompletedTask;
    public Task<bool> ShowYesNoText(string title, string text) => Task.FromResult(true);
    public Task<string> ShowSoulstormDirPicker(string title) => Task.FromResult(NextPickedFolder);
    public void AttachProgressTask(ProgressTask progressTask) => progressTasks.AttachProgressTask(progressTask);
}
