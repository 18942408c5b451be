/*
 * Code-behind for the main window; InitializeComponent loads its markup layout.
 */
using Avalonia.Controls;

namespace Solvitix.App.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
