using System.Runtime.InteropServices;
using Serilog.Core;
using Serilog.Events;

namespace GarnoTec.Client.UI.Utils.Logging;

/// <summary>
/// Adds the operating system's description to every log event as "OS".
/// </summary>
public sealed class OsEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        => logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("OS", RuntimeInformation.OSDescription));
}
