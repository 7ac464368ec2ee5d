// Stand-in for Caliburn.Micro's IWindowManager (WPF platform part of Caliburn.Micro).
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    /// <summary>
    /// Shows view models in windows and dialogs. The settings are applied by name to the window's
    /// properties.
    /// </summary>
    public interface IWindowManager
    {
        Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);

        Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }
}
