/*
 * Runs the onboarding step where the user names this device's backup repository. The constructor
 * loads the current display name in the background, falling back to stored client names. SaveAsync
 * trims the input and runs ValidateAsync; when no errors remain, it stores the name and moves on
 * to WhatToBackupViewModel. Validation errors are kept per property and surfaced through
 * INotifyDataErrorInfo, so the view shows them on DisplayDeviceName, and GotFocus clears them.
 * Metrics events mark this screen's start, its load time and the screen reached next.
 */
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using Splat;
using ReactiveUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Welletec.Cloud.Core;

namespace Welletec.Cloud.UI.ViewModels;

public class DeviceNameViewModel : ReactiveViewModel, ICanSetup, INotifyDataErrorInfo, IEnableMetricsEventManager, IEnableLogger
{
    private readonly AppDataContext _context;
    private readonly SyncDataContext _syncContext;
    private readonly IDevicesHelper _devicesHelper;
    private string _displayDeviceName;
    /// <summary>
    /// Maps a property name to its distinct error messages; only DisplayDeviceName is used as a key
    /// here.
    /// </summary>
    private readonly Dictionary<string, List<string>> _errorsByPropertyName;
    private bool _hasErrors;

    public string DisplayDeviceName
    {
        get { return _displayDeviceName; }
        set { this.RaiseAndSetIfChanged(ref _displayDeviceName, value); }
    }

    public DeviceNameViewModel(SyncDataContext context, IDevicesHelper devicesHelper)
    {
        _syncContext = context;
        _context = context.AppDataContext;
        _devicesHelper = devicesHelper;
        _errorsByPropertyName = new Dictionary<string, List<string>>();
        // Fire-and-forget load of the initial name; the subscription is not kept, and
        // DisplayDeviceName is set whenever the lookup finishes.
        Observable.FromAsync(GetDeviceDisplayName).ObserveOn(RxApp.MainThreadScheduler).Subscribe();

        SaveCommandAsync = ReactiveCommand.Create(SaveAsync);
        BackCommand = ReactiveCommand.Create(Back);
        GotFocusCommand = ReactiveCommand.Create(GotFocus);
        CanHide = true;
    }

    protected override void OnViewLoaded(object view)
    {
        base.OnViewLoaded(view);
        this.GetStartEventInfo(MetricsEvent.OnBoardingChooseDeviceNameLoadTime).End();
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        // GetOrCreate is used here, so the overall OnBoarding event is available even when no
        // earlier screen started it.
        var eventInfo = this.GetOrCreateStartEventInfo(MetricsEvent.OnBoarding);
        this.CreateStartEventInfo(MetricsEvent.OnBoardingChooseDeviceName);
        eventInfo.AddProperties((MetricsEventProperties.DROP_SCREEN, MetricsEvent.OnBoardingChooseDeviceName.Name));
        eventInfo.SetOnBoardScreens(eventInfo.CurrentScreen, MetricsEvent.OnBoardingChooseDeviceName.Name);
    }

    public ReactiveCommand<Unit, Unit> SaveCommandAsync { get; }
    public ReactiveCommand<Unit, Unit> BackCommand { get; }
    public ReactiveCommand<Unit, Unit> GotFocusCommand { get; }

    private async void SaveAsync()
    {
        // The next screen's load timer restarts before validation, so it also counts the remote
        // name check.
        this.DeleteAndCreateStartEventInfo(MetricsEvent.OnBoardingSetBackupFoldersLoadTime);
        // DisplayDeviceName can still be null before the initial load finishes; that counts as an
        // empty name.
        string displayName = DisplayDeviceName?.Trim();
        await ValidateAsync(displayName);
        if (!HasErrors)
        {
            // LastDisplayName is updated too, so GetDeviceDisplayName can fall back to it when no
            // repository record is found.
            _context.ClientInfo.BackupRepositoryDisplayName = displayName;
            _context.ClientInfo.LastDisplayName = _context.ClientInfo.BackupRepositoryDisplayName;
            this.GetStartEventInfo(MetricsEvent.OnBoardingChooseDeviceName).End(
                (MetricsEventProperties.PREVIOUS_SCREEN, this.GetStartEventInfo(MetricsEvent.OnBoarding).PreviousScreen),
                (MetricsEventProperties.NEXT_SCREEN, MetricsEvent.OnBoardingSetBackupFolders.Name)
                );
            this.ShowConductorWindow<MasterViewModel, WhatToBackupViewModel>();
        }
    }

