/*
 * Shows a filter dialog for a year and a period range, runs the stored procedure named in the
 * menu's command info row, and shows its first result table in a modal browse grid. In that grid
 * the user ticks rows through a "tag" column, using keys. F8 or the toolbar delete command then
 * removes the ticked rows from the database and from the grid's view. Run must come first: it
 * calls Show, which loads the command info and creates the browse object that every handler later
 * uses.
 */
using DalnoLio;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AccountingPeriodFilters
{
    /// <summary>
    /// The fields hold state that Show sets and the grid event handlers read later.
    /// </summary>
    public class StartUp : StartupBase
    {
        DataSet dsFaXoakh;
        DataRow drCommandInfo;
        LorlaNor.SM.FormBrowse1.FormBrowse1 oBrowse;
        DataTable dtInfo;
        SqlCommand cmdQuery;
        DataTable dtFilter = new DataTable("Filter");
        /// <summary>
        /// The current year and month are only defaults; Show replaces all three values with the
        /// dialog's entries before the query runs.
        /// </summary>
        int nYear = DateTime.Now.Year;
        int nMonth1 = DateTime.Now.Month;
        int nMonth2 = DateTime.Now.Month;

        public override void Run()
        {
            //  Đối với ứng dụng nhiều ngôn ngữ, giá trị này trùng với Namespace trong Form Language
            StartupBase.Namespace = "FaXoakh";
            Show(Menu_Id);
        }

        private void Show(string menu_Id)
        {
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, menu_Id);

            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Rows.Add(dtInfo.NewRow());

            //  Tạo giao diện lọc            
            var frmLoc1 = new LedgerPeriodFilter { DataContext = dtFilter, Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo[IsVie ? "bar" : "bar2"].ToString()) };            
            // Any result other than true, including null when the dialog is closed, ends the
            // screen before any query is made.
            if (frmLoc1.ShowDialog() != true) return;
            nMonth1 = Sys.Data.ToInt(frmLoc1.txtPeriod1.Value);
            nMonth2 = Sys.Data.ToInt(frmLoc1.txtPeriod2.Value);
            nYear = Sys.Data.ToInt(frmLoc1.txtYear1.Value);
            // The procedure name comes from the "store_proc" column of the command info row.
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());

            //Gọi data
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Nam", SqlDbType.Int).Value = nYear;
            cmdQuery.Parameters.Add("@Ky1", SqlDbType.Int).Value = nMonth1;
            cmdQuery.Parameters.Add("@Ky2", SqlDbType.Int).Value = nMonth2;
            // KeyFilter is static and starts empty, so its value is shared by every instance.
            cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = KeyFilter;

            dsFaXoakh = DalnoLio.Sql.ExcuteReader(cmdQuery);

            // When the call returns null or no tables, no browse window is opened.
            if (dsFaXoakh == null || dsFaXoakh.Tables.Count == 0) return;

            var browse_grid_id = drCommandInfo[IsVie ? "Vbrowse1" : "Ebrowse1"].ToString();
            oBrowse = new LorlaNor.SM.FormBrowse1.FormBrowse1(SysObj, dsFaXoakh.Tables[0].DefaultView, browse_grid_id);
            // The handlers are attached before ShowDialog so that key-ups, F8 and the toolbar
            // delete command inside the modal grid reach this class.
            oBrowse.F8 += oBrowse_F8;
            oBrowse.frmBrw.ToolBar.Cm_Xoa += ToolBar_Cm_Xoa;
            oBrowse.frmBrw.PreviewKeyUp += frmBrw_PreviewKeyUp;
            
            oBrowse.frmBrw.Title = drCommandInfo[IsVie ? "bar" : "bar2"].ToString().Trim();
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(oBrowse.frmBrw.Title);

            // When the toolbar list is found, the delete button is taken out and inserted again at
            // index 0, which moves it to the front.
            var tbList = oBrowse.frmBrw.ToolBar.FindName("tbList") as ToolBar;
            if(tbList != null)
            {
                Button btnDelete = tbList.FindName("btnDelete") as Button;
                tbList.Items.Remove(btnDelete);
                tbList.Items.Insert(0, btnDelete);
            }

            oBrowse.frmBrw.LanguageID = "FaXoakh_2";
            oBrowse.ShowDialog();            
        }        

        public static string KeyFilter = "";

        /// <summary>
        /// Space with no modifier toggles the current row. Ctrl+A ticks every row and Ctrl+U clears
        /// every row. Other keys do nothing here.
        /// </summary>
        private void frmBrw_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            //  Phím Space tích chọn
            if(Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Space: SelectEntry(); break;
                    default: break;
                }
            }
            if(Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.A: SelectAll(true); break;
                    case Key.U: SelectAll(false); break;
                    default: break;
                }
            }
        }

        private void SelectEntry()
        {
            var dr = oBrowse.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            // Only a real data record is toggled. Any other record type, or no active record,
            // leaves the grid unchanged.
            if (dr == null || dr.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return;

            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell = null;
            var cell = dr.Cells["tag"];
            // A null or DBNull tag becomes false. Otherwise the value is flipped, so true becomes
            // false and false becomes true.
            if(cell.Value == null || cell.Value is DBNull) cell.Value = false;
            else cell.Value = !(bool)cell.Value;
        }

        private void SelectAll(bool tag)
        {
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell = null;
            Infragistics.Windows.DataPresenter.DataRecord rec;
            // This walks the grid's Records collection and writes the same tag value to each one.
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                rec = oBrowse.DataGrid.Records[i] as Infragistics.Windows.DataPresenter.DataRecord;
                rec.Cells["tag"].Value = tag;
            }
        }

        private void ToolBar_Cm_Xoa()
        {
            // The toolbar command reuses the F8 path. It passes null for sender and args, which
            // oBrowse_F8 never reads.
            oBrowse_F8(null, null);
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            //  Chống tảng Record
            if (oBrowse.ActiveRecord != null)
            {
                // Ending edit mode and updating the active record commit a tick that is still
                // pending, before the tags are scanned.
                if (oBrowse.DataGrid.ActiveCell != null 
                    && oBrowse.DataGrid.ActiveCell.IsInEditMode) oBrowse.DataGrid.ActiveCell.EndEditMode();
                oBrowse.ActiveRecord.Update();
            }

            //  Kiểm tra đánh dấu
            if(!oBrowse.DataGrid.Records.Any(x => (x as Infragistics.Windows.DataPresenter.DataRecord).Cells["tag"].Value.ToString() == "True"))
            {
                // Tags are compared as strings against "True". If no row is ticked, a message is
                // shown and nothing is deleted.
                ExMessageBox.Show(1150, "Phải đánh dấu trước khi xóa!", MessageBoxButton.OK, MessageBoxImage.Asterisk); return;
            }

            //  Xác nhận
            if (ExMessageBox.Show(1145, "Có chắn chắn xoá không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;

            //  Danh sách đã xóa trong view
            List<DataRowView> drvXoa = new List<DataRowView>();

            //  Chuỗi SQL để xóa
            string szSql = "DELETE ctkhts WHERE ", szWhere = "", szWhere2 = "";
            // One command collects the parameters for every ticked row. nParam adds a suffix so
            // each row's parameter names stay distinct.
            SqlCommand cmd = new SqlCommand();
            int nParam = 0;
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                var dr = oBrowse.DataGrid.Records[i] as Infragistics.Windows.DataPresenter.DataRecord;

                if (dr.Cells["tag"].Value.ToString() == "True")
                {
                    if (!szWhere.Equals("")) szWhere += " OR ";
                    var drv = dr.DataItem as DataRowView;
                    drvXoa.Add(drv);

                    // {0} is replaced by the row's parameter index and {1} by the id_ma_nv clause.
                    // For example, the second ticked row uses @nam1, @ky1, @so_the_ts1 and
                    // @ma_bpts1.
                    string where = "(nam = @nam{0} AND ky = @ky{0} AND so_the_ts = @so_the_ts{0} AND ma_bpts = @ma_bpts{0} {1})";

                    string nam = drv["nam"].ToString().Trim();
                    string ky = drv["ky"].ToString().Trim();
                    string so_the_ts = drv["so_the_ts"].ToString().Trim();
                    string ma_bpts = drv["ma_bpts"].ToString().Trim();
                    // id_ma_nv goes into the text as a number through ToInt. ISNULL makes a row
                    // whose column is null match 0.
                    szWhere2 = string.Format(" AND ISNULL(id_ma_nv, 0) = '{0}'", Sys.Data.ToInt(drv["id_ma_nv"]));

                    cmd.Parameters.AddWithValue("@nam" + nParam, nam);
                    cmd.Parameters.AddWithValue("@ky" + nParam, ky);
                    cmd.Parameters.AddWithValue("@so_the_ts" + nParam, so_the_ts);
                    cmd.Parameters.AddWithValue("@ma_bpts" + nParam, ma_bpts);

                    where = string.Format(where, nParam, szWhere2);
                    szWhere += where;
                    nParam++;
                }
            }
            // With two ticked rows, the text becomes "DELETE ctkhts WHERE ((... @nam0 ...) OR (...
            // @nam1 ...))".
            szSql += "(" + szWhere + ")";            
            cmd.CommandText = szSql;            

            DalnoLio.Sql.ExcuteNonQuery(cmd);

            // The rows are removed from the view only after ExcuteNonQuery returns.
            // DataRowView.Delete then takes them out of the grid.
            foreach (var drv in drvXoa) drv.Delete();            
        }
    }
}
