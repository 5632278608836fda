/*
 * Lets the user pick a report's from and to periods, as year and month pairs, and edit the
 * report's line template. When the window loads, the four numeric boxes are filled from M_NGAY_CT1
 * and M_NGAY_CT2. OK validates them, writes the range into system variables through BindingSysObj
 * and, once the report has run before, asks the StartUp object to rebuild its SQL and refresh. F3
 * opens a browse grid of the template rows for StartUp.Mau_bc, where F4, F3 and F8 (or added
 * toolbar buttons) add, edit or delete rows through a GlqtttnTT156F dialog. Each change is written
 * to table dmmaubcct with SQL built by InsertData, UpdateDataChanged or DeleteData.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Threading;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using LorlaNor;
using SmReport;
using Infragistics.Windows.Controls;
using SmDefine;


namespace GlqtttnTT156
{
    /// <summary>
    /// Interaction logic for GlqtttnTT156PLLoc.xaml
    /// </summary>
    public partial class GlqtttnTT156PLLoc : FormFilter, ILoc
    {
        /// <summary>
        /// Template browser created by EditTemplate; CheckCode and the F3, F4, F8 and Ctrl+R
        /// handlers all read it, so they only work after EditTemplate has created it.
        /// </summary>
        private LorlaNor.SM.FormBrowse.FormBrowse  oBrowse;
        private static object[] arraySeletedCells;

        /// <summary>
        /// While true, OK only stores the period range and hides the window; once false, OK also
        /// calls XuLy.GenSql and XuLy.oBrowse_CTRL_R to rerun the report with the new range.
        /// </summary>
        public bool isFirstLoad { get; set; } = true;

        public GlqtttnTT156PLLoc()
        {
            InitializeComponent();
            isFirstLoad = true;
        }

        private StartUp xuLy;

        /// <summary>
        /// Must be assigned before OK is pressed with isFirstLoad false, because
        /// ConfirmGridView_OnOk then calls GenSql and oBrowse_CTRL_R on it.
        /// </summary>
        public StartUp XuLy
        {
            get
            {
                
                return xuLy;
            }
            set
            {
                
                xuLy = value;
            }
            
        }

        /// <summary>
        /// Regenerates the grid search SQL on every read and returns only the first entry of
        /// arrStrFilter, so the value always reflects the filter grid's current contents.
        /// </summary>
        public String AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        private bool isOk = false;
        /// <summary>
        /// Set to true only after CheckValid passes in ConfirmGridView_OnOk; a caller can read it
        /// after the window hides to learn whether the user confirmed.
        /// </summary>
        public bool IsOk
        {
            get
            {
                return isOk;
            }
            set
            {
                isOk = value;
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // Each boundary is stored as day 1 of the chosen month, e.g. year Y and period 4
                // give day 1 of month 4 of Y; Text is trimmed and parsed here, while the M_THANG
                // values below come from nValue.
                BindingSysObj.SetSysvar("M_ngay_ct1", new DateTime(Convert.ToInt32(txtYear1.Text.Trim()), Convert.ToInt32(txtPeriod1.Text.Trim()), 1));
                BindingSysObj.SetSysvar("M_ngay_ct2", new DateTime(Convert.ToInt32(txtYear2.Text.Trim()), Convert.ToInt32(txtPeriod2.Text.Trim()), 1));
                int m_thang1 = (int)txtPeriod1.nValue;
                int m_thang2 = (int)txtPeriod2.nValue;
                BindingSysObj.SetSysvar("M_THANG1", m_thang1);
                BindingSysObj.SetSysvar("M_THANG2", m_thang2);

                IsOk = true;

                if (!isFirstLoad)
                {
                    XuLy.GenSql();
                    XuLy.oBrowse_CTRL_R(null, null);
                }

                // Hide rather than Close keeps the instance alive, so the caller can still read
                // IsOk, Tu_ngay, Den_ngay and the other properties.
                Hide();
            }
        }
        /// <summary>
        /// Returns false and focuses the offending box when a period is 0 or the range is reversed.
        /// Convert.ToInt16 turns a null Value into 0, so an empty period is caught too. The order
        /// check is not guarded by bOk, so it can show a second message after a period message.
        /// </summary>
        private bool CheckValid()
        {
            bool bOk = true;


            int m_nam0 = NgayTC.GetYearOfDate(StartUp.M_ngay_ct0);
            int m_ky0 = NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0);
            int m_nam1 = Convert.ToInt16(txtYear1.Value);
            int m_ky1 = Convert.ToInt16(txtPeriod1.Value);
            if (m_ky1 == 0 && bOk)
            {
                ExMessageBox.Show(1580, BindingSysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bOk = false;
                txtPeriod1.Focus();
            }
            int m_nam2 = Convert.ToInt16(txtYear2.Value);
            int m_ky2 = Convert.ToInt16(txtPeriod2.Value);
            if (m_ky2 == 0 && bOk)
            {
                ExMessageBox.Show(1595, BindingSysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bOk = false;
                txtPeriod2.Focus();
            }

            // Comparing year*12+period orders the periods across years; from Y/11 to (Y+1)/2 gives
            // 12Y+11 against 12Y+14, which passes, while the reverse fails.
            if (m_nam2 * 12 + m_ky2 < m_nam1 * 12 + m_ky1)
            {
                ExMessageBox.Show(1605, BindingSysObj, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                bOk = false;
                txtYear2.Focus();
            }

            

            return bOk;
        }

        /// <summary>
        /// Points the filter grid at its filter id and table, fills the year and period boxes from
        /// M_NGAY_CT1 and M_NGAY_CT2, and then runs both period checks.
        /// </summary>
        private void FrmGlqtttnTT156Loc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "GlqtttnTT156";   // truong hop filter tham chieu ben ngoai
            GridSearch.tableList = "ct00";

            txtYear1.Value = Convert.ToDateTime(M_NGAY_CT1).Year.ToString();
            txtPeriod1.Value = Convert.ToDateTime(M_NGAY_CT1).Month.ToString();
            txtYear2.Value = Convert.ToDateTime(M_NGAY_CT2).Year.ToString();
            txtPeriod2.Value = Convert.ToDateTime(M_NGAY_CT2).Month.ToString();

            // Called after the boxes are filled so that an out-of-range period is reset and the
            // four date boxes are computed before the user sees the window.
            txtPeriod1_LostFocus(null, null);
            txtPeriod2_LostFocus(null, null);
        }

        public void SetFirstFocus()
        {
            txtPeriod1.Focus();
        }

        /// <summary>
        /// A XamComboEditor always gets true here; every other control gets the base class's
        /// answer.
        /// </summary>
        protected override Boolean IsEnterToPassObject(object sender)
        {
            if (sender is XamComboEditor)
                return true;
            return base.IsEnterToPassObject(sender);
        }

        /// <summary>
        /// Selects the whole text on entry so typing replaces the value; the handler assumes the
        /// sender is a JalroTra.NumericTextBox.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            JalroTra.NumericTextBox t = sender as JalroTra.NumericTextBox;
            t.SelectAll();
        }


        /// <summary>
        /// Plain F3 opens the template editor; F3 with Ctrl, Shift or Alt held is ignored here.
        /// </summary>
        private void FrmGlqtttnTT156Loc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.F3)
                EditTemplate();
        }
        
        /// <summary>
        /// Reads every template row of the current report form, ordered by stt then ma_so, using a
        /// parameter in which a null Mau_bc becomes an empty string. If no table comes back, the
        /// application shuts down unless the process is named ZalnoVel, and null is returned in
        /// both cases.
        /// </summary>
        private DataTable GetTemplate()
        {
            string sql = "SELECT mau_bc, nam, thu_tu, stt, ma_so1, ma_so, chi_tieu, chi_tieu2, tien, tien_nt, in_ck, bold, tk_no, tk_co, cach_tinh, kind, script1, script2, cell01, cell02, type01, type02  from v_GlqtttnTT156 WHERE mau_bc = @mau_bc order by stt, ma_so";
		    Debug.WriteLine(sql);
		    SqlCommand cm = new SqlCommand(sql);
		    cm.Parameters.AddWithValue("@mau_bc", (object)StartUp.Mau_bc ?? "");
		    Debug.WriteLine(cm.CommandText);
            DataSet dset = Sql.ExcuteReader(cm);
            if (dset == null || dset.Tables.Count == 0)
            {
                if (System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel") == false)
                    Application.Current.Shutdown(0);
                return null;
            }
            else
                return dset.Tables[0];
        }

        /// <summary>
        /// Loads the template, opens it in a FormBrowse dialog wired to the add, edit, delete and
        /// reload handlers, reshapes the toolbar and blocks until the dialog closes.
        /// </summary>
        private void EditTemplate()
        {
            DataTable data = GetTemplate();
            if (data == null) return;

		    string fs = StartUp.TemplateFields;
            // StartUp.Verify is called with the template's field list before the data is shown or
            // sorted.
            StartUp.Verify(data, fs);
            // The view's sort keys, stt then ma_so, are the keys oBrowse_F4 later passes to
            // FindRows, so the two must stay in step.
            data.DefaultView.Sort = "stt, ma_so";
            oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(JalroTra.StartupBase.SysObj, data.DefaultView, fs);
            oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;
            oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.F3 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F3(oBrowse_F3);
            oBrowse.F4 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F4(oBrowse_F4);
            oBrowse.F8 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F8(oBrowse_F8);

		    object x = oBrowse.frmBrw.ToolBar.FindName("tbReport");
		    Debug.WriteLine(x, "tbReport");
		    // Hide button
		    if (x != null)
		    {
		        // Items 2, 3 and 5 are hidden before anything is inserted, so those indexes refer
		        // to the toolbar as FormBrowse built it; Add then goes in at 1, and Delete at 3 of
		        // the shifted list.
		        ToolBar tbReport = x as ToolBar;
		        (tbReport.Items[2] as ToolBarButton).Visibility = Visibility.Collapsed;
		        (tbReport.Items[3] as ToolBarButton).Visibility = Visibility.Collapsed;
		        (tbReport.Items[5] as ToolBarButton).Visibility = Visibility.Collapsed;

		        // New button
		        ToolBarButton btnF4 = new ToolBarButton();
		        btnF4.BorderBrush = Brushes.Transparent;
		        btnF4.Name = "btnF4";
		        btnF4.Text = "Thêm";
		        btnF4.ToolTip = "F4";
                btnF4.ImagePath = "Images\\AddNew.png";
		        btnF4.Click += new RoutedEventHandler(newButton_Click);
		        tbReport.Items.Insert(1, btnF4);
		        // Delete button
		        ToolBarButton btnF8 = new ToolBarButton();
		        btnF8.BorderBrush = Brushes.Transparent;
		        btnF8.Name = "btnF8";
		        btnF8.Text = "Xoá";
		        btnF8.ToolTip = "F8";
                btnF8.ImagePath = "Images\\Delete.png";
		        btnF8.Click += new RoutedEventHandler(delButton_Click);
		        tbReport.Items.Insert(3, btnF8);
		    }
            LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = JalroTra.StartupBase.M_LAN;
            // The title passes through Cat_Dau and switches to English whenever M_LAN is not "V".
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Sửa mẫu");
            if (JalroTra.StartupBase.M_LAN != "V")
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Edit template");
		    oBrowse.frmBrw.LanguageID = "GlqtttnTT156PLEdit"; // use form language Ma_baocao for template
		    oBrowse.ShowDialog();
        }

        /// <summary>
        /// Returns true and shows a message when ma_so already appears among the distinct ma_so
        /// values of the grid's view; a blank code or a new one returns false. The edit dialog
        /// calls it through its CodeIsExisted delegate.
        /// </summary>
        bool CheckCode(string ma_so)
        {
            DataView view = oBrowse.DataGrid.DataSource as DataView;
            if (ma_so.Trim() == "") return false;
            else if (view.ToTable(true, "ma_so").Select(String.Format("ma_so = '{0}'", ma_so)).Any())
            {
                ExMessageBox.Show(1610, JalroTra.StartupBase.SysObj,
                    String.Format("Mã số '[{0}]' đã tồn tại!", ma_so.Trim()),
                    "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Checks a formula such as "10+20-30" by splitting it on + and - into "10", "20" and "30"
        /// and requiring each to be an existing ma_so. An empty formula passes. So does any table
        /// whose ma_so cannot become the primary key, e.g. because of duplicates. A formula
        /// starting with a sign yields an empty first token that must match a key.
        /// </summary>
        public static bool CheckNorm(DataTable data, string norm, bool notify)
        {
            norm = norm.Trim();
            if (norm.Length == 0) return true;
            try
            {
                // Setting the primary key changes the caller's table and is what lets
                // Rows.Contains look rows up by ma_so.
                data.PrimaryKey = new DataColumn[] { data.Columns["ma_so"] };
            }
            catch (Exception ex)
            {
                Debug.Write(ex.Message);
                return true;
            }
            string[] arr = norm.Split("+-".ToCharArray());
            for (int i = 0; i < arr.Length; i++)
                if (!data.Rows.Contains(arr[i]))
                {
                    if (notify)
                        ExMessageBox.Show(1615, JalroTra.StartupBase.SysObj,
                            "Khai báo công thức sai!",
                            "",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            return true;
        }
        /// <summary>
        /// Deletes the active template row after a confirmation whose default is No.
        /// </summary>
        void oBrowse_F8(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.DataItem == null) return;
            if (ExMessageBox.Show(1620, JalroTra.StartupBase.SysObj,
                "Có chắc chắn xoá không?", "",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;

            DataRowView rec = oBrowse.ActiveRecord.DataItem as DataRowView;
            // The database delete runs first, because it builds its WHERE clause from the row's
            // values, which rec.Delete then makes unavailable.
            DeleteData(rec.Row, "dmmaubcct");
            rec.Delete();
        }
        void delButton_Click(Object sender, RoutedEventArgs e)
        {
            oBrowse_F8(sender, null);
        }
        /// <summary>
        /// Creates a row stamped with the current Mau_bc, adds it only if the edit dialog is
        /// confirmed, and then selects it in the grid.
        /// </summary>
        void oBrowse_F4(object sender, EventArgs e)
        {
            DataTable table;

            if (oBrowse.DataGrid.DataSource == null) return;
            DataView data = oBrowse.DataGrid.DataSource as DataView;
            table = data.Table;
            DataRow r = table.NewRow();
            r["mau_bc"] = StartUp.Mau_bc;
            if (Sua_Mau(r, ActionTask.Add)) table.Rows.Add(r);
            // AcceptChanges leaves the table without pending changes, since Sua_Mau has already
            // written the insert to the database.
            table.AcceptChanges();
            // select new added row
            Dispatcher.BeginInvoke(new Action(delegate()
            {
                // Deferred at Background priority so the grid has rebuilt its records before the
                // new row is looked up by its stt and ma_so sort keys.
                DataRowView[] dv = data.FindRows(new object[] { r["stt"], r["ma_so"] });
                if (dv != null && dv.Any()) oBrowse.DataGrid.ActiveDataItem = dv[0];
            }), System.Windows.Threading.DispatcherPriority.Background, null);
        }
        void newButton_Click(Object sender, RoutedEventArgs e)
        {
            oBrowse_F4(sender, null);
        }
        /// <summary>
        /// Edits the active row in place; Sua_Mau copies the confirmed values back and writes the
        /// update.
        /// </summary>
        void oBrowse_F3(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.DataItem == null) return;

            DataRowView rec = oBrowse.ActiveRecord.DataItem as DataRowView;
            Sua_Mau(rec.Row, ActionTask.Edit);
            rec.Row.Table.AcceptChanges();
        }
        /// <summary>
        /// Edits a copy of the row in a cloned one-row table, so the grid row changes only when the
        /// dialog is confirmed. oldData keeps the values from before the edit, and
        /// UpdateDataChanged uses them to find the stored row. Returns false when the dialog is
        /// cancelled.
        /// </summary>
        bool Sua_Mau(DataRow row, ActionTask mode)
        {
            object[] oldData = row.ItemArray;
            DataTable t = row.Table.Clone();
            t.Rows.Add(row.ItemArray);

            // "Them" stays as the Vietnamese title for adding; other languages get "New" or
            // "Edit".
            string title = "Them";
            if (JalroTra.StartupBase.M_LAN == "V")
            {
                if (mode == ActionTask.Edit) title = "Sua";
            }
            else
            {
                if (mode == ActionTask.Edit) title = "Edit";
                else title = "New";
            }
            GlqtttnTT156F f = new GlqtttnTT156F();
            f.DisplayLanguage = DisplayLanguage;
            f.DataContext = t;
            f.BindingSysObj = BindingSysObj;
            f.Title = title;
            f.Mode = mode;
            f.ReportDataTemplate = row.Table;
		    f.CodeIsExisted = new GlqtttnTT156F.ValidateCode(CheckCode);
            LorlaNor.SysFunc.LoadIcon(f);
            if (!f.ShowDialog()) return false;
            row.ItemArray = t.Rows[0].ItemArray;
            if (mode == ActionTask.Add) InsertData(t.Rows[0], "dmmaubcct");
            else UpdateDataChanged(oldData, t.Rows[0]);
            return true;
        }
        /// <summary>
        /// Reloads the template and keeps the active row position, clamped to the new count: with 8
        /// rows left, a previous index of 9 becomes 7.
        /// </summary>
        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int row_index = 0;
            if (oBrowse.ActiveRecord != null) row_index = oBrowse.ActiveRecord.Index;

			DataTable data = GetTemplate();
            if (data == null) return;
            data.DefaultView.Sort = "stt, ma_so";
            oBrowse.DataGrid.DataSource = data.DefaultView;
            if (row_index >= oBrowse.DataGrid.Records.Count) row_index = oBrowse.DataGrid.Records.Count - 1;
            if (oBrowse.DataGrid.Records.Count > 0) oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[row_index];
        }
        /// <summary>
        /// Gives the stt, in_ck and bold columns the same masked numeric editor style, using the
        /// current thread culture and a blank prompt character.
        /// </summary>
        private void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            XamDataGrid t = sender as XamDataGrid;
            Style style = new Style(typeof(XamNumericEditor));
            Setter maskProperty = new Setter(XamMaskedEditor.MaskProperty, "{double:-16.0}");
            Setter formatProviderProperty = new Setter(ValueEditor.FormatProviderProperty, System.Threading.Thread.CurrentThread.CurrentCulture);
            Setter promptCharProperty = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
            style.Setters.Add(maskProperty);
            style.Setters.Add(formatProviderProperty);
            style.Setters.Add(promptCharProperty);
            t.FieldLayouts[0].Fields["stt"].Settings.EditorStyle = style;
            t.FieldLayouts[0].Fields["in_ck"].Settings.EditorStyle = style;
            t.FieldLayouts[0].Fields["bold"].Settings.EditorStyle = style;
        }

        #region Create, Update, Delete data

        /// <summary>
        /// Builds one INSERT from every column whose value is non-null and not a byte array. Dates
        /// are written as "MMM dd yyyy" in en-US. int, decimal and double values are written bare.
        /// Everything else becomes an N'' literal with single quotes doubled. The thread culture is
        /// switched to en-US so numbers use a dot: 1234.5 stays "1234.5" rather than "1234,5". If
        /// every value is null, no statement runs.
        /// </summary>
        static public void InsertData(DataRow newData, String tableName)
        {
            if (tableName == null || tableName == "") return;
            CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            int length = newData.Table.Columns.Count;
            string sql = "";
            object value = "";
            Type type;
            string columnName = "";
            StringBuilder frm = new StringBuilder();
            StringBuilder val = new StringBuilder();
            try
            {
                for (int i = 0; i < length; i++)
                {
                    value = newData[i];
                    columnName = newData.Table.Columns[i].ColumnName;
                    type = newData.Table.Columns[i].DataType;
                    if (type != typeof(byte[]) && value != null && !(value is DBNull))
                    {
                        frm.Append(",[" + columnName + "]");
                        string s;
                        if (type == typeof(DateTime))
                        {
                            val.Append(",'" + ((DateTime)value).ToString("MMM dd yyyy", new CultureInfo("en-US")) + "'");
                        }
                        else if (type == typeof(int) || type == typeof(decimal) || type == typeof(double))
                        {
                            s = value.ToString().Trim();
                            if (s == "") s = "0";

                            val.Append("," + s + "");
                        }
                        else
                            val.Append(",N'" + value.ToString().Replace("'", "''") + "'");
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Column name: " + columnName);
                Debug.WriteLine("New value: " + value);
                Debug.WriteLine(ex.Message);
                MessageBox.Show(ex.Message);
            }

            if (val.ToString() != "")
            {
                // Substring(1) drops the leading comma that each appended column and value
                // carries.
                sql = "INSERT INTO " + tableName + "(" + frm.ToString().Substring(1) + ") VALUES(" + val.ToString().Substring(1) + ")";
                Debug.WriteLine(sql);
                JalroTra.StartupBase.SysObj.ExcuteNonQuery(new SqlCommand(sql));
            }
            // Restores the culture captured at entry so the rest of the UI keeps its own formats.
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
        }
        /// <summary>
        /// Builds an UPDATE of dmmaubcct whose SET lists only the columns that changed. Its WHERE
        /// matches every old value except column tag, so the stored row is found by its full
        /// previous content. Dates use the zh-CN short-date pattern, which puts the year first.
        /// Null old values become IS NULL. An exception clears the SET list, so nothing is written.
        /// </summary>
        private void UpdateDataChanged(object[] oldData, DataRow newData)
        {
            CultureInfo cul = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            int length = newData.Table.Columns.Count;
            StringBuilder values = new StringBuilder("");
            StringBuilder where = new StringBuilder("");
            object oldValue, newValue = oldValue = "";
            string columnName = "";
            Type type;
            try
            {
                for (int i = 0; i < length; i++)
                {
                    oldValue = oldData[i];
                    newValue = newData[i];
                    columnName = newData.Table.Columns[i].ColumnName;
                    type = newData.Table.Columns[i].DataType;
                    if (columnName == "tag")
                        continue;
                    if (!oldValue.Equals(newValue))
                    {
                        if (newValue != null && !(newValue is DBNull) && type == typeof(DateTime))
                        {
                            values.Append("," + columnName + "='" + ((DateTime)newValue).ToString("d", new CultureInfo("zh-CN")) + "'");
                        }
                        else if (type == typeof(int) || type == typeof(decimal) || type == typeof(double))
                        {
                            // A changed numeric value that became null is written as 0, and a
                            // changed text value that became null is written as an empty string.
                            if (newValue == null || newValue is DBNull) newValue = 0;
                            string s = newValue.ToString().Trim();
                            if (s == "") s = "0";

                            values.Append("," + columnName + "=" + s + "");
                        }
                        else
                        {
                            if (newValue == null || newValue is DBNull) newValue = "";
                            values.Append("," + columnName + "=N'" + newValue.ToString().Replace("'", "''") + "'");
                        }
                    }

                    if (oldValue == null || oldValue is DBNull)
                        where.Append(" AND " + columnName + " IS NULL");
                    else
                    {
                        if (type == typeof(DateTime))
                        {
                            where.Append(" AND " + columnName + "='" + ((DateTime)oldValue).ToString("d", new CultureInfo("zh-CN")) + "'");
                        }
                        else if (type == typeof(int) || type == typeof(decimal) || type == typeof(double))
                        {
                            string s = oldValue.ToString().Trim();
                            if (s == "") s = "0";

                            where.Append(" AND " + columnName + "=" + s + "");
                        }
                        else
                            where.Append(" AND " + columnName + "=N'" + oldValue.ToString().Replace("'", "''") + "'");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                values.Clear();
            }

            if (values.ToString() != "")
            {
                string sql = "UPDATE dmmaubcct SET " + values.ToString().Substring(1);
                where = where.Remove(0, 5);
                sql = sql + " WHERE " + where.ToString();
                Debug.WriteLine(sql);

                SqlCommand cmd = new SqlCommand(sql);

                JalroTra.StartupBase.SysObj.ExcuteNonQuery(cmd);
            }
            System.Threading.Thread.CurrentThread.CurrentCulture = cul;
        }
        /// <summary>
        /// Deletes the row whose stored values equal every non-byte-array column of rec, with null
        /// values matched by IS NULL.
        /// </summary>
        public static void DeleteData(DataRow rec, String tableName)
        {

            if (tableName == null || tableName == "") return;
            CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            int length = rec.Table.Columns.Count;
            string sql = "";
            StringBuilder where = new StringBuilder();
            object value = "";
            Type type;
            string columnName = "";
            try
            {
                for (int i = 0; i < length; i++)
                {
                    value = rec[i];
                    columnName = rec.Table.Columns[i].ColumnName;
                    type = rec.Table.Columns[i].DataType;

                    if (value == null || value is DBNull)
                        where.Append(" AND [" + columnName + "] IS NULL");
                    else
                    {
                        if (type != typeof(byte[]))
                        {
                            if (type == typeof(DateTime))
                            {
                                where.Append(" AND " + string.Format("CONVERT(SmallDateTime, CONVERT(CHAR(12), [{0}], 107))", columnName) + " ='" + ((DateTime)value).ToString("MMM dd yyyy", new CultureInfo("en-US")) + "'");
                            }
                            else if (type == typeof(int) || type == typeof(decimal) || type == typeof(double))
                            {
                                string val = value.ToString().Trim();
                                if (val == "") val = "0";
                                where.Append(" AND [" + columnName + "]=" + val + "");
                            }
                            else
                                where.Append(" AND RTRIM([" + columnName + "])=N'" + value.ToString().TrimEnd().Replace("'", "''") + "'");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Column name: " + columnName);
                Debug.WriteLine("Old value: " + value);
                Debug.WriteLine(ex.Message);
                MessageBox.Show(ex.Message);
            }

            sql = "DELETE FROM " + tableName;
            where = where.Remove(0, 5);
            sql = sql + " WHERE " + where.ToString();
            Debug.WriteLine(sql);
            JalroTra.StartupBase.SysObj.ExcuteNonQuery(new SqlCommand(sql));

            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
        }

        #endregion

        /// <summary>
        /// Resets a period that is empty, zero or outside 1 to 12 to the current month. It then
        /// reads nam1 and ky1 from the first row of the DataContext table and sets the from-date
        /// box to the first day of that month and the to-date box to its last day; period 2 of a
        /// leap year ends on day 29.
        /// </summary>
        private void txtPeriod1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPeriod1.Value == System.DBNull.Value
                || txtPeriod1.Value.ToString() == "0"
                || Convert.ToInt16(txtPeriod1.Value) < 1
                || Convert.ToInt16(txtPeriod1.Value) > 12
                )
                txtPeriod1.Text = DateTime.Now.Month.ToString();

            DataTable TChung = DataContext as DataTable;

            int m_nam1 = (int)TChung.Rows[0]["nam1"];
            int m_ky1 = (int)TChung.Rows[0]["ky1"];

            txtNgay_ct11.Value = new DateTime(m_nam1, m_ky1, 1);
            // Adding a month to day 1 and stepping back one day gives the month's last day
            // whatever its length.
            txtNgay_ct12.Value = new DateTime(m_nam1, m_ky1, 1).AddMonths(1).AddDays(-1);
        }

        /// <summary>
        /// Same rule as the first period, using nam2 and ky2 and the second pair of date boxes.
        /// </summary>
        private void txtPeriod2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPeriod2.Value == System.DBNull.Value
                || txtPeriod2.Value.ToString() == "0"
                || Convert.ToInt16(txtPeriod2.Value) < 1
                || Convert.ToInt16(txtPeriod2.Value) > 12
                )
                txtPeriod2.Text = DateTime.Now.Month.ToString();

            DataTable TChung = DataContext as DataTable;

            int m_nam2 = (int)TChung.Rows[0]["nam2"];
            int m_ky2 = (int)TChung.Rows[0]["ky2"];

            txtNgay_ct21.Value = new DateTime(m_nam2, m_ky2, 1);
            txtNgay_ct22.Value = new DateTime(m_nam2, m_ky2, 1).AddMonths(1).AddDays(-1);
        }

        /// <summary>
        /// Resets a year that is empty, zero or outside 1900 to 2078 to the current year, then
        /// recomputes the first range's date boxes from nam1 and ky1.
        /// </summary>
        private void txtYear1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtYear1.Value == System.DBNull.Value
                || txtYear1.Value.ToString() == "0"
                || Convert.ToInt32(txtYear1.Value) < 1900
                || Convert.ToInt32(txtYear1.Value) > 2078
                )
                txtYear1.Text = DateTime.Now.Year.ToString();

            DataTable TChung = DataContext as DataTable;

            int m_nam1 = (int)TChung.Rows[0]["nam1"];
            int m_ky1 = (int)TChung.Rows[0]["ky1"];

            txtNgay_ct11.Value = new DateTime(m_nam1, m_ky1, 1);
            txtNgay_ct12.Value = new DateTime(m_nam1, m_ky1, 1).AddMonths(1).AddDays(-1);
        }

        /// <summary>
        /// Same as the first year handler, for the second range's year and date boxes.
        /// </summary>
        private void txtYear2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtYear2.Value == System.DBNull.Value
                || txtYear2.Value.ToString() == "0"
                || Convert.ToInt32(txtYear2.Value) < 1900
                || Convert.ToInt32(txtYear2.Value) > 2078
                )
                txtYear2.Text = DateTime.Now.Year.ToString();

            DataTable TChung = DataContext as DataTable;

            int m_nam2 = (int)TChung.Rows[0]["nam2"];
            int m_ky2 = (int)TChung.Rows[0]["ky2"];

            txtNgay_ct21.Value = new DateTime(m_nam2, m_ky2, 1);
            txtNgay_ct22.Value = new DateTime(m_nam2, m_ky2, 1).AddMonths(1).AddDays(-1);
        }

        private void txtMaDVCS_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        public string Ma_dvcs
        {
            get
            {
                return txtMaDVCS.Text;
            }
            set
            {
                txtMaDVCS.Text = value;
            }
        }

        /// <summary>
        /// Reads the first day of the from-period, as kept by the period and year handlers.
        /// </summary>
        public DateTime Tu_ngay
        {
            get
            {
                return (DateTime)txtNgay_ct11.Value;
            }
            set
            {
                txtNgay_ct11.Value = value;
            }
        }
        /// <summary>
        /// Reads the last day of the to-period, as kept by the period and year handlers.
        /// </summary>
        public DateTime Den_ngay
        {
            get
            {
                return (DateTime)txtNgay_ct22.Value;
            }
            set
            {
                txtNgay_ct22.Value = value;
            }
        }
        /// <summary>
        /// This and the next three properties return fixed values and ignore every assignment.
        /// </summary>
        public bool Phu_thuoc
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public int So_lan
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }
        public bool Doanh_nghiep
        {
            get
            {
                return false;
            }
            set
            {
            }
        }
        public bool Lien_ket
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public string Gia_han
        {
            get
            {
                return "";
            }
            set
            {
            }
        }
    }
}
