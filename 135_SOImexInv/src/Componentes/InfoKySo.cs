/*
 * Code-behind for a grid panel whose DataContext is a DataView; it exposes the view's first row
 * and the FrmMain window hosting it.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;

using DalnoLio;
using SeldaVia;

namespace SOImexInv.Componentes
{
    /// <summary>
    /// Interaction logic for InfoKySo.xaml
    /// </summary>
    public partial class InfoKySo : GridLayout
    {
        FrmMain _owner = null;
        new FrmMain Owner
        {
            get
            {
                if (_owner == null)
                    _owner = (FrmMain)Window.GetWindow(this);

                return _owner;
            }
        }

        /// <summary>
        /// Needs a DataView with at least one row; otherwise this getter throws.
        /// </summary>
        DataRowView Data { get { DataView dr = DataContext as DataView; return dr[0]; } }

        public InfoKySo()
        {
            InitializeComponent();
        }


    }
}
