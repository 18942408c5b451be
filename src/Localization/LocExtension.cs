using Avalonia.Markup.Xaml;

namespace Solvitix.App.Localization;

/// <summary><c>{loc:Loc key}</c>: the localized string for a key.</summary>
public sealed class LocExtension(string key) : MarkupExtension
{
    public string Key { get; } = key;

    public override object ProvideValue(IServiceProvider serviceProvider) => Localizer.Instance[Key];
}
