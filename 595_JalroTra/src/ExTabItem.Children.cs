using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace JalroTra
{
    /// <summary>
    /// The children written inside an ExTabItem in XAML. One child is the tab's Content, as in any
    /// tab item; several (a filter tab with a group box per section) are shown one below the other.
    /// </summary>
    [ContentProperty("Children")]
    public partial class ExTabItem
    {
        private ObservableCollection<object> _children;
        private StackPanel _childrenPanel;

        public ObservableCollection<object> Children
        {
            get
            {
                if (_children == null)
                {
                    _children = new ObservableCollection<object>();
                    _children.CollectionChanged += Children_CollectionChanged;
                }
                return _children;
            }
        }

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Detach every child from where it stood before it is placed again.
            Content = null;
            if (_childrenPanel != null)
                _childrenPanel.Children.Clear();
            if (_children.Count == 1)
            {
                Content = _children[0];
                return;
            }
            if (_children.Count == 0)
                return;
            if (_childrenPanel == null)
                _childrenPanel = new StackPanel { Orientation = Orientation.Vertical };
            foreach (object child in _children)
            {
                UIElement element = child as UIElement;
                _childrenPanel.Children.Add(element ?? new ContentPresenter { Content = child });
            }
            Content = _childrenPanel;
        }
    }
}
