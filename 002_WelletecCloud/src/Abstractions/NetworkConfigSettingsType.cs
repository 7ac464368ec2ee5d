namespace Welletec.Cloud.Abstractions
{
    public enum NetworkConfigSettingsType
    {
        Global,
        Local,
    }
}
