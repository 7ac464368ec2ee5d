// Stand-in for Xceed.Wpf.Toolkit.PlainTextFormatter (Extended.Wpf.Toolkit package).
using System.Windows.Documents;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Treats the text as raw text: no markup is read or written.
    /// </summary>
    public class PlainTextFormatter : ITextFormatter
    {
        public string GetText(FlowDocument document)
        {
            return new TextRange(document.ContentStart, document.ContentEnd).Text;
        }

        public void SetText(FlowDocument document, string text)
        {
            new TextRange(document.ContentStart, document.ContentEnd).Text = text ?? string.Empty;
        }
    }
}
