/*
 * Code-behind for a remove-member confirmation panel that exposes its texts, two ReactiveCommands,
 * the open flag ShowRemoveUserConfirmDialog and an IsCancelDialog flag as dependency properties
 * for a parent view to bind. The code-behind holds no validation or layout logic. It builds the
 * XAML and, when the close image is clicked, sets ShowRemoveUserConfirmDialog to false. The parent
 * owns both commands and reacts to the open flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;
using System.Reactive;


namespace Welletec.Cloud.UI.Common.Controls;
/// <summary>
/// Interaction logic for RemoveMemberConfirmationDialog.xaml
/// </summary>
public partial class RemoveMemberConfirmationDialog : UserControl
{
    public RemoveMemberConfirmationDialog()
    {
        // Builds the XAML tree and wires up the close-image handler named in it.
        InitializeComponent();
    }

    /// <summary>
    /// The value is null until a parent binds one, and WPF accepts only ReactiveCommand&lt;Unit,
    /// Unit&gt; values.
    /// </summary>
    public static readonly DependencyProperty OkCommandProperty =
            DependencyProperty.Register("OkCommand", typeof(ReactiveCommand<Unit, Unit>), typeof(RemoveMemberConfirmationDialog), new PropertyMetadata());

    public ReactiveCommand<Unit, Unit> OkCommand
    {
        get { return (ReactiveCommand<Unit, Unit>)GetValue(OkCommandProperty); }
        set { SetValue(OkCommandProperty, value); }
    }

    public static readonly DependencyProperty CancelCommandProperty =
        DependencyProperty.Register("CancelCommand", typeof(ReactiveCommand<Unit, Unit>), typeof(RemoveMemberConfirmationDialog), new PropertyMetadata());

    public ReactiveCommand<Unit, Unit> CancelCommand
    {
        get { return (ReactiveCommand<Unit, Unit>)GetValue(CancelCommandProperty); }
        set { SetValue(CancelCommandProperty, value); }
    }

    /// <summary>
    /// The title, description and both button-text properties all default to null.
    /// </summary>
    public static readonly DependencyProperty MessageTitleProperty =
    DependencyProperty.Register("MessageTitle", typeof(string),
    typeof(RemoveMemberConfirmationDialog), new PropertyMetadata(null)
    );

    public string MessageTitle
    {
        get
        {
            return (string)GetValue(MessageTitleProperty);
        }
        set
        {
            SetValue(MessageTitleProperty, value);
        }
    }

    public static readonly DependencyProperty MessageDescriptionProperty =
    DependencyProperty.Register("MessageDescription", typeof(string),
    typeof(RemoveMemberConfirmationDialog), new PropertyMetadata(null)
    );

    public string MessageDescription
    {
        get
        {
            return (string)GetValue(MessageDescriptionProperty);
        }
        set
        {
            SetValue(MessageDescriptionProperty, value);
        }
    }

    public static readonly DependencyProperty OkCommandTextProperty =
    DependencyProperty.Register("OkCommandText", typeof(string),
    typeof(RemoveMemberConfirmationDialog), new PropertyMetadata(null)
    );

    public string OkCommandText
    {
        get
        {
            return (string)GetValue(OkCommandTextProperty);
        }
        set
        {
            SetValue(OkCommandTextProperty, value);
        }
    }

    public static readonly DependencyProperty CancelCommandTextProperty =
    DependencyProperty.Register("CancelCommandText", typeof(string),
    typeof(RemoveMemberConfirmationDialog), new PropertyMetadata(null)
    );

    public string CancelCommandText
    {
        get
        {
            return (string)GetValue(CancelCommandTextProperty);
        }
        set
        {
            SetValue(CancelCommandTextProperty, value);
        }
    }

    /// <summary>
    /// Starts false, so the panel stays closed until the parent sets it to true.
    /// </summary>
    public static readonly DependencyProperty ShowRemoveUserConfirmDialogProperty =
    DependencyProperty.Register("ShowRemoveUserConfirmDialog", typeof(bool),
    typeof(RemoveMemberConfirmationDialog), new PropertyMetadata(false)
    );

    public bool ShowRemoveUserConfirmDialog
    {
        get
        {
            return (bool)GetValue(ShowRemoveUserConfirmDialogProperty);
        }
        set
        {
            SetValue(ShowRemoveUserConfirmDialogProperty, value);
        }
    }

    /// <summary>
    /// Defaults to false and is not read anywhere in this code-behind, which only stores it for
    /// binding.
    /// </summary>
    public static readonly DependencyProperty IsCancelDialogProperty =
    DependencyProperty.Register("IsCancelDialog", typeof(bool),
    typeof(RemoveMemberConfirmationDialog), new PropertyMetadata(false)
    );

    public bool IsCancelDialog
    {
        get
        {
            return (bool)GetValue(IsCancelDialogProperty);
        }
        set
        {
            SetValue(IsCancelDialogProperty, value);
        }
    }

    /// <summary>
    /// Clears only the open flag; neither command runs on this path.
    /// </summary>
    private void ConfirmationDialogCloseImage_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        ShowRemoveUserConfirmDialog = false;
    }

}
