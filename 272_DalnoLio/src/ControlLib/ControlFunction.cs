using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;

namespace DalnoLio.ControlLib
{
    /// <summary>
    /// Tree walking and small control helpers shared by DalnoLio's controls and the v4 modules.
    /// </summary>
    public static class ControlFunction
    {
        /// <summary>
        /// True when the control sits (logically) under a tab item that is not the selected one,
        /// i.e. it was unloaded because the user switched tabs, not because its window closed.
        /// </summary>
        public static bool IsTabChanged(FrameworkElement control)
        {
            DependencyObject current = control;
            while (current != null)
            {
                TabItem tab = current as TabItem;
                if (tab != null && !tab.IsSelected) return true;
                current = GetParent(current);
            }
            return false;
        }

        /// <summary>
        /// Merges the resource dictionary at the pack URI into the control's resources. A missing
        /// style assembly leaves the control with its own resources.
        /// </summary>
        public static void AddResource(FrameworkElement control, string resource)
        {
            if (control == null || string.IsNullOrEmpty(resource)) return;
            try
            {
                Uri uri = new Uri(resource, UriKind.RelativeOrAbsolute);
                if (control.Resources.MergedDictionaries.Any(d => d.Source != null && d.Source.Equals(uri))) return;
                control.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = uri });
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Strips the Vietnamese marks: "Đường số 1" gives "Duong so 1".
        /// </summary>
        public static string Cat_Dau(this string str)
        {
            if (string.IsNullOrEmpty(str)) return str;
            string decomposed = str.Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder(decomposed.Length);
            foreach (char c in decomposed)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
                sb.Append(c == 'đ' ? 'd' : c == 'Đ' ? 'D' : c);
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// The lookup box hosted in a grid cell's ControlHostEditor, or null.
        /// </summary>
        public static AutoCompleteTextBox GetAutoCompleteControl(ControlHostEditor e)
        {
            if (e == null) return null;
            return FindChild<AutoCompleteTextBox>(e);
        }

        /// <summary>
        /// The lookup box in a grid cell's editor, or null (the cell's ControlHostEditor, as the
        /// overload above; 135_SOImexInv FrmEdit passes the active cell).
        /// </summary>
        public static AutoCompleteTextBox GetAutoCompleteControl(Cell cell)
        {
            if (cell == null) return null;
            CellValuePresenter presenter = CellValuePresenter.FromCell(cell);
            return presenter == null ? null : GetAutoCompleteControl(presenter.Editor as ControlHostEditor);
        }

        /// <summary>
        /// The element itself or its nearest ancestor of the given type (derived types count).
        /// </summary>
        public static DependencyObject GetParentControl(DependencyObject childControl, Type typeParent)
        {
            return GetParentControl(childControl, new Type[] { typeParent });
        }

        public static DependencyObject GetParentControl(DependencyObject childControl, Type[] typeParents)
        {
            DependencyObject current = childControl;
            while (current != null)
            {
                Type t = current.GetType();
                if (typeParents.Any(p => p != null && p.IsAssignableFrom(t))) return current;
                current = GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Like GetParentControl, but follows the logical tree only, so it also works for content
        /// that is not shown (a tab that is not selected).
        /// </summary>
        public static DependencyObject GetParentControl2(FrameworkElement childControl, Type typeParent)
        {
            DependencyObject current = childControl;
            while (current != null)
            {
                if (typeParent.IsAssignableFrom(current.GetType())) return current;
                current = LogicalTreeHelper.GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// True when element is parentElement or lies inside it.
        /// </summary>
        public static bool IsRelated(DependencyObject parentElement, DependencyObject element)
        {
            if (parentElement == null || element == null) return false;
            DependencyObject current = element;
            while (current != null)
            {
                if (current == parentElement) return true;
                current = GetParent(current);
            }
            return false;
        }

        public static CellValuePresenter GetCellValuePresenter(DependencyObject element)
        {
            return GetParentControl(element, typeof(CellValuePresenter)) as CellValuePresenter;
        }

        /// <summary>
        /// Reads the bound source again into the target property.
        /// </summary>
        public static void RefreshSingleBinding(DependencyObject target, DependencyProperty dp)
        {
            if (target == null || dp == null) return;
            BindingExpressionBase be = BindingOperations.GetBindingExpressionBase(target, dp);
            if (be != null) be.UpdateTarget();
        }

        internal static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) return null;
            int count = (parent is Visual || parent is System.Windows.Media.Media3D.Visual3D) ? VisualTreeHelper.GetChildrenCount(parent) : 0;
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T ?? FindChild<T>(child);
                if (found != null) return found;
            }
            return null;
        }

        // Visual parent first; content that is not in a visual tree (popups, unloaded tabs) goes up
        // its logical parent.
        private static DependencyObject GetParent(DependencyObject current)
        {
            DependencyObject parent = null;
            if (current is Visual || current is System.Windows.Media.Media3D.Visual3D)
                parent = VisualTreeHelper.GetParent(current);
            if (parent == null)
                parent = LogicalTreeHelper.GetParent(current);
            if (parent == null)
            {
                FrameworkElement fe = current as FrameworkElement;
                if (fe != null) parent = fe.TemplatedParent;
            }
            return parent;
        }
    }
}
