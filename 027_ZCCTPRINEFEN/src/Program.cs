/*
 * Entry point and report logic for a browse module, with all state held in static fields. Run
 * reads currency and number-format options, the start date and the menu's command row, builds the
 * one-row tbInfo table and, when the command row exists, opens FrmCOVVTH3 as a modal filter form.
 * CallReport with isFirstLoad true runs the configured stored procedure, wraps the result in a
 * FormBrowse grid and shows it. Ctrl+R on that grid refreshes through CallReport with isFirstLoad
 * false, and F7 previews the printed report. Run must set CommandInfo and _Form before CallReport
 * uses them.
 */
using System;
using System.Data;
using DalnoLio;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport4;
using System.Data.SqlClient;

namespace ZCCT_PRINEFEN
{
    internal class StartUp : StartupBase
    {
        /// <summary>
        /// Template chosen on the last CallReport, which F7 passes to ReportManager; it is -1 until
        /// a report has run.
        /// </summary>
        private static int KindStyleReport = -1;

        public static string Title = "";

        public static string TableList = "v_ZCCT_PRINEFEN";
        public static string sActionTask = "None";
        /// <summary>
        /// Command row for the current menu. Its bar, bar2, store_proc, rep_file and browse-layout
        /// columns drive the module.
        /// </summary>
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;

        /// <summary>
        /// Info table copied into each result set as tbInfo. Its single row is created with
        /// StartDate and EndDate set to empty text and the other columns left empty.
        /// </summary>
        public static DataTable dtInfo;
        public static string M_IP_TIEN, M_IP_TIEN_NT, M_IP_SL, M_IP_GIA, M_IP_GIA_NT;
        public static string M_ma_nt0;
        public static DataSet dsCovvth3=new DataSet();
        private static FrmCOVVTH3 _Form;
        private static FormBrowse oBrowse;

        /// <summary>
        /// Command built on the first load and kept so a refresh can execute it again.
        /// </summary>
        private static SqlCommand cmd;
        private static string sdate, edate;
        private static string _condition;
        private static string _advcondition;
        private static string strstore;

        public override void Run()
        {
            Namespace = "ZCCT_PRINEFEN";
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();
            M_IP_GIA = SysObj.GetOption("M_IP_GIA").ToString();
            M_IP_GIA_NT = SysObj.GetOption("M_IP_GIA_NT").ToString();

            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            dtInfo = new DataTable();
            dtInfo.TableName = "tbInfo";
            dtInfo.Columns.Add("StartDate");
            dtInfo.Columns.Add("EndDate");
            dtInfo.Columns.Add("ma_vv");
            dtInfo.Columns.Add("ten_vv");
            dtInfo.Columns.Add("ten_vv2");
            dtInfo.Rows.Add("","");

            if (CommandInfo != null)
            {
                _Form = new FrmCOVVTH3();

                SysFunc.LoadIcon(_Form);

                Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                // Any language code other than "V" takes the title from bar2 instead of bar.
                if (M_LAN != "V")
                    Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                _Form.Title = Title;
                _Form.ShowDialog();
            }
        }
        #region SHOW GRID 

        /// <summary>
        /// mau_bc selects browse layout 0 or 1 and is kept as the print template.
        /// </summary>
        public static void CallReport(bool isFirstLoad, string ma_dvcs,string ma_vv, object tu_ngay, object den_ngay, string condition,string advcondition, int mau_bc=-1)
        {
            strstore = CommandInfo["store_proc"].ToString();
            string store = GetTableShow(mau_bc, false);      
          
            // Dates are passed as yyyyMMdd text, or as an empty string when the value prints as
            // empty. A non-empty value must be a DateTime or the cast throws.
            sdate = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            edate = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);

