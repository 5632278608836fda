using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Britevex.Languages;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra.ControlLib;
using SmErrorLib;
using SysLib;

namespace JalroTra
{
    /// <summary>
    /// Base window of the modules (written from its callers; no copy of it is in the tree). It
    /// translates its captions from Lang\&lt;LanguageID&gt;.xml when it loads, moves focus on with
    /// Enter, closes with Escape when EscToClose is set, and lets a window decide which lookup
    /// boxes and grid cells take focus and how a lookup list is filtered.
    /// </summary>
    public partial class Form : Window
    {
        private LanguageProvider _languageProvider;
        private List<AutoCompleteTextBox> _pendingDmFix;
        private bool _disableAltF4;

        public Form()
        {
            IsCancel = true;
            ActiveMainForm = true;
            DisplayLanguage = StartupBase.M_LAN;
            BindingSysObj = StartupBase.SysObj;
            Loaded += Form_Loaded;
        }

        #region Properties
        /// <summary>
        /// Id of the window in the caption files (Lang\&lt;LanguageID&gt;.xml) and, by default, in
        /// the help links. Empty means the captions are not translated.
        /// </summary>
        public string LanguageID { get; set; }

        /// <summary>
        /// Language the captions are shown in ("V", "E"); starts as StartupBase.M_LAN.
        /// </summary>
        public string DisplayLanguage { get; set; }

        /// <summary>
        /// The SysObject the window works with; starts as StartupBase.SysObj.
        /// </summary>
        public SysObject BindingSysObj { get; set; }

        /// <summary>
        /// True until the window confirms its work; the caller reads it after ShowDialog.
        /// </summary>
        public bool IsCancel { get; set; }

        /// <summary>
        /// Set by the caller when the window only shows its data.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// When true, Escape that no control has handled closes the window.
        /// </summary>
        public bool EscToClose { get; set; }

        /// <summary>
        /// When true (the default), the application's main window is brought back to the front
        /// after this one closes.
        /// </summary>
        public bool ActiveMainForm { get; set; }

        /// <summary>
        /// Translates the captions of this window; GetLanguageString supplies the value of a code
        /// met in a caption.
        /// </summary>
        public LanguageProvider LanguageProvider
        {
            get
            {
                if (_languageProvider == null)
                {
                    _languageProvider = new LanguageProvider();
                    _languageProvider.GetCodeValue += GetLanguageString;
                }
                return _languageProvider;
            }
        }

        public static SysObject SysObj
        {
            get { return StartupBase.SysObj; }
        }

        protected static bool IsVie
        {
            get { return StartupBase.IsVie; }
        }
        #endregion

        #region Language
        /// <summary>
        /// Value of a code ("[M_MA_NT]") met in a translated caption; by default the code itself.
        /// </summary>
        public virtual string GetLanguageString(string code, string language)
        {
            return code;
        }

        public void ChangeLanguage(string language)
        {
            ChangeLanguage(language, this);
        }

