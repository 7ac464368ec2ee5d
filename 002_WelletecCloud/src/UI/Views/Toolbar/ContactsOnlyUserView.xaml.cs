using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    /// <summary>
    /// Interaction logic for ContactsOnlyUserView.xaml
    /// </summary>
    public partial class ContactsOnlyUserView : System.Windows.Controls.UserControl, IViewFor<ContactsOnlyUserViewModel>
    {
        public ContactsOnlyUserView()
        {
            InitializeComponent();

            this.WhenActivated(disposables => {
                this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);
            });
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(ContactsOnlyUserViewModel), typeof(ContactsOnlyUserView));
        public ContactsOnlyUserViewModel ViewModel
        {
            get => (ContactsOnlyUserViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ContactsOnlyUserViewModel)value;
        }
    }
}
