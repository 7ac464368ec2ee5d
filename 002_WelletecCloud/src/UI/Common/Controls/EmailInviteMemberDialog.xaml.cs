/*
 * Code-behind for an invite-by-email form that validates a display name and an email address as
 * they are edited and reports the results through INotifyDataErrorInfo. A change to the name, the
 * email or either of their touched flags runs Refresh, which calls SetTheEmailInvitePropValues.
 * That method adds or clears messages in a per-property error dictionary, then recomputes
 * IsErrorsOnNickNameOrEmail from it. Bindings read the messages back through GetErrors after
 * ErrorsChanged fires. A field is checked only once its touched flag is true, so an untouched form
 * shows no errors.
 */
using ReactiveUI;
using Welletec.CrossCutting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Common.Controls;
/// <summary>
/// Interaction logic for EmailInviteMemberDialog.xaml
/// </summary>
public partial class EmailInviteMemberDialog : UserControl, INotifyDataErrorInfo
{
    /// <summary>
    /// Maps a property name to its messages. A key exists only while that property has at least one
    /// message, because AddError always adds one when it creates a list and ClearErrors removes the
    /// key instead of emptying the list.
    /// </summary>
    private readonly Dictionary<string, List<string>> _errorsByPropertyName = new();
    public EmailInviteMemberDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Aggregate flag for the view, rewritten on every validation pass. It is true while the error
    /// dictionary holds entries for either field.
    /// </summary>
    public static readonly DependencyProperty IsErrorsOnNickNameOrEmailProperty = DependencyProperty.Register("IsErrorsOnNickNameOrEmail", typeof(bool), typeof(EmailInviteMemberDialog));
    public bool IsErrorsOnNickNameOrEmail
    {
        get { return (bool)GetValue(IsErrorsOnNickNameOrEmailProperty); }
        set { SetValue(IsErrorsOnNickNameOrEmailProperty, value); }
    }

    public static readonly DependencyProperty ShowEmailInviteMemberDialogProperty =
        DependencyProperty.Register("ShowEmailInviteMemberDialog", typeof(bool), typeof(EmailInviteMemberDialog));

    public bool ShowEmailInviteMemberDialog
    {
        get
        {
            return (bool)GetValue(ShowEmailInviteMemberDialogProperty);
        }
        set
        {
            SetValue(ShowEmailInviteMemberDialogProperty, value);
        }
    }

    public static readonly DependencyProperty SendCommandProperty =
    DependencyProperty.Register("SendCommand", typeof(ReactiveCommand<Unit, Unit>), typeof(EmailInviteMemberDialog), new PropertyMetadata());

    public ReactiveCommand<Unit, Unit> SendCommand
    {
        get { return (ReactiveCommand<Unit, Unit>)GetValue(SendCommandProperty); }
        set { SetValue(SendCommandProperty, value); }
    }


    public static readonly DependencyProperty CancelCommandProperty =
       DependencyProperty.Register("CancelCommand", typeof(ReactiveCommand<Unit, Unit>), typeof(EmailInviteMemberDialog), new PropertyMetadata());

    public ReactiveCommand<Unit, Unit> CancelCommand
    {
        get { return (ReactiveCommand<Unit, Unit>)GetValue(CancelCommandProperty); }
        set { SetValue(CancelCommandProperty, value); }
    }

    /// <summary>
    /// Defaults to an empty string, not null. Every change runs Refresh, so the name is revalidated
    /// as it is typed.
    /// </summary>
    public static readonly DependencyProperty DisplayUserNameProperty =
      DependencyProperty.Register("DisplayUserName", typeof(string), typeof(EmailInviteMemberDialog), new PropertyMetadata(string.Empty, Refresh));

    public string DisplayUserName
    {
        get { return (string)GetValue(DisplayUserNameProperty); }
        set { SetValue(DisplayUserNameProperty, value); }
    }

