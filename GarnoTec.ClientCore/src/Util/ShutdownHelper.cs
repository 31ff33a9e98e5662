/*
 * Logs and flushes Serilog before calling Environment.Exit(0), so buffered log entries are
 * written.
 */
using Serilog;

namespace GarnoTec.ClientCore.Util;

public static class ShutdownHelper
{
    public static void Exit()
    {
        Log.Information("Shutting down");
        Log.CloseAndFlush();
        Environment.Exit(0);
    }
}
