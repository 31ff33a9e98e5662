/*
 * Tests the Maps page against a fresh game folder: searching, sorting by size, filtering by player
 * count and tagging the catalogue, and installing and uninstalling maps one at a time or all
 * shown. ShowMapsOn picks a folder through the footer and switches to the Maps page. It then waits
 * until the view is registered for map messages, all images are loaded and no progress task
 * remains, so assertions see a settled state. Catalogue items persist across folder changes, and
 * their State is checked again against whichever folder is current.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Models.Messages;
using GarnoTec.Client.UI.Models.Enums;
using GarnoTec.Client.UI.Views.Pages.Maps.Components;
using GarnoTec.Client.UI.Views.Pages.Maps.MapItem;
using GarnoTec.Client.UI.Views.Windows.Main;
using GarnoTec.Client.UI.Views.Windows.Main.Components;
using GarnoTec.ClientCore;
using Xunit;
using static ClientUI.Tests.TestSetup;

namespace ClientUI.Tests;

public class MapsPageTests
{
    private static MapViewComponentViewModel View => Get<MapViewComponentViewModel>();
    private static MapSearchComponentViewModel Search => Get<MapSearchComponentViewModel>();

    private static string[] Shown() => View.Maps.Select(m => m.Name).ToArray();
    private static MapItemViewModel Map(string name) => View.BaseMaps!.Single(m => m.Name == name);

    /// <summary>
    /// Waits for work that continues on the UI thread.
    /// </summary>
    private static void Await(Task task)
    {
        // The task is blocked on only once it has finished; GetResult then rethrows any exception
        // it ended with.
        WaitFor(() => task.IsCompleted);
        task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// Chooses the game folder (a fresh one by default) and shows the Maps page, then waits for the
    /// catalogue, its images and the check of what that folder has installed.
    /// </summary>
    private static string ShowMapsOn(string? folder = null)
    {
        var vm = Get<MainWindowViewModel>();
        // Going to page 0 first makes the later switch to page 1 a real change even when the Maps
        // page was already showing.
        vm.CurrentPage = vm.Pages[0];
        PickerDouble.NextPickedFolder = folder ?? NewGameFolder();
        Get<FooterComponentViewModel>().AddLocation().GetAwaiter().GetResult();
        vm.CurrentPage = vm.Pages[1];
        Dispatcher.UIThread.RunJobs();
        WaitFor(() => WeakReferenceMessenger.Default.IsRegistered<IMapMessage>(View) && View.BaseMaps!.All(m => m.Image != null)
                      && Get<ProgressTasksComponentViewModel>().ProgressTasks.Count == 0);
        return Options.CurrentDir!.Location;
    }

    [AvaloniaFact]
    public void Catalogue_IsSearchedFilteredSortedAndTagged()
    {
        ShowMapsOn();
        // The catalogue holds three maps.
        Assert.Equal(3, View.BaseMaps!.Count);
        Search.ResetFilters();
        // "rivers" matches Twin Rivers by name and Ember Steppe by something other than its name,
        // so search looks beyond names.
        Search.SearchQuery = "rivers";
        WaitFor(() => Shown().SequenceEqual(["Twin Rivers (4)", "Ember Steppe (6)"]));
        Search.SortParamIndex = 1; // size
        Search.SortIsDescending = true;
        WaitFor(() => Shown().SequenceEqual(["Ember Steppe (6)", "Twin Rivers (4)"]));
        Search.SortIsDescending = false;
        Search.SearchQuery = "";
        WaitFor(() => Shown().SequenceEqual(["Ash Valley (2)", "Twin Rivers (4)", "Ember Steppe (6)"])); // 256 < 512 < 1024 as numbers
        Search.PlayersCountIndex = 2; // 4 players
        WaitFor(() => Shown().SequenceEqual(["Twin Rivers (4)"]));
        // -1 clears the player-count filter.
        Search.PlayersCountIndex = -1;
        // Adding a tag replaces the search query with that tag.
        Map("Ember Steppe (6)").AddTagToSearch("large");
        Assert.Equal("large", Search.SearchQuery);
        WaitFor(() => Shown().SequenceEqual(["Ember Steppe (6)"]));
        Search.ResetFilters();
        WaitFor(() => Shown().Length == 3);
    }

    [AvaloniaFact]
    public void Maps_AreInstalledAndUninstalledOneOrAllShown_AndTheirStateIsCheckedPerFolder()
    {
        var folder = ShowMapsOn();
        var mapsDir = Options.CurrentDir!.MapsDir;
        var twin = Map("Twin Rivers (4)");
        Assert.Equal(MapState.NotInstalled, twin.State);
        // Installing writes the map's .sgb file into the folder's maps directory.
        Await(twin.InstallOrUninstall());
        Assert.Equal(MapState.Installed, twin.State);
        Assert.True(File.Exists(Path.Combine(mapsDir, "4p_twin_rivers.sgb")));

        // Another folder has it not; the check follows the chosen folder.
        ShowMapsOn();
        Assert.Equal(MapState.NotInstalled, twin.State);
        // Back on the first folder the same item reads Installed again; uninstalling then removes
        // its file.
        ShowMapsOn(folder);
        Assert.Equal(MapState.Installed, twin.State);
        Await(twin.InstallOrUninstall());
        Assert.Equal(MapState.NotInstalled, twin.State);
        Assert.False(File.Exists(Path.Combine(mapsDir, "4p_twin_rivers.sgb")));

        Search.SearchQuery = "rivers";
        WaitFor(() => Shown().Length == 2);
        // InstallAllMaps acts on the maps shown, the two "rivers" matches; ActionInProgress turns
        // false once the batch is done.
        Search.InstallAllMaps();
        WaitFor(() => View.Maps.All(m => m.State == MapState.Installed) && !View.ActionInProgress);
        Assert.True(File.Exists(Path.Combine(mapsDir, "6p_ember_steppe.sgb")));
        Search.UninstallAllMaps();
        WaitFor(() => View.Maps.All(m => m.State == MapState.NotInstalled) && !View.ActionInProgress);
        Assert.False(File.Exists(Path.Combine(mapsDir, "6p_ember_steppe.sgb")));
        // Filters are reset for later tests sharing this view model.
        Search.ResetFilters();
    }
}
