/*
 * Code-behind for a user control that only loads its markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Solvitix.App.Views;

public partial class StatusView : UserControl
{
    public StatusView()
    {
        // Builds the control's content from its XAML; without it the view stays empty.
        InitializeComponent();
    }
}
