/*
 * Imports supplier invoices into a voucher DataSet and reconciles their amounts. Each source is
 * either an XML file on disk or, when no such file exists, an invoice id passed to a stored
 * procedure. Each source is loaded into its own schema clone, tagged with the invoice hash and
 * merged into one working clone. Calculate_PNF then converts currency, turns discount-type lines
 * into header discounts and aligns line totals with header totals per hash_inv. The header is
 * collapsed to one row of summed totals and shown in FrmInvPNF; after confirmation the lines are
 * adjusted and the files uploaded. Any failed check, empty result or cancelled dialog returns
 * null.
 */
using DalnoLio;
using LorlaNor;
using Smdmdoc;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using static DalnoLio.Sys.Data;
namespace SeldaVia
{
	public class ImexPNF
	{
		//-----------------------------------------------------------------------------------------------------------
		public static DataSet Import(string stt_rec, string ma_ct, DataSet ds, string[] filenames)
		{
			// The header is table 0 and the lines are table 1, so fewer than two tables cannot be
			// imported.
			if (ds == null || ds.Tables.Count < 2) return null;
			if (filenames == null || filenames.Length == 0) return null;

			// HTML files are dropped here by their lower-cased extension, but the upload near the
			// end still receives the full original list.
			string[] filenames1 = (from x in filenames
								   where Path.GetExtension(x.ToLower()) != ".html"
								   select x).ToArray();

			if (filenames1.Length == 0) return null;

			// Columns are added to the caller's DataSet before cloning, so the clone, and every
			// per-file clone made from it, has the same schema.
			AddColumn(ds);
			// Clone copies the schema without rows; clearing the primary keys lets rows from
			// several invoices be merged side by side instead of being matched by key.
			ds = ds.Clone();
			ds.Tables[0].PrimaryKey = null;
			ds.Tables[1].PrimaryKey = null;
			if (ds.Tables.Count > 2)
				ds.Tables[2].PrimaryKey = null;


			Detector de = new Detector(ds);

			string[] invhs = (from x in filenames1 select Ult.GetInvHash(x)).ToArray();
			// Every source is hashed up front, and the Detector checks the whole set of hashes
			// before any source is read.
			if (!de.CheckHash(invhs)) return null;

			foreach (string f in filenames1)
			{
				// Each source fills its own empty clone, so Rows[0] of its header table is that
				// invoice's header when the hash and invoice fields are stamped below.
				DataSet ds1 = ds.Clone();


				// A string that is not an existing file path is treated as an invoice id for
				// Hddv_GetImexData.
				if (File.Exists(f))
				{
					DataSet ds2 = Ult.ReadXml(f);
					if (ds2 == null) return null;

					Mapping map = new Mapping(stt_rec, ma_ct, ds2, ds1);
					map.Map();
					// If mapping yields no header row, the import stops after showing the message.
					if (ds1.Tables[0].Rows.Count == 0)
					{
						Ult.Msg.Show(21, "Dữ liệu mẫu không hợp lệ!");
						return null;
					}
				}
				else
				{
					SqlCommand com = new SqlCommand(@"EXEC [Hddv_GetImexData] @Id_hd, @Ma_ct");
					com.Parameters.Add("@Id_hd", SqlDbType.VarChar).Value = f;
					// The voucher code sent here comes from Imex.Ma_ct, not from the ma_ct
					// parameter.
					com.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Imex.Ma_ct;
					DataSet dt = Sql.ExcuteReader(com);
					if (dt == null || dt.Tables.Count < 2 || dt.Tables[0].Rows.Count == 0)
						return null;

					// The procedure's result lacks these key columns; they are added so the rows
					// can be keyed to the current voucher before the merge.
					dt.Tables[0].Columns.Add("stt_rec");
					dt.Tables[0].Columns.Add("ma_ct");

					dt.Tables[1].Columns.Add("stt_rec");
					dt.Tables[1].Columns.Add("stt_rec0");
					dt.Tables[1].Columns.Add("ma_ct");

					foreach (DataRow r1 in dt.Tables[0].Rows)
					{
						r1["stt_rec"] = stt_rec;
						r1["ma_ct"] = Imex.Ma_ct;
					}
					int i = 1;
					foreach (DataRow r1 in dt.Tables[1].Rows)
					{
						r1["stt_rec"] = stt_rec;
						r1["stt_rec0"] = stt_rec;
						string stt_rec0 = String.Format(Sys.Var.M_FORMAT_STT_REC0, i++);
						r1["ma_ct"] = Imex.Ma_ct;
					}

					ds1.Tables[0].Merge(dt.Tables[0]);
					ds1.Tables[1].Merge(dt.Tables[1]);

				}

				string invh = Ult.GetInvHash(f);

				// The header's hash and source-invoice fields (ngay_ct0, so_seri0, so_ct0) are
				// copied onto every line, so lines can later be grouped and matched to their
				// header by hash_inv.
				DataRow r0 = ds1.Tables[0].Rows[0];
				r0["hash_inv"] = invh;

				foreach (DataRow r1 in ds1.Tables[1].Rows)
				{
					r1["hash_inv"] = invh;

					r1["ngay_ct0"] = r0["ngay_ct0"];
					r1["so_seri0"] = r0["so_seri0"];
					r1["so_ct0"] = r0["so_ct0"];
				}

				foreach (DataTable tb in ds1.Tables)
				{
					DataTable t2 = ds.Tables[tb.TableName];
					// Tables are merged by name, and columns the target lacks are ignored instead
					// of added.
					t2.Merge(tb, true, MissingSchemaAction.Ignore);
				}
			}
			DataTable d = ds.Tables[0];

			if (d.Rows.Count == 0) return null;

			// All header rows must carry one supplier tax code; invoices from two suppliers are
			// rejected with a message.
			string[] mst_inv = (from x in d.Rows.Cast<DataRow>() select x["mst_inv"].ToString()).Distinct().ToArray();
			if (mst_inv.Count() > 1)
			{
				Ult.Msg.Show(33, "Không thể import hóa đơn của 2 nhà cung cấp khác nhau!");
				return null;
			}
			if (!de.CheckInvoice()) return null;

			Calculate_PNF(ds);


			// Header totals are summed per stt_rec, and only the first group is written back
			// below.
			var gr = (from x in d.Rows.Cast<DataRow>()
					  group x by x["stt_rec"] into g
					  select new { t_tien_nt2 = g.Sum(s => ToDec(s["t_tien_nt2"])),
						  t_tien2 = g.Sum(s => ToDec(s["t_tien2"])),
						  t_thue_nt = g.Sum(s => ToDec(s["t_thue_nt"])),
						  t_thue = g.Sum(s => ToDec(s["t_thue"])),
						  t_ck_nt = g.Sum(s => ToDec(s["t_ck_nt"])),
						  t_ck = g.Sum(s => ToDec(s["t_ck"])),
						  t_tt_nt = g.Sum(s => ToDec(s["t_tt_nt"])),
						  t_tt = g.Sum(s => ToDec(s["t_tt"])),
					  }).ToArray();

			// Every header row after the first is removed, leaving a single header that holds the
			// summed totals.
			while (d.Rows.Count > 1)
				d.Rows.RemoveAt(d.Rows.Count - 1);

			DataRow r = d.Rows[0];

			r["t_tien_nt2"] = gr[0].t_tien_nt2;
			r["t_thue_nt"] = gr[0].t_thue_nt;
			r["t_ck_nt"] = gr[0].t_ck_nt;
			r["t_tt_nt"] = gr[0].t_tt_nt;
			r["t_tien2"] = gr[0].t_tien2;
			r["t_thue"] = gr[0].t_thue;
			r["t_ck"] = gr[0].t_ck;
			r["t_tt"] = gr[0].t_tt;

			DataTable t = ds.Tables[1];

			if (d.Columns.Contains("sua_tien"))
				r["sua_tien"] = SeldaVia.Detector.CheckSuatien(t);

			de.DetectVT();

			FrmInvPNF f1 = new FrmInvPNF();
			f1.DataSource = ds;

			// Only an explicit true from the dialog continues; closing it or cancelling returns
			// null.
			if (f1.ShowDialog() != true) return null;

			Dmvt dmvt = Dmvt.GetListByVt(t);

			// When M_AR_CK is 0, line discounts are folded into the amounts. For example,
			// tien_sau_ck 900 and so_luong 3 give tien2 900, ck 0 and gia2 300.
			if (Imex.M_AR_CK == 0 && ds.Tables.Count > 1)
			{
				if (d.Columns.Contains("sua_thue"))
					r["sua_thue"] = 1;

				r["co_ck"] = 0;

				string ma_nt = r["ma_nt"].ToString().Trim();
				DataTable dt = ds.Tables[1];

				foreach (DataRow r3 in dt.Rows)
				{
					dmvt.UpdatePNF(r3);

					decimal ck = ToDec(r3["ck"]);
					if (ck == 0) continue;

					// The after-discount amounts written by Calculate_PNF become the line amount,
					// and the discount is cleared.
					r3["tien_nt2"] = r3["tien_sau_ck_nt"];
					r3["tien2"] = r3["tien_sau_ck"];
					r3["ck_nt"] = r3["ck"] = 0;

					decimal sl = ToDec(r3["so_luong"]);
					decimal tien_nt2 = ToDec(r3["tien_nt2"]);
					decimal tien2 = ToDec(r3["tien2"]);

					if (sl == 0) continue;

					if (sl != 0)
					{
						// In the base currency both prices come from tien2; otherwise the foreign
						// price uses tien_nt2 with its own rounding setting.
						if (ma_nt == StartupBase.M_MA_NT0)
							r3["gia_nt2"] = r3["gia2"] = SysFunc.Round(tien2 / sl, Sys.Var.M_ROUND_GIA);
						else
						{
							r3["gia_nt2"] = SysFunc.Round(tien_nt2 / sl, Sys.Var.M_ROUND_GIA_NT);
							r3["gia2"] = SysFunc.Round(tien2 / sl, Sys.Var.M_ROUND_GIA);
						}
					}
				}
			}
			else
			{
				foreach (DataRow r2 in t.Rows)
					dmvt.UpdatePNF(r2);
			}

			string[] Files = Hddv.GetShortFileName(filenames);
			// The document ids and file names are saved on the header only when the upload returns
			// a Doc.
			Smdmdoc.Doc doc = Smdmdoc.Doc.UploadFiles(stt_rec, ma_ct, filenames, Files);
			if (doc != null)
			{
				r["doc_ids"] = doc.Doc_Ids;
				r["doc_files"] = doc.Doc_FileNames;
			}
			return ds;
		}