        /// <summary>
        /// Translates obj (the window or a part of it) from the caption file of LanguageID.
        /// </summary>
        public void ChangeLanguage(string language, Visual obj)
        {
            if (obj == null || string.IsNullOrEmpty(LanguageID) || DesignerProperties.GetIsInDesignMode(this))
                return;
            try
            {
                LanguageProvider.ChangeLanguage(obj, LanguageID, string.IsNullOrEmpty(language) ? StartupBase.M_LAN : language);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public void SetLanguage(string language)
        {
            DisplayLanguage = language;
            ChangeLanguage(language);
        }

        /// <summary>
        /// Opens the caption editor on the file of LanguageID.
        /// </summary>
        public virtual void EditLanguage()
        {
            if (string.IsNullOrEmpty(LanguageID))
                return;
            try
            {
                if (LanguageProvider.Editor == null)
                    LanguageProvider.Editor = new XmlLanguageEditor();
                LanguageProvider.EditLanguage(this, LanguageID);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            LoadIcon(this);
            ChangeLanguage(DisplayLanguage);
            if (_pendingDmFix == null)
                return;
            List<AutoCompleteTextBox> pending = _pendingDmFix;
            _pendingDmFix = null;
            foreach (AutoCompleteTextBox txt in pending)
                txt.DoUpdateDmFix();
        }
        #endregion

        #region Icon, closing
        /// <summary>
        /// Gives the window the main window's icon, or else the icon of the running program.
        /// </summary>
        public static void LoadIcon(Window window)
        {
            if (window == null || window.Icon != null)
                return;
            try
            {
                Window main = Application.Current != null ? Application.Current.MainWindow : null;
                if (main != null && main != window && main.Icon != null)
                {
                    window.Icon = main.Icon;
                    return;
                }
                Assembly entry = Assembly.GetEntryAssembly();
                if (entry == null)
                    return;
                using (System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(entry.Location))
                {
                    if (icon == null)
                        return;
                    BitmapSource source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    source.Freeze();
                    window.Icon = source;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Alt+F4 no longer closes the window; it closes from code only.
        /// </summary>
        public void DisableAltF4()
        {
            _disableAltF4 = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (!ActiveMainForm || Application.Current == null)
                return;
            Window main = Application.Current.MainWindow;
            if (main != null && main != this && main.IsVisible)
                main.Activate();
        }
        #endregion

        #region Keyboard
        /// <summary>
        /// Decides whether Enter on this control moves focus to the next one. By default only the
        /// plain one-line text boxes and the library's own editors pass it on; combo boxes, check
        /// boxes, buttons and grids keep their Enter.
        /// </summary>
        protected virtual bool IsEnterToPassObject(object sender)
        {
            UIElement element = sender as UIElement;
            if (element == null || !element.IsEnabled)
                return false;
            TextBox textBox = sender as TextBox;
            if (textBox != null && textBox.AcceptsReturn)
                return false;
            Type type = sender.GetType();
            return type == typeof(TextBox) || type == typeof(PasswordBox) || type == typeof(AutoCompleteTextBox)
                || type == typeof(NumericTextBox) || type == typeof(ExRateTextBox) || type == typeof(DateTextBox);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (_disableAltF4 && e.Key == Key.System && e.SystemKey == Key.F4)
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Runs after the focused control has seen the key, so a lookup box has already checked
        /// what was typed.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
                return;
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key == Key.Enter && (Keyboard.Modifiers == ModifierKeys.None || Keyboard.Modifiers == ModifierKeys.Alt))
                PassEnter(e);
            else if (key == Key.Escape && Keyboard.Modifiers == ModifierKeys.None && EscToClose)
            {
                e.Handled = true;
                Close();
            }
        }

        private void PassEnter(KeyEventArgs e)
        {
            DependencyObject focused = Keyboard.FocusedElement as DependencyObject;
            if (focused == null || ControlFunction.GetParentControl(focused, typeof(DataPresenterBase)) != null)
                return;
            // The control a window knows by name is the lookup box or the editor, not the text box
            // inside its template.
            AutoCompleteTextBox lookup = ControlFunction.GetParentControl(focused, typeof(AutoCompleteTextBox)) as AutoCompleteTextBox;
            if (lookup != null && lookup.IsShowGrid)
                return;
            object sender = (object)lookup ?? ControlFunction.GetParentControl(focused, typeof(ValueEditor)) ?? focused;
            if (!IsEnterToPassObject(sender))
                return;
            UIElement element = Keyboard.FocusedElement as UIElement;
            if (element != null && element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)))
                e.Handled = true;
        }
        #endregion

        #region Lookup boxes and grid cells
        /// <summary>
        /// Applies the fixed-catalogue mode of a lookup box (one allowed row: the box takes it and
        /// locks). In a window that has not loaded yet this waits for Loaded.
        /// </summary>
        public static void UpdateDmFix(Window parent, AutoCompleteTextBox txt)
        {
            if (txt == null || !txt.IsDmFix)
                return;
            Form form = parent as Form;
            if (form != null && !form.IsLoaded)
            {
                if (form._pendingDmFix == null)
                    form._pendingDmFix = new List<AutoCompleteTextBox>();
                if (!form._pendingDmFix.Contains(txt))
                    form._pendingDmFix.Add(txt);
                return;
            }
            txt.DoUpdateDmFix();
        }

        /// <summary>
        /// Whether the lookup box may take focus: by default when it is editable, enabled and not
        /// marked to be skipped.
        /// </summary>
        protected internal virtual bool OnCanFocus(AutoCompleteTextBox txt)
        {
            return !txt.IsReadOnly && txt.TextInOutput.IsEnabled && !txt.IsSkipFocus;
        }

        /// <summary>
        /// Whether a grid cell may be edited; a window refuses the cells it wants to keep.
        /// </summary>
        protected internal virtual bool OnCanFocus(Cell cell)
        {
            return true;
        }

        /// <summary>
        /// Lets a window rewrite the filter of the lookup list listId; by default it is kept.
        /// </summary>
        protected internal virtual string OnCustomAutoCompletextFilter(AutoCompleteTextBox txt, string listId, string filter)
        {
            return filter;
        }
        #endregion

        #region Tree search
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
                if (found != null)
                    return found;
                current = GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// Like FindParent, but also climbs from a template part to the control it belongs to,
        /// and returns the element itself when it is a T.
        /// </summary>
        public static T FindParentOrTemplateParentOf<T>(DependencyObject element) where T : DependencyObject
        {
            DependencyObject current = element;
            while (current != null)
            {
                T found = current as T;
                if (found != null)
                    return found;
                FrameworkElement fe = current as FrameworkElement;
                current = fe != null && fe.TemplatedParent != null ? fe.TemplatedParent : GetParent(current);
            }
            return null;
        }

        /// <summary>
        /// The first element of type T named name below this window.
        /// </summary>
        public T FindChild<T>(string name) where T : DependencyObject
        {
            return FindChild<T>(this, name);
        }

        /// <summary>
        /// The first element of type T named name below parent, searching the visual tree and,
        /// for parts not shown yet, the logical tree.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string name) where T : DependencyObject
        {
            if (parent == null)
                return null;
            List<DependencyObject> children = new List<DependencyObject>();
            if (parent is Visual || parent is System.Windows.Media.Media3D.Visual3D)
            {
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                    children.Add(VisualTreeHelper.GetChild(parent, i));
            }
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                DependencyObject d = child as DependencyObject;
                if (d != null && !children.Contains(d))
                    children.Add(d);
            }
            foreach (DependencyObject child in children)
            {
                T found = child as T;
                FrameworkElement fe = child as FrameworkElement;
                if (found != null && (string.IsNullOrEmpty(name) || (fe != null && fe.Name == name)))
                    return found;
                found = FindChild<T>(child, name);
                if (found != null)
                    return found;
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
        #endregion
    }
}
