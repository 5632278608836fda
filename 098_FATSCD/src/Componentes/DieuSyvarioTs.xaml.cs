/*
 * Handles the grid of ctbpts rows shown for one asset, and DoAction maps key commands to view,
 * edit, add and delete. Add and edit both bind a one-row table with the grid table's schema to an
 * FrmDcts dialog, so the grid changes only after the dialog returns true and the database call has
 * been issued. Add goes through the Fats_Them_dcts procedure and appends the row it returns. Edit
 * and delete run direct SQL against ctbpts keyed by id. After each change the owning FrmMain
 * recolors its tabs and re-runs its tab-changed handling for the selected tab.
 */
using System;
using System.Data;
using System.Windows.Controls;
using System.Data.SqlClient;
using JalroTra;
using LorlaNor;
using Microsoft.Win32;
using System.Windows;
using System.Data.OleDb;

namespace FATSCD.Componentes
{
    /// <summary>
    /// Interaction logic for DieuSyvarioTs.xaml
    /// </summary>
    public partial class DieuSyvarioTs : GridLayout, IComAction
    {
        #region CodeValueBindingObject Declaration
        /// <summary>
        /// Shared by every instance of this control; each Loaded event overwrites it with that
        /// instance's DctsEditMode resource.
        /// </summary>
        public static CodeValueBindingObject DctsEditMode;

        #endregion CodeValueBindingObject Declaration

        private FrmMain _owner = null;
        /// <summary>
        /// Resolved lazily from the hosting window and cast to FrmMain. GetWindow gives null while
        /// the control is not yet in a window, and because null is not cached the lookup is retried
        /// on the next access.
        /// </summary>
        private FrmMain Owner
        {
            get
            {
                if (this._owner == null)
                    this._owner = (FrmMain)System.Windows.Window.GetWindow(this);
                return this._owner;
            }
        }

