/*
 * Plays spoken alerts for console reader events: player left, player joined and game started. The
 * language of the alert follows the app language. Sound is played only while a Soulstorm process
 * exists and its window is minimized or its title lacks "soulstorm". Decoding and playback run on
 * a background task that disposes the streams when playback ends.
 */
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm.ConsoleReader;
using GarnoTec.ClientCore.Util;
using Microsoft.Extensions.DependencyInjection;
using NAudio.Wave;
using CsVorbis;
using GarnoTec.ClientCore.WinApi;

namespace GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;

public class SoulstormSoundNotificationsService : ConsoleReaderObserver {
    /// <summary>
    /// Creating Instance resolves IResourceService from DependencyInjector.Services, so the
    /// container must be built before this type is first used.
    /// </summary>
    public static readonly SoulstormSoundNotificationsService Instance = new();

    private readonly Interfaces.IResourceService _resourceService;
    private readonly Services.ProcessQueryCacheService _processQueryCacheService = Services.ProcessQueryCacheService.Instance;

    public SoulstormSoundNotificationsService() {
        _resourceService = DependencyInjector.Services.GetRequiredService<Interfaces.IResourceService>();
    }

    private void PlaySound(Stream oggStream) {
        var soulstormProcess = _processQueryCacheService.GetProcesses("Soulstorm", 15000).FirstOrDefault();
        // && binds tighter than ||, so the call returns early when there is no process, or when
        // the window is not minimized and its title contains "soulstorm".
        if (soulstormProcess == null ||
            !Externs.IsIconic(soulstormProcess.MainWindowHandle) && soulstormProcess.MainWindowTitle.ToLower().Contains("soulstorm")) {
            oggStream.Dispose();
            return;
        }

        // Playback is fire-and-forget. Update returns at once, and overlapping events can play at
        // the same time.
        Task.Run(async () => {
            // The wave reader does not close the stream it is given, so both streams are closed here.
            using (oggStream)
            using (var wavStream = new OggDecodeStream(oggStream))
            using (var waveOut = new WaveOutEvent())
            using (var wavReader = new WaveFileReader(wavStream)) {
                waveOut.Init(wavReader);
                waveOut.Play();

                // Polls once a second until playback stops, then the using blocks release the
                // device and the streams.
                while (waveOut.PlaybackState == PlaybackState.Playing) {
                    await Task.Delay(1000);
                }
            }
        });
    }

    public override void Update(ConsoleReaderEvent consoleReaderEvent) {
        switch (consoleReaderEvent) {
            case ConsoleReaderEvent.PlayerLeft:
                // Russian alerts are used only when Options.Lang is Russian. Every other language
                // gets the English recording.
                PlaySound(Options.Lang == Enums.AppLanguages.Russian ? _resourceService.GetResourceStream("PlayerLeftRu") : _resourceService.GetResourceStream("PlayerLeftEn"));
                break;

            case ConsoleReaderEvent.PlayerJoined:
                PlaySound(Options.Lang == Enums.AppLanguages.Russian ? _resourceService.GetResourceStream("PlayerJoinedRu") : _resourceService.GetResourceStream("PlayerJoinedEn"));
                break;

            case ConsoleReaderEvent.GameStarted:
                PlaySound(Options.Lang == Enums.AppLanguages.Russian ? _resourceService.GetResourceStream("GameStartedRu") : _resourceService.GetResourceStream("GameStartedEn"));
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Both the master sound and the lobby alert options must be on.
    /// </summary>
    public static bool IsSoundEnabled() {
        return Options.MasterSound && Options.LobbySoundAlert;
    }
}
