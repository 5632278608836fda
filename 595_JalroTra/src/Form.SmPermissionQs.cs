using System.Windows;
using System.Windows.Controls;

namespace JalroTra
{
    /// <summary>
    /// The two content areas of a list window (428_SmPermissionQs FrmPermissionQs, FrmBookList:
    /// &lt;Sm:FormList.TopContainer&gt; holds the window's button bar, a ConfirmGridView, and
    /// &lt;Sm:FormList.BottomContainer&gt; the details or the grid). Setting either makes the window's
    /// content a DockPanel: the top area docked at the top, the bottom area filling the rest.
    /// </summary>
    public partial class Form
    {
        private DockPanel _containerPanel;
        private ContentControl _topContainerHost;
        private ContentControl _bottomContainerHost;

        /// <summary>What the top area of the window shows (the button bar).</summary>
        public object TopContainer
        {
            get { return _topContainerHost == null ? null : _topContainerHost.Content; }
            set
            {
                EnsureContainerPanel();
                _topContainerHost.Content = value;
            }
        }

        /// <summary>What the rest of the window, below the top area, shows.</summary>
        public object BottomContainer
        {
            get { return _bottomContainerHost == null ? null : _bottomContainerHost.Content; }
            set
            {
                EnsureContainerPanel();
                _bottomContainerHost.Content = value;
            }
        }

        private void EnsureContainerPanel()
        {
            if (_containerPanel != null)
                return;
            _containerPanel = new DockPanel { LastChildFill = true };
            _topContainerHost = new ContentControl { Focusable = false, IsTabStop = false };
            _bottomContainerHost = new ContentControl { Focusable = false, IsTabStop = false };
            DockPanel.SetDock(_topContainerHost, Dock.Top);
            _containerPanel.Children.Add(_topContainerHost);
            _containerPanel.Children.Add(_bottomContainerHost);
            Content = _containerPanel;
        }
    }
}
