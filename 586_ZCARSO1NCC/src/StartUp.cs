/*
 * Runs a report: it reads the command's settings and system options, shows the FrmLoc filter form,
 * and runs a stored procedure with the filter values. The procedure returns four result sets. The
 * first is shown in a FormBrowse grid, and one row from each of the other three becomes a summary
 * line under it. All four are also kept in DataSourceReport for printing. CallGridVouchers builds
 * the command and window on the first load and reuses both on later loads. The browse window's
 * keys work with the filter form: Ctrl+L brings the filter back, Ctrl+R reruns the query, and F7
 * previews the printed report.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using LorlaNor;
using SmReport;
using LorlaNor.SM.FormBrowse;

/// <summary>
/// ZCARSO1NCC: Sổ chi tiết công nợ theo dự án, theo khách hàng
/// </summary>
/// <remarks>
/// Last Update: 25-07-2020
/// </remarks>
/// 
namespace ZCARSO1NCC
{
    class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Shared between Run, the key handlers and CallGridVouchers; the filter values for a rerun
        /// are read straight from its controls.
        /// </summary>
        static FrmLoc _frmSearch;
        /// <summary>
        /// Stays false while the browse window is open, so the filter form's Closing handler only
        /// hides it. CallGridVouchers sets it to true once the browse dialog returns, so the final
        /// Close goes through.
        /// </summary>
        private static bool browseClosed;
        static FormBrowse oBrowse;
        /// <summary>
        /// Holds the tables tbDuDau, tbDuCuoi, tbPhatSinh and tbDetail, which F7 passes to the
        /// report preview. Each load removes and replaces them by name.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
       
        static DataRow CommandInfo;
        public static string procedure_name = "";
        /// <summary>
        /// Stays -1 until CallGridVouchers runs. It is stored there so F7 can pass the current
        /// report kind to ReportManager.
        /// </summary>
        static int KindStyleReport = -1;
        public static int typeDetail = 0;
        // ReSharper disable once InconsistentNaming
        public static DateTime M_ngay_ct0;
        // ReSharper disable once InconsistentNaming
        public static string M_ma_nt0;
        // ReSharper disable once InconsistentNaming
        static string M_IP_TIEN;
        // ReSharper disable once InconsistentNaming
        static string M_IP_TIEN_NT;

        /// <summary>
        /// Built once on the first load and kept, so each later load only resets its parameter
        /// values.
        /// </summary>
        static SqlCommand cmd;
        static SqlCommand cmdDuDC;

        public override void Run()
        {
            Namespace = "ZCARSO1NCC";
            try
            {
                // CommandInfo is the settings row for this menu entry. Its store_proc, bar/bar2,
                // browse and rep_file columns drive the rest of the class.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                // lay su lieu ve tu cac bien toan cuc
                procedure_name = CommandInfo["store_proc"].ToString();
                // An empty store_proc column falls back to a fixed procedure name. The name is
                // joined into the command text, so it must be a valid procedure identifier.
                if (procedure_name.Equals("")) procedure_name = "[Proc_ZCARSO1NCC]";

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // Cast straight to DateTime, so a system variable of another type throws here and
                // lands in the catch below.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_LAN = SysObj.GetOption("M_LAN").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();

                if (CommandInfo != null)
                {
                    _frmSearch = new FrmLoc();
                    browseClosed = false;

                    // The title comes from the bar column when the language option is "V", and
                    // from bar2 otherwise. It goes through Cat_Dau before display.
                    _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    // Modal: Run blocks here until the filter form closes, and the browse window
                    // opens and closes inside that time.
                    _frmSearch.ShowDialog();

                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            // The process ends here whether the form closed normally or an exception was logged.
            Environment.Exit(0);
        }

        /// <summary>
        /// Tham so lay tu form Filter
        /// </summary>
        /// <param name="ma_vv"></param>
        /// <param name="StartDate"></param>
        /// <param name="EndDate"></param>
        /// 
        public static void CallGridVouchers(bool isFirstLoad, string tk_cn, string ma_kh, string ma_vv, string ten_kh,
                                           string ten_vv, object StartDate, object EndDate, int detail, int KindReport, string ma_dvcs, string condition)
        {

            // All errors, including a result table with no rows, are logged by CatchMessage and
            // not rethrown. In that case the window stays as it was.
            try
            {
                // lay ve bang du lieu
                DataSet ds = new DataSet();
                typeDetail = detail;
                DataTable dt;
                DataTable dt_SoDuDauKy = new DataTable();
                DataTable dt_SoDuCuoiKy = new DataTable();
                DataTable dt_SoPhatSinh = new DataTable();
                
                KindStyleReport = KindReport;
                
                // The first load creates the command, the tables and the browse form. Later loads
                // reuse cmd and oBrowse and only rebuild the grid layout and data.
                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    // The procedure name is joined into the text, and the eight arguments are
                    // passed by position as named parameters, so their order must match the
                    // procedure's signature.
                    cmd.CommandText = "Exec [dbo]." + procedure_name + " @Tk_cn, @Ma_kh, @ma_vv, @StartDate, @EndDate, @Detail, @Ma_dvcs, @Condition";
                    cmd.Parameters.Add("@Tk_cn", SqlDbType.VarChar, 16).Value = tk_cn.Trim();
                    cmd.Parameters.Add("@Ma_kh", SqlDbType.VarChar, 16).Value = ma_kh.Trim();
                    cmd.Parameters.Add("@Ma_vv", SqlDbType.VarChar, 16).Value = ma_vv.Trim();
                    // A date whose ToString is empty is sent as an empty string. Otherwise it is
                    // cast to DateTime and sent as an eight-digit yyyyMMdd string, so a value of
                    // any other type throws InvalidCastException.
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(StartDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", ((DateTime)StartDate)));
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(EndDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", ((DateTime)EndDate)));
                    cmd.Parameters.Add("@Detail", SqlDbType.Int).Value = detail;
                    cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar, 16).Value = ma_dvcs.Trim();
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = condition;

                    // The procedure must return at least four result sets. Index 0 is the detail,
                    // 1 the set named tbDuDau, 2 tbPhatSinh and 3 tbDuCuoi.
                    ds = SysObj.ExcuteReader(cmd);

                    dt = ds.Tables[0];
                    dt_SoDuDauKy = ds.Tables[1];
                    dt_SoPhatSinh = ds.Tables[2];
                    dt_SoDuCuoiKy = ds.Tables[3];

                    // A DataTable can belong to only one DataSet, so each table is removed from ds
                    // before being added to DataSourceReport. Adding a table that still belonged
                    // to ds would throw.
                    ds.Tables.Remove(dt_SoDuCuoiKy);
                    ds.Tables.Remove(dt_SoPhatSinh);
                    ds.Tables.Remove(dt_SoDuDauKy);
                    ds.Tables.Remove(dt);

                    dt.TableName = "tbDetail";
                    dt_SoDuDauKy.TableName = "tbDuDau";
                    dt_SoDuCuoiKy.TableName = "tbDuCuoi";
                    dt_SoPhatSinh.TableName = "tbPhatSinh";

                    DataSourceReport.Tables.Add(dt_SoDuDauKy);
                    DataSourceReport.Tables.Add(dt_SoDuCuoiKy);
                    DataSourceReport.Tables.Add(dt_SoPhatSinh);
                    DataSourceReport.Tables.Add(dt); //lay cac bang

                    // The grid binds to the detail table's DefaultView. GetTableShow picks which
                    // columns to show from the report kind and detail value.
                    oBrowse = new FormBrowse(SysObj, dt.DefaultView, GetTableShow(KindStyleReport, detail));
                    // The handlers are attached once on the first load. Later loads reuse this
                    // same browse form, so the handlers are not attached again.
                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;

                    // Turns off editing in the grid for every load.
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                }

                else
                {
                    // The parameters keep the types and sizes set on the first load, and only
                    // their values change. This branch needs cmd and oBrowse from an earlier first
                    // load, or it throws NullReferenceException.
                    cmd.Parameters["@Tk_cn"].Value = tk_cn.Trim();
                    cmd.Parameters["@Ma_kh"].Value = ma_kh.Trim();
                    cmd.Parameters["@Ma_vv"].Value = ma_vv.Trim();
                    cmd.Parameters["@StartDate"].Value = (string.IsNullOrEmpty(StartDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", ((DateTime)StartDate)));
                    cmd.Parameters["@EndDate"].Value = (string.IsNullOrEmpty(EndDate.ToString()) ? "" : String.Format("{0:yyyyMMdd}", ((DateTime)EndDate)));
                    cmd.Parameters["@Detail"].Value = detail;
                    cmd.Parameters["@Ma_dvcs"].Value = ma_dvcs.Trim();
                    cmd.Parameters["@Condition"].Value = condition;

                    //remove table
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");
                    // The old tables are removed by name before the new ones are added. A DataSet
                    // will not accept two tables with the same name.
                    if (DataSourceReport.Tables.Contains("tbDuDau"))
                        DataSourceReport.Tables.Remove("tbDuDau");
                    if (DataSourceReport.Tables.Contains("tbDuCuoi"))
                        DataSourceReport.Tables.Remove("tbDuCuoi");
                    if (DataSourceReport.Tables.Contains("tbPhatSinh"))
                        DataSourceReport.Tables.Remove("tbPhatSinh");

                    //Cac bao cao
                    ds = SysObj.ExcuteReader(cmd);

                    dt = ds.Tables[0];
                    dt_SoDuDauKy = ds.Tables[1];
                    dt_SoPhatSinh = ds.Tables[2];
                    dt_SoDuCuoiKy = ds.Tables[3];

                    ds.Tables.Remove(dt_SoDuCuoiKy);
                    ds.Tables.Remove(dt_SoPhatSinh);
                    ds.Tables.Remove(dt_SoDuDauKy);
                    ds.Tables.Remove(dt);

                    dt.TableName = "tbDetail";
                    dt_SoDuDauKy.TableName = "tbDuDau";
                    dt_SoDuCuoiKy.TableName = "tbDuCuoi";
                    dt_SoPhatSinh.TableName = "tbPhatSinh";

                    //--UIDesigner
                    var tableShow = GetTableShow(KindStyleReport, detail);

                    // The old layout is cleared and a new one is built from the new column list
                    // and table. This lets a different report kind or detail value change the
                    // columns in the same window.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    // Tạo FieldLayout                                    
                    var fieldLaout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as JalroTra.BasicGridView, tableShow, dt);
                    // The new layout must be in place before DataSource is reassigned, so the grid
                    // binds using the new fields.
                    oBrowse.DataGrid.FieldLayouts.Add(fieldLaout);

                    // Tạo Summary
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as JalroTra.BasicGridView, tableShow);

                    // Gán lại Dat Source
                    oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;

                    //views
                    DataSourceReport.Tables.Add(dt_SoDuDauKy);
                    DataSourceReport.Tables.Add(dt_SoDuCuoiKy);
                    DataSourceReport.Tables.Add(dt_SoPhatSinh);
                    DataSourceReport.Tables.Add(dt); //lay cac bang
                    // The old summary definitions are cleared before UpdateSumaryFields, so totals
                    // from the previous load are not kept.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }

                // Adds three summary lines, in this order: row 0 of tbDuDau, then tbPhatSinh, then
                // tbDuCuoi. Amount columns are formatted with the M_IP_TIEN pattern, and the _nt
                // columns with the M_IP_TIEN_NT pattern. An empty table throws on Rows[0].
                oBrowse.AddValueSummary(new string[] {"dien_giai", "dien_giai2","du_no", "du_co", "du_no_nt", "du_co_nt" },
                    new string[] { dt_SoDuDauKy.Rows[0]["dien_giai"].ToString(),dt_SoDuDauKy.Rows[0]["dien_giai2"].ToString()
                        ,Convert.ToDecimal(dt_SoDuDauKy.Rows[0]["du_no"]).ToString(M_IP_TIEN)
                        ,Convert.ToDecimal(dt_SoDuDauKy.Rows[0]["du_co"]).ToString(M_IP_TIEN)
                        ,Convert.ToDecimal(dt_SoDuDauKy.Rows[0]["du_no_nt"]).ToString(M_IP_TIEN_NT)
                        ,Convert.ToDecimal(dt_SoDuDauKy.Rows[0]["du_co_nt"]).ToString(M_IP_TIEN_NT)
                    });

                // The same six columns from row 0 of tbPhatSinh, formatted the same way.
                oBrowse.AddValueSummary(new string[] { "dien_giai", "dien_giai2", "du_no", "du_co", "du_no_nt", "du_co_nt" },
                    new string[] { dt_SoPhatSinh.Rows[0]["dien_giai"].ToString(),dt_SoPhatSinh.Rows[0]["dien_giai2"].ToString()
                        ,Convert.ToDecimal(dt_SoPhatSinh.Rows[0]["du_no"]).ToString(M_IP_TIEN)
                        ,Convert.ToDecimal(dt_SoPhatSinh.Rows[0]["du_co"]).ToString(M_IP_TIEN)
                        ,Convert.ToDecimal(dt_SoPhatSinh.Rows[0]["du_no_nt"]).ToString(M_IP_TIEN_NT)
                        ,Convert.ToDecimal(dt_SoPhatSinh.Rows[0]["du_co_nt"]).ToString(M_IP_TIEN_NT)
                    });

                // The same six columns from row 0 of tbDuCuoi, formatted the same way.
                oBrowse.AddValueSummary(new string[] { "dien_giai", "dien_giai2", "du_no", "du_co", "du_no_nt", "du_co_nt" },
                    new string[] { dt_SoDuCuoiKy.Rows[0]["dien_giai"].ToString(),dt_SoDuCuoiKy.Rows[0]["dien_giai2"].ToString()
                        ,Convert.ToDecimal(dt_SoDuCuoiKy.Rows[0]["du_no"]).ToString(M_IP_TIEN)
                        ,Convert.ToDecimal(dt_SoDuCuoiKy.Rows[0]["du_co"]).ToString(M_IP_TIEN)
                        ,Convert.ToDecimal(dt_SoDuCuoiKy.Rows[0]["du_no_nt"]).ToString(M_IP_TIEN_NT)
                        ,Convert.ToDecimal(dt_SoDuCuoiKy.Rows[0]["du_co_nt"]).ToString(M_IP_TIEN_NT)
                    });

                //Header
                if (M_LAN.Equals("V"))
                {
                    if (detail == 2) oBrowse.frmBrw.Title = "Sổ chi tiết công nợ theo dự án, theo khách hàng: Tk " + tk_cn;
                    else oBrowse.frmBrw.Title = "Sổ chi tiết công nợ theo dự án, theo khách hàng: Tk " + tk_cn;
                }
                else
                {
                    if (detail == 2) oBrowse.frmBrw.Title = "Customer statement of project: Acct.: " + tk_cn;
                    else oBrowse.frmBrw.Title = "Project statement of customer: Acct.: " + tk_cn;
                }

                if (detail == 2) oBrowse.frmBrw.Title += (M_LAN.Equals("V") ? ", Khách hàng: " : ", Customer: ") + ma_kh + " - " + ten_kh;
                else oBrowse.frmBrw.Title += (M_LAN.Equals("V") ? ", Dự án: " : ", Project: ") + ma_vv + " - " + ten_vv;

                // Colours rows whose fsort field is "0", on every load.
                oBrowse.SetRowColorByTag("fsort", "0");
                // Only the first load sets the language ID, runs the title through Cat_Dau and
                // shows the browse window. A refresh changes the window that is already open.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "ZCARSO1NCC_1";
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(oBrowse.frmBrw.Title);
                    oBrowse.ShowDialog();
                    // Set before Close so the filter form's Closing handler lets this close go
                    // through and does not just hide the form.
                    browseClosed = true;
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }


        /// <summary>
        /// Shows the filter form again in refresh mode and focuses the start date. The Closing
        /// handler cancels the close and hides the form while the browse window is open, so the
        /// same form and its values are reused.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = System.Windows.Visibility.Visible;
            _frmSearch.TxtStartDateTime.Focus();
            _frmSearch.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = System.Windows.Visibility.Hidden;
            };
        }

        /// <summary>
        /// Reruns the query with isFirstLoad false, reading every argument from the filter form's
        /// controls. The report kind comes from cbMauBaoCao2, and the detail value is parsed from
        /// txtKieu_bc.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            var kind = Convert.ToInt16(_frmSearch.cbMauBaoCao2.Value);
            CallGridVouchers(false, _frmSearch.txtAccount.Text.Trim(), _frmSearch.txtCustomer.Text.Trim(), _frmSearch.txtma_vv.Text.Trim()
                , _frmSearch.lblNameCustomer.Text.Trim(), _frmSearch.lblten_vv.Text.Trim(), _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value
                , int.Parse(_frmSearch.txtKieu_bc.Text), kind, _frmSearch.txtma_dvcs.Text.Trim(), _frmSearch.GetFilter());
        }

        /// <summary>
        /// Builds a ReportManager from the rep_file column and the last report kind and detail
        /// value. It previews DataSourceReport between a DSCopyWithFilter and a ResetFilter call on
        /// tbDetail.
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager oRpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport,typeDetail.ToString().Trim());

            string TableNameSource = "tbDetail";

            //0.Cap nhat bang du lieu nguon cho bao cao
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, TableNameSource);

            //3.Preview
            oRpt.Preview(DataSourceReport);

            //4.Reset Filter
            LorlaNor.SysFunc.ResetFilter(ref DataSourceReport, TableNameSource);
        }


        /// <summary>
        /// Hien thi mau browse
        /// </summary>
        /// <param name="KindReport"></param>
        /// <param name="KindDetail"></param>
        /// <returns></returns>
        public static string GetTableShow(int KindReport, int KindDetail)
        {
            // Stays empty when KindReport is neither 0 nor 1, so the browse gets an empty column
            // list.
            string result = string.Empty;
            // Upper-cased, so "v" matches the Vietnamese branch too. Any other value uses the
            // Ebrowse columns.
            string LAN = SysObj.GetOption("M_LAN").ToString().ToUpper();

            string[] arrShow, arrShowV, arrShowE;

            switch (LAN)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 0:
                            // Each browse column holds two '|'-separated parts. A detail value of
                            // 1 takes part 0, and any other value takes part 1. For "A|B" with
                            // detail 2, the result is "B". A value with no '|' throws on index 1.
                            arrShow = CommandInfo["Vbrowse1"].ToString().Split('|');
                            if (KindDetail == 1) result = arrShow[0];
                            else result = arrShow[1];
                            break;
                        case 1:
                            arrShowV = CommandInfo["Vbrowse2"].ToString().Split('|');
                            if (KindDetail == 1) result = arrShowV[0];
                            else result = arrShowV[1];
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 0:
                            arrShowE = CommandInfo["Ebrowse1"].ToString().Split('|');
                            if (KindDetail == 1) result = arrShowE[0];
                            else result = arrShowE[1];
                            break;
                        case 1:
                            var arrShowE2 = CommandInfo["Ebrowse2"].ToString().Split('|');
                            if (KindDetail == 1) result = arrShowE2[0];
                            else result = arrShowE2[1];
                            break;
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns the row count of dmdvcs, counting only rows where ma_dvcs is not null. The
        /// scalar is parsed through its string form.
        /// </summary>
        public static int GetCountDVCS()
        {
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.CommandType = CommandType.Text;
            sqlCommand.CommandText = "Select count(ma_dvcs) From dmdvcs";

            int count = int.Parse(SysObj.ExcuteScalar(sqlCommand).ToString());

            return count;
        }

        public StartUp()
        {

        }
    }

}
