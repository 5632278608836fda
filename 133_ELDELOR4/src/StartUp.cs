/*
 * Runs the voucher browse module: Run reads system options, loads the command row for the menu and
 * shows FrmLoc modally. FrmLoc's OK calls CallGridVouchers with isFirstLoad true, which runs the
 * command's stored procedure and shows its second result table in a FormBrowse grid. It also
 * stores the first result table in DataSourceReport as tbDetail, next to the tbInfo table FrmLoc
 * wrote. The SqlCommand, browse form, search form and report style are kept in static fields, so
 * Ctrl+R can reload the open grid and F7 can preview the report. Footer totals are computed only
 * over rows whose Stt_rec is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LorlaNor.SM.FormBrowse;

using System.Data;
using System.Data.SqlClient;
using JalroTra;
using SmReport;

namespace ELDELOR4
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// The command row for Menu_Id supplies store_proc, rep_file, the bar/bar2 titles and the
        /// Vbrowse/Ebrowse layouts. It is null when no command is found, and then no form is
        /// opened.
        /// </summary>
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static string M_MA_NT0 = "";
        public static int M_ROUND_GIA = 0;
        public static int M_ROUND_GIA_NT = 0;
        public static string M_MA_DVCS = "";
        public static string M_MA_CT = "'HDA', 'HDX'";
        /// <summary>
        /// This DataSet is shared across calls: FrmLoc adds tbInfo, CallGridVouchers adds tbDetail,
        /// and F7 passes the whole set to ReportManager.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();

        private static FrmLoc _frmSearch;
        /// <summary>
        /// Foreign-currency columns totalled with the M_IP_TIEN_NT format.
        /// </summary>
        static string[] sumFieldsNT = { "tien_nt2", "thue_nt", "pt_nt", "tien_nt", "ck_nt" };
        /// <summary>
        /// Totalled with the M_IP_SL format for so_luong and the M_IP_TIEN format for the rest.
        /// </summary>
        static string[] sumFields = { "so_luong", "thue", "tien", "tien2", "pt", "ck" };
        /// <summary>
        /// Stays -1 until the first load, then holds 1 or 2; it picks both the grid layout and the
        /// report style.
        /// </summary>
        static int KindStyleReport = -1;
        /// <summary>
        /// Created on first load and executed again on refresh.
        /// </summary>
        static SqlCommand cmd;
        static FormBrowse oBrowse;
        public static string Language = "V";

        /// <summary>
        /// Reads the language, rounding and currency options before the command info, which the
        /// filter form title needs. Without command info a message is shown and, outside the
        /// ZalnoVel host, the application shuts down.
        /// </summary>
        public override void Run()
        {
            Namespace = "ELDELOR4";
            // The same M_LAN option feeds both Language, which FcCaption reads, and
            // StartupBase.M_LAN, which the forms read.
            Language = StartupBase.SysObj.GetOption("M_LAN").ToString();
            M_ROUND_GIA = Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_ROUND_GIA"));
            M_ROUND_GIA_NT = Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_ROUND_GIA_NT"));

            StartupBase.M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
            M_MA_NT0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
            if (StartupBase.SysObj.DmdvcsInfo.Rows.Count > 0)
                M_MA_DVCS = StartupBase.SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString();

            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, Menu_Id);

            M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");

            if (CommandInfo == null)
            {
                ExMessageBox.Show(345, StartupBase.SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Shutdown happens only when the current process name differs from the host name
                // compared here; inside that host, Run just returns after the message.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    System.Windows.Application.Current.Shutdown();
            }
            else
            {
                _frmSearch = new FrmLoc();
                _frmSearch.Title = LorlaNor.SysFunc.Cat_Dau(
                    StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());//cho phép tạo riêng bar tiếng Việt và tiếng Nước Ngoài
                // Blocks until the search form closes; CallGridVouchers closes it after its own
                // grid dialog ends.
                _frmSearch.ShowDialog();
            }
        }

        #region Functions-CallGridVouchers

        /// <summary>
        /// With isFirstLoad true, builds and runs the stored procedure and creates the grid. With
        /// false, it re-executes the saved command into the open grid. Result table 1 feeds the
        /// grid and result table 0 becomes tbDetail in DataSourceReport.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, string ma_vt, string filter, bool KindReport)
        {
            try
            {
                var gridTable = new DataTable();
                var coCK = true;
                if (isFirstLoad)
                {
                    string store_proc = CommandInfo["store_proc"].ToString();

                    cmd = new SqlCommand(store_proc);
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Both dates are sent as SmallDateTime and the FrmLoc filter string as @sKey.
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = StartDate;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = EndDate;
                    cmd.Parameters.Add("@sKey", SqlDbType.NVarChar).Value = filter;
                    var DS = StartupBase.SysObj.ExcuteReader(cmd);
                    gridTable = DS.Tables[1].Copy();
                    gridTable.DefaultView.Sort = "ma_vt,ngay_ct,ma_ct0,so_ct";

                    var athersTable = DS.Tables[0].Copy();

                    athersTable.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(athersTable);
                    gridTable.TableName = "tbDetail";
                    KindStyleReport = KindReport ? 1 : 2;

                    // coCK is true only when the sum of ck over total rows is non-zero. A sum of
                    // 0, or DBNull when there are no such rows, gives false. The cast requires ck
                    // to be a decimal column.
                    var sumck = gridTable.Compute("SUM(ck)", "Stt_rec IS NULL");
                    if (sumck is DBNull || sumck == null)
                        coCK = false;
                    else
                    {
                        if ((decimal)sumck != 0)
                            coCK = true;
                        else coCK = false;
                    }

                    oBrowse = new FormBrowse(StartupBase.SysObj, gridTable.DefaultView, GetTableShow(KindStyleReport, coCK));

                    // F7 opens the report and Ctrl+R reloads the data; editing cells is switched
                    // off.
                    oBrowse.F7 += oBrowse_F7;

                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(
                        StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());//cho phép tạo riêng bar tiếng Việt và tiếng Nước Ngoài
                    oBrowse.SetRowColorByTag("fTag", "1");//tô màu tóm tăt
                }
                else
                {
                    // DataSet table names must be unique, so the previous tbDetail is removed
                    // before the new one is added.
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");
                    var DS = StartupBase.SysObj.ExcuteReader(cmd);
                    gridTable = DS.Tables[1].Copy();
                    gridTable.TableName = "tbDetail";
                    gridTable.DefaultView.Sort = "ma_vt,ngay_ct,ma_ct0,so_ct";
                    DataTable athersTable = DS.Tables[0].Copy();
                    athersTable.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(athersTable);
                    oBrowse.frmBrw.oBrowse.DataSource = gridTable.DefaultView;
                    // The old summary definitions are cleared because the footer summaries below
                    // are added again on every call.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                }
                var M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
                var M_IP_TIEN_NT = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
                var M_IP_SL = StartupBase.SysObj.GetOption("M_IP_SL").ToString();
                foreach (var item in sumFields)
                {
                    // so_luong uses the quantity format and every other field uses the money
                    // format.
                    oBrowse.AddValueSummary(new[] { item }, new[] { TinhTong(item, gridTable, item == "so_luong" ? M_IP_SL : M_IP_TIEN) });
                }
                foreach (var item in sumFieldsNT)
                {
                    oBrowse.AddValueSummary(new[] { item }, new[] { TinhTong(item, gridTable, M_IP_TIEN_NT) });
                }
                // Hiển thị form
                if (isFirstLoad)
                {
                    // On first load, ShowDialog blocks until the grid is closed, then the hidden
                    // search form is closed. On refresh the grid is already open, so nothing is
                    // shown.
                    oBrowse.frmBrw.LanguageID = "ELDELOR4_1";
                    oBrowse.ShowDialog();
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Reads the current values from the hidden, still-alive search form and applies the same
        /// "1" to false rule for the report type as FrmLoc.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            var kindReport = true;
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1"))
                kindReport = false;
            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, _frmSearch.txtMaKhach.Text.Trim(), _frmSearch.GetFilter(), kindReport);
        }


        #endregion

        #region Functions-oBrowse_F7


        private static void oBrowse_F7(object sender, EventArgs e)
        {
            // Call report

            ReportManager rpt = new ReportManager(StartupBase.SysObj,
                CommandInfo["rep_file"].ToString(),
                KindStyleReport);
            // Previews rep_file with the style chosen on first load, using every table now in
            // DataSourceReport.
            rpt.Preview(DataSourceReport);
        }
        #endregion

        #region GetTableShow

        /// <summary>
        /// An upper-cased M_LAN of "V" selects the Vbrowse columns and any other value selects the
        /// Ebrowse ones. KindReport 1 or 2 picks the suffix, and any other value returns an empty
        /// string.
        /// </summary>
        public static string GetTableShow(int KindReport, bool coCK)
        {
            var tableShow = string.Empty;
            var M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper();

            switch (M_LAN)
            {
                #region V

                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            tableShow = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 2:
                            tableShow = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                #endregion
                #region E
                default:
                    switch (KindReport)
                    {
                        case 1:
                            tableShow = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 2:
                            tableShow = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
                    #endregion
            }
        return tableShow;
        }
        // Tinh tong
        public static string TinhTong(string colName, DataTable table, string ip_tien)
        {
            // Sums colName over rows with a null Stt_rec and formats the total with ip_tien as a
            // .NET numeric format string; 1500.5 with "#,##0.00" gives "1,500.50". When there are
            // no such rows the total is 0, and a null table returns "".
            decimal sumData = 0;
            if (table == null) return "";
            var sum = table.Compute("SUM(" + colName + ")", "Stt_rec IS NULL");
            if (!(sum is DBNull || sum == null)) sumData = (decimal)sum;
            return sumData.ToString(ip_tien);
        }
        public static string RemoveFieldFromFieldShow(string fieldShow, string removeField)
        {
            // Every ';' segment that contains removeField as a substring is dropped, so "ck" also
            // drops "ck_nt". "a;ck;b" becomes "a;b", and "a;b;ck" becomes "a;b;" because only the
            // last original segment is written without a separator.
            var listSplitFielShow = fieldShow.Split(';');
            string str = "";
            for (int i = 0; i < listSplitFielShow.Length; i++)
            {
                if (!listSplitFielShow[i].Contains(removeField))
                {
                    if (i < listSplitFielShow.Length - 1)
                        str += listSplitFielShow[i] + ";";
                    else
                        str += listSplitFielShow[i];
                }
            }
            return str;
        }
        #endregion
        #region FcCaption (name)

        public static string FcCaption
        {
            get
            {
                // The comparison is case-sensitive, unlike GetTableShow, so only exactly "V" gives
                // the Vietnamese caption.
                if (Language == "V") return "Ngoại tệ";
                else return "Fc";
            }
        }

        #endregion

    }
}
