/*
 * Converts counts to bytes as int, so large counts wrap; Mb(2048) already exceeds the int range.
 */
namespace GarnoTec.ClientCore.Extensions;

public static class ByteSizeExtensions
{
    public static int Kb(int count) => count * 1024;
    public static int Mb(int count) => count * 1024 * 1024;
}
