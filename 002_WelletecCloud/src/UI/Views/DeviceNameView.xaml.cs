/*
 * Focuses the device name box and selects its text, so typing replaces the existing name.
 */
using System.Windows.Controls;
using System.Windows.Threading;

namespace Welletec.Cloud.UI.Views;

public partial class DeviceNameView : UserControl
{
    public DeviceNameView()
    {
        InitializeComponent();

        SelectAllTextOnFocus();
    }

    private void SelectAllTextOnFocus()
    {
        // Queued at Input priority, so it runs after construction has finished.
        Dispatcher.BeginInvoke(DispatcherPriority.Input, () =>
        {
            txtDisplayDeviceName.Focus();
            txtDisplayDeviceName.SelectAll();
        });
    }
}
