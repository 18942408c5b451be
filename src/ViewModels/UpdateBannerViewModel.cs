using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Solvitix.App.Localization;
using Solvitix.Core.Update;

namespace Solvitix.App.ViewModels;

/// <summary>The banner above the pages that announces a newer release until it is dismissed.</summary>
public sealed partial class UpdateBannerViewModel(AppUpdateService updates) : ObservableObject
{
    private AppUpdateInfo? _info;

    [ObservableProperty] public partial bool IsVisible { get; private set; }
    [ObservableProperty] public partial string Text { get; private set; } = "";
    [ObservableProperty] public partial Uri? Url { get; private set; }

    public void Show(AppUpdateInfo info)
    {
        _info = info;
        Text = string.Format(Localizer.Instance["Update_Available"], info.Version);
        Url = info.Url;
        IsVisible = true;
    }

    /// <summary>Hides the banner and keeps the dismissal, so this version is not shown again.</summary>
    [RelayCommand]
    private void Dismiss()
    {
        if (_info is not null)
        {
            updates.Dismiss(_info);
        }

        IsVisible = false;
    }
}
