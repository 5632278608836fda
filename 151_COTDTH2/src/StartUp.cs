/*
 * Runs a filtered report. Run hands off to Show, which loads the command row for the menu id,
 * shows the filter window modally, builds and executes a stored procedure command from its values,
 * and opens a grid over the first result table. The grid's fields are picked by language, template
 * and report kind. While the grid is open, F5 runs a clone of the query in detail mode for the
 * active highlighted row and shows the second result table in a new grid, F7 previews a report of
 * the dataset, Ctrl+R re-executes the query and rebinds the grid, and Ctrl+L shows the filter
 * window again. The handlers share the filter window, the commands, the field list and the dataset
 * through fields that Show sets before the grid opens. Each way out of Show ends the application
 * unless the process is named ZalnoVel.
 */
using System;
using System.Diagnostics;
using System.Data;
using System.Windows;
using System.Data.SqlClient;
using System.Windows.Input;

//  SmLib    
using LorlaNor;
using static LorlaNor.SysFunc;
using LorlaNor.SM.FormBrowse;

//  SmControls   
using JalroTra;

//  SmReport   
using SmReport;

//  Infragisticts 
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

namespace COTDTH2
{
    public class StartUp : StartupBase
    {
        #region "private const"
        /// <summary>
        /// Command row for the menu id; this class reads its bar, bar2, Vbrowse1, Vbrowse2,
        /// Ebrowse1, Ebrowse2, store_proc and rep_file columns.
        /// </summary>
        public static DataRow drCommandInfo;
        private DataTable dtInfo;
        /// <summary>
        /// Created once in Show and kept: GenSql, the F5 handler and Ctrl+R read its current
        /// control values, and Ctrl+L shows this same instance again.
        /// </summary>
        private Covvth2Loc loc;

        public SqlCommand cmdDetail;
        private FormBrowse oBrowse;

        /// <summary>
        /// Browse string split on "|": element 0 lists the main grid's fields and element 1 the F5
        /// detail grid's fields, each a ";"-separated list of entries whose first ":"-separated
        /// part is a column name.
        /// </summary>
        string[] sFieldArrays;
        /// <summary>
        /// Built by GenSql and re-run unchanged by Ctrl+R, so a refresh uses the parameter values
        /// set when it was built.
        /// </summary>
        private SqlCommand cmdQuery;
        #endregion

        public static string _advance;
        /// <summary>
        /// Date range that GenSql sends as yyyyMMdd strings and that Ctrl+R writes into the tbInfo
        /// row.
        /// </summary>
        public static DateTime _ngay_ct1;
        public static DateTime _ngay_ct2;
        /// <summary>
        /// Current result: the stored procedure's tables followed by tbInfo. Show and Ctrl+R
        /// replace it, and F7 previews it.
        /// </summary>
        public static DataSet dsCotdth2 = new DataSet();

        /// <summary>
        /// Replaced in Show by the M_MA_NT0 option before it is written into the tbInfo row.
        /// </summary>
        public static string Ma_nt0 = "VND";
        public string stringAdv = String.Empty;

        #region "Properties Number Format"
        private string sIp_gia;
        private string sIp_gia_nt;
        private string sIp_tien;
        private string sIp_tien_nt;
        private string sIp_sl;
        private string sNum_separator;
        #endregion

        /// <summary>
        /// Show opens its windows with ShowDialog, so Run returns only after the whole flow has
        /// ended.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "COTDTH2";

            Show(StartupBase.Menu_Id);
        }

        #region "Lenh hien thi"
        /// <summary>
        /// The order matters: the filter window must be accepted before GenSql reads its controls,
        /// and the query must return before the field list and grid are built.
        /// </summary>
        private void Show(string id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, id);
            Ma_nt0 = (string)StartupBase.SysObj.GetOption("M_MA_NT0");

            #region "BEGIN"
            // A null row, or a row without columns, means no command was found for the menu id.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                // When hosted in ZalnoVel the host keeps running. Otherwise the application exits
                // because there is nothing to show.
                if (!(Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")))
                    System.Windows.Application.Current.Shutdown();
            }
            else
            {
                // Holds the chosen dates as DateTime and gets one row once the filter window is
                // accepted.
                dtInfo = new DataTable("tblInfo");
                dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
                dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));

