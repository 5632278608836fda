/*
 * Provides the filter window for a report. The user picks a date range, a project code, a unit
 * code, extra grid search conditions and a report template. OK validates the dates, hides the
 * window and passes every value to StartUp.CallGridVouchers. The same window lets the user
 * maintain the template rows through a NorvaVia Manager, where each row is edited in a modal
 * newForm on a one-row copy. The F2 and F3 handlers and GetRow share static state (currActionTask,
 * currSqlTableKey, LastEditTable) with the dialogs they open, so currActionTask must be None
 * before a new action can start.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using JalroTra;
using LorlaNor;
using LordeVik;
using Infragistics.Windows.DataPresenter;
using LorlaNor;
using SmDefine;
using LorlaNor.SM.FrameBrowse;
using SmErrorLib;
using System.Windows.Threading;
using System.Data.SqlClient;
using SmReport;
using NorvaVia;

namespace ZCBCKQKD
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// Static browse frame. Sua and the F2 handler read its active record, and showWindow
        /// reloads it after a non-view dialog; a null frame makes the F2 and F3 guards throw.
        /// </summary>
        public static FrameBrowse frame_Browse = null;
        public static DataRow CommandInfo;
        private NorvaVia.Manager manager = null;

        /// <summary>
        /// Table names used by this form and its dialogs; the key may list several columns
        /// separated by ';', which GetRow pairs by position with the parts of currSqlTableKey.
        /// </summary>
        public static string sqlTableUpdateName = "zcltc";
        public static string sqlTableName = "zcltc";
        public static string sqlTableView = "zcltc";
        public static string SqlTableKey = "ten";

        /// <summary>
        /// Sua and the F2 handler return at once unless this is None, so a second edit or view
        /// cannot start over one already in progress; showWindow itself resets it to None only when
        /// permission is denied.
        /// </summary>
        public static SmDefine.ActionTask currActionTask = ActionTask.None;
        public static string currSqlTableKey = string.Empty;
        public static string titleWindow = string.Empty;
        public static bool IsLoadFromLookUp = false;
        /// <summary>
        /// After a non-view dialog closes, the first row of this table, if set, is handed to the
        /// browse frame to reload the edited record.
        /// </summary>
        public static DataTable LastEditTable = null;

        public FrmLoc()
        {
            InitializeComponent();


            SysFunc.LoadIcon(this);
            this.BindingSysObj = StartupBase.SysObj;
            LoadReportTemplate();

            // The manager works on the same "zcltc" table, with the template fields held by
            // StartUp; the last argument is passed exactly as written.
            manager = new Manager(StartupBase.SysObj, "zcltc", StartUp.TemplateFields, "stt;field_name");
        }

        /// <summary>
        /// Passed unchanged to StartUp.CallGridVouchers on OK; nothing in this class sets it to
        /// false.
        /// </summary>
        public bool isFirstLoad = true;
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The search grid needs the shared system object and its table list before it can
            // build conditions in GetFilter.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "dmvv";
            TxtStartDateTime.Focus();
        }

        private void LoadReportTemplate()
        {
            // Fills the template combo from the report templates stored for "zcltc"; when the call
            // returns no tables, the combo is left as it was.
            DataSet ds = LorlaNor.SysFunc.GetMauBC("zcltc");

            if (ds.Tables.Count == 0) return;

            // Clearing the selection before the ItemsSource is replaced keeps an old index from
            // pointing into the new list.
            cboChon_mau.SelectedIndex = -1;
            cboChon_mau.ItemsSource = ds.Tables[0].DefaultView;

            // Vietnamese uses the ten_maubc column, any other language uses ten_maubc2.
            cboChon_mau.DisplayMemberPath = StartupBase.M_LAN == "V" ? "ten_maubc" : "ten_maubc2";
            cboChon_mau.SelectedIndex = 0;

            // The first template is the fallback; after the loop the last row whose "default"
            // column is "1" stays selected, so with two default rows the later one wins.
            for (int i = 0; i < ds.Tables[0].DefaultView.Count; i++)

                if (ds.Tables[0].Rows[i]["default"].ToString().Trim() == "1") cboChon_mau.SelectedIndex = i;
        }
     

        /// <summary>
        /// Tên mẫu báo cáo
        /// </summary>
        public string Mau_bc { get; set; }

        /// <summary>
        /// Enter on a combo editor moves on to the next control instead of being handled by the
        /// combo.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is Infragistics.Windows.Editors.XamComboEditor) return true;
            return base.IsEnterToPassObject(sender);
        }

        public string GetFilter()
        {
            // The condition starts as " 1=1" so each later condition can be appended with " and ";
            // for example, a search condition "ma_vv='A'" gives " 1=1 and ma_vv='A'", and with no
            // condition the result is just " 1=1".
            string filter = " 1=1";
            // Must run first, because it fills arrStrFilter; only the first entry is used.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    filter += " and " + GridSearch.arrStrFilter[0];
                }
            }
            return filter;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checks run in order: start date, end date, then range. Each failure shows a
                // message, focuses the offending box and returns with the window still open.
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(115, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(117, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    TxtEndDateTime.Focus();
                    return;
                }

                // Equal start and end dates pass, so a one-day range is allowed.
                if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(118, StartupBase.SysObj, "Từ ngày phải nhỏ hơn đến ngày!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    TxtEndDateTime.Focus();
                    return;
                }
                string gridFilter = GetFilter();
                
                // The window is hidden, not closed, so it keeps its values and can be shown again.
                this.Hide();
                

                // Needs a selected template; with none, the null row throws, and like any other
                // error here it is logged by the catch below while the window stays hidden.
                StartUp.Mau = (cboChon_mau.SelectedItem as DataRowView).Row["file_maubc"].ToString();
                // The value of the second combo is converted to a 16-bit integer and passed on as
                // the report kind.
                int kindReport = Convert.ToInt16(cbMauBaoCao2.Value);
                StartUp.CallGridVouchers(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, txtMaDuAn.Text.Trim(), txtMaDVCS.Text.Trim(), gridFilter, kindReport);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Shows the project name in the current language from the row the lookup returned, and
        /// clears the label when no row was matched.
        /// </summary>
        private void txtMaDuAn_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaDuAn.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V"))
                {
                    lblTenDuAn.Text = txtMaDuAn.RowResult["ten_vv"].ToString().Trim();
                }
                else
                {
                    lblTenDuAn.Text = txtMaDuAn.RowResult["ten_vv2"].ToString().Trim();
                }
               
            }
            else
                lblTenDuAn.Text = "";
        }

        private void ToolBar_Cm_Sua()
        {
            Sua();
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        /// <summary>
        /// Opens the selected browse record for editing; the same guard as F2 prevents overlapping
        /// actions and does nothing when no record is active.
        /// </summary>
        private void Sua()
        {
            if (currActionTask != ActionTask.None || (frame_Browse.ActiveRecord == null))
                return;
            currActionTask = ActionTask.Edit;
            // The key is read as text from the record's SqlTableKey cell; GetRow later splits it
            // on ';' to build its WHERE clause.
            currSqlTableKey = frame_Browse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Sửa tài khoản " : "Edit account";
            showWindow();
        }

        private void oBrowse_F2(object sender, EventArgs e)
        {
            if (currActionTask != ActionTask.None || (frame_Browse.ActiveRecord == null))
                return;
            currActionTask = ActionTask.View;
            currSqlTableKey = frame_Browse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = StartupBase.M_LAN.Equals("V") ? "Xem " : "View ";
            showWindow();
        }

        /// <summary>
        /// Checks permission for currActionTask under the current menu id. View opens newForm
        /// read-only, while Edit, Copy and Add open it editable, and the dialog is modal. For a
        /// non-view action, the browse frame reloads from LastEditTable afterwards.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(StartupBase.SysObj, currActionTask, StartupBase.Menu_Id))
            {
                newForm frm = new newForm();

                switch (currActionTask)
                {
                    case ActionTask.View:
                        frm.EnableEditMode(false);
                        break;

                    case ActionTask.Edit:
                        frm.EnableEditMode(true);
                        break;

                    case ActionTask.Copy:
                        frm.EnableEditMode(true);
                        break;

                    case ActionTask.Add:
                        frm.EnableEditMode(true);
                        break;
                }

                frm.ShowDialog();

                // A view changes nothing, so the browse frame is not reloaded.
                if (currActionTask == ActionTask.View) { return; }

                if (LastEditTable != null && frame_Browse != null)
                    frame_Browse.frmBrw.ReloadData(LastEditTable.Rows[0]);
            }
            else
            {
                // The denial message includes the lower-cased window title, and the action is
                // reset so the next F2 or F3 press can run.
                ExMessageBox.Show(1830, StartupBase.SysObj, "Không có quyền [" + titleWindow.ToLower() + "]!",
                    "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// xác định dòng có trong bảng không
        /// </summary>
        public static DataTable GetRow(string sqlTableName)
        {
            // Add builds "where 1=0", which returns an empty table that still has the table's
            // columns. Otherwise there is one typed parameter per key column, joined with "and";
            // for example, key "ten" with value "X" gives "... where  ten=@ten" with @ten = "X".
            // dt stays null only when a SqlException is caught, and other exceptions reach the
            // caller.
            DataTable dt = null;
            SqlCommand cmd = new SqlCommand();

            try
            {
                string sqlCommandText = @"select * from " + sqlTableName + " where ";

                if (currActionTask == ActionTask.Add)
                {
                    sqlCommandText = sqlCommandText + "1=0";
                }
                else
                {
                    DataTable tmpDt = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, sqlTableName);

                    // Values and columns are paired by index, so currSqlTableKey needs at least as
                    // many parts as SqlTableKey, and each key column must appear in the field
                    // list, because rw[0] is read without a check.
                    string[] valueCurrSqlTableKeyTmp = currSqlTableKey.Split(';');
                    string[] valueSqlTableKeyTmp = SqlTableKey.Split(';');

                    for (int i = 0; i < valueSqlTableKeyTmp.Count(); i++)
                    {
                        if (i > 0) sqlCommandText = sqlCommandText + " and";
                        DataRow[] rw = tmpDt.Select("name='" + valueSqlTableKeyTmp[i] + "'");

                        sqlCommandText = sqlCommandText + " " + valueSqlTableKeyTmp[i] + "=@" + valueSqlTableKeyTmp[i];
                        cmd.Parameters.Add("@" + valueSqlTableKeyTmp[i], ListFunc.GetSqlDBType((rw[0]["datatype"].ToString()))).Value = valueCurrSqlTableKeyTmp[i];
                    }
                }

                cmd.CommandText = sqlCommandText;
                dt = Sql.ExcuteReader(cmd).Tables[0];
            }
            catch (SqlException rowException)
            {
                ErrorLog.CatchMessage(rowException);
            }

            return dt;
        }

        private void txtSuaTk_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {

        }

        /// <summary>
        /// The handlers are added before Show and removed right after it, so repeated clicks do not
        /// stack duplicate handlers; the combo is then reloaded because templates may have been
        /// added or renamed.
        /// </summary>
        private void btnTaoMau_Click(object sender, RoutedEventArgs e)
        {
            manager.CommandModify += new Manager.Command(manager_CommandModify);
            manager.CommandView += new Manager.Command(manager_CommandView);
            manager.CommandExit += new Manager.Command2(manager_CommandExit);
            manager.Show();
            manager.CommandModify -= new Manager.Command(manager_CommandModify);
            manager.CommandView -= new Manager.Command(manager_CommandView);
            manager.CommandExit -= new Manager.Command2(manager_CommandExit);

            LoadReportTemplate();
        }

        private void manager_CommandView(DataRowView drv)
        {
            
            EditMau(drv, ActionTask.View);
        }

        /// <summary>
        /// On leaving the template manager, the formulas in the detail grid are checked through
        /// CheckTemplate.
        /// </summary>
        void manager_CommandExit(object sender, EventArgs e)
        {
            DataView oDataView = manager.FormDetail.DataGrid.DataSource as DataView;
            DataTable tmpData = oDataView.ToTable(false, new string[] { "ma_so" }).Copy();
            var duplicates = from d in tmpData.AsEnumerable()
                             where d.Field<string>("ma_so") != null && d.Field<string>("ma_so").Trim().Length > 0
                             group d by d.Field<string>("ma_so")
                                 into g
                                 select new { ma_so = g.Key, count = g.Sum(x => 1) };

            var rows = from a in duplicates
                       where a.count > 1
                       select a.ma_so;
            string strText = "";
            foreach (string row in rows)
                strText += "," + row.Trim();

            CheckTemplate(ReportDataTemplate);
        }

        /// <param name="data">ReportData Columns(ma_so, cach_tinh)</param>
        private bool CheckTemplate(DataTable data)
        {
            // The formulas are checked against a copy, so the primary key that CheckNorm sets
            // never touches the caller's table. The check stops at the first row with a bad
            // formula, shows its ma_so and returns false.
            DataTable tmpDataTable = data;
            DataTable dataTable = tmpDataTable.Copy();
            foreach (DataRow row in tmpDataTable.Rows)
            {
                object cach_tinh = row["cach_tinh"];
                object ma_so = row["ma_so"];

                if (!CheckNorm(dataTable, cach_tinh.ToString(), false))
                {
                    ExMessageBox.Show(2405, StartupBase.SysObj, string.Format("Khai báo sai chỉ tiêu: [{0}]!", ma_so.ToString().Trim()), "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);

                    return false;
                }
            }

            return true;
        }

        public DataTable ReportDataTemplate
        {
            get
            {
                // The row filter is set on the grid's own view and stays in effect afterwards;
                // only distinct ma_so and cach_tinh pairs are returned, as a copy detached from
                // the grid.
                DataView oDataView = manager.FormDetail.DataGrid.DataSource as DataView;
                oDataView.RowFilter = "ma_so NOT IS NULL";
                return oDataView.ToTable(true, new string[] { "ma_so", "cach_tinh" }).Copy();
            }
        }
        /// <summary>
        /// Uses a plain substring match against every non-blank formula, so code "A1" also counts
        /// as found in "A10+B".
        /// </summary>
        private bool IsInFomula(DataTable data, string code)
        {
            object cach_tinh;
            foreach (DataRow row in data.Rows)
            {
                cach_tinh = row["cach_tinh"];
                if (cach_tinh is DBNull || cach_tinh.ToString().Trim().Length == 0)
                {
                    continue;
                }
                else if (cach_tinh.ToString().Contains(code.Trim()))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A blank formula is valid. The formula is split on '+' and '-', and every piece must
        /// equal an existing ma_so; for example, "A+B-C" needs rows A, B and C. Pieces are not
        /// trimmed, so "A + B" looks up "A " and " B", and a leading sign leaves an empty first
        /// piece. If ma_so cannot become the primary key, as with duplicate or null codes, the
        /// method returns true without checking.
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
                Debug.Write(ex.Message);
                return true;
            }
            string[] norms = norm.Split("+-".ToCharArray());
            for (int i = 0; i < norms.Length; i++)
                if (!data.Rows.Contains(norms[i]))
                {
                    if (notify) ExMessageBox.Show(2410, StartupBase.SysObj, "Khai báo công thức sai!", "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }

            return true;
        }

        private void manager_CommandInsert(DataRowView drv)
        {
            EditMau(drv, ActionTask.Add);
        }

        private void manager_CommandModify(DataRowView drv)
        {
            EditMau(drv, ActionTask.Edit);
        }

        /// <summary>
        /// Saves the row's values so they can be restored on cancel, then builds the dialog title
        /// from the active template: cell 0 for Vietnamese, otherwise cell 1, plus the template
        /// file name and a mode suffix. Every mode other than Edit, View included, takes the second
        /// branch.
        /// </summary>
        private void EditMau(DataRowView drv, ActionTask mode)
        {
            object[] arrItemBefore = drv.Row.ItemArray;
            string title = (((manager.ActiveRecordFrmListTemplate as DataRecord).Cells[0].Value).ToString().Trim());
            if (StartupBase.M_LAN != "V") title = (((manager.ActiveRecordFrmListTemplate as DataRecord).Cells[1].Value).ToString().Trim());
            title = title + " - " + ((manager.ActiveRecordFrmListTemplate as DataRecord).DataItem as DataRowView)["file_maubc"].ToString().Trim();

            if (mode == ActionTask.Edit)
            {
                if (StartupBase.M_LAN == "V") title = title + " - Sửa";
                else title = title + " - Edit";
            }

            else
            {
                if (StartupBase.M_LAN == "V") title = title + " - Thêm";
                else title = title + " - New";
                if (manager.FormDetail.ActiveRecord != null && manager.FormDetail.ActiveRecord.DataItem != null)
                {
                    // When a detail row is active, the new row takes all of its values but keeps
                    // its own id, so the copy does not reuse the source's id.
                    object oId = drv.Row["id"];

                    drv.Row.ItemArray = (manager.FormDetail.ActiveRecord.DataItem as DataRowView).Row.ItemArray;

                    drv.Row["id"] = oId;
                }

                else
                    drv.Row["mau_bc"] = ((manager.ActiveRecordFrmListTemplate as Infragistics.Windows.DataPresenter.DataRecord).Cells["file_maubc"].Value);
            }

            // The dialog edits a one-row clone, so the grid row stays unchanged until the result
            // is known.
            DataTable tmpData = drv.Row.Table;
            DataTable dtData = tmpData.Clone();
            dtData.Rows.Add(drv.Row.ItemArray);
            
            newForm frm = new newForm();
            frm.DataContext = dtData;
            frm.Title = LorlaNor.SysFunc.Cat_Dau(title);

            currActionTask = mode; frm.EnableEditMode(mode != ActionTask.View);
            SysFunc.LoadIcon(frm);
            bool? rs = frm.ShowDialog();
            bool? t = true;
            // Only a true result counts as accepted. False or null deletes a newly added row, or
            // restores the saved values for any other mode; acceptance copies the clone's values
            // back into the grid row.
            if (rs != t)
            {
                if (mode == ActionTask.Add)
                {
                    drv.Delete(); drv.EndEdit();

                }
                else
                    drv.Row.ItemArray = arrItemBefore;
            }
            else
                drv.Row.ItemArray = dtData.Rows[0].ItemArray;
        }
        private bool CheckCode(string ma_so)
        {
            if (ma_so.Trim() == "")
                return false;
            DataView oDataView = manager.FormDetail.DataGrid.DataSource as DataView;
            DataRow[] foundRows = oDataView.Table.Select(string.Format("ma_so = '{0}'", ma_so));
            return false;
        }
    }

}
