using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio.ControlLib;

namespace DalnoLio
{
    /// <summary>
    /// Base window of the v4 modules. It gives every window the application icon, translates its
    /// captions when LanguageID is set, moves focus on with Enter, and copies and pastes blocks of
    /// grid cells (Ctrl+C / Ctrl+V) through the paste hooks a window may override.
    /// </summary>
    public class Form : Window
    {
        private LanguageTranslate translator;

        public Form()
        {
            IsCancel = true;
            ActiveMainForm = true;
            DisplayLanguage = StartupBase.M_LAN;
            BindingSysObj = StartupBase.SysObj;
            Loaded += Form_Loaded;
        }

        #region Properties
        /// <summary>Window id of the caption table; empty means the window is not translated.</summary>
        public string LanguageID { get; set; }

        /// <summary>Language the captions are shown in ("V", "E").</summary>
        public string DisplayLanguage { get; set; }

        public SysLib.SysObject BindingSysObj { get; set; }

        /// <summary>
        /// True until the window confirms its work; callers read it after ShowDialog.
        /// </summary>
        public bool IsCancel { get; set; }

        /// <summary>
        /// Set by the caller when the window only shows its data.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// When true, the application's main window is brought back to the front after this one
        /// closes.
        /// </summary>
        public bool ActiveMainForm { get; set; }

        protected static bool IsVie
        {
            get { return StartupBase.IsVie; }
        }
        #endregion

        #region Icon, language
        public void LoadIcon()
        {
            LoadIcon(this);
        }

        /// <summary>
        /// Gives the window the main window's icon, or else the icon of the running program.
        /// </summary>
        public static void LoadIcon(Window window)
        {
            if (window == null || window.Icon != null) return;
            try
            {
                Window main = Application.Current != null ? Application.Current.MainWindow : null;
                if (main != null && main != window && main.Icon != null)
                {
                    window.Icon = main.Icon;
                    return;
                }
                Assembly entry = Assembly.GetEntryAssembly();
                if (entry == null) return;
                using (System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(entry.Location))
                {
                    if (icon == null) return;
                    BitmapSource source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    source.Freeze();
                    window.Icon = source;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Value of a code ("[M_MA_NT]") met in a translated caption. By default the code itself.
        /// </summary>
        public virtual string GetLanguageString(string code, string language)
        {
            return code;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            LoadIcon(this);
            ChangeLanguage();
        }

        /// <summary>
        /// Translates the window again in its DisplayLanguage, as it is when it loads (the modules call it
        /// after changing captions in code).
        /// </summary>
        public void ChangeLanguage()
        {
            if (string.IsNullOrEmpty(LanguageID) || DesignerProperties.GetIsInDesignMode(this)) return;
            try
            {
                if (translator == null)
                {
                    translator = new LanguageTranslate();
                    translator.GetCodeValue += GetLanguageString;
                }
                translator.ChangeLanguage(this, LanguageID, string.IsNullOrEmpty(DisplayLanguage) ? StartupBase.M_LAN : DisplayLanguage);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (!ActiveMainForm || Application.Current == null) return;
            Window main = Application.Current.MainWindow;
            if (main != null && main != this && main.IsVisible) main.Activate();
        }
        #endregion

        #region Keyboard
        /// <summary>
        /// Decides whether Enter on this control moves focus to the next one. By default it does
        /// for the text boxes, lookup boxes and text editors; buttons, multi-line text, combo and
        /// check editors, other controls and anything inside a grid keep their Enter. Windows add
        /// their own controls by overriding.
        /// </summary>
        protected virtual bool IsEnterToPassObject(object sender)
        {
            DependencyObject d = sender as DependencyObject;
            if (d == null || ControlFunction.GetParentControl(d, typeof(DataPresenterBase)) != null) return false;
            TextBox tb = sender as TextBox;
            if (tb != null) return !tb.AcceptsReturn;
            if (sender is AutoCompleteTextBox) return true;
            if (sender is XamComboEditor || sender is XamCheckEditor) return false;
            return sender is ValueEditor;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Handled) return;
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key == Key.Enter && Keyboard.Modifiers == ModifierKeys.None)
                PassEnter(e);
            else if (Keyboard.Modifiers == ModifierKeys.Control && (key == Key.C || key == Key.V))
                CopyPasteGrid(e, key == Key.V);
            else if (key == Key.Escape && Keyboard.Modifiers == ModifierKeys.None)
                EscapeGridCell(e);
        }

        private void PassEnter(KeyEventArgs e)
        {
            DependencyObject focused = Keyboard.FocusedElement as DependencyObject;
            if (focused == null) return;
            // An open lookup list takes Enter itself.
            AutoCompleteTextBox lookup = ControlFunction.GetParentControl(focused, typeof(AutoCompleteTextBox)) as AutoCompleteTextBox;
            if (lookup != null && lookup.IsShowGrid) return;
            // The control a window knows by name is the editor or lookup box, not its inner text box.
            object sender = (object)lookup ?? ControlFunction.GetParentControl(focused, typeof(ValueEditor)) ?? focused;
            if (!IsEnterToPassObject(sender)) return;
            UIElement element = Keyboard.FocusedElement as UIElement;
            if (element != null && element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)))
                e.Handled = true;
        }

