namespace Welletec.Cloud.Abstractions
{
    public enum BlacklistType
    {
        Upload,
    }
}
