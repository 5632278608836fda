/*
 * A grid view column with a second header text. When Header2 is set to a new non-empty value while
 * StartupBase.M_LAN is E, that text replaces Header, at the moment of assignment only.
 */
using System;
using JalroTra;

namespace JalroTra
{
    public class GridViewColumnEx : System.Windows.Controls.GridViewColumn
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

        private void Onchange()
        {
            if (StartupBase.M_LAN.Equals("E") && !String.IsNullOrEmpty(this.Header2))
                this.Header = this.Header2;
        }
    }
}
