/*
 * RichTextBox exposing its document as plain text, with setting delegated to
 * SqlFormatProvider.Format.
 */
using System.Windows.Controls;
using System.Windows.Documents;

namespace DataAnalysis
{
    public class RichEditEx : RichTextBox
    {
        #region Properties

        public string Text
        {
            get
            {
                // Reads from the first block's start to the last block's end.
                return new TextRange(Document.Blocks.FirstBlock.ContentStart, Document.Blocks.LastBlock.ContentEnd).Text;
            }
            set
            {
                SqlFormatProvider.Format(this, value);
            }
        }

        #endregion
    }
}
