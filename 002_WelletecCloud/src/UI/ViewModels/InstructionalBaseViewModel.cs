/*
 * Base for instructional pages: it keeps the app data context so that derived pages can record
 * that onboarding finished.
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
    public class InstructionalBaseViewModel : ReactiveViewModel
    {
        private readonly AppDataContext _context;

        public InstructionalBaseViewModel(AppDataContext context)
        {
            this._context = context;
        }

        /// <summary>
        /// Marks that the user has completed the instructions.
        /// </summary>
        public void FinishInstructions()
        {
            // Records a Success step result on the context's onboarding details;
            // Instructional3ViewModel calls this when the user continues.
            _context.OnBoardingDetails.SetOnBoardingComplete(StepResult.Success);
        }
    }
}
