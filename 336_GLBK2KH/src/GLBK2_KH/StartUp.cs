/*
 * Runs an account report. Run loads system options and the command definition, then shows
 * FrmFilter modally. When the filter is confirmed, CallReport executes the command's stored
 * procedure, stores a one-row info table in dsGlbk2 and shows the results in a FormBrowse grid.
 * Keys pressed in the browse drive the rest: F7 prints, CTRL_R reruns the query with the filter's
 * current values, and CTRL_L reopens the filter so its next OK refreshes the same grid. Static
 * fields carry the filter form, the browse window, the last result set and the report layout
 * between these handlers.
 */
namespace GLBK2_KH
{
    using System;
    using System.Collections.Generic;
    using Infragistics.Windows.DataPresenter;
    using System.Data.OleDb;
    using System.Data.SqlClient;
    using System.Data;
    using SmErrorLib;
    using LorlaNor;
    using LorlaNor.SM.FormBrowse;
    using System.Windows;
    using SmReport;
    using JalroTra;
    using System.Windows.Threading;
    using System.ComponentModel;

    public class StartUp : StartupBase
    {
        /// <summary>
        /// Holds the data handed to ReportManager: "tableInfo" from CreateTableInfo and
        /// "tableDetail" from Print. Each table is removed before it is added again, so its name is
        /// never duplicated.
        /// </summary>
        public static DataSet dsGlbk2 = new DataSet();
        /// <summary>
        /// Holds the last mau_bc. CTRL_R refreshes and Print both reuse it.
        /// </summary>
        static int KindStyleReport = -1;
        public static string Title = "";
        public static string TableList = "v_GLBK2";

        public static DataRow CommandInfo;
        private static SqlCommand cmd = new SqlCommand();

        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        public static string sTitle = "";
        /// <summary>
        /// FrmFilter sets this on OK and turns "*" into "ALL"; the value is copied into tableInfo
        /// and passed to ReportManager.
        /// </summary>
        public static string No_co = "*";
        static FrmFilter _Form = null;
        /// <summary>
        /// Stays false while the browse dialog is open. In that state the filter's Closing handler
        /// cancels a close and hides the form instead.
        /// </summary>
        static bool browseClosed;
        static FormBrowse oBrowse;
        /// <summary>
        /// Holds the latest stored procedure result. Its first table is the browse data source and
        /// the source that Print copies.
        /// </summary>
        static DataSet dstmp;


        public override void Run()
        {
            Namespace = "GLBK2_KH";
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();


            // Without a command row nothing is shown and Run returns.
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);

            if (CommandInfo != null)
            {
                // The title comes from title2 whenever the language is not "V".
                sTitle = SysFunc.Cat_Dau(CommandInfo["title"].ToString()); if (M_LAN != "V") sTitle = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());
                _Form = new FrmFilter();
                browseClosed = false;

                LorlaNor.SysFunc.LoadIcon(_Form);
                _Form.Title = sTitle;

