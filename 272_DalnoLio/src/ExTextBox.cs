/*
 * TextBox whose Text is overwritten by Text2 each time Text2 changes to a non-empty value, only
 * while StartupBase.IsVie is false; Text2 does not follow later edits of Text.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalnoLio
{
    public class ExTextBox : TextBox
    {
        string _text2;

        public string Text2
        {
            get { return (_text2); }
            set
            {
                if (_text2 == value)
                    return;
                _text2 = value;
                Onchange();
            }
        }

        private void Onchange()
        {
            if (StartupBase.IsVie == false)
            {
                if (!string.IsNullOrEmpty(this.Text2))
                    this.Text = this.Text2;
            }


        }
    }
}
