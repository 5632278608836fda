/*
 * Supplies two static helpers: the directory of the assembly containing ReportHelper, computed
 * once and cached, and a depth-first search of a WPF visual tree for the first element of type T.
 */
namespace BraviLor
{
    class ReportHelper
    {
        static string _apppath = "";
        internal static string AppPath
        {
            get
            {
                // An empty string marks the path as not yet computed.
                if (_apppath != "")
                    return _apppath;
                else
                {
                    _apppath = System.Reflection.Assembly.GetAssembly(typeof(ReportHelper)).Location;
                    _apppath = System.IO.Path.GetDirectoryName(_apppath);
                    return _apppath;
                }
            }
        }

        internal static System.Windows.DependencyObject FindChild<T>(System.Windows.DependencyObject parent) where T : System.Windows.UIElement
        {
            if (parent == null) return null;

            // The starting object itself counts as a match.
            if (parent is T) return parent;

            int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                // Children are searched recursively in index order, so the first match in
                // pre-order is returned.
                System.Windows.DependencyObject item = FindChild<T>(System.Windows.Media.VisualTreeHelper.GetChild(parent, i));
                if (item != null) return item;
            }
            return null;
        }
    }
}
