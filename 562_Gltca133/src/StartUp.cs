using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Media;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using SysLib;
using ToolBar = System.Windows.Controls.ToolBar;

namespace Gltca133
{
    public class StartUp : StartupBase
    {
        private static DataSet dsGltca;
        private static DataRow drCommandInfo;
        private static DataTable dtInfo;
        private static DataTable dtFilter = new DataTable("Filter");
        public static DataTable dtGltca;
        private static SqlCommand cmdQuery;
        private static string[] sFieldArrays;
        public static DateTime _ngay_ct1, _ngay_ct2, _ngay_ct3, _ngay_ct4, M_ngay_ct0;
        public static string M_ma_nt0 = "VND";
        private static string sIp_gia, sIp_gia_nt, sIp_tien, sIp_tien_nt, sIp_sl, sNum_separator, sMau_report = "",
            _ma_dvcs = "";
        public static string TemplateFields = "";
        public static string K_XML = "";
        public static string M_TT_QD = "", M_VERSION_HTKK = "";
        public static string NH_BC = "";
        public static int NH_DH;
        public static string Para = "";
        public static bool isInEditMode = true;
        public static bool _Luy_ke = false;

        public static string M_Ip_Tien
        {
            get { return sIp_tien; }
        }

        public static string M_Ip_Tien_nt
        {
            get { return sIp_tien_nt; }
        }

        public static bool IsInEditMode
        {
            get { return isInEditMode; }
            set { isInEditMode = value; }
        }

        static StartUp()
        {
            try
            {
                RemotingClient.InitClientRemoteObject(ref SysObj);
                sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
                sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
                IsInEditMode = false;
            }
            catch (Exception Err)
            {
            }
        }

        private LorlaNor.SM.FormBrowse.FormBrowse oBrowse;

        public override void Run()
        {
            Namespace = "Gltca133";
            Show(Menu_Id);
        }
        private void Show(string id)
        {
            SysObj.SynchroFile(".", "Gltcd200.exe");
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);

            sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");
            sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
            sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
            sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
            sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
            sIp_sl = (string)SysObj.GetOption("M_IP_SL");

            M_VERSION_HTKK = (string)SysObj.GetOption("M_VERSION_HTKK");
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            K_XML = SysObj.GetOption("K_XML").ToString();

            M_ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            string M_Ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
            string M_Ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();

            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;

            Para = drCommandInfo["parameter"].ToString().Trim();

            #region "Init infomation Data & filter table:"

            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");

            dtFilter = new DataTable("Filter");
            dtFilter.Columns.AddRange(new DataColumn[] 
            {  
                new DataColumn("ngay_ct1", typeof(DateTime)),   
                new DataColumn("ngay_ct2", typeof(DateTime)) 
            });

            dtFilter.Columns.AddRange(new DataColumn[] 
            {  
                new DataColumn("ngay_ct3", typeof(DateTime)),   
                new DataColumn("ngay_ct4", typeof(DateTime)),
                new DataColumn("ngay_ct5", typeof(DateTime)) 
            });
            dtFilter.Columns.AddRange(new DataColumn[] 
            {  
                new DataColumn("luy_ke", typeof(bool))
            });
            dtFilter.Columns.AddRange(new DataColumn[] 
            {  
                new DataColumn("mau_bc", typeof(int))
            });
            dtFilter.Columns.AddRange(new DataColumn[] 
            {
                new DataColumn("chon_mau", typeof(string))
            });
            dtFilter.Rows.Add(new object[] { _ngay_ct1, _ngay_ct2, (object)DBNull.Value, (object)DBNull.Value, M_ngay_ct0, _Luy_ke, 1, "Gltca133" });
            #endregion

            #region "Info and create instance of info frm"

