/*
 * View model for a simple message dialog that holds the text to show and an OK command, which
 * starts closing the dialog without awaiting it.
 */
using System.Reactive;
using ReactiveUI;

namespace Welletec.Cloud.UI.ViewModels;

public class MessageBoxViewModel : ReactiveViewModel
{
    private string _messageText;

    public string MessageText => _messageText;
    public ReactiveCommand<Unit, Unit> OkCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    public MessageBoxViewModel(string messageText)
    {
        _messageText = messageText;
        OkCommand = ReactiveCommand.Create(Close);
    }

    public void Close()
    {
        _ = TryCloseAsync();
    }
}
