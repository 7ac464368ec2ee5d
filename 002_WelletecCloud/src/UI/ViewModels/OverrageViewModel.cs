/*
 * View model for a notice shown when storage is over its limit. The constructor fills the header
 * and subheader texts from localized strings, with the recommended plan's price placed into the
 * second subheader line. It shows the upgrade option only to owners. The upgrade command first
 * presents the plan-change flow, then reopens the window that matches the type of ParentWindow.
 * Feature and FeatureDetails are plain data holders for feature names and per-plan texts.
 */
using DynamicData.Binding;
using ReactiveUI;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;

namespace Welletec.Cloud.UI.ViewModels
{
    public class OverrageViewModel : ReactiveViewModel
    {
        private bool _isUpgradeOptionVisibile;
        private bool _isUpgradePlanEnabled;
        private string _headerText;
        private string _subheaderTextLine1;
        private string _subheaderTextLine2;
        private ReactiveViewModel _parentWindow;
        private IStoragePlanProvider _storagePlanProvider;
        private AppDataContext _context;

        public OverrageViewModel(AppDataContext context, IStoragePlanProvider storagePlanProvider)
        {
            _context = context;
            _storagePlanProvider = storagePlanProvider;
            // Set once here from the client status; nothing else in this class changes it.
            IsUpgradeOptionVisibile = context.ClientStatus.IsOwner;
            HeaderText = Strings.OverrageViewText;
            SubheaderTextLine1 = Strings.OverrageViewSubText;
            // If GetRecommendedPlan returns null, the ?. gives null, and string.Format fills that
            // placeholder with empty text.
            SubheaderTextLine2 = string.Format(Strings.OverrageViewUpgradationText, storagePlanProvider.GetRecommendedPlan()?.Price);
            UpgradePlanCommand = ReactiveCommand.CreateFromTask(ShowUpgradePlan);
        }

        public ReactiveCommand<Unit, Unit> UpgradePlanCommand { get; }

        public bool IsUpgradeOptionVisibile
        {
            get => _isUpgradeOptionVisibile;
            set => this.RaiseAndSetIfChanged(ref _isUpgradeOptionVisibile, value);
        }

        public bool IsUpgradePlanEnabled
        {
            get => _isUpgradePlanEnabled;
            set => this.RaiseAndSetIfChanged(ref _isUpgradePlanEnabled, value);
        }

        public string HeaderText
        {
            get => _headerText;
            set => this.RaiseAndSetIfChanged(ref _headerText, value);
        }

        public string SubheaderTextLine1
        {
            get => _subheaderTextLine1;
            set => this.RaiseAndSetIfChanged(ref _subheaderTextLine1, value);
        }

        public string SubheaderTextLine2
        {
            get => _subheaderTextLine2;
            set => this.RaiseAndSetIfChanged(ref _subheaderTextLine2, value);
        }

        //add device
        //what to backup
        public ReactiveViewModel ParentWindow;

        /// <summary>
        /// Compares the exact runtime type of ParentWindow. A subclass or a null ParentWindow
        /// matches neither branch, so no window is reopened after the plan flow ends.
        /// </summary>
        private async Task ShowUpgradePlan()
        {
            ChangeUpgradePlanStatus();
            await _storagePlanProvider.PresentPlansForChangePlanAsync();

            if (ParentWindow?.GetType() == typeof(AddDeviceViewModel))
            {
                this.ShowConductorWindow<MasterViewModel, AddDeviceViewModel>();
            }
            else if (ParentWindow?.GetType() == typeof(WhatToBackupViewModel))
            {
                this.ShowConductorWindow<MasterViewModel, WhatToBackupViewModel>();
            }

        }

        private void ChangeUpgradePlanStatus()
        {
            // Toggles the flag rather than setting it, so each run of the command flips it again.
            // It is not reset after the await.
            IsUpgradePlanEnabled = !IsUpgradePlanEnabled;

        }
    }

    public class FeatureDetails
    {
        public string PlanText { get; set; }
        public string PlanCode { get; set; }
    }

    public class Feature : ReactiveObject
    {
        public string FeatureName { get; set; }
        public string FeatureTag { get; set; }
        public List<FeatureDetails> Details { get; set; }
    }
}
