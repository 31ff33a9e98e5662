using System.Diagnostics;
using System.Runtime.InteropServices;
using Communication;
using GameHookExample;
using GarnoTec.Api.VLANServer;
using GarnoTec.Client.ClientHookCommon.Models;
using GarnoTec.HookContent;
using GarnoTec.HookContent.Games.DawnOfWarSoulstorm.Overlay.HookedObjects;
using GarnoTec.HookContent.Services;
using GarnoTec.HookContent.WinSockets.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace HookContent.Tests;

/// <summary>
/// Starts the stand-in server (HTTP 5290, VLAN UDP 5291) and two players' hooks as the entry point
/// joins them, each over its own VLAN connection, and waits until the server has answered both.
/// </summary>
public sealed class VlanFixture : IDisposable
{
    private readonly Process _server;
    public readonly (ServiceProvider Services, HookedWinsock Winsock)[] Players;

    public VlanFixture()
    {
        var repo = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(repo, "stubs", "GarnoTecServer")))
            repo = Path.GetDirectoryName(repo)!;
        var server = Directory.GetFiles(Path.Combine(repo, "stubs", "GarnoTecServer", "bin"), "GarnoTecServer.dll", SearchOption.AllDirectories)
            .MaxBy(File.GetLastWriteTimeUtc)!;
        _server = Process.Start(new ProcessStartInfo("dotnet", [server, "5290", "5291"]) { RedirectStandardOutput = true })!;
        // The server prints its line once it listens.
        _server.StandardOutput.ReadLine();
        Players = [Player(901), Player(902)];
    }

    private static (ServiceProvider, HookedWinsock) Player(int number)
    {
        var id = new Guid(number, 0, 0, new byte[8]);
        var hwid = new HWID { Ram = id, Disk = [id], Motherboard = id };
        var services = EntryPoint.StartServices(new HookConfig(), () => hwid, new VLANServerUDPConnection("127.0.0.1:5291"));
        var end = DateTime.UtcNow.AddSeconds(10);
        while (!services.GetRequiredService<HookClientConnectionHostedService>().IsConnected && DateTime.UtcNow < end)
            Thread.Sleep(50);
        return (services, new HookedWinsock(services));
    }

    public void Dispose() => _server.Kill();

    /// <summary>
    /// A game's text label: a widget over a zero-terminated UTF-16 buffer outside the managed heap.
    /// </summary>
    public static unsafe Widget Label(string name, string text)
    {
        var buffer = (char*)NativeMemory.AllocZeroed((nuint)(text.Length + 1), sizeof(char));
        text.CopyTo(new Span<char>(buffer, text.Length));
        return new Widget { Name = name, TextPtr = buffer };
    }

    public static SockAddrIn Address(AddressIP4 ip, ushort port) =>
        new() { Family = 2, IPAddress = ip, Port = ByteHelper.ReverseBytesOrder(port) };
}

/// <summary>
/// A VLAN server that never answers.
/// </summary>
public sealed class NoVlanServer : IVlanServerUDPConnection
{
    public Task SendAsync<T>(T packet) => Task.CompletedTask;

    public async Task<object> ReceiveAsync(CancellationToken cancellationToken)
    {
        await Task.Delay(Timeout.Infinite, cancellationToken);
        return null;
    }
}

[CollectionDefinition("vlan")]
public class VlanCollection : ICollectionFixture<VlanFixture>;
