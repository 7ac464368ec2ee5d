namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Crash modes that CrashTester only remembers (--testCrash 4 to 6) and raises at the named point.
    /// </summary>
    public static class CrashTesterModes
    {
        public const int AfterAtpAuthentication = 4;
    }
}
