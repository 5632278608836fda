/*
 * Runs a stock-period job that loads master and detail rows through the Ingiaxlcl_ stored
 * procedures and then deletes, applies or creates the difference and checks it against the
 * previous run. There are two ways in. Run shows FormLoc and then a FormBrowse2 grid whose toolbar
 * buttons and F-keys drive the work. Extend_oBrowse_Command does the same work with no dialogs,
 * using values from a dictionary. Every SQL helper reads its filter values either from the static
 * Extent_ fields or from the filter form, chosen by the static IsExtendCmd flag. After applying or
 * creating, EditVoucherFromBrowse starts an external program for each document code on a worker
 * thread, and the shared state IS_CAL_FROM_CL_GIA is raised while each program runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmDefine;
using LorlaNor;
using LorlaNor.SM.FormBrowse2;
using SmReport4;
using ToolBarButton = JalroTra.ToolBarButton;

namespace Ingiaxlcl
{
    /// <summary>
    /// All members are static, so one run's filter values, browse window and options are shared by
    /// every handler and by any later call in the same process.
    /// </summary>
    class StartUp : StartupBase
    {
        #region Field members
        public static DataTable dtInfo;
        /// <summary>
        /// Created only by ShowData. ReLoadData, EditVoucherFromBrowse and every toolbar or F-key
        /// handler dereference it, so they can only run while that browse exists.
        /// </summary>
        static FormBrowse2 oBrowse;
        /// <summary>
        /// Row returned by SysFunc.GetCommandInfo for Menu_Id. It supplies the window titles
        /// (bar/bar2), the grid layouts (VBrowse1/2, EBrowse1/2) and the report file (rep_file).
        /// Run opens the filter form only when this row is non-null.
        /// </summary>
        public static DataRow CommandInfo;

        public static string M_MA_NT0;

        /// <summary>
        /// Passed to ReportManager.Preview by the F7 handler.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();

        #region Local var

        /// <summary>
        /// Filter form created by Run. When IsExtendCmd is false, LoadData, XoaCL, ApCL, TaoCL and
        /// CanApCL read year, period, ma_kho, ma_dvcs, tk_cl_vt and dk_cl from its controls.
        /// </summary>
        static FormLoc _frmLoc;

        /// <summary>
        /// Unless this option is "1", ShowData rewrites the lot-related columns in the grid layout
        /// with an "IV:" marker.
        /// </summary>
        public static string M_QL_LOT_CK;
        /// <summary>
        /// When "1", CanApCL returns false without querying, so applying is always followed by
        /// TaoCL. The value also picks the wording of the buttons and confirmation messages.
        /// </summary>
        public static string M_AP_PX;
        /// <summary>
        /// Comma-separated list of ma_ct codes. EditVoucherFromBrowse starts one external program
        /// for each code that has master rows with a stt_rec_ht.
        /// </summary>
        public static string M_AP_PX_CT;
        /// <summary>
        /// "1" selects the VBrowse2/EBrowse2 layout columns instead of VBrowse1/EBrowse1.
        /// </summary>
        public static string M_GIA_TB_NT;

        public static int M_User_Id;
        /// <summary>
        /// Set by DateTime.TryParse in Run, which stores DateTime.MinValue when the M_NGAY_GIA_PX
        /// option does not parse.
        /// </summary>
        public static DateTime _ngay_gia_px;
        /// <summary>
        /// Extend_oBrowse_Command rejects a period whose start is earlier than the start of the
        /// period containing this date, or earlier than M_ngay_ks.
        /// </summary>
        public static DateTime M_ngay_ct0;
        public static DateTime M_ngay_ks;

        /// <summary>
        /// First and last day of the requested period, computed by NgayTC in Extend_oBrowse_Command
        /// and used there for the date checks.
        /// </summary>
        public static DateTime Ngay_ct1;
        public static DateTime Ngay_ct2;
        public static int Extent_nam;
        public static int Extent_ky;

        /// <summary>
        /// Shared command object that LoadData, XoaCL, ApCL and TaoCL each replace with a new
        /// instance. CanApCL and GetProcessName use their own local commands instead.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        public static string M_TK_CL_VT = "";
        #endregion

        #endregion
        #region Properties
        /// <summary>
        /// Cleared by Run and set by Extend_oBrowse_Command. It decides whether the SQL helpers
        /// take their values from the Extent_ fields or from _frmLoc.
        /// </summary>
        public static bool IsExtendCmd = false;
        /// <summary>
        /// None of these fields is reset between calls. A key left out of a later dictionary keeps
        /// the value from the previous Extend_oBrowse_Command call in the same process.
        /// </summary>
        public static string Extent_ma_kho = string.Empty;
        public static string Extent_tk_vt = string.Empty;
        public static string Extent_dk_cl = "1";
        public static string Extent_tk_cl_vt = string.Empty;
        public static string Extent_ma_qs = string.Empty;
        public static string Extent_so_ct = string.Empty;
        public static string Extent_ma_dvcs = string.Empty;
        #endregion

        #region ExtendMenu
        /// <summary>
        ///  8.6.11 
        ///  Extend_oBrowse_Command
        /// </summary>
        /// <param name="dic">
        /// key: type string
        ///     "ky"         : period,
        ///     "nam"        : year,
        ///     "ma_kho"     : ma_kho,
        ///     "ma_dvcs"    : ma_dvcs,
        ///     "ht_cl"      : dk_cl,
        /// 
        ///     "tk_vt"      : tk_vt, value format ("111,112")
        ///     "tk_ht_cl"   : tk_cl_vt
        ///     "ma_qs"      : ma_qs,
        ///     "so_ct"      : so_ct,
        ///     
        /// </param>
        /// <returns></returns>
        public string Extend_oBrowse_Command(Dictionary<string, object> dic)
        {
            // This static flag stays set until Run opens the filter form. Until then every
            // LoadData, XoaCL, ApCL, TaoCL and CanApCL call takes its values from the Extent_
            // fields instead of the filter form, and TaoCL skips its dialog.
            IsExtendCmd = true;

            try
            {
                // The menu id is fixed here because this path never goes through the menu that
                // normally supplies it.
                StartupBase.Menu_Id = "08.06.11";
                // Keys are matched after ToLower, so "KY" and "ky" both set the period. Unknown
                // keys are ignored. A null value throws in ToString, and the catch below returns
                // that exception's message.
                foreach (KeyValuePair<string, object> item in dic)
                {
                    switch (item.Key.ToLower())
                    {
                        // If the value does not parse, TryParse writes 0, so a value of "abc" for
                        // "ky" leaves Extent_ky at 0 rather than at its earlier value.
                        case "ky":Int32.TryParse(item.Value.ToString(), out Extent_ky); break;
                        case "nam": Int32.TryParse(item.Value.ToString(), out Extent_nam); break;
                        case "ma_kho": Extent_ma_kho = item.Value.ToString().Trim(); break;
                        case "ma_dvcs": Extent_ma_dvcs = item.Value.ToString().Trim(); break;
                        case "ht_cl": Extent_dk_cl = item.Value.ToString().Trim(); break;

                        case "tk_vt": Extent_tk_vt = item.Value.ToString().Trim(); break;
                        case "tk_ht_cl": Extent_tk_cl_vt = item.Value.ToString().Trim(); break;
                        case "ma_qs": Extent_ma_qs = item.Value.ToString().Trim(); break;
                        case "so_ct": Extent_so_ct = item.Value.ToString().Trim(); break;
                        default: break;
                    }
                }

                // The period bounds come from the parsed year and period. The option and system
                // values below are read again here because Run may never have executed in this
                // process.
                Ngay_ct1 = NgayTC.StartOfPeriod(Extent_nam, Extent_ky);
                Ngay_ct2 = NgayTC.EndOfPeriod(Extent_nam, Extent_ky);

                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_ngay_ks = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
                M_TK_CL_VT = (SysObj.GetOption("M_TK_CL_VT")).ToString().Trim();
                M_QL_LOT_CK = (SysObj.GetOption("M_QL_LOT_CK")).ToString().Trim();
                M_AP_PX = (SysObj.GetOption("M_AP_PX")).ToString().Trim();
                M_AP_PX_CT = (SysObj.GetOption("M_AP_PX_CT")).ToString().Trim();

                M_GIA_TB_NT = (SysObj.GetOption("M_GIA_TB_NT")).ToString().Trim();

                M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());

                // Validation failures come back as a message in Vietnamese or English depending on
                // M_LAN. Only an empty string, returned at the end, means the work ran.
                if (Ngay_ct1 < NgayTC.GetStartDate(M_ngay_ct0)) return M_LAN.Equals("V") ? "Kỳ số liệu không hợp lệ!" : "Data period is invalid!";
                if (Ngay_ct1 < M_ngay_ks) return M_LAN.Equals("V") ? "Số liệu đã khóa sổ không thực hiện!" : "Stricted data not done!";
                // With IsExtendCmd set, LoadData uses the Extent_ fields. Only the master table of
                // the result is passed on to CallExecTG.
                var ds = LoadData();
                CallExecTG(ds.Tables[0].DefaultView);
            }
            catch (Exception ex)
            {
                // Errors from SQL or parsing are returned as text rather than thrown, so the
                // caller must treat any non-empty result as failure.
                return ex.Message;
            }
            return string.Empty;
        }

        /// <summary>
        /// Non-interactive version of the delete, apply and create sequence. It asks for no
        /// confirmation and does not start the external programs.
        /// </summary>
        static void CallExecTG(DataView dv)
        {
            // If the load returns no master rows, nothing is executed and Extend_oBrowse_Command
            // still reports success.
            if (dv.Count != 0)
            {
                // The earlier difference is deleted when any master row already carries
                // stt_rec_ht. After that, apply always runs, and a voucher is created only when
                // CanApCL returns false.
                if (dv.Cast<DataRowView>().Any(x => x["stt_rec_ht"].ToString().Trim() != ""))
                    XoaCL();
                ApCL();
                if (!CanApCL())
                    TaoCL();
            }

        }
        #endregion


        #region Function

        public override void Run()
        {
            // Clearing the flag here makes the handlers read the filter form even after an earlier
            // Extend_oBrowse_Command call set it.
            Namespace = "Ingiaxlcl";
            IsExtendCmd = false;
            try
            {
                M_MA_NT0 = (SysObj.GetOption("M_MA_NT0")).ToString();
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                M_TK_CL_VT = (SysObj.GetOption("M_TK_CL_VT")).ToString().Trim();
                M_QL_LOT_CK = (SysObj.GetOption("M_QL_LOT_CK")).ToString().Trim();
                M_AP_PX = (SysObj.GetOption("M_AP_PX")).ToString().Trim();
                M_AP_PX_CT = (SysObj.GetOption("M_AP_PX_CT")).ToString().Trim();

                M_GIA_TB_NT = (SysObj.GetOption("M_GIA_TB_NT")).ToString().Trim();

                M_ngay_ks = (DateTime)SysObj.GetSysVar("M_NGAY_KS"); ;

                M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());

                object rs_ngay_gia_px = null;
                // rs_ngay_gia_px stays null when the option does not parse as a date.
                if (DateTime.TryParse((SysObj.GetOption("M_NGAY_GIA_PX")).ToString(), out _ngay_gia_px))
                    rs_ngay_gia_px = _ngay_gia_px;

                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate");
                dtInfo.Columns.Add("EndDate");
                // State 2 is the resting value. EditVoucherFromBrowse raises it to 1 only while a
                // child program is running and then puts it back to 2.
                SysObj.SetState("IS_CAL_FROM_CL_GIA", 2);
                // Without a command row for Menu_Id nothing is shown and Run returns silently.
                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    _frmLoc.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());

                    if (M_LAN != "V")
                        _frmLoc.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                    _frmLoc.ShowDialog();
                    // ShowData runs only when the filter form reports an accepted result. The form
                    // is closed in either case.
                    if (_frmLoc.bResult)
                        ShowData();
                    _frmLoc.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading options or building the filter form is shown in a
                // message box, not rethrown.
                MessageBox.Show(ex.Message);
            }
        }

        public static void ShowData()
        {
            try
            {
                string strReportFields = "";
                string strReportFCaption = "";

                // LoadData reads the filter form here. Table 0 is the master grid source and table
                // 1 the detail grid source.
                DataSet ds = LoadData();

                DataTable dtMain = ds.Tables[0];    //mmaster
                dtMain.TableName = "tbMain";

                DataTable dtDetail = ds.Tables[1];    //ddetail
                dtDetail.TableName = "tbDetail";



                bool viet = M_GIA_TB_NT == "1";
                // The layout value is split on '|': part 0 is the field list and part 1 the
                // captions. A value with no '|' makes strs[1] throw, and the catch below shows
                // that error.
                string[] strs = CommandInfo[viet ? "VBrowse2" : "VBrowse1"].ToString().Trim().Split('|');
                if (M_LAN != "V")
                    strs = CommandInfo[viet ? "EBrowse2" : "EBrowse1"].ToString().Trim().Split('|');
                strReportFields = strs[0];
                strReportFCaption = strs[1];

                // For example "lot_nbr:" becomes "lot_nbr:IV:" in both the field list and the
                // caption list. The six lot-related names are rewritten the same way.
                if (M_QL_LOT_CK != "1")
                {
                    strReportFields = strReportFields.Replace("lot_nbr:", "lot_nbr:IV:");
                    strReportFields = strReportFields.Replace("ngay_lot:", "ngay_lot:IV:");
                    strReportFields = strReportFields.Replace("ngay_sx:", "ngay_sx:IV:");
                    strReportFields = strReportFields.Replace("ngay_sd:", "ngay_sd:IV:");
                    strReportFields = strReportFields.Replace("ten_lot:", "ten_lot:IV:");
                    strReportFields = strReportFields.Replace("ten_lot2:", "ten_lot2:IV:");

                    strReportFCaption = strReportFCaption.Replace("lot_nbr:", "lot_nbr:IV:");
                    strReportFCaption = strReportFCaption.Replace("ngay_lot:", "ngay_lot:IV:");
                    strReportFCaption = strReportFCaption.Replace("ngay_sx:", "ngay_sx:IV:");
                    strReportFCaption = strReportFCaption.Replace("ngay_sd:", "ngay_sd:IV:");
                    strReportFCaption = strReportFCaption.Replace("ten_lot:", "ten_lot:IV:");
                    strReportFCaption = strReportFCaption.Replace("ten_lot2:", "ten_lot2:IV:");
                }

                // The master and detail views are the grid sources, and "stt_rec" is passed as the
                // final column argument.
                oBrowse = new FormBrowse2(SysObj, dtMain.DefaultView, dtDetail.DefaultView, strReportFields, strReportFCaption,
                    "stt_rec");

                oBrowse.F7 += oBrowse_F7;

                PrintToolBar tb = oBrowse.frmBrw.ToolBar as PrintToolBar;
                ToolBar tbReport = (ToolBar)tb.FindName("tbReport");

                // Each new button is inserted at index 0, so the final order is check, create,
                // delete, followed by the existing items. Each F-key event is wired to the same
                // handler as the matching button.
                ToolBarButton btnXoaPxCL = new ToolBarButton();
                btnXoaPxCL.Text = M_AP_PX == "1" ? "Xóa px cl " : "Xóa cl áp vào px cuối";
                btnXoaPxCL.Text2 = M_AP_PX == "1" ? "Delete difference" : "Delete difference";
                btnXoaPxCL.Name = "btnXoaPxCL";
                btnXoaPxCL.ToolTip = "F8";
                btnXoaPxCL.ImagePath = "Images\\Delete.png";
                btnXoaPxCL.BorderBrush = null;
                btnXoaPxCL.Click += new RoutedEventHandler(btnXoaPxCL_Click);
                oBrowse.F8 += oBrowse_F8;
                tbReport.Items.Insert(0, btnXoaPxCL);

                ToolBarButton btnTaoPxCL = new ToolBarButton();
                btnTaoPxCL.Text = M_AP_PX == "1" ? "Tạo px cl " : "Áp cl vào px cuối";
                btnTaoPxCL.Text2 = M_AP_PX == "1" ? "Create difference" : "Update difference";
                btnTaoPxCL.Name = "btnTaoPxCL";
                btnTaoPxCL.ToolTip = "F4";
                btnTaoPxCL.ImagePath = "Images\\AddNew.png";
                btnTaoPxCL.BorderBrush = null;
                btnTaoPxCL.Click += new RoutedEventHandler(btnTaoPxCL_Click);
                oBrowse.F4 += oBrowse_F4;
                tbReport.Items.Insert(0, btnTaoPxCL);


                ToolBarButton btnKTCL = new ToolBarButton();
                btnKTCL.Text = M_AP_PX == "1" ? "Kiểm tra cl" : "Kiểm tra cl";
                btnKTCL.Text2 = M_AP_PX == "1" ? "Check difference" : "Check difference";
                btnKTCL.Name = "btnTaoPxCL";
                btnKTCL.ToolTip = "F2";
                btnKTCL.ImagePath = "Images\\AddNew.png";
                btnKTCL.BorderBrush = null;
                btnKTCL.Click += new RoutedEventHandler(btnKtrPxCL_Click);
                oBrowse.F2 += oBrowse_F2;
                tbReport.Items.Insert(0, btnKTCL);



                // The built-in refresh, filter, edit and detail buttons are hidden, leaving the
                // three custom actions and the report actions.
                ToolBarButton btnRefresh = (ToolBarButton)tbReport.FindName("btnRefresh");
                btnRefresh.Visibility = Visibility.Collapsed;

                btnRefresh = (ToolBarButton)tbReport.FindName("btnFilter");
                btnRefresh.Visibility = Visibility.Collapsed;
                btnRefresh = (ToolBarButton)tbReport.FindName("btnEdit");
                btnRefresh.Visibility = Visibility.Collapsed;
                btnRefresh = (ToolBarButton)tbReport.FindName("btnDetail");
                btnRefresh.Visibility = Visibility.Collapsed;

                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                if (M_LAN != "V")
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                oBrowse.frmBrw.LanguageID = "IngiaxlclBrowse";

                // Blocks until the browse window closes, and all button work happens inside this
                // modal loop.
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                // The inner exception's message is shown when there is one, since it usually
                // describes the real SQL or binding error.
                MessageBox.Show((ex.InnerException ?? ex).Message);
            }
        }

        static DataSet LoadData()
        {
            cmd = new SqlCommand();
            // The procedure's first result table is the master rows and its second the detail
            // rows. ShowData and ReLoadData index them in that order.
            cmd.CommandText = "Exec [dbo].[Ingiaxlcl_Load] @Year, @Period, @Ma_kho, @Ma_dvcs," +
                              "@Tk_cl_vt, @Dk_cl";

            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = IsExtendCmd ? Extent_nam : _frmLoc.txtYear1.Value;
            cmd.Parameters.Add("@Period", SqlDbType.Int).Value = IsExtendCmd ? Extent_ky : _frmLoc.txtPeriod1.Value;
            // "%" is appended to ma_kho and ma_dvcs, so "K1" is sent as "K1%" and an empty box as
            // "%". Tk_cl_vt and Dk_cl are sent trimmed with nothing added.
            cmd.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = (IsExtendCmd ? Extent_ma_kho : _frmLoc.txtMa_kho.Text.Trim()) + "%";
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = (IsExtendCmd ? Extent_ma_dvcs : _frmLoc.txtMa_dvcs.Text.Trim()) + "%";
            cmd.Parameters.Add("@Tk_cl_vt", SqlDbType.VarChar).Value = IsExtendCmd ? Extent_tk_cl_vt : _frmLoc.txtTk_cl_vt.Text.Trim();
            cmd.Parameters.Add("@Dk_cl", SqlDbType.Char).Value = IsExtendCmd ? Extent_dk_cl : _frmLoc.txtDk_cl.Text.Trim();

            var ds = Sql.ExcuteReader(cmd);
            return ds;
        }

        static void XoaCL()
        {
            cmd = new SqlCommand();
            // Takes the same six parameters as LoadData. The returned data is not read.
            cmd.CommandText = "Exec [dbo].[Ingiaxlcl_Del] @Year, @Period, @Ma_kho, @Ma_dvcs," +
                              "@Tk_cl_vt, @Dk_cl;";

            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = IsExtendCmd ? Extent_nam : _frmLoc.txtYear1.Value;
            cmd.Parameters.Add("@Period", SqlDbType.Int).Value = IsExtendCmd ? Extent_ky : _frmLoc.txtPeriod1.Value;
            cmd.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = (IsExtendCmd ? Extent_ma_kho : _frmLoc.txtMa_kho.Text.Trim()) + "%";
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = (IsExtendCmd ? Extent_ma_dvcs : _frmLoc.txtMa_dvcs.Text.Trim()) + "%";
            cmd.Parameters.Add("@Tk_cl_vt", SqlDbType.VarChar).Value = IsExtendCmd ? Extent_tk_cl_vt : _frmLoc.txtTk_cl_vt.Text.Trim();
            cmd.Parameters.Add("@Dk_cl", SqlDbType.Char).Value = IsExtendCmd ? Extent_dk_cl : _frmLoc.txtDk_cl.Text.Trim();

            var ds = Sql.ExcuteReader(cmd);
        }

        static void ApCL()
        {
            cmd = new SqlCommand();
            // Unlike the other procedures it takes no @Tk_cl_vt.
            cmd.CommandText = "Exec [dbo].[Ingiaxlcl_ApTienCL] @Year, @Period, @Ma_kho, @Ma_dvcs, @Dk_cl;";

            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = IsExtendCmd ? Extent_nam : _frmLoc.txtYear1.Value;
            cmd.Parameters.Add("@Period", SqlDbType.Int).Value = IsExtendCmd ? Extent_ky : _frmLoc.txtPeriod1.Value;
            cmd.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = (IsExtendCmd ? Extent_ma_kho : _frmLoc.txtMa_kho.Text.Trim()) + "%";
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = (IsExtendCmd ? Extent_ma_dvcs : _frmLoc.txtMa_dvcs.Text.Trim()) + "%";
            cmd.Parameters.Add("@Dk_cl", SqlDbType.Char).Value = IsExtendCmd ? Extent_dk_cl : _frmLoc.txtDk_cl.Text.Trim();

            var ds = Sql.ExcuteReader(cmd);
        }

        static void TaoCL()
        {
            FrmTaoCL dlg = null;
            // Interactive runs ask for ma_qs and so_ct in FrmTaoCL, and a cancelled dialog returns
            // before any SQL. In extend mode dlg stays null, and the conditionals below never read
            // it.
            if (!IsExtendCmd)
            {
                dlg = new FrmTaoCL();
                if (dlg.ShowDialog() != true)
                    return;
            }


            cmd = new SqlCommand();
            cmd.CommandText = "Exec [dbo].[Ingiaxlcl_TaoPxCL] @Year, @Period, @Ma_kho, @Ma_dvcs,@Tk_cl_vt, @Dk_cl, @Ma_qs, @So_ct, @User_id;";

            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = IsExtendCmd ? Extent_nam : _frmLoc.txtYear1.Value;
            cmd.Parameters.Add("@Period", SqlDbType.Int).Value = IsExtendCmd ? Extent_ky : _frmLoc.txtPeriod1.Value;
            cmd.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = (IsExtendCmd ? Extent_ma_kho : _frmLoc.txtMa_kho.Text.Trim()) + "%";
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = (IsExtendCmd ? Extent_ma_dvcs : _frmLoc.txtMa_dvcs.Text.Trim()) + "%";
            cmd.Parameters.Add("@Tk_cl_vt", SqlDbType.VarChar).Value = IsExtendCmd ? Extent_tk_cl_vt : _frmLoc.txtTk_cl_vt.Text.Trim();
            cmd.Parameters.Add("@Dk_cl", SqlDbType.Char).Value = IsExtendCmd ? Extent_dk_cl : _frmLoc.txtDk_cl.Text.Trim();

            cmd.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = IsExtendCmd ? Extent_ma_qs : dlg.txtMa_qs_px.Text.Trim();
            cmd.Parameters.Add("@So_ct", SqlDbType.VarChar).Value = IsExtendCmd ? Extent_so_ct : dlg.txtso_ct_px.Text.Trim();
            cmd.Parameters.Add("@User_id", SqlDbType.Int).Value = M_User_Id;

            var ds = Sql.ExcuteReader(cmd);
        }

        /// <summary>
        /// Keeps the existing DataTables that the grids are bound to and refills them, so the
        /// browse does not need new data sources.
        /// </summary>
        static void ReLoadData()
        {
            // The index of the active master record is remembered before reloading so the
            // selection can be restored afterwards.
            int itemSel = 0;
            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null)
                itemSel = oBrowse.frmBrw.oBrowse.ActiveRecord.Index;

            DataSet ds;
            ds = LoadData();

            DataView dataMa = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            DataView dataCt = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;

            dataMa.Table.Clear();
            dataCt.Table.Clear();

            // Merge is called with preserveChanges false into tables that were just cleared, so
            // the grids show exactly the newly loaded rows. AcceptChanges then marks them
            // Unchanged.
            dataMa.Table.Merge(ds.Tables[0], false);
            dataCt.Table.Merge(ds.Tables[1], false);

            dataMa.Table.AcceptChanges();
            dataCt.Table.AcceptChanges();

            // Restoring the selection is queued at Background priority so it runs after the grid
            // rebuilds its records. If the old index is now out of range (row 5 selected, 3 rows
            // left), the first record is selected. If there are no records, nothing is selected.
            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (itemSel < oBrowse.frmBrw.oBrowse.Records.Count && itemSel >= 0)
                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[itemSel];
                else
                {
                    if (oBrowse.frmBrw.oBrowse.Records.Count > 0)
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[0];
                }
            }), DispatcherPriority.Background);
        }


        /// <summary>
        /// The F-key handlers call the click handlers with null arguments, and those handlers do
        /// not read them.
        /// </summary>
        static void oBrowse_F4(object sender, EventArgs e)
        {
            btnTaoPxCL_Click(null, null);
        }
        static void oBrowse_F2(object sender, EventArgs e)
        {
            btnKtrPxCL_Click(null, null);
        }

        static void oBrowse_F8(object sender, EventArgs e)
        {
            btnXoaPxCL_Click(null, null);
        }
        static void btnTaoPxCL_Click(object sender, RoutedEventArgs e)
        {
            var dataMa = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            var dataCt = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;

            // An empty master view makes the command do nothing.
            if (dataMa.Count == 0) return;
            // Any master row with a stt_rec_ht means an earlier result exists. The user is told to
            // delete it first and nothing runs.
            if (dataMa.Cast<DataRowView>().Any(x => x["stt_rec_ht"].ToString().Trim() != ""))
            {
                if (M_AP_PX == "1")
                {
                    ExMessageBox.Show(11, "Phải xóa ps chênh lệch tạo trước đó!",
                        MessageBoxButton.OK,
                        MessageBoxImage.Question, MessageBoxResult.No);
                }
                else
                {
                    ExMessageBox.Show(14, "Phải xóa cl áp vào px cuối trước!",
                        MessageBoxButton.OK,
                        MessageBoxImage.Question, MessageBoxResult.No);
                }

                return;
            }
            // The confirmation defaults to Yes, and only a No answer stops the command.
            if (M_AP_PX == "1")
            {
                if (ExMessageBox.Show(12, "Có chắc chắn tạo px không?",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Exclamation, MessageBoxResult.Yes) == MessageBoxResult.No)
                    return;
            }
            else
            {
                if (ExMessageBox.Show(18, "Có chắc chắn áp vào px cuối không?",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Exclamation, MessageBoxResult.Yes) == MessageBoxResult.No)
                    return;
            }


            // Applying always runs first. CanApCL then decides whether TaoCL must also run, and
            // TaoCL can still be cancelled in its own dialog.
            ApCL();

            if (!CanApCL())
                TaoCL();
            // The reload refreshes stt_rec_ht, which EditVoucherFromBrowse then reads to decide
            // which documents to open.
            ReLoadData();
            EditVoucherFromBrowse();
        }

        /// <summary>
        /// Returns false without querying when M_AP_PX is "1". Otherwise it returns true when the
        /// procedure gives back no table or an empty first table, and false as soon as it returns a
        /// row, in which case the callers go on to TaoCL.
        /// </summary>
        static bool CanApCL()
        {
            if (M_AP_PX == "1") return false;
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "Exec [dbo].[Ingiaxlcl_CanApCL] @Year, @Period, @Ma_kho, @Ma_dvcs,@Dk_cl;";
            cmd.Parameters.Add("@Year", SqlDbType.Int).Value = IsExtendCmd ? Extent_nam : _frmLoc.txtYear1.Value;
            cmd.Parameters.Add("@Period", SqlDbType.Int).Value = IsExtendCmd ? Extent_ky : _frmLoc.txtPeriod1.Value;
            cmd.Parameters.Add("@Ma_kho", SqlDbType.VarChar).Value = (IsExtendCmd ? Extent_ma_kho : _frmLoc.txtMa_kho.Text.Trim()) + "%";
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = (IsExtendCmd ? Extent_ma_dvcs : _frmLoc.txtMa_dvcs.Text.Trim()) + "%";
            cmd.Parameters.Add("@Dk_cl", SqlDbType.Char).Value = IsExtendCmd ? Extent_dk_cl : _frmLoc.txtDk_cl.Text.Trim();
            var ds = Sql.ExcuteReader(cmd);
            if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                return true;
            else
                return false;
        }



        /// <summary>
        /// The mirror of create: it requires at least one master row with stt_rec_ht and then runs
        /// XoaCL.
        /// </summary>
        static void btnXoaPxCL_Click(object sender, RoutedEventArgs e)
        {
            var dataMa = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            if (dataMa.Count == 0) return;
            // When every master row has a blank stt_rec_ht, there is nothing to delete. A message
            // explains this and the handler returns.
            if (dataMa.Cast<DataRowView>().All(x => x["stt_rec_ht"].ToString().Trim() == ""))
            {
                if (M_AP_PX == "1")
                {
                    ExMessageBox.Show(101, "Chưa tạo px chênh lệch!",
                        MessageBoxButton.OK,
                        MessageBoxImage.Question, MessageBoxResult.No);
                }
                else
                {
                    ExMessageBox.Show(104, "Chưa áp cl vào px cuối!",
                        MessageBoxButton.OK,
                        MessageBoxImage.Question, MessageBoxResult.No);
                }

                return;
            }
            // This confirmation defaults to No, and any answer other than Yes cancels.
            if (M_AP_PX == "1")
            {
                if (ExMessageBox.Show(335, "Có chắc chắn xóa ps chênh lệch không?",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                    return;
            }
            else
            {
                if (ExMessageBox.Show(336, "Có chắc chắn xóa giá trị chênh lệch đã áp vào px cuối không?",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                    return;
            }

            XoaCL();

            ReLoadData();
            // The completion message is posted to the application dispatcher, so it appears only
            // after this handler returns.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ExMessageBox.Show(1540, "Chương trình đã thực hiện xong!",
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
            }));
        }

        /// <summary>
        /// Only warns and changes no data. It does nothing unless some master row has a stt_rec_ht.
        /// </summary>
        static void btnKtrPxCL_Click(object sender, RoutedEventArgs e)
        {
            var dataMa = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            var dataCt = oBrowse.frmBrw.oBrowseCt.DataSource as DataView;
            if (dataMa.Count == 0) return;
            if (!dataMa.Cast<DataRowView>().Any(x => x["stt_rec_ht"].ToString().Trim() != ""))
                return;

            // Counts every detail row in the underlying table, not only the filtered view, whose
            // tien_cl differs from tien_cl_ht. For example, three such rows produce "[3]" in the
            // message.
            var arr = dataCt.Table.Rows.Cast<DataRow>().Where(a => (decimal)a["tien_cl"] != (decimal)a["tien_cl_ht"]).Select(b => b["ma_vt"].ToString()).ToArray();
            var ss = $"Có [{arr.Length}] vật tư có chênh lệch khác so với lần xử lý cl trước đó!";
            ExMessageBox.Show(13, ss, MessageBoxButton.OK,
             MessageBoxImage.Warning);
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report file comes from the rep_file column of the command row.
            ReportManager report = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            report.Preview(DataSourceReport);
        }

        #endregion

        #region voucher ctct

        /// <summary>
        /// Starts a new thread so the browse stays responsive while the external programs run one
        /// after another. The master view is captured when the thread is created.
        /// </summary>
        public static void EditVoucherFromBrowse()
        {
            var dataMa = oBrowse.frmBrw.oBrowse.DataSource as DataView;

            Thread thread = new Thread(new ParameterizedThreadStart((x) =>
            {
                // For example, a value of "PXD,HDA" gives two passes. Each pass collects the
                // stt_rec_ht values of master rows whose ma_ct matches that code and whose
                // stt_rec_ht is not blank, then joins them with commas.
                string[] ma_ctct_arr = M_AP_PX_CT.Split(',');
                foreach (var ma_ct in ma_ctct_arr)
                {
                    string[] loc_arr = dataMa.Cast<DataRowView>().Where(a =>
                    {
                        if (a["ma_ct"].ToString().Trim()
                            != ma_ct.Trim()) return false;
                        return a["stt_rec_ht"].ToString().Trim()
                               != "";
                    })
                        .Select(b => b["stt_rec_ht"].ToString()).ToArray();

                    if (loc_arr.Length > 0)
                    {
                        string loc = String.Join(",", loc_arr);
                        // Each call waits for its process to exit, so programs for later codes
                        // start only after the earlier one closes.
                        EditVoucherFromBrowse(ma_ct.Trim(), loc);
                    }
                }




            }));

            // The thread is a foreground thread, so it keeps running until every launched program
            // has exited.
            thread.Start(thread);




        }

        public static void EditVoucherFromBrowse(string ma_ct, string loc)
        {
            try
            {
                // An empty code or an empty record list gives nothing to open.
                if (ma_ct == "" || loc == "") return;
                ma_ct = ma_ct.ToUpper();

                SqlCommand cmd = new SqlCommand();

                DataRow[] arrRow = null;

                // The filter has no wildcard, so "like" matches only rows whose ma_ct equals the
                // upper-cased code.
                arrRow = StartupBase.SysObj.CommandInfo.Select(string.Format("ma_ct like '{0}'", ma_ct));

                if (arrRow.Length == 0) return;

                // A menu row whose menu_id starts with "08" is preferred. Otherwise the first
                // matching row is used.
                DataRow r = arrRow.FirstOrDefault(x => x["menu_id"].ToString().StartsWith("08"));
                if (r == null) r = arrRow[0];

                string menu_id = r["menu_id"].ToString();

                // The dmprocess table overrides the procedure column of the menu row. When both
                // are empty, the switch below supplies the executable for PXD and HDA only.
                string process_name = GetProcessName(menu_id, r["procedure"].ToString().Trim());

                if (process_name == "")
                {
                    switch (ma_ct)
                    {
                        case "PXD":
                            process_name = "Inctpxd.exe";
                            break;
                        case "HDA":
                            process_name = "soccthda.exe";
                            break;
                    }

                }

                // The permission check uses ActionTask 1 on the chosen menu_id. Without that
                // permission the program is not started.
                bool accessMenu = true;

                if (!SysFunc.CheckPermission(StartupBase.SysObj, (ActionTask)1, menu_id))
                    accessMenu = false;

                if (!accessMenu)
                    return;

                // The executable is synchronised into the start-up folder first. For an unknown
                // code, process_name stays empty and Path.Combine returns the folder itself, so
                // File.Exists is false and the method returns.
                StartupBase.SysObj.SynchroFile(".", process_name);

                if (!File.Exists(Path.Combine(StartupBase.SysObj.M_StartUp_Path, process_name)))
                    return;
                // Raised to 1 only while the child runs and reset to 2 after it exits.
                StartupBase.SysObj.SetState("IS_CAL_FROM_CL_GIA", 1);
                Process p = new Process();
                ProcessStartInfo pi = new ProcessStartInfo();
                pi.UseShellExecute = true;
                pi.WorkingDirectory = StartupBase.SysObj.M_StartUp_Path;
                pi.FileName = process_name;

                // The command line is the menu id, the comma-joined record list in quotes, and the
                // literal CLGIA, for example: menu_id "rec1,rec2" CLGIA.
                pi.Arguments = menu_id + " \"" + loc + "\"" + " CLGIA";
                p.StartInfo = pi;
                p.Start();
                // Blocks the worker thread, not the UI, until the external program closes.
                p.WaitForExit();
                StartupBase.SysObj.SetState("IS_CAL_FROM_CL_GIA", 2);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Returns the procedure column of the first dmprocess row for menu_id, trimmed, which may
        /// be empty. Only when no row exists is the fallback pro returned.
        /// </summary>
        static string GetProcessName(string menu_id, string pro)
        {
            string query = "SELECT * FROM dmprocess WHERE menu_id = @menu_id";
            SqlCommand cmd = new SqlCommand(query);
            cmd.Parameters.Add("@menu_id", SqlDbType.VarChar).Value = menu_id;
            var ds = Sql.ExcuteReader(cmd);
            if (ds.Tables[0].Rows.Count == 0) return pro;

            string process_name = ds.Tables[0].Rows[0]["procedure"].ToString().Trim();
            return process_name;
        }

        #endregion
    }
}
