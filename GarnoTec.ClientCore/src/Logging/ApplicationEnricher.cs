/*
 * Stamps every log event with a fixed Application property, replacing any value already set under
 * that name.
 */
using Serilog.Core;
using Serilog.Events;

namespace GarnoTec.ClientCore.Logging;

public class ApplicationEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        var property = propertyFactory.CreateProperty("Application", "GarnoTec.Client");
        logEvent.AddOrUpdateProperty(property);
    }
}
