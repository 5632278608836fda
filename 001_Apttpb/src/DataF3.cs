/*
 * Holds one allocation of a header record's amount to a detail record, built from two grid
 * records. The constructor copies codes and amounts from the header and detail cells and keeps the
 * starting allocated amount in Tien_dt0. After the caller sets Tien_dt, Update recomputes the
 * remainder and sends the allocation to the server through the third configured procedure. It then
 * writes the new amounts and audit stamps into both bound rows.
 */
using System;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using JalroTra;

namespace Apttpb
{
    public class DataF3
    {
        public decimal Tien            { get; set; } //t_tien_nt
        public decimal Tien_con_pt0    { get; set; }
        public decimal Tien_con_pt     { get; set; }
        public decimal Tien_dt         { get; set; }
        public decimal Tien_dt0        { get; set; }
        public string Ma_ct            { get; set; }
        public string Ma_nt            { get; set; }
        public string Stt_rec          { get; set; }
        public string Stt_rec_tt       { get; set; }
        public string Tk_i             { get; set; }
        public string Tk_tt            { get; set; }
        public string Dien_giai {get; set;}

        public DataF3()
        {
        }

        public DataF3(DataRecord recPh, DataRecord recCt)
        {
            Ma_ct    = recPh.Cells["ma_ct"].Value.ToString();
            Ma_nt    = recPh.Cells["ma_nt"].Value.ToString();
            Stt_rec  = recPh.Cells["stt_rec"].Value.ToString();
            Stt_rec_tt  = recCt.Cells["stt_rec"].Value.ToString();
            Tk_i        = recPh.Cells["tk_i"].Value.ToString();
            Tk_tt       = recPh.Cells["tk_tt"].Value.ToString();
            Dien_giai   = recPh.Cells["dien_giaii"].Value.ToString();
            // Despite the field's note, the amount is read from the header's tien_chua_pb cell.
            Tien        = Get_t_tien_nt(recPh);
            Tien_con_pt0 = PhanBo.ToDec(recCt.Cells["tien_con_pt0"].Value);
            Tien_con_pt = PhanBo.ToDec(recCt.Cells["tien_con_pt"].Value);
            // Tien_dt0 keeps the amount allocated at load time, so UpdateView can apply only the
            // change to the header's da_pb.
            Tien_dt0 = Tien_dt = PhanBo.ToDec(recCt.Cells["tien_dt"].Value);
        }

        private decimal Get_t_tien_nt(DataRecord rec)
        {
            return PhanBo.ToDec(rec.Cells["tien_chua_pb"].Value);
        }

        public void Update(DataRecord recPh, DataRecord recCt)
        {
            // Example: a remainder of 500 before allocation and an allocation of 200 give 300.
            Tien_con_pt = Tien_con_pt0 - Tien_dt;
            // The server is called before the view changes, so the grid shows an allocation only
            // after the procedure call returns.
            UpdateOnServer();
            UpdateView(recPh, recCt);
        }

        private void UpdateView(DataRecord recPh, DataRecord recCt)
        {
            var rowPh = recPh.DataItem as System.Data.DataRowView;
            var rowCt = recCt.DataItem as System.Data.DataRowView;
            rowCt["tien_con_pt"] = Tien_con_pt;
            rowCt["tien_dt"] = Tien_dt;
            rowCt["tag"] = "*";
            rowCt["date_pb"] = DateTime.Today.Date;
            rowCt["time_pb"] = DateTime.Now.ToString("HH:mm:ss");
            rowCt["user_id_pb"] = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            rowCt["user_name_pb"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];            
            // Applies only the difference: da_pb 300, old allocation 100 and new allocation 150
            // give 350. tien_chua_pb then uses the new da_pb, so t_tien_nt 1000 gives 650.
            rowPh["da_pb"] = PhanBo.ToDec(rowPh["da_pb"]) - Tien_dt0 + Tien_dt;
            rowPh["tien_chua_pb"] = PhanBo.ToDec(rowPh["t_tien_nt"]) - PhanBo.ToDec(rowPh["da_pb"]);
            // AcceptChanges marks the edits in both tables as committed, so they are not left as
            // pending row changes.
            rowPh.DataView.Table.AcceptChanges();
            rowCt.DataView.Table.AcceptChanges();
        }

        private void UpdateOnServer()
        {
            // The user id is unboxed as int from the first UserInfo row.
            int user_id = (int) StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            SqlCommand cmd = new SqlCommand(StartUp.Procedure[2]);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.Parameters.Add("@Stt_rec", System.Data.SqlDbType.VarChar).Value = Stt_rec;
            cmd.Parameters.Add("@Stt_rec_tt", System.Data.SqlDbType.VarChar).Value = Stt_rec_tt;
            cmd.Parameters.Add("@Tk", System.Data.SqlDbType.VarChar).Value = Tk_i;
            cmd.Parameters.Add("@Tk_tt", System.Data.SqlDbType.VarChar).Value = Tk_tt;
            cmd.Parameters.Add("@Dien_giai", System.Data.SqlDbType.NVarChar).Value = Dien_giai;
            cmd.Parameters.Add("@Ma_ct", System.Data.SqlDbType.VarChar).Value = Ma_ct;
            cmd.Parameters.Add("@Tien_dt", System.Data.SqlDbType.Decimal).Value = Tien_dt;
            cmd.Parameters.Add("@User_id", System.Data.SqlDbType.Int).Value = user_id;
            StartupBase.SysObj.ExcuteNonQuery(cmd);
        }
    }
}
