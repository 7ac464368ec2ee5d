/*
 * Renders a string as TextBlock inlines, turning each <b>...</b> pair into a bold Run and
 * everything else into plain Runs. Each change of Html rebuilds the inlines from scratch, and only
 * the bold tag is recognised, matched case-insensitively.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Welletec.Cloud.UI.Common.Controls;

public class HtmlTextBlock : TextBlock
{
    public static readonly DependencyProperty HtmlProperty =
        DependencyProperty.Register(nameof(Html), typeof(string), typeof(HtmlTextBlock),
            new PropertyMetadata(string.Empty, OnHtmlPropertyChanged));

    public string Html
    {
        get => (string)GetValue(HtmlProperty);
        set => SetValue(HtmlProperty, value);
    }

    private static void OnHtmlPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is HtmlTextBlock textBlock)
        {
            // Clearing first keeps earlier values from piling up, and a null or empty value leaves
            // the block empty.
            textBlock.Inlines.Clear();
            var html = e.NewValue as string ?? string.Empty;
            int currentIndex = 0;
            while (currentIndex < html.Length)
            {
                int boldStart = html.IndexOf("<b>", currentIndex, StringComparison.OrdinalIgnoreCase);
                int boldEnd = html.IndexOf("</b>", currentIndex, StringComparison.OrdinalIgnoreCase);

                // Both tags must exist with the close after the open; otherwise the rest of the
                // text, tags included, becomes one plain Run. For "a<b>x</b>c": plain "a", bold
                // "x", the cursor moves to 9, then plain "c".
                if (boldStart != -1 && boldEnd != -1 && boldEnd > boldStart)
                {
                    // Add the text before <b>
                    textBlock.Inlines.Add(new Run(html.Substring(currentIndex, boldStart - currentIndex)));

                    // Add bold text
                    textBlock.Inlines.Add(new Run(html.Substring(boldStart + 3, boldEnd - boldStart - 3)) { FontWeight = FontWeights.Bold });

                    // Set the cursor to the end of the </b> tag
                    currentIndex = boldEnd + 4; // length of "</b>" is 4
                }
                else
                {
                    // Add remaining text
                    textBlock.Inlines.Add(new Run(html.Substring(currentIndex)));
                    break;
                }
            }
        }
    }
}
