/*
 * Code-behind for a WPF control that works with the same HeaderViewModel type as the header view,
 * exposing it through a dependency property and through the untyped IViewFor interface.
 */
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Welletec.Cloud.UI.ViewModels.Toolbar;

namespace Welletec.Cloud.UI.Views.Toolbar
{
    public partial class MenusView : UserControl, IViewFor<HeaderViewModel>
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register (nameof (ViewModel), typeof (HeaderViewModel), typeof (MenusView));

        public MenusView()
        {
            InitializeComponent();

            // The binding is set up once in the constructor, so later ViewModel assignments flow
            // into DataContext for as long as the control lives.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext);
        }

        public HeaderViewModel ViewModel
        {
            get => (HeaderViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (HeaderViewModel)value;
        }
    }
}
