/*
 * Checks the settings page's transparency and alerts options. An opacity percent is clamped, saved
 * through WindowOpacityStore and applied to the brush kept in the application's resources. The
 * alerts flag starts on and keeps its value through NotificationsStore. The transparency test runs
 * on the headless UI thread because it reads and writes Application resources.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Threading;
using Solvitix.App.Services;
using Solvitix.App.ViewModels;
using Solvitix.Core.Appearance;
using Solvitix.Core.Config;
using Solvitix.Core.Notifications;
using Xunit;

namespace Solvitix.Tests;

public class SettingsTests : TestEnv
{
    [Fact]
    public Task TransparencyIsClampedKeptAndAppliedToTheWindowBrush() => Dispatcher.UIThread.InvokeAsync(() =>
    {
        var page = new ConfigViewModel(new WindowTransparency(new WindowOpacityStore()), new NotificationsStore());
        page.Opacity = 60;
        var brush = (SolidColorBrush)Application.Current!.Resources[WindowTransparency.BrushKey]!;
        // 60 percent becomes a brush opacity of 0.6.
        Assert.Equal(0.6, brush.Opacity, 3);

        page.Opacity = 5;
        // 5 is below the store's minimum, so the brush gets Min divided by 100 instead of 0.05.
        Assert.Equal(WindowOpacityStore.Min / 100.0, brush.Opacity, 3);

        // A restart loads the kept value and applies it.
        new WindowTransparency(new WindowOpacityStore()).Set(75);
        // Resetting the brush shows that the 0.75 below comes from Apply and not from the earlier
        // Set.
        brush.Opacity = 1;
        var restarted = new WindowTransparency(new WindowOpacityStore());
        restarted.Apply();
        Assert.Equal(75, restarted.Percent);
        Assert.Equal(0.75, brush.Opacity, 3);
        // Clamp also caps the top end, so 250 becomes 100.
        Assert.Equal(100, WindowOpacityStore.Clamp(250));
    }).GetTask();

    [Fact]
    public void AlertsAreOnByDefaultAndTheChoiceIsKept()
    {
        // Removing the saved file makes this the first-run case, whatever earlier tests wrote.
        File.Delete(Path.Combine(SolvitixPaths.ConfigDir, "notifications"));
        var transparency = new WindowTransparency(new WindowOpacityStore());
        Assert.True(new ConfigViewModel(transparency, new NotificationsStore()).AlertsEnabled);

        // Setting the property is enough to save it, since a new store then loads false.
        new ConfigViewModel(transparency, new NotificationsStore()).AlertsEnabled = false;
        Assert.False(new NotificationsStore().Load());
        Assert.False(new ConfigViewModel(transparency, new NotificationsStore()).AlertsEnabled);
    }
}
