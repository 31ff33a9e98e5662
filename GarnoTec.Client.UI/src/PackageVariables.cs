/*
 * Exposes the program's assembly name as a shared static value.
 */
namespace GarnoTec.Client.UI;



public static class PackageVariables
{
    public static readonly string CurrentAssemblyName = typeof(Program).Assembly.GetName().Name!;
}
