namespace Communication.Enums
{
    /// <summary>
    /// Packet sent by client to server via udp
    /// </summary>
    public enum UdpPacketToServerType : byte
    {
        /// <summary>
        /// Byte-backed, so values must stay within 0 to 255.
        /// </summary>
        Data = 0,
        GetIp = 1,
        KeepAlive = 2
    }
}
