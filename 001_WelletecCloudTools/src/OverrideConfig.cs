/*
 * Holds feature switches, service URLs, a token, update timing and CPU-usage thresholds as plain
 * settable properties. ToString renders every public instance property of the runtime type by
 * reflection, one "Name: value" line each.
 */
using System;
using System.Text;
using System.Reflection;

namespace Welletec.Cloud.Tools
{
    public class OverrideConfig
    {
        public bool PlanSelectionFeature { get; set; }

        public bool UserManagementFeature { get; set; }

        public bool ToolbarFeature { get; set; }

        public bool PwaFeature { get; set; }

        public bool BacktrackFeature { get; set; }

        public string Environment { get; set; }

        public string AutoUpdateUrl { get; set; }

        public int AutoUpdateInterval { get; set; }

        public bool ApmSettingsFeature { get; set; }

        public string ApmUrl { get; set; }

        public string ApmAuthToken { get; set; }

        public string PwaUrl { get; set; }

        public int CpuUsageHighPercentageThreshold { get; set; }
        public TimeSpan CpuUsageMeasureDuration { get; set; }
        public TimeSpan CpuUsageExcessiveDurationThreshold { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();

            // Properties come in the order reflection returns them, which is not guaranteed; a
            // null value appends nothing after the colon.
            foreach (PropertyInfo prop in GetType().GetProperties())
            {
                sb.Append(prop.Name);
                sb.Append(": ");
                // Indexers need index arguments, so reading them with none would fail; they get a
                // placeholder text instead.
                if (prop.GetIndexParameters().Length == 0)
                    sb.Append(prop.GetValue(this, null));
                else
                    sb.Append("Indexed Property cannot be used");
                sb.Append(System.Environment.NewLine);
            }

            return sb.ToString();
        }
    }
}
