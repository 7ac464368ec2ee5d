using System;
using System.Windows;

namespace Welletec.Cloud.UI.Resources
{
    /// <summary>
    /// Reponsable for System theme and high contrast theme handling.
    /// </summary>
    public static class ThemeManager
    {
        /// <summary>
        /// Call this in order change theme
        /// </summary>
        public static void ApplyTheme()
        {
            // Only adds dictionaries and never removes them. Each call appends another full set to
            // MergedDictionaries.
            LoadResourceDictionaries();
        }

        /// <summary>
        /// Load system or high contrast resources dictionaries
        /// </summary>
        private static void LoadResourceDictionaries()
        {
            // High contrast is read only at call time. After the system setting changes,
            // ApplyTheme must run again to pick it up.
            if (!SystemParameters.HighContrast)
            {
                // Order matters. Later merged dictionaries win on duplicate keys, and this order
                // is kept in both branches.
                AddResource(new Uri("Resources\\ColorTable.xaml", UriKind.RelativeOrAbsolute));
                AddResource(new Uri("Resources\\Navigation.xaml", UriKind.RelativeOrAbsolute));
                AddResource(new Uri("Resources\\TextStyles.xaml", UriKind.RelativeOrAbsolute));
                AddResource(new Uri("Resources\\Checkbox.xaml", UriKind.RelativeOrAbsolute));
                AddResource(new Uri("Resources\\RadioButton.xaml", UriKind.RelativeOrAbsolute));
                AddResource(new Uri("Resources\\ButtonBase.xaml", UriKind.RelativeOrAbsolute));
                AddResource(new Uri("Resources\\IconButtonStyle.xaml", UriKind.RelativeOrAbsolute));
                AddResource(new Uri("Resources\\CommonColors.xaml", UriKind.RelativeOrAbsolute));
            }
            else
            {                   
                AddResource(new Uri("Resources\\HighContrast\\HighContrastColorTable.xaml", UriKind.RelativeOrAbsolute));
                AddResource(new Uri("Resources\\HighContrast\\HighContrastNavigation.xaml", UriKind.RelativeOrAbsolute));              
                AddResource(new Uri("Resources\\HighContrast\\HighContrastCheckbox.xaml", UriKind.RelativeOrAbsolute));
                AddResource(new Uri("Resources\\HighContrast\\HighContrastRadioButton.xaml", UriKind.RelativeOrAbsolute));
                AddResource(new Uri("Resources\\HighContrast\\HighContrastButtonBase.xaml", UriKind.RelativeOrAbsolute));
                AddResource(new Uri("Resources\\HighContrast\\HighContrastIconButtonStyle.xaml", UriKind.RelativeOrAbsolute));
                // The high-contrast set reuses the normal text styles. It has no high-contrast
                // variant of this file.
                AddResource(new Uri("Resources\\TextStyles.xaml", UriKind.RelativeOrAbsolute));
                AddResource(new Uri("Resources\\HighContrast\\HighContrastCommonColors.xaml", UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// Add a resource dictionary into a memory using resource uri
        /// </summary>
        /// <param name="resourceUri">Uri that indicates the resource dictionary</param>
        private static void AddResource(Uri resourceUri)
        {
            var resourceDictionary = new ResourceDictionary();
            resourceDictionary.Source = resourceUri;
            // The dictionary must be merged before its keys are read, because setting Source loads
            // it.
            Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            // update resources so any references to resources defined in dictionaries we are replacing are updated            
            foreach (var resourceKey in resourceDictionary.Keys)
            {
                // Top-level application resources are looked up before merged dictionaries.
                // Copying every key here makes the latest dictionary override values that other
                // dictionaries already supplied.
                Application.Current.Resources[resourceKey] = resourceDictionary[resourceKey];
               
            }
        }
    }
}
