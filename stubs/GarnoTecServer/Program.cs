// Stand-in for the game's server, which cannot be had here. It is NOT the real server: a small
// ASP.NET Core program, bound to 127.0.0.1, that lets the client's own code run against it.
// It serves the REST routes that ServerHttpClient and ModificationFilesDownloader call (requests are
// MessagePack contractless, replies MessagePack contractless with Lz4BlockArray), keeps accounts
// (one per HWID), online players, lobby rooms, games in progress, chat and posted stats in memory,
// and runs the VLAN UDP endpoint ([PacketDiscriminator byte][Communication.Serializer body]): a
// keep-alive is answered with the account's virtual IP, a data packet is forwarded by virtual IP,
// and a room announced by broadcast gives its host's lobby room the map, mod and versions it names.
// Maps and mods are built at start from the sample files in data/<identifier>/ (data/catalog.json
// lists them): a file is stored gzipped under the upper-case hex SHA-256 of its bytes, with 4 KiB
// chunk hashes; a mod's ModContent is System.Text.Json of Communication.ModContent, stored gzipped
// the same way, and ModContentHash is the SHA-256 of that JSON.
// Start: dotnet run --project stubs/GarnoTecServer -- [httpPort=5180] [udpPort=5181]
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;
using Communication;
using Communication.Enums;
using Communication.RESTAPI;
using Communication.VlanApi;
using MessagePack;
using MessagePack.Resolvers;

int httpPort = args.Length > 0 ? int.Parse(args[0]) : 5180, udpPort = args.Length > 1 ? int.Parse(args[1]) : 5181;
var dataDir = Path.Combine(AppContext.BaseDirectory, "data");
var requestOptions = ContractlessStandardResolver.Options;
var replyOptions = requestOptions.WithCompression(MessagePackCompression.Lz4BlockArray);

// Catalog: descriptions, hashes and gz storage computed from the sample files.
var storage = new Dictionary<string, byte[]>();
var mods = new List<ModDescription>();
var maps = new List<MapDescription>();
var byIdentifier = new Dictionary<string, ModDescription>();
long lastMapsUpdateTime = 0;
foreach (var e in JsonSerializer.Deserialize<CatalogEntry[]>(File.ReadAllBytes(Path.Combine(dataDir, "catalog.json")), JsonSerializerOptions.Web)!)
{
    var dir = Path.Combine(dataDir, e.Identifier);
    var content = new ModContent();
    long unpacked = 0, packed = 0;
    foreach (var file in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).Order())
    {
        var bytes = File.ReadAllBytes(file);
        var chunks = bytes.Chunk(4096).Select(c => SHA256.HashData(c)).DefaultIfEmpty(SHA256.HashData(bytes)).ToList();
        content.Files[Path.GetRelativePath(dir, file).Replace('\\', '/')] = new(SHA256.HashData(bytes), chunks, true);
        unpacked += bytes.Length;
        packed += Store(bytes).Length;
        if (e.Tags.Contains("default-map"))
            lastMapsUpdateTime = Math.Max(lastMapsUpdateTime, File.GetLastWriteTimeUtc(file).Ticks);
    }
    var json = JsonSerializer.SerializeToUtf8Bytes(content);
    Store(json);
    var mod = new ModDescription
    {
        Id = mods.Count + 1, ModName = e.Name, Authors = e.Authors, Description = e.Description, WebPage = "",
        ModContentHash = SHA256.HashData(json), UnpackedSize = unpacked, PackedSize = packed,
        Type = e.Players is null ? ModType.ServiceMod : ModType.Map, Tags = e.Tags
    };
    mods.Add(mod);
    byIdentifier[e.Identifier] = mod;
    if (e.Players is { } players)
        maps.Add(new MapDescription { Mod = mod, Id = maps.Count + 1, Players = players, Size = e.Size });
}
var blankImage = File.ReadAllBytes(Path.Combine(dataDir, "blank.jpg"));

byte[] Store(byte[] raw)
{
    using var ms = new MemoryStream();
    using (var gz = new GZipStream(ms, CompressionLevel.SmallestSize))
        gz.Write(raw);
    return storage[Convert.ToHexString(SHA256.HashData(raw))] = ms.ToArray();
}