        private static BasicGridView GetFocusedGrid()
        {
            return ControlFunction.GetParentControl(Keyboard.FocusedElement as DependencyObject, typeof(BasicGridView)) as BasicGridView;
        }

        private void EscapeGridCell(KeyEventArgs e)
        {
            BasicGridView grid = GetFocusedGrid();
            if (grid == null || grid.ActiveCell == null || !grid.ActiveCell.IsInEditMode) return;
            CellMatrix.EscapeActiceCell(grid);
            e.Handled = true;
        }
        #endregion

        #region Copy and paste of grid cells
        private void CopyPasteGrid(KeyEventArgs e, bool paste)
        {
            BasicGridView grid = GetFocusedGrid();
            if (grid == null || (grid.ActiveCell != null && grid.ActiveCell.IsInEditMode)) return;
            if (!paste)
            {
                if (grid.SelectedItems.Cells.Count == 0) return;
                CellMatrix.Create(grid).CopyOut();
                e.Handled = true;
                return;
            }
            int firstRecord = grid.ActiveCell != null ? grid.ActiveCell.Record.Index : -1;
            CellMatrix cells = CellMatrix.PasteIn(grid);
            if (cells == null) return;
            e.Handled = true;
            PasteValuesIn(cells, firstRecord);
        }

        private void PasteValuesIn(CellMatrix cells, int firstRecord)
        {
            OnPrepairPasteValuesIn(cells);
            if (cells.HasError) return;
            for (int line = 0; line < cells.RecordCount; line++)
            {
                DataPastedValue[] values = cells.Columns.SelectMany(c => c.Where(v => v.Line == line)).ToArray();
                if (values.Length == 0) continue;
                PasteLineArgs args = new PasteLineArgs(cells.DataGrid, firstRecord + line, values);
                OnPastingLine(args);
                if (args.ErrCodelist.HasError) cells.Errlist.Merge(args.ErrCodelist);
            }
            if (cells.HasError) ShowPasteErrors(cells);
            OnCompletedPasteValuesIn(cells);
        }

        /// <summary>
        /// Runs before any line is pasted. Windows add the codes they reject with
        /// cells.AddErrorCode; when there are any, they are shown and nothing is pasted.
        /// </summary>
        protected virtual void OnPrepairPasteValuesIn(CellMatrix cells)
        {
            if (cells.HasError) ShowPasteErrors(cells);
        }

        /// <summary>
        /// Pastes one clipboard line into the record at e.RecordIndex, field by field, leaving
        /// fields that cannot be edited. A window that handles the line itself sets e.Handled.
        /// </summary>
        protected virtual void OnPastingLine(PasteLineArgs e)
        {
            if (e.Handled || e.DataGrid == null) return;
            if (e.RecordIndex < 0 || e.RecordIndex >= e.DataGrid.Records.Count) return;
            DataRecord record = e.DataGrid.Records[e.RecordIndex] as DataRecord;
            if (record == null) return;
            foreach (DataPastedValue value in e.Values)
            {
                if (value.Field == null || value.Field.Settings.AllowEdit == false) continue;
                record.Cells[value.Field].Value = value.Value;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Runs after the last line; windows clear what they loaded for the paste.
        /// </summary>
        protected virtual void OnCompletedPasteValuesIn(CellMatrix cells)
        {
        }

        private void ShowPasteErrors(CellMatrix cells)
        {
            string text = string.Join(Environment.NewLine, cells.Errlist.GetErrorCode());
            ExMessageBox.Show(text, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        #endregion

        /// <summary>
        /// The nearest ancestor of type T in the visual tree (or the logical tree where the visual
        /// one ends).
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject current = child == null ? null : GetParent(child);
            while (current != null)
            {
                T found = current as T;
                if (found != null) return found;
                current = GetParent(current);
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            DependencyObject parent = null;
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
                parent = VisualTreeHelper.GetParent(element);
            return parent ?? LogicalTreeHelper.GetParent(element);
        }

        /// <summary>
        /// The nearest ancestor of type T, going up the visual tree and through template parents
        /// (so an editor is found from a part of its template).
        /// </summary>
        public static T FindParentOrTemplateParentOf<T>(DependencyObject element) where T : DependencyObject
        {
            DependencyObject current = element;
            while (current != null)
            {
                T found = current as T;
                if (found != null) return found;
                DependencyObject next = null;
                FrameworkElement fe = current as FrameworkElement;
                if (fe != null && fe.TemplatedParent != null) next = fe.TemplatedParent;
                else if (current is Visual || current is System.Windows.Media.Media3D.Visual3D) next = VisualTreeHelper.GetParent(current);
                if (next == null) next = LogicalTreeHelper.GetParent(current);
                current = next;
            }
            return null;
        }
    }
}
