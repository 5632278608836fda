/*
 * Menu item whose Header is replaced by Header2 when Header2 is set to a new non-empty value while
 * the startup language flag is "E".
 */
using System.Windows.Controls;

namespace JalroTra
{
    public class ExMenuItem : MenuItem
    {
        private string _header2;
        public string Header2
        {
            get { return _header2; }
            set
            {
                if (_header2 == value)
                    return;
                _header2 = value;
                Onchange();
            }
        }
        void Onchange()
        {
            if (StartupBase.M_LAN.Equals("E") && !string.IsNullOrEmpty(Header2)) this.Header = Header2; 
        }
    }
}
