/*
 * Final instructional page. Continue shows the global spinner and marks onboarding complete
 * through the base class, while Back returns to the second instructional page.
 */
using ReactiveUI;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.SharedModel;
using Welletec.Cloud.UI.Localization;
using Welletec.Cloud.UI.Models;
using System.Reactive;
using static Welletec.Cloud.SharedModel.CommonUIEnums;

namespace Welletec.Cloud.UI.ViewModels
{
    /// <summary>
    /// This the final view where the user can select to Continue or Back
    /// </summary>
    public class Instructional3ViewModel : InstructionalBaseViewModel
    {
        public Instructional3ViewModel(AppDataContext appDataContext) : base(appDataContext)
        {
            BackCommand = ReactiveCommand.Create(Back);
            ContinueCommand = ReactiveCommand.Create(Continue);
        }

        public ReactiveCommand<Unit, Unit> BackCommand { get; }
        public ReactiveCommand<Unit, Unit> ContinueCommand { get; }

        private void Continue()
        {
            ShowGlobalSpinner(true);
            FinishInstructions();
        }
        private void Back()
        {
            // Shows Instructional2ViewModel inside the MasterViewModel conductor.
            ShowConductorWindow<MasterViewModel, Instructional2ViewModel>();
        }
    }
}
