/*
 * Represents one map card: the constructor copies display fields from a MapDescription, and
 * LoadImage fetches the preview bytes from a cache file or the server and decodes them at the card
 * width. InstallOrUninstall picks install or uninstall from the current State and sets State to
 * InProcess while the map manager works. On success State flips between Installed and
 * NotInstalled; on failure it returns to its starting value. Either way an info or error task goes
 * to the shared progress view model. CheckQueried tests the card against exact size and player
 * filters plus per-word substring matches.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Communication;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Models;
using GarnoTec.Client.UI.Models.Enums;
using GarnoTec.Client.UI.Models.Messages;
using GarnoTec.Client.UI.Services;
using GarnoTec.Client.UI.Services.Locale;
using GarnoTec.Client.UI.Views.Windows.Main.Components;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Util;
using GarnoTec.ClientCore.Util.Searcher;
using Avalonia.Media.Imaging;
using Serilog;

namespace GarnoTec.Client.UI.Views.Pages.Maps.MapItem;

public sealed partial class MapItemViewModel : ViewModelBase, ISearchable<IMapMessage.SearchQuery>
{
    [ObservableProperty]
    private Bitmap _image;

    public string StateTag => State.ToString();

    [ObservableProperty]
    private string[] _tags;

    /// <summary>
    /// Setting State also raises a change for StateTag, because StateTag is computed from State and
    /// has no field of its own.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StateTag))]
    private MapState _state;

    public int Id { get; }
    public string Name { get; }
    public string Authors { get; }
    public string Description { get; }
    public string Players { get; }
    public string Size { get; }
    public long PackedSize { get; }
    public long UnpackedSize { get; }

    /// <summary>
    /// Both services are resolved from the container each time an item is constructed.
    /// </summary>
    private readonly MapManagerService _mapManager = Di.Get<MapManagerService>();
    private readonly ProgressTasksComponentViewModel _progressTasksViewModel = Di.Get<ProgressTasksComponentViewModel>();

    /// <summary>
    /// Pixel width that LoadImage decodes the preview to, so it must be set before LoadImage runs.
    /// </summary>
    [ObservableProperty] private int _cardImageWidth = 280;

    public MapItemViewModel(MapDescription mapDesc)
    {
        Id = mapDesc.Mod.Id;
        Name = mapDesc.Mod.ModName;
        Authors = mapDesc.Mod.Authors;
        Description = mapDesc.Mod.Description;
        Players = mapDesc.Players.ToString();
        Size = mapDesc.Size;
        PackedSize = mapDesc.Mod.PackedSize;
        UnpackedSize = mapDesc.Mod.UnpackedSize;
        Tags = Enumerable.ToArray(mapDesc.Mod.Tags);
    }

    public void SetState(MapState state)
    {
        State = state;
    }

    public void AddTagToSearch(string tag)
    {
        WeakReferenceMessenger.Default.Send(new AddMapTagMessage(tag));
    }

    public async Task LoadImage()
    {
        // The cache file is named by map Id, so Id 42 maps to "42.zaz" in the maps cache folder.
        string imagePath = Path.Combine(Config.MapsCacheFolder, $"{Id}.zaz");

        byte[] bytes;

        if (Options.CacheMapImage && File.Exists(imagePath))
        {
            bytes = await File.ReadAllBytesAsync(imagePath);
        }
        else
        {
            // With caching off, the file is neither read nor written, so every call asks the
            // server.
            bytes = await Server.GetImageBytesById(Id);

            Directory.CreateDirectory(Config.MapsCacheFolder);

            if (Options.CacheMapImage)
                await File.WriteAllBytesAsync(imagePath, bytes);
        }

        // Decoding runs on the thread pool, and the bitmap is scaled to CardImageWidth instead of
        // full size.
        Image = await Task.Run(() => Bitmap.DecodeToWidth(new MemoryStream(bytes), CardImageWidth));
    }

    public async Task InstallOrUninstall()
    {
        // The starting state is kept because the InProcess value set next would hide it from the
        // switches and the rollback below.
        MapState startState = State;
        SetState(MapState.InProcess);

        var localeManager = Di.Get<LocaleManager>();

        try
        {
            // NotInstalled and NotUpdated both install, and Installed uninstalls; any other
            // starting state throws inside this try.
            await (startState switch
            {
                MapState.NotInstalled or MapState.NotUpdated
                    => _mapManager.InstallMapsAsync(Config.CacheFolder, Options.CurrentDir.MapsDir, default, Id),

                MapState.Installed
                    => _mapManager.UninstallMapsAsync(Options.CurrentDir.MapsDir, default, Id),

                _ => throw new Exception(
                    $"State: {startState} is invalid when doing action with map")
            }).InternalTask;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error while (un)installing maps. id: ({Id})", Id);

            // Putting the old state back leaves the card ready for another attempt.
            SetState(startState);

            var message = startState switch
            {
                MapState.NotInstalled or MapState.NotUpdated
                    => localeManager["Error.CantDownloadMap"],

                MapState.Installed
                    => localeManager["Error.CantRemoveMap"],

                _ => throw new Exception($"State: {startState} is invalid when doing action with map")
            };

            _progressTasksViewModel.AttachInfoTask(InfoTask.Error(message));

            return;
        }

        string localeKey = startState switch
        {
            MapState.NotInstalled or MapState.NotUpdated
                => "InfoTask.FinishedInstalling",

            MapState.Installed
                => "InfoTask.FinishedUninstalling",

            _ => throw new Exception($"State: {startState} is invalid when doing action with map")
        };

        _progressTasksViewModel.AttachInfoTask(InfoTask.Info(localeManager[localeKey, Name]));

        // On success Installed becomes NotInstalled, while NotInstalled or NotUpdated becomes
        // Installed.
        SetState(startState == MapState.Installed
            ? MapState.NotInstalled
            : MapState.Installed);
    }

    public bool CheckQueried(IMapMessage.SearchQuery query)
    {
        // A null filter means no restriction; a set filter must equal the stored text exactly,
        // with case counting.
        if (query.MapSize != null && query.MapSize != Size)
            return false;

        if (query.PlayersCount != null && query.PlayersCount != Players)
            return false;

        // Every word must match at least one field, so the words "desert" and "4" pass a map named
        // "Desert Storm" for 4 players. An empty word list passes.
        foreach (string word in query.QueryWords)
        {
            if (!WordInName(word)
                && !WordInAuthors(word)
                && !WordInSize(word)
                && !WordInPlayers(word)
                && !WordInTag(word))
            {
                return false;
            }
        }

        return true;
    }

    private bool WordInName(string word) =>
        Name.Contains(word, StringComparison.InvariantCultureIgnoreCase);

    private bool WordInAuthors(string word) =>
        Authors.Contains(word, StringComparison.InvariantCultureIgnoreCase);

    /// <summary>
    /// Size and Players are checked for null here, while Name, Authors and Tags are used as they
    /// are.
    /// </summary>
    private bool WordInSize(string word) =>
        Size != null && Size.Contains(word, StringComparison.InvariantCultureIgnoreCase);

    private bool WordInPlayers(string word) =>
        Players != null && Players.Contains(word, StringComparison.InvariantCultureIgnoreCase);

    private bool WordInTag(string word) =>
        Tags.Any(tag => tag.Contains(word, StringComparison.InvariantCultureIgnoreCase));
}
