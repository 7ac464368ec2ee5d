using System;

namespace Welletec.Cloud.UI.Localization
{
    /// <summary>
    /// Kinds of a storage plan; a plan combines several of them.
    /// </summary>
    [Flags]
    public enum PlanTypes
    {
        Empty = 0,
        ContactsOnly = 1,
        Mobile = 2,
        Shared = 4,
        Legacy = 8,
        VDrive = 16,
        Personal = 32,
        OTT = 64,
        Individual_DV = 128,
        Paid = 256
    }
}
