namespace Welletec.Cloud.Abstractions
{
    /// <summary>Names of the services a service error comes from.</summary>
    public static class ServiceExceptionType
    {
        /// <summary>The digital vault storage service.</summary>
        public const string Reinvent = "Reinvent";

        /// <summary>The sync workflow service.</summary>
        public const string Tmux = "Tmux";
    }
}
