/*
 * Recomputes exchange rates on a voucher header and its detail rows when the voucher currency
 * differs from the base currency. Catinhtg.Tinh is the entry point and does nothing when Sua_tggs
 * is 1. Tggs.Tinh stores the rows and header, then Exec adjusts the header rate before the rows.
 * GetTggs calls the stored procedure once per account and picks the looked-up rate, the passed-in
 * rate or the header rate. Each row's local amount is then re-derived from its new rate.
 */
using System.Linq;
using Infragistics.Windows.DataPresenter;
using ArapLib;
using LorlaNor;
using System.Data;
using System.Data.SqlClient;
using System;

namespace CatgLib
{
	public static class Catinhtg
	{
		public static void Tinh(RecordCollectionBase ctRows, IPhValue phInfo)
		{
			if (phInfo.Sua_tggs == 1) return;
			new Tggs().Tinh(ctRows, phInfo);
		}
	}

	class Tggs
	{
		#region HangBC
		string[] gsList = { "1", "2", "4", "5", "6", "7", "8", "9" };
		#endregion

		RecordCollectionBase _ctRows;
		SqlCommand CmdTggs { get; set; }
		private IPhValue Ph { get; set; }

		internal void Tinh(RecordCollectionBase ctRows, IPhValue phInfo)
		{
			if (ctRows == null || phInfo == null) return;
			Ct = ctRows;
			Ph = phInfo;
			if (Ph.Ma_nt == phInfo.M_Ma_nt0) return;
			Exec();
		}

		private RecordCollectionBase Ct { get { return _ctRows; } set { _ctRows = value; } }

		private void Exec()
		{
			if (Ph.Ma_nt == Ph.M_Ma_nt0) return;
			TinhPh();
			TinhCt();
		}

		private void TinhPh()
		{
			if (Ph.Ma_ct == "PT1" || Ph.Ma_ct == "BC1") return;
			decimal ty_gia = GetTggs(Ph.Tk, Ph.Ty_gia, "CO");
			if (Ph.Ty_gia == ty_gia) return;
			// Ty_giaf holds the rate itself when mLoai_tg is 1, otherwise its reciprocal rounded
			// with M_ROUND_TY_GIA. A zero rate yields 0, which avoids dividing by zero.
			Ph.Ty_giaf = Ph.mLoai_tg == 1 ? ty_gia : ty_gia == 0 ? 0 : SysFunc.Round(1 / ty_gia, Ph.M_ROUND_TY_GIA);
			Ph.Ty_gia = ty_gia;
			Ph.UpdateChanged();
		}

		private void TinhCt()
		{
			if (Ph.Ma_gd == "1") return;
			// Rows are recalculated only for Ma_gd "2".
			if (Ph.Ma_gd != "2") return;
			decimal ma_ct_ty_gia_ht_new;
			decimal ty_giahtf;
			string tk;
			int loai_cl = -1;

			FieldCollection fields = Ct.FieldLayout.Fields;
			foreach (DataRecord a in Ct)
			{
				tk = a.Cells["tk_i"].Value.ToString().Trim();
				// An empty account ends the whole loop, so the rows after it keep their old rates.
				if (tk == "") return;
				decimal ty_gia_ht2 = FNum.ToDec((a.Cells.Record.DataItem as DataRowView)["ty_gia_ht2"]);
				// PT1 and BC1 vouchers look up credit-side settings and all others debit-side
				// ones. TinhPh skips the header for these same two codes.
				if (Ph.Ma_ct == "PT1" || Ph.Ma_ct == "BC1")
				{
					ma_ct_ty_gia_ht_new = GetTggs(tk, ty_gia_ht2, "CO");
					loai_cl = GetLoaicl_no_co(tk, "CO");
				}
				else
				{
					ma_ct_ty_gia_ht_new = GetTggs(tk, ty_gia_ht2, "NO");
					loai_cl = GetLoaicl_no_co(tk, "NO");
				}
				// Accounts with code 2 are left untouched. An account missing from dmtk gives -1
				// and is still processed.
				if (loai_cl == 2) continue;

				DataRowView item = a.DataItem as DataRowView;
				ty_giahtf = Ph.mLoai_tg == 1 ? ma_ct_ty_gia_ht_new : ma_ct_ty_gia_ht_new == 0 ? 0 : SysFunc.Round(1 / ma_ct_ty_gia_ht_new, Ph.M_ROUND_TY_GIA);
				// The value is written through the grid cell when the layout has the field,
				// otherwise straight into the underlying row.
				if (a.FieldLayout.Fields.Any(x => x.Name == "ty_giahtf2")) a.Cells["ty_giahtf2"].Value = ty_giahtf; else item["ty_giahtf2"] = ty_giahtf;
				if (a.FieldLayout.Fields.Any(x => x.Name == "ty_gia_ht2")) a.Cells["ty_gia_ht2"].Value = ma_ct_ty_gia_ht_new; else item["ty_gia_ht2"] = ma_ct_ty_gia_ht_new;
				#region Correct
				if (Ph.Sua_tien != 1)
				{
					decimal tien_nt = FNum.ToDec(a.Cells["tien_nt"].Value);
					// For example, tien_nt 100 at rate 23000 gives tien 2300000, rounded with
					// M_Round.
					a.Cells["tien"].Value = SysFunc.Round(tien_nt * ma_ct_ty_gia_ht_new, Ph.M_Round);
				}
				#endregion

			}

		}

