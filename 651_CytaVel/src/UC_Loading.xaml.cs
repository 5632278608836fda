/*
 * WPF user control whose code only builds its XAML-defined content in the constructor.
 */
using System.Windows.Controls;

namespace CytaVel
{
    /// <summary>
    /// UC_Loading.xaml 的交互逻辑
    /// </summary>
    public partial class UC_Loading : UserControl
    {
        public UC_Loading()
        {
            InitializeComponent();
        }
    }
}
