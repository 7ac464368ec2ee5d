using Welletec.Cloud.UI.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Cloud.SharedModel.ViewModels.Helpers
{
    /// <summary>
    /// Turns storage amounts into ring-chart arcs measured in degrees, each arc starting where the
    /// previous one ended.
    /// </summary>
    public static class StoargeGraphHelper
    {
        public static int OffSet = 2;
        /// <summary>
        /// Returns startAngle plus the share of 360 degrees that usedStorage takes of totalStorage,
        /// e.g. 25 of 100 from 90 gives 180. A totalStorage of zero gives infinity or NaN, so
        /// callers check for zero first.
        /// </summary>
        public static double CalculateEndAngle(double usedStorage, double totalStorage, double startAngle)
        {
            var usedPercentage = (usedStorage * 100 / totalStorage);

            /// if the used percentage is lessthan 1 then the arc may not render
            /// so we are setting the prcentage always greate than 1
            usedPercentage = (usedPercentage > 0 && usedPercentage < 1) ? 1 : usedPercentage;

            // A value over 100 percent gives more than 360 degrees; the normalize step later
            // shifts every arc back.
            var usedAngle = (usedPercentage * 360) / 100;
            return startAngle + usedAngle;
        }

        /// <summary>
        /// Builds one arc per storage value in list order; an empty or null list returns no arcs.
        /// </summary>
        public static List<Arc> ConvertStorageValuesToStorageArcs(double planStorage, List<StorageBarModel> storagebarValues, bool unlimitedStorage)
        {
            var arcs = new List<Arc>();

            if (storagebarValues != null && storagebarValues.Count != 0)
            {
                // With unlimited storage the values fill the whole ring, since they are measured
                // against their own sum rather than the plan size.
                var totalStorage = unlimitedStorage ? storagebarValues.Sum(s => s.Storage) : planStorage;

                // When the total is zero, a single full circle is drawn in the colour of the last
                // entry.
                if (totalStorage == 0)
                {
                    arcs.Add(new Arc()
                    {
                        StartAngle = 0,
                        EndAngle = 360,
                        Color = storagebarValues.LastOrDefault().StorageColor
                    });
                }
                else
                {

                    for (int i = 0; i < storagebarValues.Count; i++)
                    {
                        var arc = new Arc();
                        // Chaining from the previous end angle keeps arcs contiguous with no gaps
                        // between them.
                        arc.StartAngle = (i == 0) ? 0 : arcs.LastOrDefault().EndAngle;
                        arc.EndAngle = CalculateEndAngle(storagebarValues[i].Storage, totalStorage, arc.StartAngle);
                        arc.Color = storagebarValues[i].StorageColor;

                        arcs.Add(arc);
                    }

                    /// In limited storage, if the total space is lessthat 100% then the thrid item will be in positive angle. but expectation 
                    /// says It should be positive and it should go to first storage bar and complete the 360 which is already gray backgorund
                    /// hence adding the another item again as storage.  
                    if (!unlimitedStorage)
                    {
                        // Fills the rest of the ring in gray up to 360 so the unused part of the
                        // plan shows; if usage is over the plan this arc has zero length.
                        arcs.Add(new()
                        {
                            StartAngle = arcs.LastOrDefault().EndAngle,
                            EndAngle = arcs.LastOrDefault().EndAngle > 360 ? arcs.LastOrDefault().EndAngle : 360,
                            Color = "StorageBarGray"
                        });
                    }

                    /// The arcs were not constructing properly when the end angle went beyond 360.
                    /// eg. first item start angle = 0, end angle = 359.567789 [Hex#367]
                    /// Second item again start angled from 359.567789 [Hex#368] end angle as 361.987787987 [Hex#376]
                    /// so after first it should have started with 360.00007897 to 364 [#360+4 hex value [hex value difference for 0.-1 is i&j = 4]]
                    /// above condition fixed this issue
                    NormalizeStartEndAngleIfEndAngleExceeds360(arcs);
                }
            }
            return arcs;
        }

        /// <summary>
        /// Each arc will represent a row in a datagrid, this extenstion will convert the storagebar values to angles to show the storage graph
        /// </summary>
        /// <param name="storagebarValues"></param>
        /// <returns></returns>
        public static List<Arc> ConvertStorageValuesToStorageArcs(double planStorage, List<double> storagebarValues, bool unlimitedStorage)
        {
            // The colours are picked by index, so more than three values throws an out of range
            // exception.
            var arcs = new List<Arc>();

            if (storagebarValues != null && storagebarValues.Count != 0)
            {
                var totalStorage = unlimitedStorage ? storagebarValues.Sum(s => s) : planStorage;
                var colors = new List<string>
                   {
                       "CustomBlue",
                       "Green",
                       "StorageBarGray"
                   };
                if (totalStorage == 0)
                {
                    // Shown as a single full arc in the first colour when nothing is stored and
                    // there is no plan size.
                    arcs.Add(new()
                    {
                        StartAngle = 0,
                        EndAngle = 360,
                        RowIndex = 0,
                        Color = colors[0]
                    });
                }
                else
                {

                    for (int i = 0; i < storagebarValues.Count; i++)
                    {
                        // The start angle is taken twice from the previous arc so both the start
                        // and the end use the same base.
                        Arc arc = new()
                        {
                            StartAngle = (i == 0) ? 0 : arcs.LastOrDefault().EndAngle,
                            EndAngle = CalculateEndAngle(storagebarValues[i], totalStorage, (i == 0) ? 0 : arcs.LastOrDefault().EndAngle),
                            Color = colors[i],
                            RowIndex = i
                        };

                        arcs.Add(arc);
                    }

                    /// In limited storage, if the total space is lessthan 100% then the thrid item will be in positive angle. but expectation 
                    /// says It should be positive and it should go to first storage bar and complete the 360 which is already gray backgorund
                    /// hence adding the another item again as storage.  
                    if (!unlimitedStorage)
                    {
                        // RowIndex 5 marks the gray filler arc apart from the value rows 0 to 2.
                        arcs.Add(new()
                        {
                            StartAngle = arcs.LastOrDefault().EndAngle,
                            EndAngle = 360,
                            RowIndex = 5,
                            Color = colors[2]
                        });
                    }

                    /// The arcs were not constructing properly when the end angle went beyond 360.
                    /// eg. first item start angle = 0, end angle = 359.567789 [Hex#367]
                    /// Second item again start angled from 359.567789 [Hex#368] end angle as 361.987787987 [Hex#376]
                    /// so after first it should have started with 360.00007897 to 364 [#360+4 hex value [hex value difference for 0.-1 is i&j = 4]]
                    /// above condition fixed this issue
                    NormalizeStartEndAngleIfEndAngleExceeds360(arcs);
                }
            }
            return arcs;
        }

        /// <summary>
        /// On sample follwoing is the scenario, on Unlimited plan there are 3 arcs, #FFD0F1FF, #FF43E96D, #00FFFFFF, in below order
        /// Tapered START ANGLE = 0 END ANGLE = 117.183262261336  WIDTH = 30 COLOR = #FFD0F1FF
        /// Tapered START ANGLE = 117.183242771065  END ANGLE = 261.637233344586  WIDTH = 30 COLOR = #FF43E96D
        /// Tapered START ANGLE = 261.637233344586  END ANGLE = 360.001175377156  WIDTH = 30 COLOR = #00FFFFFF
        /// On second and third arc hex value increased from 117.183262261336 to 117.18324277 will be used of #242, but for end of third to first, a difference of 
        /// E is introduced so can't use the same #36D (117.183242771065 -> 360.001176), #41D [261.637233344586 -> 360.001176]. but we need the opposite, 
        /// so check the entire the arc end angle and if greate then 360 then add a difference accordingly.
        /// </summary>
        /// <param name="arcs"></param>
        private static void NormalizeStartEndAngleIfEndAngleExceeds360(List<Arc> arcs)
        {
            // Requires a non-empty list, since Max throws on an empty one; both callers only reach
            // this with arcs present.
            var maxEndAngle = arcs.Max(x => x.EndAngle);
            if (maxEndAngle > 360)
            {
                // Every arc is moved back by the overshoot, e.g. a maximum of 362 moves each arc
                // back by 2 so the last one ends at 360; start angles are clamped at 0, so the
                // first arc gets shorter.
                var difference = maxEndAngle - 360;
                arcs.ToList().ForEach(x =>
                {
                    x.StartAngle = (x.StartAngle - difference) < 0 ? 0 : x.StartAngle - difference;
                    x.EndAngle = x.EndAngle - difference;
                });
            }
        }
    }

    /// <summary>
    /// Every arc represent a datagrid row
    /// </summary>
    public class Arc
    {
        public double StartAngle { get; set; }

        public double EndAngle { get; set; }

        public int RowIndex { get; set; }

        public string Color { get; set; }
    }
}
