using System.Windows;
using DalnoLio;

namespace SmVcLib4
{
    /// <summary>
    /// Base window of the v4 voucher entry screens (the twin of SmVoucherLib.FormTrans, on
    /// DalnoLio.Form). It holds so far only what the v4 libraries call: IsEditMode, which the
    /// voucher reminder tab (SmcbnvLib.Components.VcNhacviec) binds to.
    /// </summary>
    public class FormTrans : Form
    {
        public static readonly DependencyProperty IsEditModeProperty =
            DependencyProperty.Register("IsEditMode", typeof(bool), typeof(FormTrans), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// True while the voucher is being added or edited.
        /// </summary>
        public bool IsEditMode
        {
            get { return (bool)GetValue(IsEditModeProperty); }
            set { SetValue(IsEditModeProperty, value); }
        }
    }
}
