/*
 * Lists report templates in a grid, narrowed by visibility, group, language, currency, option
 * flags and a caller filter, and previews, prints, counts pages or exports to PDF the selected
 * one. Refresh filters a copy of ReportManager.dt, adds or removes cbLanguage and cbKindMoney
 * items to match the rows left, binds the grid and restores the active record; the combo handlers
 * call Refresh again. The output methods load ReportManager from DSource, fetch the '|'-separated
 * templates through ReportLib.GetTemplateBC, reorder tables with SetOrderForDataSet and call the
 * ClsReport in ReportManager.ReportObj. Shared state lives in static ReportManager members and the
 * static Ma_ct.
 */
namespace SmReport4
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Drawing.Printing;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Navigation;
    using System.Windows.Threading;
    using Infragistics.Windows;
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.DataPresenter.Events;
    using Infragistics.Windows.Editors;
    using DalnoLio;
    using Sql = DalnoLio.Sql;
    using static DalnoLio.Sys;
    using LorlaNor;
    using SysLib;
    using SysReport;

    /// <summary>
    /// Interaction logic for ControlFilterReport.xaml
    /// </summary>
    public partial class ControlFilterReport
    {
      /// <summary>
      /// Static, so every instance of the control shares it. UserControl_Loaded sets it from the
      /// ma_ct of the command for StartupBase.Menu_Id. When it is non-empty it switches the grid
      /// column labels, the window title and the FrmListTemplate headers opened by BtnInsert_Click.
      /// It is reassigned only when that command row exists, so otherwise the value left by an
      /// earlier instance stays in effect.
      /// </summary>
      public static string Ma_ct = "";
        /// <summary>
        /// The default filter property.
        /// </summary>
        public static readonly DependencyProperty DefaultFilterProperty = DependencyProperty.Register("DefaultFilter", typeof(string), typeof(ControlFilterReport), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// The is voucher property.
        /// </summary>
        public static readonly DependencyProperty IsVoucherProperty = DependencyProperty.Register("IsVoucher", typeof(bool), typeof(ControlFilterReport), new UIPropertyMetadata(false));

        /// <summary>
        /// The parent window property.
        /// </summary>
        public static readonly DependencyProperty ParentWindowProperty = DependencyProperty.Register("ParentWindow", typeof(Form), typeof(ControlFilterReport), new UIPropertyMetadata(null));

        /// <summary>
        /// The local sys obj property.
        /// </summary>
        public static readonly DependencyProperty LocalSysObjProperty = DependencyProperty.Register("LocalSysObj", typeof(SysObject), typeof(ControlFilterReport), new UIPropertyMetadata(null));

        /// <summary>
        /// The report group name property.
        /// </summary>
        public static readonly DependencyProperty ReportGroupNameProperty = DependencyProperty.Register("ReportGroupName", typeof(string), typeof(ControlFilterReport), new UIPropertyMetadata(string.Empty, ReportGroupNamePropertyChanged));

        /// <summary>
        /// The sub name property.
        /// </summary>
        public static readonly DependencyProperty SubReportGroupNameProperty = DependencyProperty.Register("SubReportGroupName", typeof(string), typeof(ControlFilterReport), new UIPropertyMetadata(string.Empty, SubReportGroupNamePropertyChanged));

        /// <summary>
        /// The is modify property.
        /// </summary>
        public static readonly DependencyProperty IsModifyProperty = DependencyProperty.Register("IsModify", typeof(bool), typeof(ControlFilterReport), new UIPropertyMetadata(false));

        /// <summary>
        /// The ds source.
        /// </summary>
        public DataSet DSource = null;

        /// <summary>
        /// The table order.
        /// </summary>
        public string TableOrder = string.Empty;

        /// <summary>
        /// The xg report.
        /// </summary>
        public BasicGridView XGReport = null;

        /// <summary>
        /// The is refreshing.
        /// </summary>
        private bool isRefreshing = false;

        /// <summary>
        /// The filter.
        /// </summary>
        private string filter = string.Empty;

        /// <summary>
        /// The print success.
        /// </summary>
        public bool PrintSuccess = true;

        /// <summary>
        /// The ma_ct q l h d.
        /// </summary>
        private string ma_ctQLHD = "HDA;HDX;HD1;HD2;HD4;PXF;PXE";

        /// <summary>
        /// The btn in.
        /// </summary>
        private Button btnIn = null;

        /// <summary>
        /// The i row ph.
        /// </summary>
        private int iRowPh = -1;

        /// <summary>
        /// The cur title.
        /// </summary>
        private string curTitle = string.Empty;

        /// <summary>
        /// The cur id.
        /// </summary>
        private int curId = 0;

        /// <summary>
        /// The mouse click handler.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        public delegate void MouseClick(object sender, MouseButtonEventArgs e);

        /// <summary>
        /// Occurs when a report template is double clicked.
        /// </summary>
        public event MouseClick ReportPreviewMouseDoubleClick;

        /// <summary>
        /// Occurs before the template designer is opened.
        /// </summary>
        public event EventHandler PrepairDesignDsSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlFilterReport"/> class. 
        /// </summary>
        public ControlFilterReport()
        {
            // Must run first: it creates the named elements, such as DGridReport and GrdMain, that
            // the next two lines and every later method use.
            this.InitializeComponent();
            // XGReport is the public handle to the same grid. Refresh assigns it again, so any
            // other grid assigned from outside is replaced by DGridReport on the next refresh.
            this.XGReport = this.DGridReport;
            // Collapses the fifth row of GrdMain to zero height when the control is created.
            this.GrdMain.RowDefinitions[4].Height = new GridLength(0);
        }

        /// <summary>
        /// Gets or sets the default filter.
        /// </summary>
        public string DefaultFilter
        {
            get
            {
                return (string)this.GetValue(DefaultFilterProperty);
            }

            set
            {
                this.SetValue(DefaultFilterProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is voucher.
        /// </summary>
        public bool IsVoucher
        {
            get
            {
                return (bool)this.GetValue(IsVoucherProperty);
            }

            set
            {
                this.SetValue(IsVoucherProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the parent window.
        /// </summary>
        public Form ParentWindow
        {
            get
            {
                // Resolves the hosting window on every read instead of reading
                // ParentWindowProperty. The result is null until the control sits in a window,
                // which is why the output methods test ParentWindow != null before converting
                // currency or closing it.
                return (Form)Window.GetWindow(this);
            }

            set
            {
            }
        }

        /// <summary>
        /// Gets or sets the local sys obj.
        /// </summary>
        public SysObject LocalSysObj
        {
            get
            {
                // Reads the application-wide StartupBase.SysObj rather than LocalSysObjProperty.
                return StartupBase.SysObj;
            }

            set
            {
            }
        }

        /// <summary>
        /// Gets or sets the report group name.
        /// </summary>
        public string ReportGroupName
        {
            get
            {
                // Trimmed on read, so Refresh sees the group name without padding. The registered
                // default is string.Empty, so an unset property reads as empty and Refresh skips
                // ReportManager.CreateReportManager.
                return ((string)this.GetValue(ReportGroupNameProperty)).Trim();
            }

            set
            {
                this.SetValue(ReportGroupNameProperty, value);
            }
        }

        /// <summary>
        /// The report group name property changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="args">
        /// The args.
        /// </param>
        private static void ReportGroupNamePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // Runs when ReportGroupName gets a new value; WPF does not call it when the same value
            // is set again.
            var ctrl = sender as ControlFilterReport;
             // Each change rebuilds the template list, and Refresh recreates ReportManager for the
             // new group before it filters.
             ctrl.Refresh();
        }

        /// <summary>
        /// Gets or sets the report group name.
        /// </summary>
        public string SubReportGroupName
        {
            get
            {
                return (string)this.GetValue(SubReportGroupNameProperty);
            }

            set
            {
                this.SetValue(SubReportGroupNameProperty, value);
            }
        }

        /// <summary>
        /// The report group name property changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="args">
        /// The args.
        /// </param>
        private static void SubReportGroupNamePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var ctrl = sender as ControlFilterReport;
            // The sub group must reach ReportManager.nh_bc before Refresh runs, because Refresh
            // reads nh_bc to build the nhom_bc LIKE clause. With the two lines swapped, the list
            // would be filtered by the previous value. Example: "A;B" yields nhom_bc LIKE 'A' OR
            // nhom_bc LIKE 'B'.
            ReportManager.nh_bc = ctrl.SubReportGroupName;            
            ctrl.Refresh();
        }

        /// <summary>
        /// Gets or sets a value indicating whether is modify.
        /// </summary>
        public bool IsModify
        {
            get
            {
                return (bool)this.GetValue(IsModifyProperty);
            }

            set
            {
                this.SetValue(IsModifyProperty, value);
            }
        }

        /// <summary>
        /// Gets the print button of the parent window.
        /// </summary>
        private Button ButtonIn
        {
            get
            {
                // The button is looked up once and cached in btnIn. A failed lookup returns null
                // without caching, so the search runs again on the next read.
                if (this.btnIn != null)
                {
                    return this.btnIn;
                }

                // Walks up to the enclosing Window, then searches its children for an element
                // named btnIn.
                var win = DalnoLio.Form.FindParent<Window>(this);
                if (win == null)
                {
                    return null;
                }

                this.btnIn = LorlaNor.SysFunc.FindChild<Button>(win, "btnIn");
                return this.btnIn;
            }
        }

        /// <summary>
        /// Rebuilds ReportManager.DataSetReport so that it holds copies of only the tables named in
        /// the semicolon-separated TableOrder, in that order. Example: TableOrder "B;A" over a set
        /// with tables A, B and C gives a new set with copies of B and then A; C is dropped, and
        /// names that are not found are skipped. Nothing changes when TableOrder is empty or the
        /// shared set is null or has no tables. The output methods call it before rendering.
        /// </summary>
        public void SetOrderForDataSet()
        {
            if (!string.IsNullOrEmpty(this.TableOrder) && ReportManager.DataSetReport != null && ReportManager.DataSetReport.Tables.Count > 0)
            {
                var arrTableOrder = this.TableOrder.Split(';');
                // A new DataSet is built because a DataTable can belong to only one DataSet; Copy
                // gives each kept table its own schema and rows.
                var ds = new DataSet();
                for (int i = 0; i < arrTableOrder.Length; i++)
                {                    
                    if (ReportManager.DataSetReport.Tables.Contains(arrTableOrder[i]))
                        ds.Tables.Add(ReportManager.DataSetReport.Tables[arrTableOrder[i]].Copy());
                }

                if (ReportManager.DataSetReport.Relations.Count > 0)
                {
                    var arrRelation = new DataRelation[ReportManager.DataSetReport.Relations.Count];
                    ReportManager.DataSetReport.Relations.CopyTo(arrRelation, 0);
                    ds.Relations.AddRange(arrRelation);
                }

                // The later ClsReport calls read this replaced set through
                // ReportManager.DataSetReport.
                ReportManager.DataSetReport = ds;
            }
        }
        
        /// <summary>
        /// The refresh.
        /// </summary>
        public void Refresh()
        {
            // Guards against re-entry. Refresh sets the SelectedIndex of cbLanguage and
            // cbKindMoney itself, and once UserControl_Loaded has attached cb_SelectedItemChanged
            // those changes call Refresh again. The nested call returns here instead of rebuilding
            // the filter halfway through.
            if (this.isRefreshing)
            {
                return;
            }

            this.isRefreshing = true;

            // Pointed back at DGridReport on each refresh, so the binding below targets that grid.
            this.XGReport = this.DGridReport;

            // CreateReportManager runs only for a non-empty group, so an empty group keeps
            // whatever ReportManager already holds.
            if (!string.IsNullOrEmpty(this.ReportGroupName.Trim()))
            {
                ReportManager.CreateReportManager(this.ReportGroupName);
            }

            // Remembers the position of the active record so it can be restored after the grid is
            // rebound. It stays 0 when nothing is active or the active record is not a DataRecord.
            int index = 0;
            if (this.XGReport.ActiveRecord != null && this.XGReport.ActiveRecord is DataRecord)
            {
                index = (this.XGReport.ActiveRecord as DataRecord).Index;
            }
 
            // qui dinh hinh thuc trinh bay mau bao cao
            var data = ReportManager.dt.Copy();

            if (ReportManager.dt != null && ReportManager.dt.Columns.Count > 0)
            {
                // Sorts by lan and then by mau, both descending. This sets the grid order and,
                // through the restored index, which row ends up active.
                data.DefaultView.Sort = "lan desc,mau desc";
                // Base clause: only rows with hidden = 0. Later clauses are appended with AND,
                // each starting with a space so that the pieces join cleanly.
                this.filter = " hidden = 0";

                // Each entry of ReportManager.nh_bc, split on ';', becomes a LIKE test, and the
                // tests are joined by OR inside one parenthesis. Example: nh_bc "A;B" gives "
                // hidden = 0 AND ( nhom_bc LIKE 'A' OR  nhom_bc LIKE 'B')". An entry without * or
                // % makes LIKE act as an exact match.
                if (!string.IsNullOrEmpty(ReportManager.nh_bc))
                {
                    this.filter += " AND (";
                    var arrNhom_bc = ReportManager.nh_bc.Split(';');
                    for (int row = 0; row < arrNhom_bc.Length; row++)
                    {
                        this.filter += " nhom_bc LIKE '" + arrNhom_bc[row] + "'";
                        if (row != arrNhom_bc.Length - 1)
                        {
                            this.filter += " OR ";
                        }
                    }

                    this.filter += ")";
                }

               
                // First pass, on visibility and group only, so that the combo sync below sees
                // every lan and mau value this group offers.
                data.DefaultView.RowFilter = this.filter;

                // When QuickReport.IsExist() is true, rows with hidden = 9 pass as well, whatever
                // their group.
                if (QuickReport.IsExist())
                {
                    // Add thêm template quick report
                    data.DefaultView.RowFilter = "((" + this.filter + ") OR hidden = 9)";
                }

                // No template matches, so a confirmation dialog is queued at Background priority
                // and opens after the current work finishes. Its action 1 closes the host window;
                // 2 opens the template designer through BtnInsert_Click and then closes the
                // window; 3 keeps the window open. Any other value does nothing.
                if (data.DefaultView.Count == 0)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        var frmConfirmNoReport = new FrmConfirmNoReport();
                        frmConfirmNoReport.ShowDialog();
                        // Window.GetWindow returns null when the control is not hosted, and then
                        // the chosen action is ignored.
                        var ctrlParent = Window.GetWindow(this);
                        if (ctrlParent != null)
                        {
                            Window parent = ctrlParent as Window;
                            switch (frmConfirmNoReport.action)
                            {
                                case 1:
                                    parent.Close();
                                    break;
                                case 2:
                                    this.BtnInsert_Click(this.BtnInsert, null);
                                    parent.Close();
                                    break;
                                case 3:
                                    break;
                            }
                        }
                    }));
                }
                else
                {
                    ExComboBoxDataItem findItem = null;
                    // Keeps cbLanguage in step with the rows left by the first pass: an item is
                    // removed when no row carries its lan and is added back when rows reappear.
                    // Value "0" pairs with 'Việt', "1" with 'Anh' and "2" with ' Việt - Anh'. The
                    // last one has a leading space, and it must match the stored value exactly.
                    if (data.DefaultView.ToTable().Select("lan LIKE 'Việt'").Length == 0)
                    {
                        findItem = null;
                        // Finds the item whose Value is "0". The loop does not stop early, so with
                        // duplicates the last match is taken. Removal waits until after the loop
                        // because the collection cannot change while it is being enumerated.
                        foreach (ExComboBoxDataItem item in this.cbLanguage.ItemsProvider.Items)
                        {
                            if (item.Value.ToString() == "0")
                            {
                                findItem = item;
                            }
                        }

                        if (findItem != null)
                        {
                            this.cbLanguage.ItemsProvider.Items.Remove(findItem);
                        }
                    }
                    else
                    {
                        findItem = null;
                        foreach (ExComboBoxDataItem item in this.cbLanguage.ItemsProvider.Items)
                        {
                            if (item.Value.ToString() == "0")
                            {
                                findItem = item;
                            }
                        }

                        if (findItem == null)
                        {
                            // Added back at position 0, so the items keep the order 0, 1, 2 when
                            // all three are present.
                            this.cbLanguage.ItemsProvider.Items.Insert(0, new ExComboBoxDataItem { DisplayText = "Tiếng Việt", DisplayText2 = "Vietnamese", Value = "0" });
                        }
                    }

                    // The same removal and re-add for Value "1", which goes back in at position 1.
                    if (data.DefaultView.ToTable().Select("lan LIKE 'Anh'").Length == 0)
                    {
                        // remove
                        findItem = null;
                        foreach (ExComboBoxDataItem item in this.cbLanguage.ItemsProvider.Items)
                        {
                            if (item.Value.ToString() == "1")
                            {
                                findItem = item;
                            }
                        }

                        if (findItem != null)
                        {
                            this.cbLanguage.ItemsProvider.Items.Remove(findItem);
                        }
                    }
                    else
                    {
                        findItem = null;
                        foreach (ExComboBoxDataItem item in this.cbLanguage.ItemsProvider.Items)
                        {
                            if (item.Value.ToString() == "1")
                            {
                                findItem = item;
                            }
                        }

                        if (findItem == null)
                        {
                            // add
                            this.cbLanguage.ItemsProvider.Items.Insert(1, new ExComboBoxDataItem { DisplayText = "Tiếng Anh", DisplayText2 = "English", Value = "1" });
                        }
                    }

                    // The same for Value "2"; the query keeps the leading space of ' Việt - Anh'.
                    if (data.DefaultView.ToTable().Select("lan LIKE ' Việt - Anh'").Length == 0)
                    {
                        // remove
                        findItem = null;
                        foreach (ExComboBoxDataItem item in this.cbLanguage.ItemsProvider.Items)
                        {
                            if (item.Value.ToString() == "2")
                            {
                                findItem = item;
                            }
                        }

                        if (findItem != null)
                        {
                            this.cbLanguage.ItemsProvider.Items.Remove(findItem);
                        }
                    }
                    else
                    {
                        findItem = null;
                        foreach (ExComboBoxDataItem item in this.cbLanguage.ItemsProvider.Items)
                        {
                            if (item.Value.ToString() == "2")
                            {
                                findItem = item;
                            }
                        }

                        if (findItem == null)
                        {
                            // add
                            this.cbLanguage.ItemsProvider.Items.Insert(2, new ExComboBoxDataItem { DisplayText = "Song ngữ", DisplayText2 = "Bilingual", Value = "2" });
                        }
                    }

                }

                // Falls back to the first remaining item when the sync left nothing selected.
                if (this.cbLanguage.SelectedIndex == -1 && this.cbLanguage.ItemsProvider.Items.Count > 0)
                {
                    this.cbLanguage.SelectedIndex = 0;
                }

                // conditionFilter holds the language test on its own so it can be reused for the
                // hidden = 9 rows, which skip the group, tt68 and mau_ttqd clauses. Example: Value
                // "1" gives lan LIKE 'Anh'.
                var conditionFilter = string.Empty;
                if (this.cbLanguage.Value.ToString() == "0")
                {
                    conditionFilter = "lan LIKE 'Việt'";
                }
                else if (this.cbLanguage.Value.ToString() == "1")
                {
                    conditionFilter = "lan LIKE 'Anh'";
                }
                else if (this.cbLanguage.Value.ToString() == "2")
                {
                    conditionFilter = "lan LIKE ' Việt - Anh'";                        
                }

                this.filter = this.filter + " AND " + conditionFilter;

                // Only the first ';'-separated entry of M_MAU_TT_QD is used, as a prefix test.
                // Example: "X1;X2" keeps rows whose mau_ttqd starts with X1 or is empty. An empty
                // option gives LIKE '%', which together with the isnull branch keeps every row.
                string[] mau_ttqd = DalnoLio.Sys.Option.M_MAU_TT_QD.Split(';');
                // An M_TT_AD_HDDT value of "2" keeps rows whose tt68 is '1'; any other value keeps
                // rows whose tt68 is '0'. Rows with a null or empty tt68 pass in both cases.
                bool tt0032 = DalnoLio.Sys.Option.M_TT_AD_HDDT.Equals("2");

                if (tt0032)
                    this.filter += " AND (tt68 = '1' OR isnull(tt68,'')='')";
                else
                    this.filter += " AND (tt68 = '0' OR isnull(tt68,'')='')";

                if(mau_ttqd.Length != 0)
                    this.filter = this.filter + " AND (mau_ttqd like '" + mau_ttqd[0].Trim() + "%' or isnull(mau_ttqd,'')='')";


                // Second pass, which adds language, tt68 and mau_ttqd, so that the currency sync
                // below sees only the mau values available in the chosen language.
                data.DefaultView.RowFilter = this.filter;

                if (QuickReport.IsExist())
                {
                    // Add thêm template quick report
                    data.DefaultView.RowFilter = "((" + this.filter + ") OR (" + conditionFilter + " AND hidden = 9))";
                }

                // The same sync for cbKindMoney: Value "0" matches mau 'VND' and is shown with
                // StartupBase.M_MA_NT0, and Value "1" matches 'Ngoại tệ'. When the second pass
                // leaves no rows, the items stay as they were.
                if (data.DefaultView.Count > 0)
                {
                    ExComboBoxDataItem findItem = null;
                    if (data.DefaultView.ToTable().Select("mau LIKE 'VND'").Length == 0)
                    {
                        findItem = null;
                        foreach (ExComboBoxDataItem item in this.cbKindMoney.ItemsProvider.Items)
                        {
                            if (item.Value.ToString() == "0")
                            {
                                findItem = item;
                            }
                        }

                        if (findItem != null)
                        {
                            this.cbKindMoney.ItemsProvider.Items.Remove(findItem);
                        }
                    }
                    else
                    {
                        findItem = null;
                        foreach (ExComboBoxDataItem item in this.cbKindMoney.ItemsProvider.Items)
                        {
                            if (item.Value.ToString() == "0")
                            {
                                findItem = item;
                            }
                        }

                        if (findItem == null)
                        {
                            this.cbKindMoney.ItemsProvider.Items.Insert(0, new ExComboBoxDataItem { DisplayText = StartupBase.M_MA_NT0, Value = "0" });
                        }
                    }

                    if (data.DefaultView.ToTable().Select("mau LIKE 'Ngoại tệ'").Length == 0)
                    {
                        // remove
                        findItem = null;
                        foreach (ExComboBoxDataItem item in this.cbKindMoney.ItemsProvider.Items)
                        {
                            if (item.Value.ToString() == "1")
                            {
                                findItem = item;
                            }
                        }

                        if (findItem != null)
                        {
                            this.cbKindMoney.ItemsProvider.Items.Remove(findItem);
                        }
                    }
                    else
                    {
                        findItem = null;
                        foreach (ExComboBoxDataItem item in this.cbKindMoney.ItemsProvider.Items)
                        {
                            if (item.Value.ToString() == "1")
                            {
                                findItem = item;
                            }
                        }

                        if (findItem == null)
                        {
                            // add
                            this.cbKindMoney.ItemsProvider.Items.Insert(1, new ExComboBoxDataItem { DisplayText = "Ngoại tệ", DisplayText2 = "Foreign Currency", Value = "1" });
                        }                        
                    }

                    
                }

                // Falls back to the first remaining currency item when none is selected.
                if (this.cbKindMoney.SelectedIndex == -1 && this.cbKindMoney.ItemsProvider.Items.Count > 0)
                {
                    this.cbKindMoney.SelectedIndex = 0;
                }

                // The currency test goes into both filter and conditionFilter, so hidden = 9 rows
                // must also match the chosen currency.
                if (this.cbKindMoney.Value.ToString() == "0")
                {
                    this.filter += " AND mau LIKE 'VND'";
                    conditionFilter += " AND mau LIKE 'VND'";
                }
                else if (this.cbKindMoney.Value.ToString() == "1")
                {
                    this.filter += " AND mau LIKE 'Ngoại tệ'";
                    conditionFilter += " AND mau LIKE 'Ngoại tệ'";
                }

                // DefaultFilter is appended unchanged to both filters. It must therefore be a
                // valid DataView row filter expression over the copy's columns, or the RowFilter
                // assignment below throws.
                if (!string.IsNullOrEmpty(this.DefaultFilter.Trim()))
                {
                    this.filter = this.filter + " AND " + this.DefaultFilter;
                    conditionFilter = conditionFilter + " AND " + this.DefaultFilter;
                }

                // Final filter. Example, with an empty nh_bc, language "0", M_TT_AD_HDDT "2",
                // M_MAU_TT_QD "X1", currency "0" and no DefaultFilter: hidden = 0 AND lan LIKE
                // 'Việt' AND (tt68 = '1' OR isnull(tt68,'')='') AND (mau_ttqd like 'X1%' or
                // isnull(mau_ttqd,'')='') AND mau LIKE 'VND'.
                data.DefaultView.RowFilter = this.filter;

                if (QuickReport.IsExist())
                {
                    // Add thêm template quick report
                    data.DefaultView.RowFilter = "((" + this.filter + ") OR (" + conditionFilter + " AND hidden = 9))";
                }

                // Binding the view replaces every grid record, which is why the active record is
                // restored afterwards.
                this.XGReport.DataSource = data.DefaultView;

                // Deferred to Background priority so the grid has generated its records first. The
                // saved index is clamped to the last record. Example: index 5 with 3 records
                // activates record 2, and an empty grid leaves nothing active.
                this.XGReport.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (this.XGReport.Records.Count > 0)
                        {
                            if (index > this.XGReport.Records.Count - 1)
                            {
                                index = this.XGReport.Records.Count - 1;
                            }

                            this.XGReport.ActiveRecord = this.XGReport.Records[index];
                        }
                    }), DispatcherPriority.Background);
            }

            // Saved for BtnInsert_Click, which reapplies this exact filter after the template
            // designer closes instead of calling Refresh.
            ReportManager.reportfilter = data.DefaultView.RowFilter;

            // Shows caption when the first position of cbLanguage is selected and caption2 for any
            // other position. The choice follows the combo's position, not its Value.
            if (this.cbLanguage.SelectedIndex == 0)
            {
                this.DGridReport.FieldLayouts[0].Fields["caption2"].Visibility = Visibility.Collapsed;
                this.DGridReport.FieldLayouts[0].Fields["caption"].Visibility = Visibility.Visible;
            }
            else
            {
                this.DGridReport.FieldLayouts[0].Fields["caption"].Visibility = Visibility.Collapsed;
                this.DGridReport.FieldLayouts[0].Fields["caption2"].Visibility = Visibility.Visible;
            }

            // Cleared only at the end, so that the combo changes made above did not start nested
            // refreshes.
            this.isRefreshing = false;
        }

        /// <summary>
        /// The user control_ loaded.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // In the designer there is no ReportManager data or printer list to read, so setup
            // stops here.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // A StartupBase.M_LAN value of "V" picks the Vietnamese texts; any other value picks
            // English.
            this.lblTitlePrint.Text = StartupBase.M_LAN.Equals("V") ? "Tiêu đề in" : "Title";
            this.btnSave.Content = StartupBase.M_LAN.Equals("V") ? "_Lưu tiêu đề" : "_Save title";

            // Looks up the menu command behind StartupBase.Menu_Id. A non-empty ma_ct relabels the
            // grid and the window and is kept in the static Ma_ct.
            DataRow localCommand = LorlaNor.SysFunc.GetCommandInfo(StartupBase.Menu_Id);
            if (localCommand != null)
            {
                Ma_ct = localCommand["ma_ct"].ToString().Trim();
                if (Ma_ct != "")
                {
                    this.DGridReport.FieldLayouts[0].Fields["caption"].Label = "Mẫu chứng từ";
                    this.DGridReport.FieldLayouts[0].Fields["caption2"].Label = "Mẫu chứng từ";

                    // FindParent walks up the tree, so the window title changes only when the
                    // control already sits inside a Window.
                    var win = DalnoLio.Form.FindParent<Window>(this);
                    if (win != null) win.Title = "Danh sách mẫu chứng từ";

                    if (StartupBase.M_LAN != "V")
                    {
                        // Queued at Background priority, so it runs after the current loading work
                        // and replaces the Vietnamese labels and title just set.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            this.DGridReport.FieldLayouts[0].Fields["caption"].Label = "Voucher form";
                            this.DGridReport.FieldLayouts[0].Fields["caption2"].Label = "Voucher form";
                            if (win != null) win.Title = "Voucher form list";
                        }));
                    }
                }
            }

            // Fills cbKindPrinter with every installed printer name, using the name as both the
            // text and the Value.
            foreach (string s in PrinterSettings.InstalledPrinters)
            {
                ExComboBoxDataItem item = new ExComboBoxDataItem();
                item.DisplayText = s;
                item.Value = s;

                this.cbKindPrinter.ItemsProvider.Items.Add(item);
            }

            // The first row of ReportManager.dtdmbcuser names the last used template (id) and its
            // printer. The lan and mau of the matching row preselect the combos. Rows whose hidden
            // is "1" are skipped, and the loop stops at the first id match.
            if (ReportManager.dtdmbcuser.Rows.Count > 0)
            {
                foreach (DataRow row in ReportManager.dt.Rows)
                {
                    if (row["hidden"].ToString().Trim() == "1")
                    {
                        continue;
                    }

                    if (row["id"].ToString().Equals(ReportManager.dtdmbcuser.Rows[0]["id"].ToString()))
                    {
                        // Positions set here are 0 for 'Việt', 1 for 'Anh' and 2 for ' Việt -
                        // Anh'. A lan that matches none of them leaves the selection unchanged.
                        if (row["lan"].ToString().Equals("Việt"))
                        {
                            this.cbLanguage.SelectedIndex = 0;
                        }
                        else if (row["lan"].ToString().Equals("Anh"))
                        {
                            this.cbLanguage.SelectedIndex = 1;
                        }
                        else if (row["lan"].ToString().Equals(" Việt - Anh"))
                        {
                            this.cbLanguage.SelectedIndex = 2;
                        }

                        // Position 0 for 'VND' and 1 for 'Ngoại tệ'; any other mau leaves the
                        // selection unchanged.
                        if (row["mau"].ToString().Equals("VND"))
                        {
                            this.cbKindMoney.SelectedIndex = 0;
                        }
                        else if (row["mau"].ToString().Equals("Ngoại tệ"))
                        {
                            this.cbKindMoney.SelectedIndex = 1;
                        }

                        break;
                    }
                }

                // find combo printer
                for (int i = 0; i < this.cbKindPrinter.ItemsProvider.Items.Count; i ++)
                {
                    var item = this.cbKindPrinter.ItemsProvider.Items[i] as ExComboBoxDataItem;
                    if (ReportManager.dtdmbcuser.Rows[0]["printer"].ToString().Equals(item.Value))
                    {
                        this.cbKindPrinter.SelectedIndex = i;
                    }
                }
            }

            // If no saved printer matched, this falls back to the system default printer, and
            // after that to the first installed printer.
            if (this.cbKindPrinter.SelectedIndex == -1)
            {
                var defaultPrinter = this.GetDefaultPrinter();
                if (!string.IsNullOrEmpty(defaultPrinter))
                {
                    for (int i = 0; i < this.cbKindPrinter.ItemsProvider.Items.Count; i++)
                    {
                        var item = this.cbKindPrinter.ItemsProvider.Items[i] as ExComboBoxDataItem;
                        if (defaultPrinter.Equals(item.Value))
                        {
                            this.cbKindPrinter.SelectedIndex = i;
                        }
                    }
                }
            }

            if (this.cbKindPrinter.SelectedIndex == -1)
            {
                if (this.cbKindPrinter.ItemsProvider.Items.Count > 0)
                {
                    this.cbKindPrinter.SelectedIndex = 0;
                }
            }

            // Makes sure both combos have a selection before Refresh reads their Value.
            if (this.cbLanguage.SelectedIndex == -1)
            {
                this.cbLanguage.SelectedIndex = 0;
            }

            if (this.cbKindMoney.SelectedIndex == -1)
            {
                this.cbKindMoney.SelectedIndex = 0;
            }

            // Refresh runs before the handlers are attached, so the selections made above do not
            // set off extra refreshes. Unloaded detaches the same handlers, so the next Loaded
            // attaches them once, not twice.
            this.Refresh();
            this.cbLanguage.SelectedItemChanged += cb_SelectedItemChanged;
            this.cbKindMoney.SelectedItemChanged += cb_SelectedItemChanged;

            #region
            // A one-shot switch: the flag is cleared after use, so only the first load after
            // ReportManager.isActiveReportUNC is set applies the first row of _dtReportUNC. Both
            // columns must hold integer text for int.Parse, and their values are used as combo
            // positions. The handlers are attached by now, so each change runs
            // cb_SelectedItemChanged and a refresh.
            if (ReportManager.isActiveReportUNC)
            {
                ReportManager.setActiveReportUNC();
                if (ReportManager._dtReportUNC != null && ReportManager._dtReportUNC.Rows.Count > 0)
                {
                    this.cbLanguage.SelectedIndex = int.Parse(ReportManager._dtReportUNC.Rows[0]["lan"].ToString());
                    this.cbKindMoney.SelectedIndex = int.Parse(ReportManager._dtReportUNC.Rows[0]["mau"].ToString());
                }
                ReportManager.isActiveReportUNC = false;
            }
            #endregion
            // Queued at Background priority so the grid already holds the records from the Refresh
            // above. When the control is hosted, it activates the record whose id matches the
            // first row of dtdmbcuser, falls back to the first record if none is active, and
            // brings the host window forward.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (this.ParentWindow != null)
                {
                    for (int i = 0; i < this.XGReport.Records.Count; i ++)
                    {
                        // The loop keeps going after a match, so with repeated ids the last
                        // matching record stays active.
                        if(ReportManager.dtdmbcuser.Rows.Count > 0 && (this.XGReport.Records[i] as DataRecord).Cells["id"].Value.ToString().Equals(ReportManager.dtdmbcuser.Rows[0]["id"].ToString()))
                        {
                            this.XGReport.ActiveRecord = this.XGReport.Records[i];
                        }
                    }

                    if (this.XGReport.ActiveRecord == null)
                    {
                        if (this.XGReport.Records.Count > 0)
                        {
                            this.XGReport.ActiveRecord = this.XGReport.Records[0];
                        }
                    }

                    this.ParentWindow.Activate();

                    // Ties the signature flags in ReportManager to the host window's lifetime: a
                    // click resets them, Closing may cancel once, and Closed resets them.
                    this.ParentWindow.Closing += ParentWindow_Closing;
                    this.ParentWindow.Closed += ParentWindow_Closed;

                    this.ParentWindow.PreviewMouseLeftButtonDown += ParentWindow_PreviewMouseLeftButtonDown;
                }
            }));            
        }

        /// <summary>
        /// Any left click inside the host window clears ReportManager.stringSignature and
        /// isSignatureCancel. The guard in ParentWindow_Closing therefore applies only to a close
        /// that follows a cancelled signature with no click in between.
        /// </summary>
        private void ParentWindow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var originalSource = e.OriginalSource as IInputElement;
            if (originalSource != null)
            {
                ReportManager.stringSignature = string.Empty;
                ReportManager.isSignatureCancel = false;
            }
        }

        /// <summary>
        /// Cancels one close attempt when a signature was cancelled and none was captured, then
        /// clears both flags so the next attempt goes through. Example: with isSignatureCancel true
        /// and stringSignature empty, the first close is cancelled and the second one closes.
        /// </summary>
        private void ParentWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (ReportManager.isSignatureCancel && string.IsNullOrEmpty(ReportManager.stringSignature))
            {
                ReportManager.stringSignature = string.Empty;
                ReportManager.isSignatureCancel = false;
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Resets the static signature state once the window has closed, so the next window starts
        /// without a leftover cancel.
        /// </summary>
        private void ParentWindow_Closed(object sender, EventArgs e)
        {
            ReportManager.stringSignature = string.Empty;
            ReportManager.isSignatureCancel = false;
        }

        /// <summary>
        /// The user control_ unloaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            // Detaches the handlers attached in UserControl_Loaded, so a later Loaded attaches
            // them only once.
            this.cbLanguage.SelectedItemChanged -= cb_SelectedItemChanged;
            this.cbKindMoney.SelectedItemChanged -= cb_SelectedItemChanged;
        }

        /// <summary>
        /// The get default printer.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private string GetDefaultPrinter()
        {
            // contruct a printersettings class
            // to default.
            PrinterSettings settings = new PrinterSettings();

            // for each printer name in the printername's collection
            foreach (string s in PrinterSettings.InstalledPrinters)
            {
                // Assigning PrinterName makes IsDefaultPrinter report on that printer. The first
                // default found is returned, and an empty string comes back when no printer is
                // installed or none is the default.
                settings.PrinterName = s;
                if (settings.IsDefaultPrinter) // if it's th default, return the name
                {
                    return s;
                }
            }

            // else return an empty string
            return string.Empty;
        }

        /// <summary>
        /// The btn insert_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void BtnInsert_Click(object sender, RoutedEventArgs e)
        {
            // Lets the host fill DSource before it is used below.
            if (this.PrepairDesignDsSource != null)
            {
                this.PrepairDesignDsSource(this, new EventArgs());
            }

            // Loads ReportManager from DSource when it is set; otherwise the data already in
            // ReportManager is kept.
            if (this.DSource != null)
            {
                ReportManager.InitDataReportManager(this.DSource);
            }

            // Reorders the shared data set so that the designer gets its tables in TableOrder.
            this.SetOrderForDataSet();

            
            FrmListTemplate _frm = new FrmListTemplate();
            _frm.IsModify = this.IsModify;
            // For voucher commands the dialog gets voucher headers. The English texts are queued,
            // and because ShowDialog runs its own message loop they are applied while the dialog
            // is open.
            if (Ma_ct != "")
            {
                _frm.TabMain.Header = "Mẫu chứng từ";
                _frm.Title = "Danh sách mẫu chứng từ";

                if (StartupBase.M_LAN != "V")
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        _frm.TabMain.Header = "Voucher form";
                        _frm.Title = "Voucher form list";
                    }));
                }
            }

            // Blocks until the template list dialog is closed.
            _frm.ShowDialog();

            // Nothing is rebound when ReportManager.dt has no lan column or no rows.
            if (!ReportManager.dt.Columns.Contains("lan") || ReportManager.dt.Rows.Count == 0)
            {
                return;
            }

            // A new copy with the same sort as in Refresh, so the grid shows the rows as they
            // stand after the dialog closed.
            var data = ReportManager.dt.Copy();
            data.DefaultView.Sort = "lan desc,mau desc";

            // Reuses the filter that Refresh saved in ReportManager.reportfilter, so the combo
            // items are not updated here.
            data.DefaultView.RowFilter = ReportManager.reportfilter;
            this.XGReport.DataSource = null;
            this.XGReport.DataSource = data.DefaultView;

            // Once the grid has generated records, this reselects the template named by the first
            // row of dtdmbcuser, or else the first record.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                for (int i = 0; i < this.XGReport.Records.Count; i++)
                {
                    if (ReportManager.dtdmbcuser.Rows.Count > 0 && (this.XGReport.Records[i] as DataRecord).Cells["id"].Value.ToString().Equals(ReportManager.dtdmbcuser.Rows[0]["id"].ToString()))
                    {
                        this.XGReport.ActiveRecord = this.XGReport.Records[i];
                    }
                }

                if (this.XGReport.ActiveRecord == null)
                {
                    if (this.XGReport.Records.Count > 0)
                    {
                        this.XGReport.ActiveRecord = this.XGReport.Records[0];
                    }
                }
            }));
        }

        /// <summary>
        /// The x g template report_ preview mouse double click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void XGTemplateReport_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double clicks outside a record's cell area, such as on headers or scroll bars, are
            // ignored.
            if (Utilities.GetAncestorFromType(e.OriginalSource as DependencyObject, typeof(DataRecordCellArea), true) == null)
            {
                return;
            }

            // A host that subscribes to ReportPreviewMouseDoubleClick takes over the preview. The
            // use is then recorded through UpdateDmbcuser with the active id and the printer name,
            // but only when the control sits inside a Form. Without a subscriber, V_Xem previews
            // directly.
            if (this.ReportPreviewMouseDoubleClick != null)
            {
                this.ReportPreviewMouseDoubleClick(sender, e);
                var ctrlParent = Utilities.GetAncestorFromType(this, typeof(Form), true);
                if (ctrlParent != null)
                {
                    ReportManager.UpdateDmbcuser(Data.ToInt((this.XGReport.ActiveRecord as DataRecord).Cells["id"].Value), this.cbKindPrinter.Text);
                }
            }
            else
            {
                this.V_Xem();
            }
        }


        public void huyEvent()
        {
            // After this call, double clicks on the grid neither preview nor raise
            // ReportPreviewMouseDoubleClick.
            this.DGridReport.PreviewMouseDoubleClick -= XGTemplateReport_PreviewMouseDoubleClick;
        }

        /// <summary>
        /// The v_ xuat pdf.
        /// </summary>
        /// <param name="filename">
        /// The filename.
        /// </param>
        public void V_XuatPdf(string filename, IntPtr windowHandle)
        {
            // An empty subReports makes the full overload fall back to the row's refreport column;
            // the empty bandtypeforadd is passed on as it is.
            this.V_XuatPdf(filename, windowHandle, "", "");
        }


        /// <summary>
        /// Exports the selected template to a signed PDF at a path chosen in a save dialog, then
        /// opens the file. subReports overrides the row's refreport when it is non-empty, and
        /// bandtypeforadd is handed to ClsReport.ExportPdfAndSign.
        /// </summary>
        public void V_XuatPdf(string filename, IntPtr windowHandle, string subReports,string bandtypeforadd)
        {
            try
            {
                // Without an active record the method does nothing.
                if (this.XGReport.ActiveRecord != null)
                {
                    // Reloads ReportManager from DSource, or from its own DataSetReport when
                    // DSource is null.
                    if (this.DSource != null)
                    {
                        ReportManager.InitDataReportManager(this.DSource);
                    }
                    else
                    {
                        if (ReportManager.DataSetReport != null)
                        {
                            ReportManager.InitDataReportManager(ReportManager.DataSetReport);
                        }
                    }
                    // The path may list several template files separated by '|'; the first one is
                    // the main template.
                    var path = ReportManager.GetPathTemplateReport(this.XGReport.ActiveRecord as DataRecord);
                    var dataRow = (this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                    QuickReport.GenReport(path);
                    if (!string.IsNullOrEmpty(path))
                    {
                        // Fetches each template file. The file name without its extension is
                        // compared with the row's report column: a match uses the row's own id,
                        // and otherwise ReportLib.GetID finds an id for that name. Example:
                        // "T\HD01.rpt|T\HD01A.rpt" with report "HD01" uses the row id for HD01 and
                        // GetID for HD01A. A segment without '.' makes Substring throw, which ends
                        // in the catch.
                        var _path_temp = path.Split('|');
                        for (int i = 0; i < _path_temp.Length; i++)
                        {
                            string _path = _path_temp[i];
                            var _pathArr = _path.Split('\\');
                            var _paths = _pathArr[_pathArr.Length - 1].Substring(0, _pathArr[_pathArr.Length - 1].LastIndexOf('.'));
                            string _idRptView = string.Empty;
                            if (_paths.Equals(dataRow["report"].ToString().Trim()))
                            {
                                _idRptView = dataRow["id"].ToString();
                            }
                            else
                            {
                                _idRptView = ReportLib.GetID(dataRow["id"].ToString(), _paths);
                            }

                            // An empty id leaves that template file untouched.
                            if (!string.IsNullOrEmpty(_idRptView))
                            {
                                ReportLib.GetTemplateBC(_idRptView, _path);
                            }
                        }

                        // Only the first path is checked; if that file is missing, message -815 is
                        // shown instead of exporting.
                        if (File.Exists(path.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as ClsReport).IsNd51 = dataRow["nd51"].ToString().Equals("1");
                            var ds = ReportManager.DataSetReport;
                            // Currency conversion runs only for non-voucher use inside a host
                            // window when the row's mau is "1". The set returned by
                            // ChangeMa_nt0DataReportManager is the one exported.
                            if (!this.IsVoucher && this.ParentWindow != null)
                            {
                                if (dataRow["mau"].ToString().Equals("1"))
                                {
                                    ds = ReportManager.ChangeMa_nt0DataReportManager(ds, StartupBase.SysObj);
                                }
                            }

                            this.SetOrderForDataSet();

                            // The default file name is the row's title plus the current short
                            // date, with '/' replaced by '-' because a slash cannot appear in a
                            // file name; the text then passes through Cat_Dau. A filename given by
                            // the caller replaces both title and date.
                            var saveFile = new System.Windows.Forms.SaveFileDialog();
                            var fullPath = string.Empty;
                            if (string.IsNullOrEmpty(filename))
                            {
                                fullPath = LorlaNor.SysFunc.Cat_Dau(dataRow["title"].ToString() + " (" + DateTime.Now.Date.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern).Replace("/", "-") + ")");
                            }
                            else
                                fullPath = filename;

                            // RemoveSpecialCharacter is applied to both the generated name and a
                            // name given by the caller.
                            fullPath = LorlaNor.SysFunc.RemoveSpecialCharacter(fullPath);

                            saveFile.FileName = fullPath;
                            saveFile.Filter = "Acrobat files (*.pdf)|*.pdf";
                            saveFile.RestoreDirectory = true;

                            // Cancelling the save dialog ends the export without any certificate
                            // lookup or signing.
                            if (saveFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                fullPath = saveFile.FileName;

                                // Chữ ký số
                                X509Store storeSign = new X509Store(StoreLocation.CurrentUser);
                                // Opens the current user's personal certificate store read-only;
                                // only thumbprints are taken from it.
                                storeSign.Open(OpenFlags.ReadOnly);

                                // The thumbprint saved in the system variable M_CERTIFICATE is
                                // used if a certificate with exactly that thumbprint is in the
                                // store. local records that no thumbprint was saved and is passed
                                // on to ExportPdfAndSign.
                                string thumprint = StartupBase.SysObj.GetSysVar("M_CERTIFICATE").ToString();
                                var thumprint2 = string.Empty; // Xac nhan chu ky nao duoc thi lay
                                bool local = string.IsNullOrEmpty(thumprint);

                                if (!string.IsNullOrEmpty(thumprint))
                                {
                                    var enumerator = storeSign.Certificates.GetEnumerator();
                                    // String.Equals is case-sensitive, so the saved value must
                                    // match the store's upper-case thumbprint text exactly.
                                    while (enumerator.MoveNext())
                                    {
                                        X509Certificate2 cert = enumerator.Current;
                                        if (cert.Thumbprint.Equals(thumprint))
                                        {
                                            thumprint2 = cert.Thumbprint;
                                        }
                                    }
                                }

                                // Lay chu ky thuc thu
                                if (string.IsNullOrEmpty(thumprint2))
                                {
                                    // When there is no saved match, the user picks one certificate
                                    // from the store. The choice is saved in M_CERTIFICATE for the
                                    // next export. Cancelling leaves thumprint2 empty, so nothing
                                    // is exported.
                                    X509Certificate2Collection certList = X509Certificate2UI.SelectFromCollection(
                                    storeSign.Certificates,
                                      null, // Dialog title        
                                      null, // Dialog message      
                                      X509SelectionFlag.SingleSelection);
                                    if (certList.Count == 1)
                                    {
                                        thumprint2 = certList[0].Thumbprint;
                                        StartupBase.SysObj.SetSysvar("M_CERTIFICATE", thumprint2);
                                    }
                                }

                                if (!string.IsNullOrEmpty(thumprint2))
                                {
                                    // check chung thu                                    
                                    if (!(ReportManager.ReportObj as ClsReport).checkCertthumprint(thumprint2))
                                    {
                                        // A certificate that checkCertthumprint rejects is also
                                        // cleared from M_CERTIFICATE, so the next export asks
                                        // again.
                                        ExMessageBox.Show(-816, "Chứng thư truyền lên không đúng với chứng thư công ty đăng ký trên hệ thống!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        StartupBase.SysObj.SetSysvar("M_CERTIFICATE", string.Empty);

                                        storeSign.Close();

                                        return;
                                    }

                                    // An empty subReports falls back to the row's refreport
                                    // column.
                                    if (string.IsNullOrEmpty(subReports))
                                        subReports = dataRow["refreport"].ToString();

                                    (ReportManager.ReportObj as ClsReport).ExportPdfAndSign(path, ds, dataRow["title"].ToString(), Convert.ToInt16(dataRow["mau_tu_in"]), this.IsModify, subReports, ReportManager.dt, dataRow["lan"].ToString(), fullPath, thumprint2, local, dataRow["pre_show"].ToString(),bandtypeforadd, Report.Printing.GetValue("M_MA_DVCS"));

                                    // Brings this window back to the front only when no thumbprint
                                    // was saved before the export began.
                                    if (local)
                                        Window.GetWindow(this).Activate();

                                    // Opens the exported file through Process.Start if the export
                                    // wrote it.
                                    if (File.Exists(fullPath))
                                        Process.Start(fullPath);
                                }
                            }
                        }
                        else
                        {
                            ExMessageBox.Show(-815, "Mẫu report ngài chọn không tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure shows message -820 and then the exception text.
                ExMessageBox.Show(-820, "Mẫu report ngài chọn không hợp quy định!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Exports the selected template to a PDF at filename, with no save dialog and no
        /// signature. Unlike V_XuatPdf, it reloads ReportManager only from DSource and passes false
        /// in the slot where V_XuatPdf_LT passes local. Template fetching, the existence check and
        /// currency conversion follow the same steps.
        /// </summary>
        public void V_XuatPdf2(string filename, IntPtr windowHandle)
        {
            try
            {
                if (this.XGReport.ActiveRecord != null)
                {
                    if (this.DSource != null)
                    {
                        ReportManager.InitDataReportManager(this.DSource);
                    }
                    var path = ReportManager.GetPathTemplateReport(this.XGReport.ActiveRecord as DataRecord);
                    var dataRow = (this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                    QuickReport.GenReport(path);
                    if (!string.IsNullOrEmpty(path))
                    {
                        var _path_temp = path.Split('|');
                        for (int i = 0; i < _path_temp.Length; i++)
                        {
                            string _path = _path_temp[i];
                            var _pathArr = _path.Split('\\');
                            var _paths = _pathArr[_pathArr.Length - 1].Substring(0, _pathArr[_pathArr.Length - 1].LastIndexOf('.'));
                            string _idRptView = string.Empty;
                            if (_paths.Equals(dataRow["report"].ToString().Trim()))
                            {
                                _idRptView = dataRow["id"].ToString();
                            }
                            else
                            {
                                _idRptView = ReportLib.GetID(dataRow["id"].ToString(), _paths);
                            }

                            if (!string.IsNullOrEmpty(_idRptView))
                            {
                                ReportLib.GetTemplateBC(_idRptView, _path);
                            }
                        }

                        if (File.Exists(path.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as ClsReport).IsNd51 = dataRow["nd51"].ToString().Equals("1");
                            var ds = ReportManager.DataSetReport;
                            // The same conversion rule as in V_XuatPdf: only for non-voucher use
                            // inside a host window when mau is "1".
                            if (!this.IsVoucher && this.ParentWindow != null)
                            {
                                if (dataRow["mau"].ToString().Equals("1"))
                                {
                                    ds = ReportManager.ChangeMa_nt0DataReportManager(ds, StartupBase.SysObj);
                                }
                            }

                            this.SetOrderForDataSet();

                            (ReportManager.ReportObj as ClsReport).ExportPdf(path, ds, dataRow["title"].ToString(), Convert.ToInt16(dataRow["mau_tu_in"]), this.IsModify, dataRow["refreport"].ToString(), ReportManager.dt, dataRow["lan"].ToString(), filename, false, dataRow["pre_show"].ToString(), Report.Printing.GetValue("M_MA_DVCS"));
                        }
                        else
                        {
                            ExMessageBox.Show(-815, "Mẫu report ngài chọn không tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExMessageBox.Show(-820, "Mẫu report ngài chọn không hợp quy định!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Exports the selected template to a PDF inside folderPath, with no dialog and no
        /// signature. The name is filename, or else the row's title plus the current short date; it
        /// passes through Cat_Dau and RemoveSpecialCharacter before it is joined to the folder.
        /// </summary>
        public void V_XuatPdf_LT(string folderPath, string filename, IntPtr windowHandle)
        {
            try
            {
                if (this.XGReport.ActiveRecord != null)
                {

                    // Reloads ReportManager from DSource, or from its current DataSetReport when
                    // DSource is null.
                    if (this.DSource != null)
                    {
                        ReportManager.InitDataReportManager(this.DSource);
                    }
                    else
                    {
                        if (ReportManager.DataSetReport != null)
                        {
                            ReportManager.InitDataReportManager(ReportManager.DataSetReport);
                        }
                    }
                    var path = ReportManager.GetPathTemplateReport(this.XGReport.ActiveRecord as DataRecord);
                    var dataRow = (this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                    QuickReport.GenReport(path);
                    if (!string.IsNullOrEmpty(path))
                    {
                        var _path_temp = path.Split('|');
                        for (int i = 0; i < _path_temp.Length; i++)
                        {
                            string _path = _path_temp[i];
                            var _pathArr = _path.Split('\\');
                            var _paths = _pathArr[_pathArr.Length - 1].Substring(0, _pathArr[_pathArr.Length - 1].LastIndexOf('.'));
                            string _idRptView = string.Empty;
                            if (_paths.Equals(dataRow["report"].ToString().Trim()))
                            {
                                _idRptView = dataRow["id"].ToString();
                            }
                            else
                            {
                                _idRptView = ReportLib.GetID(dataRow["id"].ToString(), _paths);
                            }

                            if (!string.IsNullOrEmpty(_idRptView))
                            {
                                ReportLib.GetTemplateBC(_idRptView, _path);
                            }
                        }

                        if (File.Exists(path.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as ClsReport).IsNd51 = dataRow["nd51"].ToString().Equals("1");
                            var ds = ReportManager.DataSetReport;
                            if (!this.IsVoucher && this.ParentWindow != null)
                            {
                                if (dataRow["mau"].ToString().Equals("1"))
                                {
                                    ds = ReportManager.ChangeMa_nt0DataReportManager(ds, StartupBase.SysObj);
                                }
                            }

                            this.SetOrderForDataSet();
                            
                            string fullPath = string.Empty;
                            if (string.IsNullOrEmpty(filename))
                            {
                                fullPath = LorlaNor.SysFunc.Cat_Dau(dataRow["title"].ToString() + " (" + DateTime.Now.Date.ToString(Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern) + ")");
                            }
                            else
                                fullPath = filename;

                            fullPath = LorlaNor.SysFunc.RemoveSpecialCharacter(fullPath);
                            // Joined with a single backslash and a .pdf extension: folder D:\Out
                            // and name HD1 give D:\Out\HD1.pdf.
                            fullPath = string.Format("{0}\\{1}.pdf", folderPath, fullPath);

                            string thumprint = StartupBase.SysObj.GetSysVar("M_CERTIFICATE").ToString();
                            var thumprint2 = string.Empty;                          
                            // local is true when no certificate thumbprint is saved. It is passed
                            // to ExportPdf and also decides whether this window is brought forward
                            // afterwards.
                            bool local = string.IsNullOrEmpty(thumprint);

                            (ReportManager.ReportObj as ClsReport).ExportPdf(path, ds, dataRow["title"].ToString(), Convert.ToInt16(dataRow["mau_tu_in"]), this.IsModify, dataRow["refreport"].ToString(), ReportManager.dt, dataRow["lan"].ToString(), fullPath, local, dataRow["pre_show"].ToString(), Report.Printing.GetValue("M_MA_DVCS"));
                            if (local)
                                Window.GetWindow(this).Activate();

                        }
                        else
                        {
                            ExMessageBox.Show(-815, "Mẫu report ngài chọn không tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExMessageBox.Show(-820, "Mẫu report ngài chọn không hợp quy định!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                MessageBox.Show(ex.Message);
            }
        }    

        /// <summary>
        /// The v_ preview.
        /// </summary>
        public void V_Xem()
        {
            try
            {
                if (this.XGReport.ActiveRecord != null)
                {
                    // Reloads ReportManager from DSource, or from its current DataSetReport when
                    // DSource is null.
                    if (this.DSource != null)
                    {
                        ReportManager.InitDataReportManager(this.DSource);
                    }
                    else
                    {
                        if (ReportManager.DataSetReport != null)
                        {
                            ReportManager.InitDataReportManager(ReportManager.DataSetReport);
                        }
                    }
                    var path = ReportManager.GetPathTemplateReport(this.XGReport.ActiveRecord as DataRecord);
                    var dataRow = (this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;

                    // A template whose is_signature is "1" needs a value in the Signature column
                    // of the first TableSysObject row. When that value is blank,
                    // ReportManager.GetSignature is asked for one, and a false result cancels the
                    // preview without a message. A data set without TableSysObject ends in the
                    // catch.
                    if (dataRow["is_signature"].ToString().Equals("1") && string.IsNullOrEmpty(ReportManager.DataSetReport.Tables["TableSysObject"].Rows[0]["Signature"].ToString().Trim()))
                    {
                        if (!ReportManager.GetSignature())
                        {
                            return;
                        }
                    }



                    QuickReport.GenReport(path);
                    if (!string.IsNullOrEmpty(path))
                    {
                        // Fetches each '|'-separated template as V_XuatPdf does: a file named like
                        // the row's report uses the row id, and otherwise ReportLib.GetID supplies
                        // one.
                        var _path_temp = path.Split('|');

                        for (int i = 0; i < _path_temp.Length; i++)
                        {
                            string _path = _path_temp[i];
                            var _pathArr = _path.Split('\\');
                            var _paths = _pathArr[_pathArr.Length - 1].Substring(0, _pathArr[_pathArr.Length - 1].LastIndexOf('.'));

                            string _idRptView = string.Empty;
                            if (_paths.Equals(dataRow["report"].ToString().Trim()))
                            {
                                _idRptView = dataRow["id"].ToString();
                            }
                            else
                            {
                                _idRptView = ReportLib.GetID(dataRow["id"].ToString(), _paths);
                            }
    
                            if (!string.IsNullOrEmpty(_idRptView))
                            {
                                ReportLib.GetTemplateBC(_idRptView, _path);
                            }
                        }

                        if (File.Exists(path.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as ClsReport).IsNd51 = dataRow["nd51"].ToString().Equals("1");

                            // Tables are reordered first, then QuickReport.SwitchDataSet picks the
                            // data set for this path and title, and the currency conversion works
                            // on that result.
                            this.SetOrderForDataSet();
                            var ds = QuickReport.SwitchDataSet(path, ReportManager.DataSetReport, dataRow["title"].ToString());

                            if (!this.IsVoucher && this.ParentWindow != null)
                            {
                                if (dataRow["mau"].ToString().Equals("1"))
                                {
                                    ds = ReportManager.ChangeMa_nt0DataReportManager(ds, StartupBase.SysObj);
                                }
                            }

                            // Without ReportManager.DataAdapterReport, the overload taking a bool
                            // and pre_show is used, with false in the slot that V_Xem(bool) fills
                            // with isShowDialog. With an adapter, its SelectCommand text is passed
                            // instead.
                            if (ReportManager.DataAdapterReport == null)
                            {
                                (ReportManager.ReportObj as ClsReport).ViewReport(path, ds, dataRow["title"].ToString(), false, Convert.ToInt16((((this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView))["mau_tu_in"]), this.IsModify, ((this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["refreport"].ToString(), ReportManager.dt, ((this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["lan"].ToString(), this.cbKindPrinter.Text, ((this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["pre_show"].ToString(), Report.Printing.GetValue("M_MA_DVCS"));
                            }
                            else
                            {
                                (ReportManager.ReportObj as ClsReport).ViewReport(path, ds, dataRow["title"].ToString(), ReportManager.DataAdapterReport.SelectCommand.CommandText, Convert.ToInt16(dataRow["mau_tu_in"]), this.IsModify, dataRow["refreport"].ToString(), ReportManager.dt, dataRow["lan"].ToString(), this.cbKindPrinter.Text, Report.Printing.GetValue("M_MA_DVCS"));
                            }

                            (ReportManager.ReportObj as ClsReport).Action("ACT");

                            // Records the template and printer as last used only when the control
                            // sits inside a Form.
                            var ctrlParent = Utilities.GetAncestorFromType(this, typeof(Form), true);
                            if (ctrlParent != null)
                            {
                                ReportManager.UpdateDmbcuser(Data.ToInt((this.XGReport.ActiveRecord as DataRecord).Cells["id"].Value), this.cbKindPrinter.Text);
                            }

                            // For non-voucher use, the host window closes once the preview has
                            // been started.
                            if (!this.IsVoucher && this.ParentWindow != null)
                            {
                                this.ParentWindow.Close();
                            }
                        }
                        else
                        {
                            ExMessageBox.Show(-815, "Mẫu report ngài chọn không tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExMessageBox.Show(-820, "Mẫu report ngài chọn không hợp quy định!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The same preview steps as V_Xem, except that ReportManager is reloaded only from DSource
        /// and messages -825 and -830 are used. Returns true only when the preview path runs to its
        /// end. A missing record, empty path, refused signature, missing file or exception returns
        /// false.
        /// </summary>
        public bool V_Xem2()
        {
            bool success = false;

            try
            {
                if (this.XGReport.ActiveRecord != null)
                {
                    // Unlike V_Xem, nothing is reloaded when DSource is null; the data already in
                    // ReportManager is used.
                    if (this.DSource != null)
                    {
                        ReportManager.InitDataReportManager(this.DSource);
                    }
                    var path = ReportManager.GetPathTemplateReport(this.XGReport.ActiveRecord as DataRecord);
                    var dataRow = (this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                    
                    if (dataRow["is_signature"].ToString().Equals("1") && string.IsNullOrEmpty(ReportManager.DataSetReport.Tables["TableSysObject"].Rows[0]["Signature"].ToString().Trim()))
                    {
                        if (!ReportManager.GetSignature())
                        {
                            // A refused signature returns false at once, with no message.
                            return false;
                        }
                    }

                    QuickReport.GenReport(path);
                    if (!string.IsNullOrEmpty(path))
                    {
                        var _path_temp = path.Split('|');

                        for (int i = 0; i < _path_temp.Length; i++)
                        {
                            string _path = _path_temp[i];
                            var _pathArr = _path.Split('\\');
                            var _paths = _pathArr[_pathArr.Length - 1].Substring(0, _pathArr[_pathArr.Length - 1].LastIndexOf('.'));
                            string _idRptView = string.Empty;
                            if (_paths.Equals(dataRow["report"].ToString().Trim()))
                            {
                                _idRptView = dataRow["id"].ToString();
                            }
                            else
                            {
                                _idRptView = ReportLib.GetID(dataRow["id"].ToString(), _paths);
                            }

                            if (!string.IsNullOrEmpty(_idRptView))
                            {
                                ReportLib.GetTemplateBC(_idRptView, _path);
                            }
                        }

                        if (File.Exists(path.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as ClsReport).IsNd51 = dataRow["nd51"].ToString().Equals("1");
                            this.SetOrderForDataSet();
                            var ds = QuickReport.SwitchDataSet(path, ReportManager.DataSetReport, dataRow["title"].ToString());

                            if (!this.IsVoucher && this.ParentWindow != null)
                            {
                                if (dataRow["mau"].ToString().Equals("1"))
                                {
                                    ds = ReportManager.ChangeMa_nt0DataReportManager(ds, StartupBase.SysObj);
                                }
                            }

                            if (ReportManager.DataAdapterReport == null)
                            {
                                (ReportManager.ReportObj as ClsReport).ViewReport(path, ds, dataRow["title"].ToString(), false, Convert.ToInt16(dataRow["mau_tu_in"]), this.IsModify, dataRow["refreport"].ToString(), ReportManager.dt, dataRow["lan"].ToString(), this.cbKindPrinter.Text, dataRow["pre_show"].ToString(), Report.Printing.GetValue("M_MA_DVCS"));
                            }
                            else
                            {
                                (ReportManager.ReportObj as ClsReport).ViewReport(path, ds, dataRow["title"].ToString(), ReportManager.DataAdapterReport.SelectCommand.CommandText, Convert.ToInt16(dataRow["mau_tu_in"]), this.IsModify, dataRow["refreport"].ToString(), ReportManager.dt, dataRow["lan"].ToString(), this.cbKindPrinter.Text, Report.Printing.GetValue("M_MA_DVCS"));
                            }

                            (ReportManager.ReportObj as ClsReport).Action("ACT");

                            var ctrlParent = Utilities.GetAncestorFromType(this, typeof(Form), true);
                            if (ctrlParent != null)
                            {
                                ReportManager.UpdateDmbcuser(Data.ToInt((this.XGReport.ActiveRecord as DataRecord).Cells["id"].Value), this.cbKindPrinter.Text);
                            }

                            if (!this.IsVoucher && this.ParentWindow != null)
                            {
                                this.ParentWindow.Close();
                            }

                            success = true;
                        }
                        else
                        {
                            ExMessageBox.Show(-825, "Mẫu report ngài chọn không tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExMessageBox.Show(-830, "Mẫu report ngài chọn không hợp quy định!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                MessageBox.Show(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// The same as V_Xem, but isShowDialog is passed to ViewReport instead of false, messages
        /// -835 and -840 are used, and ReportManager is reloaded only from DSource. isShowDialog
        /// has no effect when ReportManager.DataAdapterReport is set, because that overload takes
        /// no such flag.
        /// </summary>
        public void V_Xem(bool isShowDialog)
        {
            try
            {
                if (this.XGReport.ActiveRecord != null)
                {
                    if (this.DSource != null)
                    {
                        ReportManager.InitDataReportManager(this.DSource);
                    }
                    var path = ReportManager.GetPathTemplateReport(this.XGReport.ActiveRecord as DataRecord);
                    var dataRow = (this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;

                    if (dataRow["is_signature"].ToString().Equals("1") && string.IsNullOrEmpty(ReportManager.DataSetReport.Tables["TableSysObject"].Rows[0]["Signature"].ToString().Trim()))
                    {
                        if (!ReportManager.GetSignature())
                        {
                            return;
                        }
                    }

                    QuickReport.GenReport(path);
                    if (!string.IsNullOrEmpty(path))
                    {
                        var _path_temp = path.Split('|');

                        for (int i = 0; i < _path_temp.Length; i++)
                        {
                            string _path = _path_temp[i];
                            var _pathArr = _path.Split('\\');
                            var _paths = _pathArr[_pathArr.Length - 1].Substring(0, _pathArr[_pathArr.Length - 1].LastIndexOf('.'));
                            string _idRptView = string.Empty;
                            if (_paths.Equals(dataRow["report"].ToString().Trim()))
                            {
                                _idRptView = dataRow["id"].ToString();
                            }
                            else
                            {
                                _idRptView = ReportLib.GetID(dataRow["id"].ToString(), _paths);
                            }

                            if (!string.IsNullOrEmpty(_idRptView))
                            {
                                ReportLib.GetTemplateBC(_idRptView, _path);
                            }
                        }

                        if (File.Exists(path.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as ClsReport).IsNd51 = dataRow["nd51"].ToString().Equals("1");
                            this.SetOrderForDataSet();
                            var ds = QuickReport.SwitchDataSet(path, ReportManager.DataSetReport, dataRow["title"].ToString());

                            if (!this.IsVoucher && this.ParentWindow != null)
                            {
                                if (dataRow["mau"].ToString().Equals("1"))
                                {
                                    ds = ReportManager.ChangeMa_nt0DataReportManager(ds, StartupBase.SysObj);
                                }
                            }

                            if (ReportManager.DataAdapterReport == null)
                            {
                                (ReportManager.ReportObj as ClsReport).ViewReport(path, ds, dataRow["title"].ToString(), isShowDialog, Convert.ToInt16((((this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView))["mau_tu_in"]), this.IsModify, ((this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["refreport"].ToString(), ReportManager.dt, ((this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["lan"].ToString(), this.cbKindPrinter.Text, ((this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView)["pre_show"].ToString(), Report.Printing.GetValue("M_MA_DVCS"));
                            }
                            else
                            {
                                (ReportManager.ReportObj as ClsReport).ViewReport(path, ds, dataRow["title"].ToString(), ReportManager.DataAdapterReport.SelectCommand.CommandText, Convert.ToInt16(dataRow["mau_tu_in"]), this.IsModify, dataRow["refreport"].ToString(), ReportManager.dt, dataRow["lan"].ToString(), this.cbKindPrinter.Text,  Report.Printing.GetValue("M_MA_DVCS"));
                            }

                            (ReportManager.ReportObj as ClsReport).Action("ACT");

                            var ctrlParent = Utilities.GetAncestorFromType(this, typeof(Form), true);
                            if (ctrlParent != null)
                            {
                                ReportManager.UpdateDmbcuser(Data.ToInt((this.XGReport.ActiveRecord as DataRecord).Cells["id"].Value), this.cbKindPrinter.Text);
                            }

                            if (!this.IsVoucher && this.ParentWindow != null)
                            {
                                this.ParentWindow.Close();
                            }
                        }
                        else
                        {
                            ExMessageBox.Show(-835, "Mẫu report ngài chọn không tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExMessageBox.Show(-840, "Mẫu report ngài chọn không hợp quy định!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Preview with subreports chosen by the caller: subReports, tableForSubreports and
        /// bandtypeforadd go to the ViewReport overload that takes them, in place of the row's
        /// refreport. It passes ReportManager.DataSetReport without QuickReport.SwitchDataSet and
        /// has no branch for ReportManager.DataAdapterReport.
        /// </summary>
        public void V_Xem(bool isShowDialog,string subReports, string tableForSubreports,string bandtypeforadd)
        {
            try
            {
                if (this.XGReport.ActiveRecord != null)
                {
                    if (this.DSource != null)
                    {
                        ReportManager.InitDataReportManager(this.DSource);
                    }
                    var path = ReportManager.GetPathTemplateReport(this.XGReport.ActiveRecord as DataRecord);
                    var dataRow = (this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;

                    if (dataRow["is_signature"].ToString().Equals("1") && string.IsNullOrEmpty(ReportManager.DataSetReport.Tables["TableSysObject"].Rows[0]["Signature"].ToString().Trim()))
                    {
                        if (!ReportManager.GetSignature())
                        {
                            return;
                        }
                    }

                    QuickReport.GenReport(path);
                    if (!string.IsNullOrEmpty(path))
                    {
                        var _path_temp = path.Split('|');

                        for (int i = 0; i < _path_temp.Length; i++)
                        {
                            string _path = _path_temp[i];
                            var _pathArr = _path.Split('\\');
                            var _paths = _pathArr[_pathArr.Length - 1].Substring(0, _pathArr[_pathArr.Length - 1].LastIndexOf('.'));
                            string _idRptView = string.Empty;
                            if (_paths.Equals(dataRow["report"].ToString().Trim()))
                            {
                                _idRptView = dataRow["id"].ToString();
                            }
                            else
                            {
                                _idRptView = ReportLib.GetID(dataRow["id"].ToString(), _paths);
                            }

                            if (!string.IsNullOrEmpty(_idRptView))
                            {
                                ReportLib.GetTemplateBC(_idRptView, _path);
                            }
                        }

                        if (File.Exists(path.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as ClsReport).IsNd51 = dataRow["nd51"].ToString().Equals("1");
                            var ds = ReportManager.DataSetReport;

                            if (!this.IsVoucher && this.ParentWindow != null)
                            {
                                if (dataRow["mau"].ToString().Equals("1"))
                                {
                                    ds = ReportManager.ChangeMa_nt0DataReportManager(ds, StartupBase.SysObj);
                                }
                            }

                            this.SetOrderForDataSet();

                            (ReportManager.ReportObj as ClsReport).ViewReport(path, ds, dataRow["title"].ToString(), isShowDialog, Convert.ToInt16(dataRow["mau_tu_in"]), this.IsModify, ReportManager.dt, dataRow["lan"].ToString(), this.cbKindPrinter.Text, dataRow["pre_show"].ToString(),subReports, tableForSubreports, bandtypeforadd, Report.Printing.GetValue("M_MA_DVCS"));

                            (ReportManager.ReportObj as ClsReport).Action("ACT");

                            var ctrlParent = Utilities.GetAncestorFromType(this, typeof(Form), true);
                            if (ctrlParent != null)
                            {
                                ReportManager.UpdateDmbcuser(Data.ToInt((this.XGReport.ActiveRecord as DataRecord).Cells["id"].Value), this.cbKindPrinter.Text);
                            }

                            if (!this.IsVoucher && this.ParentWindow != null)
                            {
                                this.ParentWindow.Close();
                            }
                        }
                        else
                        {
                            ExMessageBox.Show(-835, "Mẫu report ngài chọn không tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExMessageBox.Show(-840, "Mẫu report ngài chọn không hợp quy định!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Like V_Xem(bool), but it returns whether the preview ran to its end, shows -845 and
        /// -850, and does not record the last used template through UpdateDmbcuser.
        /// </summary>
        public bool V_Xem2(bool isShowDialog)
        {
            bool success = false;

            try
            {
                if (this.XGReport.ActiveRecord != null)
                {
                    if (this.DSource != null)
                    {
                        ReportManager.InitDataReportManager(this.DSource);
                    }
                    var path = ReportManager.GetPathTemplateReport(this.XGReport.ActiveRecord as DataRecord);
                    var dataRow = (this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;

                    if (dataRow["is_signature"].ToString().Equals("1") && string.IsNullOrEmpty(ReportManager.DataSetReport.Tables["TableSysObject"].Rows[0]["Signature"].ToString().Trim()))
                    {
                        if (!ReportManager.GetSignature())
                        {
                            return false;
                        }
                    }

                    QuickReport.GenReport(path);
                    if (!string.IsNullOrEmpty(path))
                    {
                        var _path_temp = path.Split('|');

                        for (int i = 0; i < _path_temp.Length; i++)
                        {
                            string _path = _path_temp[i];
                            var _pathArr = _path.Split('\\');
                            var _paths = _pathArr[_pathArr.Length - 1].Substring(0, _pathArr[_pathArr.Length - 1].LastIndexOf('.'));
                            string _idRptView = string.Empty;
                            if (_paths.Equals(dataRow["report"].ToString().Trim()))
                            {
                                _idRptView = dataRow["id"].ToString();
                            }
                            else
                            {
                                _idRptView = ReportLib.GetID(dataRow["id"].ToString(), _paths);
                            }

                            if (!string.IsNullOrEmpty(_idRptView))
                            {
                                ReportLib.GetTemplateBC(_idRptView, _path);
                            }
                        }

                        if (File.Exists(path.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as ClsReport).IsNd51 = dataRow["nd51"].ToString().Equals("1");
                            this.SetOrderForDataSet();
                            var ds = QuickReport.SwitchDataSet(path, ReportManager.DataSetReport, dataRow["title"].ToString());

                            if (!this.IsVoucher && this.ParentWindow != null)
                            {
                                if (dataRow["mau"].ToString().Equals("1"))
                                {
                                    ds = ReportManager.ChangeMa_nt0DataReportManager(ds, StartupBase.SysObj);
                                }
                            }

                            if (ReportManager.DataAdapterReport == null)
                            {
                                (ReportManager.ReportObj as ClsReport).ViewReport(path, ds, dataRow["title"].ToString(), isShowDialog, Convert.ToInt16(dataRow["mau_tu_in"]), this.IsModify, dataRow["refreport"].ToString(), ReportManager.dt, dataRow["lan"].ToString(), this.cbKindPrinter.Text, dataRow["pre_show"].ToString(), Report.Printing.GetValue("M_MA_DVCS"));
                            }
                            else
                            {
                                (ReportManager.ReportObj as ClsReport).ViewReport(path, ds, dataRow["title"].ToString(), ReportManager.DataAdapterReport.SelectCommand.CommandText, Convert.ToInt16(dataRow["mau_tu_in"]), this.IsModify, dataRow["refreport"].ToString(), ReportManager.dt, dataRow["lan"].ToString(), this.cbKindPrinter.Text, Report.Printing.GetValue("M_MA_DVCS"));
                            }
                            (ReportManager.ReportObj as ClsReport).Action("ACT");

                            var ctrlParent = Utilities.GetAncestorFromType(this, typeof(Form), true);

                            if (!this.IsVoucher && this.ParentWindow != null)
                            {
                                this.ParentWindow.Close();
                            }

                            success = true;
                        }
                        else
                        {
                            ExMessageBox.Show(-845, "Mẫu report ngài chọn không tồn tại!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExMessageBox.Show(-850, "Mẫu report ngài chọn không hợp quy định!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                MessageBox.Show(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// The v_ print.
        /// </summary>
        /// <param name="numberCopy">
        /// The number copy.
        /// </param>
        public void V_In(short numberCopy)
        {
            // Prints with save set to false.
            this.V_In(numberCopy, false);
        }

        /// <summary>
        /// The v_ print.
        /// </summary>
        /// <param name="numberCopy">
        /// The number copy.
        /// </param>
        /// <param name="save">
        /// The save.
        /// </param>
        public void V_In(short numberCopy, bool save)
        {
            // Prints numberCopy copies of the selected template to the printer named in
            // cbKindPrinter; save is passed through to ClsReport.PrintReport.
            try
            {
                if (this.XGReport.ActiveRecord != null)
                {
                    // Reloads ReportManager only when DSource is set.
                    if (this.DSource != null)
                    {
                        ReportManager.InitDataReportManager(this.DSource);
                    }
                    var path = ReportManager.GetPathTemplateReport(this.XGReport.ActiveRecord as DataRecord);
                    var dataRow = (this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;

                    // The same signature precheck as in V_Xem: a refused GetSignature ends the
                    // print without a message and leaves PrintSuccess unchanged.
                    if (dataRow["is_signature"].ToString().Equals("1") && string.IsNullOrEmpty(ReportManager.DataSetReport.Tables["TableSysObject"].Rows[0]["Signature"].ToString().Trim()))
                    {
                        if (!ReportManager.GetSignature())
                        {
                            return;
                        }
                    }

                    QuickReport.GenReport(path);
                    if (!string.IsNullOrEmpty(path))
                    {
                        var _path_temp = path.Split('|');
                        for (int i = 0; i < _path_temp.Length; i++)
                        {
                            string _path = _path_temp[i];
                            var _pathArr = _path.Split('\\');
                            var _paths = _pathArr[_pathArr.Length - 1].Substring(0, _pathArr[_pathArr.Length - 1].LastIndexOf('.'));
                            string _idRptView = string.Empty;
                            if (_paths.Equals(dataRow["report"].ToString().Trim()))
                            {
                                _idRptView = dataRow["id"].ToString();
                            }
                            else
                            {
                                _idRptView = ReportLib.GetID(dataRow["id"].ToString(), _paths);
                            }

                            if (!string.IsNullOrEmpty(_idRptView))
                            {
                                ReportLib.GetTemplateBC(_idRptView, _path);
                            }
                        }

                        // Unlike in the preview methods, tables are reordered and the data set is
                        // switched before the template file is checked.
                        this.SetOrderForDataSet();
                        var ds = QuickReport.SwitchDataSet(path, ReportManager.DataSetReport, dataRow["title"].ToString());
                        if (File.Exists(path.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as ClsReport).PrintReport(path, ds, dataRow["title"].ToString(), numberCopy, Convert.ToInt16(dataRow["mau_tu_in"]), this.IsModify, dataRow["refreport"].ToString(), ReportManager.dt, save, dataRow["lan"].ToString(), this.cbKindPrinter.Text, dataRow["pre_show"].ToString());
                            // Only mode 1 sets PrintSuccess from the print itself. The other modes
                            // always leave it false, so for them a finished print counts as done.
                            if (Convert.ToInt16(dataRow["mau_tu_in"]) != 1)
                                (ReportManager.ReportObj as ClsReport).PrintSuccess = true;

                            // Blocks the calling thread for one second after PrintReport returns
                            // and before UpdateDmbcuser records the template and printer. Here the
                            // record is written whether or not a Form hosts the control.
                            Thread.Sleep(1000);

                            ReportManager.UpdateDmbcuser(Data.ToInt((this.XGReport.ActiveRecord as DataRecord).Cells["id"].Value), this.cbKindPrinter.Text);
                        }
                        else
                        {
                            // A missing template and failures are reported with plain MessageBox
                            // texts here, not with coded ExMessageBox messages.
                            MessageBox.Show("Mẫu report ngài chọn không tồn tại", "Thông báo");
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Mẫu report ngài chọn không hợp quy định", "Thông báo");
                MessageBox.Show(ex.Message);
            }

            // After a normal print by this overload the value is true, except in mode 1, where it
            // is what PrintReport left on ClsReport. After an exception it copies whatever
            // ClsReport still holds.
            this.PrintSuccess = (ReportManager.ReportObj as ClsReport).PrintSuccess;
        }

        /// <summary>
        /// Previews the selected template through the path from
        /// ReportManager.GetPathTemplateRpt_PreviewLT. It skips QuickReport.GenReport, the
        /// signature check and currency conversion, and passes false to ViewReport.
        /// </summary>
        public void V_XemLT(string ma_ct)
        {
            try
            {
                if (this.XGReport.ActiveRecord != null)
                {
                    if (this.DSource != null)
                    {
                        ReportManager.InitDataReportManager(this.DSource);
                    }
                    var path = ReportManager.GetPathTemplateRpt_PreviewLT(this.XGReport.ActiveRecord as DataRecord);
                    var dataRow = (this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;

                    if (!string.IsNullOrEmpty(path))
                    {
                        var _path_temp = path.Split('|');
                        for (int i = 0; i < _path_temp.Length; i++)
                        {
                            string _path = _path_temp[i];
                            var _pathArr = _path.Split('\\');
                            var _paths = _pathArr[_pathArr.Length - 1].Substring(0, _pathArr[_pathArr.Length - 1].LastIndexOf('.'));
                            // Each segment's id comes from ReportLib.GetID with
                            // StartupBase.SysObj; there is no shortcut for a file named like the
                            // row's report.
                            string _idRptView = ReportLib.GetID(StartupBase.SysObj, dataRow["id"].ToString(), _paths);
                            if (!string.IsNullOrEmpty(_idRptView))
                            {
                                ReportLib.GetTemplateBC(StartupBase.SysObj, _idRptView, _path);
                            }
                        }

                        this.SetOrderForDataSet();
                        var ds = QuickReport.SwitchDataSet(path, ReportManager.DataSetReport, dataRow["title"].ToString());
                        if (File.Exists(path.Split('|')[0]))
                        {
                            (ReportManager.ReportObj as ClsReport).ViewReport(path, ds, dataRow["title"].ToString(), false, Convert.ToInt16(dataRow["mau_tu_in"]), this.IsModify, dataRow["refreport"].ToString(), ReportManager.dt, dataRow["lan"].ToString(), this.cbKindPrinter.Text, dataRow["pre_show"].ToString(), Report.Printing.GetValue("M_MA_DVCS"));

                            // Waits one second after ViewReport before recording the use and
                            // closing the host.
                            Thread.Sleep(1000);

                            var ctrlParent = Utilities.GetAncestorFromType(this, typeof(Form), true);
                            if (ctrlParent != null)
                            {
                                ReportManager.UpdateDmbcuser(Data.ToInt((this.XGReport.ActiveRecord as DataRecord).Cells["id"].Value), this.cbKindPrinter.Text);
                            }

                            if (!this.IsVoucher && this.ParentWindow != null)
                            {
                                this.ParentWindow.Close();
                            }
                        }
                        else
                        {
                            MessageBox.Show("Mẫu report ngài chọn không tồn tại", "Thông báo");
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Mẫu report ngài chọn không hợp quy định", "Thông báo");
                MessageBox.Show(ex.Message);
            }
        }
    

        /// <summary>
        /// The get stt list.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string GetSttList(DataSet ds)
        {
            string stt_list = string.Empty;
            DataTable dtSource = ds.Tables["table"];
            // Joins the stt_rec values of the table named "table" with commas. Values that are
            // blank after trimming are skipped; the others are kept untrimmed, duplicates
            // included. Example: "A1", " ", "A2", "A1" give "A1,A2,A1". A table without rows gives
            // an empty string.
            for (int i = 0; i < dtSource.Rows.Count; i++)
            {
                    // A comma is added only once stt_list is non-empty, so the result does not
                    // start with a comma.
                    stt_list += !string.IsNullOrEmpty(dtSource.Rows[i]["stt_rec"].ToString().Trim()) ? (string.IsNullOrEmpty(stt_list) ? dtSource.Rows[i]["stt_rec"].ToString() : ',' + dtSource.Rows[i]["stt_rec"].ToString()) : string.Empty;
            }

            return stt_list;
        }

        /// <summary>
        /// The v_ print.
        /// </summary>
        /// <param name="numberCopy">
        /// The number copy.
        /// </param>
        /// <param name="save">
        /// The save.
        /// </param>
        /// <param name="subReports">
        /// The sub reports.
        /// </param>
        public void V_In(short numberCopy, bool save, string subReports, string tableForSubreports,string bandtypeforadd)
        {
            try
            {
                // Prints with subreports chosen by the caller: subReports, tableForSubreports and
                // bandtypeforadd replace the row's refreport. ReportManager.DataSetReport is
                // passed after reordering, without QuickReport.SwitchDataSet.
                if (this.XGReport.ActiveRecord != null)
                {
                    if (this.DSource != null)
                    {
                        ReportManager.InitDataReportManager(this.DSource);
                    }
                    var path = ReportManager.GetPathTemplateReport(this.XGReport.ActiveRecord as DataRecord);
                    var dataRow = (this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;

                    // The same signature precheck as in the preview methods.
                    if (dataRow["is_signature"].ToString().Equals("1") && string.IsNullOrEmpty(ReportManager.DataSetReport.Tables["TableSysObject"].Rows[0]["Signature"].ToString().Trim()))
                    {
                        if (!ReportManager.GetSignature())
                        {
                            return;
                        }
                    }

                    QuickReport.GenReport(path);
                    if (!string.IsNullOrEmpty(path))
                    {
                        var _path_temp = path.Split('|');
                        for (int i = 0; i < _path_temp.Length; i++)
                        {
                            string _path = _path_temp[i];
                            var _pathArr = _path.Split('\\');
                            var _paths = _pathArr[_pathArr.Length - 1].Substring(0, _pathArr[_pathArr.Length - 1].LastIndexOf('.'));
                            string _idRptView = string.Empty;
                            if (_paths.Equals(dataRow["report"].ToString().Trim()))
                            {
                                _idRptView = dataRow["id"].ToString();
                            }
                            else
                            {
                                _idRptView = ReportLib.GetID(dataRow["id"].ToString(), _paths);
                            }

                            if (!string.IsNullOrEmpty(_idRptView))
                            {
                                ReportLib.GetTemplateBC(_idRptView, _path);
                            }
                        }

                        // Tables are reordered only after the template file is found, and the
                        // reordered ReportManager.DataSetReport itself is passed to PrintReport.
                        if (File.Exists(path.Split('|')[0]))
                        {
                            this.SetOrderForDataSet();

                            (ReportManager.ReportObj as ClsReport).PrintReport(path, ReportManager.DataSetReport, dataRow["title"].ToString(), numberCopy, Convert.ToInt16(dataRow["mau_tu_in"]), this.IsModify, ReportManager.dt, save, dataRow["lan"].ToString(), this.cbKindPrinter.Text, dataRow["pre_show"].ToString(), subReports, tableForSubreports, bandtypeforadd, Report.Printing.GetValue("M_MA_DVCS"));
                            Thread.Sleep(1000);
                            ReportManager.UpdateDmbcuser(Data.ToInt((this.XGReport.ActiveRecord as DataRecord).Cells["id"].Value), this.cbKindPrinter.Text);
                        }
                        else
                        {
                            MessageBox.Show("Mẫu report ngài chọn không tồn tại", "Thông báo");
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Mẫu report ngài chọn không hợp quy định", "Thông báo");
                MessageBox.Show(ex.Message);
            }

            // PrintSuccess copies ClsReport's value after a normal run and after an exception
            // handled in the catch. A refused signature returns before this line and leaves
            // PrintSuccess unchanged.
            this.PrintSuccess = (ReportManager.ReportObj as ClsReport).PrintSuccess;
        }

        /// <summary>
        /// Returns the page count that ClsReport.GetPageCount computes for the selected template
        /// with the reordered ReportManager.DataSetReport. Templates are fetched as in the output
        /// methods, but QuickReport.GenReport and the signature check are skipped. Returns 0 with
        /// no active record, an empty path, a missing first template file or an exception.
        /// </summary>
        public int GetPageCount()
        {
            var pageCount = 0;
            try
            {
                if (this.XGReport.ActiveRecord != null)
                {
                    if (this.DSource != null)
                    {
                        ReportManager.InitDataReportManager(this.DSource);
                    }
                    var path = ReportManager.GetPathTemplateReport(this.XGReport.ActiveRecord as DataRecord);
                    var dataRow = (this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                    if (!string.IsNullOrEmpty(path))
                    {
                        var _path_temp = path.Split('|');

                        for (int i = 0; i < _path_temp.Length; i++)
                        {
                            string _path = _path_temp[i];
                            var _pathArr = _path.Split('\\');

                            var _paths = string.Empty;
                            _paths = _pathArr[_pathArr.Length - 1].Substring(0, _pathArr[_pathArr.Length - 1].LastIndexOf('.'));

                            string _idRptView = string.Empty;
                            if (_paths.Equals(dataRow["report"].ToString().Trim()))
                            {
                                _idRptView = dataRow["id"].ToString();
                            }
                            else
                            {
                                _idRptView = ReportLib.GetID(dataRow["id"].ToString(), _paths);
                            }

                            if (!string.IsNullOrEmpty(_idRptView))
                            {
                                ReportLib.GetTemplateBC(_idRptView, _path);
                            }
                        }

                        // Only the first template file is checked before counting.
                        if (File.Exists(path.Split('|')[0]))
                        {
                            this.SetOrderForDataSet();

                            pageCount = (ReportManager.ReportObj as ClsReport).GetPageCount(path, ReportManager.DataSetReport, dataRow["title"].ToString(), dataRow["refreport"].ToString(), ReportManager.dt, dataRow["lan"].ToString());
                        }
                        else
                        {
                            MessageBox.Show("Mẫu report ngài chọn không tồn tại", "Thông báo");
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Mẫu report ngài chọn không hợp quy định", "Thông báo");
                MessageBox.Show(ex.Message);
            }

            return pageCount;
        }

        /// <summary>
        /// Reads the active template's page settings (mau_tu_in, so_lien, sl_dong) again from the
        /// template view and puts them into the grid row and ReportManager.dt, so the print,
        /// preview and export that follow use the stored values. Nothing changes with no active
        /// record, for a quick report (id -999, which has no stored row) or when no row is found.
        /// </summary>
        public void UpdatePageInfo()
        {
            if (!(this.XGReport.ActiveRecord is DataRecord record))
            {
                return;
            }

            var dataRow = record.DataItem as DataRowView;
            int id = Data.ToInt(dataRow["id"]);
            if (id == -999)
            {
                return;
            }

            // Reads from ReportManager.sqlViewName, with the id as a typed parameter;
            // GetTitlePrint and btnSave_Click use sqlTableName instead.
            SqlCommand cmd = new SqlCommand(string.Format("SELECT mau_tu_in, so_lien, sl_dong FROM {0} WHERE id = @id", ReportManager.sqlViewName));
            cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
            DataSet ds = Sql.ExcuteReader(cmd);
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                return;
            }

            DataRow pageInfo = ds.Tables[0].Rows[0];
            // The first row of ReportManager.dt with the same id also gets the values. With no
            // such row, only the grid row changes.
            DataRow dtRow = ReportManager.dt.Rows.OfType<DataRow>().FirstOrDefault(x => Data.ToInt(x["id"]) == id);
            // Copies each column that the query returned, so both rows need mau_tu_in, so_lien and
            // sl_dong columns for the assignments to succeed.
            foreach (DataColumn col in ds.Tables[0].Columns)
            {
                // Written to the rows themselves, not through the view, so no edit is left open.
                dataRow.Row[col.ColumnName] = pageInfo[col];
                if (dtRow != null)
                {
                    dtRow[col.ColumnName] = pageInfo[col];
                }
            }
        }

        /// <summary>
        /// The insert sub row.
        /// </summary>
        /// <param name="ma_ct">
        /// The ma_ct.
        /// </param>
        /// <param name="index">
        /// The index.
        /// </param>
        public void InsertSubRow(string ma_ct, int index)
        {
            // Pads DSource.Tables[index] with placeholder rows up to a line count; nothing happens
            // without DSource.
            if (this.DSource == null)
            {
                return;
            }

            // The count comes from the active template's sl_dong. int.TryParse sets it to 0 when
            // the text is not a number, and it stays -1 with no active record; in both cases the
            // fallback below is used.
            int so_dong_in = -1;
            if (this.XGReport.ActiveRecord != null && this.XGReport.ActiveRecord is DataRecord)
            {
                var dataRow = (this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                int.TryParse(dataRow["sl_dong"].ToString(), out so_dong_in);
            }

            // own phieu xuat kiem hang
            if (!(so_dong_in > 0))
            {
                // Fallback: the so_dong_in of the first row that GetDmctInfo returns for ma_ct,
                // with DBNull read as 0. GetDmctInfo is called twice, once for the null test and
                // once for the value.
                so_dong_in = StartupBase.SysObj.GetDmctInfo(ma_ct).Rows[0]["so_dong_in"] == DBNull.Value ? 0 : Convert.ToInt16(StartupBase.SysObj.GetDmctInfo(ma_ct).Rows[0]["so_dong_in"]);
 
            }

            // Counts the visible rows of the DefaultView, so an active RowFilter affects the
            // result. Nothing is added when the view already holds so_dong_in rows or more.
            if (!(so_dong_in > this.DSource.Tables[index].DefaultView.Count))
            {
                return;
            }

            // Adds so_dong_in minus the current count. Example: 3 rows and so_dong_in 8 add 5
            // rows. Each new row takes the first row's stt_rec and stt_rec0 "999", and every other
            // column keeps its default.
            for (int i = this.DSource.Tables[index].DefaultView.Count; i < so_dong_in; i++)
            {
                DataRow row = this.DSource.Tables[index].NewRow();
                row["stt_rec"] = this.DSource.Tables[index].DefaultView[0]["stt_rec"].ToString();
                row["stt_rec0"] = "999";

                this.DSource.Tables[index].Rows.Add(row);
            }

            // AcceptChanges marks the whole table unchanged, the new rows included, so they are
            // not reported as added afterwards.
            this.DSource.Tables[index].AcceptChanges();
        }

        /// <summary>
        /// The insert sub row.
        /// </summary>
        /// <param name="ma_ct">
        /// The ma_ct.
        /// </param>
        /// <param name="tablename">
        /// The tablename.
        /// </param>

        public void InsertSubRow(string ma_ct, string tablename)
        {
            // The same padding as the index overload, with the table chosen by name.
            if (this.DSource == null)
            {
                return;
            }

            int so_dong_in = -1;
            if (this.XGReport.ActiveRecord != null && this.XGReport.ActiveRecord is DataRecord)
            {
                var dataRow = (this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                int.TryParse(dataRow["sl_dong"].ToString(), out so_dong_in);
            }

            // own phieu xuat kiem hang
            if (!(so_dong_in > 0))
            {
                 so_dong_in = StartupBase.SysObj.GetDmctInfo(ma_ct).Rows[0]["so_dong_in"] == DBNull.Value ? 0 : Convert.ToInt16(StartupBase.SysObj.GetDmctInfo(ma_ct).Rows[0]["so_dong_in"]);
            }

            if (!(so_dong_in > this.DSource.Tables[tablename].DefaultView.Count))
            {
                return;
            }

            for (int i = this.DSource.Tables[tablename].DefaultView.Count; i < so_dong_in; i++)
            {
                DataRow row = this.DSource.Tables[tablename].NewRow();
                row["stt_rec"] = this.DSource.Tables[tablename].DefaultView[0]["stt_rec"].ToString();
                row["stt_rec0"] = "999";

                this.DSource.Tables[tablename].Rows.Add(row);
                
            }

            this.DSource.Tables[tablename].AcceptChanges();
        }

        /// <summary>
        /// Pads tbl with placeholder rows up to so_dong_in visible rows, using a count given by the
        /// caller. Each new row takes stt_rec from the view's first row and stt_rec0 "999". Each of
        /// the listed columns from ngay_ky_phieu to nguoi_nop_tien that tbl has takes its value
        /// from the first row, captured before the loop. A null tbl, or a view that already holds
        /// so_dong_in rows, is left unchanged.
        /// </summary>
        public void InsertSubRow(DataTable tbl, int so_dong_in)
        {
            if (tbl == null)
                return;

            if (!(so_dong_in > tbl.DefaultView.Count))
            {
                return;
            }

            // own phieu xuat kiem hang
            DataRowView dtrView = tbl.DefaultView[0];

            for (int i = tbl.DefaultView.Count; i < so_dong_in; i++)
            {
                DataRow row = tbl.NewRow();
                row["stt_rec"] = tbl.DefaultView[0]["stt_rec"].ToString();
                row["stt_rec0"] = "999";
                if (tbl.Columns.Contains("ngay_ky_phieu"))
                    row["ngay_ky_phieu"] = dtrView["ngay_ky_phieu"];

                if (tbl.Columns.Contains("nguoi_lap_phieu"))
                    row["nguoi_lap_phieu"] = dtrView["nguoi_lap_phieu"];

                if (tbl.Columns.Contains("nguoi_giao_hang"))
                    row["nguoi_giao_hang"] = dtrView["nguoi_giao_hang"];

                if (tbl.Columns.Contains("ho_ten_thukho"))
                    row["ho_ten_thukho"] = dtrView["ho_ten_thukho"];

                if (tbl.Columns.Contains("nguoi_nhan_hang"))
                    row["nguoi_nhan_hang"] = dtrView["nguoi_nhan_hang"];

                if (tbl.Columns.Contains("ho_ten_thukho_xuat"))
                    row["ho_ten_thukho_xuat"] = dtrView["ho_ten_thukho_xuat"];

                if (tbl.Columns.Contains("ho_ten_thukho_nhap"))
                    row["ho_ten_thukho_nhap"] = dtrView["ho_ten_thukho_nhap"];

                if (tbl.Columns.Contains("nguoi_nhan_tien"))
                    row["nguoi_nhan_tien"] = dtrView["nguoi_nhan_tien"];

                if (tbl.Columns.Contains("nguoi_nop_tien"))
                    row["nguoi_nop_tien"] = dtrView["nguoi_nop_tien"];

                tbl.Rows.Add(row);
            }

            tbl.AcceptChanges();
        }

        #region for lien tuc

        /// <summary>
        /// Works out the line count as InsertSubRow does, from sl_dong or from GetDmctInfo(ma_ct),
        /// then pads each stt_rec group through the overloads below.
        /// </summary>
        public void InsertSubRowLT(string ma_ct, int index)
        {
            int so_dong_in = -1;
            if (this.XGReport.ActiveRecord != null && this.XGReport.ActiveRecord is DataRecord)
            {
                var dataRow = (this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                int.TryParse(dataRow["sl_dong"].ToString(), out so_dong_in);
            }

            if (!(so_dong_in > 0))
            {
                so_dong_in = StartupBase.SysObj.GetDmctInfo(ma_ct).Rows[0]["so_dong_in"] == DBNull.Value ? 0 : Convert.ToInt16(StartupBase.SysObj.GetDmctInfo(ma_ct).Rows[0]["so_dong_in"]);
            }

            InsertSubRowLT(ma_ct, index, so_dong_in);
        }

        /// <summary>
        /// Resolves DSource.Tables[index]; nothing happens without DSource.
        /// </summary>
        public void InsertSubRowLT(string ma_ct, int index, int so_dong_in)
        {
            if (this.DSource == null)
            {
                return;
            }

            InsertSubRowLT(this.DSource.Tables[index], so_dong_in);
        }

        /// <summary>
        /// Pads each stt_rec group of tbl separately up to so_dong_in rows. Example: so_dong_in 4,
        /// with group A of 2 rows and group B of 5 rows, adds 2 rows to A and none to B. New rows
        /// get stt_rec0 "999", and stt_rec, id_grp and every other listed column that tbl has are
        /// copied from the group's first row.
        /// </summary>
        public void InsertSubRowLT(DataTable tbl, int so_dong_in)
        {
            if (tbl == null)
                return;

            // own phieu xuat kiem hang
            var tblView = tbl.DefaultView;
            // The view's RowFilter is changed for each group below, so the caller's filter is
            // saved here and restored at the end.
            string _vRowFilter = tbl.DefaultView.RowFilter;

            // The groups come from every row of the table, whatever the current view filter.
            string[] rec = tbl.AsEnumerable().Select(x => x["stt_rec"].ToString()).Distinct().ToArray();
            foreach (var s in rec)
            {
                // Narrows the shared DefaultView to one group, so tblView.Count and tblView[0]
                // refer to that group alone.
                tblView.RowFilter = "stt_rec = '" + s + "'";

                if (!(so_dong_in > tblView.Count))
                {
                    continue;
                }

                // count is computed once before the loop. Each added row carries the group's
                // stt_rec and joins the filtered view, which raises tblView.Count as rows are
                // added.
                for (int count = so_dong_in - tblView.Count, j = 0; j < count; j++)
                {
                    DataRow row = tbl.NewRow();
                    row["stt_rec"] = tblView[0]["stt_rec"].ToString();
                    row["stt_rec0"] = "999";
                    // Each listed column that tbl has receives the group's first-row value, so
                    // every padded row repeats those values of its group.
                    if (tbl.Columns.Contains("id_grp"))
                        row["id_grp"] = tblView[0]["id_grp"];

                    if (tbl.Columns.Contains("ngay_ky_phieu"))
                        row["ngay_ky_phieu"] = tblView[0]["ngay_ky_phieu"];

                    if (tbl.Columns.Contains("nguoi_lap_phieu"))
                        row["nguoi_lap_phieu"] = tblView[0]["nguoi_lap_phieu"];

                    if (tbl.Columns.Contains("nguoi_giao_hang"))
                        row["nguoi_giao_hang"] = tblView[0]["nguoi_giao_hang"];

                    if (tbl.Columns.Contains("ho_ten_thukho"))
                        row["ho_ten_thukho"] = tblView[0]["ho_ten_thukho"];

                    if (tbl.Columns.Contains("nguoi_nhan_hang"))
                        row["nguoi_nhan_hang"] = tblView[0]["nguoi_nhan_hang"];

                    if (tbl.Columns.Contains("ho_ten_thukho_xuat"))
                        row["ho_ten_thukho_xuat"] = tblView[0]["ho_ten_thukho_xuat"];

                    if (tbl.Columns.Contains("ho_ten_thukho_nhap"))
                        row["ho_ten_thukho_nhap"] = tblView[0]["ho_ten_thukho_nhap"];

                    if (tbl.Columns.Contains("nguoi_nhan_tien"))
                        row["nguoi_nhan_tien"] = tblView[0]["nguoi_nhan_tien"];

                    if (tbl.Columns.Contains("nguoi_nop_tien"))
                        row["nguoi_nop_tien"] = tblView[0]["nguoi_nop_tien"];

                    if (tbl.Columns.Contains("t_tien_nt"))
                        row["t_tien_nt"] = tblView[0]["t_tien_nt"];

                    if (tbl.Columns.Contains("t_tien"))
                        row["t_tien"] = tblView[0]["t_tien"];

                    if (tbl.Columns.Contains("t_tien_nt0"))
                        row["t_tien_nt0"] = tblView[0]["t_tien_nt0"];

                    if (tbl.Columns.Contains("t_tien0"))
                        row["t_tien0"] = tblView[0]["t_tien0"];

                    if (tbl.Columns.Contains("t_cp_nt"))
                        row["t_cp_nt"] = tblView[0]["t_cp_nt"];

                    if (tbl.Columns.Contains("t_cp"))
                        row["t_cp"] = tblView[0]["t_cp"];

                    if (tbl.Columns.Contains("t_thue_nt"))
                        row["t_thue_nt"] = tblView[0]["t_thue_nt"];

                    if (tbl.Columns.Contains("t_thue"))
                        row["t_thue"] = tblView[0]["t_thue"];

                    if (tbl.Columns.Contains("t_tt_nt"))
                        row["t_tt_nt"] = tblView[0]["t_tt_nt"];

                    if (tbl.Columns.Contains("t_tt"))
                        row["t_tt"] = tblView[0]["t_tt"];

                    if (tbl.Columns.Contains("t_nk"))
                        row["t_nk"] = tblView[0]["t_nk"];

                    if (tbl.Columns.Contains("t_db"))
                        row["t_db"] = tblView[0]["t_db"];

                    if (tbl.Columns.Contains("t_tc"))
                        row["t_tc"] = tblView[0]["t_tc"];

                    if (tbl.Columns.Contains("t_nk_nt"))
                        row["t_nk_nt"] = tblView[0]["t_nk_nt"];

                    if (tbl.Columns.Contains("t_db_nt"))
                        row["t_db_nt"] = tblView[0]["t_db_nt"];

                    if (tbl.Columns.Contains("t_tc_nt"))
                        row["t_tc_nt"] = tblView[0]["t_tc_nt"];

                    if (tbl.Columns.Contains("t_ps_co"))
                        row["t_ps_co"] = tblView[0]["t_ps_co"];

                    if (tbl.Columns.Contains("t_ps_no"))
                        row["t_ps_no"] = tblView[0]["t_ps_no"];

                    if (tbl.Columns.Contains("t_ps_co_nt"))
                        row["t_ps_co_nt"] = tblView[0]["t_ps_co_nt"];

                    if (tbl.Columns.Contains("t_ps_no_nt"))
                        row["t_ps_no_nt"] = tblView[0]["t_ps_no_nt"];

                    if (tbl.Columns.Contains("t_tien_sau_ck"))
                        row["t_tien_sau_ck"] = tblView[0]["t_tien_sau_ck"];

                    if (tbl.Columns.Contains("t_tien_sau_ck_nt"))
                        row["t_tien_sau_ck_nt"] = tblView[0]["t_tien_sau_ck_nt"];

                    if (tbl.Columns.Contains("ty_gia"))
                        row["ty_gia"] = tblView[0]["ty_gia"];

                    if (tbl.Columns.Contains("ma_nt"))
                        row["ma_nt"] = tblView[0]["ma_nt"];

                    if (tbl.Columns.Contains("t_tien2"))
                        row["t_tien2"] = tblView[0]["t_tien2"];

                    if (tbl.Columns.Contains("t_tien_nt2"))
                        row["t_tien_nt2"] = tblView[0]["t_tien_nt2"];

                    if (tbl.Columns.Contains("t_sau_ck_nt"))
                        row["t_sau_ck_nt"] = tblView[0]["t_sau_ck_nt"];

                    if (tbl.Columns.Contains("t_sau_ck"))
                        row["t_sau_ck"] = tblView[0]["t_sau_ck"];


                    if (tbl.Columns.Contains("t_thuefree"))
                        row["t_thuefree"] = tblView[0]["t_thuefree"];

                    if (tbl.Columns.Contains("t_thue0"))
                        row["t_thue0"] = tblView[0]["t_thue0"];

                    if (tbl.Columns.Contains("t_thue5"))
                        row["t_thue5"] = tblView[0]["t_thue5"];

                    if (tbl.Columns.Contains("t_thue8"))
                        row["t_thue8"] = tblView[0]["t_thue8"];



                    if (tbl.Columns.Contains("t_thue10"))
                        row["t_thue10"] = tblView[0]["t_thue10"];

                    if (tbl.Columns.Contains("t_tien_hangfree"))
                        row["t_tien_hangfree"] = tblView[0]["t_tien_hangfree"];

                    if (tbl.Columns.Contains("t_tien_hang0"))
                        row["t_tien_hang0"] = tblView[0]["t_tien_hang0"];

                    if (tbl.Columns.Contains("t_tien_hang5"))
                        row["t_tien_hang5"] = tblView[0]["t_tien_hang5"];

                    if (tbl.Columns.Contains("t_tien_hang8"))
                        row["t_tien_hang8"] = tblView[0]["t_tien_hang8"];

                    if (tbl.Columns.Contains("t_tien_hang10"))
                        row["t_tien_hang10"] = tblView[0]["t_tien_hang10"];

                    if (tbl.Columns.Contains("t_thanh_toanfree"))
                        row["t_thanh_toanfree"] = tblView[0]["t_thanh_toanfree"];

                    if (tbl.Columns.Contains("t_thanh_toan0"))
                        row["t_thanh_toan0"] = tblView[0]["t_thanh_toan0"];

                    if (tbl.Columns.Contains("t_thanh_toan5"))
                        row["t_thanh_toan5"] = tblView[0]["t_thanh_toan5"];

                    if (tbl.Columns.Contains("t_thanh_toan8"))
                        row["t_thanh_toan8"] = tblView[0]["t_thanh_toan8"];

                    if (tbl.Columns.Contains("t_thanh_toan10"))
                        row["t_thanh_toan10"] = tblView[0]["t_thanh_toan10"];

                    if (tbl.Columns.Contains("t_thuefree_nt"))
                        row["t_thuefree_nt"] = tblView[0]["t_thuefree_nt"];

                    if (tbl.Columns.Contains("t_thue0_nt"))
                        row["t_thue0_nt"] = tblView[0]["t_thue0_nt"];

                    if (tbl.Columns.Contains("t_thue5_nt"))
                        row["t_thue5_nt"] = tblView[0]["t_thue5_nt"];

                    if (tbl.Columns.Contains("t_thue8_nt"))
                        row["t_thue8_nt"] = tblView[0]["t_thue8_nt"];


                    if (tbl.Columns.Contains("t_thue10_nt"))
                        row["t_thue10_nt"] = tblView[0]["t_thue10_nt"];

                    if (tbl.Columns.Contains("t_tien_hangfree_nt"))
                        row["t_tien_hangfree_nt"] = tblView[0]["t_tien_hangfree_nt"];

                    if (tbl.Columns.Contains("t_tien_hang0_nt"))
                        row["t_tien_hang0_nt"] = tblView[0]["t_tien_hang0_nt"];

                    if (tbl.Columns.Contains("t_tien_hang5_nt"))
                        row["t_tien_hang5_nt"] = tblView[0]["t_tien_hang5_nt"];

                    if (tbl.Columns.Contains("t_tien_hang8_nt"))
                        row["t_tien_hang8_nt"] = tblView[0]["t_tien_hang8_nt"];

                    if (tbl.Columns.Contains("t_tien_hang10_nt"))
                        row["t_tien_hang10_nt"] = tblView[0]["t_tien_hang10_nt"];

                    if (tbl.Columns.Contains("t_thanh_toanfree_nt"))
                        row["t_thanh_toanfree_nt"] = tblView[0]["t_thanh_toanfree_nt"];

                    if (tbl.Columns.Contains("t_thanh_toan0_nt"))
                        row["t_thanh_toan0_nt"] = tblView[0]["t_thanh_toan0_nt"];

                    if (tbl.Columns.Contains("t_thanh_toan5_nt"))
                        row["t_thanh_toan5_nt"] = tblView[0]["t_thanh_toan5_nt"];

                    if (tbl.Columns.Contains("t_thanh_toan8_nt"))
                        row["t_thanh_toan8_nt"] = tblView[0]["t_thanh_toan8_nt"];

                    if (tbl.Columns.Contains("t_thanh_toan10_nt"))
                        row["t_thanh_toan10_nt"] = tblView[0]["t_thanh_toan10_nt"];

                    if (tbl.Columns.Contains("ma_thuefree"))
                        row["ma_thuefree"] = tblView[0]["ma_thuefree"];

                    if (tbl.Columns.Contains("ma_thue0"))
                        row["ma_thue0"] = tblView[0]["ma_thue0"];

                    if (tbl.Columns.Contains("ma_thue5"))
                        row["ma_thue5"] = tblView[0]["ma_thue5"];

                    if (tbl.Columns.Contains("ma_thue8"))
                        row["ma_thue8"] = tblView[0]["ma_thue8"];


                    if (tbl.Columns.Contains("ma_thue10"))
                        row["ma_thue10"] = tblView[0]["ma_thue10"];

                    if (tbl.Columns.Contains("t_ck_nt"))
                        row["t_ck_nt"] = tblView[0]["t_ck_nt"];

                    if (tbl.Columns.Contains("t_ck"))
                        row["t_ck"] = tblView[0]["t_ck"];

                    tbl.Rows.Add(row);
                }
            }
            // Commits the table once after all groups, marking the added rows unchanged.
            tbl.AcceptChanges();

            tblView.RowFilter = _vRowFilter;
        }

        #endregion

        /// <summary>
        /// The cb_ selected item changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void cb_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // _idreport becomes the template id that ReportManager keeps for the chosen language:
            // _idreport_v, _idreport_e or _idreport_b for the Values "0", "1" and "2". It is used
            // below to reselect that template.
            string _idreport = string.Empty;
            XamComboEditor comboEditor = sender as XamComboEditor;
            // One handler serves both combos, and the sender's Name tells them apart.
            if (comboEditor.Name == "cbLanguage")
            {
                if (comboEditor.Value != null)
                {

                    switch (comboEditor.Value.ToString().Trim())
                    {
                        case "0":
                            _idreport = ReportManager._idreport_v;
                            if (ReportManager._dtReportUNC != null)
                            {
                                // If _dtReportUNC exists, the mau position of its row for this id
                                // and language is applied to cbKindMoney. When that changes the
                                // selection, this handler runs again for cbKindMoney and refreshes
                                // before the Refresh below, so the list is rebuilt twice.
                                var rows = ReportManager._dtReportUNC.Select().Where(x => x["id"].ToString().Trim() == _idreport && x["lan"].ToString().Trim() == "0").ToList();
                                if (rows.Count > 0)
                                    this.cbKindMoney.SelectedIndex = int.Parse (rows.FirstOrDefault()["mau"].ToString());

                            }
                            break;
                        case "1":
                            _idreport = ReportManager._idreport_e;
                            if (ReportManager._dtReportUNC != null)
                            {
                                var rows = ReportManager._dtReportUNC.Select().Where(x => x["id"].ToString().Trim() == _idreport && x["lan"].ToString().Trim() == "1").ToList();
                                if (rows.Count > 0)
                                    this.cbKindMoney.SelectedIndex = int.Parse(rows.FirstOrDefault()["mau"].ToString());

                            }
                            break;
                        case "2":
                            _idreport = ReportManager._idreport_b;
                            if (ReportManager._dtReportUNC != null)
                            {
                                var rows = ReportManager._dtReportUNC.Select().Where(x => x["id"].ToString().Trim() == _idreport && x["lan"].ToString().Trim() == "2").ToList();
                                if (rows.Count > 0)
                                    this.cbKindMoney.SelectedIndex = int.Parse(rows.FirstOrDefault()["mau"].ToString());

                            }
                            break;
                    }
                }
            }
            else if (comboEditor.Name == "cbKindMoney")
            {
                // A currency change keeps the template id of the current language, so the same
                // template is reselected if it is still in the list.
                var _lan = this.cbLanguage.Value.ToString().Trim();
                if (!string.IsNullOrEmpty(_lan))
                {
                    switch (_lan)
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
            
            // Rebuilds the list for the new language or currency.
            this.Refresh();

            // chon dong theo lan mau

           

            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                // Queued after the record restore that Refresh queued at the same Background
                // priority, so it runs second and can override that choice. A positive _idreport
                // activates the matching record, and int.Parse needs _idreport to be numeric text.
                if (!string.IsNullOrEmpty(_idreport) && int.Parse(_idreport) > 0)
                {
                    for (int i = 0; i < this.XGReport.Records.Count; i ++)
                    {
                        if((this.XGReport.Records[i] as DataRecord).Cells["id"].Value.ToString().Equals(_idreport))
                        {
                            this.XGReport.ActiveRecord = this.XGReport.Records[i];
                        }
                    }

                    // The first record is activated only when nothing is active after the search.
                    if (this.XGReport.ActiveRecord == null)
                    {
                        if (this.XGReport.Records.Count > 0)
                        {
                            this.XGReport.ActiveRecord = this.XGReport.Records[0];
                        }
                    }
                }
            }));
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Starts a fixed executable by file name through Process.Start; the link's NavigateUri
            // is not used.
            Process.Start("SmAgreementManageInvoice.exe");
        }

        /// <summary>
        /// True when the active template has is_rptlt equal to 1; false when no record is active.
        /// </summary>
        public bool IsSelectedInlt
        {
            get
            {
                if (this.XGReport.ActiveRecord == null)
                    return false;

                var dataRow = (this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                return DalnoLio.Sys.Data.ToInt(dataRow["is_rptlt"]) == 1;
            }
        }

        /// <summary>
        /// Loads the print title of the newly active template into txtReportTittle. For id -999 the
        /// row's own title is used; otherwise the title stored under that id is fetched through
        /// GetTitlePrint, with the row's title as the fallback when the lookup returns empty.
        /// curTitle is assigned before the text box, so if TextChanged is raised it sees no
        /// difference and disables Save.
        /// </summary>
        private void XGTemplateReport_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataRowView dataRow = (this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            curId = Data.ToInt(dataRow["id"]);
            if (curId.Equals(-999))
            {
                curTitle = dataRow["title"].ToString().Trim();
            }
            else
            {
                curTitle = GetTitlePrint(curId);
                if (string.IsNullOrEmpty(curTitle))
                {
                    curTitle = dataRow["title"].ToString().Trim();
                }
            }

            this.txtReportTittle.Text = curTitle;
        }

        /// <summary>
        /// The get title print.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string GetTitlePrint(int id)
        {
            // Reads the title from ReportManager.sqlTableName, with the id as a typed parameter;
            // only the table name comes from ReportManager.
            SqlCommand cmd = new SqlCommand(string.Format("SELECT title FROM {0} WHERE id = @id", ReportManager.sqlTableName));
            cmd.Parameters.Add("@id ", SqlDbType.Int).Value = id;

            var ob = Sql.ExcuteScalar(cmd);
            // A null result from Sql.ExcuteScalar gives an empty string, which makes
            // XGTemplateReport_RecordActivated fall back to the row's title.
            if (ob == null)
                return string.Empty;

            return ob.ToString().Trim();
        }

        /// <summary>
        /// The btn save_ click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            var rows = ReportManager.dt.Rows.OfType<DataRow>().ToArray();
            // The (int) cast requires ReportManager.dt's id column to hold Int32 values. Several
            // rows can carry id -999, so that id also matches the active row's lan, mau and nhom_bc.
            var active = (this.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            var row = rows.FirstOrDefault(x => (int)x["id"] == this.curId && (this.curId != -999 || (x["lan"].ToString() == active["lan"].ToString() && x["mau"].ToString() == active["mau"].ToString() && x["nhom_bc"].ToString() == active["nhom_bc"].ToString())));

            // The text box is the source of the title written below.
            curTitle = this.txtReportTittle.Text;

            // Rows with id -999 are saved through the UpdateQuickReport procedure. It is keyed by
            // ReportManager.SqlTableObjectMa_File, the matched row's nhom_bc and the integer
            // Values of cbKindMoney and cbLanguage, with action 0. Other ids update the title
            // column of sqlTableName directly.
            if (curId.Equals(-999))
            {
                SqlCommand cmdUp = new SqlCommand("EXEC [UpdateQuickReport] @ma_file, @nhom_bc, @mau, @lan, @title, @action");
                cmdUp.Parameters.Add("@ma_file ", SqlDbType.NVarChar).Value = ReportManager.SqlTableObjectMa_File;
                cmdUp.Parameters.Add("@nhom_bc ", SqlDbType.VarChar).Value = row["nhom_bc"];
                // int.Parse needs both combo Values to be numeric text such as "0" or "1".
                cmdUp.Parameters.Add("@mau ", SqlDbType.Int).Value = int.Parse(this.cbKindMoney.Value.ToString());
                cmdUp.Parameters.Add("@lan ", SqlDbType.Int).Value = int.Parse(this.cbLanguage.Value.ToString());
                cmdUp.Parameters.Add("@title ", SqlDbType.NVarChar).Value = curTitle;
                cmdUp.Parameters.Add("@action ", SqlDbType.Int).Value = 0;

                Sql.ExcuteReader(cmdUp);
            }
            else
            {
                SqlCommand cmd = new SqlCommand(string.Format("UPDATE {0} SET title = @title_print WHERE id = @id", ReportManager.sqlTableName));
                cmd.Parameters.Add("@title_print ", SqlDbType.NVarChar).Value = curTitle;
                cmd.Parameters.Add("@id ", SqlDbType.Int).Value = curId;

                Sql.ExcuteReader(cmd);
            }

            // The grid cell and, when one was found, the matching row of ReportManager.dt get the
            // new title, so the list shows it without a refresh.
            var r = (DataRecord)this.XGReport.ActiveRecord;
            r.Cells["title"].Value = curTitle;
            if (row != null)
                row["title"] = curTitle;

            // Stays disabled until the text changes again.
            this.btnSave.IsEnabled = false;
        }

        /// <summary>
        /// The txt report tittle_ text changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void txtReportTittle_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Save is enabled when the text differs from curTitle, and curTitle then follows the
            // text. A typed change therefore keeps Save enabled, while text set just after
            // curTitle, as in XGTemplateReport_RecordActivated, disables it. Example: with
            // curTitle "HD", typing to "HDX" enables Save and sets curTitle to "HDX".
            this.btnSave.IsEnabled = !this.txtReportTittle.Text.Equals(curTitle);
            curTitle = this.txtReportTittle.Text;
            // Each change is copied into the active grid cell and into the matching row of
            // ReportManager.dt; only btnSave_Click writes to the database.
            var r = (DataRecord)this.XGReport.ActiveRecord;
            r.Cells["title"].Value = curTitle;

            var rows = ReportManager.dt.Rows.OfType<DataRow>().ToArray();

            // For id -999 the row is matched by id plus lan and mau derived from the combos: Value
            // "1" gives 'Anh' or 'Ngoại tệ', and anything else gives 'Việt' or 'VND'.
            var lan = "Việt";
            if (this.cbLanguage.Value.ToString().Equals("1"))
                lan = "Anh";

            var mau = "VND";
            if (this.cbKindMoney.Value.ToString().Equals("1"))
                mau = "Ngoại tệ";

            DataRow row;
            // Other ids are matched on id alone, taking the first such row.
            if(curId == -999)
                row = rows.FirstOrDefault(x => (int)x["id"] == this.curId && x["lan"].ToString() == lan && x["mau"].ToString() == mau);
            else
                row = rows.FirstOrDefault(x => (int)x["id"] == this.curId);


            if (row != null)
                row["title"] = curTitle;
        }
    }
}
