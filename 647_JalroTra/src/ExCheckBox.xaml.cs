/*
 * A checkbox that expands every record of the enclosing BasicGridView when checked and collapses
 * every record when unchecked. The ancestor grid is looked up after construction. Once it is
 * found, the box is set checked, which raises Checked and so expands the grid.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace JalroTra
{
    public class ExCheckBox : CheckBox
    {
        /// <summary>
        /// Stays null until the deferred lookup finds a BasicGridView ancestor; both handlers do
        /// nothing while it is null.
        /// </summary>
        BasicGridView _gridMain;
        public ExCheckBox()
        	: base()
        {
            this.Unloaded += new RoutedEventHandler(ExCheckBox_Unloaded);
            this.Checked += new RoutedEventHandler(ExCheckBox_Checked);
            this.Unchecked += new RoutedEventHandler(ExCheckBox_Unchecked);
            // The lookup is queued at Background priority because during construction the control
            // is not yet in the visual tree, so no parent could be found.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(() => 
                {
                   DependencyObject _parentobj = ControlLib.ControlFunction.GetParentControl(this, typeof(BasicGridView));
                   if (_parentobj != null)
                   {
                        _gridMain = _parentobj as BasicGridView;
                   }
                   this.IsChecked = true;
                }
            ));
        }

        void ExCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_gridMain != null)
            {
                _gridMain.Records.CollapseAll(true);
            }
        }

        void ExCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (_gridMain != null)
            {
                _gridMain.Records.ExpandAll(true);
            }
        }

        /// <summary>
        /// Detaches all three handlers, itself included, so after its first unload the box no
        /// longer drives the grid.
        /// </summary>
        void ExCheckBox_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Unloaded -= new RoutedEventHandler(ExCheckBox_Unloaded);
            this.Checked -= new RoutedEventHandler(ExCheckBox_Checked);
            this.Unchecked -= new RoutedEventHandler(ExCheckBox_Unchecked);
        }
    }
}
