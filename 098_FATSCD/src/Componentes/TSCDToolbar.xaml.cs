/*
 * Declares a toolbar panel whose children come from XAML, and an interface for actions named by
 * strings.
 */
using System.Windows;
using System.Windows.Controls;
using LorlaNor;

namespace FATSCD.Componentes
{
    /// <summary>
    /// TSCDToolbar.xaml 的交互逻辑
    /// </summary>
    public partial class TSCDToolbar : StackPanel
    {
        public TSCDToolbar()
        {
            // Loads the children declared in the XAML into this panel.
            InitializeComponent();
        }
    }

    interface IComAction
    {
        void DoAction(string action);
    }
}
