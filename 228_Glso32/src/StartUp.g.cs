using System;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using JalroTra;

namespace Glso32
{
    public class StartUp : StartupBase
    {
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        public static string M_TK_NO;
        public static string M_TK_CO;
        private static FrmFilter _Form;
        private static bool browseClosed;
        private static FormBrowse oBrowse;

    	public static DataSet dsGlso32 = new DataSet();
        //INPUT RUN
        private static int KindStyleReport = -1;
        public static string Title = "";
        public static string TableList = "v_GLSO31";
        private static SqlCommand cmd = new SqlCommand();
        private static DataSet dstmp = new DataSet();
        public static string ma_nkc = "NKC";

        public override void Run()
        {
        	JalroTra.StartupBase.Namespace = "Glso32";
        	
        	M_ma_nt0 = JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
        	
            DataRow dr = GetTk_No_Co();
            M_TK_NO = dr["tk_no"].ToString();
            M_TK_CO = dr["tk_co"].ToString();

            CommandInfo = SysFunc.GetCommandInfo(JalroTra.StartupBase.SysObj, JalroTra.StartupBase.Menu_Id);
            if (CommandInfo != null)
            {
                Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());
                ma_nkc = CommandInfo["parameter"].ToString().Split(',')[0];
                if (ma_nkc == "") ma_nkc = "NKC";
                if (JalroTra.StartupBase.M_LAN != "V") Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());
                _Form = new FrmFilter();
                browseClosed = false;
                SysFunc.LoadIcon(_Form);

