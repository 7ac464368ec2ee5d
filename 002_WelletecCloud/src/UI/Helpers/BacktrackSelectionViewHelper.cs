/*
 * Holds the display values for one selectable point in a backtrack selection view, such as the
 * date and file texts, graph points, margins and visibility flags. All values are set through the
 * constructor and can be set again later. The class does no computation and raises no change
 * notifications, so bindings do not see changes made after they first read a property.
 */
using Welletec.Cloud.UI.ViewModels;
using System.Windows;
using System.Windows.Media;

namespace Welletec.Cloud.UI.Helpers
{
    public class BacktrackSelectionViewHelper
    {
        public string DateUploaded { get; set; }
        public string ModifiedFiles { get; set; }
        public PointCollection ImagePoints { get; set; }
        public Thickness RadioButtonMargin { get; set; }
        public Thickness AverageLine { get; set; }
        public bool IsActivityRequired { get; set; }
        public string DisplayDate { get; set; }
        public DayPoint DayPoint { get; set; }
        public bool IsHighActivity { get; set; }
        public Thickness HighActivityMargin { get; set; }
        public bool IsWormGraphRequired { get; set; }

        /// <summary>
        /// Each argument is assigned to the property of the same name. With three strings, three
        /// Thickness values and three bools passed by position, swapping two of the same type still
        /// compiles, so callers must keep this order.
        /// </summary>
        public BacktrackSelectionViewHelper(string dateUploaded, string modifiedFiles, PointCollection imagePoints,
                                            Thickness radioButtonMargin, Thickness averageLine, bool isActivityRequired,
                                            string displayDate, DayPoint dayPoint, bool isHighActivity,
                                            Thickness highActivityMargin, bool isWormGraphRequired)
        {
            DateUploaded = dateUploaded;
            ModifiedFiles = modifiedFiles;
            ImagePoints = imagePoints;
            RadioButtonMargin = radioButtonMargin;
            AverageLine = averageLine;
            IsActivityRequired = isActivityRequired;
            DisplayDate = displayDate;
            DayPoint = dayPoint;
            IsHighActivity = isHighActivity;
            HighActivityMargin = highActivityMargin;
            IsWormGraphRequired = isWormGraphRequired;
        }
    }
}