            KindStyleReport = mau_bc;
            _condition = condition;
            _advcondition = advcondition;
            try
            {
                if (isFirstLoad)
                {
                    // EXEC @store runs the procedure whose name comes from the store_proc column;
                    // the remaining arguments follow by position.
                    cmd = new SqlCommand("EXEC @store @ma_dvcs, @ma_vv, @ngay_ct1, @ngay_ct2, @condition, @advcondition");
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = ma_vv;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = sdate;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = edate;
                    cmd.Parameters.Add("@condition", SqlDbType.NVarChar).Value = condition;
                    cmd.Parameters.Add("@advcondition", SqlDbType.NVarChar).Value = advcondition;

                    dsCovvth3 = StartupBase.SysObj.ExcuteReader(cmd);
                    dsCovvth3.Tables[0].TableName = ("tbDetail");
                    // A copy of tbInfo is added so the data set carries the info table beside
                    // tbDetail. A copy is needed because a DataTable can belong to only one
                    // DataSet.
                    dsCovvth3.Tables.Add(dtInfo.Copy());
                    
            
                    oBrowse = new FormBrowse(StartupBase.SysObj, dsCovvth3.Tables["tbDetail"].DefaultView, store);
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;                    
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(Title + " " + _Form.txtma_vv.Text.Trim() + " - " + _Form.tblten_vv.Text.Trim());

                }
                else
                {
                    // A refresh executes again the command kept from the first load, rebinds the
                    // existing grid, and clears and rebuilds its summaries.
                    dsCovvth3 = StartupBase.SysObj.ExcuteReader(cmd);
                    dsCovvth3.Tables[0].TableName = ("tbDetail");
                    dsCovvth3.Tables.Add(dtInfo.Copy());

                    oBrowse.frmBrw.oBrowse.DataSource = dsCovvth3.Tables[0].DefaultView;   
                 
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                }
                // Adds a total label under the danhmuc column, or under danhmuc2 for other
                // languages.
                oBrowse.AddValueSummary(new string[] { M_LAN == "V" ? "danhmuc" : "danhmuc2" }, new string[] { M_LAN == "V" ? "Tổng cộng:" : "Total:" });
                if (isFirstLoad)
                {

                    oBrowse.frmBrw.LanguageID = "ZCCT_PRINEFENBrowse";
                    
                    // ShowDialog blocks until the browse grid is closed; the filter form is closed
                    // only after that.
                    oBrowse.ShowDialog();
                    _Form.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // A refresh uses template 1 only when the combo value is "1"; any other value gives 0.
            int mau = 0;
            if (_Form.cbmau_bc.Value.ToString().Equals("1"))
            {
                mau = 1;
            }
            CallReport(false, _Form.txtMaDVCS.Text.Trim(), _Form.txtma_vv.Text.Trim(), _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _condition, _advcondition, mau);
        }
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            // Print preview copies the rows passing the grid's current filter into tbDetail,
            // previews them with the rep_file template, then resets the filtered copy.
            ReportManager rm = new ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsCovvth3, "tbDetail");

            rm.Preview(dsCovvth3);
            SysFunc.ResetFilter(ref dsCovvth3, "tbDetail");
        }

        #endregion

        #region PRIVATE METHOD
        /// <summary>
        /// Returns a browse layout name. The command row's Vbrowse1/Vbrowse2 text (language "V") or
        /// Ebrowse1/Ebrowse2 text is split on '|'; part 0 is returned when isDetail is false and
        /// part 1 otherwise. For example, "grid_a|grid_b" gives grid_a when isDetail is false.
        /// </summary>
        private static string GetTableShow(int mau_bc, bool isDetail)
        {
            string result = string.Empty;
            string[] table = null;


            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            table = CommandInfo["Vbrowse1"].ToString().Split(new char[] { '|' });
                            break;
                        case 1:
                            table = CommandInfo["Vbrowse2"].ToString().Split(new char[] { '|' });
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            table = CommandInfo["Ebrowse1"].ToString().Split(new char[] { '|' });
                            break;
                        case 1:
                            table = CommandInfo["Ebrowse2"].ToString().Split(new char[] { '|' });
                            break;
                    }
                    break;
            }
            if (!isDetail)
                result = table[0];
            else
                result = table[1];


            return result;
        }
        /// <summary>
        /// Parses an object's text as a decimal and gives 0 for null or text that does not parse.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal d;
            d = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out d);
            return d;
        }
        #endregion
    }
}
