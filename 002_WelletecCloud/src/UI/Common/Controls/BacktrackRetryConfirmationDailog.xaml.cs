/*
 * A retry confirmation dialog with the same shape as the other backtrack dialogs: a show flag and
 * a confirmation command and a cancel command, all held in dependency properties. No code here
 * changes the flag, so opening and closing it is up to the bound commands and the parent.
 */
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace Welletec.Cloud.UI.Common.Controls;

/// <summary>
/// Interaction logic for BacktrackRetryConfirmationDailog.xaml
/// </summary>
public partial class BacktrackRetryConfirmationDailog : UserControl
{
    public BacktrackRetryConfirmationDailog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// With no metadata the flag starts as false.
    /// </summary>
    public static readonly DependencyProperty ShowRetryConfirmDialogProperty =
             DependencyProperty.Register("ShowRetryConfirmDialog", typeof(bool), typeof(BacktrackRetryConfirmationDailog));

    public bool ShowRetryConfirmDialog
    {
        get { return (bool)GetValue(ShowRetryConfirmDialogProperty); }
        set { SetValue(ShowRetryConfirmDialogProperty, value); }
    }

    public static readonly DependencyProperty ConfirmationCommandProperty = DependencyProperty.Register("ConfirmationCommand", typeof(ReactiveCommand<Unit, Unit>), typeof(BacktrackRetryConfirmationDailog));

    public ReactiveCommand<Unit, Unit> ConfirmationCommand
    {
        get { return (ReactiveCommand<Unit, Unit>)GetValue(ConfirmationCommandProperty); }
        set { SetValue(ConfirmationCommandProperty, value); }
    }

    /// <summary>
    /// Cancelling only runs this command when one is bound; the value is null until then.
    /// </summary>
    public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register("CancelCommand", typeof(ReactiveCommand<Unit, Unit>), typeof(BacktrackRetryConfirmationDailog));

    public ReactiveCommand<Unit, Unit> CancelCommand
    {
        get { return (ReactiveCommand<Unit, Unit>)GetValue(CancelCommandProperty); }
        set { SetValue(CancelCommandProperty, value); }
    }
}