// Accounts: one account id and token per HWID.
var accounts = new Dictionary<HWID, Account>();
var byToken = new Dictionary<string, Account>();
Account Login(HWID hwid)
{
    lock (accounts)
    {
        if (!accounts.TryGetValue(hwid, out var account))
        {
            accounts[hwid] = account = new Account(accounts.Count + 1, RandomNumberGenerator.GetBytes(32));
            byToken[Convert.ToBase64String(account.Token)] = account;
        }
        return account;
    }
}
Account? ByToken(byte[]? token)
{
    lock (accounts)
        return token is null ? null : byToken.GetValueOrDefault(Convert.ToBase64String(token));
}

// Online state: each client's last PlayerInfo, kept for 10 s (clients post every 3 s).
var online = new ConcurrentDictionary<string, (PlayerInfo Info, Account? Account, DateTime Seen)>();
var nameAccounts = new ConcurrentDictionary<string, int>();
// The last room each virtual IP announced by broadcast over the VLAN: a room's map, mod and versions.
var announcedRooms = new ConcurrentDictionary<uint, Communication.DowPackets.HostRoomInfo>();
OnlineState State(bool authenticated)
{
    foreach (var old in online.Where(x => DateTime.UtcNow - x.Value.Seen > TimeSpan.FromSeconds(10)))
        online.TryRemove(old.Key, out _);
    var clients = online.Values.ToList();
    return new OnlineState(
        clients.Where(c => c.Info.inGameInfo != null)
            .GroupBy(c => string.Join('|', c.Info.inGameInfo!.players.Select(p => p.playerName).Order()))
            .Select(g => g.MaxBy(c => c.Info.inGameInfo!.gameTime).Info.inGameInfo!)
            .Select(i => new OnlineState.GameInProgress(i.gameTime, i.players.Select(p => new OnlineState.Player(
                p.race, p.team, p.buildingsRazed, p.buildingsLost, p.unitsKilled, p.unitsLost, p.playerName)).ToArray(), i.MapName))
            .ToArray(),
        clients.Where(c => c.Info.LobbyInfo != null && c.Info.inGameInfo == null).GroupBy(c => c.Info.LobbyInfo!.HostRoomUid)
            .Select(g => (Game: g, Room: g.First().Account is { } host ? announcedRooms.GetValueOrDefault(VirtualIpConverter.FromAccountId(host.Id)) : null))
            .Select(x => new OnlineState.OpenGame(x.Game.Count(), x.Game.Count(), 0, 0, x.Game.First().Info.LobbyInfo!.GameMode, x.Game.First().Info.LobbyInfo!.TeamsCount)
            {
                gameName = string.Join(", ", x.Game.Select(c => c.Info.name)), map = x.Room?.Map, mod = x.Room?.Mod, modVersion = x.Room?.Version,
                engine = x.Room?.Engine, engineVersion = x.Room?.EngineVersion
            })
            .ToArray(),
        clients.Where(c => c.Info.name != null)
            .Select(c => new OnlineState.Client(c.Info.inGame, c.Info.name, c.Account?.Id ?? 0, 0))
            .ToArray(),
        global::Version.IntVersion, authenticated, lastMapsUpdateTime);
}

// Stats: wins and losses counted from the posted games.
var games = new List<PostStatsRequest>();
List<GetStatsResponsePlayerStats> Stats()
{
    var rows = new Dictionary<string, GetStatsResponsePlayerStats>();
    lock (games)
        foreach (var player in games.SelectMany(g => g.Players))
        {
            if (!rows.TryGetValue(player.Name, out var row))
                rows[player.Name] = row = new() { Id = rows.Count + 1, Nickname = player.Name, AccountId = nameAccounts.GetValueOrDefault(player.Name) };
            if (player.Won == true) row.Victories++; else row.Losses++;
        }
    return rows.Values.ToList();
}

var chat = new List<ServerChatMessage>();

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
app.Urls.Add($"http://127.0.0.1:{httpPort}");

