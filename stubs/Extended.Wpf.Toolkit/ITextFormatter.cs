// Stand-in for Xceed.Wpf.Toolkit.ITextFormatter (Extended.Wpf.Toolkit package).
using System.Windows.Documents;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Converts between a document and the text a RichTextBox's Text property holds.
    /// </summary>
    public interface ITextFormatter
    {
        string GetText(FlowDocument document);

        void SetText(FlowDocument document, string text);
    }
}