            if (JalroTra.StartupBase.M_LAN == "V") sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
            else sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
            TemplateFields = sFieldArrays[3];
            GltcaLoc frm = new GltcaLoc();
            frm.DisplayLanguage = JalroTra.StartupBase.M_LAN;
            frm.DataContext = dtFilter;
            frm.BindingSysObj = SysObj;
            frm.Title = SysFunc.Cat_Dau(drCommandInfo["bar"].ToString());
            SysFunc.LoadIcon(frm);
            if (JalroTra.StartupBase.M_LAN != "V") frm.Title = SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString());
            #endregion

            #region "Init parameters and show info form, execute store to get data report"

            if (!frm.ShowDialog())
            {
                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    System.Windows.Application.Current.Shutdown(0);
            }
            else
            {
                _ngay_ct1 = DateTime.Parse(frm.M_NGAY_CT1.ToString());
                _ngay_ct2 = DateTime.Parse(frm.M_NGAY_CT2.ToString());
                object o = dtFilter.Rows[0]["ngay_ct3"];
                if (o == null || o is DBNull) _ngay_ct3 = _ngay_ct1.AddMonths(-12);
                else _ngay_ct3 = (DateTime)dtFilter.Rows[0]["ngay_ct3"];
                o = dtFilter.Rows[0]["ngay_ct4"];
                if (o == null || o is DBNull) _ngay_ct4 = _ngay_ct2.AddMonths(-12);
                else _ngay_ct4 = (DateTime)dtFilter.Rows[0]["ngay_ct4"];
                sMau_report = dtFilter.Rows[0]["chon_mau"].ToString().Trim();
                _ma_dvcs = frm.txtMaDVCS.Text.Trim().Replace("_", "[_]");
                var s = drCommandInfo["store_proc"].ToString().Split(new char[] { '|' });
                var m = s[0];

                if (!string.IsNullOrEmpty(frm.txtMaDVCS.Text.Trim()))
                {
                    m = drCommandInfo["store_proc"].ToString();
                }
                else
                {
                    m = "Gltca1330dv";
                }

                cmdQuery = new SqlCommand(m);
                cmdQuery.CommandType = CommandType.StoredProcedure;
                cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
                cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
                cmdQuery.Parameters.Add("@Ngay_ct3", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct3"];
                cmdQuery.Parameters.Add("@Ngay_ct4", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct4"];
                cmdQuery.Parameters.Add("@Ngay_ct5", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct5"];
                cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
                cmdQuery.Parameters.Add("@Luyke", SqlDbType.Bit).Value = dtFilter.Rows[0]["luy_ke"];
                cmdQuery.Parameters.Add("@Mau", SqlDbType.VarChar).Value = sMau_report;
                if (frm.AdvanceFilter != null && frm.AdvanceFilter.Length > 0 && frm.AdvanceFilter.IndexOf("1=1") == -1)
                    cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = frm.AdvanceFilter;

                dsGltca = SysObj.ExcuteReader(cmdQuery);

                if (dsGltca == null || dsGltca.Tables.Count == 0)
                {
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        System.Windows.Application.Current.Shutdown(0);
                }
                else
                {
                    dtGltca = dsGltca.Tables[0];
                    dsGltca.Tables.Add(dtFilter);
                    dtInfo.Rows.Add(new object[] { _ngay_ct1, _ngay_ct2, M_Ten_gd, M_Ten_ktt });
                    if (JalroTra.StartupBase.M_LAN == "V")
                    {
                        if (int.Parse(frm.cbmau_bc.Value.ToString()) == 0) sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                        else sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
                    }
                    else
                    {
                        if (int.Parse(frm.cbmau_bc.Value.ToString()) == 0) sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                        else sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
                    }
                    _Luy_ke = (bool)dtFilter.Rows[0]["luy_ke"];
                    string sControlNames;
                    if (((DataRowView)frm.cboChon_mau.SelectedItem).Row["nh_bc"].ToString().ToUpper().Trim().StartsWith("GND"))
                        sControlNames = sFieldArrays[2];
                    else if (((DataRowView)frm.cboChon_mau.SelectedItem).Row["nh_bc"].ToString().ToUpper().Trim().StartsWith("NOIBO"))
                        sControlNames = sFieldArrays[4];
                    else sControlNames = sFieldArrays[0];
                    dtGltca.DefaultView.Sort = "stt, ma_so";
                    oBrowse = new FormBrowse(SysObj, dtGltca.DefaultView, sControlNames);
                    oBrowse.F5 += new FormBrowse.GridKeyUp_F5(_browser_F5);
                    oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(_browser_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);
                    object tbrTool = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                    if (tbrTool != null)
                    {
                        ToolBar bar = tbrTool as ToolBar;
                        ToolBarButton toolButton = new ToolBarButton();
                        toolButton.BorderBrush = Brushes.Transparent;
                        toolButton.Name = "btnF4";
                        toolButton.Text = "Xuất XML";
                        toolButton.ToolTip = "F4";
                        toolButton.ImagePath = "Images\\AddNew.png";
                        toolButton.Click += new RoutedEventHandler(exportXml_Click);
                        bar.Items.Insert(5, toolButton);
                    }
                    SysFunc.LoadIcon(oBrowse.frmBrw);
                    oBrowse.frmBrw.DisplayLanguage = JalroTra.StartupBase.M_LAN;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["bar"].ToString().Trim());
                    if (JalroTra.StartupBase.M_LAN != "V")
                        oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString().Trim());

                    RecordFilter rf = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
                    rf.Conditions.Add(new Infragistics.Windows.Controls.ComparisonCondition { ComparisonOperator = Infragistics.Windows.Controls.ComparisonOperator.Equals, Value = 1 });
                    oBrowse.frmBrw.LanguageID = "Gltca133Browse";
                    oBrowse.ShowDialog();
                }
            }
            #endregion
        }

