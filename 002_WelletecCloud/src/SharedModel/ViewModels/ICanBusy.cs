namespace Welletec.Cloud.SharedModel.ViewModels
{
    /// <summary>
    /// A conductor that shows a spinner, with a text, while its child is busy.
    /// </summary>
    public interface ICanBusy
    {
        bool IsBusy { get; set; }

        string IsBusyText { get; set; }
    }
}
