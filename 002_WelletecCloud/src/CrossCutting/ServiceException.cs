using Newtonsoft.Json;

namespace Welletec.CrossCutting
{
    /// <summary>A call to one of the service's servers failed with an HTTP status and, where given, a JSON error.</summary>
    public class ServiceException : Exception
    {
        public ServiceException(ServiceErrorInfo serviceError, Exception innerException = null)
            : base($"Service error {serviceError.Service} {serviceError.Code}" + (serviceError.JsonError != null ? $"/{serviceError.JsonError.Code}: {serviceError.JsonError.Message}" : string.Empty), innerException)
        {
            ServiceError = serviceError;
        }

        public ServiceErrorInfo ServiceError { get; }

        /// <summary>Builds the exception for a condition the client detects itself.</summary>
        public static Task<ServiceException> FromServiceError(ServiceErrorType errorType) =>
            Task.FromResult(new ServiceException(new ServiceErrorInfo { Service = "Client", Code = (int)errorType, ErrorType = errorType }));

        public class ServiceErrorInfo
        {
            /// <summary>Name of the service that answered (see ServiceExceptionType).</summary>
            public string Service { get; set; }

            /// <summary>HTTP status code, or the error type for the workflow service.</summary>
            public int Code { get; set; }

            public ServiceErrorType ErrorType { get; set; }

            public JsonErrorInfo JsonError { get; set; }

            /// <summary>The wait the server asked for before the next request (Retry-After), if any.</summary>
            public TimeSpan? RetryAfter { get; set; }
        }

        /// <summary>The error body a server answers: <c>{"code": 2306, "message": "..."}</c>.</summary>
        public class JsonErrorInfo
        {
            [JsonProperty("code")]
            public int Code { get; set; }

            [JsonProperty("message")]
            public string Message { get; set; }
        }
    }
}
