/*
 * Lets a user view, add, edit or delete adjustment rows for the current asset in the GrdCt grid,
 * and keeps the grid's DataTable in step with the database. DoAction maps F2, F3 and F4 to
 * Edit_tg_ts in View, Edit and Add mode, and maps F8 to Del_tg_ts. Edit_tg_ts copies the active
 * row, or a blank one, into a one-row clone table and shows it in FrmDcgtts. It then sends the
 * result to the FATSCD_tgts stored procedure and writes it back to the grid. Both editing paths
 * stop at once while StartUp.IsKBTS is set, and both finish by calling SetTabColor and
 * OnTabChanged on the owning FrmMain.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Sys=JalroTra.Sys;
using LorlaNor;
using SmDefine;

namespace FATSCD.Componentes
{
    public partial class Dieuchinhtg : GridLayout, IComAction
    {
        /// <summary>
        /// Caches the hosting window, which is found the first time Owner is read, so Owner must
        /// not be read before the control is placed in a window.
        /// </summary>
        private FrmMain _owner = null;
        private FrmMain Owner
        {
            get
            {
                // The cast requires the window holding this control to be a FrmMain; any other
                // window type throws InvalidCastException.
                if (_owner == null)
                    _owner = (FrmMain)Window.GetWindow(this);

                return _owner;
            }
        }

        public Dieuchinhtg()
        {
            InitializeComponent();
        }

        private void Edit_tg_ts(ActionTask mode)
        {
            if (StartUp.IsKBTS) return;
            FrmDcgtts frm = new FrmDcgtts();
            frm.MainWin = Owner;
            frm.Mode = mode;

            DataRecord rec = GrdCt.ActiveRecord as DataRecord;
            DataRowView rowView = null; ;
            if (rec != null)
                rowView = rec.DataItem as DataRowView;

            DataView dview = GrdCt.DataSource as DataView;
            DataTable tbl = dview.Table;
            // The dialog edits a row of a schema-only clone, so the grid table stays untouched
            // until the database call has run; Add mode keeps the blank new row.
            DataTable tbl1 = tbl.Clone();
            DataRow row = tbl1.NewRow();

            switch (mode)
            {
                case ActionTask.Add:
                    break;
                case ActionTask.Edit:
                    if (rec == null) return;
                    // Rows with ts0 equal to "1" are refused for editing with a message, while
                    // View mode still shows them.
                    if (rowView["ts0"].ToString().Trim() == "1")
                    {
                        ExMessageBox.Show(12003, "Không được sửa phần thông tin gốc ở phần này!", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    row.ItemArray = rowView.Row.ItemArray;
                    break;

                case ActionTask.View:
                    if (rec == null) return;
                    row.ItemArray = rowView.Row.ItemArray;
                    break;

                default:
                    if (rec == null) return;
                    row.ItemArray = rowView.Row.ItemArray;
                    break;
            }

            tbl1.Rows.Add(row);
            // so_ct is trimmed before display, so "  12 " becomes "12".
            tbl1.Rows[0]["so_ct"] = tbl1.Rows[0]["so_ct"].ToString().Trim();
            frm.DataContext = tbl1.DefaultView;

            // Cancel leaves everything unchanged, and View returns after the dialog, so nothing is
            // saved in either case.
            if (frm.ShowDialog() != true) return;
            if (mode == ActionTask.View) return;

            row["so_the_ts"] = Owner.So_the_ts;
            row["ma_nv"] = "";
            // ngay_tg copies ngay_ct, and nam and ky are derived from it through NgayTC; the money
            // fields are also normalised to decimals.
            row["ngay_tg"] = row["ngay_ct"];
            try
            {
                DateTime thbg = (DateTime)row["ngay_tg"];
                row["nam"] = NgayTC.GetYearOfDate(thbg);
                row["ky"] = NgayTC.GetPeriodOfDate(thbg);
                row["nguyen_gia"] = Sys.Data.ToDec(row["nguyen_gia"]);
                row["gt_da_kh"] = Sys.Data.ToDec(row["gt_da_kh"]);
                row["gt_cl"] = Sys.Data.ToDec(row["gt_cl"]);
            }
            catch (Exception)
            {
            }

            // Defaults to 1 when no code row was picked in txtma_tg_ts; otherwise it takes
            // loai_tg_ts from that row, converted through decimal to int, so 2.0 gives 2.
            int Tang_giam = 1;
            if(frm.txtma_tg_ts.RowResult!=null)
                Tang_giam = (int)JalroTra.Sys.Data.ToDec(frm.txtma_tg_ts.RowResult["loai_tg_ts"]);

            // An id of -1 marks a new record for the stored procedure, while Edit sends the
            // existing id.
            if (mode != ActionTask.Edit)
                row["id"] = -1;
            
            SqlCommand procmd = new SqlCommand("[FATSCD_tgts]");
            procmd.CommandType = CommandType.StoredProcedure;
            procmd.Parameters.Add("@tang_giam", SqlDbType.VarChar).Value = Tang_giam;
            procmd.Parameters.Add("@so_the_ts", SqlDbType.VarChar).Value = row["so_the_ts"];
            procmd.Parameters.Add("@Ma_tg_ts", SqlDbType.VarChar).Value = row["ma_tg_ts"];
            procmd.Parameters.Add("@Ngay_ct", SqlDbType.SmallDateTime).Value = row["ngay_ct"];
            procmd.Parameters.Add("@So_ct", SqlDbType.VarChar).Value = row["so_ct"];
            procmd.Parameters.Add("@Ngay_kh", SqlDbType.SmallDateTime).Value = row["ngay_kh"];
            procmd.Parameters.Add("@Dien_giai", SqlDbType.NVarChar).Value = row["dien_giai"];
            procmd.Parameters.Add("@Nguyen_gia", SqlDbType.Decimal).Value = row["nguyen_gia"];
            procmd.Parameters.Add("@Gt_da_kh", SqlDbType.Decimal).Value = row["gt_da_kh"];
            procmd.Parameters.Add("@Gt_cl", SqlDbType.Decimal).Value = row["gt_cl"];
            procmd.Parameters.Add("@So_ky", SqlDbType.Int).Value = row["so_ky"];
            procmd.Parameters.Add("@Gt_kh_ky", SqlDbType.Decimal).Value = row["gt_kh_ky"];
            procmd.Parameters.Add("@Nguyen_gia_cl", SqlDbType.Decimal).Value = row["nguyen_gia_cl"];
            procmd.Parameters.Add("@Gt_da_kh_cl", SqlDbType.Decimal).Value = row["gt_da_kh_cl"];
            procmd.Parameters.Add("@Gt_cl_cl", SqlDbType.Decimal).Value = row["gt_cl_cl"];
            procmd.Parameters.Add("@So_ky_cl", SqlDbType.Int).Value = row["so_ky_cl"];
            procmd.Parameters.Add("@Gt_kh_ky_cl", SqlDbType.Decimal).Value = row["gt_kh_ky_cl"];
            procmd.Parameters.Add("@User_id", SqlDbType.Int).Value = Sys.User.M_User_Id;
            procmd.Parameters.Add("@Id", SqlDbType.Int).Value = row["id"];
            // The scalar result is used below as the id of a newly inserted row.
            object o = Sql.ExcuteScalar(procmd);

            // Edit overwrites the original grid row in place; other modes append a copy of the row
            // that carries the returned id, for example 57.
            if (mode == ActionTask.Edit)
                rowView.Row.ItemArray = row.ItemArray;
            else
            {
                row["id"] = Sys.Data.ToInt(o);
                tbl.Rows.Add(row.ItemArray);
            }

            // Marks the grid table's rows as unchanged after the save.
            tbl.AcceptChanges();

            Owner.SetTabColor();
            Owner.OnTabChanged(Owner.tabctrl.SelectedItem as ExTabItem);
        }

        private void Del_tg_ts()
        {
            if (StartUp.IsKBTS) return;

            if (GrdCt.ActiveRecord == null) return;
            DataRecord rec = GrdCt.ActiveRecord as DataRecord;

            DataRowView rowView = rec.DataItem as DataRowView;

            // Rows with ts0 equal to "1" cannot be deleted; for other rows the user must confirm,
            // with No as the default answer.
            if (rowView["ts0"].ToString().Equals("1"))
            {
                ExMessageBox.Show(975, "Không được xóa phần thông tin gốc ở phần này!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (ExMessageBox.Show(980, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return;
            
            string select = "DELETE ctdmts WHERE id = @Id";
            SqlCommand procmd = new SqlCommand(select);
            procmd.Parameters.Add("@Id", SqlDbType.Int).Value = rowView["id"];
            // The database row is deleted before the grid row, so if the command throws, the grid
            // row stays in place.
            Sql.ExcuteNonQuery(procmd);
            rowView.Delete();

            Owner.SetTabColor();
            Owner.OnTabChanged(Owner.tabctrl.SelectedItem as ExTabItem);
        }

        /// <summary>
        /// Prepares loaded rows for display: it blanks ma_nv, converts the money columns to
        /// decimals and pads so_ct through Func.PadLeftSo_ct.
        /// </summary>
        private void Updatectts(DataTable tbl)
        {
            foreach (DataRow r in tbl.Rows)
            {
                r["ma_nv"] = "";
                decimal nguyen_gia = Sys.Data.ToDec(r["nguyen_gia"]);
                decimal gt_da_kh = Sys.Data.ToDec(r["gt_da_kh"]);
                decimal gt_kh_ky = Sys.Data.ToDec(r["gt_kh_ky"]);
                decimal gt_cl = Sys.Data.ToDec(r["gt_cl"]);
                decimal gt_tang = Sys.Data.ToDec(r["gt_tang"]);
                decimal gt_giam = Sys.Data.ToDec(r["gt_giam"]);


                r["nguyen_gia"] = nguyen_gia;
                r["gt_da_kh"] = gt_da_kh;
                r["gt_kh_ky"] = gt_kh_ky;
                r["gt_tang"] = gt_tang;
                r["gt_giam"] = gt_giam;

                r["so_ct"] = Func.PadLeftSo_ct(r["so_ct"]);
            }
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
                    GrdCt.Focus();
                    break;
                case "F2":
                    Edit_tg_ts(ActionTask.View);
                    break;

                case "F3":
                    Edit_tg_ts(ActionTask.Edit);
                    break;

                case "F4":
                    Edit_tg_ts(ActionTask.Add);
                    break;

                case "F8":
                    Del_tg_ts();
                    break;
            }
        }

        #endregion
    }
}
