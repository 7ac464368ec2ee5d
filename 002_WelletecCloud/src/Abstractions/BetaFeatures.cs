using System;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Beta features enabled for the account.
    /// </summary>
    [Flags]
    public enum BetaFeatures
    {
        None = 0,
        PWA = 1,
        Backtrack = 2,
        PlanSelection = 4,
        UserManagement = 8,
    }
}
