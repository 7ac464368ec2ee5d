namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Process exit codes of the program.
    /// </summary>
    public enum ExitCode
    {
        Run,
        Stop,
        SecondInstance,
        Exception,
        Cleanup,
        ApmPublisher
    }
}
