/*
 * Code-behind for the About view that only loads its XAML markup.
 */
using Avalonia.Controls;

namespace Solvitix.App.Views;

public partial class AboutView : UserControl
{
    public AboutView()
    {
        InitializeComponent();
    }
}
