namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Outcome of a metrics event. Name is the specific outcome (e.g. "ServiceTimeoutError"), Result the
    /// outcome group sent as a transaction result ("Success", "Failure", "Dismiss", ...).
    /// </summary>
    public sealed class MetricsEventOperationResult
    {
        private const string SuccessResult = "Success";
        private const string FailureResult = "Failure";

        public static readonly MetricsEventOperationResult Success = new MetricsEventOperationResult(nameof(Success), SuccessResult);
        public static readonly MetricsEventOperationResult Failure = new MetricsEventOperationResult(nameof(Failure), FailureResult);
        public static readonly MetricsEventOperationResult Dismiss = new MetricsEventOperationResult(nameof(Dismiss), nameof(Dismiss));
        public static readonly MetricsEventOperationResult Cancelled = new MetricsEventOperationResult(nameof(Cancelled), nameof(Cancelled));
        public static readonly MetricsEventOperationResult Warning = new MetricsEventOperationResult(nameof(Warning), nameof(Warning));
        public static readonly MetricsEventOperationResult Breach = new MetricsEventOperationResult(nameof(Breach), nameof(Breach));
        public static readonly MetricsEventOperationResult AuthenticationError = new MetricsEventOperationResult(nameof(AuthenticationError), FailureResult);
        public static readonly MetricsEventOperationResult CancelPlanError = new MetricsEventOperationResult(nameof(CancelPlanError), FailureResult);
        public static readonly MetricsEventOperationResult DeleteInviteError = new MetricsEventOperationResult(nameof(DeleteInviteError), FailureResult);
        public static readonly MetricsEventOperationResult FileHydrationError = new MetricsEventOperationResult(nameof(FileHydrationError), FailureResult);
        public static readonly MetricsEventOperationResult FileNotFound = new MetricsEventOperationResult(nameof(FileNotFound), FailureResult);
        public static readonly MetricsEventOperationResult InternalError = new MetricsEventOperationResult(nameof(InternalError), FailureResult);
        public static readonly MetricsEventOperationResult InviteUserError = new MetricsEventOperationResult(nameof(InviteUserError), FailureResult);
        public static readonly MetricsEventOperationResult RemoveUserError = new MetricsEventOperationResult(nameof(RemoveUserError), FailureResult);
        public static readonly MetricsEventOperationResult ServiceNotFoundError = new MetricsEventOperationResult(nameof(ServiceNotFoundError), FailureResult);
        public static readonly MetricsEventOperationResult ServicePreconditionFailedError = new MetricsEventOperationResult(nameof(ServicePreconditionFailedError), FailureResult);
        public static readonly MetricsEventOperationResult ServiceTimeoutError = new MetricsEventOperationResult(nameof(ServiceTimeoutError), FailureResult);
        public static readonly MetricsEventOperationResult SQLiteDatabaseError = new MetricsEventOperationResult(nameof(SQLiteDatabaseError), FailureResult);
        public static readonly MetricsEventOperationResult TrustFailureError = new MetricsEventOperationResult(nameof(TrustFailureError), FailureResult);
        public static readonly MetricsEventOperationResult UnauthorizedServiceError = new MetricsEventOperationResult(nameof(UnauthorizedServiceError), FailureResult);
        public static readonly MetricsEventOperationResult UnknownException = new MetricsEventOperationResult(nameof(UnknownException), FailureResult);
        public static readonly MetricsEventOperationResult WorkflowException = new MetricsEventOperationResult(nameof(WorkflowException), FailureResult);

        private MetricsEventOperationResult(string name, string result)
        {
            Name = name;
            Result = result;
        }

        public string Name { get; }

        public string Result { get; }

        public bool IsSuccess => Result == SuccessResult;

        public override string ToString()
        {
            return Name;
        }
    }
}
