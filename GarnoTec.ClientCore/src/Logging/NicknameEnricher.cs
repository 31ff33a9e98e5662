/*
 * Attaches the latest player name from the Soulstorm nickname provider to each log event as a
 * Nickname property, overwriting any earlier value.
 */
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;
using GarnoTec.ClientCore.Util;
using Microsoft.Extensions.DependencyInjection;
using Serilog.Core;
using Serilog.Events;

namespace GarnoTec.ClientCore.Logging;

public class NicknameEnricher : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        var nicknameProvider = DependencyInjector.Services.GetService<SoulstormNicknameProvider>();

        var property = propertyFactory.CreateProperty("Nickname", nicknameProvider.LatestPlayerName);
        logEvent.AddOrUpdateProperty(property);
    }
}