		private decimal GetTggs(string tk, decimal ty_gia, string loai_cl)
		{
			DataSet ds = Ph.SysObj.ExcuteReader(GetCommandTggs(tk));
			// When the procedure returns no rows, the caller's rate is kept.
			if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return ty_gia;
			// The last table carries the account's currency and loss/gain codes. With a single
			// table, the first table's rate is used directly.
			if (ds != null && ds.Tables.Count > 1 && ds.Tables[ds.Tables.Count - 1].Rows.Count > 0)
			{
				int loai_cl_no = ToInt(ds.Tables[ds.Tables.Count - 1].Rows[0]["loai_cl_no"]);
				int loai_cl_co = ToInt(ds.Tables[ds.Tables.Count - 1].Rows[0]["loai_cl_co"]);
				if (ds.Tables[ds.Tables.Count - 1].Rows[0]["ma_nt"].ToString() == Ph.M_Ma_nt0) return ty_gia;
				int check_Loaicl_no_co = loai_cl == "NO" ? loai_cl_no : loai_cl_co;
				// Codes 0 and 2, and any unlisted code, keep the passed rate. Code 5 takes the
				// header rate, and codes 1 and 4 fall through to the looked-up rate.
				switch (check_Loaicl_no_co)
				{
					case 0:
					case 2: return ty_gia;
					case 5: return Ph.Ty_gia;
					case 1:
					case 4: break;
				}
				if (check_Loaicl_no_co != 1 && check_Loaicl_no_co != 4) return ty_gia;
			}

			return FNum.ToDec(ds.Tables[0].Rows[0]["ty_gia"]);
		}

		private SqlCommand GetCommandTggs(string tk)
		{
			// The command is built once per instance. Later calls change only @Tk, and the other
			// parameters keep their first values.
			if (CmdTggs != null)
			{
				CmdTggs.Parameters["@Tk"].Value = tk;
				return CmdTggs;
			}

			CmdTggs = new SqlCommand("Catinhtg");
			CmdTggs.CommandType = CommandType.StoredProcedure;

			CmdTggs.Parameters.Add("@Ngay_ct", SqlDbType.SmallDateTime).Value = Ph.Ngay_ct;
			CmdTggs.Parameters.Add("@Tk", SqlDbType.VarChar).Value = tk;

			CmdTggs.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = Ph.Ma_kh;
			CmdTggs.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ph.Ma_dvcs;
			CmdTggs.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = Ph.Stt_rec;
			CmdTggs.Parameters.Add("@Get_cl", SqlDbType.Int).Value = 1;
			return CmdTggs;
		}

		public static int ToInt(object value)
		{
			// Null, DBNull and unparsable values all give 0.
			if (value == null || value is DBNull) return 0;
			int temp = 0;
			int.TryParse(value.ToString(), out temp);
			return temp;
		}

		public int GetLoaicl_no_co(string tk, string sloai_cl)
		{
			int loai_dorsarel_no = -1;
			SqlCommand cmd = new SqlCommand();
			cmd.CommandType = CommandType.Text;
			// The account is trimmed and matched with LIKE. When no row matches, the method
			// returns -1.
			if (sloai_cl.Equals("NO"))
				cmd.CommandText = "Select loai_cl_no From dmtk Where tk like @tk";
			else
				cmd.CommandText = "Select loai_cl_co From dmtk Where tk like @tk";
			cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk.Trim();
			object obj = Ph.SysObj.ExcuteScalar(cmd);
			if (obj == null) return loai_dorsarel_no;
			loai_dorsarel_no = Convert.ToInt32(obj.ToString());
			return loai_dorsarel_no;
		}

	}
}
