/*
 * Shows an account balance report in a grid with drill-downs. Show reads system options and the
 * command row, then asks for a period, a unit prefix and report options in a filter dialog. It
 * runs the command's stored procedure with those values and shows the first result table in a
 * FormBrowse grid, with total rows taken from a totals table. Key handlers on that grid open
 * further windows. F5 lists the entry lines for the selected account. Ctrl+F5 groups those lines
 * by counter account, and its own F5 lists the matching lines. F11 rewrites the view's RowFilter,
 * F7 previews a report, and Ctrl+R reruns the stored query. Show fills the static state (command
 * row, dates, Ma_dvcs, number formats, sFieldArrays, dsGlcd1) that every handler reads, so it must
 * run first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using JalroTra;
using System.Data.OleDb;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using LorlaNor.SM.FormBrowse;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using System.Windows.Media;
using System.Windows.Documents;
using System.Diagnostics;
using Infragistics.Windows.Editors.Events;
using System.Windows.Resources;
using Checker = Glcd1dv.Checker;

namespace Glcd1200
{
    /// <summary>
    /// The handlers are instance methods, but most of the state they use is static, so every
    /// instance in one process shares the same command row, dates and result set.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Defaults to "VND" until Show overwrites it from the M_MA_NT0 option. ReportTypeCaption
        /// reads it.
        /// </summary>
        public static string M_ma_nt0 = "VND";
        /// <summary>
        /// Holds the stored procedure's result. Table 0 feeds the main grid, and Tables[1] or
        /// Tables[2] (chosen by LoaiSc) hold the single totals row read by GetSum. Show then
        /// appends dtFilter after them. Ctrl+R swaps in a fresh set but carries the extra tables
        /// over.
        /// </summary>
        private static DataSet dsGlcd1;
        public static DataTable dtGlcd1;
        static DataTable dtFilter = new DataTable("Filter");
        /// <summary>
        /// The command row. Show and the handlers read its parameter, Title/Title2, store_proc,
        /// Vbrowse1/2, Ebrowse1/2, Bar/Bar2 and rep_file columns.
        /// </summary>
        static DataRow drCommandInfo;
        FormBrowse oBrowse;

        // F5
        static FormBrowse detailCtrlF5;
        /// <summary>
        /// Result of the Ctrl+F5 grouping query. The Ctrl+F5 window is built on its DefaultView.
        /// </summary>
        static DataTable dataDetailCtrlF5;
        /// <summary>
        /// A single-row header table holding the period and the M_TEN_KTT/M_TEN_GD option texts. F7
        /// passes a copy of it as the first table of the report data.
        /// </summary>
        static DataTable dtInfo;
        /// <summary>
        /// Kept after Show so that Ctrl+R can rerun the stored procedure with exactly the same
        /// parameter values.
        /// </summary>
        static SqlCommand cmdQuery;
        /// <summary>
        /// Nonzero when the dialog's M_MAU_BC_NT is nonzero. It adds the foreign-currency (_nt)
        /// total rows in UpdateSummary and in the Ctrl+F5 window.
        /// </summary>
        int nMau_bc_nt = 0;
        /// <summary>
        /// Column specs split on '|'. Index 0 is used by the main grid, 1 by F5, 2 by Ctrl+F5 and 3
        /// by F5 inside the Ctrl+F5 window, so the chosen command column must hold at least four
        /// parts for every drill-down to work.
        /// </summary>
        static String[] sFieldArrays;
        /// <summary>
        /// Account of the row chosen in Ctrl+F5. detail_F5 reuses it, so that query only has a
        /// meaningful account after Ctrl+F5 has set it.
        /// </summary>
        static string tk = "";
        String luy_ke = "0";
        /// <summary>
        /// Format strings passed to decimal.ToString. sIp_tien formats base-currency amounts and
        /// sIp_tien_nt formats foreign-currency amounts. The other values are only read from
        /// options here.
        /// </summary>
        static string sIp_gia, sIp_gia_nt, sIp_tien, sIp_tien_nt, sIp_sl, sNum_separator;
        /// <summary>
        /// Infragistics summary calculator that adds up a numeric field only over records whose
        /// tk_sc cell is greater than zero. Description, DisplayName and Name all report "Sum".
        /// </summary>
        private class SumIfSummaryCalculator : SummaryCalculator
        {
            /// <summary>
            /// Running total. BeginCalculation resets it, Aggregate adds to it and EndCalculation
            /// returns it.
            /// </summary>
            private decimal nSum;

            #region SumIfSummaryCalculator Members

            public override string Description
            {
                get
                {
                    return "Sum";
                }
            }

            public override string DisplayName
            {
                get
                {
                    return "Sum";
                }
            }

            public override string Name
            {
                get
                {
 
                    return "Sum";
                }
            }

            /// <summary>
            /// Called once per record. The tk_sc cell must hold a boxed decimal or DBNull, because
            /// the unboxing cast throws on other types. DBNull counts as 0, so the record is
            /// skipped. For example, tk_sc 1 with value 500 adds 500, while tk_sc 0 or null adds
            /// nothing.
            /// </summary>
            public override void Aggregate(object dataValue, SummaryResult summaryResult, Record record)
            {
                decimal decNumber;
                decimal nTk_Sc = 0;

                object o = ((DataRecord)record).Cells["tk_sc"].Value;
                if (!(o is DBNull)) nTk_Sc = (decimal)o;

                // Values that ToDecimal rejects, such as null, empty text, NaN or infinity, are
                // skipped whatever tk_sc holds.
                if (this.ToDecimal(dataValue, out decNumber, summaryResult, record))
                {
                    if(nTk_Sc>0)
                        this.nSum += decNumber;
                }
            }

            /// <summary>
            /// Resets the total so that a new calculation does not add onto the previous one.
            /// </summary>
            public override void BeginCalculation(SummaryResult summaryResult)
            {
                this.nSum = 0;
            }

            /// <summary>
            /// Unwraps nullable types first, so a decimal? field is accepted just like decimal.
            /// Non-numeric fields cannot use this calculator.
            /// </summary>
            public override bool CanProcessDataType(Type dataType)
            {
                Type t = Infragistics.CoreUtilities.GetUnderlyingType(dataType);
                return Infragistics.Windows.Utilities.IsNumericType(t);
            }

            public override object EndCalculation(SummaryResult summaryResult)
            {
                return this.nSum;
            }
            #endregion

            /// <summary>
            /// Treats null, DBNull and a zero-length string as empty. A string of spaces is not
            /// empty here.
            /// </summary>
            public bool IsNullOrEmpty(object value)
            {
                if (null == value || DBNull.Value == value)
                    return true;

                string strValue = value as string;
                if (null != strValue && 0 == strValue.Length)
                    return true;

                return false;
            }

            /// <summary>
            /// Sets number to 0 and returns false for empty values. A decimal passes straight
            /// through. A double or float that is NaN or infinite is rejected. Any other value goes
            /// through Infragistics ConvertDataValue, and the result is accepted only if it comes
            /// back as a decimal.
            /// </summary>
            private bool ToDecimal(object val, out decimal number, SummaryResult summaryResult, Record record)
            {
                number = 0;
                if (IsNullOrEmpty(val))
                    return false;

                if (!(val is decimal))
                {
                    if ((!(val is double) || !double.IsNaN((double)val)) && ((!(val is float) || !float.IsNaN((float)val))))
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
                // Reached both by values that were already decimal and by converted ones. Anything
                // that did not end up as a decimal returns false with number left at 0.
                if (val is decimal)
                {
                    number = (decimal)val;
                    return true;
                }

                return false;
            }
        }
        /// <summary>
        /// The report period. It starts from the M_NGAY_CT1/M_NGAY_CT2 system variables and is
        /// replaced by the dialog's dates. Every drill-down query uses it.
        /// </summary>
        public static DateTime Ngay_ct1;
        public static DateTime Ngay_ct2;
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Sets the namespace on StartupBase before Show, which uses Menu_Id to look up the command
        /// row.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "Glcd1200";
            this.Show(Menu_Id);
        }

        /// <summary>
        /// Like the other caption properties, returns the first text when M_LAN is "V" and the
        /// English text otherwise.
        /// </summary>
        public static string FcCaption
        {
            get
            {
                if (M_LAN == "V")
                    return "Ngoại tệ";
                else
                    return "FC";
            }
        }

        /// <summary>
        /// Builds the caption from the base currency code. With the default code and M_LAN not "V",
        /// it gives "Report form VND/FC".
        /// </summary>
        public static string ReportTypeCaption
        {
            get
            {
                if (M_LAN == "V")
                    return "Mẫu " + M_ma_nt0 + "/Ngoại tệ";
                else
                    return "Report form " + M_ma_nt0 + "/FC";
            }
        }

        /// <summary>
        /// Caption for bu_tru 0. Bu_tru1 gives the one for 1. In English they are only "No" and
        /// "Yes".
        /// </summary>
        public static string Bu_tru0
        {
            get
            {
                if (M_LAN == "V")
                    return "Không bù trừ số dư tk công nợ";
                else
                    return "No";
            }
        }

        public static string Bu_tru1
        {
            get
            {
                if (M_LAN == "V")
                    return "Có bù trừ số dư tk công nợ";
                else
                    return "Yes";
            }
        }
        /// <summary>
        /// As initialized, "0" makes GetSum read the totals from Tables[1]. Any other value
        /// switches to Tables[2].
        /// </summary>
        public static string LoaiSc = "0";
        /// <summary>
        /// "%" matches every unit code. Show replaces it with the dialog text plus "%", and the
        /// drill-down queries read it.
        /// </summary>
        public static string Ma_dvcs = "%";
        /// <summary>
        /// Text of the command row's parameter column. It becomes the initial bu_tru choice in the
        /// filter dialog.
        /// </summary>
        public static string Parameter = "0";
        public static string K_XML = "";
        /// <summary>
        /// Runs the whole report in this order: command row and options, then the filter dialog,
        /// then the stored procedure, then the main grid. It returns only after the grid window
        /// closes. Each failure or cancel path ends the application unless the process is named
        /// ZalnoVel.
        /// </summary>
        private void Show(String id)
        {
            // A null or empty command row skips everything and goes straight to the exit branch at
            // the end.
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);
            M_ma_nt0 = (String)SysObj.GetOption("M_MA_NT0");
            // Starts at 1. Int32.TryParse overwrites it with 0 when Parameter is not an integer
            // (for example "x" gives 0). If an exception fires before the parse, it stays 1.
            int nGiaTri = 1;
            if (drCommandInfo != null && drCommandInfo.ItemArray.Length != 0)
            {
                
                K_XML = SysObj.GetOption("K_XML").ToString();
                // Built with one blank row now. Only its date and option columns are filled later.
                // tk and ten_tk stay empty.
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
                dtInfo.Rows.Add(dtInfo.NewRow());
                
                // Any failing cast or missing option jumps to the empty catch. Values not yet read
                // keep their earlier contents, so a failure on the first date leaves both dates,
                // the formats and Parameter untouched.
                try
                {
                    Ngay_ct1 = (DateTime)SysObj.GetSysVar("M_NGAY_CT1");
                    Ngay_ct2 = (DateTime)SysObj.GetSysVar("M_NGAY_CT2");
                    sNum_separator = (String)SysObj.GetOption("M_NUM_SEPARATOR");
                    sIp_gia = (String)SysObj.GetOption("M_IP_GIA");
                    sIp_gia_nt = (String)SysObj.GetOption("M_IP_GIA_NT");
                    sIp_tien = (String)SysObj.GetOption("M_IP_TIEN");
                    sIp_tien_nt = (String)SysObj.GetOption("M_IP_TIEN_NT");
                    sIp_sl = (String)SysObj.GetOption("M_IP_SL");
                    M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                    Parameter = drCommandInfo["parameter"].ToString().Trim();
                    if (Parameter == "")
                        Parameter = "1";// mặc định sẽ là bù trừ nếu ko nhập parameter
                    Int32.TryParse(Parameter, out nGiaTri);
                    
                }
                catch (Exception ex)
                {
                }
                
                // Recreated on every Show. The previous table may already have been added to the
                // old dsGlcd1, and a DataTable can belong to only one DataSet.
                dtFilter = new DataTable("Filter");
                dtFilter.Columns.AddRange(new DataColumn[]{
                    new DataColumn("ngay_ct1",typeof(DateTime)),
                    new DataColumn("ngay_ct2",typeof(DateTime)),
                    
                });
                dtFilter.Columns.AddRange(new DataColumn[]{
                    new DataColumn("bu_tru",typeof(int))
                });
                dtFilter.Columns.AddRange(new DataColumn[]{
                    new DataColumn("mau_bc",typeof(int))
                });
                // Values go in column order: the two dates, the bu_tru choice from Parameter, and
                // mau_bc starting at 1.
                dtFilter.Rows.Add(new object[] { 
                        Ngay_ct1,
                        Ngay_ct2,
                        nGiaTri,
                        1
                });
                // The dialog gets dtFilter as its DataContext. bu_tru is read back from dtFilter's
                // row, while the dates, unit prefix, luy_ke and currency form come from dialog
                // properties.
                Glcd1Loc FilterCondition = new Glcd1Loc();
                FilterCondition.DisplayLanguage = M_LAN;
                FilterCondition.DataContext = dtFilter;
                FilterCondition.BindingSysObj = SysObj;
                FilterCondition.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
                if (M_LAN != "V")
                    FilterCondition.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
                LorlaNor.SysFunc.LoadIcon(FilterCondition);
                // ShowDialog returns true only on acceptance. A false or null result takes the
                // exit path below.
                bool? Result = FilterCondition.ShowDialog();
                // Closing the dialog ends the application only when it runs outside the ZalnoVel
                // host. Inside the host, the process keeps running.
                if (Result != true)
                {
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        System.Windows.Application.Current.Shutdown();
                }
                else
                {
                    // Trimmed text. It must be an integer for the int.Parse below, and "0" hides
                    // the accumulated columns.
                    luy_ke = FilterCondition.txtluy_ke.Text.Trim();
                    
                    // The dates round-trip through ToString and DateTime.Parse, so they must
                    // format and parse under the same culture.
                    Ngay_ct1 = DateTime.Parse(FilterCondition.M_NGAY_CT1.ToString());
                    Ngay_ct2 = DateTime.Parse(FilterCondition.M_NGAY_CT2.ToString());
                    // Adds a trailing wildcard: "01" gives "01%", which matches unit codes
                    // starting with 01, and empty text gives "%". The drill-down queries add
                    // another '%', so "01%%" matches the same codes.
                    Ma_dvcs = FilterCondition.txtMaDVCS.Text.Trim() + "%";
                    object oBuTru = dtFilter.Rows[0]["bu_tru"];
                    // The stored procedure named in the command row receives the period, @Bu_tru,
                    // the unit prefix and @luy_ke.
                    cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
                    cmdQuery.CommandType = CommandType.StoredProcedure;
                    cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = Ngay_ct1;
                    cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = Ngay_ct2;
                    // Passes the object from dtFilter's bu_tru column, an int column, as a VarChar
                    // parameter.
                    cmdQuery.Parameters.Add("@Bu_tru", SqlDbType.VarChar).Value = oBuTru;
                    cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = FilterCondition.txtMaDVCS.Text + "%";
                    // int.Parse throws a FormatException if txtluy_ke holds anything but an
                    // integer.
                    cmdQuery.Parameters.Add("@luy_ke", SqlDbType.VarChar).Value = int.Parse(luy_ke);
                    Debug.WriteLine(cmdQuery.Parameters["@Bu_tru"].Value.ToString());
                    //
                    dsGlcd1 = SysObj.ExcuteReader(cmdQuery);
                    if (dsGlcd1 == null || dsGlcd1.Tables.Count == 0)
                    {
                        if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                            System.Windows.Application.Current.Shutdown();
                    }
                    else
                    {
                        // Read before UpdateSummary and Ctrl+F5, which check it to decide on
                        // foreign-currency totals.
                        nMau_bc_nt = (Int32)FilterCondition.M_MAU_BC_NT;
                        // Appended after the procedure's tables. Ctrl+R moves this trailing table
                        // into each refreshed set, so it stays last.
                        dsGlcd1.Tables.Add(dtFilter);
                        dtInfo.Rows[0]["ngay_ct1"] = Ngay_ct1;
                        dtInfo.Rows[0]["ngay_ct2"] = Ngay_ct2;
                        dtInfo.Rows[0]["M_TEN_KTT"] = SysObj.GetOption("M_TEN_KTT").ToString(); 
                        dtInfo.Rows[0]["M_TEN_KTT2"] = SysObj.GetOption("M_TEN_KTT2").ToString(); 
                        dtInfo.Rows[0]["M_TEN_GD"] = SysObj.GetOption("M_TEN_GD").ToString(); 
                        dtInfo.Rows[0]["M_TEN_GD2"] = SysObj.GetOption("M_TEN_GD2").ToString(); 

                        // M_LAN "V" picks the Vbrowse columns and any other language picks
                        // Ebrowse. Currency form 0 picks column 1 and any other value picks column
                        // 2. For example, English with form 1 reads Ebrowse2.
                        if (M_LAN == "V") if ((Int32)FilterCondition.M_MAU_BC_NT == 0) sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray()); else sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
                        else if ((Int32)FilterCondition.M_MAU_BC_NT == 0) sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray()); else sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
                        String sFields = sFieldArrays[0];

                        //
                        dtGlcd1 = dsGlcd1.Tables[0];

                        // The grid is bound to Table 0's DefaultView, so F11's RowFilter on that
                        // view filters the grid directly.
                        oBrowse = new FormBrowse(SysObj, dtGlcd1.DefaultView, sFields);
                        // CTRL_F5 is wired with the GridKeyUp_CTRL_R delegate type, the same type
                        // used for CTRL_R below.
                        oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
                        oBrowse.F5 += new FormBrowse.GridKeyUp_F5(_browser_F5);
                        oBrowse.CTRL_F5 += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_F5);
                        oBrowse.F7 += new FormBrowse.GridKeyUp_F7(_browser_F7);
                        oBrowse.F11 += new FormBrowse.GridKeyUp_F11(oBrowse_F11);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        // Hooks bold styling for rows whose bold column is "1". The handler
                        // removes itself after the first Loaded event.
                        oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);
                        //
                        oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
                        // If the toolbar has no element named tbReport, no extra buttons are added
                        // and the keys are the only way to reach Ctrl+F5 and F4.
                        Object oBtnSearch = oBrowse.frmBrw.ToolBar.FindName("tbReport");

                        if (oBtnSearch != null)
                        {
                            ToolBar ButtonBr = oBtnSearch as ToolBar;
                            
                            ToolBarButton newButton = new ToolBarButton();
                            newButton.BorderBrush = Brushes.Transparent;
                            newButton.Name = "btnXemct";
                            newButton.Text = M_LAN.Equals("V") ? "Xem tổng ps theo tk đối ứng" : "Total amount by reference account";
                            newButton.ToolTip = "Ctrl + F5";
                            newButton.ImagePath = @"Images\View.png";
                            newButton.Click += new RoutedEventHandler(newButton_Click);
                            // Inserting at 3 shifts the later items one place right. The
                            // relabeling of Items[6] that follows therefore counts positions after
                            // this insert.
                            ButtonBr.Items.Insert(3, newButton);
                            //
                            (ButtonBr.Items[6] as ToolBarButton).Text = "Lọc";
                            (ButtonBr.Items[6] as ToolBarButton).ImagePath = @"Images\Search.png";
                            // ADD BUTTON XML
                            ToolBarButton newButtonXML = new ToolBarButton();
                            newButtonXML.BorderBrush = Brushes.Transparent;
                            newButtonXML.Name = "btnF4";
                            newButtonXML.Text = "Xuất XML";
                            newButtonXML.ToolTip = "F4";
                            newButtonXML.ImagePath = @"Images\AddNew.png";
                            newButtonXML.Click += new RoutedEventHandler(exportXml_Click);
                            // Inserted after the relabeling. It takes position 6 and pushes the
                            // relabeled search button to 7, so reordering these steps would
                            // relabel a different item.
                            ButtonBr.Items.Insert(6, newButtonXML);
                        }
                        // 
                        UpdateSummary();
                        LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
                        oBrowse.frmBrw.DisplayLanguage = M_LAN;
                        oBrowse.frmBrw.EscToClose = true;
                        oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
                        if (M_LAN != "V")
                            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
                        oBrowse.frmBrw.LanguageID = "GLCD1200Browse";
                        // Blocks until the grid window closes, then takes the same conditional
                        // shutdown as the other paths.
                        oBrowse.ShowDialog();
                        if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                            System.Windows.Application.Current.Shutdown();
                    }
                }
            }
            else
            {
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    System.Windows.Application.Current.Shutdown();
            }
        }
        //
        private void exportXml_Click(object sender, RoutedEventArgs e)
        {
            // The XML toolbar button passes null arguments, which oBrowse_F4 does not read.
            oBrowse_F4(null, null);
        }
        /// <summary>
        /// Opens the Glcd1F4 window titled from the command row's Bar or Bar2 column. No report
        /// data is passed to it here.
        /// </summary>
        void oBrowse_F4(object sender, EventArgs e)
        {
            Glcd1F4 F4screen = new Glcd1F4();
            if (M_LAN == "V")
                F4screen.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
            else
                F4screen.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());
            //

            F4screen.ShowDialog();

        }
        /// <summary>
        /// Replaces the main view's RowFilter using the Glcd1F10 dialog. Each checked option
        /// overwrites the filter built so far, so when several are checked, bac_tk wins over tk,
        /// which wins over tk_sc.
        /// </summary>
        void oBrowse_F11(object sender, EventArgs e)
        {
            // Tạo form mới thay đổi điều kiện lọc
            Glcd1F10 filterForm = new Glcd1F10();

            if (M_LAN != "V")
                filterForm.Title = "Filter";
            LorlaNor.SysFunc.LoadIcon(filterForm);
            bool? outFilterForm = filterForm.ShowDialog();
            // Cancelling leaves the current filter and totals as they are.
            if (outFilterForm != true)
                return;

            // Update value of RowFilter
            string newRowFilter = "";
            bool? ischeckScCondition = filterForm.rdoSc.IsChecked;

            // Only the text "1" builds a filter, giving "tk_sc=1". Any other text leaves the
            // filter empty, which shows every row.
            if (ischeckScCondition != null && ischeckScCondition.Value)
            {
                if (filterForm.txtSc.Text.Trim() == "1")
                {
                    newRowFilter = "tk_sc=" + filterForm.txtSc.Text;
                }
            }

            bool? ischeckTkCondition = filterForm.rdoTk.IsChecked;
            if (ischeckTkCondition != null && ischeckTkCondition.Value)
            {
                // The text becomes a prefix match: "11" gives "tk LIKE '11%'". Single quotes are
                // doubled so the expression stays valid.
                newRowFilter = "tk LIKE '" + filterForm.txtTk.Text.Trim().Replace("'", "''") + "%'";
            }

            bool? ischeckBacCondition = filterForm.rdoBac.IsChecked;
            if (ischeckBacCondition != null && ischeckBacCondition.Value)
            {
                // For example, txtBac "2" with rdoTkCt checked gives "bac_tk <=2 AND loai_tk = 1".
                newRowFilter = "bac_tk <=" + filterForm.txtBac.Text;
                bool? ischeckSummaryAccount = filterForm.rdoTkCt.IsChecked;
                if (ischeckSummaryAccount != null && ischeckSummaryAccount.Value)
                    newRowFilter += " AND loai_tk = 1";
            }
            
            (oBrowse.DataGrid.DataSource as DataView).RowFilter = newRowFilter;

            // Update summary row
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            // The grid's summary definitions are cleared and rebuilt. The value totals come from
            // the procedure's totals table, not from the filtered rows, so they stay the same for
            // any filter.
            oBrowse.UpdateSumaryFields();
            UpdateSummary();
        }
        /// <summary>
        /// Adds a label cell and then one summary row per debit/credit pair: opening, period,
        /// closing, the dn pair, the ps 1 pair and the accumulated pair. Base amounts use sIp_tien.
        /// The matching foreign-currency pairs use sIp_tien_nt and are added only when nMau_bc_nt
        /// is nonzero.
        /// </summary>
        void UpdateSummary()
        {
            oBrowse.AddValueSummary(new string[] { M_LAN == "V" ? "ten_tk" : "ten_tk2" },
                new string[] { M_LAN == "V" ? "Tổng cộng:" : "Total:" });
            oBrowse.AddValueSummary(new string[] { "no_dk", "co_dk" },
                new string[] { GetSum("no_dk").ToString(sIp_tien), 
                    GetSum("co_dk").ToString(sIp_tien) });
            oBrowse.AddValueSummary(new string[] { "ps_no", "ps_co" },
                new string[] { GetSum("ps_no").ToString(sIp_tien), 
                    GetSum("ps_co").ToString(sIp_tien) });
            oBrowse.AddValueSummary(new string[] { "no_ck", "co_ck" },
                new string[] { GetSum("no_ck").ToString(sIp_tien),
                    GetSum("co_ck").ToString(sIp_tien) });
            oBrowse.AddValueSummary(new string[] { "no_dn", "co_dn" },
                new string[] { GetSum("no_dn").ToString(sIp_tien), 
                    GetSum("co_dn").ToString(sIp_tien) });
            oBrowse.AddValueSummary(new string[] { "ps_no1", "ps_co1" },
                new string[] { GetSum("ps_no1").ToString(sIp_tien), 
                    GetSum("ps_co1").ToString(sIp_tien) });
            oBrowse.AddValueSummary(new string[] { "lk_no", "lk_co" },
                new string[] { GetSum("lk_no").ToString(sIp_tien),
                    GetSum("lk_co").ToString(sIp_tien) });
            if (nMau_bc_nt != 0)
            {
                oBrowse.AddValueSummary(new string[] { "no_dk_nt", "co_dk_nt" },
                    new string[] { GetSum("no_dk_nt").ToString(sIp_tien_nt), 
                        GetSum("co_dk_nt").ToString(sIp_tien_nt) });
                oBrowse.AddValueSummary(new string[] { "ps_no_nt", "ps_co_nt" },
                new string[] { GetSum("ps_no_nt").ToString(sIp_tien_nt), 
                    GetSum("ps_co_nt").ToString(sIp_tien_nt) });
                oBrowse.AddValueSummary(new string[] { "no_ck_nt", "co_ck_nt" },
                    new string[] { GetSum("no_ck_nt").ToString(sIp_tien_nt),
                        GetSum("co_ck_nt").ToString(sIp_tien_nt) });
                oBrowse.AddValueSummary(new string[] { "no_dn_nt", "co_dn_nt" },
                    new string[] { GetSum("no_dn_nt").ToString(sIp_tien_nt), 
                        GetSum("co_dn_nt").ToString(sIp_tien_nt) });
                oBrowse.AddValueSummary(new string[] { "ps_no_nt1", "ps_co_nt1" },
                new string[] { GetSum("ps_no_nt1").ToString(sIp_tien_nt), 
                    GetSum("ps_co_nt1").ToString(sIp_tien_nt) });
                oBrowse.AddValueSummary(new string[] { "lk_no_nt", "lk_co_nt" },
                    new string[] { GetSum("lk_no_nt").ToString(sIp_tien_nt),
                        GetSum("lk_co_nt").ToString(sIp_tien_nt) });
            }
        }

        /// <summary>
        /// Subscribes a RecordsInViewChanged handler that sets each realized data row to bold or
        /// normal from its bold column. Table 0 must have that column.
        /// </summary>
        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = (BasicGridView)sender;
            // Each time the visible records change, the handler walks every top-level record.
            // RecordPresenter.FromRecord gives null for rows not currently shown, and those are
            // skipped.
            grid.RecordsInViewChanged += delegate(object s, Infragistics.Windows.DataPresenter.Events.RecordsInViewChangedEventArgs args)
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    DataRecord record = grid.Records[i] as DataRecord;
                    if (record != null)
                    {
                        RecordPresenter row = RecordPresenter.FromRecord(record);
                        if (row != null && record.RecordType == RecordType.DataRecord)
                        {
                            // Rows whose bold value is not exactly "1" are set back to normal,
                            // because reused presenters may still carry bold from an earlier row.
                            if ((record.DataItem as System.Data.DataRowView)["bold"].ToString().Equals("1"))
                            {
                                row.FontWeight = FontWeights.Bold;
                            }
                            else
                            {
                                row.FontWeight = FontWeights.Normal;
                            }
                        }
                    }
                }
            };
            // Unsubscribes after the first load, so a later Loaded event does not attach a second
            // RecordsInViewChanged handler.
            grid.Loaded -= new RoutedEventHandler(DataGrid_Loaded);

        }
        #region Toolbar & F11
        /// <summary>
        /// The toolbar's reference-account button passes null arguments to the same path as the
        /// Ctrl+F5 key.
        /// </summary>
        void newButton_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_CTRL_F5(null, null);
        }

        void filterButton_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F11(null, null);
        }
        #endregion
        #region == CTRL + F5

        /// <summary>
        /// Groups the period's entry lines for the selected account by counter account. It then
        /// adds opening, period and closing summary rows built from the selected main-grid row.
        /// </summary>
        void oBrowse_CTRL_F5(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            // Update ds for grid
            String sFields = sFieldArrays[2];

            //
            if (oBrowse.DataGrid.ActiveRecord == null)
                return;

            DataRowView rowView = oBrowse.ActiveRecord.DataItem as DataRowView;
            if (rowView == null)
                return;
            DataRow row = rowView.Row;

            // Kept in the static tk field, because detail_F5 in the new window filters by this
            // same account.
            tk = row["tk"].ToString().Trim();


            // Sums the lines whose tk starts with the account and whose unit starts with Ma_dvcs,
            // one row per tk_du. Names come from dmtk and are NULL when no match exists.
            String strSQL = "SELECT c.tk_du, MAX(d.ten_tk) ten_tk,MAX(d.ten_tk2) ten_tk2, " +
                " SUM(c.ps_no) ps_no," +
                " SUM(c.ps_no_nt) ps_no_nt, " +
                " SUM(c.ps_co) ps_co," +
                " SUM(c.ps_co_nt) ps_co_nt" +
                " FROM ct00 c " +
                " LEFT JOIN dmtk d on c.tk_du = d.tk" +
                " WHERE c.ngay_ct BETWEEN @ngay_ct1 AND @ngay_ct2 AND c.tk LIKE @tk + '%'" +
                " AND c.ma_dvcs LIKE @ma_dvcs + '%' " +
                "  GROUP BY c.tk_du";
            SqlCommand cmdCtrlF5 = new SqlCommand(strSQL);
            // Dates are sent as eight-digit year-month-day text in VarChar parameters, not as date
            // values.
            cmdCtrlF5.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = Ngay_ct1.ToString("yyyyMMdd");
            cmdCtrlF5.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = Ngay_ct2.ToString("yyyyMMdd");
            cmdCtrlF5.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
            cmdCtrlF5.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            Debug.WriteLine(strSQL, "Ctrl + F5 Command");
            //
            dataDetailCtrlF5 = SysObj.ExcuteReader(cmdCtrlF5).Tables[0];

            detailCtrlF5 = new FormBrowse(SysObj, dataDetailCtrlF5.DefaultView, sFields);
            
            detailCtrlF5.F5 += new FormBrowse.GridKeyUp_F5(detail_F5);
            detailCtrlF5.frmBrw.EscToClose = true;
            detailCtrlF5.frmBrw.ShowInTaskbar = false;

            LorlaNor.SysFunc.LoadIcon(detailCtrlF5.frmBrw);
            detailCtrlF5.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Tổng hợp ps theo tài khoản đối ứng của tk " + tk);
            if (M_LAN != "V")
                detailCtrlF5.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Total amount of account " + tk);
            /////determine result and final result
            object sumps_no = dataDetailCtrlF5.Compute("SUM(ps_no)", "");
            // Compute returns DBNull when the table has no rows. ToD turns that into 0 when the
            // totals are formatted.
            object sumps_co = dataDetailCtrlF5.Compute("SUM(ps_co)", "");
            object sumps_no_nt = dataDetailCtrlF5.Compute("SUM(ps_no_nt)", "");
            object sumps_co_nt = dataDetailCtrlF5.Compute("SUM(ps_co_nt)", "");
            // Opening and closing balances come from the active main-grid row through GetDu, not
            // from this query.
            decimal dps_no = GetDu("no_dk");
            decimal dps_co = GetDu("co_dk");
            decimal dps_no_cuoi = GetDu("no_ck");
            decimal dps_co_cuoi = GetDu("co_ck");
            decimal dps_no_nt = 0;
            decimal dps_co_nt = 0;
            decimal dps_no_nt_cuoi = 0;
            decimal dps_co_nt_cuoi = 0;
            if (nMau_bc_nt != 0)
            {
                dps_no_nt = GetDu("no_dk_nt");
                dps_co_nt = GetDu("co_dk_nt");
                dps_no_nt_cuoi = GetDu("no_ck_nt");
                dps_co_nt_cuoi = GetDu("co_ck_nt");
            }
            // Nets each debit/credit pair into one signed value. For example, debit 300 and credit
            // 100 give 200, while debit 100 and credit 300 give -200.
            dps_no -= dps_co;
            dps_no_cuoi -= dps_co_cuoi;
            dps_no_nt -= dps_co_nt;
            dps_no_nt_cuoi -= dps_co_nt_cuoi;

            // A positive net stays as debit. Otherwise it becomes credit: -200 gives credit 200
            // and debit 0. Equal sides give 0 on both. The other three pairs follow the same rule.
            if (dps_no > 0)
                dps_co = 0;
            else
            {
                dps_co = -dps_no;
                dps_no = 0;
            }
            if (dps_no_cuoi > 0)
                dps_co_cuoi = 0;
            else
            {
                dps_co_cuoi = -dps_no_cuoi;
                dps_no_cuoi = 0;
            }
            if (dps_no_nt > 0)
                dps_co_nt = 0;
            else
            {
                dps_co_nt = -dps_no_nt;
                dps_no_nt = 0;
            }
            if (dps_no_nt_cuoi > 0)
                dps_co_nt_cuoi = 0;
            else
            {
                dps_co_nt_cuoi = -dps_no_nt_cuoi;
                dps_no_nt_cuoi = 0;
            }
            //////add 3 summary row
            detailCtrlF5.AddValueSummary(
               new string[] { (M_LAN == "V") ? "ten_tk" : "ten_tk2" },
               new string[] { (M_LAN == "V") ? "Số dư " + ((dps_no > 0) ? "nợ " : (dps_co > 0) ? "có " : "")
                    + "đầu kỳ:" : (dps_no > 0) ? "Opening debit balance" : (dps_co > 0) ? "Opening credit balance:" : "Opening balance:" });
            // Label rows are added in the order opening, period, closing. The value rows below
            // follow the same order, so they line up row by row.
            detailCtrlF5.AddValueSummary(
               new string[] { (M_LAN == "V") ? "ten_tk" : "ten_tk2" },
               new string[] { (M_LAN == "V") ? "Tổng phát sinh trong kỳ:" : "Total arising amount:" });

            detailCtrlF5.AddValueSummary(
                new string[] { (M_LAN == "V") ? "ten_tk" : "ten_tk2" },
                new string[] { (M_LAN == "V") ? "Số dư " + ((dps_no_cuoi > 0) ? "nợ " : (dps_co_cuoi > 0) ? "có " : "") 
                    + "cuối kỳ:" : (dps_no_cuoi > 0) ? "Closing debit balance" : (dps_co_cuoi > 0) ? "Closing credit balance:" : "Closing balance:" });

            // Base-currency rows: the netted opening balance, the summed period amounts from this
            // query, and the netted closing balance.
            detailCtrlF5.AddValueSummary(new string[] { "ps_no", "ps_co" },
                new string[] { dps_no.ToString(sIp_tien), dps_co.ToString(sIp_tien) });

            detailCtrlF5.AddValueSummary(new string[] { "ps_no", "ps_co" },
                new string[] { ToD(sumps_no).ToString(sIp_tien), ToD(sumps_co).ToString(sIp_tien) });

            detailCtrlF5.AddValueSummary(new string[] { "ps_no", "ps_co" },
                new string[] { dps_no_cuoi.ToString(sIp_tien), dps_co_cuoi.ToString(sIp_tien) });
            // The foreign-currency rows are added only for the foreign-currency form. Otherwise
            // the _nt balances stay 0 and are never shown.
            if (nMau_bc_nt != 0)
            {
                detailCtrlF5.AddValueSummary(new string[] { "ps_no_nt", "ps_co_nt" },
                new string[] { dps_no_nt.ToString(sIp_tien_nt), dps_co_nt.ToString(sIp_tien_nt) });

                detailCtrlF5.AddValueSummary(new string[] { "ps_no_nt", "ps_co_nt" },
                    new string[] { ToD(sumps_no_nt).ToString(sIp_tien_nt), ToD(sumps_co_nt).ToString(sIp_tien_nt) });

                detailCtrlF5.AddValueSummary(new string[] { "ps_no_nt", "ps_co_nt" },
                    new string[] { dps_no_nt_cuoi.ToString(sIp_tien_nt), dps_co_nt_cuoi.ToString(sIp_tien_nt) });
            }
            detailCtrlF5.frmBrw.LanguageID = "GLCD1200CtrlF5";
            detailCtrlF5.ShowDialog();
        }

        /// <summary>
        /// Reads a balance from the main grid's active record. It returns 0 when nothing is active
        /// or the cell is null or DBNull. Any other value must be a boxed decimal for the cast.
        /// </summary>
        decimal GetDu(string fieldName)
        {
            if (oBrowse.ActiveRecord == null)
                return 0;
            object value = this.oBrowse.ActiveRecord.Cells[fieldName].Value;
            if (null == value || value is DBNull)
                return 0;
            else
                return (decimal)value;
        }

        /// <summary>
        /// Lists the entry lines where tk starts with the account last chosen in Ctrl+F5 and tk_du
        /// starts with the active row's counter account.
        /// </summary>
        void detail_F5(object sender, EventArgs e)
        {
            // Update ds for grid
            String sFields = sFieldArrays[3];

            // Summary rows and an empty selection are not DataRecords, so they open nothing.
            if (!(detailCtrlF5.DataGrid.ActiveRecord is DataRecord))
                return;
            string tk_du = ((detailCtrlF5.DataGrid.ActiveRecord as DataRecord).Cells["tk_du"].Value as object).ToString();
            // Orders the lines by date, the voucher type's stt_ct_nkc, voucher number and line
            // keys. Debit lines come before credit lines within a voucher line.
            string strSQL = "SELECT ct.stt_rec, ct.stt_rec0," +
                "ct.ma_ct, ct.ngay_ct, ct.so_ct,"+
                "ct.dien_giai, ct.tk, ct.tk_du, ct.ma_kh, ct.ma_vv," +
                "ct.ps_no, ct.ps_no_nt, ct.ps_co, ct.ps_co_nt, " +
                "ct.ma_nt, ct.ty_gia, dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 " +
                " FROM ct00 ct LEFT JOIN dmct ON ct.ma_ct = dmct.ma_ct " +
                " LEFT JOIN dmkh ON ct.ma_kh = dmkh.ma_kh" +
                " WHERE ct.ngay_ct BETWEEN @ngay_ct1 AND @ngay_ct2" +
                " AND ct.tk LIKE @tk + '%' AND ct.tk_du LIKE @tk_du + '%' " +
                " AND ct.ma_dvcs LIKE @ma_dvcs + '%'" +
                " ORDER BY ct.ngay_ct, dmct.stt_ct_nkc, ct.so_ct, " +
                "ct.stt_rec, ct.stt_rec0, CASE WHEN ps_no > 0 THEN 0 ELSE 1 END, " +
                "tk, tk_du, ma_vv";
            SqlCommand cmdDetail = new SqlCommand(strSQL);
            cmdDetail.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = Ngay_ct1.ToString("yyyyMMdd");
            cmdDetail.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = Ngay_ct2.ToString("yyyyMMdd");
            cmdDetail.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
            cmdDetail.Parameters.Add("@tk_du", SqlDbType.VarChar).Value = tk_du;
            cmdDetail.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            Debug.WriteLine(strSQL, "Detail F5 of Ctrl + F5 Command");
            //
            DataTable layout_table = SysObj.ExcuteReader(cmdDetail).Tables[0];
            Checker.Verify(layout_table, sFields);
            FormBrowse d_oBrowse = new FormBrowse(SysObj, layout_table.DefaultView, sFields);
            d_oBrowse.frmBrw.EscToClose = true;
            d_oBrowse.frmBrw.ShowInTaskbar = false;
            d_oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Chi tiết ps của tài khoản " + tk + " đối ứng với tk " + tk_du);
            if (M_LAN != "V")
                d_oBrowse.frmBrw.Title = "Details of account " + tk + " reference to account " + tk_du;
            //
            d_oBrowse.frmBrw.LanguageID = "GLCD1200DeatilF5";
            d_oBrowse.ShowDialog();
        }

        void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            Infragistics.Windows.DataPresenter.XamDataGrid grid = sender as Infragistics.Windows.DataPresenter.XamDataGrid;
            for (int i = 0; i < grid.FieldLayouts[0].Fields.Count; i++)
            {
                Field field = grid.FieldLayouts[0].Fields[i];
                if (field.Name.StartsWith("lk_")
                    || field.Name.StartsWith("ps_no1")
                    || field.Name.StartsWith("ps_co1")
                    || field.Name.StartsWith("no_dn")
                    || field.Name.StartsWith("co_dn")
                    || field.Name.StartsWith("ps_no_nt1")
                    || field.Name.StartsWith("ps_co_nt1"))
                {
                    if (luy_ke == "0")
                        field.Visibility = Visibility.Collapsed;
                    else
                        field.Visibility = Visibility.Visible;
                }
            }
        }
        #endregion
        //browser_F5

        void _browser_F5(object sender, EventArgs e)
        {
            // Update ds for grid
            String sFields = sFieldArrays[1];

            // Summary rows also count as active records, so they are rejected before the
            // DataRecord cast below.
            if (oBrowse.DataGrid.ActiveRecord is SummaryRecord)
                return;
            if (oBrowse.DataGrid.ActiveRecord == null || (oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem == null)
                return;

            DataRow row = ((oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView).Row;

            // Lists every line of the selected account in the period. Its unit filter uses the
            // unqualified ma_dvcs column, which resolves to ct00 here.
            string strSQL = "SELECT ct.stt_rec, ct.stt_rec0," +
                "ct.ma_ct, ct.ngay_ct, ct.so_ct,"+
                "ct.dien_giai, ct.tk, ct.tk_du, ct.ma_nt, ct.ty_gia, " +
                " ct.ma_kh, ct.ma_vv,"+
                "ct.ps_no, ct.ps_no_nt, ct.ps_co, ct.ps_co_nt, " +
                "dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 " +
                " FROM ct00 ct LEFT JOIN dmct ON ct.ma_ct = dmct.ma_ct " +
                " LEFT JOIN dmkh ON ct.ma_kh = dmkh.ma_kh" +
                " WHERE ct.ngay_ct BETWEEN @ngay_ct1 AND @ngay_ct2" +
                " AND ct.tk LIKE @tk + '%' AND ma_dvcs LIKE @ma_dvcs + '%' " +
                " ORDER BY ct.ngay_ct, dmct.stt_ct_nkc, ct.so_ct, " +
                "ct.stt_rec, ct.stt_rec0, CASE WHEN ps_no > 0 THEN 0 ELSE 1 END";
            //
            SqlCommand cmdDetail = new SqlCommand(strSQL);
            cmdDetail.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = Ngay_ct1.ToString("yyyyMMdd");
            cmdDetail.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = Ngay_ct2.ToString("yyyyMMdd");
            cmdDetail.Parameters.Add("@tk", SqlDbType.VarChar).Value = row["tk"].ToString().Trim();
            cmdDetail.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            System.Diagnostics.Debug.WriteLine(strSQL, "Detail Command");
            System.Data.DataTable layout_table = SysObj.ExcuteReader(cmdDetail).Tables[0];
            Checker.Verify(layout_table, sFields);
            LorlaNor.SM.FormBrowse.FormBrowse d_oBrowse = new FormBrowse(SysObj, layout_table.DefaultView, sFields);
            d_oBrowse.frmBrw.EscToClose = true;
            d_oBrowse.frmBrw.ShowInTaskbar = false;

            LorlaNor.SysFunc.LoadIcon(d_oBrowse.frmBrw);
            d_oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Sổ chi tiết của tk " + row["tk"].ToString().Trim());
            if (M_LAN != "V")
                d_oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Detail of account " + row["tk"].ToString().Trim());
            //
            object no_dk = row["no_dk"];
            decimal ps_no;
            decimal ps_co;
            if (no_dk is DBNull || no_dk == null)
                ps_no = 0;
            else
                ps_no = ToD(no_dk);
            object co_dk = row["co_dk"];
            if (co_dk is DBNull || co_dk == null)
                ps_co = 0;
            else
                ps_co = ToD(co_dk);
            // Nets the opening balance to one side. For example, no_dk 500 with co_dk 200 gives
            // debit 300, 200 with 500 gives credit 300, and equal values give 0 and 0 through the
            // else branch.
            if (ps_no > ps_co)
            {
                ps_no -= ps_co;
                ps_co = 0;
            }
            else
            {
                ps_co -= ps_no;
                ps_no = 0;
            }
            object no_dk_nt = row["no_dk_nt"];
            decimal ps_no_nt;
            decimal ps_co_nt;
            if (no_dk_nt is DBNull || no_dk_nt == null)
                ps_no_nt = 0;
            else
                ps_no_nt = ToD(no_dk_nt);
            object co_dk_nt = row["co_dk_nt"];
            if (co_dk_nt is DBNull || co_dk_nt == null)
                ps_co_nt = 0;
            else
                ps_co_nt = ToD(co_dk_nt);
            // Applies the same netting to the foreign-currency opening balance, whatever the
            // chosen report form.
            if (ps_no_nt > ps_co_nt)
            {
                ps_no_nt -= ps_co_nt;
                ps_co_nt = 0;
            }
            else
            {
                ps_co_nt -= ps_no_nt;
                ps_no_nt = 0;
            }
            /////////////////add summary line
            d_oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                new string[] { (M_LAN == "V") ? "Số dư " + ((ps_no > 0) ? "nợ " : (ps_co > 0) ? "có " : "") + "đầu kỳ:" : (ps_no > 0) ? "Opening debit balance:" : (ps_co > 0) ? "Opening credit balance:" : "Opening balance:",
                ps_no.ToString(sIp_tien),
                ps_co.ToString(sIp_tien), 
                ps_no_nt.ToString(sIp_tien_nt),
                ps_co_nt.ToString(sIp_tien_nt) });
            //
            ps_no = ToD(layout_table.Compute("Sum(ps_no)",""));
            // Period totals come from the listed lines, so they match the filtered detail rows
            // rather than the main grid row.
            ps_co = ToD(layout_table.Compute("Sum(ps_co)", ""));
            ps_no_nt = ToD(layout_table.Compute("Sum(ps_no_nt)", ""));
            ps_co_nt = ToD(layout_table.Compute("Sum(ps_co_nt)", ""));

            d_oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                new string[] { (M_LAN == "V") ? "Số phát sinh trong kỳ:" : "Total arising amount:",
                ps_no.ToString(sIp_tien),
                ps_co.ToString(sIp_tien),
                ps_no_nt.ToString(sIp_tien_nt),
                ps_co_nt.ToString(sIp_tien_nt) });

            // Reuses the same variables for the closing balance from no_ck/co_ck and nets it the
            // same way as the opening balance.
            no_dk = row["no_ck"];
            if (no_dk is DBNull || no_dk == null)
                ps_no = 0;
            else
                ps_no = ToD(no_dk);
            co_dk = row["co_ck"];
            if (co_dk is DBNull || co_dk == null)
                ps_co = 0;
            else
                ps_co = ToD(co_dk);
            if (ps_no > ps_co)
            {
                ps_no -= ps_co;
                ps_co = 0;
            }
            else
            {
                ps_co -= ps_no;
                ps_no = 0;
            }
            no_dk_nt = row["no_ck_nt"];
            if (no_dk_nt is DBNull || no_dk_nt == null)
                ps_no_nt = 0;
            else
                ps_no_nt = ToD(no_dk_nt);
            co_dk_nt = row["co_ck_nt"];
            if (co_dk_nt is DBNull || co_dk_nt == null)
                ps_co_nt = 0;
            else
                ps_co_nt = ToD(co_dk_nt);
            if (ps_no_nt > ps_co_nt)
            {
                ps_no_nt -= ps_co_nt;
                ps_co_nt = 0;
            }
            else
            {
                ps_co_nt -= ps_no_nt;
                ps_no_nt = 0;
            }

            // The third summary row. Like the first, its label names debit or credit depending on
            // which side holds the netted amount.
            d_oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                new string[] { (M_LAN == "V") ? "Số dư " + ((ps_no > 0) ? "nợ " : (ps_co > 0) ? "có " : "") + "cuối kỳ:" : (ps_no > 0) ? "Closing debit balance:" : (ps_co > 0) ? "Closing credit balance:" : "Closing balance:",
                ps_no.ToString(sIp_tien),
                ps_co.ToString(sIp_tien), 
                ps_no_nt.ToString(sIp_tien_nt),
                ps_co_nt.ToString(sIp_tien_nt) });

            d_oBrowse.frmBrw.LanguageID = "GLCD1200F5";
            d_oBrowse.ShowDialog();
        }

        //browser_F7

        void _browser_F7(object sender, EventArgs e)
        {
            // Previews the rep_file report. The data set is dtInfo, then Tables[0] and Tables[1]
            // of the result.
            SmReport.ReportManager r = new SmReport.ReportManager(SysObj, (string)drCommandInfo["rep_file"]);

            DataSet ds = new DataSet();
            // Copies are added because a DataTable can belong to only one DataSet. Adding the live
            // tables would throw while they still belong to dsGlcd1.
            ds.Tables.Add(dtInfo.Copy());
            ds.Tables.Add(dsGlcd1.Tables[0].Copy()); 
            ds.Tables.Add(dsGlcd1.Tables[1].Copy());

            // Passes the main grid and the name "Table" to DSCopyWithFilter, which takes ds by ref
            // before the preview.
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref ds, "Table");
            r.Preview(ds);
        }
        #region == Public Functions ==
        /// <summary>
        /// Returns 0 for null or DBNull. Any other value goes through Convert.ToDecimal, so numeric
        /// text is parsed and non-numeric text throws.
        /// </summary>
        public static decimal ToD(object value)
        {
            if (null == value || value == DBNull.Value)
                return 0;
            else
                return Convert.ToDecimal(value);
        }

        /// <summary>
        /// Reads the named column from the first row of the totals table chosen by LoaiSc. That
        /// table must have at least one row, and non-null values must be boxed decimals.
        /// </summary>
        decimal GetSum(string fieldName)
        {
            object value = null;

            if (LoaiSc.ToString().Trim().Equals("0"))
            {
                value = dsGlcd1.Tables[1].Rows[0][fieldName];
            }
            else
            {
                value = dsGlcd1.Tables[2].Rows[0][fieldName];
            }
            if (null == value || value is DBNull)
                return 0;
            else
                return (decimal)value;
        }
        #endregion
        #region == CTRL + R ==
        /// <summary>
        /// Reruns the saved stored-procedure command and rebinds the main grid to the new result.
        /// It keeps the active row position when it still exists and rebuilds the totals.
        /// </summary>
        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet ds = SysObj.ExcuteReader(cmdQuery);
            if (dsGlcd1 == null || ds == null)
                return;

            string strRowFilter = dsGlcd1.Tables[0].DefaultView.RowFilter;
            DataRecord activeRow = oBrowse.ActiveRecord;
            int index = 0;
            if (activeRow != null)
                index = activeRow.Index;
            // Moves tables beyond the new result's count from the old set into the new one. If the
            // procedure returns two tables and the old set held three, the appended Filter table
            // moves over. i is not incremented because RemoveAt shifts the next table into
            // position i.
            for (int i = ds.Tables.Count; i < dsGlcd1.Tables.Count; )
            {
                DataTable dt = dsGlcd1.Tables[i];
                dsGlcd1.Tables.RemoveAt(i);
                ds.Tables.Add(dt);
            }
            dsGlcd1 = ds;
            // The grid is rebound to the new Table 0's DefaultView, so the old view object is no
            // longer the data source.
            oBrowse.DataGrid.DataSource = dsGlcd1.Tables[0].DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            // Restores the selection by position only. An old index of 10 with 8 new records
            // leaves no row active, and the same index may now point at a different account.
            if (index < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];
            UpdateSummary();
        }
        #endregion
    }
}
