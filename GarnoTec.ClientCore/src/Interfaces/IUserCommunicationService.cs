using GarnoTec.ClientCore.Models;

namespace GarnoTec.ClientCore.Interfaces;

/// <summary>
/// Messages, questions and progress shown to the user by the UI.
/// </summary>
public interface IUserCommunicationService
{
    Task ShowText(string title = "", string text = "");
    Task ShowTextWindow(string title = "", string text = "");
    Task<bool> ShowYesNoText(string title, string text);
    Task<string?> ShowSoulstormDirPicker(string title);
    void AttachProgressTask(ProgressTask progressTask);
}
