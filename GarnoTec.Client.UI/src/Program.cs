/*
 * Starts the client in GUI or console mode. Main first configures the Serilog logger, then builds
 * the service provider with core services plus either UI or console services, then initializes the
 * core. Only after those steps does it enter the chosen mode. The console mode opens a command
 * window and waits for it to close. The GUI mode runs Avalonia until the main window closes. Log
 * flushing and core termination always run last, even when an earlier step throws.
 */
using System.Linq;
using System;
using System.Diagnostics;
using System.IO;
using Avalonia;
using GarnoTec.Client.UI.Views;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Skia;
using Avalonia.Controls;
using Avalonia.Win32;
using GarnoTec.Client.UI.Utils.Logging;
using GarnoTec.ClientCore;
using GarnoTec.ClientCore.Util;
using GarnoTec.ClientCore.Logging;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.File;

namespace GarnoTec.Client.UI;

static internal class Program {
    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet and stuff might break.
    [STAThread]
    public static void Main(string[] args) {
        // The flag matches in any case and with surrounding whitespace, so " -NoGui " also selects
        // console mode.
        var isGuiDisabled = args.Any(x => x.ToLower().Trim() == "-nogui");
        try {
            ConfigureLogging();
            ConfigureServices(isGuiDisabled);

            GarnoTec.ClientCore.CoreBootstrap.Initialize();
            if (isGuiDisabled) {
                ConsoleInit();
            }
            else {
                GuiInit(args);
            }
        }
        catch (Exception e) {
            // Any exception from setup or from either mode ends here; it is logged as fatal and
            // not rethrown.
            Log.Fatal(e, "Fatal Exception:");
        } finally {
            // Flushing runs before core termination, and both run even if initialization failed
            // part way.
            Log.CloseAndFlush();
            GarnoTec.ClientCore.CoreBootstrap.Terminate();
        }
    }

    private static void ConfigureServices(bool isGuiDisabled) {
        var services = new ServiceCollection();
        ClientCore.CoreBootstrap.AddCoreServices(services);
        if (isGuiDisabled) {
            UiServices.AddConsoleServices(services);
        }
        else {
            UiServices.AddUiServices(services);
        }

        // Passing true turns on scope validation in the provider; the built provider is kept in a
        // static property for later lookups.
        DependencyInjector.Services = services.BuildServiceProvider(true);
    }

    private static void ConfigureLogging() {
        // The logger's Information minimum filters events before any sink, so the file sink's
        // Verbose restriction still receives only Information and above; files roll daily, stay
        // under one gigabyte each, and at most five are kept.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .Enrich.FromLogContext()
            .Enrich.With(
                new AccountTokenEnricher(),
                new NicknameEnricher(),
                new OsEnricher(),
                new ApplicationEnricher(),
                new VirtualIpEnricher()
            )
            .WriteTo.Seq("http://log.lobby.example:5341")
            .WriteTo.File(Path.Combine(Config.GarnoTecFolder, "GarnoTec.log"),
                restrictedToMinimumLevel: LogEventLevel.Verbose,
                outputTemplate:
                "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                fileSizeLimitBytes: 1024L * 1024L * 1024L, rollingInterval: RollingInterval.Day, retainedFileCountLimit: 5)
            .CreateLogger();
    }


    private static void ConsoleInit() {
        Log.Information("GarnoTec is in CONSOLE mode");
        var psi = new ProcessStartInfo();
        psi.FileName = "cmd.exe";
        // /Q turns command echo off and /C runs the joined commands and then exits; pause>nul
        // waits for a key silently, while set/p prints the prompt without a trailing newline.
        psi.Arguments = "/Q /C " + string.Join(" && ", new string[] {
            "echo GarnoTec in \x1b[92mCONSOLE\x1b[0m mode \x1b[90m",
            "pause>nul|set/p=Press any key to close..."
        });
        psi.CreateNoWindow = false;
        psi.UseShellExecute = false;
        // WaitForExit blocks Main until the window closes, so shutdown in the finally block waits
        // for the keypress; if Start returns null the wait is skipped.
        Process.Start(psi)?.WaitForExit();
    }

    private static void GuiInit(string[] args) {
        Log.Information("GarnoTec is in GUI mode");
        // With OnMainWindowClose this call returns once the main window closes, and Main then
        // proceeds to its finally block.
        BuildAvaloniaApp()
            .StartWithClassicDesktopLifetime(args, ShutdownMode.OnMainWindowClose);
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp() {
        // Avalonia's internal log events at Warning and above, from the listed areas only, are
        // passed to Serilog.
        return AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToSerilog(Avalonia.Logging.LogEventLevel.Warning, new[] { "Win32Platform", "Property", "Control" });
    }
}
