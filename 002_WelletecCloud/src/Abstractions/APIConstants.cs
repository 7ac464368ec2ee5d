namespace Welletec.Cloud.Abstractions
{
    public class APIConstants
    {
        /// <summary>Result of an e-mail validation request.</summary>
        public enum ApiResult
        {
            Success,
            EmailExists,
            Action_Not_Allowed
        }
    }
}
