using System.IO;
using System.Net;
using System.Net.Http;
using Welletec.Cloud.Abstractions;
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

        public static bool IsBadRequestError(this Exception exception) => HasStatus(exception, HttpStatusCode.BadRequest);

        public static bool IsInternalServiceError(this Exception exception) => HasStatus(exception, HttpStatusCode.InternalServerError);

        /// <summary>An error reported by the sync workflow service.</summary>
        public static bool IsWorkflowException(this Exception exception) =>
            exception is ServiceException { ServiceError.Service: ServiceExceptionType.Tmux };

        public static bool IsNetworkError(this Exception exception) =>
            exception.IsExceptionType<HttpRequestException>(out _) || exception.IsExceptionType<System.Net.Sockets.SocketException>(out _);

        public static bool IsPathTooLongError(this Exception exception) => exception.IsExceptionType<PathTooLongException>(out _);

        /// <summary>A folder the work refers to is missing, locally or in the cloud.</summary>
        public static bool IsFolderReferenceError(this Exception exception) =>
            exception.IsExceptionType<DirectoryNotFoundException>(out _)
            || (exception.IsServiceException(out var serviceException) && serviceException.ServiceError.ErrorType == ServiceErrorType.SyncFolderNotFoundInCloud);

        public static bool IsSQLiteException(this Exception exception) => exception.IsExceptionType<SQLite.SQLiteException>(out _);

        /// <summary>Finds an exception of the given type in the exception, its inner exceptions or, for an AggregateException, the ones it holds.</summary>
        public static bool IsExceptionType<T>(this Exception exception, out T found) where T : Exception
        {
            found = exception switch
            {
                null => null,
                T t => t,
                AggregateException a => a.Flatten().InnerExceptions.Select(e => e.IsExceptionType<T>(out var inner) ? inner : null).FirstOrDefault(e => e != null),
                _ => exception.InnerException.IsExceptionType<T>(out var inner) ? inner : null
            };
            return found != null;
        }

        private static bool HasStatus(Exception exception, HttpStatusCode status) =>
            exception.IsServiceException(out var serviceException) && serviceException.ServiceError.Code == (int)status;
    }
}
