/*
 * Holds one device's details for display. Every property except TotalUsage and RepositoryName
 * raises change notifications through ReactiveUI, so bound views update when a value is set.
 * TotalUsage holds the raw usage number fixed at construction, while SpaceUsed carries the
 * formatted text.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ReactiveUI;
using Welletec.Cloud.UI.ViewModels;

namespace Welletec.Cloud.SharedModel.ViewModels
{
    /// <summary>
    /// A view model class representing the characteristics of a device.
    /// </summary>
    public class DeviceDescriptionViewModel : ReactiveViewModel, ICanSetup
    {
        private string? _deviceName;
        private string? _operatingSystem;
        private string? _spaceUsed;
        private bool _isRecoverable;
        private string? _displayName;
        private string? _displayType;
        private bool _isSelected;

        public DeviceDescriptionViewModel(ulong totalUsage)
        {
            TotalUsage = totalUsage;
        }

        /// <summary>
        /// Set only in the constructor and has no setter afterwards.
        /// </summary>
        public ulong TotalUsage { get; }
        /// <summary>
        /// A plain property with no change notification. DevicesHelper stores the server repository
        /// name here.
        /// </summary>
        public string? RepositoryName { get; set; }

        public string? DeviceName
        {
            get => _deviceName;
            set => this.RaiseAndSetIfChanged(ref _deviceName, value);
        }

        public string? OperatingSystem
        {
            get => _operatingSystem;
            set => this.RaiseAndSetIfChanged(ref _operatingSystem, value);
        }

        public string? SpaceUsed
        {
            get => _spaceUsed;
            set => this.RaiseAndSetIfChanged(ref _spaceUsed, value);
        }

        public bool IsRecoverable
        {
            get => _isRecoverable;
            set => this.RaiseAndSetIfChanged(ref _isRecoverable, value);
        }

        public string? DisplayName
        {
            get => _displayName;
            set => this.RaiseAndSetIfChanged(ref _displayName, value);
        }

        public string? DeviceType {
            get => _displayType;
            set => this.RaiseAndSetIfChanged(ref _displayType, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }
    }
}
