/*
 * Runs a WPF filter window for the GlqtttnTT156 report, where the user picks a from and to year
 * and period, a supplement count and two flags. On OK the window validates the choice and writes
 * it to system variables and report properties. It then hides itself, and when isFirstLoad is
 * false it also asks the StartUp object to rebuild its SQL and refresh. Pressing F3 opens a grid
 * of template rows for StartUp.Mau_bc, read from v_GlqtttnTT156. Rows are added, edited and
 * deleted there through a GlqtttnTT156F child window, and each change is written back to dmmaubcct
 * by SQL text built column by column. The grid handlers all rely on the oBrowse field, so
 * EditTemplate must run before any of them.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using System.Diagnostics;

using System.Data;
using System.Data.SqlClient;

using System.Threading;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmDefine;

using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;

using JalroTra;

namespace GlqtttnTT156
{
    /// <summary>
    /// Interaction logic for GlqtttnTT28TTLoc.xaml
    /// </summary>
    public partial class GlqtttnTT156TTLoc : SmReport.FormFilter, ILoc
    {
        /// <summary>
        /// Holds the template-browse window created by EditTemplate. The F3, F4, F8, Ctrl+R,
        /// CheckCode and toolbar handlers all read its grid and active record, so they only work
        /// after EditTemplate has assigned it.
        /// </summary>
        private LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        private static object[] arraySeletedCells;

        /// <summary>
        /// Set to true by the constructor. While it stays true, OK only stores the choices and
        /// hides the window; when it is false, OK also regenerates the report SQL and refreshes the
        /// browse.
        /// </summary>
        public bool isFirstLoad { get; set; }

        public GlqtttnTT156TTLoc(string mau_bc)
        {
            this.InitializeComponent();
            this.isFirstLoad = true;
        }

        StartUp xuLy;
        /// <summary>
        /// This StartUp instance is the target of the GenSql and oBrowse_CTRL_R calls made on OK.
        /// It must be assigned before OK is pressed with isFirstLoad false.
        /// </summary>
        public StartUp XuLy{get { return xuLy; } set { xuLy = value; }}

        public string AdvanceFilter
        {
            // Has GridSearch rebuild its filter strings and returns only the first entry of
            // arrStrFilter.
            get
            {
                GridSearch._GenerateSQLString();

                return GridSearch.arrStrFilter[0];
            }
        }
        bool isOk = false;

        /// <summary>
        /// Set to true only when OK passes validation, so the caller can tell a confirmed choice
        /// apart from a closed window.
        /// </summary>
        public bool IsOk { get { return isOk; } set { isOk = value; } }

        public void SetFirstFocus()
        {
            this.txtPeriod1.Focus();
        }

        /// <summary>
        /// Stores the chosen periods in three places: as first-of-month dates in M_ngay_ct1 and
        /// M_ngay_ct2, as month numbers in M_THANG1 and M_THANG2, and as raw year and period values
        /// in the report properties. The window is hidden, not closed, so the same instance can be
        /// shown again.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {            
            if (CheckValid())
            {
                // The first day of the chosen period, built from year and period whatever the
                // current culture.
                BindingSysObj.SetSysvar("M_ngay_ct1", new DateTime(Convert.ToInt32(this.txtYear1.Text.Trim()), Convert.ToInt32(this.txtPeriod1.Text.Trim()), 1));
                // The end of the range is also stored as day 1 of its period, not as the last day
                // of the month.
                BindingSysObj.SetSysvar("M_ngay_ct2", new DateTime(Convert.ToInt32(this.txtYear2.Text.Trim()), Convert.ToInt32(this.txtPeriod2.Text.Trim()), 1));

                // Saves the two checkbox flags as 1 or 0 before the report runs.
                SetSysvar();

                int M_THANG_ToDate = (int)this.txtPeriod1.nValue;
                int M_THANG_FromDate = (int)this.txtPeriod2.nValue;
                // The supplement count is shared through a static on StartUp, so it is visible
                // without a reference to this window.
                StartUp.nLanbosung = (int)this.txtLanBosung.nValue;

                BindingSysObj.SetSysvar("M_THANG1", M_THANG_ToDate);
                BindingSysObj.SetSysvar("M_THANG2", M_THANG_FromDate);
                SmReport.Report.Properties["M_NAM1"] = this.txtYear1.Value;
                SmReport.Report.Properties["M_NAM2"] = this.txtYear2.Value;
                SmReport.Report.Properties["M_THANG1"] = this.txtPeriod1.Value;
                SmReport.Report.Properties["M_THANG2"] = this.txtPeriod2.Value;

                this.IsOk = true;
                if (!this.isFirstLoad)
                {
                    // The SQL is regenerated first, so that the refresh that follows reads data
                    // with the new filter.
                    XuLy.GenSql();                    
                    XuLy.oBrowse_CTRL_R(null, null);
                }
                this.Hide();
            }
        }
        
        /// <summary>
        /// Ticks each checkbox only when its system variable's text is exactly "1". Any other value
        /// leaves it unticked.
        /// </summary>
        private void GetSysvar()
        {
            chkDoanh_nghiep.IsChecked = this.BindingSysObj.GetSysVar("M_DN_NHO").ToString().Equals("1");
            chkPhu_thuoc.IsChecked = this.BindingSysObj.GetSysVar("M_DN_SXPT").ToString().Equals("1");
        }

        /// <summary>
        /// Does the reverse of GetSysvar: a ticked box is stored as 1, and an unticked or
        /// indeterminate box as 0.
        /// </summary>
        private void SetSysvar()
        {
            BindingSysObj.SetSysvar("M_DN_NHO", this.chkDoanh_nghiep.IsChecked == true ? 1 : 0);
            BindingSysObj.SetSysvar("M_DN_SXPT", this.chkPhu_thuoc.IsChecked == true ? 1 : 0);
        }

        /// <summary>
        /// Returns false and focuses the offending field when either period is 0, or when the end
        /// comes before the start. Periods are compared as year*12+period: from year Y period 11
        /// gives Y*12+11, and to year Y+1 period 2 gives Y*12+14, so that range passes.
        /// </summary>
        private bool CheckValid()
        {
            bool isValid = true;
            int yearClosed = LorlaNor.NgayTC.GetYearOfDate(StartUp.M_ngay_ct0);
            int periodClosed = LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0);

            int tu_nam = Convert.ToInt16(txtYear1.Value);
            int tu_ky = Convert.ToInt16(txtPeriod1.Value);

            if (tu_ky == 0 && isValid)
            {
                ExMessageBox.Show(1530, this.BindingSysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                this.txtPeriod1.Focus();
            }

            int den_nam = Convert.ToInt16(txtYear2.Value);
            int den_ky = Convert.ToInt16(txtPeriod2.Value);
             if (den_ky == 0 && isValid)
            {
                ExMessageBox.Show(1545, this.BindingSysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                this.txtPeriod2.Focus();
            }

             // This comparison runs even when a period check has already failed, so more than one
             // message can appear.
             if (den_nam * 12 + den_ky < tu_nam * 12 + tu_ky)
             {
                 ExMessageBox.Show(1555, this.BindingSysObj, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                 isValid = false;
                 this.txtYear2.Focus();
             }            

             return isValid;
        }

        /// <summary>
        /// Connects GridSearch to the system object, the "GlqtttnTT156" filter and the ct00 table.
        /// It then fills year and period from the M_NGAY_CT1 and M_NGAY_CT2 dates and loads the
        /// flags.
        /// </summary>
        private void FrmGlqtttnTT156Loc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "GlqtttnTT156";
            GridSearch.tableList = "ct00";

            this.txtYear1.Value = Convert.ToDateTime(M_NGAY_CT1).Year.ToString();
            this.txtPeriod1.Value = Convert.ToDateTime(M_NGAY_CT1).Month.ToString();

            this.txtYear2.Value = Convert.ToDateTime(M_NGAY_CT2).Year.ToString();
            this.txtPeriod2.Value = Convert.ToDateTime(M_NGAY_CT2).Month.ToString();

            // The period handlers are called directly so that out-of-range months are corrected
            // and the date-range fields are filled before the user types anything.
            txtPeriod1_LostFocus(null, null);
		    txtPeriod2_LostFocus(null, null);

            GetSysvar();
        }

        /// <summary>
        /// Enter pressed in a XamComboEditor is treated like Enter in any other passing control.
        /// All other senders are left to the base class.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamComboEditor) return true;
            return base.IsEnterToPassObject(sender);
        }

        /// <summary>
        /// Selects the whole value when a numeric box gets focus, so typing replaces it. The sender
        /// must be a NumericTextBox.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }

        private void FrmGlqtttnTT156Loc_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only F3 with no modifier keys opens the template editor. Shift+F3 or Ctrl+F3 is
            // ignored here.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.F3) EditTemplate();
        }

        /// <summary>
        /// Reads all template rows for the current StartUp.Mau_bc, ordered by stt then ma_so. The
        /// report code is passed as an NVarChar parameter, not inserted into the SQL text.
        /// </summary>
        private DataTable GetTemplate()
        {
            const string sql = "SELECT mau_bc, nam, thu_tu, stt, ma_so1, ma_so, chi_tieu, chi_tieu2, tien, tien_nt, in_ck, bold, tk_no, tk_co, cach_tinh, kind, script1, script2, cell01, cell02, type01, type02  from [v_GlqtttnTT156] WHERE mau_bc = @mau_bc order by stt, ma_so";
            string cmdText = sql;
            Debug.WriteLine(cmdText);
            SqlCommand cmd = new SqlCommand(cmdText);
            cmd.Parameters.Add("@mau_bc", SqlDbType.NVarChar).Value = string.Format("{0}", StartUp.Mau_bc);
            Debug.WriteLine(cmd.CommandText);
            DataSet ds = JalroTra.Sql.ExcuteReader(cmd);
            // With no result, the application closes unless it runs inside the process named
            // ZalnoVel. Null is returned either way so callers stop.
            if (ds == null || ds.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
                return null;
            }
            return ds.Tables[0];
        }

        /// <summary>
        /// Loads the template, checks it against StartUp.TemplateFields, and shows it in a modal
        /// FormBrowse. The browse's F3, F4, F8 and Ctrl+R keys are wired to the edit, add, delete
        /// and reload handlers below.
        /// </summary>
        private void EditTemplate()
        {
            DataTable data = GetTemplate();
            if (data == null) return;
            string fields = StartUp.TemplateFields;
            StartUp.Verify(data, fields);
            // The view is sorted on stt and ma_so. oBrowse_F4 depends on this, because its
            // FindRows call looks up rows by those two values in this order.
            data.DefaultView.Sort = "stt, ma_so";
            oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(StartupBase.SysObj, data.DefaultView, fields);
            oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
            oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.F3 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F3(oBrowse_F3);
            oBrowse.F4 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F4(oBrowse_F4);
            oBrowse.F8 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F8(oBrowse_F8);
            object obj = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            Debug.WriteLine(obj, "tbReport");
            if (obj != null)
            {
                // Items 2, 3 and 5 are hidden, not removed, so the later indices stay the same.
                // Add is then inserted at index 1, which moves the old items up by one, and Delete
                // goes in at index 3 of the new list.
                var toolBar = obj as ToolBar;
                ((ToolBarButton)toolBar.Items[2]).Visibility = System.Windows.Visibility.Collapsed;
                ((ToolBarButton)toolBar.Items[3]).Visibility = System.Windows.Visibility.Collapsed;
                ((ToolBarButton)toolBar.Items[5]).Visibility = System.Windows.Visibility.Collapsed;

                var newButton = new ToolBarButton();
                newButton.BorderBrush = Brushes.Transparent;
                newButton.Name = "btnF4";
                newButton.Text = "Thêm";
                newButton.ToolTip = "F4";
                newButton.ImagePath = @"Images\AddNew.png";
                newButton.Click += new System.Windows.RoutedEventHandler(newButton_Click);
                toolBar.Items.Insert(1, newButton);

                var delButton = new ToolBarButton();
                delButton.BorderBrush = Brushes.Transparent;
                delButton.Name = "btnF8";
                delButton.Text = "Xoá";
                delButton.ToolTip = "F8";
                delButton.ImagePath = @"Images\Delete.png";
                delButton.Click += new System.Windows.RoutedEventHandler(delButton_Click);
                toolBar.Items.Insert(3, delButton);
            }
            LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = StartupBase.M_LAN;
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Sửa mẫu");
            // The Vietnamese title is set first and is replaced only when the language is not "V".
            if (StartupBase.M_LAN != "V") oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Edit template");
            oBrowse.frmBrw.LanguageID = "GlqtttnTT156LocF3";
            oBrowse.ShowDialog();
        }

        /// <summary>
        /// Used by the edit window to check for duplicates. It returns true, and shows a message,
        /// when ma_so already appears among the distinct codes in the grid's view. A blank code
        /// returns false without a lookup.
        /// </summary>
        private bool CheckCode(string ma_so)
        {            
            DataView dv = oBrowse.DataGrid.DataSource as System.Data.DataView;
            if (ma_so.Trim() == "") return false;
            if (dv.ToTable(true, "ma_so").Select(string.Format("ma_so = '{0}'", ma_so)).Any())
            {
                ExMessageBox.Show(1560, StartupBase.SysObj, string.Format("Mã số '[{0}]' đã tồn tại!", ma_so.Trim()), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;   
            }
            else
            { return false; }
        }

        /// <summary>
        /// Checks a formula of codes joined by + and -. For example, "A1+B2-C3" splits into A1, B2
        /// and C3, and each part must exist as a ma_so row. An empty formula passes. The call sets
        /// ma_so as the table's primary key, which changes the DataTable passed in.
        /// </summary>
        public static bool CheckNorm(DataTable data, string norm, bool notify)
        {
            norm = norm.Trim();
            if (norm.Length == 0) return true;
            try
            {
                data.PrimaryKey = new DataColumn[] { data.Columns["ma_so"] };
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Write(ex.Message);
                // When ma_so cannot become the key, the formula is accepted without checking.
                return true;
            }
            // The parts are not trimmed, so any spaces around the operators stay in the codes
            // being looked up.
            string[] vars = norm.Split('+', '-');
            for (int i = 0; i < vars.Length; i++)
                if (!data.Rows.Contains(vars[i]))
                {
                    if (notify) ExMessageBox.Show(1565, StartupBase.SysObj, "Khai báo công thức sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            return true;
        }

        /// <summary>
        /// Deletes the active template row after a Yes/No prompt whose default is No. The database
        /// row is deleted first, matched on every column's current value. After that the row is
        /// marked deleted in the grid's table.
        /// </summary>
        private void oBrowse_F8(object sender, EventArgs e)
        {            
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.DataItem == null) return;
            if (ExMessageBox.Show(1570, StartupBase.SysObj, "Có chắc chắn xoá không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
            DataRowView dataRow = oBrowse.ActiveRecord.DataItem as DataRowView;
            DeleteData(dataRow.Row, "dmmaubcct");
            dataRow.Delete();
        }

        private void delButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            oBrowse_F8(sender, null);
        }

        /// <summary>
        /// Adds a row that starts with the current report code. It goes into the table only if the
        /// edit window is confirmed, and then it is also inserted into dmmaubcct.
        /// </summary>
        private void oBrowse_F4(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.DataSource == null)
                return;
            var data = oBrowse.DataGrid.DataSource as DataView;
            var table = data.Table;
            DataRow r = table.NewRow();
            r["mau_bc"] = StartUp.Mau_bc;
            if (Sua_Mau(r, ActionTask.Add))
                table.Rows.Add(r);
            // AcceptChanges makes the added row count as unchanged, so the local table matches
            // what was just written.
            table.AcceptChanges();

            // The lookup is queued at Background priority so that it runs after the grid has
            // rebuilt its records for the new row. It then activates the row found by its stt and
            // ma_so in the sorted view.
            Dispatcher.BeginInvoke(new Action(delegate()
                {
                    DataRowView[] find_rows = data.FindRows(new object[] { r["stt"], r["ma_so"] });
                    if (find_rows != null && find_rows.Any())
                        oBrowse.DataGrid.ActiveDataItem = find_rows[0];
                }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void newButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            oBrowse_F4(sender, null);
        }

        /// <summary>
        /// Edits the active row in place. Sua_Mau writes the changed columns to the database, and
        /// AcceptChanges then marks the row as unchanged.
        /// </summary>
        private void oBrowse_F3(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.DataItem == null) return;
            DataRowView dataRow = oBrowse.ActiveRecord.DataItem as DataRowView;
            Sua_Mau(dataRow.Row, ActionTask.Edit);
            dataRow.Row.Table.AcceptChanges();
        }

        /// <summary>
        /// Edits a one-row copy of the row, so the original stays untouched when the window is
        /// cancelled. On OK the copy's values are written into the row, and then inserted into
        /// dmmaubcct, or used to update it with oldData as the match. Returns whether the edit was
        /// confirmed.
        /// </summary>
        private bool Sua_Mau(DataRow row, ActionTask mode)
        {
            object[] oldData = row.ItemArray;
            // Clone copies the schema only, and the next line adds the values, giving the edit
            // window a private DataTable for its DataContext.
            DataTable DataTable = row.Table.Clone();
            DataTable.Rows.Add(row.ItemArray);
            // In Vietnamese the titles are "Them" for add and "Sua" for edit. In other languages
            // they are "New" and "Edit".
            string mode_str = "Them";
            if (StartupBase.M_LAN == "V")
            {
                if (mode == ActionTask.Edit) mode_str = "Sua";
            }
            else
            {
                if (mode == ActionTask.Edit) mode_str = "Edit"; else mode_str = "New";
            }
            GlqtttnTT156F winEdit = new GlqtttnTT156F();
            winEdit.DisplayLanguage = this.DisplayLanguage;
            winEdit.DataContext = DataTable;
            winEdit.BindingSysObj = this.BindingSysObj;
            winEdit.Title = mode_str;
            winEdit.Mode = mode;
            winEdit.ReportDataTemplate = row.Table;
            // The edit window reports duplicate codes through CheckCode, which looks at the codes
            // shown in the grid.
            winEdit.CodeIsExisted = new GlqtttnTT156F.ValidateCode(CheckCode);
            LorlaNor.SysFunc.LoadIcon(winEdit);
            if (!winEdit.ShowDialog()) return false;
            // The row takes the edited values before the database write, so the grid shows them
            // even if the write fails.
            row.ItemArray = DataTable.Rows[0].ItemArray;            
            if (mode == ActionTask.Add)
                InsertData(DataTable.Rows[0], "dmmaubcct");
            else
                UpdateDataChanged(oldData, DataTable.Rows[0]);
            return true;
        }

        /// <summary>
        /// Reloads the template from the database and tries to keep the same record position. If
        /// record 7 was active and only 5 records return, record 4 becomes active. When no records
        /// return, no record is activated.
        /// </summary>
        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int last_index = 0;
            if (oBrowse.ActiveRecord != null) last_index = oBrowse.ActiveRecord.Index;
            DataTable data = GetTemplate();
            if (data == null) return;
            data.DefaultView.Sort = "stt, ma_so";
            oBrowse.DataGrid.DataSource = data.DefaultView;
            if (last_index >= oBrowse.DataGrid.Records.Count)
                last_index = oBrowse.DataGrid.Records.Count - 1;
            if (oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[last_index];
        }

        /// <summary>
        /// Gives the stt, in_ck and bold columns of the first field layout a masked numeric editor.
        /// It formats with the current thread culture and uses a blank prompt character.
        /// </summary>
        void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            XamDataGrid DataGrid = sender as XamDataGrid;

            Style style = new Style(typeof(XamNumericEditor));
            Setter setter1 = new Setter(XamMaskedEditor.MaskProperty, "{double:-16.0}");
            Setter setter2 = new Setter(ValueEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
            Setter setter3 = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
            style.Setters.Add(setter1);
            style.Setters.Add(setter2);
            style.Setters.Add(setter3);

            DataGrid.FieldLayouts[0].Fields["stt"].Settings.EditorStyle = style;
            DataGrid.FieldLayouts[0].Fields["in_ck"].Settings.EditorStyle = style;
            DataGrid.FieldLayouts[0].Fields["bold"].Settings.EditorStyle = style;
        }

        /// <summary>
        /// Builds an INSERT statement from the row's columns and runs it through the system object.
        /// It skips byte[] columns and columns that hold null or DBNull. If no column qualifies,
        /// nothing is sent.
        /// </summary>
        public static void InsertData(DataRow newData, string tableName)
        {
            if (tableName == null || tableName == "") return;
            // The culture is switched to en-US so that numbers print with a dot as the decimal
            // separator in the SQL text. The saved culture is restored at the end.
            CultureInfo enUS = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            int c = newData.Table.Columns.Count;
            string sqlCmd = "";
            object newValue = "";
            Type type;
            string columnName = "";
            string heading = "";
            string rows = "";
            newValue = "";
            try
            {
                for (int i = 0; i < c; i++)
                {
                    newValue = newData[i];
                    columnName = newData.Table.Columns[i].ColumnName;
                    type = newData.Table.Columns[i].DataType;
                    // Each kept column adds to both lists. For example, ma_so "A1" and stt 3 give
                    // [ma_so],[stt] and N'A1',3.
                    if (type == typeof(byte[])) continue;
                    if (newValue == null || newValue is DBNull) continue;
                    heading += ",[" + columnName + "]";
                    if (type == typeof(DateTime))
                    {
                        // Dates are written as an en-US "MMM dd yyyy" literal, which has no time
                        // part.
                        rows += ",'" + ((DateTime)newValue).ToString("MMM dd yyyy", new CultureInfo("en-US")) + "'";
                        continue;
                    }
                    if (type == typeof(int) || type == typeof(decimal) || type == typeof(double))
                    {
                        string v = newValue.ToString().Trim();
                        // An empty numeric text becomes 0, so the VALUES list has no blank
                        // entries.
                        if (v == "") v = "0";
                        rows += "," + v;
                        continue;
                    }
                    // Every other type is written as a Unicode literal, with each single quote
                    // doubled.
                    rows += ",N'" + newValue.ToString().Replace("'", "''") + "'";
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Column name: " + columnName);
                System.Diagnostics.Debug.WriteLine("New value: " + newValue);
                System.Diagnostics.Debug.WriteLine(ex.Message);
                MessageBox.Show(ex.Message);
            }
            if (rows != "")
            {
                // Substring(1) removes the leading comma that each part added.
                sqlCmd = "INSERT INTO " + tableName + "(" + heading.Substring(1) + ") " + "VALUES(" + rows.Substring(1) + ")";
                Debug.WriteLine(sqlCmd);
                StartupBase.SysObj.ExcuteNonQuery(new SqlCommand(sqlCmd));
            }
            Thread.CurrentThread.CurrentCulture = enUS;
            return;
        }

        /// <summary>
        /// Writes an UPDATE to dmmaubcct that sets only the columns whose value changed. The WHERE
        /// clause matches the row on all of its old values except tag. Numbers, old and new, are
        /// sent as decimal parameters, and dates and text are written into the SQL.
        /// </summary>
        private void UpdateDataChanged(object[] oldData, DataRow newData)
        {
            CultureInfo enUS = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            int c = newData.Table.Columns.Count;
            string chg = "";
            string where = "";
            object oldValue, newValue = oldValue = new object();
            Type type;
            string columnName = "";
            Dictionary<string, decimal> sqlParameter = new Dictionary<string, decimal>();
            try
            {
                for (int i = 0; i < c; i++)
                {
                    oldValue = oldData[i];
                    newValue = newData[i];
                    columnName = newData.Table.Columns[i].ColumnName;
                    type = newData.Table.Columns[i].DataType;
                    // tag is left out of both SET and WHERE.
                    if (columnName == "tag") continue;
                    // The old value comes from ItemArray, which gives DBNull rather than null for
                    // empty cells, so Equals can be called on it. Two DBNulls compare as equal.
                    if (!oldValue.Equals(newValue))
                    {
                        if (newValue != null && !(newValue is DBNull) && type == typeof(DateTime))
                        {
                            // Dates in SET and WHERE are written in the zh-CN short date format,
                            // which puts the year first.
                            chg += "," + columnName + "='" + ((DateTime)newValue).ToString("d", new CultureInfo("zh-CN")) + "'";
                        }
                        else
                            if (type == typeof(int) || type == typeof(decimal) || type == typeof(double))
                            {
                                if (newValue == null || newValue is DBNull)
                                    newValue = 0;
                                decimal d = 0;
                                Decimal.TryParse(newValue.ToString().Trim(), out d);
                                chg += "," + columnName + "=@" + columnName;
                                // The new value is named @column and the old value @old_column, so
                                // both can be in one command.
                                sqlParameter.Add(String.Format("@{0}", columnName), d);
                            }
                            else
                            {
                                if (newValue == null || newValue is DBNull)
                                    newValue = "";
                                chg += "," + columnName + "=N'" + newValue.ToString().Replace("'", "''") + "'";
                            }
                    }
                    // Every column except tag adds its old value to WHERE, whether it changed or
                    // not, so the UPDATE only applies when the row is still exactly as it was
                    // loaded.
                    if (oldValue == null || oldValue is DBNull)
                        where += " AND " + columnName + " IS NULL";
                    else
                        if (type == typeof(DateTime))
                    {
                        where += " AND " + columnName + "='" + ((DateTime)oldValue).ToString("d", new CultureInfo("zh-CN")) + "'";
                    }
                    else
                        if (type == typeof(int) || type == typeof(decimal) || type == typeof(double))
                    {
                        decimal d = 0;
                        Decimal.TryParse(oldValue.ToString().Trim(), out d);
                        where += " AND " + columnName + "=@old_" + columnName;
                        sqlParameter.Add(String.Format("@old_{0}", columnName), d);
                    }
                    else
                    {
                        where += " AND " + columnName + "=N'" + oldValue.ToString().Replace("'", "''") + "'";
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                // After an error, SET is cleared so that no partial UPDATE is sent.
                chg = "";
            }
            if (chg != "")
            {
                // Substring(5) removes the leading " AND " from WHERE, just as Substring(1)
                // removes the comma from SET.
                chg = "UPDATE dmmaubcct SET " + chg.Substring(1);
                where = where.Substring(5);
                chg += " WHERE " + where;
                System.Diagnostics.Debug.WriteLine(chg);
                SqlCommand sqlCommand = new SqlCommand(chg);
                foreach (KeyValuePair<string, decimal> each in sqlParameter)
                {
                    sqlCommand.Parameters.Add(each.Key, System.Data.SqlDbType.Decimal).Value = each.Value;
                }
                StartupBase.SysObj.ExcuteNonQuery(sqlCommand);
            }
            Thread.CurrentThread.CurrentCulture = enUS;
            return;
        }

        /// <summary>
        /// Deletes the row from the table by matching every column's value, because no key column
        /// is assumed. Numeric values are sent as decimal parameters, and other values are written
        /// into the SQL text.
        /// </summary>
        public static void DeleteData(DataRow rec, string tableName)
        {
            if (tableName == null || tableName == "") return;
            CultureInfo enUS = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            int c = rec.Table.Columns.Count;
            string sqlCmd = "";
            string where = "";
            object oldValue;
            Type type;
            string columnName = "";
            oldValue = "";
            Dictionary<string, decimal> sqlParameter = new Dictionary<string, decimal>();
            try
            {
                for (int i = 0; i < c; i++)
                {
                    oldValue = rec[i];
                    columnName = rec.Table.Columns[i].ColumnName;
                    type = rec.Table.Columns[i].DataType;
                    // The null check comes before the byte[] check, so a binary column that is
                    // null still adds IS NULL.
                    if (oldValue == null || oldValue is DBNull)
                        where += " AND [" + columnName + "] IS NULL";
                    else
                    {
                        if (type == typeof(byte[])) continue;
                        if (type == typeof(DateTime))
                        {
                            where += " AND " + String.Format("CONVERT(SmallDateTime, CONVERT(CHAR(12), [{0}], 107))", columnName) + " ='" + ((DateTime)oldValue).ToString("MMM dd yyyy", new CultureInfo("en-US")) + "'";
                        }
                        else
                            if (type == typeof(int) || type == typeof(decimal) || type == typeof(double))
                        {
                            decimal d = 0;
                            Decimal.TryParse(oldValue.ToString().Trim(), out d);
                            where += " AND [" + columnName + "]=@" + columnName;
                            sqlParameter.Add(String.Format("@{0}", columnName), d);
                        }
                        else
                        {
                            where += " AND RTRIM([" + columnName + "])=N'" + oldValue.ToString().TrimEnd().Replace("'", "''") + "'";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Column name: " + columnName);
                System.Diagnostics.Debug.WriteLine("Old value: " + oldValue);
                System.Diagnostics.Debug.WriteLine(ex.Message);
                MessageBox.Show(ex.Message);
            }
            sqlCmd = "DELETE FROM " + tableName;
            where = where.Substring(5);
            sqlCmd += " WHERE " + where;
            System.Diagnostics.Debug.WriteLine(sqlCmd);
            SqlCommand sqlCommand;
            sqlCommand = new SqlCommand(sqlCmd);
            foreach (KeyValuePair<string, decimal> each in sqlParameter)
            {
                sqlCommand.Parameters.Add(each.Key, System.Data.SqlDbType.Decimal).Value = each.Value;
            }
            StartupBase.SysObj.ExcuteNonQuery(sqlCommand);
            Thread.CurrentThread.CurrentCulture = enUS;
            return;
        }

        /// <summary>
        /// Puts the current month back when the period is empty, 0 or outside 1 to 12. It then
        /// fills the first date range from the nam1 and ky1 columns of the DataContext's first row.
        /// Period 2 of a non-leap year gives day 1 to day 28 of month 2. DataContext must be a
        /// DataTable with at least one row.
        /// </summary>
        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPeriod1.Value == DBNull.Value || txtPeriod1.Value.ToString() == "0" || Convert.ToInt16(txtPeriod1.Value) < 1 || Convert.ToInt16(txtPeriod1.Value) > 12)
            {
                txtPeriod1.Text = DateTime.Now.Month.ToString();
            }

            DataTable dtbl = this.DataContext as DataTable;
            var namnh1 = (int)dtbl.Rows[0]["nam1"];
            var kynh1 = (int)dtbl.Rows[0]["ky1"];

            this.txtNgay_ct11.Value = new DateTime(namnh1, kynh1, 1);
            this.txtNgay_ct12.Value = new DateTime(namnh1, kynh1, 1).AddMonths(1).AddDays(-1);
        }

        /// <summary>
        /// Same as txtPeriod1_LostFocus, but for the second period. It fills the second date range
        /// from nam2 and ky2.
        /// </summary>
        private void txtPeriod2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPeriod2.Value == DBNull.Value || txtPeriod2.Value.ToString() == "0" || Convert.ToInt16(txtPeriod2.Value) < 1 || Convert.ToInt16(txtPeriod2.Value) > 12)
            {
                txtPeriod2.Text = DateTime.Now.Month.ToString();
            }

            DataTable dtbl = this.DataContext as DataTable;
            var namnh2 = (int)dtbl.Rows[0]["nam2"];
            var kynh2 = (int)dtbl.Rows[0]["ky2"];

            this.txtNgay_ct21.Value = new DateTime(namnh2, kynh2, 1);
            this.txtNgay_ct22.Value = new DateTime(namnh2, kynh2, 1).AddMonths(1).AddDays(-1);
        }

        /// <summary>
        /// Puts the current year back when the year is empty, 0, below 1900 or above 2078. The
        /// first date range is then rebuilt from nam1 and ky1, just as the period handler does.
        /// </summary>
        private void txtYear1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtYear1.Value == DBNull.Value || txtYear1.Value.ToString() == "0" || Convert.ToInt32(txtYear1.Value) < 1900 || Convert.ToInt32(txtYear1.Value) > 2078)
            {
                txtYear1.Text = DateTime.Now.Year.ToString();
            }

            DataTable dtbl = this.DataContext as DataTable;
            var namnh3 = (int)dtbl.Rows[0]["nam1"];
            var kynh3 = (int)dtbl.Rows[0]["ky1"];

            this.txtNgay_ct11.Value = new DateTime(namnh3, kynh3, 1);
            this.txtNgay_ct12.Value = new DateTime(namnh3, kynh3, 1).AddMonths(1).AddDays(-1);
        }

        /// <summary>
        /// Same as txtYear1_LostFocus, but for the second year. It rebuilds the second date range
        /// from nam2 and ky2.
        /// </summary>
        private void txtYear2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtYear2.Value == DBNull.Value || txtYear2.Value.ToString() == "0" || Convert.ToInt32(txtYear2.Value) < 1900 || Convert.ToInt32(txtYear2.Value) > 2078)
            {
                txtYear2.Text = DateTime.Now.Year.ToString();
            }

            DataTable dtbl = this.DataContext as DataTable;
            var namnh4 = (int)dtbl.Rows[0]["nam2"];
            var kynh4 = (int)dtbl.Rows[0]["ky2"];

            this.txtNgay_ct21.Value = new DateTime(namnh4, kynh4, 1);
            this.txtNgay_ct22.Value = new DateTime(namnh4, kynh4, 1).AddMonths(1).AddDays(-1);
        }

        /// <summary>
        /// A blank supplement count becomes "0", so nValue reads a number when OK is pressed.
        /// </summary>
        private void txtLanBosung_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtLanBosung.Text.Trim().ToString()))
                this.txtLanBosung.Text = "0";
        }

        private void txtLanBosung_GotFocus(object sender, RoutedEventArgs e)
        {
            this.txtLanBosung.SelectAll();
        }

        private void txtMaDVCS_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        public string Ma_dvcs
        {
            get { return txtMaDVCS.Text; }
            set { txtMaDVCS.Text = value; }
        }


        /// <summary>
        /// The reporting range starts on the first day of the first period, which is in
        /// txtNgay_ct11.
        /// </summary>
        public DateTime Tu_ngay
        {
            get { return (DateTime)txtNgay_ct11.Value; }
            set { txtNgay_ct11.Value = value; }
        }
        public DateTime Den_ngay
        {
            // The range ends on the last day of the second period, which is in txtNgay_ct22.
            get { return (DateTime)txtNgay_ct22.Value; }
            set { txtNgay_ct22.Value = value; }
        }
        public bool Doanh_nghiep
        {
            get { return chkDoanh_nghiep.IsChecked.Value; }
            set { chkDoanh_nghiep.IsChecked = value; }
        }
        public bool Phu_thuoc
        {
            get { return chkPhu_thuoc.IsChecked.Value; }
            set { chkPhu_thuoc.IsChecked = value; }
        }
        public bool Lien_ket
        {
            // Always returns false, and any value set is ignored.
            get { return false; }
            set { }
        }
        public int So_lan
        {
            // Reads the supplement count from the box. Any value set is ignored.
            get { return (int)txtLanBosung.nValue; }
            set { }
        }
        public string Gia_han
        {
            // Always returns an empty string, and any value set is ignored.
            get { return ""; }
            set { }
        }
       
    }
}
