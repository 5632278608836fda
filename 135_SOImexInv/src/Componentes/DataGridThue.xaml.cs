/*
 * Tax-grid layout control whose code-behind only builds the XAML and offers a lazily cached Owner,
 * found through Window.GetWindow as the hosting FrmMain.
 */
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.Themes;
using System.Windows;
using Infragistics.Windows.Controls;

using DalnoLio;
using LorlaNor;
using SmErrorLib;
using Newtonsoft.Json;
using SOImexInv.Imex;

namespace SOImexInv.Componentes
{
    /// <summary>
    /// Interaction logic for DataGridThue.xaml
    /// </summary>
    public partial class DataGridThue : GridLayout
    {
        public DataGridThue()
        {
            InitializeComponent();
        }

        private FrmMain _owner = null;
        private FrmMain Owner
        {
            get
            {
                // The window is cached once found; the cast throws if the hosting window is not a
                // FrmMain.
                if (_owner == null)
                    _owner = (FrmMain)Window.GetWindow(this);
                return _owner;
            }
        }
    }
}
