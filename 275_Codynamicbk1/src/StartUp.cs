/*
 * Runs a report module: Run reads system options, looks up the command row for the current menu
 * and opens a filter dialog. CallReport takes the filter values and runs the stored procedure
 * named in that row, passing dates, a debit/credit flag, an advance filter and column names chosen
 * by report kind. It shows the result in a browse form whose keys reuse the same static state: F7
 * prints, CTRL_L shows the filter form again, CTRL_R reruns the query in place. The browse is
 * built only by a first-load call to CallReport, so that call must come before any key handler
 * touches oBrowse or dstmp.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;

using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using Infragistics.Windows.DataPresenter;
using System.ComponentModel;

namespace Codynamicbk1
{
    /// <summary>
    /// All state is static, so the filter form, the browse and the key handlers share one report
    /// session at a time.
    /// </summary>
    public class StartUp : StartupBase
    {
        public StartUp(){}

        /// <summary>
        /// Dataset handed to the report preview; it holds TableInfo, replaced on each first load,
        /// and TableCT, replaced on each print.
        /// </summary>
        public static DataSet dsCophibk1 = new DataSet();
        /// <summary>
        /// Stays -1 until CallReport stores mau_bc here; CTRL_R and Print then reuse it as the
        /// report template index.
        /// </summary>
        private static int KindStyleReport = -1;
        private static string Ghi_no_co = string.Empty;
        public static DataRow CommandInfo;
        public static string Title = "";
        public static string TableList = "v_Cophibk1";
        /// <summary>
        /// Replaced by a new command on every CallReport call.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Latest query result; the grid shows its first table and Print copies from it.
        /// </summary>
        private static DataSet dstmp = new DataSet();
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_IP_SL;
        public static string M_IP_GIA;
        public static string M_IP_GIA_NT;

        public static string M_ma_nt0;
        private static FrmFilter _Form;
        /// <summary>
        /// False while the browse is open, so the Closing handler added by CTRL_L cancels closes of
        /// the filter form; set true once the browse dialog returns.
        /// </summary>
        private static bool browseClosed;
        private static FormBrowse oBrowse;

        public override void Run()
        {
            Namespace = GetType().Namespace;
            // Options are read on every Run; M_ma_nt0 later becomes the default value of the
            // TableInfo currency column.
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();
            M_IP_GIA = SysObj.GetOption("M_IP_GIA").ToString();
            M_IP_GIA_NT = SysObj.GetOption("M_IP_GIA_NT").ToString();
            
            // Without a command row for this menu, Run stops here and no dialog opens.
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (CommandInfo != null)
            {
                // Language "V" takes the bar column, any other language takes bar2.
                Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                _Form = new FrmFilter();
                // Reset before the dialog so a true value left by an earlier run does not let the
                // filter form close while a new browse is open.
                browseClosed = false;
                SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                _Form.ShowDialog();
            }
        }

        /// <summary>
        /// Builds a one-row table whose values come from column defaults: NewRow fills each column
        /// with its DefaultValue, so the row holds M_ma_nt0, tu_ngay and den_ngay.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay)
        {
            DataTable dt = new DataTable();
            dt.TableName = "TableInfo";
            DataColumn dc = new DataColumn("M_ma_nt0", typeof(String));
            dc.DefaultValue = M_ma_nt0;
            dt.Columns.Add(dc);
            dc = new DataColumn("ngay_ct1", typeof(DateTime));
            dc.DefaultValue = tu_ngay;
            dt.Columns.Add(dc);
            dc = new DataColumn("ngay_ct2", typeof(DateTime));
            dc.DefaultValue = den_ngay;
            dt.Columns.Add(dc);
            DataRow dr = dt.NewRow();
            dt.Rows.Add(dr);
            return dt;
        }

        /// <summary>
        /// Runs the report query; with isFirstLoad true it builds and shows the browse modally,
        /// otherwise it reloads the existing browse in place.
        /// </summary>
        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay, string advance, string no_co, int mau_bc,string kieu_bc)
        {
            string Store = CommandInfo["store_proc"].ToString();
            string label = GetTableShow(mau_bc, kieu_bc);
            // An empty date gives an empty string; any other value must be a DateTime, which is
            // formatted as eight digits, year then month then day. A different type throws, and
            // the catch below logs it.
            string begindate = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            string enddate = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);
            KindStyleReport = mau_bc;
            Ghi_no_co = no_co;

            try
            {
                string ma = "";
                string ten = "";
                string ten2 = "";
                FieldLayout fl;
                // Report kind picks the code and two name columns passed to the procedure; any
                // kind outside "0" to "4" leaves all three empty.
                switch (kieu_bc)
                {
                    case "0":
                        ma = "ma_td";
                        ten = "ten_td";
                        ten2 = "ten_td2";
                        break;
                    case "1":
                        ma = "ma_td2";
                        ten = "ten_td_2";
                        ten2 = "ten_td_22";
                        break;
                    case "2":
                        ma = "ma_td3";
                        ten = "ten_td_3";
                        ten2 = "ten_td_32";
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
                    default:
                        break;
                }
                cmd = new SqlCommand();
                // The procedure name travels as the @store parameter; EXEC @store runs the
                // procedure whose name that variable holds.
                cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @no_co, @advance,@ma,@ten,@ten2";
                cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = Store;
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = begindate;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = enddate;
                cmd.Parameters.Add("@no_co", SqlDbType.Char).Value = no_co;
                cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;
                cmd.Parameters.Add("@ma", SqlDbType.VarChar).Value = ma;
                cmd.Parameters.Add("@ten", SqlDbType.VarChar).Value = ten;
                cmd.Parameters.Add("@ten2", SqlDbType.VarChar).Value = ten2;

                if (isFirstLoad)
                {
                    // The browse is built only when the query returns at least one table.
                    dstmp = SysObj.ExcuteReader(cmd);
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        if (dsCophibk1.Tables["TableInfo"] != null)
                            dsCophibk1.Tables.Remove("TableInfo");
                        // TableInfo is replaced so the report header sees the current date range.
                        dsCophibk1.Tables.Add(CreateTableInfo(tu_ngay, den_ngay).Copy());
                        oBrowse = new FormBrowse(SysObj, dstmp.Tables[0].DefaultView, label);
                        oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        // CTRL_L is wired with the same delegate type as CTRL_R.
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = LabelClickAction.Nothing;
                        oBrowse.frmBrw.Title = Title;
                        oBrowse.SetRowColorByTag("tag", "0");
                    }
                }
                else
                {
                    // On a rerun the old first table is removed before dstmp is replaced; the
                    // field layout is then rebuilt from label, because a new kind or template can
                    // change the columns.
                    dstmp.Tables.Remove(dstmp.Tables[0]);
                    dstmp = SysObj.ExcuteReader(cmd);
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, label, dstmp.Tables[0]);
                    oBrowse.DataGrid.FieldLayouts.Add(fl);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, label);
                    oBrowse.DataGrid.DataSource = dstmp.Tables[0].DefaultView;
                    // Summary definitions are cleared before UpdateSumaryFields so totals from the
                    // previous layout do not remain.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }

                // Only the first load shows the browse; ShowDialog blocks until the browse closes,
                // after which browseClosed lets the filter form's Closing go through.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Codynamicbk1_1";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _Form.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// CTRL_L shows the filter form again so the user can change values before pressing CTRL_R.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            // Called before the form is shown; the Closing handler below calls SetControl when it
            // hides the form.
            SysFunc.GetControl(_Form);
            _Form.Visibility = Visibility.Visible;
            _Form.txtKieuBc.Focus();
            // While the browse is open, the handler cancels every close of the filter form and
            // only hides it. The form therefore keeps its values for the next CTRL_R.
            _Form.Closing += new CancelEventHandler((s, ev) =>
            {
                if (browseClosed) return;
                ev.Cancel = true;
                SysFunc.SetControl(_Form);
                _Form.Visibility = Visibility.Hidden;
            });

        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reruns with the filter form's current values; the template index is kept from the
            // last call and not read from the form.
            CallReport(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.GetStringAdvance(), _Form.txtGhi_no_co.Text,KindStyleReport,_Form.txtKieuBc.Value.ToString());
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }
        /// <summary>
        /// Prints only the tagged rows of the data currently in the grid, through the report file
        /// named in the command row.
        /// </summary>
        private static void Print()
        {
            ReportManager rpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            // dstmp is passed by reference together with the grid, so dstmp may be replaced before
            // the copy below.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dstmp, 0);
            if (dsCophibk1.Tables["TableCT"] != null)
                dsCophibk1.Tables.Remove("TableCT");
            DataTable dt = dstmp.Tables[0].Copy();
            dt.TableName = "TableCT";
            // ToTable on the filtered view keeps only rows passing RowFilter; rows tagged 0, 1, 1
            // give a TableCT of two rows.
            dt.DefaultView.RowFilter = @"tag = '1'";
            dsCophibk1.Tables.Add(dt.DefaultView.ToTable().Copy());
            rpt.Preview(dsCophibk1);
            SysFunc.ResetFilter(ref dsCophibk1, "TableCT");
        }

        /// <summary>
        /// Builds the browse column layout string: chooses a template by language and mau_bc,
        /// points the ma column's lookup list at the one matching the report kind, then removes the
        /// grouping columns that belong to the other kinds.
        /// </summary>
        private static string GetTableShow(int mau_bc, string ma)
        {
            string result = string.Empty;
            switch (M_LAN)
            {
                case "V":
                    // Only mau_bc 0 or 1 selects a template; any other value leaves result empty,
                    // and the later steps then return an empty string.
                    switch (mau_bc)
                    {
                        case 0:
                            result = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            result = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            result = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            result = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            switch (ma)
            {
                case "0":
                    // For kind "0", the entry "ma:100:h" becomes "ma:dm=dmtd:100:h"; the default
                    // case uses the same list as kind "3".
                    result = result.Replace("ma:100:h", "ma:dm=dmtd:100:h");
                    break;
                case "1":
                    result = result.Replace("ma:100:h", "ma:dm=dmtd2:100:h");
                    break;
                case "2":
                    result = result.Replace("ma:100:h", "ma:dm=dmtd3:100:h");                    
                    break;
                case "3":
                    result = result.Replace("ma:100:h", "ma:dm=dmbpht:100:h");                    
                    break;
                case "4":
                    result = result.Replace("ma:100:h", "ma:dm=dmbp:100:h");                    
                    break;
                default:
                    result = result.Replace("ma:100:h", "ma:dm=dmbpht:100:h");                    
                    break;
            }
            // Columns to drop are overwritten with the marker "aaa" and then left out when the
            // columns are joined again, the first column included.
            string[] arrColumn = result.Split(';');
            for (int i = 0; i < arrColumn.Length; i++)
            {
                // Kind "0" keeps the nh_td1 to nh_td3 group columns, kind "1" keeps nh_td_21 to
                // nh_td_23, kind "2" keeps nh_td_31 to nh_td_33, and any other kind drops all
                // nine; matching is by prefix, so any name beginning with a listed prefix is
                // dropped too.
                switch (ma)
                {
                    case "0":
                        if (arrColumn[i].StartsWith("nh_td_21") || arrColumn[i].StartsWith("nh_td_22")
                            || arrColumn[i].StartsWith("nh_td_23") || arrColumn[i].StartsWith("nh_td_31")
                            || arrColumn[i].StartsWith("nh_td_32") || arrColumn[i].StartsWith("nh_td_33"))
                        {
                            arrColumn[i] = "aaa";
                        }
                        break;
                    case "1":
                        if (arrColumn[i].StartsWith("nh_td1") || arrColumn[i].StartsWith("nh_td2")
                            || arrColumn[i].StartsWith("nh_td3") || arrColumn[i].StartsWith("nh_td_31")
                            || arrColumn[i].StartsWith("nh_td_32") || arrColumn[i].StartsWith("nh_td_33"))
                        {
                            arrColumn[i] = "aaa";
                        }
                        break;
                    case "2":
                        if (arrColumn[i].StartsWith("nh_td_21") || arrColumn[i].StartsWith("nh_td_22")
                            || arrColumn[i].StartsWith("nh_td_23") || arrColumn[i].StartsWith("nh_td1")
                            || arrColumn[i].StartsWith("nh_td2") || arrColumn[i].StartsWith("nh_td3"))
                        {
                            arrColumn[i] = "aaa";
                        }
                        break;
                    default:
                        if (arrColumn[i].StartsWith("nh_td_21") || arrColumn[i].StartsWith("nh_td_22")
                            || arrColumn[i].StartsWith("nh_td_23") || arrColumn[i].StartsWith("nh_td1")
                            || arrColumn[i].StartsWith("nh_td2") || arrColumn[i].StartsWith("nh_td3")
                            || arrColumn[i].StartsWith("nh_td_31") || arrColumn[i].StartsWith("nh_td_32") || arrColumn[i].StartsWith("nh_td_33"))
                        {
                            arrColumn[i] = "aaa";
                        }
                        break;
                }
            }
            // Drops each "aaa" marker. For example, "a;aaa;b" becomes "a;b".
            return string.Join(";", Array.FindAll(arrColumn, delegate(string s) { return s != "aaa"; }));
        }

        /// <summary>
        /// Gives 0 for null or for text that does not parse as a decimal, because TryParse sets
        /// number to 0 when it fails.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal number = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out number);
            return number;
        }
    }
}
