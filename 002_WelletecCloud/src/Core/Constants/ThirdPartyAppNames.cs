namespace Welletec.Cloud.Core.Constants
{
    /// <summary>
    /// Folder names of messaging apps whose media folders are backed up as one merged root.
    /// </summary>
    public static class ThirdPartyAppNames
    {
        public static readonly IReadOnlyList<string> Names = new[] { "WhatsApp", "Telegram", "Viber", "Signal" };

        public static int Count(Func<string, bool> predicate)
        {
            return Names.Count(predicate);
        }
    }
}
