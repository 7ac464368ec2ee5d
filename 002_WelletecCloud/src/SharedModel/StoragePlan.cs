/*
 * Builds a display-ready storage plan, either from a backend Feature record or by copying another
 * IStoragePlan with a new subscribe flag and legacy marker. The Feature constructor reads named
 * string attributes into prices, names, detail texts, styles and a flag set of plan types. Backup
 * permissions are not stored: they are worked out from PlanType through a private feature mask, so
 * the order in which the constructor sets PlanType decides them. Equality and hashing both use the
 * same seven fields: code, name, recommended, quota, unlimited, plan type and subscribe flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ByteSizeLib;
using Welletec.Cloud.Abstractions.Nab;
using Welletec.Cloud.Abstractions.Plans;
using Welletec.Cloud.UI.Localization;

namespace Welletec.Cloud.SharedModel
{
    public class StoragePlan : IStoragePlan, IEquatable<IStoragePlan>
    {
        /// <summary>
        /// Shared instance whose PlanType is Empty and PlanCode is an empty string, with every
        /// other member left at its default.
        /// </summary>
        public static readonly StoragePlan Empty = new StoragePlan();

        public string PlanCode  { get; }

        public string Name { get; }

        public string Price { get; }

        public string PriceSuffix { get; }
        
        public string StrikethroughPrice { get; }
        
        public string Description { get; }
        
        public string Summary { get; }

        public string Notes { get; }
        
        public string Tag { get; }

        public bool IsRecommended { get; }

        public long Quota { get; }
        
        public bool IsUnlimited { get; }
        
        public bool IsPremium { get; }
        
        /// <summary>
        /// True only when PlanType has the VDrive bit, because GetFeatures grants CanBackup only in
        /// that case.
        /// </summary>
        public bool IsBackupAllowed => HasFeature(PlanFeatures.CanBackup);
        
        /// <summary>
        /// True when PlanType has VDrive or Mobile, since GetFeatures grants Projections for both.
        /// </summary>
        public bool IsMobileBackupAllowed => HasFeature(PlanFeatures.Projections);

        /// <summary>
        /// Compares the whole value rather than testing a bit, so a combined flag value is never
        /// treated as empty.
        /// </summary>
        public bool IsEmpty => PlanType == PlanTypes.Empty;
        
        public bool IsContactsOnly => PlanType == PlanTypes.ContactsOnly;

        public bool IsLegacy => PlanType.HasFlag(PlanTypes.Legacy);

        /// <summary>
        /// True if any one of the Legacy, Mobile or Shared bits is set; a plain ContactsOnly plan
        /// gives false.
        /// </summary>
        public bool IsLegacyFamilyOrMobile => PlanType.HasFlag(PlanTypes.Legacy) ||
                                              PlanType.HasFlag(PlanTypes.Mobile) || 
                                              PlanType.HasFlag(PlanTypes.Shared);

        public bool IsVDrive => PlanType.HasFlag(PlanTypes.VDrive);

        public string TrialPeriod { get; }
        public string PromotionInfo { get; }

        public StoragePlanDetails Details { get; }
        public List<StoragePlanAddOn> AddOns { get; }
        public StoragePlanStyle Style { get; }
        public PlanTypes PlanType { get; }
        public bool CanSubscribe { get; }
        public bool ShowDevicesFolder { get; }
        public string ChargeSuffix  { get; }
        public string StrikethroughChargeSuffix{ get;  }
        public bool IsUnlimitedDevicesAllowed  { get;  }

        public string FrequencyForModal { get; }
        public int Rank { get; }

        [Flags]
        private enum PlanFeatures : short
        {
            None = 0,
            Projections = 1,
            CanBackup = 2
        }

        /// <summary>
        /// Recomputes the mask from PlanType on every call, so the result follows PlanType as it is
        /// at that moment.
        /// </summary>
        private bool HasFeature(PlanFeatures feature)
        {
            return GetFeatures().HasFlag(feature);
        }

        private StoragePlan()
        {
            PlanType = PlanTypes.Empty;
            PlanCode = string.Empty;
        }
        
        /// <summary>
        /// Reads attributes by exact, case-sensitive name; where names repeat, the first match
        /// wins.
        /// </summary>
        public StoragePlan(Feature feature)
        {
            var planDetails = new StoragePlanDetails();
            var style = new StoragePlanStyle();
            CanSubscribe = true;
            ShowDevicesFolder = true;
            // Uses uiname when present and otherwise uicurrentname. If neither exists, the lookup
            // yields null and reading Value throws.
            if (feature.FeatureAttribute.Exists(x => x.Name == "uiname"))
            {
                Name = feature.FeatureAttribute.FirstOrDefault(y => y.Name == "uiname").Value;
            }
            else
            {
                Name = feature.FeatureAttribute.FirstOrDefault(y => y.Name == "uicurrentname").Value;
            }

            Description = feature.FeatureAttribute.FirstOrDefault(y => y.Name == "uidescription")?.Value;
            // Feature.Quota is taken as megabytes and stored as bytes, using ByteSizeLib's
            // definition of a megabyte.
            Quota = (long)ByteSize.FromMegaBytes(Convert.ToInt64(feature.Quota)).Bytes;

            var uicharge = feature.FeatureAttribute.FirstOrDefault(y => y.Name == "uicharge");
            // Without a uicharge attribute, the price is the raw charge prefixed with a dollar
            // sign.
            Price = uicharge == null ? "$" + feature.Charge : uicharge.Value;

            var uichargeStrikeThrough = feature.FeatureAttribute.FirstOrDefault(y => y.Name == "uichargestrikethrough");
            var strikeThrough = feature.FeatureAttribute.FirstOrDefault(y => y.Name == "strikethrough");
            // Strikethrough price order: uichargestrikethrough first, then strikethrough,
            // otherwise an empty string.
            StrikethroughPrice = uichargeStrikeThrough == null ? (strikeThrough == null ? string.Empty : strikeThrough.Value) : uichargeStrikeThrough.Value;  

            // Only an exact "0.00" matches here, as from a uicharge attribute. The "$" fallback
            // such as "$0.00" stays as it is, even when a strikethrough price exists.
            if (!string.IsNullOrEmpty(StrikethroughPrice) && Price.Equals("0.00"))
            {
                Price = Strings.FreeText;
            }

            PlanCode = feature.FeatureCode;
            // A contactsonly value of "true" makes the plan ContactsOnly and hides the devices
            // folder; every other plan starts as Mobile.
            if (feature.FeatureAttribute.Exists(x=> x.Name == "contactsonly" && x.Value == "true"))
            {
                PlanType = PlanTypes.ContactsOnly;
                ShowDevicesFolder = false;
            }
            else
            {
                PlanType = PlanTypes.Mobile;
            }
            if (feature.FeatureAttribute.FirstOrDefault(y => y.Name == "shareable")?.Value == "true")
            {
                PlanType = PlanType | PlanTypes.Shared;
            }

            if (feature.PlanTypeAttributes != null)
            {
                // Legacy adds a bit, but VDrive replaces the whole value and drops Mobile,
                // ContactsOnly and Shared. For example, Mobile|Shared with IsVDrive and IsPaid
                // ends as VDrive|Paid, which allows backup.
                if (feature.PlanTypeAttributes.IsLegacy)
                    PlanType = PlanType | PlanTypes.Legacy;
                else if (feature.PlanTypeAttributes.IsVDrive)
                    PlanType = PlanTypes.VDrive;

                // These bits are added after the Legacy/VDrive choice, so they survive the VDrive
                // replacement.
                if (feature.PlanTypeAttributes.IsPersonal)
                    PlanType = PlanType | PlanTypes.Personal;
                if (feature.PlanTypeAttributes.IsOtt)
                    PlanType = PlanType | PlanTypes.OTT;
                if (feature.PlanTypeAttributes.IsIndividualDV)
                    PlanType = PlanType | PlanTypes.Individual_DV;
                if (feature.PlanTypeAttributes.IsPaid)
                    PlanType = PlanType | PlanTypes.Paid;

                // When PlanTypeAttributes is null, IsUnlimited and IsRecommended stay false.
                IsUnlimited = feature.PlanTypeAttributes.IsUnlmited;
                IsRecommended = feature.PlanTypeAttributes.IsDefault;
            }

            // AddOns is always a list, empty when the feature has none; each entry is copied into
            // a new StoragePlanAddOn.
            AddOns = new List<StoragePlanAddOn>();
            if (feature.AddOns != null)
            {
                foreach (var a in feature.AddOns)
                {
                    AddOns.Add(new StoragePlanAddOn { Feature = a.Feature, Code = a.Code, Description = a.Description });
                }
            }
            // A bracketed part of the name becomes the description and overrides uidescription.
            // For example, "Premium (2 TB)" gives Description "(2 TB)" and Name "Premium".
            var displayIndex = Name.IndexOf("(", StringComparison.Ordinal);
            if (displayIndex > -1)
            {
                Description = Name.Substring(displayIndex, Name.Length - displayIndex);
                Name = Name.Substring(0, Name.Length - Description.Length).Trim();
            }

            TrialPeriod = feature.FeatureAttribute.FirstOrDefault(x => x.Name == "trialPeriod")?.Value;

            // Each detail field is set only when its attribute exists, so absent attributes leave
            // the StoragePlanDetails defaults.
            if (feature.FeatureAttribute.Exists(x => x.Name == "plan-info-text-suffix"))
            {
                planDetails.PlanInfoTextSuffix = feature.FeatureAttribute.FirstOrDefault(x => x.Name == "plan-info-text-suffix").Value;
            }

            if (feature.FeatureAttribute.Exists(x => x.Name == "plan-info-description"))
            {
                planDetails.PlanInfoDescription = feature.FeatureAttribute.FirstOrDefault(x => x.Name == "plan-info-description").Value;
            }

            if (feature.FeatureAttribute.Exists(x => x.Name == "plan-info-text"))
            {
                planDetails.PlanInfoText = feature.FeatureAttribute.FirstOrDefault(x => x.Name == "plan-info-text").Value;
            }

            if (feature.FeatureAttribute.Exists(x => x.Name == "passwordmanagerenabled"))
            {
                // Only the exact text "true" enables the flag; "True" or "1" gives false.
                planDetails.IsPasswordManagerEnabled = feature.FeatureAttribute.FirstOrDefault(x => x.Name == "passwordmanagerenabled").Value == "true";
            }

            if (feature.FeatureAttribute.Exists(x => x.Name == "tagAndSearchEnabled"))
            {
                planDetails.IsTagSearchEnabled = feature.FeatureAttribute.FirstOrDefault(x => x.Name == "tagAndSearchEnabled").Value == "true";
            }

            // The existence check requires a non-empty value, but the value read is the first
            // entry with that name.
            if (feature.FeatureAttribute.Exists(x => x.Name == "promotion-info" && !string.IsNullOrEmpty(x.Value)))
            {
                PromotionInfo = feature.FeatureAttribute.FirstOrDefault(y => y.Name == "promotion-info").Value;
            }

            Details = planDetails;

            // The null-conditional reads mean a missing feature style still yields style objects,
            // whose members are null.
            style.PlanValueSuggestedStyle = new PlanValueSuggestedTextStyle()
            {
                Text = feature.Style?.SuggestPlanStyle?.Text,
                BackgroundColor = feature.Style?.SuggestPlanStyle?.BackgroundColor,
                TextColor = feature.Style?.SuggestPlanStyle?.TextColor
            };

            style.OldPriceStyle = new OldPriceStyle()
            {
                Color = feature.Style?.OldPlanStyle?.Color,
                TextDecoration = feature.Style?.OldPlanStyle?.TextDecoration
            };

            style.CurrentPriceStyle = new CurrentPriceStyle()
            {
                Color = feature.Style?.CurrentPlanStyle?.Color,
                TextDecoration = feature.Style?.CurrentPlanStyle?.TextDecoration
            };
          
            Style = style;
            Rank = feature.Rank;
            ChargeSuffix = feature.FeatureAttribute.FirstOrDefault(y => y.Name == "uichargesuffix")?.Value;
            // The strikethrough suffix always mirrors the normal charge suffix.
            StrikethroughChargeSuffix = ChargeSuffix;

            FrequencyForModal = GetFrequencyForModal(ChargeSuffix);
            
            // When there is no plan-info-description but plan-info-text is set, the text moves
            // into Notes and Summary becomes empty, so it is not shown twice.
            Summary = planDetails.PlanInfoText;
            Notes = planDetails.PlanInfoDescription;
            if (string.IsNullOrWhiteSpace(planDetails.PlanInfoDescription) && !string.IsNullOrWhiteSpace(planDetails.PlanInfoText))
            {
                Notes = planDetails.PlanInfoText;
                Summary = string.Empty;
            }
        }

        /// <summary>
        /// Copies display fields from another plan. When isLegacy is set, PlanType becomes Legacy
        /// alone and the source's other bits are dropped. AddOns, ShowDevicesFolder,
        /// StrikethroughChargeSuffix and IsUnlimitedDevicesAllowed are not copied, so they keep
        /// their defaults (AddOns is null).
        /// </summary>
        public StoragePlan(IStoragePlan plan, bool canSubscribe, bool isLegacy)
        {
            CanSubscribe = canSubscribe;
            Name = plan.Name;
            Description = plan.Description;
            IsRecommended = plan.IsRecommended;
            Quota = plan.Quota;
            Price = plan.Price;
            PlanCode = plan.PlanCode;
            PlanType = isLegacy ? PlanTypes.Legacy : plan.PlanType;
            IsUnlimited = plan.IsUnlimited;
            TrialPeriod = plan.TrialPeriod;
            PromotionInfo = plan.PromotionInfo;
            Details = plan.Details;
            ChargeSuffix = plan.ChargeSuffix;
            StrikethroughPrice = plan.StrikethroughPrice;
            Notes = plan.Notes;
            Summary = plan.Summary;
            Style = plan.Style;
            Rank = plan.Rank;
            FrequencyForModal = plan.FrequencyForModal;
        }

        public override string ToString()
        {
            return $"Plan {this.Name} Code {this.PlanCode} IsUnlimited {this.IsUnlimited} Quota {this.Quota} IsBackupAllowed {this.IsBackupAllowed} " +
                   $"IsMobileBackupAllowed {this.IsMobileBackupAllowed} " +
                   $"IsContactsOnly {this.IsContactsOnly} IsRecommended {this.IsRecommended} TrialPeriod {this.TrialPeriod}";
        }

        /// <summary>
        /// Mixes the same seven fields that Equals compares, multiplying by 397 before each XOR.
        /// Both methods must change together to keep equal plans hashing alike.
        /// </summary>
        public override int GetHashCode()
        {
            return ((((((this.PlanCode != null ? this.PlanCode.GetHashCode() : 0) * 397 ^
                        (this.Name != null ? this.Name.GetHashCode() : 0)) * 397 ^
                       this.IsRecommended.GetHashCode()) * 397 ^
                      this.Quota.GetHashCode()) * 397 ^ this.IsUnlimited.GetHashCode()) * 397 ^
                    (int)this.PlanType) * 397 ^ this.CanSubscribe.GetHashCode();
        }

        /// <summary>
        /// Requires the exact same runtime type, so a subclass instance never equals a StoragePlan.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((StoragePlan)obj);
        }

        protected bool Equals(StoragePlan other)
        {
            return this.PlanCode == other.PlanCode &&
                   this.Name == other.Name &&
                   this.IsRecommended == other.IsRecommended &&
                   this.Quota == other.Quota &&
                   this.IsUnlimited == other.IsUnlimited &&
                   this.PlanType == other.PlanType &&
                   this.CanSubscribe == other.CanSubscribe;
        }

        /// <summary>
        /// Casts directly, so an IStoragePlan that is not a StoragePlan throws InvalidCastException
        /// instead of returning false.
        /// </summary>
        bool IEquatable<IStoragePlan>.Equals(IStoragePlan other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals((StoragePlan)other);
        }
        
        /// <summary>
        /// VDrive is checked before Mobile, so a VDrive plan gets both features even if the Mobile
        /// bit were also present.
        /// </summary>
        private PlanFeatures GetFeatures()
        {
            if (PlanType.HasFlag(PlanTypes.VDrive))
                return PlanFeatures.Projections | PlanFeatures.CanBackup;

            if (PlanType.HasFlag(PlanTypes.Mobile))
                return PlanFeatures.Projections;

            return PlanFeatures.None;
        }

        /// <summary>
        /// Cuts the text from its last asterisk onward. For example, "/month*" becomes "/month" and
        /// "/year" is unchanged; null gives an empty string.
        /// </summary>
        private string GetFrequencyForModal(string chargeFrequency)
        {
            if (chargeFrequency == null)
            {
                return string.Empty;
            }

            var removeAt = chargeFrequency.LastIndexOf('*');
            string strippedSuffix = chargeFrequency;
            if (removeAt >= 0)
            {
                strippedSuffix = chargeFrequency.Remove(removeAt);
            }
            return strippedSuffix;
        }
    }
}
