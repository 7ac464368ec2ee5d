/*
 * Limits what a TextBox accepts. Typed text, a typed space and pasted text are each placed into
 * the current text where they would land, and the change is blocked unless the whole result
 * matches the regex. The regex is rebuilt whenever RegexPattern changes, and with no pattern all
 * input passes. Because the full future text is tested, the pattern must accept every partial
 * value the user types on the way to a complete one.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Welletec.Cloud.UI.Common.Behaviors;

public class TextboxRegexFiltered : Behavior<TextBox>
{
    public static DependencyProperty RegexProperty = DependencyProperty.Register(
        "Regex",
        typeof(Regex),
        typeof(TextboxRegexFiltered),
        new PropertyMetadata(null));

    public static DependencyProperty RegexPatternProperty = DependencyProperty.Register(
        "RegexPattern",
        typeof(string),
        typeof(TextboxRegexFiltered),
        new PropertyMetadata(OnRegexPatternChanged));

    public Regex Regex
    {
        get => (Regex)GetValue(RegexProperty);
        private set => SetValue(RegexProperty, value);
    }

    public string RegexPattern
    {
        get => (string)GetValue(RegexPatternProperty);
        set => SetValue(RegexPatternProperty, value);
    }

    private static void OnRegexPatternChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
    {
        if (dependencyObject is not TextboxRegexFiltered behavior)
        {
            return;
        }

        // A null or empty pattern clears both properties, which turns filtering off. An invalid
        // pattern makes the Regex constructor throw.
        if (eventArgs.NewValue is not string pattern || string.IsNullOrEmpty(pattern))
        {
            behavior.ClearValue(RegexPatternProperty);
            behavior.ClearValue(RegexProperty);
            return;
        }

        behavior.SetValue(RegexPatternProperty, pattern);
        // IgnorePatternWhitespace drops unescaped spaces from the pattern, so a literal space must
        // be escaped or put inside a character class.
        behavior.SetValue(RegexProperty, new Regex(pattern, RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace));
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.PreviewTextInput += AssociatedObject_PreviewTextInput;
        AssociatedObject.PreviewKeyDown += AssociatedObject_PreviewKeyDown;
        // Pasting does not raise PreviewTextInput, so it needs its own handler.
        DataObject.AddPastingHandler(AssociatedObject, Pasting);
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        AssociatedObject.PreviewTextInput -= AssociatedObject_PreviewTextInput;
        AssociatedObject.PreviewKeyDown -= AssociatedObject_PreviewKeyDown;
        DataObject.RemovePastingHandler(AssociatedObject, Pasting);
    }

    private void AssociatedObject_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        var textBox = sender as TextBox;
        if (textBox == null)
        {
            throw new InvalidOperationException("This class should be used with a TextBox.");
        }

        if (Regex is null)
        {
            return;
        }

        // With pattern ^\d{0,3}$ and text 12 with the caret at the end, typing 3 gives 123 and
        // passes, while a further 4 gives 1234 and is blocked. An unanchored pattern passes if any
        // part of the text matches.
        string proposedText = GetProposedText(textBox, e.Text);
        // Validate the whole proposed text against the regex
        if (!Regex.IsMatch(proposedText))
        {
            e.Handled = true;
        }
    }
    
    private void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        var textBox = sender as TextBox;
        if (textBox == null)
        {
            throw new InvalidOperationException("This class should be used with a TextBox.");
        }

        if (Regex is null)
        {
            return;
        }

        // A TextBox does not raise PreviewTextInput for the space bar, so a space is checked here
        // instead.
        if (e.Key == Key.Space)
        {
            string proposedText = GetProposedText(textBox, " ");
            if (!Regex.IsMatch(proposedText))
            {
                e.Handled = true;
            }
        }
    }

    private void Pasting(object sender, DataObjectPastingEventArgs e)
    {
        var textBox = sender as TextBox;
        if (textBox == null)
        {
            throw new InvalidOperationException("This class should be used with a TextBox.");
        }

        if (Regex is null)
        {
            return;
        }

        if (e.DataObject.GetDataPresent(DataFormats.UnicodeText, true))
        {
            string pasteText = e.DataObject.GetData(DataFormats.UnicodeText) as string;
            string proposedText = GetProposedText(textBox, pasteText);

            // Validate the proposed text
            if (!Regex.IsMatch(proposedText))
            {
                // Cancelling leaves the text unchanged, so a paste goes in whole or not at all and
                // is never trimmed to a valid part.
                e.CancelCommand();
            }
        }
        else
        {
            // Cancel if no text is available
            e.CancelCommand();
        }
    }

    private string GetProposedText(TextBox textBox, string newText)
    {
        string text = textBox.Text;
        int insertIndex = textBox.CaretIndex;
        // With no selection SelectionLength is 0, so nothing is removed and the text goes in at
        // SelectionStart. With text abcd, a selection starting at 1 of length 2 and new text X,
        // the result is aXd.
        if (textBox.SelectionStart != -1)
        {
            text = text.Remove(textBox.SelectionStart, textBox.SelectionLength);
            insertIndex = textBox.SelectionStart;
        }

        text = text.Insert(insertIndex, newText);
        return text;
    }
}
