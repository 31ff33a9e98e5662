/*
 * Holds the main window's footer, progress-tasks and profiles components and the list of pages,
 * and tracks which page is shown. Whenever the current page changes, the change is logged and
 * broadcast as a PageChangedMessage, including the first page chosen in the constructor.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using GarnoTec.Client.UI.Models.Messages;
using GarnoTec.Client.UI.Views.Pages;
using GarnoTec.Client.UI.Views.Windows.Main.Components;
using Serilog;
using System.Linq;

namespace GarnoTec.Client.UI.Views.Windows.Main;

public partial class MainWindowViewModel : ViewModelBase
{
    [ObservableProperty] 
    private ProfilesComponentViewModel _profilesComponent;
    
    [ObservableProperty] 
    private FooterComponentViewModel _footerComponent;
    
    [ObservableProperty] 
    private ProgressTasksComponentViewModel _progressTasksComponent;
    
    [ObservableProperty]
    private List<PageViewModelBase> _pages;
    
    [ObservableProperty]
    private PageViewModelBase _currentPage;
    
    public MainWindowViewModel(FooterComponentViewModel footerComponent, ProgressTasksComponentViewModel progressTasksComponent, 
        ProfilesComponentViewModel profilesComponent, IEnumerable<PageViewModelBase> pages)
    {
        FooterComponent = footerComponent;
        ProgressTasksComponent = progressTasksComponent;
        ProfilesComponent = profilesComponent;
        // Page order follows the injected sequence, and it is materialized once so the indexing
        // below works.
        Pages = pages.ToList();
        
        // Throws if no pages were injected; this assignment also triggers OnCurrentPageChanged
        // with a null old page.
        CurrentPage = Pages[0];
    }

    /// <summary>
    /// The old value is null only on the first assignment, so it is null-checked while newValue is
    /// not.
    /// </summary>
    partial void OnCurrentPageChanged(PageViewModelBase? oldValue, PageViewModelBase newValue)
    {
        Log.Debug("{OldPage} -> {NewPage}", oldValue?.PageName, newValue.PageName);
        // Any recipient registered on the default messenger for PageChangedMessage is notified.
        WeakReferenceMessenger.Default.Send(new PageChangedMessage(oldValue, newValue));
    }
}
