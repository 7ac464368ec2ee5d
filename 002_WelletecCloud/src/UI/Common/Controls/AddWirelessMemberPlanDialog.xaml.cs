/*
 * A dialog control for choosing a wireless member. The parent supplies the list of users, a show
 * flag and an add command that takes the chosen User. All state lives in dependency properties,
 * and the close handler clears the show flag.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Welletec.Cloud.Abstractions.UserManagement;

namespace Welletec.Cloud.UI.Common.Controls;

/// <summary>
/// Interaction logic for AddWirelessMemberPlanDialog.xaml
/// </summary>
public partial class AddWirelessMemberPlanDialog : UserControl
{
    public AddWirelessMemberPlanDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The command takes a User argument, so whatever invokes it must pass the selected member
    /// rather than nothing.
    /// </summary>
    public static readonly DependencyProperty AddMemberCommandProperty = DependencyProperty.Register("AddMemberCommand", typeof(ReactiveCommand<User, Unit>), typeof(AddWirelessMemberPlanDialog));

    public ReactiveCommand<User, Unit> AddMemberCommand
    {
        get { return (ReactiveCommand<User, Unit>)GetValue(AddMemberCommandProperty); }
        set { SetValue(AddMemberCommandProperty, value); }
    }

    public static readonly DependencyProperty ShowAddMemberDialogProperty =
        DependencyProperty.Register("ShowAddMemberDialog", typeof(bool), typeof(AddWirelessMemberPlanDialog));

    public bool ShowAddMemberDialog
    {
        get { return (bool)GetValue(ShowAddMemberDialogProperty); }
        set { SetValue(ShowAddMemberDialogProperty, value); }
    }

    /// <summary>
    /// Defaults to null with no metadata. The control therefore shows no members until a collection
    /// is assigned, and later changes to that collection come through its own change notifications.
    /// </summary>
    public static readonly DependencyProperty WirelessMembersProperty =
       DependencyProperty.Register("WirelessMembers", typeof(ObservableCollection<User>), typeof(AddWirelessMemberPlanDialog));

    public ObservableCollection<User> WirelessMembers
    {
        get { return (ObservableCollection<User>)GetValue(WirelessMembersProperty); }
        set { SetValue(WirelessMembersProperty, value); }
    }

    /// <summary>
    /// Only the flag changes here; AddMemberCommand is not executed.
    /// </summary>
    private void Close_Click(object sender, RoutedEventArgs e)
    {
        ShowAddMemberDialog = false;
    }
}
