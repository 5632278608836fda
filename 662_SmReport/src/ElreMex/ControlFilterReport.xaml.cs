/*
 * Lists report templates from ReportManager.dt in a grid and filters them by report group,
 * language, currency kind and an optional DefaultFilter, then previews, prints, exports to PDF or
 * counts pages for the active template. Loaded fills the printer list, restores the user's last
 * choice from ReportManager.dtdmbcuser, calls Refresh, and only then hooks the two combo handlers,
 * which call Refresh again on each change. The output methods share one path: load DSource into
 * ReportManager, resolve and fetch the active record's template files, reorder tables by
 * TableOrder, and pass the data to the ClsReport held in ReportManager.ReportObj. Much of the
 * state lives in static members of ReportManager and StartupBase, so other code that touches them
 * affects this control too.
 */
using System;
using System.Data;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using SysLib;
using JalroTra;
using System.Threading;
using System.Windows.Threading;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Windows.Navigation;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

namespace ElreMex

{
    /// <summary>Interaction logic for ControlFilterReport.xaml</summary>
    public partial class ControlFilterReport : UserControl
    {
        /// <summary>
        /// Static, so every instance shares it. Loaded sets it from the current menu command's
        /// ma_ct column. A non-empty value switches the grid captions and the template-list window
        /// to voucher-form wording, and BtnInsert_Click reads it too.
        /// </summary>
        public static string Ma_ct = "";
        public delegate void MouseClick(object sender, MouseButtonEventArgs e);
        /// <summary>
        /// When this event has a handler, a double-click on a grid cell raises it in place of the
        /// built-in preview, and the parent Form's choice is then saved through UpdateDmbcuser.
        /// </summary>
        public event MouseClick ReportPreviewMouseDoubleClick;
        /// <summary>
        /// Data set from the caller. When it is not null, each output method passes it to
        /// ReportManager.InitDataReportManager before the template path is resolved. InsertSubRow
        /// pads its tables.
        /// </summary>
        public DataSet DSource = null;//dataset lay tu nguon ben ngoài
        /// <summary>
        /// Table names separated by ';'. SetOrderForDataSet uses them to rebuild
        /// ReportManager.DataSetReport with only these tables, in this order. When it is empty, the
        /// data set is left as it is.
        /// </summary>
        public string TableOrder = string.Empty;
        /// <summary>
        /// Refresh points this at DGridReport. Until Refresh has run it is null, so the output
        /// methods, which read XGReport.ActiveRecord first, need Refresh to have run before they
        /// are called.
        /// </summary>
        public JalroTra.BasicGridView XGReport = null;
        /// <summary>
        /// Row-filter text built by Refresh. Each call rebuilds it from " hidden = 0", so no
        /// conditions carry over from an earlier call.
        /// </summary>
        private string filter = "";
        /// <summary>
        /// Copied from ClsReport.PrintSuccess at the end of both V_In overloads, including after a
        /// caught exception.
        /// </summary>
        public bool PrintSuccess = true;
        /// <summary>
        /// Voucher codes separated by ';'. The constructor tests the current code with
        /// string.Contains on this whole string, which is a substring test, so "HD1" is found.
        /// </summary>
        private String ma_ctQLHD = "HDA;HDX;HD1;HD2;HD4;PXF;PXE";
        /// <summary>
        /// Cache for the ButtonIn lookup.
        /// </summary>
        private Button btnIn = null;

        #region  Public 
        /// <summary>
        /// Extra DataView filter expression. Refresh appends it with " AND " to the filter and to
        /// the hidden = 9 condition. It has no change callback, so setting it shows no effect until
        /// the next Refresh.
        /// </summary>
        public static readonly DependencyProperty DefaultFilterProperty = DependencyProperty.Register("DefaultFilter", typeof(string), typeof(ControlFilterReport),
new UIPropertyMetadata(""));
        public string DefaultFilter
        {
            get { return (string)GetValue(DefaultFilterProperty); }
            set { SetValue(DefaultFilterProperty, value); }
        }
        #region IsVoucher

        /// <summary>
        /// When true, the output methods skip the foreign-currency conversion of the data set and
        /// leave the parent window open after a preview.
        /// </summary>
        public static readonly DependencyProperty IsVoucherProperty = DependencyProperty.Register("IsVoucher", typeof(bool), typeof(ControlFilterReport),
            new UIPropertyMetadata(false));
        public bool IsVoucher
        {
            get { return (bool)GetValue(IsVoucherProperty); }
            set { SetValue(IsVoucherProperty, value); }
        }
        #endregion
        #region Local parent window
        public static readonly DependencyProperty ParentWindowProperty = DependencyProperty.Register("ParentWindow", typeof(Form), typeof(ControlFilterReport),
          new UIPropertyMetadata(null));
        /// <summary>
        /// The getter ignores the registered property's value and returns the hosting Window cast
        /// to Form. It returns null when the control is not in a window, and the cast throws when
        /// the host is some other Window type. The setter discards its value.
        /// </summary>
        public Form ParentWindow
        {
            get
            {
                return (Form)Window.GetWindow(this);
            }
            set
            {
            }
        }
        #endregion
        #region Local sysobj
        public static readonly DependencyProperty LocalSysObjProperty = DependencyProperty.Register("LocalSysObj", typeof(SysObject), typeof(ControlFilterReport),
         new UIPropertyMetadata(null));
        /// <summary>
        /// Always returns StartupBase.SysObj. Values assigned through the setter are dropped.
        /// </summary>
        public SysObject LocalSysObj
        {
            get
            {
                return StartupBase.SysObj;
            }
            set
            {
            }
        }
        #endregion
        #region ReportGroupName

        /// <summary>
        /// Registered with a change callback, so assigning a new group name reloads the template
        /// list at once through Refresh.
        /// </summary>
        public static readonly DependencyProperty ReportGroupNameProperty = DependencyProperty.Register("ReportGroupName", typeof(string), typeof(ControlFilterReport),
        new UIPropertyMetadata("", ReportGroupNamePropertyChanged));
        public string ReportGroupName
        {
            // Trimmed on read, so Refresh tests a group name made only of spaces as empty and
            // skips CreateReportManager.
            get { return ((string)GetValue(ReportGroupNameProperty)).Trim(); }
            set { SetValue(ReportGroupNameProperty, value); }
        }
        /// <summary>
        /// Runs on every change of ReportGroupName. Refresh recreates ReportManager for the new
        /// group, rebuilds the filter and rebinds the grid.
        /// </summary>
        private static void ReportGroupNamePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var o = sender as ControlFilterReport;
            o.Refresh();
        }

        #endregion

