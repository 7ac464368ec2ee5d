using System.Net;
using Welletec.CrossCutting;

namespace Welletec.Cloud.Net
{
    /// <summary>Tells which HTTP failure a service error stands for (also inside an AggregateException).</summary>
    public static class ExceptionExtensions
    {
        public static bool IsServiceException(this Exception exception, out ServiceException serviceException)
        {
            serviceException = exception switch
            {
                ServiceException s => s,
                AggregateException a => a.Flatten().InnerExceptions.OfType<ServiceException>().FirstOrDefault(),
                _ => exception?.InnerException as ServiceException
            };
            return serviceException != null;
        }

        public static bool IsNotFoundServiceError(this Exception exception) => HasStatus(exception, HttpStatusCode.NotFound);

        public static bool IsUnauthorizedServiceError(this Exception exception) => HasStatus(exception, HttpStatusCode.Unauthorized);

        public static bool IsPreconditionFailedServiceError(this Exception exception) => HasStatus(exception, HttpStatusCode.PreconditionFailed);

        public static bool IsTimeoutServiceError(this Exception exception) =>
            HasStatus(exception, HttpStatusCode.RequestTimeout) || HasStatus(exception, HttpStatusCode.GatewayTimeout)
            || exception is TimeoutException || exception is TaskCanceledException { InnerException: TimeoutException };

        /// <summary>The server's certificate failed validation or did not match the pinned keys.</summary>
        public static bool IsTrustFailureError(this Exception exception) => exception switch
        {
            TLSMismatchException => true,
            System.Security.Authentication.AuthenticationException => true,
            AggregateException a => a.Flatten().InnerExceptions.Any(IsTrustFailureError),
            null => false,
            _ => exception.InnerException.IsTrustFailureError()
        };

        private static bool HasStatus(Exception exception, HttpStatusCode status) =>
            exception.IsServiceException(out var serviceException) && serviceException.ServiceError.Code == (int)status;
    }
}
