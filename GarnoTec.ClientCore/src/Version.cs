/*
 * Holds the client version as string constants, and derives from them a packed integer and a
 * System.Version, all set when the class is first used.
 */
using System;

public static class Version
{
    public const string MAJOR = "3";
    public const string MINOR = "0";
    public const string MICRO = "1";
    public const string SHORT = $"{MAJOR}.{MINOR}.{MICRO}";
    public const string FULL = $"{MAJOR}.{MINOR}.{MICRO}";

    /// <summary>
    /// Packs the parts into bit fields: 3.0.1 gives 3·1048576 + 0·1024 + 1 = 3145729. Minor and
    /// micro stay in their fields only while below 1024.
    /// </summary>
    public static int CalculateVersion(int major, int minor, int micro)
    {
        return (major << 20) + (minor << 10) + micro;
    }
    /// <summary>
    /// Parsed during static initialization. These are declared above IntVersion and
    /// StructuredVersion so that they are set before those two use them.
    /// </summary>
    public static readonly int major = int.Parse(MAJOR);
    public static readonly int minor = int.Parse(MINOR);
    public static readonly int micro = int.Parse(MICRO);
    public static readonly int IntVersion = CalculateVersion(major, minor, micro);
    public static readonly System.Version StructuredVersion = new System.Version(major, minor, micro);
}
