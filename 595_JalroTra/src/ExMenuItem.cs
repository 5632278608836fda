/*
 * Menu item whose Header2, when set to a new non-empty value while StartupBase.M_LAN is "E",
 * replaces Header; otherwise Header keeps its value.
 */
using System;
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
                if (_header2 == value) return;
                _header2 = value;
                Onchange();
            }
        }

        private void Onchange()
        {
            if (StartupBase.M_LAN.Equals("E") && !string.IsNullOrEmpty(Header2)) Header = Header2;
        }

    }
}
