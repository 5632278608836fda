/*
 * Runs a per-period stored procedure and then, for each row it returns, a posting procedure chosen
 * by that row's ma_ct. Run calls Show, which loads command info and options into static fields and
 * opens the PelmetroddLoc filter dialog on a one-row table. On OK it calls GetDs, posts the rows
 * in parallel on the thread pool when tinh_giatb is 2, and shows browse windows for two more
 * result tables when dk_cl is nonzero. Extend_oBrowse_Command is a dialog-free path: it takes
 * filters from a dictionary, checks the period, calls GetDs with fixed flags and posts the rows
 * one by one through ExecPelmeTrodd. YearConverter shifts an integer by one for display.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using System.Windows;
using System.Threading;

using Pelmetrodd;
using JalroTra;
using LorlaNor.SM.FormBrowse;
using LorlaNor;

namespace Pelmetrodd
{
    /// <summary>
    /// The static M_ fields are reloaded by Show and Extend_oBrowse_Command, so every instance
    /// reads whichever values were loaded last.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Command row for the current menu id; Show reads store_proc, bar, bar2, Vbrowse1,
        /// Ebrowse1 and Title from it.
        /// </summary>
        private DataRow drCommandInfo;
        /// <summary>
        /// First day of the pricing period; Extend_oBrowse_Command compares it with the start date
        /// and the lock date, while Show only overwrites it from M_NGAY_CT1.
        /// </summary>
        private DateTime _ngay_ct1;
        /// <summary>
        /// Receives the parsed M_NGAY_GIA_PX option in Show; keeps its default value when that
        /// option does not parse.
        /// </summary>
        private DateTime _ngay_gia_px;
        public static DateTime M_ngay_ct0;
        public static DateTime M_NGAY_DONG_SO;
        public static string M_QL_LOT_CK;
        public static string M_GIA_VT;
        /// <summary>
        /// These two start as empty strings, so any read before Show runs gets "" rather than null.
        /// </summary>
        public static string M_AP_PX = "";
        public static string M_TK_CL_VT = "";

        /// <summary>
        /// Namespace is set before Show, and Show uses whatever Menu_Id already holds.
        /// </summary>
        public override void Run()
        {
            Namespace = "Pelmetrodd";
            Show(Menu_Id);
        }
        /// <summary>
        /// Returns an empty string on success and a user message otherwise; every exception is
        /// caught and returned as its Message, so callers never see a throw.
        /// </summary>
        public string Extend_oBrowse_Command(Dictionary<string, object> dic)
        {
            try
            {
                // Fixed id, so the GetCommandInfo call further down reads this command's
                // store_proc.
                Menu_Id = "08.01.12";
                // Year and period default to today's, but a key whose value does not parse sets
                // them to 0, because int.TryParse writes 0 on failure; for example "nam" = "abc"
                // gives nam = 0.
                int nam = DateTime.Now.Year;
                int ky = DateTime.Now.Month;
                string _ma_kho = string.Empty;
                string _tk_vt = string.Empty;
                string _nh_vt1 = string.Empty;
                string _ht_cl = string.Empty;
                string _ma_dvcs = string.Empty;
                object value = null;
                foreach (var item in dic)
                {
                    // Keys are matched in lower case, so "TK_VT" and "tk_vt" both land here;
                    // unknown keys are ignored, and a null value throws and comes back as the
                    // error message.
                    switch (item.Key.ToLower())
                    {
                        case "tk_vt":
                            _tk_vt = item.Value.ToString().Trim();
                            break;
                        case "ht_cl":
                            _ht_cl = item.Value.ToString().Trim();
                            break;
                        case "nam":
                            int.TryParse(item.Value.ToString(), out nam);
                            break;
                        case "ky":
                            int.TryParse(item.Value.ToString(), out ky);
                            break;
                        case "ma_kho":
                            _ma_kho = item.Value.ToString().Trim();
                            break;
                        // This value is stored in _nh_vt1 but passed in GetDs's _tk_cl_vt
                        // position, so it reaches @Tk_cl_vt_loc without a "%" suffix.
                        case "tk_ht_cl":
                            _nh_vt1 = item.Value.ToString().Trim();
                            break;
                        case "ma_dvcs":
                            _ma_dvcs = item.Value.ToString().Trim();
                            break;

                        // Kept as an object and checked after the loop, so an absent key and an
                        // empty value both skip the option update.
                        case "ngay_gia_px":
                            value = item.Value;
                            break;
                    }
                }
                
                // Start date of the requested period, computed by LorlaNor.NgayTC from year and
                // period; both date checks below use it.
                _ngay_ct1 = LorlaNor.NgayTC.StartOfPeriod(nam, ky);
                // Reloaded on every call so the checks use current system values; a value that is
                // not a DateTime makes the cast throw, and the message is returned.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_NGAY_DONG_SO = (DateTime)SysObj.GetSysVar("M_NGAY_DONG_SO");
                if (value != null && !string.IsNullOrEmpty(value.ToString()))
                {
                    object _Ngay_gia_px;
                    // Text that is not a date, such as "abc", returns the invalid-date message
                    // before any option is written.
                    if (DateTime.TryParse(value.ToString(), out DateTime Ngay_gia_px))
                        _Ngay_gia_px = Ngay_gia_px;
                    else _Ngay_gia_px = null;
                    if (_Ngay_gia_px == null)
                        return M_LAN.Equals("V") ? "Ngày bắt đầu áp giá phiếu xuất tức thời không hợp lệ!" : "Date for applying current issuing cost is not valid!";
                    // The option row is read first, and the UPDATE runs only when that row exists;
                    // a missing M_NGAY_GIA_PX row is not created.
                    SqlCommand cmd = new SqlCommand("SELECT value FROM options WHERE name = 'M_NGAY_GIA_PX'");
                    DataSet dsOption = Sql.ExcuteReader(cmd);
                    if (dsOption.Tables.Count > 0 && dsOption.Tables[0].Rows.Count > 0)
                    {
                        // Always true here, since a null value returned above.
                        if (_Ngay_gia_px != null)
                        {
                            string sql = "UPDATE options SET value = @Ngay_px WHERE name = 'M_NGAY_GIA_PX'";
                            cmd = new SqlCommand(sql);
                            // Written as the short-date string of the current culture, the format
                            // that DateTime.TryParse in Show reads back.
                            cmd.Parameters.Add("@Ngay_px", SqlDbType.VarChar).Value = Ngay_gia_px.ToString("d");
                            Sql.ExcuteNonQuery(cmd);
                        }
                    }
                }

                // A period starting before the date LorlaNor.NgayTC derives from M_NGAY_KY1 is
                // rejected.
                if (_ngay_ct1 < LorlaNor.NgayTC.GetStartDate(M_ngay_ct0))
                    return M_LAN.Equals("V") ? "Kỳ tính giá không hợp lệ!" : "Pricing period is invalid!";
                // A period starting before the lock date M_NGAY_DONG_SO is rejected, so locked
                // data is never recomputed.
                if (_ngay_ct1 < M_NGAY_DONG_SO)
                    return M_LAN.Equals("V") ? "Số liệu đã khóa sổ không thể tính giá!" : "Data is locked, function cannot be execute!";
                // A missing command row throws here, and the catch below turns that into the
                // returned message.
                string store = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id)["store_proc"].ToString().Trim();
                // Unset filters become "%", for example an empty ma_kho gives "%". The flags are
                // fixed to nh_sc 0, dk_cl 1 and tinh_giatb 2.
                DataSet ds = GetDs(store, nam, ky, _ma_kho + "%", "%", _tk_vt + "%"
                        , _nh_vt1, "%", "%", "%", _ma_dvcs, "%", "%",
                        0, 1, 2);
                // Posts the rows one after another on this thread, with no progress window.
                ExecPelmeTrodd(ds, null);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return string.Empty;
        }

        /// <summary>
        /// Runs the stored procedure on its own connection and loads every result set into one
        /// DataSet. Callers take the last table as the posting list, and Show also reads the
        /// second-last and third-last tables.
        /// </summary>
        private DataSet GetDs(string store, int _nam, int _ky
            , string _ma_kho, string _ma_vt, string _tk_vt, string _tk_cl_vt
            , string _nh_vt1, string _nh_vt2, string _nh_vt3, string _ma_dvcs
            , string _ma_vv, string _ma_lot, int _nh_sc, int _dk_cl, int _tinh_giatb)
        {
            DataSet _ds = new DataSet();
            // Connect Timeout is appended to the configured connection string, and CommandTimeout
            // below uses the same number of seconds.
            SqlConnection con = new SqlConnection(SysObj.M_ConnectString + ";Connect Timeout=900000");
            con.Open();

            SqlCommand cmd = new SqlCommand(store);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Connection = con;
            cmd.CommandTimeout = 900000;

            // Start and end period and year get the same values, so the procedure covers exactly
            // one period.
            cmd.Parameters.Add("@Period1", SqlDbType.Int).Value = _ky;
            cmd.Parameters.Add("@Year1", SqlDbType.Int).Value = _nam;
            cmd.Parameters.Add("@Period2", SqlDbType.Int).Value = _ky;
            cmd.Parameters.Add("@Year2", SqlDbType.Int).Value = _nam;
            cmd.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = _ma_kho;
            cmd.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = _ma_vt;
            cmd.Parameters.Add("@Tk_vt", SqlDbType.VarChar).Value = _tk_vt;
            cmd.Parameters.Add("@Tk_cl_vt_loc", SqlDbType.VarChar).Value = _tk_cl_vt;
            cmd.Parameters.Add("@Nh_vt1", SqlDbType.VarChar).Value = _nh_vt1;
            cmd.Parameters.Add("@Nh_vt2", SqlDbType.VarChar).Value = _nh_vt2;
            cmd.Parameters.Add("@Nh_vt3", SqlDbType.VarChar).Value = _nh_vt3;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs;
            cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = _ma_vv;
            cmd.Parameters.Add("@ma_lot", SqlDbType.VarChar).Value = _ma_lot;
            cmd.Parameters.Add("@Nh_sc", SqlDbType.VarChar).Value = _nh_sc;
            cmd.Parameters.Add("@Dk_cl", SqlDbType.VarChar).Value = _dk_cl;
            cmd.Parameters.Add("@Tinh_giatb", SqlDbType.VarChar).Value = _tinh_giatb;

            string cn = SysObj.SqlString(cmd);

            SqlDataAdapter ada = new SqlDataAdapter(cmd);
            // Fill adds one table per result set, in the order the procedure returns them.
            ada.Fill(_ds);
            con.Close();
            return _ds;
        }

        /// <summary>
        /// Sequential form of the thread-pool loop in Show: each row of the last table whose ma_ct
        /// matches a PostStore procedure name runs that procedure with the row's stt_rec.
        /// </summary>
        private void ExecPelmeTrodd(DataSet ds, FrmWaiting waitFrm)
        {
            DataTable dt = ds.Tables[ds.Tables.Count - 1];
            PostStore postStore = new PostStore();



            for (int indexExec = 0; indexExec < ds.Tables[ds.Tables.Count - 1].Rows.Count; indexExec++)
            {
                int iVt = indexExec;
                string strPost = "";
                // Trimmed and upper-cased, so " pxd" matches PXD; a code with no case leaves
                // strPost empty and the row is skipped.
                switch (dt.Rows[iVt]["ma_ct"].ToString().Trim().ToUpper())
                {
                    case "HDA":
                        strPost = "EXEC [dbo]." + postStore.HDA + " @Stt_rec, 1";
                        break;
                    case "PXD":
                        strPost = "EXEC [dbo]." + postStore.PXD + " @Stt_rec, 1";
                        break;
                    case "PXE":
                        strPost = "EXEC [dbo]." + postStore.PXE + " @Stt_rec, 1";
                        break;
                    case "PNF":
                        strPost = "EXEC [dbo]." + postStore.PNF + " @Stt_rec, 1";
                        break;
                    case "HDX":
                        strPost = "EXEC [dbo]." + postStore.HDX + " @Stt_rec, 1";
                        break;
                    case "PND":
                        strPost = "EXEC [dbo]." + postStore.PND + " @Stt_rec, 1";
                        break;
                    case "PXF":
                        // PXF gets only @Stt_rec, while every other code also passes 1.
                        strPost = "EXEC [dbo]." + postStore.PXF + " @Stt_rec";
                        break;
                }
                if (string.IsNullOrEmpty(strPost))
                    continue;

                // Each row gets its own connection, which is closed after its command.
                SqlConnection con = new SqlConnection(SysObj.M_ConnectString + ";Connect Timeout=900000");
                con.Open();

                SqlCommand cmd = new SqlCommand(strPost);
                cmd.CommandType = CommandType.Text;
                cmd.Connection = con;

                // stt_rec goes to the procedure as a Char parameter.
                cmd.Parameters.Add("@Stt_rec", SqlDbType.Char).Value = ds.Tables[ds.Tables.Count - 1].Rows[indexExec]["stt_rec"];

                cmd.CommandTimeout = 900000;
                cmd.ExecuteNonQuery();
                con.Close();
            }
        
               
        }

        /// <summary>
        /// Drives the interactive flow: validate the command, load options, collect filters,
        /// compute, post, then show the result tables.
        /// </summary>
        private void Show(string id)
        {
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);
            // Without a command row for this id, the whole WPF application shuts down.
            if (drCommandInfo == null)
            {
                Application.Current.Shutdown();
                return;
            }
            // Kiem tra phan he su dung
            if (!drCommandInfo["ma_phan_he"].ToString().Trim().Equals("IN"))
            {
                // Any module code other than "IN" also ends the application.
                Application.Current.Shutdown();
                return;
            }

            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
                return;

            // nap cac bien su dung chung
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_DONG_SO = (DateTime)SysObj.GetSysVar("M_NGAY_DONG_SO");
            // Options are trimmed strings kept in static fields.
            M_AP_PX = SysObj.GetOption("M_AP_PX").ToString().Trim();
            M_TK_CL_VT = SysObj.GetOption("M_TK_CL_VT").ToString().Trim();
            M_QL_LOT_CK = SysObj.GetOption("M_QL_LOT_CK").ToString().Trim();
            M_GIA_VT = SysObj.GetOption("M_GIA_VT").ToString().Trim();
            _ngay_ct1 = (DateTime)SysObj.GetSysVar("M_NGAY_CT1");
            // A value that does not parse becomes null and goes into the ngay_gia_px column of the
            // filter row.
            object value = SysObj.GetOption("M_NGAY_GIA_PX");
            if (DateTime.TryParse(value.ToString(), out _ngay_gia_px))
                value = _ngay_gia_px;
            else value = null;
            // Single-row table used as the dialog's DataContext; the dialog edits row 0 in place
            // and it is read back after ShowDialog.
            DataTable dt = new DataTable("Filter");
            dt.Columns.Add("ma_kho");
            dt.Columns.Add("ma_vt");
            dt.Columns.Add("tk_vt");
            dt.Columns.Add("tk_cl_vt");
            dt.Columns.Add("nh_vt1");
            dt.Columns.Add("nh_vt2");
            dt.Columns.Add("nh_vt3");
            dt.Columns.Add("ma_dvcs");
            dt.Columns.Add("ma_vv");
            dt.Columns.Add("ma_lot");
            dt.Columns.Add("nh_sc", typeof(int));
            dt.Columns.Add("dk_cl", typeof(int));
            dt.Columns.Add("tinh_giatb", typeof(int));
            dt.Columns.Add("ngay_gia_px", typeof(DateTime));
            // Defaults are empty filters, the current ma_dvcs from SysObj, nh_sc 0, dk_cl 1 and
            // tinh_giatb 2.
            dt.Rows.Add("", "", "", "", "", "", "", SysObj.M_ma_dvcs, "", "", 0, 1, 2, value);

            int period1, year1;
            string ma_kho, ma_vt, tk_vt, tk_cl_vt, nh_vt1, nh_vt2, nh_vt3, ma_dvcs, ma_vv, ma_lot;
            int nh_sc, dk_cl, tinh_giatb;
            PelmetroddLoc frmLoc = new PelmetroddLoc { DataContext = dt };

            frmLoc.Procedure = drCommandInfo["store_proc"].ToString();
            frmLoc.Title = M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau(drCommandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString());
            if (frmLoc.ShowDialog())
            {
                // Period and year come from the dialog's controls, not from the filter table.
                period1 = Convert.ToInt32(frmLoc.txtPeriod1.Value);
                year1 = Convert.ToInt32(frmLoc.txtYear1.Value);
                ma_kho = dt.Rows[0]["ma_kho"].ToString();
                ma_vt = dt.Rows[0]["ma_vt"].ToString();
                tk_vt = dt.Rows[0]["tk_vt"].ToString();
                tk_cl_vt = dt.Rows[0]["tk_cl_vt"].ToString();
                nh_vt1 = dt.Rows[0]["nh_vt1"].ToString();
                nh_vt2 = dt.Rows[0]["nh_vt2"].ToString();
                nh_vt3 = dt.Rows[0]["nh_vt3"].ToString();
                ma_dvcs = dt.Rows[0]["ma_dvcs"].ToString();
                ma_vv = dt.Rows[0]["ma_vv"].ToString();
                ma_lot = dt.Rows[0]["ma_lot"].ToString();
                // The int casts rely on these typed columns still holding values after the dialog
                // closes.
                nh_sc = (int)dt.Rows[0]["nh_sc"];
                dk_cl = (int)dt.Rows[0]["dk_cl"];
                tinh_giatb = (int)dt.Rows[0]["tinh_giatb"];


                // Trimmed, with "%" appended to every filter except tk_cl_vt and ma_dvcs; for
                // example " K1 " becomes "K1%".
                ma_kho = ma_kho.Trim() + "%";
                ma_vt = ma_vt.Trim() + "%";
                tk_vt = tk_vt.Trim() + "%";
                tk_cl_vt = tk_cl_vt.Trim();
                nh_vt1 = nh_vt1.Trim() + "%";
                nh_vt2 = nh_vt2.Trim() + "%";
                nh_vt3 = nh_vt3.Trim() + "%";
                ma_dvcs = ma_dvcs.Trim();
                ma_vv = ma_vv.Trim() + "%";
                ma_lot = ma_lot.Trim() + "%";

                DataTable dtChenhLech, dtXuatDieuChinh;
                // The finally block closes the wait form even when GetDs or posting throws.
                FrmWaiting frWating = new FrmWaiting(100);
                frWating.Show();
                DataSet ds = new DataSet();
                try
                {
                ds = GetDs(drCommandInfo["store_proc"].ToString(), year1, period1
                    , ma_kho, ma_vt, tk_vt, tk_cl_vt,
                   nh_vt1, nh_vt2, nh_vt3, ma_dvcs, ma_vv, ma_lot,
                   nh_sc, dk_cl, tinh_giatb);

                PostStore postStore = new PostStore();


                // Rows are posted only when tinh_giatb is 2.
                if (tinh_giatb == 2)
                {
                    DataTable PostList = ds.Tables[ds.Tables.Count - 1];
                    frWating.pgValue = PostList.Rows.Count; // was SetMax(...): pgValue sets the bar maximum
                    frWating.pgValue = PostList.Rows.Count;
                    // The bar starts at a quarter of the row count; 40 rows start it at 10.
                    frWating.Set(PostList.Rows.Count / 4);

                    // One unset event per row; the wait loop below blocks on each one.
                    ManualResetEvent[] doneEvents = new ManualResetEvent[PostList.Rows.Count];
                    Exception postError = null;

                    for (int indexPost = 0; indexPost < ds.Tables[ds.Tables.Count - 1].Rows.Count; indexPost++)
                    {
                        // Copy of the loop counter for the lambda; a for-loop variable is shared
                        // by every iteration's closure and would hold the final count by the time
                        // the work runs.
                        int iVt = indexPost;
                        doneEvents[iVt] = new ManualResetEvent(false);
                        string strPost = "";
                        switch (PostList.Rows[iVt]["ma_ct"].ToString().Trim().ToUpper())
                        {
                            case "HDA":
                                strPost = "EXEC [dbo]." + postStore.HDA + " @Stt_rec, 1";
                                break;
                            case "PXD":
                                strPost = "EXEC [dbo]." + postStore.PXD + " @Stt_rec, 1";
                                break;
                            case "PXE":
                                strPost = "EXEC [dbo]." + postStore.PXE + " @Stt_rec, 1";
                                break;
                            case "PNF":
                                strPost = "EXEC [dbo]." + postStore.PNF + " @Stt_rec, 1";
                                break;
                            case "HDX":
                                strPost = "EXEC [dbo]." + postStore.HDX + " @Stt_rec, 1";
                                break;
                            case "PND":
                                strPost = "EXEC [dbo]." + postStore.PND + " @Stt_rec, 1";
                                break;
                            case "PXF":
                                strPost = "EXEC [dbo]." + postStore.PXF + " @Stt_rec";
                                break;
                        }
                        if (string.IsNullOrEmpty(strPost))
                        {
                            // Rows without a procedure set their event at once, so the wait loop
                            // does not block on them.
                            doneEvents[iVt].Set();
                            continue;
                        }



                        // Each row runs on a thread-pool thread with its own connection, so rows
                        // run concurrently and in no fixed order.
                        ThreadPool.QueueUserWorkItem((s) =>
                        {
                            try
                            {
                            Console.WriteLine($"Begin thread with stt_rec = {PostList.Rows[iVt]["stt_rec"]}");
      
                            SqlConnection con = new SqlConnection(SysObj.M_ConnectString + ";Connect Timeout=900000");
                            con.Open();

                            SqlCommand cmd = new SqlCommand(strPost);
                            cmd.CommandType = CommandType.Text;
                            cmd.Connection = con;

                            cmd.Parameters.Add("@Stt_rec", SqlDbType.Char).Value = PostList.Rows[iVt]["stt_rec"];

                            cmd.CommandTimeout = 900000;
                            cmd.ExecuteNonQuery();
                            con.Close();
                            }
                            catch (Exception ex)
                            {
                                // Only the first exception is kept; later ones are dropped.
                                Interlocked.CompareExchange(ref postError, ex, null);
                            }
                            finally
                            {
                                // Set in finally so each event is signalled whether the post
                                // succeeded or failed.
                                doneEvents[iVt].Set();
                            }

                        });


                    }

                    // Waits in row order and shows the larger of i and a quarter of the count;
                    // with 40 rows, i from 0 to 9 shows 10 and then i.
                    for (int i = 0; i < PostList.Rows.Count; i++)
                    {
                        frWating.Set(i < PostList.Rows.Count / 4 ? (PostList.Rows.Count / 4) : i);
                        int iVt = i;
                        doneEvents[iVt].WaitOne();
                    }
                    // After all rows finish, the first stored error is thrown, which closes the
                    // wait form and leaves Show before the browses and Success.
                    if (postError != null)
                        throw postError;
                }
                }
                finally
                {
                    frWating.Close();
                }
                // Tables are taken counting from the end of the DataSet, so the posting list stays
                // last.
                if (dk_cl != 0)
                {
                    dtChenhLech = ds.Tables[ds.Tables.Count - 3]; // hóa đơn chêch
                    if (dtChenhLech.Rows.Count > 0)
                    {
                        string _browse_temp = string.Empty;
                        // M_LAN "V" selects the Vbrowse1 layout; any other value selects Ebrowse1.
                        switch (StartupBase.M_LAN)
                        {
                            case "V":
                                _browse_temp = drCommandInfo["Vbrowse1"].ToString();
                                break;
                            default:
                                _browse_temp = drCommandInfo["Ebrowse1"].ToString();
                                break;
                        }

                        FormBrowse frmBrw = new FormBrowse(SysObj, dtChenhLech.DefaultView, _browse_temp);
                        // Fixed title and LanguageID Pelmetrodd_2 for the third-last table.
                        frmBrw.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Phiếu xuất chênh lệch thiếu tài khoản");
                        frmBrw.frmBrw.ActiveMainForm = false;
                        frmBrw.frmBrw.LanguageID = "Pelmetrodd_2";
                        frmBrw.ShowDialog();
                    }
                    // The second-last table uses the command's Title column and LanguageID
                    // Pelmetrodd_1.
                    dtXuatDieuChinh = ds.Tables[ds.Tables.Count - 2];
                    if (dtXuatDieuChinh.Rows.Count > 0)
                    {
                        string _browse_temp = string.Empty;
                        switch (StartupBase.M_LAN)
                        {
                            case "V":
                                _browse_temp = drCommandInfo["Vbrowse1"].ToString();
                                break;
                            default:
                                _browse_temp = drCommandInfo["Ebrowse1"].ToString();
                                break;
                        }

                        FormBrowse frmBrw = new FormBrowse(SysObj, dtXuatDieuChinh.DefaultView, _browse_temp);
                        frmBrw.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
                        frmBrw.frmBrw.ActiveMainForm = false;
                        frmBrw.frmBrw.LanguageID = "Pelmetrodd_1";
                        frmBrw.ShowDialog();
                    }
                }


                // Reached only when the dialog was accepted and nothing threw.
                frmLoc.Success();
            }
            // Reached after a cancel as well as after a finished run.
            frmLoc.Close();
        }

    }

    /// <summary>
    /// Shows a stored integer plus one and subtracts one on the way back; for example 5 is shown as
    /// 6, and 6 is stored as 5.
    /// </summary>
    [System.Windows.Data.ValueConversion(typeof(int), typeof(int))]
    internal class YearConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The direct cast throws for a value that is not a boxed int.
            return (int)value + 1;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Text that is not an integer, such as "abc", is returned unchanged.
            if (int.TryParse(value.ToString(), out int int_value))
                return int_value - 1;
            return value;
        }
    }
}
