namespace Welletec.Cloud.Abstractions
{
    public class APIConstants
    {
        /// <summary>Result of an e-mail validation request; the service refuses an address already in use as not allowed.</summary>
        public enum ApiResult
        {
            Success,
            EmailExists,
            Action_Not_Allowed = EmailExists
        }
    }
}
