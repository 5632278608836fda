/*
 * Extends the WPF Button with a second text, Content2; setting it to a new value shows it as the
 * button's Content when the shared language code StartupBase.M_LAN is "E".
 */
using System;

namespace JalroTra
{
    /// <summary>
    ///  繼承WPF button, 兩個語言文字
    /// </summary>
    public class ExButton : System.Windows.Controls.Button
    {
        #region 目前語系字串
        private string _content2;
        /// <summary>
        /// 文字內容
        /// </summary>
        public string Content2
        {
            get { return _content2; }
            set
            {
                if (_content2 == value)
                    return;

                _content2 = value;
                Onchange();
            }
        }
        #endregion

        /// <summary>
        /// 控制顯示內容
        /// </summary>
        private void Onchange()
        {
            // Runs only from the Content2 setter, so a later change of M_LAN does not update
            // Content, and an empty Content2 leaves Content unchanged.
            if (!string.IsNullOrEmpty(StartupBase.M_LAN))
            {
                if (StartupBase.M_LAN.Equals("E"))
                {
                    if (!string.IsNullOrEmpty(Content2))
                        this.Content = Content2;
                }
            }
        }
    }
}
