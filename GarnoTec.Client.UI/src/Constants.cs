/*
 * Holds the name of the assembly that contains this code, read at startup.
 */
namespace GarnoTec.Client.UI {
    internal static class Constants {
        internal static readonly string CurrentAssemblyName = typeof(Constants).Assembly.GetName().Name;
    }
}
