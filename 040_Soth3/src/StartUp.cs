/*
 * Runs a report screen that loads a menu command's settings row, shows a filter dialog bound to a
 * one-row filter table, and turns the dialog's choices into parameters for the stored procedure
 * named in that row. It then shows the result set in a browse grid. The grid's key events reuse
 * that state. Ctrl+R re-runs the same command to refresh, Ctrl+L reopens the filter and rebuilds
 * the grid, F5 opens a detail grid over the second result table for the active row, and F7
 * previews a report of the first table. The command, filter table, result data set and browse form
 * are fields created by the first LoadData(true) call and reused by every later load, so that call
 * must come first. A nested summary calculator sums numeric grid cells, skipping records whose ma
 * cell is blank.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace Soth3
{
    /// <summary>
    /// Chỉ mục theo vật tư
    /// </summary>     
    public class StartUp : JalroTra.StartupBase 
    {
        #region Private Member
        /// <summary>
        /// Result of the stored procedure: table 0 feeds the main grid and table 1 feeds the F5
        /// detail grid. Each load appends a copy of the filter table after them, and
        /// LoadDataRefresh carries these trailing tables over to the refreshed set.
        /// </summary>
        private System.Data.DataSet dsSoth3;
        /// <summary>
        /// Settings row fetched by menu id; this class reads its bar/bar2, store_proc, Vbrowse1/2,
        /// Ebrowse1/2 and rep_file columns.
        /// </summary>
        private System.Data.DataRow drCommandInfo;
        /// <summary>
        /// One-row header table holding caption texts and the date range; it is rebuilt on every
        /// load and passed as the second table of the F7 report.
        /// </summary>
        private System.Data.DataTable dtInfo ;
        /// <summary>
        /// One-row table bound as the filter dialog's DataContext; the dialog edits row 0 in place
        /// and LoadData reads loai_bc and ct_theo back from it.
        /// </summary>
        private System.Data.DataTable dtFilter;
        /// <summary>
        /// Created on the first load only; later loads replace its field layout and data source
        /// instead of building a new form.
        /// </summary>
        private LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        /// <summary>
        /// Pipe-separated field lists from the browse column. Entries 0 to 4 are picked by ct_theo
        /// for the main grid and entry 5 is used by F5, so the configured string needs at least six
        /// parts.
        /// </summary>
        private string[] sFieldArrays;
        /// <summary>
        /// Codes actually sent to the stored procedure, mapped from the filter table's numeric
        /// choices in LoadData.
        /// </summary>
        private string loai_bc = "";
        private string ct_theo = "";
        /// <summary>
        /// Built once with five named parameters on the first load; later loads and refreshes only
        /// assign new parameter values.
        /// </summary>
        private System.Data.SqlClient.SqlCommand cmdQuery;
        #region ClickOnce Property
        #region Define Vendor Variable
        /// <summary>
        /// Number-format options read once on the first load; if one read throws, the catch
        /// swallows it and the options after it stay null.
        /// </summary>
        private string sIp_gia;
        private string sIp_gia_nt;
        
        
        private string sIp_tien;
        private string sIp_tien_nt;
        private string sIp_sl;
        private string sNum_separator;

        #endregion

        #endregion
        #endregion        
        /// <summary>
        /// Filter dialog; besides the bound table, LoadData and GetAdvance read its controls
        /// directly (dates, template, code boxes, advanced filter).
        /// </summary>
        public Soth3Loc loc;

        /// <summary>
        /// Sets the shared namespace before Show, then loads the command for the current menu id.
        /// </summary>
        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "Soth3";
            Show(JalroTra.StartupBase.Menu_Id);
        }

        #region Private Method

        /// <summary>
        /// Fetches the command settings row and starts the first load, which builds every shared
        /// object.
        /// </summary>
        private void Show(string id)
        {
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(JalroTra.StartupBase.SysObj, id);
            LoadData(true);
        }

        #endregion

        /// <summary>
        /// Base currency code, overwritten from the M_MA_NT0 option at the start of each LoadData
        /// call.
        /// </summary>
        public static string Ma_nt0 = "VND";
        #region Phương thức
       
        /// <summary>
        /// With IsFirstLoad true this builds the tables, shows the filter dialog, creates the
        /// command and browse form and shows the form modally, returning only after it closes. With
        /// false (after Ctrl+L) it reuses those objects and only reruns the query and rebinds the
        /// grid.
        /// </summary>
        private void LoadData(bool IsFirstLoad)
        {
            Ma_nt0 = (string)JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0");
            // A missing or empty settings row ends the run here; the else branch holds all the
            // remaining work.
            if (drCommandInfo == null 
                || drCommandInfo.ItemArray.Length == 0 )
            {
                // Shutdown is skipped when running inside the named host process, so the
                // application is closed only when this module runs on its own; the same check
                // follows every early exit below.
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    System.Windows.Application.Current.Shutdown();
            }
            else
            {
                if (IsFirstLoad)
                {
                    //______________________________________________________________________________________________________________
                    #region dataTable

                    dtInfo = new System.Data.DataTable("tblInfo");
                    
                    // Columns ma/ma2 and ten/ten2 hold two caption texts each, and
                    // ngay_ct1/ngay_ct2 the chosen date range.
                    dtInfo.Columns.Add(new System.Data.DataColumn("ma", System.Type.GetType("System.String")));
                    dtInfo.Columns.Add(new System.Data.DataColumn("ma2", System.Type.GetType("System.String")));
                    dtInfo.Columns.Add(new System.Data.DataColumn("ten", System.Type.GetType("System.String")));
                    dtInfo.Columns.Add(new System.Data.DataColumn("ten2", System.Type.GetType("System.String")));
                    dtInfo.Columns.Add(new System.Data.DataColumn("ngay_ct1", System.Type.GetType("System.DateTime")));
                    dtInfo.Columns.Add(new System.Data.DataColumn("ngay_ct2", System.Type.GetType("System.DateTime")));
                   
                    // Reads the number-format options inside one try block, so a failing option
                    // does not stop the load.
                    try
                    {
                        sNum_separator = (string)JalroTra.StartupBase.SysObj.GetOption("M_NUM_SEPARATOR");
                        sIp_gia = (string)JalroTra.StartupBase.SysObj.GetOption("M_IP_GIA");
                        sIp_gia_nt = (string)JalroTra.StartupBase.SysObj.GetOption("M_IP_GIA_NT");
                        sIp_tien = (string)JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN");
                        sIp_tien_nt = (string)JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN_NT");
                        sIp_sl = (string)JalroTra.StartupBase.SysObj.GetOption("M_IP_SL");
                    }
                    catch (System.Exception ex)
                    {

                    }
                    // Filter table whose columns match the dialog's bindings: two integer choices
                    // plus five string fields.
                    dtFilter = new System.Data.DataTable("Filter");
                    dtFilter.Columns.AddRange(new System.Data.DataColumn[] {
                        new System.Data.DataColumn("loai_bc", System.Type.GetType("System.Int32")),
                        new System.Data.DataColumn("ct_theo", System.Type.GetType("System.Int32"))
                    });
                    dtFilter.Columns.AddRange(new System.Data.DataColumn[] { new System.Data.DataColumn("gd", System.Type.GetType("System.String")) });
                    dtFilter.Columns.AddRange(new System.Data.DataColumn[] { new System.Data.DataColumn("ma_kh", System.Type.GetType("System.String")) });
                    dtFilter.Columns.AddRange(new System.Data.DataColumn[] { new System.Data.DataColumn("ma_vt", System.Type.GetType("System.String")) });
                    dtFilter.Columns.AddRange(new System.Data.DataColumn[] { new System.Data.DataColumn("ma_kho", System.Type.GetType("System.String")) });
                    dtFilter.Columns.AddRange(new System.Data.DataColumn[] { new System.Data.DataColumn("ma_dvcs", System.Type.GetType("System.String")) });
                    // Default row: loai_bc 2, ct_theo 1, gd 0 (stored as the string "0" because gd
                    // is a string column) and blank code filters.
                    dtFilter.Rows.Add(new object[] { 2, 1, 0, "", "", "", ""});

                    #endregion
                    //_______________________________________________________________________________________________________________
                    //filter
                    loc = new Soth3Loc();
                    // Binding the dialog to dtFilter makes its edits land in row 0, which is read
                    // after the dialog closes.
                    loc.DataContext = dtFilter;
                    loc.BindingSysObj = JalroTra.StartupBase.SysObj;
                    // Language "V" takes the bar caption, any other language takes bar2; Cat_Dau
                    // is applied to the result.
                    loc.Title = LorlaNor.SysFunc.Cat_Dau(JalroTra.StartupBase.M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString()) ;
                    LorlaNor.SysFunc.LoadIcon(loc);
                    // A cancelled dialog ends the run before any query is built.
                    if (!loc.ShowDialog())
                    {
                        if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                            System.Windows.Application.Current.Shutdown();
                        return;
                    }
                }

                // Maps the dialog's choice to the procedure code: 1→"1", 2→"2", 3→"4", 4→"5". Any
                // other value leaves loai_bc as it was, "" on the first load. Example: choice 3
                // sends "4".
                string sloai_bc = dtFilter.Rows[0]["loai_bc"].ToString().Trim();
                switch (sloai_bc)
                {
                    case "1":
                        loai_bc = "1";
                        break;
                    case "2":
                        loai_bc = "2";
                        break;
                    case "3":
                        loai_bc = "4";
                        break;
                    case "4":
                        loai_bc = "5";
                        break;
                }
                // Same mapping for ct_theo, reusing the sloai_bc variable. Example: choice 4 gives
                // ct_theo "5", which the later switches handle in their default branch.
                sloai_bc = dtFilter.Rows[0]["ct_theo"].ToString().Trim();
                switch (sloai_bc)
                {
                    case "1":
                        ct_theo = "1";
                        break;
                    case "2":
                        ct_theo = "2";
                        break;
                    case "3":
                        ct_theo = "4";
                        break;
                    case "4":
                        ct_theo = "5";
                        break;
                }

                
                
                if (IsFirstLoad)
                {
                    // The procedure name comes from the store_proc column. The five parameters
                    // added here are the ones later loads look up by name.
                    cmdQuery = new System.Data.SqlClient.SqlCommand(drCommandInfo["store_proc"].ToString());
                    cmdQuery.CommandType = System.Data.CommandType.StoredProcedure;
                    cmdQuery.Parameters.Add("@loai_bc", System.Data.SqlDbType.VarChar).Value = loai_bc;
                    cmdQuery.Parameters.Add("@ct_theo", System.Data.SqlDbType.VarChar).Value = ct_theo;
                   // The dates come from the dialog's date controls, not from dtFilter.
                   cmdQuery.Parameters.Add("@Ngay_ct1", System.Data.SqlDbType.SmallDateTime).Value = loc.txtNgay_ct1.Value;
                   cmdQuery.Parameters.Add("@Ngay_ct2", System.Data.SqlDbType.SmallDateTime).Value = loc.txtNgay_ct2.Value;
                    cmdQuery.Parameters.Add("@Advance", System.Data.SqlDbType.VarChar).Value = GetAdvance();
                }
                else
                {
                    // Relies on the parameters created on the first load; the named lookup would
                    // fail if this branch ran first.
                    cmdQuery.Parameters["@loai_bc"].Value = loai_bc;
                    cmdQuery.Parameters["@ct_theo"].Value = ct_theo;

                    cmdQuery.Parameters["@Ngay_ct1"].Value = loc.txtNgay_ct1.Value;
                    cmdQuery.Parameters["@Ngay_ct2"].Value = loc.txtNgay_ct2.Value;

                    cmdQuery.Parameters["@Advance"].Value = GetAdvance();
                }

                // A null result or one with no tables shuts the application down (outside the host
                // process), even when this is a Ctrl+L reload with the grid already open.
                dsSoth3 = JalroTra.StartupBase.SysObj.ExcuteReader(cmdQuery);
                if (dsSoth3 == null || dsSoth3.Tables.Count == 0 )
                {
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        System.Windows.Application.Current.Shutdown();
                }
                else
                {
                    // Appends a copy of the filter so the current choices travel with the result
                    // set as its last table.
                    dsSoth3.Tables.Add(dtFilter.Copy());
                    // Chooses one of four field-list columns by language and report template.
                    // Example: an English session with template 2 reads Ebrowse2.
                    if (JalroTra.StartupBase.M_LAN.Equals("V"))
                        if (System.Convert.ToInt16(loc.txtMau_bc.Value) == 1)
                            sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                        else
                            sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
                    else
                        if (System.Convert.ToInt16(loc.txtMau_bc.Value) == 1)
                            sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                        else
                            sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

                    // Converted from the dialog for the header row. A control value that is not a
                    // date makes the conversion throw.
                    System.DateTime ngay_ct1, ngay_ct2;
                    ngay_ct1 = System.Convert.ToDateTime(loc.txtNgay_ct1.Value);
                    ngay_ct2 = System.Convert.ToDateTime(loc.txtNgay_ct2.Value);
                    // Clears first so dtInfo keeps exactly one header row across reloads.
                    dtInfo.Rows.Clear();
                    // Picks the caption pair by ct_theo. Example: dialog choice 4 → ct_theo "5" →
                    // default branch, the staff captions.
                    switch (ct_theo)
                    {
                        case "1":
                            dtInfo.Rows.Add(new object[] { "MÃ VẬT TƯ", "ITEM CODE", "TÊN VẬT TƯ", "ITEM NAME", ngay_ct1, ngay_ct2 });
                            break;
                        case "2":
                            dtInfo.Rows.Add(new object[] { "MÃ KHÁCH", "CUST.CODE", "TÊN KHÁCH", "CUSTOMER NAME", ngay_ct1, ngay_ct2 });
                            break;
                        case "3":
                            dtInfo.Rows.Add(new object[] { "MÃ DỰ ÁN", "JOB ID", "TÊN DỰ ÁN", "JOB NAME", ngay_ct1, ngay_ct2 });
                            break;
                        case "4":
                            dtInfo.Rows.Add(new object[] { "MÃ NHẬP XUẤT", "REASON CODE", "TÊN TK NHẬP XUẤT", "REASON NAME", ngay_ct1, ngay_ct2 });
                            break;
                        default:
                            dtInfo.Rows.Add(new object[] { "MÃ NVBH", "STAFF CODE", "TÊN NVBH", "STAFF NAME", ngay_ct1, ngay_ct2 });
                            break;
                    }

                    // Index into sFieldArrays: ct_theo "1"→0, "2"→1, "4"→3, anything else →4.
                    string fieldlists = "";
                    switch (ct_theo)
                    {
                        case "1":
                            fieldlists = sFieldArrays[0];
                            break;
                        case "2":
                            fieldlists = sFieldArrays[1];
                            break;
                        case "3":
                            fieldlists = sFieldArrays[2];
                            break;
                        case "4":
                            fieldlists = sFieldArrays[3];
                            break;
                        default:
                            fieldlists = sFieldArrays[4];
                            break;
                    }
                    if (IsFirstLoad)
                    {
                        // First load builds the browse over table 0 and wires the four key
                        // handlers. Ctrl+L reuses the Ctrl+R delegate type with its own handler.
                        oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(JalroTra.StartupBase.SysObj, dsSoth3.Tables[0].DefaultView, fieldlists);
                        oBrowse.F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F5(_browser_F5);
                        oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(_browser_F7);
                        oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                    }
                    else
                    {
                        // Reload path: clears the old layout before adding the rebuilt one so only
                        // one layout applies. It then rebuilds the sum fields and rebinds table 0.
                        // Summary definitions are cleared before UpdateSumaryFields so they are
                        // regenerated, not stacked.
                        oBrowse.DataGrid.FieldLayouts.Clear();
                        Infragistics.Windows.DataPresenter.FieldLayout f = LorlaNor.SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, oBrowse.DataGrid as JalroTra.BasicGridView, fieldlists, dsSoth3.Tables[0]);
                        oBrowse.DataGrid.FieldLayouts.Add(f);
         
                        LorlaNor.SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, oBrowse.DataGrid  as JalroTra.BasicGridView, fieldlists);
                        oBrowse.DataGrid.DataSource = dsSoth3.Tables[0].DefaultView;
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                        // The detail button is enabled only when the reloaded table has rows.
                        if (dsSoth3.Tables[0].Rows.Count > 0)
                        {
                            (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as System.Windows.Controls.Button).IsEnabled = true;
                        }
                        else
                        {
                            (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as System.Windows.Controls.Button).IsEnabled = false;
                       }
                    }
                    if (IsFirstLoad)
                        LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
                    // The title is recomputed on every load with the same language rule as the
                    // filter dialog.
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(JalroTra.StartupBase.M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString());

                    // Reapplied on each load so the row colouring matches the current data.
                    oBrowse.SetRowColorByTag("tag", "0");

                    if (IsFirstLoad)
                    {
                        // Modal on the first load only; the shutdown check runs after the user
                        // closes the grid.
                        oBrowse.frmBrw.LanguageID = "Soth3_1";
                        oBrowse.ShowDialog();
                        if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                            System.Windows.Application.Current.Shutdown();
                    }
                }
            }
        }
        private string GetAdvance()
        {
            string Advance = "1=1" ;
            // A numeric value other than 0 adds an equality clause. A null Value converts to 0 and
            // adds nothing.
            if (System.Convert.ToInt16(loc.txtMa_gd.Value) != 0)
                Advance += " AND ma_gd = " + loc.txtMa_gd.Value.ToString();
            if (!string.IsNullOrEmpty(loc.txtMa_kh.Text))
                Advance += " AND ma_kh LIKE '" + loc.txtMa_kh.Text.Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(loc.txtMa_vt.Text))
                Advance += " AND ma_vt LIKE '" + loc.txtMa_vt.Text.Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(loc.txtMaKho.Text))
                Advance += " AND ma_kho LIKE '" + loc.txtMaKho.Text.Replace("'", "''") + "%'" ;
            if (!string.IsNullOrEmpty(loc.txtMaDVCS.Text))
                Advance += " AND ma_dvcs LIKE '" + loc.txtMaDVCS.Text.Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(loc.txtMa_gd.Text)) 
                Advance += " And ma_gd Like '" + loc.txtMa_gd.Text.Replace("'", "''") + "'";
            // The dialog's own advanced filter is appended unless it is null, empty or just "1=1".
            if (loc.AdvanceFilter != null && loc.AdvanceFilter.Length > 0 && loc.AdvanceFilter != "1=1")
                Advance += " AND " + loc.AdvanceFilter;
            // Writes the final condition to the debug output before it is returned.
            System.Diagnostics.Debug.WriteLine(Advance);
            return Advance;
        }

        #endregion

        #region internal class for create a filterable summaries
        /// <summary>
        /// The grid calls BeginCalculation, then Aggregate once per record, then EndCalculation.
        /// The running total lives in nSum between those calls, so one instance handles one
        /// calculation at a time.
        /// </summary>
        private class SumIfSummaryCalculator : Infragistics.Windows.DataPresenter.SummaryCalculator
        {
            /// <summary>
            /// Running total, reset at the start of each calculation and returned at its end.
            /// </summary>
            private decimal nSum;

            #region Constructors

            #endregion       

            #region Public Members

            #region Description

            /// <summary>
            /// Returns the description of this filterable summary calculator.
            /// </summary>
            public override string Description
            {
                // Description, DisplayName and Name all return the same "Sum" text.
                get
                {
                    return "Sum";
                }
            }

            #endregion //Description

            #region DisplayName

            /// <summary>
            /// Returns the display name of this filterable summary calculator.
            /// </summary>
            public override string DisplayName
            {
                get
                {
                    return "Sum";
                }
            }

            #endregion //DisplayName

            #region Name

            /// <summary>
            /// Returns the name of this filterable summary calculator.
            /// </summary>
            public override string Name
            {
                get
                {
                    return "Sum";
                }
            }

            #endregion //Name

            #region Aggregate

            /// <summary>
            /// Called to allow the SummaryCalculator to accumulate information during the current summary calculation.
            /// </summary>
            /// <param name="dataValue">Data value to be used in the current calculation</param>
            /// <param name="summaryResult">An instance of the SummaryResult object that represents the current summary calculation being performed</param>
            /// <param name="record">The Record object that is currently having a summary calculated from.</param>
            public override void Aggregate(object dataValue, Infragistics.Windows.DataPresenter.SummaryResult summaryResult, Infragistics.Windows.DataPresenter.Record record)
            {
                decimal nValue;
                // Assumes the record is a DataRecord whose ma cell has a non-null value; trailing
                // spaces are trimmed before the blank test.
                string ma = ((record as Infragistics.Windows.DataPresenter.DataRecord).Cells["ma"].Value).ToString().Trim();
                // Counts a value only if it converts to decimal and ma is non-blank. Example: 5
                // with ma "A" and 3 with ma "  " give a total of 5.
                if (this.ToDecimal(dataValue, out nValue, summaryResult, record) && ma.Length > 0)
                {
                    this.nSum += nValue;                   
                }
            }
            #endregion //Aggregate

            #region BeginCalculation

            /// <summary>
            /// Called to notify the SummaryCalculator that a new summary calculation has begun.
            /// </summary>
            /// <param name="summaryResult">An instance of the SummaryResult object that represents the current summary calculation being performed.</param>
            public override void BeginCalculation(Infragistics.Windows.DataPresenter.SummaryResult summaryResult)
            {
                // Resets here so totals from an earlier calculation do not carry over.
                this.nSum = 0;
            }

            #endregion //BeginCalculation

            #region CanProcessDataType

            /// <summary>
            /// Indicates if the SummaryCalculator can perform a calculation on the specified data type.
            /// </summary>
            /// <param name="dataType">The data type to be processed</param>
            /// <returns>true if the SummaryCalculator can perform a calculation on values of the specified data type; otherwise it returns false.</returns>
            public override bool CanProcessDataType(Type dataType)
            {
                // Unwraps nullable types first, so a decimal? column is accepted like decimal.
                Type dataType2 = Infragistics.CoreUtilities.GetUnderlyingType(dataType);

                return Infragistics.Windows.Utilities.IsNumericType(dataType2);
            }

            #endregion //CanProcessDataType

            #region EndCalculation

            /// <summary>
            /// Calls the SummaryCalculator to perform the final steps when a summary calculation has concluded.
            /// </summary>
            /// <param name="summaryResult">An instance of the SummaryResult object that represents the current summary calculation being performed</param>
            /// <returns>The value to be displayed as the result of the summary calculation.</returns>
            public override object EndCalculation(Infragistics.Windows.DataPresenter.SummaryResult summaryResult)
            {
                return this.nSum;
            }

            #endregion //EndCalculation

            #endregion //Public Members

            #region Utilities

            /// <summary>
            /// Null, DBNull and the empty string count as empty; a string of spaces does not.
            /// </summary>
            public bool IsNullOrEmpty(object value)
            {
                // first check is null
                if (null == value ||
                    System.DBNull.Value == value)
                {
                    return true;
                }

                // then string.empty
                string str = value as string;
                if (null != str &&
                    0 == str.Length)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Decimals pass through unchanged. Double or float NaN and infinity are rejected.
            /// Other values go through ConvertDataValue and are kept only if the result is a
            /// decimal. Example: double 2.5 gives 2.5m; an empty string is rejected before
            /// conversion.
            /// </summary>
            private bool ToDecimal(object val, out decimal number, Infragistics.Windows.DataPresenter.SummaryResult summaryResult, Infragistics.Windows.DataPresenter.Record record)
            {
                number = 0;
                if (IsNullOrEmpty(val))
                    return false;

                if (!(val is decimal))
                {
                    if (!(val is double && Double.IsNaN((double)val)))
                    {
                        if (val is double)
                        {
                            if (Double.IsNaN((double)val) || Double.IsInfinity((double)val))
                                return false;
                        }
                        else if (val is float)
                        {
                            if (Single.IsNaN((float)val) || Single.IsInfinity((float)val))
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
                return false;
            }

            #endregion
        }

        #endregion
        #region Evaluate data
        /// <summary>
        /// With null input it parses the default's own text. With non-null text that fails to
        /// parse, TryParse sets rt to 0, so the result is 0 rather than defaultvalue.
        /// </summary>
        public decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal rt = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out rt);
            return rt;
        }

        #endregion
        #region Browser Method

        /// <summary>
        /// Reruns the existing command with its current parameter values, without showing the
        /// filter dialog.
        /// </summary>
        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            LoadDataRefresh(true); //refresh
        }
        /// <summary>
        /// The focus call is queued at Background priority so it runs once the modal dialog is
        /// showing. The dialog result is not checked, so LoadData(false) reloads after the dialog
        /// closes either way.
        /// </summary>
        void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.Dispatcher.BeginInvoke((Action)(() =>
            {
                loc.cboloai_bc.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
            loc.ShowDialog();
            LoadData(false);//load new
        }
        /// <summary>
        /// Re-executes cmdQuery and stops if either the old or the new data set is null. It then
        /// rebinds the grid and restores the active row.
        /// </summary>
        private void LoadDataRefresh(bool isFirstLoad)
        {
            //refresh data
            System.Data.DataSet ds = JalroTra.StartupBase.SysObj.ExcuteReader(cmdQuery);
            if (dsSoth3 == null || ds == null) return;
            string filter = dsSoth3.Tables[0].DefaultView.RowFilter;

            //xet dong active hien tai
            Infragistics.Windows.DataPresenter.DataRecord active_dataRecord = oBrowse.ActiveRecord;
            // Defaults to the first row. The saved index is restored only if the refreshed grid
            // still has more records than that index.
            int index = 0;
            if (active_dataRecord != null)
                index = active_dataRecord.Index;

            //giu cac table tu dong 2 den n-1 de add lai vao data refesh
            for (int i = ds.Tables.Count; i < dsSoth3.Tables.Count; )
            {
                // The loop has no increment: each RemoveAt shifts the next table into position i,
                // so it runs until the old set has no more tables than the new one, moving the
                // trailing tables in order. Example: new set 2 tables, old 3 → old table 2 (the
                // filter copy) moves over.
                System.Data.DataTable temp = dsSoth3.Tables[i];
                dsSoth3.Tables.RemoveAt(i);
                ds.Tables.Add(temp);
            }
            //gan data refesh
            dsSoth3 = ds;
            //xet lai datacontext
            oBrowse.DataGrid.DataSource = dsSoth3.Tables[0].DefaultView;
            // Summary definitions are cleared and regenerated for the new binding, as in the
            // reload path of LoadData.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            //vi tri dong active
            if (index < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count >0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];
        }
        /// <summary>
        /// Opens a modal detail grid of table 1 rows that share the active row's ma0 and ma1
        /// values.
        /// </summary>
        private void _browser_F5(object sender, EventArgs e)
        {
            // Only a data record qualifies; summary or group records are ignored.
            if (oBrowse.ActiveRecord == null) return;
            if (oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                return;

            // Requires the result set to have a second table.
            System.Data.DataTable dtsub = dsSoth3.Tables[1];
            System.Data.DataRow row = ((oBrowse.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as System.Data.DataRowView).Row;

            // A row with blank ma and null stt has no detail and is skipped.
            if (row["ma"].ToString().Trim() == "" && row["stt"] == System.DBNull.Value)
                return;
            // Matches ma0 and ma1 as quoted strings in a DataTable.Select expression.
            System.Data.DataTable data = null;
            //filter and copy to table
            var queryRowGroup = from data0 in dtsub.Select("ma0='" + row["ma0"].ToString() + "' and ma1='" + row["ma1"].ToString() + "'")
                                select data0;
            // With no match, it builds an empty table with the same column names so the grid can
            // still bind. NewRow is not added, so the table stays empty.
            if (queryRowGroup.Any())
                data = queryRowGroup.CopyToDataTable();
            else
            {
                data = new System.Data.DataTable();
                for (int i = 0; i < dtsub.Columns.Count; i++)
                    data.Columns.Add(dtsub.Columns[i].ColumnName);
                data.NewRow();
            }

            // Entry 5 holds placeholders [ma], [ten] and [ten2], replaced below with captions
            // chosen by ct_theo and language.
            string fieldlist = sFieldArrays[5];
            switch (ct_theo)
            {
                case "1":
                    if (JalroTra.StartupBase.M_LAN.Equals("V"))
                    {
                        fieldlist = fieldlist.Replace("[ma]", "Mã vật tư");
                        fieldlist = fieldlist.Replace("[ten]", "Tên vật tư");
                        fieldlist = fieldlist.Replace("[ten2]", "Tên vật tư");
                    }
                    else
                    {
                        fieldlist = fieldlist.Replace("[ma]", "Item code");
                        fieldlist = fieldlist.Replace("[ten]", "Item name");
                        fieldlist = fieldlist.Replace("[ten2]", "Item name");
                    }
                    break;
                case "2":
                    if (JalroTra.StartupBase.M_LAN.Equals("V"))
                    {
                        fieldlist = fieldlist.Replace("[ma]", "Mã khách");
                        fieldlist = fieldlist.Replace("[ten]", "Tên khách");
                        fieldlist = fieldlist.Replace("[ten2]", "Tên khách");
                    }
                    else
                    {
                        fieldlist = fieldlist.Replace("[ma]", "Customer code");
                        fieldlist = fieldlist.Replace("[ten]", "Customer name");
                        fieldlist = fieldlist.Replace("[ten2]", "Customer name");
                    }
                    break;
                case "3":
                    if (JalroTra.StartupBase.M_LAN.Equals("V"))
                    {
                        fieldlist = fieldlist.Replace("[ma]", "Mã dự án");
                        fieldlist = fieldlist.Replace("[ten]", "Tên dự án");
                        fieldlist = fieldlist.Replace("[ten2]", "Tên dự án");
                    }
                    else
                    {
                        fieldlist = fieldlist.Replace("[ma]", "Project code");
                        fieldlist = fieldlist.Replace("[ten]", "Project name");
                        fieldlist = fieldlist.Replace("[ten2]", "Project name");
                    }
                    break;
                case "4":
                    if (JalroTra.StartupBase.M_LAN.Equals("V"))
                    {
                        fieldlist = fieldlist.Replace("[ma]", "Mã nhập xuất");
                        fieldlist = fieldlist.Replace("[ten]", "Tên tk nhập xuất");
                        fieldlist = fieldlist.Replace("[ten2]", "Tên tk nhập xuất");
                    }
                    else
                    {
                        fieldlist = fieldlist.Replace("[ma]", "Dr./Cr. account");
                        fieldlist = fieldlist.Replace("[ten]", "Dr./Cr. name");
                        fieldlist = fieldlist.Replace("[ten2]", "Dr./Cr. name");
                    }
                    break;
                default:
                    if (JalroTra.StartupBase.M_LAN.Equals("V"))
                    {
                        fieldlist = fieldlist.Replace("[ma]", "Mã NVBH");
                        fieldlist = fieldlist.Replace("[ten]", "Tên NVBH");
                        fieldlist = fieldlist.Replace("[ten2]", "Tên NVBH");
                    }
                    else
                    {
                        fieldlist = fieldlist.Replace("[ma]", "Staff Id");
                        fieldlist = fieldlist.Replace("[ten]", "Staff name");
                        fieldlist = fieldlist.Replace("[ten2]", "Staff name");
                    }
                    break;
            }

            //sort data
            var sortData = data.DefaultView;
            // The sort is set on the same view that is passed to the detail browse, so the grid
            // opens ordered by these three columns.
            sortData.Sort = "ngay_ct, stt_ct_nkc, so_ct";

            LorlaNor.SM.FormBrowse.FormBrowse frmbrowse = new LorlaNor.SM.FormBrowse.FormBrowse(JalroTra.StartupBase.SysObj, data.DefaultView, fieldlist);

            LorlaNor.SysFunc.LoadIcon(frmbrowse.frmBrw);
            frmbrowse.frmBrw.EscToClose = true;
            // The title shows the trimmed ma0 and ma1 of the selected row in the session language,
            // then Cat_Dau is applied.
            frmbrowse.frmBrw.Title = string.Format(JalroTra.StartupBase.M_LAN.Equals("V") ? "Chi tiết phát sinh của {0}, {1}" : "information generated by {0}, {1}", row["ma0"].ToString().Trim(), row["ma1"].ToString().Trim());
            frmbrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(frmbrowse.frmBrw.Title);


            decimal datasumKey, a1, a2, a3, a4;
            string strKey = "ma0;ma1";
            // Key and value strings are joined with ';' to match the split in SumFunction.
            string valueKey = row["ma0"].ToString() + ";" + row["ma1"].ToString() ;

            // Averages are group totals divided by the group's sl_xuat total, computed only when
            // that total is non-zero. Example: tien_xuat 1000 over sl_xuat 4 gives a1 = 250.
            datasumKey = SumFunction(dtsub, "sl_xuat", strKey, valueKey);
            a1 = 0;
            a2 =0;
            a3= 0;
            a4 = 0; 
            if (datasumKey != 0)
            {
                a1 = SumFunction(dtsub, "tien_xuat", strKey, valueKey) / datasumKey;
                a2 = SumFunction(dtsub, "tien_nt_x", strKey, valueKey) / datasumKey;
                a3 = SumFunction(dtsub, "tien2", strKey, valueKey) / datasumKey;
                a4 = SumFunction(dtsub, "tien_nt2", strKey, valueKey) / datasumKey;
            }

            // Language id for the detail grid, separate from the main grid's id, set before the
            // modal show.
            frmbrowse.frmBrw.LanguageID = "Soth3_2";
            frmbrowse.ShowDialog();
        }

        /// <summary>
        /// Splits the key names and values on ';' and uses only the first two pairs. It filters
        /// rows whose two string columns equal those values and sums the decimal? column. Null
        /// cells are ignored by the nullable Sum, and the total passes through ParseDecimal.
        /// </summary>
        private decimal SumFunction(System.Data.DataTable datatable, string columnname, string strKey, string valueKey)
        {
            decimal sum = 0;
            string[] key = strKey.Split(";".ToCharArray());
            string[] value = valueKey.Split(";".ToCharArray());
            var TotalSum = (from b in datatable.AsEnumerable() where b.Field<string>(key[0]) == value[0] 
                                                                    && b.Field<string>(key[1]) == value[1] 
                                select b.Field<decimal?>(columnname)).Sum();
                 if (TotalSum != null && TotalSum.HasValue)
                    sum= ParseDecimal(TotalSum, 0);

                 return sum;
        }

        /// <summary>
        /// Builds the report from table 0 and the header table, then previews it with the file
        /// named in rep_file.
        /// </summary>
        private void _browser_F7(object sender, System.EventArgs e)
        {
            SmReport.ReportManager rpt = new SmReport.ReportManager(JalroTra.StartupBase.SysObj, drCommandInfo["rep_file"].ToString());
            // Applies the grid's current filter to table 0 of dsSoth3 before the rows are
            // selected.
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsSoth3, 0);
            System.Data.DataTable data = null;
            // Keeps only rows whose stt is not 0.
            var queryRowGroup = from data0 in dsSoth3.Tables[0].Select("stt<>0")
                                select data0;
            if (queryRowGroup.Any())
                data = queryRowGroup.CopyToDataTable();
            else
            {
                // An empty selection becomes an empty table with the same column names, so the
                // report still gets two tables.
                data = new System.Data.DataTable();
                for (int i = 0; i < dsSoth3.Tables[0].Columns.Count; i++)
                    data.Columns.Add(dsSoth3.Tables[0].Columns[i].ColumnName);
                data.NewRow();
            }

            System.Data.DataSet dsrpt = new System.Data.DataSet();
            dsrpt.Tables.Add(data);
            // A copy of dtInfo is added so the report owns its own header row and dtInfo stays
            // untouched.
            dsrpt.Tables.Add(dtInfo.Copy());
            rpt.Preview(dsrpt);
            LorlaNor.SysFunc.ResetFilter(ref dsrpt, 0); // reset filter o day
        }
        #endregion
        /// <summary>
        /// Splits the field list on ';' and takes the part before ':' of each entry as a column
        /// name. It writes a debug line for each name the table lacks and changes nothing. A null
        /// or empty table or list returns at once.
        /// </summary>
        private void Verify(System.Data.DataTable data, string fieldList)
        {
            if (data == null || data.Columns.Count == 0) return;
            if (fieldList == null || fieldList.Length == 0) return;


            System.Data.DataColumnCollection dcs = data.Columns;
            string[] FL = fieldList.Split(";".ToCharArray());
            foreach (string field in FL)
            {
                string[] cell = field.Split(":".ToCharArray());
                if (!dcs.Contains(cell[0]))
                    System.Diagnostics.Debug.WriteLine(string.Format("Column {0} is invalid.", cell[0]));
            }
        }
    }
}
