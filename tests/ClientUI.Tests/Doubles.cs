using Communication.VlanApi;
using GarnoTec.Api.VLANServer;
using GarnoTec.Client.UI.Views.Windows.Main.Components;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Models;
using System.Threading.Channels;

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

/// <summary>
/// The VLAN server's side of the keep-alive: each keep-alive is answered with the same identification.
/// </summary>
public sealed class AnsweringVlanDouble : IVlanServerUDPConnection
{
    private readonly Channel<object> _answers = Channel.CreateUnbounded<object>();

    public Task SendAsync<T>(T packet)
    {
        if (packet is UdpPacketToServerKeepAlive keepAlive)
            _answers.Writer.TryWrite(new UdpPacketFromServerKeepAlive { Identification = keepAlive.Identification });
        return Task.CompletedTask;
    }

    public async Task<object> ReceiveAsync(CancellationToken cancellationToken) => await _answers.Reader.ReadAsync(cancellationToken);
}
