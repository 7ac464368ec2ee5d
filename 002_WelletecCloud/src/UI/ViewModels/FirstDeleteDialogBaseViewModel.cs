/*
 * Holds the behaviour shared by the first-delete notices. Either button turns off the
 * ShowFileDeleteDialog user setting and closes the dialog, and the settings button then opens the
 * settings window on OtherSettingsViewModel.
 */
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Models;
using System.Reactive;
using System.Windows.Input;

namespace Welletec.Cloud.UI.ViewModels
{
    public abstract class FirstDeleteDialogBaseViewModel : ReactiveViewModel
    {
        protected IUserSettings UserSettings { get; }
        protected IWindowViewManager WindowViewManager { get; }

        protected FirstDeleteDialogBaseViewModel(SyncDataContext syncDataContext, IWindowViewManager windowViewManager)
        {
            UserSettings = syncDataContext.AppDataContext.UserSettings;
            WindowViewManager = windowViewManager;
            GotItCommand = ReactiveCommand.Create(OnGotIt);
            ShowSettingsCommand = ReactiveCommand.Create(OnShowSettings);
        }

        public ICommand GotItCommand { get; }
        public ICommand ShowSettingsCommand { get; }

        private void OnGotIt()
        {
            UpdateSettings();
            TryCloseAsync();
        }

        private void OnShowSettings()
        {
            // The setting is changed before the close is requested, and the settings window opens
            // only after that request.
            UpdateSettings();
            TryCloseAsync();
            WindowViewManager.DisplayConductorViewFor<SettingsViewModel, OtherSettingsViewModel>();
        }

        public void UpdateSettings()
        {
            UserSettings.ShowFileDeleteDialog = false;
        }
    }
}
