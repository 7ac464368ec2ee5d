/*
 * Maps a settings action to the nickname, email or feedback editing template assigned in XAML, and
 * returns no template for a null item or any other action.
 */
using Welletec.Cloud.Abstractions;
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Cloud.UI.Commons.TemplateSelectors
{
    public class SettingsTemplateSelector: DataTemplateSelector
    {
        public DataTemplate EditNickNameTemplate { get; set; }
        public DataTemplate EditEmailTemplate { get; set; }
        public DataTemplate FeedBackTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null)
            {
                // A non-null item that is not a SettingsTemplateEnum throws on this cast.
                var actions = (SettingsTemplateEnum)item;
                switch (actions)
                {
                    case SettingsTemplateEnum.EditNickName:
                        return EditNickNameTemplate;
                    case SettingsTemplateEnum.EditEmail:
                        return EditEmailTemplate;
                    case SettingsTemplateEnum.Feedback:
                        return FeedBackTemplate;
                    // Enum values without a template give the same null result as a null item.
                    default:
                        return null;
                }
            }
            return null;
        }
    }
}
