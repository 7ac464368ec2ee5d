/*
 * Lets UI code await the user's answer from the preferences and license agreement views. Each
 * answer goes through a TaskCompletionSource. The matching Set method swaps it for a fresh one and
 * then completes the old one, so callers who asked earlier get this answer and later callers wait
 * for the next.
 */
using Welletec.Cloud.UI.ViewModels;
using Welletec.CrossCutting;
using System.Runtime.CompilerServices;

namespace Welletec.Cloud.UI.Models;

public class UserInteractions : ReactiveObject
{
    private TaskCompletionSource<(bool, IList<SyncRootViewModel>)> _preferencesCompletionSource;
    private bool _preferencesViewActive;
    private TaskCompletionSource<bool> _licenseAgreementCompletionSource;

    public UserInteractions()
    {
        // RunContinuationsAsynchronously keeps awaiting code from running inline inside the Set
        // call that completes the task.
        _licenseAgreementCompletionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        _preferencesCompletionSource = new TaskCompletionSource<(bool, IList<SyncRootViewModel>)>(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Task<(bool,IList<SyncRootViewModel>)> GetPreferencesAwaiter(CancellationToken cancellationToken = default)
    {
        // Built on the source that is current at the time of the call, with the caller's token
        // passed along.
        return new CancellableCompletionSource<(bool, IList<SyncRootViewModel>)>(_preferencesCompletionSource, cancellationToken).Task;
    }

    public void SetPreferencesComplete(bool result, IList<SyncRootViewModel> roots)
    {
        var tcs = _preferencesCompletionSource;
        // Swapping before completing means a continuation that asks again gets the new, unfinished
        // source rather than the completed one.
        _preferencesCompletionSource = new TaskCompletionSource<(bool, IList<SyncRootViewModel>)>(TaskCreationOptions.RunContinuationsAsynchronously);
        tcs.TrySetResult((result, roots));
    }

    public bool PreferencesViewActive
    {
        get => _preferencesViewActive;
        set => this.RaiseAndSetIfChanged(ref _preferencesViewActive, value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Task<bool> GetLicenseAgreementAwaiter(CancellationToken cancellationToken = default)
    {
        return new CancellableCompletionSource<bool>(_licenseAgreementCompletionSource, cancellationToken).Task;
    }

    public void SetLicenseAgreementComplete(bool result)
    {
        var tcs = _licenseAgreementCompletionSource;
        _licenseAgreementCompletionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        tcs.TrySetResult(result);
    }
}
