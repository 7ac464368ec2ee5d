/*
 * Holds two template selectors. The first shows a large-file template for the LargeFileTransfer
 * toast value and a syncing template for anything else, using templates assigned as properties in
 * XAML. The second maps a toolbar command's Name to a template resource with the same key, looked
 * up from the container's resources at selection time.
 */
using Welletec.Cloud.UI.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using WWin = System.Windows;

namespace Welletec.Cloud.UI.Commons.TemplateSelectors
{
    public class SyncingMessageSelector: DataTemplateSelector
    {
        public DataTemplate SyncingMessageTemplate { get; set; }
        public DataTemplate LargeFileMessageTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A null item gets no template instead of the syncing one.
            if (item == null)
                return null;
            // Equals is called on the boxed item, so an item of any other type never matches and
            // gets the syncing template.
            if (item.Equals(Abstractions.SysTrayToastNotification.LargeFileTransfer))
            {
                return LargeFileMessageTemplate;
            }
            return SyncingMessageTemplate;
        }
    }
    public class ToolbarHeaderTemplateSelector: DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Stays null unless the container is a FrameworkElement, the item is non-null and its
            // Name is one of the four keys below; any other name produces no template.
            DataTemplate selectedTemplate = null;
            WWin.FrameworkElement element = container as FrameworkElement;
            if (element != null && item != null)
            {
                // A non-null item that is not a CommandItem throws InvalidCastException here.
                string itemname = ((CommandItem)item).Name;
                // Each case label is also the resource key, so an item named "Bell" gets the
                // resource "Bell", found from the container upward; renaming a resource means
                // changing the case label too.
                switch (itemname)
                {
                    case "SignIn":
                        selectedTemplate = element.FindResource("SignIn") as DataTemplate;
                        break;
                    case "Home":
                        selectedTemplate = element.FindResource("Home") as DataTemplate;
                        break;
                    case "Bell":
                        selectedTemplate = element.FindResource("Bell") as DataTemplate;
                        break;
                    case "SelectFiles":
                        selectedTemplate = element.FindResource("SelectFiles") as DataTemplate;
                        break;
                }
            }
            return selectedTemplate;
        }
    }
}
