/*
 * Shows and edits two fields, "ngay_kh1" and "ly_do_thoi", of the first row in the DataContext's
 * DataView, driven by DoAction keys: F2 views, F3 edits, F8 clears. Editing opens FrmThoikh on a
 * copied table and writes the two fields back only on a confirmed Edit. Edit and clear then both
 * call Func.UpdateThoiGiamInfo on the row, run an UPDATE on dmts keyed by "so_the_ts" using the
 * row's "date_thoi", "time_thoi" and "user_id", and finally call the owning FrmMain's SetTabColor.
 */
using JalroTra;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;
using LorlaNor;
using SmDefine;


namespace FATSCD.Componentes
{
    /// <summary>
    /// Interaction logic for Thoikh.xaml
    /// </summary>
    public partial class Thoikh : GridLayout, IComAction
    {
        /// <summary>
        /// Static, so a single value is shared by every Thoikh instance.
        /// </summary>
        public static CodeValueBindingObject GiamtsEditMode;
        public Thoikh()
        {
            InitializeComponent();
        }

        FrmMain _owner = null;
        /// <summary>
        /// The window is looked up and cached on first use; while GetWindow returns null the cache
        /// stays empty and the lookup is retried on the next access.
        /// </summary>
        FrmMain Owner
        {
            get
            {
                if (_owner == null)
                    _owner = (FrmMain)Window.GetWindow(this);
                return _owner;
            }
        }
        /// <summary>
        /// Re-evaluated on each access, always returning row 0 of the DataContext's view; it throws
        /// if the view is empty or the DataContext is not a DataView.
        /// </summary>
        DataRowView Data
        {
            get
            {
                DataView dat = this.DataContext as DataView;
                return dat[0];
            }
        }