                // The call is modal and returns only after the filter closes. On the first run
                // that happens after the browse window has been closed.
                _Form.ShowDialog();
            }
        }

        #region Table Info
        /// <summary>
        /// Each value is stored as its column's DefaultValue, so the single NewRow added below is
        /// filled with them. No_co comes from the static field rather than a parameter.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay, string tk, string ten_tk, String ten_tk2)
        {
            DataTable dt = new DataTable();
            dt.TableName = "tableInfo";

            DataColumn dataColumn;
            dataColumn = new DataColumn("tk", typeof(System.String));
            dataColumn.DefaultValue = tk; dt.Columns.Add(dataColumn);

            dataColumn = new DataColumn("ten_tk", typeof(System.String));
            dataColumn.DefaultValue = ten_tk; dt.Columns.Add(dataColumn);

            dataColumn = new DataColumn("ten_tk2", typeof(System.String));
            dataColumn.DefaultValue = ten_tk2; dt.Columns.Add(dataColumn);

            dataColumn = new DataColumn("ngay_ct1", typeof(System.DateTime));
            dataColumn.DefaultValue = tu_ngay; dt.Columns.Add(dataColumn);

            dataColumn = new DataColumn("ngay_ct2", typeof(System.DateTime));
            dataColumn.DefaultValue = den_ngay; dt.Columns.Add(dataColumn);

            dataColumn = new DataColumn("no_co", typeof(System.String));
            dataColumn.DefaultValue = No_co; dt.Columns.Add(dataColumn);

			DataRow dr = dt.NewRow();
			dt.Rows.Add(dr);

            return dt;
        }
		#endregion
		/// <summary>
		/// Works in two modes. On the first load it executes the stored procedure, builds a new
		/// FormBrowse, shows it modally and then closes the filter form. On a refresh (isFirstLoad
		/// false) it needs an earlier first load; it reruns the query and rebuilds the existing
		/// grid's layout, summaries and data source in place. Any exception goes to
		/// ErrorLog.CatchMessage and the method returns.
		/// </summary>
		public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay, string tk, string ten_tk, String ten_tk2, string condition, string loai_bc, int mau_bc)
        {

            #region Khai bao
            string spn = CommandInfo["store_proc"].ToString();
            // This reads the filter's ghi_no_co text as well as mau_bc and loai_bc.
            string TableShow = GetTableShow(mau_bc, loai_bc);
            // Dates are passed as eight-character yyyyMMdd strings; an empty value becomes "".
            string dateFrom = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            string dateTo = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);

            KindStyleReport = mau_bc;

           

            #endregion
            try
            {
                if (isFirstLoad)
                {

                    // The procedure name is itself a parameter, taken from
                    // CommandInfo["store_proc"]. The arguments follow in the order ngay_ct1,
                    // ngay_ct2, tk, condition, loai_bc.
                    cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @tk, @condition, @loai_bc";

                    // cmd is a shared static, so the previous run's parameters are cleared first.
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@store", System.Data.SqlDbType.VarChar).Value = spn;
                    cmd.Parameters.Add("@ngay_ct1", System.Data.SqlDbType.Char).Value = dateFrom;
                    cmd.Parameters.Add("@ngay_ct2", System.Data.SqlDbType.Char).Value = dateTo;
                    cmd.Parameters.Add("@tk", System.Data.SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@condition", System.Data.SqlDbType.NVarChar).Value = condition;
                    cmd.Parameters.Add("@loai_bc", System.Data.SqlDbType.Char).Value = loai_bc;

                    dstmp = SysObj.ExcuteReader(cmd);

                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        if (dsGlbk2.Tables["tableInfo"] != null)
                            dsGlbk2.Tables.Remove("tableInfo");
                        dsGlbk2.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ten_tk2).Copy());
                       


                        if (M_LAN != "V")
                        {
                            foreach (DataRow dr in dstmp.Tables[0].Rows)
                            {
                                // For languages other than "V", rows with no stt_rec get a
                                // dien_giai built from ma and ten2. For example, ma "111" and ten2
                                // "Cash" give "111 - Cash".
                                if (dr["stt_rec"] == DBNull.Value) dr["dien_giai"] = dr["ma"].ToString().Trim() + " - " + dr["ten2"].ToString().Trim();
                            }
                        }

                        // Tao Form Browse
                        oBrowse = new FormBrowse(SysObj, dstmp.Tables[0].DefaultView, TableShow);


                        // F7 prints, CTRL_R refreshes with the filter's current values, and CTRL_L
                        // reopens the filter.
                        oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                        // Khong cho sua so lieu
                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = LabelClickAction.Nothing;



                        oBrowse.frmBrw.Title = sTitle + (M_LAN.Equals("V") ? ": Tk " : ": Account ") + tk;

                        oBrowse.SetRowColorByTag("tag", "0");
                    }
                }
                else
                {
                    // A refresh depends on a result from an earlier first load; without one the
                    // method does nothing.
                    if (dsGlbk2 == null || dstmp == null) return;
                    // CommandText is not reset here, so it keeps the EXEC text set on the first
                    // load.
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@store", System.Data.SqlDbType.VarChar).Value = spn;
                    cmd.Parameters.Add("@ngay_ct1", System.Data.SqlDbType.Char).Value = dateFrom;
                    cmd.Parameters.Add("@ngay_ct2", System.Data.SqlDbType.Char).Value = dateTo;
                    cmd.Parameters.Add("@tk", System.Data.SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@condition", System.Data.SqlDbType.NVarChar).Value = condition;
                    cmd.Parameters.Add("@loai_bc", System.Data.SqlDbType.Char).Value = loai_bc;

                    // The old first table is removed from the previous result before the new query
                    // replaces dstmp.
                    dstmp.Tables.Remove(dstmp.Tables[0]);
                    dstmp = SysObj.ExcuteReader(cmd);

                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        if (M_LAN != "V")
                        {
                            foreach (DataRow dr in dstmp.Tables[0].Rows)
                            {
                                if (dr["stt_rec"] == DBNull.Value) dr["dien_giai"] = dr["ma"].ToString().Trim() + " - " + dr["ten2"].ToString().Trim();
                            }
                        }
                        if (dsGlbk2.Tables["tableInfo"] != null)
                            dsGlbk2.Tables.Remove("tableInfo");
                        dsGlbk2.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ten_tk2).Copy());

                        #region Update FormBrowse
                        // Xoa Tat Ca Columns trong FormBrowse
                        oBrowse.DataGrid.FieldLayouts.Clear();
                        // Tao layout cho FormBrowse
                        FieldLayout fieldLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, TableShow, dstmp.Tables[0]);
                        // The old layouts are cleared and a new one is built from TableShow,
                        // because a changed mau_bc, loai_bc or ghi_no_co selects a different
                        // column definition.
                        oBrowse.DataGrid.FieldLayouts.Add(fieldLayout);
                        // Tao Summary
                        SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, TableShow);
                        // Tao Datasource cho FormBrowse
                        oBrowse.DataGrid.DataSource = dstmp.Tables[0].DefaultView;


                        oBrowse.frmBrw.Title = sTitle + (M_LAN.Equals("V") ? ": Tk " : ": Account ") + tk;

                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

                        oBrowse.UpdateSumaryFields();

                        oBrowse.SetActiveRecord();

                        #endregion
                    }
                }
                if (isFirstLoad)
                {
                    ((Form)oBrowse.frmBrw).LanguageID = "Glbk2_KHBrowse";
                    // Blocks until the user closes the browse. browseClosed is set afterwards so
                    // the filter's Closing handler lets the following Close go through.
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    // Tat Form Filter 
                    _Form.Close();

                }
                else
                {
                    // In refresh mode the browse stays open and only its title is updated with the
                    // new tk.
                    oBrowse.frmBrw.Title = sTitle + (M_LAN.Equals("V") ? ": Tk " : ": Account ") + tk;
                }

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Shows the hidden filter again and marks it so its next OK refreshes this browse instead
        /// of opening another. Focus moves to the account box at Background priority, after the
        /// form has been laid out. While the browse is open, the Closing handler cancels the close
        /// and hides the form.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            LorlaNor.SysFunc.GetControl(_Form);
            _Form.Dispatcher.BeginInvoke(new Action(() =>
            {
                _Form.txttk.IsFocus = true;
            }), DispatcherPriority.Background);
         
            _Form.Closing += new CancelEventHandler((_ss, _ee) =>
            {
                if (browseClosed) return;
                _ee.Cancel = true;
                LorlaNor.SysFunc.SetControl(_Form);
                _Form.Visibility = Visibility.Hidden;
       
            });
        }

        /// <summary>
        /// Refreshes without reopening the filter. The values come straight from the filter's
        /// controls, and the layout reuses KindStyleReport instead of the combo box.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
           
            String ten_tk2 = "";
            if (_Form.txttk.RowResult!=null)  ten_tk2 = _Form.txttk.RowResult["ten_tk2"].ToString();
            CallReport(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.txttk.Text, _Form.tblten_tk.Text,ten_tk2, _Form.GetStringCondition(),_Form.loai_bc, KindStyleReport);
       

        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        /// <summary>
        /// dstmp is passed by ref together with the browse grid to SysFunc.DSCopyWithFilter before
        /// its first table is copied as "tableDetail". The previous tableDetail is removed first,
        /// and ResetFilter runs on it after the preview.
        /// </summary>
        static void Print()
        {
            ReportManager _report = null;
            _report = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport,No_co);

			// Layout Grid View
			SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dstmp, 0);
          if (dsGlbk2.Tables["tableDetail"] != null) dsGlbk2.Tables.Remove(dsGlbk2.Tables["tableDetail"]);
            DataTable tb = dstmp.Tables[0].Copy();
            tb.TableName = "tableDetail";
            // ToTable on the filtered view produces a table that holds only the rows whose tag is
            // '1'.
            tb.DefaultView.RowFilter = "tag = '1'";
            dsGlbk2.Tables.Add(tb.DefaultView.ToTable().Copy());
			

            _report.Preview(dsGlbk2);
			LorlaNor.SysFunc.ResetFilter(ref dsGlbk2, "tableDetail");
            }

        /// <summary>
        /// Picks the column definition from CommandInfo: Vbrowse1 or Vbrowse2 for language "V",
        /// Ebrowse1 or Ebrowse2 otherwise, chosen by mau_bc 0 or 1. The text is split on '|'.
        /// loai_bc "3" takes the second part and any other value takes the first.
        /// </summary>
        static string GetTableShow(int mau_bc, string loai_bc)
        {
            string t = string.Empty;
           
            string lan=M_LAN;
            string[] ar = null;
          
                switch (lan)
                {
                    case "V":
                        switch (mau_bc)
                        {
                            case 0:
                                ar = CommandInfo["Vbrowse1"].ToString().Split('|');
                                break;
                            case 1:
                                ar = CommandInfo["Vbrowse2"].ToString().Split('|');
                                break;

                        }
                        break;
                    default:
                        switch (mau_bc)
                        {
                            case 0:
                                ar = CommandInfo["Ebrowse1"].ToString().Split('|');
                                break;
                            case 1:
                                ar = CommandInfo["Ebrowse2"].ToString().Split('|');
                                break;
                        }
                        break;

                }
            
           

         
                       
            if (loai_bc == "3") t = ar[1]; else t = ar[0];
           

             // With ghi_no_co "1", the ps_co and ps_co_nt entries get "iv:" after their name, so
             // "ps_co:" becomes "ps_co:iv:". "2" does the same to ps_no and ps_no_nt. This reads
             // _Form directly, so the filter form must exist.
             if (_Form.txtghi_no_co.Text.Trim().Equals("1"))
             {
                 t = t.Replace("ps_co:", "ps_co:iv:");
                 t = t.Replace("ps_co_nt:", "ps_co_nt:iv:");
             }
             if (_Form.txtghi_no_co.Text.Trim().Equals("2"))
             {
                 t = t.Replace("ps_no:", "ps_no:iv:");
                 t = t.Replace("ps_no_nt:", "ps_no_nt:iv:");
             }
                       

               

            return t;
        }


        #region BEGIN_DEFINE

        #region Common Function
        /// <summary>
        /// Returns 0 when value is null or cannot be parsed; otherwise it returns the parsed
        /// number.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            Decimal p = new Decimal(0);
            if (value != null)
                Decimal.TryParse(value.ToString(), out p);
            return p;
        }
        #endregion
        #endregion
    }
}
