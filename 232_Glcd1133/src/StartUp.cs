/*
 * Shows a filter dialog for a report command, runs the stored procedure named in the command's
 * store_proc setting with the chosen dates, ma_dvcs prefix and luy_ke, and shows the first result
 * table in a modal browse window. Keys on that browse drive further work on ct00: F5 lists the
 * rows of the active tk, Ctrl+F5 totals them by tk_du with opening and closing balances, and F5
 * inside that window lists the rows for one tk_du. Ctrl+R reruns the stored procedure, F7 prints,
 * and F4 opens a further dialog. The handlers share static state that Show must fill first:
 * drCommandInfo, dsGlcd1, cmdQuery, the date range, Ma_dvcs, sFieldArrays and the tk picked in
 * Ctrl+F5. When the command is missing, the dialog is cancelled, the query returns nothing, or the
 * browse closes, the application shuts down unless it runs inside the host process whose name the
 * code checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using LorlaNor;
using System.Windows;
using System.Windows.Controls;
using LorlaNor.SM.FormBrowse;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows;
using System.Windows.Media;
using Checker = Glcd1dv.Checker;

namespace Glcd1133
{
    /// <summary>
    /// Run sets Namespace and calls Show, which does all its work synchronously through modal
    /// dialogs, so Run returns only after the browse window has closed.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// One-row table with the columns ngay_ct1, ngay_ct2, luy_ke and mau_bc, in that order;
        /// Show recreates it and binds it to the filter dialog. Its luy_ke value later decides
        /// which columns DataGrid_Loaded hides and which report variant _browser_F7 asks for.
        /// </summary>
        static DataTable dtFilter = new DataTable("Filter");
        //module
        private static DataSet dsGlcd1;
        /// <summary>
        /// Command row looked up by menu id; the code reads its parameter, Title, Title2,
        /// store_proc, Vbrowse1/2, Ebrowse1/2, Bar, Bar2 and rep_file columns.
        /// </summary>
        private static DataRow drCommandInfo;//thong tin chuc nang         
        /// <summary>
        /// Default value that Show overwrites with the M_MA_NT0 option; ReportTypeCaption puts it
        /// into its label.
        /// </summary>
        public static string M_ma_nt0 = "VND";

        /// <summary>
        /// Value of cbmau_bc taken after the query; when it is nonzero, the Ctrl+F5 view also
        /// computes and shows the _nt balance rows.
        /// </summary>
        int nMau_bc_nt = 0;
        private FormBrowse oBrowse;
        /// <summary>
        /// Static so that detail_F5, fired from this window, can read its active record.
        /// </summary>
        private static FormBrowse detailCtrlF5;
        private static DataTable dataDetailCtrlF5;
        private static DataTable dtInfo;
        /// <summary>
        /// Kept after the first run so Ctrl+R can execute the same command again with the same
        /// parameter values.
        /// </summary>
        private static SqlCommand cmdQuery;
        /// <summary>
        /// Pipe-separated browse formats from the command row: index 0 for the main grid, 1 for
        /// both detail lists (F5 and detail_F5), 2 for the Ctrl+F5 totals. For example, "a|b|c"
        /// gives { "a", "b", "c" }; fewer than three parts makes the handler that needs the missing
        /// index throw.
        /// </summary>
        private static string[] sFieldArrays;
        /// <summary>
        /// sIp_gia hien thi gia ban hang.
        /// </summary>
        private static string
            sIp_gia,
            sIp_gia_nt,
            sIp_tien,
            sIp_tien_nt,
            sIp_sl,
            sNum_separator;
        /// <summary>
        /// _ngay_ct1 and _ngay_ct2 start as the system period and are replaced by the dates entered
        /// in the dialog; every later query uses these replaced values.
        /// </summary>
        public static DateTime _ngay_ct1, _ngay_ct2, M_ngay_ct0;

        /// <summary>
        /// Set only when the result has at least four tables; otherwise it keeps whatever value it
        /// already had.
        /// </summary>
        public static DataTable dtHTKK;
        private string luy_ke = "0";
        /// <summary>
        /// Namespace is set before Show so the base class has it while the module runs; Menu_Id
        /// comes from StartupBase.
        /// </summary>
        public override void Run()
        {
            Namespace = "Glcd1133";            
            Show(Menu_Id);
        }

        private static string tk = "";
        /// <summary>
        /// GetSum reads table 1 when this is "0" and table 2 otherwise; nothing in this class
        /// changes it.
        /// </summary>
        public static string LoaiSc = "0";
        /// <summary>
        /// Starts as "%" and becomes the dialog's unit text with each "_" escaped as "[_]",
        /// followed by "%". For example, "A_1" becomes "A[_]1%", and the detail queries append one
        /// more "%", so LIKE treats the underscore literally.
        /// </summary>
        public static string Ma_dvcs = "%";
        /// <summary>
        /// After Show, this holds only the part of the command parameter before the first ";". The
        /// part after it, if any, goes uppercased into M_MAU_HTKK.
        /// </summary>
        public static string Parameter = "0";
        public static string M_MAU_HTKK = "A";
        public static string M_VERSION_HTKK = "";
        /// <summary>
        /// Set to true when the lblgccdkt box is checked. While it is false,
        /// DataGrid_FieldLayoutInitialized hides three columns.
        /// </summary>
        private static bool iscdkt=false;
        public static string K_XML = "";
        private void Show(string id)
        {            
            // The command is looked up before any option is read. A null or empty row ends the
            // module just below.
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);

            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();

            // Hosted inside ZalnoVel the module just returns; run on its own it shuts the
            // application down. The same rule applies on cancel, on an empty result and after the
            // browse closes.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) // Neu khong tim thay oPTION_CODE
            {
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    System.Windows.Application.Current.Shutdown();
                return;
            }

            #region Them bao cao vao tblInfo
            // Header data for printing: one row holding tk names, the period and signer names. The
            // dates and signers are written only after the query succeeds.
            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("tk", typeof(String)));
            dtInfo.Columns.Add(new DataColumn("ten_tk", typeof(String)));
            dtInfo.Columns.Add(new DataColumn("ten_tk2", typeof(String)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));

            dtInfo.Columns.Add(new DataColumn("M_TEN_KTT"));
            dtInfo.Columns.Add(new DataColumn("M_TEN_KTT2"));
            dtInfo.Columns.Add(new DataColumn("M_TEN_GD"));
            dtInfo.Columns.Add(new DataColumn("M_TEN_GD2"));

            // One blank row is added now so later code can write into Rows[0] without checking the
            // row count.
            dtInfo.Rows.Add(dtInfo.NewRow());

           
            // Any exception in this block, such as a system variable that is not a DateTime, is
            // caught and ignored. The remaining statements in the block are skipped, and those
            // fields keep their earlier or default values.
            try
            {
                //Cac gia tri so

                _ngay_ct1 = (DateTime)SysObj.GetSysVar("M_NGAY_CT1");
                _ngay_ct2 = (DateTime)SysObj.GetSysVar("M_NGAY_CT2");

                sNum_separator = SysObj.GetOption("M_NUM_SEPARATOR").ToString();
                sIp_gia = SysObj.GetOption("M_IP_GIA").ToString();
                sIp_gia_nt = SysObj.GetOption("M_IP_GIA_NT").ToString();
                sIp_tien = SysObj.GetOption("M_IP_TIEN").ToString();
                sIp_tien_nt = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                sIp_sl = SysObj.GetOption("M_IP_SL").ToString();
                

                K_XML=SysObj.GetOption("K_XML").ToString();

                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_VERSION_HTKK = SysObj.GetOption("M_VERSION_HTKK").ToString();

                // Example: a parameter of "2;b" leaves Parameter "2" and sets M_MAU_HTKK to "B".
                // An empty parameter becomes "0", and M_MAU_HTKK keeps its previous value.
                Parameter = drCommandInfo["parameter"].ToString().Trim();
                if (Parameter == "") Parameter = "0";
                string [] parameters = Parameter.Split(';');
                Parameter = parameters[0];
                if (parameters.Count() > 1) M_MAU_HTKK = parameters[1].ToUpper();
                  

            }
            catch (Exception)
            {
            }

            #endregion

            // Column order matters, because the Rows.Add call below fills the columns by position.
            dtFilter = new DataTable("Filter");
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct1", typeof(DateTime)), new DataColumn("ngay_ct2", typeof(DateTime)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("luy_ke", typeof(int)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("mau_bc", typeof(int)) });
            // Initial row: the system period, luy_ke 0 and mau_bc 1.
            dtFilter.Rows.Add(_ngay_ct1, _ngay_ct2, 0, 1);

            Glcd1Loc oCtl = new Glcd1Loc { DisplayLanguage = M_LAN };       
         
            oCtl.DataContext = dtFilter;
            oCtl.BindingSysObj = SysObj;
            oCtl.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            if (M_LAN != "V")
                oCtl.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());

            LorlaNor.SysFunc.LoadIcon(oCtl);

            // ShowDialog returns a nullable bool, and only an explicit false exits here. A null
            // result falls through and continues as if confirmed.
            if (false == oCtl.ShowDialog())
            {
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    System.Windows.Application.Current.Shutdown();
                return;
            }

            // The dialog controls are read after it has closed, and these values replace the
            // system dates for the rest of the module.
            luy_ke = oCtl.txtluy_ke.Text.Trim();
            _ngay_ct1 = DateTime.Parse(oCtl.M_NGAY_CT1.ToString());
            _ngay_ct2 = DateTime.Parse(oCtl.M_NGAY_CT2.ToString());
            Ma_dvcs = oCtl.txtMaDVCS.Text.Trim().Replace("_", "[_]") + "%";
            // Checked box: the second name in store_proc (split on "|") is used, with an extra
            // @mau_bc taken from the selected row's file_maubc. Unchecked: the first name is used.
            // In both branches, @Ma_dvcs is the dialog text plus "%" without the "[_]" escaping
            // applied to Ma_dvcs.
            if (oCtl.lblgccdkt.IsChecked == true)
            {
                    iscdkt = true;
                    string[] indexStore = drCommandInfo["store_proc"].ToString().Split("|".ToCharArray());

                    cmdQuery = new SqlCommand(indexStore[1]);
                    cmdQuery.CommandType = CommandType.StoredProcedure;
                    cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
                    cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
                    cmdQuery.Parameters.Add("@mau_bc", SqlDbType.VarChar).Value = (oCtl.cboChon_mau.SelectedItem as DataRowView)["file_maubc"].ToString().Trim();
                    cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = oCtl.txtMaDVCS.Text+"%";
                    cmdQuery.Parameters.Add("@luy_ke", SqlDbType.VarChar).Value = Int32.Parse(luy_ke);
                }
                else
                {
                    string[] indexStore = drCommandInfo["store_proc"].ToString().Split("|".ToCharArray());
                    cmdQuery = new SqlCommand(indexStore[0]);
                    cmdQuery.CommandType = CommandType.StoredProcedure;
                    cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
                    cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
                    cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = oCtl.txtMaDVCS.Text+"%";
                    cmdQuery.Parameters.Add("@luy_ke", SqlDbType.VarChar).Value = Int32.Parse(luy_ke);
                }
            // The query result comes back as a DataSet. Everything below depends on it having at
            // least one table.
            dsGlcd1 = SysObj.ExcuteReader(cmdQuery);
            // dtHTKK is taken only when the set holds four or more tables.
            if (dsGlcd1 != null && dsGlcd1.Tables.Count > 3)
                dtHTKK = dsGlcd1.Tables[3];
            // A null or empty result ends the module the same way a cancelled dialog does.
            if (dsGlcd1 == null || dsGlcd1.Tables.Count == 0)
            {
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    System.Windows.Application.Current.Shutdown();
                return;
            }
            // Parsed from the second combo box. A value that is not an integer throws here, before
            // the browse is built.
            nMau_bc_nt = int.Parse(oCtl.cbmau_bc.Value.ToString());

            // dtFilter joins the result as its last table. A DataTable can belong to only one
            // DataSet, so Ctrl+R must remove it from the old set before adding it to the new one.
            dsGlcd1.Tables.Add(dtFilter);
            dtInfo.Rows[0]["ngay_ct1"] = _ngay_ct1;
            dtInfo.Rows[0]["ngay_ct2"] = _ngay_ct2;

            // Signer names for the printed report, looked up in both languages regardless of
            // M_LAN.
            dtInfo.Rows[0]["M_TEN_KTT"] = SysObj.GetOption("M_TEN_KTT").ToString();
            dtInfo.Rows[0]["M_TEN_KTT2"] = SysObj.GetOption("M_TEN_KTT2").ToString();
            dtInfo.Rows[0]["M_TEN_GD"] = SysObj.GetOption("M_TEN_GD").ToString();
            dtInfo.Rows[0]["M_TEN_GD2"] = SysObj.GetOption("M_TEN_GD2").ToString();

            // The format column is chosen by language and report type. For example, M_LAN "E" with
            // cbmau_bc 1 reads Ebrowse2, while M_LAN "V" with cbmau_bc 0 reads Vbrowse1.
            if (M_LAN == "V")                
                if (int.Parse(oCtl.cbmau_bc.Value.ToString()) == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                if (int.Parse(oCtl.cbmau_bc.Value.ToString()) == 0)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
            string formatField = sFieldArrays[0];

            // Browser des
            oBrowse = new FormBrowse(SysObj, dsGlcd1.Tables[0].DefaultView, formatField);
            // The key handlers must be attached before ShowDialog, because that call blocks until
            // the window closes.
            oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
            oBrowse.F5 += new FormBrowse.GridKeyUp_F5(_browser_F5);
            oBrowse.CTRL_F5 += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_F5);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(_browser_F7);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            // DataGrid_Loaded detaches itself after its first run, while FieldLayoutInitialized
            // stays attached.
            oBrowse.DataGrid.Loaded += DataGrid_Loaded;
            oBrowse.DataGrid.FieldLayoutInitialized+=DataGrid_FieldLayoutInitialized;           
            // The two extra buttons are added only when the form has an item named tbReport.
            Object btnNew1 = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (btnNew1 != null)
            {
           
                ToolBar toolBar = btnNew1 as ToolBar;
                ToolBarButton btnXemct = new ToolBarButton();
                btnXemct.BorderBrush = Brushes.Transparent;
                btnXemct.Name = "btnXemct";
                btnXemct.Text = M_LAN.Equals("V")
                    ? "Xem tổng phát sinh theo tk đ.ứng"
                    : "Total amount by reference account";
                btnXemct.ToolTip = "Ctrl + F5";
                btnXemct.ImagePath = @"Images\View.png";
                btnXemct.Click += newButton_Click;
                // Inserting at 3 and then at 5 puts the F4 button two places after the Ctrl+F5
                // button. Insert throws unless the toolbar already has at least four items.
                toolBar.Items.Insert(3, btnXemct);
                ToolBarButton btnF4 = new ToolBarButton();
                btnF4.BorderBrush = Brushes.Transparent;
                btnF4.Name = "btnF4";
                btnF4.Text = "Xuất XML";
                btnF4.ToolTip = "F4";
                btnF4.ImagePath = @"Images\AddNew.png";
                btnF4.Click += exportXml_Click;
                toolBar.Items.Insert(5, btnF4);
            }
            // Adds the label for the total row in the name column of the main grid.
            UpdateSummary();
            SysFunc.LoadIcon(oBrowse.frmBrw);

            oBrowse.frmBrw.DisplayLanguage = M_LAN;
            oBrowse.frmBrw.EscToClose = true;
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (M_LAN != "V")
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
            oBrowse.frmBrw.LanguageID = "Glcd1133Browse";
            // Blocks until the user closes the browse, and the shutdown check below runs
            // afterwards.
            oBrowse.ShowDialog();

            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                System.Windows.Application.Current.Shutdown();
        }

        // Add handle for F4

        private void exportXml_Click(object sender, RoutedEventArgs e)
        {
            // Passes null arguments, which oBrowse_F4 does not read.
            oBrowse_F4(null, null);
        }

        private void oBrowse_F4(object sender, System.EventArgs e)
        {          
            // Opens the dialog with only a title, Bar or Bar2 depending on language; no data from
            // the browse is passed to it.
            Gltcd1F4 oF4 = new Gltcd1F4();
            if (M_LAN == "V")
                oF4.Title = SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
            else
                oF4.Title = SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());
            oF4.ShowDialog();
        }

        /// <summary>
        /// Builds a DataView RowFilter from the choices in the F10-style dialog. Each later
        /// matching branch overwrites the earlier one, so the last true option wins. For example,
        /// rdoBac with txtBac "2" and rdoTkCt gives "bac_tk &lt;=2 AND loai_tk = 1". If no branch
        /// matches, the empty filter shows all rows.
        /// </summary>
        private void oBrowse_F11(object sender, System.EventArgs e)
        {
            Glcd1F10 F11 = new Glcd1F10();
            if (M_LAN != "V")
                F11.Title = "Filter";

            SysFunc.LoadIcon(F11);

            if (F11.ShowDialog() != true) return;

            string filter = "";
            // The tk_sc filter is used only when the text is exactly "1", which gives "tk_sc=1".
            if (F11.rdoSc.IsChecked == true &&  F11.txtSc.Text.Trim()=="1")            
            {
                filter = "tk_sc=" + F11.txtSc.Text;
            }
            if (F11.rdoTk.IsChecked == true)
            {
                filter = "tk LIKE '" + F11.txtTk.Text.Trim() + "%'";
            }
            if (F11.rdoBac.IsChecked == true)
            {
                filter = "bac_tk <=" + F11.txtBac.Text;
                if (F11.rdoTkCt.IsChecked == true)
                    filter += " AND loai_tk = 1";
            }

            (oBrowse.DataGrid.DataSource as DataView).RowFilter = filter;
            
            // Summary definitions are cleared first so UpdateSummary does not stack a second total
            // row on top of the old one.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

            UpdateSummary();
        }

        /// <summary>
        /// Puts the total label in ten_tk for Vietnamese and in ten_tk2 otherwise, matching the
        /// name column each language displays.
        /// </summary>
        private void UpdateSummary()
        {
            oBrowse.AddValueSummary(new string[] { M_LAN == "V" ? "ten_tk" : "ten_tk2"},
                new string[]{M_LAN == "V" ? "Tổng cộng:" : "Total:"});
        }
        #region Filter
        /// <summary>
        /// Language-dependent labels: each property returns Vietnamese text when M_LAN is "V" and
        /// English otherwise.
        /// </summary>
        public static string Bu_truct0
        {
            get
            {
                if (M_LAN == "V")
                    return "Tính theo từng mã khách (có thể dư 2 vế)";
                else
                    return "According to each customer code (can balance two sides)";
            }
        }

        public static string Bu_truct1
        {
            get
            {
                if (M_LAN == "V")
                    return "Tính theo cả tài khoản (dư 1 vế)";
                else
                    return "According to the account (balance 1 sides)";
            }
        }

        public static string Bu_tru0
        {
            get
            {
                if (M_LAN == "V")
                    return "Cộng và bù trừ theo mã khách của các tk cấp dưới";
                else
                    return "Public and clearing customer account code of subordinates";
            }
        }

        public static string Bu_tru1
        {
            get
            {
                if (M_LAN == "V")
                    return "Cộng theo tk cấp dưới (không bù trừ theo mã khách)";
                else
                    return "Account aggregation subodinates (not clearing upon client code)";
            }
        }

        public static string Bu_tru2
        {
            get
            {
                if (M_LAN == "V")
                    return "Bù trừ theo tk cấp dưới (dư 1 vế)";
                else
                    return "Offset by account lower level (balance 1 sides)";
            }
        }
        #endregion

        /// <summary>
        /// Runs once per grid, as it unsubscribes at the end. It attaches a handler that sets each
        /// row's font weight from its "bold" column, and it hides the luy_ke columns when luy_ke is
        /// "0".
        /// </summary>
        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = sender as BasicGridView;
            grid.RecordsInViewChanged += (s, args) =>
            {

                // The loop walks every top-level record on each scroll or view change. Records
                // that currently have no presenter are skipped and get their weight when they come
                // into view.
                for (int index = 0; index < grid.Records.Count; index++)
                {
                    DataRecord record = grid.Records[index] as DataRecord;
                    if (record != null)
                    {
                        RecordPresenter recordPresenter = RecordPresenter.FromRecord(record);

                        if (recordPresenter != null)
                        {
                            // Rows whose bold value is "1" are made bold, and all others are set
                            // to Normal explicitly so the weight always matches the current row.
                            if (record.RecordType == RecordType.DataRecord)
                                if ((record.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                                    {
                                        recordPresenter.FontWeight = FontWeights.Bold;
                                    }
                                    else
                                    {
                                        recordPresenter.FontWeight = FontWeights.Normal;
                                    }
                        }
                    }
                }
            };
 
             //Xet luy ke
            if (dtFilter.Rows[0]["luy_ke"].ToString().Equals("0"))
            {
                // Matching is by prefix, so "ps_no1" also hides a field such as "ps_no10", and
                // every field starting with "lk_" is hidden.
                for (int i = 0; i < grid.FieldLayouts[0].Fields.Count; i++)
                {
                    Field field= grid.FieldLayouts[0].Fields[i] ;
                    if (field.Name.StartsWith("lk_") || field.Name.StartsWith("ps_no1") || field.Name.StartsWith("ps_co1")
                        || field.Name.StartsWith("no_dn") || field.Name.StartsWith("co_dn") || field.Name.StartsWith("ps_no_nt1")
                        || field.Name.StartsWith("ps_co_nt1"))
                    {
                        field.Visibility = Visibility.Collapsed;
                        // Each matched field gets zero width as well as Collapsed visibility.
                        field.Width = new FieldLength(0);
                    }
                    
                }
            }


            grid.Loaded -= DataGrid_Loaded;
        }

        /// <summary>
        /// Toolbar entry for the same view as the Ctrl+F5 key.
        /// </summary>
        private void newButton_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_CTRL_F5(null, null);
        }

        private void filterButton_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F11(null, null);
        }

        #region BU TRU TAI KHOAN
        /// <summary>
        /// Ctrl + F5: Xem phat sinh doi ung cua tk
        /// </summary>       
        private  void oBrowse_CTRL_F5(object sender, EventArgs e)
        {

            // Two active-record checks are made: one on the browse wrapper and one on its grid,
            // and both must be set before the row is read.
            if (oBrowse.ActiveRecord == null) return;
            string formatField = sFieldArrays[2];

            
            if (oBrowse.DataGrid.ActiveRecord == null) return;
            DataRow dataRow = ((oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView).Row;

            // tk is stored in the static field so detail_F5 can reuse it after this window opens.
            tk = dataRow["tk"].ToString().Trim();
            // IDENTITY() is allowed only in SELECT INTO, so the rows go through #tmp first. The
            // first result set is therefore the final SELECT. Matching on tk is by prefix: tk
            // "131" also collects "1311". Rows are grouped by tk_du, and dmtk supplies the names.
            string selectString = "SELECT IDENTITY(INT,1,1) as stt, c.tk_du, MAX(d.ten_tk) ten_tk,MAX(d.ten_tk2) ten_tk2,  SUM(c.ps_no) ps_no, SUM(c.ps_no_nt) ps_no_nt, " +
                " SUM(c.ps_co) ps_co, SUM(c.ps_co_nt) ps_co_nt INTO #tmp FROM ct00 c LEFT JOIN dmtk d on c.tk_du = d.tk " +
                "WHERE c.ngay_ct BETWEEN @ngay_ct1 AND @ngay_ct2 AND c.tk LIKE @tk + '%' AND c.ma_dvcs LIKE @ma_dvcs + '%'   " +
                "GROUP BY c.tk_du; SELECT * FROM #tmp;";
            SqlCommand ctrlF5Command = new SqlCommand(selectString);
            // .Date strips the time part, so the whole last day falls within BETWEEN.
            ctrlF5Command.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1.Date;
            ctrlF5Command.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2.Date;
            ctrlF5Command.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
            ctrlF5Command.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;

            System.Diagnostics.Debug.WriteLine(selectString, "Ctrl + F5 Command");           
            // Tables[0] is the grouped #tmp result. One row is returned per tk_du.
            dataDetailCtrlF5 = SysObj.ExcuteReader(ctrlF5Command).Tables[0];

            detailCtrlF5 = new FormBrowse(SysObj, dataDetailCtrlF5.DefaultView, formatField);
            detailCtrlF5.F5 += new FormBrowse.GridKeyUp_F5(detail_F5);
            detailCtrlF5.frmBrw.EscToClose = true;
            detailCtrlF5.frmBrw.ShowInTaskbar = false;
            LorlaNor.SysFunc.LoadIcon(detailCtrlF5.frmBrw);
            detailCtrlF5.frmBrw.Title =
                LorlaNor.SysFunc.Cat_Dau("Tổng hợp ps theo tài khoản đối ứng của tk " + tk);
            if (M_LAN != "V")
                detailCtrlF5.frmBrw.Title =
                    LorlaNor.SysFunc.Cat_Dau("Total amount of account " + tk);

            // Compute returns DBNull for an empty table, and ToD turns that into 0.
            object sum_ps_no = dataDetailCtrlF5.Compute("SUM(ps_no)", "");
            object sum_ps_co = dataDetailCtrlF5.Compute("SUM(ps_co)", "");
            object sum_ps_no_nt = dataDetailCtrlF5.Compute("SUM(ps_no_nt)", "");
            object sum_ps_co_nt = dataDetailCtrlF5.Compute("SUM(ps_co_nt)", "");

            // Balances come from the active row of the main browse, not from this new window.
            decimal _no_dk = GetDu("no_dk");
            decimal _co_dk = GetDu("co_dk");
            decimal _no_ck = GetDu("no_ck");
            decimal _co_ck = GetDu("co_ck");
            decimal _no_dk_nt=0;
            decimal _co_dk_nt=0;
            decimal _no_ck_nt=0;
            decimal _co_ck_nt=0;

            // The _nt balances are read only when nMau_bc_nt is nonzero; otherwise they stay at 0.
            if (nMau_bc_nt != 0)
            {
                _no_dk_nt = GetDu("no_dk_nt");
                _co_dk_nt = GetDu("co_dk_nt");
                _no_ck_nt = GetDu("no_ck_nt");
                _co_ck_nt = GetDu("co_ck_nt");
            }
            // Opening and closing balances are netted into one side. Example: no_dk 500 and co_dk
            // 200 give _no_dk 300 and _co_dk 0. No_dk 200 and co_dk 500 give _no_dk -300, which
            // the next step turns into _co_dk 300 and _no_dk 0. Equal values leave both at 0.
            _no_dk -= _co_dk;
            _no_ck -= _co_ck;
            _no_dk_nt -= _co_dk_nt;
            _no_ck_nt -= _co_ck_nt;

            if (_no_dk > 0) _co_dk = 0;
            else
            {
                _co_dk = -_no_dk;
                _no_dk = 0;
            }

            if (_no_ck > 0) _co_ck = 0;
            else
            {
                _co_ck = -_no_ck;
                _no_ck = 0;
            }

            if (_no_dk_nt > 0) _co_dk_nt = 0;
            else
            {
                _co_dk_nt = -_no_dk_nt;
                _no_dk_nt = 0;
            }

            if (_no_ck_nt > 0) _co_ck_nt = 0;
            else
            {
                _co_ck_nt = -_no_ck_nt;
                _no_ck_nt = 0;
            }


            // Three label rows, opening, period and closing, go into the name column. The value
            // rows below are added in the same order.
            detailCtrlF5.AddValueSummary(new string[] { M_LAN == "V" ? "ten_tk" : "ten_tk2"},
                new string[] { M_LAN == "V" ? "Số dư " +(_no_dk>0?"nợ ":_co_dk>0? "có ":"") +"đầu kỳ:"
                    : _no_dk>0?"Opening debit balance":_co_dk>0? "Opening credit balance:":"Opening balance:"});
            detailCtrlF5.AddValueSummary(new string[] { M_LAN == "V" ? "ten_tk" : "ten_tk2"},
                new string[] { M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:" });
            detailCtrlF5.AddValueSummary(new string[] { M_LAN == "V" ? "ten_tk" : "ten_tk2" }, 
                new string[] { M_LAN == "V"? "Số dư " + (_no_ck > 0 ? "nợ " : _co_ck > 0 ? "có " : "") + "cuối kỳ:" 
                    : _no_ck>0?"Closing debit balance":_co_ck>0? "Closing credit balance:":"Closing balance:"});
            
            
            // Amounts are formatted with the M_IP_TIEN pattern. The _nt rows further down use
            // M_IP_TIEN_NT.
            detailCtrlF5.AddValueSummary(new string[] { "ps_no", "ps_co" },
                new string[] { _no_dk.ToString(sIp_tien), _co_dk.ToString(sIp_tien) });

            detailCtrlF5.AddValueSummary(new string[] { "ps_no", "ps_co" },
                new string[] { ToD(sum_ps_no).ToString(sIp_tien), ToD(sum_ps_co).ToString(sIp_tien) });

            detailCtrlF5.AddValueSummary(new string[] { "ps_no", "ps_co" },
                new string[] { _no_ck.ToString(sIp_tien), _co_ck.ToString(sIp_tien) });

            // The foreign-currency rows appear only when nMau_bc_nt is nonzero.
            if (nMau_bc_nt != 0)
            {

                detailCtrlF5.AddValueSummary(new string[] { "ps_no_nt", "ps_co_nt" },
                    new string[] { _no_dk_nt.ToString(sIp_tien_nt), _co_dk_nt.ToString(sIp_tien_nt) });

                detailCtrlF5.AddValueSummary(new string[] { "ps_no_nt", "ps_co_nt" },
                   new string[] { ToD(sum_ps_no_nt).ToString(sIp_tien_nt), ToD(sum_ps_co_nt).ToString(sIp_tien_nt) });

                detailCtrlF5.AddValueSummary(new string[] { "ps_no_nt", "ps_co_nt" },
                   new string[] { _no_ck_nt.ToString(sIp_tien_nt), _co_ck_nt.ToString(sIp_tien_nt) });

            }
            detailCtrlF5.frmBrw.LanguageID = "Glcd1133CtrlF5";
            // Modal, so the main browse waits until this window closes.
            detailCtrlF5.ShowDialog();
        }

        /// <summary>
        /// Reads a cell of the main browse's active record and returns 0 when there is no record or
        /// the value is null or DBNull. The direct cast needs a boxed decimal; any other numeric
        /// type throws InvalidCastException.
        /// </summary>
        private decimal GetDu(string fieldName)
        {
            if (oBrowse.ActiveRecord == null) return 0;
            object value = oBrowse.ActiveRecord.Cells[fieldName].Value;
            if (value == null || value is DBNull) return 0;
            return (decimal)value;
        }

        #region Detail For Sub Account
        /// <summary>
        /// Chi tiết ps đối ứng với tk đang xem.
        /// </summary>        
        private void detail_F5(object sender, EventArgs e)
        {
            // Uses the same format as the F5 detail, since both queries return the same columns.
            // tk is the value stored by the Ctrl+F5 call that opened this window.
            string formatField = sFieldArrays[1];
            // Summary rows and anything else that is not a DataRecord are ignored.
            if (!(detailCtrlF5.DataGrid.ActiveRecord is DataRecord)) return;
            string doiUngTK = (detailCtrlF5.DataGrid.ActiveRecord as DataRecord).Cells["tk_du"].Value.ToString();
            
            // Both tk and tk_du are matched by prefix. For example, tk_du "331" also takes "3311"
            // rows. Rows are ordered by date, then dmct.stt_ct_nkc, so_ct and record keys, with
            // debit rows before credit rows for the same line.
            string selectString = "SELECT identity(int,1,1) stt, ct.stt_rec, ct.stt_rec0,ct.ma_ct, ct.ngay_ct, ct.so_ct," +
                "ct.dien_giai, ct.tk, ct.tk_du, ct.ma_kh, ct.ma_vv," +
                "ct.ps_no, ct.ps_no_nt, ct.ps_co, ct.ps_co_nt,  ct.ma_nt, ct.ty_gia, " +
                "dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2, ct.ma_dvcs, ct.ma_qs  " +
                "INTO #tmp " +
                "FROM ct00 ct " +
                "LEFT JOIN dmct ON ct.ma_ct = dmct.ma_ct  LEFT JOIN dmkh ON ct.ma_kh = dmkh.ma_kh " +
                "WHERE ct.ngay_ct BETWEEN @ngay_ct1 AND @ngay_ct2 AND ct.tk LIKE @tk + '%' AND ct.tk_du LIKE @tk_du + '%' " +
                " AND ct.ma_dvcs LIKE @ma_dvcs + '%' " +
                "ORDER BY ct.ngay_ct, dmct.stt_ct_nkc, ct.so_ct, ct.stt_rec, ct.stt_rec0,"+
                "CASE WHEN ps_no > 0 THEN 0 ELSE 1 END " +
                ", tk, tk_du, ma_vv;" +
                " SELECT * FROM #tmp";

            SqlCommand detailCommand = new SqlCommand(selectString);
            detailCommand.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1.Date;
            detailCommand.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2.Date;
            detailCommand.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
            detailCommand.Parameters.Add("@tk_du", SqlDbType.VarChar).Value = doiUngTK;
            detailCommand.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;

            System.Diagnostics.Debug.WriteLine(selectString, "Detail F5 of Ctrl + F5 Command"); 
           // As in the other queries, the SELECT INTO produces no result set, so Tables[0] is the
           // #tmp list.
           DataTable detailData= SysObj.ExcuteReader(detailCommand).Tables[0];
           Checker.Verify(detailData, formatField);
            // This window has no key handlers of its own; it only lists rows.
            FormBrowse detailFB = new FormBrowse(SysObj, detailData.DefaultView, formatField);
            detailFB.frmBrw.EscToClose = true;
            detailFB.frmBrw.ShowInTaskbar = false;
            detailFB.frmBrw.Title =
                LorlaNor.SysFunc.Cat_Dau("Chi tiết ps của tài khoản " + tk + " đối ứng với tk " + doiUngTK);
            if (M_LAN != "V")
                detailFB.frmBrw.Title =
                    "Details of account " + tk + " reference to account " + doiUngTK;

            detailFB.frmBrw.LanguageID = "Glcd1133DeatilF5";
            detailFB.ShowDialog();

        }
        #endregion
        #endregion

        /// <summary>
        /// While iscdkt is false, three columns are hidden as each field layout initializes; when
        /// it is true, all columns stay visible.
        /// </summary>
        void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            XamDataGrid xamDataGrid = sender as XamDataGrid;

            //Bu truc cdkt
            if (!iscdkt)
            {
                xamDataGrid.FieldLayouts[0].Fields["ma_cdkt"].Visibility = Visibility.Collapsed;
                xamDataGrid.FieldLayouts[0].Fields["ts_nv"].Visibility = Visibility.Collapsed;
                xamDataGrid.FieldLayouts[0].Fields["khong_am"].Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Reads a single total from the first row of table 1 or table 2, chosen by LoaiSc. It
        /// needs that table to have at least one row and the value to be a boxed decimal, with null
        /// or DBNull returned as 0.
        /// </summary>
        decimal GetSum(string fieldName)
        {
            object value=null;
            if (LoaiSc.ToString().Trim().Equals("0"))
            {
                value = dsGlcd1.Tables[1].Rows[0][fieldName];
            }
            else
            {
                value = dsGlcd1.Tables[2].Rows[0][fieldName];
            }

            if (value == null || value is DBNull) return 0;
            return (decimal)value;

        }

        /// <summary>
        /// Reruns the stored query and keeps the grid position. A null new result leaves the old
        /// data unchanged.
        /// </summary>
        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet newData = SysObj.ExcuteReader(cmdQuery);
            if (dsGlcd1 == null || newData == null) return;

            DataRecord activeRecord = oBrowse.ActiveRecord;
            int activeIndex = 0;
            if (activeRecord != null) activeIndex = activeRecord.Index;

            // Tables at or beyond the new result's count, such as dtFilter, move from the old set
            // to the new one. i is not incremented because RemoveAt shifts the next table into
            // position i. Example: new 4 tables, old 5 (4 plus Filter): at i=4 Filter moves, the
            // old count drops to 4, and the loop ends.
            for (int i = newData.Tables.Count; i < dsGlcd1.Tables.Count; )
            {
                DataTable table = dsGlcd1.Tables[i];
                dsGlcd1.Tables.RemoveAt(i);
                newData.Tables.Add(table);
            }

            // The old set is dropped after its extra tables have been moved, and the browse
            // rebinds to the new table 0.
            dsGlcd1 = newData;
            oBrowse.DataGrid.DataSource = dsGlcd1.Tables[0].DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            // The old index is reapplied only while it is still within the new record count.
            // Otherwise, no record is made active.
            if (activeIndex < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[activeIndex];
            UpdateSummary();
        }

        /// <summary>
        /// Infragistics summary that adds a field's values only for records whose tk_sc is greater
        /// than 0. For example, a value of 100 with tk_sc 1 counts, while tk_sc 0 or DBNull is
        /// skipped.
        /// </summary>
        class SumIfSummaryCalculator : SummaryCalculator
        {
            /// <summary>
            /// Running total, reset by BeginCalculation and returned by EndCalculation.
            /// </summary>
            decimal nSum;

            public SumIfSummaryCalculator()
            {
            }

            public override string Description
            {
                get { return "Sum"; }
            }

            public override string DisplayName
            {
                get { return "Sum"; }
            }

            public override string Name
            {
                get { return "Sum"; }
            }

            public override void Aggregate(object dataValue, SummaryResult summaryResult, Record record)
            {
                decimal value;
                decimal tkscVal = 0;
                // The record must be a DataRecord with a tk_sc cell, and a non-DBNull tk_sc must
                // hold a boxed decimal for the cast to work.
                object objTkScVal=(record as DataRecord).Cells["tk_sc"].Value;
                if (! (objTkScVal is DBNull))
                    tkscVal=(decimal)objTkScVal;

                if (ToDecimal(dataValue, out value, summaryResult, record) && tkscVal > 0)
                {
                    nSum += value;
                }
            }

            public override void BeginCalculation(SummaryResult summaryResult)
            {
                nSum = 0;
            }

            /// <summary>
            /// Nullable numeric types are accepted because the check uses their underlying type.
            /// </summary>
            public override bool CanProcessDataType(Type dataType)
            {
                Type type = Infragistics.CoreUtilities.GetUnderlyingType(dataType);
                return Infragistics.Windows.Utilities.IsNumericType(type);
            }

            public override object EndCalculation(SummaryResult summaryResult)
            {
                return nSum;
            }

            /// <summary>
            /// Null, DBNull and the empty string all count as empty; any other value, including
            /// whitespace text, does not.
            /// </summary>
            public bool IsNullOrEmpty(Object value)
            {
                if (value == null || DBNull.Value == value)
                    return true;

                String str = value as String;
                if (str != null && 0 == str.Length)
                    return true;

                return false;
            }

            /// <summary>
            /// Decimals are used as they are. A double or float that is NaN or Infinity is
            /// rejected, and other values are converted through Infragistics. For example, double
            /// 2.5 gives 2.5m and true, while double.NaN skips conversion and returns false. The
            /// method returns true only when the final value is a decimal.
            /// </summary>
            bool ToDecimal(Object val, out decimal number, SummaryResult summaryResult, Record record)
            {
                number = 0;

                if (IsNullOrEmpty(val)) return false;

                if (!(val is decimal))
                {
                    // Handle doubles and floats by checking for Nan and others
                    if (!(val is double) || !Double.IsNaN((double)val))
                    {
                        if (val is double)
                        {
                            if (double.IsNaN((double)val) || double.IsInfinity((double)val))
                                return false;
                        }
                        else if (val is float)
                        {
                            if (float.IsNaN((float)val) || float.IsInfinity((float)val))
                                return false;
                        }

                        val = Infragistics.CoreUtilities.ConvertDataValue(val, typeof(decimal), null, null);
                    }
                }

                if (val is decimal)
                {
                    number = (decimal)val;
                    return true;
                }
                else
                    return false;
            }
        }

        #region Detail For Account
        /// <summary>
        /// Detail of account, Set label are balance at the beginning and the end 
        /// of peroid and total of changed amount on debit and credit of account during peroid
        /// </summary>
        /// <param name="sender">Base for event</param>
        /// <param name="e">Additional info about time when event fired</param>
        private void _browser_F5(object sender, EventArgs e)
        {
            // Uses the same detail format as detail_F5, since both queries return the same
            // columns.
            string formatField = sFieldArrays[1];
            // Abort when a sum record is active
            if (oBrowse.DataGrid.ActiveRecord is SummaryRecord) return;
            // Set variable if exist record
            if (oBrowse.DataGrid.ActiveRecord == null|| (oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem==null) return;
            // The selected tk and all opening and closing balances are read from this row.
            DataRow dataRow = ((oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView).Row;

            // Cretate detail for account data
            string selectString = "SELECT IDENTITY(INT, 1, 1) as stt, ct.stt_rec, ct.stt_rec0,ct.ma_ct, ct.ngay_ct, ct.so_ct," +
                                  "ct.dien_giai, ct.tk, ct.tk_du, ct.ma_nt, ct.ty_gia, " +
                                  "ct.ma_kh, ct.ma_vv," +
                                  "ct.ps_no, ct.ps_no_nt, ct.ps_co, ct.ps_co_nt, dmct.ma_ct_in AS ma_ct0, " +
                                  "dmkh.ten_kh, dmkh.ten_kh2, ct.ma_dvcs, ct.ma_qs " +
                                  "INTO #tmp " +
                                  "FROM ct00 ct LEFT JOIN dmct ON ct.ma_ct = dmct.ma_ct " +
                                  "LEFT JOIN dmkh ON ct.ma_kh = dmkh.ma_kh " +
                                  "WHERE ct.ngay_ct BETWEEN @ngay_ct1 " +
                                  "AND @ngay_ct2 AND ct.tk LIKE @tk + '%' AND ct.ma_dvcs LIKE @ma_dvcs + '%' " +
                                  "ORDER BY ct.ngay_ct, dmct.stt_ct_nkc, " +
                                  "ct.so_ct, ct.stt_rec, ct.stt_rec0, " +
                                  "CASE WHEN ps_no > 0 THEN 0 ELSE 1 END " +
                                  " ; SELECT * FROM #tmp";

            // Add dynamic parameter
            SqlCommand detailCommand = new SqlCommand(selectString);
            // The date range and Ma_dvcs are the ones from the dialog. tk is trimmed and matched
            // by prefix, so child accounts' rows are included.
            detailCommand.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1.Date;
            detailCommand.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2.Date;
            detailCommand.Parameters.Add("@tk", SqlDbType.VarChar).Value = dataRow["tk"].ToString().Trim();
            detailCommand.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            System.Diagnostics.Debug.WriteLine(selectString, "Detail Command");

            // Create data and browser
            DataTable detailData = SysObj.ExcuteReader(detailCommand).Tables[0];

            // Called with the data and the format before the browse is built from them.
            Checker.Verify(detailData, formatField);
            
            FormBrowse detailFB = new FormBrowse(SysObj, detailData.DefaultView, formatField);

            detailFB.frmBrw.EscToClose = true;
            detailFB.frmBrw.ShowInTaskbar = false;

            // Set title
            SysFunc.LoadIcon(detailFB.frmBrw);
            detailFB.frmBrw.Title =
                LorlaNor.SysFunc.Cat_Dau("Sổ chi tiết của tk " + dataRow["tk"].ToString().Trim());
           
            if (M_LAN != "V")
                detailFB.frmBrw.Title =
                    LorlaNor.SysFunc.Cat_Dau("Detail of account " + dataRow["tk"].ToString().Trim());

            
            // No dk and Co Dk
            object no_dk = dataRow["no_dk"];
            // Opening debit and credit are netted into one side. Example: no_dk 300 and co_dk 100
            // give 200 debit and 0 credit, while 100 and 100 fall to the else branch and give 0
            // and 0. These _nt balances are always shown here, unlike in the Ctrl+F5 view.
            object co_dk;
            decimal sodu;
            if (no_dk is DBNull || no_dk == null)
                sodu= 0;
            else
                sodu = ToD(no_dk);

            co_dk =dataRow["co_dk"];
            decimal codu;
            if (co_dk is DBNull || co_dk == null)
                codu= 0;
            else
                codu= ToD(co_dk);

            if (sodu> codu)
            {
                sodu-= codu;
                codu= 0;
            }
            else
            {
                codu-= sodu;
                sodu=0;
            }

            // No dk and Co Dk in foreign currency
            object no_dk_nt=dataRow["no_dk_nt"];
            decimal sodu_nt;
            if (no_dk_nt is DBNull || no_dk_nt == null)
                sodu_nt= 0;
            else
                sodu_nt= ToD(no_dk_nt);

            decimal codu_nt;
            object co_dk_nt = dataRow["co_dk_nt"];
            if (co_dk_nt is DBNull || co_dk_nt == null)
                codu_nt= 0;
            else
                codu_nt= ToD(co_dk_nt);

            // Same netting for the foreign-currency opening balance.
            if (sodu_nt> codu_nt)
            {
                sodu_nt -= codu_nt;
                codu_nt=0;
            }
            else
            {
                codu_nt -= sodu_nt; 
                sodu_nt=0;
            }

            // Opening balance
            detailFB.AddValueSummary(
                new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt","ps_co_nt" },
                new string[] { M_LAN == "V" ? "Số dư " + (sodu>0?"nợ ":codu>0? "có ":"") +"đầu kỳ:"
                    : sodu>0?"Opening debit balance:":codu>0? "Opening credit balance:":"Opening balance:",
                    sodu.ToString(sIp_tien), codu.ToString(sIp_tien),sodu_nt.ToString(sIp_tien_nt),codu_nt.ToString(sIp_tien_nt) });

            // Sum of ps_no and ps_co
            sodu = ToD(detailData.Compute("Sum(ps_no)",""));
            // Period totals come from the listed rows themselves, not from the main row, and an
            // empty list gives 0.
            codu = ToD(detailData.Compute("Sum(ps_co)",""));
            sodu_nt = ToD(detailData.Compute("Sum(ps_no_nt)",""));
            codu_nt = ToD(detailData.Compute("Sum(ps_co_nt)",""));
            detailFB.AddValueSummary(
                new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                new string[] { M_LAN == "V" ? "Số phát sinh trong kỳ:" : "Total arising amount:"
                    , sodu.ToString(sIp_tien), codu.ToString(sIp_tien),sodu_nt.ToString(sIp_tien_nt),codu_nt.ToString(sIp_tien_nt) });

            //No ck va Co ck

            no_dk = dataRow["no_ck"];
            // no_dk and co_dk are reused here to hold no_ck and co_ck for the closing balance.
            if (no_dk is DBNull || no_dk == null)
                sodu= 0;
            else
                sodu = ToD(no_dk);

            co_dk = dataRow["co_ck"];
            if (co_dk is DBNull || co_dk == null)
                codu= 0;
            else
                codu= ToD(co_dk);

            if (sodu> codu)
            {
                sodu-= codu;
                codu= 0;
            }
            else
            {
                codu-= sodu;
                sodu=0;
            }

            //No ck_nt va Co ck_nt
            no_dk_nt=dataRow["no_ck_nt"];
            if (no_dk_nt is DBNull || no_dk_nt == null)
                sodu_nt= 0;
            else
                sodu_nt= ToD(no_dk_nt);

            co_dk_nt = dataRow["co_ck_nt"];
            if (co_dk_nt is DBNull || co_dk_nt == null)
                codu_nt= 0;
            else
                codu_nt= ToD(co_dk_nt);

            // Same netting for the foreign-currency closing balance.
            if (sodu_nt> codu_nt)
            {
                sodu_nt -= codu_nt;
                codu_nt=0;
            }
            else
            {
                codu_nt -= sodu_nt; 
                sodu_nt=0;
            }

            //Add to Summary
            detailFB.AddValueSummary(
                new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt","ps_co_nt" },
                new string[] { M_LAN == "V" ? "Số dư " + (sodu>0?"nợ ":codu>0? "có ":"") +"cuối kỳ:"
                    : sodu>0?"Closing debit balance:":codu>0? "Closing credit balance:":"Closing balance:",
                    sodu.ToString(sIp_tien), codu.ToString(sIp_tien),sodu_nt.ToString(sIp_tien_nt),codu_nt.ToString(sIp_tien_nt) });

            // The language id lets this window load its own captions, separate from the Ctrl+F5
            // and detail_F5 windows.
            detailFB.frmBrw.LanguageID = "Glcd1133F5";// set languageId for multi language
            detailFB.ShowDialog();
        }
        #endregion
        #region Print report
        /// <summary>
        /// Event on reference to F7 key
        /// </summary>
        /// <param name="sender">Object reference to event</param>
        /// <param name="e">EventArgs</param>
        private void _browser_F7(object sender, EventArgs e)
        {
            //init base paramaters

            var rpt = new SmReport.ReportManager(SysObj, drCommandInfo["rep_file"].ToString(), 1, dtFilter.Rows[0]["luy_ke"].ToString().Equals("0")?"KLK":"COLK"); ;
            // The report variant is "KLK" when luy_ke is "0" and "COLK" otherwise. The tables are
            // copies, in the order dtInfo, result 0, result 1, because a DataTable cannot join a
            // second DataSet while dsGlcd1 still owns it.
            var print_data = new DataSet();

            //add disctionaries data
            print_data.Tables.Add(dtInfo.Copy());

            // add detail data
            print_data.Tables.Add(dsGlcd1.Tables[0].Copy());
            print_data.Tables.Add(dsGlcd1.Tables[1].Copy());

            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref print_data, "Table");

            //show report
            rpt.Preview(print_data);
        }
        #endregion

        #region Conver to Decimal
       /// <summary>
       /// Null and DBNull give 0. Other values go through Convert.ToDecimal, so numeric text is
       /// parsed with the current culture, and other text throws FormatException.
       /// </summary>
       public static decimal ToD(object value)
        {
            if (value == null || value == DBNull.Value)
                return 0;

            return System.Convert.ToDecimal(value);
        }
        #endregion

        /// <summary>
        /// Captions follow M_LAN like the filter labels, and the report type caption includes the
        /// base currency read in Show.
        /// </summary>
        public static string FcCaption { get { if (M_LAN=="V")return "Ngoại tệ"; return "FC"; } }
        public static string ReportTypeCaption { get { if (M_LAN=="V")return "Mẫu "+M_ma_nt0+"/Ngoại tệ"; return "Report form "+M_ma_nt0+"/FC"; } } 
    }
}
