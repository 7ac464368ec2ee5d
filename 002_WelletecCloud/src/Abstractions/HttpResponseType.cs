namespace Welletec.Cloud.Abstractions
{
    /// <summary>Class of an HTTP response status.</summary>
    public enum HttpResponseType
    {
        Success,
        ClientError,
        ServerError,
        Other
    }
}
