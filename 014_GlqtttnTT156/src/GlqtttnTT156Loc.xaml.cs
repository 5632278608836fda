/*
 * Implements a report filter dialog and its template editor. On OK the dialog checks the from and
 * to periods, writes the chosen periods, dates, supplement count and three company-type flags into
 * system variables, and hides. When it is not the first load, it also asks the owning StartUp
 * object to rebuild its SQL and reload. F3 opens a FormBrowse grid over the template rows of the
 * current report. Its add, edit and delete handlers open a one-row edit dialog and write each
 * change to dmmaubcct through INSERT, UPDATE and DELETE statements built from the row's columns,
 * under a temporary en-US culture. The oBrowse field ties these handlers together, so they work
 * only after EditTemplate has created it.
 */
using System.Windows.Input;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System;
using System.Threading;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using SmReport;
using SmDefine;
using LorlaNor.SM.FormBrowse;
using LorlaNor;
using ConfirmGridView = JalroTra.ConfirmGridView;
using NumericTextBox = JalroTra.NumericTextBox;
using ExMessageBox = JalroTra.ExMessageBox;
using ExTabControl = JalroTra.ExTabControl;
using ExTabItem = JalroTra.ExTabItem;
using AutoCompleteTextBox = JalroTra.AutoCompleteTextBox;
using GridSearch = SmReport.ControlDetailFilter3;
using Button = System.Windows.Controls.Button;
using Group = System.Windows.Controls.GroupBox;
using TextBlock = System.Windows.Controls.TextBlock;
using TextBox = System.Windows.Controls.TextBox;
using DateTime = System.DateTime;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using DateTextBox = JalroTra.DateTextBox;
using XamComboEditor = Infragistics.Windows.Editors.XamComboEditor;
using Keyboard = System.Windows.Input.Keyboard;
using Key = System.Windows.Input.Key;
using SqlCommand = System.Data.SqlClient.SqlCommand;
using StartupBase = JalroTra.StartupBase;
using ToolBar = System.Windows.Controls.ToolBar;
using ToolBarButton = JalroTra.ToolBarButton;
using Visibility = System.Windows.Visibility;
using Brushes = System.Windows.Media.Brushes;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;
using XamMaskedEditor = Infragistics.Windows.Editors.XamMaskedEditor;
using XamNumericEditor = Infragistics.Windows.Editors.XamNumericEditor;
using RoutedEventHandler = System.Windows.RoutedEventHandler;
using ValueEditor = Infragistics.Windows.Editors.ValueEditor;
using XamDataGrid = Infragistics.Windows.DataPresenter.XamDataGrid;
using DataPresenterBase = Infragistics.Windows.DataPresenter.DataPresenterBase;
using FieldLayoutInitializedEventArgs = Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs;


namespace GlqtttnTT156
{
    public partial class GlqtttnTT156Loc : FormFilter, ILoc
    {

        /// <summary>
        /// Created anew by EditTemplate on each F3 press; the browse handlers, CheckCode and the
        /// reload handler all read the grid and active record from it.
        /// </summary>
        private FormBrowse oBrowse;
        /// <summary>
        /// While true, OK only stores the filter values and hides the dialog; when false, OK also
        /// has XuLy rebuild its SQL and reload.
        /// </summary>
        public bool isFirstLoad { get; set; }


        public GlqtttnTT156Loc(string mau_bc)
        {
            InitializeComponent();
            
            // Starts in first-load mode, so the first OK does not ask XuLy to refresh.
            this.isFirstLoad = true;

        }

        /// <summary>
        /// The object whose GenSql and oBrowse_CTRL_R run on OK when isFirstLoad is false, so it
        /// must be set before that flag is cleared.
        /// </summary>
        public StartUp XuLy { get; set; }

