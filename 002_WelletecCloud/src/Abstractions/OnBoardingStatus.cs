namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Progress of the first set-up; stored as its number.
    /// </summary>
    public enum OnBoardingStatus
    {
        Unknown = 0,
        NotStarted = 1,
        Skipped = 2,
        Complete = 3,
        Completed = Complete,
    }
}
