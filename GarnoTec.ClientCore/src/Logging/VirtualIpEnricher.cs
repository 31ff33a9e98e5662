/*
 * Serilog enricher that tags each log event with a "Virtualp" property, the virtual IP derived
 * from the signed-in account id held by the shared AuthorizationService.
 */
using Communication;
using GarnoTec.ClientCore.Services;
using GarnoTec.ClientCore.Util;
using Microsoft.Extensions.DependencyInjection;
using Serilog.Core;
using Serilog.Events;

namespace GarnoTec.ClientCore.Logging;

public class VirtualIpEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        // Looked up on every event; GetRequiredService throws if no AuthorizationService is
        // registered.
        var authorizationService = DependencyInjector.Services.GetRequiredService<AuthorizationService>();

        // Events logged before an account id is known get no Virtualp property.
        if (authorizationService.AccountId.HasValue)
        {
            var virtualIp = VirtualIpConverter.FromAccountId(authorizationService.AccountId.Value);
            var property = propertyFactory.CreateProperty("Virtualp", virtualIp);
            // AddOrUpdate replaces any existing Virtualp value on the event.
            logEvent.AddOrUpdateProperty(property);
        }
    }
}
