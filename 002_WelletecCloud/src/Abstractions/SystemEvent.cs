namespace Welletec.Cloud.Abstractions
{
    public enum SystemEvent
    {
        Logoff,
        Shutdown,
        Sleep,
        Wakeup,
    }
}
