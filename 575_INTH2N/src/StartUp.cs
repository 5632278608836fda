/*
 * Runs one report screen. Run loads options and the menu's command row, then shows the filter
 * form. CallReport executes the stored procedure named in that row, names its three result tables,
 * and adds a one-row table of heading texts. It then shows the rows in a FormBrowse grid. Key
 * handlers on that grid reload the data (Ctrl+R), open a filtered detail grid for the current row
 * (F5) and preview the printed report (F7). All state lives in static fields, so Run must come
 * before CallReport, and a first-load CallReport must come before any reload, detail or print.
 */
using System;
using System.Windows;
using System.Data.SqlClient;
using System.Data;

using System.Windows.Input;

using JalroTra;
using LorlaNor;
using Infragistics.Windows.DataPresenter.Events;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;

namespace INTH2N
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Holds the last result of the stored procedure; each load replaces it, and Detail and
        /// Print read it.
        /// </summary>
        public static System.Data.DataSet dsReport = new System.Data.DataSet();
        public static string Title = "";
        public static string TableList = "v_INTH2N";
        /// <summary>
        /// Procedure name, copied from CommandInfo on every CallReport.
        /// </summary>
        static string strstore;
        /// <summary>
        /// Row describing the menu command. Its store_proc, rep_file, bar/bar2 and Vbrowse/Ebrowse
        /// columns drive the whole screen. When it is null, Run shows nothing.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// Filter form created in Run. CallReport, the reload handler and Detail read its controls,
        /// so they need Run to have set it.
        /// </summary>
        static FrmFilter _Form;
        /// <summary>
        /// Report layout chosen by the last CallReport. It is -1 until then, and GetTableShow and
        /// GetTableShowDetail return an empty id for that value.
        /// </summary>
        private static int KindStyleReport = -1;
        public static System.DateTime M_ngay_ct0;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_IP_SL;
        public static string M_IP_GIA;
        public static string M_IP_GIA_NT;
        public static string M_ma_nt0;
        /// <summary>
        /// One command shared by all calls; reloads reuse the parameters set on the first load.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Main grid created on the first load; reloads rebind it instead of creating another.
        /// </summary>
        static FormBrowse oBrowse;

        public override void Run()
        {         
            JalroTra.StartupBase.Namespace = "INTH2N";
            // Options and the system variable are read once per Run and kept in static fields; the
            // M_IP_* values are stored as strings.
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();
            M_IP_GIA = SysObj.GetOption("M_IP_GIA").ToString();
            M_IP_GIA_NT = SysObj.GetOption("M_IP_GIA_NT").ToString();
            CommandInfo = SysFunc.GetCommandInfo(JalroTra.StartupBase.SysObj, JalroTra.StartupBase.Menu_Id);
            if (CommandInfo != null)
            {
                // When M_LAN is "V" the title comes from column bar, otherwise from bar2; both
                // pass through SysFunc.Cat_Dau.
                Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                _Form = new FrmFilter();
                SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                // Modal, so Run returns only after the filter form closes.
                _Form.ShowDialog();
            }
        }

        /// <summary>
        /// Builds a one-row table whose column default values carry report headings, so the report
        /// can read them from a single row. Each heading has an English-worded copy whose name ends
        /// in 2. Both date arguments are cast to DateTime, so they must hold DateTime values.
        /// </summary>
        public static DataTable CreateTableInfo(int loai_bc, object tu_ngay, object den_ngay)
        {
            DataTable oTable = new DataTable();
            oTable.TableName = "TableInfo";
            System.Data.DataColumn oCulVAT = new System.Data.DataColumn("M_ma_nt0", typeof(string));
            oCulVAT.DefaultValue = M_ma_nt0;
            oTable.Columns.Add(oCulVAT);

            oCulVAT = new System.Data.DataColumn("ctNgDenNg", typeof(string));
            // The dates are compared through ToString, so equal values (time included) give the
            // single "NGÀY:" form with one dd-MM-yyyy date; otherwise both dates are shown.
            oCulVAT.DefaultValue = tu_ngay.ToString() == den_ngay.ToString() ? "NGÀY: " + string.Format("{0:dd-MM-yyyy}", (DateTime)tu_ngay) : "TỪ NGÀY: " + string.Format("{0:dd-MM-yyyy}", (DateTime)tu_ngay) + " ĐẾN NGÀY: " + string.Format("{0:dd-MM-yyyy}", (DateTime)den_ngay);
            oTable.Columns.Add(oCulVAT);

            oCulVAT = new System.Data.DataColumn("ctNgDenNg2", typeof(string));
            oCulVAT.DefaultValue = tu_ngay.ToString() == den_ngay.ToString() ? "DATE: " + string.Format("{0:dd-MM-yyyy}", (DateTime)tu_ngay) : "FROM DATE: " + string.Format("{0:dd-MM-yyyy}", (DateTime)tu_ngay) + " TO DATE: " + string.Format("{0:dd-MM-yyyy}", (DateTime)den_ngay);
            oTable.Columns.Add(oCulVAT);

            oCulVAT = new System.Data.DataColumn("gia_tri", typeof(string));
            oCulVAT.DefaultValue = "TỔNG TIỀN " + M_ma_nt0;
            oTable.Columns.Add(oCulVAT);

            oCulVAT = new System.Data.DataColumn("gia_tri2", typeof(string));
            oCulVAT.DefaultValue = M_ma_nt0 + " AMOUNT";
            oTable.Columns.Add(oCulVAT);

            // loai_bc 1, 2 and 3 add code and name headings for customers, projects and reason
            // codes; any other value adds none of these four columns.
            if (loai_bc == 1)
            {
                oCulVAT = new System.Data.DataColumn("tieude_ma", typeof(string));
                oCulVAT.DefaultValue = "MÃ KHÁCH HÀNG";
                oTable.Columns.Add(oCulVAT);

                oCulVAT = new System.Data.DataColumn("tieude_ma2", typeof(string));
                oCulVAT.DefaultValue = "CUSTOMER ID";
                oTable.Columns.Add(oCulVAT);

                oCulVAT = new System.Data.DataColumn("tieude_ten", typeof(string));
                oCulVAT.DefaultValue = "TÊN KHÁCH HÀNG";
                oTable.Columns.Add(oCulVAT);

                oCulVAT = new System.Data.DataColumn("tieude_ten2", typeof(string));
                oCulVAT.DefaultValue = "CUSTOMER NAME";
                oTable.Columns.Add(oCulVAT);
            }
            else if (loai_bc == 2)
            {
                oCulVAT = new System.Data.DataColumn("tieude_ma", typeof(string));
                oCulVAT.DefaultValue = "MÃ DỰ ÁN";
                oTable.Columns.Add(oCulVAT);

                oCulVAT = new System.Data.DataColumn("tieude_ma2", typeof(string));
                oCulVAT.DefaultValue = "PROJECT ID";
                oTable.Columns.Add(oCulVAT);

                oCulVAT = new System.Data.DataColumn("tieude_ten", typeof(string));
                oCulVAT.DefaultValue = "TÊN DỰ ÁN";
                oTable.Columns.Add(oCulVAT);

                oCulVAT = new System.Data.DataColumn("tieude_ten2", typeof(string));
                oCulVAT.DefaultValue = "PROJECT NAME";
                oTable.Columns.Add(oCulVAT);
            }
            else if (loai_bc == 3)
            {
                oCulVAT = new System.Data.DataColumn("tieude_ma", typeof(string));
                oCulVAT.DefaultValue = "MÃ NHẬP XUẤT";
                oTable.Columns.Add(oCulVAT);

                oCulVAT = new System.Data.DataColumn("tieude_ma2", typeof(string));
                oCulVAT.DefaultValue = "REASON CODE";
                oTable.Columns.Add(oCulVAT);

                // These names differ from the other branches only in case; DataTable column lookup
                // by name ignores case when no exact match exists.
                oCulVAT = new System.Data.DataColumn("tieude_TEN", typeof(string));
                oCulVAT.DefaultValue = "TÊN NHẬP XUẤT";
                oTable.Columns.Add(oCulVAT);

                oCulVAT = new System.Data.DataColumn("tieude_TEN2", typeof(string));
                oCulVAT.DefaultValue = "REASON NAME";
                oTable.Columns.Add(oCulVAT);
            }

            // The row is added without setting values; NewRow fills each column from its
            // DefaultValue, which is how the headings reach the row.
            DataRow oRow0 = oTable.NewRow();
            oTable.Rows.Add(oRow0);
            return oTable;
        }

        /// <summary>
        /// Runs the report procedure and shows or refreshes the grid. With isFirstLoad true it
        /// builds the command, the main grid and its key handlers, then shows the grid modally.
        /// With false it re-executes the saved command and rebinds the existing grid. Exceptions
        /// inside the try block go to ErrorLog.CatchMessage and are not rethrown.
        /// </summary>
        public static void CallReport(bool isFirstLoad, int loai_bc, object tu_ngay, object den_ngay, string advance, int mau_bc)
        {
            strstore = CommandInfo["store_proc"].ToString();
            // Dates go to the procedure as yyyyMMdd strings; an argument whose ToString is empty
            // becomes an empty string and is not cast.
            string strTuNgay = (String.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay));
            string strDenNgay = (String.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay));
            
            KindStyleReport = mau_bc;
            // GetTableShow runs before the try block, so an exception from it is not caught by the
            // handler below.
            string IdTable = GetTableShow(mau_bc, loai_bc);

            try
            {
                if (isFirstLoad)
                {
                    // T-SQL EXEC accepts a variable holding a procedure name, so @store picks the
                    // procedure at run time. When the customer-code box is not blank, a literal
                    // fifth argument 1 is appended.
                    cmd.CommandText = "EXEC @store @loai_bc, @ngay_ct1, @ngay_ct2, @advance" + (String.IsNullOrEmpty(_Form.txtma_kh.Text.Trim()) ? "" : ",1");
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                    cmd.Parameters.Add("@loai_bc", SqlDbType.Int).Value = loai_bc;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = strTuNgay;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = strDenNgay;
                    cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;
                    dsReport = SysObj.ExcuteReader(cmd);

                    if (dsReport != null && dsReport.Tables.Count > 0)
                    {
                        // Result tables are named by position: the first as totals, the second as
                        // the main grid rows, the third as the detail rows for F5. Later code
                        // finds them by these names or by index 2.
                        dsReport.Tables[0].TableName = "TableTongDorsarel";
                        dsReport.Tables[1].TableName = "TableCT";
                        dsReport.Tables[2].TableName = "TableDetailF5";

                        // The heading table is rebuilt on every load because its dates and loai_bc
                        // can change between loads.
                        dsReport.Tables.Add(CreateTableInfo(loai_bc, tu_ngay, den_ngay).Copy());

                        oBrowse = new FormBrowse(SysObj, dsReport.Tables["TableCT"].DefaultView, IdTable);

                        oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);

                        // F5 is also caught through the window's PreviewKeyDown, next to the
                        // grid's own F5 event.
                        oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);

                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        oBrowse.frmBrw.Title = Title;
                    }
                }
                else
                {
                    // A reload before any first load does nothing.
                    if (dsReport == null)
                        return;
                    // Only the procedure name and @advance are refreshed; the report type, the
                    // dates and any appended ",1" keep the values from the first load.
                    cmd.Parameters["@store"].Value = strstore;
                    cmd.Parameters["@advance"].Value = advance;
                    dsReport = SysObj.ExcuteReader(cmd);

                    if (dsReport != null && dsReport.Tables.Count > 0)
                    { 
                        dsReport.Tables[0].TableName = "TableTongDorsarel";
                        dsReport.Tables[1].TableName = "TableCT";
                        dsReport.Tables[2].TableName = "TableDetailF5";

                        dsReport.Tables.Add(CreateTableInfo(loai_bc, tu_ngay, den_ngay).Copy());

                        // The grid is rebound to the new dataset's view. Its summary definitions
                        // are cleared and then rebuilt so the totals follow the new rows.
                        oBrowse.frmBrw.oBrowse.DataSource = dsReport.Tables["TableCT"].DefaultView;
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                    }                     
                }

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "INTH2N_1";                  
                    // Blocks until the grid closes; only then is the filter form closed.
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
            // Reads the current filter-form values and reloads with the layout kept from the last
            // call.
            CallReport(false, Convert.ToInt32(_Form.cbloai_bc.Value.ToString()), _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.GetStringAdvance(), KindStyleReport);
        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord != null)
            {
                Detail();
            }
        }

        /// <summary>
        /// Opens a detail grid for the active row. Cell 1 gives both the key field name and its
        /// value, and cell 2 gives the name used in the title. The third result table is filtered
        /// to rows whose same-named column equals that value and is shown modally. When cell 1 is
        /// null nothing happens.
        /// </summary>
        private static void Detail()
        {
            string IdTable = GetTableShowDetail(KindStyleReport, Convert.ToInt32(_Form.cbloai_bc.Value.ToString()));
            string strFilterCondition = "";
            string _strValue = "";
            string _strTitle = "";
            
            if (oBrowse.ActiveRecord.Cells[1].Value != null)
            {
                _strValue = oBrowse.ActiveRecord.Cells[1].Value.ToString().Trim();
                strFilterCondition = oBrowse.ActiveRecord.Cells[1].Field.Name.ToString().Trim();
                _strTitle = M_LAN.Equals("V") ? oBrowse.ActiveRecord.Cells[2].Value.ToString().Trim() : oBrowse.ActiveRecord.Cells[2].Value.ToString().Trim();
                // For field F and value O'B the filter becomes F='O''B': single quotes are doubled
                // so the value stays inside one string literal.
                dsReport.Tables[2].DefaultView.RowFilter = strFilterCondition + "='" + _strValue.Replace("'", "''") + "'";

                // Uses the detail layout id, which is the fourth entry of the layout list.
                FormBrowse frmBrw = new FormBrowse(SysObj, dsReport.Tables[2].DefaultView, IdTable);

                // Esc closes this detail window.
                frmBrw.frmBrw.EscToClose = true;
                frmBrw.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                frmBrw.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? "Chi tiet p.sinh cua " : "Details arising of ") + _strValue + " - " + _strTitle);

                frmBrw.frmBrw.LanguageID = "INTH2N_2";
                frmBrw.ShowDialog();
            }
        }

        static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Checks the live keyboard state: F5 down with no Ctrl, Alt, Shift or Windows
            // modifier.
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
            {
                if (oBrowse.ActiveRecord != null)
                {
                    Detail();                    
                }
            }
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        /// <summary>
        /// Previews the report file named in rep_file with the current layout.
        /// SysFunc.DSCopyWithFilter is given the grid and TableCT before the preview, and
        /// SysFunc.ResetFilter runs on TableCT only after it, so their effect on TableCT lasts for
        /// the preview alone.
        /// </summary>
        static void Print()
        {
            SmReport.ReportManager oReport = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "TableCT");
            oReport.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "TableCT");
        }

        /// <summary>
        /// Picks the list column by M_LAN ("V" gives Vbrowse, anything else Ebrowse) and mau_bc (0
        /// gives 1, 1 gives 2). It then splits the list on '|' and takes one entry by loai_bc. For
        /// the value "A|B|C|D", loai_bc 1 gives A, 2 gives B and any other value gives C. A mau_bc
        /// other than 0 or 1 returns an empty string.
        /// </summary>
        static string GetTableShow(int mau_bc, int loai_bc)
        {
            string strIdTable = string.Empty;
            string[] strInfoTables = null;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            strInfoTables = CommandInfo["Vbrowse1"].ToString().Split('|');
                            if (loai_bc == 1)
                                strIdTable = strInfoTables[0];
                            else if (loai_bc == 2)
                                strIdTable = strInfoTables[1];
                            else
                                strIdTable = strInfoTables[2];
                            break;
                        case 1:
                            strInfoTables = CommandInfo["Vbrowse2"].ToString().Split('|');
                            if (loai_bc == 1)
                                strIdTable = strInfoTables[0];
                            else if (loai_bc == 2)
                                strIdTable = strInfoTables[1];
                            else
                                strIdTable = strInfoTables[2];
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            strInfoTables = CommandInfo["Ebrowse1"].ToString().Split('|');
                            if (loai_bc == 1)
                                strIdTable = strInfoTables[0];
                            else if (loai_bc == 2)
                                strIdTable = strInfoTables[1];
                            else
                                strIdTable = strInfoTables[2];
                            break;
                        case 1:
                            strInfoTables = CommandInfo["Ebrowse2"].ToString().Split('|');
                            if (loai_bc == 1)
                                strIdTable = strInfoTables[0];
                            else if (loai_bc == 2)
                                strIdTable = strInfoTables[1];
                            else
                                strIdTable = strInfoTables[2];
                            break;
                    }
                    break;
            }
            return strIdTable;
        }

        /// <summary>
        /// Uses the same columns as GetTableShow but always takes the fourth entry, whatever
        /// loai_bc is: "A|B|C|D" gives D. A mau_bc other than 0 or 1 returns an empty string.
        /// </summary>
        static string GetTableShowDetail(int mau_bc, int loai_bc)
        {
            string strIdTable = string.Empty;
            string[] strInfoTables = null;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            strInfoTables = CommandInfo["Vbrowse1"].ToString().Split('|');                            
                            strIdTable = strInfoTables[3];
                            break;
                        case 1:
                            strInfoTables = CommandInfo["Vbrowse2"].ToString().Split('|');
                            strIdTable = strInfoTables[3];                            
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            strInfoTables = CommandInfo["Ebrowse1"].ToString().Split('|');
                            strIdTable = strInfoTables[3];
                            break;
                        case 1:
                            strInfoTables = CommandInfo["Ebrowse2"].ToString().Split('|');
                            strIdTable = strInfoTables[3];
                            break;
                    }
                    break;
            }
            return strIdTable;
        }

        /// <summary>
        /// Returns 0 for null and for text that Decimal.TryParse cannot read in the current
        /// culture, such as "abc".
        /// </summary>
        static Decimal DecimalTryParse(object value)
        {
            Decimal result = 0;
            if (value != null)
            {
                Decimal.TryParse(value.ToString(), out result);
            }
            return result;
        }

    }
}
