/*
 * Code-behind for a cancel-plan confirmation panel that exposes its texts, its two
 * ReactiveCommands and its open flag as dependency properties so a parent view can bind them.
 * Beyond those registrations, the only logic here is a close-image handler. The parent owns the
 * commands and reacts to ShowUserConfirmDialog. Clicking the close image only sets
 * ShowUserConfirmDialog to false, so hiding the panel relies on whatever is bound to that
 * property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;
using System.Reactive;
namespace Welletec.Cloud.UI.Common.Controls;
/// <summary>
/// Interaction logic for CancelPlanConfirmationDialog.xaml
/// </summary>
public partial class CancelPlanConfirmationDialog : UserControl
{
    public CancelPlanConfirmationDialog()
    {
        // InitializeComponent builds the XAML tree and hooks up named handlers such as the
        // close-image handler below, which cannot fire without it.
        InitializeComponent();
    }

    /// <summary>
    /// Registered with empty metadata, so the value is null until a parent binds a command. WPF
    /// rejects any value that is not a ReactiveCommand&lt;Unit, Unit&gt;.
    /// </summary>
    public static readonly DependencyProperty OkCommandProperty =
            DependencyProperty.Register("OkCommand", typeof(ReactiveCommand<Unit, Unit>), typeof(CancelPlanConfirmationDialog), new PropertyMetadata());

    public ReactiveCommand<Unit, Unit> OkCommand
    {
        get { return (ReactiveCommand<Unit, Unit>)GetValue(OkCommandProperty); }
        set { SetValue(OkCommandProperty, value); }
    }

    public static readonly DependencyProperty CancelCommandProperty =
        DependencyProperty.Register("CancelCommand", typeof(ReactiveCommand<Unit, Unit>), typeof(CancelPlanConfirmationDialog), new PropertyMetadata());

    public ReactiveCommand<Unit, Unit> CancelCommand
    {
        get { return (ReactiveCommand<Unit, Unit>)GetValue(CancelCommandProperty); }
        set { SetValue(CancelCommandProperty, value); }
    }

    /// <summary>
    /// The title, second title, description and both button texts all default to null, so a text
    /// the parent leaves unbound stays null.
    /// </summary>
    public static readonly DependencyProperty MessageTitleProperty =
    DependencyProperty.Register("MessageTitle", typeof(string),
    typeof(CancelPlanConfirmationDialog), new PropertyMetadata(null)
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

    public static readonly DependencyProperty MessageTitle2Property =
    DependencyProperty.Register("MessageTitle2", typeof(string),
    typeof(CancelPlanConfirmationDialog), new PropertyMetadata(null)
    );

    public string MessageTitle2
    {
        get
        {
            return (string)GetValue(MessageTitle2Property);
        }
        set
        {
            SetValue(MessageTitle2Property, value);
        }
    }

    public static readonly DependencyProperty MessageDescriptionProperty =
    DependencyProperty.Register("MessageDescription", typeof(string),
    typeof(CancelPlanConfirmationDialog), new PropertyMetadata(null)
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

    public static readonly DependencyProperty MessageDescription2Property =
    DependencyProperty.Register("MessageDescription2", typeof(string),
    typeof(CancelPlanConfirmationDialog), new PropertyMetadata(null)
    );

    public string MessageDescription2
    {
        get
        {
            return (string)GetValue(MessageDescription2Property);
        }
        set
        {
            SetValue(MessageDescription2Property, value);
        }
    }

    public static readonly DependencyProperty OkCommandTextProperty =
    DependencyProperty.Register("OkCommandText", typeof(string),
    typeof(CancelPlanConfirmationDialog), new PropertyMetadata(null)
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
    typeof(CancelPlanConfirmationDialog), new PropertyMetadata(null)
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
    /// Defaults to false, so the panel starts closed until the parent sets or binds it to true.
    /// </summary>
    public static readonly DependencyProperty ShowUserConfirmDialogProperty =
    DependencyProperty.Register("ShowUserConfirmDialog", typeof(bool),
    typeof(CancelPlanConfirmationDialog), new PropertyMetadata(false)
    );

    public bool ShowUserConfirmDialog
    {
        get
        {
            return (bool)GetValue(ShowUserConfirmDialogProperty);
        }
        set
        {
            SetValue(ShowUserConfirmDialogProperty, value);
        }
    }

    public static readonly DependencyProperty IsSubControlVisibleProperty =
        DependencyProperty.Register("IsSubControlVisible", typeof(bool), typeof(CancelPlanConfirmationDialog), new PropertyMetadata(false, Refresh));

    private static void Refresh(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
    }
    /// <summary>
    /// Closing through the image only sets the flag to false. CancelCommand is not executed, so any
    /// cancel logic in the parent's command does not run on this path.
    /// </summary>
    private void ConfirmationDialogCloseImage_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        ShowUserConfirmDialog = false;
    }

}
