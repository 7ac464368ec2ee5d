/*
 * Lets the user edit the contact email held in the client's user info and submits it through the
 * capture email service. Each time the settings template switches to EditEmail, the current
 * address is saved as a snapshot and the form is reset. Text changes, the back action and the
 * update call all compare the field against that snapshot and switch the button flags. Validation
 * messages live in a per-property dictionary, exposed through INotifyDataErrorInfo, and
 * ErrorsChanged is raised when they change. The update result is passed to FeedbackProvider and,
 * except for a duplicate address, the view returns to the Feedback template.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Nab;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Welletec.CrossCutting;
using Splat;

namespace Welletec.Cloud.UI.ViewModels
{
    public class EditEmailViewModel : ReactiveViewModel, INotifyDataErrorInfo
    {
        private readonly ICaptureEmailService _iCaptureEmailService;
        private readonly AppDataContext _context;
        private readonly FeedbackProvider _feedbackProvider;
        private readonly CancellationToken _cancellationToken;
        private readonly IWindowViewManager _windowsManager;

        /// <summary>
        /// Holds the contact email as it was when EditEmail was entered; edits are compared with
        /// it, and cancel restores it.
        /// </summary>
        private string _displayEmailOldValue;
        private bool _showConfirmDialog;
        private string _displayMemberEamil;
        private bool _isUpdateButtonEnabled;
        private bool _isBackToSettingsEnabled;
        private readonly CompositeDisposable _subscriptions = new();
        /// <summary>
        /// Maps property names to their current messages; because AddError clears the whole map
        /// first, it holds at most one entry with one message.
        /// </summary>
        private readonly Dictionary<string, List<string>> _errorsByPropertyName = new();
        private bool _isEditEmailBusy;
        private bool _hasErrors;


        public string DisplayMemberEmail
        {
            get => _displayMemberEamil;
            set => this.RaiseAndSetIfChanged(ref _displayMemberEamil, value);
        }

        public bool IsUpdateButtonEnabled
        {
            get => _isUpdateButtonEnabled;
            set => this.RaiseAndSetIfChanged(ref _isUpdateButtonEnabled, value);
        }

        public bool IsBackToFeedbackEnabled
        {
            get => _isBackToSettingsEnabled;
            set => this.RaiseAndSetIfChanged(ref _isBackToSettingsEnabled, value);
        }

        /// <summary>
        /// Every assignment, true or false, first puts DisplayMemberEmail back to the snapshot, so
        /// opening or closing the dialog drops the typed text.
        /// </summary>
        public bool ShowConfirmDialog
        {
            get => _showConfirmDialog;
            set
            {
                DisplayMemberEmail = _displayEmailOldValue;

                this.RaiseAndSetIfChanged(ref _showConfirmDialog, value);
            }
        }

        public bool IsEditEmailBusy
        {
            get => _isEditEmailBusy;
            set => this.RaiseAndSetIfChanged(ref _isEditEmailBusy, value);
        }



        public ReactiveCommand<Unit, Unit> EmailTextChangedCommand { get; }

        public ReactiveCommand<Unit, Unit> UpdateCommand { get; }

        public ReactiveCommand<Unit, Unit> BackToFeedbackCommand { get; }

        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        public ReactiveCommand<Unit, Unit> DontSaveCommand { get; }


        public EditEmailViewModel(SyncDataContext context, ICaptureEmailService iCaptureEmailService, IWindowViewManager windowViewManager, FeedbackProvider feedbackProvider)
        {
            _iCaptureEmailService = iCaptureEmailService;
            _context = context.AppDataContext;
            _feedbackProvider = feedbackProvider;
            _cancellationToken = context.AppCancellationToken;
            _windowsManager = windowViewManager;
            _errorsByPropertyName = new Dictionary<string, List<string>>();
            IsEditEmailBusy = false;
            EmailTextChangedCommand = ReactiveCommand.Create(EmailTextChanged);
            UpdateCommand = ReactiveCommand.Create(UpdateCommandMethod);
            BackToFeedbackCommand = ReactiveCommand.Create(BackToFeedbackCommandMethod);
            DontSaveCommand = ReactiveCommand.Create(DontSaveCommandMethod);
            CancelCommand = ReactiveCommand.Create(CancelCommandMethod);

            // Runs on each change of the selected settings template; DistinctUntilChanged stops a
            // repeated value from resetting the form again.
            this.WhenAnyValue(x => x._context.SettingsSelectedTemplate).DistinctUntilChanged()
                .Subscribe(SetDisplayEmail)
                .DisposeWith(_subscriptions!);
        }

        /// <summary>
        /// Acts only on EditEmail; any other template leaves the fields as they are.
        /// </summary>
        private void SetDisplayEmail(SettingsTemplateEnum template)
        {
            if (template == SettingsTemplateEnum.EditEmail)
            {
                IsEditEmailBusy = false;
                // The snapshot is set before ShowConfirmDialog below, because that setter restores
                // DisplayMemberEmail from the snapshot and would otherwise bring back the previous
                // one.
                _displayEmailOldValue = DisplayMemberEmail = _context.ClientStatus.UserInfo.ContactEmail;
                IsUpdateButtonEnabled = false;
                IsBackToFeedbackEnabled = true;
                ShowConfirmDialog = false;
                ClearErrors(nameof(DisplayMemberEmail));
            }
        }

        /// <summary>
        /// Restores the snapshot and closes the dialog, but keeps the user on the edit page.
        /// </summary>
        private void CancelCommandMethod()
        {
            IsUpdateButtonEnabled = false;
            ShowConfirmDialog = false;
            DisplayMemberEmail = _displayEmailOldValue;
        }

        /// <summary>
        /// Leaves for Feedback without writing ContactEmail, which only UpdateCommandMethod sets,
        /// so the typed address is discarded.
        /// </summary>
        private void DontSaveCommandMethod()
        {
            _context.SettingsSelectedTemplate = SettingsTemplateEnum.Feedback;
        }

        public void BackToFeedbackCommandMethod()
        {
            // Unchanged text or a current validation error goes straight back; a changed, valid
            // address first asks for confirmation.
            if ((_displayEmailOldValue == DisplayMemberEmail) || HasErrors)
            {
                _context.SettingsSelectedTemplate = SettingsTemplateEnum.Feedback;
            }
            else
            {
                ShowConfirmDialog = true;
            }
        }

        private async void UpdateCommandMethod()
        {
            _feedbackProvider.IsEditEmailSuccess = null;
            IsEditEmailBusy = true;
            var isEmailUpdated = false;
            // Starts as Success, so if the call throws, result stays Success and the finally block
            // still navigates to Feedback, reporting isEmailUpdated as false.
            APIConstants.ApiResult result = APIConstants.ApiResult.Success;

            try
            {
                result = await _iCaptureEmailService.ValidateEmailAsync(DisplayMemberEmail, _cancellationToken);

                // Only on Success is the new address copied into the user info and the update
                // counted as done.
                if (result == APIConstants.ApiResult.Success)
                {
                    _context.ClientStatus.UserInfo.ContactEmail = DisplayMemberEmail;
                    isEmailUpdated = true;
                }
                else if (result == APIConstants.ApiResult.EmailExists)
                {
                    // A duplicate address keeps the user on the page, with the error shown and
                    // both buttons disabled until the text changes again.
                    AddError(nameof(DisplayMemberEmail), Strings.DuplicateEmailAddress);
                    IsUpdateButtonEnabled = IsBackToFeedbackEnabled = false;
                    HasErrors = true;

                }
                else
                {
                    // Other results set an error message, but the finally block still leaves for
                    // Feedback and reports failure.
                    AddError(nameof(DisplayMemberEmail), Strings.GenericErrorMessage);
                }
            }
            catch (Exception ex)
            {
                this.Log().Info($"Email edit exception : {ex.ToString()}");
            }
            finally
            {
                IsEditEmailBusy = false;
                // Outcomes: Success goes to Feedback with IsEditEmailSuccess true; EmailExists
                // stays here and leaves IsEditEmailSuccess at the null set on entry; any other
                // result or an exception goes to Feedback with false.
                if(result != APIConstants.ApiResult.EmailExists)
                {
                    _context.SettingsSelectedTemplate = SettingsTemplateEnum.Feedback;
                    _feedbackProvider.IsEditEmailSuccess = isEmailUpdated;
                }
            }
        }

        /// <summary>
        /// Runs on each text change: it clears errors, then compares the field with the snapshot
        /// and, if they differ, checks the text with RegexHelper.ValidateEmail.
        /// </summary>
        private void EmailTextChanged()
        {
            ClearErrors(nameof(DisplayMemberEmail));
            HasErrors = false;
            if (DisplayMemberEmail != _displayEmailOldValue) 
            {
                if (RegexHelper.ValidateEmail(DisplayMemberEmail))
                {
                    IsUpdateButtonEnabled = IsBackToFeedbackEnabled = true;
                }
                else
                {
                    AddError(nameof(DisplayMemberEmail), Strings.CaptureEmailMemberEmailValidationText);
                    IsUpdateButtonEnabled = IsBackToFeedbackEnabled = false;
                    HasErrors = true;
                }
            }
            else
            {
                // Text equal to the snapshot has nothing to save, so Update is disabled while
                // going back stays allowed.
                IsUpdateButtonEnabled = false;
                IsBackToFeedbackEnabled = true;
            }
        }

        #region INotifyDataErrorInfo Implementation

        public bool HasErrors
        {
            get => _errorsByPropertyName.Any();
            set => this.RaiseAndSetIfChanged(ref _hasErrors, value);
        }

        /// <summary>
        /// Occurs when the validation errors have changed for a property or for the entire entity.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Gets the validation errors for a specified property or for the entire entity.
        /// </summary>
        /// <param name="propertyName">The name of the property to retrieve validation errors for; or null or <see cref="F:System.String.Empty"/>, to retrieve entity-level errors.</param>
        /// <returns>The validation errors for the property or entity.</returns>
        public IEnumerable GetErrors(string propertyName)
        {
            // Returns null rather than an empty list for a property with no errors.
            if (!_errorsByPropertyName.ContainsKey(propertyName))
              return null;

            return _errorsByPropertyName[propertyName];
        }

        /// <summary>
        /// Called when errors changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void OnErrorsChanged(string propertyName)
        {
            var handler = ErrorsChanged;
            if (handler != null)
            {
                handler(this, new DataErrorsChangedEventArgs(propertyName));
            }
        }

        private void AddError(string propertyName, string error)
        {
            // Clearing first means a new message replaces any earlier one, while ErrorsChanged is
            // raised only for the property being set.
            _errorsByPropertyName.Clear();
            if (!_errorsByPropertyName.ContainsKey(propertyName))
            {
                _errorsByPropertyName[propertyName] = new List<string>();
            }

            if (!_errorsByPropertyName[propertyName].Contains(error))
            {
                _errorsByPropertyName[propertyName].Add(error);
                OnErrorsChanged(propertyName);
            }
        }

        private void ClearErrors(string propertyName)
        {
            // ErrorsChanged is raised only when an entry was actually removed.
            if (_errorsByPropertyName.ContainsKey(propertyName))
            {
                _errorsByPropertyName.Remove(propertyName);
                OnErrorsChanged(propertyName);
            }
        }


        #endregion
    }
}
