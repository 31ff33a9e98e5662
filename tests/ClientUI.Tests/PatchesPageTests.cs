/*
 * Tests the Patches page by clicking each patch's ToggleSwitch with mouse input on the headless
 * window. A fresh game folder is chosen first; PickerDouble.Shown is cleared before the page
 * opens, so its staying empty shows the check of every patch ran without asking for a folder. The
 * local Click helper waits for the patch's own sign (a file on disk or an info card) and for
 * IsEnabled, which marks the patch as done. Each switch is found through the template whose
 * DataContext is that patch's view model.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GarnoTec.Client.UI.Views;
using GarnoTec.Client.UI.Views.Pages.Patches;
using GarnoTec.Client.UI.Views.Pages.Patches.Components;
using GarnoTec.Client.UI.Views.Pages.Patches.PatchItem;
using GarnoTec.Client.UI.Views.Windows.Main;
using GarnoTec.Client.UI.Views.Windows.Main.Components;
using Xunit;
using static ClientUI.Tests.TestSetup;

namespace ClientUI.Tests;

public class PatchesPageTests
{
    [AvaloniaFact]
    public void Patches_AreCheckedAppliedAndRemoved_AndEachSwitchShowsItsPatchesState()
    {
        var window = App.MainWindow;
        window.Show();
        var vm = Get<MainWindowViewModel>();
        vm.CurrentPage = vm.Pages[0];
        var folder = PickerDouble.NextPickedFolder = NewGameFolder();
        Get<FooterComponentViewModel>().AddLocation().GetAwaiter().GetResult();
        PickerDouble.Shown.Clear();
        vm.CurrentPage = vm.Pages.OfType<PatchesPageViewModel>().Single();
        var patches = Get<PatchManagerComponentViewModel>().Patches;
        Assert.Equal(["Races unlocker", "Russian font", "Camera mod", "Weather remover"], patches.Select(p => p.Name.Value));
        // On a fresh folder every patch ends its check enabled and not applied.
        WaitFor(() => patches.All(p => p.IsEnabled && !p.IsApplied));
        window.UpdateLayout();
        Assert.Empty(PickerDouble.Shown); // every patch was checked

        PatchItemViewModel Patch(string key) => patches.Single(p => p.Name.Key == key);
        // The lookup throws unless exactly one rendered template belongs to that patch.
        ToggleSwitch Switch(string key) => window.GetVisualDescendants().OfType<PatchItemTemplate>().Single(t => t.DataContext == Patch(key))
            .GetVisualDescendants().OfType<ToggleSwitch>().Single();
        // Clicks the switch, then waits for a sign that its patch started, and for the patch to be done.
        void Click(string key, Func<bool> started)
        {
            var toggle = Switch(key);
            // The switch's centre is turned into window coordinates because MouseDown and MouseUp
            // take points on the window.
            var center = toggle.TranslatePoint(new(toggle.Bounds.Width / 2, toggle.Bounds.Height / 2), window)!.Value;
            window.MouseDown(center, MouseButton.Left);
            window.MouseUp(center, MouseButton.Left);
            WaitFor(() => started() && Patch(key).IsEnabled);
        }
        var cameraFile = Path.Combine(folder, "Engine", "Data", "Camera", "camera_high.lua");
        var fontFile = Path.Combine(folder, "Engine", "Locale", "Russian", "data", "font", "fonts.txt");

        // Applying the camera mod creates camera_high.lua; removing it deletes the file and turns
        // the switch off.
        Click("internal_cameraMod", () => File.Exists(cameraFile));
        Assert.True(Patch("internal_cameraMod").IsApplied);
        Click("internal_cameraMod", () => !File.Exists(cameraFile));
        Assert.False(Patch("internal_cameraMod").IsApplied);
        Assert.False(Switch("internal_cameraMod").IsChecked);

        // The Russian font can't be removed: it is applied again, and its switch stays on.
        Click("internal_ruFont", () => File.Exists(fontFile));
        // The second click tries removal, and its sign is an info card keyed
        // Error.PatchCantBeRemoved.
        Click("internal_ruFont", () => Get<ProgressTasksComponentViewModel>().InfoTasks.Any(t => t.Title.Key == "Error.PatchCantBeRemoved"));
        Assert.True(Patch("internal_ruFont").IsApplied);
        // The switch is waited for because it is set back on after the refused removal.
        WaitFor(() => Switch("internal_ruFont").IsChecked == true);
    }
}
