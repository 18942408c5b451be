/*
 * Closes the popup that holds a clicked confirm control, with the close queued on the UI
 * dispatcher.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;

namespace Solvitix.App.Views;

public partial class ProcessesView : UserControl
{
    public ProcessesView()
    {
        InitializeComponent();
    }

    private void OnConfirmClick(object? sender, RoutedEventArgs e)
    {
        // A sender outside any popup is ignored.
        if (sender is Avalonia.Visual visual &&
            visual.FindLogicalAncestorOfType<Popup>() is { } popup)
        {
            // Post queues the close to run after this click handling returns.
            Dispatcher.UIThread.Post(popup.Close);
        }
    }
}
