/*
 * Manages pause-depreciation periods for the current asset, shown in GrdCtTamdung and stored in
 * the dmtsthoikc table. The keys F2, F3, F4 and F8 on the grid, or the same names passed to
 * DoAction, open the record for viewing or editing, add a new one, or delete the active one.
 * NewTamdung inserts through the Fats_Them_thoi_kh procedure and appends the returned row,
 * EditTamdung updates the grid row first and then the database, and DelTamdung deletes in the
 * database and then in the grid. After a delete, an edit, or an insert that returns a row, the
 * code calls SetTabColor and OnTabChanged on the owning FrmMain, whose So_the_ts identifies the
 * asset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using Sys = JalroTra.Sys; 
using Infragistics.Windows.Editors;
using SmDefine;
using LorlaNor;

namespace FATSCD.Componentes
{
    /// <summary>
    /// Interaction logic for tamdung.xaml
    /// </summary>
    public partial class TamDung : GridLayout, IComAction
    {
        /// <summary>
        /// Caches the hosting window, which is found on first use; the cast requires it to be a
        /// FrmMain.
        /// </summary>
        private FrmMain _owner = null;
        private FrmMain Owner
        {
            get
            {
                if (_owner == null)
                    _owner = (FrmMain)Window.GetWindow(this);

                return _owner;
            }
        }

        /// <summary>
        /// This field is static, so all TamDung instances share it and it holds the resource of
        /// whichever instance loaded last; it is null until a Loaded event runs.
        /// </summary>
        public static CodeValueBindingObject TamdungEditMode;

        public TamDung()
        {
            InitializeComponent();
        }

        private void GrdCtTamdung_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (StartUp.IsKBTS) return;
            // Keys pressed with Ctrl, Shift or Alt held are ignored, and nothing runs while
            // StartUp.IsKBTS is set; both checks apply only to this key path.
            if (Keyboard.Modifiers != ModifierKeys.None) return;
            switch (e.Key)
            {
                case Key.F2:
                    EditTamdung(ActionTask.View);
                    break;
                case Key.F3:
                    EditTamdung(ActionTask.Edit);
                    break;
                case Key.F4:
                    NewTamdung();
                    break;
                case Key.F8:
                    DelTamdung();
                    break;
            }
        }

        private void DelTamdung()
        {
            if (GrdCtTamdung.ActiveRecord == null) return;
            DataRecord rec = GrdCtTamdung.ActiveRecord as DataRecord;

            DataRowView rowView = rec.DataItem as DataRowView;

            // No is the default answer, and the database row is removed before the grid row.
            if (ExMessageBox.Show(980, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
            string select = "DELETE dmtsthoikc WHERE id = @Id";
            SqlCommand procmd = new SqlCommand(select);
            procmd.Parameters.Add("@Id", SqlDbType.Int).Value = rowView["id"];
            JalroTra.Sql.ExcuteNonQuery(procmd);

            rowView.Delete();
            Owner.SetTabColor();
            Owner.OnTabChanged(Owner.tabctrl.SelectedItem as ExTabItem);
        }

        private void NewTamdung()
        {
            FrmTamdung frm = new FrmTamdung();
            frm.TamdungSource = GrdCtTamdung.DataSource as DataView;
            // The Vietnamese title goes through Cat_Dau and is replaced by an English one when
            // StartupBase.IsVie is false.
            frm.Title = LorlaNor.SysFunc.Cat_Dau("Thêm tạm dừng k.hao");
            if (!StartupBase.IsVie) frm.Title = "Add pause depreciation";
            if (frm.ShowDialog() != true) return;
            string So_the_ts = Owner.So_the_ts;
            object Ngay_thoi_kh1 = frm.txtngay_thoi_kh1.Value;
            object Ngay_thoi_kh2 = frm.txtngay_thoi_kh2.Value;
            // Empty date boxes become DBNull, so the procedure receives SQL NULL rather than a
            // parameter with no value.
            if (Ngay_thoi_kh1 == null) Ngay_thoi_kh1 = DBNull.Value;
            if (Ngay_thoi_kh2 == null) Ngay_thoi_kh2 = DBNull.Value;
            SqlCommand cmd = new SqlCommand(@"EXEC Fats_Them_thoi_kh @So_the_ts, @loai, @ngay1, @Ngay2, @Ly_do, @User_id");
                                    cmd.Parameters.Add("@So_the_ts", SqlDbType.VarChar).Value = So_the_ts;
                cmd.Parameters.Add("@loai", SqlDbType.VarChar).Value = "1";    // tạm dừng
                                    cmd.Parameters.Add("@Ngay1", SqlDbType.SmallDateTime).Value = Ngay_thoi_kh1;
                                    cmd.Parameters.Add("@Ngay2", SqlDbType.SmallDateTime).Value = Ngay_thoi_kh2;
                                    cmd.Parameters.Add("@Ly_do", SqlDbType.NVarChar).Value = frm.txtLy_do_thoi.Text;
                                    cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = Sys.User.M_User_Id;
            // The procedure's first result table is read as the newly inserted record.
            DataSet ds = Sql.ExcuteReader(cmd);

            DataView dview = GrdCtTamdung.DataSource as DataView;
            DataTable tbl = dview.Table;
            DataTable tbl1 = tbl.Clone();

            // Merging into a schema-only clone with MissingSchemaAction.Ignore drops any returned
            // columns the grid lacks; only the first merged row is appended, and if no row came
            // back nothing is added or refreshed.
            tbl1.Merge(ds.Tables[0], true, MissingSchemaAction.Ignore);
            if (tbl1.Rows.Count == 0) return;
            tbl.Rows.Add(tbl1.Rows[0].ItemArray);
            tbl.AcceptChanges();

            Owner.SetTabColor();
            Owner.OnTabChanged(Owner.tabctrl.SelectedItem as ExTabItem);
        }

        private void EditTamdung(ActionTask mode)
        {
            if (GrdCtTamdung.ActiveRecord == null) return;
            DataRecord rec = GrdCtTamdung.ActiveRecord as DataRecord;
            DataRowView rowView = rec.DataItem as DataRowView;
            FrmTamdung frm = new FrmTamdung();
            frm.TamdungSource = GrdCtTamdung.DataSource as DataView;
            // The dialog gets the whole view through TamdungSource and the active row, and its
            // fields are prefilled with the stored dates and reason.
            frm.ActiveRow = rowView;

            frm.txtngay_thoi_kh1.Value = rowView["ngay_thoi_kh1"];
            frm.txtngay_thoi_kh2.Value = rowView["ngay_thoi_kh2"];
            frm.txtLy_do_thoi.Text = rowView["ly_do_thoi"].ToString();

            // Only the title depends on the mode; Add and Copy share the add title.
            switch (mode)
            {
                case ActionTask.Add:
                case ActionTask.Copy:
                    frm.Title = LorlaNor.SysFunc.Cat_Dau("Thêm tạm dừng k.hao");
                    if (!StartupBase.IsVie) frm.Title = "Add pause depreciation";
                    break;

                case ActionTask.Edit:
                    frm.Title = LorlaNor.SysFunc.Cat_Dau("Sửa tạm dừng k.hao");
                    if (!StartupBase.IsVie) frm.Title = "Edit pause depreciation";
                    break;

                case ActionTask.View:
                    frm.Title = LorlaNor.SysFunc.Cat_Dau("Xem tạm dừng k.hao");
                    if (!StartupBase.IsVie) frm.Title = "View pause depreciation";
                    break;
            }

            frm.Mode = mode;
            if (frm.ShowDialog() != true) return;
            // Both cancel and View leave the row and the database untouched.
            if (mode == ActionTask.View) return;
            string So_the_ts = Owner.So_the_ts;
            object Ngay_thoi_kh1 = frm.txtngay_thoi_kh1.Value;
            object Ngay_thoi_kh2 = frm.txtngay_thoi_kh2.Value;
            if (Ngay_thoi_kh1 == null) Ngay_thoi_kh1 = DBNull.Value;
            if (Ngay_thoi_kh2 == null) Ngay_thoi_kh2 = DBNull.Value;
            // The grid row is updated first, and its date and time values are then sent to the
            // database, so both carry the same stamp: today's date and a time such as 14:05:09.
            rowView["ngay_thoi_kh1"] = Ngay_thoi_kh1;
            rowView["ngay_thoi_kh2"] = Ngay_thoi_kh2;
            rowView["ly_do_thoi"] = frm.txtLy_do_thoi.Text.Trim();
            rowView["date"] = DateTime.Now.Date;
            rowView["time"] = DateTime.Now.ToString("HH:mm:ss");
            rowView["user_id"] = Sys.User.M_User_Id;
            rowView["user_name"] = Sys.User.M_User_Name;

            // Because @loai is bound to "1", only the dmtsthoikc update takes effect; the dmts
            // branch runs only for type "2".
            string select = @"UPDATE dmtsthoikc SET loai_thoi_kh = @loai, ngay_thoi_kh1 = @ngay1, ngay_thoi_kh2 = @Ngay2,
                    ly_do_thoi = @Ly_do,
                    date = @Date, time = @Time, user_id = @User_id, user_name = @User_name WHERE id = @Id;
                    
                    IF @loai = '2' 
                        UPDATE dmts SET ngay_kh1 =  @Ngay1 WHERE so_the_ts = @So_the_ts";
            SqlCommand procmd = new SqlCommand(select);

            procmd.Parameters.Add("@So_the_ts", SqlDbType.VarChar).Value = So_the_ts;
            procmd.Parameters.Add("@loai", SqlDbType.VarChar).Value = "1";    // tạm dừng
            procmd.Parameters.Add("@Ngay1", SqlDbType.SmallDateTime).Value = Ngay_thoi_kh1;
            procmd.Parameters.Add("@Ngay2", SqlDbType.SmallDateTime).Value = Ngay_thoi_kh2;
            procmd.Parameters.Add("@Ly_do", SqlDbType.NVarChar).Value = frm.txtLy_do_thoi.Text;
            procmd.Parameters.Add("@Date", SqlDbType.SmallDateTime).Value = rowView["date"];
            procmd.Parameters.Add("@Time", SqlDbType.VarChar).Value = rowView["time"];
            procmd.Parameters.Add("@User_id", SqlDbType.Int).Value = Sys.User.M_User_Id;
            procmd.Parameters.Add("@User_name", SqlDbType.NVarChar).Value = Sys.User.M_User_Name;
            procmd.Parameters.Add("@Id", SqlDbType.Int).Value = rowView["id"];
            Sql.ExcuteNonQuery(procmd);

            Owner.SetTabColor();
            Owner.OnTabChanged(Owner.tabctrl.SelectedItem as ExTabItem);
        }

        private void GridLayout_Loaded(object sender, RoutedEventArgs e)
        {
            // The lookup happens on Loaded, once the control has its resources, and it overwrites
            // the shared static field.
            TamdungEditMode = (CodeValueBindingObject)this.FindResource("TamdungEditMode");
        }

        #region IComAction Members

        public void DoAction(string action)
        {
            // Actions are upper-cased first, so matching ignores case; null, empty or unknown
            // actions do nothing.
            if (string.IsNullOrEmpty(action)) return;
            action = action.ToUpper();
            switch (action)
            {
                case "FOCUS":
                    GrdCtTamdung.Focus();
                    break;
                case "F2":
                    EditTamdung(ActionTask.View);
                    break;

                case "F3":
                    EditTamdung(ActionTask.Edit);
                    break;

                case "F4":
                    NewTamdung();
                    break;

                case "F8":
                    DelTamdung();
                    break;
            }
        }

        #endregion
    }
}
