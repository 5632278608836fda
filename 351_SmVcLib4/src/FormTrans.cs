using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmDefine;
using SysObject = SysLib.SysObject;

namespace SmVcLib4
{
    /// <summary>
    /// Base window of the v4 voucher entry screens (the twin of SmVoucherLib.FormTrans, on
    /// DalnoLio.Form). It puts the voucher toolbar above the window's
    /// own content and turns its buttons and shortcut keys into the Cm_* events the window
    /// handles (V_Moi, V_Sua, V_Nhan, ...): a button shows only when its event has a handler, and
    /// while the voucher is edited (IsEditMode, bound by the window) only Save and Cancel are
    /// enabled. The voucher data itself is StartUpTrans.DsTrans. The voucher reminder tab
    /// (SmcbnvLib.Components.VcNhacviec) binds to IsEditMode too.
    /// </summary>
    public partial class FormTrans : Form
    {
        public delegate void Execute();
        public delegate void OnEditMode(object sender, string menuItemName, RoutedEventArgs e);

        /// <summary>
        /// The action the voucher window is doing (add, edit, view, ...); the window sets it.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;

        /// <summary>
        /// State of the voucher shown that the window and its bindings read, such as DacoPNC (a
        /// receipt that already has cost vouchers, whose lines are then locked).
        /// </summary>
        public static VoucherData VcData = new VoucherData();

        private readonly Dictionary<string, Execute> handlers = new Dictionary<string, Execute>();
        private readonly VoucherToolBar toolbar;
        private readonly DockPanel layoutRoot;

        public FormTrans()
        {
            M_LAN = StartupBase.M_LAN;
            toolbar = new VoucherToolBar(this);
            DockPanel.SetDock(toolbar, Dock.Top);
            layoutRoot = new DockPanel { LastChildFill = true };
            layoutRoot.Children.Add(toolbar);
            Content = layoutRoot;
            Loaded += FormTrans_Loaded;
        }

        #region Properties
        public static readonly DependencyProperty IsEditModeProperty = DependencyProperty.Register("IsEditMode", typeof(bool), typeof(FormTrans),
            new FrameworkPropertyMetadata(false, (d, e) => ((FormTrans)d).IsEditModeChanged()));

        /// <summary>
        /// True while the voucher is being added or edited; windows bind it to their
        /// IsInEditMode flag.
        /// </summary>
        public bool IsEditMode
        {
            get { return (bool)GetValue(IsEditModeProperty); }
            set { SetValue(IsEditModeProperty, value); }
        }