                _Form.Title = Title;
                _Form.ShowDialog();
            }
        }

        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay)
        {   //------------PHẦN QUAN TRỌNG: TẠO DATATABLE TABLEINFO
            DataTable dtbl = new DataTable();
            dtbl.TableName = "tableInfo";
            DataColumn dcol = new DataColumn("M_ma_nt0", typeof(string)); //info 1
            dcol.DefaultValue = M_ma_nt0;
            dtbl.Columns.Add(dcol);

            dcol = new DataColumn("M_IP_TIEN", typeof(string)); //info 1
            dcol.DefaultValue = M_IP_TIEN;
            dtbl.Columns.Add(dcol);
            dcol = new DataColumn("M_IP_TIEN_NT", typeof(string)); //info 1
            dcol.DefaultValue = M_IP_TIEN_NT;
            dtbl.Columns.Add(dcol);

            dcol = new DataColumn("ngay_ct1", typeof(DateTime)); //info 1
            dcol.DefaultValue = tu_ngay;
            dtbl.Columns.Add(dcol);
            dcol = new DataColumn("ngay_ct2", typeof(DateTime)); //info 1
            dcol.DefaultValue = den_ngay;
            dtbl.Columns.Add(dcol);

            DataRow dr = dtbl.NewRow();
            dtbl.Rows.Add(dr);
            return dtbl;
        }
        
        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay, 
                                      string condition, string condition2, int mau_bc)
        {
            string store_name = CommandInfo["store_proc"].ToString();
            string tableBrw = GetTableShow(mau_bc).Split('|')[0];

            string ngay_ct1 = string.IsNullOrEmpty(Convert.ToString(tu_ngay)) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            string ngay_ct2 = string.IsNullOrEmpty(Convert.ToString(den_ngay)) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);

            KindStyleReport = mau_bc;
            try
            {
                if (isFirstLoad)
                {
                    //-----------------------------------STORE - THEO THAM SỐ - GIÁ TRỊ - KIỂU DỮ LIỆU-------------------------------//
                    cmd.Parameters.Clear();
                    cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @condition, @condition2, @amount_debit";
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store_name;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = ngay_ct1;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = ngay_ct2;
                    cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;
                    cmd.Parameters.Add("@condition2", SqlDbType.VarChar).Value = condition2;                    
                    cmd.Parameters.Add("@amount_debit", SqlDbType.VarChar).Value = (object)"ps_co";

                    string SQL_for_PrintReport = JalroTra.StartupBase.SysObj.SqlString(cmd);
                    dsGlso32.Tables.Clear();
                    dstmp = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        dstmp.Tables[0].TableName = "tableDetail";
                        dstmp.Tables[1].TableName = "tablePs_tk";

                        dsGlso32.Tables.Add(dstmp.Tables["tablePs_tk"].Copy());
                        dsGlso32.Tables.Add(dstmp.Tables["tableDetail"].Copy());
                        dsGlso32.Tables.Add(StartUp.CreateTableInfo(tu_ngay, den_ngay).Copy());

                        oBrowse = new FormBrowse(JalroTra.StartupBase.SysObj, dsGlso32.Tables["tableDetail"].DefaultView, tableBrw);
                        oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                        oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = Infragistics.Windows.DataPresenter.LabelClickAction.Nothing;
                        oBrowse.frmBrw.Title = Title;
                        
                        oBrowse.SetRowColorByTag("tag", "0");
                    }
                }
                else
                {
                    if (dsGlso32 == null || dstmp == null) return;

                    dstmp.Tables.Remove("tableDetail");
                    dstmp.Tables.Remove("tablePs_tk");

                    cmd.Parameters.Clear();
                    cmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @condition, @condition2, @amount_debit";
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store_name;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = ngay_ct1;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = ngay_ct2;
                    cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;
                    cmd.Parameters.Add("@condition2", SqlDbType.VarChar).Value = condition2;                    
                    cmd.Parameters.Add("@amount_debit", SqlDbType.VarChar).Value = (object)"ps_co";

                    dstmp = JalroTra.StartupBase.SysObj.ExcuteReader(cmd); 
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        dstmp.Tables[0].TableName = "tableDetail";
                        dstmp.Tables[1].TableName = "tablePs_tk";
                        dsGlso32.Tables.Clear();
                        dsGlso32.Tables.Add(dstmp.Tables["tablePs_tk"].Copy());
                        dsGlso32.Tables.Add(dstmp.Tables["tableDetail"].Copy());
                        dsGlso32.Tables.Add(StartUp.CreateTableInfo(tu_ngay, den_ngay).Copy());

                        oBrowse.frmBrw.oBrowse.DataSource = dsGlso32.Tables["tableDetail"].DefaultView;
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                        oBrowse.SetActiveRecord(); //------------------------Thiết lập lại Control đã được bind, que reference cũ bị mất
                    }
                }
                string st = "Tổng cộng:";
                if (JalroTra.StartupBase.M_LAN != "V") st = "Total:";

                if (dsGlso32.Tables["tablePs_tk"].Rows.Count > 0)//Tổng tiền
                {
                    decimal tien = DecimalTryParse(dsGlso32.Tables["tablePs_tk"].Rows[0]["tien"]);
                    decimal tien_nt = DecimalTryParse(dsGlso32.Tables["tablePs_tk"].Rows[0]["tien_nt"]);

                    if (mau_bc == 0)
                        oBrowse.AddValueSummary(new string[] { "so_ct", "tien" }, new string[] { st, tien.ToString(M_IP_TIEN) });
                    else
                        oBrowse.AddValueSummary(new string[] { "so_ct", "tien","tien_nt" }, new string[] { st, tien.ToString(M_IP_TIEN), tien_nt.ToString(M_IP_TIEN_NT) });
                }
                else
                    oBrowse.AddValueSummary(new string[] { "so_ct" }, new string[] { st });


                //-------PHẦN THIẾT LẬP RIÊNG
                Verify(dsGlso32.Tables["tableDetail"], tableBrw);
                //-----------------GỌI FORM BROWSER
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Glso32Browse"; //TÊN FORM
                    oBrowse.ShowDialog();

                    browseClosed = true;
                    _Form.Close();
                }
            }
            catch (Exception e) { ErrorLog.CatchMessage(e); }
        }

        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            _Form.Dispatcher.BeginInvoke(new Action(() =>
                                                        {
                                                            _Form.txtngay_ct1.Focus();
                                                        }), System.Windows.Threading.DispatcherPriority.Background);
            _Form.Closing += new System.ComponentModel.CancelEventHandler((ss, ee) => {
                                                                              if (browseClosed) return;
                                                                              ee.Cancel = true;
                                                                              _Form.Visibility = Visibility.Hidden;
                                                                          });
        }
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallReport(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.GetCondition(), _Form.GetCondition2(), KindStyleReport);
        }
        static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }
        private static void Print()
        {
            SmReport.ReportManager repManager = new SmReport.ReportManager(JalroTra.StartupBase.SysObj, CommandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGlso32, "tableDetail");

            //Thêm vào dòng trống cuối cùng
            DataRow dr = dsGlso32.Tables["tableDetail"].NewRow();
            dsGlso32.Tables["tableDetail"].Rows.InsertAt(dr, dsGlso32.Tables["tableDetail"].Rows.Count);

            //Lũy kế.....
            Decimal tien_i = 0;
            Decimal tien_nt = 0;
            Decimal tien_i2 = 0;
            Decimal tien_nt2 = 0;

            for (int i = 1; i < dsGlso32.Tables["tableDetail"].Rows.Count; i++)
            {
                if (dsGlso32.Tables["tableDetail"].Rows[i - 1]["tag"].ToString().Trim() == "0")
                {
                    tien_i = 0;
                    tien_nt = 0;
                }
                else
                {
                    tien_i = (decimal)dsGlso32.Tables["tableDetail"].Rows[i - 1]["tien"];
                    tien_nt = (decimal)dsGlso32.Tables["tableDetail"].Rows[i - 1]["tien_nt"];                                        	
                }

                dsGlso32.Tables["tableDetail"].Rows[i]["i_tien"] = tien_i2 + tien_i;
                dsGlso32.Tables["tableDetail"].Rows[i]["i_tien_nt"] = tien_nt2 + tien_nt;

                tien_i2 = tien_i2 + tien_i;
                tien_nt2 = tien_nt2 + tien_nt;
                                
            }
            
            repManager.Preview(dsGlso32);
            SysFunc.ResetFilter(ref dsGlso32, "tableDetail");
        }

        private static string GetTableShow(int mau_bc)
        {
            string tableList = string.Empty;
            switch (JalroTra.StartupBase.M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0: tableList = CommandInfo["Vbrowse1"].ToString(); break;
                        case 1: tableList = CommandInfo["Vbrowse2"].ToString(); break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0: tableList = CommandInfo["Ebrowse1"].ToString(); break;
                        case 1: tableList = CommandInfo["Ebrowse2"].ToString(); break;
                    }
                    break;
            }

            return tableList;
        }
        private static decimal DecimalTryParse(object value)
        {
            decimal result = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out result);
            return result;
        }
        private static System.Data.DataRow GetTk_No_Co()
        {
            DataRow dr = null;
            try
            {
                SqlCommand command = new SqlCommand("select tk_no, tk_co from dmnkc where ma_nkc=@ma_nkc");
                command.Parameters.Add("@ma_nkc", SqlDbType.VarChar).Value = "NKC";
                DataTable dtbl = JalroTra.StartupBase.SysObj.ExcuteReader(command).Tables[0];
                if (dtbl.Rows.Count > 0)
                    dr = dtbl.Rows[0];
                else
                    dr = dtbl.NewRow();
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return dr;

        }
        public static void UpdateTk_No_Co(string Tks_no, string Tks_co)
        {
            try
            {
                SqlCommand command = new SqlCommand("update dmnkc set tk_no=@tk_no, tk_co=@tk_co where ma_nkc=@ma_nkc");
                command.Parameters.Add("@tk_no", SqlDbType.VarChar).Value = Tks_no;
                command.Parameters.Add("@tk_co", SqlDbType.VarChar).Value = Tks_co;
                command.Parameters.Add("@ma_nkc", SqlDbType.VarChar).Value = "NKC";
                JalroTra.StartupBase.SysObj.ExcuteNonQuery(command);
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public static void Verify(DataTable data, string fieldList)
        {
            if ((data == null || data.Columns.Count == 0)) return;
            if (fieldList == null || fieldList.Length == 0) return;

            bool found = false;
            DataColumnCollection columns = data.Columns;
            string[] fields = fieldList.Split(";".ToCharArray());
            foreach (string field in fields)
            {
                string[] parts = field.Split(":".ToCharArray());
                found = false;
                for (int i = 0; i < columns.Count; i++)
                {
                    if (columns[i].ColumnName == parts[0])
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    System.Diagnostics.Debug.WriteLine((string.Format("Column {0} is invalid.", parts[0])));
            }
        }
    }
}
