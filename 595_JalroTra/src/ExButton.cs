/*
 * Button whose Content is replaced by the alternate string Content2 when StartupBase.M_LAN equals
 * "E".
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using JalroTra.ControlLib;

namespace JalroTra
{
    public class ExButton : Button
    {
        #region Content2

        private string _content2;
        public string Content2
        {
            get
            {
                return _content2;
            }
            set
            {

                // An unchanged value returns early, so Content is not written again.
                if (_content2 == value) return;

                _content2 = value;

                Onchange();
            }
        }



        private void Onchange()
        {
            // Checked only when Content2 is set, so a later change to M_LAN does not update the
            // button. A null or empty Content2 leaves Content as it was.
            if (!string.IsNullOrEmpty(StartupBase.M_LAN) && StartupBase.M_LAN.Equals("E") && !string.IsNullOrEmpty(Content2))
                this.Content = Content2;
        }

        #endregion



      
    }
}