		/// <summary>
		/// Adds each column only if it is missing. Columns given no type are string columns;
		/// amounts, prices and the tax rate are decimal, and ngay_ct0 is DateTime.
		/// </summary>
		private static void AddColumn(DataSet ds)
		{
			DataTable d = ds.Tables[0];
			DataTable t = ds.Tables[1];

			if (!d.Columns.Contains("ten_kh_inv"))
				d.Columns.Add("ten_kh_inv");

			if (!d.Columns.Contains("mst_inv"))
				d.Columns.Add("mst_inv");

			if (!d.Columns.Contains("hash_inv"))
				d.Columns.Add("hash_inv");

			if (!t.Columns.Contains("mst_inv"))
				t.Columns.Add("mst_inv");

			if (!t.Columns.Contains("dien_giaii"))
				t.Columns.Add("dien_giaii");

			if (!t.Columns.Contains("ma_vt_inv"))
				t.Columns.Add("ma_vt_inv");

			if (!t.Columns.Contains("ten_vt_inv"))
				t.Columns.Add("ten_vt_inv");

			if (!t.Columns.Contains("dvt_inv"))
				t.Columns.Add("dvt_inv");

			if (!t.Columns.Contains("vt_ton_kho"))
				t.Columns.Add("vt_ton_kho");

			if (!t.Columns.Contains("sua_tk_vt"))
				t.Columns.Add("sua_tk_vt", typeof(int));

			if (!t.Columns.Contains("dmvt_dvt"))
				t.Columns.Add("dmvt_dvt");

			if (!t.Columns.Contains("dmvt_dvt_hai"))
				t.Columns.Add("dmvt_dvt_hai");

			if (!t.Columns.Contains("tchat"))
				t.Columns.Add("tchat");

			if (!t.Columns.Contains("ma_thue_i"))
				t.Columns.Add("ma_thue_i");

			if (!t.Columns.Contains("tt_nt"))
				t.Columns.Add("tt_nt", typeof(decimal));

			if (!t.Columns.Contains("tt"))
				t.Columns.Add("tt", typeof(decimal));

			if (!t.Columns.Contains("thue_suati"))
				t.Columns.Add("thue_suati", typeof(decimal));

			if (!t.Columns.Contains("gia_sau_ck_nt"))
				t.Columns.Add("gia_sau_ck_nt", typeof(decimal));

			if (!t.Columns.Contains("gia_sau_ck"))
				t.Columns.Add("gia_sau_ck", typeof(decimal));

			if (!t.Columns.Contains("tien_sau_ck_nt"))
				t.Columns.Add("tien_sau_ck_nt", typeof(decimal));

			if (!t.Columns.Contains("tien_sau_ck"))
				t.Columns.Add("tien_sau_ck", typeof(decimal));

			if (!t.Columns.Contains("gia_ton"))
				t.Columns.Add("gia_ton", typeof(decimal));

			if (!t.Columns.Contains("hash_inv"))
				t.Columns.Add("hash_inv");

			if (!t.Columns.Contains("ngay_ct0"))
				t.Columns.Add("ngay_ct0", typeof(DateTime));
			if (!t.Columns.Contains("so_seri0"))
				t.Columns.Add("so_seri0");
			if (!t.Columns.Contains("so_ct0"))
				t.Columns.Add("so_ct0");
		}