        public DieuSyvarioTs()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Deletes the active grid row after two checks: rows whose ts0 is "1" are refused, and the
        /// user must not answer No. The ctbpts record with the row's id is then deleted in the
        /// database before the row is removed from the grid.
        /// </summary>
        private void DelDcts()
        {
            if (this.GrdCtDcts.ActiveRecord == null)
                return;

            Infragistics.Windows.DataPresenter.DataRecord rec = this.GrdCtDcts.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;

            System.Data.DataRowView dRow = rec.DataItem as System.Data.DataRowView;

            // A row with ts0 equal to "1" is protected; the user is told and nothing is changed.
            if (dRow["ts0"].ToString().Equals("1"))
            {
                JalroTra.ExMessageBox.Show(975, "Không được xóa phần thông tin gốc ở phần này!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Only a No answer stops the delete, and No is also passed as the default result.
            if (JalroTra.ExMessageBox.Show(980, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return;
            }

            String sql = "DELETE ctbpts WHERE id = @Id";
            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(sql);
            cmd.Parameters.Add("@Id", System.Data.SqlDbType.Int).Value = dRow["id"];
            JalroTra.Sql.ExcuteNonQuery(cmd);

            // The row leaves the bound view only after the database delete has been issued, and
            // the two calls below then refresh the owner's tab state.
            dRow.Delete();
            Owner.SetTabColor();
            Owner.OnTabChanged(Owner.tabctrl.SelectedItem as JalroTra.ExTabItem);
        }
        /// <summary>
        /// Adds a row. A blank row is edited in FrmDcts, the asset number and ngay_kh are filled in
        /// from the owner and StartUp, Fats_Them_dcts inserts it, and the first row the procedure
        /// returns is appended to the grid.
        /// </summary>
        private void NewDcts()
        {
            FrmDcts frm = new FrmDcts();
            System.Data.DataView dView = this.GrdCtDcts.DataSource as System.Data.DataView;
            System.Data.DataTable table = dView.Table;

            #region Gán dữ liệu cho form
            // Clone copies only the columns, so the dialog edits a detached blank row and the grid
            // table stays untouched if the dialog is cancelled.
            System.Data.DataTable temp = table.Clone();
            System.Data.DataRow row = temp.NewRow();
            temp.Rows.Add(row);
            frm.DataContext = temp.DefaultView;
            frm.DsSource = Owner.ds;
            #endregion Gán dữ liệu cho form

            frm.Title = SysFunc.Cat_Dau("Thêm điều chuyển ts");
            if (!JalroTra.StartupBase.IsVie)
                frm.Title = "Add";

            if (frm.ShowDialog() != true)
                return;

            #region Update information of modified row
            String So_the_ts = Owner.So_the_ts;
            Object ngay_kh = StartUp.ngay_kh;
            // A SqlParameter whose Value is null is not sent, so a missing ngay_kh becomes DBNull
            // to pass SQL NULL.
            if (ngay_kh == null) ngay_kh = DBNull.Value;

            row["so_the_ts"] = So_the_ts;
            row["ngay_kh"] = ngay_kh;
            #endregion Update information of modified row

            // *************** Insert vào dòng mới
            #region sql

            SqlCommand _InsCmd = new SqlCommand("EXEC Fats_Them_dcts @So_the_ts, @ngay_kh, @Ma_bpts, @Tk_ts, @Tk_kh, @Tk_cp, @Ma_phi, @Ma_bpht, @Ma_vv, @Ghi_chu, @User_id");
            _InsCmd.Parameters.Add("@So_the_ts", SqlDbType.VarChar).Value = So_the_ts;
            _InsCmd.Parameters.Add("@ngay_kh", SqlDbType.SmallDateTime).Value = ngay_kh;
            _InsCmd.Parameters.Add("@Ma_bpts", SqlDbType.VarChar).Value = row["ma_bpts"];
            _InsCmd.Parameters.Add("@Tk_ts", SqlDbType.VarChar).Value = row["tk_ts"];
            _InsCmd.Parameters.Add("@Tk_kh", SqlDbType.VarChar).Value = row["tk_kh"];
            _InsCmd.Parameters.Add("@Tk_cp", SqlDbType.VarChar).Value = row["tk_cp"];
            _InsCmd.Parameters.Add("@Ma_phi", SqlDbType.VarChar).Value = row["ma_phi"];
            _InsCmd.Parameters.Add("@Ma_bpht", SqlDbType.VarChar).Value = row["ma_bpht"];
            _InsCmd.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = row["ma_vv"];
            _InsCmd.Parameters.Add("@Ghi_chu", SqlDbType.NVarChar).Value = row["ghi_chu"];
            // The inserting user comes from the first row of the system user table, not from
            // Sys.User as in EditDcts.
            _InsCmd.Parameters.Add("@User_id", SqlDbType.Int).Value = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];

            System.Data.DataSet rs = JalroTra.Sql.ExcuteReader(_InsCmd);

            // temp is reused to receive the procedure's result. It is cleared, then merged with
            // the first returned table, and columns not in the grid schema are ignored.
            temp.Clear();
            temp.Merge(rs.Tables[0], true, MissingSchemaAction.Ignore);

            // If the procedure returns no row, nothing is added to the grid and the owner is not
            // refreshed.
            if (temp.Rows.Count == 0) return;

            // Values are copied by position, which works because temp was cloned from this table
            // and has the same column order.
            table.Rows.Add(temp.Rows[0].ItemArray);

            // AcceptChanges marks the new row as unchanged, so it is not left as a pending
            // addition.
            table.AcceptChanges();
            Owner.SetTabColor();
            Owner.OnTabChanged(Owner.tabctrl.SelectedItem as JalroTra.ExTabItem);

            #endregion sql
        }
        /// <summary>
        /// Views or edits the active row. Its values are copied into a one-row clone so the dialog
        /// works on a copy. In Edit mode the copy is stamped with the current date, time and user,
        /// written to ctbpts by id, then copied back over the grid row.
        /// </summary>
        private void EditDcts(SmDefine.ActionTask mode)
        {
            if (this.GrdCtDcts.ActiveRecord == null)
                return;

            Infragistics.Windows.DataPresenter.DataRecord rec = this.GrdCtDcts.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;

            System.Data.DataRowView dRow = rec.DataItem as System.Data.DataRowView;

            System.Data.DataView dView = this.GrdCtDcts.DataSource as System.Data.DataView;
            System.Data.DataTable table = dView.Table;
            System.Data.DataTable temp = table.Clone();
            System.Data.DataRow row = temp.NewRow();
            row.ItemArray = dRow.Row.ItemArray;
            temp.Rows.Add(row);

            // The ts0 check runs before the dialog opens, so protected rows cannot be opened at
            // all, not even in View mode.
            if (dRow["ts0"].ToString().Trim() == "1")
            {
                JalroTra.ExMessageBox.Show(12003, "Không được sửa phần thông tin gốc ở phần này!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            #region Gán dữ liệu cho form
            FrmDcts frm = new FrmDcts();
            frm.DsSource = Owner.ds;
            frm.DataContext = temp.DefaultView;
            #endregion Gán dữ liệu cho form

            frm.Mode = mode;
            
            frm.Title = SysFunc.Cat_Dau("Sửa điều chuyển ts");
            if (!JalroTra.StartupBase.IsVie)
                frm.Title = "Edit";

            // In View mode the title set just above is replaced.
            if (mode == SmDefine.ActionTask.View)
            {
                frm.Title = SysFunc.Cat_Dau("Xem điều chuyển ts");
                if (!JalroTra.StartupBase.IsVie)
                    frm.Title = "View";
            }

            if (frm.ShowDialog() != true)
                return;

            // A View dialog closed with OK still returns here without saving.
            if (mode == SmDefine.ActionTask.View)
                return;

            String So_the_ts = Owner.So_the_ts;
            Object ngay_kh = StartUp.ngay_kh;
            if (ngay_kh == null) ngay_kh = DBNull.Value;

            // Update information of modified row
            row["date"] = DateTime.Now.Date;
            // Time is stored as text, e.g. 14:05:09.
            row["time"] = DateTime.Now.ToString("HH:mm:ss");
            row["user_id"] = JalroTra.Sys.User.M_User_Id;
            // user_name is kept only on the grid row; the UPDATE below has no column for it.
            row["user_name"] = JalroTra.Sys.User.M_User_Name;

            
            #region sql
            
            SqlCommand _UpCmd = new SqlCommand(

"UPDATE ctbpts SET ngay_kh = @ngay_kh, ma_bpts = @Ma_bpts, \r\n" +
"                    tk_ts = @Tk_ts,tk_kh = @Tk_kh,tk_cp = @Tk_cp,\r\n" +
"                    ma_phi = @Ma_phi,ma_bpht = @Ma_bpht,ma_vv = @Ma_vv,\r\n" +
"                    ghi_chu = @Ghi_chu,\r\n" +
"                    date = @Date, time = @Time, user_id = @User_id WHERE id = @Id");
            // ngay_kh comes from StartUp, not from the dialog's row, and so_the_ts is not part of
            // the update.
            _UpCmd.Parameters.Add("@ngay_kh", SqlDbType.SmallDateTime).Value = ngay_kh;
            _UpCmd.Parameters.Add("@Ma_bpts", SqlDbType.VarChar).Value = row["ma_bpts"];
            _UpCmd.Parameters.Add("@Tk_ts", SqlDbType.VarChar).Value = row["tk_ts"];
            _UpCmd.Parameters.Add("@Tk_kh", SqlDbType.VarChar).Value = row["tk_kh"];
            _UpCmd.Parameters.Add("@Tk_cp", SqlDbType.VarChar).Value = row["tk_cp"];
            _UpCmd.Parameters.Add("@Ma_phi", SqlDbType.VarChar).Value = row["ma_phi"];
            _UpCmd.Parameters.Add("@Ma_bpht", SqlDbType.VarChar).Value = row["ma_bpht"];
            _UpCmd.Parameters.Add("@Ma_vv", SqlDbType.VarChar).Value = row["ma_vv"];
            _UpCmd.Parameters.Add("@Ghi_chu", SqlDbType.NVarChar).Value = row["ghi_chu"];
            _UpCmd.Parameters.Add("@Date", SqlDbType.SmallDateTime).Value = row["date"];
            _UpCmd.Parameters.Add("@Time", SqlDbType.VarChar).Value = row["time"];
            _UpCmd.Parameters.Add("@User_id", SqlDbType.Int).Value = JalroTra.Sys.User.M_User_Id;
            _UpCmd.Parameters.Add("@Id", SqlDbType.Int).Value = row["id"];

            JalroTra.Sql.ExcuteNonQuery(_UpCmd);
                        
            // Copying the whole ItemArray back replaces every column of the grid row, including
            // the stamped date, time and user. AcceptChanges then clears the modified state.
            dRow.Row.ItemArray = row.ItemArray;

            table.AcceptChanges();
            Owner.SetTabColor();
            Owner.OnTabChanged(Owner.tabctrl.SelectedItem as JalroTra.ExTabItem);

            #endregion sql
        }
        #region -----| Implement IComAction  |-----
        /// <summary>
        /// Control the command action of the ICom
        /// </summary>
        /// <param name="action">The command of display control (Can be null or empty</param>
        public void DoAction(string action)
        {
            // Null or empty commands are ignored. Others are upper-cased before matching, so "f3"
            // and "F3" act the same, and unknown codes do nothing.
            if (string.IsNullOrEmpty(action))
                return;

            action = action.ToUpper();
            // F2 opens the active row read-only, F3 opens it for editing, F4 adds a row and F8
            // deletes it.
            switch (action)
            {
                case "FOCUS": this.GrdCtDcts.Focus();
                    break;
                case "F2": EditDcts(SmDefine.ActionTask.View);
                    break;
                case "F3": EditDcts(SmDefine.ActionTask.Edit);
                    break;
                case "F4": NewDcts();
                    break;
                case "F8": DelDcts();
                    break;
            }
        }
        #endregion

        private void GridLayout_Loaded(object sender, RoutedEventArgs e)
        {
            // FindResource throws if no resource named DctsEditMode is found for this control.
            DctsEditMode = (CodeValueBindingObject)FindResource("DctsEditMode");
        }
    }
}
