/*
 * Main window that keeps its center fixed when resized and can hide or show itself.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Interop;

using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Data;
using Welletec.Cloud.UI.Common;

namespace Welletec.Cloud.UI.Views
{
    public partial class MasterView : Window, ICanHide
    {
        public MasterView()
        {
            this.InitializeComponent();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Moves the window by half the size change: shrinking from 500 to 400 high adds 50 to
            // Top, so the center stays put.
            if (sizeInfo.HeightChanged)
                this.Top += ((sizeInfo.PreviousSize.Height - sizeInfo.NewSize.Height) / 2);
            if (sizeInfo.WidthChanged)
                this.Left += ((sizeInfo.PreviousSize.Width - sizeInfo.NewSize.Width) / 2);
        }

        public bool SetHidden(bool hidden)
        {
            var HasChanged = this.Visibility;

            this.Visibility = hidden ? Visibility.Hidden : Visibility.Visible;

            // True when the visibility was already as requested; false when this call changed it.
            return (HasChanged == this.Visibility);
        }
    }
}
