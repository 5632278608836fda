/*
 * Runs an accounting report that compares two date periods. Run loads system options and the
 * menu's command info, then opens the filter form modally. CallGridReport executes the first
 * stored procedure into the shared dsReport and shows a copy of its first table in a browse grid;
 * later calls reuse the same command and grid. Key handlers on that grid drill into one customer's
 * details with the second procedure (F5), preview a printed report (F7), rerun the query with the
 * saved filters (Ctrl+R), or reopen the filter form (Ctrl+L). All of these share state through
 * static fields.
 */
using System;
using Infragistics.Windows.DataPresenter;

using Infragistics.Windows.Controls;
using System.Windows.Input;

using System.Windows;
using JalroTra;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Data;
using LorlaNor;
using LorlaNor.SM;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
namespace ARCD1SS
{
   /// <summary>
   /// Entry point for the module. All state is static, so every handler and repeated grid load
   /// reads and writes the same fields.
   /// </summary>
   class StartUp : StartupBase
    {
        /// <summary>
        /// Main browse window. It is created on the first load and reused by every later reload and
        /// key handler.
        /// </summary>
        public static FormBrowse oBrowse;
        
        /// <summary>
        /// Filter form. The Ctrl+L handler hides it instead of closing it, and CreateTableInfo and
        /// Ctrl+R read its controls.
        /// </summary>
        public static FrmLoc _frmLoc;
        /// <summary>
        /// Becomes true once the main browse dialog returns, which lets the Closing handler added
        /// in oBrowse_CTRL_L allow the filter form to close for real.
        /// </summary>
        private static bool browseClosed;
        /// <summary>
        /// Holds the procedure's first table, renamed "tbDetail", plus the one-row "tableInfo"
        /// table; F7 previews this set, not the grid's copy.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Menu command row. Its "store_proc" field holds two procedure names separated by '|',
        /// summary first and detail second.
        /// </summary>
        public static DataRow commandInfo;
        public static string tableList = "v_COHDTH41";
        /// <summary>
        /// Built and filled once on the first load; reloads only change the parameter values, so
        /// the parameters must already exist.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
       
        /// <summary>
        /// Stays -1 until CallGridReport sets it to 1 or 2 from the report-kind flag.
        /// </summary>
        public static int kindStyleReport = -1;
        public static int NoCo=0;
        public static DateTime M_NGAY_KY1;
        public static string title_ky1 = "";
        public static string title_ky2 = "";
        public static string Tk = "511";
        public static string No_co = "2";
        static FormBrowse oBrowse_detail;
        public static string M_IP_TIEN;
        public static string M_IP_SL;
        public static string M_IP_TIEN_NT;
        public static string M_MA_DVCS;
        public static string M_ma_nt0;
        public static string g_strCondition = string.Empty;
        public static DateTime g_ngay11;
        public static DateTime g_ngay12;
        public static DateTime g_ngay21;
        public static DateTime g_ngay22;
        /// <summary>
        /// Reads options before the filter form opens, because later steps use these statics.
        /// </summary>
        public override void  Run()
        {
            StartupBase.Namespace = "ARCD1SS";
            try
            {
                
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                
                M_MA_DVCS = SysObj.DmdvcsInfo.Rows[0][0].ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                commandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                // Split always returns at least one element, so Tk is always replaced. A parameter
                // of "A;B" gives Tk "A" and No_co "B", and a value with no ';' leaves No_co
                // unchanged.
                string[] _param = commandInfo["parameter"].ToString().Split(';');
                if (_param.Length > 0)
                    Tk = _param[0];
                if (_param.Length > 1)
                    No_co = _param[1];

                if (commandInfo != null)
                {
                   
                    
                    _frmLoc = new FrmLoc();
                    browseClosed = false;
                    
                    _frmLoc.Title = SysFunc.Cat_Dau(
                       StartupBase.M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString()
                        );

                  
                    // Blocks until the filter form closes for real, which happens once
                    // browseClosed is true.
                    _frmLoc.ShowDialog();
                   
                }
            }
            catch (Exception ex2)
            {
                ErrorLog.CatchMessage(ex2);
            }

        }






