namespace Welletec.Cloud.UI.Models
{
    public enum ChangeType
    {
        ClientUpload,
        ClientMove,
        ServerDownload
    }
}
