/*
 * Registers the client UI's services, background tasks and view models with the dependency
 * injection container, all as singletons, so each resolves to one shared instance per service
 * provider and view models keep their state across page changes. The three background task runners
 * are each closed over a different task type but the same page-changed condition for the main
 * page, and that condition is registered once, so all three runners that take it get the same
 * object. Two services are exposed only through their interfaces, so consumers ask for
 * IUserCommunicationService and IResourceService rather than the concrete classes.
 */
using GarnoTec.Client.UI.Services.Tasks;
using GarnoTec.Client.UI.Services.Tasks.TaskConditions;
using GarnoTec.Client.UI.ViewModels;
using GarnoTec.Client.UI.ViewModels.Components;
using GarnoTec.Client.UI.ViewModels.Components.Main;
using GarnoTec.Client.UI.ViewModels.Components.Maps;
using GarnoTec.Client.UI.ViewModels.Components.Patches;
using GarnoTec.Client.UI.ViewModels.Components.Settings;
using GarnoTec.Client.UI.ViewModels.Flyouts;
using GarnoTec.Client.UI.ViewModels.Pages;
using GarnoTec.ClientCore.Interfaces;
using GarnoTec.ClientCore.Util;
using Microsoft.Extensions.DependencyInjection;
using GarnoTec.Client.UI.Domain;
using GarnoTec.Client.UI.Domain.Enums;
using GarnoTec.Client.UI.Domain.Messages.ServerStateMessages;
using GarnoTec.Client.UI.Domain.Messages;

namespace GarnoTec.Client.UI.Services;
public static class UiServices
{
    public static IServiceCollection AddUiServices(this IServiceCollection serviceCollection)
    {
        // Registration order here does not matter, because the container only builds a service and
        // its constructor dependencies when it is first requested, after this method has returned.
        serviceCollection
            .AddSingleton<BackgroundTaskRunner<CheckOnlineStateTask, PageChangedTaskCondition<MainPageViewModel>>>()
            .AddSingleton<BackgroundTaskRunner<ReceiveGameInfoTask, PageChangedTaskCondition<MainPageViewModel>>>()
            .AddSingleton<BackgroundTaskRunner<ReceiveChatTask, PageChangedTaskCondition<MainPageViewModel>>>()
            .AddSingleton<PageChangedTaskCondition<MainPageViewModel>>()

            .AddSingleton<CheckOnlineStateTask>()
            .AddSingleton<ReceiveChatTask>()
            .AddSingleton<ReceiveGameInfoTask>()

            .AddSingleton<SoulstormProfileManager>()

            .AddSingleton<MapManagerService>()

            .AddSingleton<IUserCommunicationService, UserCommunicationService>()

            .AddSingleton<LocaleManager>()

            .AddSingleton<IResourceService, ResourceService>();

        serviceCollection
            .AddSingleton<RunOptionsFlyoutViewModel>();

        // components
        serviceCollection

            .AddSingleton<SettingsDowSsComponentViewModel>()
            .AddSingleton<SettingsGeneralComponentViewModel>()

            .AddSingleton<PatchManagerComponentViewModel>()

            .AddSingleton<MapViewComponentViewModel>()
            .AddSingleton<MapSearchComponentViewModel>()

            .AddSingleton<GameDetailedInfoComponentViewModel>()
            .AddSingleton<GameListComponentViewModel>()
            .AddSingleton<ChatComponentViewModel>()
            .AddSingleton<PlayersListComponentViewModel>()

            .AddSingleton<ProgressTasksComponentViewModel>()

            .AddSingleton<FooterComponentViewModel>()

            .AddSingleton<ProfilesComponentViewModel>();

        //pages
        serviceCollection

            .AddSingleton<AboutPageViewModel>()
            .AddSingleton<PatchesPageViewModel>()
            .AddSingleton<SettingsPageViewModel>()
            .AddSingleton<MapsPageViewModel>()
            .AddSingleton<MainPageViewModel>();

        // Because everything is a singleton, any view model these two take through their
        // constructors is the same instance every other consumer resolves.
        serviceCollection
            .AddSingleton<MainWindowViewModel>()
            .AddSingleton<AppViewModel>();

        // Returning the same collection lets callers chain further registrations onto this call.
        return serviceCollection;
    }
}
