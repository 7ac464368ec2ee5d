namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Outcome of a plan selection. A selected result made by <see cref="Create"/> also carries the
    /// sync trigger to restart with and whether a device must be added again; it compares equal to
    /// <see cref="Selected"/>.
    /// </summary>
    public class PlanSelectionResult : Enumeration
    {
        public static readonly PlanSelectionResult Clean = new PlanSelectionResult(0, nameof(Clean));

        public static readonly PlanSelectionResult KeepPlan = new PlanSelectionResult(1, nameof(KeepPlan));

        public static readonly PlanSelectionResult Selected = new PlanSelectionResult(2, nameof(Selected));

        public static readonly PlanSelectionResult Completed = new PlanSelectionResult(3, nameof(Completed));

        public static readonly PlanSelectionResult Cancelled = new PlanSelectionResult(4, nameof(Cancelled));

        public static readonly PlanSelectionResult NoPlan = new PlanSelectionResult(5, nameof(NoPlan));

        public static readonly PlanSelectionResult Failed = new PlanSelectionResult(6, nameof(Failed));

        public static readonly PlanSelectionResult LogOut = new PlanSelectionResult(7, nameof(LogOut));

        private PlanSelectionResult(int id, string name)
            : base(id, name)
        {
        }

        public SyncTriggers SyncTrigger { get; private set; }

        public bool IsAddDeviceRequired { get; private set; }

        public bool IsSelected => Id == Selected.Id;

        public bool IsFailed => Id == Failed.Id;

        public static PlanSelectionResult Create(PlanSelectionResult result, SyncTriggers syncTrigger, bool isAddDeviceRequired)
        {
            return new PlanSelectionResult(result.Id, result.Name)
            {
                SyncTrigger = syncTrigger,
                IsAddDeviceRequired = isAddDeviceRequired,
            };
        }
    }
}
