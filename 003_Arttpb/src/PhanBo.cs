/*
 * Runs payment allocation between one selected voucher record (recPh) and a grid of invoice rows.
 * F3 edits a single invoice's share through the ArttpbF3 dialog, and F8 removes one share. Auto
 * walks the sorted invoice view, filling each invoice from the voucher's unallocated amount, and
 * sends all updates as one batched command. Delete clears a voucher's allocation on the server and
 * resets the grid rows. Every action first asks the server through CanModify whether the voucher
 * may be changed. Rows tagged "*" carry an allocation, and StartUp.IsPhanboCheckChon silences the
 * messages of Auto, Delete and Phan_bo.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using System.Windows;

namespace Arttpb
{
	class PhanBo
	{
		#region F3

        /// <summary>
        /// Builds a DataF3 from the two records and stops when the voucher is locked or its Tien is
        /// zero or less. After an OK in the dialog it writes the edited amounts back through
        /// DataF3.Update.
        /// </summary>
        public void F3(DataRecord recPh, DataRecord recCt)
		{
			if (recPh == null || recCt == null) return;

			DataF3 d = new DataF3(recPh, recCt);

            if (!CanModify(d.Stt_rec, d.Ma_ct, "F3")) return;

			if (d.Tien <= 0m)
			{
				ExMessageBox.Show(-2630, StartupBase.SysObj, "Phiếu đã phân bổ hết, không thể phân bổ tiếp!", "",
								  MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}

			ArttpbF3 f3 = new ArttpbF3();
			f3.Title = GetTitle(recCt.Cells["ngay_ct"].Value, recCt.Cells["so_ct"].Value.ToString().Trim());
			f3.Data = d;
			// A cancelled dialog returns false and leaves both records untouched. Only a true
			// result, set by ArttpbF3 after its check passes, reaches the update.
			if (f3.ShowDialog() == false)
				return;

			d = f3.Data;
			d.Update(recPh, recCt);
		}

		#endregion

		#region F8
		/// <summary>
		/// Uses the same server lock check as F3, then asks for confirmation with No as the default
		/// before removing one invoice's allocation through DataF8.Delete.
		/// </summary>
		public void F8(DataRecord recPh, DataRecord recCt)
		{
			if (recPh == null || recCt == null) return;

			string ma_ct = recPh.Cells["ma_ct"].Value.ToString();
			string stt_rec = recPh.Cells["stt_rec"].Value.ToString();
			if (!CanModify(stt_rec, ma_ct, "F8")) return;

			if (ExMessageBox.Show(-2635, StartupBase.SysObj, "Xóa phân bổ cho hóa đơn hiện thời?",
				"", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;

			DataF8.Delete(recPh, recCt);
		}
		#endregion

		/// <summary>
		/// The date part is blank when ngay_ct is DBNull. The wording follows StartupBase.M_LAN,
		/// and the result passes through SysFunc.Cat_Dau.
		/// </summary>
		private string GetTitle(object ngay_ct, string so_hd)
		{
			string t = "";
			if (ngay_ct is DBNull == false)
				t = ((DateTime)ngay_ct).ToString("dd-MM-yyyy");

			string title = string.Empty;
			if (StartupBase.M_LAN.Equals("V"))
			{
				title = "Nhap tien thanh toan dot nay cho hoa don so " + so_hd + ", ngày " + t;
			}
			else
			{
				title = "Input payments amount for invoice no. " + so_hd + ", date " + t;
			}
			return LorlaNor.SysFunc.Cat_Dau(title);
		}

		/// <summary>
		/// Runs the second listed procedure with the voucher's stt_rec and ma_ct. The change is
		/// blocked only when the first cell of the first row is something other than "1". A null
		/// result, no table or no rows all count as allowed. The message depends on action, and any
		/// other action text blocks without a message.
		/// </summary>
		public static bool CanModify(string stt_rec, string ma_ct, string action)
		{
			SqlCommand sqlCom = new SqlCommand(StartUp.Procedure[1]);
			sqlCom.CommandType = CommandType.StoredProcedure;
			sqlCom.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
			sqlCom.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = ma_ct;

			DataSet filteredResult = StartupBase.SysObj.ExcuteReader(sqlCom); 
			if (filteredResult != null && filteredResult.Tables.Count > 0 && filteredResult.Tables[0].Rows.Count > 0 && filteredResult.Tables[0].Rows[0][0].ToString() != "1")
			{
                switch (action)
                {
                    case "F3":
                        ExMessageBox.Show(-2640, StartupBase.SysObj, "Không sửa được phiếu này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        break;
                    case "F8":
                        ExMessageBox.Show(-2645, StartupBase.SysObj, "Không xoá được phân bổ của phiếu này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        break;
                }

                return false;
			}
			return true;
		}

        /// <summary>
        /// Refuses when any invoice row is already tagged, so allocation starts only from an
        /// unallocated grid. It sorts the view ascending, by ngay_dh or, for LoaiPb.Hoa_don, by
        /// ngay_ct then so_ct, so Phan_bo fills older rows first. The sort is cleared afterwards
        /// whether or not Phan_bo succeeded.
        /// </summary>
        public void Auto(DataRecord recPh, BasicGridView grdCt, LoaiPb pb)
		{
			if (recPh == null || grdCt == null) return;

			string ma_ct = recPh.Cells["ma_ct"].Value.ToString();
			string stt_rec = recPh.Cells["stt_rec"].Value.ToString();
			if (!CanModify(stt_rec, ma_ct, "F3")) return;

			if (grdCt.Records.Any(x => (x as DataRecord).Cells["tag"].Value.ToString() == "*"))
			{
                if (!StartUp.IsPhanboCheckChon)
                    ExMessageBox.Show(-2650, StartupBase.SysObj, "Phải xóa phân bổ của các hóa đơn trước!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
			}

            string sort = "ngay_dh";
            if (pb == LoaiPb.Hoa_don) sort = "ngay_ct,so_ct";
            ((DataView)grdCt.DataSource).Sort = sort;
			if (Phan_bo(recPh, grdCt))
			{
                if (!StartUp.IsPhanboCheckChon)
				ExMessageBox.Show(-2655, StartupBase.SysObj, "Đã phân bổ xong!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
			((DataView)grdCt.DataSource).Sort = "";
		}

        /// <summary>
        /// Needs at least one tagged row and, unless messages are silenced, a Yes answer. It then
        /// clears the allocation on the server and resets the voucher row and tagged rows locally.
        /// Finally it runs Arttpb;71 for every grid record with the voucher's stt_rec, an empty
        /// ma_ct and that record's stt_rec.
        /// </summary>
        public void Delete(DataRecord recPh, BasicGridView grdCt)
		{
			if (recPh == null || grdCt == null) return;

			string ma_ct = recPh.Cells["ma_ct"].Value.ToString();
			string stt_rec = recPh.Cells["stt_rec"].Value.ToString();
			string tk = recPh.Cells["tk_i"].Value.ToString();
			string ma_kh = recPh.Cells["ma_kh"].Value.ToString();
            if (!CanModify(stt_rec, ma_ct, "F8")) return;

			if (!grdCt.Records.Any(x => (x as DataRecord).Cells["tag"].Value.ToString() == "*"))
			{
                if (!StartUp.IsPhanboCheckChon)
				ExMessageBox.Show(-2660, StartupBase.SysObj, "Phiếu này chưa được phân bổ!", "",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}

            if (!StartUp.IsPhanboCheckChon)
            {
                if (ExMessageBox.Show(-2665, StartupBase.SysObj, "Có chắc chắn xóa không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return;
            }
          
			// If the server call throws, DeleteView is not reached and the grid keeps its tagged
			// rows.
			DeleteOnServer(stt_rec, ma_ct, tk, ma_kh);
			DeleteView(recPh, grdCt);

            //Xoá phân bổ
            for (int i = 0; i < grdCt.Records.Count; i++)
            {
                string v1 = recPh.Cells["stt_rec"].Value.ToString();
                string v2 = (grdCt.Records[i] as DataRecord).Cells["stt_rec"].Value.ToString();

                SqlCommand cmd = new SqlCommand("EXEC dbo.Arttpb;71 @Stt_rec, @Ma_ct, @Stt_rec_tt");
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = v1;
                cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = "";
                cmd.Parameters.Add("@Stt_rec_tt", SqlDbType.VarChar).Value = v2;
                StartupBase.SysObj.ExcuteNonQuery(cmd);
            } //Xoá phân bổ
		}

		/// <summary>
		/// Puts the voucher row back to fully unallocated, with da_pb 0 and tien_chua_pb equal to
		/// t_tien_nt. For each tagged invoice row it restores tien_con_pt from tien_con_pt0, zeroes
		/// tien_dt and clears the allocation date, time and user fields. Untagged rows are left as
		/// they are.
		/// </summary>
		private void DeleteView(DataRecord recPh, BasicGridView grdCt)
		{
			var recCt = recPh.DataItem as DataRowView;
			recCt["da_pb"] = 0;

            recCt["tien_chua_pb"] = recCt["t_tien_nt"];//Để tính toán chính xác trên từng phiếu

			foreach (DataRowView row in (DataView)grdCt.DataSource)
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

		private void DeleteOnServer(string stt_rec, string ma_ct, string tk, string ma_kh)
		{
			SqlCommand cmd = new SqlCommand(StartUp.Procedure[5]);
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
			cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = ma_ct;
			cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = tk;
			cmd.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = ma_kh;
            StartupBase.SysObj.ExcuteNonQuery(cmd);
		}

		/// <summary>
		/// Returns t_tien_nt minus the summed tien_dt of cttt20 rows with the same stt_rec, tk and
		/// ma_kh and a non-blank stt_rec_tt. For example, 1,000 with 600 already allocated gives
		/// 400. That value is also written to the record's tien_chua_pb cell, and no matching rows
		/// counts as nothing allocated.
		/// </summary>
		private decimal GetTienPb(DataRecord rec)
		{
            string query = "SELECT stt_rec, SUM(tien_dt) as tien_dt FROM cttt20 WHERE stt_rec_tt IS NOT NULL AND RTRIM(stt_rec_tt) != '' AND stt_rec = @Stt_rec AND tk = @Tk AND ma_kh = @Ma_kh GROUP BY stt_rec";
            System.Diagnostics.Debug.WriteLine(query);

            SqlCommand cmd = new SqlCommand(query);
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = rec.Cells["stt_rec"].Value.ToString();
            cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = rec.Cells["tk_i"].Value.ToString();
            cmd.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = rec.Cells["ma_kh"].Value.ToString();
            DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);

            decimal a = ToDec(rec.Cells["t_tien_nt"].Value);

            decimal da_pb = 0;
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                da_pb = ToDec(ds.Tables[0].Rows[0]["tien_dt"]);

            rec.Cells["tien_chua_pb"].Value = a - da_pb;
			return (a - da_pb);
		}

        /// <summary>
        /// Greedy allocation in view order: each row receives the smaller of the voucher's
        /// remaining amount and the row's tien_con_pt. Rows owing nothing are skipped, and the loop
        /// stops once the voucher amount reaches zero. Example: 700 against rows owing 300, 0 and
        /// 500 pays 300, skips the second, pays 400 and leaves the third owing 100.
        /// </summary>
        private bool Phan_bo(DataRecord recPh, BasicGridView grdCt)
		{
			DataF3 d = new DataF3();

            d.Tien = GetTienPb(recPh);

			if (d.Tien <= 0m)
			{
                if (!StartUp.IsPhanboCheckChon)
				ExMessageBox.Show(-2670, StartupBase.SysObj, "Phiếu đã phân bổ hết, không thể phân bổ tiếp!", "",
								  MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return false;
			}

            // One command carries the parameters of every batched statement, so each name must be
            // unique; GetUpdateCommand numbers them.
            SqlCommand cmd = new SqlCommand();
            string commands = "";
			d.Stt_rec = recPh.Cells["stt_rec"].Value.ToString();
			d.Ma_ct = recPh.Cells["ma_ct"].Value.ToString();
            d.Tk_i = recPh.Cells["tk_i"].Value.ToString();
            d.Tk_tt = recPh.Cells["tk_tt"].Value.ToString();

            string dien_giai = recPh.Cells["dien_giaii"].Value.ToString();

		    decimal da_pb = 0;

            var rowParent = recPh.DataItem as DataRowView;

			DataView view = (DataView)grdCt.DataSource;
			foreach (DataRowView row in view)
			{
                // Tien_con_pt keeps the row's amount before this payment, so tien_con_pt drops by
                // exactly the part paid.
                d.Tien_dt = d.Tien_con_pt = ToDec(row["tien_con_pt"]);
                if (d.Tien < d.Tien_dt) d.Tien_dt = d.Tien;
                if (d.Tien_dt <= 0m)
                    continue;

                d.Stt_rec_tt = row["stt_rec"].ToString();
                row["tag"] = "*";
                row["tien_con_pt"] = d.Tien_con_pt - d.Tien_dt;
                row["tien_dt"] = d.Tien_dt;
                row["date_pb"] = DateTime.Today.Date;
                row["time_pb"] = DateTime.Now.ToString("HH:mm:ss");
                row["user_id_pb"] = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
                row["user_name_pb"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];

                commands += GetUpdateCommand(cmd, d.Stt_rec, d.Stt_rec_tt, d.Tk_i, d.Tk_tt, dien_giai, d.Ma_ct, (decimal)row["tien_dt"]);
                 
                d.Tien = d.Tien - d.Tien_dt;
				da_pb += d.Tien_dt;
                if (d.Tien <= 0m)
                {
                    break;
                }
			}


            // Counting from t_tien_nt includes allocations stored earlier in cttt20 as well as
            // this run's, since d.Tien started from GetTienPb.
            rowParent["da_pb"] = ToDec(rowParent["t_tien_nt"]) - d.Tien;
            rowParent["tien_chua_pb"] = d.Tien;

            cmd.Parameters.Add("@Stt_rec_pb", SqlDbType.VarChar).Value = d.Stt_rec;
            cmd.Parameters.Add("@Ma_ct_pb", SqlDbType.VarChar).Value = d.Ma_ct;
            // Stt_rec_tt holds the last invoice that received a payment; the fallback covers it
            // being null.
            cmd.Parameters.Add("@Stt_rec_tt_pb", SqlDbType.VarChar).Value = d.Stt_rec_tt ?? "";
            commands += "\nEXEC dbo.Arttpb;70 @Stt_rec_pb, @Ma_ct_pb";
            commands += "\nEXEC dbo.Arttpb;71 @Stt_rec_pb, @Ma_ct_pb, @Stt_rec_tt_pb";

            // When no row was paid the command still runs, holding only the Arttpb;70 and ;71
            // calls.
            cmd.CommandText = commands;
            StartupBase.SysObj.ExcuteNonQuery(cmd);

            return true;
		}

        private string GetUpdateCommand(SqlCommand cmd, string stt_rec, string stt_rec_tt, string tk, string tk_tt, 
			string dien_giai, string ma_ct, decimal tien_dt)
		{
			int user_id = (int)StartupBase.SysObj.UserInfo.Rows[0]["user_id"];

            if (!cmd.Parameters.Contains("@Stt_rec"))
            {
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
                cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@Tk_tt", SqlDbType.NVarChar).Value = tk_tt;
                cmd.Parameters.Add("@Dien_giai", SqlDbType.NVarChar).Value = dien_giai;
                cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = ma_ct;
                cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = user_id;
            }

            string n = cmd.Parameters.Count.ToString(CultureInfo.InvariantCulture);
            cmd.Parameters.Add("@Stt_rec_tt" + n, SqlDbType.VarChar).Value = stt_rec_tt;
            cmd.Parameters.AddWithValue("@Tien_dt" + n, tien_dt);

            string query = "\nEXEC ArttpbF3 @Stt_rec, @Stt_rec_tt" + n + ", @Tk, @Tk_tt, @Dien_giai, @Ma_ct, @Tien_dt" + n + ", 1, @User_id;";
			return query;
		}

		/// <summary>
		/// Null and DBNull give 0. Any other value must already be a boxed decimal, or the cast
		/// throws.
		/// </summary>
		public static decimal ToDec(object value)
		{
			if (value == null || value is DBNull) return 0m;
			return (decimal)value;
		}

		/// <summary>
		/// Null and DBNull give an empty string. Other values must be decimals and are printed with
		/// en-US culture, so the decimal mark is a dot.
		/// </summary>
		public static string ToS(object value)
		{
			if (value == null || value is DBNull) return "";
			string s = ((decimal)value).ToString(new CultureInfo("en-US"));
			return s.Replace(',', '.');
		}
    }
}