        /// <summary>
        /// Clears both fields in memory after a confirmed Yes, then writes the same clear to the
        /// database.
        /// </summary>
        private void DelThoikh()
        {
            if (ExMessageBox.Show(980, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return;
            Data["ngay_kh1"] = DBNull.Value;
            Data["ly_do_thoi"] = "";

            // Called before the parameters below read "date_thoi", "time_thoi" and "user_id" from
            // the row.
            Func.UpdateThoiGiamInfo(Data);
            // Columns ending in 0 are filled only while unset, so they keep their first value,
            // while the others are overwritten on each call; for example, a NULL date_giam0 takes
            // @Date, but an existing one is kept, and a user id of 0 counts as unset.
            string strSql = @"UPDATE dmts SET ngay_kh1 = NULL,ly_do_thoi = '',
                                    date_giam0 = CASE WHEN date_giam0 IS NULL THEN @Date ELSE date_giam0 END, 
                                    time_giam0 = CASE WHEN ISNULL(time_giam0, '') = '' THEN @Time ELSE time_giam0 END, 
                                    user_id_giam0 = CASE WHEN ISNULL(user_id_giam0, 0) = 0 THEN @User_id ELSE user_id_giam0 END,
                                    date_giam = @Date, time_giam = @Time, user_id_giam = @User_id,
                                    date_thoi0 = CASE WHEN date_thoi0 IS NULL THEN @Date ELSE date_thoi0 END, 
                                    time_thoi0 = CASE WHEN ISNULL(time_thoi0, '') = '' THEN @Time ELSE time_thoi0 END, 
                                    user_id_thoi0 = CASE WHEN ISNULL(user_id_thoi0, 0) = 0 THEN @User_id ELSE user_id_thoi0 END,
                                    date_thoi = @Date, time_thoi = @Time, user_id_thoi = @User_id
                                                     WHERE so_the_ts = @So_the_ts";
            SqlCommand cmd = new SqlCommand(strSql);
            cmd.Parameters.Add("@so_the_ts", SqlDbType.VarChar).Value = Data["so_the_ts"];
            cmd.Parameters.Add("@Date", SqlDbType.SmallDateTime).Value = Data["date_thoi"];
            cmd.Parameters.Add("@Time", SqlDbType.VarChar).Value = Data["time_thoi"];
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = Data["user_id"];
            JalroTra.Sql.ExcuteNonQuery(cmd);
            Owner.SetTabColor();
        }

        private void EditThoikh(ActionTask mode)
        {
            FrmThoikh frm = new FrmThoikh();
            // ToTable copies the view, so the dialog edits a separate table and the row is
            // untouched if the dialog is cancelled.
            DataTable dt = Data.DataView.ToTable();
            frm.DataContext = dt;
            frm.Mode = mode;
            frm.Title = LorlaNor.SysFunc.Cat_Dau("Sửa thôi khấu hao");
            // When StartupBase.IsVie is false, the Vietnamese titles are replaced by "Edit" or
            // "View".
            if (!StartupBase.IsVie)
                frm.Title = "Edit";
            if (mode == ActionTask.View)
            {
                frm.Title = LorlaNor.SysFunc.Cat_Dau("Xem thôi khấu hao");
                if (!StartupBase.IsVie)
                    frm.Title = "View";
            }

            // ShowDialog returns a nullable bool; only an explicit true continues, and View mode
            // never writes.
            if (frm.ShowDialog() != true)
                return;
            if (mode == ActionTask.View)
                return;
            // Row 0 of the copy matches Data, since both come from the view's first row.
            Data["ngay_kh1"] = dt.Rows[0]["ngay_kh1"];
            Data["ly_do_thoi"] = dt.Rows[0]["ly_do_thoi"];
            Func.UpdateThoiGiamInfo(Data);
            string strSql = @"UPDATE dmts SET ngay_kh1 = @Ngay_kh1,ly_do_thoi = @Ly_do_thoi,
                                    date_giam0 = CASE WHEN date_giam0 IS NULL THEN @Date ELSE date_giam0 END, 
                                    time_giam0 = CASE WHEN ISNULL(time_giam0, '') = '' THEN @Time ELSE time_giam0 END, 
                                    user_id_giam0 = CASE WHEN ISNULL(user_id_giam0, 0) = 0 THEN @User_id ELSE user_id_giam0 END,
                                    date_giam = @Date, time_giam = @Time, user_id_giam = @User_id,
                                    date_thoi0 = CASE WHEN date_thoi0 IS NULL THEN @Date ELSE date_thoi0 END, 
                                    time_thoi0 = CASE WHEN ISNULL(time_thoi0, '') = '' THEN @Time ELSE time_thoi0 END, 
                                    user_id_thoi0 = CASE WHEN ISNULL(user_id_thoi0, 0) = 0 THEN @User_id ELSE user_id_thoi0 END,
                                    date_thoi = @Date, time_thoi = @Time, user_id_thoi = @User_id                
                                                     WHERE so_the_ts = @So_the_ts";
            SqlCommand cmd = new SqlCommand(strSql);
            cmd.Parameters.Add("@so_the_ts", SqlDbType.VarChar).Value = Data["so_the_ts"];
            // The two edited values come from the dialog's copy, while the date, time and user
            // come from the row after UpdateThoiGiamInfo.
            cmd.Parameters.Add("@Ngay_kh1", SqlDbType.SmallDateTime).Value = dt.Rows[0]["ngay_kh1"];
            cmd.Parameters.Add("@Ly_do_thoi", SqlDbType.NVarChar).Value = dt.Rows[0]["ly_do_thoi"];
            cmd.Parameters.Add("@Date", SqlDbType.SmallDateTime).Value = Data["date_thoi"];
            cmd.Parameters.Add("@Time", SqlDbType.VarChar).Value = Data["time_thoi"];
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = Data["user_id"];
            JalroTra.Sql.ExcuteNonQuery(cmd);
            Owner.SetTabColor();
        }
        #region IComAction Members

        /// <summary>
        /// Null or empty actions are ignored, and ToUpper makes matching case-insensitive; F4 and
        /// any unlisted action do nothing.
        /// </summary>
        public void DoAction(string action)
        {
            if (string.IsNullOrEmpty(action))
                return;
            action = action.ToUpper();
            switch (action)
            {
                case "FOCUS":
                    // "FOCUS" moves keyboard focus to the txtngay_thoi_kh1 box.
                    txtngay_thoi_kh1.Focus();
                    break;
                case "F2":
                    EditThoikh(ActionTask.View);
                    break;
                case "F3":
                    EditThoikh(ActionTask.Edit);
                    break;
                case "F4":
                    break;
                case "F8":
                    DelThoikh();
                    break;
            }
        }
        #endregion IComAction Members
    }
}
