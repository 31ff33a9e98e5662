/*
 * Static access to the game server's HTTP API. The settings file is read once, when Server is
 * first used. A missing or invalid file makes that first use throw a TypeInitializationException,
 * and every later use throws again.
 */
using System.Text.Json;
using Communication;
using Communication.RESTAPI;
using Communication.Settings;
using GarnoTec.Api.Server;
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Services;
using GarnoTec.ClientCore.Util;
using Microsoft.Extensions.DependencyInjection;

namespace GarnoTec.ClientCore;

/// <summary>
/// The game server, at the first address of clientsettings.json (read from the working folder).
/// </summary>
public static class Server
{
    /// <summary>
    /// Declared first because static fields initialize in text order and SiteAddr reads this one.
    /// </summary>
    private static readonly ServerAddresses s_addresses =
        JsonSerializer.Deserialize<ClientSettingsModel>(File.ReadAllText("clientsettings.json")).ServerAddresses;

    /// <summary>
    /// Without a trailing slash.
    /// </summary>
    public static readonly string SiteAddr = s_addresses.ServerAddress[0].TrimEnd('/');
    public static readonly string VlanServerAddress = s_addresses.VlanServerAddress;
    /// <summary>
    /// The base address ends with a slash so that relative request paths are appended to it rather
    /// than replacing its last segment.
    /// </summary>
    public static readonly ServerHttpClient hc = new(new HttpClient { BaseAddress = new Uri(SiteAddr + "/") });

    /// <summary>
    /// Downloads the whole description only to return its Id.
    /// </summary>
    public static async Task<int> GetModIdByIdentifier(string identifier) => (await hc.DownloadModDescription(identifier)).Id;

    public static Task<ModDescription> DownloadModDescription(int modId, int lang = 0) =>
        hc.DownloadModDescription(new GetModDescriptionRequest { id = modId, lang = lang });

    public static Task<MapDescription[]> GetMaps(MapListRequest request) => hc.GetMaps(request);

    public static Task SendChatMessage(string text, string nickname) =>
        hc.SendChatMessage(new ClientChatMessage(nickname, text, DependencyInjector.Services.GetRequiredService<AuthorizationService>().Token));

    public static Task<ServerChatMessage[]> GetChatMessages(long since) => hc.GetChatMessages(since);

    public static Task<byte[]> GetImageBytesById(int id) => hc.GetImageBytesById(id);
}
