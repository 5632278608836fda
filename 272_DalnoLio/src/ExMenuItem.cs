/*
 * MenuItem whose Header is replaced by Header2 each time Header2 changes to a non-empty value, but
 * only while StartupBase.IsVie is false.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalnoLio
{
    public class ExMenuItem : MenuItem
    {

        string _header2;

        public string Header2
        {
            get { return (_header2); }
            set
            {
                // Setting the same value again returns early and leaves Header untouched.
                if (_header2 == value)
                    return;
                _header2 = value;

                Onchange();
            }
        }

        private void Onchange()
        {
            if (StartupBase.IsVie == false)
            {
                if (!string.IsNullOrEmpty(this.Header2))
                    this.Header = this.Header2;
            }

        }
    }

}
