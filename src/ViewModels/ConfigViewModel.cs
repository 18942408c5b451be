using CommunityToolkit.Mvvm.ComponentModel;
using Solvitix.App.Services;
using Solvitix.Core.Appearance;
using Solvitix.Core.Notifications;

namespace Solvitix.App.ViewModels;

/// <summary>The Settings page: window opacity and connection alerts, both kept in the config dir.</summary>
public sealed partial class ConfigViewModel : ObservableObject
{
    private readonly WindowTransparency _transparency;
    private readonly NotificationsStore _alerts;

    public ConfigViewModel(WindowTransparency transparency, NotificationsStore alerts)
    {
        _transparency = transparency;
        _alerts = alerts;
        Opacity = transparency.Percent;
        AlertsEnabled = alerts.Load();
    }

    public int MinOpacity => WindowOpacityStore.Min;
    public int MaxOpacity => WindowOpacityStore.Max;

    [ObservableProperty] public partial int Opacity { get; set; }
    [ObservableProperty] public partial bool AlertsEnabled { get; set; }

    partial void OnOpacityChanged(int value)
    {
        // The constructor's load sets the value it already holds; only a change is set and saved.
        if (value != _transparency.Percent)
        {
            _transparency.Set(value);
        }
    }

    partial void OnAlertsEnabledChanged(bool value) => _alerts.Save(value);
}
