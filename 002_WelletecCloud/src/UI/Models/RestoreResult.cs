/*
 * Holds a repository name and its friendly name, each raising a ReactiveUI change notification
 * when set to a different value.
 */
using ReactiveUI;

namespace Welletec.Cloud.UI.Models
{
    public class RestoreResult : ReactiveObject
    {
        private string _repositoryName;
        private string _friendlyName;

        public string RepositoryName { get => _repositoryName; set => this.RaiseAndSetIfChanged(ref _repositoryName, value); }
        public string FriendlyName { get => _friendlyName; set => this.RaiseAndSetIfChanged(ref _friendlyName, value); }
    }
}