IResult Pack<T>(T value) => Results.Bytes(MessagePackSerializer.Serialize(value, replyOptions), "application/x-msgpack");
async Task<T> Read<T>(HttpRequest request) => await MessagePackSerializer.DeserializeAsync<T>(request.Body, requestOptions);

app.MapPost("api/OnlineState", async (HttpRequest r) =>
{
    var info = await Read<PlayerInfo>(r);
    var account = ByToken(info.Token);
    online[account?.Id.ToString() ?? "name:" + info.name] = (info, account, DateTime.UtcNow);
    if (account != null && info.name != null)
        nameAccounts[info.name] = account.Id;
    return Pack(State(account != null));
});
app.MapGet("api/OnlineState", () => Pack(State(false)));

app.MapPost("api/chat/SendMessage", async (HttpRequest r) =>
{
    var message = await Read<ClientChatMessage>(r);
    lock (chat)
        chat.Add(new(ChatMessageType.LauncherRegular, Math.Max(DateTime.UtcNow.Ticks, chat.Count > 0 ? chat[^1].Time + 1 : 0),
            message.Author, message.Text, ByToken(message.AuthorizationToken)?.Id));
    return Results.Ok();
});
// The client asks again at once, so an empty answer waits (up to 20 s) for a new message.
app.MapPost("api/chat/GetLatestMessages", async (HttpRequest r) =>
{
    var since = await Read<long>(r);
    for (var waited = 0; ; waited += 250)
    {
        lock (chat)
            if (chat.Any(m => m.Time > since) || waited >= 20000)
                return Pack(chat.Where(m => m.Time > since).ToArray());
        await Task.Delay(250, r.HttpContext.RequestAborted);
    }
});

app.MapGet("api/Maps/list", (string? identifier, string[]? tagsAll) => Pack(maps
    .Where(m => (identifier == null || byIdentifier.GetValueOrDefault(identifier) == m.Mod) && (tagsAll ?? []).All(m.Mod.Tags.Contains))
    .ToArray()));
app.MapGet("api/Mods/list", (ModType? modType, string[]? tags) => Pack(mods
    .Where(m => (modType == null || m.Type == modType) && (tags ?? []).All(m.Tags.Contains))
    .ToArray()));
app.MapPost("api/Mods/GetModDescription", async (HttpRequest r) =>
{
    var request = await Read<GetModDescriptionRequest>(r);
    return mods.FirstOrDefault(m => m.Id == request.id) is { } mod ? Pack(mod) : Results.NotFound();
});
app.MapGet("api/Mods/GetModDescription/{identifier}", (string identifier) =>
    byIdentifier.TryGetValue(identifier, out var mod) ? Pack(mod) : Results.NotFound());

app.MapGet("Storage/ModIcons/{id}.jpg", (int id) =>
    maps.Any(m => m.Mod.Id == id) ? Results.Bytes(blankImage, "image/jpeg") : Results.NotFound());
app.MapGet("Storage/{a}/{b}/{hex}.gz", (string a, string b, string hex) =>
    storage.TryGetValue(hex, out var gz) && a + b == hex[..4] ? Results.Bytes(gz, "application/gzip") : Results.NotFound());
app.MapPost("api/GetStorageFiles", async (HttpRequest r) =>
{
    using var body = new MemoryStream();
    await r.Body.CopyToAsync(body);
    var hexes = Serializer.Deserialize<byte[][]>(body.ToArray())!.Select(Convert.ToHexString).ToArray();
    if (!hexes.All(storage.ContainsKey))
        return Results.NotFound();
    var reply = new MemoryStream();
    using (var w = new BinaryWriter(reply, System.Text.Encoding.UTF8, true))
        foreach (var hex in hexes)
        {
            w.Write((long)storage[hex].Length);
            w.Write(storage[hex]);
        }
    return Results.Bytes(reply.ToArray(), "application/octet-stream");
});

app.MapPost("api/Account/LoginByHwid", async (HttpRequest r) =>
{
    var account = Login(await Read<HWID>(r));
    return Pack(new LoginByHwidResponse { Token = account.Token, AccountId = account.Id });
});
app.MapPost("api/Account/EnsureLoginToken", async (HttpRequest r) =>
{
    var request = await Read<EnsureLoginTokenRequest>(r);
    return (request.Hwid is null ? ByToken(request.Token) : Login(request.Hwid)) is { } account ? Pack(account.Token) : Results.Unauthorized();
});

