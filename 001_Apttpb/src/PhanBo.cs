/*
 * Spreads a voucher's undistributed amount over the detail rows of a grid and undoes that
 * spreading, keeping the grid rows and the server in step. Each entry point first calls CanModify,
 * which runs the check procedure from StartUp.Procedure, then works on the voucher record recPh
 * and either one detail record or the whole detail grid. Auto sorts the grid and hands it to
 * Phan_bo, which fills rows in that order and sends one batched SQL text. Delete clears the server
 * first and then the local rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using LorlaNor;
using JalroTra;
using System.Globalization;

namespace Apttpb
{
    class PhanBo
    {
        /// <summary>
        /// Edits one voucher/detail pair in the ApttpbF3 dialog. DataF3 carries the values in and
        /// out, and data.Update writes them to both records only after the dialog is confirmed.
        /// </summary>
        public void F3(DataRecord recPh, DataRecord recCt)
        {
            if (recPh == null || recCt == null)
                return;
            DataF3 data = new DataF3(recPh, recCt);
            if (!CanModify(data.Stt_rec, data.Ma_ct, "F3"))
                return;
            // A voucher with nothing left (Tien zero or negative) is refused before any dialog
            // opens.
            if (data.Tien <= 0)
            {
                ExMessageBox.Show(-1250, StartUp.SysObj, "Phiếu đã phân bổ hết, không thể phân bổ tiếp!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }          
            ApttpbF3 f3 = new ApttpbF3();
            f3.Title = GetTitle(recCt.Cells["ngay_ct0"].Value, recCt.Cells["so_ct0"].Value.ToString().Trim());
            f3.Data = data;
            if (f3.ShowDialog() == false)
                return;
            data = f3.Data;
            data.Update(recPh, recCt);
        }

        /// <summary>
        /// Removes the distribution of one voucher/detail pair through DataF8.Delete, after the
        /// server check and a Yes/No prompt whose default is No. StartUp.IsPhanboCheckChon does not
        /// suppress this prompt.
        /// </summary>
        public void F8(DataRecord recPh, DataRecord recCt)
        {
            if (recPh == null || recCt == null)
                return;
            string ma_ct = recPh.Cells["ma_ct"].Value.ToString();
            string stt_rec = recPh.Cells["stt_rec"].Value.ToString();
            if (!CanModify(stt_rec, ma_ct, "F8"))
                return;
            if (ExMessageBox.Show(-1255, StartUp.SysObj, "Xóa phân bổ cho hóa đơn hiện thời?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return;
            DataF8.Delete(recPh, recCt);
        }

        private string GetTitle(object ngay_ct, string so_hd)
        {
            string date = "";
            // A DBNull date leaves the date part empty. Any other value must unbox as DateTime and
            // is written as two-digit day, two-digit month and four-digit year joined by dashes.
            if (!(ngay_ct is DBNull))
                date = ((DateTime)ngay_ct).ToString("dd-MM-yyyy");
            string title = "";
            if (StartUp.M_LAN.Equals("V"))
            {
                title = "Nhap tien thanh toan dot nay cho hoa don so " + so_hd + ", ngày " + date;
            }
            else
            {
                title = "Input payments amount for invoice no. " + so_hd + ", date " + date;
            }
            return LorlaNor.SysFunc.Cat_Dau(title);
        }

        /// <summary>
        /// Asks the server whether the voucher may be changed. Only a first result row whose first
        /// column is not the text "1" blocks the change; a null result, no tables or no rows all
        /// count as allowed.
        /// </summary>
        public static bool CanModify(string stt_rec, string ma_ct, string action)
        {
            SqlCommand cmd = new SqlCommand(StartUp.Procedure[1]);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = ma_ct;
            DataSet ds = StartUp.SysObj.ExcuteReader(cmd);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 && ds.Tables[0].Rows[0][0].ToString() != "1")
            {
                // Only "F3" and "F8" have a message; any other action string still returns false,
                // silently.
                switch (action)
                {
                    case "F3":
                        ExMessageBox.Show(-1260, StartUp.SysObj, "Không sửa được phiếu này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        break;
                    case "F8":
                        ExMessageBox.Show(-1265, StartUp.SysObj, "Không xoá được phân bổ của phiếu này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        break;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Refuses to run while any detail row still carries the "*" tag, so a voucher is never
        /// spread again on top of an existing distribution; that distribution has to be deleted
        /// first.
        /// </summary>
        public void Auto(DataRecord recPh, BasicGridView grdCt, LoaiPb pb)
        {
            if (recPh == null || grdCt == null)
                return;
            string ma_ct = recPh.Cells["ma_ct"].Value.ToString();
            string stt_rec = recPh.Cells["stt_rec"].Value.ToString();
            if (!CanModify(stt_rec, ma_ct, "F3"))
                return;            

            if (grdCt.Records.Any(x => ((DataRecord)x).Cells["tag"].Value.ToString() == "*"))
            {
                if(!StartUp.IsPhanboCheckChon) ExMessageBox.Show(-1270, StartUp.SysObj, "Phải xóa phân bổ của các hóa đơn trước!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);               
                return;
            }
            else
            { 
                // The sort decides which rows Phan_bo fills first: by ngay_dh, or for
                // LoaiPb.Hoa_don by ngay_ct0 then so_ct0, so earlier documents are paid before
                // later ones.
                string sort = "ngay_dh";
                if (pb == LoaiPb.Hoa_don)
                    sort = "ngay_ct0,so_ct0";
                ((DataView)grdCt.DataSource).Sort = sort;
            }

            // Phan_bo returns false only when nothing is left to spread. In both cases the sort
            // set above is cleared again once this block ends.
            if (Phan_bo(recPh, grdCt))
            {
                if (!StartUp.IsPhanboCheckChon) ExMessageBox.Show(-1275, StartUp.SysObj, "Đã phân bổ xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            ((DataView)grdCt.DataSource).Sort = "";
        }

        public void Delete(DataRecord recPh, BasicGridView grdCt)
        {
            if (recPh == null || grdCt == null)
                return;
            string ma_ct = recPh.Cells["ma_ct"].Value.ToString();
            string stt_rec = recPh.Cells["stt_rec"].Value.ToString();
            string tk = recPh.Cells["tk_i"].Value.ToString();
            string ma_kh = recPh.Cells["ma_kh"].Value.ToString();
            if (!CanModify(stt_rec, ma_ct, "F8"))
                return;
            if (!grdCt.Records.Any(x => ((DataRecord)x).Cells["tag"].Value.ToString() == "*"))
            {
                if (!StartUp.IsPhanboCheckChon) ExMessageBox.Show(-1280, StartUp.SysObj, "Phiếu này chưa được phân bổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (!StartUp.IsPhanboCheckChon)
            {
                if (ExMessageBox.Show(-1285, StartUp.SysObj, "Có chắc chắn xóa không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return;
            }
            
            // The server rows are removed before the grid is reset, so if the server call throws,
            // the grid still shows the distribution.
            DeleteOnServer(stt_rec, ma_ct, tk, ma_kh);
            DeleteView(recPh, grdCt);

            RecordCollectionBase hd = grdCt.Records;
            for (int i = 0; i < hd.Count; i++)
            {
                string stt_rec_pt = recPh.Cells["stt_rec"].Value.ToString();
                string stt_rec_hd = ((DataRecord)hd[i]).Cells["stt_rec"].Value.ToString();
                SqlCommand update_detail = new SqlCommand("EXEC dbo.Apttpb;71 @Stt_rec, @Ma_ct, @Stt_rec_tt");
                update_detail.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec_pt;
                update_detail.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = "";
                update_detail.Parameters.Add("@Stt_rec_tt", SqlDbType.VarChar).Value = stt_rec_hd;
                StartUp.SysObj.ExcuteNonQuery(update_detail);
            }
        }

        /// <summary>
        /// Marks the voucher as wholly undistributed. For each row tagged "*", it restores
        /// tien_con_pt from tien_con_pt0 and clears the tag, amount and the date, time and user
        /// stamps. Untagged rows are left as they are.
        /// </summary>
        private void DeleteView(DataRecord recPh, BasicGridView grdCt)
        {
            DataRowView pt = recPh.DataItem as DataRowView;
            pt["da_pb"] = 0;
            pt["tien_chua_pb"] = pt["t_tien_nt"];

            foreach (DataRowView row in (grdCt.DataSource as DataView))
            {
                if (row["tag"].ToString() == "*")
                {
                    row["tag"] = "";
                    row["tien_con_pt"] = (decimal)row["tien_con_pt0"];
                    row["tien_dt"] = 0;
                    row["date_pb"] = DBNull.Value;
                    row["time_pb"] = DBNull.Value;
                    row["user_id_pb"] = DBNull.Value;
                    row["user_name_pb"] = DBNull.Value;
                }
            }
        }

        private void DeleteOnServer(string stt_rec, string ma_ct, string tk, string ma_kh)
        {
            SqlCommand cmd = new SqlCommand(StartUp.Procedure[5]);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = ma_ct;
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = tk;
            cmd.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = ma_kh;
            StartUp.SysObj.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Computes what is still to spread: t_tien_nt minus the tien_dt already stored in cttt30
        /// for this voucher, account and customer on rows with a non-blank stt_rec_tt. For example,
        /// 1000 with 300 stored gives 700, which is also written into the tien_chua_pb cell. With
        /// no matching rows the full t_tien_nt is returned.
        /// </summary>
        private decimal GetTienPb(DataRecord rec)
        {
            string cmd = "SELECT stt_rec, SUM(tien_dt) as tien_dt FROM cttt30 WHERE stt_rec_tt IS NOT NULL AND RTRIM(stt_rec_tt) != '' AND stt_rec = @Stt_rec AND tk = @Tk AND ma_kh = @Ma_kh GROUP BY stt_rec";
            System.Diagnostics.Debug.WriteLine(cmd);
            SqlCommand sqlCmd = new SqlCommand(cmd);
            sqlCmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = rec.Cells["stt_rec"].Value.ToString();
            sqlCmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = rec.Cells["tk_i"].Value.ToString();
            sqlCmd.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = rec.Cells["ma_kh"].Value.ToString();
            DataSet ds = StartUp.SysObj.ExcuteReader(sqlCmd);
            decimal tien = ToDec(rec.Cells["t_tien_nt"].Value);
            decimal tien_dt = 0;
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                tien_dt = ToDec(ds.Tables[0].Rows[0]["tien_dt"]);
            rec.Cells["tien_chua_pb"].Value = tien - tien_dt;
            return tien - tien_dt;
        }

        /// <summary>
        /// Greedy fill in the grid's current order. Each row takes the smaller of its open
        /// tien_con_pt and what is left, rows with nothing open are skipped, and the loop stops
        /// once nothing is left. With 700 left and rows open 500, 0 and 400, the first row gets
        /// 500, the second is skipped and the third gets 200, keeping 200 open.
        /// </summary>
        private bool Phan_bo(DataRecord recPh, BasicGridView grdCt)
        {
            DataF3 data = new DataF3();
            data.Tien = GetTienPb(recPh);
            if (data.Tien <= 0)
            {
                if (!StartUp.IsPhanboCheckChon) ExMessageBox.Show(-1290, StartUp.SysObj, "Phiếu đã phân bổ hết, không thể phân bổ tiếp!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            DataRowView pt = recPh.DataItem as DataRowView;
            decimal ty_gia = ToDec(pt["ty_gia"]);
            decimal tien_dt;

            string sCmd = "";

            data.Stt_rec = pt["stt_rec"].ToString();
            data.Ma_ct = pt["ma_ct"].ToString();
            data.Tk_i = pt["tk_i"].ToString();
            data.Tk_tt = pt["tk_tt"].ToString();
            string desc = pt["dien_giaii"].ToString().Replace("'", "''");

            tien_dt = 0;
            DataView dv = grdCt.DataSource as DataView;
            foreach (DataRowView rowCt in dv)
            {
                data.Tien_dt = data.Tien_con_pt = ToDec(rowCt["tien_con_pt"]);

                if (data.Tien < data.Tien_dt)
                    data.Tien_dt = data.Tien;

                if (data.Tien_dt <= 0)
                    continue;

                data.Stt_rec_tt = rowCt["stt_rec"].ToString();
                rowCt["tag"] = "*";
                rowCt["tien_con_pt"] = data.Tien_con_pt - data.Tien_dt;
                rowCt["tien_dt"] = data.Tien_dt;
                rowCt["date_pb"] = DateTime.Today.Date;
                rowCt["time_pb"] = DateTime.Now.ToString("HH:mm:ss");

                rowCt["user_id_pb"] = StartUp.SysObj.UserInfo.Rows[0]["user_id"];
                rowCt["user_name_pb"] = StartUp.SysObj.UserInfo.Rows[0]["user_name"];

                // Each filled row adds one ApttpbF3 call to the batch. desc was quote-escaped
                // above, which is why GetUpdateCommand does not pass it through SqlText again.
                sCmd += GetUpdateCommand(data.Stt_rec, data.Stt_rec_tt, data.Tk_i, data.Tk_tt, desc, data.Ma_ct, (decimal)rowCt["tien_dt"]);

                data.Tien -= data.Tien_dt;
                tien_dt += data.Tien_dt;
                if (data.Tien <= 0)
                    break;
            }

            // da_pb also counts amounts stored before this run, because data.Tien started from
            // GetTienPb's remainder. For example, t_tien_nt 1000, 300 stored earlier and 200 left
            // after the loop give da_pb 800 and tien_chua_pb 200.
            pt["da_pb"] = ToDec(pt["t_tien_nt"]) - data.Tien;
            pt["tien_chua_pb"] = ToDec(pt["t_tien_nt"]) - ToDec(pt["da_pb"]);
            // AcceptChanges on both tables marks the edited rows as unchanged, so they no longer
            // count as pending edits.
            pt.DataView.Table.AcceptChanges();
            dv.Table.AcceptChanges();

            // Apttpb;70 and Apttpb;71 go after the per-row calls, the latter with the stt_rec of
            // the last row filled, and the whole text is sent in one ExcuteNonQuery call.
            sCmd += string.Format("\nEXEC dbo.Apttpb;70 '{0}', '{1}'", SqlText(data.Stt_rec), SqlText(data.Ma_ct));
            sCmd += string.Format("\nEXEC dbo.Apttpb;71 '{0}', '{1}', '{2}'", SqlText(data.Stt_rec), SqlText(data.Ma_ct), SqlText(data.Stt_rec_tt));
            System.Diagnostics.Debug.WriteLine(sCmd);
            StartUp.SysObj.ExcuteNonQuery(new SqlCommand(sCmd));
            return true;
        }

        /// <summary>
        /// Formats one ApttpbF3 call with quoted literals, the amount as a dot-decimal number, a
        /// fixed 1 and the user id. The user_id column must hold a boxed int for the cast to
        /// succeed.
        /// </summary>
        private string GetUpdateCommand(string stt_rec, string stt_rec_tt, string tk, string tk_tt, string dien_giai, string ma_ct, decimal tien_dt)
        {
            int user_id = (int)StartUp.SysObj.UserInfo.Rows[0]["user_id"];
            string cmd = "\nEXEC ApttpbF3 '{0}', '{1}', '{2}', N'{3}', '{4}', '{5}', {6}, 1, {7};";
            cmd = string.Format(cmd, SqlText(stt_rec), SqlText(stt_rec_tt), SqlText(tk), SqlText(tk_tt), dien_giai, SqlText(ma_ct), ToS(tien_dt), user_id);
            return cmd;
        }

        /// <summary>
        /// Fits a value into a single-quoted SQL literal: null becomes empty and each quote is
        /// doubled, so a'b becomes a''b.
        /// </summary>
        private static string SqlText(string value)
        {
            if (value == null)
                return "";
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Null and DBNull read as 0. Any other value must be a boxed decimal, because unboxing
        /// another numeric type throws InvalidCastException.
        /// </summary>
        public static decimal ToDec(object value)
        {
            if (value == null || value is DBNull)
                return 0;
            return (decimal)value;
        }

        /// <summary>
        /// Uses the en-US culture so the decimal separator is a dot whatever the user's culture;
        /// for example, 1234.5 stays 1234.5 rather than 1234,5. Null and DBNull give an empty
        /// string.
        /// </summary>
        public static string ToS(object value)
        {
            if (value == null || value is DBNull)
                return "";
            string m = ((decimal)value).ToString(new CultureInfo("en-US"));
            return m.Replace(',', '.');
        }
    }
}
