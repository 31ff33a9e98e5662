using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace GarnoTec.HookContent.WinSockets.Services;

/// <summary>
/// A socket of the game on the virtual LAN: Port is the port the game bound it to, LocalEndPoint
/// the real socket the received data is fed to.
/// </summary>
public class FakeSocket
{
    private readonly Socket _socket;
    private readonly SocketService _socketService;

    public FakeSocket(Socket socket, SocketService socketService)
    {
        _socket = socket;
        _socketService = socketService;
        Port = (ushort)((socket.LocalEndPoint as IPEndPoint)?.Port ?? 0);
        LocalEndPoint = new IPEndPoint(IPAddress.Loopback, Port);
    }

    public nint SocketId => _socket.Handle;

    public ushort Port { get; set; }

    internal IPEndPoint LocalEndPoint { get; }

    public void SendTo(uint ip, ushort port, IntPtr buf, int len)
    {
        var data = new byte[len];
        Marshal.Copy(buf, data, 0, len);
        _socketService.SendTo(this, ip, port, data);
    }
}
