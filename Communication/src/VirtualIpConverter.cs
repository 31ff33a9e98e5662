namespace Communication;

/// <summary>
/// Provides converting virtual ip to and from account id.
/// </summary>
public static class VirtualIpConverter
{
    // Virtual Ip Algo v2
    public static uint FromAccountId(int accountId)
    {
        // Byte values run 1..253, e.g. accountId 300 gives y=48, z=1, w=0.
        var y = accountId % 253 + 1;
        var z = accountId / 253 % 254;
        // w grows without bound and overflows its byte once accountId reaches 253*254.
        var w = accountId / 253 / 254; // Overflow
        // Example: 300 gives 7 + (1<<16) + (48<<24).
        return (uint)(7 + (w << 8) + (z << 16) + (y << 24));
    }

    public static int ToAccountId(uint virtualIp)
    {
        const uint yFix = 1u;

        // Subtracting 1 reverses the +1 applied in FromAccountId.
        uint y = ((virtualIp >> 24) & 0xFF) - yFix;
        var z = (int)(virtualIp >>> 16) & 0xFF;
        var w = (int)(virtualIp >>> 8) & 0xFF;

        return (int)y + z * 253 + w * 253 * 254;
    }
}
