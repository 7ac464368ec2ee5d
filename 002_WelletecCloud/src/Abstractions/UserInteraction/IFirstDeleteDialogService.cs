namespace Welletec.Cloud.Abstractions.UserInteraction
{
    /// <summary>
    /// Shows the explanation dialog the first time the user deletes a synced file.
    /// </summary>
    public interface IFirstDeleteDialogService
    {
        void OnFileDelete(string fileName);

        void ShowFileDeleteDialog(string fileName);
    }
}