app.MapPost("api/Stats", async (HttpRequest r) =>
{
    var stats = await Read<PostStatsRequest>(r);
    lock (games)
        games.Add(stats);
    return Results.Ok();
});
app.MapGet("api/Stats/list", (string? textContains, PlayerStatsSortType? sortField, SortOrderType? sortOrder, int? skip, int? take) =>
{
    Func<GetStatsResponsePlayerStats, double> key = sortField switch
    {
        PlayerStatsSortType.WinRate => s => (double)s.Victories / (s.Victories + s.Losses),
        PlayerStatsSortType.Victories => s => s.Victories,
        PlayerStatsSortType.Losses => s => s.Losses,
        PlayerStatsSortType.GamesCount => s => s.Victories + s.Losses,
        _ => s => s.Victories - s.Losses
    };
    var list = Stats().Where(s => textContains == null || s.Nickname.Contains(textContains, StringComparison.OrdinalIgnoreCase));
    list = sortOrder == SortOrderType.Asc ? list.OrderBy(key) : list.OrderByDescending(key);
    return Pack(list.Skip(skip ?? 0).Take(take ?? int.MaxValue).ToList());
});
app.MapGet("api/VLANAddress", (int gameId) => Pack($"127.0.0.1:{udpPort}"));

// VLAN UDP endpoint. Every endpoint that sent a keep-alive in the last 60 s (the launcher and the
// game's hook each keep one) holds its account's virtual IP and gets the data sent to that IP.
var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, udpPort));
var vlan = new ConcurrentDictionary<IPEndPoint, (uint Ip, DateTime Seen)>();
byte[] Packet<T>(T packet) => [PacketDiscriminator.Get(typeof(T)), .. Serializer.Serialize(packet)];
_ = Task.Run(async () =>
{
    while (true)
        try
        {
            var received = await udp.ReceiveAsync();
            var from = received.RemoteEndPoint;
            if (PacketDiscriminator.Get(received.Buffer[0]) == typeof(UdpPacketToServerKeepAlive))
            {
                var keepAlive = Serializer.Deserialize<UdpPacketToServerKeepAlive>(received.Buffer, 1)!;
                var account = Login(keepAlive.Hwid);
                var ip = VirtualIpConverter.FromAccountId(account.Id);
                vlan[from] = (ip, DateTime.UtcNow);
                await udp.SendAsync(Packet(new UdpPacketFromServerKeepAlive { Identification = keepAlive.Identification, Ip = ip, AccountId = account.Id }), from);
            }
            else if (PacketDiscriminator.Get(received.Buffer[0]) == typeof(UdpPacketToServerData) && vlan.TryGetValue(from, out var src))
            {
                var data = Serializer.Deserialize<UdpPacketToServerData>(received.Buffer, 1)!;
                if (data.DestIp == uint.MaxValue && Communication.DowPackets.HostRoomInfo.TryParse(data.Data) is { } room)
                    announcedRooms[src.Ip] = room;
                var packet = Packet(new UdpPacketFromServerData { SrcIp = src.Ip, SrcPort = data.SrcPort, DestPort = data.DestPort, Data = data.Data });
                foreach (var target in vlan.Where(x => DateTime.UtcNow - x.Value.Seen < TimeSpan.FromSeconds(60)
                                                       && (data.DestIp == uint.MaxValue ? x.Value.Ip != src.Ip : x.Value.Ip == data.DestIp)))
                    await udp.SendAsync(packet, target.Key);
            }
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"VLAN: {ex.Message}");
        }
});

await app.StartAsync();
Console.WriteLine($"Stand-in game server: HTTP on http://127.0.0.1:{httpPort}/, VLAN UDP on 127.0.0.1:{udpPort}; " +
                  $"{mods.Count} mods ({maps.Count} maps) from {dataDir}");
await app.WaitForShutdownAsync();

record CatalogEntry(string Identifier, string Name, string Authors, string Description, string[] Tags, int? Players, string? Size);
record Account(int Id, byte[] Token);
