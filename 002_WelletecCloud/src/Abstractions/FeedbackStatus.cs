namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Where the user stands with the feedback request; stored as its number.
    /// </summary>
    public enum FeedbackStatus
    {
        None = 0,
        Given = 1,
        Submitted = 2,
        Dismissed = 3,
    }
}