        /// <summary>
        /// Stores the dates and condition for F5 and Ctrl+R, builds the period titles and column
        /// list, then either creates the browse or refreshes it. The first call must pass
        /// isFirstLoad true, because the else branch looks up parameters by name on the shared
        /// command.
        /// </summary>
        public static void CallGridReport(bool isFirstLoad, object ngay11, object ngay12, object ngay21, object ngay22, string strCondition, bool kindReport)
        {
            DateTime d;
            g_ngay11 = (DateTime)ngay11;
            g_ngay12 = (DateTime)ngay12;
            g_ngay21 = (DateTime)ngay21;
            g_ngay22 = (DateTime)ngay22;
            g_strCondition = strCondition;
            // A default (unset) date contributes an empty string. If only the end date is set, the
            // title is " -> " followed by that date in dd/MM/yyyy.
            title_ky1 = (ngay11.Equals(d=default(DateTime))? "": String.Format("{0:dd/MM/yyyy}", ngay11)) + " -> " + (ngay12.Equals(d = default(DateTime)) ? "" : String.Format("{0:dd/MM/yyyy}", ngay12)); 
            title_ky2 = (ngay21.Equals(d = default(DateTime)) ? "" : String.Format("{0:dd/MM/yyyy}", ngay21)) + " -> " + (ngay22.Equals(d = default(DateTime)) ? "" : String.Format("{0:dd/MM/yyyy}", ngay22));
            // true maps to 1 and false to 2, which selects the Vbrowse1/Ebrowse1 or
            // Vbrowse2/Ebrowse2 column lists in fieldShow.
            kindStyleReport = kindReport ? 1:2;

            // The column list contains the ps_replace1 and ps_replace2 placeholders, which are
            // replaced here by the two period titles.
            string visibleFields = fieldShow(kindStyleReport,NoCo).Replace("ps_replace1", title_ky1).Replace("ps_replace2", title_ky2); ;
           
            if (isFirstLoad)
            {
                cmd.CommandText =
                     "Exec " + commandInfo["store_proc"].ToString().Split('|')[0] +
                     " @ngay11, @ngay12, @ngay21, @ngay22, @condition";

                // Dates go to the procedure as yyyyMMdd strings, and an unset date goes as an
                // empty string.
                cmd.Parameters.Add("@ngay11", SqlDbType.VarChar).Value = ngay11.Equals(d=default(DateTime))? "":String.Format("{0:yyyyMMdd}", (DateTime)ngay11);
                cmd.Parameters.Add("@ngay12", SqlDbType.VarChar).Value = ngay12.Equals(d = default(DateTime)) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)ngay12);
                cmd.Parameters.Add("@ngay21", SqlDbType.VarChar).Value = ngay21.Equals(d = default(DateTime)) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)ngay21);
                cmd.Parameters.Add("@ngay22", SqlDbType.VarChar).Value = ngay22.Equals(d = default(DateTime)) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)ngay22);
                cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = strCondition;
                dsReport = StartupBase.SysObj.ExcuteReader(cmd);

                // The grid is bound to a separate copy, so the named tables of dsReport used for
                // printing are kept apart from the grid's table.
                var dt = dsReport.Tables[0].Copy();
                dsReport.Tables[0].TableName = "tbDetail";
                dt.TableName = "tbDetail";

                // CreateTableInfo reads title_ky1 and title_ky2, so it must run after they are
                // assigned above.
                dsReport.Tables.Add(CreateTableInfo(ngay11, ngay12, ngay21, ngay22).Copy());
                

                oBrowse = new FormBrowse(StartupBase.SysObj, dt.DefaultView, visibleFields);
               
                // Handlers are attached only here, on the first load, so reloads do not add them
                // twice.
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(
                       StartupBase.M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString()
                        );
            }
            else
            {
                cmd.Parameters["@ngay11"].Value = ngay11.Equals(d = default(DateTime)) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)ngay11);
                cmd.Parameters["@ngay12"].Value = ngay12.Equals(d = default(DateTime)) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)ngay12);
                cmd.Parameters["@ngay21"].Value = ngay21.Equals(d = default(DateTime)) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)ngay21);
                cmd.Parameters["@ngay22"].Value = ngay22.Equals(d = default(DateTime)) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)ngay22);
                cmd.Parameters["@condition"].Value = strCondition;
                // The old tables are cleared before dsReport is replaced with the new result.
                dsReport.Tables.Clear();
                dsReport = StartupBase.SysObj.ExcuteReader(cmd);

                var dt = dsReport.Tables[0].Copy();
                dsReport.Tables[0].TableName = "tbDetail";
                dt.TableName = "tbDetail";
                dsReport.Tables.Add(CreateTableInfo(ngay11, ngay12, ngay21, ngay22).Copy());
                
               
                // Sorting, layouts and summaries are reset before the grid gets the new view, so
                // the rebuilt layout matches the new column list, which may differ if the report
                // kind changed.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Clear();
                oBrowse.DataGrid.FieldLayouts.Clear();

                FieldLayout fieldlayout = SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, visibleFields, dt);
              
                oBrowse.DataGrid.FieldLayouts.Add(fieldlayout);
                SysFunc.CreateSumFieldList(StartupBase.SysObj, oBrowse.DataGrid as BasicGridView, visibleFields);
                oBrowse.DataGrid.DataSource = dt.DefaultView;


                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
                
            }


            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "ARCD1SS_1";
                // Modal: the lines below run only after the user closes the browse.
                oBrowse.ShowDialog();
                browseClosed = true;

                // browseClosed is already true, so any Closing handler added by Ctrl+L lets this
                // close go through.
                _frmLoc.Close();
            }
           
        }
        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Shows the hidden filter form again for a reload. Its isFirstLoad flag is false so the
        /// form does not create a second browse.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {

            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
          
            // Background priority delays the focus change until the dispatcher has handled the
            // form becoming visible.
            _frmLoc.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmLoc.txtTaiKhoan.IsFocus = true;
            }), System.Windows.Threading.DispatcherPriority.Background);


            
            // While the browse is open, closing the filter form only hides it, so the form and its
            // values stay available to CreateTableInfo and Ctrl+R.
            _frmLoc.Closing += (ss, ee) =>
                                {
                                    if (browseClosed) return;
                                    ee.Cancel = true;
                                    _frmLoc.Visibility = Visibility.Hidden;
                                };
        }
        static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F5 pressed with no modifier keys opens the same drill-down as the grid's F5 event.
            if (Keyboard.IsKeyDown(System.Windows.Input.Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
                oBrowse_F5(null, null);
        }
        /// <summary>
        /// Opens the details for the customer in the active grid row, using the filters saved by
        /// the last CallGridReport.
        /// </summary>
        static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // Summary or group rows are skipped; only data records carry ma_kh.
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                    return;
                
                string ma_kh = string.Empty;
                string ten_kh = string.Empty;
                var row = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
                if (row == null) return;
                
                if (row != null)
                {

                    ma_kh = (row.Cells["ma_kh"].Value).ToString().Trim();
                    // The Vietnamese name column is used when the language is "V"; otherwise the
                    // second name column is used.
                    ten_kh = StartupBase.M_LAN.Equals("V")
                            ? (row.Cells["ten_kh"].Value).ToString().Trim()
                            : (row.Cells["ten_kh2"].Value).ToString().Trim();
                }

                DateTime d = default(DateTime);
                DataSet ds = new DataSet();
                SqlCommand cmdl = new SqlCommand();

                // Uses the second '|' segment of store_proc; a value without '|' throws, and the
                // catch below logs the error.
                cmdl.CommandText =
                     "Exec " + commandInfo["store_proc"].ToString().Split('|')[1] +
                     " @ngay11, @ngay12, @ngay21, @ngay22, @ma_kh, @condition, @No_co";

                cmdl.Parameters.Add("@ngay11", SqlDbType.VarChar).Value = g_ngay11.Equals(d) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)g_ngay11);
                cmdl.Parameters.Add("@ngay12", SqlDbType.VarChar).Value = g_ngay12.Equals(d) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)g_ngay12);
                cmdl.Parameters.Add("@ngay21", SqlDbType.VarChar).Value = g_ngay21.Equals(d) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)g_ngay21);
                cmdl.Parameters.Add("@ngay22", SqlDbType.VarChar).Value = g_ngay22.Equals(d) ? "" : String.Format("{0:yyyyMMdd}", (DateTime)g_ngay22);
                cmdl.Parameters.Add("@ma_kh", SqlDbType.VarChar, 4000).Value = ma_kh;
                cmdl.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = g_strCondition;
                // NoCo is bound to a one-character parameter, so only its first character reaches
                // the procedure.
                cmdl.Parameters.Add("@No_co", SqlDbType.Char, 1).Value = NoCo;

                ds = StartupBase.SysObj.ExcuteReader(cmdl);

                // isDetail 0 selects column list index 2 when NoCo is 1, and index 3 otherwise.
                oBrowse_detail = new FormBrowse(StartupBase.SysObj, ds.Tables[0].DefaultView, fieldShow(kindStyleReport, 0));
                oBrowse_detail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                string lan = "Chi tiet ps cua khach hang: ";
                if (StartupBase.M_LAN.Equals("E"))
                    lan = "Details arising\u00A0of customer: ";
                oBrowse_detail.frmBrw.Title = lan+ma_kh+ " - " + SysFunc.Cat_Dau(ten_kh);
                oBrowse_detail.frmBrw.LanguageID = "ARCD1SS_2";

                oBrowse_detail.ShowDialog();



            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            
        }

       
        #region decimal
        /// <summary>
        /// Returns 0 for null or for text that decimal.TryParse rejects, for example "abc" gives 0.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal decimalValue = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out decimalValue);

            return decimalValue;
        }
       
        #endregion
    
        #region okay
        /// <summary>
        /// Builds a report from rep_file, using the current report kind and NoCo, and previews
        /// dsReport.
        /// </summary>
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager reportManager =
                new SmReport.ReportManager(StartupBase.SysObj, commandInfo["rep_file"].ToString(), kindStyleReport, NoCo.ToString());
            // dsReport and the grid are handed to DSCopyWithFilter before preview, and ResetFilter
            // is applied to the same tbDetail table after preview returns.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");

            reportManager.Preview(dsReport);

            LorlaNor.SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }
        /// <summary>
        /// Reruns the query with the saved dates and condition, taking the report kind from the
        /// filter form's combo box.
        /// </summary>
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {

            bool reportKind = true;
            // The combo value must read as "True" or "False", otherwise bool.Parse throws.
            if (!(bool.Parse(((object)_frmLoc.cbMau_bc.Value).ToString())))
            {
                reportKind = false;

            }
            // isFirstLoad false reuses the existing command and browse instead of creating new
            // ones.
            CallGridReport(false,g_ngay11 ,g_ngay12 ,g_ngay21 ,g_ngay22,g_strCondition, reportKind);
          

        }

        /// <summary>
        /// Picks a column-definition string from commandInfo. The language option selects the V or
        /// E family, kindReport selects list 1 or 2, and the '|' segment is chosen by isDetail.
        /// </summary>
        public static string fieldShow(int kindReport, int isDetail)
        {
            string fieldShow = string.Empty;
            string[] arrFShow = new string[2];
            // Reads the language option directly rather than StartupBase.M_LAN, and upper-cases
            // it, so "v" also selects the Vietnamese lists.
            string M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (M_LAN)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 1:
                            arrFShow = commandInfo["Vbrowse1"].ToString().Split('|');
                           
                            
                            // isDetail 0 needs at least four segments. A value of "a|b|c|d" gives
                            // "c" when NoCo is 1 and "d" otherwise.
                            if (isDetail == 0)
                            {
                                if (NoCo == 1)
                                    fieldShow = arrFShow[2];
                                else
                                    fieldShow = arrFShow[3];
                            }
                            // isDetail 1 gives segment 0 and isDetail 2 gives segment 1. Any other
                            // isDetail, or a kindReport other than 1 or 2, returns an empty
                            // string.
                            if (isDetail == 1)
                            {

                                fieldShow = arrFShow[0];
                            }
                            if (isDetail == 2)
                            {
                                fieldShow = arrFShow[1];
                            }
                            break;
                        case 2:
                            arrFShow = commandInfo["Vbrowse2"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                if (NoCo == 1)
                                    fieldShow = arrFShow[2];
                                else
                                    fieldShow = arrFShow[3];
                            }
                            if (isDetail == 1)
                            {
                                fieldShow = arrFShow[0];
                            }
                            if (isDetail == 2)
                            {
                                fieldShow = arrFShow[1];
                            }
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 1:
                            arrFShow = commandInfo["Ebrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                if (NoCo == 1)
                                    fieldShow = arrFShow[2];
                                else
                                    fieldShow = arrFShow[3];
                            }
                            if (isDetail == 1)
                            {
                                fieldShow = arrFShow[0];
                            }
                            if (isDetail == 2)
                            {
                                fieldShow = arrFShow[1];
                            }
                            break;
                        case 2:
                            arrFShow = commandInfo["Ebrowse2"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                if (NoCo == 1)
                                    fieldShow = arrFShow[2];
                                else
                                    fieldShow = arrFShow[3];
                            }
                            if (isDetail == 1)
                            {
                                fieldShow = arrFShow[0];
                            }
                            if (isDetail == 2)
                            {
                                fieldShow = arrFShow[1];
                            }
                            break;
                    }
                    break;
            }

            return fieldShow;
        }
        /// <summary>
        /// Builds the single-row "tableInfo" table that supplies report header text. It holds the
        /// two period titles and the account title in Vietnamese-labelled and English-labelled
        /// forms.
        /// </summary>
        public static DataTable CreateTableInfo(object ngay11, object ngay12, object ngay21, object ngay22)
        {
            var data = new DataTable();
            data.TableName = "tableInfo";
            DateTime d = default(DateTime);

            // Account code and name come from the filter form's account box. RowResult must hold
            // the selected account row with ten_tk and ten_tk2.
            string title_TK = "TÀI KHOẢN: " + _frmLoc.txtTaiKhoan.Text.Trim().ToUpper() + " - " + _frmLoc.txtTaiKhoan.RowResult["ten_tk"].ToString().Trim().ToUpper();
            string title_TK2 = "ACCOUNT: " + _frmLoc.txtTaiKhoan.Text.Trim().ToUpper() + " - " + _frmLoc.txtTaiKhoan.RowResult["ten_tk2"].ToString().Trim().ToUpper();
          

            
            DataColumn dCol = new DataColumn("title_ky1", typeof(System.String));
            
            dCol.DefaultValue = title_ky1;
           
            
            data.Columns.Add(dCol);

            dCol = new DataColumn("title_ky2", typeof(System.String));

            dCol.DefaultValue = title_ky2;


            data.Columns.Add(dCol);

            dCol = new DataColumn("title_TK", typeof(System.String));

            dCol.DefaultValue = title_TK;


            data.Columns.Add(dCol);

            dCol = new DataColumn("title_TK2", typeof(System.String));

            dCol.DefaultValue = title_TK2;


            data.Columns.Add(dCol);

            // The row is created after all columns exist, so each column's DefaultValue fills it.
            DataRow dr2 = data.NewRow();

            data.Rows.Add(dr2);

            return data;

        }




        #endregion



    }
}
