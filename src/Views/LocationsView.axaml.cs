using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Solvitix.App.Views;

/// <summary>Code-behind for the locations list.</summary>
public partial class LocationsView : UserControl
{
    /// <summary>
    /// Rows, skeletons and errors are driven by the LocationsViewModel bindings.
    /// </summary>
    public LocationsView()
    {
        // Loads the compiled markup; child controls exist only after this.
        InitializeComponent();
    }
}
