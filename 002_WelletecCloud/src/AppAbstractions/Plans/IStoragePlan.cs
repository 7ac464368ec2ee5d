using System.Collections.Generic;
using Welletec.Cloud.UI.Localization;

namespace Welletec.Cloud.Abstractions.Plans
{
    /// <summary>
    /// A storage plan the user has or can choose.
    /// </summary>
    public interface IStoragePlan
    {
        string PlanCode { get; }

        string Name { get; }

        string Price { get; }

        string PriceSuffix { get; }

        string StrikethroughPrice { get; }

        string Description { get; }

        string Summary { get; }

        string Notes { get; }

        string Tag { get; }

        bool IsRecommended { get; }

        long Quota { get; }

        bool IsUnlimited { get; }

        bool IsPremium { get; }

        bool IsBackupAllowed { get; }

        bool IsMobileBackupAllowed { get; }

        bool IsEmpty { get; }

        bool IsContactsOnly { get; }

        bool IsLegacy { get; }

        bool IsLegacyFamilyOrMobile { get; }

        bool IsVDrive { get; }

        string TrialPeriod { get; }

        string PromotionInfo { get; }

        StoragePlanDetails Details { get; }

        List<StoragePlanAddOn> AddOns { get; }

        StoragePlanStyle Style { get; }

        PlanTypes PlanType { get; }

        bool CanSubscribe { get; }

        bool ShowDevicesFolder { get; }

        string ChargeSuffix { get; }

        string StrikethroughChargeSuffix { get; }

        bool IsUnlimitedDevicesAllowed { get; }

        string FrequencyForModal { get; }

        int Rank { get; }
    }
}
