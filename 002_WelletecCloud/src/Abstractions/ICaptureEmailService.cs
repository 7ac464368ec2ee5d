namespace Welletec.Cloud.Abstractions
{
    public interface ICaptureEmailService
    {
        Task<APIConstants.ApiResult> ValidateEmailAsync(string email, CancellationToken cancellationToken);
    }
}