        public string AdvanceFilter
        {
            get
            {
                // Regenerates the filter strings from the detail filter control's current entries
                // first, so the returned first string reflects what the user has just entered.
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        private bool _isok;
        /// <summary>
        /// Set to true after a successful OK; nothing in this class sets it back to false.
        /// </summary>
        public bool IsOk
        {
            get { return _isok; }
            set { _isok = value; }

        }

        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
          if (this.CheckValid())
           {
                // Builds the first day of each chosen period, e.g. period 3 and year 2024 give
                // 1 Mar 2024.
                BindingSysObj.SetSysvar("M_ngay_ct1", new DateTime(Convert.ToInt32(txtYear1.Text.Trim()), Convert.ToInt32(txtPeriod1.Text.Trim()), 1));
                BindingSysObj.SetSysvar("M_ngay_ct2", new DateTime(Convert.ToInt32(txtYear2.Text.Trim()), Convert.ToInt32(txtPeriod2.Text.Trim()), 1));
                // Stores the three checkbox flags as 1 or 0 alongside the two period start dates.
                SetSysvar();

                // Month numbers are kept as plain integers in M_THANG1 and M_THANG2, separately
                // from the full dates stored above.
                int tu_ngay1 = (int)txtPeriod1.nValue;
                int den_ngay1 = (int)txtPeriod2.nValue;
                // Copies the supplement count into a static field on StartUp, where any code
                // reading StartUp can see it.
                StartUp.nLanbosung = (int)txtLanBosung.nValue;
                this.BindingSysObj.SetSysvar("M_THANG1", tu_ngay1);
                this.BindingSysObj.SetSysvar("M_THANG2", den_ngay1);
                this.IsOk = true;

                if (!this.isFirstLoad)
                {
                    XuLy.GenSql();
                    XuLy.oBrowse_CTRL_R(null, null);
                }

                // Hide keeps the window instance, so a later showing still has the values entered
                // here.
                this.Hide();
           }
        }




        /// <summary>
        /// A system variable whose text is "1" checks its box; any other value clears it.
        /// </summary>
        private void GetSysvar()
        {
            chkDoanh_nghiep.IsChecked = BindingSysObj.GetSysVar("M_DN_NHO").ToString().Equals("1");
            chkPhu_thuoc.IsChecked = BindingSysObj.GetSysVar("M_DN_SXPT").ToString().Equals("1");
            chkLien_ket.IsChecked = BindingSysObj.GetSysVar("M_DN_KHLK").ToString().Equals("1");
        }

        public void SetFirstFocus()
        {
            txtPeriod1.Focus();
        }

 



        private void SetSysvar()
        {
            // IsChecked is nullable, so comparing with true maps both unchecked and indeterminate
            // to 0.
            this.BindingSysObj.SetSysvar("M_DN_NHO", chkDoanh_nghiep.IsChecked == true ? 1 : 0);
            this.BindingSysObj.SetSysvar("M_DN_SXPT", chkPhu_thuoc.IsChecked == true ? 1 : 0);
            this.BindingSysObj.SetSysvar("M_DN_KHLK", chkLien_ket.IsChecked == true ? 1 : 0);
        }


        /// <summary>
        /// Returns false after showing a message. The two zero-period checks run only while nothing
        /// has failed yet. The order check runs regardless, so it can show a second message. It
        /// compares periods as month counts. For example, 2023 period 11 to 2024 period 2 gives
        /// 2024*12+2 = 24290 against 2023*12+11 = 24287, which passes. Swapping the two fails.
        /// </summary>
        private bool CheckValid()
        {
            bool ok = true;

            int iy = Convert.ToInt32(LorlaNor.NgayTC.GetYearOfDate(StartUp.M_ngay_ct0));
            int ip = Convert.ToInt32(LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0));

            //Kiem tra period
            int syear1 = Convert.ToInt16(txtYear1.Value);
            // Only a zero period is rejected here; the period LostFocus handlers replace values
            // outside 1 to 12 with the current month before OK is reached.
            int speriod1 = Convert.ToInt16(txtPeriod1.Value);
            if (speriod1 == 0 && ok == true)
            {
                JalroTra.ExMessageBox.Show(1530, this.BindingSysObj, "Kỳ từ 1 đến 12!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                ok = false;
                txtPeriod1.Focus();
            }

            //Kiem tra period
            int syear2 = Convert.ToInt16(txtYear2.Value);
            int speriod2 = Convert.ToInt16(txtPeriod2.Value);
            if (speriod2 == 0 && ok == true)
            {
                JalroTra.ExMessageBox.Show(1545, this.BindingSysObj, "Kỳ từ 1 đến 12!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                ok = false;
                txtPeriod2.Focus();
            }

            if (syear2 * 12 + speriod2 < syear1 * 12 + speriod1)
            {
                JalroTra.ExMessageBox.Show(1555, this.BindingSysObj, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                ok = false;
                txtYear2.Focus();
            }

            return ok;
        }


        private void FrmGlqtttnTT156Loc_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The detail filter control needs its system object, filter ID and table list before
            // AdvanceFilter asks it to build SQL.
            GridSearch.SysObj = this.BindingSysObj;
            GridSearch.filterID = "GlqtttnTT156";
            GridSearch.tableList = "ct00";
            // Runs the period handlers once so out-of-range periods are reset and the four date
            // boxes are filled before the user touches them.
            txtPeriod1_LostFocus(null, null);
            txtPeriod2_LostFocus(null, null);
            GetSysvar();

        }

        /// <summary>
        /// A XamComboEditor sender always returns true; every other sender follows the base class
        /// rule.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamComboEditor) return true;
            return base.IsEnterToPassObject(sender);
        }
        #region SelectAll TextBox
        private void txt_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // The handler assumes its sender is a NumericTextBox; selecting all lets typed input
            // replace the old number.
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }
        #endregion

