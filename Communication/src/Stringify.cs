namespace Communication;

public static class Stringify
{
    public static string IpAddress(uint ipAddress) => $"{ipAddress & 0xFF}.{(ipAddress >> 8) & 0xFF}.{(ipAddress >> 16) & 0xFF}.{(ipAddress >> 24) & 0xFF}";
}
