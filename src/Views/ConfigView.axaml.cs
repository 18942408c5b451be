/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace Solvitix.App.Views
{
    public partial class ConfigView : UserControl
    {
        public ConfigView()
        {
            // Until this runs, controls declared in the XAML do not exist.
            InitializeComponent();
        }
    }
}
