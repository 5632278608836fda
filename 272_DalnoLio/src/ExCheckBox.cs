/*
 * CheckBox that drives the expansion of an enclosing BasicGridView: checking expands all its
 * records and unchecking collapses them. After construction it looks up the grid and then checks
 * itself, so the grid opens expanded. Unloaded detaches the three handlers and Loaded attaches
 * them again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DalnoLio
{
    public class ExCheckBox : CheckBox
    {
        BasicGridView _gridMain = null;
        public ExCheckBox()
        {
            this.Loaded += ExCheckBox_Loaded;
            this.Unloaded += ExCheckBox_Unloaded;
            this.Checked += ExCheckBox_Checked;
            this.Unchecked += ExCheckBox_Unchecked;

            // Deferred at Background priority so the lookup runs after the constructor returns
            // rather than inside it.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
                DependencyObject dp = ControlLib.ControlFunction.GetParentControl(this, typeof(BasicGridView));

                if (dp != null)
                    _gridMain = dp as BasicGridView;

                // Set after _gridMain is assigned, so the Checked handler raised here already has
                // the grid to expand; if IsChecked is already true, no Checked event fires.
                this.IsChecked = true;
            }));
        }

        private void ExCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_gridMain != null)
                _gridMain.Records.CollapseAll(true);
        }

        private void ExCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (_gridMain != null)
                _gridMain.Records.ExpandAll(true);
        }

        private void ExCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps each handler attached once, even though the constructor
            // already attached them.
            this.Unloaded -= ExCheckBox_Unloaded;
            this.Checked -= ExCheckBox_Checked;
            this.Unchecked -= ExCheckBox_Unchecked;
            this.Unloaded += ExCheckBox_Unloaded;
            this.Checked += ExCheckBox_Checked;
            this.Unchecked += ExCheckBox_Unchecked;
        }

        /// <summary>
        /// Detaches all three handlers, so the box no longer expands or collapses the grid after it
        /// is unloaded, until it is loaded again.
        /// </summary>
        private void ExCheckBox_Unloaded(object sender, RoutedEventArgs e)
        {

            this.Unloaded -= ExCheckBox_Unloaded;
            this.Checked -= ExCheckBox_Checked;
            this.Unchecked -= ExCheckBox_Unchecked;
            
        }
    }
}
