/*
 * Runs a pricing calculation for one year and period through a stored procedure named by the
 * command record, then posts back the document rows it returns in its third result set, in batches
 * by document code. Run leads to Show, which collects filters in a dialog and runs the procedure
 * on a thread-pool thread while the UI thread advances a wait bar. When tinh_giatb is 2, Show
 * posts the returned rows, then shows up to three browse grids of the other result sets.
 * Extend_oBrowse_Command takes its filters from a dictionary, checks dates, then always posts,
 * with no dialog or grid. Both entry points create postStore before posting, because every Post
 * method reads its procedure name from it.
 */
using JalroTra;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
namespace Talbemex_ntxt
{
    /// <summary>
    /// Entry class that the host starts through Run; Extend_oBrowse_Command is a second entry that
    /// returns an error text instead of showing one.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Command record for the current menu id, loaded in Show; its store_proc, bar/bar2 and
        /// Vbrowse1/Ebrowse1 columns drive the procedure name, dialog title and grid layouts.
        /// </summary>
        private DataRow drCommandInfo;
        /// <summary>
        /// Start date of the chosen period, compared against the opening and closing-book dates
        /// before any calculation in Extend_oBrowse_Command.
        /// </summary>
        private DateTime _ngay_ct1;
        /// <summary>
        /// Public static, so every instance and outside code share the last value read from the
        /// M_NGAY_KY1 system variable.
        /// </summary>
        public static DateTime M_ngay_ct0;
        public static DateTime M_NGAY_DONG_SO;
        /// <summary>
        /// Browse field lists split from Vbrowse1 or Ebrowse1 on '|'; index 0, 1 and 2 feed
        /// ShowXuatAm, ShowCL and ShowCpNTXT in that order.
        /// </summary>
        private string[] _fields;
        /// <summary>
        /// Supplies the procedure names used by the Post methods; it must be assigned before
        /// ExecTalbemexNtxt runs, or each post fails and the exception is only logged.
        /// </summary>
        private PostStore postStore;
        /// <summary>
        /// Sets the namespace before Show so that base-class lookups done by the dialog and grids
        /// use this module's name.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "Talbemex_ntxt";
            Show(StartupBase.Menu_Id);
        }
        /// <summary>
        /// Runs the calculation and posting without UI; returns an empty string on success, or else
        /// a message in the language chosen by M_LAN, or the text of any exception caught.
        /// </summary>
        public string Extend_oBrowse_Command(Dictionary<string, object> dic)
        {
            try
            {
                // Overwrites the shared static menu id, so the command record read below, and any
                // later use of Menu_Id, refers to this fixed entry.
                StartupBase.Menu_Id = "08.01.13";
                // Year and period default to today's; a key that is present but not numeric sets
                // them to 0, because int.TryParse writes 0 on failure.
                int _nam = DateTime.Now.Year;
                int _ky1 = DateTime.Now.Month;
                string _ma_kho = string.Empty;
                string _tk_vt = string.Empty;
                string _ma_dvcs = string.Empty;
                object _ngay_gia_px = null;
                postStore= new PostStore();
                // Keys are matched after ToLower, so "NAM" and "nam" both set the year; unknown
                // keys are ignored and a repeated key keeps its last value.
                foreach (var value in dic)
                {
                    switch (value.Key.ToLower())
                    {
                        case "nam":
                            int.TryParse(value.Value.ToString(), out _nam);
                            break;
                        case "ky":
                            int.TryParse(value.Value.ToString(), out _ky1);
                            break;
                        case "ma_kho":
                            _ma_kho = value.Value.ToString().Trim();
                            break;
                        case "tk_vt":
                            _tk_vt = value.Value.ToString().Trim();
                            break;
                        case "ma_dvcs":
                            _ma_dvcs = value.Value.ToString().Trim();
                            break;
                        case "ngay_gia_px":
                            _ngay_gia_px = value.Value;
                            break;
                        default:
                            break;
                    }
                }
                _ngay_ct1 = NgayTC.StartOfPeriod(_nam, _ky1);
                M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
                M_NGAY_DONG_SO = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_DONG_SO");
                // The issue-price date is only changed when the caller passes a non-empty value;
                // an unparsable one stops the whole run with a message before any work is done.
                if (_ngay_gia_px != null && !string.IsNullOrEmpty(_ngay_gia_px.ToString()))
                {
                    object _date = _ngay_gia_px;
                    if (DateTime.TryParse(_date.ToString(), out DateTime s_date))
                        _date = s_date;
                    else
                        _date = null;
                    DateTime? _ngay_px = _date as DateTime?;
                    if (_ngay_px == null)
                        return StartupBase.M_LAN.Equals("V") ? "Ngày bắt đầu áp giá phiếu xuất tức thời không hợp lệ!" : "Date for applying current issuing cost is not valid!";
                    // The stored M_NGAY_GIA_PX option is updated only when its row already exists;
                    // if the query returns no row, nothing is inserted and the run goes on.
                    SqlCommand sqlCommand = new SqlCommand("SELECT value FROM options WHERE name = 'M_NGAY_GIA_PX'");
                    DataSet ds_opn = JalroTra.Sql.ExcuteReader(sqlCommand);
                    if (ds_opn.Tables.Count > 0 && ds_opn.Tables[0].Rows.Count > 0)
                    {
                        if (_date != null)
                        {
                            string updateSql = "UPDATE options SET value = @Ngay_px WHERE name = 'M_NGAY_GIA_PX'";
                            sqlCommand = new SqlCommand(updateSql);
                            // The date is stored as text in the current culture's short date
                            // format ("d"), not as a SQL date.
                            sqlCommand.Parameters.Add("@Ngay_px", SqlDbType.VarChar).Value = _ngay_px.Value.ToString("d");
                            JalroTra.Sql.ExcuteNonQuery(sqlCommand);
                        }

                    }
                }

                // A period that starts before the opening period, or before the closing-book date,
                // is refused; for example, with books closed through a date in period 3, period 2
                // is refused.
                if (_ngay_ct1 < NgayTC.GetStartDate(M_ngay_ct0))
                    return StartupBase.M_LAN.Equals("V") ? "Kỳ tính giá không hợp lệ!" : "Pricing period is invalid!";
                if (_ngay_ct1 < NgayTC.GetStartDate(M_NGAY_DONG_SO))
                    return StartupBase.M_LAN.Equals("V") ? "Số liệu đã khóa sổ không thể tính giá!" : "Data is locked, function cannot be execute!";
                // Item and group filters are passed as "%" so that every item is included, and
                // tk_vt gets a trailing "%" to match it as a prefix; warning is 1 and tinh_giatb
                // is 2.
                string storeProc = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id)["store_proc"].ToString().Trim();
                DataSet ds = GetDs(storeProc, _nam, _ky1, "%", "%", "%", "%", _tk_vt + "%", _ma_dvcs, _ma_kho, 1, 2);
                // Posting needs the procedure to return at least three result sets; with fewer,
                // ds.Tables[2] throws and the catch returns that message.
                ExecTalbemexNtxt(ds, null);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return string.Empty;
        }
        /// <summary>
        /// Calls the stored procedure on its own connection and fills one DataSet, whose tables
        /// follow the order of the procedure's result sets; Period1 and Period2 both get the same
        /// period, so only one period is covered.
        /// </summary>
        private DataSet GetDs(string store, int _nam, int _ky1, string _ma_vt, string _nh_vt1, string _nh_vt2, string _nh_vt3, string _tk_vt, string _ma_dvcs, string _ma_kho, int _warning,int _tinh_giatb)
        {
            DataSet ds = new DataSet();
            // Long connect and command timeouts (900000) are set because the calculation can run
            // far longer than the defaults.
            SqlConnection con = new SqlConnection(SysObj.M_ConnectString + ";Connect Timeout=900000");
            con.Open();
            SqlCommand cmd = new SqlCommand(store);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandTimeout = 900000;
            cmd.Connection = con;
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = _nam;
            cmd.Parameters.Add("@Period1", SqlDbType.Int).Value = _ky1;
            cmd.Parameters.Add("@Period2", SqlDbType.Int).Value = _ky1;
            cmd.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = _ma_vt;
            cmd.Parameters.Add("@Nh_vt1", SqlDbType.VarChar).Value = _nh_vt1;
            cmd.Parameters.Add("@Nh_vt2", SqlDbType.VarChar).Value = _nh_vt2;
            cmd.Parameters.Add("@Nh_vt3", SqlDbType.VarChar).Value = _nh_vt3;
            cmd.Parameters.Add("@Tk_vt", SqlDbType.VarChar).Value = _tk_vt;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs;
            cmd.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = _ma_kho;
            cmd.Parameters.Add("@Warning", SqlDbType.Int).Value = _warning;
            // tinh_giatb is passed as an int value on a VarChar parameter, so it reaches the
            // procedure as text such as "2".
            cmd.Parameters.Add("@Tinh_giatb", SqlDbType.VarChar).Value = _tinh_giatb;
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.Fill(ds);
            con.Close();
            return ds;
        }
        /// <summary>
        /// Sorts the stt_rec values of the third result set into one ';'-joined list per ma_ct code
        /// and posts each list with its own procedure; codes outside the eight cases are skipped.
        /// </summary>
        private void ExecTalbemexNtxt(DataSet ds, FrmWaiting waitFrm)
        {
            DataTable data = ds.Tables[2];
            // When a wait form is given, its bar is moved through fixed values, one after each
            // code's final post; the callers shown here pass null.
            if (waitFrm != null)
                waitFrm.Set(60000);
            string lstHDA = "";
            string lstPXD = "";
            string lstPXE = "";
            string lstPXV = "";
            string lstPNF = "";
            string lstHDX = "";
            string lstPND = "";
            string lstPXF = "";
            for (int i = 0; i < ds.Tables[2].Rows.Count; i++)
            {
                // ma_ct is trimmed and upper-cased, so " hda" is counted as HDA.
                switch (data.Rows[i]["ma_ct"].ToString().Trim().ToUpper())
                {
                    case "HDA":
                        // Each value is added with a leading ';', e.g. ";R1;R2"; once a list grows
                        // past 7000 characters it is posted at once and cleared, so no single call
                        // gets a much longer string.
                        lstHDA += ";" + data.Rows[i]["stt_rec"]?.ToString();
                        if (lstHDA.Length > 7000)
                        {
                            PostHDA(lstHDA);
                            lstHDA = "";
                        }
                        break;
                    case "PXD":
                        lstPXD += ";" + data.Rows[i]["stt_rec"]?.ToString();
                        if (lstPXD.Length > 7000)
                        {
                            PostPXD(lstPXD);
                            lstPXD = "";
                        }
                        break;
                    case "PXE":
                        lstPXE += ";" + data.Rows[i]["stt_rec"]?.ToString();
                        if (lstPXE.Length > 7000)
                        {
                            PostPXE(lstPXE);
                            lstPXE = "";
                        }
                        break;
                    case "PXV":
                        lstPXV += ";" + data.Rows[i]["stt_rec"]?.ToString();
                        if (lstPXV.Length > 7000)
                        {
                            PostPXV(lstPXV);
                            lstPXV = "";
                        }
                        break;
                    case "PNF":
                        lstPNF += ";" + data.Rows[i]["stt_rec"]?.ToString();
                        if (lstPNF.Length > 7000)
                        {
                            PostPNF(lstPNF);
                            lstPNF = "";
                        }
                        break;
                    case "HDX":
                        lstHDX += ";" + data.Rows[i]["stt_rec"]?.ToString();
                        if (lstHDX.Length > 7000)
                        {
                            PostHDX(lstHDX);
                            lstHDX = "";
                        }
                        break;
                    case "PND":
                        lstPND += ";" + data.Rows[i]["stt_rec"]?.ToString();
                        if (lstPND.Length > 7000)
                        {
                            PostPND(lstPND);
                            lstPND = "";
                        }
                        break;
                    case "PXF":
                        lstPXF += ";" + data.Rows[i]["stt_rec"]?.ToString();
                        if (lstPXF.Length > 7000)
                        {
                            PostPXF(lstPXF);
                            lstPXF = "";
                        }
                        break;
                    default:
                        break;
                }
            }
            // Posts whatever is left for each code after the loop; an empty list is skipped, so a
            // code with no rows never calls its procedure.
            if (!string.IsNullOrEmpty(lstHDA)) PostHDA(lstHDA);
            if (waitFrm != null)waitFrm.Set(60100);
            if (!string.IsNullOrEmpty(lstPXD)) PostPXD(lstPXD);
            if (waitFrm != null)waitFrm.Set(60200);
            if (!string.IsNullOrEmpty(lstPXE)) PostPXE(lstPXE);
            if (waitFrm != null)waitFrm.Set(60300);
            if (!string.IsNullOrEmpty(lstPXV)) PostPXV(lstPXV);
            if (waitFrm != null)waitFrm.Set(60400);
            if (!string.IsNullOrEmpty(lstPNF)) PostPNF(lstPNF);
            if (waitFrm != null)waitFrm.Set(60500);
            if (!string.IsNullOrEmpty(lstHDX)) PostHDX(lstHDX);
            if (waitFrm != null)waitFrm.Set(60700);
            if (!string.IsNullOrEmpty(lstPND)) PostPND(lstPND);
            if (waitFrm != null)waitFrm.Set(60800);
            if (!string.IsNullOrEmpty(lstPXF)) PostPXF(lstPXF);
            if (waitFrm != null)waitFrm.Set(60900);
            waitFrm?.Close();
        }
        /// <summary>
        /// Shows the filter dialog for the given menu id, runs the procedure in the background,
        /// posts when tinh_giatb is 2, and shows the result grids; the app is shut down afterwards
        /// unless it runs inside ZalnoVel.
        /// </summary>
        private void Show(string id)
        {
            this.drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, id);
            if (drCommandInfo == null) Application.Current.Shutdown();
            // Only commands whose ma_phan_he is "IN" may run; any other module shuts the
            // application down right away.
            if (!drCommandInfo["ma_phan_he"].ToString().Trim().Equals("IN")) { Application.Current.Shutdown(); return; }
            if (drCommandInfo != null && drCommandInfo.ItemArray.Length > 0)
            {
                int _nam;
                int _ky1;
                int _warning;
                M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
                M_NGAY_DONG_SO = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_DONG_SO");
                this._ngay_ct1 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_CT1");
                postStore = new PostStore();

                // A one-row table bound to the dialog as its DataContext; the dialog writes the
                // user's filter choices back into this row, which is read after it closes.
                DataTable dtLoc = new DataTable("Filter");
                dtLoc.Columns.Add("ma_vt");
                dtLoc.Columns.Add("nh_vt1");
                dtLoc.Columns.Add("nh_vt2");
                dtLoc.Columns.Add("nh_vt3");
                dtLoc.Columns.Add("tk_vt");
                dtLoc.Columns.Add("ma_dvcs");
                dtLoc.Columns.Add("ma_kho");
                dtLoc.Columns.Add("tinh_giatb", typeof(int));
                dtLoc.Columns.Add("warning", typeof(int));
                dtLoc.Columns.Add("ngay_gia_px", typeof(DateTime));
                // Defaults: empty item, group, account and warehouse filters, the user's ma_dvcs,
                // tinh_giatb 2, warning 1, and the stored issue-price date.
                dtLoc.Rows.Add(new object[] { "", "", "", "", "", StartupBase.SysObj.M_ma_dvcs, "", 2, 1,JalroTra.Sys.Option.M_NGAY_GIA_PX });

                Talbemex_ntxtLoc lo = new Talbemex_ntxtLoc();
                lo.DataContext = dtLoc;
                lo.Procedure = drCommandInfo["store_proc"].ToString();
                lo.Title = (StartupBase.M_LAN.Equals("V")) ? LorlaNor.SysFunc.Cat_Dau(drCommandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString());

                if (lo.ShowDialog())
                {
                    // Year and period are read from the dialog controls, not from the filter row,
                    // which has no columns for them.
                    _nam = Convert.ToInt32(lo.txtYear.Value);
                    _ky1 = Convert.ToInt32(lo.txtPeriod1.Value);
                    _warning = (int)dtLoc.Rows[0]["warning"];
                    string _ma_vt = dtLoc.Rows[0]["ma_vt"].ToString();
                    string _nh_vt1 = dtLoc.Rows[0]["nh_vt1"].ToString();
                    string _nh_vt2 = dtLoc.Rows[0]["nh_vt2"].ToString();
                    string _nh_vt3 = dtLoc.Rows[0]["nh_vt3"].ToString();
                    string _tk_vt = dtLoc.Rows[0]["tk_vt"].ToString();
                    string _ma_dvcs = dtLoc.Rows[0]["ma_dvcs"].ToString();
                    string _ma_kho = dtLoc.Rows[0]["ma_kho"].ToString();
                    int _tinh_giatb = (int)dtLoc.Rows[0]["tinh_giatb"];
                    // Item, group and account filters get a trailing "%" to match by prefix (an
                    // empty filter becomes "%", meaning all); ma_dvcs and ma_kho are only trimmed.
                    _ma_vt = _ma_vt.Trim() + "%";
                    _nh_vt1 = _nh_vt1.Trim() + "%";
                    _nh_vt2 = _nh_vt2.Trim() + "%";
                    _nh_vt3 = _nh_vt3.Trim() + "%";
                    _tk_vt = _tk_vt.Trim() + "%";
                    _ma_dvcs = _ma_dvcs.Trim();
                    _ma_kho = _ma_kho.Trim();

                    FrmWaiting waitFrm = new FrmWaiting(60600);
                    waitFrm.Show();
                    bool isSuccess = false;
                    bool isDone = false;
                    DataSet ds = new DataSet();
                    // The query runs on a thread-pool thread and hands back ds, isSuccess and
                    // isDone through the captured locals; an error is shown in a message box and
                    // leaves isSuccess false.
                    ThreadPool.QueueUserWorkItem(s =>
                    {
                        try
                        {
                            ds = GetDs(drCommandInfo["store_proc"].ToString(), _nam, _ky1, _ma_vt, _nh_vt1, _nh_vt2, _nh_vt3, _tk_vt, _ma_dvcs, _ma_kho, _warning,_tinh_giatb);
                            isSuccess = true;
                        }
                        catch (Exception ex)
                        {
                            ExMessageBox.Show(StartupBase.SysObj, ex.Message);
                        }
                        finally
                        {
                            isDone = true;
                        }
                    });
                    // The UI thread loops until the worker sets isDone, moving the bar up by one
                    // each pass until it reaches 60000, after which the loop just waits.
                    while (!isDone)
                    {
                        if (waitFrm.PBar.Value <= 60000)
                        {
                            waitFrm.Set(waitFrm.PBar.Value + 1);
                        }
                    }
                    // Posting is done only when the query succeeded and tinh_giatb is 2; it runs
                    // on the UI thread with no wait form.
                    if (isSuccess && _tinh_giatb == 2)/*Cập nhật tính giá xuất tức thời*/
                    {
                        ExecTalbemexNtxt(ds,null);
                    }
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        // Grid layouts come from Vbrowse1 when M_LAN is "V" and from Ebrowse1
                        // otherwise; each '|' part is one grid's field list.
                        _fields = drCommandInfo["Vbrowse1"].ToString().Split('|');
                        if (StartupBase.M_LAN != "V") _fields = drCommandInfo["Ebrowse1"].ToString().Split('|');
                        ShowXuatAm(ds.Tables[0]);
                        // The second grid needs more than two result sets, because the third holds
                        // the posted rows; the third grid uses the fourth set when there is one.
                        if (ds.Tables.Count > 2) ShowCL(ds.Tables[1]);
                        if (ds.Tables.Count > 3) ShowCpNTXT(ds.Tables[3]);
                    }
                    waitFrm.Close();
                    lo.Activate();
                    // The dialog is activated and told the run succeeded, even when the query
                    // failed and no grid was shown.
                    lo.Success();
                }
                lo.Close();
                // Outside a host process named ZalnoVel, the application closes when the dialog
                // ends.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Runs the HDA posting procedure, numbered version 22, with the ';'-joined stt_rec list;
        /// any error is logged and swallowed, so the other batches and codes still post.
        /// </summary>
        private void PostHDA(string lstHDA)
        {
            try
            {
                SqlConnection con = new SqlConnection(SysObj.M_ConnectString + ";Connect Timeout=900000");
                con.Open();
                // The procedure name comes from postStore, and ";22" selects numbered procedure 22
                // under that name in SQL Server.
                string strSql = "EXEC [dbo]." + postStore.PostProcedureHda + ";22 @Stt_rec";
                SqlCommand cmd = new SqlCommand(strSql);
                cmd.CommandType = CommandType.Text;
                cmd.Connection = con;
                // Substring(1) drops the leading ';', e.g. ";R1;R2" becomes "R1;R2"; callers never
                // pass an empty list here.
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = lstHDA.Substring(1);
                cmd.CommandTimeout = 900000;
                cmd.ExecuteNonQuery();
                con.Close();
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
        }
        /// <summary>
        /// Same steps as PostHDA, for PXD rows, using postStore.PostProcedurePxd.
        /// </summary>
        private void PostPXD(string lstPXD)
        {
            try
            {
                SqlConnection con = new SqlConnection(SysObj.M_ConnectString + ";Connect Timeout=900000");
                con.Open();
                string strSql = "EXEC [dbo]." + postStore.PostProcedurePxd + ";22 @Stt_rec";
                SqlCommand cmd = new SqlCommand(strSql);
                cmd.CommandType = CommandType.Text;
                cmd.Connection = con;
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = lstPXD.Substring(1);
                cmd.CommandTimeout = 900000;
                cmd.ExecuteNonQuery();
                con.Close();
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
        }
        /// <summary>
        /// Same steps as PostHDA, for PXE rows, using postStore.PostProcedurePxe.
        /// </summary>
        private void PostPXE(string lstPXE)
        {
            try
            {
                SqlConnection con = new SqlConnection(SysObj.M_ConnectString + ";Connect Timeout=900000");
                con.Open();
                string strSql = "EXEC [dbo]." + postStore.PostProcedurePxe + ";22 @Stt_rec";
                SqlCommand cmd = new SqlCommand(strSql);
                cmd.CommandType = CommandType.Text;
                cmd.Connection = con;
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = lstPXE.Substring(1);
                cmd.CommandTimeout = 900000;
                cmd.ExecuteNonQuery();
                con.Close();
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
        }
        /// <summary>
        /// Same steps as PostHDA, for PXV rows, using postStore.PostProcedurePxv.
        /// </summary>
        private void PostPXV(string lstPXV)
        {
            try
            {
                SqlConnection con = new SqlConnection(SysObj.M_ConnectString + ";Connect Timeout=900000");
                con.Open();
                string strSql = "EXEC [dbo]." + postStore.PostProcedurePxv + ";22 @Stt_rec";
                SqlCommand cmd = new SqlCommand(strSql);
                cmd.CommandType = CommandType.Text;
                cmd.Connection = con;
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = lstPXV.Substring(1);
                cmd.CommandTimeout = 900000;
                cmd.ExecuteNonQuery();
                con.Close();
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
        }
        /// <summary>
        /// Same steps as PostHDA, for PNF rows, using postStore.PostProcedurePnf.
        /// </summary>
        private void PostPNF(string lstPNF)
        {
            try
            {
                SqlConnection con = new SqlConnection(SysObj.M_ConnectString + ";Connect Timeout=900000");
                con.Open();
                string strSql = "EXEC [dbo]." + postStore.PostProcedurePnf + ";22 @Stt_rec";
                SqlCommand cmd = new SqlCommand(strSql);
                cmd.CommandType = CommandType.Text;
                cmd.Connection = con;
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = lstPNF.Substring(1);
                cmd.CommandTimeout = 900000;
                cmd.ExecuteNonQuery();
                con.Close();
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
        }
        /// <summary>
        /// Same steps as PostHDA, for HDX rows, using postStore.PostProcedureHdx.
        /// </summary>
        private void PostHDX(string lstHDX)
        {
            try
            {
                SqlConnection con = new SqlConnection(SysObj.M_ConnectString + ";Connect Timeout=900000");
                con.Open();
                string strSql = "EXEC [dbo]." + postStore.PostProcedureHdx + ";22 @Stt_rec";
                SqlCommand cmd = new SqlCommand(strSql);
                cmd.CommandType = CommandType.Text;
                cmd.Connection = con;
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = lstHDX.Substring(1);
                cmd.CommandTimeout = 900000;
                cmd.ExecuteNonQuery();
                con.Close();
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
        }
        /// <summary>
        /// Same steps as PostHDA, for PND rows, using postStore.PostProcedurePnd.
        /// </summary>
        private void PostPND(string lstPND)
        {
            try
            {
                SqlConnection con = new SqlConnection(SysObj.M_ConnectString + ";Connect Timeout=900000");
                con.Open();
                string strSql = "EXEC [dbo]." + postStore.PostProcedurePnd + ";22 @Stt_rec";
                SqlCommand cmd = new SqlCommand(strSql);
                cmd.CommandType = CommandType.Text;
                cmd.Connection = con;
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = lstPND.Substring(1);
                cmd.CommandTimeout = 900000;
                cmd.ExecuteNonQuery();
                con.Close();
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
        }
        /// <summary>
        /// Same steps as PostHDA, for PXF rows, using postStore.PostProcedurePxf.
        /// </summary>
        private void PostPXF(string lstPXF)
        {
            try
            {
                SqlConnection con = new SqlConnection(SysObj.M_ConnectString + ";Connect Timeout=900000");
                con.Open();
                string strSql = "EXEC [dbo]." + postStore.PostProcedurePxf + ";22 @Stt_rec";
                SqlCommand cmd = new SqlCommand(strSql);
                cmd.CommandType = CommandType.Text;
                cmd.Connection = con;
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = lstPXF.Substring(1);
                cmd.CommandTimeout = 900000;
                cmd.ExecuteNonQuery();
                con.Close();
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
        }
        /// <summary>
        /// Shows the first result set in a modal grid laid out by _fields[0]; an empty table or no
        /// layout shows nothing.
        /// </summary>
        private void ShowXuatAm(DataTable dataTable)
        {
            if (dataTable == null || dataTable.Rows.Count == 0) return;
            if (_fields.Length == 0) return;
            string fieldsBrowse = _fields[0];
            FormBrowse frm = new FormBrowse(StartupBase.SysObj, dataTable.DefaultView, fieldsBrowse);
            frm.frmBrw.Title = SysFunc.Cat_Dau("Các phiếu xuất khi kho không còn vật tư");
            frm.frmBrw.ActiveMainForm = false;
            // The suffix "_1" gives this grid its own language id, separate from the "_2" and "_3"
            // grids.
            frm.frmBrw.LanguageID = this.GetType().Namespace + "_1";
            frm.ShowDialog();
        }
        /// <summary>
        /// Shows the second result set with layout _fields[1]; it is skipped when fewer than two
        /// layouts were configured.
        /// </summary>
        private void ShowCL(DataTable dataTable)
        {
            if (dataTable == null || dataTable.Rows.Count == 0) return;
            if (_fields.Length < 2) return;
            string fieldsBrowse = _fields[1];
            FormBrowse frm = new FormBrowse(StartupBase.SysObj, dataTable.DefaultView, fieldsBrowse);
            frm.frmBrw.Title = SysFunc.Cat_Dau("Danh sách vật tư chênh lệch NTXT và tồn kho");
            frm.frmBrw.ActiveMainForm = false;
            frm.frmBrw.LanguageID = this.GetType().Namespace + "_2";
            frm.ShowDialog();
        }
        /// <summary>
        /// Shows the fourth result set with layout _fields[2]; it is skipped when fewer than three
        /// layouts were configured.
        /// </summary>
        private void ShowCpNTXT(DataTable dataTable)
        {
            if (dataTable == null || dataTable.Rows.Count == 0) return;
            if (_fields.Length < 3) return;
            string fieldsBrowse = _fields[2];
            FormBrowse frm = new FormBrowse(StartupBase.SysObj, dataTable.DefaultView, fieldsBrowse);
            frm.frmBrw.Title = SysFunc.Cat_Dau("Danh sách vật tư có chi phí cho phiếu nhập đã xuất hết");
            frm.frmBrw.ActiveMainForm = false;
            frm.frmBrw.LanguageID = this.GetType().Namespace + "_3";
            frm.ShowDialog();
        }
    }
}
