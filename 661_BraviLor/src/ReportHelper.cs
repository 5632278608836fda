/*
 * Supplies two static helpers: the folder that holds this assembly, worked out on first use and
 * cached, and a depth-first search of a WPF visual tree for the first element of a given type.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Data.OleDb;
using System.Data.SqlClient;
using DevExpress.XtraReports.UI;
using System.Reflection;
using System.Reflection.Emit;
using DevExpress.Data.Filtering;

namespace BraviLor
{
    class ReportHelper
    {
        /// <summary>
        /// An empty string means the path has not been worked out yet.
        /// </summary>
        static string _apppath = "";
        internal static string AppPath
        {
            get
            {
                if (_apppath != "")
                    return _apppath;

                _apppath = System.Reflection.Assembly.GetAssembly(typeof(BraviLor.ReportHelper)).Location;
                // Location is the assembly's file path, and GetDirectoryName strips the file name
                // to leave its folder.
                _apppath = System.IO.Path.GetDirectoryName(_apppath);
                return _apppath;
            }
        }
        #region 지원 Method

        /// <summary>
        /// Returns parent itself when it is a T; otherwise it returns the first T found
        /// depth-first, or null.
        /// </summary>
        internal static DependencyObject FindChild<T>(DependencyObject parent) where T : UIElement
        {
            if (parent == null)
                return null;
            if (parent is T)
                return parent;

            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                // The first child subtree that yields a match wins, so earlier children take
                // priority over later ones.
                var child = FindChild<T>(VisualTreeHelper.GetChild(parent, i));
                if (child != null)
                    return child;
            }
            return null;
        }
        #endregion
    }
}
