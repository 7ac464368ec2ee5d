using System.Net;

namespace Welletec.Cloud.Abstractions
{
    public static class HttpResponseTypeExtensions
    {
        public static HttpResponseType ToHttpResponseType(this HttpStatusCode statusCode) => (int)statusCode switch
        {
            >= 200 and < 300 => HttpResponseType.Success,
            >= 400 and < 500 => HttpResponseType.ClientError,
            >= 500 => HttpResponseType.ServerError,
            _ => HttpResponseType.Other
        };
    }
}
