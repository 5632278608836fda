/*
 * Runs the filter dialog for a report and manages that report's templates. On OK it checks the
 * date and the chosen template's formula rows. It then marks the template as the default in
 * Dmmaubc and, except on the first load, rebuilds and reloads the report through Xuly before
 * hiding. The template button opens the NorvaVia4 manager with insert, modify, copy and view
 * handlers. Each handler edits a one-row copy in GltcdTF and writes it back only when confirmed.
 * On exit the manager checks for duplicate codes and formula errors. Closing only hides the
 * window, so one instance is shown again and again.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using SmDefine;
using LorlaNor;
using SmReport4;
using NorvaVia4;
using System.Data.SqlClient;

namespace GltcdT
{
  /// <summary>
  /// Interaction logic for GltcdTLoc.xaml
  /// </summary>
  public partial class GltcdTLoc : FormFilter
  {
    #region Properties
        public StartUp Xuly { get; set; }

        private NorvaVia4.Manager manager;

        /// <summary>
        /// Set to true only when OK passes the date check; ShowDialog returns this flag.
        /// </summary>
        private bool bResult = false;
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }

        public string AdvanceFilter
        {
            get
            {
                // Regenerates the filter SQL on every read, then returns its first entry.
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }
        public GltcdTLoc()
    {
            InitializeComponent();
            LoadReportTemplate();
            // Built once and reused by btnTaoMau_Click, which attaches its handlers only while the
            // manager is shown.
            manager = new NorvaVia4.Manager(StartupBase.SysObj, "Gltcd", StartUp.TemplateFields, "stt;ma_so");
            // Queued at Background priority so the search setup runs after construction has
            // returned, rather than inside the constructor.
            Dispatcher.BeginInvoke(new Action(() => txtMaDVCS.SearchInit()),
              System.Windows.Threading.DispatcherPriority.Background);
    }

  #endregion

  #region events
        /// <summary>
        /// While true, OK only stores the choices and hides; the report is not regenerated.
        /// </summary>
        public bool isFirstLoad = true;
    private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e) {
            // Assumes a template row is selected; its file_maubc becomes the report template for
            // the run.
            StartUp.sMau_report = (cboChon_mau.SelectedItem as DataRowView).Row["file_maubc"].ToString();
            if ("".Equals(txtNgay_ct0.Text) || !txtNgay_ct0.IsValueValid)

            {
                ExMessageBox.Show(2305, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct0.Focus();
            }
            else {
                // Fetches the distinct code and formula pairs declared for the chosen template.
                string tempSql ="select DISTINCT ma_so, cach_tinh from dmmaubcct where ma_so IS NOT NULL and mau_bc = @mau_bc";
                var cmdTemplate = new SqlCommand(tempSql);
                cmdTemplate.Parameters.AddWithValue("@mau_bc", StartUp.sMau_report);

                DataTable data = Sql.ExcuteReader(cmdTemplate).Tables[0];

                // Here the check only shows messages; OK continues whether it passes or fails.
                CheckTemplate(data);
                bResult = true;
                //// Update [default] in Dmmaubc
                var drMau = cboChon_mau.SelectedItem as DataRowView;
                // One UPDATE sets the flag to 1 for the chosen file and to 0 for every other file
                // under the same ma_maubc. For example, with three files under one code, exactly
                // one ends up as 1. LoadReportTemplate reads this flag to preselect next time.
                var cmdDefault = new SqlCommand("UPDATE Dmmaubc SET [default] = CASE WHEN file_maubc = @file_maubc THEN 1 ELSE 0 END WHERE ma_maubc = @ma_maubc");
                cmdDefault.Parameters.AddWithValue("@file_maubc", drMau["file_maubc"].ToString());
                cmdDefault.Parameters.AddWithValue("@ma_maubc", drMau["ma_maubc"].ToString());
                Sql.ExcuteNonQuery(cmdDefault);
             
                if (!isFirstLoad)
                {
                    Xuly.GenSql();
                    Xuly.oBrowse_CTRL_R(null, null);
                }
                Hide();
            }
            
    }
        /// <summary>
        /// Hides the base ShowDialog and returns bResult instead of the base result.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }
        /// <summary>
        /// Enter on a check editor moves focus to the next control and reports the key as handled.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is Infragistics.Windows.Editors.XamCheckEditor)
            {
                (sender as Infragistics.Windows.Editors.XamCheckEditor).MoveFocus(new TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                return true;
            }

            return base.IsEnterToPassObject(sender);
        }
        private void FrmGltcdTLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.filterID = "GltcdT";
            GridSearch.tableList = "ct00";
                cboKieu_bc.Focus();
        }
        #endregion


        private void LoadReportTemplate()
        {
            var dataS = SysFunc.GetMauBC("Gltcd");
            if (dataS.Tables.Count == 0) return;
            // The selection is cleared before the source is swapped, then reset to the first row.
            // The loop then moves it to any row flagged default "1"; if several rows are flagged,
            // the last one wins.
            cboChon_mau.SelectedIndex = -1;
            cboChon_mau.ItemsSource = dataS.Tables[0].DefaultView;
            cboChon_mau.DisplayMemberPath = IsVie ? "ten_maubc" : "ten_maubc2";
            cboChon_mau.SelectedIndex = 0;
            for (int i = 0; i < dataS.Tables[0].DefaultView.Count; i++)
                if (dataS.Tables[0].Rows[i]["default"].ToString().Trim() == "1")
                    cboChon_mau.SelectedIndex = i;
        }

        public string Mau_bc { get; set; }
        void manager_CommandView(DataRowView drv)
        {
            EditMau(drv, ActionTask.View);
        }

        /// <summary>
        /// Removing with a new delegate works because delegates compare by target and method.
        /// Detaching keeps repeated clicks from stacking subscriptions. The list is reloaded
        /// afterwards to show any template changes.
        /// </summary>
        private void btnTaoMau_Click(object sender, RoutedEventArgs e)
        {
            manager.CommandInsert += new NorvaVia4.Manager.Command(manager_CommandInsert);
            manager.CommandModify += new NorvaVia4.Manager.Command(manager_CommandModify);
            manager.CommandExit += new NorvaVia4.Manager.Command2(manager_CommandExit);
            manager.CommandCopy += new NorvaVia4.Manager.Command(manager_CommandCopy);
            manager.CommandView += new NorvaVia4.Manager.Command(manager_CommandView);

            manager.Show();

            manager.CommandInsert -= new NorvaVia4.Manager.Command(manager_CommandInsert);
            manager.CommandModify -= new NorvaVia4.Manager.Command(manager_CommandModify);
            manager.CommandExit -= new NorvaVia4.Manager.Command2(manager_CommandExit);
            manager.CommandCopy -= new NorvaVia4.Manager.Command(manager_CommandCopy);
            manager.CommandView -= new NorvaVia4.Manager.Command(manager_CommandView);
            LoadReportTemplate();
        }

        void manager_CommandCopy(DataRowView drv)
        {
            EditMau(drv, ActionTask.Copy);
        }
        /// <summary>
        /// Warns on duplicate codes and bad formulas in the detail grid, but does not stop the
        /// exit.
        /// </summary>
        void manager_CommandExit(object sender, EventArgs e)
        {
            var v0 = manager.FormDetail.DataGrid.DataSource as DataView;

            // Checking duplicated ma_so
            DataTable dtThis = v0.ToTable(false, "ma_so").Copy();
            // Blank codes are ignored. For codes A, B, A the group for A counts 2, so the message
            // lists "A"; Substring(1) drops the leading comma.
            var duplicates = from row in dtThis.AsEnumerable()
                                  where (row.Field<string>("ma_so") != null && row.Field<string>("ma_so").Trim().Length > 0)
                                  group row by row.Field<string>("ma_so") into grp
                             select new { ma_so = grp.Key, count = grp.Sum(x => 1) };
            var duplicateses = from a in duplicates
                               where a.count > 1
                               select a.ma_so;
            var sduplicateses = "";
            foreach (var item in duplicateses)
                sduplicateses += "," + item.Trim();
            if (sduplicateses.Length>0)    
                ExMessageBox.Show(2395, StartupBase.SysObj, String.Format("Chỉ tiêu [{0}] khai báo trùng!", sduplicateses.Substring(1)), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
           
          // Check DataTable in Report 
            CheckTemplate(ReportDataTemplate);
        }

        /// <summary>
        /// Checks each row in turn and stops at the first failure. A row without a formula must
        /// have its code used in some formula, and a row with a formula must refer only to existing
        /// codes. Example: rows 10, 20 (blank) and 30 "10+20" pass.
        /// </summary>
        private bool CheckTemplate(DataTable data)
        {
            var columns = data;
            // CheckNorm sets a primary key on the table it gets, so it works on a copy.
            DataTable dt0 = columns.Copy();

            foreach (DataRow row in columns.Rows)
            {
                var formula = row["cach_tinh"];
                var ma_so = row["ma_so"];
                if ((formula is DBNull) || formula.ToString().Trim().Length == 0)
                {
                    //// Check xem luoi co bi thua ma so hay khong
                    if (!IsInFomula(dt0, ma_so.ToString()))
                    {
			            ExMessageBox.Show(2400, StartupBase.SysObj, String.Format("Chỉ tiêu [{0}] chưa khai báo công thức tính!", ma_so.ToString().Trim()), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    }
                }
                else if (!CheckNorm(dt0, formula.ToString(),false)) // Check khai bao loi
                {
                    ExMessageBox.Show(2405, StartupBase.SysObj, String.Format("Khai báo sai chỉ tiêu: [{0}]!", ma_so.ToString().Trim()), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets a RowFilter on the grid's own view, which stays applied after this getter returns.
        /// </summary>
        public DataTable ReportDataTemplate
        {
            get
            {
                var v0 = manager.FormDetail.DataGrid.DataSource as DataView;
                v0.RowFilter = "ma_so NOT IS NULL";
                DataTable dt = v0.ToTable(true, new string[] { "ma_so", "cach_tinh" });
                return dt.Copy();
            }
        }

        private bool IsInFomula(DataTable data, string code)
        {
            foreach (var row in data.Rows)
            {
                var formula = ((DataRow)row)["cach_tinh"];
                if ((formula is DBNull) || formula.ToString().Trim().Length == 0)
                {
                    continue;
                }
                else if (formula.ToString().Contains(code.Trim()))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Treats an empty formula as valid. If ma_so cannot become a primary key, for example
        /// because codes repeat, it also returns true.
        /// </summary>
        public static bool CheckNorm(DataTable data, string norm,bool notify)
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
              System.Diagnostics.Debug.Write(e.Message);
                return true;
            }

            // "10+20-5" splits into 10, 20 and 5, and each must be an existing code. Terms are not
            // trimmed, and a leading sign yields an empty term that fails the lookup.
            var items = norm.Split("+-".ToCharArray());
            for (var i = 0; i < items.Length; i++)
            {
              
                if (!data.Rows.Contains(items[i]))
                {

                    if (notify) ExMessageBox.Show(2410, StartupBase.SysObj, "Khai báo công thức sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }

        void manager_CommandInsert(DataRowView drv)
        {

            EditMau(drv, ActionTask.Add);
            
        }
        
        void manager_CommandModify(DataRowView drv)
        {
            EditMau(drv, ActionTask.Edit);
        }

        /// <summary>
        /// Opens the editor on a one-row copy of the row. The title is built from the list
        /// template's name (column 0 in Vietnamese, column 1 otherwise), its file and the mode.
        /// </summary>
        private void EditMau(DataRowView drv, ActionTask mode)
        {
            // Taken before the copy branch can overwrite the row, so a cancelled edit can restore
            // the original values.
            var arr = drv.Row.ItemArray;
            
            var s = ((((object)manager.ActiveRecordFrmListTemplate as DataRecord).Cells[0].Value)).ToString().Trim();
            
            if (StartupBase.M_LAN != "V")
                s = ((((object)manager.ActiveRecordFrmListTemplate as DataRecord).Cells[1].Value)).ToString().Trim();

           s = s + " - " + ((manager.ActiveRecordFrmListTemplate as DataRecord).DataItem as DataRowView)["file_maubc"].ToString().Trim(); 
            
            bool isReader = false;
            if (mode == ActionTask.Edit)
            {
                if (StartupBase.M_LAN == "V") s += " - Sửa"; else s += " - Edit";
            }
            else if (mode == ActionTask.View)
            {
                if (StartupBase.M_LAN == "V") s += " - Xem"; else s += " - View";
            isReader = true;
            }
            else
            {
                if (StartupBase.M_LAN == "V") s += " - Thêm"; else s += " - New";
                if (manager.FormDetail.ActiveRecord != null && manager.FormDetail.ActiveRecord.DataItem != null && mode == ActionTask.Copy)
                {
                    var oldId = drv.Row["id"];
                    // Copy takes every value from the detail grid's active row but keeps this
                    // row's own id.
                    drv.Row.ItemArray = (manager.FormDetail.ActiveRecord.DataItem as DataRowView).Row.ItemArray;
                    drv.Row["id"] = oldId;
                }
                else
                   drv.Row["mau_bc"] = (manager.ActiveRecordFrmListTemplate as DataRecord).Cells["file_maubc"].Value;
                   
            }
            
            var newRows = drv.Row.Table.Clone();
            newRows.Rows.Add(drv.Row.ItemArray);
            var fOrp = new GltcdTF(mode) { IsReadOnly = isReader, DataContext = newRows, Title = SysFunc.Cat_Dau(s), Mode = mode};
            fOrp.ReportDataTemplate = this.ReportDataTemplate;
            // Lets the editor ask whether a code is already in the grid.
            fOrp.CodeIsExisted = CheckCode;

            if (fOrp.ShowDialog() == false)
            {
                // Cancelling an add or copy removes the placeholder row; cancelling an edit
                // restores the snapshot.
                if (mode == ActionTask.Add || mode == ActionTask.Copy)
                {
                    drv.Delete();
                    drv.EndEdit();
                }
                else drv.Row.ItemArray = arr;
            }
            else
            {
                drv.Row.ItemArray = newRows.Rows[0].ItemArray;
            }
        }

        // Check if the ma_so is duplicated
        private bool CheckCode(string ma_so)
        {

            // A blank code never counts as existing.
            if (ma_so.Trim() == "") return false;

            var v0 = manager.FormDetail.DataGrid.DataSource as DataView;
            // Quotes are doubled for the filter expression: O'B becomes 'O''B'. The search runs on
            // the whole table, so any RowFilter on the view is ignored.
            var checkRows = v0.Table.Select(String.Format("ma_so = '{0}'", ma_so.Replace("'", "''")));
            if (checkRows.Any())
            {
            ExMessageBox.Show(2415, StartupBase.SysObj, String.Format("Mã số '[{0}]' đã tồn tại!", ma_so.Trim()), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
              return true;
            }
            return false;
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Cancels the close and hides instead, so the dialog's state survives for the next
            // showing.
            e.Cancel = true;
            base.OnClosing(e);
            Hide();
        }
  }



}
