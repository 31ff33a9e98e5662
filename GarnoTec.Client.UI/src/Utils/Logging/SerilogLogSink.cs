/*
 * Routes Avalonia's own log to Serilog: the extension installs the sink globally, and the sink
 * filters each event by level and area before writing it through Serilog's static logger, tagged
 * with Area and Source.
 */
using Avalonia;
using Avalonia.Logging;

namespace GarnoTec.Client.UI.Utils.Logging;

public static class SerilogLogSinkExtensions
{
    /// <summary>
    /// Sends Avalonia's own log, from the given level up and from the given areas (all when none
    /// are given), to Serilog.
    /// </summary>
    public static AppBuilder LogToSerilog(this AppBuilder builder, LogEventLevel level = LogEventLevel.Warning, params string[] areas)
    {
        Logger.Sink = new SerilogLogSink(level, areas);
        return builder;
    }
}

internal sealed class SerilogLogSink(LogEventLevel level, string[] areas) : ILogSink
{
    /// <summary>
    /// With Warning as the level, Error passes and Information does not; an empty area list accepts
    /// every area.
    /// </summary>
    public bool IsEnabled(LogEventLevel logLevel, string area) => logLevel >= level && (areas.Length == 0 || areas.Contains(area));

    public void Log(LogEventLevel logLevel, string area, object? source, string messageTemplate)
        => Log(logLevel, area, source, messageTemplate, []);

    public void Log(LogEventLevel logLevel, string area, object? source, string messageTemplate, params object?[] propertyValues)
    {
        // The cast works because both enums number Verbose through Fatal the same way.
        if (IsEnabled(logLevel, area))
            Serilog.Log.ForContext("Area", area).ForContext("Source", source?.ToString())
                .Write((Serilog.Events.LogEventLevel)logLevel, messageTemplate, propertyValues);
    }
}
