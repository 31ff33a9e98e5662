/*
 * Keeps the client's online state in step with the server by polling on one background loop
 * started in the constructor. Every 3000 ms the loop finds a running Soulstorm process, learns its
 * install folder and parses in-game and lobby info from it. It sends that, with the nickname and
 * auth token, through hc.UpdateOnlineState and stores the reply in LatestLobbyInfo. It then
 * completes every task handed out by GetNewLobbyInfoAsync. A version mismatch in the reply starts
 * the installer download and exits the app. When the game is not running, the loop reinstalls
 * default maps if the server's map timestamp has changed.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Compression;
using System.Threading.Channels;
using Communication;
using Communication.DowPackets;
using GarnoTec.Api.Server;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Mods;
using GarnoTec.ClientCore.Repositories;
using GarnoTec.ClientCore.Services;
using GarnoTec.ClientCore.Util;
using Serilog;

namespace GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;

public class SoulstormLobbyInfoUpdater : BasicLobby<OnlineState>, IDisposable {

    /// <summary>
    /// Every enumeration reads from the same unbounded channel, so each new location goes to only
    /// one reader.
    /// </summary>
    public IAsyncEnumerable<string> NewFoundSoulstormLocations => _newFoundSoulstormLocations.Reader.ReadAllAsync();
    public override OnlineState LatestLobbyInfo { get; protected set; }
    protected override ServerHttpClient hc { get; set; }
    protected override ServerHttpClient chatHc { get; set; }

    /// <summary>
    /// Passed to SoulstormInfoParser as a nullable value on each poll.
    /// </summary>
    public TimeoutResetValue<Guid> HostRoomUid = new(TimeSpan.FromSeconds(5));
    private const int SendDelay = 3000;
    /// <summary>
    /// Counts consecutive polls where the process gave no working directory, and is reset on the
    /// first success.
    /// </summary>
    private int _failedAttemptsToGetSsFileFromProcessInARow;
    private readonly SoulstormNicknameProvider _soulstormNicknameProvider;
    private readonly AuthorizationService _authorizationService;
    private readonly IResourceService _resourceService;
    private readonly IUserCommunicationService _userCommunicationService;
    private readonly IMapsRepository _mapsRepository;
    private readonly ModificationInstaller _modInstaller;
    private readonly ModContentProvider _modProvider;
    private readonly SoulstormProcessCacheStorageService _soulstormProcessCacheStorageService = SoulstormProcessCacheStorageService.Instance;
    private readonly ProcessQueryCacheService _processQueryCacheService = ProcessQueryCacheService.Instance;
    /// <summary>
    /// Callers add pending requests here from any thread, and only the loop takes them out and
    /// completes them.
    /// </summary>
    private ConcurrentBag<TaskCompletionSource<OnlineState>> requests = new();
    private readonly Channel<string> _newFoundSoulstormLocations = Channel.CreateUnbounded<string>();
    private bool disposed;
    private Task runner;

    public SoulstormLobbyInfoUpdater(
        ServerHttpClient hc,
        ServerHttpClient chatHc,
        AuthorizationService authorizationService,
        SoulstormNicknameProvider soulstormNicknameProvider,
        IMapsRepository mapsRepository,
        ModificationInstaller modInstaller,
        ModContentProvider modProvider,
        IResourceService resourceService,
        IUserCommunicationService userCommunicationService) {
        this.hc = hc;
        this.chatHc = chatHc;
        _authorizationService = authorizationService;
        _soulstormNicknameProvider = soulstormNicknameProvider;
        _mapsRepository = mapsRepository;
        _modInstaller = modInstaller;
        _modProvider = modProvider;
        _resourceService = resourceService;
        _userCommunicationService = userCommunicationService;
        // The loop runs from construction onward, so hc and the other services must be usable when
        // the constructor returns.
        runner = Task.Run(UpdateLobbyInfoLoop);
    }


    private async Task UpdateLobbyInfoLoop() {
        // Reused on every pass so requests can be moved out of the bag before any is completed.
        Stack<TaskCompletionSource<OnlineState>> requestsLocal = new();

        while (!disposed) {
            try {
                var process = _processQueryCacheService.GetProcesses("Soulstorm", SendDelay).FirstOrDefault();
                var playerInfo = new PlayerInfo(_soulstormNicknameProvider.LatestPlayerName, process != null, _authorizationService.Token);

                if (process != null) {
                    SetGameLocationFromProcess(process);
                    (playerInfo.inGameInfo, playerInfo.LobbyInfo) = SoulstormInfoParser.TryParsePlayersInfo(process, HostRoomUid.ToNullable());
                }

                // A game with fewer than two humans is not reported. For example, one player and
                // three bots counts as 1 < 2, so inGameInfo becomes null.
                if (playerInfo.inGameInfo != null)
                    if (playerInfo.inGameInfo.players.Count(x => !x.bot) < 2)
                        playerInfo.inGameInfo = null;

                LatestLobbyInfo = await hc.UpdateOnlineState(playerInfo);

                // ForceDelayedUpdate ends in ShutdownHelper.Exit, so on a mismatch the loop does
                // not go on to answer requests.
                if (LatestLobbyInfo.version != Version.IntVersion)
                    await ForceDelayedUpdate();

                // Empty the bag first, then complete. Requests added after this point wait for the
                // next pass.
                while (requests.TryTake(out var r))
                    requestsLocal.Push(r);

                while (requestsLocal.Count > 0)
                    requestsLocal.Pop().SetResult(LatestLobbyInfo);

                // Runs only while the game is closed and the stored map timestamp differs from the
                // server's.
                if (Options.CurrentDir != null)
                    if (process == null && Options.CurrentDir.GameSettings.LastInstalledMapsUpdateTime != LatestLobbyInfo.LastMapsUpdateTime) {
                        await UpdateDefaultMaps();
                    }
            }
            catch (Exception ex) {
                // Any failure, including one rethrown from UpdateDefaultMaps, fails every request
                // still waiting with the same exception.
                Log.Error(ex, "Error in update lobby loop");
                while (requests.TryTake(out var r)) {
                    requestsLocal.Push(r);
                }

                while (requestsLocal.Count > 0) {
                    requestsLocal.Pop().SetException(ex);
                }
            }

            // Runs after both success and failure, so a failing server is retried every 3000 ms.
            await Task.Delay(SendDelay);
        }

    }


    /// <summary>
    /// The task completes on a later loop pass with the server's reply, or faults if that pass
    /// throws. It stays pending if the loop has stopped.
    /// </summary>
    public override Task<OnlineState> GetNewLobbyInfoAsync() {
        var tp = new TaskCompletionSource<OnlineState>();
        requests.Add(tp);
        return tp.Task;
    }

    /// <summary>
    /// Only sets a flag. The loop notices it at the top of the next pass, after its current delay.
    /// </summary>
    public void Dispose() {
        disposed = true;
        LatestLobbyInfo = null;
        runner = null;
    }

    private void SetGameLocationFromProcess(Process process) {
        _soulstormProcessCacheStorageService.EnsureProcessCache(process);

        if (_soulstormProcessCacheStorageService.WorkingDirectory == null) {
            // Post-increment compares the old value, so the warning fires once per streak, on the
            // 11th failure in a row.
            if (_failedAttemptsToGetSsFileFromProcessInARow++ == 10)
                Log.Warning("Failed to acquire ss path from process 10 times in a row");
            return;
        }

        _failedAttemptsToGetSsFileFromProcessInARow = 0;

        var ssLoc = _soulstormProcessCacheStorageService.WorkingDirectory;

        // A folder is recorded only if it is not already known (case-insensitive) and looks like a
        // game install. Listeners hear of it only when TryAddSoulstormLocation reports it as
        // added.
        if (!Options.SoulstormLocations.Any(x => x.Key.Equals(ssLoc, StringComparison.InvariantCultureIgnoreCase))
            && GameSearcher.IsGameLocation(ssLoc)) {
            Log.Information("Unexpected soulstorm location:" + ssLoc);
            if (Options.TryAddSoulstormLocation(ssLoc, false)) {
                _newFoundSoulstormLocations.Writer.TryWrite(ssLoc);
            }
        }
    }
    /// <summary>
    /// Downloads the installer, tells the user, writes it into the GarnoTec folder and starts it.
    /// The finally block exits the app even if a step fails.
    /// </summary>
    private async Task ForceDelayedUpdate() {
        try {
            var installer = await hc.DownloadInstaller();
            await _userCommunicationService.ShowText("", _resourceService.GetString("UpdateIncoming").Replace("|", "\n"));
            if (!Directory.Exists(Config.GarnoTecFolder))
                Directory.CreateDirectory(Config.GarnoTecFolder);

            // The file name is appended directly, so Config.GarnoTecFolder must end with a path
            // separator. An earlier installer is removed before the new one is written.
            if (File.Exists(Config.GarnoTecFolder + "GarnoTecUpdateInstaller.exe"))
                File.Delete(Config.GarnoTecFolder + "GarnoTecUpdateInstaller.exe");

            await File.WriteAllBytesAsync(Config.GarnoTecFolder + "GarnoTecUpdateInstaller.exe", installer);
            Process.Start(Config.GarnoTecFolder + "GarnoTecUpdateInstaller.exe");
        }
        catch (Exception ex) {
            Log.Error(ex, "Error in ForceDelayedUpdate");
        }
        finally {
            ShutdownHelper.Exit();
        }
    }

    private async Task UpdateDefaultMaps() {
        Log.Information("DEFAULT MAPS UPDATE: START");
        try {
            var maps = await _mapsRepository.GetMaps("default-map");
            foreach (var map in maps) {
                // Used only for the warning text. For example, 100 MB packed plus 250 MB unpacked
                // is reported as 350 MB needed.
                var mapSize = map.Mod.PackedSize + map.Mod.UnpackedSize;
                // The archive goes to the cache's drive and the map to the game folder's drive.
                if (!DriveInfoHelper.RequireFreeSpace((Config.CacheFolder[0], map.Mod.PackedSize), (Options.CurrentDir.Location[0], map.Mod.UnpackedSize))) {
                    var needF = CoreExtensions.BytesLengthToString(mapSize);
                    Log.Warning(
                        $"Not enough space to update {map.Mod.ModName}. Needed at least {needF}");
                    // Stops the whole update at the first map that does not fit. The finally block
                    // still records the timestamp.
                    return;
                }
                await _modInstaller.InstallAsync(await _modProvider.GetByModDescriptionAsync(map.Mod), Config.CacheFolder, Options.CurrentDir.MapsDir);
            }
        }
        catch (Exception ex) {
            Log.Error(ex, "DEFAULT MAPS UPDATE: ERROR");
            // Rethrown so the loop's catch logs it too and fails any requests added during the
            // update.
            throw;
        }
        finally {
            // The timestamp is saved even after an error or a space shortfall, so the update is
            // not retried until the server's timestamp changes again.
            Options.CurrentDir.GameSettings.LastInstalledMapsUpdateTime = LatestLobbyInfo.LastMapsUpdateTime;
            Options.CurrentDir.TrySaveGarnotecGameSettings();
            Log.Information("DEFAULT MAPS UPDATE: END");
        }

    }
}
