// Stand-in for Xceed.Wpf.Toolkit.RichTextBox (Extended.Wpf.Toolkit package).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A RichTextBox with a bindable Text property. The TextFormatter turns Text into the
    /// document and edits back into Text.
    /// </summary>
    public class RichTextBox : System.Windows.Controls.RichTextBox
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(RichTextBox),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged, null, true, UpdateSourceTrigger.LostFocus));

        private ITextFormatter _textFormatter = new PlainTextFormatter();
        private bool _updatingText;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ITextFormatter TextFormatter
        {
            get => _textFormatter;
            set
            {
                _textFormatter = value;
                UpdateDocumentFromText();
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_updatingText)
            {
                return;
            }

            _updatingText = true;
            SetCurrentValue(TextProperty, TextFormatter.GetText(Document));
            _updatingText = false;
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RichTextBox)d).UpdateDocumentFromText();
        }

        private void UpdateDocumentFromText()
        {
            if (_updatingText)
            {
                return;
            }

            _updatingText = true;
            TextFormatter.SetText(Document, Text);
            _updatingText = false;
        }
    }
}