                #region "NUMBER FORMAT"
                // Any exception while reading these options is swallowed, so the field being read
                // when it happens and those after it stay null.
                try
                {
                    sNum_separator = (string)StartupBase.SysObj.GetOption("M_NUM_SEPARATOR");
                    sIp_gia = (string)StartupBase.SysObj.GetOption("M_IP_GIA");
                    sIp_gia_nt = (string)StartupBase.SysObj.GetOption("M_IP_GIA_NT");
                    sIp_tien = (string)StartupBase.SysObj.GetOption("M_IP_TIEN");
                    sIp_tien_nt = (string)StartupBase.SysObj.GetOption("M_IP_TIEN_NT");
                    sIp_sl = (string)StartupBase.SysObj.GetOption("M_IP_SL");
                }
                catch (Exception)
                {
                }
                #endregion

                #region "Code loc"
                // The filter window gets the language, the system object and this instance
                // (through XuLy) before it is shown modally.
                loc = new Covvth2Loc();
                loc.DisplayLanguage = StartupBase.M_LAN;
                loc.BindingSysObj = StartupBase.SysObj;
                loc.XuLy = this;
                // The title comes from bar when M_LAN is "V" and from bar2 for any other language.
                loc.Title = SysFunc.Cat_Dau(drCommandInfo["bar"].ToString());
                if (StartupBase.M_LAN != "V")
                    loc.Title = SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString());
                SysFunc.LoadIcon(loc);
                loc.ShowDialog();
                #endregion

                // A null or false dialog result means the filter window was closed without being
                // accepted.
                if (loc.DialogResult == null || loc.DialogResult == false)
                {
                    if (!(Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")))
                        Application.Current.Shutdown();
                }
                else
                {
                    #region "Lay du lieu"
                    dtInfo.Rows.Add(_ngay_ct1, _ngay_ct2);

                    // GenSql reads loc's controls and the static dates, which is why it runs only
                    // after the dialog was accepted.
                    GenSql();
                    dsCotdth2 = StartupBase.SysObj.ExcuteReader(cmdQuery);

                    // cmdDetail is a copy of cmdQuery. Values F5 writes to @StartDate, @EndDate,
                    // @isDetail, @ma_vt and @ma_value stay on the copy, and later runs of
                    // cmdQuery, including Ctrl+R, do not see them.
                    this.cmdDetail = cmdQuery.Clone();

                    // tbInfo carries the date texts exactly as shown in the filter boxes plus the
                    // base currency. It is added after the procedure's tables, so the F7 report
                    // preview receives it together with the data.
                    DataTable tbl = new DataTable("tbInfo");
                    tbl.Columns.Add("ngay_ct1");
                    tbl.Columns.Add("ngay_ct2");
                    tbl.Columns.Add("Ma_nt0");
                    tbl.Rows.Add(loc.txtNgay_ct1.Text, loc.txtNgay_ct2.Text, Ma_nt0);
                    if (dsCotdth2 != null)
                        dsCotdth2.Tables.Add(tbl);
                    #endregion

                    // tbInfo has just been added to any non-null result, so this branch is taken
                    // only when the query returned null.
                    if (dsCotdth2 == null || dsCotdth2.Tables.Count == 0)
                    {
                        if (!(Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")))
                            Application.Current.Shutdown();
                    }
                    else
                    {
                        #region "Browse"
                        // The language picks the V or E columns, and template 1 picks browse1
                        // while any other value picks browse2. A null template converts to 0,
                        // which also picks browse2. Example: M_LAN "E" with template 2 reads
                        // Ebrowse2.
                        int mau_bc = Convert.ToInt16(loc.cbMau_bc.Value);
                        if (StartupBase.M_LAN.Equals("V"))
                        {
                            if (mau_bc == 1)
                                sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                            else
                                sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
                        }
                        else
                        {
                            if (mau_bc == 1)
                                sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                            else
                                sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
                        }

                        string s = sFieldArrays[0];
                        // Only the exact text "ma0:100:h" is rewritten, to carry the dm=dmvt entry
                        // for the ma0 field.
                        s = s.Replace("ma0:100:h", "ma0:dm=dmvt:100:h");

                        //Begin
                        string[] sa = s.Split(";".ToCharArray());
                        for (int i = 0; i < sa.Length; i++)
                        {
                            // The report kind decides which grouping fields stay. Kind "0" keeps
                            // nh_td1..nh_td3, "1" keeps nh_td_21..23, and "2" keeps nh_td_31..33.
                            // Any other kind drops all nine, including "3" and "4", for which
                            // GenSql groups by the bpht and bp columns.
                            switch (((object)loc.txtKieuBc.Value).ToString())
                            {
                                case "0":
                                    if (sa[i].StartsWith("nh_td_21") ||
                                        sa[i].StartsWith("nh_td_22") ||
                                        sa[i].StartsWith("nh_td_23") ||
                                        sa[i].StartsWith("nh_td_31") ||
                                        sa[i].StartsWith("nh_td_32") ||
                                        sa[i].StartsWith("nh_td_33"))
                                    {
                                        sa[i] = "aaa";
                                    }
                                    break;
                                case "1":
                                    // The prefix "nh_td2" does not match "nh_td_21" because of the
                                    // underscore, so kind "1" drops nh_td1..3 but keeps
                                    // nh_td_21..23.
                                    if (sa[i].StartsWith("nh_td1") ||
                                         sa[i].StartsWith("nh_td2") ||
                                         sa[i].StartsWith("nh_td3") ||
                                         sa[i].StartsWith("nh_td_31") ||
                                         sa[i].StartsWith("nh_td_32") ||
                                         sa[i].StartsWith("nh_td_33")
                                        )
                                    {
                                        sa[i] = "aaa";
                                    }
                                    break;
                                case "2":
                                    if (sa[i].StartsWith("nh_td_21") ||
                                        sa[i].StartsWith("nh_td_22") ||
                                        sa[i].StartsWith("nh_td_23") ||
                                        sa[i].StartsWith("nh_td1") ||
                                        sa[i].StartsWith("nh_td2") ||
                                        sa[i].StartsWith("nh_td3")
                                        )
                                    {
                                        sa[i] = "aaa";
                                    }
                                    break;
                                default:
                                    if (
                                        sa[i].StartsWith("nh_td_21") ||
                                        sa[i].StartsWith("nh_td_22") ||
                                        sa[i].StartsWith("nh_td_23") ||
                                        sa[i].StartsWith("nh_td1") ||
                                        sa[i].StartsWith("nh_td2") ||
                                        sa[i].StartsWith("nh_td3") ||
                                        sa[i].StartsWith("nh_td_31") ||
                                        sa[i].StartsWith("nh_td_32") ||
                                        sa[i].StartsWith("nh_td_33")
                                        )
                                    {
                                        sa[i] = "aaa";
                                    }
                                    break;

                            }
                        }
                        // Filtered fields are first set to "aaa" and then left out when the fields
                        // are joined. Example: with kieu "0", "ma:..;nh_td_21:..;ten:.." becomes
                        // "ma:..;aaa;ten:.." and then "ma:..;ten:..". The first field is removed
                        // the same way.
                        s = string.Join(";", Array.FindAll(sa, delegate(string f) { return f != "aaa"; }));

                        #endregion


                        // The grid shows only the first table returned by the procedure; tbInfo
                        // stays in the dataset for the report.
                        oBrowse = new FormBrowse(StartupBase.SysObj, dsCotdth2.Tables[0].DefaultView, s);
                        oBrowse.F5 += new FormBrowse.GridKeyUp_F5(this._browser_F5);
                        // F5 is also caught at window level through PreviewKeyDown, which calls
                        // the same handler.
                        oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(this.frmBrw_PreviewKeyDown);
                        oBrowse.F7 += new FormBrowse.GridKeyUp_F7(this._browser_F7);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(this.oBrowse_CTRL_R);

                        // Ctrl+L is wired with the CTRL_R delegate type, whose signature
                        // oBrowse_CTRL_L matches.
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(this.oBrowse_CTRL_L);

                        SysFunc.LoadIcon(oBrowse.frmBrw);
                        oBrowse.frmBrw.DisplayLanguage = StartupBase.M_LAN;
                        oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["bar"].ToString().Trim());

                        // Hightline Bold
                        oBrowse.SetRowColorByTag("ftag", "0");

                        if (StartupBase.M_LAN != "V")
                            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString().Trim());

                        oBrowse.frmBrw.LanguageID = "COTDTH2_1";
                        // This call blocks until the grid is closed, and all key handlers run
                        // during it. The shutdown check follows when it returns.
                        oBrowse.ShowDialog();

                        if (!(Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")))
                            Application.Current.Shutdown();
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Shows the same filter window again, without a modal loop and with isFirstLoad set to
        /// false.
        /// </summary>
        private void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            loc.isFirstLoad = false;
            loc.Visibility = System.Windows.Visibility.Visible;
            // Focus is queued at Background priority so that it runs after the window has become
            // visible and been laid out.
            loc.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    loc.txtNgay_ct1.Focus();
                }),
                System.Windows.Threading.DispatcherPriority.Background);

            // Closing is cancelled and the window only hidden, so the instance and its control
            // values survive for GenSql, F5 and Ctrl+R.
            loc.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                ee.Cancel = true;
                loc.Visibility = System.Windows.Visibility.Hidden;
            };
        }

        /// <summary>
        /// Rebuilds cmdQuery from scratch on each call for the procedure named in store_proc. The
        /// detail parameters are given their summary values, 0 and empty strings.
        /// </summary>
        public void GenSql()
        {
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;

            // Dates are sent as year, two-digit month and two-digit day with no separators.
            cmdQuery.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = String.IsNullOrEmpty(_ngay_ct1.ToString()) ? "" : String.Format("{0:yyyyMMdd}", _ngay_ct1);
            cmdQuery.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = String.IsNullOrEmpty(_ngay_ct2.ToString()) ? "" : String.Format("{0:yyyyMMdd}", _ngay_ct2);
            cmdQuery.Parameters.Add("@condition", SqlDbType.VarChar).Value = _advance;
            // @nxt and @group take the raw Value of their filter controls, without conversion.
            cmdQuery.Parameters.Add("@nxt", SqlDbType.Int).Value = loc.cbNoCo.Value;
            stringAdv = _advance;

            string ma, ten, ten2;
            ma = "";
            ten = "";
            ten2 = "";

            // The report kind picks the code and name columns the procedure uses. A kind outside
            // "0" to "4" leaves all three as empty strings.
            switch ((((object)loc.txtKieuBc.Value).ToString()))
            {
                case "0":
                    ma = "ma_td";
                    ten = "ten_td";
                    ten2 = "ten_td2";
                    break;
                case "1":
                    ma = "ma_td2";
                    ten = "ten_td_dmtd2";
                    ten2 = "ten_td2_dmtd2";
                    break;
                case "2":
                    ma = "ma_td3";
                    ten = "ten_td_dmtd3";
                    ten2 = "ten_td2_dmtd3";
                    break;
                case "3":
                    ma = "ma_bpht";
                    ten = "ten_bpht";
                    ten2 = "ten_bpht2";
                    break;
                case "4":
                    ma = "ma_bp";
                    ten = "ten_bp";
                    ten2 = "ten_bp2";
                    break;
            }

            cmdQuery.Parameters.Add("@ma", SqlDbType.VarChar).Value = ma;
            cmdQuery.Parameters.Add("@ten", SqlDbType.VarChar).Value = ten;
            cmdQuery.Parameters.Add("@ten2", SqlDbType.VarChar).Value = ten2;

            cmdQuery.Parameters.Add("@group", SqlDbType.Int).Value = loc.txtNhom.Value;

            // These three mark summary mode. F5 sets them on its clone to 1 and to the active
            // row's ma_vt and ma.
            cmdQuery.Parameters.Add("@isDetail", SqlDbType.Int).Value = 0;
            cmdQuery.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = "";
            cmdQuery.Parameters.Add("@ma_value", SqlDbType.VarChar).Value = "";
        }

        /// <summary>
        /// A grid summary that adds numeric cell values only for records whose ma_vt cell is
        /// non-blank after trimming. Example: values 10 with ma_vt "A", 5 with ma_vt " ", and null
        /// with ma_vt "B" give 10.
        /// </summary>
        private class SumIfSummaryCalculator : SummaryCalculator
        {
            /// <summary>
            /// Running total, reset to 0 by BeginCalculation before each pass.
            /// </summary>
            decimal nSum;

            public SumIfSummaryCalculator()
            {
            }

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

            public override void Aggregate(object dataValue, Infragistics.Windows.DataPresenter.SummaryResult summaryResult, Infragistics.Windows.DataPresenter.Record record)
            {
                decimal decimalValue;
                var ma_vt = (record as DataRecord).Cells["ma_vt"].Value.ToString().Trim();

                if (ToDecimal(dataValue, out decimalValue, summaryResult, record) && ma_vt.Length > 0)
                {
                    nSum += decimalValue;
                }
            }

            public override void BeginCalculation(SummaryResult summaryResult)
            {
                nSum = 0m;
            }

            public override bool CanProcessDataType(Type dataType)
            {
                // The type is unwrapped first, and the calculator then accepts it only if it is
                // numeric.
                Type strippedType = Infragistics.CoreUtilities.GetUnderlyingType(dataType);

                return Infragistics.Windows.Utilities.IsNumericType(strippedType);
            }

            public override object EndCalculation(SummaryResult summaryResult)
            {
                return nSum;
            }

            /// <summary>
            /// Null, DBNull and a zero-length string count as empty; a string of spaces does not.
            /// </summary>
            public bool IsNullOrEmpty(object value)
            {
                if (null == value || DBNull.Value == value)
                    return true;

                string s = value as string;

                if (null != s && 0 == s.Length)
                    return true;

                return false;
            }

            /// <summary>
            /// Returns false for empty values and for NaN or infinite double or float values. Any
            /// other value that is not already decimal goes through ConvertDataValue and succeeds
            /// only if that yields a decimal. Example: double 2.5 gives 2.5m and true.
            /// </summary>
            bool ToDecimal(object val, out decimal number, SummaryResult summaryResult, Record record)
            {
                number = 0m;

                if (IsNullOrEmpty(val))
                    return false;

                if (val is decimal == false)
                {
                    #region Skip special double values

                    if (val is double && Double.IsNaN((double)val))
                        return false;

                    if (val is double)
                    {
                        if (Double.IsNaN((double)val) || Double.IsInfinity((double)val))
                            return false;
                    }
                    else if (val is float)
                    {
                        if (float.IsNaN((float)val) || float.IsInfinity((float)val))
                            return false;
                    }

                    val = Infragistics.CoreUtilities.ConvertDataValue(val, typeof(decimal), null, null);
                    #endregion
                }

                if (val is decimal == true)
                {
                    number = (decimal)val;
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Parses the value's string form with the current culture. Null or unparsable input yields
        /// 0, because TryParse sets its output to 0 on failure.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal number = 0;
            if (null != value)
                decimal.TryParse(value.ToString(), out number);
            return number;
        }

        #endregion


        #region oBrowse_CTRL_R
        /// <summary>
        /// Re-runs cmdQuery as GenSql last built it. If either the current or the new dataset is
        /// null, the grid is left as it is.
        /// </summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet dsCotdth2Temp = StartupBase.SysObj.ExcuteReader(cmdQuery);
            if (dsCotdth2 == null || dsCotdth2Temp == null)
                return;

            int mau_bc = Convert.ToInt16(loc.cbMau_bc.Value);
            if (StartupBase.M_LAN.Equals("V"))
            {
                if (mau_bc == 1)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            }
            else
            {
                if (mau_bc == 1)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
            }

            string s = sFieldArrays[0];

            //Begin
            string[] sa = s.Split(";".ToCharArray());
            for (int i = 0; i < sa.Length; i++)
            {
                switch (((object)loc.txtKieuBc.Value).ToString())
                {
                    case "0":
                        if (sa[i].StartsWith("nh_td_21") ||
                            sa[i].StartsWith("nh_td_22") ||
                            sa[i].StartsWith("nh_td_23") ||
                            sa[i].StartsWith("nh_td_31") ||
                            sa[i].StartsWith("nh_td_32") ||
                            sa[i].StartsWith("nh_td_33"))
                        {
                            sa[i] = "aaa";
                        }
                        break;
                    case "1":
                        if (sa[i].StartsWith("nh_td1") ||
                             sa[i].StartsWith("nh_td2") ||
                             sa[i].StartsWith("nh_td3") ||
                            sa[i].StartsWith("nh_td_31") ||
                            sa[i].StartsWith("nh_td_32") ||
                            sa[i].StartsWith("nh_td_33")
                            )
                        {
                            sa[i] = "aaa";
                        }
                        break;
                    case "2":
                        if (sa[i].StartsWith("nh_td_21") ||
                            sa[i].StartsWith("nh_td_22") ||
                            sa[i].StartsWith("nh_td_23") ||
                            sa[i].StartsWith("nh_td1") ||
                            sa[i].StartsWith("nh_td2") ||
                            sa[i].StartsWith("nh_td3")
                            )
                        {
                            sa[i] = "aaa";
                        }
                        break;
                    default:
                        if (
                            sa[i].StartsWith("nh_td_21") ||
                            sa[i].StartsWith("nh_td_22") ||
                            sa[i].StartsWith("nh_td_23") ||
                            sa[i].StartsWith("nh_td1") ||
                            sa[i].StartsWith("nh_td2") ||
                            sa[i].StartsWith("nh_td3") ||
                            sa[i].StartsWith("nh_td_31") ||
                            sa[i].StartsWith("nh_td_32") ||
                            sa[i].StartsWith("nh_td_33")
                            )
                        {
                            sa[i] = "aaa";
                        }
                        break;

                }
            }
            s = string.Join(";", Array.FindAll(sa, delegate(string f) { return f != "aaa"; }));

            //End


            DataTable tbl = dsCotdth2.Tables["tbInfo"].Copy();
            tbl.Rows.Clear();
            tbl.Rows.Add(_ngay_ct1, _ngay_ct2);
            dsCotdth2 = dsCotdth2Temp;
            dsCotdth2.Tables.Add(tbl);

            // The grid is pointed at the first table of the new result, and the summary
            // definitions of the first field layout are cleared before UpdateSumaryFields is
            // called.
            oBrowse.DataGrid.DataSource = dsCotdth2.Tables[0].DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();

            oBrowse.SetActiveRecord();
        }
        #endregion

        /// <summary>
        /// Catches F5 with no modifier keys at window level. The handler ignores its arguments, so
        /// nulls are passed.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
            {
                this._browser_F5(null, null);
            }
        }

        #region "F5 - Browser"
        /// <summary>
        /// Opens a detail grid for the active row by running the cloned query in detail mode.
        /// </summary>
        private void _browser_F5(object sender, EventArgs e)
        {
            // Only data records whose ftag trims to "0" open a detail; rows with any other ftag,
            // and non-data records, are ignored.
            if (oBrowse.DataGrid.ActiveRecord == null || oBrowse.DataGrid.ActiveRecord.RecordType != RecordType.DataRecord)
                return;

            if (!((oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView)["ftag"].ToString().Trim().Equals("0"))
                return;

            string ma_vt, ma = string.Empty;
            // The dates come from the filter boxes' current values, not from _ngay_ct1 and
            // _ngay_ct2. A null value converts to DateTime.MinValue.
            DateTime ngay_ct1 = Convert.ToDateTime(loc.txtNgay_ct1.Value);
            DateTime ngay_ct2 = Convert.ToDateTime(loc.txtNgay_ct2.Value);

            ma_vt = string.Empty;
            ma = string.Empty;

            // When ma_vt is null, both codes stay empty, since ma is read only inside this branch.
            if (oBrowse.ActiveRecord.Cells["ma_vt"].Value != null)
            {
                ma_vt = ((object)oBrowse.ActiveRecord.Cells["ma_vt"].Value).ToString().Trim();
                ma = ((object)oBrowse.ActiveRecord.Cells["ma"].Value).ToString().Trim();
            }

            cmdDetail.Parameters["@StartDate"].Value = ngay_ct1.ToString("yyyyMMdd");
            cmdDetail.Parameters["@EndDate"].Value = ngay_ct2.ToString("yyyyMMdd");
            cmdDetail.Parameters["@isDetail"].Value = 1;
            cmdDetail.Parameters["@ma_vt"].Value = ma_vt;
            cmdDetail.Parameters["@ma_value"].Value = ma;

            // The detail rows are the second table of the result, so in detail mode the procedure
            // must return at least two tables.
            DataTable dsTemp = StartupBase.SysObj.ExcuteReader(cmdDetail).Tables[1];
            // The row is taken from the active record's data item, so it follows the grid's
            // sorting and filtering.
            DataRow dr = ((oBrowse.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView).Row;

            // A row with a blank ma_vt opens no detail window, even though the query above has
            // already run.
            if (string.Compare(dr["ma_vt"].ToString().Trim(), "") == 0)
                return;

            // Needs a second "|"-separated part in the browse string, or this index throws.
            string sFieldShow = sFieldArrays[1];

            DataView dtv = dsTemp.DefaultView;

            FormBrowse brw = new FormBrowse(StartupBase.SysObj, dsTemp.DefaultView, sFieldShow);

            SysFunc.LoadIcon(brw.frmBrw);
            brw.frmBrw.EscToClose = true;
            brw.frmBrw.ShowInTaskbar = false;

            // With M_LAN "V" the title uses ten_vt; any other language uses ten_vt2.
            if (StartupBase.M_LAN.Equals("V"))
                brw.frmBrw.Title = string.Format("Chi tiết phát sinh của {0} - {1}", dr["ma_vt"].ToString().Trim(), dr["ten_vt"].ToString().Trim());
            else
                brw.frmBrw.Title = string.Format("Detail of {0} - {1}", dr["ma_vt"].ToString().Trim(), dr["ten_vt2"].ToString().Trim());

            brw.frmBrw.Title = SysFunc.Cat_Dau(brw.frmBrw.Title);

            brw.frmBrw.LanguageID = "COTDTH2_2";


            brw.ShowDialog();
        }
        #endregion

        #region "F7 - Print"
        /// <summary>
        /// Previews the report file named in rep_file with the current dataset, including tbInfo.
        /// </summary>
        private void _browser_F7(object sender, EventArgs e)
        {
            ReportManager rpt = new ReportManager(StartupBase.SysObj, (string)drCommandInfo["rep_file"]);

            // dsCotdth2 is passed by ref, so whatever DSCopyWithFilter leaves in it is what
            // Preview receives, and it also stays in the static field for Ctrl+R and later F7
            // presses.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsCotdth2, 0);

            rpt.Preview(dsCotdth2);
        }
        #endregion

        /// <summary>
        /// Writes one debug line for each field in the list whose name is not a column of the
        /// table; it throws nothing and changes nothing. A null or column-less table, or a null or
        /// zero-length list, returns at once.
        /// </summary>
        private void Verify(DataTable data, string fieldList)
        {
            if (data == null || data.Columns.Count == 0) return;
            if (fieldList == null || fieldList.Length == 0) return;
            DataColumnCollection cols = data.Columns;

            // Example: for "ma:100;xx:80" over a table without column xx, only "Column xx is
            // invalid." is written.
            string[] fields = fieldList.Split(";".ToCharArray());
            string[] items;
            foreach (string field in fields)
            {
                items = field.Split(":".ToCharArray());
                if (!cols.Contains(items[0]))
                    Debug.WriteLine(string.Format("Column {0} is invalid.", items[0]));
            }
        }
    }
}
