/*
 * Shows release notes in an embedded WebView2 window. Loading takes the view model from the data
 * context; browser initialization creates a WebView2 environment with a per-user data folder, then
 * navigates to the view model's URL. Navigation start and completion set the view model's
 * IsLoading flag.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using Caliburn.Micro;

using Splat;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

using Welletec.Cloud.UI.Common;
using Welletec.Cloud.UI.Localization;

using ReactiveUI;

namespace Welletec.Cloud.UI.Views
{
    public partial class ReleaseNotesView : Window, IEnableLogger
    {
        private WebView2 _browser = null;

        protected ViewModels.ReleaseNotesViewModel ViewModel { get; set; }

        public ReleaseNotesView()
        {
            this.InitializeComponent();
        }

        private void Browser_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            ViewModel.IsLoading = true;
        }

        private void Browser_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            ViewModel.IsLoading = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The cast throws unless the data context is a ReleaseNotesViewModel; the navigation
            // handlers rely on this property.
            this.ViewModel = (ViewModels.ReleaseNotesViewModel)this.DataContext;
            ViewModel.IsLoading = true;
        }

        private async void ReleaseNotesWebView_Initialized(object sender, EventArgs e)
        {
            try
            {
                _browser = (WebView2)sender; // sender == WebView2 object.

                // Get or create a temporary folder for WebView2 support files.
                string tempPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), @"JaltaDex\ReleaseNotes");
                // Leaves an existing folder as is.
                Directory.CreateDirectory(tempPath);

                // Now overriding the default web2 resources folder to a special folder that has write permissions.
                var Env = await CoreWebView2Environment.CreateAsync(null, tempPath);
                await _browser.EnsureCoreWebView2Async(Env);

                // Navigate to document.
                _browser.Source = new Uri(ViewModel.ReleaseNotesURL);
            }
            catch (Exception ex)
            {
                // The handler is async void, so failures are logged here rather than thrown; the
                // browser then shows nothing.
                this.Log().Error(ex, "Exception while initializing the Release Notes window.");
            }
        }
    }
}
