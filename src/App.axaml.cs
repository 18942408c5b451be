using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Solvitix.App.Localization;
using Solvitix.App.Notifications;
using Solvitix.App.Services;
using Solvitix.App.Tray;
using Solvitix.App.ViewModels;
using Solvitix.App.Views;
using Solvitix.Core.Appearance;
using Solvitix.Core.Cli;
using Solvitix.Core.Notifications;
using Solvitix.Core.Startup;
using Solvitix.Core.Update;

namespace Solvitix.App;

public partial class App : Application
{
    private readonly StartupOptions _options;
    private readonly SingleInstance? _instance;
    private readonly bool _unguarded;

    public App(StartupOptions options, SingleInstance? instance, bool unguarded)
    {
        _options = options;
        _instance = instance;
        _unguarded = unguarded;
    }

    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    /// <summary>Creates every part and joins them: the CLI and its link monitor feed the pages, the
    /// tray and the alerts; the update monitor feeds the banner and About.</summary>
    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var log = new AppLog();
            if (_unguarded)
            {
                log.Write(Localizer.Instance["Unguarded"]);
            }

            var cli = new VpnCli(log);
            var monitor = new LinkMonitor(cli);
            var updates = new AppUpdateService(AboutViewModel.CurrentVersion);
            var transparency = new WindowTransparency(new WindowOpacityStore());
            var vm = new MainWindowViewModel(
                new StatusPane(cli, log),
                new LocationsViewModel(cli, monitor),
                new ProcessesViewModel(),
                new ConfigViewModel(transparency, new NotificationsStore()),
                new AboutViewModel(cli),
                new UpdateBannerViewModel(updates));
            var window = new MainWindow { DataContext = vm };
            transparency.Apply();
            WindowTransparency.Enable(window);

            // With a tray icon, closing the window hides it and the tray's Quit ends the app.
            var tray = new TrayIconService();
            desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            window.Closing += (_, e) =>
            {
                if (tray.IsShown && e.CloseReason == WindowCloseReason.WindowClosing)
                {
                    e.Cancel = true;
                    window.Hide();
                }
            };
            window.Closed += (_, _) => desktop.Shutdown();
            void Show()
            {
                window.Show();
                window.WindowState = WindowState.Normal;
                window.Activate();
            }

            _ = tray.StartAsync(this, Show, () => desktop.Shutdown());
            if (_instance is not null)
            {
                _instance.Activated += () => Dispatcher.UIThread.Post(Show);
            }

            monitor.Add(new ConnectionAlertService(new DBusDesktopNotifier()));
            monitor.Add(tray);
            monitor.Add(vm.Status);
            monitor.Add(vm.Locations);
            monitor.Start();
            new AppUpdateMonitor(updates, vm.Banner, vm.About).Start();

            if (!_options.Minimized)
            {
                window.Show();
            }
        }

        base.OnFrameworkInitializationCompleted();
    }
}
