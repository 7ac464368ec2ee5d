/*
 * A confirmation dialog for a backtrack selection. The parent pushes in a show flag, confirmation
 * and cancel commands, and several display strings: device, date, device type, backtrack days,
 * type image and files modified. Each value is a dependency property registered without metadata,
 * so bool defaults to false and every other property to null. No logic in this code reacts to the
 * values, so any formatting must be done before they are assigned.
 */
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace Welletec.Cloud.UI.Common.Controls;

/// <summary>
/// Interaction logic for BacktrackSelectionConfirmationDialog.xaml
/// </summary>
public partial class BacktrackSelectionConfirmationDialog : UserControl
{
    public BacktrackSelectionConfirmationDialog()
    {
        InitializeComponent();
    }

    public static readonly DependencyProperty ShowUserConfirmDialogProperty =
             DependencyProperty.Register("ShowUserConfirmDialog", typeof(bool), typeof(BacktrackSelectionConfirmationDialog));

    public bool ShowUserConfirmDialog
    {
        get { return (bool)GetValue(ShowUserConfirmDialogProperty); }
        set { SetValue(ShowUserConfirmDialogProperty, value); }
    }

    /// <summary>
    /// Null until bound. This code never invokes it; execution depends on what the parent binds to
    /// this property.
    /// </summary>
    public static readonly DependencyProperty ConfirmationCommandProperty = DependencyProperty.Register("ConfirmationCommand", typeof(ReactiveCommand<Unit, Unit>), typeof(BacktrackSelectionConfirmationDialog));

    public ReactiveCommand<Unit, Unit> ConfirmationCommand
    {
        get { return (ReactiveCommand<Unit, Unit>)GetValue(ConfirmationCommandProperty); }
        set { SetValue(ConfirmationCommandProperty, value); }
    }

    public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register("CancelCommand", typeof(ReactiveCommand<Unit, Unit>), typeof(BacktrackSelectionConfirmationDialog));

    public ReactiveCommand<Unit, Unit> CancelCommand
    {
        get { return (ReactiveCommand<Unit, Unit>)GetValue(CancelCommandProperty); }
        set { SetValue(CancelCommandProperty, value); }
    }

    /// <summary>
    /// The wrapper is declared as string? because the registered default is null. Casting null to
    /// string in the getter returns null without throwing.
    /// </summary>
    public static readonly DependencyProperty SelectedDeviceProperty =
          DependencyProperty.Register("SelectedDevice", typeof(string), typeof(BacktrackSelectionConfirmationDialog));

    public string? SelectedDevice
    {
        get { return (string)GetValue(SelectedDeviceProperty); }
        set { SetValue(SelectedDeviceProperty, value); }
    }

    /// <summary>
    /// Typed as string, not a date, so the caller formats the date before passing it in.
    /// </summary>
    public static readonly DependencyProperty SelectedDateProperty =
        DependencyProperty.Register("SelectedDate", typeof(string), typeof(BacktrackSelectionConfirmationDialog));

    public string? SelectedDate
    {
        get { return (string)GetValue(SelectedDateProperty); }
        set { SetValue(SelectedDateProperty, value); }
    }
    public static readonly DependencyProperty SelectedDeviceTypeProperty =
        DependencyProperty.Register("SelectedDeviceType", typeof(string), typeof(BacktrackSelectionConfirmationDialog));

    public string? SelectedDeviceType
    {
        get { return (string)GetValue(SelectedDeviceTypeProperty); }
        set { SetValue(SelectedDeviceTypeProperty, value); }
    }

    /// <summary>
    /// Also a string, so a count such as 7 must be converted to text by the caller.
    /// </summary>
    public static readonly DependencyProperty SelectedBacktrackDaysProperty =
        DependencyProperty.Register("SelectedBacktrackDays", typeof(string), typeof(BacktrackSelectionConfirmationDialog));

    public string? SelectedBacktrackDays
    {
        get { return (string)GetValue(SelectedBacktrackDaysProperty); }
        set { SetValue(SelectedBacktrackDaysProperty, value); }
    }

    /// <summary>
    /// Holds the image as a string, not as an image object.
    /// </summary>
    public static readonly DependencyProperty SelectedDeviceTypeImageProperty =
        DependencyProperty.Register("SelectedDeviceTypeImage", typeof(string), typeof(BacktrackSelectionConfirmationDialog));

    public string? SelectedDeviceTypeImage
    {
        get { return (string)GetValue(SelectedDeviceTypeImageProperty); }
        set { SetValue(SelectedDeviceTypeImageProperty, value); }
    }

    /// <summary>
    /// Registered like the others, so it reads as null until the parent supplies text.
    /// </summary>
    public static readonly DependencyProperty FilesModifiedProperty =
        DependencyProperty.Register("FilesModified", typeof(string), typeof(BacktrackSelectionConfirmationDialog));

    public string? FilesModified
    {
        get { return (string)GetValue(FilesModifiedProperty); }
        set { SetValue(FilesModifiedProperty, value); }
    }

}
