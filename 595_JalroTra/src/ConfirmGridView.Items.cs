using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace JalroTra
{
    public partial class ConfirmGridView
    {
        private ObservableCollection<GridViewItem> _items;
        private StackPanel _itemsPanel;

        /// <summary>
        /// Lines of content shown one below the other in the content row, above the OK/Cancel
        /// buttons.
        /// </summary>
        public ObservableCollection<GridViewItem> Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new ObservableCollection<GridViewItem>();
                    _items.CollectionChanged += Items_CollectionChanged;
                }
                return _items;
            }
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_itemsPanel == null)
            {
                _itemsPanel = new StackPanel { Orientation = Orientation.Vertical };
                Children.Add(_itemsPanel);
                Grid.SetRow(_itemsPanel, 0);
            }
            _itemsPanel.Children.Clear();
            foreach (GridViewItem item in _items)
            {
                // An item moved out of another panel is detached first.
                Panel old = item.Parent as Panel;
                if (old != null) old.Children.Remove(item);
                _itemsPanel.Children.Add(item);
            }
        }
    }

    /// <summary>One line of a ConfirmGridView's Items.</summary>
    public class GridViewItem : ContentControl
    {
        public GridViewItem()
        {
            Margin = new Thickness(0, 2, 0, 2);
            Focusable = false;
        }
    }
}