    /// <summary>
    /// Until this flag is true, an empty name is not reported.
    /// </summary>
    public static readonly DependencyProperty IsLostFocusOrKeyUpOnNickNameProperty = DependencyProperty.Register("IsLostFocusOrKeyUpOnNickName", typeof(bool), typeof(EmailInviteMemberDialog), new PropertyMetadata(false, Refresh));
    public bool IsLostFocusOrKeyUpOnNickName
    {
        get
        {
            return (bool)GetValue(IsLostFocusOrKeyUpOnNickNameProperty);
        }
        set
        {
            SetValue(IsLostFocusOrKeyUpOnNickNameProperty, value);
        }
    }

    /// <summary>
    /// Stored only for binding; nothing in this code-behind runs it.
    /// </summary>
    public static readonly DependencyProperty ValidateDisplayNameCommandProperty =
        DependencyProperty.Register("ValidateDisplayNameCommand", typeof(ReactiveCommand<Unit, Unit>), typeof(EmailInviteMemberDialog), new PropertyMetadata());
    public ReactiveCommand<Unit, Unit> ValidateDisplayNameCommand
    {
        get { return (ReactiveCommand<Unit, Unit>)GetValue(ValidateDisplayNameCommandProperty); }
        set { SetValue(ValidateDisplayNameCommandProperty, value); }
    }

    /// <summary>
    /// Same empty default and Refresh hookup as DisplayUserName, applied to the email field.
    /// </summary>
    public static readonly DependencyProperty DisplayUserEmailProperty =
     DependencyProperty.Register("DisplayUserEmail", typeof(string), typeof(EmailInviteMemberDialog), new PropertyMetadata(string.Empty, Refresh));

    public string DisplayUserEmail
    {
        get { return (string)GetValue(DisplayUserEmailProperty); }
        set { SetValue(DisplayUserEmailProperty, value); }
    }

    public static readonly DependencyProperty IsLostFocusOrKeyUpOnEmailProperty = DependencyProperty.Register("IsLostFocusOrKeyUpOnEmail", typeof(bool), typeof(EmailInviteMemberDialog), new PropertyMetadata(false, Refresh));
    public bool IsLostFocusOrKeyUpOnEmail
    {
        get
        {
            return (bool)GetValue(IsLostFocusOrKeyUpOnEmailProperty);
        }
        set
        {
            SetValue(IsLostFocusOrKeyUpOnEmailProperty, value);
        }
    }

    public static readonly DependencyProperty ValidateDisplayEmailCommandProperty =
        DependencyProperty.Register("ValidateDisplayEmailCommand", typeof(ReactiveCommand<Unit, Unit>), typeof(EmailInviteMemberDialog), new PropertyMetadata());
    public ReactiveCommand<Unit, Unit> ValidateDisplayEmailCommand
    {
        get { return (ReactiveCommand<Unit, Unit>)GetValue(ValidateDisplayEmailCommandProperty); }
        set { SetValue(ValidateDisplayEmailCommandProperty, value); }
    }

