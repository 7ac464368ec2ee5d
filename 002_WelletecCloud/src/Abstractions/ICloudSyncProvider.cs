using System.Collections.Generic;

namespace Welletec.Cloud.Abstractions
{
    /// <summary>
    /// Registers folders as sync roots of the client with the Windows cloud files platform.
    /// </summary>
    public interface ICloudSyncProvider
    {
        /// <summary>
        /// Registers the folder as a sync root: a local backup folder, or the devices folder that
        /// holds the cloud projection. Returns false when the platform refuses it.
        /// </summary>
        bool Register(string rootPath, bool isLocal);

        void UnRegister(List<string> rootPaths);

        /// <summary>
        /// The platform id of the sync root registered for the folder, or null.
        /// </summary>
        string FetchSyncRootId(string rootPath);

        /// <summary>
        /// Unregisters the devices-folder sync root and every sync root of the client whose folder
        /// is gone.
        /// </summary>
        void ClearStaleRegistryEntry();
    }
}
