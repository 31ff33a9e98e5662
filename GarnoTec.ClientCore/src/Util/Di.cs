/*
 * Resolves a required service from the shared container; an unregistered type throws
 * InvalidOperationException.
 */
using Microsoft.Extensions.DependencyInjection;

namespace GarnoTec.ClientCore.Util;

public static class Di
{
    public static T Get<T>() where T : notnull => DependencyInjector.Services.GetRequiredService<T>();
}
