namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// The account holder's details and storage use.
    /// </summary>
    public interface IUserInfo
    {
        string FirstName { get; }

        string LastName { get; }

        string ContactEmail { get; }

        string Phone { get; }

        string PlanCode { get; }

        long AllowedSpace { get; }

        long PersonalUsedSpace { get; }

        long TotalUsedSpace { get; }

        bool IsBacktrackEnabled { get; }
    }
}
