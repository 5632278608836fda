/*
 * Handles the asset form's detail actions for pause periods, stop-depreciation info, transfer rows
 * and value increase/decrease rows. Each action opens a dialog, writes the change to SQL Server
 * with a parameterized command and then mirrors it into the bound DataTable. Insert paths call a
 * stored procedure, merge the returned row into a clone of the grid table and append it. Edit
 * paths update by id, and delete paths delete by id before removing the DataRowView. The three key
 * handlers here map unmodified F2, F3, F4 and F8 to view, edit, new and delete. User id and name
 * always come from the first row of SysObj.UserInfo.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using JalroTra;

namespace GALMEVAN
{
    public partial class FrmFATS : SmVoucherLib.FormTrans
    {
        /// <summary>
        /// Deletes the pause row under the grid cursor. After a Yes on the confirmation prompt it
        /// removes the dmtsthoikc record with the row's Id, then deletes the DataRowView so the
        /// grid drops it. With no active record, or on a No answer, the database and the grid are
        /// both left untouched.
        /// </summary>
        private void DelTamdung()
        {
            if (GrdCtTamdung.ActiveRecord == null)
                return;

            // The grid binds DataRowView items, so the underlying row is reached through the
            // record's DataItem.
            Infragistics.Windows.DataPresenter.DataRecord dr = GrdCtTamdung.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            DataRowView dv = dr.DataItem as DataRowView;
            if (JalroTra.ExMessageBox.Show(980, StartupBase.SysObj, "Có chắc chắn xóa không?",
                "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question,
                MessageBoxResult.No) == MessageBoxResult.No)
                return;
            // The database delete runs before the in-memory delete, so if the command throws, the
            // row stays visible in the grid.
            string sql = "DELETE dmtsthoikc WHERE id = @Id";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = dv["Id"];
            JalroTra.Sql.ExcuteNonQuery(cmd);
            dv.Delete();
        }

        /// <summary>
        /// Adds a pause period. FrmTamdung collects two dates and a reason, Fats_Them_thoi_kh
        /// inserts them for the current asset and returns the stored row, and that row is appended
        /// to the pause grid's table. A dialog result of false or null ends the method before any
        /// database work.
        /// </summary>
        private void NewTamdung()
        {
            FrmTamdung frm = new FrmTamdung();
            frm.Title = LorlaNor.SysFunc.Cat_Dau("Thêm tạm dừng k.hao");
            // Any language code other than "V" replaces the title with the English text.
            if (SmVoucherLib.StartUpTrans.M_LAN != "V")
                frm.Title = "Add pause depreciation";
            bool? rs = frm.ShowDialog();
            if (rs != true)
                return;

            // The asset number is read from the first row of the default view of the transaction
            // data set's first table, so that view must hold at least one row.
            string so_the_ts = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_the_ts"].ToString();

            object ngay1 = frm.txtngay_thoi_kh1.Value;
            object ngay2 = frm.txtngay_thoi_kh2.Value;
            // Empty date boxes become DBNull so the parameters send SQL NULL; ADO.NET treats a
            // null Value as no value supplied.
            if (ngay1 == null)
                ngay1 = DBNull.Value;
            if (ngay2 == null)
                ngay2 = DBNull.Value;

            SqlCommand cmd =  new SqlCommand("EXEC Fats_Them_thoi_kh @So_the_ts, @loai, @ngay1, @Ngay2, @Ly_do, @User_id");
            cmd.Parameters.Add("@So_the_ts", SqlDbType.VarChar).Value = so_the_ts;
            // The type code is passed as 1 through a VarChar parameter, so it arrives as the text
            // "1".
            cmd.Parameters.Add("@loai", SqlDbType.VarChar).Value = 1;
            cmd.Parameters.Add("@Ngay1", SqlDbType.SmallDateTime).Value = ngay1;
            cmd.Parameters.Add("@Ngay2", SqlDbType.SmallDateTime).Value = ngay2;
            cmd.Parameters.Add("@Ly_do", SqlDbType.NVarChar).Value = frm.txtLy_do_thoi.Text;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            DataSet ds = JalroTra.Sql.ExcuteReader(cmd);
            DataView dv = GrdCtTamdung.DataSource as DataView;
            DataTable dt = dv.Table;
            // Merging into an empty clone of the grid table makes MissingSchemaAction.Ignore drop
            // any columns the procedure returns that the grid lacks. The kept values then follow
            // the grid's column order, which the ItemArray copy below relies on.
            DataTable temp = dt.Clone();
            temp.Merge(ds.Tables[0], true, MissingSchemaAction.Ignore);
            // If the procedure returns no row, the grid is left unchanged.
            if (temp.Rows.Count == 0)
                return;
            // Only the first returned row is added. AcceptChanges marks it Unchanged and also
            // commits the table's other pending changes, such as rows left in Deleted state by
            // DelTamdung.
            dt.Rows.Add(temp.Rows[0].ItemArray);
            dt.AcceptChanges();       
        }

        /// <summary>
        /// Opens the selected pause row in FrmTamdung with a title chosen by mode. The row's dates
        /// and reason are loaded into the dialog controls before it opens. On a confirmed non-View
        /// result, the dialog values are written back into the row and into dmtsthoikc by id. View
        /// mode and a cancelled dialog change nothing.
        /// </summary>
        private void EditTamdung(SmDefine.ActionTask mode)
        {
            if (GrdCtTamdung.ActiveRecord == null)
                return;
            Infragistics.Windows.DataPresenter.DataRecord dr = GrdCtTamdung.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            DataRowView dv = dr.DataItem as DataRowView;

            FrmTamdung frm = new FrmTamdung();
            frm.ActiveRow = dv;
            frm.txtngay_thoi_kh1.Value = dv["ngay_thoi_kh1"];
            frm.txtngay_thoi_kh2.Value = dv["ngay_thoi_kh2"];
            frm.txtLy_do_thoi.Text = dv["ly_do_thoi"].ToString();
            // Add and Copy share the add title; a mode not listed leaves the title as FrmTamdung
            // sets it.
            switch (mode)
            {
                case SmDefine.ActionTask.Add:
                case SmDefine.ActionTask.Copy: frm.Title = LorlaNor.SysFunc.Cat_Dau("Thêm tạm dừng k.hao");
                    if (SmVoucherLib.StartUpTrans.M_LAN != "V")
                        frm.Title = "Add pause depreciation";
                    break;
                case SmDefine.ActionTask.Edit: frm.Title = LorlaNor.SysFunc.Cat_Dau("Sửa tạm dừng k.hao");
                    if (SmVoucherLib.StartUpTrans.M_LAN != "V")
                        frm.Title = "Edit pause depreciation";
                    break;
                case SmDefine.ActionTask.View: frm.Title = LorlaNor.SysFunc.Cat_Dau("Xem tạm dừng k.hao");
                    if (SmVoucherLib.StartUpTrans.M_LAN != "V")
                        frm.Title = "View pause depreciation";
                    break;
            }
            frm.Mode = mode;

            bool? rs = frm.ShowDialog();
            if (rs != true)
                return;

            if (mode == SmDefine.ActionTask.View)
                return;

            string so_the_ts = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_the_ts"].ToString();

            
            object ngay1 = frm.txtngay_thoi_kh1.Value;
            object ngay2 = frm.txtngay_thoi_kh2.Value;
            if (ngay1 == null)
                ngay1 = DBNull.Value;
            if (ngay2 == null)
                ngay2 = DBNull.Value;
            // The grid row is updated in memory before the database command. The stamp fields come
            // from the clock and the logged-in user; for example, a save at 14:05:09 stores
            // today's date in date and "14:05:09" in time.
            dv["ngay_thoi_kh1"] = ngay1;
            dv["ngay_thoi_kh2"] = ngay2;
            dv["ly_do_thoi"] = frm.txtLy_do_thoi.Text.Trim();
            dv["date"] = DateTime.Now.Date;
            dv["time"] = DateTime.Now.ToString("HH:mm:ss");
            dv["user_id"] = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            dv["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];
            // The first statement rewrites the pause record by id. The second statement in the
            // same batch updates the asset's ngay_kh1 only when @loai equals '2'.
            SqlCommand cmd1 = new SqlCommand(@"UPDATE dmtsthoikc SET loai_thoi_kh = @loai, ngay_thoi_kh1 = @ngay1, ngay_thoi_kh2 = @Ngay2,
                    ly_do_thoi = @Ly_do,
                    date = @Date, time = @Time, user_id = @User_id, user_name = @User_name WHERE id = @Id;
                    
                    IF @loai = '2' 
                        UPDATE dmts SET ngay_kh1 =  @Ngay1 WHERE so_the_ts = @So_the_ts");
            cmd1.Parameters.Add("@So_the_ts", SqlDbType.VarChar).Value = so_the_ts;
            cmd1.Parameters.Add("@loai", SqlDbType.VarChar).Value = 1;
            cmd1.Parameters.Add("@Ngay1", SqlDbType.SmallDateTime).Value = ngay1;
            cmd1.Parameters.Add("@Ngay2", SqlDbType.SmallDateTime).Value = ngay2;
            cmd1.Parameters.Add("@Ly_do", SqlDbType.NVarChar).Value = frm.txtLy_do_thoi.Text;
            // Date and time are taken from the row just stamped, so the grid and the database get
            // the same values.
            cmd1.Parameters.Add("@Date", SqlDbType.SmallDateTime).Value = dv["date"];
            cmd1.Parameters.Add("@Time", SqlDbType.VarChar).Value = dv["time"];
            cmd1.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            cmd1.Parameters.Add("@User_name", SqlDbType.NVarChar).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];
            cmd1.Parameters.Add("@Id", SqlDbType.Int).Value = dv["id"];

            JalroTra.Sql.ExcuteNonQuery(cmd1);  
        }

        /// <summary>
        /// Clears the stop-depreciation date and reason for the current asset after a Yes on the
        /// confirmation prompt. It clears them first in DmtsInfo's first row, then in dmts.
        /// </summary>
        private void DelThoikh()
        {
            if (JalroTra.ExMessageBox.Show(980, StartupBase.SysObj, "Có chắc chắn xóa không?",
                "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question,
                MessageBoxResult.No) == MessageBoxResult.No)
                return;
           
            // DmtsInfo must hold the current asset as its first row; the asset number for the
            // update is read from the same row.
            DataRow dr = DmtsInfo.Rows[0];
            dr["ngay_kh1"] = DBNull.Value;
            dr["ly_do_thoi"] = "";

            // UpdateThoiGiamInfo runs on the row before AcceptChanges. The @Date and @Time
            // parameters below are read from the row's date_thoi and time_thoi only after it has
            // run.
            UpdateThoiGiamInfo(dr);
            DmtsInfo.AcceptChanges();                        
            // Each audit group has a first-time column ending in 0, filled only while it is NULL,
            // empty or 0, and a latest column that is always overwritten. Example: with date_giam0
            // NULL, both date_giam0 and date_giam get @Date; a later call keeps date_giam0 and
            // updates only date_giam.
            const string sql = @"UPDATE dmts SET ngay_kh1 = NULL,ly_do_thoi = '',
                                    date_giam0 = CASE WHEN date_giam0 IS NULL THEN @Date ELSE date_giam0 END, 
                                    time_giam0 = CASE WHEN ISNULL(time_giam0, '') = '' THEN @Time ELSE time_giam0 END, 
                                    user_id_giam0 = CASE WHEN ISNULL(user_id_giam0, 0) = 0 THEN @User_id ELSE user_id_giam0 END,
                                    date_giam = @Date, time_giam = @Time, user_id_giam = @User_id,
                                    date_thoi0 = CASE WHEN date_thoi0 IS NULL THEN @Date ELSE date_thoi0 END, 
                                    time_thoi0 = CASE WHEN ISNULL(time_thoi0, '') = '' THEN @Time ELSE time_thoi0 END, 
                                    user_id_thoi0 = CASE WHEN ISNULL(user_id_thoi0, 0) = 0 THEN @User_id ELSE user_id_thoi0 END,
                                    date_thoi = @Date, time_thoi = @Time, user_id_thoi = @User_id
                                                     WHERE so_the_ts = @So_the_ts";
            SqlCommand cmd = new SqlCommand(sql);

            cmd.Parameters.Add("@so_the_ts", SqlDbType.VarChar).Value = DmtsInfo.Rows[0]["so_the_ts"];
            cmd.Parameters.Add("@Date", SqlDbType.SmallDateTime).Value = dr["date_thoi"];
            cmd.Parameters.Add("@Time", SqlDbType.VarChar).Value = dr["time_thoi"];
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            JalroTra.Sql.ExcuteNonQuery(cmd);
            
        }

        /// <summary>
        /// Opens FrmThoikh on a copy of DmtsInfo, so dialog edits touch only the copy until the
        /// user confirms; a cancel or View mode discards them. Delete mode is handed to DelThoikh
        /// instead. On confirmation, the date and reason are copied into DmtsInfo's first row,
        /// stamped through UpdateThoiGiamInfo and written to dmts with the same audit rules as
        /// DelThoikh.
        /// </summary>
        private void EditThoikh(SmDefine.ActionTask mode)
        {
            if (mode == SmDefine.ActionTask.Delete)
            {
                DelThoikh();
                return;
            }

            FrmThoikh frm = new FrmThoikh();

            DataTable dt = DmtsInfo.Copy(); ;

            frm.DataContext = dt;

            frm.Mode = mode;

            // The edit title is set first and replaced only in View mode; outside "V" the titles
            // are the bare words Edit and View.
            frm.Title = LorlaNor.SysFunc.Cat_Dau("Sửa thôi khấu hao");
            if (SmVoucherLib.StartUpTrans.M_LAN!="V")
                frm.Title ="Edit" ;
            if (mode == SmDefine.ActionTask.View)
            {
                frm.Title = LorlaNor.SysFunc.Cat_Dau("Xem thôi khấu hao");
                if (SmVoucherLib.StartUpTrans.M_LAN != "V")
                    frm.Title = "View";
            }

            bool? rs = frm.ShowDialog();
            if (rs != true)
                return;

            if (mode == SmDefine.ActionTask.View)
                return;
            DataRow dr = DmtsInfo.Rows[0];
            // Only ngay_kh1 and ly_do_thoi are carried back from the copy, so other fields changed
            // in the dialog are not kept.
            dr["ngay_kh1"] = dt.Rows[0]["ngay_kh1"];
            dr["ly_do_thoi"] = dt.Rows[0]["ly_do_thoi"];

            UpdateThoiGiamInfo(dr);
            DmtsInfo.AcceptChanges();

            const string sql = @"UPDATE dmts SET ngay_kh1 = @Ngay_kh1,ly_do_thoi = @Ly_do_thoi,
                                    date_giam0 = CASE WHEN date_giam0 IS NULL THEN @Date ELSE date_giam0 END, 
                                    time_giam0 = CASE WHEN ISNULL(time_giam0, '') = '' THEN @Time ELSE time_giam0 END, 
                                    user_id_giam0 = CASE WHEN ISNULL(user_id_giam0, 0) = 0 THEN @User_id ELSE user_id_giam0 END,
                                    date_giam = @Date, time_giam = @Time, user_id_giam = @User_id,
                                    date_thoi0 = CASE WHEN date_thoi0 IS NULL THEN @Date ELSE date_thoi0 END, 
                                    time_thoi0 = CASE WHEN ISNULL(time_thoi0, '') = '' THEN @Time ELSE time_thoi0 END, 
                                    user_id_thoi0 = CASE WHEN ISNULL(user_id_thoi0, 0) = 0 THEN @User_id ELSE user_id_thoi0 END,
                                    date_thoi = @Date, time_thoi = @Time, user_id_thoi = @User_id                
                                                     WHERE so_the_ts = @So_the_ts";
            SqlCommand cmd = new SqlCommand(sql);

            cmd.Parameters.Add("@so_the_ts", SqlDbType.VarChar).Value = DmtsInfo.Rows[0]["so_the_ts"];
            // The new date and reason are read from the copy, while the audit stamps are read from
            // the original row after UpdateThoiGiamInfo.
            cmd.Parameters.Add("@Ngay_kh1", SqlDbType.SmallDateTime).Value = dt.Rows[0]["ngay_kh1"];
            cmd.Parameters.Add("@Ly_do_thoi", SqlDbType.NVarChar).Value = dt.Rows[0]["ly_do_thoi"];            
            cmd.Parameters.Add("@Date", SqlDbType.SmallDateTime).Value = dr["date_thoi"];
            cmd.Parameters.Add("@Time", SqlDbType.VarChar).Value = dr["time_thoi"];
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            JalroTra.Sql.ExcuteNonQuery(cmd);
            
        }

        /// <summary>
        /// Maps unmodified function keys on the transfer grid: F2 views, F3 edits, F4 adds and F8
        /// deletes. Any held modifier such as Ctrl or Shift makes the handler ignore the key. Other
        /// keys pass through, and e.Handled is never set.
        /// </summary>
        private void GrdCtDcts_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.None)
                return;
            switch (e.Key)
            {
                case System.Windows.Input.Key.F2: EditDcts(SmDefine.ActionTask.View);
                    break;
                case System.Windows.Input.Key.F3: EditDcts(SmDefine.ActionTask.Edit);
                    break;
                case System.Windows.Input.Key.F4: NewDcts();
                    break;
                case System.Windows.Input.Key.F8: DelDcts();
                    break;
            }
        }

        /// <summary>
        /// Deletes the selected transfer row from ctbpts by id and then from the grid, after the
        /// confirmation prompt. Rows whose ts0 is "1" are refused with an information message
        /// before any prompt.
        /// </summary>
        private void DelDcts()
        {
            if (GrdCtDcts.ActiveRecord == null)
                return;

            Infragistics.Windows.DataPresenter.DataRecord dr = GrdCtDcts.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            DataRowView dv = dr.DataItem as DataRowView;
            // Only a ts0 text of exactly "1" blocks deletion. EditDcts trims the value before its
            // check, so " 1" blocks editing but not deletion.
            if (dv["ts0"].ToString().Equals("1"))
            {
                JalroTra.ExMessageBox.Show(975, StartupBase.SysObj, "Không được xóa phần thông tin gốc ở phần này!",
                     "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (JalroTra.ExMessageBox.Show(980, StartupBase.SysObj, "Có chắc chắn xóa không?",
                "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question,
                MessageBoxResult.No) == MessageBoxResult.No)
                return;

            string sql = "DELETE ctbpts WHERE id = @Id";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = dv["Id"];
            JalroTra.Sql.ExcuteNonQuery(cmd);
            dv.Delete();
        }

        /// <summary>
        /// Adds a transfer row. An empty row in a clone of the grid table is bound to FrmDcts for
        /// input, then sent with the asset number and StartUp.ngay_kh to Fats_Them_dcts. The row
        /// the procedure returns is appended to the grid table.
        /// </summary>
        private void NewDcts()
        {
            FrmDcts frm = new FrmDcts();
            DataView dvCt = (GrdCtDcts.DataSource as DataView);
            DataTable dt = dvCt.Table;
            // Working on a clone keeps the user's input out of the grid table, so cancelling the
            // dialog leaves the grid as it was.
            DataTable temp = dt.Clone();
            DataRow newrow = temp.NewRow();
            temp.Rows.Add(newrow);
            frm.DataContext = temp.DefaultView;
            frm.Title = LorlaNor.SysFunc.Cat_Dau("Thêm điều chuyển ts");
            if (SmVoucherLib.StartUpTrans.M_LAN!="V")
                frm.Title ="Add";
            bool? rs = frm.ShowDialog();
            if (rs != true)
                return;

            string so_the_ts = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_the_ts"].ToString();

            // The date is not entered in the dialog; it comes from StartUp.ngay_kh, with null
            // turned into DBNull.
            object ngay_kh = StartUp.ngay_kh;
            if (ngay_kh == null)
                ngay_kh = DBNull.Value;
            newrow["so_the_ts"] = so_the_ts;
            newrow["ngay_kh"] = ngay_kh;

            SqlCommand cmd = new SqlCommand(@"EXEC Fats_Them_dcts @So_the_ts, @ngay_kh, @Ma_bpts, @Tk_ts, @Tk_kh, @Tk_cp, @Ma_phi, @Ma_bpht, @Ma_vv, @Ghi_chu, @User_id");
            cmd.Parameters.Add("@So_the_ts", SqlDbType.VarChar).Value = so_the_ts;
            cmd.Parameters.Add("@ngay_kh", SqlDbType.SmallDateTime).Value = ngay_kh;
            cmd.Parameters.Add("@Ma_bpts", SqlDbType.VarChar).Value = newrow["ma_bpts"];
            cmd.Parameters.Add("@Tk_ts", SqlDbType.VarChar).Value = newrow["tk_ts"];
            cmd.Parameters.Add("@Tk_kh", SqlDbType.VarChar).Value = newrow["tk_kh"];
            cmd.Parameters.Add("@Tk_cp", SqlDbType.VarChar).Value = newrow["tk_cp"];
            cmd.Parameters.Add("@Ma_phi", SqlDbType.VarChar).Value = newrow["ma_phi"];
            cmd.Parameters.Add("@Ma_bpht", SqlDbType.VarChar).Value = newrow["ma_bpht"];
            cmd.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = newrow["ma_vv"];
            cmd.Parameters.Add("@Ghi_chu", SqlDbType.NVarChar).Value = newrow["ghi_chu"];
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            DataSet ds = JalroTra.Sql.ExcuteReader(cmd);
            // Clearing temp drops the input row, so after the merge Rows[0] is the stored row,
            // including values set on the server such as id.
            temp.Clear();
            temp.Merge(ds.Tables[0], true, MissingSchemaAction.Ignore);
            if (temp.Rows.Count == 0)
                return;

            // As in NewTamdung, only the first returned row is appended, and AcceptChanges also
            // commits the table's other pending changes.
            dt.Rows.Add(temp.Rows[0].ItemArray);
            dt.AcceptChanges();
        }

        /// <summary>
        /// Edits the selected transfer row through a copy held in a one-row clone bound to FrmDcts.
        /// On a confirmed non-View result, the copy is stamped, written to ctbpts by id and then
        /// copied back over the grid row.
        /// </summary>
        private void EditDcts(SmDefine.ActionTask mode)
        {
            if (GrdCtDcts.ActiveRecord == null)
                return;
            Infragistics.Windows.DataPresenter.DataRecord dr = GrdCtDcts.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            DataRowView dv = dr.DataItem as DataRowView;

            DataView dvCt = (GrdCtDcts.DataSource as DataView);
            DataTable dt = dvCt.Table;
            DataTable temp = dt.Clone();
            DataRow newrow = temp.NewRow();
            newrow.ItemArray = dv.Row.ItemArray;
            temp.Rows.Add(newrow);
            // A ts0 of "1" after trimming is refused in every mode, View included, so such rows
            // cannot be opened at all.
            if (dv["ts0"].ToString().Trim() == "1")
            {
                JalroTra.ExMessageBox.Show(12003, StartupBase.SysObj, "Không được sửa phần thông tin gốc ở phần này!",
                     "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            FrmDcts frm = new FrmDcts();
            frm.DataContext = temp.DefaultView;

            frm.Mode = mode;
            frm.Title = LorlaNor.SysFunc.Cat_Dau("Sửa điều chuyển ts");
            if (SmVoucherLib.StartUpTrans.M_LAN!="V")
                frm.Title ="Edit" ;
            if (mode == SmDefine.ActionTask.View)
            {
                frm.Title = LorlaNor.SysFunc.Cat_Dau("Xem điều chuyển ts");
                if (SmVoucherLib.StartUpTrans.M_LAN != "V")
                    frm.Title = "View";
            }

            bool? rs = frm.ShowDialog();
            if (rs != true)
                return;
            if (mode == SmDefine.ActionTask.View)
                return;
            string so_the_ts = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_the_ts"].ToString();

            // ngay_kh is sent from StartUp.ngay_kh rather than from the row, so saving replaces
            // the stored ngay_kh in ctbpts.
            object ngay_kh = StartUp.ngay_kh;
            if (ngay_kh == null)
                ngay_kh = DBNull.Value;


            newrow["date"] = DateTime.Now.Date;
            newrow["time"] = DateTime.Now.ToString("HH:mm:ss");
            newrow["user_id"] = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            newrow["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];

            SqlCommand cmd1 = new SqlCommand(@"UPDATE ctbpts SET ngay_kh = @ngay_kh, ma_bpts = @Ma_bpts, 
                    tk_ts = @Tk_ts,tk_kh = @Tk_kh,tk_cp = @Tk_cp,
                    ma_phi = @Ma_phi,ma_bpht = @Ma_bpht,ma_vv = @Ma_vv,
                    ghi_chu = @Ghi_chu,
                    date = @Date, time = @Time, user_id = @User_id WHERE id = @Id");
            cmd1.Parameters.Add("@ngay_kh", SqlDbType.SmallDateTime).Value = ngay_kh;
            cmd1.Parameters.Add("@Ma_bpts", SqlDbType.VarChar).Value = newrow["ma_bpts"];
            cmd1.Parameters.Add("@Tk_ts", SqlDbType.VarChar).Value = newrow["tk_ts"];
            cmd1.Parameters.Add("@Tk_kh", SqlDbType.VarChar).Value = newrow["tk_kh"];
            cmd1.Parameters.Add("@Tk_cp", SqlDbType.VarChar).Value = newrow["tk_cp"];
            cmd1.Parameters.Add("@Ma_phi", SqlDbType.VarChar).Value = newrow["ma_phi"];
            cmd1.Parameters.Add("@Ma_bpht", SqlDbType.VarChar).Value = newrow["ma_bpht"];
            cmd1.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = newrow["ma_vv"];
            cmd1.Parameters.Add("@Ghi_chu", SqlDbType.NVarChar).Value = newrow["ghi_chu"];
            cmd1.Parameters.Add("@Date", SqlDbType.SmallDateTime).Value = newrow["date"];
            cmd1.Parameters.Add("@Time", SqlDbType.VarChar).Value = newrow["time"];
            cmd1.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            cmd1.Parameters.Add("@Id", SqlDbType.Int).Value = newrow["id"];
            JalroTra.Sql.ExcuteNonQuery(cmd1);
                        
            // Copying the item array back updates every column of the grid row at once, and
            // AcceptChanges then marks the table's rows Unchanged.
            dv.Row.ItemArray = newrow.ItemArray;
            dt.AcceptChanges();
        }

        /// <summary>
        /// Reacts to a new kieu_kh value. After Tinh_ngay_kt_kh runs, "2" shows the tong_sl box and
        /// label and hides the so_ky_kh pair, and any other value does the opposite. GrdCt's
        /// gt_kh_ky column is shown only for "1". A null value returns before anything runs,
        /// Tinh_ngay_kt_kh included.
        /// </summary>
        private void txtkieu_kh_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (txtkieu_kh.Value == null)
                return;
            Tinh_ngay_kt_kh();
            string kieu_kh = txtkieu_kh.Value.ToString();
            switch (kieu_kh)
            {
                case "2":
                    txttong_sl.Visibility = Visibility.Visible;
                    
                    tbltong_sl.Visibility = Visibility.Visible;
                   
                    tblso_ky_kh.Visibility = Visibility.Hidden;
                    txtso_ky_kh.Visibility = Visibility.Hidden;
                    break;
                 default:
                    txttong_sl.Visibility = Visibility.Hidden;
                    
                    tbltong_sl.Visibility = Visibility.Hidden;
                    
                    tblso_ky_kh.Visibility = Visibility.Visible;
                    txtso_ky_kh.Visibility = Visibility.Visible;
                    break;
            }
            // Hidden keeps the boxes' layout space, while Collapsed removes the column. The switch
            // compares the raw text and this check compares the trimmed text, so "1 " takes the
            // default branch and also shows gt_kh_ky.
            if (kieu_kh.Trim() == "1")
                GrdCt.FieldLayouts[0].Fields["gt_kh_ky"].Visibility = Visibility.Visible;
            else
                GrdCt.FieldLayouts[0].Fields["gt_kh_ky"].Visibility = Visibility.Collapsed; 
        }

        /// <summary>
        /// Uses the same key map as the transfer grid, routed to the shared increase/decrease
        /// helpers with the "TANG" code and this grid.
        /// </summary>
        private void GrdCtTanggtts_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.None)
                return;
            switch (e.Key)
            {
                case System.Windows.Input.Key.F2: Edit_tg_ts("TANG", GrdCtTanggtts, SmDefine.ActionTask.View);
                    break;
                case System.Windows.Input.Key.F3: Edit_tg_ts("TANG", GrdCtTanggtts, SmDefine.ActionTask.Edit);
                    break;
                case System.Windows.Input.Key.F4: New_tg_ts("TANG", GrdCtTanggtts);
                    break;
                case System.Windows.Input.Key.F8: Del_tg_ts(GrdCtTanggtts);
                    break;
            }
        }

        /// <summary>
        /// Mirrors the handler above for the other grid, passing "GIAM"; Del_tg_ts takes only the
        /// grid, since it deletes from ctdmts by id for either one.
        /// </summary>
        private void GrdCtGiamgtts_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.None)
                return;
            switch (e.Key)
            {
                case System.Windows.Input.Key.F2: Edit_tg_ts("GIAM", GrdCtGiamgtts, SmDefine.ActionTask.View);
                    break;
                case System.Windows.Input.Key.F3: Edit_tg_ts("GIAM", GrdCtGiamgtts, SmDefine.ActionTask.Edit);
                    break;
                case System.Windows.Input.Key.F4: New_tg_ts("GIAM", GrdCtGiamgtts);
                    break;
                case System.Windows.Input.Key.F8: Del_tg_ts(GrdCtGiamgtts);
                    break;
            }
        }

        /// <summary>
        /// Deletes the active row of whichever grid is passed, removing the ctdmts record by Id and
        /// then the DataRowView. Rows with ts0 "1" are refused, and a No at the prompt keeps
        /// everything.
        /// </summary>
        private void Del_tg_ts(JalroTra.DataGridView grdview)
        {
            if (grdview.ActiveRecord == null)
                return;

            Infragistics.Windows.DataPresenter.DataRecord dr = grdview.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            DataRowView dv = dr.DataItem as DataRowView;
            if (dv["ts0"].ToString().Equals("1"))
            {
                JalroTra.ExMessageBox.Show(975, StartupBase.SysObj, "Không được xóa phần thông tin gốc ở phần này!",
                     "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (JalroTra.ExMessageBox.Show(980, StartupBase.SysObj, "Có chắc chắn xóa không?",
                "Thông báo", MessageBoxButton.YesNo, MessageBoxImage.Question,
                MessageBoxResult.No) == MessageBoxResult.No)
                return;

            string sql = "DELETE ctdmts WHERE id = @Id";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = dv["Id"];
            JalroTra.Sql.ExcuteNonQuery(cmd);
            dv.Delete();
        }
    }
}
