namespace Welletec.Cloud.Abstractions
{
    public interface IInstallService
    {
        bool Install();

        bool RunExternalCleanups(string devicePath);
    }
}
