/// <summary>
/// Holds the version as string constants and derives integer parts, a packed integer and a
/// System.Version from them; the static initializers run in textual order, so the parsed parts must
/// stay declared above IntVersion.
/// </summary>
public static class Version
{
    public const string MAJOR = "3";

    public const string MINOR = "1";

    public const string MICRO = "3";

    public const string SHORT = $"{MAJOR}.{MINOR}.{MICRO}";

    public const string FULL = SHORT;

    public static readonly int major = int.Parse(MAJOR);

    public static readonly int minor = int.Parse(MINOR);

    public static readonly int micro = int.Parse(MICRO);

    public static readonly int IntVersion = CalculateVersion(major, minor, micro);

    public static readonly System.Version StructuredVersion = new(major, minor, micro);

    public static int CalculateVersion(int major, int minor, int micro)
    {
        // Packs each part into 10-bit slots, so 3.1.3 gives 3145728 + 1024 + 3 = 3146755; minor or
        // micro at 1024 or above would spill into the next slot.
        return (major << 20) + (minor << 10) + micro;
    }
}
