namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Kind of an in-window toast; the lower-case and upper-case names are the kinds the service sends.
    /// </summary>
    public enum ToastNotificationType
    {
        Info,
        Success,
        Warning,
        Error,
        info,
        success,
        failure,
        notification,
        SUCCESS_NOTIFICATION,
        WARNING_NOTIFICATION,
        ORG_POLICY_ENROLL_NOTIFICATION,
        ORG_POLICY_REMOVE_NOTIFICATION,
        POLICY_MGMT_ENROLLMENT_ERROR_NOTIFICATION
    }
}