        #region SubReportGroupName
        public static readonly DependencyProperty SubReportGroupNameProperty = DependencyProperty.Register("SubReportGroupName", typeof(string), typeof(ControlFilterReport),
       new UIPropertyMetadata("", SubReportGroupNamePropertyChanged));
        public string SubReportGroupName
        {
            get { return (string)GetValue(SubReportGroupNameProperty); }
            set { SetValue(SubReportGroupNameProperty, value); }
        }
        private static void SubReportGroupNamePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var o = sender as ControlFilterReport;
            // Writes the shared static ReportManager.nh_bc before Refresh, because Refresh builds
            // its nhom_bc conditions from that value. Any other control that refreshes later also
            // sees this group list.
            ReportManager.nh_bc = o.SubReportGroupName;
            o.Refresh();
        }
        #endregion

        #region Sort DataSet
        /// <summary>
        /// Rebuilds ReportManager.DataSetReport as a new DataSet holding copies of the tables named
        /// in TableOrder, in that order. Names not found are skipped and tables not named are
        /// dropped. For example, TableOrder "ph;ct" over tables ct, ph and x gives a data set with
        /// ph then ct. Nothing changes when TableOrder is empty or DataSetReport has no tables.
        /// </summary>
        public void SetOrderForDataSet()
        {
            if (!string.IsNullOrEmpty(TableOrder))
            {
                if (ReportManager.DataSetReport != null && ReportManager.DataSetReport.Tables.Count > 0)
                {
                    // Split keeps empty entries, so a trailing ';' gives an empty name, which
                    // Tables.Contains does not match and the loop skips.
                    var nms = TableOrder.Split(';');
                    var ds = new DataSet();
                    for (int i = 0; i < nms.Length; i++)
                    {
                        if (ReportManager.DataSetReport.Tables.Contains(nms[i].ToString()))
                            ds.Tables.Add(ReportManager.DataSetReport.Tables[nms[i].ToString()].Copy());
                    }
                    if (ReportManager.DataSetReport.Relations.Count > 0)
                    {
                        var relations = new DataRelation[ReportManager.DataSetReport.Relations.Count];
                        ReportManager.DataSetReport.Relations.CopyTo(relations, 0);
                        ds.Relations.AddRange(relations);
                    }
                    // Replaces the shared data set. Any code holding the old DataSetReport
                    // reference still sees the old tables.
                    ReportManager.DataSetReport = ds;
                }

            }
        }
        /// <summary>
        /// Rebuilds the grid of report templates. It copies ReportManager.dt, filters the copy by
        /// group, language, currency, option settings and DefaultFilter, syncs the language and
        /// currency combos with the values left, binds the copy's DefaultView and restores the
        /// active row by position. It ends by storing the final filter in
        /// ReportManager.reportfilter and choosing which caption column to show.
        /// </summary>
        public void Refresh()
        {
            XGReport = DGridReport;
            #region Refresh Report

            if (!string.IsNullOrEmpty(ReportGroupName.Trim()))
            {
                // Reloads the shared template table for this group when a group name is set.
                // Otherwise the ReportManager.dt already loaded is used.
                ReportManager.CreateReportManager(null, ReportGroupName);
            }
            // The active record's position is saved so that it can be restored after rebinding. It
            // falls back to 0 when nothing is active or the active record is not a data row.
            int index = 0;
            if (XGReport.ActiveRecord != null && XGReport.ActiveRecord is DataRecord)
                index = (XGReport.ActiveRecord as DataRecord).Index;

            // Works on a copy, so filtering and sorting here do not touch ReportManager.dt, which
            // other screens share.
            var dt = ReportManager.dt.Copy();
            if (ReportManager.dt != null && ReportManager.dt.Columns.Count > 0)
            {
                // Sorting by lan then mau, both descending, fixes the grid order. The saved index
                // refers to a position in this order.
                dt.DefaultView.Sort = "lan desc,mau desc";
                // filter not hidden
                filter = " hidden = 0";
                //filter set
                if (!string.IsNullOrEmpty(ReportManager.nh_bc))
                {
                    // Builds one OR group from the ';' list. For nh_bc "A;B" the filter becomes "
                    // hidden = 0 AND ( nhom_bc LIKE 'A' OR  nhom_bc LIKE 'B')".
                    filter += " AND (";
                    var arrnhbc = ReportManager.nh_bc.Split(';');
                    for (int i = 0; i < arrnhbc.Length; i++)
                    {
                        filter += " nhom_bc LIKE '" + arrnhbc[i] + "'";
                        if (i != arrnhbc.Length - 1)
                            filter += " OR ";
                    }
                    filter += ")";
                }
                dt.DefaultView.RowFilter = filter;
                // When QuickReport.IsExist() is true, rows with hidden = 9 are also kept, whatever
                // their group.
                if (QuickReport.IsExist())
                    dt.DefaultView.RowFilter = "((" + filter + ") OR hidden = 9)";
                // When no template passes, a dialog is queued at Background priority, so it opens
                // after the current load work. Action 1 closes the host window, action 2 opens the
                // template editor and then closes it, and any other action leaves the window open.
                // The combo sync below is skipped in this case.
                if (dt.DefaultView.Count == 0)
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        FrmConfirmNoReport frm = new FrmConfirmNoReport();
                        frm.ShowDialog();
                        DependencyObject win = Window.GetWindow(this);
                        if (win != null)
                        {
                            Window wininstance = (Window)win;
                            switch (frm.action)
                            {
                                case 1:
                                    wininstance.Close();
                                    break;
                                case 2:
                                    BtnInsert_Click(BtnInsert, null);
                                    wininstance.Close();
                                    break;
                            }
                        }
                    }));
                }
                else
                {
                    // The language combo is synced with the rows that pass the filter. For each
                    // lan value it removes the item when no row has that value, and inserts it at
                    // a fixed position (0, 1 or 2) when rows have the value but the item is
                    // missing.
                    ComboBoxDataItem datacombo;
                    // language
                    datacombo = null;
                    // ToTable applies the current RowFilter, so only rows passing the group filter
                    // count. The 'lan' values are matched exactly as written, including the
                    // leading space in ' Việt - Anh'.
                    if (dt.DefaultView.ToTable().Select("lan LIKE 'Việt'").Length == 0)
                    {
                        datacombo = null;
                        foreach (ComboBoxDataItem item in cbLanguage.ItemsProvider.Items)
                        {
                            if (item.Value.ToString() == "0")
                                datacombo = item;
                        }
                        if (datacombo != null)
                            cbLanguage.ItemsProvider.Items.Remove(datacombo);
                    }
                    else
                    {
                        datacombo = null;
                        foreach (ComboBoxDataItem item in cbLanguage.ItemsProvider.Items)
                        {
                            if (item.Value.ToString() == "0")
                                datacombo = item;
                        }

                        if (datacombo == null)
                        {
                            // Item value "0" is inserted first, so it occupies position 0 whenever
                            // rows have that language.
                            cbLanguage.ItemsProvider.Items.Insert(0, new ExComboBoxDataItem { DisplayText = "Tiếng Việt", DisplayText2 = "Vietnamese", Value = "0" });
                        }
                    }
                    if (dt.DefaultView.ToTable().Select("lan LIKE 'Anh'").Length == 0)
                    {
                        datacombo = null;
                        foreach (ComboBoxDataItem item in cbLanguage.ItemsProvider.Items)
                        {
                            if (item.Value.ToString() == "1")
                                datacombo = item;
                        }
                        if (datacombo != null)
                            cbLanguage.ItemsProvider.Items.Remove(datacombo);
                    }
                    else
                    {
                        datacombo = null;
                        foreach (ComboBoxDataItem item in cbLanguage.ItemsProvider.Items)
                        {
                            if (item.Value.ToString() == "1")
                                datacombo = item;
                        }

                        if (datacombo == null)
                        {
                            cbLanguage.ItemsProvider.Items.Insert(1, new ExComboBoxDataItem { DisplayText = "Tiếng Anh", DisplayText2 = "English", Value = "1" });
                        }
                    }
                    if (dt.DefaultView.ToTable().Select("lan LIKE ' Việt - Anh'").Length == 0)
                    {
                        datacombo = null;
                        foreach (ComboBoxDataItem item in cbLanguage.ItemsProvider.Items)
                        {
                            if (item.Value.ToString() == "2")
                                datacombo = item;
                        }
                        if (datacombo != null)
                            cbLanguage.ItemsProvider.Items.Remove(datacombo);
                    }
                    else
                    {
                        datacombo = null;
                        foreach (ComboBoxDataItem item in cbLanguage.ItemsProvider.Items)
                        {
                            if (item.Value.ToString() == "2")
                                datacombo = item;
                        }

                        if (datacombo == null)
                        {
                            cbLanguage.ItemsProvider.Items.Insert(2, new ExComboBoxDataItem { DisplayText = "Song ngữ", DisplayText2 = "Bilingual", Value = "2" });
                        }
                    }
                }
                // If syncing removed the selected item, or nothing was selected, the first
                // remaining item is selected so that cbLanguage.Value can be read below.
                if (cbLanguage.SelectedIndex == -1 && cbLanguage.ItemsProvider.Items.Count > 0) cbLanguage.SelectedIndex = 0;
                var s = "";
                // s holds only the language condition. It is kept apart from filter so that hidden
                // = 9 rows can be admitted later with language, currency and DefaultFilter but
                // without the group, tt68 and mau_ttqd conditions.
                if (cbLanguage.Value.ToString() == "0")
                    s = "lan LIKE 'Việt'";
                else if (cbLanguage.Value.ToString() == "1")
                    s = "lan LIKE 'Anh'";
                else if (cbLanguage.Value.ToString() == "2")
                    s = "lan LIKE ' Việt - Anh'";
                filter += " AND " + s;

                //---- Them cau lenh de lọc phiên bản TT 51 và TT 68 
                string[] ar = StartupBase.SysObj.GetOption("M_MAU_TT_QD").ToString().Split(';');
                // tt68 is true only when option M_TT_AD_HDDT, trimmed, equals "2". In both cases
                // rows whose tt68 is null or empty pass.
                bool tt68 = StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2");
                if (tt68)
                    filter += " AND (tt68 = '1' OR isnull(tt68,'')='')";
                else
                    filter += " AND (tt68 = '0' OR isnull(tt68,'')='')";
                // For an option value "ABC;DEF" this adds " AND (mau_ttqd like 'ABC%' or
                // isnull(mau_ttqd,'')='')", so rows with a matching prefix or no value pass.
                if (ar.Length > 0)
                    filter += " AND (mau_ttqd like '" + ar[0].Trim() + "%' or isnull(mau_ttqd,'')='')";

                // The filter is applied before the currency combo is synced, so the VND and
                // foreign-currency checks see only rows of the chosen language.
                dt.DefaultView.RowFilter = filter;
                if (QuickReport.IsExist())
                    dt.DefaultView.RowFilter = "((" + filter + ") OR (" + s + " AND hidden = 9))";
                // When no row is left, the currency combo is not changed and keeps the items it
                // had.
                if (dt.DefaultView.Count > 0)
                {
                    ComboBoxDataItem datacombo = null;
                    // Same add/remove sync as for language, now on the 'mau' column, with item
                    // values "0" and "1".
                    if (dt.DefaultView.ToTable().Select("mau LIKE 'VND'").Length == 0)
                    {
                        datacombo = null;
                        foreach (ComboBoxDataItem item in cbKindMoney.ItemsProvider.Items)
                        {
                            if (item.Value.ToString() == "0")
                                datacombo = item;
                        }
                        if (datacombo != null)
                            cbKindMoney.ItemsProvider.Items.Remove(datacombo);
                    }
                    else
                    {
                        datacombo = null;
                        foreach (ComboBoxDataItem item in cbKindMoney.ItemsProvider.Items)
                        {
                            if (item.Value.ToString() == "0")
                                datacombo = item;
                        }

                        if (datacombo == null)
                        {
                            // This item's text comes from StartupBase.M_MA_NT0, not from a fixed
                            // string.
                            cbKindMoney.ItemsProvider.Items.Insert(0, new ExComboBoxDataItem { DisplayText = StartupBase.M_MA_NT0, Value = "0" });
                        }
                    }
                    if (dt.DefaultView.ToTable().Select("mau LIKE 'Ngoại tệ'").Length == 0)
                    {
                        datacombo = null;
                        foreach (ComboBoxDataItem item in cbKindMoney.ItemsProvider.Items)
                        {
                            if (item.Value.ToString() == "1")
                                datacombo = item;
                        }
                        if (datacombo != null)
                            cbKindMoney.ItemsProvider.Items.Remove(datacombo);
                    }
                    else
                    {
                        datacombo = null;
                        foreach (ComboBoxDataItem item in cbKindMoney.ItemsProvider.Items)
                        {
                            if (item.Value.ToString() == "1")
                                datacombo = item;
                        }

                        if (datacombo == null)
                        {
                            cbKindMoney.ItemsProvider.Items.Insert(1, new ExComboBoxDataItem { DisplayText = "Ngoại tệ", DisplayText2 = "Foreign Currency", Value = "1" });
                        }
                    }
                }
                // The first item is selected again when the current one was removed, before
                // cbKindMoney.Value is read.
                if (cbKindMoney.SelectedIndex == -1 && cbKindMoney.ItemsProvider.Items.Count > 0) cbKindMoney.SelectedIndex = 0;

                // The currency condition goes into both filter and s, so hidden = 9 rows must also
                // match the chosen currency.
                if (cbKindMoney.Value.ToString() == "0")
                {
                    filter += " AND mau LIKE 'VND'";
                    s += " AND mau LIKE 'VND'";
                }
                else if (cbKindMoney.Value.ToString() == "1")
                {
                    filter += " AND mau LIKE 'Ngoại tệ'";
                    s += " AND mau LIKE 'Ngoại tệ'";
                }

                // DefaultFilter is appended as raw text, so it has to be a valid DataView
                // expression or the RowFilter assignment throws.
                if (!string.IsNullOrEmpty(DefaultFilter.Trim()))
                {
                    filter += " AND " + DefaultFilter;
                    s += " AND " + DefaultFilter;
                }
                // ap dụng filter
                dt.DefaultView.RowFilter = filter;
                if (QuickReport.IsExist())
                    dt.DefaultView.RowFilter = "((" + filter + ") OR (" + s + " AND hidden = 9))";
                // The grid is bound to the copy's view. Later rebinds, as in BtnInsert_Click,
                // build a new copy rather than reuse this one.
                XGReport.DataSource = dt.DefaultView;
                // The grid fills Records after binding, so restoring the row is queued at
                // Background priority. The index is clamped to the last record: a saved index of 5
                // with 3 records gives 2.
                XGReport.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                {
                    if (XGReport.Records.Count > 0)
                    {
                        if (index > XGReport.Records.Count - 1)
                            index = XGReport.Records.Count - 1;
                        XGReport.ActiveRecord = XGReport.Records[index];
                    }
                }));
            }
            #endregion
            // Saved so that BtnInsert_Click can apply the same filter after editing without
            // rebuilding it. When the table has no columns, this is the copy's unchanged
            // RowFilter.
            ReportManager.reportfilter = dt.DefaultView.RowFilter;
            // The caption column follows the combo position, not the item's Value: position 0
            // shows caption, and any other position shows caption2.
            if (cbLanguage.SelectedIndex == 0)
            {
                DGridReport.FieldLayouts[0].Fields["caption2"].Visibility = Visibility.Collapsed;
                DGridReport.FieldLayouts[0].Fields["caption"].Visibility = Visibility.Visible;
            }
            else
            {
                DGridReport.FieldLayouts[0].Fields["caption"].Visibility = Visibility.Collapsed;
                DGridReport.FieldLayouts[0].Fields["caption2"].Visibility = Visibility.Visible;
            }
        }


        #endregion
        #region IsModify


        public static readonly DependencyProperty IsModifyProperty = DependencyProperty.Register("IsModify", typeof(bool), typeof(ControlFilterReport),
    new UIPropertyMetadata(false));
        public bool IsModify
        {
            get { return (bool)GetValue(IsModifyProperty); }
            set { SetValue(IsModifyProperty, value); }
        }
        #endregion
        #region Loaded / Unloaded
        /// <summary>
        /// Registers AutoPrint with Report.Auto. For the voucher codes in ma_ctQLHD, the agreement
        /// link row is shown. Otherwise grid row 3 gets zero height.
        /// </summary>
        public ControlFilterReport()
        {
            InitializeComponent();
            Report.Auto.RegisterAutoPrint(AutoPrint);
            // This tests SmVoucherLib.StartUpTrans.Ma_ct, which is separate from the static Ma_ct
            // field that Loaded fills.
            if (!string.IsNullOrEmpty(SmVoucherLib.StartUpTrans.Ma_ct) && ma_ctQLHD.Contains(SmVoucherLib.StartUpTrans.Ma_ct))
            {
                txtAgreement.Visibility = Visibility.Visible;
                GrdMain.RowHeights = "*,0,25,25";
                // When the system language is not "V", the link text is replaced with English.
                if (!StartupBase.M_LAN.Equals("V"))
                {
                    hpAgreement.Inlines.Clear();
                    hpAgreement.Inlines.Add("Agreement about managing invoice");
                }
            }
            else
            {
                GrdMain.RowDefinitions[3].Height = new GridLength(0);
            }
        }
        /// <summary>
        /// Finds the Button named "btnIn" in the parent window and caches it in btnIn. It returns
        /// null while the control is not in a window, and a null result is not cached, so later
        /// calls search again.
        /// </summary>
        private Button ButtonIn
        {
            get
            {
                if (btnIn != null)
                    return btnIn;
                Window wd = LorlaNor.SysFunc.FindParent<Window>(this);
                if (wd == null)
                    return null;
                btnIn = LorlaNor.SysFunc.FindChild<Button>(wd, "btnIn");
                return btnIn;
            }
        }
        /// <summary>
        /// Does nothing when no print button is found. Otherwise it raises that button's Click
        /// event. The click is queued at Background priority, so it runs after pending
        /// higher-priority dispatcher work such as layout.
        /// </summary>
        private void AutoPrint()
        {
            if (ButtonIn == null)
                return;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.ButtonIn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        /// <summary>
        /// Startup order matters. The printers and the saved language, currency and printer choices
        /// are set first, then Refresh binds the grid, and only then are the combo handlers
        /// attached, so the first selections do not trigger extra refreshes. Unloaded detaches the
        /// handlers again.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            // Reads the command row for the current menu. A non-empty ma_ct switches the captions
            // and the window title to the voucher-form wording.
            DataRow r = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
            if (r != null)
            {
                Ma_ct = r["ma_ct"].ToString().Trim();
                if (Ma_ct != "")
                {
                    DGridReport.FieldLayouts[0].Fields["caption"].Label = "Mẫu chứng từ";
                    DGridReport.FieldLayouts[0].Fields["caption2"].Label = "Mẫu chứng từ";
                    Window win = LorlaNor.SysFunc.FindParent<Window>(this);
                    if (win != null)
                        win.Title = "Danh sách mẫu chứng từ";
                    if (StartupBase.M_LAN != "V")
                    {

                        // The English labels are set in a Background callback, so they replace the
                        // Vietnamese labels set just above once the load work has run.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                        {
                            DGridReport.FieldLayouts[0].Fields["caption"].Label = "Voucher form";
                            DGridReport.FieldLayouts[0].Fields["caption2"].Label = "Voucher form";
                            if (win != null)
                                win.Title = "Voucher form list";
                        }));

                    }
                }
            }
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                // Each installed printer name becomes a combo item whose display text and value
                // are both the name.
                foreach (string fPrinterName in PrinterSettings.InstalledPrinters)
                {
                    ExComboBoxDataItem datacombo = new ExComboBoxDataItem
                    {
                        DisplayText = fPrinterName,
                        Value = fPrinterName,
                    };
                    cbKindPrinter.ItemsProvider.Items.Add(datacombo);
                }
                // The first row of dtdmbcuser holds the user's last template id and printer. Rows
                // with hidden "1" are skipped, and the first matching row sets the language and
                // currency combos by position.
                if (ReportManager.dtdmbcuser.Rows.Count > 0)
                {
                    foreach (DataRow row in ReportManager.dt.Rows)
                    {
                        if (row["hidden"].ToString().Trim() == "1")
                            continue;
                        if (row["id"].ToString().Equals(ReportManager.dtdmbcuser.Rows[0]["id"].ToString()))
                        {
                            // 'lan' and 'mau' are compared by exact string, so these positions
                            // assume the combo order Việt, Anh, Việt - Anh and VND, Ngoại tệ.
                            if (row["lan"].ToString().Equals("Việt"))
                                cbLanguage.SelectedIndex = 0;
                            else if (row["lan"].ToString().Equals("Anh"))
                                cbLanguage.SelectedIndex = 1;
                            else if (row["lan"].ToString().Equals(" Việt - Anh"))
                                cbLanguage.SelectedIndex = 2;
                            if (row["mau"].ToString().Equals("VND"))
                                cbKindMoney.SelectedIndex = 0;
                            else if (row["mau"].ToString().Equals("Ngoại tệ"))
                                cbKindMoney.SelectedIndex = 1;
                            break;
                        }
                    }
                    // Selects the saved printer when it is installed. The loop does not stop at a
                    // match, so with duplicate names the last one wins.
                    for (int i = 0; i < cbKindPrinter.ItemsProvider.Items.Count; i++)
                    {
                        var item = cbKindPrinter.ItemsProvider.Items[i] as ExComboBoxDataItem;
                        if (ReportManager.dtdmbcuser.Rows[0]["printer"].ToString().Equals(item.Value))
                            cbKindPrinter.SelectedIndex = i;
                    }
                }
                // Falls back to the system default printer, and then to the first printer in the
                // list.
                if (cbKindPrinter.SelectedIndex == -1)
                {
                    var defaultprinter = GetDefaultPrinter();
                    if (!string.IsNullOrEmpty(defaultprinter))
                    {
                        for (int i = 0; i < cbKindPrinter.ItemsProvider.Items.Count; i++)
                        {
                            var item = cbKindPrinter.ItemsProvider.Items[i] as ExComboBoxDataItem;
                            if (defaultprinter.Equals(item.Value))
                                cbKindPrinter.SelectedIndex = i;
                        }
                    }
                }
                if (cbKindPrinter.SelectedIndex == -1)
                    if (cbKindPrinter.ItemsProvider.Items.Count > 0)
                        cbKindPrinter.SelectedIndex = 0;
                // Makes sure both combos have a selection before Refresh reads their Value.
                if (cbLanguage.SelectedIndex == -1)
                    cbLanguage.SelectedIndex = 0;
                if (cbKindMoney.SelectedIndex == -1)
                    cbKindMoney.SelectedIndex = 0;
                Refresh();
                cbLanguage.SelectedItemChanged += cb_SelectedItemChanged;
                cbKindMoney.SelectedItemChanged += cb_SelectedItemChanged;
                #region Active report UNC
                // A one-time override. The first row of ReportManager._dtReportUNC gives lan and
                // mau as integer positions. Because the handlers are already attached, each
                // assignment runs cb_SelectedItemChanged and another Refresh. The flag is cleared
                // so that this runs only once.
                if (ReportManager.isActiveReportUNC)
                {
                    ReportManager.setActiveReportUNC();
                    if (ReportManager._dtReportUNC != null && ReportManager._dtReportUNC.Rows.Count > 0)
                    {
                        // int.Parse throws on a non-numeric value, and nothing in Loaded catches
                        // it.
                        cbLanguage.SelectedIndex = int.Parse(ReportManager._dtReportUNC.Rows[0]["lan"].ToString());
                        cbKindMoney.SelectedIndex = int.Parse(ReportManager._dtReportUNC.Rows[0]["mau"].ToString());
                    }
                    ReportManager.isActiveReportUNC = false;
                }
                #endregion

                // Queued at Background priority, so it runs after the grid has records. The last
                // record whose id matches the saved template becomes active, or else the first
                // record. The host window is then activated.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                {
                    for (int i = 0; i < XGReport.Records.Count; i++)
                    {
                        if (ReportManager.dtdmbcuser.Rows.Count > 0 && (XGReport.Records[i] as DataRecord).Cells["id"].Value.ToString().Equals(ReportManager.dtdmbcuser.Rows[0]["id"].ToString()))
                            XGReport.ActiveRecord = XGReport.Records[i];
                    }
                    if (XGReport.ActiveRecord == null && XGReport.Records.Count > 0)
                        XGReport.ActiveRecord = XGReport.Records[0];
                    ParentWindow.Activate();
                }));
                // Called right after the selection above is queued, so anything it does at once
                // runs before that Background selection.
                Report.Auto.Print();
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            cbLanguage.SelectedItemChanged -= cb_SelectedItemChanged;
            cbKindMoney.SelectedItemChanged -= cb_SelectedItemChanged;
        }

        #endregion
        /// <summary>
        /// Tries each installed printer in PrinterSettings and returns the first one that
        /// IsDefaultPrinter reports as default. It returns an empty string when none is.
        /// </summary>
        private string GetDefaultPrinter()
        {
            PrinterSettings settings = new PrinterSettings();

            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                settings.PrinterName = printer;
                if (settings.IsDefaultPrinter)
                    return printer;
            }

            return string.Empty;
        }
        /// <summary>
        /// Opens the template editor with the current report data prepared the same way as for
        /// output. After the modal dialog closes, it rebinds the grid from a fresh copy of
        /// ReportManager.dt using the saved reportfilter and reselects the user's last template.
        /// Refresh also calls it, with null args, from the no-templates dialog.
        /// </summary>
        private void BtnInsert_Click(object sender, RoutedEventArgs e)
        {
            #region DataSource
            // The data is loaded and ordered before FrmListTemplate opens, so the editor works on
            // the current report data.
            if (DSource != null)
                ReportManager.InitDataReportManager(DSource);
            SetOrderForDataSet();
            #endregion
            var frm = new FrmListTemplate();
            frm.IsModify = this.IsModify;
            if (Ma_ct != "")
            {
                frm.TabMain.Header = "Mẫu chứng từ";
                frm.Title = "Danh sách mẫu chứng từ";
                if (StartupBase.M_LAN != "V")
                {
                    // The English header and title are set in a Background callback, which runs
                    // while the dialog's modal loop is pumping messages.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                   {
                       frm.TabMain.Header = "Voucher form";
                       frm.Title = "Voucher form list";
                   }));

                }
            }
            frm.ShowDialog();
            // ReportManager.dt may have changed in the editor, so a new copy is filtered with the
            // saved filter rather than a rebuilt one, and the combos are not synced again.
            var dt = ReportManager.dt.Copy();
            dt.DefaultView.Sort = "lan desc,mau desc";
            dt.DefaultView.RowFilter = ReportManager.reportfilter;
            // Cleared first so the grid drops its old records before the new view is bound.
            XGReport.DataSource = null;
            XGReport.DataSource = dt.DefaultView;
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
            {
                // Same reselection as in Loaded: the last record with the saved id, or else the
                // first record.
                for (int i = 0; i < XGReport.Records.Count; i++)
                {
                    if (ReportManager.dtdmbcuser.Rows.Count > 0 && (XGReport.Records[i] as DataRecord).Cells["id"].Value.ToString().Equals(ReportManager.dtdmbcuser.Rows[0]["id"].ToString()))
                        XGReport.ActiveRecord = XGReport.Records[i];
                }
                if (XGReport.ActiveRecord == null && XGReport.Records.Count > 0)
                    XGReport.ActiveRecord = XGReport.Records[0];

            }));
        }
        /// <summary>
        /// Only double-clicks on a record's cell area count; clicks on headers or empty space
        /// return early. With a subscriber, the event is raised and the choice is saved when the
        /// control sits in a Form. Without one, the template is previewed with V_Xem.
        /// </summary>
        private void XGTemplateReport_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataRecordCellArea cell = Utilities.GetAncestorFromType(e.OriginalSource as DependencyObject, typeof(DataRecordCellArea), true)
            as DataRecordCellArea;
            if (cell == null)
                return;
            if (ReportPreviewMouseDoubleClick != null)
            {
                ReportPreviewMouseDoubleClick(sender, e);
                var win = Utilities.GetAncestorFromType(this, typeof(Form), true);
                if (win != null)
                    ReportManager.UpdateDmbcuser(Convert.ToInt32((XGReport.ActiveRecord as DataRecord).Cells["id"].Value.ToString()), cbKindPrinter.Text);
            }
            else
                V_Xem();
        }

        /// <summary>
        /// Xuất file Pdf
        /// </summary>
        public void V_XuatPdf(string filename, IntPtr windowHandle)
        {
            // Exports the active template to a PDF the user names and signs it with a certificate.
            // The data is prepared, the template files are fetched, a save dialog asks for the
            // file, a certificate is found or picked, and ClsReport.ExportPdfAndSign writes the
            // file, which is then opened. A missing template or an exception shows a message.
            try
            {
                #region
                if (XGReport.ActiveRecord != null)
                {
                    // Without DSource, the current DataSetReport is passed back through
                    // InitDataReportManager.
                    if (DSource != null) ReportManager.InitDataReportManager(DSource);
                    else if (ReportManager.DataSetReport != null) ReportManager.InitDataReportManager(ReportManager.DataSetReport);
                    var path = ReportManager.GetPathTemplateReport(XGReport.ActiveRecord);
                    DataRowView row = (XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                    // GenReport runs before the empty-path check, so it also gets a null or empty
                    // path.
                    QuickReport.GenReport(path);
                    if (!string.IsNullOrEmpty(path))
                    {
                        // The path can list several template files separated by '|'. For
                        // "C:\r\a.rpt|C:\r\b.rpt" the names are "a" and "b". A name equal to the
                        // row's report column uses the row's id, and any other name is looked up
                        // with ReportLib.GetID. Each file with an id is then fetched with
                        // GetTemplateBC.
                        foreach (string p in path.Split('|'))
                        {
                            string[] ss = p.Split('\\');
                            // A file name with no '.' makes LastIndexOf return -1 and Substring
                            // throw. The catch below reports that.
                            string report = ss[ss.Length - 1].Substring(0, ss[ss.Length - 1].LastIndexOf('.'));
                            string id = string.Empty;
                            if (report.Equals(row["report"].ToString().Trim()))
                                id = row["id"].ToString();
                            else
                                id = ReportLib.GetID(StartupBase.SysObj, row["id"].ToString(), report);
                            if (!string.IsNullOrEmpty(id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, id, p);
                        }
                        // Only the first file of the '|' list has to exist before export.
                        if (System.IO.File.Exists(path.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as SysReport.ClsReport).IsNd51 = row["nd51"].ToString().Equals("1");
                            #region Convert dataset to VND or NT
                            // A report whose 'mau' column is "1" gets its data converted by
                            // ChangeMa_nt0DataReportManager, but only when the control is not in
                            // voucher mode and sits in a Form.
                            var dataset = ReportManager.DataSetReport;
                            if (!IsVoucher)
                                if (ParentWindow != null)
                                    if (row["mau"].ToString().Equals("1"))
                                        dataset = ReportManager.ChangeMa_nt0DataReportManager(dataset, StartupBase.SysObj);
                            #endregion
                            SetOrderForDataSet();
                            //Xuất File
                            var frm = new System.Windows.Forms.SaveFileDialog();
                            string pfilename = "";

                            if (string.IsNullOrEmpty(filename))
                            {
                                // tự mặc định 
                                pfilename = LorlaNor.SysFunc.Cat_Dau(row["title"].ToString() + " (" + DateTime.Now.Date.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")");
                            }
                            else
                                pfilename = filename;
                            // Applied to both the default name and a caller's name before the
                            // dialog shows it.
                            pfilename = LorlaNor.SysFunc.RemoveSpecialCharacter(pfilename);
                            frm.FileName = pfilename;
                            frm.Filter = "Acrobat files (*.pdf)|*.pdf";
                            frm.RestoreDirectory = true;
                            if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                pfilename = frm.FileName;
                                // x509
                                System.Security.Cryptography.X509Certificates.X509Store MyStore = new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
                                MyStore.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
                                var cs = StartupBase.SysObj.GetSysVar("M_CERTIFICATE").ToString();
                                string thumbprint = string.Empty;
                                // bAuto is true when no thumbprint was saved at the start, even if
                                // the user then picks one. It is passed to ExportPdfAndSign and
                                // makes the host window reactivate afterwards.
                                bool bAuto = string.IsNullOrEmpty(cs);
                                if (!string.IsNullOrEmpty(cs))
                                {
                                    System.Security.Cryptography.X509Certificates.X509Certificate2Enumerator enumerator = MyStore.Certificates.GetEnumerator();

                                    while (enumerator.MoveNext())
                                    {
                                        System.Security.Cryptography.X509Certificates.X509Certificate2 cert = enumerator.Current;
                                        if (cert.Thumbprint.Equals(cs))
                                            thumbprint = cert.Thumbprint;
                                    }
                                }
                                if (string.IsNullOrEmpty(thumbprint))
                                {
                                    System.Security.Cryptography.X509Certificates.X509Certificate2Collection collection = System.Security.Cryptography.X509Certificates.X509Certificate2UI.SelectFromCollection(MyStore.Certificates, null, null, System.Security.Cryptography.X509Certificates.X509SelectionFlag.SingleSelection);
                                    // Cancelling the picker gives an empty collection, so the
                                    // thumbprint stays empty and nothing is exported.
                                    if (collection.Count == 1)
                                    {
                                        thumbprint = collection[0].Thumbprint;
                                        StartupBase.SysObj.SetSysvar("M_CERTIFICATE", thumbprint);
                                    }
                                }
                                if (!string.IsNullOrEmpty(thumbprint))
                                {
                                    // When ClsReport rejects the thumbprint, a message is shown,
                                    // the saved value is cleared so that the next export asks
                                    // again, and the method returns without exporting.
                                    if (!(ReportManager.ReportObj as SysReport.ClsReport).checkCertthumprint(thumbprint))
                                    {
                                        JalroTra.ExMessageBox.Show(-816, StartupBase.SysObj, "Chứng thư truyền lên không đúng với chứng thư công ty đăng ký trên hệ thống!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                                        StartupBase.SysObj.SetSysvar("M_CERTIFICATE", string.Empty);
                                        MyStore.Close();
                                        return;
                                    }
                                    (ReportManager.ReportObj as SysReport.ClsReport).ExportPdfAndSign(path, dataset, row["title"].ToString(),
                                        Convert.ToInt16(row["mau_tu_in"]), IsModify, row["refreport"].ToString(),
                                        ReportManager.dt, row["lan"].ToString(), pfilename, thumbprint, bAuto, row["pre_show"].ToString());
                                    // Brings the host window back to the front after the
                                    // certificate dialog, then opens the written file with its
                                    // associated program.
                                    if (bAuto)
                                        Window.GetWindow(this).Activate();
                                    if (System.IO.File.Exists(pfilename))
                                        System.Diagnostics.Process.Start(pfilename);
                                }
                            }
                        }
                        else
                        {
                            JalroTra.ExMessageBox.Show(-815, StartupBase.SysObj, "Mẫu report ngài chọn không tồn tại!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                JalroTra.ExMessageBox.Show(-820, StartupBase.SysObj, "Mẫu report ngài chọn không hợp quy định!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Xuất file Pdf
        /// </summary>
        public void V_XuatPdf2(string filename, IntPtr windowHandle)
        {
            // Exports the active template to PDF without a save dialog or certificate. The
            // caller's filename goes straight to ClsReport.ExportPdf with bAuto false. Unlike
            // V_XuatPdf, DataSetReport is not reloaded when DSource is null.
            try
            {
                #region
                if (XGReport.ActiveRecord != null)
                {
                    if (DSource != null) ReportManager.InitDataReportManager(DSource);
                    var path = ReportManager.GetPathTemplateReport(XGReport.ActiveRecord);
                    DataRowView row = (XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                    QuickReport.GenReport(path);
                    if (!string.IsNullOrEmpty(path))
                    {
                        foreach (string p in path.Split('|'))
                        {
                            string[] ss = p.Split('\\');
                            string report = ss[ss.Length - 1].Substring(0, ss[ss.Length - 1].LastIndexOf('.'));
                            string id = string.Empty;
                            if (report.Equals(row["report"].ToString().Trim()))
                                id = row["id"].ToString();
                            else
                                id = ReportLib.GetID(StartupBase.SysObj, row["id"].ToString(), report);
                            if (!string.IsNullOrEmpty(id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, id, p);
                        }
                        // Same template fetch and first-file check as V_XuatPdf. A missing
                        // template shows a message and nothing is exported.
                        if (System.IO.File.Exists(path.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as SysReport.ClsReport).IsNd51 = row["nd51"].ToString().Equals("1");
                            #region Convert dataset to VND or NT
                            var dataset = ReportManager.DataSetReport;
                            if (!IsVoucher)
                                if (ParentWindow != null)
                                    if (row["mau"].ToString().Equals("1"))
                                        dataset = ReportManager.ChangeMa_nt0DataReportManager(dataset, StartupBase.SysObj);
                            #endregion
                            SetOrderForDataSet();
                            //Xuất File
                            (ReportManager.ReportObj as SysReport.ClsReport).ExportPdf(path, dataset, row["title"].ToString(),
                                Convert.ToInt16(row["mau_tu_in"]), IsModify, row["refreport"].ToString(), ReportManager.dt, row["lan"].ToString(),
                            filename,false, row["pre_show"].ToString());
                        }
                        else
                        {
                            JalroTra.ExMessageBox.Show(-815, StartupBase.SysObj, "Mẫu report ngài chọn không tồn tại!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                JalroTra.ExMessageBox.Show(-820, StartupBase.SysObj, "Mẫu report ngài chọn không hợp quy định!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Exports the active template to PDF in folderPath without a dialog. The file is named
        /// from filename or from the title and date, cleaned by RemoveSpecialCharacter, and ".pdf"
        /// is added.
        /// </summary>
        public void V_XuatPdf_LT(string folderPath, string filename, IntPtr windowHandle)
        {
            try
            {
                #region
                if (XGReport.ActiveRecord != null)
                {
                    if (DSource != null) ReportManager.InitDataReportManager(DSource);
                    else if (ReportManager.DataSetReport != null) ReportManager.InitDataReportManager(ReportManager.DataSetReport);
                    var path = ReportManager.GetPathTemplateReport(XGReport.ActiveRecord);
                    DataRowView row = (XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                    QuickReport.GenReport(path);
                    if (!string.IsNullOrEmpty(path))
                    {
                        foreach (string p in path.Split('|'))
                        {
                            string[] ss = p.Split('\\');
                            string report = ss[ss.Length - 1].Substring(0, ss[ss.Length - 1].LastIndexOf('.'));
                            string id = string.Empty;
                            if (report.Equals(row["report"].ToString().Trim()))
                                id = row["id"].ToString();
                            else
                                id = ReportLib.GetID(StartupBase.SysObj, row["id"].ToString(), report);
                            if (!string.IsNullOrEmpty(id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, id, p);
                        }
                        if (System.IO.File.Exists(path.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as SysReport.ClsReport).IsNd51 = row["nd51"].ToString().Equals("1");
                            #region Convert dataset to VND or NT
                            var dataset = ReportManager.DataSetReport;
                            if (!IsVoucher)
                                if (ParentWindow != null)
                                    if (row["mau"].ToString().Equals("1"))
                                        dataset = ReportManager.ChangeMa_nt0DataReportManager(dataset, StartupBase.SysObj);
                            #endregion
                            SetOrderForDataSet();
                            #region Xuất File
                            string pfilename = "";
                            if (string.IsNullOrEmpty(filename))
                            {
                                // Unlike V_XuatPdf, the date keeps the separators of the short
                                // date pattern here, and RemoveSpecialCharacter gets the raw text.
                                pfilename = LorlaNor.SysFunc.Cat_Dau(row["title"].ToString() + " (" + DateTime.Now.Date.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern) + ")");
                            }
                            else
                                pfilename = filename;
                            pfilename = LorlaNor.SysFunc.RemoveSpecialCharacter(pfilename);
                            // For folderPath "D:\out" and name "abc" the result is
                            // "D:\out\abc.pdf". The folder is not created here.
                            pfilename = string.Format(@"{0}\{1}.pdf", folderPath, pfilename);

                            var cs = StartupBase.SysObj.GetSysVar("M_CERTIFICATE").ToString();
                            string thumbprint = string.Empty;
                            // bAuto is true when M_CERTIFICATE is empty. It is passed to ExportPdf
                            // and, when true, the host window is reactivated afterwards.
                            bool bAuto = string.IsNullOrEmpty(cs);

                            (ReportManager.ReportObj as SysReport.ClsReport).ExportPdf(path, dataset, row["title"].ToString(),
                                Convert.ToInt16(row["mau_tu_in"]), IsModify, row["refreport"].ToString(), ReportManager.dt, row["lan"].ToString(),
                           pfilename, bAuto, row["pre_show"].ToString());
                            if (bAuto)
                                Window.GetWindow(this).Activate();
                            #endregion
                        }
                        else
                        {
                            JalroTra.ExMessageBox.Show(-815, StartupBase.SysObj, "Mẫu report ngài chọn không tồn tại!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                JalroTra.ExMessageBox.Show(-820, StartupBase.SysObj, "Mẫu report ngài chọn không hợp quy định!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Previews the active template. The data is ordered, QuickReport.SwitchDataSet picks the
        /// data set for the path, the data may be converted to foreign currency, and
        /// ClsReport.ViewReport runs with isShowDialog false. The template and printer choice are
        /// then saved and the host window closes unless IsVoucher is set.
        /// </summary>
        public void V_Xem()
        {
            try
            {
                #region
                if (XGReport.ActiveRecord != null)
                {
                    if (DSource != null) ReportManager.InitDataReportManager(DSource);
                    else if (ReportManager.DataSetReport != null) ReportManager.InitDataReportManager(ReportManager.DataSetReport);
                    var path = ReportManager.GetPathTemplateReport(XGReport.ActiveRecord);
                    DataRowView row = (XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                    QuickReport.GenReport(path);
                    if (!string.IsNullOrEmpty(path))
                    {
                        foreach (string p in path.Split('|'))
                        {
                            string[] ss = p.Split('\\');
                            string report = ss[ss.Length - 1].Substring(0, ss[ss.Length - 1].LastIndexOf('.'));
                            string id = string.Empty;
                            if (report.Equals(row["report"].ToString().Trim()))
                                id = row["id"].ToString();
                            else
                                id = ReportLib.GetID(StartupBase.SysObj, row["id"].ToString(), report);
                            if (!string.IsNullOrEmpty(id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, id, p);
                        }

                        if (System.IO.File.Exists(path.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as SysReport.ClsReport).IsNd51 = row["nd51"].ToString().Equals("1");
                            #region Convert dataset to VND or NT
                            // Unlike the PDF exports, ordering runs before the data set is read,
                            // so the preview gets the reordered tables.
                            SetOrderForDataSet();
                            var dataset = QuickReport.SwitchDataSet(path, ReportManager.DataSetReport);
                            if (!IsVoucher)
                            {
                                if (ParentWindow != null)
                                {
                                    if (row["mau"].ToString().Equals("1"))
                                        dataset = ReportManager.ChangeMa_nt0DataReportManager(dataset, StartupBase.SysObj);
                                }

                            }
                            #endregion
                            // When no DataAdapterReport is set, the loaded data set is previewed.
                            // Otherwise its select command text goes to ViewReport in place of the
                            // dialog flag and pre_show.
                            if (ReportManager.DataAdapterReport == null)
                                (ReportManager.ReportObj as SysReport.ClsReport).ViewReport(path, dataset, row["title"].ToString(), false,
                                                Convert.ToInt16((((XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["mau_tu_in"])),
                                                IsModify, (((XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["refreport"]).ToString(), ReportManager.dt, ((XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["lan"].ToString(), cbKindPrinter.Text, (((XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["pre_show"]).ToString());
                            else
                                (ReportManager.ReportObj as SysReport.ClsReport).ViewReport(path, dataset, row["title"].ToString(), ReportManager.DataAdapterReport.SelectCommand.CommandText,
                                        Convert.ToInt16(row["mau_tu_in"]), IsModify,
                                        row["refreport"].ToString(), ReportManager.dt, row["lan"].ToString(), cbKindPrinter.Text);
                            (ReportManager.ReportObj as SysReport.ClsReport).Action("ACT");
                            var win = Utilities.GetAncestorFromType(this, typeof(Form), true);
                            if (win != null)
                                ReportManager.UpdateDmbcuser(Convert.ToInt32((XGReport.ActiveRecord as DataRecord).Cells["id"].Value.ToString()), cbKindPrinter.Text);
                            if (!IsVoucher)
                                if (ParentWindow != null)
                                    ParentWindow.Close();
                        }
                        else
                        {
                            JalroTra.ExMessageBox.Show(-815, StartupBase.SysObj, "Mẫu report ngài chọn không tồn tại!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                JalroTra.ExMessageBox.Show(-820, StartupBase.SysObj, "Mẫu report ngài chọn không hợp quy định!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Same preview as V_Xem(), but it returns true only when the preview was started. It
        /// returns false when there is no active record, the template is missing, or an exception
        /// is caught. It uses different message codes.
        /// </summary>
        public bool V_Xem2()
        {
            bool result = false;
            try
            {
                #region
                if (XGReport.ActiveRecord != null)
                {
                    if (DSource != null) ReportManager.InitDataReportManager(DSource);
                    var path = ReportManager.GetPathTemplateReport(XGReport.ActiveRecord);
                    DataRowView row = (XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                    QuickReport.GenReport(path);
                    if (!string.IsNullOrEmpty(path))
                    {
                        foreach (string p in path.Split('|'))
                        {
                            string[] ss = p.Split('\\');
                            string report = ss[ss.Length - 1].Substring(0, ss[ss.Length - 1].LastIndexOf('.'));
                            string id = string.Empty;
                            if (report.Equals(row["report"].ToString().Trim()))
                                id = row["id"].ToString();
                            else
                                id = ReportLib.GetID(StartupBase.SysObj, row["id"].ToString(), report);
                            if (!string.IsNullOrEmpty(id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, id, p);
                        }
                        if (System.IO.File.Exists(path.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as SysReport.ClsReport).IsNd51 = row["nd51"].ToString().Equals("1");
                            #region Convert dataset to VND or NT
                            SetOrderForDataSet();
                            DataSet dataset = QuickReport.SwitchDataSet(path, ReportManager.DataSetReport);
                            if (!IsVoucher)
                                if (ParentWindow != null)
                                    if (row["mau"].ToString().Equals("1"))
                                        dataset = ReportManager.ChangeMa_nt0DataReportManager(dataset, StartupBase.SysObj);
                            #endregion
                            if (ReportManager.DataAdapterReport == null)
                                (ReportManager.ReportObj as SysReport.ClsReport).ViewReport(path, dataset, row["title"].ToString(), false,
                                                Convert.ToInt16(row["mau_tu_in"]), IsModify,
                                                row["refreport"].ToString(), ReportManager.dt, row["lan"].ToString(), cbKindPrinter.Text, row["pre_show"].ToString());
                            else
                                (ReportManager.ReportObj as SysReport.ClsReport).ViewReport(path, dataset, row["title"].ToString(), ReportManager.DataAdapterReport.SelectCommand.CommandText,
                                        Convert.ToInt16(row["mau_tu_in"]), IsModify,
                                        row["refreport"].ToString(), ReportManager.dt, row["lan"].ToString(), cbKindPrinter.Text);
                            (ReportManager.ReportObj as SysReport.ClsReport).Action("ACT");
                            var win = Utilities.GetAncestorFromType(this, typeof(Form), true);
                            if (win != null)
                                ReportManager.UpdateDmbcuser(Convert.ToInt32((XGReport.ActiveRecord as DataRecord).Cells["id"].Value.ToString()), cbKindPrinter.Text);
                            if (!IsVoucher)
                                if (ParentWindow != null)
                                    ParentWindow.Close();
                            result = true;
                        }
                        else
                        {
                            JalroTra.ExMessageBox.Show(-825, StartupBase.SysObj, "Mẫu report ngài chọn không tồn tại!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                JalroTra.ExMessageBox.Show(-830, StartupBase.SysObj, "Mẫu report ngài chọn không hợp quy định!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                MessageBox.Show(ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Same preview as V_Xem(), with the caller's isShowDialog passed to ViewReport when no
        /// DataAdapterReport is set.
        /// </summary>
        public void V_Xem(bool isShowDialog)
        {
            try
            {
                #region
                if (XGReport.ActiveRecord != null)
                {
                    if (DSource != null) ReportManager.InitDataReportManager(DSource);
                    // tim duong dan den templat report
                    var path = ReportManager.GetPathTemplateReport(XGReport.ActiveRecord);
                    DataRowView row = (XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                    QuickReport.GenReport(path);
                    if (!string.IsNullOrEmpty(path))
                    {
                        foreach (string p in path.Split('|'))
                        {
                            string[] ss = p.Split('\\');
                            string report = ss[ss.Length - 1].Substring(0, ss[ss.Length - 1].LastIndexOf('.'));
                            string id = string.Empty;
                            if (report.Equals(row["report"].ToString().Trim()))
                                id = row["id"].ToString();
                            else
                                id = ReportLib.GetID(StartupBase.SysObj, row["id"].ToString(), report);
                            if (!string.IsNullOrEmpty(id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, id, p);
                        }
                        if (System.IO.File.Exists(path.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as SysReport.ClsReport).IsNd51 = row["nd51"].ToString().Equals("1");
                            #region Convert dataset to VND or NT
                            SetOrderForDataSet();
                            var dataset = QuickReport.SwitchDataSet(path, ReportManager.DataSetReport);
                            if (!IsVoucher)
                            {
                                if (ParentWindow != null)
                                    if (row["mau"].ToString().Equals("1"))
                                        dataset = ReportManager.ChangeMa_nt0DataReportManager(dataset, StartupBase.SysObj);
                            }
                            #endregion
                            if (ReportManager.DataAdapterReport == null)
                                (ReportManager.ReportObj as SysReport.ClsReport).ViewReport(path, dataset, row["title"].ToString(), isShowDialog,
                                         Convert.ToInt16((((XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["mau_tu_in"])),
                                         IsModify, (((XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["refreport"]).ToString(), ReportManager.dt, ((XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["lan"].ToString(),
                                         cbKindPrinter.Text, ((XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["pre_show"].ToString());
                            else
                                (ReportManager.ReportObj as SysReport.ClsReport).ViewReport(path, dataset, row["title"].ToString(), ReportManager.DataAdapterReport.SelectCommand.CommandText,
                                        Convert.ToInt16(row["mau_tu_in"]), IsModify,
                                        row["refreport"].ToString(), ReportManager.dt, row["lan"].ToString(), cbKindPrinter.Text);
                            (ReportManager.ReportObj as SysReport.ClsReport).Action("ACT");
                            var win = Utilities.GetAncestorFromType(this, typeof(Form), true);
                            if (win != null)
                                ReportManager.UpdateDmbcuser(Convert.ToInt32((XGReport.ActiveRecord as DataRecord).Cells["id"].Value.ToString()), cbKindPrinter.Text);
                            if (!IsVoucher)
                                if (ParentWindow != null)
                                    ParentWindow.Close();
                        }
                        else
                        {
                            JalroTra.ExMessageBox.Show(-835, StartupBase.SysObj, "Mẫu report ngài chọn không tồn tại!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                JalroTra.ExMessageBox.Show(-840, StartupBase.SysObj, "Mẫu report ngài chọn không hợp quy định!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// xem report
        /// </summary>
        /// <param name="subReports">Cách nhau bằng dấu ";"</param>
        /// <param name="tableForSubreports">Cách nhau bằng dấu ";" table ghép để đánh từng số cho band group0</param>
        /// <param name="bandtypeforadd">Chỉ điều khiển bands để  chập đầu mục</param>
        public void V_Xem(bool isShowDialog, string subReports, string tableForSubreports, string bandtypeforadd)
        {
            try
            {
                #region
                if (XGReport.ActiveRecord != null)
                {
                    if (DSource != null) ReportManager.InitDataReportManager(DSource);
                    var path = ReportManager.GetPathTemplateReport(XGReport.ActiveRecord);
                    DataRowView row = (XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                    QuickReport.GenReport(path);
                    if (!string.IsNullOrEmpty(path))
                    {
                        foreach (string p in path.Split('|'))
                        {
                            string[] ss = p.Split('\\');
                            string report = ss[ss.Length - 1].Substring(0, ss[ss.Length - 1].LastIndexOf('.'));
                            string id = string.Empty;
                            if (report.Equals(row["report"].ToString().Trim()))
                                id = row["id"].ToString();
                            else
                                id = ReportLib.GetID(StartupBase.SysObj, row["id"].ToString(), report);
                            if (!string.IsNullOrEmpty(id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, id, p);
                        }
                        if (System.IO.File.Exists(path.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as SysReport.ClsReport).IsNd51 = row["nd51"].ToString().Equals("1");
                            #region Convert dataset to VND or NT
                            // The data set is read before SetOrderForDataSet runs below.
                            var dataset = ReportManager.DataSetReport;
                            if (!IsVoucher)
                                if (ParentWindow != null)
                                    if (row["mau"].ToString().Equals("1"))
                                        dataset = ReportManager.ChangeMa_nt0DataReportManager(dataset, StartupBase.SysObj);
                            #endregion
                            SetOrderForDataSet();
                            (ReportManager.ReportObj as SysReport.ClsReport).ViewReport(path, dataset, row["title"].ToString(), isShowDialog,
                                     Convert.ToInt16(row["mau_tu_in"]), IsModify,
                                     ReportManager.dt, row["lan"].ToString(),
                                     cbKindPrinter.Text, row["pre_show"].ToString(), subReports, tableForSubreports, bandtypeforadd);
                            (ReportManager.ReportObj as SysReport.ClsReport).Action("ACT");
                            var win = Utilities.GetAncestorFromType(this, typeof(Form), true);
                            if (win != null)
                                ReportManager.UpdateDmbcuser(Convert.ToInt32((XGReport.ActiveRecord as DataRecord).Cells["id"].Value.ToString()), cbKindPrinter.Text);
                            if (!IsVoucher)
                                if (ParentWindow != null)
                                    ParentWindow.Close();
                        }
                        else
                        {
                            JalroTra.ExMessageBox.Show(-835, StartupBase.SysObj, "Mẫu report ngài chọn không tồn tại!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                JalroTra.ExMessageBox.Show(-840, StartupBase.SysObj, "Mẫu report ngài chọn không hợp quy định!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                MessageBox.Show(ex.Message);
            }
        }
        /// <returns>true: hàm đã chạy; false: hàm chạy lỗi</returns>
        public bool V_Xem2(bool isShowDialog)
        {
            bool result = false;
            try
            {
                #region
                if (XGReport.ActiveRecord != null)
                {
                    if (DSource != null) ReportManager.InitDataReportManager(DSource);
                    var path = ReportManager.GetPathTemplateReport(XGReport.ActiveRecord);
                    DataRowView row = (XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                    QuickReport.GenReport(path);
                    if (!string.IsNullOrEmpty(path))
                    {
                        foreach (string p in path.Split('|'))
                        {
                            string[] ss = p.Split('\\');
                            string report = ss[ss.Length - 1].Substring(0, ss[ss.Length - 1].LastIndexOf('.'));
                            string id = string.Empty;
                            if (report.Equals(row["report"].ToString().Trim()))
                                id = row["id"].ToString();
                            else
                                id = ReportLib.GetID(StartupBase.SysObj, row["id"].ToString(), report);
                            if (!string.IsNullOrEmpty(id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, id, p);
                        }
                        if (System.IO.File.Exists(path.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as SysReport.ClsReport).IsNd51 = row["nd51"].ToString().Equals("1");
                            #region Convert dataset to VND or NT
                            SetOrderForDataSet();
                            var dataset = QuickReport.SwitchDataSet(path, ReportManager.DataSetReport);
                            if (!IsVoucher)
                            {
                                if (ParentWindow != null)
                                    if (row["mau"].ToString().Equals("1"))
                                        dataset = ReportManager.ChangeMa_nt0DataReportManager(dataset, StartupBase.SysObj);
                            }
                            #endregion
                            if (ReportManager.DataAdapterReport == null)
                                (ReportManager.ReportObj as SysReport.ClsReport).ViewReport(path, dataset, row["title"].ToString(), isShowDialog,
                                                Convert.ToInt16(row["mau_tu_in"]), IsModify,
                                                row["refreport"].ToString(), ReportManager.dt, row["lan"].ToString(), cbKindPrinter.Text, row["pre_show"].ToString());
                            else
                                (ReportManager.ReportObj as SysReport.ClsReport).ViewReport(path, dataset, row["title"].ToString(), ReportManager.DataAdapterReport.SelectCommand.CommandText,
                                        Convert.ToInt16(row["mau_tu_in"]), IsModify,
                                        row["refreport"].ToString(), ReportManager.dt, row["lan"].ToString(), cbKindPrinter.Text);
                            (ReportManager.ReportObj as SysReport.ClsReport).Action("ACT");
                            var win = Utilities.GetAncestorFromType(this, typeof(Form), true);
                            if (!IsVoucher)
                                if (ParentWindow != null)
                                    ParentWindow.Close();
                            result = true;
                        }
                        else
                        {
                            JalroTra.ExMessageBox.Show(-845, StartupBase.SysObj, "Mẫu report ngài chọn không tồn tại!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                JalroTra.ExMessageBox.Show(-850, StartupBase.SysObj, "Mẫu report ngài chọn không hợp quy định!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Information);
                MessageBox.Show(ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Prints without the save flag.
        /// </summary>
        public void V_In(short numberCopy)
        {
            V_In(numberCopy, false);
        }
        /// <summary>
        /// Prints the active template numberCopy times on the selected printer and then saves the
        /// template and printer choice. PrintSuccess is copied from ClsReport even when no record
        /// was active or an exception was caught.
        /// </summary>
        public void V_In(short numberCopy, bool save)
        {
            try
            {
                #region
                if (XGReport.ActiveRecord != null)
                {
                    if (DSource != null) ReportManager.InitDataReportManager(DSource);
                    var path = ReportManager.GetPathTemplateReport(XGReport.ActiveRecord);
                    DataRowView row = (XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                    QuickReport.GenReport(path);
                    if (!string.IsNullOrEmpty(path))
                    {
                        foreach (string p in path.Split('|'))
                        {
                            string[] ss = p.Split('\\');
                            string report = ss[ss.Length - 1].Substring(0, ss[ss.Length - 1].LastIndexOf('.'));
                            string id = string.Empty;
                            if (report.Equals(row["report"].ToString().Trim()))
                                id = row["id"].ToString();
                            else
                                id = ReportLib.GetID(StartupBase.SysObj, row["id"].ToString(), report);
                            if (!string.IsNullOrEmpty(id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, id, p);
                        }
                        // The tables are put in TableOrder before the data set is chosen, so the
                        // printed data follows that order.
                        SetOrderForDataSet();
                        var dataset = QuickReport.SwitchDataSet(path, ReportManager.DataSetReport);
                        if (System.IO.File.Exists(path.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as SysReport.ClsReport).PrintReport(path, dataset, row["title"].ToString(), (short)numberCopy,
                                Convert.ToInt16(row["mau_tu_in"]), IsModify,
                                row["refreport"].ToString(), ReportManager.dt, save, row["lan"].ToString(), cbKindPrinter.Text, row["pre_show"].ToString());
                            // Only mode 1 sets PrintSuccess from the print itself. The other modes
                            // always leave it false, so for them a finished print counts as done.
                            if (Convert.ToInt16(row["mau_tu_in"]) != 1)
                                (ReportManager.ReportObj as SysReport.ClsReport).PrintSuccess = true;
                            // Blocks the calling thread for one second before the choice is saved.
                            Thread.Sleep(1000);
                            ReportManager.UpdateDmbcuser(Convert.ToInt32((XGReport.ActiveRecord as DataRecord).Cells["id"].Value.ToString()), cbKindPrinter.Text);
                        }
                        else
                            MessageBox.Show("Mẫu report ngài chọn không tồn tại", "Thông báo");
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // The exception text follows the general message in a second box.
                MessageBox.Show("Mẫu report ngài chọn không hợp quy định", "Thông báo");
                MessageBox.Show(ex.Message);
            }
            // Runs on every path, so when nothing was printed it holds whatever
            // ClsReport.PrintSuccess held from before.
            PrintSuccess = (ReportManager.ReportObj as SysReport.ClsReport).PrintSuccess;
        }
        // truyền thêm các subreports để kết viết packagle
        public void V_In(short numberCopy, bool save, string subReports, string tableForSubreports, string bandtypeforadd)
        {
            try
            {
                #region
                if (XGReport.ActiveRecord != null)
                {
                    if (DSource != null) ReportManager.InitDataReportManager(DSource);
                    var path = ReportManager.GetPathTemplateReport(XGReport.ActiveRecord);
                    DataRowView row = (XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                    QuickReport.GenReport(path);
                    if (!string.IsNullOrEmpty(path))
                    {
                        foreach (string p in path.Split('|'))
                        {
                            string[] ss = p.Split('\\');
                            string report = ss[ss.Length - 1].Substring(0, ss[ss.Length - 1].LastIndexOf('.'));
                            string id = string.Empty;
                            if (report.Equals(row["report"].ToString().Trim()))
                                id = row["id"].ToString();
                            else
                                id = ReportLib.GetID(StartupBase.SysObj, row["id"].ToString(), report);
                            if (!string.IsNullOrEmpty(id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, id, p);
                        }                        
                        if (System.IO.File.Exists(path.Split('|')[0]))
                        {
                            SetOrderForDataSet();
                            (ReportManager.ReportObj as SysReport.ClsReport).PrintReport(path, ReportManager.DataSetReport, row["title"].ToString(), (short)numberCopy,
                                Convert.ToInt16(row["mau_tu_in"]), IsModify,
                                ReportManager.dt, save, row["lan"].ToString(), cbKindPrinter.Text, row["pre_show"].ToString(), subReports, tableForSubreports, bandtypeforadd);
                            Thread.Sleep(1000);
                            ReportManager.UpdateDmbcuser(Convert.ToInt32((XGReport.ActiveRecord as DataRecord).Cells["id"].Value.ToString()), cbKindPrinter.Text);
                        }
                        else
                            MessageBox.Show("Mẫu report ngài chọn không tồn tại", "Thông báo");
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show("Mẫu report ngài chọn không hợp quy định", "Thông báo");
                MessageBox.Show(ex.Message);
            }
            PrintSuccess = (ReportManager.ReportObj as SysReport.ClsReport).PrintSuccess;
        }
        /// <summary>
        /// Returns the page count that ClsReport.GetPageCount computes for the active template and
        /// the ordered data set. It returns 0 when nothing is active, the path is empty, the
        /// template file is missing or an exception is caught. Unlike the other methods, it does
        /// not call QuickReport.GenReport.
        /// </summary>
        public int GetPageCount()
        {
            int result = 0;
            try
            {
                #region
                if (XGReport.ActiveRecord != null)
                {
                    if (DSource != null) ReportManager.InitDataReportManager(DSource);
                    var path = ReportManager.GetPathTemplateReport(XGReport.ActiveRecord);
                    DataRowView row = (XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;

                    if (!string.IsNullOrEmpty(path))
                    {
                        foreach (string p in path.Split('|'))
                        {
                            string[] ss = p.Split('\\');
                            string report = ss[ss.Length - 1].Substring(0, ss[ss.Length - 1].LastIndexOf('.'));
                            string id = string.Empty;
                            if (report.Equals(row["report"].ToString().Trim()))
                                id = row["id"].ToString();
                            else
                                id = ReportLib.GetID(StartupBase.SysObj, row["id"].ToString(), report);
                            if (!string.IsNullOrEmpty(id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, id, p);
                        }
                        if (System.IO.File.Exists(path.Split('|')[0]))
                        {
                            SetOrderForDataSet();
                            result = (ReportManager.ReportObj as SysReport.ClsReport).GetPageCount(path, ReportManager.DataSetReport, row["title"].ToString(),
                            row["refreport"].ToString(), ReportManager.dt, row["lan"].ToString());
                        }
                        else
                            MessageBox.Show("Mẫu report ngài chọn không tồn tại", "Thông báo");
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show("Mẫu report ngài chọn không hợp quy định", "Thông báo");
                MessageBox.Show(ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Pads table number index of DSource with blank rows up to the line count of the active
        /// template. For example, sl_dong "10" with 4 visible rows adds 6 rows, each with stt_rec
        /// copied from the first visible row and stt_rec0 "999". Nothing happens when DSource is
        /// null or the view already has that many rows.
        /// </summary>
        public void InsertSubRow(string ma_ct, int index)
        {
            #region Thêm dòng trống
            int order_detail_next = -1; // rows can insert more to grid data show
            if (DSource != null)
            {

                if (XGReport.ActiveRecord != null && XGReport.ActiveRecord is DataRecord)
                {
                    DataRowView row = (XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                    // TryParse sets 0 when sl_dong is not a number, and that sends the code to the
                    // fallback below.
                    Int32.TryParse(row["sl_dong"].ToString(), out order_detail_next);
                }
                // The fallback is so_dong_in from the voucher's info row. DBNull gives 0, and then
                // no rows are added. GetDmctInfo must return at least one row.
                if (order_detail_next <= 0)
                    order_detail_next = StartupBase.SysObj.GetDmctInfo(ma_ct).Rows[0]["so_dong_in"] == DBNull.Value ? 0 : Convert.ToInt16(StartupBase.SysObj.GetDmctInfo(ma_ct).Rows[0]["so_dong_in"]);
                if (order_detail_next > DSource.Tables[index].DefaultView.Count)
                {
                    // The count uses DefaultView, so rows hidden by its filter are not counted.
                    // The view needs at least one visible row to copy stt_rec from.
                    int totalRow = order_detail_next - DSource.Tables[index].DefaultView.Count;
                    for (int i = 0; i < totalRow; i++)
                    {
                        DataRow rw = DSource.Tables[index].NewRow();
                        rw["stt_rec"] = DSource.Tables[index].DefaultView[0]["stt_rec"].ToString();
                        rw["stt_rec0"] = "999";
                        DSource.Tables[index].Rows.Add(rw);
                    }
                    // AcceptChanges marks the new rows as unchanged. Setting RowFilter to its own
                    // value makes the view re-evaluate, so the blank rows are counted.
                    DSource.Tables[index].AcceptChanges();
                    DSource.Tables[index].DefaultView.RowFilter = DSource.Tables[index].DefaultView.RowFilter;
                }
            }
            #endregion
        }

        /// <summary>
        /// Same padding as the overload above, with the table found by name. An unknown name gives
        /// a null table, which throws.
        /// </summary>
        public void InsertSubRow(string ma_ct, string tablename)
        {
            #region Thêm dòng trống
            int order_detail_next = -1; // rows can insert more to grid data show
            if (DSource != null)
            {

                if (XGReport.ActiveRecord != null && XGReport.ActiveRecord is DataRecord)
                {
                    DataRowView row = (XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                    Int32.TryParse(row["sl_dong"].ToString(), out order_detail_next);
                }
                if (order_detail_next <= 0)
                    order_detail_next = StartupBase.SysObj.GetDmctInfo(ma_ct).Rows[0]["so_dong_in"] == DBNull.Value ? 0 : Convert.ToInt16(StartupBase.SysObj.GetDmctInfo(ma_ct).Rows[0]["so_dong_in"]);
                if (order_detail_next > DSource.Tables[tablename].DefaultView.Count)
                {
                    int totalRow = order_detail_next - DSource.Tables[tablename].DefaultView.Count;
                    for (int i = 0; i < totalRow; i++)
                    {
                        DataRow rw = DSource.Tables[tablename].NewRow();
                        rw["stt_rec"] = DSource.Tables[tablename].DefaultView[0]["stt_rec"].ToString();
                        rw["stt_rec0"] = "999";
                        DSource.Tables[tablename].Rows.Add(rw);
                    }
                    DSource.Tables[tablename].AcceptChanges();
                    DSource.Tables[tablename].DefaultView.RowFilter = DSource.Tables[tablename].DefaultView.RowFilter;
                }
            }
            #endregion
        }

        /// <summary>
        /// Shared by both combos. A language change sets _idreport from ReportManager's id for that
        /// language and can move the currency combo. A currency change only sets _idreport for the
        /// current language. Both then Refresh and reselect that template.
        /// </summary>
        private void cb_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            string _idreport = string.Empty;
            var cb = sender as Infragistics.Windows.Editors.XamComboEditor;
            #region để tránh lỗi gán lại value của combobox language
            if (cb.Name == "cbLanguage")
            {
                var lan = cb.Value;
                if (lan != null)
                {
                    switch (lan.ToString().Trim())
                    {
                        case "0":
                            // When _dtReportUNC has a row with this id and lan "0", its 'mau'
                            // value becomes the currency position. For example, mau "1" selects
                            // position 1, which runs this handler again for cbKindMoney before the
                            // outer Refresh.
                            _idreport = ReportManager._idreport_v;
                            if (ReportManager._dtReportUNC != null)
                            {
                                var drArr = ReportManager._dtReportUNC.Select();
                                var rev_v = drArr.Where(x => x["id"].ToString().Trim() == _idreport
                                                    && x["lan"].ToString().Trim() == "0").ToList();
                                if (rev_v.Count > 0)
                                    cbKindMoney.SelectedIndex = int.Parse(rev_v.FirstOrDefault()["mau"].ToString());
                            }
                            break;
                        case "1":
                            _idreport = ReportManager._idreport_e;
                            if (ReportManager._dtReportUNC != null)
                            {
                                var drArr = ReportManager._dtReportUNC.Select();
                                var rev_e = drArr.Where(x => x["id"].ToString().Trim() == _idreport
                                                    && x["lan"].ToString().Trim() == "1").ToList();
                                if (rev_e.Count > 0)
                                    cbKindMoney.SelectedIndex = int.Parse(rev_e.FirstOrDefault()["mau"].ToString());
                            }
                            break;
                        case "2":
                            _idreport = ReportManager._idreport_b;
                            if (ReportManager._dtReportUNC != null)
                            {
                                var drArr = ReportManager._dtReportUNC.Select();
                                var rev_b = drArr.Where(x => x["id"].ToString().Trim() == _idreport
                                                    && x["lan"].ToString().Trim() == "2").ToList();
                                if (rev_b.Count > 0)
                                    cbKindMoney.SelectedIndex = int.Parse(rev_b.FirstOrDefault()["mau"].ToString());
                            }
                            break;
                    }
                }
            }
            else if (cb.Name == "cbKindMoney")
            {
                // Read as text and trimmed; an empty value leaves _idreport empty, so no record is
                // reselected.
                var lan = cbLanguage.Value.ToString().Trim();
                if (!string.IsNullOrEmpty(lan))
                {
                    switch (lan)
                    {
                        case "0":
                            _idreport = ReportManager._idreport_v;
                            break;
                        case "1":
                            _idreport = ReportManager._idreport_e;
                            break;
                        case "2":
                            _idreport = ReportManager._idreport_b;
                            break;
                    }
                }
            }
            #endregion
            // Refresh rebuilds the filter with the new combo values and tries to keep the previous
            // row position.
            Refresh();
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
            {
                // Only an id that parses to a number above 0 is reselected. The last record with
                // that id wins, and the first record is used when none is active. int.Parse throws
                // on non-numeric ids.
                if (!string.IsNullOrEmpty(_idreport) && int.Parse(_idreport) > 0)
                {
                    for (int i = 0; i < XGReport.Records.Count; i++)
                    {
                        if ((XGReport.Records[i] as DataRecord).Cells["id"].Value.ToString().Equals(_idreport))
                            XGReport.ActiveRecord = XGReport.Records[i];
                    }
                    if (XGReport.ActiveRecord == null && XGReport.Records.Count > 0)
                        XGReport.ActiveRecord = XGReport.Records[0];
                }
            }));
        }

        /// <summary>
        /// Mở chương trình thỏa thuận quản lý hóa đơn
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Starts the external program by file name only, with no path or arguments. The
            // navigate event is not marked handled.
            Process.Start(@"SmAgreementManageInvoice.exe");
        }

        #endregion

    }
}
