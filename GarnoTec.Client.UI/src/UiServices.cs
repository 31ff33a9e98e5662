/*
 * Registers the client's services, view models, pages and patches with the Microsoft dependency
 * container. Background work is wired as three parts: the task, its condition, and a
 * BackgroundTaskRunner generic over both. A runner therefore resolves only when its task and its
 * condition are registered too. Pages and patches go in under shared base types, so consumers can
 * resolve them all as one enumerable. The console helper adds no-op implementations for two
 * interfaces that the UI helper also registers.
 */
using GarnoTec.Client.UI.Services;
using GarnoTec.Client.UI.Services.Locale;
using GarnoTec.Client.UI.Services.Tasks;
using GarnoTec.Client.UI.Services.Tasks.TaskConditions;
using GarnoTec.Client.UI.Views;
using GarnoTec.Client.UI.Views.Flyouts;
using GarnoTec.Client.UI.Views.Pages;
using GarnoTec.Client.UI.Views.Pages.About;
using GarnoTec.Client.UI.ViewModels.Pages.About;
using GarnoTec.Client.UI.Views.Pages.Main;
using GarnoTec.Client.UI.Views.Pages.Main.Components;
using GarnoTec.Client.UI.Views.Pages.Maps;
using GarnoTec.Client.UI.Views.Pages.Maps.Components;
using GarnoTec.Client.UI.Views.Pages.Patches;
using GarnoTec.Client.UI.Views.Pages.Patches.Components;
using GarnoTec.Client.UI.Views.Pages.Settings;
using GarnoTec.Client.UI.Views.Pages.Settings.Components;
using GarnoTec.Client.UI.Views.Windows.Main;
using GarnoTec.Client.UI.Views.Windows.Main.Components;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Patches;
using GarnoTec.ClientCore.Util;
using Microsoft.Extensions.DependencyInjection;

namespace GarnoTec.Client.UI;

/// <summary>
/// Registration helpers for the desktop UI and for running without a UI.
/// </summary>
public static class UiServices
{
    /// <summary>
    /// Every entry is a singleton, so each type has one shared instance for the life of the
    /// container.
    /// </summary>
    public static IServiceCollection AddUiServices(this IServiceCollection serviceCollection)
    {
        // Order matters only for service types added more than once. An enumerable of
        // PageViewModelBase or PatchBase yields them in this order, while resolving a single one
        // returns the last registration. Each PatchBase factory forwards to the concrete patch
        // type, so a patch's lifetime follows that type's own registration. That type must be
        // resolvable from the container, or resolving PatchBase throws. The runners are
        // singletons, so every consumer of a given task-and-condition pairing shares one runner.
        serviceCollection
            .AddSingleton<LocaleManager>()
            .AddSingleton<SoulstormProfileManager>()
            .AddSingleton<MapManagerService>()
            .AddSingleton<IClipboardService, ClipboardService>()
            .AddSingleton<IUserCommunicationService, UserCommunicationService>()
            .AddSingleton<IResourceService, ResourceService>()

            // background tasks
            .AddSingleton<ReceiveGameInfoTask>()
            .AddSingleton<ReceiveChatTask>()
            .AddSingleton<CheckOnlineStateTask>()
            .AddSingleton<PageChangedTaskCondition<MainPageViewModel>>()
            .AddSingleton<NoCondition>()
            .AddSingleton<BackgroundTaskRunner<ReceiveGameInfoTask, PageChangedTaskCondition<MainPageViewModel>>>()
            .AddSingleton<BackgroundTaskRunner<ReceiveChatTask, NoCondition>>()
            .AddSingleton<BackgroundTaskRunner<CheckOnlineStateTask, PageChangedTaskCondition<MainPageViewModel>>>()
            
            // flyout components
            .AddSingleton<RunOptionsFlyoutViewModel>()

            // main window components
            .AddSingleton<ProfilesComponentViewModel>()
            .AddSingleton<FooterComponentViewModel>()
            .AddSingleton<ProgressTasksComponentViewModel>()

            // pages/page components
            .AddSingleton<PlayersListComponentViewModel>()
            .AddSingleton<ChatComponentViewModel>()
            .AddSingleton<GameListComponentViewModel>()
            .AddSingleton<MapSearchComponentViewModel>()
            .AddSingleton<MapViewComponentViewModel>()
            .AddSingleton<PatchManagerComponentViewModel>()
            // The patches page lists these (Patch12 stays the launcher's own).
            .AddTransient<PatchBase>(sp => sp.GetRequiredService<PatchUnlockRaces>())
            .AddTransient<PatchBase>(sp => sp.GetRequiredService<PatchRuFont>())
            .AddTransient<PatchBase>(sp => sp.GetRequiredService<PatchCamera>())
            .AddTransient<PatchBase>(sp => sp.GetRequiredService<PatchRemoveWeather>())
            .AddSingleton<SettingsGeneralComponentViewModel>()
            .AddSingleton<SettingsDowSsComponentViewModel>()

            .AddSingleton<PageViewModelBase, MainPageViewModel>()
            .AddSingleton<PageViewModelBase, MapsPageViewModel>()
            .AddSingleton<PageViewModelBase, SettingsPageViewModel>()
            .AddSingleton<PageViewModelBase, PatchesPageViewModel>()
            .AddSingleton<PageViewModelBase, AboutPageViewModel>();

        // App resolves these two at startup: MainWindowViewModel for the main window and
        // AppViewModel for the tray data context.
        serviceCollection.AddSingleton<MainWindowViewModel>();
        serviceCollection.AddSingleton<AppViewModel>();

        // Returns the same collection so that calls can be chained.
        return serviceCollection;
    }

    /// <summary>
    /// Swaps in no-op resource and user-communication services. If both helpers run on one
    /// collection, whichever runs last supplies the single resolved instance.
    /// </summary>
    public static IServiceCollection AddConsoleServices(this IServiceCollection serviceCollection)
    {
        // AddSingleton appends rather than replaces, so the UI registrations stay in the
        // collection. An enumerable resolve of either interface still returns both
        // implementations.
        serviceCollection
            .AddSingleton<IResourceService, ResourceServiceNoOp>()
            .AddSingleton<IUserCommunicationService, UserCommunicationServiceNoOp>();
        
        return serviceCollection;
    }
}
