/*
 * Scrolls the devices list once, on the first layout pass that has items, so that the view model's
 * selected device is visible. A flag stops later layout passes from scrolling again. The Children
 * helper maps each item to its generated container so that it can be indexed by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Welletec.Cloud.UI.ViewModels;
using Splat;



namespace Welletec.Cloud.UI.Views
{
    public static class Children
    {
        public static IEnumerable<UIElement> GetChildren(this ItemsControl itemsControl)
        {
            foreach (var item in itemsControl.Items)
            {
                yield return (UIElement)itemsControl.ItemContainerGenerator.ContainerFromItem(item);
            }
        }
    }
    /// <summary>
    /// Interaction logic for MyDevicesView.xaml
    /// </summary>
    public partial class MyDevicesView : UserControl, IEnableLogger
    {
        private bool _hasLoaded { get; set; } = false;
        public MyDevicesView()
        {
            InitializeComponent();
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            try
            {
                if (Devices.Items.Count > 0 && _hasLoaded == false)
                {
                    var vm = (MyDevicesViewModel)DataContext;
                    if (vm == null)
                        return;
                    
                    var devices = Devices.GetChildren().ToList();
                    // An out-of-range position throws and is caught below, which leaves the flag
                    // unset so the next layout pass tries again.
                    var selectedIndex = vm.SelectedDevicePosition;

                    ((ContentPresenter)devices[selectedIndex]).BringIntoView();
                    
                    _hasLoaded = true;
                }
            }
            catch (Exception ex)
            {
                this.Log().Error("Error autoscrolling", (object) ex.Message);
            }
        }
    }
}
