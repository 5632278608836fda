/*
 * The constructor only calls InitializeComponent, which builds the control from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace CytaVel
{
    /// <summary>
    /// Interaction logic for UC_Loading.xaml
    /// </summary>
    public partial class UC_Loading : UserControl
    {
        public UC_Loading()
        {
            this.InitializeComponent();
        }
    }
}
