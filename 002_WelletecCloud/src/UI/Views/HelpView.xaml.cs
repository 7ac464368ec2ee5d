/*
 * Handles a left-button release on the email address text by running the view model's email
 * command, unless the user was selecting text.
 */
using System;
using System.Reactive;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using ReactiveUI;
using Welletec.Cloud.UI.ViewModels;



namespace Welletec.Cloud.UI.Views
{
    /// <summary>
    /// Interaction logic for HelpView.xaml
    /// </summary>
    public partial class HelpView : UserControl
    {
        public HelpView()
        {
            InitializeComponent();
        }
        private void EmailAddress_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //Detect hyperlink mouse click
            if (DataContext is not HelpViewModel hvm) return;
            // An empty selection means a plain click rather than a drag-select.
            if (string.IsNullOrEmpty(EmailAddress.SelectedText))
                hvm.EmailCommand.Execute().Subscribe();
        }
        
    }
}
