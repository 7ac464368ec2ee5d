/*
 * A confirmation dialog control that gets its confirm command, a show flag and a member name from
 * its parent through dependency properties. Its only logic is the close handler, which sets the
 * show flag to false.
 */
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace Welletec.Cloud.UI.Common.Controls;

/// <summary>
/// Interaction logic for AddWirelessConfirmationDialog.xaml
/// </summary>
public partial class AddWirelessConfirmationDialog : UserControl
{
    public AddWirelessConfirmationDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Registered without metadata, so the value is null until a parent sets or binds it. The CLR
    /// wrapper below only casts what is stored.
    /// </summary>
    public static readonly DependencyProperty ConfirmCommandProperty = DependencyProperty.Register("ConfirmCommand", typeof(ReactiveCommand<Unit, Unit>), typeof(AddWirelessConfirmationDialog));

    public ReactiveCommand<Unit, Unit> ConfirmCommand
    {
        get { return (ReactiveCommand<Unit, Unit>)GetValue(ConfirmCommandProperty); }
        set { SetValue(ConfirmCommandProperty, value); }
    }

    /// <summary>
    /// With no metadata the default is false, so a new instance starts with the flag cleared.
    /// </summary>
    public static readonly DependencyProperty ShowAddMemberConfirmDialogProperty =
        DependencyProperty.Register("ShowAddMemberConfirmDialog", typeof(bool), typeof(AddWirelessConfirmationDialog));

    public bool ShowAddMemberConfirmDialog
    {
        get { return (bool)GetValue(ShowAddMemberConfirmDialogProperty); }
        set { SetValue(ShowAddMemberConfirmDialogProperty, value); }
    }

    public static readonly DependencyProperty MemberProperty =
           DependencyProperty.Register("Member", typeof(string), typeof(AddWirelessConfirmationDialog));

    public string Member
    {
        get { return (string)GetValue(MemberProperty); }
        set { SetValue(MemberProperty, value); }
    }

    /// <summary>
    /// Dismisses by clearing the flag; the confirm command is not executed on this path.
    /// </summary>
    private void Close_Click(object sender, RoutedEventArgs e)
    {
        ShowAddMemberConfirmDialog = false;
    }
}
