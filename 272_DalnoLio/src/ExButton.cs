/*
 * Button that shows Content2 as its Content: each change of Content2 to a non-empty value is
 * copied into Content, but only while StartupBase.IsVie is false.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalnoLio
{
    public class ExButton : Button
    {
        string _content2;

        public string Content2
        {
            get { return (_content2); }
            set
            {
                if (_content2 == value)
                    return;
                _content2 = value;

                Onchange();
            }
        }

        private void Onchange()
        {
            if (StartupBase.IsVie == false)
            {
                if (!string.IsNullOrEmpty(this.Content2))
                    this.Content = this.Content2;
            }


        }
    }
}
