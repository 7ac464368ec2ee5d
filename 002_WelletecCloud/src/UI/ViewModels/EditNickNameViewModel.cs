/*
 * Backs the nickname edit page in settings. The constructor watches the shared context's selected
 * settings template. Each switch to EditNickName loads the current nickname as a baseline,
 * disables Save and clears errors. Text changes run NicknameTextChanged, which compares the text
 * with that baseline, validates it, sets the Save and Back buttons and publishes messages through
 * INotifyDataErrorInfo. Back either leaves the page or raises a confirm prompt. From the prompt,
 * Cancel restores the baseline, Don't Save leaves the page, and Save sends the new nickname to the
 * invite service and reports busy and success flags on the app context.
 */
namespace Welletec.Cloud.UI.ViewModels
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Threading;
    using Welletec.Cloud.Abstractions;
    using Welletec.Cloud.Abstractions.UserManagement;
    using Welletec.Cloud.UI.Localization;
    using Welletec.Cloud.UI.Models;
    using Serilog;
    using ReactiveUI;
    using Splat;

    public class EditNickNameViewModel : ReactiveViewModel, INotifyDataErrorInfo
    {
        private readonly IInviteService _inviteService;
        private readonly AppDataContext _context;
        private readonly CancellationToken _cancellationToken;
        private readonly IWindowViewManager _windowsManager;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        /// <summary>
        /// Nickname as loaded on entry to the page. It is the baseline for change detection, for
        /// Cancel and for closing the prompt.
        /// </summary>
        private string _displayMemberNicknameOldValue;
        private bool _showConfirmDialog;
        private string _displayMemberNickname;
        private bool _isSaveButtonEnabled;
        private bool _isBackToSettingsEnabled;
        private bool _hasErrors;

        /// <summary>
        /// Error messages per property name. A key exists only while its list holds at least one
        /// message, because AddError adds a message right after creating the list and ClearErrors
        /// removes the whole key.
        /// </summary>
        private readonly
        Dictionary<string, List<string>> _errorsByPropertyName = new Dictionary<string, List<string>>();

        public string DisplayMemberNickname
        {
            get => _displayMemberNickname;
            set => this.RaiseAndSetIfChanged(ref _displayMemberNickname, value);
        }

        public bool IsSaveButtonEnabled
        {
            get => _isSaveButtonEnabled;
            set => this.RaiseAndSetIfChanged(ref _isSaveButtonEnabled, value);
        }

        public bool IsBackToSettingsEnabled
        {
            get => _isBackToSettingsEnabled;
            set => this.RaiseAndSetIfChanged(ref _isBackToSettingsEnabled, value);
        }

        /// <summary>
        /// Closing the prompt (assigning false) first restores the nickname to the value loaded on
        /// entry, discarding the unsaved edit; opening it keeps the edit for Save.
        /// </summary>
        public bool ShowConfirmDialog
        {
            get => _showConfirmDialog;
            set
            {
                if (!value)
                {
                    this.DisplayMemberNickname = this._displayMemberNicknameOldValue;
                }
                this.RaiseAndSetIfChanged(ref _showConfirmDialog, value);
            }
        }

        public ReactiveCommand<Unit, Unit> NicknameTextChangedCommand { get; }
        public ReactiveCommand<Unit, Unit> SaveCommand { get; }
        public ReactiveCommand<Unit, Unit> BackToSettingsCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }
        public ReactiveCommand<Unit, Unit> DontSaveCommand { get; }

        public EditNickNameViewModel(SyncDataContext context, IInviteService inviteService, IWindowViewManager windowViewManager)
        {
            _inviteService = inviteService;
            _context = context.AppDataContext;
            _cancellationToken = context.AppCancellationToken;
            _windowsManager = windowViewManager;

            _errorsByPropertyName = new Dictionary<string, List<string>>();

            NicknameTextChangedCommand = ReactiveCommand.Create(NicknameTextChanged);
            SaveCommand = ReactiveCommand.Create(SaveCommandMethod);
            BackToSettingsCommand = ReactiveCommand.Create(BackToSettingsCommandMethod);
            DontSaveCommand = ReactiveCommand.Create(DontSaveCommandMethod);
            CancelCommand = ReactiveCommand.Create(CancelCommandMethod);

            // WhenAnyValue emits the current template when subscribed and on every later change.
            // DistinctUntilChanged drops repeats, so the form reloads only after the template has
            // moved to another value in between.
            this.WhenAnyValue(x => x._context.SettingsSelectedTemplate)
                .DistinctUntilChanged()
                .Subscribe(SetDisplayNickName)
                .DisposeWith(_subscriptions);
        }

        /// <summary>
        /// Only the EditNickName template resets the form: the old value is captured, Save is
        /// disabled and leftover errors are cleared.
        /// </summary>
        private void SetDisplayNickName(SettingsTemplateEnum template)
        {
            if (template == SettingsTemplateEnum.EditNickName)
            {
                this._displayMemberNicknameOldValue = this.DisplayMemberNickname =
                    _context.ClientStatus.UserInfo.NickName;
                IsSaveButtonEnabled = false;
                IsBackToSettingsEnabled = true;
                ShowConfirmDialog = false;
                ClearErrors(nameof(DisplayMemberNickname));
            }
        }

        /// <summary>
        /// Closes the prompt and stays on the page, with the baseline text restored and Save
        /// disabled.
        /// </summary>
        private void CancelCommandMethod()
        {
            IsSaveButtonEnabled = false;
            ShowConfirmDialog = false;
            this.DisplayMemberNickname = this._displayMemberNicknameOldValue;
        }

        private void DontSaveCommandMethod()
        {
            // Leaves the page without restoring the text; the next switch to EditNickName reloads
            // the baseline anyway.
            _context.SettingsSelectedTemplate = SettingsTemplateEnum.None;
        }

        public void BackToSettingsCommandMethod()
        {
            // There is nothing to confirm when the text matches the baseline or is empty, so the
            // page is left at once and an empty edit is dropped. Example: with baseline "Sam" and
            // text "Samuel", the prompt is raised instead.
            if ((_displayMemberNicknameOldValue == this.DisplayMemberNickname) ||
                String.IsNullOrEmpty(this.DisplayMemberNickname))
            {
                _context.SettingsSelectedTemplate = SettingsTemplateEnum.None;
                return;
            }

            ShowConfirmDialog = true;
        }

        private async void SaveCommandMethod()
        {
            bool nickNameUpdated = false;
            // Null marks the outcome as unknown while the call runs.
            _context.IsEditNickNameSuccess = null;
            try
            {
                this._context.IsEditNickNameBusy = true;
                // The page is left before the await, so the busy flag is shown instead of the form
                // during the update.
                _context.SettingsSelectedTemplate = SettingsTemplateEnum.None;
                // The owner's account type and user id come from UsersInfo, while the copy updated
                // on success is UserInfo.
                nickNameUpdated = await _inviteService.UpdateOwnerNickNameAsync(
                    this._context.ClientStatus.UsersInfo.Owner.AccountType,
                    this._context.ClientStatus.UsersInfo.Owner.UserId, 
                    DisplayMemberNickname, _cancellationToken);
                if (nickNameUpdated)
                {
                    // The local nickname changes only when the service reports success, so the
                    // next entry to the page loads the saved value.
                    _context.ClientStatus.UserInfo.NickName = DisplayMemberNickname;
                }
            }
            catch (Exception e)
            {
                this.Log().Info("Nick name edit exception : " + e);
                _context.IsEditNickNameSuccess = false;
            }
            finally
            {
                this._context.IsEditNickNameBusy = false;
                // This runs last, so the success flag ends up as the service result. It is false
                // when the call threw, because nickNameUpdated is still false then.
                this._context.IsEditNickNameSuccess = nickNameUpdated;
            }
        }

        private void NicknameTextChanged()
        {
            // Only an edited value is validated. Returning to the baseline just disables Save and
            // re-enables Back, and leaves any recorded error in place.
            if (this.DisplayMemberNickname != this._displayMemberNicknameOldValue)
            {
                ValidateNickname();
            }
            else
            {
                IsSaveButtonEnabled = false;
                IsBackToSettingsEnabled = true;
            }
        }

        /// <summary>
        /// Null or empty text is the only rejected input: it records the localized validation
        /// message and disables both Save and Back. Any other text clears the message and enables
        /// both. Returns whether Save is now enabled.
        /// </summary>
        private bool ValidateNickname()
        {
            if (IsValidNickname(this.DisplayMemberNickname))
            {
                ClearErrors("DisplayMemberNickname");
                IsSaveButtonEnabled = true;
                IsBackToSettingsEnabled = true;
                HasErrors = false;
            }
            else
            {
                AddError("DisplayMemberNickname", Strings.CaptureNicknameValidationText);
                IsSaveButtonEnabled = false;
                IsBackToSettingsEnabled = false;
                HasErrors = true;
            }

            return IsSaveButtonEnabled;
        }


        private bool IsValidNickname(string displayMemberNickname)
        {
            if (String.IsNullOrEmpty(this.DisplayMemberNickname)) return false;

            return true;
        }

        /// <summary>
        /// Reads true while any property has a recorded message. Assigning only raises the change
        /// notification for bindings; the getter does not read the stored field.
        /// </summary>
        public bool HasErrors
        {
            get => _errorsByPropertyName.Any();
            set => this.RaiseAndSetIfChanged(ref _hasErrors, value);
        }

        public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

        /// <summary>
        /// An unknown property name gives null rather than an empty sequence.
        /// </summary>
        public IEnumerable GetErrors(string? propertyName)
        {
            if (!_errorsByPropertyName.ContainsKey(propertyName))
            {
                return null;
            }

            return _errorsByPropertyName[propertyName];
        }

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        private void OnErrorsChanged(string? propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A message already listed for the property is not added twice, and ErrorsChanged fires
        /// only when the list grows.
        /// </summary>
        private void AddError(string propertyName, string error)
        {
            if (!_errorsByPropertyName.ContainsKey(propertyName))
            {
                _errorsByPropertyName[propertyName] = [];
            }

            if (!_errorsByPropertyName[propertyName].Contains(error))
            {
                _errorsByPropertyName[propertyName].Add(error);
                OnErrorsChanged(propertyName);
            }
        }

        /// <summary>
        /// Fires ErrorsChanged only when the property had errors to remove.
        /// </summary>
        private void ClearErrors(string propertyName)
        {
            if (_errorsByPropertyName.ContainsKey(propertyName))
            {
                _errorsByPropertyName.Remove(propertyName);
                OnErrorsChanged(propertyName);
            }
        }
    }
}
