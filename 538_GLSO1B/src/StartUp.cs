/*
 * Reads system settings into static fields and shows the filter form. When the form confirms, it
 * runs the stored procedure named in the menu command row, derives a receipt or payment voucher
 * number for each detail row, and shows the rows in a browse grid. The browse window is created
 * once and shown modally. Its Ctrl+R reruns the report with the filter's current inputs, Ctrl+L
 * brings the filter back so that a new OK refreshes the same grid, and F7 opens the print form.
 * All state lives in static fields set by Run, so Run must be called before the other members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using JalroTra;
using System.Windows;
using LorlaNor;
using LorlaNor.SM.FormBrowse;

namespace GLSO1B
{
    public class StartUp:StartupBase
    {
        #region Constant
        /// <summary>
        /// The menu command row. It supplies the procedure name, the parameter string, the titles
        /// and the Vbrowse/Ebrowse layout strings.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// The template of the last run, kept so Ctrl+R reruns with the same one; it is -1 until
        /// the first run.
        /// </summary>
        public static int KindStyleReport = -1;
        /// <summary>
        /// Handed to GridSearch.tableList by the filter form when it loads.
        /// </summary>
        public static String TableList = "v_Caso1";
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        /// <summary>
        /// The single filter form, created in Run. CallReport, the browse key handlers and
        /// CreateTableInfo read their inputs from it.
        /// </summary>
        public static FrmFilter _Form; //Filter Form
        /// <summary>
        /// Stays false while the browse window is open, so the Closing handler added by Ctrl+L
        /// cancels closing; it becomes true once the browse window returns.
        /// </summary>
        private static bool browseClosed;
        public static string Title = "";
        #endregion
        #region Public Functions
        /// <summary>
        /// Created on the first run only. Later runs rebuild its layout and data source, so a
        /// refresh needs this instance to exist.
        /// </summary>
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;

        /// <summary>
        /// A shared command; each run clears its parameters before adding them again, so no values
        /// carry over from the previous run.
        /// </summary>
        private static System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();

        /// <summary>
        /// cau hinh
        /// </summary>
        private static Dictionary<string, string> dicTk;


       /// <summary>
       /// tai khoang quy
       /// </summary>
        private static string M_SOQUY_CTTG;
        private static string M_SOQUY_TKTG;
        /// <summary>
        /// Holds the latest result. Table 0 becomes tbDetail and table 1 becomes tableDauky.
        /// </summary>
        public static DataSet dstmp = new DataSet();
        /// <summary>
        /// Set in Run. setSoctThuChi splits each one on ';' and tests a row's ma_ct against the
        /// resulting codes.
        /// </summary>
        static string dicCT1, dicCT2;
        /// <summary>
        /// GetdaPra splits this string on '|' and then ';', while checkTK splits it on ';' alone.
        /// </summary>
        public static string Parameter = ""; //Filter parameters

        public override void Run()
        {
            #region khoi tao

            // The setting is a ';'-separated list of value:account entries. Entries without a
            // colon are skipped, and only the first two colon parts are used.
            M_SOQUY_TKTG = SysObj.GetSysVar("M_SOQUY_TKTG").ToString().Trim();
            M_SOQUY_CTTG = SysObj.GetSysVar("M_SOQUY_CTTG").ToString().Trim();
           
                var values = M_SOQUY_TKTG.Split(';');
                var ctThu = M_SOQUY_CTTG.Split('|');
                dicTk = new Dictionary<string, string>();
                foreach (var item in values)
                {
                    if (item.Contains(":"))
                    {
                        var vl = item.Split(':');
                        // The key is the part after the colon, so "T:111" gives dicTk["111"] =
                        // "T". Dictionary.Add throws on a repeated account, so each account may
                        // appear only once.
                        dicTk.Add(vl[1].ToString().Trim(), vl[0].ToString().Trim());
                    }
                }
                // The part before '|' lists receipt voucher codes and the part after lists payment
                // codes. A missing payment part counts as an empty list.
                if (ctThu.Length > 0) dicCT1 = ctThu[0].ToString().Trim();
                // String.Split always returns at least one element, so dicCT1 is always set and
                // only dicCT2 can stay null.
                if (ctThu.Length > 1) dicCT2 = ctThu[1].ToString().Trim();

            Namespace = "GLSO1B";

            M_ma_nt0 = (SysObj.GetOption("M_MA_NT0")).ToString();
            // The cast needs the system variable to hold a DateTime; any other type throws here.
            M_ngay_ct0 = (DateTime)(SysObj.GetSysVar("M_NGAY_KY1"));
            M_IP_TIEN = (SysObj.GetOption("M_IP_TIEN")).ToString();
            M_IP_TIEN_NT = (SysObj.GetOption("M_IP_TIEN_NT")).ToString(); 
            #endregion
           

            #region Load Menu Details

            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
            Parameter = CommandInfo["parameter"].ToString().Trim();

            //Nếu là tiếng việt sài title tiếng việt, ngược lại Title2
            Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["Title"].ToString() : CommandInfo["Title2"].ToString());
            #endregion

            #region Show Filter Form
            if (CommandInfo != null)
            {
                _Form = new FrmFilter();
                browseClosed = false;
                SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                // ShowDialog blocks until the filter closes. The whole report cycle, including the
                // modal browse window, runs inside it from the OK handler.
                _Form.ShowDialog();


            }
            #endregion
        }


        /// <summary>
        /// Builds a one-row table in which every value comes from a column default: the currency
        /// settings, the given date, account, name and currency, plus the alternate-language name
        /// from the filter's current lookup row. The date column gets no default when ngay is null
        /// or empty text, so the row's date is then DBNull. The row is added only after all columns
        /// exist, which is what fills in the defaults.
        /// </summary>
        public static DataTable CreateTableInfo(object ngay, string tk, string ten_tk, string mant)
        {

            DataTable dt = new DataTable("tableInfo");

            DataColumn dc;

            dc = new DataColumn("M_ma_nt0", typeof(string));
            dc.DefaultValue = M_ma_nt0;
            dt.Columns.Add(dc);

            dc = new DataColumn("M_IP_TIEN", typeof(string));
            dc.DefaultValue = M_IP_TIEN;
            dt.Columns.Add(dc);

            dc = new DataColumn("M_IP_TIEN_NT", typeof(string));
            dc.DefaultValue = M_IP_TIEN_NT;
            dt.Columns.Add(dc);
            dc = new DataColumn("ngay", typeof(DateTime));

            if (ngay != null && ngay.ToString() != "")
                dc.DefaultValue = ngay;
            dt.Columns.Add(dc);

            dc = new DataColumn("tk", typeof(string));
            dc.DefaultValue = tk;
            dt.Columns.Add(dc);


            dc = new DataColumn("ten_tk", typeof(string));
            dc.DefaultValue = ten_tk;
            dt.Columns.Add(dc);

            dc = new DataColumn("ten_tk2", typeof(string));
            // Needs the filter form to exist and its account lookup to hold a row.
            dc.DefaultValue = _Form.txttk.RowResult["ten_tk2"].ToString().Trim();
            dt.Columns.Add(dc);

            dc = new DataColumn("ma_nt", typeof(string));
            dc.DefaultValue = (mant);
            dt.Columns.Add(dc);

            DataRow dr = dt.NewRow();
            dt.Rows.Add(dr);

            return dt;


        }

        /// <summary>
        /// Splits Parameter into ma_ct, tk_thu and tk_chi rows: segments on '|' and fields on ';',
        /// so "A;B;C|D;E;F" gives two rows. If any segment has fewer than three fields, the whole
        /// result is null. Fields past the third are ignored.
        /// </summary>
        public static DataTable GetdaPra()
        {


            DataTable da = new DataTable();
            da.Columns.Add("ma_ct");
            da.Columns.Add("tk_thu");
            da.Columns.Add("tk_chi");
            var lstParam = Parameter.Split('|');
            for (int i = 0; i < lstParam.Length; i++)
            {
                if (lstParam[i].Split(';').Length < 3)
                    return null;
                var ma_ct = lstParam[i].Split(';')[0].ToString();
                var tk_thu = lstParam[i].Split(';')[1].ToString();
                var tk_chi = lstParam[i].Split(';')[2].ToString();
                DataRow drr = da.NewRow();
                drr["ma_ct"] = ma_ct;
                drr["tk_thu"] = tk_thu;
                drr["tk_chi"] = tk_chi;
                da.Rows.Add(drr);

            }
            da.AcceptChanges();
            return da;
        }

       
        //tính số ctu thu chi
        private static void setSoctThuChi(DataSet ds)
        {
            // For each detail row, copies the trimmed so_ct into so_ct_thu or so_ct_chi and blanks
            // the other. If the row's nh_tk0 maps to "T" in dicTk, a positive debit means receipt
            // and a positive credit with zero debit means payment. For any other mapped value the
            // sides swap. When both amounts are zero, ma_ct is checked against the receipt list
            // and then the payment list.
            var ctThu = dicCT1.Split(';');
           var ctChi = (dicCT2 ?? string.Empty).Split(';');
           for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
           {
               decimal psno = 0;
               // A missing or non-numeric amount counts as zero.
               decimal.TryParse(ds.Tables[0].Rows[i]["ps_no"].ToString(), out  psno);
               decimal psco = 0;
               decimal.TryParse(ds.Tables[0].Rows[i]["ps_co"].ToString(), out  psco);
               var tk0 = ds.Tables[0].Rows[i]["nh_tk0"].ToString().Trim();
               // Rows without nh_tk0 keep whatever the query returned in both columns.
               if (string.IsNullOrEmpty(tk0))
               {
                   continue;
               }
               // The indexer throws KeyNotFoundException for an account missing from the
               // M_SOQUY_TKTG setting, and CallReport's catch logs it.
               var OBal = dicTk[tk0].ToString();
               //thu 
               if (OBal == "T")
               {
                   
                   // For a "T" account, debit 500 with credit 0 fills so_ct_thu. Debit 500 with
                   // credit 200 also lands here, since only the debit is tested.
                   if (psno > 0)
                   {
                       ds.Tables[0].Rows[i]["so_ct_thu"] = ds.Tables[0].Rows[i]["so_ct"].ToString().Trim();
                       ds.Tables[0].Rows[i]["so_ct_chi"] = string.Empty;
                   }
                   else if (psco > 0 && psno == 0)
                   {
                       ds.Tables[0].Rows[i]["so_ct_chi"] = ds.Tables[0].Rows[i]["so_ct"].ToString().Trim();
                       ds.Tables[0].Rows[i]["so_ct_thu"] = string.Empty;
                   }
                   else if (psco == 0 && psno == 0)
                   {
                       // If a code is in neither list, both columns stay unchanged.
                       if (ctThu.Contains(ds.Tables[0].Rows[i]["ma_ct"].ToString().Trim()))
                       {
                           ds.Tables[0].Rows[i]["so_ct_thu"] = ds.Tables[0].Rows[i]["so_ct"].ToString().Trim();
                           ds.Tables[0].Rows[i]["so_ct_chi"] = string.Empty;
                       }
                       else if (ctChi.Contains(ds.Tables[0].Rows[i]["ma_ct"].ToString().Trim()))
                       {
                           ds.Tables[0].Rows[i]["so_ct_chi"] = ds.Tables[0].Rows[i]["so_ct"].ToString().Trim();
                           ds.Tables[0].Rows[i]["so_ct_thu"] = string.Empty;
                       }
                   }
               }
               else
               {
                   // For a non-"T" account, debit 500 with credit 0 fills so_ct_chi.
                   if (psno > 0 && psco == 0)
                   {
                       ds.Tables[0].Rows[i]["so_ct_chi"] = ds.Tables[0].Rows[i]["so_ct"].ToString().Trim();
                       ds.Tables[0].Rows[i]["so_ct_thu"] = string.Empty;
                   }
                   else if (psco > 0)
                   {
                       // Any positive credit fills so_ct_thu whatever the debit is; for example,
                       // debit 500 with credit 200 ends up here.
                       ds.Tables[0].Rows[i]["so_ct_thu"] = ds.Tables[0].Rows[i]["so_ct"].ToString().Trim();
                       ds.Tables[0].Rows[i]["so_ct_chi"] = string.Empty;
                   }
                   else if (psco == 0 && psno == 0)
                   {
                       // For non-"T" accounts the lists act in reverse: a code from the receipt
                       // list fills so_ct_chi.
                       if (ctThu.Contains(ds.Tables[0].Rows[i]["ma_ct"].ToString().Trim()))
                       {
                           ds.Tables[0].Rows[i]["so_ct_chi"] = ds.Tables[0].Rows[i]["so_ct"].ToString().Trim();
                           ds.Tables[0].Rows[i]["so_ct_thu"] = string.Empty;
                       }
                       else if (ctChi.Contains(ds.Tables[0].Rows[i]["ma_ct"].ToString().Trim()))
                       {
                           ds.Tables[0].Rows[i]["so_ct_thu"] = ds.Tables[0].Rows[i]["so_ct"].ToString().Trim();
                           ds.Tables[0].Rows[i]["so_ct_chi"] = string.Empty;
                       }
                   }
               }

           }
           
        }
        #endregion

        #region CallReport
        /// <summary>
        /// Runs the procedure with the account, date range, unit code and language, derives the
        /// voucher numbers, and shows the result. With isFirstLoad true it builds the browse
        /// window, wires F7, Ctrl+R and Ctrl+L, shows the window modally and closes the filter
        /// afterwards. With false it rebuilds the open window's layout and summaries over the new
        /// rows. Exceptions are logged, not thrown.
        /// </summary>
        public static void CallReport(Boolean isFirstLoad, string tk, string ten_tk, object tu_ngay, object den_ngay, int mau_bc, object ma_dvcs)
        {
            String store_proc = CommandInfo["store_proc"].ToString();

            //Show Browse
            String vBrowse = "";
            // The column layout depends on the template and on whether the account matches a
            // prefix listed in Parameter.
            vBrowse = GetTableShow(mau_bc, tk);

            KindStyleReport = mau_bc;
            try
            {
                if (isFirstLoad)
                {
                    // In SQL Server, EXEC on a variable runs the procedure whose name the variable
                    // holds, so @store passes the procedure name as a value.
                    cmd.CommandText = "EXEC @store @tk, @ngay_ct1, @ngay_ct2, @ma_dvcs,@mlan";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@store", System.Data.SqlDbType.VarChar).Value = store_proc;
                    cmd.Parameters.Add("@tk", System.Data.SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@ngay_ct1", System.Data.SqlDbType.SmallDateTime).Value = tu_ngay;
                    cmd.Parameters.Add("@ngay_ct2", System.Data.SqlDbType.SmallDateTime).Value = den_ngay;
                    cmd.Parameters.Add("@ma_dvcs", System.Data.SqlDbType.VarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@mlan", System.Data.SqlDbType.VarChar).Value = StartupBase.M_LAN;
                    
                    dstmp = SysObj.ExcuteReader(cmd);
                    

                    // Runs before the tables are renamed and reaches the detail rows as table 0.
                    setSoctThuChi(dstmp);
                    // Accepts the derived voucher numbers, so the rows are not left marked as
                    // modified.
                    dstmp.AcceptChanges();
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        dstmp.Tables[0].TableName = "tbDetail";
                        // Indexing table 1 expects a second result set; if there is none, the
                        // exception goes to the catch below.
                        dstmp.Tables[1].TableName = "tableDauky";





                        //Show Browse report
                        oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dstmp.Tables["tbDetail"].DefaultView, vBrowse);
                        oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);

                        oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                        oBrowse.frmBrw.Title = Title + (M_LAN.Equals("V") ? ": Tk " : ": Account ") + tk;
                    }

                }
                else
                {
                    cmd.CommandText = "EXEC @store @tk, @ngay_ct1, @ngay_ct2, @ma_dvcs,@mlan";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@store", System.Data.SqlDbType.VarChar).Value = store_proc;
                    cmd.Parameters.Add("@tk", System.Data.SqlDbType.VarChar).Value = tk; ;
                    cmd.Parameters.Add("@ngay_ct1", System.Data.SqlDbType.SmallDateTime).Value = tu_ngay;
                    cmd.Parameters.Add("@ngay_ct2", System.Data.SqlDbType.SmallDateTime).Value = den_ngay;
                    cmd.Parameters.Add("@ma_dvcs", System.Data.SqlDbType.VarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@mlan", System.Data.SqlDbType.VarChar).Value = StartupBase.M_LAN;

                    dstmp = SysObj.ExcuteReader(cmd);

                    setSoctThuChi(dstmp);

                    dstmp.AcceptChanges();
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        dstmp.Tables[0].TableName = "tbDetail";
                        dstmp.Tables[1].TableName = "tableDauky";


                        // The layout is rebuilt from vBrowse because the template or account type,
                        // and with it the column set, can differ from the previous run.
                        oBrowse.DataGrid.FieldLayouts.Clear();
                        Infragistics.Windows.DataPresenter.FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as JalroTra.BasicGridView,
                                                        vBrowse, dstmp.Tables["tbDetail"]);
                        oBrowse.DataGrid.FieldLayouts.Add(fl);
                        SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as JalroTra.BasicGridView, vBrowse);

                        oBrowse.DataGrid.DataSource = dstmp.Tables["tbDetail"].DefaultView;
                        // The old summary definitions are dropped so UpdateSumaryFields can
                        // rebuild them for the new rows.
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                        oBrowse.frmBrw.Title = Title + (M_LAN.Equals("V") ? ": Tk " : ": Account ") + tk;

                        oBrowse.SetActiveRecord();
                    }
                }
                // Highlights rows whose bold column holds "1"; this happens on both the first run
                // and later runs.
                oBrowse.SetRowColorByTag("bold", "1");
                //Show browse report
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "GLSO1B_1";
                    // Blocks until the browse window closes, then closes the filter.
                    oBrowse.ShowDialog();
                    // Set once the browse window returns, so the Closing handler from Ctrl+L stops
                    // cancelling; the filter then closes and Run's ShowDialog ends.
                    browseClosed = true;
                    _Form.Close();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reruns with the filter's current inputs and the last template while keeping the
            // browse window open.
            CallReport(false, _Form.txttk.Text.Trim(), _Form.tblten_tk.Text.Trim(), _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, KindStyleReport, _Form.txtMaDVCS.Text);
        }

        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Makes the next OK refresh the open browse window instead of creating another one.
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            // Focus is set at Background priority so that it runs after the window has become
            // visible.
            _Form.Dispatcher.BeginInvoke(new Action(() =>
            {
                _Form.txttk.IsFocus = true;
            }), System.Windows.Threading.DispatcherPriority.Background);
            // Closing the filter while the browse is open only hides it, so the same instance and
            // its inputs can be reused.
            _Form.Closing += (ss, ee) => { if (browseClosed) return; ee.Cancel = true; _Form.Visibility = Visibility.Hidden; };
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }
        static void Print()
        {
            // Ends the active cell's edit and commits the active record so the print form sees the
            // grid's current values.
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Update();
            FrmPrint _FormPrint = new FrmPrint();
            _FormPrint.LanguageID = "GLSO1B_Print";
            _FormPrint.ShowDialog();
        }
        static string genStrBrowse(string str, int index)
        {
            // Returns the '|' part at index, or the first part when there are too few parts; "a|b"
            // with 1 gives "b", and "a" with 1 gives "a".
            string[] arr = str.Split('|');
            return arr.Count() > index ? arr[index] : arr[0];
        }
        //0 TK KC, 1 TK goc
        private static int checkTK(string tk)
        {
            // Returns 0 when tk starts with any ';' item of Parameter; for example, "1111" against
            // "111" gives 0. An empty item, such as one from an empty Parameter or a trailing ';',
            // matches every account.
            int rs = 1;

            var values = Parameter.Split(';');
            foreach (var item in values)
            {
                if (tk.Length >= item.Length && tk.Substring(0, item.Length).Contains(item))
                {
                    rs = 0;
                    break;
                }
            }


            return rs;
        }
        private static string GetTableShow(int mau_bc, string tk)
        {
            // Chooses Vbrowse for Vietnamese and Ebrowse otherwise, column set 1 for template 0
            // and set 2 for template 1, then the part that checkTK selects. Any other template
            // yields an empty string.
            int TKtype = checkTK(tk);
            string vBrowse = string.Empty;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            vBrowse = genStrBrowse(CommandInfo["Vbrowse1"].ToString(), TKtype);
                            break;
                        case 1:
                            vBrowse = genStrBrowse(CommandInfo["Vbrowse2"].ToString(), TKtype);
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            vBrowse = genStrBrowse(CommandInfo["Ebrowse1"].ToString(), TKtype);
                            break;
                        case 1:
                            vBrowse = genStrBrowse(CommandInfo["Ebrowse2"].ToString(), TKtype);
                            break;
                    }
                    break;

            }
            return vBrowse;

        }
        public static decimal DecimalTryParse(object value)
        {
            // Returns 0 for null or for text that decimal.TryParse cannot read.
            decimal rs = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out rs);
            return rs;
        }
        #endregion
    }
}
