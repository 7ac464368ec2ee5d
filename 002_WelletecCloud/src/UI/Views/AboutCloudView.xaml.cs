/*
 * Backs the About screen: clicked hyperlinks open through the platform service, and on load the
 * attributions box is filled with RTF read from a file named in the localized strings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.IO;

using Splat;

using Welletec.Cloud.UI.Common;
using Welletec.Cloud.Abstractions;

using Caliburn.Micro;
using Welletec.Cloud.UI.Localization;

namespace Welletec.Cloud.UI.Views
{
    /// <summary>
    /// Interaction logic for AboutCloudView.xaml
    /// </summary>
    public partial class AboutCloudView : UserControl
    {
        public AboutCloudView()
        {
            this.InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Locator.Current.GetService<IPlatform>().OpenWebPage(e.Uri.ToString());
        }

        private void AboutCloudView_Loaded(object sender, RoutedEventArgs e)
        {
            // The file is opened read-only with shared read; nothing here catches a missing or
            // locked file, so that exception leaves this Loaded handler.
            using (FileStream Fs = File.Open(Strings.SettingsAboutCloudAttributionSource, FileMode.Open,
                           FileAccess.Read, FileShare.Read))
            {
                new TextRange(AttributionsRichTextBox.Document.ContentStart, AttributionsRichTextBox.Document.ContentEnd).Load(Fs, DataFormats.Rtf);
            }
        }
    }
}
