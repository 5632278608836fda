/*
 * TextBlock whose Text is replaced by Text2 each time Text2 changes to a non-empty value while
 * StartupBase.IsVie is false, plus a boolean IsHeaderPrefixArea property.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalnoLio
{
    public class ExTextBlock : TextBlock
    {
        public bool IsHeaderPrefixArea // 區域用的
        {
            get { return (bool)GetValue(IsHeaderPrefixAreaProperty); }
            set { SetValue(IsHeaderPrefixAreaProperty, value); }
        }
        /// <summary>
        /// Registered as a dependency property with default false, so styles and bindings can set
        /// or read it.
        /// </summary>
        public static readonly DependencyProperty IsHeaderPrefixAreaProperty =
            DependencyProperty.Register("IsHeaderPrefixArea", typeof(bool), typeof(ExTextBlock), new UIPropertyMetadata(false));

        string _text2;

        public string Text2
        {
            get { return (_text2); }
            set
            {
                if (_text2 == value)
                    return;
                _text2 = value;
                Onchange();
            }
        }

        private void Onchange()
        {
            if (StartupBase.IsVie == false)
            {
                if (!string.IsNullOrEmpty(this.Text2))
                    this.Text = this.Text2;
            }


        }
    }
}
