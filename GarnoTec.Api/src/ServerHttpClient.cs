/*
 * Client for the game server's HTTP API. Each method builds a relative URL, sends either a
 * MessagePack body or a query string, and turns the reply into a typed result through the
 * response-task extensions. The HttpClient needs a base address for these relative paths, and both
 * the constructor and SetHttpClient set its Accept header to MessagePack. Failures surface as
 * WebApiException from the status checks in ReadMsgPack or ThrowWebApiExceptionIfNotSuccess, or as
 * HttpRequestException from EnsureSuccessStatusCode. Utils flattens request objects into query
 * strings for the list endpoints.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Reflection;
using System.Web;
using Communication;
using Communication.RESTAPI;

namespace GarnoTec.Api.Server;

/// <summary>
/// These are the calls available through the interface; GetMaps and DownloadInstaller exist only on
/// the class.
/// </summary>
public interface IServerHttpClient
{
    void SetHttpClient(HttpClient client);

    /// <summary>
    /// Отсылает сообщение из чата на сервер.
    /// </summary>
    Task SendChatMessage(ClientChatMessage message);

    /// <summary>
    /// Скачивает сообщения из чата, написанные после указанного
    /// </summary>
    Task<ServerChatMessage[]> GetChatMessages(long since);

    Task<ModDescription> DownloadModDescription(GetModDescriptionRequest modInfo);

    Task<ModDescription> DownloadModDescription(string identifier);

    Task<string> DownloadUdpServerAddress(int gameId);

    Task<byte[]> GetImageBytesById(int id);

    Task<OnlineState> GetOnlineState();

    Task<OnlineState> UpdateOnlineState(PlayerInfo playerInfo);

    Task<ModDescription[]> GetMods(ModListRequest request);

    Task<LoginByHwidResponse> LoginByHwid(HWID hwid);

    Task<byte[]> EnsureLoginToken(byte[] loginToken, HWID hwid);

    Task SubmitStats(PostStatsRequest stats);

    Task<byte[]> DownloadBytesFromStorage(Id32 hash);

    Task<GetStatsResponse> GetStatisticsList(GetStatsRequest getStatsRequest);
} 

public class ServerHttpClient : IServerHttpClient
{
    /// <summary>
    /// This instance owns the client: SetHttpClient disposes it when a replacement arrives.
    /// </summary>
    private HttpClient _httpClient;

    public ServerHttpClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
        _httpClient.DefaultRequestHeaders.Accept.Clear();
        _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-msgpack"));
    }

    /// <summary>
    /// Disposes the current client before swapping, so callers must not keep using the old one; the
    /// Accept header is then reset on the new client the same way the constructor sets it.
    /// </summary>
    public void SetHttpClient(HttpClient client)
    {
        _httpClient.Dispose();
        _httpClient = client;
        _httpClient.DefaultRequestHeaders.Accept.Clear();
        _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-msgpack"));
    }

    /// <summary>
    /// Отсылает сообщение из чата на сервер.
    /// </summary>
    public async Task SendChatMessage(ClientChatMessage message)
    {
        await _httpClient.PostAsync("api/chat/SendMessage", MsgPackContent.Create(message))
                         .ThrowWebApiExceptionIfNotSuccess("Failed to send message to server");
    }

    /// <summary>
    /// Скачивает сообщения из чата, написанные после указанного
    /// </summary>
    public async Task<ServerChatMessage[]> GetChatMessages(long since)
    {
        // The "since" value is sent as a MessagePack body.
        return await _httpClient
            .PostMsgPack("api/chat/GetLatestMessages", since)
            .ReadMsgPack<ServerChatMessage[]>(HttpStatusCode.OK);
    }

    public async Task<ModDescription> DownloadModDescription(GetModDescriptionRequest modInfo)
    {
        return await _httpClient.PostMsgPack("api/Mods/GetModDescription", modInfo)
                                .ReadMsgPack<ModDescription>();
    }

    public async Task<string> DownloadUdpServerAddress(int gameId)
    {
        // The reply body is a MessagePack-encoded string, not plain text.
        return await _httpClient.GetAsync($"api/VLANAddress?gameId={gameId}")
                                .ReadMsgPack<string>();
    }

    public async Task<byte[]> GetImageBytesById(int id)
    {
        // An error status throws, so an error page never comes back as image bytes.
        var res = await _httpClient.GetAsync($"Storage/ModIcons/{id}.jpg").EnsureSuccessStatusCode();
        return await res.Content.ReadAsByteArrayAsync();
    }

    public async Task<ModDescription> DownloadModDescription(string identifier)
    {
        return await _httpClient.GetAsync("api/Mods/GetModDescription/" + identifier)
                                .ReadMsgPack<ModDescription>();
    }

    public async Task<OnlineState> GetOnlineState()
    {
        return await _httpClient.GetAsync("api/OnlineState")
                                .ReadMsgPack<OnlineState>(HttpStatusCode.OK);
    }

    public async Task<OnlineState> UpdateOnlineState(PlayerInfo playerInfo)
    {
        // BadRequest is allowed here as well, so a 400 reply is still deserialized as an
        // OnlineState and does not throw.
        return await _httpClient.PostMsgPack("api/OnlineState", playerInfo).ReadMsgPack<OnlineState>(s_onlineStateAllowedStatusCodes);
    }

    public async Task<ModDescription[]> GetMods(ModListRequest request)
    {
        // Request properties become query parameters, and null properties are left out.
        return await _httpClient.GetAsync("api/Mods/list?" + Utils.ToEncodedUrlParams(request))
                                .ReadMsgPack<ModDescription[]>(HttpStatusCode.OK);
    }

    public async Task<MapDescription[]> GetMaps(MapListRequest request)
    {
        return await _httpClient.GetAsync("api/Maps/list?" + Utils.ToEncodedUrlParams(request))
                                .ReadMsgPack<MapDescription[]>(HttpStatusCode.OK);
    }

    public async Task<LoginByHwidResponse> LoginByHwid(HWID hwid)
    {
        return await _httpClient.PostMsgPack("api/Account/LoginByHwid", hwid)
                                .ReadMsgPack<LoginByHwidResponse>(HttpStatusCode.OK);
    }

    /// <summary>
    /// Sends the stored token together with the HWID and returns the token bytes from the server's
    /// reply.
    /// </summary>
    public async Task<byte[]> EnsureLoginToken(byte[] loginToken, HWID hwid)
    {
        var req = new EnsureLoginTokenRequest {Hwid = hwid, Token = loginToken};
        return await _httpClient.PostMsgPack("api/Account/EnsureLoginToken", req)
                                .ReadMsgPack<byte[]>(HttpStatusCode.OK);
    }

    public async Task SubmitStats(PostStatsRequest stats)
    {
        // Only the success status is checked; the reply body is not read.
        await _httpClient.PostAsync("api/Stats", MsgPackContent.Create(stats)).EnsureSuccessStatusCode();
    }

    public async Task<byte[]> DownloadBytesFromStorage(Id32 fileHash)
    {
        // Files are sharded by their first two hex pairs: a hash string starting with ab12 maps to
        // Storage/ab/12/ab12….gz. The hex string needs at least four characters, or Substring
        // throws.
        string hash = fileHash.ToHEXString();
        string path = $"{hash.Substring(0, 2)}/{hash.Substring(2, 2)}/{hash}.gz";        
        // Returns the stored .gz bytes as they are; nothing here decompresses them.
        var response = await _httpClient.GetAsync("Storage/" + path).EnsureSuccessStatusCode();
        return await response.Content.ReadAsByteArrayAsync();        
    }

    public async Task<GetStatsResponse> GetStatisticsList(GetStatsRequest request)
    {
        // The endpoint returns a bare list, which is wrapped into a GetStatsResponse here.
        var stats = await _httpClient.GetAsync("api/Stats/list?" + Utils.ToEncodedUrlParams(request))
                                     .ReadMsgPack<List<GetStatsResponsePlayerStats>>(HttpStatusCode.OK);

        return new GetStatsResponse {Stats = stats};
    }

    public async Task<byte[]> DownloadInstaller()
    {
        // GetByteArrayAsync throws HttpRequestException on a non-success status.
        return await _httpClient.GetByteArrayAsync("clientBin/GarnoTecUpdateInstaller.exe");
    }

    static readonly HttpStatusCode[] s_onlineStateAllowedStatusCodes = new[] {HttpStatusCode.OK, HttpStatusCode.BadRequest};
}

public static class Utils
{
    public static string ToEncodedUrlParams(object obj)
    {
        // Properties whose value is null are dropped entirely and are not sent as empty values.
        var properties = obj.GetType().GetProperties().Where(p => p.GetValue(obj) != null);
        // A value that is IEnumerable<object> becomes a repeated parameter: Tags = {"a b", "c"}
        // yields Tags=a+b&Tags=c. A string is IEnumerable<char>, not IEnumerable<object>, so it is
        // encoded as one value.
        return string.Join("&", properties.Select(p => { return p.GetValue(obj) is IEnumerable<object> e ? EncodeEnumerable(p.Name, p.GetValue(obj)) : EncodeProperty(p.Name, p.GetValue(obj)); }));
    }

    public static string EncodeEnumerable(string name, object value)
    {
        return string.Join("&", ((IEnumerable<object>) value).Select(o => EncodeProperty(name, o)));
    }

    public static string EncodeProperty(string name, object value)
    {
        // UrlEncode writes spaces as '+' and escapes reserved characters; the name itself is not
        // encoded.
        return name + "=" + HttpUtility.UrlEncode(value.ToString());
    }
}