        private void FrmGlqtttnTT156Loc_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only a bare F3, with no Ctrl, Alt or Shift held, opens the template editor.
            if (Keyboard.Modifiers == ModifierKeys.None)
                if (e.Key == Key.F3)
                    EditTemplate();

        }

        /// <summary>
        /// Loads every template row of the report code held in StartUp.Mau_bc, ordered by stt then
        /// ma_so, and returns the first result table.
        /// </summary>
        private DataTable GetTemplate()
        {
            String sql;

            sql = "SELECT mau_bc, nam, thu_tu, stt, ma_so1, ma_so, chi_tieu, chi_tieu2, tien, tien_nt, in_ck, bold, tk_no, tk_co, cach_tinh, kind, script1, script2, cell01, cell02, type01, type02  from [v_GlqtttnTT156] WHERE mau_bc = @mau_bc order by stt, ma_so";
            Debug.WriteLine(sql);
            SqlCommand sqlgetdata = new SqlCommand(sql);
            // string.Format turns Mau_bc into its text form; a null code becomes an empty string.
            sqlgetdata.Parameters.AddWithValue("@mau_bc", string.Format("{0}", StartUp.Mau_bc));
            Debug.WriteLine(sqlgetdata.CommandText);
            DataSet oldDataset = JalroTra.Sql.ExcuteReader(sqlgetdata);
            if (oldDataset == null || oldDataset.Tables.Count == 0)
            {
                // When no result set comes back, the application shuts down unless it runs inside
                // the ZalnoVel process; in both cases the caller gets null.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    System.Windows.Application.Current.Shutdown(0);
                return null;
            }

            return oldDataset.Tables[0];
        }



        /// <summary>
        /// Builds the template editor. It loads the rows, checks them against
        /// StartUp.TemplateFields, wires the F3, F4, F8 and Ctrl+R handlers, adds toolbar buttons
        /// and shows the browse window modally. Returns early if loading gave no table.
        /// </summary>
        private void EditTemplate()
        {
            DataTable data = GetTemplate();
            if (data == null)
                return;

            string fields = StartUp.TemplateFields;

            StartUp.Verify(data, fields);

            // The view's sort keys are stt then ma_so; oBrowse_F4 relies on this order when it
            // calls FindRows with those two values.
            data.DefaultView.Sort = "stt, ma_so";

            oBrowse = new FormBrowse(StartupBase.SysObj, data.DefaultView, fields);

            ((DataPresenterBase)oBrowse.DataGrid).FieldLayoutInitialized +=
                new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);


            oBrowse.CTRL_R += oBrowse_CTRL_R;
            oBrowse.F3 += oBrowse_F3;
            oBrowse.F4 += oBrowse_F4;
            oBrowse.F8 += oBrowse_F8;

            // Indices 2, 3 and 5 refer to the original toolbar order because they are hidden
            // before any insert. After both inserts the items read: original 0, btnF4, original 1,
            // btnF8, original 2, and so on.
            object toolBar = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            Debug.WriteLine(toolBar, "tbReport");
            if (toolBar != null)
            {
                ToolBar tb = toolBar as ToolBar;
                (tb.Items[2] as ToolBarButton).Visibility = Visibility.Collapsed;
                (tb.Items[3] as ToolBarButton).Visibility = Visibility.Collapsed;
                (tb.Items[5] as ToolBarButton).Visibility = Visibility.Collapsed;

                ToolBarButton btnF4 = new ToolBarButton();
                btnF4.BorderBrush = Brushes.Transparent;
                btnF4.Name = "btnF4"; btnF4.Text = "Thêm"; btnF4.ToolTip = "F4"; btnF4.ImagePath = @"Images\AddNew.png";
                // The toolbar Add button routes to the same handler as the F4 key.
                btnF4.Click += new RoutedEventHandler(this.newButton_Click);

                tb.Items.Insert(1, btnF4);

                ToolBarButton btnF8 = new ToolBarButton();
                btnF8.BorderBrush = Brushes.Transparent;
                btnF8.Name = "btnF8"; btnF8.Text = "Xoá"; btnF8.ToolTip = "F8"; btnF8.ImagePath = @"Images\Delete.png";
                btnF8.Click += new RoutedEventHandler(this.delButton_Click);
                tb.Items.Insert(3, btnF8);

            }

            LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = JalroTra.StartupBase.M_LAN;
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Sửa mẫu");
            // Any language code other than "V" gets the English title instead.
            if (JalroTra.StartupBase.M_LAN != "V")
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Edit template");
            oBrowse.frmBrw.LanguageID = "GlqtttnTT156LocF3";
            oBrowse.ShowDialog();

        }


        /// <summary>
        /// Given to the edit dialog as its CodeIsExisted check. A blank code returns false.
        /// Otherwise it searches the distinct ma_so values in the grid's view, shows a message and
        /// returns true on a match.
        /// </summary>
        private bool CheckCode(string ma_so)
        {
            var dv = oBrowse.DataGrid.DataSource as DataView;
            if (ma_so.Trim() == "")
                return false;
            if (dv.ToTable(true, new[] { "ma_so" }).Select(String.Format("ma_so = '{0}'", ma_so)).Any())
            {
                JalroTra.ExMessageBox.Show(1560, StartupBase.SysObj, string.Format("Mã số '[{0}]' đã tồn tại!", ma_so.Trim()), "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return true;
            }
            return false;
        }



        /// <summary>
        /// Checks a formula string of codes joined by + and -. Every piece must be a ma_so in the
        /// table, so "01+02-03" needs rows 01, 02 and 03. An empty formula passes. If ma_so cannot
        /// become the primary key, the check is skipped and true is returned. The key stays set on
        /// the passed table afterwards.
        /// </summary>
        public static bool CheckNorm(DataTable data, String norm, bool notify)
        {
            norm = norm.Trim();
            if (norm.Length == 0)
                return true;


            try
            {
                data.PrimaryKey = new[] { data.Columns["ma_so"] };
            }
            catch (Exception e)
            {
                Debug.Write(e.Message);
                return true;
            }
            // Both signs are split characters, so the signs themselves are dropped and only the
            // codes are checked.
            string[] ss = norm.Split("+-".ToCharArray());
            for (int i = 0; i < ss.Length; i++)
            {
                if (!data.Rows.Contains(ss[i]))
                {
                    if (notify)
                        JalroTra.ExMessageBox.Show(1565, StartupBase.SysObj, "Khai báo công thức sai!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            // Needs an active record; the confirmation defaults to No.
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.DataItem == null)
                return;
            MessageBoxResult ret = JalroTra.ExMessageBox.Show(1570, StartupBase.SysObj, "Có chắc chắn xoá không?", "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No);
            if (ret == MessageBoxResult.No)
                return;
            DataRowView record = oBrowse.ActiveRecord.DataItem as DataRowView;
            // The database row is deleted before the grid row. The WHERE clause names every column
            // of the browse table, so each of those columns must exist in dmmaubcct for the
            // statement to run.
            DeleteData(record.Row, "dmmaubcct");
            record.Delete();
        }
        private void delButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            oBrowse_F8(sender, null);
        }

        /// <summary>
        /// Adds a template row. The new row is given the current report code and edited in the
        /// dialog. It is added to the table only if the dialog confirms, and its changes are then
        /// accepted. The active-item lookup is queued at background priority, so it runs after the
        /// grid has processed the new row. It finds the row through the view's stt, ma_so sort.
        /// </summary>
        private void oBrowse_F4(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.DataSource == null)
                return;

            DataView data = oBrowse.DataGrid.DataSource as DataView;
            DataTable data1 = data.Table;
            DataRow r = data1.NewRow();
            r["mau_bc"] = StartUp.Mau_bc;
            if (Sua_Mau(r, ActionTask.Add))
            {
                data1.Rows.Add(r);
            }
            // Accepting changes leaves the table with no pending row states after either outcome.
            data1.AcceptChanges();

            base.Dispatcher.BeginInvoke(new Action(
                    delegate()
                    {
                        DataRowView[] records = data.FindRows(new object[]{r["stt"], r["ma_so"]});
                        if (records != null && records.Any())
                            oBrowse.DataGrid.ActiveDataItem = records[0];
                    }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void newButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            oBrowse_F4(sender, null);
        }

        /// <summary>
        /// Edits the active row in place through the dialog, then accepts changes so the row
        /// carries no pending edit state.
        /// </summary>
        private void oBrowse_F3(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.DataItem == null)
                return;

            DataRowView r = oBrowse.ActiveRecord.DataItem as DataRowView;

            Sua_Mau(r.Row, ActionTask.Edit);

            r.Row.Table.AcceptChanges();
        }




        /// <summary>
        /// Edits a copy of the row in a one-row clone table, so the grid row changes only if the
        /// dialog confirms. The original values are captured first because the UPDATE matches the
        /// database row by them. The title is "Them" or "Sua" in Vietnamese, and "New" or "Edit"
        /// otherwise. Returns true after the change is written.
        /// </summary>
        private bool Sua_Mau(DataRow row, ActionTask mode)
        {
            object[] oldData = row.ItemArray;

            DataTable data = row.Table.Clone();
            data.Rows.Add(row.ItemArray);


            String s = "Them";
            if (JalroTra.StartupBase.M_LAN == "V")
            {
                if (mode == ActionTask.Edit)
                    s = "Sua";
            }
            else
            {
                if (mode == ActionTask.Edit)
                    s = "Edit";
                else
                    s = "New";
            }

            GlqtttnTT156F dlg = new GlqtttnTT156F();
            dlg.DisplayLanguage = DisplayLanguage;
            dlg.DataContext = data;
            dlg.BindingSysObj = BindingSysObj;
            dlg.Title = s;

            dlg.Mode = mode;
            // The dialog gets the full template table and CheckCode, so it can test a new code
            // against the other rows.
            dlg.ReportDataTemplate = row.Table;
            dlg.CodeIsExisted = CheckCode;
            LorlaNor.SysFunc.LoadIcon(dlg);

            if ((bool)!dlg.ShowDialog())
                return false;

            // Copies the confirmed values back into the caller's row before they are written to
            // the database.
            row.ItemArray = data.Rows[0].ItemArray;


            if (mode == ActionTask.Add)
                InsertData(data.Rows[0], "dmmaubcct");
            else
                UpdateDataChanged(oldData, data.Rows[0]);
            return true;
        }

        /// <summary>
        /// Reloads the template and keeps roughly the same position. The active index is
        /// remembered, then clamped to the new record count. For example, index 7 with 5 records
        /// becomes 4. With no records the selection step is skipped.
        /// </summary>
        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int index = 0;
            if (oBrowse.ActiveRecord != null)
                index = oBrowse.ActiveRecord.Index;
            DataTable data = GetTemplate();
            if (data == null)
                return;

            data.DefaultView.Sort = "stt, ma_so";
            oBrowse.DataGrid.DataSource = data.DefaultView;

            if (index >= oBrowse.DataGrid.Records.Count)
                index = oBrowse.DataGrid.Records.Count - 1;
            if (oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];

        }

        /// <summary>
        /// Builds one numeric editor style with the given mask, the current thread culture as its
        /// format provider and a blank prompt character. It applies the style to the stt, in_ck and
        /// bold fields of the first layout, so those three fields must exist.
        /// </summary>
        private void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            XamDataGrid dataGrid = sender as XamDataGrid;

            Style styleNum = new Style(typeof(XamNumericEditor));
            Setter sMask = new Setter(XamMaskedEditor.MaskProperty, "{double:-16.0}");
            Setter sCulture = new Setter(ValueEditor.FormatProviderProperty, System.Threading.Thread.CurrentThread.CurrentCulture);
            Setter sPrompt = new Setter(Infragistics.Windows.Editors.XamMaskedEditor.PromptCharProperty, ' ');
            
            styleNum.Setters.Add(sMask);
            styleNum.Setters.Add(sCulture);
            styleNum.Setters.Add(sPrompt);

            dataGrid.FieldLayouts[0].Fields["stt"].Settings.EditorStyle = styleNum;
            dataGrid.FieldLayouts[0].Fields["in_ck"].Settings.EditorStyle = styleNum;
            dataGrid.FieldLayouts[0].Fields["bold"].Settings.EditorStyle = styleNum;



        }


        public static void InsertData(DataRow newData, String tableName)
        {
            if (tableName == null || tableName == "")
                return;
            CultureInfo cultureStore = Thread.CurrentThread.CurrentCulture;
            // The culture is switched to en-US while values are converted and restored at the end
            // of the method.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            int n = newData.Table.Columns.Count;
            String sql = "";
            object value;
            Type columnType;
            String columnName = "";
            String columns, values;
            columns = values = "";
            value = "";
            SqlCommand command = new SqlCommand();
            try
            {
                for (int i = 0; i < n; i++)
                {
                    value = newData[i];
                    columnName = newData.Table.Columns[i].ColumnName;
                    columnType = newData.Table.Columns[i].DataType;
                    if (columnType == typeof(Byte[])) continue;
                    if (value == null || value is DBNull)
                        continue;

                    columns = columns + ",[" + columnName + "]";
                    String paramName = "@p" + i;
                    values = values + "," + paramName;
                    if (columnType == typeof(DateTime))
                    {
                        command.Parameters.AddWithValue(paramName, ((DateTime)value).Date);
                    }
                    else if (columnType == typeof(int) || columnType == typeof(decimal) || columnType == typeof(double))
                    {
                        command.Parameters.AddWithValue(paramName, value);
                    }
                    else command.Parameters.AddWithValue(paramName, value.ToString());
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("Column name: " + columnName);
                Debug.WriteLine("New value: " + value);
                Debug.WriteLine(e.Message);
                System.Windows.MessageBox.Show(e.Message);
            }
            if (values != "")
            {
                // Substring(1) drops the leading comma from both lists.
                sql = "INSERT INTO " + tableName + "(" + columns.Substring(1) + ") VALUES(" + values.Substring(1) + ")";
                Debug.WriteLine(sql);
                command.CommandText = sql;
                JalroTra.StartupBase.SysObj.ExcuteNonQuery(command);
            }
            Thread.CurrentThread.CurrentCulture = cultureStore;
        }


        /// <summary>
        /// Updates the dmmaubcct row matching the old values. The SET list holds only changed
        /// columns, while the WHERE clause holds every column except tag. A cleared number is
        /// written as 0. Any other cleared value, a date included, goes through the text branch and
        /// is written as an empty string. An old null value becomes IS NULL instead of a parameter.
        /// </summary>
        private void UpdateDataChanged(object[] oldData, DataRow newData)
        {
            CultureInfo cultureStore = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            int n = newData.Table.Columns.Count;
            String sql = "";
            String where = "";
            object value, oldValue;
            Type columnType;
            String columnName = "";
            oldValue = value = "";
            SqlCommand sq = new SqlCommand();
            try
            {
                for (int i = 0; i < n; i++)
                {
                    oldValue = oldData[i];
                    value = newData[i];
                    columnName = newData.Table.Columns[i].ColumnName;
                    columnType = newData.Table.Columns[i].DataType;
                    if (columnName == "tag")
                        continue;

                    // New and old values use separate @v and @o prefixes plus the column index, so
                    // both can sit in one command.
                    String newParam = "@v" + i;
                    String oldParam = "@o" + i;
                    if (!oldValue.Equals(value))
                    {
                        if (value != null && !(value is DBNull) && columnType == typeof(DateTime))
                        {
                            sql = sql + "," + columnName + "=" + newParam;
                            sq.Parameters.AddWithValue(newParam, ((DateTime)value).Date);
                        }
                        else if (columnType == typeof(int) || columnType == typeof(decimal) || columnType == typeof(double))
                        {
                            if (value == null || value is DBNull)
                                value = 0;
                            sql = sql + "," + columnName + "=" + newParam;
                            sq.Parameters.AddWithValue(newParam, value);
                        }
                        else
                        {
                            if (value == null || value is DBNull)
                                value = "";
                            sql = sql + "," + columnName + "=" + newParam;
                            sq.Parameters.AddWithValue(newParam, value.ToString());
                        }
                    }

                    if (oldValue == null || oldValue is DBNull)
                        where = where + " AND " + columnName + " IS NULL";
                    else
                    {
                        if (columnType == typeof(DateTime))
                        {
                            where = where + " AND " + columnName + "=" + oldParam;
                            sq.Parameters.AddWithValue(oldParam, ((DateTime)oldValue).Date);
                        }
                        else if (columnType == typeof(int) || columnType == typeof(decimal) || columnType == typeof(double))
                        {
                            where = where + " AND " + columnName + "=" + oldParam;
                            sq.Parameters.AddWithValue(oldParam, oldValue);
                        }
                        else
                        {
                            where = where + " AND " + columnName + "=" + oldParam;
                            sq.Parameters.AddWithValue(oldParam, oldValue.ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
                // After an error the SQL is emptied, so no UPDATE runs.
                sql = "";
            }
            // When no column changed, the SET list is empty and no statement is sent.
            if (sql != "")
            {
                sql = "UPDATE dmmaubcct SET " + sql.Substring(1);
                where = where.Substring(5);

                sql = sql + " WHERE " + where;
                Debug.WriteLine(sql);
                sq.CommandText = sql;
                JalroTra.StartupBase.SysObj.ExcuteNonQuery(sq);
            }
            Thread.CurrentThread.CurrentCulture = cultureStore;

        }

        /// <summary>
        /// Deletes rows matching every column value of the given row. A null value becomes IS NULL,
        /// and this comes before the byte array skip, so a null binary column is still matched.
        /// Dates are compared through a CONVERT round trip, so only the date part counts. Text is
        /// compared with RTRIM on the column and TrimEnd on the value, so trailing spaces on either
        /// side are ignored.
        /// </summary>
        public static void DeleteData(DataRow rec, String tableName)
        {
            if (tableName == null || tableName == "")
                return;
            CultureInfo cultureStore = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            int n = rec.Table.Columns.Count;
            String sql = "";
            String where = "";
            object value;
            Type columnType;
            String columnName = "";
            value = "";
            SqlCommand command = new SqlCommand();
            try
            {
                for (int i = 0; i < n; i++)
                {
                    value = rec[i];
                    columnName = rec.Table.Columns[i].ColumnName;
                    columnType = rec.Table.Columns[i].DataType;
                    if (value == null || value is DBNull)
                        where = where + " AND [" + columnName + "] IS NULL";
                    else
                    {
                        if (columnType == typeof(Byte[])) continue;
                        String paramName = "@p" + i;
                        if (columnType == typeof(DateTime))
                        {
                            where = where + " AND " + String.Format("CONVERT(SmallDateTime, CONVERT(CHAR(12), [{0}], 107))", columnName) + " =" + paramName;
                            command.Parameters.AddWithValue(paramName, ((DateTime)value).Date);
                        }
                        else if (columnType == typeof(int) || columnType == typeof(decimal) || columnType == typeof(double))
                        {
                            where = where + " AND [" + columnName + "]=" + paramName;
                            command.Parameters.AddWithValue(paramName, value);
                        }
                        else
                        {
                            where = where + " AND RTRIM([" + columnName + "])=" + paramName;
                            command.Parameters.AddWithValue(paramName, value.ToString().TrimEnd());
                        }
                    }

                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("Column name: " + columnName);
                Debug.WriteLine("Old value: " + value);
                Debug.WriteLine(e.Message);
                System.Windows.MessageBox.Show(e.Message);
            }

            sql = "DELETE FROM " + tableName;
            where = where.Substring(5);
            sql = sql + " WHERE " + where;
            Debug.WriteLine(sql);
            command.CommandText = sql;
            JalroTra.StartupBase.SysObj.ExcuteNonQuery(command);
            Thread.CurrentThread.CurrentCulture = cultureStore;
        }



        /// <summary>
        /// A blank, zero or out-of-range period is replaced with the current month. The date boxes
        /// are then filled from the nam1 and ky1 columns of the first row of the DataContext table.
        /// For example, nam1 2024 and ky1 2 give 1 Feb 2024. Adding one month and subtracting one
        /// day gives 29 Feb 2024.
        /// </summary>
        private void txtPeriod1_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (txtPeriod1.Value == DBNull.Value || txtPeriod1.Value.ToString() == "0"
                    || Convert.ToInt16(txtPeriod1.Value) < 1 || Convert.ToInt16(txtPeriod1.Value) > 12)
            {
                txtPeriod1.Text = DateTime.Now.Month.ToString();
            }

            var data = this.DataContext as DataTable;

            int nam_ky1 = (int)data.Rows[0]["nam1"];
            int ky_ky1 = (int)data.Rows[0]["ky1"];

            txtNgay_ct11.Value = new DateTime(nam_ky1, ky_ky1, 1);
            txtNgay_ct12.Value = new DateTime(nam_ky1, ky_ky1, 1).AddMonths(1).AddDays(-1);
        }

        /// <summary>
        /// Same as the from-period handler, using nam2 and ky2 for the to-period date boxes.
        /// </summary>
        private void txtPeriod2_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (txtPeriod2.Value == DBNull.Value || txtPeriod2.Value.ToString() == "0"
                    || Convert.ToInt16(txtPeriod2.Value) < 1 || Convert.ToInt16(txtPeriod2.Value) > 12)
            {
                txtPeriod2.Text = DateTime.Now.Month.ToString();
            }

            var data = this.DataContext as DataTable;

            int nam_ky2 = (int)data.Rows[0]["nam2"];
            int ky_ky2 = (int)data.Rows[0]["ky2"];

            txtNgay_ct21.Value = new DateTime(nam_ky2, ky_ky2, 1);
            txtNgay_ct22.Value = new DateTime(nam_ky2, ky_ky2, 1).AddMonths(1).AddDays(-1);
        }


        /// <summary>
        /// A blank, zero or out-of-range year, outside 1900 to 2078, becomes the current year. The
        /// from-period date boxes are then refilled from nam1 and ky1 as in the period handler.
        /// </summary>
        private void txtYear1_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (txtYear1.Value == DBNull.Value || txtYear1.Value.ToString() == "0"
                    || Convert.ToInt32(txtYear1.Value) < 1900 || Convert.ToInt32(txtYear1.Value) > 2078)
            {
                txtYear1.Text = DateTime.Now.Year.ToString();
            }

            var data = this.DataContext as DataTable;
            int nam_ky1 = (int)data.Rows[0]["nam1"];
            int ky_ky1 = (int)data.Rows[0]["ky1"];

            txtNgay_ct11.Value = new DateTime(nam_ky1, ky_ky1, 1);
            txtNgay_ct12.Value = new DateTime(nam_ky1, ky_ky1, 1).AddMonths(1).AddDays(-1);

        }

        /// <summary>
        /// Same as the from-year handler, refilling the to-period date boxes from nam2 and ky2.
        /// </summary>
        private void txtYear2_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (txtYear2.Value == DBNull.Value || txtYear2.Value.ToString() == "0"
                    || Convert.ToInt32(txtYear2.Value) < 1900 || Convert.ToInt32(txtYear2.Value) > 2078)
            {
                txtYear2.Text = DateTime.Now.Year.ToString();
            }

            var data = this.DataContext as DataTable;
            int nam_ky2 = (int)data.Rows[0]["nam2"];
            int ky_ky2 = (int)data.Rows[0]["ky2"];

            txtNgay_ct21.Value = new DateTime(nam_ky2, ky_ky2, 1);
            txtNgay_ct22.Value = new DateTime(nam_ky2, ky_ky2, 1).AddMonths(1).AddDays(-1);


        }




        private void txtLanBosung_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // A blank supplement count is stored as "0", so the later numeric read has a value.
            if (string.IsNullOrEmpty(this.txtLanBosung.Text.Trim().ToString()))
                this.txtLanBosung.Text = "0";
        }


        private void txtLanBosung_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            txtLanBosung.SelectAll();
        }

        private void txtMaDVCS_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        public string Ma_dvcs
        {
            get { return txtMaDVCS.Text; }
            set { txtMaDVCS.Text = value; }
        }
        /// <summary>
        /// Start of the first day of the from-period, as filled by the period and year LostFocus
        /// handlers.
        /// </summary>
        public DateTime Tu_ngay
        {
            get { return (DateTime)txtNgay_ct11.Value; }
            set { txtNgay_ct11.Value = value; }

        }
        /// <summary>
        /// Last day of the to-period, so Tu_ngay to Den_ngay spans both periods in full.
        /// </summary>
        public DateTime Den_ngay
        {
            get { return (DateTime)txtNgay_ct22.Value; }
            set { txtNgay_ct22.Value = value; }

        }


        /// <summary>
        /// Reads the checkbox directly; the matching system variable is written only on OK.
        /// </summary>
        public bool Doanh_nghiep
        {
            get { return (bool)chkDoanh_nghiep.IsChecked; }
            set { chkDoanh_nghiep.IsChecked = value; }
        }

        public bool Phu_thuoc
        {
            get { return (bool)chkPhu_thuoc.IsChecked; }
            set { chkPhu_thuoc.IsChecked = value; }
        }

        public bool Lien_ket
        {
            get { return (bool)chkLien_ket.IsChecked; }
            set { chkLien_ket.IsChecked = value; }
        }

        /// <summary>
        /// Reads the supplement count; the setter ignores the value passed to it.
        /// </summary>
        public int So_lan
        {
            get { return (int)txtLanBosung.nValue; }
            set { }

        }

        /// <summary>
        /// Always returns an empty string, and the setter ignores the value passed to it.
        /// </summary>
        public string Gia_han { get { return ""; } set { } }
    }

}
