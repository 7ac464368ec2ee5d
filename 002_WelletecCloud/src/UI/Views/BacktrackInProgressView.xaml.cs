/*
 * Shows an animated spinner GIF in the Loader element of the in-progress backtrack view. The
 * constructor prepares a bitmap decoded at 42 by 42 pixels from an application pack resource. Each
 * render size change passes that bitmap to WpfAnimatedGif's ImageBehavior on the dispatcher at
 * background priority.
 */
using System;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows;

namespace Welletec.Cloud.UI.Views
{
    /// <summary>
    /// Interaction logic for BacktrackInProgressView.xaml
    /// </summary>
    public partial class BacktrackInProgressView : UserControl
    {
        BitmapImage image = new BitmapImage();
        public BacktrackInProgressView()
        {           
            InitializeComponent();
            image = new BitmapImage();
            // Decoding at 42 by 42 pixels fixes the bitmap's pixel size regardless of the GIF's
            // own dimensions.
            image.DecodePixelWidth = 42;
            image.DecodePixelHeight = 42;
            image.BeginInit();
            // The pack URI refers to a resource built into the application under
            // Resources/Animations.
            image.UriSource = new Uri("pack://application:,,,/Resources/Animations/spinner-light.gif");
            image.EndInit();
        }
        private void LoadGifImage()
        {
            try
            {
                // Exceptions thrown while the animated source is set are caught and ignored.
                Dispatcher.Invoke(new Action(() =>
                {
                    WpfAnimatedGif.ImageBehavior.SetAnimatedSource(this.Loader, image); // ImageBehavior can take in an image instead of a Url.
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch
            {

            }
        }
        /// <summary>
        /// The first layout also counts as a size change, so this loads the spinner at first
        /// display and assigns it again on every later resize.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            LoadGifImage();
        }

    }
}
