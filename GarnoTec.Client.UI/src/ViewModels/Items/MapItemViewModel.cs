/*
 * Backs one map card in a list by copying the map's descriptive fields from a MapDescription when
 * it is built, loading a preview image from a local cache or the server, toggling install and
 * uninstall through MapManagerService, and answering search queries. State decides which action
 * InstallOrUninstall runs and also feeds the StateTag string shown by the view. While an action
 * runs, State is InProcess; afterwards it flips on success or goes back to the original value on
 * failure. LoadImage decodes the image at CardImageWidth, so set that width before calling it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Domain;
using GarnoTec.Client.UI.Domain.Messages;
using GarnoTec.Client.UI.Models;
using GarnoTec.Client.UI.Models.Enums;
using GarnoTec.Client.UI.Services;
using GarnoTec.Client.UI.ViewModels.Components;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Util;
using Communication;
using Serilog;

namespace GarnoTec.Client.UI.ViewModels.Items;

public sealed partial class MapItemViewModel : ViewModelBase, ISearchable
{
    [ObservableProperty] private Bitmap _image;
    [ObservableProperty] private string[] _tags;
    /// <summary>
    /// StateTag is derived from State, so every change of State also raises a change notification
    /// for StateTag.
    /// </summary>
    [ObservableProperty][NotifyPropertyChangedFor(nameof(StateTag))] private MapState _state;

    public string StateTag => State.ToString();
    public int Id { get; }
    public string Name { get; }
    public string Authors { get; }
    public string Players { get; }
    public string Size { get; }
    public long PackedSize { get; }
    public long UnpackedSize { get; }

    /// <summary>
    /// Resolved from the DI container when the instance is created, not passed in through the
    /// constructor.
    /// </summary>
    private readonly MapManagerService _mapManager = Di.Get<MapManagerService>();
    /// <summary>
    /// Target pixel width for decoding in LoadImage; changing it later does not re-decode an image
    /// that is already loaded.
    /// </summary>
    [ObservableProperty] private int _cardImageWidth = 280;

    public MapItemViewModel(MapDescription mapDesc)
    {
        Id = mapDesc.Mod.Id;
        Name = mapDesc.Mod.ModName;
        Authors = mapDesc.Mod.Authors;
        Players = mapDesc.Players.ToString();
        Size = mapDesc.Size;
        PackedSize = mapDesc.Mod.PackedSize;
        UnpackedSize = mapDesc.Mod.UnpackedSize;
        _tags = mapDesc.Mod.Tags.ToArray();
    }

    public void SetState(MapState state) => State = state;

    /// <summary>
    /// Broadcasts the clicked tag on the default weak messenger; whatever is registered for
    /// AddMapTagMessage adds it to the search.
    /// </summary>
    public void AddTagToSearch(string tag) => WeakReferenceMessenger.Default.Send(new AddMapTagMessage(tag));

    public async Task LoadImage()
    {
        // The cache file is named after the map Id, so Id 42 is stored as "42.zaz" in the maps
        // cache folder.
        var imagePath = Path.Combine(Config.MapsCacheFolder, $"{Id}.zaz");
        byte[] bytes;
        // The cache is read only when caching is enabled; with it off, the image is always fetched
        // from the server even if the file exists.
        if (Options.CacheMapImage && File.Exists(imagePath))
        {
            bytes = await File.ReadAllBytesAsync(imagePath);
        }
        else
        {
            bytes = await Server.GetImageBytesById(Id);

            // The folder is created even when caching is disabled.
            Directory.CreateDirectory(Config.MapsCacheFolder);
            if (Options.CacheMapImage)
                await File.WriteAllBytesAsync(imagePath, bytes);
        }

        // Decoding runs on the thread pool so the caller's thread stays free, and the bitmap is
        // scaled to CardImageWidth.
        Image = await Task.Run(() => Bitmap.DecodeToWidth(new MemoryStream(bytes), CardImageWidth));
    }

    public async Task InstallOrUninstall()
    {
        // The original state picks the action and the messages and is restored on failure; State
        // itself is replaced with InProcess next.
        var startState = State;
        SetState(MapState.InProcess);

        var localeManager = Di.Get<LocaleManager>();
        try
        {
            // NotUpdated is handled like NotInstalled, so the map is installed again. Any other
            // start state, such as InProcess, throws.
            ProgressTask progressTask = startState switch
            {
                MapState.NotInstalled or MapState.NotUpdated
                    => _mapManager.InstallMapsAsync(Config.CacheFolder, Options.CurrentDir.MapsDir, default, Id),
                MapState.Installed
                    => _mapManager.UninstallMapsAsync(Options.CurrentDir.MapsDir, default, Id),
                _ => throw new Exception($"State: {startState} is invalid when doing action with map")
            };

            // Awaiting InternalTask makes a failure of the install or uninstall surface in the
            // catch below.
            await progressTask.InternalTask;
        }
        catch (Exception e)
        {
            Log.Error(e, "Error while (un)installing maps. id: ({Id})", Id);

            // Restores the state so the card offers its original action again.
            SetState(startState);

            var error = startState switch
            {
                MapState.NotInstalled or MapState.NotUpdated
                    => localeManager["Error.CantDownloadMap"],
                MapState.Installed
                    => localeManager["Error.CantRemoveMap"],
                _ => throw new Exception($"State: {startState} is invalid when doing action with map")
            };

            Di.Get<ProgressTasksComponentViewModel>()
                .AttachInfoTask(InfoTask.Error(error));

            return;
        }

        var text = startState switch
        {
            MapState.NotInstalled or MapState.NotUpdated
                => "InfoTask.FinishedInstalling",
            MapState.Installed
                => "InfoTask.FinishedUninstalling",
            _ => throw new Exception($"State: {startState} is invalid when doing action with map")
        };

        Di.Get<ProgressTasksComponentViewModel>()
            .AttachInfoTask(InfoTask.Info(localeManager.GetLocalizedText(text, Name)));

        // On success the state flips: Installed becomes NotInstalled, and NotInstalled or
        // NotUpdated becomes Installed.
        SetState(startState is MapState.Installed ? MapState.NotInstalled : MapState.Installed);
    }

    /// <summary>
    /// A map matches only if the size and player filters, when set, are exactly equal, and every
    /// query word appears case-insensitively in the name, authors, size, players or a tag. With no
    /// filters and no words, every map matches. For example, words "desert" and "4" match a map
    /// with Players "4" whose name or a tag contains "desert".
    /// </summary>
    public bool CheckQueried<T>(ISearchQuery<T> searchQuery)
    {
        // A query of any other type makes this cast throw InvalidCastException.
        var mapQuery = (IMapMessage.SearchQuery)searchQuery;
        if (mapQuery.MapSize is not null && mapQuery.MapSize != Size)
            return false;
        if (mapQuery.PlayersCount is not null && mapQuery.PlayersCount != Players)
            return false;

        foreach (var word in mapQuery.QueryWords)
            if (!WordInName(word) &&
                !WordInAuthors(word) &&
                !WordInSize(word) &&
                !WordInPlayers(word) &&
                !WordInTag(word))
                return false;

        return true;
    }

    private bool WordInName(string word) => Name.Contains(word, StringComparison.InvariantCultureIgnoreCase);
    private bool WordInAuthors(string word) => Authors.Contains(word, StringComparison.InvariantCultureIgnoreCase);
    /// <summary>
    /// Size and Players are checked for null here, while Name and Authors are not.
    /// </summary>
    private bool WordInSize(string word) => Size is not null && Size.Contains(word, StringComparison.InvariantCultureIgnoreCase);
    private bool WordInPlayers(string word) => Players is not null && Players.Contains(word, StringComparison.InvariantCultureIgnoreCase);
    private bool WordInTag(string word) => Tags.Any(tag => tag.Contains(word, StringComparison.InvariantCultureIgnoreCase));
}
