/*
 * First instructional page: Continue moves the master window to Instructional2ViewModel, while
 * Skip shows the global spinner and calls the base FinishInstructions.
 */
using Welletec.Cloud.UI.Models;
using ReactiveUI;
using System.Reactive;

namespace Welletec.Cloud.UI.ViewModels
{
	public class Instructional1ViewModel : InstructionalBaseViewModel
	{
		public ReactiveCommand<Unit, Unit> ContinueCommand { get; }
		public ReactiveCommand<Unit, Unit> SkipCommand { get; }
		public Instructional1ViewModel(AppDataContext appContext) : base(appContext)
		{
			ContinueCommand = ReactiveCommand.Create(Continue);
			SkipCommand = ReactiveCommand.Create(Skip);
		}

		private void Continue()
		{
			this.ShowConductorWindow<MasterViewModel, Instructional2ViewModel>();
		}

		private void Skip()
		{
			// The spinner is shown first so it is visible while FinishInstructions runs.
			ShowGlobalSpinner(true);
			FinishInstructions();
		}
	}
}
