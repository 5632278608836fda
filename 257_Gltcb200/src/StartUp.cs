using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;

namespace Gltcb200
{
    /// <summary>
    /// Balance sheet (Gltcb200): the filter GltcbLoc picks the date, the period kind, the unit and
    /// the template; the command's store_proc computes the lines and the browse shows them. F4
    /// writes the HTKK file (GltcbF4), F7 prints (GltcbIn), Ctrl+R runs the query again and Ctrl+L
    /// opens the filter again (its OK then calls GenSql and oBrowse_CTRL_R). The same shape as
    /// the TT133 version's StartUp (109_Gltcb133) and the family's GenSql/XuLy pattern, with its
    /// balance check and in_ck = 1 lines in the browse and the print.
    /// </summary>
    public class StartUp : StartupBase
    {
        public static DataSet dsGltcb;
        public static DataRow drCommandInfo;
        public static DataTable dtInfo;
        public static DataTable dtGltcb;
        static DataTable dtFilter;
        static SqlCommand cmdQuery;
        static string[] sFieldArrays;
        public static string M_ma_nt0 = "VND";
        public static string M_VERSION_HTKK = "";
        public static DateTime Ngay_ct;
        public static DateTime dNgay_ct1;
        public static string TemplateFields = "";
        public static string K_XML = "";
        public static string M_TT_QD = "";
        public static string NH_BC = "";
        public static string Mau_bc = "";
        /// <summary>
        /// Codes of the total-assets and total-liabilities lines for the balance check; the
        /// template's tt_qd ("...:270/440") can override them.
        /// </summary>
        string sTong_ts = "270", sTong_nv = "440";

        GltcbLoc filter;
        FormBrowse oBrowse;