    /// <summary>
    /// Looks up the repository record by BackupRepositoryName, and a failed lookup is logged and
    /// treated like a missing record. Without a record the name falls back to LastDisplayName, then
    /// to BackupRepositoryName. Example: with no record and no LastDisplayName, the field shows the
    /// repository name itself.
    /// </summary>
    private async Task GetDeviceDisplayName()
    {
        RepositoryRecord currentRepo = null;
        try
        {
            currentRepo = await _devicesHelper.GetRepositoryRecordByName(_context.ClientInfo.BackupRepositoryName).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            this.Log().Error(ex, "Failed to get repository in GetDeviceDisplayName.");
        }
        DisplayDeviceName = currentRepo == null
            ? _context.ClientInfo.LastDisplayName ?? _context.ClientInfo.BackupRepositoryName
            : currentRepo.DisplayName;
    }

    public void Back()
    {
        var eventInfo = this.GetStartEventInfo(MetricsEvent.OnBoarding);
        this.GetStartEventInfo(MetricsEvent.OnBoardingChooseDeviceName).End(
            (MetricsEventProperties.PREVIOUS_SCREEN, eventInfo.PreviousScreen),
            (MetricsEventProperties.NEXT_SCREEN, MetricsEvent.OnBoardingAddDevice.Name)
            );
        // Clears the previous screen because the user is going back to AddDeviceViewModel.
        eventInfo.SetOnBoardScreens(string.Empty, MetricsEvent.OnBoardingChooseDeviceName.Name);
        this.ShowConductorWindow<MasterViewModel, AddDeviceViewModel>();
    }

    public void GotFocus()
    {
        // Removes any shown error as soon as the field gets focus, so an old message does not
        // linger while the user edits.
        ClearErrors(nameof(DisplayDeviceName));
    }

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

    /// <summary>
    /// Checks run in order and stop at the first local failure: empty, then forbidden characters,
    /// then the remote uniqueness check. Example: "a/b" fails the character check and never reaches
    /// the repository call.
    /// </summary>
    private async Task ValidateAsync(string displayName)
    {
        ClearErrors(nameof(DisplayDeviceName));
        if (string.IsNullOrEmpty(displayName))
        {
            AddError(nameof(DisplayDeviceName), Strings.DeviceNameCannotBeEmptyError);
            return;
        }
        if (CheckIfAnyInvalidCharacters(displayName))
        {
            AddError(nameof(DisplayDeviceName), string.Format(Strings.OnBoardingDeviceNameInvalidCharactersError, "/ \\ : * ? \" < > |"));
            return;
        }
        bool deviceNameAlreadyInUse = false;
        // The spinner is shown only for the remote check; the early returns above never show it.
        ShowGlobalSpinner(true);
        try
        {
            deviceNameAlreadyInUse = await _devicesHelper.CheckIfDisplayNameAlreadyInUse(displayName, _context.ClientInfo.BackupRepositoryName).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // A lookup failure becomes a validation error, which blocks saving, while
            // deviceNameAlreadyInUse stays false so no second message is added.
            this.Log().Error(ex, "Error while getting the repositories.");
            AddError(nameof(DisplayDeviceName), "Error while getting the repositories.");
        }
        ShowGlobalSpinner(false);
        if (deviceNameAlreadyInUse)
        {
            AddError(nameof(DisplayDeviceName), Strings.OnBoardingDeviceNameError);
        }
    }

    private bool CheckIfAnyInvalidCharacters(string displayName)
    {
        // These are the same nine characters listed in the error message text.
        char[] invalidCharacters = new[] { '/', '\\', ':', '*', '?', '\"', '<', '>', '|' };
        return (displayName.IndexOfAny(invalidCharacters) >= 0);
    }

    public bool HasErrors
    {
        get { return _hasErrors; }
        set
        {
            this.RaiseAndSetIfChanged(ref _hasErrors, value);
        }
    }

    /// <summary>
    /// Returns null, not an empty list, for a property with no recorded errors.
    /// </summary>
    public IEnumerable GetErrors(string propertyName)
    {
        if (!_errorsByPropertyName.ContainsKey(propertyName))
        {
            return null;
        }
        return _errorsByPropertyName[propertyName];
    }

    private void OnErrorsChanged(string propertyName)
    {
        ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
    }

    private void AddError(string propertyName, string error)
    {
        if (!_errorsByPropertyName.ContainsKey(propertyName))
        {
            _errorsByPropertyName[propertyName] = new List<string>();
        }
        // Duplicate messages are ignored and raise no ErrorsChanged event.
        if (!_errorsByPropertyName[propertyName].Contains(error))
        {
            _errorsByPropertyName[propertyName].Add(error);
            HasErrors = true;
            OnErrorsChanged(propertyName);
        }
    }

    /// <summary>
    /// Acts only when errors exist, so clearing an error-free property raises no event; HasErrors
    /// is reset outright, since DisplayDeviceName is the only tracked property.
    /// </summary>
    private void ClearErrors(string propertyName)
    {
        if (_errorsByPropertyName.ContainsKey(propertyName))
        {
            _errorsByPropertyName.Remove(propertyName);
            OnErrorsChanged(propertyName);
            HasErrors = false;
        }
    }
}
