using Avalonia;
using Avalonia.Controls;
using Solvitix.App.Localization;
using Solvitix.Core.Models;
using Solvitix.Core.Notifications;

namespace Solvitix.App.Tray;

/// <summary>
/// The tray icon, made only when <see cref="StatusNotifierWatcherProbe"/> finds a tray host; its
/// icon and tool tip follow the link state, and its menu shows the window or quits.
/// </summary>
public sealed class TrayIconService : ILinkObserver
{
    private TrayIcon? _icon;
    private TrayIconSet? _icons;
    private LinkEvent _link = new(ConnectionState.Disconnected, "");

    /// <summary>True once the icon is on a tray host.</summary>
    public bool IsShown => _icon is not null;

    /// <summary>Asks for a tray host and, when one is there, shows the icon. Call on the UI thread.</summary>
    public async Task StartAsync(Application app, Action show, Action quit)
    {
        if (!OperatingSystem.IsLinux() || !await StatusNotifierWatcherProbe.IsPresentAsync())
        {
            return;
        }

        var showItem = new NativeMenuItem(Localizer.Instance["Tray_Show"]);
        showItem.Click += (_, _) => show();
        var quitItem = new NativeMenuItem(Localizer.Instance["Tray_Quit"]);
        quitItem.Click += (_, _) => quit();
        _icons = new TrayIconSet();
        _icon = new TrayIcon { Menu = new NativeMenu { showItem, quitItem } };
        _icon.Clicked += (_, _) => show();
        Update();
        TrayIcon.SetIcons(app, [_icon]);
    }

    public void Observe(LinkEvent link) => UiThread.RunAsync(() =>
    {
        _link = link;
        Update();
    });

    private void Update()
    {
        if (_icon is null || _icons is null)
        {
            return;
        }

        _icon.Icon = _icons.For(_link.State);
        var state = Localizer.Instance[$"State_{_link.State}"];
        _icon.ToolTipText = _link.Location.Length > 0 ? $"Solvitix: {state}, {_link.Location}" : $"Solvitix: {state}";
    }
}
