/*
 * Checks the rules the client's jobs depend on, one test per rule, against the shared core
 * fixture's temp folders and game folder. The cases cover the installer's repair and archive
 * checks, the cleaner, option saving and loading, reading the patch state, cancelled progress
 * tasks, virtual IP conversion, and the console reader's delivery to observers. The tests share
 * static state, such as Options and the console reader singleton, so the options and console
 * reader tests put back what they change.
 */
using System.IO.Compression;
using Communication;
using Communication.Enums;
using GarnoTec.Client.ClientHookCommon.PortableExecutable;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm.ConsoleReader;
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Mods;
using GarnoTec.ClientCore.Repositories;
using GarnoTec.ClientCore.Util;
using Xunit;

namespace ClientCore.Tests;

/// <summary>
/// The rules the jobs rest on.
/// </summary>
[Collection("core")]
public class RuleTests(CoreFixture core)
{
    [Fact]
    public async Task InstallerRepairsBadFilesAndChecksArchivesAgainstTheirHash()
    {
        var cache = Path.Combine(core.Root, "rule-cache");
        var dir = Path.Combine(core.Root, "rule-maps");
        // The first file of the default map's mod content drives every case below.
        var map = (await Di.Get<IMapsRepository>().GetMaps("default-map"))[0];
        var content = await Di.Get<ModContentProvider>().GetByModDescriptionAsync(map.Mod);
        var (key, file) = content.Files.First();
        var hex = Id32.FromBytes(file.FullFileHash).Hex;
        // The cache path splits the hash's hex into two folder levels: for a hex starting "ab12",
        // the archive is cache/ab/12/ab12….gz.
        var archive = Path.Combine(cache, hex[..2], hex[2..4], hex + ".gz");
        var installed = Path.Combine(dir, key);
        // Verifies again on each call, so each assertion sees the folder as it is on disk at that
        // moment.
        async Task<bool> Valid() => (await Di.Get<ModificationVerifier>().Verify(dir, content, true)).IsValid;

        await Di.Get<ModificationInstaller>().InstallAsync(content, cache, dir);
        Assert.True(await Valid());

        // A changed file fails its hash and is unpacked again from the cache.
        await File.WriteAllTextAsync(installed, "changed");
        Assert.False(await Valid());
        await Di.Get<ModificationInstaller>().InstallAsync(content, cache, dir);
        Assert.True(await Valid());

        // An empty archive is dropped, so the next install downloads it again.
        File.Delete(installed);
        // The installed file is deleted first, so the installer has to read the now empty archive.
        await File.WriteAllBytesAsync(archive, []);
        await Di.Get<ModificationInstaller>().InstallAsync(content, cache, dir);
        Assert.False(File.Exists(archive));
        await Di.Get<ModificationInstaller>().InstallAsync(content, cache, dir);
        Assert.True(await Valid());

        // An archive that unpacks to other data is refused and dropped, so the next install downloads it again.
        File.Delete(installed);
        await using (var gz = new GZipStream(File.Create(archive), CompressionLevel.Fastest))
            gz.Write("other data"u8);
        // The gzip holds data whose hash can't match, so the install must throw and also remove
        // the archive.
        await Assert.ThrowsAsync<InvalidDataException>(() => Di.Get<ModificationInstaller>().InstallAsync(content, cache, dir));
        Assert.False(File.Exists(archive));
        await Di.Get<ModificationInstaller>().InstallAsync(content, cache, dir);
        Assert.True(await Valid());

        // A file that can't be checked fails the install, rather than the install ending without it.
        await using (File.Open(installed, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            await Assert.ThrowsAnyAsync<IOException>(() => Di.Get<ModificationInstaller>().InstallAsync(content, cache, dir));

        // Files whose description lists no chunk hashes are downloaded too.
        File.Delete(installed);
        File.Delete(archive);
        // Each file keeps its full hash and uninstall flag but has an empty chunk list; the
        // archive was deleted too, so the install has to download it.
        var noChunks = new ModContent { Files = content.Files.ToDictionary(f => f.Key, f => new ModContent.FileDescription(f.Value.FullFileHash, [], f.Value.DeleteOnUninstall)) };
        await Di.Get<ModificationInstaller>().InstallAsync(noChunks, cache, dir);
        Assert.True(await Valid());
    }

    [Fact]
    public void CleanerKeepsTheFilesListedByTheirPathInAModsFolder_AndDeletesTheRest()
    {
        var dir = Path.Combine(core.Root, "rule-clean");
        var listed = Path.Combine(dir, "mod", "a.txt");
        var stray = Path.Combine(dir, "mod", "stray.txt");
        Directory.CreateDirectory(Path.GetDirectoryName(listed)!);
        File.WriteAllText(listed, "a");
        File.WriteAllText(stray, "b");
        var content = new ModContent
        {
            Files = { [Path.Combine("mod", "a.txt")] = new(new byte[32], [], false) },
            Folders = { ["mod"] = FolderType.ModExclusive }
        };

        Di.Get<ModificationCleaner>().CleanExtraFiles(content, dir);
        Assert.True(File.Exists(listed));
        Assert.False(File.Exists(stray));
    }

    [Fact]
    public void OptionsAreSavedWholeAndLoadedSkippingBrokenLines()
    {
        // Flipping the value makes the save show up whichever value it had before.
        Options.LowPerformance = !Options.LowPerformance;
        Assert.Contains($"lowperformance={Options.LowPerformance}", File.ReadAllText(Config.OptionsPath));

        var hash = Id32.FromBytes(Enumerable.Range(0, 32).Select(i => (byte)i).ToArray());
        // A line with no separator, a key in a different case from the saved lowercase keys, a
        // version line and a modcontent entry of the form id|hash are appended, and the file is
        // then read again.
        File.AppendAllText(Config.OptionsPath, $"no separator here\nExpandGameOnLoad=False\nversion=2.8.0\nmodcontent=77|{hash}\n");
        Options.Load();

        Assert.False(Options.ExpandGameOnLoad);
        Assert.Equal(hash, Options.ModContents[77]);
        Assert.Equal(core.GameDir, Options.CurrentDir.Location);
        // The default location and the migration save only once every line is read, so none is lost.
        Assert.Contains($"modcontent=77|{hash}", File.ReadAllText(Config.OptionsPath));
        // Puts the option back after the loaded False.
        Options.ExpandGameOnLoad = true;

        // With no file yet (a first start), a known folder still becomes the current one.
        Options.CurrentDir = null;
        File.Delete(Config.OptionsPath);
        Options.Load();
        Assert.NotNull(Options.CurrentDir);
        // Puts the fixture's game folder back for the other tests.
        Options.SetCurrentDir(core.GameDir);
    }

    [Fact]
    public async Task ASteamBuildsPatchStateIsReadFromThePatch12ExecutableItStartsAs_AlsoAfterPatching()
    {
        var steam = Directory.CreateDirectory(Path.Combine(core.Root, "rule-steam")).FullName;
        JobTests.WriteSteamBuildExe(Path.Combine(steam, "Soulstorm.exe"));
        Directory.CreateDirectory(Config.Patch12Folder);
        // Both executables start as the Steam build, so the first read says not patched.
        JobTests.WriteSteamBuildExe(Config.Patch12Exe);
        var dir = new SoulstormDirModel(steam);
        Assert.False(await dir.IsLaaPatched);

        // As the launcher patches the executable it starts, and then refreshes the state.
        LaaPatcher.SetPatchEnabled(Config.Patch12Exe, true);
        dir.RefreshPatchesState();
        Assert.True(await dir.IsLaaPatched);
    }

    [Fact]
    public async Task AProgressTaskCancelledBeforeItStarts_StillEndsItsProgress()
    {
        // Else its progress card (a verify cancelled by a change of game folder) stays for good.
        var task = ProgressTask.Run((_, _) => Task.CompletedTask, new CancellationToken(true));
        // The loop must end on its own; if it doesn't, the 5-second token stops it instead of the
        // test hanging.
        await foreach (var _ in task.ProgressListener.Listen().WithCancellation(new CancellationTokenSource(5000).Token)) { }
    }

    [Fact]
    public void VirtualIpIsSevenThenTheAccountIdAndBack()
    {
        // In memory order the first byte is 7, and account 300 gives the bytes 0, 1, 48.
        Assert.Equal(new byte[] { 7, 0, 1, 48 }, BitConverter.GetBytes(VirtualIpConverter.FromAccountId(300)));
        // Round trips are checked for 1, 300 and 64262 (253 × 254).
        foreach (var accountId in new[] { 1, 300, 253 * 254 })
            Assert.Equal(accountId, VirtualIpConverter.ToAccountId(VirtualIpConverter.FromAccountId(accountId)));
    }

    [Fact]
    public void ConsoleReaderTellsEachObserverEachLineOnce_AlsoWhenAnObserverThrows()
    {
        var log = Path.Combine(Options.CurrentDir.Location, "warnings.log");
        // Two observers record the same way, but one throws after each record.
        Recorder throwing = new(throws: true), recording = new(throws: false);
        throwing.ChangeState(SoulstormConsoleReaderService.Instance, true);
        recording.ChangeState(SoulstormConsoleReaderService.Instance, true);
        try
        {
            // The reader starts at the log's end: a loading line is written until one is told.
            CoreFixture.Until(() =>
            {
                // One loading line is appended per attempt, because lines already in the log
                // aren't read.
                File.AppendAllText(log, "GAME -- Starting mission\n");
                return recording.Events.Contains(ConsoleReaderEvent.GameStartLoading);
            }, 10);
            // One line each for a join, a start and a leave.
            File.AppendAllText(log, "Eliphas has joined\nAPP -- Game Start\nEliphas has left\n");
            CoreFixture.Until(() => recording.Events.Contains(ConsoleReaderEvent.PlayerLeft), 10);
            // Gives the reader time for more reads, so any event told twice shows up.
            Thread.Sleep(2500); // two more reads

            ConsoleReaderEvent[] told = [ConsoleReaderEvent.PlayerJoined, ConsoleReaderEvent.GameStarted, ConsoleReaderEvent.PlayerLeft];
            // Loading events are left out, since each appended loading line may have been told.
            Assert.Equal(told, recording.Events.Where(e => e != ConsoleReaderEvent.GameStartLoading));
            // The thrower's record matches, so its exceptions stopped delivery neither to itself
            // nor to the other observer.
            Assert.Equal(recording.Events, throwing.Events);
        }
        finally
        {
            // Unsubscribed in finally, so the singleton keeps no test observers even when an
            // assertion fails.
            throwing.ChangeState(SoulstormConsoleReaderService.Instance, false);
            recording.ChangeState(SoulstormConsoleReaderService.Instance, false);
        }
    }

    private sealed class Recorder(bool throws) : ConsoleReaderObserver
    {
        /// <summary>
        /// A ConcurrentQueue lets the test enumerate Events while Update may still be adding to it.
        /// </summary>
        public readonly System.Collections.Concurrent.ConcurrentQueue<ConsoleReaderEvent> Events = new();

        public override void Update(ConsoleReaderEvent consoleReaderEvent)
        {
            // Enqueued before the throw, so the throwing recorder's list stays comparable with the
            // other.
            Events.Enqueue(consoleReaderEvent);
            if (throws)
                throw new InvalidOperationException("An observer that fails, as the window expander's user32 call does here");
        }
    }
}