		/// <summary>
		/// Rewrites header and line amounts in both currency columns, turns discount-type lines
		/// into header discounts, recomputes line tax and totals, and then adjusts one line per
		/// invoice so that line sums match the header totals.
		/// </summary>
		private static void Calculate_PNF(DataSet ds)
		{
			DataTable d = ds.Tables[0];
			DataTable t = ds.Tables[1];

			if (d.Rows.Count == 0) return;

			DataRow r0 = d.Rows[0];

			string dmkh_mst = r0["mst_inv"].ToString().Trim();
			r0["ma_so_thue"] = dmkh_mst;

			string ma_nt = r0["ma_nt"].ToString().Trim();
			// The rate read from the invoice is kept in ty_giaf; ty_gia is replaced by the rate
			// Dmnt.GetRate returns for the currency and that rate.
			r0["ty_giaf"] = r0["ty_gia"];
			decimal ty_giaf = ToDec(r0["ty_gia"]);
			decimal tyGia = Dmnt.GetRate(ma_nt, ty_giaf);

			r0["ty_gia"] = tyGia;

			int mRound = (ma_nt == StartupBase.M_MA_NT0 ? Sys.Var.M_ROUND : Sys.Var.M_ROUND_NT);

			foreach (DataRow r in d.Rows)
			{
				r["ngay_lct"] = r["ngay_ct"] = r["ngay_ct0"];

				// Incoming t_* values are read as invoice-currency amounts. For a foreign currency
				// they move to the _nt columns and are multiplied by the rate; for example,
				// t_tien2 100 at rate 23000 becomes 2300000 before rounding.
				decimal t_tien_nt2 = ToDec(r["t_tien2"]);
				decimal t_thue_nt = ToDec(r["t_thue"]);
				decimal t_ck_nt = ToDec(r["t_ck"]);

				if (ma_nt != StartupBase.M_MA_NT0)
				{
					r["t_tien_nt2"] = r["t_tien2"];
					r["t_thue_nt"] = r["t_thue"];
					r["t_ck_nt"] = r["t_ck"];

					r["t_tien2"] = SysFunc.Round(t_tien_nt2 * tyGia, Sys.Var.M_ROUND);
					r["t_thue"] = SysFunc.Round(t_thue_nt * tyGia, Sys.Var.M_ROUND);
					r["t_ck"] = SysFunc.Round(t_ck_nt * tyGia, Sys.Var.M_ROUND);
				}
				else
				{
					r["t_tien_nt2"] = r["t_tien2"] = SysFunc.Round(t_tien_nt2, Sys.Var.M_ROUND);
					r["t_thue_nt"] = r["t_thue"] = SysFunc.Round(t_thue_nt, Sys.Var.M_ROUND);
					r["t_ck_nt"] = r["t_ck"] = SysFunc.Round(t_ck_nt, Sys.Var.M_ROUND);
				}
			}

			if (t.Rows.Count == 0) return;

			//Tinh thue%, xoa dong muon tang//
			DataRow[] invoiceConcessions = (from x in t.Rows.Cast<DataRow>() where x["tchat"].ToString().Trim() == "4" && ToDec(x["tien2"]) == 0 select x).ToArray();
			List<object[]> invoiceConcessionsData = (from r in invoiceConcessions select r.ItemArray.ToArray()).ToList();

			foreach (DataRow dr in invoiceConcessions) t.Rows.Remove(dr);
			// yesSub is true when at least one line has a tchat other than 3 or 4.
			var yesSub = t.Rows.Cast<DataRow>().Any(x => { string tc = x["tchat"].ToString().Trim(); return tc != "3" && tc != "4"; });
			Ult.CalculateSubtotal(ds, yesSub, new[] { "t_tien2", "t_tien_nt2" });

			// Because && binds tighter than ||, this selects every tchat 3 line plus tchat 4 lines
			// with a nonzero amount. Without yesSub, the empty clone yields no rows.
			var invoices = yesSub ?
				(from x in t.Rows.Cast<DataRow>() where x["tchat"].ToString().Trim() == "3" || x["tchat"].ToString().Trim() == "4" && ToDec(x["tien2"]) != 0 select x).ToArray()
				: t.Clone().Rows.Cast<DataRow>().ToArray();

			var isInvoice = invoices.Any();
			// The selected rows' amounts are paired with t_ck and t_ck_nt under hash_inv, and the
			// next call writes them into the header discounts of the matching invoice.
			var t3 = DataTableEx.CopySelectedColumns(t, invoices, new Dictionary<string, string>() { { "tien2", "t_ck" }, { "tien_nt2", "t_ck_nt" } }, "hash_inv", "tien2", "tien_nt2");

			DataTableEx.UpdateColumnsByKey(d, t3, "hash_inv", new Dictionary<string, string>() { { "t_ck", "t_ck" }, { "t_ck_nt", "t_ck_nt" } });
			// The HashSet keeps a row from being deleted twice when it is both a selected invoice
			// row and a nonzero tchat 4 row.
			var deleteRecords = new HashSet<DataRow>(invoices.Concat((from x in t.Rows.Cast<DataRow>() where x["tchat"].ToString().Trim() == "4" && ToDec(x["tien2"]) != 0 select x)));
			foreach (var row in deleteRecords) row.Delete();

			// AcceptChanges removes the deleted rows from the table, so the loops below never
			// touch them.
			t.AcceptChanges();

			if (t.Rows.Cast<DataRow>().Any(x => ToDec(x["ck"]) > 0) || isInvoice) r0["co_ck"] = 1;
			if (yesSub) Ult.Pb.Ck(ds);

			// The zero-amount tchat 4 lines return only when the M_IMEX_HDDV_TCHAT4 setting is
			// "1".
			if (Sys.Var["M_IMEX_HDDV_TCHAT4"].ToString() == "1")
			{
				foreach (object[] item in invoiceConcessionsData)
				{
					var r = t.NewRow();
					r.ItemArray = item;
					t.Rows.Add(r);
				}
			}

			Ult.Pb.Thue(ds);

			foreach (DataRow r in t.Rows)
			{
				r["mst_inv"] = dmkh_mst;
				r["gia_ton"] = 0;

				r["km_ck"] = "0";

				decimal sl = ToDec(r["so_luong"]), gia2 = ToDec(r["gia2"]);
				decimal tien2 = ToDec(r["tien2"]), thue = ToDec(r["thue"]), thue_suati = ToDec(r["thue_suati"]);
				r["tk_thue_i"] = Dmthue.GetTk_thue(r["ma_thue_i"].ToString().Trim());
				// A negative rate is stored as 0, but the local value stays negative, so the
				// branch below also sets the tax to 0.
				r["thue_suati"] = (thue_suati < 0 ? 0 : thue_suati);

				decimal ck = ToDec(r["ck"]);

				if (ma_nt == StartupBase.M_MA_NT0)
				{
					r["tien2"] = tien2 = SysFunc.Round(tien2, Sys.Var.M_ROUND);
					r["thue"] = thue = SysFunc.Round(thue, Sys.Var.M_ROUND);
					r["ck"] = ck = SysFunc.Round(ck, Sys.Var.M_ROUND);
				}

				if (thue_suati < 0)
				{
					thue = 0;
					r["thue_suati"] = 0;
				}
				else if (thue == 0 && thue_suati != 0)
				{
					// Missing tax is derived from the after-discount amount; for example, tien2
					// 100, ck 10 and rate 10 give thue 9.
					thue = ((tien2 - ck) * thue_suati / 100);
				}

				decimal tien_sau_ck = tien2 - ck;

				decimal tien_sau_ck2 = tien_sau_ck;
				decimal gia22 = gia2;
				decimal tien22 = tien2;
				decimal thue2 = thue, ck2 = ck;
				if (ma_nt == StartupBase.M_MA_NT0)
				{
					thue2 = thue = SysFunc.Round(thue, Sys.Var.M_ROUND);
				}
				else
				{
					// The foreign amounts stay in the _nt columns, and the base amounts are
					// recomputed from them at tyGia.
					thue2 = SysFunc.Round(thue, Sys.Var.M_ROUND_NT);
					tien2 = SysFunc.Round(tien22 * tyGia, Sys.Var.M_ROUND);
					thue = SysFunc.Round(thue2 * tyGia, Sys.Var.M_ROUND);
					gia2 = SysFunc.Round(gia22 * tyGia, Sys.Var.M_ROUND);

					ck = SysFunc.Round(ck2 * tyGia, Sys.Var.M_ROUND);
					tien_sau_ck = tien2 - ck;
				}

				r["tien_nt2"] = tien22;
				r["thue_nt"] = thue2;
				r["ck_nt"] = ck2;

				r["tien_sau_ck_nt"] = tien_sau_ck2;

				r["gia_nt2"] = gia22;
				r["tt_nt"] = tien_sau_ck2 + thue2;

				r["tien2"] = tien2;
				r["thue"] = thue;
				r["ck"] = ck;

				r["tien_sau_ck"] = tien_sau_ck;

				r["gia2"] = gia2;
				r["tt"] = tien_sau_ck + thue;
			}

			if (t.Rows.Cast<DataRow>().Any(x => ToDec(x["thue_suati"]) >= 0))
			{
				var invoicesGrInvoice = (from x in d.Rows.Cast<DataRow>()
										 group x by x["hash_inv"] into s
										 select new { Hash_inv = s.Key.ToString(), Tien_nt = s.Sum(z => ToDec(z["t_tien_nt2"])), Tien = s.Sum(z => ToDec(z["t_tien2"])), Ck_nt = s.Sum(z => ToDec(z["t_ck_nt"])), Ck = s.Sum(z => ToDec(z["t_ck"])), Thue_nt = s.Sum(z => ToDec(z["t_thue_nt"])), Thue = s.Sum(z => ToDec(z["t_thue"])) }).ToArray();

				var dvtGrInvoice = (from x in ds.Tables[1].DefaultView.Cast<DataRowView>()
									group x by x["hash_inv"] into g
									select new { Hash_inv = g.Key.ToString(), Tien_nt = g.Sum(x => ToDec(x["tien_nt2"])), Tien = g.Sum(x => ToDec(x["tien2"])), Thue_nt = g.Sum(x => ToDec(x["thue_nt"])), Thue = g.Sum(x => ToDec(x["thue"])), Ck_nt = g.Sum(x => ToDec(x["ck_nt"])), Ck = g.Sum(x => ToDec(x["ck"])) }).ToArray();

				DataRow dr0 = null;

				foreach (var r in dvtGrInvoice)
				{
					// Each invoice's line sums are compared with its header sums, and an invoice
					// whose amounts and tax already match is skipped.
					var q = invoicesGrInvoice.FirstOrDefault(y => y.Hash_inv == r.Hash_inv);

					if (q.Tien_nt == r.Tien_nt
						&& q.Tien == r.Tien
						&& q.Thue_nt == r.Thue_nt
						&& q.Thue == r.Thue)
						continue;

					if (d.Columns.Contains("sua_thue")) r0["sua_thue"] = 1;

					//TH không có thuế
					if (q.Thue == 0)
					{
						foreach (var row in t.Rows)
						{
							if (((DataRow)row)["hash_inv"].ToString() != r.Hash_inv) continue;

							((DataRow)row)["tt_nt"] = ToDec(((DataRow)row)["tt_nt"]) - ToDec(((DataRow)row)["thue_nt"]);
							((DataRow)row)["tt"] = ToDec(((DataRow)row)["tt"]) - ToDec(((DataRow)row)["thue"]);
							((DataRow)row)["thue_nt"] = 0;
							((DataRow)row)["thue"] = 0;
						}
					}
					else
					{
						// The tax difference goes entirely to the line with the largest tax. For
						// example, header tax 100 against a line sum of 99 adds 1 to that line's
						// thue and tt.
						dr0 = t.Rows.Cast<DataRow>()
							.Where(z => z["hash_inv"].ToString() == r.Hash_inv)
							.OrderByDescending(a => ToDec(a["thue"])).FirstOrDefault();

						if (dr0 != null)
						{
							dr0["thue_nt"] = ToDec(dr0["thue_nt"]) + (q.Thue_nt - r.Thue_nt);
							dr0["thue"] = ToDec(dr0["thue"]) + (q.Thue - r.Thue);

							dr0["tt_nt"] = ToDec(dr0["tt_nt"]) + (q.Thue_nt - r.Thue_nt);
							dr0["tt"] = ToDec(dr0["tt"]) + (q.Thue - r.Thue);
						}
					}

					// The amount and discount differences go to the largest-amount line only when
					// the header has both a nonzero amount and a nonzero discount.
					if (q.Tien_nt != 0 && q.Ck_nt != 0 && (q.Tien_nt != r.Tien_nt || q.Ck_nt != r.Ck_nt))
					{
						dr0 = t.Rows.Cast<DataRow>()
							.Where(z => z["hash_inv"].ToString() == r.Hash_inv)
							.OrderByDescending(a => ToDec(a["tien2"])).FirstOrDefault();

						if (dr0 != null)
						{
							decimal s = q.Tien_nt - r.Tien_nt;
							decimal S = q.Tien - r.Tien;

							dr0["tien_nt2"] = ToDec(dr0["tien_nt2"]) + s;
							dr0["tien2"] = ToDec(dr0["tien2"]) + S;

							dr0["ck_nt"] = ToDec(dr0["ck_nt"]) + (q.Ck_nt - r.Ck_nt);
							dr0["ck"] = ToDec(dr0["ck"]) + (q.Ck - r.Ck);

							// tt values are rebuilt from the adjusted amount, discount and tax
							// rather than shifted by the differences.
							dr0["tt_nt"] = ToDec(dr0["tien_nt2"]) - ToDec(dr0["ck_nt"]) + ToDec(dr0["thue_nt"]);
							dr0["tt"] = ToDec(dr0["tien2"]) - ToDec(dr0["ck"]) + ToDec(dr0["thue"]);
						}
					}
				}
			}
		}
	}
}
