/*
 * A value-type endpoint pairing a 32-bit virtual address with a port, compared by both fields and
 * printed in dotted form.
 */
using System;

namespace GarnoTec.HookContent.Models;

public struct VirtualIPEndPointModel : IEquatable<VirtualIPEndPointModel>
{
    public uint VirtualIp {get;set;}

    public ushort Port {get;set;}

    /// <summary>
    /// True only for an all-ones address, whatever the port; it prints as 255.255.255.255.
    /// </summary>
    public bool IsBroadcast => VirtualIp == uint.MaxValue;

    public VirtualIPEndPointModel(uint virtualIp, ushort port)
    {
        VirtualIp = virtualIp;
        Port = port;
    }

    public override bool Equals(object obj) => obj is VirtualIPEndPointModel model && Equals(model);

    public bool Equals(VirtualIPEndPointModel other)
    {
        return VirtualIp == other.VirtualIp && Port == other.Port;
    }

    /// <summary>
    /// Combines the same two fields Equals compares, so equal endpoints always share a hash.
    /// </summary>
    public override int GetHashCode() => ((unchecked(-1446868293 * -1521134295) + VirtualIp.GetHashCode()) * -1521134295) + Port.GetHashCode();

    public static bool operator ==(VirtualIPEndPointModel left, VirtualIPEndPointModel right) => left.Equals(right);

    public static bool operator !=(VirtualIPEndPointModel left, VirtualIPEndPointModel right) => !(left == right);

    public override string ToString() => $"{VirtualIp & 0xFF}.{(VirtualIp >> 8) & 0xFF}.{(VirtualIp >> 16) & 0xFF}.{VirtualIp >> 24}:{Port}";

}
