/*
 * Code-behind for a general confirmation panel whose texts, two ReactiveCommands and open flag are
 * dependency properties for a parent view to bind. It also shows or hides a second title row. The
 * constructor collapses TitleLine and MessageTitle2TextBox. After that, the shared Refresh
 * callback sets both elements to Visible or Collapsed from IsSubControlVisible whenever that
 * property or IsBorderCurvedVisible changes. Clicking the close image only clears
 * ShowUserConfirmDialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ReactiveUI;
using System.Reactive;

namespace Welletec.Cloud.UI.Common.Controls;
/// <summary>
/// Interaction logic for ConfirmationDialog.xaml
/// </summary>
public partial class ConfirmationDialog : UserControl
{
    public ConfirmationDialog()
    {
        InitializeComponent();
        // WPF runs a property-changed callback only when a value changes, never for the registered
        // default. Because IsSubControlVisible defaults to false, Refresh would not collapse the
        // second title row at startup. This line makes the initial state match that default.
        TitleLine.Visibility = MessageTitle2TextBox.Visibility = Visibility.Collapsed;
    }
    /// <summary>
    /// The value is null until bound, and only ReactiveCommand&lt;Unit, Unit&gt; values are
    /// accepted.
    /// </summary>
    public static readonly DependencyProperty OkCommandProperty =
        DependencyProperty.Register("OkCommand", typeof(ReactiveCommand<Unit, Unit>), typeof(ConfirmationDialog), new PropertyMetadata());
    public ReactiveCommand<Unit, Unit> OkCommand
    {
        get { return (ReactiveCommand<Unit, Unit>)GetValue(OkCommandProperty); }
        set { SetValue(OkCommandProperty, value); }
    }
    public static readonly DependencyProperty CancelCommandProperty =
        DependencyProperty.Register("CancelCommand", typeof(ReactiveCommand<Unit, Unit>), typeof(ConfirmationDialog), new PropertyMetadata());
    public ReactiveCommand<Unit, Unit> CancelCommand
    {
        get { return (ReactiveCommand<Unit, Unit>)GetValue(CancelCommandProperty); }
        set { SetValue(CancelCommandProperty, value); }
    }
    public static readonly DependencyProperty MessageTitleProperty =
    DependencyProperty.Register("MessageTitle", typeof(string),
    typeof(ConfirmationDialog), new PropertyMetadata(null)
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
    typeof(ConfirmationDialog), new PropertyMetadata(null)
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
    typeof(ConfirmationDialog), new PropertyMetadata(null)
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
    typeof(ConfirmationDialog), new PropertyMetadata(null)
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
    typeof(ConfirmationDialog), new PropertyMetadata(null)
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
    /// Starts false. The parent sets it to true to show the panel, and the close image sets it back
    /// to false.
    /// </summary>
    public static readonly DependencyProperty ShowUserConfirmDialogProperty =
    DependencyProperty.Register("ShowUserConfirmDialog", typeof(bool),
    typeof(ConfirmationDialog), new PropertyMetadata(false)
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
    /// <summary>
    /// Drives the second-title row through Refresh. For example, setting it to true makes TitleLine
    /// and MessageTitle2TextBox Visible, and setting it back to false collapses both.
    /// </summary>
    public static readonly DependencyProperty IsSubControlVisibleProperty =
        DependencyProperty.Register("IsSubControlVisible", typeof(bool), typeof(ConfirmationDialog), new PropertyMetadata(false, Refresh));
    public bool IsSubControlVisible
    {
        get
        {
            return (bool)GetValue(IsSubControlVisibleProperty);
        }
        set
        {
            SetValue(IsSubControlVisibleProperty, value);
        }
    }

    /// <summary>
    /// Shares the Refresh callback, which reads only IsSubControlVisible. A change here therefore
    /// re-applies the current row visibility and changes nothing else in the code-behind.
    /// </summary>
    public static readonly DependencyProperty IsBorderCurvedVisibleProperty = DependencyProperty.Register("IsBorderCurvedVisible", typeof(bool), typeof(ConfirmationDialog), new PropertyMetadata(false, Refresh));
    public bool IsBorderCurvedVisible
    {
        get
        {
            return (bool)GetValue(IsBorderCurvedVisibleProperty);
        }
        set
        {
            SetValue(IsBorderCurvedVisibleProperty, value);
        }
    }

    /// <summary>
    /// Static because dependency-property callbacks are registered once per type; d is the instance
    /// whose property changed.
    /// </summary>
    private static void Refresh(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // The pattern match skips any object that is not this dialog and gives a typed reference
        // to the named XAML parts.
        if (d is not ConfirmationDialog b) return;
        // The chained assignment gives both elements the same value. The early return stops the
        // collapse on the next line from undoing it.
        if (b.IsSubControlVisible) { b.TitleLine.Visibility = b.MessageTitle2TextBox.Visibility = Visibility.Visible; return; }
        b.TitleLine.Visibility = b.MessageTitle2TextBox.Visibility = Visibility.Collapsed;
    }
    /// <summary>
    /// Only clears the flag; CancelCommand is not executed on this path.
    /// </summary>
    private void ConfirmationDialogCloseImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        ShowUserConfirmDialog = false;
    }
}
