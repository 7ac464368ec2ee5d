namespace Welletec.Cloud.Core
{
    public enum UpdateFrequency
    {
        None,
        EveryFileChange,
        EveryFiveMinutes,
        Frequent
    }
}
