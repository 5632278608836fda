/*
 * Allocates a payment voucher's amount across the open debt rows bound to a grid. It can do this
 * one row at a time through a dialog, or automatically in sort order, and it can also remove
 * allocations. Each public action first asks a stored procedure through CanModify whether the
 * voucher may be changed. It then writes to the server and mirrors the change into the bound rows:
 * tag, tien_dt and tien_con_pt on each debt row, and da_pb and tien_chua_pb on the voucher. DataF3
 * carries the values for a single-row edit and DataF8 those for a single-row delete. A row tagged
 * "*" counts as allocated, and StartUp.IsPhanboCheckChon silences the message boxes in the
 * grid-wide paths.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using Apttpb;
using JalroTra;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using System.Globalization;

namespace Apttpb
{
    internal class PhanBo
    {
        /// <summary>
        /// Edits the allocation of one voucher to one debt row. The order is: guard, permission
        /// check, remaining-amount check, dialog, then save. DataF3.Update writes to the server
        /// before it touches the view, so a cancelled dialog leaves both unchanged.
        /// </summary>
        public void F3(DataRecord recPh, DataRecord recCt)
        {
            if (recPh == null || recCt == null)
                return;
            DataF3 data = new DataF3(recPh, recCt);
            if (!CanModify(data.Stt_rec, data.Ma_ct, "F3"))
                return;
            // Tien comes from the voucher's tien_chua_pb cell, so zero or less means nothing is
            // left to allocate.
            if (data.Tien <= 0)
            {
                ExMessageBox.Show(-1250, "Phiếu đã phân bổ hết, không thể phân bổ tiếp!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            ApttpbF3 frm = new ApttpbF3();
            // The title uses the debt row's own date and number (ngay_ct0, so_ct0), not the
            // voucher's.
            frm.Title = GetTitle(recCt.Cells["ngay_ct0"].Value, recCt.Cells["so_ct0"].Value.ToString().Trim());
            frm.Data = data;
            if (frm.ShowDialog() == false)
                return;
            // The dialog's Data replaces the local object, so whatever the dialog returns is what
            // gets saved.
            data = frm.Data;
            data.Update(recPh, recCt);
        }

        /// <summary>
        /// Removes the allocation between one voucher and one debt row after a Yes/No prompt whose
        /// default is No. The server and view work is handed to DataF8.Delete.
        /// </summary>
        public void F8(DataRecord recPh, DataRecord recCt)
        {
            if (recPh == null || recCt == null)
                return;
            string ma_ct = recPh.Cells["ma_ct"].Value.ToString();
            string stt_rec = recPh.Cells["stt_rec"].Value.ToString();
            if (!CanModify(stt_rec, ma_ct, "F8"))
                return;
            if (ExMessageBox.Show(-1255, "Xóa phân bổ cho hóa đơn hiện thời?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return;
            DataF8.Delete(recPh, recCt);
        }

        /// <summary>
        /// Builds the dialog title in Vietnamese when StartupBase.M_LAN is "V" and in English
        /// otherwise. A DBNull date becomes an empty string, and a non-null date must be a DateTime
        /// for the cast to succeed. The result passes through Cat_Dau before it is returned.
        /// </summary>
        private string GetTitle(object ngay_ct, string so_hd)
        {
            string sNgay_ct = "";
            if (!(ngay_ct is DBNull))
                sNgay_ct = ((DateTime)ngay_ct).ToString("dd-MM-yyyy");
            string s = "";
            if (StartupBase.M_LAN.Equals("V"))
                s = "Nhap tien thanh toan dot nay cho hoa don so " + so_hd + ", ngày " + sNgay_ct;
            else
                s = "Input payments amount for invoice no. " + so_hd + ", date " + sNgay_ct;
            return s.Cat_Dau();
        }

        /// <summary>
        /// Returns false only when the stored procedure at StartUp.Procedure[1] returns a row whose
        /// first cell is not "1". A null result or an empty result set both allow the change.
        /// </summary>
        public static bool CanModify(string stt_rec, string ma_ct, string action)
        {
            var cmd = new SqlCommand(StartUp.Procedure[1]);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = ma_ct;
            var data = Sql.ExcuteReader(cmd);
            if (data != null && data.Tables.Count > 0 && data.Tables[0].Rows.Count > 0)
            {
                if (data.Tables[0].Rows[0][0].ToString() != "1")
                {
                    // Only "F3" and "F8" have a message, so any other action string is refused
                    // without a prompt.
                    switch (action)
                    {
                        case "F3":
                            ExMessageBox.Show(-1260, "Không sửa được phiếu này!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            break;
                        case "F8":
                            ExMessageBox.Show(-1265, "Không xoá được phân bổ của phiếu này!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            break;
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Allocates the voucher automatically across every row in the grid. It refuses if any row
        /// already carries the "*" tag, so existing allocations have to be deleted first.
        /// </summary>
        public void Auto(DataRecord recPh, BasicGridView grdCt, LoaiPb pb)
        {
            if (recPh == null || grdCt == null)
                return;
            string ma_ct = recPh.Cells["ma_ct"].Value.ToString();
            string stt_rec = recPh.Cells["stt_rec"].Value.ToString();
            if (!CanModify(stt_rec, ma_ct, "F3"))
                return;
            if (grdCt.Records.Any(x => ((x as DataRecord).Cells["tag"]).Value.ToString() == "*"))
            {
                if (!StartUp.IsPhanboCheckChon)
                    ExMessageBox.Show(-1270, "Phải xóa phân bổ của các hóa đơn trước!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // Rows are consumed in view order, so the sort decides which debts are paid first.
            // Han_tt, like any value other than Hoa_don, keeps the ngay_dh sort.
            string sort = "ngay_dh";
            switch (pb)
            {
                case LoaiPb.Hoa_don:
                    sort = "ngay_ct0,so_ct0";
                    break;
            }
            (grdCt.DataSource as DataView).Sort = sort;
            // The sort is cleared afterwards whether or not Phan_bo allocated anything.
            if (Phan_bo(recPh, grdCt))
                if (!StartUp.IsPhanboCheckChon)
                    ExMessageBox.Show(-1275, "Đã phân bổ xong!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            (grdCt.DataSource as DataView).Sort = "";
        }

        /// <summary>
        /// Deletes every allocation of the voucher on the server, resets the grid rows, then runs
        /// Apttpb;71 once for each grid row. When td is true, the check that some row is tagged is
        /// skipped.
        /// </summary>
        public void Delete(DataRecord recPh, BasicGridView grdCt, bool td)
        {
            if (recPh == null || grdCt == null)
                return;
            string ma_ct = recPh.Cells["ma_ct"].Value.ToString();
            string stt_rec = recPh.Cells["stt_rec"].Value.ToString();
            var tk = recPh.Cells["tk_i"].Value.ToString();
            var ma_kh = recPh.Cells["ma_kh"].Value.ToString();
            if (!CanModify(stt_rec, ma_ct, "F8"))
                return;
            if (!td)
            {
                if (!grdCt.Records.Any(x => ((x as DataRecord).Cells["tag"]).Value.ToString() == "*"))
                {
                    if (!StartUp.IsPhanboCheckChon)
                        ExMessageBox.Show(-1280, "Phiếu này chưa được phân bổ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }
            if (!StartUp.IsPhanboCheckChon)
                if (ExMessageBox.Show(-1285, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return;
            DeleteOnServer(stt_rec, ma_ct, tk, ma_kh);
            DeleteView(recPh, grdCt);
            var ie = grdCt.Records;
            for (int i = 0; i < ie.Count; i++)
            {
                // The voucher key is the same on every pass. Only the row's stt_rec changes, and
                // Ma_ct is sent as an empty string.
                string stt_rec1 = recPh.Cells["stt_rec"].Value.ToString();
                string stt_rec_tt = (ie[i] as DataRecord).Cells["stt_rec"].Value.ToString();
                var cmd = new SqlCommand("EXEC dbo.Apttpb;71 @Stt_rec, @Ma_ct, @Stt_rec_tt");
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec1;
                cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = "";
                cmd.Parameters.Add("@Stt_rec_tt", SqlDbType.VarChar).Value = stt_rec_tt;
                Sql.ExcuteNonQuery(cmd);
            }
        }


        /// <summary>
        /// Undoes allocations in the view only. The voucher is reset to unallocated: da_pb becomes
        /// 0 and tien_chua_pb is set to the full t_tien_nt. Each tagged row gets back its original
        /// outstanding amount from tien_con_pt0 and loses its allocation stamps. Untagged rows are
        /// left as they are.
        /// </summary>
        private void DeleteView(DataRecord recPh, BasicGridView grdCt)
        {
            DataRowView rPh = recPh.DataItem as DataRowView;
            rPh["da_pb"] = 0;
            rPh["tien_chua_pb"] = rPh["t_tien_nt"];
            DataView dv = grdCt.DataSource as DataView;
            foreach (DataRowView rCt in dv)
            {
                if (rCt["tag"].ToString() == "*")
                {
                    rCt["tag"] = "";
                    rCt["tien_con_pt"] = (decimal)rCt["tien_con_pt0"];
                    rCt["tien_dt"] = 0;
                    rCt["date_pb"] = DBNull.Value;
                    rCt["time_pb"] = DBNull.Value;
                    rCt["user_id_pb"] = DBNull.Value;
                    rCt["user_name_pb"] = DBNull.Value;
                }
            }
        }

        /// <summary>
        /// Sends the voucher key, account and customer to the stored procedure at
        /// StartUp.Procedure[5]. Any error surfaces from Sql.ExcuteNonQuery.
        /// </summary>
        private void DeleteOnServer(string stt_rec, string ma_ct, string tk, string ma_kh)
        {
            var cmd = new SqlCommand(StartUp.Procedure[5]);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = ma_ct;
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = tk;
            cmd.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = ma_kh;
            Sql.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Computes the voucher's unallocated amount as t_tien_nt minus the sum of tien_dt saved in
        /// cttt30 under this voucher, account and customer, counting only rows with a non-blank
        /// stt_rec_tt. For example, a total of 1000 with 600 already saved gives 400. The result is
        /// also written back to the record's tien_chua_pb cell.
        /// </summary>
        private decimal GetTienPb(DataRecord rec)
        {
            string sql = "SELECT stt_rec, SUM(tien_dt) as tien_dt FROM cttt30 WHERE stt_rec_tt IS NOT NULL AND RTRIM(stt_rec_tt) != '' AND stt_rec = @Stt_rec AND tk = @Tk AND ma_kh = @Ma_kh GROUP BY stt_rec";
            var cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = rec.Cells["stt_rec"].Value.ToString();
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = rec.Cells["tk_i"].Value.ToString();
            cmd.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = rec.Cells["ma_kh"].Value.ToString();
            var data = Sql.ExcuteReader(cmd);
            decimal Tien = ToDec(rec.Cells["t_tien_nt"].Value);
            decimal Tien_da_pb = 0;
            if (data != null && data.Tables.Count > 0 && data.Tables[0].Rows.Count > 0)
                Tien_da_pb = ToDec(data.Tables[0].Rows[0]["tien_dt"]);
            rec.Cells["tien_chua_pb"].Value = Tien - Tien_da_pb;
            return Tien - Tien_da_pb;
        }

        /// <summary>
        /// Walks the view in its current order and gives each row min(its tien_con_pt, amount left)
        /// until the amount runs out. For example, with 500 to allocate and rows owing 200, 400 and
        /// 100, the first row gets 200, the second gets 300 and is left owing 100, and the third is
        /// untouched. Every saved allocation is batched into one SqlCommand, and the batch runs
        /// after the view is updated and its changes accepted.
        /// </summary>
        private bool Phan_bo(DataRecord recPh, BasicGridView grdCt)
        {
            DataF3 data = new DataF3();
            data.Tien = GetTienPb(recPh);
            if (data.Tien <= 0)
            {
                if (!StartUp.IsPhanboCheckChon)
                    ExMessageBox.Show(-1290, "Phiếu đã phân bổ hết, không thể phân bổ tiếp!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            DataRowView rPh = recPh.DataItem as DataRowView;
            decimal Tien_con_pt, Nguyen_te = ToDec(rPh["ty_gia"]);
            DataView dv = grdCt.DataSource as DataView;
            string s = "";
            data.Stt_rec = rPh["stt_rec"].ToString();
            data.Ma_ct = rPh["ma_ct"].ToString();
            data.Ma_kh = rPh["ma_kh"].ToString();
            data.Tk_i = rPh["tk_i"].ToString();
            data.Tk_tt = rPh["tk_tt"].ToString();
            var sDien_giai = rPh["dien_giaii"].ToString();
            var cmd = new SqlCommand();
            int n = 0;
            Tien_con_pt = 0;
            foreach (DataRowView rCt in dv)
            {
                // Tien_con_pt keeps the row's outstanding amount before allocation, so that the
                // new remainder can be computed from it.
                data.Tien_dt = data.Tien_con_pt = ToDec(rCt["tien_con_pt"]);
                if (data.Tien < data.Tien_dt)
                    data.Tien_dt = data.Tien;
                // Rows with nothing outstanding are skipped and get no tag or stamps.
                if (data.Tien_dt <= 0) continue;
                data.Stt_rec_tt = rCt["stt_rec"].ToString();
                rCt["tag"] = "*";
                rCt["tien_con_pt"] = data.Tien_con_pt - data.Tien_dt;
                rCt["tien_dt"] = data.Tien_dt;
                rCt["date_pb"] = DateTime.Today.Date;
                rCt["time_pb"] = DateTime.Now.ToString("HH:mm:ss");
                rCt["user_id_pb"] = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
                rCt["user_name_pb"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];
                // n numbers each EXEC's parameters so that they do not collide inside the shared
                // command.
                s += GetUpdateCommand(cmd, n++, data.Stt_rec, data.Stt_rec_tt, data.Ma_kh, data.Tk_i, data.Tk_tt, sDien_giai, data.Ma_ct,
                    (decimal)rCt["tien_dt"]);
                data.Tien = data.Tien - data.Tien_dt;
                Tien_con_pt += data.Tien_dt;
                if (data.Tien <= 0)
                    break;
            }
            // The voucher total less what is left, so allocations saved elsewhere are counted too.
            rPh["da_pb"] = ToDec(rPh["t_tien_nt"]) - data.Tien;
            // Equals data.Tien, the amount still unallocated after the loop.
            rPh["tien_chua_pb"] = ToDec(rPh["t_tien_nt"]) - ToDec(rPh["da_pb"]);
            (rPh.DataView.Table as DataTable).AcceptChanges();
            (dv.Table as DataTable).AcceptChanges();
            // These trailing procedures receive the voucher key and only the last allocated row's
            // stt_rec. When no row was allocated, that value is an empty string.
            s += "\nEXEC dbo.Apttpb;70 @Stt_rec, @Ma_ct";
            s += "\nEXEC dbo.Apttpb;71 @Stt_rec, @Ma_ct, @Stt_rec_tt";
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = data.Stt_rec;
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = data.Ma_ct;
            cmd.Parameters.Add("@Stt_rec_tt", SqlDbType.VarChar).Value = data.Stt_rec_tt ?? "";
            cmd.CommandText = s;
            Sql.ExcuteNonQuery(cmd);
            return true;
        }

        private string GetUpdateCommand(SqlCommand cmd, int index, string stt_rec, string stt_rec_tt, string ma_kh, string tk, string tk_tt, string dien_giai,
                          string ma_ct, decimal tien_dt)
        {
            int user_id = (int)StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            string s = "\nEXEC ApttpbF3 @stt_rec{0}, @stt_rec_tt{0}, @tk{0}, @tk_tt{0}, @dien_giai{0}, @ma_ct{0}, @tien_dt{0}, 1, @user_id{0}, 0, @ma_kh{0};";
            s = string.Format(s, index);
            cmd.Parameters.Add("@stt_rec" + index, SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@stt_rec_tt" + index, SqlDbType.VarChar).Value = stt_rec_tt;
            cmd.Parameters.Add("@tk" + index, SqlDbType.VarChar).Value = tk;
            cmd.Parameters.Add("@tk_tt" + index, SqlDbType.NVarChar).Value = tk_tt;
            cmd.Parameters.Add("@dien_giai" + index, SqlDbType.NVarChar).Value = dien_giai;
            cmd.Parameters.Add("@ma_ct" + index, SqlDbType.VarChar).Value = ma_ct;
            cmd.Parameters.Add("@tien_dt" + index, SqlDbType.Decimal).Value = tien_dt;
            cmd.Parameters.Add("@user_id" + index, SqlDbType.Int).Value = user_id;
            cmd.Parameters.Add("@ma_kh" + index, SqlDbType.NVarChar).Value = ma_kh;
            return s;
        }
        /// <summary>
        /// Null and DBNull become 0. Any other value is unboxed as decimal, so a value boxed as
        /// another numeric type throws InvalidCastException.
        /// </summary>
        public static decimal ToDec(object value)
        {
            if (value == null || value is DBNull)
                return 0;
            return (decimal)value;
        }

        /// <summary>
        /// Null and DBNull become an empty string. Otherwise the decimal is formatted with en-US
        /// culture and any comma is replaced by a dot.
        /// </summary>
        public static string ToS(object value)
        {
            if (value == null || value is DBNull)
                return "";
            var s = ((decimal)value).ToString(new CultureInfo("en-US"));
            return s.Replace(',', '.');
        }
    }

    /// <summary>
    /// Holds the voucher and debt-row values for one single-row allocation edit. The values are
    /// read from the two grid records, edited through the ApttpbF3 dialog, and saved by Update.
    /// </summary>
    public class DataF3
    {
        /// <summary>
        /// Amount of the voucher still unallocated, taken from tien_chua_pb.
        /// </summary>
        public decimal Tien
        {
            get;
            set;
        }

        /// <summary>
        /// Debt row's outstanding amount before any allocation, the base from which Update computes
        /// the new remainder.
        /// </summary>
        public decimal Tien_con_pt0
        {
            get;
            set;
        }

        public decimal Tien_con_pt
        {
            get;
            set;
        }

        public decimal Tien_dt
        {
            get;
            set;
        }

        /// <summary>
        /// Allocation the row had before editing, so that UpdateView can swap it out of the
        /// voucher's da_pb.
        /// </summary>
        public decimal Tien_dt0
        {
            get;
            set;
        }

        public string Ma_ct
        {
            get;
            set;
        }

        public string Ma_nt
        {
            get;
            set;
        }

        public string Stt_rec
        {
            get;
            set;
        }

        public string Stt_rec_tt
        {
            get;
            set;
        }

        public string Ma_kh
        {
            get;
            set;
        }

        public string Tk_i
        {
            get;
            set;
        }

        public string Tk_tt
        {
            get;
            set;
        }

        public string Dien_giai
        {
            get;
            set;
        }

        public DataF3() { }

        /// <summary>
        /// Reads all key values from the voucher record, except Stt_rec_tt and the three amounts,
        /// which come from the debt row. Every cell except the amount cells must be non-null,
        /// because ToString is called on each one.
        /// </summary>
        public DataF3(DataRecord recPh, DataRecord recCt)
        {
            Ma_ct = recPh.Cells["ma_ct"].Value.ToString();
            Ma_nt = recPh.Cells["ma_nt"].Value.ToString();
            Stt_rec = recPh.Cells["stt_rec"].Value.ToString();
            Stt_rec_tt = recCt.Cells["stt_rec"].Value.ToString();
            Ma_kh = recPh.Cells["ma_kh"].Value.ToString();
            Tk_i = recPh.Cells["tk_i"].Value.ToString();
            Tk_tt = recPh.Cells["tk_tt"].Value.ToString();
            Dien_giai = recPh.Cells["dien_giaii"].Value.ToString();
            Tien = Get_t_tien_nt(recPh);
            Tien_con_pt0 = PhanBo.ToDec(recCt.Cells["tien_con_pt0"].Value);
            Tien_con_pt = PhanBo.ToDec(recCt.Cells["tien_con_pt"].Value);
            Tien_dt0 = Tien_dt = PhanBo.ToDec(recCt.Cells["tien_dt"].Value);
        }

        private decimal Get_t_tien_nt(DataRecord rec)
        {
            return PhanBo.ToDec(rec.Cells["tien_chua_pb"].Value);
        }

        /// <summary>
        /// Recomputes the remainder from the original outstanding amount rather than the current
        /// one, so re-editing a row never subtracts twice. For example, tien_con_pt0 800 with
        /// Tien_dt 250 gives 550. The server is written before the view.
        /// </summary>
        public void Update(DataRecord recPh, DataRecord recCt)
        {
            Tien_con_pt = Tien_con_pt0 - Tien_dt;
            UpdateOnServer();
            UpdateView(recPh, recCt);
        }

        private void UpdateView(DataRecord recPh, DataRecord recCt)
        {
            DataRowView rPh = recPh.DataItem as DataRowView;
            DataRowView rCt = recCt.DataItem as DataRowView;
            rCt["tien_con_pt"] = Tien_con_pt;
            rCt["tien_dt"] = Tien_dt;
            rCt["tag"] = "*";
            rCt["date_pb"] = DateTime.Today.Date;
            rCt["time_pb"] = DateTime.Now.ToString("HH:mm:ss");
            rCt["user_id_pb"] = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            rCt["user_name_pb"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];
            // Swaps the old allocation for the new one. For example, da_pb 300 with an old 100 and
            // a new 250 becomes 450, and with t_tien_nt 1000, tien_chua_pb becomes 550.
            rPh["da_pb"] = PhanBo.ToDec(rPh["da_pb"]) - Tien_dt0 + Tien_dt;
            rPh["tien_chua_pb"] = PhanBo.ToDec(rPh["t_tien_nt"]) - PhanBo.ToDec(rPh["da_pb"]);
            (rPh.DataView.Table as DataTable).AcceptChanges();
            (rCt.DataView.Table as DataTable).AcceptChanges();
        }

        private void UpdateOnServer()
        {
            int user_id = (int)StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            var cmd = new SqlCommand(StartUp.Procedure[2]);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = Stt_rec;
            cmd.Parameters.Add("@Stt_rec_tt", SqlDbType.VarChar).Value = Stt_rec_tt;
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk_i;
            cmd.Parameters.Add("@Tk_tt", SqlDbType.VarChar).Value = Tk_tt;
            cmd.Parameters.Add("@Dien_giai", SqlDbType.NVarChar).Value = Dien_giai;
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Ma_ct;
            cmd.Parameters.Add("@Tien_dt", SqlDbType.Decimal).Value = Tien_dt;
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = user_id;
            cmd.Parameters.Add("@lan", SqlDbType.Int).Value = 0;
            cmd.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = Ma_kh;
            Sql.ExcuteNonQuery(cmd);
        }
    }

    /// <summary>
    /// Removes one voucher-to-row allocation. The private constructor means it is only reached
    /// through the static Delete, which builds an instance and runs it in one step.
    /// </summary>
    class DataF8
    {
        private DataF8()
        {
        }

        public static void Delete(DataRecord recPh, DataRecord recCt)
        {
            new DataF8 {Ph = recPh, Ct = recCt}.Delete();
        }

        private DataRecord Ph
        {
            get; set;
        }

        private DataRecord Ct
        {
            get; set;
        }

        private string Stt_rec
        {
            get; set;
        }

        private string Stt_rec_tt
        {
            get; set;
        }

        private decimal Tien_con_pt
        {
            get; set;
        }

        private decimal Tien_con_pt0
        {
            get; set;
        }

        private decimal Tien_dt
        {
            get; set;
        }

        private string Ma_ct
        {
            get; set;
        }

        private string Ma_nt
        {
            get; set;
        }

        private string Ma_kh
        {
            get; set;
        }

        private string Tk
        {
            get; set;
        }

        /// <summary>
        /// Values are captured by Load before the server call, so that DeleteView works from the
        /// pre-delete amounts.
        /// </summary>
        private void Delete()
        {
            if (Ph == null || Ct == null)
                return;
            Load();
            // A zero result from the server leaves the view unchanged and only shows a message.
            if (DeleteOnServer() == 0)
            {
                ExMessageBox.Show(-1295, "Chưa phân bổ hoặc phân bổ đã bị xóa!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            DeleteView();
        }

        private void Load()
        {
            Stt_rec = Ph.Cells["stt_rec"].Value.ToString();
            Stt_rec_tt = Ct.Cells["stt_rec"].Value.ToString();
            Ma_ct = Ph.Cells["ma_ct"].Value.ToString();
            Ma_nt = Ct.Cells["ma_nt"].Value.ToString();
            Ma_kh = Ph.Cells["ma_kh"].Value.ToString();
            Tk = Ph.Cells["tk_i"].Value.ToString();
            Tien_con_pt0 = PhanBo.ToDec(Ct.Cells["tien_con_pt0"].Value);
            Tien_con_pt = PhanBo.ToDec(Ct.Cells["tien_con_pt"].Value);
            Tien_dt = PhanBo.ToDec(Ct.Cells["tien_dt"].Value);
        }

        /// <summary>
        /// Runs the stored procedure at StartUp.Procedure[3] and returns its scalar. A null or
        /// DBNull scalar counts as 0, and any other value must be a boxed int.
        /// </summary>
        private int DeleteOnServer()
        {
            var cmd = new SqlCommand(StartUp.Procedure[3]);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = Stt_rec;
            cmd.Parameters.Add("@Stt_rec_tt", SqlDbType.VarChar).Value = Stt_rec_tt;
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Ma_ct;
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk;
            cmd.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = Ma_kh;
            object value = Sql.ExcuteScalar(cmd);
            if (value == null || value is DBNull)
                return 0;
            return (int) value;
        }

        /// <summary>
        /// Gives the row back its original outstanding amount and subtracts the removed allocation
        /// from the voucher. For example, da_pb 450 minus Tien_dt 250 leaves 200, and with
        /// t_tien_nt 1000, tien_chua_pb becomes 800.
        /// </summary>
        private void DeleteView()
        {
            DataRowView rPh = Ph.DataItem as DataRowView;
            DataRowView rCt = Ct.DataItem as DataRowView;
            rCt["tien_con_pt"] = Tien_con_pt0;
            rCt["tien_dt"] = 0;
            rCt["tag"] = "";
            rPh["da_pb"] = PhanBo.ToDec(rPh["da_pb"]) - Tien_dt;
            rPh["tien_chua_pb"] = PhanBo.ToDec(rPh["t_tien_nt"]) - PhanBo.ToDec(rPh["da_pb"]);
            rCt["date_pb"] = DBNull.Value;
            rCt["time_pb"] = DBNull.Value;
            rCt["user_id_pb"] = DBNull.Value;
            rCt["user_name_pb"] = DBNull.Value;
        }
    }

    public interface IPhanbo
    {
        object M_NGAY_CT1
        {
            get; set;
        }

        object M_NGAY_CT2
        {
            get; set;
        }

        object M_TK
        {
            get; set;
        }

        string Ma_kh
        {
            get; set;
        }

        string Ma_Dvcs
        {
            get; set;
        }

        string TitleView
        {
            get; set;
        }
    }

    /// <summary>
    /// Chooses the sort order for automatic allocation. Hoa_don sorts by ngay_ct0 then so_ct0, and
    /// the other value sorts by ngay_dh.
    /// </summary>
    public enum LoaiPb
    {
        Hoa_don,
        Han_tt,
    }
}
