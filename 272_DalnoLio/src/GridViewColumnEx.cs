/*
 * Lets a GridView column carry a second header text that replaces Header whenever Header2 is set
 * to a new non-empty value while StartupBase.IsVie is false.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalnoLio
{
    public class GridViewColumnEx : GridViewColumn
    {
        string _header2;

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

        void Onchange()
        {
            if (!StartupBase.IsVie && !string.IsNullOrEmpty(Header2)) Header = Header2;
        }

    }
}
