namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Kind of an in-window toast.
    /// </summary>
    public enum ToastNotificationType
    {
        Info,
        Success,
        Warning,
        Error,
        SUCCESS_NOTIFICATION,
        WARNING_NOTIFICATION,
        ORG_POLICY_ENROLL_NOTIFICATION,
        ORG_POLICY_REMOVE_NOTIFICATION,
        POLICY_MGMT_ENROLLMENT_ERROR_NOTIFICATION
    }
}
