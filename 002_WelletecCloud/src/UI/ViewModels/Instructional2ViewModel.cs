/*
 * Middle instructional page: Back returns to Instructional1ViewModel and Continue advances to
 * Instructional3ViewModel. Skip shows the global spinner and calls FinishInstructions, exactly as
 * the first page does.
 */
using Welletec.Cloud.UI.Models;
using ReactiveUI;
using System.Reactive;

namespace Welletec.Cloud.UI.ViewModels
{
	public class Instructional2ViewModel : InstructionalBaseViewModel
	{
		public ReactiveCommand<Unit, Unit> BackCommand { get; }
		public ReactiveCommand<Unit, Unit> ContinueCommand { get; }
		public ReactiveCommand<Unit, Unit> SkipCommand { get; }
		public Instructional2ViewModel(AppDataContext appDataContext) : base(appDataContext)
		{
			BackCommand = ReactiveCommand.Create(Back);
			ContinueCommand = ReactiveCommand.Create(Continue);
			SkipCommand = ReactiveCommand.Create(Skip);
		}

		private void Continue()
		{
			this.ShowConductorWindow<MasterViewModel, Instructional3ViewModel>();
		}

		private void Back()
		{
			this.ShowConductorWindow<MasterViewModel, Instructional1ViewModel>();
		}

		private void Skip()
		{
			// Same skip sequence as Instructional1ViewModel, so skipping from either page ends the
			// instructions the same way.
			ShowGlobalSpinner(true);
			FinishInstructions();
		}
	}
}