        public override void Run()
        {
            Namespace = "Gltcb200";
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;

            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_VERSION_HTKK = SysObj.GetOption("M_VER_HTKK_NEW").ToString();
            K_XML = SysObj.GetOption("K_XML").ToString();
            Ngay_ct = DateTime.Now.Date;

            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct", typeof(DateTime)));
            dtInfo.Columns.Add("kieu_in");
            dtInfo.Columns.Add("kieu_ngay");
            dtInfo.Columns.Add("pagenum");

            dtFilter = new DataTable("Filter");
            dtFilter.Columns.Add(new DataColumn("ngay_ct", typeof(DateTime)));
            dtFilter.Columns.Add(new DataColumn("mau_bc", typeof(int)));
            dtFilter.Columns.Add(new DataColumn("chon_mau", typeof(string)));
            dtFilter.Rows.Add(Ngay_ct, 1, "Gltcb200");

            sFieldArrays = drCommandInfo[M_LAN == "V" ? "Vbrowse1" : "Ebrowse1"].ToString().Split('|');
            TemplateFields = sFieldArrays.Length > 2 ? sFieldArrays[2] : "";

            filter = new GltcbLoc();
            filter.DisplayLanguage = M_LAN;
            filter.DataContext = dtFilter;
            filter.BindingSysObj = SysObj;
            filter.Xuly = this;
            filter.txtNgay_ct2.Value = Ngay_ct;
            filter.cbmau_bc.ItemsSource = new string[] { "Mẫu " + M_ma_nt0, M_LAN == "V" ? "Mẫu ngoại tệ" : "Foreign currency" };
            filter.cbmau_bc.SelectedIndex = 0;
            filter.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Bar" : "Bar2"].ToString());
            SysFunc.LoadIcon(filter);
            if (!filter.ShowDialog()) return;

            GenSql();
            dsGltcb = SysObj.ExcuteReader(cmdQuery);
            if (dsGltcb == null || dsGltcb.Tables.Count == 0) return;
            dtGltcb = dsGltcb.Tables[0];
            dsGltcb.Tables.Add(dtFilter);

            // Total assets must equal total liabilities, now and at the earlier date (tien,
            // tien0); the first line whose ma_so starts with each code is compared.
            string[] arrListStr = M_TT_QD.Split(':');
            if (arrListStr.Length > 1)
            {
                string[] arrRow = arrListStr[1].Split('/');
                if (arrRow.Length > 1)
                {
                    sTong_ts = arrRow[0].Trim();
                    sTong_nv = arrRow[1].Trim();
                }
            }
            DataRow[] drTS = dtGltcb.Select("ma_so LIKE '" + sTong_ts + "%'");
            DataRow[] drNV = dtGltcb.Select("ma_so LIKE '" + sTong_nv + "%'");
            if (drTS.Any() && drNV.Any())
            {
                if ((decimal)drTS[0]["tien"] != (decimal)drNV[0]["tien"] || (decimal)drTS[0]["tien0"] != (decimal)drNV[0]["tien0"])
                    ExMessageBox.Show(2270, SysObj, "Tổng tài sản không bằng tổng nguồn vốn!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            string browse = M_LAN == "V" ? (filter.cbmau_bc.SelectedIndex > 0 ? "Vbrowse2" : "Vbrowse1") : (filter.cbmau_bc.SelectedIndex > 0 ? "Ebrowse2" : "Ebrowse1");
            sFieldArrays = drCommandInfo[browse].ToString().Split('|');
            dtGltcb.DefaultView.Sort = "stt, ma_so";
            oBrowse = new FormBrowse(SysObj, dtGltcb.DefaultView, sFieldArrays[0]);
            oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
            SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = M_LAN;
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Bar" : "Bar2"].ToString().Trim());
            // Only the lines with in_ck = 1 are shown.
            RecordFilter recordFilter = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
            recordFilter.Conditions.Add(new Infragistics.Windows.Controls.ComparisonCondition(Infragistics.Windows.Controls.ComparisonOperator.Equals, 1));
            oBrowse.frmBrw.LanguageID = "Gltcb200Browse";
            oBrowse.ShowDialog();
        }

        /// <summary>
        /// Builds the report query from the filter: the date, the period start that the period
        /// kind gives (1, 2, 3, 4: 1, 3, 6, 12 months), the template, the unit and the advanced
        /// filter, and the print info row.
        /// </summary>
        public void GenSql()
        {
            Ngay_ct = Convert.ToDateTime(filter.txtNgay_ct2.Value).Date;
            int months = 0;
            switch (filter.txtKyBc.Text.Trim())
            {
                case "1": months = 1; break;
                case "2": months = 3; break;
                case "3": months = 6; break;
                case "4": months = 12; break;
            }
            dNgay_ct1 = months > 0 ? GetBeginPeriod(months, Ngay_ct) : DateTime.Now;
            Mau_bc = dtFilter.Rows[0]["chon_mau"].ToString().Trim();

            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.CommandTimeout = 0;
            cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = dNgay_ct1;
            cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = Ngay_ct;
            cmdQuery.Parameters.Add("@Mau", SqlDbType.VarChar).Value = Mau_bc;
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = filter.txtMaDVCS.Text.Trim().Replace("_", "[_]") + "%";
            string advance = filter.AdvanceFilter;
            if (!string.IsNullOrEmpty(advance) && advance.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = advance;

            dtInfo.Rows.Clear();
            dtInfo.Rows.Add(Ngay_ct, 1, filter.txtKyBc.Text, "0");
        }

        /// <summary>
        /// First day of the period of nMonthForward months, counted from the fiscal year start,
        /// that holds Ngay_ct.
        /// </summary>
        public DateTime GetBeginPeriod(int nMonthForward, DateTime ngay_ct)
        {
            DateTime dbTo = NgayTC.GetStartDate(ngay_ct);
            DateTime dbFrom = dbTo.AddMonths(nMonthForward).AddDays(-1);
            while (ngay_ct.CompareTo(dbTo) < 0 || ngay_ct.CompareTo(dbFrom) > 0)
            {
                dbTo = dbTo.AddMonths(nMonthForward);
                dbFrom = dbTo.AddMonths(nMonthForward).AddDays(-1);
            }
            return dbTo;
        }

        /// <summary>
        /// Runs the query again and keeps the row filter and the active row.
        /// </summary>
        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet temp = SysObj.ExcuteReader(cmdQuery);
            if (dsGltcb == null || temp == null || temp.Tables.Count == 0) return;
            string currentFilter = dtGltcb.DefaultView.RowFilter;
            int index = oBrowse.ActiveRecord == null ? 0 : oBrowse.ActiveRecord.Index;
            dsGltcb.Tables.Remove(dtFilter);
            temp.Tables.Add(dtFilter);
            dsGltcb = temp;
            dtGltcb = dsGltcb.Tables[0];
            dtGltcb.DefaultView.Sort = "stt, ma_so";
            dtGltcb.DefaultView.RowFilter = currentFilter;
            oBrowse.DataGrid.DataSource = dtGltcb.DefaultView;
            if (index < oBrowse.DataGrid.Records.Count)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }

        void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            filter.isFirstLoad = false;
            filter.ShowDialog();
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            GltcbF4 frm = new GltcbF4();
            frm.Title = SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Bar" : "Bar2"].ToString().Trim());
            frm.ShowDialog();
        }

        void oBrowse_F7(object sender, EventArgs e)
        {
            GltcbIn frm = new GltcbIn();
            DataSet temp = new DataSet();
            temp.Tables.Add(dtInfo.Copy());
            // Only the lines with in_ck = 1 are printed, as the grid shows them.
            DataRow[] printRows = dtGltcb.DefaultView.ToTable().Select("in_ck = 1");
            DataTable table = printRows.Length > 0 ? printRows.CopyToDataTable() : dtGltcb.Clone();
            table.TableName = "Table";
            temp.Tables.Add(table);
            frm.DsPrint = temp;
            frm.ShowDialog();
        }
    }
}
