/*
 * Code-behind for a GridLayout-derived control whose constructor only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;


using Obj = DalnoLio.StartupBase;
using DalnoLio;
using Infragistics.Windows.Editors;

namespace Glsdkcth
{
    public partial class ComFunc : GridLayout
    {
        public ComFunc()
        {
            InitializeComponent();
        }
    }
}
