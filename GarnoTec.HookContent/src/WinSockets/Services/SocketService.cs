using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Communication.VlanApi;
using GarnoTec.Api.VLANServer;
using GarnoTec.HookContent.Models;

namespace GarnoTec.HookContent.WinSockets.Services;

/// <summary>
/// The game's virtual UDP sockets. Each one is a real socket on 127.0.0.1 whose handle the game
/// holds, so its recvfrom and select run unhooked. The VLAN worker receives through this service,
/// which feeds the data the VLAN server forwards to the sockets bound to its port; the data comes
/// from one local socket per sending virtual end point, so an answer to that local socket goes back
/// to the sender over the VLAN.
/// </summary>
public class SocketService : IVlanServerUDPConnection
{
    private static readonly uint s_loopback = BitConverter.ToUInt32(IPAddress.Loopback.GetAddressBytes());

    private readonly IVlanServerUDPConnection _connection;
    private readonly VLANServerUDPClient _client;
    private readonly HookIgnoredSocketsTrackerService _hookIgnoredSocketsTracker;
    private readonly ConcurrentDictionary<nint, FakeSocket> _sockets = new();
    private readonly ConcurrentDictionary<VirtualIPEndPointModel, Socket> _senders = new();
    private readonly ConcurrentDictionary<int, VirtualIPEndPointModel> _senderPorts = new();

    public SocketService(IVlanServerUDPConnection connection, HookIgnoredSocketsTrackerService hookIgnoredSocketsTracker)
    {
        _connection = connection;
        _client = new VLANServerUDPClient(connection);
        _hookIgnoredSocketsTracker = hookIgnoredSocketsTracker;
    }

    public bool TryGet(nint socket, out FakeSocket fakeSocket) => _sockets.TryGetValue(socket, out fakeSocket);

    /// <summary>
    /// A socket the game made itself (not through the socket hook) is taken over as it is.
    /// </summary>
    public FakeSocket TryGetOrAdd(nint socket) =>
        _sockets.GetOrAdd(socket, x => new FakeSocket(new Socket(new SafeSocketHandle(x, false)), this));

    public FakeSocket CreateSocket()
    {
        var fakeSocket = new FakeSocket(LocalSocket(), this);
        return _sockets[fakeSocket.SocketId] = fakeSocket;
    }

    internal void SendTo(FakeSocket fakeSocket, uint ip, ushort port, byte[] data)
    {
        if (ip == s_loopback && _senderPorts.TryGetValue(port, out var sender))
            (ip, port) = (sender.VirtualIp, sender.Port);
        _ = _client.SendAsync(ip, port, fakeSocket.Port, data);
    }

    public Task SendAsync<T>(T packet) => _connection.SendAsync(packet);

    public async Task<object> ReceiveAsync(CancellationToken cancellationToken)
    {
        while (true)
        {
            var packet = await _connection.ReceiveAsync(cancellationToken);
            if (packet is not UdpPacketFromServerData data)
                return packet;
            var sender = _senders.GetOrAdd(new VirtualIPEndPointModel(data.SrcIp, data.SrcPort), Sender);
            foreach (var fakeSocket in _sockets.Values.Where(x => x.Port == data.DestPort))
                sender.SendTo(data.Data.AsSpan(), fakeSocket.LocalEndPoint);
        }
    }

    private Socket Sender(VirtualIPEndPointModel endPoint)
    {
        var socket = LocalSocket();
        _hookIgnoredSocketsTracker.Ignore(socket.Handle);
        _senderPorts[((IPEndPoint)socket.LocalEndPoint).Port] = endPoint;
        return socket;
    }

    private static Socket LocalSocket()
    {
        var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        return socket;
    }
}
