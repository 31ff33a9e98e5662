/*
 * Renders each log event as one JSON ClientLogMessage. The message text comes from a template
 * formatter, and the level is written as an int. The account token is decoded from the Base64
 * property that AccountTokenEnricher adds, and the nickname comes from the provider when one is
 * registered.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.Json;
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;
using GarnoTec.ClientCore.Util;
using Microsoft.Extensions.DependencyInjection;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Display;

namespace GarnoTec.ClientCore.Logging;

public class JsonLogFormatter : ITextFormatter
{
    private readonly MessageTemplateTextFormatter _messageTemplateTextFormatter = new("{Message:lj}{NewLine}{Exception}", CultureInfo.InvariantCulture);

    public void Format(LogEvent logEvent, TextWriter output)
    {
        // GetService returns null when nothing is registered; the null-conditional below then
        // leaves Nickname null.
        var nicknameProvider = DependencyInjector.Services.GetService<SoulstormNicknameProvider>();

        var stringWriter = new StringWriter(CultureInfo.InvariantCulture);
        _messageTemplateTextFormatter.Format(logEvent, stringWriter);

        // The indexer throws if the event lacks AccountToken, so AccountTokenEnricher must be
        // applied before this formatter runs.
        var accountToken = logEvent.Properties["AccountToken"] as ScalarValue;

        var log = new Communication.ClientLogMessage
        {
            LogEventLevel = (int)logEvent.Level,
            LogSourceAccountToken = Convert.FromBase64String((string)accountToken.Value),
            Message = stringWriter.ToString(),
            Nickname = nicknameProvider?.PeekLatestPlayerName()
        };

        output.Write(JsonSerializer.Serialize(log));
    }
}
