/*
 * Maintains the giam fields of a single asset, held in the first row of the control's DataView
 * DataContext. Editing copies that row into a detached table for the FrmGiamts dialog. On
 * confirmation it copies seven fields back, calls Func.UpdateThoiGiamInfo on the row and writes
 * the values to dmts by so_the_ts. Deleting blanks the same fields instead and writes them the
 * same way. Both writes stamp the giam and thoi audit columns from the bound row, then ask the
 * owning FrmMain to recolor its tabs.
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
    /// Interaction logic for GiamtsInfo.xaml
    /// </summary>
    public partial class GiamtsInfo : GridLayout, IComAction
    {
        private FrmMain _owner = null;
        /// <summary>
        /// Resolved lazily from the hosting window and cast to FrmMain. A null result is not
        /// cached, so the lookup is retried until the control is in a window.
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
        #region CodeValueBindingObject Declaration
        /// <summary>
        /// Static, so it is shared by every instance of this control.
        /// </summary>
        public static CodeValueBindingObject GiamtsEditMode;

        #endregion CodeValueBindingObject Declaration

        public GiamtsInfo()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Every access re-reads DataContext, so DataContext must be a DataView with at least one
        /// row whenever Data is used.
        /// </summary>
        private System.Data.DataRowView Data
        {
            get
            {
                System.Data.DataView dView = this.DataContext as System.Data.DataView;
                return dView[0];
            }
        }

        /// <summary>
        /// After the user does not answer No, it blanks the giam fields instead of deleting a
        /// record. The dmts row stays, with its codes emptied and its dates set to NULL.
        /// </summary>
        private void DelGiamts()
        {
            if (JalroTra.ExMessageBox.Show(980, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;

            #region Fill giá trị cho dòng thông tin gốc
            // The bound row is cleared first, so UpdateThoiGiamInfo and the parameters below see
            // the cleared state.
            Data["ma_giam_ts"] = "";
            Data["ngay_giam"] = DBNull.Value;
            Data["ngay_kh1"] = DBNull.Value;
            Data["so_ct"] = "";
            Data["ly_do_giam"] = "";

            Data["ten_giam_ts"] = "";
            Data["ten_giam_ts2"] = "";
            Func.UpdateThoiGiamInfo(Data);

            #endregion Fill giá trị cho dòng thông tin gốc

            #region Update vào table dmtscd
            // Columns ending in 0 are set only while still empty (NULL, '' or 0), so they keep the
            // first stamp. The plain date, time and user columns are overwritten on every call.
            // Example: a first call at 08:00 sets both time_giam0 and time_giam to 08:00, and a
            // later call at 09:30 changes only time_giam.
            string sql = "UPDATE dmts SET ma_giam_ts = '',\r\n" +
"                                                        ngay_giam = NULL, ngay_kh1 = NULL,\r\n" +
"                                                        so_ct = '', ly_do_giam = '',\r\n" +
"                                    date_giam0 = CASE WHEN date_giam0 IS NULL THEN @Date ELSE date_giam0 END, \r\n" +
"                                    time_giam0 = CASE WHEN ISNULL(time_giam0, '') = '' THEN @Time ELSE time_giam0 END, \r\n" +
"                                    user_id_giam0 = CASE WHEN ISNULL(user_id_giam0, 0) = 0 THEN @User_id ELSE user_id_giam0 END,\r\n" +
"                                    date_giam = @Date, time_giam = @Time, user_id_giam = @User_id,\r\n" +
"                                    date_thoi0 = CASE WHEN date_thoi0 IS NULL THEN @Date ELSE date_thoi0 END, \r\n" +
"                                    time_thoi0 = CASE WHEN ISNULL(time_thoi0, '') = '' THEN @Time ELSE time_thoi0 END, \r\n" +
"                                    user_id_thoi0 = CASE WHEN ISNULL(user_id_thoi0, 0) = 0 THEN @User_id ELSE user_id_thoi0 END,\r\n" +
"                                    date_thoi = @Date, time_thoi = @Time, user_id_thoi = @User_id--,\r\n" +
"                                                        --date_giam0 = NULL, time_giam0 = NULL, user_id_giam0 = NULL,\r\n" +
"                                                        --date_giam = NULL, time_giam = NULL, user_id_giam = NULL\r\n" +
"                                                     WHERE so_the_ts = @So_the_ts";
            SqlCommand comm = new SqlCommand(sql);
            comm.Parameters.Add("@so_the_ts", SqlDbType.VarChar).Value = Data["so_the_ts"];
            // The stamp values are read from the bound row after UpdateThoiGiamInfo has run, so
            // they reflect the row as that call leaves it.
            comm.Parameters.Add("@Date", SqlDbType.SmallDateTime).Value = Data["date_giam"];
            comm.Parameters.Add("@Time", SqlDbType.VarChar).Value = Data["time_giam"];
            comm.Parameters.Add("@User_id", SqlDbType.Int).Value = Data["user_id"];

            Sql.ExcuteNonQuery(comm);
            #endregion Update vào table dmtscd
            Owner.SetTabColor();
        }
        /// <summary>
        /// Views or edits the giam fields through FrmGiamts on a detached copy, so cancelling, or
        /// any close in View mode, leaves both the bound row and dmts unchanged.
        /// </summary>
        private void EditGiamts(SmDefine.ActionTask mode)
        {
            #region Gán dữ liệu cho form
            FrmGiamts frm = new FrmGiamts();

            // ToTable copies the view into a new table, and only its first row is shown and read
            // back. so_ct is trimmed so the dialog shows it without padding.
            DataTable table = Data.DataView.ToTable();
            table.Rows[0]["so_ct"] = table.Rows[0]["so_ct"].ToString().Trim();
            frm.DataContext = table;
            #endregion Gán dữ liệu cho form

            frm.Title = SysFunc.Cat_Dau("Sửa giảm tài sản");
            if (!JalroTra.StartupBase.IsVie)
                frm.Title = "Edit";

            if (mode == SmDefine.ActionTask.View)
            {
                frm.Title = SysFunc.Cat_Dau("Xem giảm tài sản");
                if (!JalroTra.StartupBase.IsVie)
                    frm.Title = "View";
            }

            frm.Mode = mode;

            if (frm.ShowDialog() != true)
                return;

            if (mode == SmDefine.ActionTask.View)
                return;

            #region Fill giá trị cho dòng thông tin gốc
            // Only these seven fields are copied back from the dialog's table, so any other change
            // made there is discarded.
            Data["ma_giam_ts"] = table.Rows[0]["ma_giam_ts"];
            Data["ngay_giam"] = table.Rows[0]["ngay_giam"];
            Data["ngay_kh1"] = table.Rows[0]["ngay_kh1"];
            Data["so_ct"] = table.Rows[0]["so_ct"];
            Data["ly_do_giam"] = table.Rows[0]["ly_do_giam"];

            Data["ten_giam_ts"] = table.Rows[0]["ten_giam_ts"];
            Data["ten_giam_ts2"] = table.Rows[0]["ten_giam_ts2"];
            Func.UpdateThoiGiamInfo(Data);

            #endregion Fill giá trị cho dòng thông tin gốc

            #region Update vào table dmtscd
            // Update row information
            string sql = "UPDATE dmts SET ma_giam_ts = @Ma_giam_ts,\r\n" +
"                                    ngay_giam = @Ngay_giam, ngay_kh1 = @Ngay_kh1,\r\n" +
"                                    so_ct = @So_ct, ly_do_giam = @Ly_do_giam,\r\n" +
"                                    date_giam0 = CASE WHEN date_giam0 IS NULL THEN @Date ELSE date_giam0 END, \r\n" +
"                                    time_giam0 = CASE WHEN ISNULL(time_giam0, '') = '' THEN @Time ELSE time_giam0 END, \r\n" +
"                                    user_id_giam0 = CASE WHEN ISNULL(user_id_giam0, 0) = 0 THEN @User_id ELSE user_id_giam0 END,\r\n" +
"                                    date_giam = @Date, time_giam = @Time, user_id_giam = @User_id,\r\n" +
"                                    date_thoi0 = CASE WHEN date_thoi0 IS NULL THEN @Date ELSE date_thoi0 END, \r\n" +
"                                    time_thoi0 = CASE WHEN ISNULL(time_thoi0, '') = '' THEN @Time ELSE time_thoi0 END, \r\n" +
"                                    user_id_thoi0 = CASE WHEN ISNULL(user_id_thoi0, 0) = 0 THEN @User_id ELSE user_id_thoi0 END,\r\n" +
"                                    date_thoi = @Date, time_thoi = @Time, user_id_thoi = @User_id        \r\n" +
"                                 WHERE so_the_ts = @So_the_ts";
            // Stamps the audit columns the same way as DelGiamts, but here the giam fields take
            // the dialog's values.
            SqlCommand comm = new SqlCommand(sql);
            comm.Parameters.Add("@so_the_ts", SqlDbType.VarChar).Value = Data["so_the_ts"];
            // Field values come from the dialog's copy, while so_the_ts and the stamps come from
            // the bound row.
            comm.Parameters.Add("@Ma_giam_ts", SqlDbType.VarChar).Value = table.Rows[0]["ma_giam_ts"];
            comm.Parameters.Add("@Ngay_giam", SqlDbType.SmallDateTime).Value = table.Rows[0]["ngay_giam"];
            comm.Parameters.Add("@Ngay_kh1", SqlDbType.SmallDateTime).Value = table.Rows[0]["ngay_kh1"];
            comm.Parameters.Add("@So_ct", SqlDbType.VarChar).Value = table.Rows[0]["so_ct"];
            comm.Parameters.Add("@Ly_do_giam", SqlDbType.NVarChar).Value = table.Rows[0]["ly_do_giam"];
            comm.Parameters.Add("@Date", SqlDbType.SmallDateTime).Value = Data["date_giam"];
            comm.Parameters.Add("@Time", SqlDbType.VarChar).Value = Data["time_giam"];
            comm.Parameters.Add("@User_id", SqlDbType.Int).Value = Data["user_id"];

            Sql.ExcuteNonQuery(comm);
            #endregion Update vào table dmtscd
            Owner.SetTabColor();
        }
        #region -----| Implement IComAction  |-----
        /// <summary>
        /// Control the command action of the ICom
        /// </summary>
        /// <param name="action">The command of display control (Can be null or empty</param>
        public void DoAction(string action)
        {
            if (string.IsNullOrEmpty(action))
                return;

            action = action.ToUpper();
            switch (action)
            {
                // FOCUS moves focus to the txtma_giam_ts field, and F4 is matched but does
                // nothing.
                case "FOCUS": this.txtma_giam_ts.SetFocus();
                    break;
                case "F2": EditGiamts(SmDefine.ActionTask.View);
                    break;
                case "F3": EditGiamts(SmDefine.ActionTask.Edit);
                    break;
                case "F4":
                    break;
                case "F8": DelGiamts();
                    break;
            }
        }
        #endregion
    }
}
