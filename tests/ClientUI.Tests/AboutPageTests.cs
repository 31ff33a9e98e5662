/*
 * Drives the main window headlessly to the About page and reads its rendered visual tree. It
 * checks the version line, the invitation text, and that the page's only button carries the link
 * as its command parameter with a command able to run.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GarnoTec.Client.UI.ViewModels.Pages.About;
using GarnoTec.Client.UI.Views;
using GarnoTec.Client.UI.Views.Pages.About;
using GarnoTec.Client.UI.Views.Windows.Main;
using Xunit;
using static ClientUI.Tests.TestSetup;

namespace ClientUI.Tests;

public class AboutPageTests
{
    [AvaloniaFact]
    public void AboutPage_ShowsTheVersionAndItsTexts_AndItsButtonOpensTheDiscordLink()
    {
        var window = App.MainWindow;
        window.Show();
        var vm = Get<MainWindowViewModel>();
        // Setting CurrentPage, then running the queued dispatcher jobs and a layout pass, lets the
        // page appear in the visual tree before it is searched for exactly one AboutPage.
        vm.CurrentPage = vm.Pages.OfType<AboutPageViewModel>().Single();
        Dispatcher.UIThread.RunJobs();
        window.UpdateLayout();
        var page = window.GetVisualDescendants().OfType<AboutPage>().Single();

        var texts = page.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        Assert.Contains("GarnoTec v3.1.3", texts);
        Assert.Contains("Join us on Discord", texts);
        var discord = page.GetVisualDescendants().OfType<Button>().Single();
        Assert.Equal("https://discord.com/", discord.CommandParameter);
        // Only CanExecute is asked, so the link is never actually opened by the test.
        Assert.True(discord.Command!.CanExecute(discord.CommandParameter));
    }
}
