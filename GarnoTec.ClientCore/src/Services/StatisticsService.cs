/*
 * Watches for the game's match statistics file and reports finished matches to the server with the
 * player results and the replay. The constructor starts a background loop that polls every three
 * seconds. When the newest stats file has a later write time than the last one seen, it is parsed
 * and passed to TryHandleTestStatsLua. That method builds the request, reads the replay with
 * retries and submits it.
 */
using Communication;
using GarnoTec.Api.Server;
using GarnoTec.Client.ClientHookCommon.Models;
using Serilog;
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace GarnoTec.ClientCore.Services;

public class StatisticsService
{
    private const int WatchDelay = 3000;

    private readonly AuthorizationService _authorizationService;
    private readonly ServerHttpClient _serverHttpClient;

    public StatisticsService(AuthorizationService authorizationService, ServerHttpClient serverHttpClient)
    {
        _authorizationService = authorizationService;
        _serverHttpClient = serverHttpClient;
        _ = Task.Run(WatchTestStatsLuaLoop);
    }

    /// <summary>
    /// Hands on each match the game writes into a profile's testStats.Lua once its write time moves
    /// past the last one seen; the file found on the first look is an earlier match.
    /// </summary>
    private async Task WatchTestStatsLuaLoop()
    {
        // Null only before the first completed pass; if no file exists yet, the baseline becomes
        // DateTime.MinValue, so the first file that appears later is handled.
        DateTime? lastSeen = null;
        while (true)
        {
            try
            {
                var latest = GameSearcher.GetLatestTestStatsLua(WatchDelay);
                var written = latest?.OperationDate ?? DateTime.MinValue;
                if (lastSeen != null && written > lastSeen)
                {
                    // <game folder>/Profiles/<profile>/testStats.Lua
                    var gameFolder = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(latest.Path)));
                    // Updated before handling, so a file that fails to read or parse is not
                    // retried on the next pass.
                    lastSeen = written;
                    await TryHandleTestStatsLua(TestStatsLuaReader.Read(await File.ReadAllTextAsync(latest.Path)), gameFolder);
                }
                lastSeen ??= written;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while watching testStats.Lua");
            }

            await Task.Delay(WatchDelay);
        }
    }

    public async Task TryHandleTestStatsLua(TestStatsLuaData testStatsLuaData, string workingDirectory)
    {
        try
        {
            string replayPath = Path.Combine(workingDirectory, "Playback", "temp.rec");

            if (testStatsLuaData.WinnerTeam == -1) // ignore unfinished games
            {
                return;
            }

            PostStatsRequest statsRequest = new()
            {
                Players = testStatsLuaData.Players.Select(p => new PostStatsRequestPlayer
                {
                    Name = p.Nick,
                    Won = p.Team == testStatsLuaData.WinnerTeam
                }).ToArray(),
                Replay = await TryReadReplayFile(replayPath),
                Token = _authorizationService.Token
            };

            await _serverHttpClient.SubmitStats(statsRequest);
            Log.Information("Send replay to server:" + JsonSerializer.Serialize(statsRequest.Players));
        }
        catch (Exception e) // don't crash just for statistics reasons
        {
            Log.Error(e, "Error while trying to send stats");
        }
    }

    /// <summary>
    /// With the default of 11, up to 12 reads are tried. IOExceptions from the first 11 are
    /// swallowed with a 2-second pause after each, about 22 seconds in all, and the 12th failure
    /// propagates to the caller's catch. Other exceptions propagate at once.
    /// </summary>
    private async Task<byte[]> TryReadReplayFile(string replayPath, int retryCount = 11)
    {
        var i = 0;
        while (true)
        {
            try
            {
                return await File.ReadAllBytesAsync(replayPath);
            }
            catch (IOException) when (i < retryCount)
            {
            }

            await Task.Delay(2 * 1000);
            i++;
        }
    }
}
