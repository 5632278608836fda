// ZalriNix's own input control named by newForm.xaml (txtstt_mau_hd) and tested in
// newForm.IsEnterToPassObject; no part holds it, so it is written from those uses.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalriNix
{
    /// <summary>
    /// A text box that takes digits only (the invoice form's sequence number, such as "001"):
    /// typed and pasted text with any other character is refused. Length limits come from
    /// MaxLength, which newForm sets from the column width.
    /// </summary>
    public class DigitalTextBox : TextBox
    {
        public DigitalTextBox()
        {
            PreviewTextInput += DigitalTextBox_PreviewTextInput;
            DataObject.AddPastingHandler(this, OnPaste);
        }

        private static bool IsDigits(string text)
        {
            return !string.IsNullOrEmpty(text) && text.All(char.IsDigit);
        }

        private void DigitalTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!IsDigits(e.Text)) e.Handled = true;
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            string text = e.DataObject.GetDataPresent(DataFormats.UnicodeText)
                ? e.DataObject.GetData(DataFormats.UnicodeText) as string
                : null;
            if (!IsDigits(text)) e.CancelCommand();
        }
    }
}
