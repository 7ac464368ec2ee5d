/*
 * A confirmation dialog whose behaviour comes entirely from the parent: a show flag plus a
 * confirmation command and a cancel command, all held in dependency properties. It has no click
 * handler of its own, so dismissing it depends on whichever bound command the parent supplies.
 */
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace Welletec.Cloud.UI.Common.Controls;

/// <summary>
/// Interaction logic for BacktrackConfirmationDailog.xaml
/// </summary>
public partial class BacktrackConfirmationDailog : UserControl
{
    public BacktrackConfirmationDailog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Defaults to false because no metadata is given.
    /// </summary>
    public static readonly DependencyProperty ShowUserConfirmDialogProperty =
             DependencyProperty.Register("ShowUserConfirmDialog", typeof(bool), typeof(BacktrackConfirmationDailog));

    public bool ShowUserConfirmDialog
    {
        get { return (bool)GetValue(ShowUserConfirmDialogProperty); }
        set { SetValue(ShowUserConfirmDialogProperty, value); }
    }

    public static readonly DependencyProperty ConfirmationCommandProperty = DependencyProperty.Register("ConfirmationCommand", typeof(ReactiveCommand<Unit, Unit>), typeof(BacktrackConfirmationDailog));

    public ReactiveCommand<Unit, Unit> ConfirmationCommand
    {
        get { return (ReactiveCommand<Unit, Unit>)GetValue(ConfirmationCommandProperty); }
        set { SetValue(ConfirmationCommandProperty, value); }
    }

    /// <summary>
    /// There is no local close handler, so cancelling works only through this command; it stays
    /// null until it is bound.
    /// </summary>
    public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register("CancelCommand", typeof(ReactiveCommand<Unit, Unit>), typeof(BacktrackConfirmationDailog));

    public ReactiveCommand<Unit, Unit> CancelCommand
    {
        get { return (ReactiveCommand<Unit, Unit>)GetValue(CancelCommandProperty); }
        set { SetValue(CancelCommandProperty, value); }
    }
}