        public static readonly DependencyProperty IsEInvoiceProperty = DependencyProperty.Register("IsEInvoice", typeof(bool), typeof(FormTrans),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// True when the current voucher is an electronic invoice.
        /// </summary>
        public bool IsEInvoice
        {
            get { return (bool)GetValue(IsEInvoiceProperty); }
            set { SetValue(IsEInvoiceProperty, value); }
        }

        /// <summary>
        /// Language of the window ("V" or "E"); starts as StartupBase.M_LAN.
        /// </summary>
        public string M_LAN { get; set; }

        /// <summary>
        /// The module's startup, handed over by its Run.
        /// </summary>
        public StartUpTrans StartUpMain { get; set; }

        public VoucherToolBar Toolbar
        {
            get { return toolbar; }
        }

        public static SysObject SysO
        {
            get { return StartupBase.SysObj; }
        }

        /// <summary>
        /// The header controls the window shows the series, date, number and currency in; set in
        /// the window's constructor after InitializeComponent.
        /// </summary>
        public AutoCompleteTextBox C_QS { get; set; }
        public DateTextBox C_NgayHT { get; set; }
        public Control C_So_ct { get; set; }
        public Control C_Ma_nt { get; set; }

        /// <summary>
        /// True while the window saves the loaded vouchers one after the other (the toolbar menu's
        /// save-all); a window skips its interactive checks then.
        /// </summary>
        public bool IsSequenceSave { get; private set; }

        /// <summary>
        /// Set once the window has started closing.
        /// </summary>
        public bool IsClosing { get; set; }

        public System.Data.DataTableCollection Tables
        {
            get { return StartUpTrans.DsTrans == null ? new System.Data.DataSet().Tables : StartUpTrans.DsTrans.Tables; }
        }

        internal System.Data.DataTable TablePh
        {
            get { return Tables.Count > 0 ? Tables[0] : new System.Data.DataTable(); }
        }
        #endregion

        #region Events
        public event OnEditMode EditModeEnded;

        public event Execute Cm_Moi { add { AddHandler("Moi", value); } remove { RemoveHandler("Moi", value); } }
        public event Execute Cm_Sua { add { AddHandler("Sua", value); } remove { RemoveHandler("Sua", value); } }
        public event Execute Cm_Nhan { add { AddHandler("Nhan", value); } remove { RemoveHandler("Nhan", value); } }
        public event Execute Cm_Copy { add { AddHandler("Copy", value); } remove { RemoveHandler("Copy", value); } }
        public event Execute Cm_Huy { add { AddHandler("Huy", value); } remove { RemoveHandler("Huy", value); } }
        public event Execute Cm_In { add { AddHandler("In", value); } remove { RemoveHandler("In", value); } }
        public event Execute Cm_Xoa { add { AddHandler("Xoa", value); } remove { RemoveHandler("Xoa", value); } }
        public event Execute Cm_Tim { add { AddHandler("Tim", value); } remove { RemoveHandler("Tim", value); } }
        public event Execute Cm_Xem { add { AddHandler("Xem", value); } remove { RemoveHandler("Xem", value); } }
        public event Execute Cm_Dau { add { AddHandler("Dau", value); } remove { RemoveHandler("Dau", value); } }
        public event Execute Cm_Truoc { add { AddHandler("Truoc", value); } remove { RemoveHandler("Truoc", value); } }
        public event Execute Cm_Sau { add { AddHandler("Sau", value); } remove { RemoveHandler("Sau", value); } }
        public event Execute Cm_Cuoi { add { AddHandler("Cuoi", value); } remove { RemoveHandler("Cuoi", value); } }

        private void AddHandler(string action, Execute value)
        {
            Execute h;
            handlers.TryGetValue(action, out h);
            handlers[action] = (Execute)Delegate.Combine(h, value);
            toolbar.UpdateState();
        }

        private void RemoveHandler(string action, Execute value)
        {
            Execute h;
            if (!handlers.TryGetValue(action, out h)) return;
            h = (Execute)Delegate.Remove(h, value);
            if (h == null) handlers.Remove(action); else handlers[action] = h;
            toolbar.UpdateState();
        }

        internal bool HasHandler(string action)
        {
            return handlers.ContainsKey(action);
        }

        /// <summary>
        /// Runs a toolbar action: raises its Cm_ event when the action is allowed now, and tells
        /// the window through EditModeEnded when the action leaves it outside edit mode (after a
        /// save, a cancel, a delete or a move to another voucher).
        /// </summary>
        internal void RunAction(string action)
        {
            Execute h;
            if (!handlers.TryGetValue(action, out h) || !toolbar.IsActionEnabled(action)) return;
            try
            {
                if (action == "Xoa" && !CheckCanDelete()) return;
                h();
                toolbar.UpdateState();
                switch (action)
                {
                    case "Nhan": case "Huy": case "Xoa":
                    case "Dau": case "Truoc": case "Sau": case "Cuoi":
                        if (!IsEditMode && EditModeEnded != null)
                            EditModeEnded(this, "V_" + action, new RoutedEventArgs());
                        break;
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        #region Overridables
        protected virtual void OnIsEditModeChanged()
        {
        }

        /// <summary>
        /// Runs a toolbar-menu action ("COPY", "DEL") on the lines selected in a grid.
        /// </summary>
        protected virtual void OnMultiRecordAction(BasicGridView grd, string action)
        {
        }

        /// <summary>
        /// Runs an import chosen in the toolbar menu ("mnuHddv", "mnuXml").
        /// </summary>
        protected virtual void OnImportInv(string name)
        {
        }
        #endregion

        #region Layout, keys, closing
        /// <summary>
        /// The window's own content (set by its XAML) goes below the toolbar.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (layoutRoot == null || newContent == layoutRoot) return;
            UIElement element = newContent as UIElement;
            if (layoutRoot.Children.Count > 1) layoutRoot.Children.RemoveAt(1);
            if (element == null && newContent != null)
                element = new ContentPresenter { Content = newContent };
            Content = layoutRoot;
            if (element != null) layoutRoot.Children.Add(element);
        }

        private void IsEditModeChanged()
        {
            toolbar.UpdateState();
            OnIsEditModeChanged();
        }

        private void FormTrans_Loaded(object sender, RoutedEventArgs e)
        {
            toolbar.UpdateState();
            HookCanFocus();
        }

        /// <summary>
        /// Shortcut keys of the toolbar, after the focused control has seen the key. While the
        /// voucher is edited: Ctrl+S or F10 save, Escape cancels. Otherwise: F4 new, Ctrl+F4 copy,
        /// F3 edit, F8 delete, F7 print, F5 view, Ctrl+F find, Page Up/Page Down previous/next,
        /// Ctrl+Home/Ctrl+End first/last, and Escape closes the window.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled) return;
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            ModifierKeys mod = Keyboard.Modifiers;
            string action = null;
            if (IsEditMode)
            {
                if ((key == Key.S && mod == ModifierKeys.Control) || (key == Key.F10 && mod == ModifierKeys.None)) action = "Nhan";
                else if (key == Key.Escape && mod == ModifierKeys.None) action = "Huy";
            }
            else if (mod == ModifierKeys.None)
            {
                switch (key)
                {
                    case Key.F4: action = "Moi"; break;
                    case Key.F3: action = "Sua"; break;
                    case Key.F8: action = "Xoa"; break;
                    case Key.F7: action = "In"; break;
                    case Key.F5: action = "Xem"; break;
                    case Key.PageUp: action = "Truoc"; break;
                    case Key.PageDown: action = "Sau"; break;
                    case Key.Escape:
                        e.Handled = true;
                        Close();
                        return;
                }
            }
            else if (mod == ModifierKeys.Control)
            {
                switch (key)
                {
                    case Key.F4: action = "Copy"; break;
                    case Key.F: action = "Tim"; break;
                    case Key.Home: action = "Dau"; break;
                    case Key.End: action = "Cuoi"; break;
                }
            }
            if (action == null || !HasHandler(action)) return;
            e.Handled = true;
            RunAction(action);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            IsClosing = true;
            base.OnClosing(e);
            if (e.Cancel) IsClosing = false;
        }

        /// <summary>
        /// Puts the focus on the toolbar's New button (or its first usable button) once the window
        /// has finished its pending work.
        /// </summary>
        public void SetFocusToolbar()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                ToolBarButton b = toolbar.FirstUsableButton();
                if (b != null) b.Focus();
            }));
        }

        /// <summary>
        /// Numbers the visible tabs "1. ", "2. ", ... with the digit as access key, so Alt+1 opens
        /// the first one.
        /// </summary>
        public void UpdateTabHeaderIndex(TabControl tab)
        {
            if (tab == null) return;
            int n = 0;
            foreach (object o in tab.Items)
            {
                TabItem item = o as TabItem;
                if (item == null || item.Visibility != Visibility.Visible) continue;
                string text = item.Header as string;
                if (text == null) continue;
                n++;
                item.Header = "_" + n + ". " + StripIndex(text);
            }
        }

        internal static string StripIndex(string header)
        {
            string s = header.TrimStart();
            int i = s.StartsWith("_") ? 1 : 0;
            int j = i;
            while (j < s.Length && char.IsDigit(s[j])) j++;
            if (j > i && j + 1 < s.Length && s[j] == '.' && s[j + 1] == ' ') return s.Substring(j + 2);
            return s;
        }

        internal static string GetText(Control c)
        {
            if (c == null) return "";
            if (c is TextBox) return ((TextBox)c).Text ?? "";
            if (c is AutoCompleteTextBox) return ((AutoCompleteTextBox)c).Text ?? "";
            if (c is ValueEditor) return ((ValueEditor)c).Text ?? "";
            return "";
        }
        #endregion
    }
}
