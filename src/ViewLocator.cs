/*
 * Maps a view model to its view by renaming the view model's type name and creating that type by
 * reflection, for any ObservableObject.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using System;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Solvitix.App;

[RequiresUnreferencedCode(
    "Default implementation of ViewLocator involves reflection which may be trimmed away.",
    Url = "https://docs.avaloniaui.net/docs/concepts/view-locator")]
public class ViewLocator : IDataTemplate
{
    public Control? Build(object? param)
    {
        if (param is null)
            return null;

        // Every "ViewModel" in the full name is replaced, e.g.
        // Solvitix.App.ViewModels.AboutViewModel becomes Solvitix.App.Views.AboutView.
        var name = param.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
        // With no assembly name, Type.GetType searches only the calling assembly and the core
        // library, so the view must live here.
        var type = Type.GetType(name);

        if (type != null)
        {
            return (Control)Activator.CreateInstance(type)!;
        }

        // A missing view yields a placeholder text instead of an exception.
        return new TextBlock { Text = "Not Found: " + name };
    }

    public bool Match(object? data)
    {
        return data is ObservableObject;
    }
}
