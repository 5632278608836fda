/*
 * Records or removes one allocation between a header grid record and a detail grid record.
 * `DataF3` copies both records' cells when it is built. Its `Update` recomputes the remaining
 * amount, calls the stored procedure named in `StartUp.Procedure[2]`, and then patches the bound
 * rows. `DataF8` is used only through its static `Delete`. `Delete` loads the same cells and runs
 * `StartUp.Procedure[3]` as a scalar query. When the result is non-zero it restores the rows, and
 * otherwise it shows a message. Both classes keep the header invariant `tien_chua_pb = t_tien_nt -
 * da_pb`.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using JalroTra;

namespace Arttpb
{
    public class DataF3
    {
        private decimal _tien;        
        /// <summary>
        /// The detail's remaining amount as it stood before this allocation. `Tien_con_pt` is
        /// derived from it.
        /// </summary>
        private decimal _tien_con_pt0;        
        private decimal _tien_con_pt;
        private decimal _tien_dt;
        /// <summary>
        /// The detail's allocated amount when captured. `UpdateView` uses it to replace the old
        /// amount in the header total instead of adding the new one on top.
        /// </summary>
        private decimal _tien_dt0;
        private string _ma_ct;
        private string _ma_nt;
        private string _stt_rec;
        private string _stt_rec_tt;
        private string _tk_i;
        private string _tk_tt;
        private string _dien_giai;

        public decimal Tien {
            get { return _tien; }
            set { _tien = value; }
        }
        public decimal Tien_con_pt0 {
            get { return _tien_con_pt0; }
            set { _tien_con_pt0 = value; }
        }
        public decimal Tien_con_pt {
            get { return _tien_con_pt; }
            set { _tien_con_pt = value; }
        }
        public decimal Tien_dt{
            get { return _tien_dt; }
            set { _tien_dt = value; }
        }
        public decimal Tien_dt0{
            get { return _tien_dt0; }
            set { _tien_dt0 = value; }
        }
        public string Ma_ct{
            get { return _ma_ct; }
            set { _ma_ct = value; }
        }
        public string Ma_nt{
            get { return _ma_nt; }
            set { _ma_nt = value; }
        }
        public string Stt_rec{
            get { return _stt_rec; }
            set { _stt_rec = value; }
        }
        public string Stt_rec_tt{
            get { return _stt_rec_tt; }
            set { _stt_rec_tt = value; }
        }
        public string Tk_i {
            get { return _tk_i; }
            set { _tk_i = value; }
        }
        public string Tk_tt {
            get { return _tk_tt; }
            set { _tk_tt = value; }
        }
        public string Dien_giai {
            get { return _dien_giai; }
            set { _dien_giai = value; }
        }
        public DataF3() { }
        /// <summary>
        /// `Tien` comes from the header's `tien_chua_pb` cell, while the other amounts come from
        /// the detail record. `Tien_dt0` and `Tien_dt` start equal, so `Tien_dt` can be edited
        /// while the original stays known. The description is read from the column "dien_giaii" as
        /// written.
        /// </summary>
        public DataF3(DataRecord recPh, DataRecord recCt) {
            Ma_ct = recPh.Cells["ma_ct"].Value.ToString();
            Ma_nt = recPh.Cells["ma_nt"].Value.ToString();
            Stt_rec = recPh.Cells["stt_rec"].Value.ToString();
            Stt_rec_tt = recCt.Cells["stt_rec"].Value.ToString();
            Tk_i = recPh.Cells["tk_i"].Value.ToString();
            Tk_tt = recPh.Cells["tk_tt"].Value.ToString();
            Dien_giai = recPh.Cells["dien_giaii"].Value.ToString();
            Tien = Get_t_tien_nt(recPh);
            Tien_con_pt0 = PhanBo.ToDec( recCt.Cells["tien_con_pt0"].Value);
            Tien_con_pt = PhanBo.ToDec(recCt.Cells["tien_con_pt"].Value);
            Tien_dt0 = Tien_dt = PhanBo.ToDec( recCt.Cells["tien_dt"].Value);
        }

        private decimal Get_t_tien_nt(DataRecord rec) {
            decimal tien_nt = PhanBo.ToDec( rec.Cells["tien_chua_pb"].Value );
            return tien_nt;
        }

        /// <summary>
        /// The remaining amount is computed before the server call and the view patch, and both of
        /// those use it. For example, `Tien_con_pt0` 500 and `Tien_dt` 200 give `Tien_con_pt` 300.
        /// The grid rows change only after `ExcuteNonQuery` returns.
        /// </summary>
        public void Update(DataRecord recPh, DataRecord recCt) {
            Tien_con_pt = Tien_con_pt0 - Tien_dt;
            UpdateOnServer();
            UpdateView(recPh, recCt);
        }

        private void UpdateView(DataRecord recPh, DataRecord recCt) {           
            DataRowView rowPh = recPh.DataItem as DataRowView;
            DataRowView rowCt = recCt.DataItem as DataRowView;

            // The `tag` "*" marks the detail row as allocated, and `DataF8.DeleteView` clears it
            // again.
            rowCt["tien_con_pt"] = Tien_con_pt;
            rowCt["tien_dt"] = Tien_dt;
            rowCt["tag"] = "*";
            rowCt["date_pb"] = DateTime.Today.Date;
            // The time is stored as 24-hour text, and the user values come from the first row of
            // `UserInfo`.
            rowCt["time_pb"] = DateTime.Now.ToString("HH:mm:ss");
            rowCt["user_id_pb"] = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            rowCt["user_name_pb"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];

            // The old amount is swapped for the new one. With `da_pb` 1000, `Tien_dt0` 200 and
            // `Tien_dt` 350, `da_pb` becomes 1150. Then `t_tien_nt` 2000 gives `tien_chua_pb` 850.
            rowPh["da_pb"] = PhanBo.ToDec(rowPh["da_pb"]) - Tien_dt0 + Tien_dt;
            rowPh["tien_chua_pb"] = PhanBo.ToDec(rowPh["t_tien_nt"]) - PhanBo.ToDec(rowPh["da_pb"]);
        }

        private void UpdateOnServer()
        {
            // `user_id` must be a boxed `int` in the first `UserInfo` row for this unbox to work.
            int user_id = (int)StartupBase.SysObj.UserInfo.Rows[0]["user_id"];

            // The procedure gets the keys, the accounts, the description, `Ma_ct` and the new
            // amount.
            SqlCommand cmd = new SqlCommand(StartUp.Procedure[2]);           
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = Stt_rec;
            cmd.Parameters.Add("@Stt_rec_tt", SqlDbType.VarChar).Value = Stt_rec_tt;
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk_i;
            cmd.Parameters.Add("@Tk_tt", SqlDbType.VarChar).Value = Tk_tt;
            cmd.Parameters.Add("@Dien_giai", SqlDbType.NVarChar).Value = Dien_giai;
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Ma_ct;
            cmd.Parameters.Add("@Tien_dt", SqlDbType.Decimal).Value = Tien_dt;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = user_id;

            StartupBase.SysObj.ExcuteNonQuery(cmd);
        }
    }
    /// <summary>
    /// The constructor is private, so a `DataF8` exists only inside the static `Delete`. `Delete`
    /// binds the two records and runs the removal.
    /// </summary>
    class DataF8 {
        private DataRecord _recPh;
        private DataRecord _recCt;
        private string _stt_rec;
        private string _stt_rec_tt;
        private decimal _tien_con_pt;
        private decimal _tien_con_pt0;
        private decimal _tien_dt;
        private string _ma_ct;
        private string _ma_nt;
        private string _tk;

        private DataF8() { }

        public static void Delete(DataRecord recPh, DataRecord recCt) {
            DataF8 df = new DataF8() { Ph = recPh, Ct = recCt };
            df.Delete();
        }
        DataRecord Ph {
            get { return _recPh; }
            set { _recPh = value; }
        }
        DataRecord Ct {
            get { return _recCt; }
            set { _recCt = value; }
        }
        string Stt_rec {
            get { return _stt_rec; }
            set { _stt_rec = value; }
        }
        string Stt_rec_tt {
            get { return _stt_rec_tt; }
            set { _stt_rec_tt = value; }
        }

        decimal Tien_con_pt {
            get { return _tien_con_pt; }
            set { _tien_con_pt = value; }
        }
        decimal Tien_con_pt0 {
            get { return _tien_con_pt0; }
            set { _tien_con_pt0 = value; }
        }
        decimal Tien_dt {
            get { return _tien_dt; }
            set { _tien_dt = value; }
        }
        string Ma_ct {
            get { return _ma_ct; }
            set { _ma_ct = value; }
        }
        string Ma_nt {
            get { return _ma_nt; }
            set { _ma_nt = value; }
        }
        string Tk {
            get { return _tk; }
            set { _tk = value; }
        }

        private void Delete() {          
            // If either record is null, nothing is loaded, sent or changed.
            if (Ph == null || Ct == null) return;
            Load();
            // A zero or empty scalar result shows a message and leaves the rows untouched. Any
            // other value resets the rows.
            if (DeleteOnServer() == 0) {
                ExMessageBox.Show(
                    -2675, StartupBase.SysObj,
                    "Chưa phân bổ hoặc phân bổ đã bị xóa!",
                    "", 
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            } else {
                DeleteView();
            }
        }

        private void Load() {
            Stt_rec = Ph.Cells["stt_rec"].Value.ToString();
            Stt_rec_tt = Ct.Cells["stt_rec"].Value.ToString();
            Ma_ct = Ph.Cells["ma_ct"].Value.ToString();
            Ma_nt = Ct.Cells["ma_nt"].Value.ToString();            
            Tk = Ph.Cells["tk_i"].Value.ToString();
            Tien_con_pt0 = PhanBo.ToDec(Ct.Cells["tien_con_pt0"].Value);
            Tien_con_pt = PhanBo.ToDec(Ct.Cells["tien_con_pt"].Value);
            Tien_dt = PhanBo.ToDec(Ct.Cells["tien_dt"].Value);
        }

        /// <summary>
        /// A null or DBNull result maps to 0. Any other result is unboxed as an `int`.
        /// </summary>
        private int DeleteOnServer() {
            SqlCommand cmd = new SqlCommand(StartUp.Procedure[3]);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = Stt_rec;
            cmd.Parameters.Add("@Stt_rec_tt", SqlDbType.VarChar).Value = Stt_rec_tt;
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Ma_ct;
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk;           
            object result = StartupBase.SysObj.ExcuteScalar(cmd);
            if (result == null || result is DBNull) return 0;
            return (int)result;
        }

        private void DeleteView() {
            DataRowView rowPh = Ph.DataItem as DataRowView;
            DataRowView rowCt = Ct.DataItem as DataRowView;

            // The detail's remaining amount goes back to `tien_con_pt0` and its allocation to 0.
            // For example, with header `da_pb` 1150 and `Tien_dt` 350, `da_pb` becomes 800, and
            // `t_tien_nt` 2000 gives `tien_chua_pb` 1200.
            rowCt["tien_con_pt"] = Tien_con_pt0;
            rowCt["tien_dt"] = 0;
            rowCt["tag"] = "";

            rowPh["da_pb"] = PhanBo.ToDec(rowPh["da_pb"]) - Tien_dt;
            rowPh["tien_chua_pb"] = PhanBo.ToDec(rowPh["t_tien_nt"]) - PhanBo.ToDec(rowPh["da_pb"]);

            // These clear the date, time and user stamps that `DataF3.UpdateView` sets.
            rowCt["date_pb"] = DBNull.Value;
            rowCt["time_pb"] = DBNull.Value;
            rowCt["user_id_pb"] = DBNull.Value;
            rowCt["user_name_pb"] = DBNull.Value;
        }
    }
}
