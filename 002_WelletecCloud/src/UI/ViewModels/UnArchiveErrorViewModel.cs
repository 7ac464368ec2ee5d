/*
 * Error dialog for a failed restore. It shows the carrier's customer care number, raises a tray
 * notification when constructed, and closes on Ok.
 */
using System.Reactive;
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.UI.Models;

namespace Welletec.Cloud.UI.ViewModels
{
    public class UnArchiveErrorViewModel : ReactiveViewModel
    {
        private string _customerCareContactNumber;

        public ReactiveCommand<Unit, Unit> OkCommand { get; }

        public string CustomerCareContactNumber
        {
            get => _customerCareContactNumber;
            set => this.RaiseAndSetIfChanged(ref _customerCareContactNumber, value);
        }

        public UnArchiveErrorViewModel(AppDataContext appDataContext)
        {
            OkCommand = ReactiveCommand.Create(Ok);
            CustomerCareContactNumber = appDataContext.NetworkConfig.Carriers.CustomerCareContactNumber;
            // Runs on each construction, so every instance shows and saves the UnArchiveError tray
            // notification once.
            appDataContext.ClientStatus.SysTrayNotifications.ShowAndSave(SysTrayToastNotification.UnArchiveError);
        }

        private void Ok()
        {
            _ = TryCloseAsync();
        }
    }
}
