// Stand-in for Caliburn.Micro's ViewLocator (WPF platform part of Caliburn.Micro).
using System;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    /// <summary>
    /// Finds a view by the view model's name: "...ViewModels.XViewModel" becomes "...Views.XView"
    /// in the view model's assembly. A base type's view is used when the type has none.
    /// </summary>
    internal static class ViewLocator
    {
        public static object LocateForModel(object model)
        {
            for (var type = model.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                var viewType = type.Assembly.GetType(ToViewTypeName(type.FullName), false, true);
                if (viewType != null)
                {
                    return CreateView(viewType);
                }
            }

            return new TextBlock { Text = $"Cannot find view for {model.GetType()}." };
        }

        private static string ToViewTypeName(string viewModelTypeName)
        {
            var name = viewModelTypeName.Replace(".ViewModels.", ".Views.");
            return name.EndsWith("ViewModel", StringComparison.Ordinal) ? name.Substring(0, name.Length - "Model".Length) : name + "View";
        }

        /// <summary>
        /// The container builds a view it has registered (with the constructor parameters it
        /// hands in); any other view is made with its parameterless constructor.
        /// </summary>
        private static object CreateView(Type viewType)
        {
            return IoC.GetInstance(viewType, null) ?? Activator.CreateInstance(viewType);
        }
    }
}
