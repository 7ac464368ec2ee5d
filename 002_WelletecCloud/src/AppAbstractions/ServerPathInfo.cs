namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Where a local path lives in the repositories.
    /// </summary>
    public class ServerPathInfo
    {
        public string RepositoryName { get; set; }

        /// <summary>
        /// The unique id of the repository (the id its placeholders carry).
        /// </summary>
        public string RepositoryGuid { get; set; }

        /// <summary>
        /// The path inside the repository, starting with the server separator.
        /// </summary>
        public string ServerRelativePath { get; set; }

        public string RepoRelativePath => ServerRelativePath;

        /// <summary>
        /// The path of the parent folder inside the repository.
        /// </summary>
        public string ParentServerPath { get; set; }

        public void Deconstruct(out string repositoryGuid, out string repositoryName, out string serverRelativePath)
        {
            repositoryGuid = RepositoryGuid;
            repositoryName = RepositoryName;
            serverRelativePath = ServerRelativePath;
        }
    }
}
