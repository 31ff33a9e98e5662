/*
 * Adds the current authorization token to every log event as a Base64 "AccountToken" property. The
 * token is looked up through the service locator on each event. JsonLogFormatter reads this
 * property back.
 */
using System;
using GarnoTec.ClientCore.Services;
using GarnoTec.ClientCore.Util;
using Microsoft.Extensions.DependencyInjection;
using Serilog.Core;
using Serilog.Events;

namespace GarnoTec.ClientCore.Logging;

public class AccountTokenEnricher : ILogEventEnricher
{
    private static readonly byte[] s_emptyByteArray = new byte[0];
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        var authorizationService = DependencyInjector.Services.GetRequiredService<AuthorizationService>();
        // A null token becomes an empty array, so the property is always a string.
        var token = Convert.ToBase64String(authorizationService.Token ?? s_emptyByteArray);

        var property = propertyFactory.CreateProperty("AccountToken", token);
        logEvent.AddOrUpdateProperty(property);
    }
}
