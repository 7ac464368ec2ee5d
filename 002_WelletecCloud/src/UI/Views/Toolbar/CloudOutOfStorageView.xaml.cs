/*
 * Shows the out-of-storage toolbar content for a CloudOutOfStorageViewModel. The view model sits
 * in a dependency property that ReactiveUI reads and writes through IViewFor. On each activation,
 * the current and later view model values are copied into DataContext so the XAML bindings resolve
 * against them. That subscription is disposed when the view deactivates.
 */
using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for CloudOutOfStorageView.xaml
    /// </summary>
    public partial class CloudOutOfStorageView : UserControl, IViewFor<CloudOutOfStorageViewModel>
    {
        public CloudOutOfStorageView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(CloudOutOfStorageViewModel), typeof(CloudOutOfStorageView));
        public CloudOutOfStorageViewModel ViewModel
        {
            get => (CloudOutOfStorageViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A non-null value of another type throws InvalidCastException here; null passes
            // through unchanged.
            set => ViewModel = (CloudOutOfStorageViewModel)value;
        }
    }
}