    /// <summary>
    /// e.Property.Name is the string passed to Register, which matches nameof for each CLR wrapper,
    /// so the switch finds the right case. Renaming a registration string without renaming its
    /// wrapper would send that property to the default case, which clears both fields' errors.
    /// </summary>
    private static void Refresh(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var emailInviteMemberDialog = d as EmailInviteMemberDialog;
        emailInviteMemberDialog?.SetTheEmailInvitePropValues(e.Property.Name);
    }
    private void SetTheEmailInvitePropValues(string propertyName)
    {
        // Reset first so the flag reflects only the errors still present after this pass. Each
        // branch then ends with CheckIfAnyErrorsOnNickNameOrEmail, which sets it back to true if
        // any errors remain.
        IsErrorsOnNickNameOrEmail = false;
        switch (propertyName)
        {
            case nameof(IsLostFocusOrKeyUpOnNickName):
            case nameof(DisplayUserName):
                // Example: the user leaves an empty name box, the touched flag turns true, this
                // test passes and the name message is stored. Typing "A" afterwards reaches
                // ClearErrors and drops that message.
                if (IsLostFocusOrKeyUpOnNickName && string.IsNullOrEmpty(DisplayUserName))
                {
                    AddError(nameof(DisplayUserName), Localization.Strings.SettingsUserMgmtInviteUserEmailDisplayNameValidationMsg);
                    CheckIfAnyErrorsOnNickNameOrEmail();
                    return;
                }
                ClearErrors(nameof(DisplayUserName));
                CheckIfAnyErrorsOnNickNameOrEmail();
                break;

            case nameof(IsLostFocusOrKeyUpOnEmail):
            case nameof(DisplayUserEmail):
                // When the email field is untouched, both checks are skipped and any stored email
                // error is cleared.
                if (IsLostFocusOrKeyUpOnEmail)
                {
                    if (string.IsNullOrEmpty(DisplayUserEmail))
                    {
                        AddError(nameof(DisplayUserEmail), Localization.Strings.SettingsUserMgmtEmailValidationMsg);
                        CheckIfAnyErrorsOnNickNameOrEmail();
                        return;
                    }

                    // ValidateEmail is an extension from Welletec.CrossCutting. An empty address
                    // and one that fails this check produce the same message.
                    if (!string.IsNullOrEmpty(DisplayUserEmail) && !DisplayUserEmail.ValidateEmail())
                    {
                        AddError(nameof(DisplayUserEmail), Localization.Strings.SettingsUserMgmtEmailValidationMsg);
                        CheckIfAnyErrorsOnNickNameOrEmail();
                        return;
                    }
                }
                ClearErrors(nameof(DisplayUserEmail));
                CheckIfAnyErrorsOnNickNameOrEmail();

                break;
            // None of the four properties registered with Refresh lands here. Any other name
            // clears both fields' errors.
            default:
                ClearErrors(nameof(DisplayUserName));
                ClearErrors(nameof(DisplayUserEmail));
                CheckIfAnyErrorsOnNickNameOrEmail();
                break;
        }
    }
    /// <summary>
    /// Reads the whole dictionary, so an email change still leaves the flag true while a name error
    /// is stored. Example: a name error is present and a valid email is typed; the email errors are
    /// cleared, Count is 1, and the flag becomes true.
    /// </summary>
    private void CheckIfAnyErrorsOnNickNameOrEmail()
    {
        if (_errorsByPropertyName.Count > 0)
            IsErrorsOnNickNameOrEmail = true;
    }

    public bool HasErrors => _errorsByPropertyName.Count > 0;

    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

    /// <summary>
    /// Returns the stored list itself. It returns null for a null or empty name or for a property
    /// with no errors, so entity-level errors are never reported.
    /// </summary>
    public IEnumerable GetErrors(string? propertyName)
    {
        if (string.IsNullOrEmpty(propertyName)) { return null; }
        if (_errorsByPropertyName.TryGetValue(propertyName, out var error)) { return error; }
        return null;
    }

    /// <summary>
    /// A null propertyName is read by WPF as a change to entity-level errors, but every call here
    /// passes a name.
    /// </summary>
    protected virtual void OnErrorsChanged(string? propertyName = null)
    {
        ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
    }


    // Add Section
    private void AddError(string propertyName, string error)
    {
        // Creates the list on first use. Duplicate messages are ignored, and ErrorsChanged fires
        // only when a message is actually added, so repeated edits on an empty field raise no
        // further events.
        if (!_errorsByPropertyName.ContainsKey(propertyName)) _errorsByPropertyName[propertyName] = [];
        if (!_errorsByPropertyName[propertyName].Contains(error))
        {
            _errorsByPropertyName[propertyName].Add(error);
            OnErrorsChanged(propertyName);
        }
    }

    // Clear Section
    private void ClearErrors(string propertyName)
    {
        // Raises ErrorsChanged only if the property had errors, so clearing an already clean field
        // raises nothing.
        if (_errorsByPropertyName.ContainsKey(propertyName))
        {
            _errorsByPropertyName.Remove(propertyName);
            OnErrorsChanged(propertyName);
        }
    }
}
