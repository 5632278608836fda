/*
 * Text box whose Text is replaced by Text2 when Text2 gets a new non-empty value while the startup
 * language flag equals "E".
 */
using System.Windows.Controls;

namespace JalroTra
{
    public class ExTextBox: TextBox
    {
        private string _text2;
        public string Text2
        {
            get { return _text2; }
            set
            {
                if (_text2 == value)
                    return;
                _text2 = value;
                Onchange();
            }
        }
        void Onchange()
        {
            if (StartupBase.M_LAN.Equals("E") && !string.IsNullOrEmpty(Text2)) this.Text = Text2;
        }
    }
}
