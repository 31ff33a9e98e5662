namespace GarnoTec.ClientCore.Util;

/// <summary>
/// The application's service provider, set once by the program after the services are built.
/// </summary>
public static class DependencyInjector
{
    public static IServiceProvider Services { get; set; }
}
