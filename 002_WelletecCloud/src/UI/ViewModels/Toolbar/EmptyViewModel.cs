/*
 * Adds nothing to its base view model beyond the Splat logging marker interface.
 */
using Splat;

namespace Welletec.Cloud.UI.ViewModels.Toolbar;

public class EmptyViewModel : BaseViewModel, IEnableLogger
{
}
