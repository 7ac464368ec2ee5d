namespace Welletec.Cloud.Data
{
    /// <summary>
    /// A device entry of the user preferences: the machine, its OS and the client version on it.
    /// </summary>
    public class ClientRepository
    {
        public string RepositoryName { get; set; }

        public string OS { get; set; }

        public string Version { get; set; }
    }
}
