/*
 * Lists report templates from the shared ReportManager.dt in an Infragistics grid and runs the
 * chosen one through SysReport.ClsReport to preview, print, count pages or export a PDF, which can
 * be signed. Refresh builds the grid's RowFilter from several conditions: the hidden flag, the
 * nhom_bc patterns, the language and currency combos, two system options and DefaultFilter. It
 * also adds or removes combo items so that they match the values the rows hold. UserControl_Loaded
 * fills the printer list and restores the last-used choices from ReportManager.dtdmbcuser, then
 * calls Refresh and only then attaches the combo handlers. Every output method follows the same
 * order: load data from DSource into ReportManager, resolve the '|'-separated template paths for
 * the active record, fetch each template, check that the first path exists, then call ClsReport.
 * State lives in static ReportManager fields and the static Ma_ct, so it is shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Documents;
using System.Windows.Threading;
using System.ComponentModel;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using System.Diagnostics;
using LorlaNor;
using SmVoucherLib;
using System.Data;
using System.Windows.Markup;
using System.Drawing.Printing;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Data.SqlClient;

namespace SmReport
{
    /// <summary>
    /// Interaction logic for ControlFilterReport.xaml
    /// </summary>
    public partial class ControlFilterReport : UserControl
    {

        #region DependencyPropery
        /// <summary>
        /// Extra DataView filter expression that Refresh appends with AND, both to the main filter
        /// and to the clause for hidden = 9 rows. No property-changed callback is registered, so a
        /// new value takes effect only at the next Refresh.
        /// </summary>
        public string DefaultFilter
        {
            get { return (string)this.GetValue(DefaultFilterProperty); }
            set { this.SetValue(DefaultFilterProperty, (string)value); }
        }

        /// <summary>
        /// The default is an empty string, which Refresh treats as "no extra condition" after
        /// trimming.
        /// </summary>
        public static readonly DependencyProperty DefaultFilterProperty =
      DependencyProperty.Register("DefaultFilter", typeof(string), typeof(ControlFilterReport), new UIPropertyMetadata(""));

        /// <summary>
        /// The signature matches a mouse-button handler, so the grid's PreviewMouseDoubleClick
        /// arguments are forwarded unchanged.
        /// </summary>
        public delegate void MouseClick(object sender, MouseButtonEventArgs e);

        /// <summary>
        /// Backing delegate for ReportPreviewMouseDoubleClick. While it is non-null, a double-click
        /// on a row goes to the host and V_Xem is not called.
        /// </summary>
        private MouseClick OnMouseDRPreview;

        /// <summary>
        /// Explicit accessors store subscribers in OnMouseDRPreview, which the double-click handler
        /// tests for null.
        /// </summary>
        public event MouseClick ReportPreviewMouseDoubleClick
        {
            add { OnMouseDRPreview += value; }
            remove { OnMouseDRPreview -= value; }
        }

        /// <summary>
        /// Raised before the template manager opens, so the host can fill or shape DSource for
        /// designing templates.
        /// </summary>
        public event EventHandler PrepairDesignDsSource;

        /// <summary>
        /// When true, the output methods skip the ChangeMa_nt0DataReportManager conversion for rows
        /// whose mau is "1", and preview and print leave the parent window open.
        /// </summary>
        public bool IsVoucher
        {
            get { return (bool)this.GetValue(IsVoucherProperty); }
            set { this.SetValue(IsVoucherProperty, (bool)value); }
        }

        /// <summary>
        /// The default is false, so a host that never sets IsVoucher gets the conversion and the
        /// window closing described above.
        /// </summary>
        public static readonly DependencyProperty IsVoucherProperty =
      DependencyProperty.Register("IsVoucher", typeof(bool), typeof(ControlFilterReport), new UIPropertyMetadata(false));

        /// <summary>
        /// Passed unchanged to FrmListTemplate.IsModify and as the IsModify argument of every
        /// ClsReport view, print and export call.
        /// </summary>
        public bool IsModify
        {
            get { return (bool)this.GetValue(IsModifyProperty); }
            set { this.SetValue(IsModifyProperty, (bool)value); }
        }

        public static readonly DependencyProperty IsModifyProperty =
      DependencyProperty.Register("IsModify", typeof(bool), typeof(ControlFilterReport), new UIPropertyMetadata(false));

        /// <summary>
        /// The getter looks up the hosting window on every read and casts it to Form. It returns
        /// null when the control has no window, and the cast throws if the window is not a Form.
        /// The setter discards its value, and the getter never reads ParentWindowProperty.
        /// </summary>
        public Form ParentWindow
        {
            set { }

            get { return (Form)Window.GetWindow(this); }
        }

        /// <summary>
        /// Registered alongside the CLR property, but the property accessors above do not go
        /// through GetValue or SetValue.
        /// </summary>
        public static readonly DependencyProperty ParentWindowProperty =
      DependencyProperty.Register("ParentWindow", typeof(Form), typeof(ControlFilterReport), new UIPropertyMetadata(null));

        /// <summary>
        /// Always returns the process-wide StartupBase.SysObj; assignments are discarded like those
        /// to ParentWindow.
        /// </summary>
        public SysLib.SysObject LocalSysObj
        {
            set { }

            get { return StartupBase.SysObj; }
        }

        public static readonly DependencyProperty LocalSysObjProperty =
      DependencyProperty.Register("LocalSysObj", typeof(SysLib.SysObject), typeof(ControlFilterReport), new UIPropertyMetadata(null));

        /// <summary>
        /// The getter trims the stored value, so callers such as Refresh see the group name without
        /// surrounding spaces.
        /// </summary>
        public string ReportGroupName
        {
            get { return ((string)this.GetValue(ReportGroupNameProperty)).Trim(); }
            set { this.SetValue(ReportGroupNameProperty, (string)value); }
        }

        /// <summary>
        /// The property-changed callback makes every assignment of a new group name rebuild the
        /// grid at once, even before Loaded has run.
        /// </summary>
        public static readonly DependencyProperty ReportGroupNameProperty =
      DependencyProperty.Register("ReportGroupName", typeof(string), typeof(ControlFilterReport), new UIPropertyMetadata("", new PropertyChangedCallback(ReportGroupNamePropertyChanged)));

        /// <summary>
        /// Called by WPF only when the value actually changes. It runs Refresh, which calls
        /// ReportManager.CreateReportManager with the new name before reading ReportManager.dt.
        /// </summary>
        static void ReportGroupNamePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ControlFilterReport ctl = sender as ControlFilterReport;
            ctl.Refresh();
        }

        /// <summary>
        /// Semicolon-separated nhom_bc patterns. Changing the value both stores it in the static
        /// ReportManager.nh_bc and refreshes the grid.
        /// </summary>
        public string SubReportGroupName
        {
            get { return (string)this.GetValue(SubReportGroupNameProperty); }
            set { this.SetValue(SubReportGroupNameProperty, (string)value); }
        }

        public static readonly DependencyProperty SubReportGroupNameProperty =
      DependencyProperty.Register("SubReportGroupName", typeof(string), typeof(ControlFilterReport), new UIPropertyMetadata("", new PropertyChangedCallback(SubReportGroupNamePropertyChanged)));

        /// <summary>
        /// The value is copied to ReportManager.nh_bc before Refresh because Refresh reads the
        /// patterns from there, not from this property. Being static, the copy is also seen by
        /// every other instance.
        /// </summary>
        static void SubReportGroupNamePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ControlFilterReport ctl = sender as ControlFilterReport;
            ReportManager.nh_bc = ctl.SubReportGroupName;
            ctl.Refresh();
        }

        #endregion 
        #region Fields

        /// <summary>
        /// Host-supplied data. When non-null, each output method and BtnInsert_Click passes it to
        /// ReportManager.InitDataReportManager first, and the InsertSubRow methods pad its tables
        /// with blank lines.
        /// </summary>
        public DataSet DSource = null;
        /// <summary>
        /// Semicolon-separated table names. When non-empty, SetOrderForDataSet rebuilds
        /// ReportManager.DataSetReport with copies of these tables in this order; names not found
        /// are skipped and tables not named are left out.
        /// </summary>
        public string TableOrder = string.Empty;
        /// <summary>
        /// Assigned from DGridReport at the start of Refresh and null until then. IsSelectedInlt
        /// and the output methods therefore need Refresh to have run, either from Loaded or from a
        /// group-name property change.
        /// </summary>
        public BasicGridView XGReport = null;
        /// <summary>
        /// Static and set in UserControl_Loaded from the ma_ct of the current menu command. When
        /// non-empty, the grid column labels, the window title and the FrmListTemplate captions
        /// switch to voucher-form wording.
        /// </summary>
        public static string Ma_ct = "";
        /// <summary>
        /// Rebuilt from scratch by each Refresh call; only Refresh reads it.
        /// </summary>
        string filter = "";
        /// <summary>
        /// The constructor tests this list with string.Contains. That is a substring test on the
        /// whole string: "HDA" matches, and so would a shorter code such as "HD" or one spanning a
        /// separator.
        /// </summary>
        string ma_ctQLHD = "HDA;HDX;HD1;HD2;HD4;PXF;PXE";
        /// <summary>
        /// Cache for ButtonIn; stays null until a lookup succeeds.
        /// </summary>
        Button btnIn = null;
        /// <summary>
        /// Starts true and is overwritten from ClsReport.PrintSuccess at the end of the V_In
        /// overloads that take a copy count and a save flag, whether or not printing raised an
        /// exception.
        /// </summary>
        public bool PrintSuccess = true;

        #endregion

        #region Constructors

        /// <summary>
        /// Registers AutoPrint with Report.Auto and chooses the layout of the bottom grid rows from
        /// the current transaction code.
        /// </summary>
        public ControlFilterReport()
        {
            InitializeComponent();
            // Registered once per instance. UserControl_Loaded ends by calling Report.Auto.Print,
            // which can invoke this callback.
            Report.Auto.RegisterAutoPrint(AutoPrint);
            // The agreement link is shown only for the transaction codes in ma_ctQLHD; an empty
            // StartUpTrans.Ma_ct goes straight to the else branch.
            if (!string.IsNullOrEmpty(StartUpTrans.Ma_ct) && ma_ctQLHD.Contains(StartUpTrans.Ma_ct))
            {
                txtAgreement.Visibility = Visibility.Visible;
                // Four row heights: row 1 collapses to 0 and row 3 gets 25 pixels, which is the
                // row the else branch hides.
                this.GrdMain.RowHeights = "*,0,25,25";
                // Any language setting other than "V" replaces the link's inline text with English
                // wording.
                if (!StartupBase.M_LAN.Equals("V"))
                {
                    hpAgreement.Inlines.Clear();
                    hpAgreement.Inlines.Add("Agreement about managing invoice");
                }
            }
            else
                ((Grid)this.GrdMain).RowDefinitions[3].Height = new GridLength(0);
        }

        #endregion

        #region properties

        /// <summary>
        /// Finds the Button named "btnIn" in the hosting Window on first use. Only a successful
        /// lookup is cached, so a missing window or button is searched for again on the next read.
        /// </summary>
        private Button ButtonIn
        {
            get
            {
                if (btnIn != null) return btnIn;
                Window win = JalroTra.Form.FindParent<Window>(this);
                if (win == null) return null; ;
                btnIn = LorlaNor.SysFunc.FindChild<Button>(win, "btnIn");
                return btnIn;
            }
        }

        /// <summary>
        /// True when the selected layout is a continuous one (is_rptlt is 1). False with no active
        /// record.
        /// </summary>
        public bool IsSelectedInlt
        {
            get
            {
                if (this.XGReport.ActiveRecord == null)
                    return false;

                var dataRow = (this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                return JalroTra.Sys.Data.ToInt(dataRow["is_rptlt"]) == 1;
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// Raises a Click on btnIn, as if the user had pressed it. Queuing at Background priority
        /// lets pending layout and binding work finish first. Without the button nothing happens.
        /// </summary>
        private void AutoPrint()
        {
            if (ButtonIn == null) return;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ButtonIn.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Rebuilds the template grid. It copies ReportManager.dt, filters it in stages and binds
        /// the copy's DefaultView, then restores the previous row position and stores the final
        /// filter in ReportManager.reportfilter for BtnInsert_Click. Between stages it syncs the
        /// language and currency combos with the rows that remain.
        /// </summary>
        public void Refresh()
        {
            // XGReport is first assigned here, so every later use of it depends on Refresh having
            // run.
            XGReport = DGridReport;
            // A blank group name skips CreateReportManager and reuses whatever ReportManager.dt
            // already holds.
            if (!string.IsNullOrEmpty(ReportGroupName.Trim()))
                ReportManager.CreateReportManager(null, ReportGroupName);

            // The active record's index is saved before rebinding because setting DataSource
            // discards the current record. The deferred block below restores it.
            int index = 0;
            if (XGReport.ActiveRecord != null && XGReport.ActiveRecord is DataRecord) index = (XGReport.ActiveRecord as DataRecord).Index;
            // Working on a copy means the Sort and RowFilter set below change only this copy's
            // view and never the view of the shared ReportManager.dt.
            DataTable dt = ReportManager.dt.Copy();
            if (ReportManager.dt != null && ReportManager.dt.Columns.Count > 0)
            {
                // Sorting by lan, then mau, both descending, decides the row order, and therefore
                // which record a saved index points to after rebinding.
                dt.DefaultView.Sort = "lan desc,mau desc";
                // Starts with only rows whose hidden is 0; rows with hidden = 9 are added
                // separately when QuickReport.IsExist is true.
                filter = " hidden = 0";

                // Each ';'-separated entry becomes one LIKE clause, joined by OR. For "A%;B" the
                // filter becomes " hidden = 0 AND ( nhom_bc LIKE 'A%' OR  nhom_bc LIKE 'B')".
                if (!string.IsNullOrEmpty(ReportManager.nh_bc))
                {
                    filter += " AND (";
                    string[] arr = ReportManager.nh_bc.Split(';');
                    for (int i = 0; i < arr.Length; i++)
                    {
                        filter = filter + " nhom_bc LIKE '" + arr[i] + "'";
                        if (i != arr.Length - 1) filter += " OR ";
                    }
                    filter += ")";
                }

                // This first filter has no language or currency condition. It only decides whether
                // any template exists and which language items the combo should offer.
                dt.DefaultView.RowFilter = filter;
                // With QuickReport present, rows with hidden = 9 are admitted whatever their
                // group, by ORing them onto the whole filter.
                if (QuickReport.IsExist())
                    dt.DefaultView.RowFilter = "((" + filter + ") OR hidden = 9)";

                #region Language

                ExComboBoxDataItem _item;
                // With no matching template, a confirmation dialog is queued at Background
                // priority so that it appears after the control finishes loading, and the combos
                // are left as they are.
                if (dt.DefaultView.Count == 0)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Background,
                        new Action(() =>
                        {
                            FrmConfirmNoReport frm = new FrmConfirmNoReport();
                            frm.ShowDialog();

                            DependencyObject depob = Window.GetWindow(this);
                            if (depob != null)
                            {
                                Window win = (Window)depob;

                                // Action 1 closes the host window. Action 2 opens the template
                                // manager first and closes the window after it returns. Any other
                                // value leaves the window open.
                                switch (frm.action)
                                {
                                    case 1:
                                        win.Close();
                                        break;
                                    case 2:
                                        BtnInsert_Click(BtnInsert, null);
                                        win.Close();
                                        break;
                                }
                            }
                        }));
                }
                else
                {
                    // For each language value ("0", "1", "2") the combo item is removed when no
                    // row carries the matching lan text, and inserted at its fixed position when
                    // rows exist but the item is missing. For example, if only 'Anh' rows remain,
                    // items "0" and "2" are removed and item "1" stays.
                    if (dt.DefaultView.ToTable().Select("lan LIKE 'Việt'").Length == 0)
                    {
                        _item = null;
                        foreach (object ob in cbLanguage.ItemsProvider.Items)
                        {
                            ExComboBoxDataItem item = (ExComboBoxDataItem)ob;
                            if (item.Value.ToString() == "0")
                                _item = item;
                        }
                        if (_item != null)
                            cbLanguage.ItemsProvider.Items.Remove(_item);
                    }
                    else
                    {
                        _item = null;
                        foreach (object ob in cbLanguage.ItemsProvider.Items)
                        {
                            ExComboBoxDataItem item = (ExComboBoxDataItem)ob;
                            if (item.Value.ToString() == "0")
                                _item = item;
                        }
                        if (_item == null)
                        {
                            ExComboBoxDataItem item = new ExComboBoxDataItem();
                            item.DisplayText = "Tiếng Việt";
                            item.DisplayText2 = "Vietnamese";
                            item.Value = "0";
                            cbLanguage.ItemsProvider.Items.Insert(0, item);
                        }
                    }

                    // English rows are matched on lan 'Anh'; the item is inserted at position 1
                    // when it needs to come back.
                    if (dt.DefaultView.ToTable().Select("lan LIKE 'Anh'").Length == 0)
                    {
                        _item = null;
                        foreach (object ob in cbLanguage.ItemsProvider.Items)
                        {
                            ExComboBoxDataItem item = (ExComboBoxDataItem)ob;
                            if (item.Value.ToString() == "1")
                                _item = item;
                        }
                        if (_item != null)
                            cbLanguage.ItemsProvider.Items.Remove(_item);
                    }
                    else
                    {
                        _item = null;
                        foreach (object ob in cbLanguage.ItemsProvider.Items)
                        {
                            ExComboBoxDataItem item = (ExComboBoxDataItem)ob;
                            if (item.Value.ToString() == "1")
                                _item = item;
                        }
                        if (_item == null)
                        {
                            ExComboBoxDataItem item = new ExComboBoxDataItem();
                            item.DisplayText = "Tiếng Anh";
                            item.DisplayText2 = "English";
                            item.Value = "1";
                            cbLanguage.ItemsProvider.Items.Insert(1, item);
                        }
                    }

                    // The bilingual value is stored with a leading space, ' Việt - Anh'. A LIKE
                    // without wildcards must match that exact text, and UserControl_Loaded
                    // compares against the same spelling.
                    if (dt.DefaultView.ToTable().Select("lan LIKE ' Việt - Anh'").Length == 0)
                    {
                        _item = null;
                        foreach (object ob in cbLanguage.ItemsProvider.Items)
                        {
                            ExComboBoxDataItem item = (ExComboBoxDataItem)ob;
                            if (item.Value.ToString() == "2")
                                _item = item;
                        }
                        if (_item != null)
                            cbLanguage.ItemsProvider.Items.Remove(_item);
                    }
                    else
                    {
                        _item = null;
                        foreach (object ob in cbLanguage.ItemsProvider.Items)
                        {
                            ExComboBoxDataItem item = (ExComboBoxDataItem)ob;
                            if (item.Value.ToString() == "2")
                                _item = item;
                        }
                        if (_item == null)
                        {
                            ExComboBoxDataItem item = new ExComboBoxDataItem();
                            item.DisplayText = "Song ngữ";
                            item.DisplayText2 = "Bilingual";
                            item.Value = "2";
                            cbLanguage.ItemsProvider.Items.Insert(2, item);
                        }
                    }
                }

                // When the selected item was just removed, or nothing was selected, the first
                // remaining item is chosen so that cbLanguage.Value below has a value.
                if (cbLanguage.SelectedIndex == -1 && cbLanguage.ItemsProvider.Items.Count > 0)
                    cbLanguage.SelectedIndex = 0;

                // Maps the combo Value to the lan clause. _str keeps that clause alone so it can
                // be reused to limit the hidden = 9 rows to the same language.
                string _str = "";
                if (cbLanguage.Value.ToString() == "0")
                    _str = "lan LIKE 'Việt'";
                else if (cbLanguage.Value.ToString() == "1")
                    _str = "lan LIKE 'Anh'";
                else if (cbLanguage.Value.ToString() == "2")
                    _str = "lan LIKE ' Việt - Anh'";

                // From here on, the main filter includes the language condition.
                filter = filter + " AND " + _str;

                // Only the first ';' entry of option M_MAU_TT_QD is used, as a prefix. Split
                // always returns at least one element, so the test below always passes. An empty
                // option gives "mau_ttqd like '%'", which admits any non-null value.
                string _doixung = StartupBase.SysObj.GetOption("M_MAU_TT_QD").ToString();
                string[] _listtt_qd = _doixung.Split(';');

                // Option M_TT_AD_HDDT equal to "2" keeps rows whose tt68 is '1'; any other value
                // keeps rows whose tt68 is '0'. Either way, rows with a null or empty tt68 stay,
                // through the DataColumn expression function isnull.
                bool _66_68 = StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2") ? true : false;

                if (_66_68)
                    filter += " AND (tt68 = '1' OR isnull(tt68,'')='')";
                else
                    filter += " AND (tt68 = '0' OR isnull(tt68,'')='')";

                // Rows with a null or empty mau_ttqd always pass this condition.
                if (_listtt_qd.Length > 0) filter = filter + " AND (mau_ttqd like '" + _listtt_qd[0].Trim() + "%' or isnull(mau_ttqd,'')='')" ;

                // The filter is applied here so that the currency sync below sees only rows that
                // passed the language and option conditions.
                dt.DefaultView.RowFilter = filter;
                // QuickReport rows (hidden = 9) must now match the chosen language as well, but
                // they skip the group, tt68 and mau_ttqd conditions.
                if (QuickReport.IsExist()) dt.DefaultView.RowFilter = "((" + filter + ") OR (" + _str + " AND hidden = 9))";

                #endregion

                #region Kind Money

                // The currency combo is synced only when rows remain; otherwise its items are left
                // untouched. The pattern matches the language sync: remove the item with no
                // matching rows, or reinsert it at its fixed position.
                if (dt.DefaultView.Count > 0)
                {
                    _item = null;
                    if (dt.DefaultView.ToTable().Select("mau LIKE 'VND'").Length == 0)
                    {
                        _item = null;
                        foreach (object ob in cbKindMoney.ItemsProvider.Items)
                        {
                            ExComboBoxDataItem item = (ExComboBoxDataItem)ob;
                            if (item.Value.ToString() == "0")
                                _item = item;
                        }
                        if (_item != null)
                            cbKindMoney.ItemsProvider.Items.Remove(_item);
                    }
                    else
                    {
                        _item = null;
                        foreach (object ob in cbKindMoney.ItemsProvider.Items)
                        {
                            ExComboBoxDataItem item = (ExComboBoxDataItem)ob;
                            if (item.Value.ToString() == "0")
                                _item = item;
                        }
                        if (_item == null)
                        {
                            // The local-currency item has no second display text; its caption is
                            // StartupBase.M_MA_NT0 rather than a fixed word.
                            ExComboBoxDataItem item = new ExComboBoxDataItem();
                            item.DisplayText = StartupBase.M_MA_NT0;
                            item.Value = "0";
                            cbKindMoney.ItemsProvider.Items.Insert(0, item);
                        }
                    }
                    if (dt.DefaultView.ToTable().Select("mau LIKE 'Ngoại tệ'").Length == 0)
                    {
                        _item = null;
                        foreach (object ob in cbKindMoney.ItemsProvider.Items)
                        {
                            ExComboBoxDataItem item = (ExComboBoxDataItem)ob;
                            if (item.Value.ToString() == "1")
                                _item = item;
                        }
                        if (_item != null)
                            cbKindMoney.ItemsProvider.Items.Remove(_item);
                    }
                    else
                    {
                        _item = null;
                        foreach (object ob in cbKindMoney.ItemsProvider.Items)
                        {
                            ExComboBoxDataItem item = (ExComboBoxDataItem)ob;
                            if (item.Value.ToString() == "1")
                                _item = item;
                        }
                        if (_item == null)
                        {
                            ExComboBoxDataItem item = new ExComboBoxDataItem();
                            item.DisplayText = "Ngoại tệ";
                            item.DisplayText2 = "Foreign Currency";
                            item.Value = "1";
                            cbKindMoney.ItemsProvider.Items.Insert(1, item);
                        }
                    }
                }

                // Same fallback as for language: pick the first item if the selection was lost.
                if (cbKindMoney.SelectedIndex == -1 && cbKindMoney.ItemsProvider.Items.Count > 0)
                    cbKindMoney.SelectedIndex = 0;

                // The mau condition goes into both the main filter and _str, so QuickReport rows
                // are narrowed by currency too. Other values add no currency condition.
                if (cbKindMoney.Value.ToString() == "0")
                {
                    filter += " AND mau LIKE 'VND'";
                    _str += " AND mau LIKE 'VND'";

                }
                else if (cbKindMoney.Value.ToString() == "1")
                {
                    filter += " AND mau LIKE 'Ngoại tệ'";
                    _str += " AND mau LIKE 'Ngoại tệ'";
                }

                // DefaultFilter must be a valid DataView expression, because it is concatenated as
                // is into both clauses.
                if (!string.IsNullOrEmpty(DefaultFilter.Trim()))
                {
                    filter = filter + " AND " + DefaultFilter;
                    _str = _str + " AND " + DefaultFilter;
                }

                // The final filter. It is applied again here because the stages above changed
                // filter after the last assignment.
                dt.DefaultView.RowFilter = filter;
                if (QuickReport.IsExist())
                    dt.DefaultView.RowFilter = "((" + filter + ") OR (" + _str + " AND hidden = 9))";

                #endregion

                // The grid is bound to the filtered, sorted view of the private copy; later
                // Refresh calls replace it with a new copy.
                XGReport.DataSource = dt.DefaultView;

                // Deferred until the grid has built its records. The saved index is clamped, so
                // index 5 with 3 records selects record 2.
                this.XGReport.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (XGReport.Records.Count > 0)
                    {
                        if (index > XGReport.Records.Count - 1) index = XGReport.Records.Count - 1;
                        XGReport.ActiveRecord = XGReport.Records[index];
                    }
                }));
            }
            // Stored even when dt has no columns. BtnInsert_Click reapplies this value after the
            // template manager closes, so the grid keeps the same filter.
            ReportManager.reportfilter = dt.DefaultView.RowFilter;

            // The test is on the position of the selected item, not its Value. Index 0 shows
            // caption, any other index shows caption2, so after the Vietnamese item is removed the
            // English item at index 0 still shows caption.
            if (cbLanguage.SelectedIndex == 0)
            {
                DGridReport.FieldLayouts[0].Fields["caption2"].Visibility = Visibility.Hidden;
                DGridReport.FieldLayouts[0].Fields["caption"].Visibility = Visibility.Visible;
            }
            else
            {
                DGridReport.FieldLayouts[0].Fields["caption"].Visibility = Visibility.Hidden;
                DGridReport.FieldLayouts[0].Fields["caption2"].Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Replaces ReportManager.DataSetReport with a new DataSet that holds copies of the tables
        /// named in TableOrder, in that order. The original DataRelation objects are then added to
        /// it. Nothing happens when TableOrder is empty or the report set has no tables.
        /// </summary>
        public void SetOrderForDataSet()
        {
            if (!string.IsNullOrEmpty(TableOrder))
            {
                if (ReportManager.DataSetReport != null && ReportManager.DataSetReport.Tables.Count > 0)
                {
                    // Duplicate names in TableOrder would add a second table with the same name to
                    // the new DataSet.
                    string[] splitstr = TableOrder.Split(';');
                    DataSet ds = new DataSet();

                    for (int i = 0; i < splitstr.Length; i++)
                    {
                        if (ReportManager.DataSetReport.Tables.Contains(splitstr[i]))
                            ds.Tables.Add(ReportManager.DataSetReport.Tables[splitstr[i]].Copy());
                    }

                    // The relations are added after all tables are in place, because each relation
                    // refers to its tables by name.
                    if (ReportManager.DataSetReport.Relations.Count > 0)
                    {
                        DataRelation[] relations = new DataRelation[ReportManager.DataSetReport.Relations.Count];
                        ReportManager.DataSetReport.Relations.CopyTo(relations, 0);
                        ds.Relations.AddRange(relations);
                    }

                    ReportManager.DataSetReport = ds;
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// In design mode nothing runs. Otherwise, in order: set voucher captions, fill the
        /// printers, restore the last-used language, currency and printer from dtdmbcuser, fall
        /// back to defaults, call Refresh, attach the combo handlers, apply any pending UNC
        /// selection, queue the record reselection, and finally trigger Report.Auto.Print.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            // Command info for the current menu supplies ma_ct. A null row leaves Ma_ct with its
            // previous static value.
            DataRow drCommand = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
            if (drCommand != null)
            {
                Ma_ct = drCommand["ma_ct"].ToString().Trim();
                if (Ma_ct != "")
                {
                    DGridReport.FieldLayouts[0].Fields["caption"].Label = "Mẫu chứng từ";
                    DGridReport.FieldLayouts[0].Fields["caption2"].Label = "Mẫu chứng từ";
                    Window win = JalroTra.Form.FindParent<Window>(this);
                    if (win != null) win.Title = "Danh sách mẫu chứng từ";

                    // For a non-"V" language the English labels and title are queued at Background
                    // priority, so they overwrite the Vietnamese text set just above once loading
                    // settles.
                    if (StartupBase.M_LAN != "V")
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                            new Action(() =>
                            {
                                DGridReport.FieldLayouts[0].Fields["caption"].Label = "Voucher form";
                                DGridReport.FieldLayouts[0].Fields["caption2"].Label = "Voucher form";
                                if (win != null)
                                    win.Title = "Voucher form list";
                            }));

                    }
                }
            }

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Each installed printer name becomes both the display text and the value, so the
                // saved printer can be matched by plain string comparison.
                foreach (string sPrinterName in PrinterSettings.InstalledPrinters)
                {
                    ExComboBoxDataItem _item = new ExComboBoxDataItem();
                    _item.DisplayText = sPrinterName;
                    _item.Value = sPrinterName;
                    cbKindPrinter.ItemsProvider.Items.Add(_item);
                }

                // Row 0 of dtdmbcuser holds the last-used template id and printer. The template's
                // lan and mau are mapped to combo positions 0, 1 and 2, the positions of the full
                // item lists before Refresh removes anything.
                if (ReportManager.dtdmbcuser.Rows.Count > 0)
                {
                    // The loop stops at the first row whose id matches, so duplicate ids in
                    // ReportManager.dt use the first occurrence.
                    for (int i = 0; i < ReportManager.dt.Rows.Count; i++)
                    {
                        if (ReportManager.dt.Rows[i]["id"].ToString().Equals(ReportManager.dtdmbcuser.Rows[0]["id"].ToString()))
                        {
                            if (ReportManager.dt.Rows[i]["lan"].ToString().Equals("Việt"))
                                cbLanguage.SelectedIndex = 0;
                            else if (ReportManager.dt.Rows[i]["lan"].ToString().Equals("Anh"))
                                cbLanguage.SelectedIndex = 1;
                            else if (ReportManager.dt.Rows[i]["lan"].ToString().Equals(" Việt - Anh"))
                                cbLanguage.SelectedIndex = 2;

                            if (ReportManager.dt.Rows[i]["mau"].ToString().Equals("VND"))
                                cbKindMoney.SelectedIndex = 0;
                            else if (ReportManager.dt.Rows[i]["mau"].ToString().Equals("Ngoại tệ"))
                                cbKindMoney.SelectedIndex = 1;
                            break;
                        }
                    }

                    // No break: if several printer items had the same value, the last one would be
                    // selected.
                    for (int i = 0; i < cbKindPrinter.ItemsProvider.Items.Count; i++)
                    {

                        ExComboBoxDataItem _ComboBoxDataItem = cbKindPrinter.ItemsProvider.Items[i] as ExComboBoxDataItem;
                        if (ReportManager.dtdmbcuser.Rows[0]["printer"].ToString().Equals(_ComboBoxDataItem.Value))
                            cbKindPrinter.SelectedIndex = i;
                    }
                }

                // Fallback order for the printer: the saved printer, then the system default from
                // GetDefaultPrinter, then the first installed printer. With no printers installed,
                // the selection stays at -1.
                if (cbKindPrinter.SelectedIndex == -1)
                {
                    string defaultprinter = GetDefaultPrinter();
                    if (!string.IsNullOrEmpty(defaultprinter))
                    {
                        for (int i = 0; i < cbKindPrinter.ItemsProvider.Items.Count; i++)
                        {

                            ExComboBoxDataItem _ComboBoxDataItem = cbKindPrinter.ItemsProvider.Items[i] as ExComboBoxDataItem;
                            if (defaultprinter.Equals(_ComboBoxDataItem.Value))
                                cbKindPrinter.SelectedIndex = i;
                        }
                    }
                }

                // Only reached when neither the saved printer nor the system default matched an
                // item.
                if (cbKindPrinter.SelectedIndex == -1)
                    if (cbKindPrinter.ItemsProvider.Items.Count > 0)
                        cbKindPrinter.SelectedIndex = 0;

                if (cbLanguage.SelectedIndex == -1)
                    cbLanguage.SelectedIndex = 0;

                if (cbKindMoney.SelectedIndex == -1)
                    cbKindMoney.SelectedIndex = 0;

                // Refresh runs before the handlers are attached, so the index changes made above
                // do not call cb_SelectedItemChanged a second time.
                Refresh();

                // Both combos share one handler, which tells them apart by control name.
                // UserControl_Unloaded detaches both again.
                cbLanguage.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(cb_SelectedItemChanged);
                cbKindMoney.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(cb_SelectedItemChanged);

                // The handlers are already attached at this point, so these SelectedIndex
                // assignments do run cb_SelectedItemChanged and Refresh. The lan and mau columns
                // must hold integer positions, because int.Parse throws on anything else. The flag
                // is cleared, so this happens only once.
                if (ReportManager.isActiveReportUNC)
                {
                    ReportManager.setActiveReportUNC();

                    if (ReportManager._dtReportUNC != null && ReportManager._dtReportUNC.Rows.Count > 0)
                    {
                        cbLanguage.SelectedIndex = int.Parse(ReportManager._dtReportUNC.Rows[0]["lan"].ToString());
                        cbKindMoney.SelectedIndex = int.Parse(ReportManager._dtReportUNC.Rows[0]["mau"].ToString());
                    }

                    ReportManager.isActiveReportUNC = false;
                }

                // Deferred until the grid has records: select the record whose id equals the saved
                // dtdmbcuser id (the last match wins), else the first record, then bring the host
                // window forward. Nothing is done when there is no host Form.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (ParentWindow != null)
                    {
                        for (int i = 0; i < XGReport.Records.Count; i++)
                            if (ReportManager.dtdmbcuser.Rows.Count > 0 && ((XGReport.Records[i] as DataRecord).Cells["id"].Value).ToString().Equals(ReportManager.dtdmbcuser.Rows[0]["id"].ToString()))
                                XGReport.ActiveRecord = XGReport.Records[i];


                        if (XGReport.ActiveRecord == null && XGReport.Records.Count > 0)
                            XGReport.ActiveRecord = XGReport.Records[0];

                        ParentWindow.Activate();
                    }
                }));

                // Runs last, after the data, combos and grid are set up, because it can raise the
                // btnIn click through AutoPrint.
                Report.Auto.Print();
            }
        }

        /// <summary>
        /// A language change looks up the template id remembered for that language
        /// (ReportManager._idreport_v, _e or _b). If _dtReportUNC has a row with that id and lan,
        /// its mau sets the currency position, which runs this handler again for cbKindMoney. A
        /// currency change only resolves the id from the current language. In both cases Refresh
        /// follows, then a deferred reselection of that id.
        /// </summary>
        void cb_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            string _idreport = string.Empty;
            XamComboEditor _cb = sender as XamComboEditor;
            // Control names decide the branch, so renaming either combo in XAML silently disables
            // its branch.
            if (_cb.Name == "cbLanguage")
            {
                object obj = cbLanguage.Value;
                if (obj != null)
                {
                    string _str = obj.ToString().Trim();
                    if (_str != null)
                    {
                        switch (_str)
                        {
                            case "0":
                                {
                                    _idreport = ReportManager._idreport_v;
                                    if (ReportManager._dtReportUNC != null)
                                    {
                                        DataRow[] arrDR = ReportManager._dtReportUNC.Select();

                                        // Both id and lan are compared after trimming, as strings;
                                        // only the first matching row's mau is used.
                                        List<DataRow> list = arrDR.Where(x => x["id"].ToString().Trim() == _idreport && x["lan"].ToString().Trim() == "0").ToList();
                                        if (list.Count > 0)
                                            cbKindMoney.SelectedIndex = int.Parse(list.FirstOrDefault()["mau"].ToString());
                                    }
                                }
                                break;
                            case "1":
                                {
                                    _idreport = ReportManager._idreport_e;
                                    if (ReportManager._dtReportUNC != null)
                                    {
                                        DataRow[] arrDR = ReportManager._dtReportUNC.Select();

                                        List<DataRow> list = arrDR.Where(x => x["id"].ToString().Trim() == _idreport && x["lan"].ToString().Trim() == "1").ToList();
                                        if (list.Count > 0)
                                            cbKindMoney.SelectedIndex = int.Parse(list.FirstOrDefault()["mau"].ToString());
                                    }
                                }
                                break;
                            case "2":
                                {
                                    _idreport = ReportManager._idreport_b;
                                    if (ReportManager._dtReportUNC != null)
                                    {
                                        DataRow[] arrDR = ReportManager._dtReportUNC.Select();

                                        List<DataRow> list = arrDR.Where(x => x["id"].ToString().Trim() == _idreport && x["lan"].ToString().Trim() == "2").ToList();
                                        if (list.Count > 0)
                                            cbKindMoney.SelectedIndex = int.Parse(list.FirstOrDefault()["mau"].ToString());
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            else if (_cb.Name == "cbKindMoney")
            {
                // On a currency change the language combo is read only to pick the remembered id;
                // the currency itself is already applied by Refresh.
                string _str = cbLanguage.Value.ToString().Trim();
                if (!string.IsNullOrEmpty(_str))
                {
                    switch (_str)
                    {
                        case "0":
                            {
                                _idreport = ReportManager._idreport_v;

                            }
                            break;
                        case "1":
                            {
                                _idreport = ReportManager._idreport_e;

                            }
                            break;
                        case "2":
                            {
                                _idreport = ReportManager._idreport_b;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // Refresh runs for every selection change, rebuilding filters and possibly adding or
            // removing items in both combos.
            Refresh();

            // The id must parse as a positive integer; an empty id skips the reselection and keeps
            // the position Refresh restored.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    if (!string.IsNullOrEmpty(_idreport) && int.Parse(_idreport) > 0)
                    {
                        for (int i = 0; i < XGReport.Records.Count; i++)
                            if (((XGReport.Records[i] as DataRecord).Cells["id"].Value).ToString().Equals(_idreport))
                                XGReport.ActiveRecord = XGReport.Records[i];

                        if (XGReport.ActiveRecord == null && XGReport.Records.Count > 0)
                            XGReport.ActiveRecord = XGReport.Records[0];
                    }
                }));
        }

        /// <summary>
        /// Pairs with the subscriptions made in UserControl_Loaded, so a reloaded control does not
        /// call the handler twice per change.
        /// </summary>
        void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            cbLanguage.SelectedItemChanged -= cb_SelectedItemChanged;
            cbKindMoney.SelectedItemChanged -= cb_SelectedItemChanged;
        }
        /// <summary>
        /// Assigns each installed printer name to one PrinterSettings instance and returns the
        /// first that reports IsDefaultPrinter. Returns an empty string when none does.
        /// </summary>
        string GetDefaultPrinter()
        {
            PrinterSettings settings = new PrinterSettings();
            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                settings.PrinterName = printer;
                if (settings.IsDefaultPrinter) return printer;
            }
            return string.Empty;
        }

        #endregion

        #region Controller Report

        /// <summary>
        /// Raises PrepairDesignDsSource synchronously so the host can fill DSource, loads it into
        /// ReportManager and reorders it, then shows FrmListTemplate modally. After the dialog
        /// closes, the grid is rebound to a fresh copy of ReportManager.dt with the stored filter
        /// and sort, and the saved dtdmbcuser template is selected again. Refresh also calls this
        /// method with null event arguments.
        /// </summary>
        private void BtnInsert_Click(object sender, RoutedEventArgs e)
        {
            #region old

            if (this.PrepairDesignDsSource != null) this.PrepairDesignDsSource(this, new EventArgs());
            // A null DSource keeps whatever ReportManager already holds for the designer.
            if (DSource != null) ReportManager.InitDataReportManager(DSource);
            SetOrderForDataSet();

            // The form receives IsModify before it is shown; the captions are set next.
            FrmListTemplate frm = new FrmListTemplate();
            frm.IsModify = this.IsModify;

            if (Ma_ct != "")
            {
                ((HeaderedContentControl)frm.TabMain).Header = "Mẫu chứng từ";
                ((Window)frm).Title = "Danh sách mẫu chứng từ";

                if (StartupBase.M_LAN != "V")
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                        new Action(() =>
                        {
                            ((HeaderedContentControl)frm.TabMain).Header = "Voucher form";
                            ((Window)frm).Title = "Voucher form list";
                        }));

                }
            }
            // Blocks until the template manager closes; everything below works on the template
            // list as that form left it.
            frm.ShowDialog();
            // A new copy reflects templates added or edited in the dialog. Reusing
            // ReportManager.reportfilter keeps the filter Refresh last built, without running
            // Refresh again.
            DataTable dt = ReportManager.dt.Copy();
            dt.DefaultView.Sort = "lan desc,mau desc";
            dt.DefaultView.RowFilter = ReportManager.reportfilter;
            // Clearing DataSource first forces the grid to drop its old records before binding the
            // new view.
            XGReport.DataSource = null;
            XGReport.DataSource = dt.DefaultView;

            // Same reselection as at load: the saved template's id (the last match wins), else the
            // first record.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                for (int i = 0; i < XGReport.Records.Count; i++)
                {
                    if (ReportManager.dtdmbcuser.Rows.Count > 0 && ((XGReport.Records[i] as DataRecord).Cells["id"].Value).ToString().Equals(ReportManager.dtdmbcuser.Rows[0]["id"].ToString()))
                        XGReport.ActiveRecord = XGReport.Records[i];
                }

                if (XGReport.ActiveRecord == null && XGReport.Records.Count > 0)
                    XGReport.ActiveRecord = XGReport.Records[0];
            }
            ));
            #endregion
        }

        /// <summary>
        /// Double-clicks that do not land inside a record's cell area, such as on headers or empty
        /// space, are ignored.
        /// </summary>
        private void XGTemplateReport_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Infragistics.Windows.Utilities.GetAncestorFromType(e.OriginalSource as DependencyObject, typeof(DataRecordCellArea), true) == null) return;

            // With a host subscriber, the host decides what to do. The chosen template and printer
            // are then recorded through UpdateDmbcuser, but only when the control sits inside a
            // Form. Without a subscriber the template is previewed with V_Xem.
            if (OnMouseDRPreview != null)
            {
                OnMouseDRPreview(sender, e);

                // GetAncestorFromType walks up from this control, and its last argument lets the
                // search start from the control itself.
                DependencyObject depob = Infragistics.Windows.Utilities.GetAncestorFromType(this, typeof(Form), true);
                if (depob != null)
                    ReportManager.UpdateDmbcuser(Convert.ToInt32(((XGReport.ActiveRecord as DataRecord).Cells["id"].Value).ToString()),
                        this.cbKindPrinter.Text);
            }
            else
                V_Xem();
        }

        public void V_XuatPdf(string filename, IntPtr windowHandle)
        {
            // No sub-reports: the template's refreport is used, as before.
            this.V_XuatPdf(filename, windowHandle, string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// Same export with sub-reports, like the V_Xem/V_In overloads: subReports ("name:offset|...")
        /// and bandtypeforadd go to SysReport's signed export in place of the template's refreport.
        /// That export takes no table list, so tableForSubreports (preview and print pass it) is not
        /// passed on.
        /// </summary>
        public void V_XuatPdf(string filename, IntPtr windowHandle, string subReports, string tableForSubreports, string bandtypeforadd)
        {
            #region old
            try
            {
                // Without an active record nothing is exported and no message is shown.
                if (XGReport.ActiveRecord != null)
                {
                    // DSource takes precedence. Otherwise the current ReportManager.DataSetReport
                    // is loaded again, so the export works on data already present.
                    if (DSource != null)
                        ReportManager.InitDataReportManager(DSource);
                    else if (ReportManager.DataSetReport != null)
                        ReportManager.InitDataReportManager(ReportManager.DataSetReport);

                    // The path string can hold several template paths separated by '|'; only the
                    // first is checked for existence below.
                    string strpath = ReportManager.GetPathTemplateReport((DataRecord)XGReport.ActiveRecord);
                    DataRowView drv = (DataRowView)((DataRecord)XGReport.ActiveRecord).DataItem;

                    // QuickReport.GenReport gets the whole '|'-joined path before the empty check.
                    QuickReport.GenReport(strpath);
                    if (!string.IsNullOrEmpty(strpath))
                    {
                        string[] splittemplate = strpath.Split('|');
                        foreach (string _itemtemplate in splittemplate)
                        {
                            // The reference name is the file name without its extension:
                            // "C:\R\inv01.rpt" gives "inv01". A file name without a '.' makes
                            // LastIndexOf return -1, so Substring throws, and the outer catch
                            // shows the error messages.
                            string[] pathfolder = _itemtemplate.Split('\\');
                            string _refreport = pathfolder[pathfolder.Length - 1].Substring(0, pathfolder[pathfolder.Length - 1].LastIndexOf('.'));

                            string _id = string.Empty;
                            // The main template matches the row's report column and uses the row's
                            // own id. Any other path gets its id from ReportLib.GetID with the row
                            // id and the reference name, and an empty result skips fetching that
                            // template.
                            if (_refreport.Equals(drv["report"].ToString().Trim()))
                                _id = drv["id"].ToString();
                            else
                                _id = ReportLib.GetID(StartupBase.SysObj, drv["id"].ToString(), _refreport);

                            if (!string.IsNullOrEmpty(_id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, _id, _itemtemplate);
                        }


                        // Only the first path is required to exist; paths after the first are not
                        // checked here.
                        if (System.IO.File.Exists(strpath.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as SysReport.ClsReport).IsNd51 = (drv["nd51"].ToString().Equals("1"));
                            DataSet newds = ReportManager.DataSetReport;
                            // The currency conversion applies only outside voucher mode, when a
                            // host Form exists and the row's mau is "1".
                            if (!IsVoucher)
                                if (ParentWindow != null)
                                    if (drv["mau"].ToString().Equals("1"))
                                        newds = ReportManager.ChangeMa_nt0DataReportManager(newds, StartupBase.SysObj);

                            // newds was captured before this call and keeps the set it referenced
                            // then. The reordered set replaces ReportManager.DataSetReport.
                            SetOrderForDataSet();
                            System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
                            string _name = "";
                            // The default name is the title plus the date in the current culture's
                            // short pattern, with '/' replaced by '-'. A pattern such as
                            // dd/MM/yyyy thus yields dd-MM-yyyy. A caller-supplied filename is
                            // used instead when given.
                            if (string.IsNullOrEmpty(filename))
                                _name = LorlaNor.SysFunc.Cat_Dau(drv["title"].ToString() + " (" + DateTime.Now.Date.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")");
                            else _name = filename;

                            // Both the default and a caller-supplied name pass through
                            // RemoveSpecialCharacter before being offered in the dialog.
                            _name = LorlaNor.SysFunc.RemoveSpecialCharacter(_name);
                            saveFileDialog1.FileName = _name;
                            saveFileDialog1.Filter = "Acrobat files (*.pdf)|*.pdf";
                            saveFileDialog1.RestoreDirectory = true;

                            // Cancelling the dialog ends the method without exporting or signing.
                            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                _name = saveFileDialog1.FileName;

                                // This constructor opens the current user's personal (My) store;
                                // it is opened read-only.
                                X509Store store = new X509Store(StoreLocation.CurrentUser);
                                store.Open(OpenFlags.ReadOnly);

                                // System variable M_CERTIFICATE holds the thumbprint used last
                                // time. isdefault records whether one was stored before this
                                // export, and decides the window reactivation below.
                                string id = JalroTra.StartupBase.SysObj.GetSysVar("M_CERTIFICATE").ToString();

                                string value = string.Empty;

                                bool isdefault = string.IsNullOrEmpty(id);


                                // The stored thumbprint is compared with exact, case-sensitive
                                // string equality; a certificate no longer in the store leaves
                                // value empty.
                                if (!string.IsNullOrEmpty(id))
                                {
                                    X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
                                    while (enumerator.MoveNext())
                                    {
                                        X509Certificate2 item = enumerator.Current;
                                        if (item.Thumbprint.Equals(id))
                                            value = item.Thumbprint;
                                    }
                                }

                                // With no stored or matching thumbprint, the user picks one
                                // certificate in the system dialog, and only a single pick is
                                // saved back to M_CERTIFICATE.
                                if (string.IsNullOrEmpty(value))
                                {
                                    X509Certificate2Collection collection = X509Certificate2UI.SelectFromCollection(store.Certificates, null, null, X509SelectionFlag.SingleSelection);
                                    if (collection.Count == 1)
                                    {
                                        value = collection[0].Thumbprint;
                                        JalroTra.StartupBase.SysObj.SetSysvar("M_CERTIFICATE", value);
                                    }
                                }

                                // If no certificate was picked, no PDF is produced.
                                if (!string.IsNullOrEmpty(value))
                                {
                                    // The thumbprint must match the certificate registered for the
                                    // company. On a mismatch the saved thumbprint is cleared, so
                                    // the next export prompts again, and the method returns before
                                    // exporting.
                                    if (!(ReportManager.ReportObj as SysReport.ClsReport).checkCertthumprint(value))
                                    {
                                        JalroTra.ExMessageBox.Show(-816, JalroTra.StartupBase.SysObj, "Chứng thư truyền lên không đúng với chứng thư công ty đăng ký trên hệ thống!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        JalroTra.StartupBase.SysObj.SetSysvar("M_CERTIFICATE", string.Empty);
                                        store.Close();
                                        return;
                                    }

                                    // An empty subReports uses the row's refreport column.
                                    // Otherwise subReports and bandtypeforadd replace it, together
                                    // with option M_MA_DVCS.
                                    if (string.IsNullOrEmpty(subReports))
                                    (ReportManager.ReportObj as SysReport.ClsReport).ExportPdfAndSign(strpath, newds, drv["title"].ToString(), Convert.ToInt16(drv["mau_tu_in"]),
                                        IsModify, drv["refreport"].ToString(), ReportManager.dt, drv["lan"].ToString(), _name, value, isdefault, drv["pre_show"].ToString());
                                    else
                                        (ReportManager.ReportObj as SysReport.ClsReport).ExportPdfAndSign(strpath, newds, drv["title"].ToString(), Convert.ToInt16(drv["mau_tu_in"]),
                                            IsModify, subReports, ReportManager.dt, drv["lan"].ToString(), _name, value, isdefault, drv["pre_show"].ToString(),
                                            bandtypeforadd, Convert.ToString(StartupBase.SysObj.GetOption("M_MA_DVCS")));

                                    // After the certificate dialog was shown, the control's window
                                    // is brought back to the front.
                                    if (isdefault)
                                        Window.GetWindow(this).Activate();

                                    // The PDF is opened with its associated program only if the
                                    // export actually created the file.
                                    if (System.IO.File.Exists(_name))
                                        Process.Start(_name);
                                }
                            }

                        }
                        else
                        {
                            JalroTra.ExMessageBox.Show(-815, JalroTra.StartupBase.SysObj, "Mẫu report ngài chọn không tồn tại!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The first message is a fixed notice, then the exception text follows in a plain
                // MessageBox.
                JalroTra.ExMessageBox.Show(-820, JalroTra.StartupBase.SysObj, "Mẫu report ngài chọn không hợp quy định!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                MessageBox.Show(ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// Same template lookup as V_XuatPdf, but it writes an unsigned PDF straight to filename
        /// with no save dialog or certificate. Without DSource it does not reload
        /// ReportManager.DataSetReport.
        /// </summary>
        public void V_XuatPdf2(string filename, IntPtr windowHandle)
        {
            #region old
            try
            {
                if (XGReport.ActiveRecord != null)
                {
                    if (DSource != null)
                        ReportManager.InitDataReportManager(DSource);

                    string strpath = ReportManager.GetPathTemplateReport((DataRecord)XGReport.ActiveRecord);
                    DataRowView drv = (DataRowView)((DataRecord)XGReport.ActiveRecord).DataItem;
                    QuickReport.GenReport(strpath);
                    if (!string.IsNullOrEmpty(strpath))
                    {
                        string[] splittemplate = strpath.Split('|');
                        foreach (string _itemtemplate in splittemplate)
                        {
                            string[] pathfolder = _itemtemplate.Split('\\');
                            string _refreport = pathfolder[pathfolder.Length - 1].Substring(0, pathfolder[pathfolder.Length - 1].LastIndexOf('.'));

                            string _id = string.Empty;
                            if (_refreport.Equals(drv["report"].ToString().Trim()))
                                _id = drv["id"].ToString();
                            else
                                _id = ReportLib.GetID(StartupBase.SysObj, drv["id"].ToString(), _refreport);

                            if (!string.IsNullOrEmpty(_id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, _id, _itemtemplate);
                        }

                        if (System.IO.File.Exists(strpath.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as SysReport.ClsReport).IsNd51 = (drv["nd51"].ToString().Equals("1"));
                            DataSet newds = ReportManager.DataSetReport;
                            if (!IsVoucher)
                                if (ParentWindow != null)
                                    if (drv["mau"].ToString().Equals("1"))
                                        newds = ReportManager.ChangeMa_nt0DataReportManager(newds, StartupBase.SysObj);

                            // As in V_XuatPdf, newds was taken before the reorder; the isdefault
                            // argument to ExportPdf is always false here.
                            SetOrderForDataSet();
                            (ReportManager.ReportObj as SysReport.ClsReport).ExportPdf(strpath, newds, drv["title"].ToString(), Convert.ToInt16(drv["mau_tu_in"]),
                                IsModify, drv["refreport"].ToString(), ReportManager.dt, drv["lan"].ToString(), filename, false, drv["pre_show"].ToString());

                        }
                        else
                        {
                            JalroTra.ExMessageBox.Show(-815, JalroTra.StartupBase.SysObj, "Mẫu report ngài chọn không tồn tại!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                JalroTra.ExMessageBox.Show(-820, JalroTra.StartupBase.SysObj, "Mẫu report ngài chọn không hợp quy định!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                MessageBox.Show(ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// Writes an unsigned PDF into folderPath without asking the user; the file name is built
        /// as in V_XuatPdf.
        /// </summary>
        public void V_XuatPdf_LT(string folderPath, string filename, IntPtr windowHandle)
        {
            #region old
            try
            {
                if (XGReport.ActiveRecord != null)
                {
                    if (DSource != null)
                        ReportManager.InitDataReportManager(DSource);
                    else if (ReportManager.DataSetReport != null)
                        ReportManager.InitDataReportManager(ReportManager.DataSetReport);

                    string strpath = ReportManager.GetPathTemplateReport((DataRecord)XGReport.ActiveRecord);
                    DataRowView drv = (DataRowView)((DataRecord)XGReport.ActiveRecord).DataItem;

                    QuickReport.GenReport(strpath);
                    if (!string.IsNullOrEmpty(strpath))
                    {
                        string[] splittemplate = strpath.Split('|');
                        foreach (string _itemtemplate in splittemplate)
                        {
                            string[] pathfolder = _itemtemplate.Split('\\');
                            string _refreport = pathfolder[pathfolder.Length - 1].Substring(0, pathfolder[pathfolder.Length - 1].LastIndexOf('.'));

                            string _id = string.Empty;
                            if (_refreport.Equals(drv["report"].ToString().Trim()))
                                _id = drv["id"].ToString();
                            else
                                _id = ReportLib.GetID(StartupBase.SysObj, drv["id"].ToString(), _refreport);

                            if (!string.IsNullOrEmpty(_id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, _id, _itemtemplate);

                        }

                        if (System.IO.File.Exists(strpath.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as SysReport.ClsReport).IsNd51 = (drv["nd51"].ToString().Equals("1"));
                            DataSet newds = ReportManager.DataSetReport;
                            if (!IsVoucher)
                                if (ParentWindow != null)
                                    if (drv["mau"].ToString().Equals("1"))
                                        newds = ReportManager.ChangeMa_nt0DataReportManager(newds, StartupBase.SysObj);

                            SetOrderForDataSet();
                            string _name = "";
                            // Unlike V_XuatPdf, '/' in the date is not replaced here, so
                            // RemoveSpecialCharacter is the only step that cleans the name.
                            if (string.IsNullOrEmpty(filename))
                                _name = LorlaNor.SysFunc.Cat_Dau(drv["title"].ToString() + " (" + DateTime.Now.Date.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern) + ")");
                            else
                                _name = filename;

                            _name = LorlaNor.SysFunc.RemoveSpecialCharacter(_name);

                            // The result is "<folderPath>\<name>.pdf"; folderPath should not end
                            // with a backslash, or the path gets a double separator.
                            _name = string.Format("{0}\\{1}.pdf", folderPath, _name);

                            string value = StartupBase.SysObj.GetSysVar("M_CERTIFICATE").ToString();
                            string thumbprintsign = string.Empty;

                            // isdefault is true when M_CERTIFICATE is empty and is passed on to
                            // ExportPdf; it also decides the window reactivation below.
                            bool isdefault = string.IsNullOrEmpty(value);

                            (ReportManager.ReportObj as SysReport.ClsReport).ExportPdf(strpath, newds, drv["title"].ToString(), Convert.ToInt16(drv["mau_tu_in"]),
                                IsModify, drv["refreport"].ToString(), ReportManager.dt, drv["lan"].ToString(), _name, isdefault, drv["pre_show"].ToString());

                            if (isdefault)
                                Window.GetWindow(this).Activate();
                        }
                        else
                        {
                            JalroTra.ExMessageBox.Show(-815, JalroTra.StartupBase.SysObj, "Mẫu report ngài chọn không tồn tại!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                JalroTra.ExMessageBox.Show(-820, JalroTra.StartupBase.SysObj, "Mẫu report ngài chọn không hợp quy định!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                MessageBox.Show(ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// Previews the active template. The data comes from DSource or the current report set, is
        /// reordered, then passed through QuickReport.SwitchDataSet. After viewing, the choice is
        /// recorded and the host window closes unless IsVoucher is set.
        /// </summary>
        public void V_Xem()
        {
            #region old
            try
            {
                if (XGReport.ActiveRecord != null)
                {
                    if (DSource != null)
                        ReportManager.InitDataReportManager(DSource);
                    else if (ReportManager.DataSetReport != null)
                        ReportManager.InitDataReportManager(ReportManager.DataSetReport);

                    string strpath = ReportManager.GetPathTemplateReport((DataRecord)XGReport.ActiveRecord);
                    DataRowView drv = (DataRowView)((DataRecord)XGReport.ActiveRecord).DataItem;

                    QuickReport.GenReport(strpath);
                    if (!string.IsNullOrEmpty(strpath))
                    {
                        string[] splittemplate = strpath.Split('|');
                        foreach (string _itemtemplate in splittemplate)
                        {
                            string[] pathfolder = _itemtemplate.Split('\\');
                            string _refreport = pathfolder[pathfolder.Length - 1].Substring(0, pathfolder[pathfolder.Length - 1].LastIndexOf('.'));

                            string _id = string.Empty;
                            if (_refreport.Equals(drv["report"].ToString().Trim()))
                                _id = drv["id"].ToString();
                            else
                                _id = ReportLib.GetID(StartupBase.SysObj, drv["id"].ToString(), _refreport);

                            if (!string.IsNullOrEmpty(_id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, _id, _itemtemplate);

                        }

                        if (System.IO.File.Exists(strpath.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as SysReport.ClsReport).IsNd51 = (drv["nd51"].ToString().Equals("1"));
                            // Here the reorder happens before SwitchDataSet, so the preview gets
                            // the reordered tables.
                            SetOrderForDataSet();
                            DataSet newds = QuickReport.SwitchDataSet(strpath, ReportManager.DataSetReport);
                            if (!IsVoucher)
                            {
                                if (ParentWindow != null)
                                {
                                    if (drv["mau"].ToString().Equals("1"))
                                        newds = ReportManager.ChangeMa_nt0DataReportManager(newds, StartupBase.SysObj);
                                }
                            }

                            // Without a DataAdapterReport, the overload with the dialog flag
                            // (always false here) and pre_show is used. Otherwise the adapter's
                            // SelectCommand text goes to ClsReport instead.
                            if (ReportManager.DataAdapterReport == null)
                                (ReportManager.ReportObj as SysReport.ClsReport).ViewReport(strpath, newds,
                                    drv["title"].ToString(), false, Convert.ToInt16(((XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["mau_tu_in"]), IsModify, ((((DataRecord)XGReport.ActiveRecord).DataItem as DataRowView)["refreport"].ToString()),
                                    ReportManager.dt, (((DataRecord)XGReport.ActiveRecord).DataItem as DataRowView)["lan"].ToString(), this.cbKindPrinter.Text, ((((DataRecord)XGReport.ActiveRecord).DataItem as DataRowView)["pre_show"].ToString()));
                            else
                                (ReportManager.ReportObj as SysReport.ClsReport).ViewReport(strpath, newds,
                                drv["title"].ToString(), ReportManager.DataAdapterReport.SelectCommand.CommandText, Convert.ToInt16(drv["mau_tu_in"]), IsModify, drv["refreport"].ToString(),
                                ReportManager.dt, drv["lan"].ToString(), this.cbKindPrinter.Text);

                            // The template and printer are recorded only when the control sits
                            // inside a Form.
                            DependencyObject depob = Infragistics.Windows.Utilities.GetAncestorFromType(this, typeof(Form), true);
                            if (depob != null)
                                ReportManager.UpdateDmbcuser(Convert.ToInt32(((XGReport.ActiveRecord as DataRecord).Cells["id"].Value).ToString()),
                                    this.cbKindPrinter.Text);

                            // Closing the parent ends the selection window once the preview is
                            // launched, unless the control is in voucher mode.
                            if (!IsVoucher)
                                if (ParentWindow != null)
                                    ParentWindow.Close();
                        }
                        else
                        {
                            JalroTra.ExMessageBox.Show(-815, JalroTra.StartupBase.SysObj, "Mẫu report ngài chọn không tồn tại!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                JalroTra.ExMessageBox.Show(-820, JalroTra.StartupBase.SysObj, "Mẫu report ngài chọn không hợp quy định!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                MessageBox.Show(ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// Behaves like V_Xem but returns true only when it reached the ViewReport call. It does
        /// not reload ReportManager.DataSetReport when DSource is null.
        /// </summary>
        public bool V_Xem2()
        {
            bool flag = false;
            #region old
            try
            {
                if (XGReport.ActiveRecord != null)
                {
                    if (DSource != null)
                        ReportManager.InitDataReportManager(DSource);

                    string strpath = ReportManager.GetPathTemplateReport((DataRecord)XGReport.ActiveRecord);
                    DataRowView drv = (DataRowView)((DataRecord)XGReport.ActiveRecord).DataItem;


                    QuickReport.GenReport(strpath);
                    if (!string.IsNullOrEmpty(strpath))
                    {
                        string[] splittemplate = strpath.Split('|');
                        foreach (string _itemtemplate in splittemplate)
                        {
                            string[] pathfolder = _itemtemplate.Split('\\');
                            string _refreport = pathfolder[pathfolder.Length - 1].Substring(0, pathfolder[pathfolder.Length - 1].LastIndexOf('.'));

                            string _id = string.Empty;
                            if (_refreport.Equals(drv["report"].ToString().Trim()))
                                _id = drv["id"].ToString();
                            else
                                _id = ReportLib.GetID(StartupBase.SysObj, drv["id"].ToString(), _refreport);

                            if (!string.IsNullOrEmpty(_id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, _id, _itemtemplate);
                        }

                        if (System.IO.File.Exists(strpath.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as SysReport.ClsReport).IsNd51 = (drv["nd51"].ToString().Equals("1"));
                            SetOrderForDataSet();
                            DataSet newds = QuickReport.SwitchDataSet(strpath, ReportManager.DataSetReport);
                            if (!IsVoucher)
                            {
                                if (ParentWindow != null)
                                {
                                    if (drv["mau"].ToString().Equals("1"))
                                        newds = ReportManager.ChangeMa_nt0DataReportManager(newds, StartupBase.SysObj);
                                }
                            }

                            if (ReportManager.DataAdapterReport == null)
                                (ReportManager.ReportObj as SysReport.ClsReport).ViewReport(strpath, newds,
                                    drv["title"].ToString(), false, Convert.ToInt16(drv["mau_tu_in"]), IsModify, drv["refreport"].ToString(),
                                    ReportManager.dt, drv["lan"].ToString(), this.cbKindPrinter.Text, drv["pre_show"].ToString());
                            else
                                (ReportManager.ReportObj as SysReport.ClsReport).ViewReport(strpath, newds,
                                drv["title"].ToString(), ReportManager.DataAdapterReport.SelectCommand.CommandText, Convert.ToInt16(drv["mau_tu_in"]), IsModify, drv["refreport"].ToString(),
                                ReportManager.dt, drv["lan"].ToString(), this.cbKindPrinter.Text);

                            DependencyObject depob = Infragistics.Windows.Utilities.GetAncestorFromType(this, typeof(Form), true);
                            if (depob != null)
                                ReportManager.UpdateDmbcuser(Convert.ToInt32(((XGReport.ActiveRecord as DataRecord).Cells["id"].Value).ToString()),
                                    this.cbKindPrinter.Text);

                            if (!IsVoucher)
                                if (ParentWindow != null)
                                    ParentWindow.Close();

                            // Reached only after ViewReport and the parent window handling; a
                            // missing file or an exception leaves flag false.
                            flag = true;
                        }
                        else
                        {
                            JalroTra.ExMessageBox.Show(-825, JalroTra.StartupBase.SysObj, "Mẫu report ngài chọn không tồn tại!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                JalroTra.ExMessageBox.Show(-830, JalroTra.StartupBase.SysObj, "Mẫu report ngài chọn không hợp quy định!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                MessageBox.Show(ex.Message);
            }
            #endregion
            return flag;
        }

        /// <summary>
        /// Like V_Xem, but isShowDialog is passed to ViewReport when no DataAdapterReport is set,
        /// and DSource is the only data reloaded.
        /// </summary>
        public void V_Xem(bool isShowDialog)
        {
            #region old
            try
            {
                if (XGReport.ActiveRecord != null)
                {
                    if (DSource != null)
                        ReportManager.InitDataReportManager(DSource);

                    string strpath = ReportManager.GetPathTemplateReport((DataRecord)XGReport.ActiveRecord);
                    DataRowView drv = (DataRowView)((DataRecord)XGReport.ActiveRecord).DataItem;

                    QuickReport.GenReport(strpath);
                    if (!string.IsNullOrEmpty(strpath))
                    {
                        string[] splittemplate = strpath.Split('|');
                        foreach (string _itemtemplate in splittemplate)
                        {
                            string[] pathfolder = _itemtemplate.Split('\\');
                            string _refreport = pathfolder[pathfolder.Length - 1].Substring(0, pathfolder[pathfolder.Length - 1].LastIndexOf('.'));

                            string _id = string.Empty;
                            if (_refreport.Equals(drv["report"].ToString().Trim()))
                                _id = drv["id"].ToString();
                            else
                                _id = ReportLib.GetID(StartupBase.SysObj, drv["id"].ToString(), _refreport);

                            if (!string.IsNullOrEmpty(_id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, _id, _itemtemplate);
                        }

                        if (System.IO.File.Exists(strpath.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as SysReport.ClsReport).IsNd51 = (drv["nd51"].ToString().Equals("1"));
                            SetOrderForDataSet();
                            DataSet newds = QuickReport.SwitchDataSet(strpath, ReportManager.DataSetReport);
                            if (!IsVoucher)
                            {
                                if (ParentWindow != null)
                                {
                                    if (drv["mau"].ToString().Equals("1"))
                                        newds = ReportManager.ChangeMa_nt0DataReportManager(newds, StartupBase.SysObj);
                                }
                            }

                            // isShowDialog has no effect when a DataAdapterReport exists, because
                            // that overload takes the command text in its place.
                            if (ReportManager.DataAdapterReport == null)
                                (ReportManager.ReportObj as SysReport.ClsReport).ViewReport(strpath, newds,
                                    drv["title"].ToString(), isShowDialog, Convert.ToInt16(((XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["mau_tu_in"]), IsModify, ((((DataRecord)XGReport.ActiveRecord).DataItem as DataRowView)["refreport"].ToString()),
                                    ReportManager.dt, (((DataRecord)XGReport.ActiveRecord).DataItem as DataRowView)["lan"].ToString(), this.cbKindPrinter.Text, ((((DataRecord)XGReport.ActiveRecord).DataItem as DataRowView)["pre_show"].ToString()));
                            else
                                (ReportManager.ReportObj as SysReport.ClsReport).ViewReport(strpath, newds,
                                drv["title"].ToString(), ReportManager.DataAdapterReport.SelectCommand.CommandText, Convert.ToInt16(drv["mau_tu_in"]), IsModify, drv["refreport"].ToString(),
                                ReportManager.dt, drv["lan"].ToString(), this.cbKindPrinter.Text);

                            DependencyObject depob = Infragistics.Windows.Utilities.GetAncestorFromType(this, typeof(Form), true);
                            if (depob != null)
                                ReportManager.UpdateDmbcuser(Convert.ToInt32(((XGReport.ActiveRecord as DataRecord).Cells["id"].Value).ToString()),
                                    this.cbKindPrinter.Text);

                            if (!IsVoucher)
                                if (ParentWindow != null)
                                    ParentWindow.Close();
                        }
                        else
                        {
                            JalroTra.ExMessageBox.Show(-835, JalroTra.StartupBase.SysObj, "Mẫu report ngài chọn không tồn tại!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                JalroTra.ExMessageBox.Show(-840, JalroTra.StartupBase.SysObj, "Mẫu report ngài chọn không hợp quy định!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                MessageBox.Show(ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// Preview with sub-reports. It always calls the ViewReport overload that takes subReports,
        /// tableForSubreports and bandtypeforadd, skips SwitchDataSet and ignores
        /// DataAdapterReport.
        /// </summary>
        public void V_Xem(bool isShowDialog, string subReports, string tableForSubreports, string bandtypeforadd)
        {
            #region old
            try
            {
                if (XGReport.ActiveRecord != null)
                {
                    if (DSource != null)
                        ReportManager.InitDataReportManager(DSource);

                    string strpath = ReportManager.GetPathTemplateReport((DataRecord)XGReport.ActiveRecord);
                    DataRowView drv = (DataRowView)((DataRecord)XGReport.ActiveRecord).DataItem;

                    QuickReport.GenReport(strpath);
                    if (!string.IsNullOrEmpty(strpath))
                    {
                        string[] splittemplate = strpath.Split('|');
                        foreach (string _itemtemplate in splittemplate)
                        {
                            string[] pathfolder = _itemtemplate.Split('\\');
                            string _refreport = pathfolder[pathfolder.Length - 1].Substring(0, pathfolder[pathfolder.Length - 1].LastIndexOf('.'));

                            string _id = string.Empty;
                            if (_refreport.Equals(drv["report"].ToString().Trim()))
                                _id = drv["id"].ToString();
                            else
                                _id = ReportLib.GetID(StartupBase.SysObj, drv["id"].ToString(), _refreport);

                            if (!string.IsNullOrEmpty(_id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, _id, _itemtemplate);

                        }

                        if (System.IO.File.Exists(strpath.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as SysReport.ClsReport).IsNd51 = (drv["nd51"].ToString().Equals("1"));
                            // newds is taken before SetOrderForDataSet, so the preview gets the
                            // set as it was before the reorder.
                            DataSet newds = ReportManager.DataSetReport;
                            if (!IsVoucher)
                            {
                                if (ParentWindow != null)
                                {
                                    if (drv["mau"].ToString().Equals("1"))
                                        newds = ReportManager.ChangeMa_nt0DataReportManager(newds, StartupBase.SysObj);
                                }
                            }

                            SetOrderForDataSet();
                            (ReportManager.ReportObj as SysReport.ClsReport).ViewReport(strpath, newds,
                                    drv["title"].ToString(), isShowDialog, Convert.ToInt16(drv["mau_tu_in"]), IsModify,
                                    ReportManager.dt, drv["lan"].ToString(), this.cbKindPrinter.Text, drv["pre_show"].ToString(),
                                    subReports, tableForSubreports, bandtypeforadd);

                            DependencyObject depob = Infragistics.Windows.Utilities.GetAncestorFromType(this, typeof(Form), true);
                            if (depob != null)
                                ReportManager.UpdateDmbcuser(Convert.ToInt32(((XGReport.ActiveRecord as DataRecord).Cells["id"].Value).ToString()),
                                    this.cbKindPrinter.Text);

                            if (!IsVoucher)
                                if (ParentWindow != null)
                                    ParentWindow.Close();
                        }
                        else
                        {
                            JalroTra.ExMessageBox.Show(-835, JalroTra.StartupBase.SysObj, "Mẫu report ngài chọn không tồn tại!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                JalroTra.ExMessageBox.Show(-840, JalroTra.StartupBase.SysObj, "Mẫu report ngài chọn không hợp quy định!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                MessageBox.Show(ex.Message);
            }
            #endregion
        }

        /// <summary>
        /// Same as V_Xem(bool) with a success flag, but it does not record the chosen template and
        /// printer through UpdateDmbcuser.
        /// </summary>
        public bool V_Xem2(bool isShowDialog)
        {
            bool flag = false;
            #region old
            try
            {
                if (XGReport.ActiveRecord != null)
                {
                    if (DSource != null)
                        ReportManager.InitDataReportManager(DSource);

                    string strpath = ReportManager.GetPathTemplateReport((DataRecord)XGReport.ActiveRecord);
                    DataRowView drv = (DataRowView)((DataRecord)XGReport.ActiveRecord).DataItem;
                    QuickReport.GenReport(strpath);
                    if (!string.IsNullOrEmpty(strpath))
                    {
                        string[] splittemplate = strpath.Split('|');
                        foreach (string _itemtemplate in splittemplate)
                        {
                            string[] pathfolder = _itemtemplate.Split('\\');
                            string _refreport = pathfolder[pathfolder.Length - 1].Substring(0, pathfolder[pathfolder.Length - 1].LastIndexOf('.'));

                            string _id = string.Empty;
                            if (_refreport.Equals(drv["report"].ToString().Trim()))
                                _id = drv["id"].ToString();
                            else
                                _id = ReportLib.GetID(StartupBase.SysObj, drv["id"].ToString(), _refreport);

                            if (!string.IsNullOrEmpty(_id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, _id, _itemtemplate);
                        }
                        
                        if (System.IO.File.Exists(strpath.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as SysReport.ClsReport).IsNd51 = (drv["nd51"].ToString().Equals("1"));
                            SetOrderForDataSet();
                            DataSet newds = QuickReport.SwitchDataSet(strpath, ReportManager.DataSetReport);
                            if (!IsVoucher)
                            {
                                if (ParentWindow != null)
                                {
                                    if (drv["mau"].ToString().Equals("1"))
                                        newds = ReportManager.ChangeMa_nt0DataReportManager(newds, StartupBase.SysObj);
                                }
                            }

                            if (ReportManager.DataAdapterReport == null)
                                (ReportManager.ReportObj as SysReport.ClsReport).ViewReport(strpath, newds,
                                    drv["title"].ToString(), isShowDialog, Convert.ToInt16(drv["mau_tu_in"]), IsModify, drv["refreport"].ToString(),
                                    ReportManager.dt, drv["lan"].ToString(), this.cbKindPrinter.Text, drv["pre_show"].ToString());
                            else
                                (ReportManager.ReportObj as SysReport.ClsReport).ViewReport(strpath, newds,
                                drv["title"].ToString(), ReportManager.DataAdapterReport.SelectCommand.CommandText, Convert.ToInt16(drv["mau_tu_in"]), IsModify, drv["refreport"].ToString(),
                                ReportManager.dt, drv["lan"].ToString(), this.cbKindPrinter.Text);

                            DependencyObject depob = Infragistics.Windows.Utilities.GetAncestorFromType(this, typeof(Form), true);

                            if (!IsVoucher)
                                if (ParentWindow != null)
                                    ParentWindow.Close();

                            flag = true;
                        }
                        else
                        {
                            JalroTra.ExMessageBox.Show(-845, JalroTra.StartupBase.SysObj, "Mẫu report ngài chọn không tồn tại!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                JalroTra.ExMessageBox.Show(-850, JalroTra.StartupBase.SysObj, "Mẫu report ngài chọn không hợp quy định!", "Thông báo", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                MessageBox.Show(ex.Message);
            }
            #endregion
            return flag;
        }

      

        /// <summary>
        /// Prints one copy without the save flag.
        /// </summary>
        public void V_In()
        {
            this.V_In(1);
        }

        /// <summary>
        /// Prints numberCopy copies without the save flag.
        /// </summary>
        public void V_In(short numberCopy)
        {
            #region old
            this.V_In(numberCopy, false);
            #endregion
        }

        /// <summary>
        /// Prints the active template. It reorders the data and runs SwitchDataSet before the
        /// existence check, and applies no currency conversion. Then it waits one second, records
        /// the template and printer, and closes the parent unless IsVoucher is set.
        /// </summary>
        public void V_In(short numberCopy, bool save)
        {
            #region old
            try
            {
                if (XGReport.ActiveRecord != null)
                {
                    if (DSource != null)
                        ReportManager.InitDataReportManager(DSource);

                    string strpath = ReportManager.GetPathTemplateReport((DataRecord)XGReport.ActiveRecord);

                    DataRowView drv = (DataRowView)((DataRecord)XGReport.ActiveRecord).DataItem;

                    QuickReport.GenReport(strpath);
                    if (!string.IsNullOrEmpty(strpath))
                    {
                        string[] splittemplate = strpath.Split('|');
                        foreach (string _itemtemplate in splittemplate)
                        {
                            string[] pathfolder = _itemtemplate.Split('\\');
                            string _refreport = pathfolder[pathfolder.Length - 1].Substring(0, pathfolder[pathfolder.Length - 1].LastIndexOf('.'));

                            string _id = string.Empty;
                            if (_refreport.Equals(drv["report"].ToString().Trim()))
                                _id = drv["id"].ToString();
                            else
                                _id = ReportLib.GetID(StartupBase.SysObj, drv["id"].ToString(), _refreport);

                            if (!string.IsNullOrEmpty(_id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, _id, _itemtemplate);

                        }

                        // These two steps run even when the template file turns out to be missing,
                        // so ReportManager.DataSetReport is reordered in that case too.
                        SetOrderForDataSet();
                        DataSet newds = QuickReport.SwitchDataSet(strpath, ReportManager.DataSetReport);

                        if (System.IO.File.Exists(strpath.Split('|')[0]))
                        {
                             
                            (ReportManager.ReportObj as SysReport.ClsReport).PrintReport(strpath, newds, drv["title"].ToString(), numberCopy, Convert.ToInt16(drv["mau_tu_in"]), IsModify, drv["refreport"].ToString(), ReportManager.dt,
                                save, drv["lan"].ToString(), this.cbKindPrinter.Text, drv["pre_show"].ToString());
                            // Only mode 1 sets PrintSuccess from the print itself. The other modes
                            // always leave it false, so for them a finished print counts as done.
                            if (Convert.ToInt16(drv["mau_tu_in"]) != 1)
                                (ReportManager.ReportObj as SysReport.ClsReport).PrintSuccess = true;

                            // Blocks the UI thread for one second before UpdateDmbcuser runs.
                            System.Threading.Thread.Sleep(1000);

                            // Unlike the preview methods, the template and printer are recorded
                            // without checking for a host Form.
                            ReportManager.UpdateDmbcuser(Convert.ToInt32(((XGReport.ActiveRecord as DataRecord).Cells["id"].Value).ToString()),
                                    this.cbKindPrinter.Text);

                            if (!IsVoucher)
                                if (ParentWindow != null)
                                    ParentWindow.Close();
                        }
                        else
                        {
                            MessageBox.Show("Mẫu report ngài chọn không tồn tại", "Thông báo");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Mẫu report ngài chọn không hợp quy định", "Thông báo");
                MessageBox.Show(ex.Message);
            }

            // Outside the try, so PrintSuccess is updated after a missing template or an exception
            // as well.
            PrintSuccess = (ReportManager.ReportObj as SysReport.ClsReport).PrintSuccess;
            #endregion
        }

        /// <summary>
        /// Previews using the path from GetPathTemplateRpt_PreviewLT and skips
        /// QuickReport.GenReport; the ma_ct argument is not used.
        /// </summary>
        public void V_XemLT(string ma_ct)
        {
            #region old

            try
            {
                if (XGReport.ActiveRecord != null)
                {
                    if (DSource != null)
                        ReportManager.InitDataReportManager(DSource);

                    string strpath = ReportManager.GetPathTemplateRpt_PreviewLT((DataRecord)XGReport.ActiveRecord);
                    DataRowView drv = (DataRowView)((DataRecord)XGReport.ActiveRecord).DataItem;

                    if (!string.IsNullOrEmpty(strpath))
                    {
                        string[] splittemplate = strpath.Split('|');
                        foreach (string _itemtemplate in splittemplate)
                        {
                            string[] pathfolder = _itemtemplate.Split('\\');
                            string _refreport = pathfolder[pathfolder.Length - 1].Substring(0, pathfolder[pathfolder.Length - 1].LastIndexOf('.'));

                            // Every path, including the main one, gets its id from
                            // ReportLib.GetID; the shortcut that reuses the row's id is not
                            // applied here.
                            string _id = ReportLib.GetID(StartupBase.SysObj, drv["id"].ToString(), _refreport);

                            if (!string.IsNullOrEmpty(_id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, _id, _itemtemplate);
                        }

                        SetOrderForDataSet();
                        DataSet newds = QuickReport.SwitchDataSet(strpath, ReportManager.DataSetReport);

                        if (System.IO.File.Exists(strpath.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as SysReport.ClsReport).ViewReport(strpath, newds, drv["title"].ToString(), false, Convert.ToInt16(drv["mau_tu_in"]), IsModify, drv["refreport"].ToString(), ReportManager.dt, drv["lan"].ToString(),
                               this.cbKindPrinter.Text, drv["pre_show"].ToString());

                            // Waits one second on the UI thread after the preview is started,
                            // before the template is recorded.
                            System.Threading.Thread.Sleep(1000);

                            DependencyObject depob = Infragistics.Windows.Utilities.GetAncestorFromType(this, typeof(Form), true);
                            if (depob != null)
                                ReportManager.UpdateDmbcuser(Convert.ToInt32(((XGReport.ActiveRecord as DataRecord).Cells["id"].Value).ToString()),
                                    this.cbKindPrinter.Text);

                            if (!IsVoucher)
                                if (ParentWindow != null)
                                    ParentWindow.Close();
                        }
                        else
                        {
                            MessageBox.Show("Mẫu report ngài chọn không tồn tại", "Thông báo");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Mẫu report ngài chọn không hợp quy định", "Thông báo");
                MessageBox.Show(ex.Message);
            }

            #endregion
        }

        /// <summary>
        /// Joins the non-empty stt_rec values of the table named "table" with commas; rows "A", "",
        /// "B" give "A,B". The emptiness test trims, but the values are added untrimmed. A set
        /// without that table makes dt null, and the Rows access throws.
        /// </summary>
        public string GetSttList(DataSet ds)
        {
            string _str = "";
            DataTable dt = ds.Tables["table"];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // The comma is added only when _str already has content, so leading empty values
                // never produce a leading comma.
                _str += string.IsNullOrEmpty(dt.Rows[i]["stt_rec"].ToString().Trim()) ? "" : string.IsNullOrEmpty(_str) ? dt.Rows[i]["stt_rec"].ToString() : "," + dt.Rows[i]["stt_rec"].ToString();
            }
            return _str;
        }

        /// <summary>
        /// Prints with sub-reports, passing the reordered ReportManager.DataSetReport directly (no
        /// SwitchDataSet) and the sub-report arguments. It neither converts currency nor closes the
        /// parent window.
        /// </summary>
        public void V_In(short numberCopy, bool save, string subReports, string tableForSubreports, string bandtypeforadd)
        {
            #region old
            try
            {
                if (XGReport.ActiveRecord != null)
                {
                    if (DSource != null)
                        ReportManager.InitDataReportManager(DSource);

                    string strpath = ReportManager.GetPathTemplateReport((DataRecord)XGReport.ActiveRecord);

                    DataRowView drv = (DataRowView)((DataRecord)XGReport.ActiveRecord).DataItem;

                    QuickReport.GenReport(strpath);

                    if (!string.IsNullOrEmpty(strpath))
                    {
                        string[] splittemplate = strpath.Split('|');
                        foreach (string _itemtemplate in splittemplate)
                        {
                            string[] pathfolder = _itemtemplate.Split('\\');
                            string _refreport = pathfolder[pathfolder.Length - 1].Substring(0, pathfolder[pathfolder.Length - 1].LastIndexOf('.'));

                            string _id = string.Empty;
                            if (_refreport.Equals(drv["report"].ToString().Trim()))
                                _id = drv["id"].ToString();
                            else
                                _id = ReportLib.GetID(StartupBase.SysObj, drv["id"].ToString(), _refreport);

                            if (!string.IsNullOrEmpty(_id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, _id, _itemtemplate);
                        }

                        if (System.IO.File.Exists(strpath.Split('|')[0]))
                        {
                            // The reorder runs here, after the existence check, and the result
                            // goes straight into PrintReport.
                            SetOrderForDataSet();
                            
                            (ReportManager.ReportObj as SysReport.ClsReport).PrintReport(strpath, ReportManager.DataSetReport, drv["title"].ToString(), numberCopy, 
                                Convert.ToInt16(drv["mau_tu_in"]), IsModify,  ReportManager.dt, save, drv["lan"].ToString(), 
                                this.cbKindPrinter.Text, drv["pre_show"].ToString(), subReports, tableForSubreports, bandtypeforadd);

                            // The same one-second UI-thread pause as in the other print path.
                            System.Threading.Thread.Sleep(1000);

                            ReportManager.UpdateDmbcuser(Convert.ToInt32(((XGReport.ActiveRecord as DataRecord).Cells["id"].Value).ToString()),
                                    this.cbKindPrinter.Text);

                        }
                        else
                        {
                            MessageBox.Show("Mẫu report ngài chọn không tồn tại", "Thông báo");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Mẫu report ngài chọn không hợp quy định", "Thông báo");
                MessageBox.Show(ex.Message);
            }

            PrintSuccess = (ReportManager.ReportObj as SysReport.ClsReport).PrintSuccess;
            #endregion
        }

        /// <summary>
        /// Returns the page count from ClsReport.GetPageCount for the active template. It returns 0
        /// when there is no active record, no path, a missing file or an exception.
        /// </summary>
        public int GetPageCount()
        {
            int returnValue = 0;
            #region old
            try
            {
                if (XGReport.ActiveRecord != null)
                {
                    if (DSource != null)
                        ReportManager.InitDataReportManager(DSource);

                    string strpath = ReportManager.GetPathTemplateReport((DataRecord)XGReport.ActiveRecord);
                    DataRowView drv = (DataRowView)((DataRecord)XGReport.ActiveRecord).DataItem;

                    if (!string.IsNullOrEmpty(strpath))
                    {
                        string[] splittemplate = strpath.Split('|');
                        foreach (string _itemtemplate in splittemplate)
                        {
                            string[] pathfolder = _itemtemplate.Split('\\');
                            string _refreport = pathfolder[pathfolder.Length - 1].Substring(0, pathfolder[pathfolder.Length - 1].LastIndexOf('.'));

                            string _id = string.Empty;
                            if (_refreport.Equals(drv["report"].ToString().Trim()))
                                _id = drv["id"].ToString();
                            else
                                _id = ReportLib.GetID(StartupBase.SysObj, drv["id"].ToString(), _refreport);

                            if (!string.IsNullOrEmpty(_id))
                                ReportLib.GetTemplateBC(StartupBase.SysObj, _id, _itemtemplate);
                        }

                        if (System.IO.File.Exists(strpath.Split('|')[0]))
                        {
                            SetOrderForDataSet();
                            // ClsReport receives the reordered ReportManager.DataSetReport with no
                            // SwitchDataSet or currency conversion.
                            returnValue = (ReportManager.ReportObj as SysReport.ClsReport).GetPageCount(strpath, ReportManager.DataSetReport, drv["title"].ToString(), drv["refreport"].ToString(), ReportManager.dt, drv["lan"].ToString());
                        }
                        else
                        {
                            MessageBox.Show("Mẫu report ngài chọn không tồn tại", "Thông báo");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Mẫu report ngài chọn không hợp quy định", "Thông báo");
                MessageBox.Show(ex.Message);
            }
            #endregion
            return returnValue;
        }

        #endregion

        #region InsertSubRow
        /// <summary>
        /// Pads the table at index with blank lines up to a line count. The count comes from the
        /// active row's sl_dong when positive, else from so_dong_in of the voucher type's
        /// GetDmctInfo row, with DBNull giving 0. Example: 10 lines with 7 visible rows adds 3
        /// rows.
        /// </summary>
        public void InsertSubRow(string ma_ct, int index)
        {
            if (DSource != null)
            {
                int sl_dong = -1;



                // With no active record, sl_dong stays -1 and the fallback below applies. A
                // non-numeric sl_dong makes TryParse set it to 0, which also triggers the
                // fallback.
                if (this.XGReport.ActiveRecord != null && this.XGReport.ActiveRecord is DataRecord)
                {
                    DataRowView drv = (this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                    int.TryParse(drv["sl_dong"].ToString(), out sl_dong);
                }

                // GetDmctInfo must return at least one row, because Rows[0] is read directly.
                if (sl_dong <= 0)
                    sl_dong = StartupBase.SysObj.GetDmctInfo(ma_ct).Rows[0]["so_dong_in"] != DBNull.Value ? Convert.ToInt16(StartupBase.SysObj.GetDmctInfo(ma_ct).Rows[0]["so_dong_in"]) : 0;

                // The count uses the filtered DefaultView, so rows hidden by its RowFilter do not
                // count toward the target.
                if (sl_dong > DSource.Tables[index].DefaultView.Count)
                {
                    int datarowcount = sl_dong - DSource.Tables[index].DefaultView.Count;

                    for (int i = 0; i < datarowcount; i++)
                    {
                        DataRow newrow = DSource.Tables[index].NewRow();
                        // Each blank row takes stt_rec from the first visible row, so the view
                        // must have at least one row, and gets stt_rec0 "999"; all other columns
                        // keep their defaults.
                        newrow["stt_rec"] = DSource.Tables[index].DefaultView[0]["stt_rec"].ToString();
                        
                        newrow["stt_rec0"] = "999";

                        DSource.Tables[index].Rows.Add(newrow);
                    }

                    DSource.Tables[index].AcceptChanges();
                    // The filter is reassigned to itself to re-apply it, so the view is
                    // re-evaluated with the rows just added.
                    DSource.Tables[index].DefaultView.RowFilter = DSource.Tables[index].DefaultView.RowFilter;
                }
            }
        }

        /// <summary>
        /// Resolves the line count the same way as InsertSubRow(string, int), then pads each
        /// stt_rec group through the overload that takes the count.
        /// </summary>
        public void InsertSubRowLT(string ma_ct, int index)
        {
            if (DSource != null)
            {
                int sl_dong = -1;

                if (this.XGReport.ActiveRecord != null && this.XGReport.ActiveRecord is DataRecord)
                {
                    DataRowView drv = (this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                    int.TryParse(drv["sl_dong"].ToString(), out sl_dong);
                }

                if (sl_dong <= 0)
                    sl_dong = StartupBase.SysObj.GetDmctInfo(ma_ct).Rows[0]["so_dong_in"] != DBNull.Value ? Convert.ToInt16(StartupBase.SysObj.GetDmctInfo(ma_ct).Rows[0]["so_dong_in"]) : 0;

                // Passing a count of 0 or less adds no rows, because the padding step runs only
                // when the count exceeds a group's size.
                InsertSubRowLT(ma_ct, index, sl_dong);
            }
        }

        /// <summary>
        /// Pads each stt_rec group of the table at index to the given line count, as above.
        /// </summary>
        public void InsertSubRowLT(string ma_ct, int index, int sl_dong)
        {
            if (DSource != null)
            {
                // The caller's RowFilter is saved because the loop below replaces it for each
                // group; it is restored at the end.
                string savedescription = DSource.Tables[index].DefaultView.RowFilter;

                // Groups are collected from every row of the table, not just the visible ones, and
                // before any padding, so added rows never create new groups.
                string[] arr_stt_rec = DSource.Tables[index].AsEnumerable().Select(x => x["stt_rec"].ToString()).Distinct().ToArray();

                foreach (string list_stt_rec in arr_stt_rec)
                {
                    // Narrowing the view to one stt_rec makes DefaultView.Count that group's size.
                    // Groups of 3 and 8 rows with a count of 5 get 2 blank rows and none.
                    DSource.Tables[index].DefaultView.RowFilter = "stt_rec = '" + list_stt_rec + "'";
                    if (sl_dong > DSource.Tables[index].DefaultView.Count)
                    {
                        int datarowcount = sl_dong - DSource.Tables[index].DefaultView.Count;

                        for (int i = 0; i < datarowcount; i++)
                        {
                            DataRow newrow = DSource.Tables[index].NewRow();
                            // The first row of the group supplies stt_rec; id_grp is copied
                            // unconditionally, so the table must have that column.
                            newrow["stt_rec"] = DSource.Tables[index].DefaultView[0]["stt_rec"].ToString();

                            newrow["stt_rec0"] = "999";
                            newrow["id_grp"] = DSource.Tables[index].DefaultView[0]["id_grp"];


                            // Each total, rate and currency column that exists is copied from the
                            // group's first row, so padding rows carry the same header values as
                            // the real lines. Columns not present are skipped.
                            if (newrow.Table.Columns.Contains("t_tien_nt")) newrow["t_tien_nt"] = DSource.Tables[index].DefaultView[0]["t_tien_nt"];
                            if (newrow.Table.Columns.Contains("t_tien")) newrow["t_tien"] = DSource.Tables[index].DefaultView[0]["t_tien"];
                            if (newrow.Table.Columns.Contains("t_tien_nt0")) newrow["t_tien_nt0"] = DSource.Tables[index].DefaultView[0]["t_tien_nt0"];
                            if (newrow.Table.Columns.Contains("t_tien0")) newrow["t_tien0"] = DSource.Tables[index].DefaultView[0]["t_tien0"];

                            if (newrow.Table.Columns.Contains("t_cp_nt")) newrow["t_cp_nt"] = DSource.Tables[index].DefaultView[0]["t_cp_nt"];
                            if (newrow.Table.Columns.Contains("t_cp")) newrow["t_cp"] = DSource.Tables[index].DefaultView[0]["t_cp"];

                            if (newrow.Table.Columns.Contains("t_thue_nt")) newrow["t_thue_nt"] = DSource.Tables[index].DefaultView[0]["t_thue_nt"];
                            if (newrow.Table.Columns.Contains("t_thue")) newrow["t_thue"] = DSource.Tables[index].DefaultView[0]["t_thue"];
                            if (newrow.Table.Columns.Contains("t_tt_nt")) newrow["t_tt_nt"] = DSource.Tables[index].DefaultView[0]["t_tt_nt"];
                            if (newrow.Table.Columns.Contains("t_tt")) newrow["t_tt"] = DSource.Tables[index].DefaultView[0]["t_tt"];
                            if (newrow.Table.Columns.Contains("t_nk")) newrow["t_nk"] = DSource.Tables[index].DefaultView[0]["t_nk"];
                            if (newrow.Table.Columns.Contains("t_db")) newrow["t_db"] = DSource.Tables[index].DefaultView[0]["t_db"];
                            if (newrow.Table.Columns.Contains("t_tc")) newrow["t_tc"] = DSource.Tables[index].DefaultView[0]["t_tc"];
                            if (newrow.Table.Columns.Contains("t_nk_nt")) newrow["t_nk_nt"] = DSource.Tables[index].DefaultView[0]["t_nk_nt"];
                            if (newrow.Table.Columns.Contains("t_db_nt")) newrow["t_db_nt"] = DSource.Tables[index].DefaultView[0]["t_db_nt"];
                            if (newrow.Table.Columns.Contains("t_tc_nt")) newrow["t_tc_nt"] = DSource.Tables[index].DefaultView[0]["t_tc_nt"];

                            if (newrow.Table.Columns.Contains("t_ps_co")) newrow["t_ps_co"] = DSource.Tables[index].DefaultView[0]["t_ps_co"];
                            if (newrow.Table.Columns.Contains("t_ps_no")) newrow["t_ps_no"] = DSource.Tables[index].DefaultView[0]["t_ps_no"];
                            if (newrow.Table.Columns.Contains("t_ps_co_nt")) newrow["t_ps_co_nt"] = DSource.Tables[index].DefaultView[0]["t_ps_co_nt"];
                            if (newrow.Table.Columns.Contains("t_ps_no_nt")) newrow["t_ps_no_nt"] = DSource.Tables[index].DefaultView[0]["t_ps_no_nt"];

                            if (newrow.Table.Columns.Contains("t_tien_sau_ck")) newrow["t_tien_sau_ck"] = DSource.Tables[index].DefaultView[0]["t_tien_sau_ck"];
                            if (newrow.Table.Columns.Contains("t_tien_sau_ck_nt")) newrow["t_tien_sau_ck_nt"] = DSource.Tables[index].DefaultView[0]["t_tien_sau_ck_nt"];


                            if (newrow.Table.Columns.Contains("ty_gia")) newrow["ty_gia"] = DSource.Tables[index].DefaultView[0]["ty_gia"];
                            if (newrow.Table.Columns.Contains("ma_nt")) newrow["ma_nt"] = DSource.Tables[index].DefaultView[0]["ma_nt"];

                            if (newrow.Table.Columns.Contains("t_tien2")) newrow["t_tien2"] = DSource.Tables[index].DefaultView[0]["t_tien2"];
                            if (newrow.Table.Columns.Contains("t_tien_nt2")) newrow["t_tien_nt2"] = DSource.Tables[index].DefaultView[0]["t_tien_nt2"];
                            if (newrow.Table.Columns.Contains("t_sau_ck_nt")) newrow["t_sau_ck_nt"] = DSource.Tables[index].DefaultView[0]["t_sau_ck_nt"];
                            if (newrow.Table.Columns.Contains("t_sau_ck")) newrow["t_sau_ck"] = DSource.Tables[index].DefaultView[0]["t_sau_ck"];

                            if (newrow.Table.Columns.Contains("t_thuefree")) newrow["t_thuefree"] = DSource.Tables[index].DefaultView[0]["t_thuefree"];
                            if (newrow.Table.Columns.Contains("t_thue0")) newrow["t_thue0"] = DSource.Tables[index].DefaultView[0]["t_thue0"];
                            if (newrow.Table.Columns.Contains("t_thue5")) newrow["t_thue5"] = DSource.Tables[index].DefaultView[0]["t_thue5"];
                            if (newrow.Table.Columns.Contains("t_thue10")) newrow["t_thue10"] = DSource.Tables[index].DefaultView[0]["t_thue10"];
                            if (newrow.Table.Columns.Contains("t_tien_hangfree")) newrow["t_tien_hangfree"] = DSource.Tables[index].DefaultView[0]["t_tien_hangfree"];
                            if (newrow.Table.Columns.Contains("t_tien_hang0")) newrow["t_tien_hang0"] = DSource.Tables[index].DefaultView[0]["t_tien_hang0"];
                            if (newrow.Table.Columns.Contains("t_tien_hang5")) newrow["t_tien_hang5"] = DSource.Tables[index].DefaultView[0]["t_tien_hang5"];
                            if (newrow.Table.Columns.Contains("t_tien_hang10")) newrow["t_tien_hang10"] = DSource.Tables[index].DefaultView[0]["t_tien_hang10"];
                            if (newrow.Table.Columns.Contains("t_thanh_toanfree")) newrow["t_thanh_toanfree"] = DSource.Tables[index].DefaultView[0]["t_thanh_toanfree"];
                            if (newrow.Table.Columns.Contains("t_thanh_toan0")) newrow["t_thanh_toan0"] = DSource.Tables[index].DefaultView[0]["t_thanh_toan0"];
                            if (newrow.Table.Columns.Contains("t_thanh_toan5")) newrow["t_thanh_toan5"] = DSource.Tables[index].DefaultView[0]["t_thanh_toan5"];
                            if (newrow.Table.Columns.Contains("t_thanh_toan10")) newrow["t_thanh_toan10"] = DSource.Tables[index].DefaultView[0]["t_thanh_toan10"];

                            if (newrow.Table.Columns.Contains("t_thuefree_nt")) newrow["t_thuefree_nt"] = DSource.Tables[index].DefaultView[0]["t_thuefree_nt"];
                            if (newrow.Table.Columns.Contains("t_thue0_nt")) newrow["t_thue0_nt"] = DSource.Tables[index].DefaultView[0]["t_thue0_nt"];
                            if (newrow.Table.Columns.Contains("t_thue5_nt")) newrow["t_thue5_nt"] = DSource.Tables[index].DefaultView[0]["t_thue5_nt"];
                            if (newrow.Table.Columns.Contains("t_thue10_nt")) newrow["t_thue10_nt"] = DSource.Tables[index].DefaultView[0]["t_thue10_nt"];
                            if (newrow.Table.Columns.Contains("t_tien_hangfree_nt")) newrow["t_tien_hangfree_nt"] = DSource.Tables[index].DefaultView[0]["t_tien_hangfree_nt"];
                            if (newrow.Table.Columns.Contains("t_tien_hang0_nt")) newrow["t_tien_hang0_nt"] = DSource.Tables[index].DefaultView[0]["t_tien_hang0_nt"];
                            if (newrow.Table.Columns.Contains("t_tien_hang5_nt")) newrow["t_tien_hang5_nt"] = DSource.Tables[index].DefaultView[0]["t_tien_hang5_nt"];
                            if (newrow.Table.Columns.Contains("t_tien_hang10_nt")) newrow["t_tien_hang10_nt"] = DSource.Tables[index].DefaultView[0]["t_tien_hang10_nt"];
                            if (newrow.Table.Columns.Contains("t_thanh_toanfree_nt")) newrow["t_thanh_toanfree_nt"] = DSource.Tables[index].DefaultView[0]["t_thanh_toanfree_nt"];
                            if (newrow.Table.Columns.Contains("t_thanh_toan0_nt")) newrow["t_thanh_toan0_nt"] = DSource.Tables[index].DefaultView[0]["t_thanh_toan0_nt"];
                            if (newrow.Table.Columns.Contains("t_thanh_toan5_nt")) newrow["t_thanh_toan5_nt"] = DSource.Tables[index].DefaultView[0]["t_thanh_toan5_nt"];
                            if (newrow.Table.Columns.Contains("t_thanh_toan10_nt")) newrow["t_thanh_toan10_nt"] = DSource.Tables[index].DefaultView[0]["t_thanh_toan10_nt"];


                            if (newrow.Table.Columns.Contains("t_ck_nt")) newrow["t_ck_nt"] = DSource.Tables[index].DefaultView[0]["t_ck_nt"];
                            if (newrow.Table.Columns.Contains("t_ck")) newrow["t_ck"] = DSource.Tables[index].DefaultView[0]["t_ck"];

                            DSource.Tables[index].Rows.Add(newrow);
                        }
                    }
                }
                    

                // AcceptChanges runs once, after every group is padded, marking the added rows as
                // unchanged.
                DSource.Tables[index].AcceptChanges();
                // Restoring the saved filter returns the view to the caller's state, with the new
                // rows included where they pass it.
                DSource.Tables[index].DefaultView.RowFilter = savedescription;
            }
        }

        /// <summary>
        /// Pads tbl to so_dong_in rows. It does nothing when tbl is null or the view already has at
        /// least that many rows. The loop counter starts at the current view count, so 4 visible
        /// rows and a target of 6 add 2 rows.
        /// </summary>
        public void InsertSubRow(DataTable tbl, int so_dong_in)
        {
            if (tbl == null)
                return;

            if (!(so_dong_in > tbl.DefaultView.Count))
            {
                return;
            }

            // The first visible row supplies stt_rec and the signer columns for every added row.
            DataRowView dtrView = tbl.DefaultView[0];

            for (int i = tbl.DefaultView.Count; i < so_dong_in; i++)
            {
                DataRow row = tbl.NewRow();
                row["stt_rec"] = dtrView["stt_rec"].ToString();
                row["stt_rec0"] = "999";
                // Only the listed signer and date columns that exist in the table are copied; all
                // other fields of the new row keep their defaults.
                foreach (string col in new string[] { "ngay_ky_phieu", "nguoi_lap_phieu", "nguoi_giao_hang", "ho_ten_thukho", "nguoi_nhan_hang", "ho_ten_thukho_xuat", "ho_ten_thukho_nhap", "nguoi_nhan_tien", "nguoi_nop_tien" })
                {
                    if (tbl.Columns.Contains(col))
                        row[col] = dtrView[col];
                }

                tbl.Rows.Add(row);
            }

            tbl.AcceptChanges();
        }

        /// <summary>
        /// The same padding as InsertSubRow(string, int), but the table is found by name in
        /// DSource.
        /// </summary>
        public void InsertSubRow(string ma_ct, string tablename)
        {
            if (DSource != null)
            {
                int sl_dong = -1;


                if (this.XGReport.ActiveRecord != null && this.XGReport.ActiveRecord is DataRecord)
                {
                    DataRowView drv = (this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                    int.TryParse(drv["sl_dong"].ToString(), out sl_dong);
                }

                if (sl_dong <= 0)
                    sl_dong = StartupBase.SysObj.GetDmctInfo(ma_ct).Rows[0]["so_dong_in"] != DBNull.Value ? Convert.ToInt16(StartupBase.SysObj.GetDmctInfo(ma_ct).Rows[0]["so_dong_in"]) : 0;

                // An unknown tablename gives a null table, and this line then throws.
                if (sl_dong > DSource.Tables[tablename].DefaultView.Count)
                {
                    int datarowcount = sl_dong - DSource.Tables[tablename].DefaultView.Count;

                    for (int i = 0; i < datarowcount; i++)
                    {
                        DataRow newrow = DSource.Tables[tablename].NewRow();
                        newrow["stt_rec"] = DSource.Tables[tablename].DefaultView[0]["stt_rec"].ToString();
                        newrow["stt_rec0"] = "999";

                        DSource.Tables[tablename].Rows.Add(newrow);
                    }

                    DSource.Tables[tablename].AcceptChanges();
                    DSource.Tables[tablename].DefaultView.RowFilter = DSource.Tables[tablename].DefaultView.RowFilter;
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs when the agreement hyperlink is clicked; e.Uri is not used.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The program is started by file name only, so it has to be found from the current
            // directory or the search path.
            System.Diagnostics.Process.Start("SmAgreementManageInvoice.exe");
        }
    }
}
