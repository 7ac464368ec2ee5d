namespace Welletec.Cloud.Core
{
    /// <summary>
    /// Which way the content of a sync root moves.
    /// </summary>
    [Flags]
    public enum TransferMode
    {
        None = 0,
        LocalToServerSimple = 1,
        LocalToServerVersioning = 2,
        ServerToLocal = 4,
        Restore = 8,
        FullContent = 16
    }

    public static class TransferModeExtensions
    {
        public static TransferMode Unset(this TransferMode value, TransferMode flag)
        {
            return value & ~flag;
        }
    }
}
