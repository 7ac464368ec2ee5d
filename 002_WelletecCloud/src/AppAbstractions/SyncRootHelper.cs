using Welletec.Cloud.Core;

namespace Welletec.Cloud.Abstractions
{
    public static class SyncRootHelper
    {
        /// <summary>
        /// True when local changes under the root are to be uploaded: the root is active, not a
        /// restore target, and moves content from the client to the server (None counts as the
        /// default upload mode). A frozen root counts only when <paramref name="includeFrozen"/>.
        /// </summary>
        public static bool ObservesUploads(SyncRoot root, bool includeFrozen)
        {
            if (!root.Active || (root.Frozen && !includeFrozen))
            {
                return false;
            }

            var mode = root.TransferMode;
            if (mode.HasFlag(TransferMode.Restore))
            {
                return false;
            }

            return mode == TransferMode.None
                || mode.HasFlag(TransferMode.LocalToServerSimple)
                || mode.HasFlag(TransferMode.LocalToServerVersioning);
        }
    }
}