        private void exportXml_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(null, null);
        }

        private void oBrowse_F4(object sender, EventArgs e)
        {
            GltcaF4 _formXml = new GltcaF4();
            if (JalroTra.StartupBase.M_LAN == "V")
                _formXml.Title = SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
            else _formXml.Title = SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());

            _formXml.ShowDialog();
        }

        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = (BasicGridView)sender;
            grid.RecordsInViewChanged += (s, args) =>
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    var record = grid.Records[i] as DataRecord;
                    if (record != null)
                    {
                        var recordPresenter = RecordPresenter.FromRecord(record);

                        if (recordPresenter != null && record.RecordType == RecordType.DataRecord)
                        {
                            if ((record.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                            {
                                recordPresenter.FontWeight = FontWeights.Bold;

                            }
                            else
                            {
                                recordPresenter.FontWeight = FontWeights.Normal;
                            }

                        }
                    }
                }
            };

            grid.Loaded -= DataGrid_Loaded;
        }

        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet dsLoad = SysObj.ExcuteReader(cmdQuery);
            if (dsGltca == null || dsLoad == null)
                return;
            DataTable table;
            string rowFilter = dtGltca.DefaultView.RowFilter;
            Infragistics.Windows.DataPresenter.DataRecord activeRecord = oBrowse.ActiveRecord;
            int position = 0;
            if (activeRecord != null)
                position = activeRecord.Index;
            for (int i = dsLoad.Tables.Count; i < dsGltca.Tables.Count; )
            {
                table = dsGltca.Tables[i];
                dsGltca.Tables.RemoveAt(i);
                dsLoad.Tables.Add(table);
            }
            dsGltca = dsLoad;
            dtGltca = dsGltca.Tables[0];
            oBrowse.DataGrid.DataSource = dtGltca.DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            if (position < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[position];
        }

        private void _browser_F5(object sender, EventArgs e)
        {

            if (oBrowse.ActiveRecord == null) return;
            CellCollection oRecordCollection = oBrowse.ActiveRecord.Cells;
            DataRowView workingRecordData = oBrowse.ActiveRecord.DataItem as DataRowView;
            if (workingRecordData == null || workingRecordData["kind"].ToString().Trim() != "2") return;
            string tk_no = oRecordCollection["tk_no"].Value.ToString().Trim().Replace(" ", "");
            string tk_co = oRecordCollection["tk_co"].Value.ToString().Trim().Replace(" ", "");
            string no_co = workingRecordData["no_co"].ToString().Trim();
            if (tk_co == "" && tk_no == "") return;
            SqlCommand sqlCommand = new SqlCommand();
            string sTkFillter = "";
            if (tk_no.Length > 0 && tk_no != "#" && no_co.Equals("1"))
            {
                sTkFillter = " AND (ABS(ct00.ps_no) + ABS(ct00.ps_no_nt)) != 0";
                sTkFillter += " AND " + LikeAny(sqlCommand, "ct00.tk", tk_no);
                if (tk_co.Length > 0 && tk_co != "#")
                    sTkFillter += " AND " + LikeAny(sqlCommand, "ct00.tk_du", tk_co);
                else
                {
                    if (tk_co.Length > 0)
                    {
                        string others = OtherAccounts(tk_no, "CO");
                        if (others.Length > 0)
                            sTkFillter += " AND NOT " + LikeAny(sqlCommand, "ct00.tk_du", others);
                    }
                }
            }
            else
            {
                sTkFillter = " AND (ABS(ct00.ps_co) + ABS(ct00.ps_co_nt)) != 0";
                sTkFillter += " AND " + LikeAny(sqlCommand, "ct00.tk", tk_co);
                if (tk_no.Length > 0 && tk_no != "#")
                    sTkFillter += " AND " + LikeAny(sqlCommand, "ct00.tk_du", tk_no);
                if (tk_no == "#")
                {
                    string others = OtherAccounts(tk_co, "NO");
                    if (others.Length > 0)
                        sTkFillter += " AND NOT " + LikeAny(sqlCommand, "ct00.tk_du", others);
                }
            }

            sqlCommand.CommandText = "SELECT IDENTITY(Int,1,1) as stt,ct00.* , dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 INTO #tmp FROM ct00 INNER JOIN dmct ON ct00.ma_ct = dmct.ma_ct LEFT JOIN dmkh ON ct00.ma_kh = dmkh.ma_kh WHERE ngay_ct BETWEEN '" + _ngay_ct1.ToString("yyyyMMdd") + "' AND '" + _ngay_ct2.ToString("yyyyMMdd") + "'" + sTkFillter + " AND ct00.ma_dvcs LIKE @Ma_dvcs ORDER BY ngay_ct, so_ct;" + " SELECT * FROM #tmp";
            sqlCommand.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
#if DEBUG
            System.Diagnostics.Debug.WriteLine(sqlCommand.CommandText);
#endif
            DataSet dsbuilder = SysObj.ExcuteReader(sqlCommand);
            string controlName = sFieldArrays[1];
            LorlaNor.SM.FormBrowse.FormBrowse oBuilder = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dsbuilder.Tables[0].DefaultView, controlName);
            SysFunc.LoadIcon(oBuilder.frmBrw);
            if (JalroTra.StartupBase.M_LAN == "V")
                oBuilder.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết các Tk: " + tk_no + "," + tk_co);
            else
                oBuilder.frmBrw.Title = SysFunc.Cat_Dau("Detail of account: " + tk_no + "," + tk_co);

            DataTable dt05 = dsGltca.Tables[1];
            oBuilder.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
            {
                Calculator = new ValueSummaryCalculator() { Value = JalroTra.StartupBase.M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:" },
                Key = "tcPstk",
                StringFormat = "{0}",
                SourceFieldName = "dien_giai"
            });

            oBuilder.frmBrw.LanguageID = "Gltca133Detail"; oBuilder.ShowDialog();
        }

        private static string LikeAny(SqlCommand cmd, string column, string accounts)
        {
            string[] items = accounts.Split(',');
            string[] parts = new string[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                string name = "@tk" + cmd.Parameters.Count;
                cmd.Parameters.Add(name, SqlDbType.VarChar).Value = items[i] + "%";
                parts[i] = column + " LIKE " + name;
            }
            return "(" + string.Join(" OR ", parts) + ")";
        }

        private string OtherAccounts(string tk, string type)
        {
            DataRow[] r;
            if (type == "CO") r = dtGltca.Select("tk_co <> '#' AND TRIM(tk_co) <> ''");
            else r = dtGltca.Select("tk_no <> '#' AND TRIM(tk_no) <> ''");
            object so_tk1, so_tk2;
            string stk1, stk2, stk;
            int iCount = 0;
            stk = "";
            foreach (DataRow dr in r)
            {
                so_tk1 = dr["tk_no"];
                so_tk2 = dr["tk_co"];
                if (so_tk1 == null || so_tk1 is DBNull)
                    so_tk1 = "";
                if (so_tk2 == null || so_tk2 is DBNull)
                    so_tk2 = "";
                iCount = 0;
                if (type == "CO")
                {
                    stk1 = so_tk1.ToString();
                    stk2 = so_tk2.ToString();
                }
                else
                {
                    stk1 = so_tk2.ToString();
                    stk2 = so_tk1.ToString();
                }
                var stk1_list = tk.Split(",".ToCharArray());
                foreach (string stk1_item in stk1_list)
                {
                    var stk2_list = stk1.Split(",".ToCharArray());
                    foreach (string stk2_item in stk2_list)
                    {
                        if (stk2_item.StartsWith(stk1_item))
                            iCount++;
                    }
                }
                if (iCount == stk1_list.Length)
                {
                    stk += "," + stk2.Trim();
                }
            }
            if (stk.Length == 0)
                return "";
            else
                return stk.Substring(1);
        }

        private void _browser_F7(object sender, EventArgs e)
        {
            ReportManager _rep = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString(), 0, NH_BC);
            DataSet ds = new DataSet();
            ds.Tables.Add(dtInfo.Copy());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGltca, "Table");
            DataRow[] printRows = dsGltca.Tables[0].Select("in_ck = 1");
            ds.Tables.Add(printRows.Length > 0 ? printRows.CopyToDataTable() : dsGltca.Tables[0].Clone());
            ds.Tables[1].TableName = "Table";
            _rep.Preview(ds);
        }

        #region Format funcition
        public static string FcCaption
        {
            get { if (JalroTra.StartupBase.M_LAN == "V") return "Ngoại tệ"; else return "FC"; }
        }
        public static string ReportTypeCaption
        {
            get { if (JalroTra.StartupBase.M_LAN == "V") return "Mẫu " + M_ma_nt0 + "/Ngoại tệ"; else return "Report form " + M_ma_nt0 + "/Fc"; }
        }
        public static string Bu_tru0
        {
            get { if (JalroTra.StartupBase.M_LAN == "V") return "Không"; else return "No"; }
        }
        public static string Bu_tru1
        {
            get { if (JalroTra.StartupBase.M_LAN == "V") return "Có"; else return "Yes"; }
        }
        public static string NumToString(object value)
        {
            if (value is DBNull || value == null)
                value = 0;
            decimal val = 0;
            if (!decimal.TryParse(value.ToString(), out val))
                val = 0;
            if (val < 0)
                return string.Format("({0})", (-val).ToString(M_Ip_Tien));
            else
                return string.Format("{0}", val.ToString(M_Ip_Tien));
        }
        public static string NumToStringFC(object value)
        {
            if (value is DBNull || value == null)
                value = 0;
            decimal val = 0;
            if (!decimal.TryParse(value.ToString(), out val))
                val = 0;
            if (val < 0)
                return string.Format("({0})", (-val).ToString(M_Ip_Tien_nt));
            else
                return string.Format("{0}", val.ToString(M_Ip_Tien_nt));
        }
        #endregion
    }
}
