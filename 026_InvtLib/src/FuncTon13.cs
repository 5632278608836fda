/*
 * Fills the ton13 column of detail rows, and also ton13_dvt_hai in one option mode, from the
 * result of the GetListTon13 stored procedure. Callers can pass a single row, a DataView, a grid
 * DataRecord or whole tables. Each path collects ma_kho, ma_vt, ma_vv and lot_nbr from the rows
 * and packs them into a CodeItem, and GetTon13 then runs one query for them. The result table is
 * matched back row by row, either with sorted DataView lookups or with DataTable.Select filters.
 * Which columns take part in the match depends on the options M_TON_KHO13, M_QL_LOT_CK, M_2DVT_CK
 * and M_TON_KHO13_2DVT in JalroTra.Sys.Option, and for the codes PXE and PXV ma_kho comes from the
 * header row instead of ma_kho_i.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Windows;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using System.Threading;
using System.Linq;

namespace InvtLib
{
    /// <summary>
    /// Holds only nested types: the CodeItem key bag and the static Ton class that builds a
    /// CodeItem, passes it to GetTon13 and writes the results back.
    /// </summary>
    public class FuncTon13
    {
        /// <summary>
        /// Đối tượng lấy được dùng để truy vấn số tồn kho
        /// </summary>
        public class CodeItem
        {
            /// <summary>
            /// Phiên bản của đối tượng
            /// </summary>
            public int Version { get; set; }

            /// <summary>
            /// Phụ thêm các tùy chọn cho đối tượng
            /// </summary>
            public Dictionary<String, String> Option = new Dictionary<string, string>();

            /// <summary>
            /// Backing store for the indexer, GetString, GetValue and SetValue; string keys use the
            /// default comparer, so names are case-sensitive.
            /// </summary>
            private Dictionary<String, Object> list = new Dictionary<string, object>();

            /// <summary>
            /// Khởi tạo đối tượng
            /// </summary>
            public CodeItem()
            {
                Version = 1;
            }

            /// <summary>
            /// Khởi tạo đối tượng mã có 4 tham số mã kho, mã vật tư, mã vùng và số lot
            /// </summary>
            public CodeItem(params string[] values)
            {
                Version = 1;
                // With fewer than four values the item stays empty, so GetTon13 would read ma_vt
                // as "" and return null; values after the fourth are ignored. The order is fixed
                // as ma_kho, ma_vt, ma_vv, lot_nbr, which is why every caller passes the kho value
                // first.
                if (values.Length < 4) return;
                SetValue("ma_kho", values[0]);
                SetValue("ma_vt", values[1]);
                SetValue("ma_vv", values[2]);
                SetValue("lot_nbr", values[3]);
            }

            /// <summary>
            /// Lấy giá trị tương ứng theo tên
            /// </summary>
            public object this[String name]
            {
                get
                {
                    // A missing name reads as "" rather than null, because the getter goes through
                    // GetValue.
                    return GetValue(name);
                }
                set
                {
                    SetValue(name, value);
                }
            }

            public string GetString(String name)
            {
                // Any over the pairs gives the same answer as a key lookup; a missing key yields
                // "", so callers such as GetTon13 can compare with "" without checking for null.
                if (list.Any(x => x.Key == name)) return list[name].ToString();
                return "";
            }

            public object GetValue(String name)
            {
                if (list.Any(x => x.Key == name)) return list[name];
                // Returns an empty string, not null, when the name has never been set.
                return "";
            }

            public void SetValue(String name, Object value)
            {
                // Adds the name on first use and overwrites it afterwards, so setting the same
                // name twice keeps only the last value.
                if (list.Any(x => x.Key == name)) list[name] = value;
                else list.Add(name, value);
            }

            public void SetValues(String[] names, Object[] values)
            {
                // If the two arrays differ in length, the call writes nothing at all, not even the
                // pairs that line up.
                if (names.Length != values.Length) return;
                for (int i = 0; i < names.Length; i++)
                    SetValue(names[i], values[i]);
            }

            public String GetOption(String name)
            {
                // Same lookup rules as GetString, applied to the public Option dictionary, which
                // callers may also edit directly.
                if (Option.Any(x => x.Key == name)) return Option[name].ToString();
                return "";
            }

            public void SetOption(String name, String value)
            {
                // Adds or replaces, as SetValue does for values.
                if (Option.Any(x => x.Key == name)) Option[name] = value;
                else Option.Add(name, value);
            }
        }

        /// <summary>
        /// Static entry points with no instance state, so every call reads the global options fresh
        /// and builds its own lookup views.
        /// </summary>
        public class Ton
        {
            /// <summary>
            /// Thiết lập chế độ số tồn hai đơn vị tính
            /// </summary>
            public static string M_TON_KHO13_2DVT { get { return JalroTra.Sys.Option.M_TON_KHO13_2DVT; } set { } }
            /// <summary>
            /// Thiết lập chế độ quản lý Lot và Lo
            /// </summary>
            public static string M_QL_LOT_CK { get { return JalroTra.Sys.Option.M_QL_LOT_CK; } set { } }
            /// <summary>
            /// Thiết lập chế độ hai đơn vị tính
            /// </summary>
            public static string M_2DVT_CK { get { return JalroTra.Sys.Option.M_2DVT_CK; } set { } }
            /// <summary>
            /// Thiết lập quản lý tồn hoặc không
            /// </summary>
            public static string M_TON_KHO13 { get { return JalroTra.Sys.Option.M_TON_KHO13; } set { } }

            public static void LoadOption()
            {

            }

            /// <summary>
            /// Delegates with ph set to null. The PXE and PXV branches of that overload read ma_kho
            /// from ph, so only the other codes take ma_kho from the rows on this path.
            /// </summary>
            public static void UpdateTon13(string ma_ct, DataView data)
            {
                UpdateTon13(ma_ct, data, null);
            }

            /// <summary>
            /// Whole-table refresh in three steps: one pass collects keys, one GetTon13 call
            /// fetches every matching row, and one of four matchers writes the values back. It
            /// returns early when datact is empty, M_TON_KHO13 is not "1", every ma_vt is blank, or
            /// the result is null.
            /// </summary>
            private static void OnUpdateTon13(string ma_ct, DataTable datact, DataTable dataph)
            {

                if (datact.Rows.Count == 0) return;
                if (JalroTra.Sys.Option.M_TON_KHO13 != "1") return;
                // Sorting on stt_rec lets FindRows locate each detail row's header by its stt_rec
                // value; the matchers get this same view for the same lookup.
                DataView viewph = new DataView(dataph);
                viewph.Sort = "stt_rec";
                List<String> listAll = new List<string>();
                List<String> listMaKho = new List<string>();
                List<String> listMaVV = new List<string>();
                List<String> listMaLot = new List<string>();
                String listCodeVT = "";
                String listCodeKho = "";
                String listCodeVV = "";
                String listCodeLot = "";
                DataRowView[] rs = null;
                // Deleted rows are skipped. The four lists stay the same length and line up by
                // position, one entry per live row, even when a value is blank.
                foreach (DataRow r in datact.Rows)
                {
                    if (r.RowState == DataRowState.Deleted) continue;
                    listCodeVT = r["ma_vt"].ToString().Trim();

                    switch (ma_ct)
                    {
                        case "PXE":
                        case "PXV":
                            // For PXE and PXV, the header row with the same stt_rec supplies
                            // ma_kho; if there is no such header the entry is "", so the lists
                            // stay aligned.
                            rs = viewph.FindRows(r["stt_rec"].ToString());
                            if (rs.Length == 0)
                            {
                                listCodeKho = "";
                                break;
                            }
                            listCodeKho = rs[0]["ma_kho"].ToString().Trim();
                            break;
                        default:
                            listCodeKho = r["ma_kho_i"].ToString().Trim();
                            break;
                    }
                    listCodeVV = r["ma_vv_i"].ToString().Trim();

                    // lot_nbr is collected only when M_QL_LOT_CK is "1"; otherwise every lot entry
                    // is blank.
                    if (JalroTra.Sys.Option.M_QL_LOT_CK == "1") listCodeLot = r["lot_nbr"].ToString().Trim();
                    else listCodeLot = "";
                    listAll.Add(listCodeVT);
                    listMaKho.Add(listCodeKho);
                    listMaVV.Add(listCodeVV);
                    listMaLot.Add(listCodeLot);
                }
                // Stops when every live row has a blank ma_vt. This also covers the case where all
                // rows are Deleted, because listAll is then empty and All returns true.
                if (listAll.All(x => x == "")) return;
                // Joins each list with ';'. Example: rows (ma_vt A, kho K1) and (ma_vt B, kho K2)
                // give ma_vt "A;B" and ma_kho "K1;K2", so the nth entry of each string belongs to
                // the same row.
                listCodeVT = String.Join(";", listAll.ToArray());
                listCodeKho = String.Join(";", listMaKho.ToArray());
                listCodeVV = String.Join(";", listMaVV.ToArray());
                // With lot tracking off, the lot argument is a single "" rather than a run of
                // separators.
                if (JalroTra.Sys.Option.M_QL_LOT_CK == "1") listCodeLot = String.Join(";", listMaLot.ToArray());
                else listCodeLot = "";
                CodeItem item = new CodeItem(listCodeKho, listCodeVT, listCodeVV, listCodeLot);
                // GetTon13 gives null when ma_vt is empty; otherwise it returns the first table of
                // the query's DataSet.
                DataTable dttonkho = GetTon13(item);
                if (dttonkho == null) return;
                // hasvv is true when any returned row has ton_kho_vv "1". The matchers then choose
                // a row by ma_vv instead of taking the first hit.
                bool hasvv = dttonkho.Rows.Cast<DataRow>().Any(x => x["ton_kho_vv"].ToString() == "1");
                // The four matchers cover lot tracking on or off, combined with whether two units
                // are on in mode 3. The mode-3 matchers leave dvt out of the key and also copy
                // ton13_dvt_hai.
                if (JalroTra.Sys.Option.M_QL_LOT_CK == "1")
                {
                    if (JalroTra.Sys.Option.M_2DVT_CK == "1" && JalroTra.Sys.Option.M_TON_KHO13_2DVT == "3")
                        OnUpdateTon13Lot_2dvt(ma_ct, datact, viewph, dttonkho, hasvv);
                    else
                        OnUpdateTon13Lot(ma_ct, datact, viewph, dttonkho, hasvv);
                }
                else
                {
                    if (JalroTra.Sys.Option.M_2DVT_CK == "1" && JalroTra.Sys.Option.M_TON_KHO13_2DVT == "3")
                        OnUpdateTon13Kho_2dvt(ma_ct, datact, viewph, dttonkho, hasvv);
                    else
                        OnUpdateTon13Kho(ma_ct, datact, viewph, dttonkho, hasvv);
                }
                // AcceptChanges makes the ton13 writes the original values so they don't show as
                // pending edits. It also commits every other pending change in datact and removes
                // rows in the Deleted state.
                datact.AcceptChanges();
            }

            /// <summary>
            /// Matches on ma_kho, ma_vt and dvt through a view sorted on those columns, so each
            /// detail row needs one indexed FindRows instead of a scan. Rows with no match get
            /// ton13 0.
            /// </summary>
            private static void OnUpdateTon13Kho(String ma_ct, DataTable datact, DataView viewph, DataTable data13, bool vv)
            {
                DataView dtTon = new DataView(data13);
                dtTon.Sort = "ma_kho, ma_vt, dvt";
                DataRowView[] r = null;
                String ma_kho = "", ma_vt = "", dvt = "";
                foreach (DataRow dr in datact.Rows)
                {
                    if (dr.RowState == DataRowState.Deleted) continue;
                    ma_kho = "";
                    ma_vt = dr["ma_vt"].ToString().Trim();
                    dvt = dr["dvt"].ToString().Trim();
                    switch (ma_ct)
                    {
                        case "PXE":
                        case "PXV":
                            // Finds ma_kho for PXE and PXV the same way the key collection in
                            // OnUpdateTon13 does, so lookup keys match what was queried.
                            r = viewph.FindRows(dr["stt_rec"].ToString());
                            if (r.Length == 0)
                            {
                                ma_kho = "";
                                break;
                            }
                            ma_kho = r[0]["ma_kho"].ToString().Trim();
                            break;
                        default:
                            ma_kho = dr["ma_kho_i"].ToString().Trim();
                            break;
                    }

                    // The key values must follow the column order of the Sort string, because
                    // FindRows compares them by position.
                    r = dtTon.FindRows(new object[] { ma_kho, ma_vt, dvt });

                    if (r.Length > 0)
                    {
                        // With vv, the first row that has ton_kho_vv "0" or carries this row's
                        // ma_vv wins. Example: results (ton_kho_vv 1, ma_vv V1, ton13 5) and (1,
                        // V2, 7) give 7 for a row with ma_vv_i V2. For V3 nothing matches and
                        // ton13 keeps its old value, unlike the no-match case below, which sets 0.
                        if (vv)
                        {
                            var ma_vvTmp = dr["ma_vv_i"].ToString().Trim();
                            DataRowView rf = r.FirstOrDefault(x => x["ton_kho_vv"].ToString() == "0" || x["ma_vv"].ToString() == ma_vvTmp);
                            if (rf != null) dr["ton13"] = rf["ton13"];
                        }
                        else dr["ton13"] = r[0]["ton13"];
                    }
                    else dr["ton13"] = 0;
                }
            }

            /// <summary>
            /// Mode-3 version of OnUpdateTon13Kho, keyed only on ma_kho and ma_vt because each
            /// result row carries both ton13 and ton13_dvt_hai. Both columns are copied, or both
            /// are set to 0 when nothing matches.
            /// </summary>
            private static void OnUpdateTon13Kho_2dvt(String ma_ct, DataTable datact, DataView viewph, DataTable data13, bool vv)
            {
                DataView dtTon = new DataView(data13);
                dtTon.Sort = "ma_kho, ma_vt";
                DataRowView[] r = null;
                String ma_kho = "", ma_vt = "";
                foreach (DataRow dr in datact.Rows)
                {
                    if (dr.RowState == DataRowState.Deleted) continue;
                    ma_kho = "";
                    ma_vt = dr["ma_vt"].ToString().Trim();
                    switch (ma_ct)
                    {
                        case "PXE":
                        case "PXV":
                            r = viewph.FindRows(dr["stt_rec"].ToString());
                            if (r.Length == 0)
                            {
                                ma_kho = "";
                                break;
                            }
                            ma_kho = r[0]["ma_kho"].ToString().Trim();
                            break;
                        default:
                            ma_kho = dr["ma_kho_i"].ToString().Trim();
                            break;
                    }

                    r = dtTon.FindRows(new object[] { ma_kho, ma_vt });

                    if (r.Length > 0)
                    {
                        if (vv)
                        {
                            var ma_vvTmp = dr["ma_vv_i"].ToString().Trim();
                            DataRowView rf = r.FirstOrDefault(x => x["ton_kho_vv"].ToString() == "0" || x["ma_vv"].ToString() == ma_vvTmp);
                            // Both quantities come from the same chosen row, so ton13 and
                            // ton13_dvt_hai stay paired.
                            if (rf != null)
                            {
                                dr["ton13"] = rf["ton13"];
                                dr["ton13_dvt_hai"] = rf["ton13_dvt_hai"];
                            }
                        }
                        else
                        {
                            dr["ton13"] = r[0]["ton13"];
                            dr["ton13_dvt_hai"] = r[0]["ton13_dvt_hai"];
                        }
                    }
                    else
                    {
                        dr["ton13"] = 0;
                        dr["ton13_dvt_hai"] = 0;
                    }
                }
            }

            /// <summary>
            /// Lot version of OnUpdateTon13Kho: lot_nbr is added to the key between ma_vt and dvt,
            /// and the ma_vv choice and zeroing rules are the same.
            /// </summary>
            private static void OnUpdateTon13Lot(String ma_ct, DataTable datact, DataView viewph, DataTable data13, bool vv)
            {
                DataView dtTon = new DataView(data13);
                dtTon.Sort = "ma_kho, ma_vt, lot_nbr, dvt";
                DataRowView[] r = null;
                String ma_kho = "", ma_vt = "", lot_nbr = "", dvt = "";
                foreach (DataRow dr in datact.Rows)
                {
                    if (dr.RowState == DataRowState.Deleted) continue;
                    ma_kho = "";
                    ma_vt = dr["ma_vt"].ToString().Trim();
                    lot_nbr = dr["lot_nbr"].ToString().Trim();
                    dvt = dr["dvt"].ToString().Trim();
                    switch (ma_ct)
                    {
                        case "PXE":
                        case "PXV":
                            r = viewph.FindRows(dr["stt_rec"].ToString());
                            if (r.Length == 0)
                            {
                                ma_kho = "";
                                break;
                            }
                            ma_kho = r[0]["ma_kho"].ToString().Trim();
                            break;
                        default:
                            ma_kho = dr["ma_kho_i"].ToString().Trim();
                            break;
                    }
                    // A row whose lot_nbr matches no result row gets ton13 0, even if the same
                    // item has a quantity under other lots.
                    r = dtTon.FindRows(new object[] { ma_kho, ma_vt, lot_nbr, dvt });

                    if (r.Length > 0)
                    {
                        if (vv)
                        {
                            var ma_vvTmp = dr["ma_vv_i"].ToString().Trim();
                            DataRowView rf = r.FirstOrDefault(x => x["ton_kho_vv"].ToString() == "0" || x["ma_vv"].ToString() == ma_vvTmp);
                            if (rf != null) dr["ton13"] = rf["ton13"];
                        }
                        else dr["ton13"] = r[0]["ton13"];
                    }
                    else dr["ton13"] = 0;
                }
            }

            /// <summary>
            /// Mode-3 lot version: the key is ma_kho, ma_vt and lot_nbr with no dvt, and both ton13
            /// and ton13_dvt_hai are written.
            /// </summary>
            private static void OnUpdateTon13Lot_2dvt(String ma_ct, DataTable datact, DataView viewph, DataTable data13, bool vv)
            {
                DataView dtTon = new DataView(data13);
                dtTon.Sort = "ma_kho, ma_vt, lot_nbr";
                DataRowView[] r = null;
                String ma_kho = "", ma_vt = "", lot_nbr = "";
                foreach (DataRow dr in datact.Rows)
                {
                    if (dr.RowState == DataRowState.Deleted) continue;
                    ma_kho = "";
                    ma_vt = dr["ma_vt"].ToString().Trim();
                    lot_nbr = dr["lot_nbr"].ToString().Trim();
                    switch (ma_ct)
                    {
                        case "PXE":
                        case "PXV":
                            r = viewph.FindRows(dr["stt_rec"].ToString());
                            if (r.Length == 0)
                            {
                                ma_kho = "";
                                break;
                            }
                            ma_kho = r[0]["ma_kho"].ToString().Trim();
                            break;
                        default:
                            ma_kho = dr["ma_kho_i"].ToString().Trim();
                            break;
                    }

                    r = dtTon.FindRows(new object[] { ma_kho, ma_vt, lot_nbr });

                    if (r.Length > 0)
                    {
                        if (vv)
                        {
                            var ma_vvTmp = dr["ma_vv_i"].ToString().Trim();
                            // Same ma_vv choice as the other matchers; with no qualifying row,
                            // both columns keep their previous values.
                            DataRowView rf = r.FirstOrDefault(x => x["ton_kho_vv"].ToString() == "0" || x["ma_vv"].ToString() == ma_vvTmp);
                            if (rf != null)
                            {
                                dr["ton13"] = rf["ton13"];
                                dr["ton13_dvt_hai"] = rf["ton13_dvt_hai"];
                            }
                        }
                        else
                        {
                            dr["ton13"] = r[0]["ton13"];
                            dr["ton13_dvt_hai"] = r[0]["ton13_dvt_hai"];
                        }
                    }
                    else
                    {
                        dr["ton13"] = 0;
                        dr["ton13_dvt_hai"] = 0;
                    }
                }
            }

            /// <summary>
            /// Returns at once. A new thread either runs the refresh itself when there is no WPF
            /// Application, or posts it to the UI Dispatcher at ApplicationIdle priority and ends.
            /// Callers can't rely on ton13 being filled when this returns.
            /// </summary>
            public static void UpdateTon13(string ma_ct, DataTable datact, DataTable dataph)
            {

                Thread thr;
                thr = new Thread(x =>
                {
                    // This catch covers only code that runs on this thread; when the work is
                    // posted, an exception inside OnUpdateTon13 is raised on the Dispatcher, not
                    // here.
                    try
                    {
                        // With no Application, datact and dataph are read and written on this
                        // worker thread rather than the caller's.
                        if (Application.Current == null) OnUpdateTon13(ma_ct, datact, dataph);
                        else
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                OnUpdateTon13(ma_ct, datact, dataph);
                            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle, new object[] { });

                    }
                    catch (Exception)
                    {

                    }
                });
                thr.Start();
            }

            /// <summary>
            /// Refreshes every row of the view with one query, then matches each row with
            /// DataTable.Select. When M_TON_KHO13 is not "1", it sets ton13 to DBNull on every row
            /// and stops, clearing values from an earlier run.
            /// </summary>
            public static void UpdateTon13(string ma_ct, DataView data, DataRowView ph)
            {
                try
                {
                    LoadOption();
                    // An empty view does nothing; this check comes before the option check.
                    if (data.Count == 0) return;
                    if (JalroTra.Sys.Option.M_TON_KHO13 != "1")
                    {
                        foreach (DataRowView tmp in data)
                        {
                            tmp["ton13"] = DBNull.Value;
                        }
                        return;
                    }
                    List<String> listAll = new List<string>();
                    List<String> listMaKho = new List<string>();
                    List<String> listMaVV = new List<string>();
                    List<String> listMaLot = new List<string>();
                    String listCodeVT = "";
                    String listCodeKho = "";
                    String listCodeVV = "";
                    String listCodeLot = "";
                    // Unlike OnUpdateTon13, there is no Deleted check here; a DataView with the
                    // default RowStateFilter already leaves deleted rows out.
                    foreach (DataRowView r in data)
                    {
                        listCodeVT = r["ma_vt"].ToString().Trim();
                        switch (ma_ct)
                        {
                            case "PXE":
                            case "PXV":
                                // For PXE and PXV, every row takes ma_kho from the header row ph.
                                listCodeKho = ph["ma_kho"].ToString().Trim();
                                break;
                            default:
                                listCodeKho = r["ma_kho_i"].ToString().Trim();
                                break;
                        }
                        listCodeVV = r["ma_vv_i"].ToString().Trim();
                        // lot_nbr is always collected here; the join below drops it when
                        // M_QL_LOT_CK is not "1".
                        listCodeLot = r["lot_nbr"].ToString().Trim();
                        listAll.Add(listCodeVT);
                        listMaKho.Add(listCodeKho);
                        listMaVV.Add(listCodeVV);
                        listMaLot.Add(listCodeLot);
                    }
                    if (listAll.All(x => x == "")) return;
                    listCodeVT = String.Join(";", listAll.ToArray());
                    listCodeKho = String.Join(";", listMaKho.ToArray());
                    listCodeVV = String.Join(";", listMaVV.ToArray());
                    if (JalroTra.Sys.Option.M_QL_LOT_CK == "1") listCodeLot = String.Join(";", listMaLot.ToArray());
                    else listCodeLot = "";
                    CodeItem item = new CodeItem(listCodeKho, listCodeVT, listCodeVV, listCodeLot);
                    // One query serves all rows. The result may hold several rows per item, which
                    // the filter below narrows.
                    DataTable dttonkho = GetTon13(item);
                    if (dttonkho == null) return;
                    foreach (DataRowView dr in data)
                    {
                        string rm_kho_i = "", rm_vt = "", rm_vv_i = "", rm_lotnbr = "", dvt = "";
                        switch (ma_ct)
                        {
                            case "PXE":
                            case "PXV":
                                rm_kho_i = ph["ma_kho"].ToString().Trim();
                                break;
                            default:
                                rm_kho_i = dr["ma_kho_i"].ToString().Trim();
                                break;
                        }
                        rm_vt = dr["ma_vt"].ToString().Trim();
                        rm_vv_i = dr["ma_vv_i"].ToString().Trim();
                        rm_lotnbr = dr["lot_nbr"].ToString().Trim();
                        dvt = dr["dvt"].ToString().Trim();

                        // Builds a Select filter; each single quote is doubled, so a value like
                        // K'1 stays inside its literal as 'K''1'. ton_kho_vv = 0 lets in rows not
                        // kept per ma_vv. Example: kho K1, vt A, vv V2 gives ma_kho LIKE 'K1' AND
                        // ma_vt LIKE 'A' AND (ton_kho_vv = 0 OR ma_vv LIKE 'V2').
                        String filter = "ma_kho LIKE '" + rm_kho_i.Replace("'", "''") + "' AND ma_vt LIKE '" + rm_vt.Replace("'", "''") + "' AND (ton_kho_vv = 0 OR ma_vv LIKE '" + rm_vv_i.Replace("'", "''") + "')";
                        if (JalroTra.Sys.Option.M_QL_LOT_CK == "1") filter += " AND lot_nbr LIKE '" + rm_lotnbr.Replace("'", "''") + "'";
                        // dvt joins the filter only when two units are on and the mode is not "3".
                        // With M_2DVT_CK off, dvt is not filtered at all, unlike OnUpdateTon13Kho,
                        // which always keys on dvt.
                        if (JalroTra.Sys.Option.M_2DVT_CK == "1" && JalroTra.Sys.Option.M_TON_KHO13_2DVT != "3")
                            filter += " AND dvt LIKE '" + dvt.Replace("'", "''") + "'";
                        DataRow[] vale = dttonkho.Select(filter);
                        // The first match wins. With no match, ton13 becomes 0 and ton13_dvt_hai
                        // is left as it was.
                        if (vale.Length > 0)
                        {
                            dr["ton13"] = vale[0]["ton13"];
                            if (JalroTra.Sys.Option.M_2DVT_CK == "1" && JalroTra.Sys.Option.M_TON_KHO13_2DVT == "3")
                                dr["ton13_dvt_hai"] = vale[0]["ton13_dvt_hai"];
                        }
                        else dr["ton13"] = 0;
                    }
                    // Commits the writes on the view's whole underlying table, including any other
                    // pending changes in it.
                    data.Table.AcceptChanges();
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Grid overload with no header, the same as passing ph as null.
            /// </summary>
            public static void UpdateTon13(string ma_ct, DataRecord rec)
            {
                UpdateTon13(ma_ct, rec, null);
            }

            public static void UpdateTon13(string ma_ct, DataRecord rec, DataRowView ph)
            {
                // A DataItem that is not a DataRowView becomes null; the next overload then fails
                // on r.Row inside its try, and nothing is updated.
                UpdateTon13(ma_ct, rec.DataItem as DataRowView, ph);
            }

            public static void UpdateTon13(string ma_ct, DataRowView r)
            {
                UpdateTon13(ma_ct, r, null);
            }

            /// <summary>
            /// Single-row refresh: it queries GetTon13 with plain values for this row only and
            /// wraps the writes in BeginEdit and EndEdit so they commit as one edit.
            /// </summary>
            public static void UpdateTon13(string ma_ct, DataRowView r, DataRowView ph)
            {
                try
                {
                    // A Deleted row can't be read through its current version, so it is left
                    // alone.
                    if (r.Row.RowState == DataRowState.Deleted) return;
                    LoadOption();
                    if (JalroTra.Sys.Option.M_TON_KHO13 != "1")
                    {
                        r["ton13"] = DBNull.Value;
                        return;
                    }
                    // PXE and PXV need the header for ma_kho; without one the row is skipped
                    // instead of being queried with a blank ma_kho.
                    if ((ma_ct == "PXE" || ma_ct == "PXV") && ph == null) return;
                    String ms_vt = r["ma_vt"].ToString().Trim();
                    String ms_kho = "";
                    String ms_vv = r["ma_vv_i"].ToString().Trim();
                    String ms_lot = r["lot_nbr"].ToString().Trim();

                    // A blank ma_vt returns before BeginEdit, so GetTon13's null result for that
                    // case can't reach the Select below.
                    if (ms_vt == "") return;
                    r.BeginEdit();

                    switch (ma_ct)
                    {
                        case "PXE":
                        case "PXV":
                            ms_kho = ph["ma_kho"].ToString().Trim();
                            break;
                        default:
                            ms_kho = r["ma_kho_i"].ToString().Trim();
                            break;
                    }
                    // The lot is blanked for the query when lot tracking is off; the filter below
                    // also leaves lot out in that case.
                    if (JalroTra.Sys.Option.M_QL_LOT_CK != "1") ms_lot = "";
                    CodeItem item = new CodeItem(ms_kho, ms_vt, ms_vv, ms_lot);
                    DataTable dttonkho = GetTon13(item);

                    // The filter values are read again from the row with the same rules as the
                    // query keys, so the filter matches what was queried.
                    String rm_kho_i = "", rm_vt = "", rm_vv_i = "", rm_lotnbr = "", dvt = "";
                    switch (ma_ct)
                    {
                        case "PXE":
                        case "PXV":
                            rm_kho_i = ph["ma_kho"].ToString().Trim();
                            break;
                        default:
                            rm_kho_i = r["ma_kho_i"].ToString().Trim();
                            break;
                    }
                    rm_vt = r["ma_vt"].ToString().Trim();
                    rm_vv_i = r["ma_vv_i"].ToString().Trim();
                    rm_lotnbr = r["lot_nbr"].ToString().Trim();
                    dvt = r["dvt"].ToString().Trim();

                    String filter = "ma_kho LIKE '" + rm_kho_i.Replace("'", "''") + "' AND ma_vt LIKE '" + rm_vt.Replace("'", "''") + "' AND (ton_kho_vv = 0 OR ma_vv LIKE '" + rm_vv_i.Replace("'", "''") + "')";
                    if (JalroTra.Sys.Option.M_QL_LOT_CK == "1") filter += " AND lot_nbr LIKE '" + rm_lotnbr.Replace("'", "''") + "'";
                    if (JalroTra.Sys.Option.M_2DVT_CK == "1" && JalroTra.Sys.Option.M_TON_KHO13_2DVT != "3")
                        filter += " AND dvt LIKE '" + dvt.Replace("'", "''") + "'";
                    DataRow[] vale = dttonkho.Select(filter);

                    // As in the view overload, the first match wins, and no match sets only ton13
                    // to 0.
                    if (vale.Length > 0)
                    {
                        r["ton13"] = vale[0]["ton13"];
                        if (JalroTra.Sys.Option.M_2DVT_CK == "1" && JalroTra.Sys.Option.M_TON_KHO13_2DVT == "3")
                            r["ton13_dvt_hai"] = vale[0]["ton13_dvt_hai"];
                    }
                    else r["ton13"] = 0;
                    // EndEdit commits the proposed values. Unlike the view overload, AcceptChanges
                    // is not called here, so the row stays Modified.
                    r.EndEdit();
                }
                catch (Exception)
                {
                }
            }

            /// <summary>
            /// Runs GetListTon13 once for the item's four values, which may be single codes or
            /// ';'-joined lists. Missing keys read as "" through GetString, and an empty ma_vt
            /// returns null without a query.
            /// </summary>
            public static DataTable GetTon13(CodeItem item)
            {
                string ma_kho = item.GetString("ma_kho");
                string ma_vt = item.GetString("ma_vt");
                string ma_vv = item.GetString("ma_vv");
                string lot_nbr = item.GetString("lot_nbr");
                if (ma_vt == "") return null;
                // The first argument is 3 by default. With M_2DVT_CK "1", mode "1" selects 2 and
                // mode "3" selects 4, and any other mode keeps 3.
                string sSQL = "exec [GetListTon13] 3, @Ma_kho, @Ma_vt, @Ma_vv, @Lot_nbr;\n";
                if (JalroTra.Sys.Option.M_2DVT_CK == "1")
                {
                    switch (JalroTra.Sys.Option.M_TON_KHO13_2DVT)
                    {
                        case "1":
                            sSQL = "exec [GetListTon13] 2, @Ma_kho, @Ma_vt, @Ma_vv, @Lot_nbr;\n";
                            break;
                        case "3":
                            sSQL = "exec [GetListTon13] 4, @Ma_kho, @Ma_vt, @Ma_vv, @Lot_nbr;\n";
                            break;
                    }
                }
                SqlCommand sqlW = new SqlCommand(sSQL);
                // Values are sent as VarChar with size -1, the unlimited length, so long joined
                // lists go through whole.
                sqlW.Parameters.Add("@Ma_kho", SqlDbType.VarChar, -1).Value = ma_kho;
                sqlW.Parameters.Add("@Ma_vt", SqlDbType.VarChar, -1).Value = ma_vt;
                sqlW.Parameters.Add("@Ma_vv", SqlDbType.VarChar, -1).Value = ma_vv;
                sqlW.Parameters.Add("@Lot_nbr", SqlDbType.VarChar, -1).Value = lot_nbr;
                // Only the first table is returned. The matchers read ma_kho, ma_vt, ma_vv,
                // ton_kho_vv and ton13 from it, plus lot_nbr, dvt or ton13_dvt_hai depending on
                // the options.
                DataSet dsW = Sql.ExcuteReader(sqlW);
                return dsW.Tables[0];
            }
        }
    }
}
