/*
 * A list column whose Header2, when set to a new non-empty value while StartupBase.M_LAN is "E",
 * replaces the Header.
 */
using System;
using System.Windows.Controls;

namespace JalroTra
{
    public class GridViewColumnEx : GridViewColumn
    {
        string _header2;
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
            if (StartupBase.M_LAN.Equals("E") && !string.IsNullOrEmpty(Header2))
                Header = Header2;
        }
    }
}
