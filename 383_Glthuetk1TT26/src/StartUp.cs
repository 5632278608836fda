using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using SmReport;

namespace Glthuetk1TT26
{
    /// <summary>
    /// The VAT return (01/GTGT, TT26), after its TT119 sibling's StartUp: the filter window gives
    /// the months Ky1..Ky2 of the year Nam and the supplement number; the menu command's
    /// store_proc computes the declaration lines into dtGlthuetk1tt26, shown in a FormBrowse
    /// (F4 exports the HTKK XML through Glthuetk1nAF4, F7 prints, Ctrl+R computes again).
    /// </summary>
    public class StartUp : StartupBase
    {
        static DataRow drCommandInfo;
        static DataSet dsGlthuetk1tt26;
        static DataTable dtInfo;
        static SqlCommand cmdQuery;
        static FormBrowse oBrowse;

        public static DataTable dtGlthuetk1tt26;
        public static int Nam, Ky1, Ky2;
        public static int nLanbosung = 0;
        public static string ma_nganh = "";
        public static string ten_nganh = "";
        public static string K_XML = "";
        public static string M_VERSION_HTKK = "";
        public static string M_VER_HTKK_NEW = "";

        public override void Run()
        {
            Namespace = "Glthuetk1TT26";
            try
            {
                drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;
                K_XML = SysObj.GetOption("K_XML").ToString();
                M_VERSION_HTKK = SysObj.GetOption("M_VERSION_HTKK").ToString();
                M_VER_HTKK_NEW = SysObj.GetOption("M_VER_HTKK_NEW").ToString();

                DataTable dtFilter = new DataTable("Filter");
                dtFilter.Columns.Add("ky1", typeof(int));
                dtFilter.Columns.Add("ky2", typeof(int));
                dtFilter.Columns.Add("nam", typeof(int));
                dtFilter.Columns.Add("lan_bs", typeof(int));
                dtFilter.Rows.Add(DateTime.Now.Month, DateTime.Now.Month, DateTime.Now.Year, 0);

                Glthuetk1nALoc frm = new Glthuetk1nALoc();
                frm.DisplayLanguage = M_LAN;
                frm.DataContext = dtFilter;
                frm.BindingSysObj = SysObj;
                frm.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Title" : "Title2"].ToString());
                LorlaNor.SysFunc.LoadIcon(frm);
                if (!frm.ShowDialog()) return;

                Ky1 = Convert.ToInt32(dtFilter.Rows[0]["ky1"]);
                Ky2 = Convert.ToInt32(dtFilter.Rows[0]["ky2"]);
                Nam = Convert.ToInt32(dtFilter.Rows[0]["nam"]);
                nLanbosung = Convert.ToInt32(dtFilter.Rows[0]["lan_bs"]);

                cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
                cmdQuery.CommandType = CommandType.StoredProcedure;
                cmdQuery.Parameters.Add("@Period1", SqlDbType.Int).Value = Ky1;
                cmdQuery.Parameters.Add("@Year1", SqlDbType.Int).Value = Nam;
                cmdQuery.Parameters.Add("@Period2", SqlDbType.Int).Value = Ky2;
                cmdQuery.Parameters.Add("@Year2", SqlDbType.Int).Value = Nam;
                cmdQuery.Parameters.Add("@Ma_Dvcs", SqlDbType.VarChar).Value = frm.txtMaDVCS.Text.Trim();
                string advance = frm.AdvanceFilter;
                if (!string.IsNullOrEmpty(advance) && advance.IndexOf("1=1") == -1)
                    cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = advance;

                dsGlthuetk1tt26 = SysObj.ExcuteReader(cmdQuery);
                if (dsGlthuetk1tt26 == null || dsGlthuetk1tt26.Tables.Count == 0) return;
                dtGlthuetk1tt26 = dsGlthuetk1tt26.Tables[0];

                dtInfo = new DataTable("tblInfo");
                dtInfo.Columns.Add("ngay_ctbd", typeof(DateTime));
                dtInfo.Columns.Add("ngay_ct", typeof(DateTime));
                dtInfo.Columns.Add("ten_gd");
                dtInfo.Columns.Add("ten_ktt");
                dtInfo.Columns.Add("bosunglan");
                dtInfo.Columns.Add("M_MST");
                dtInfo.Columns.Add("M_DIA_CHI");
                dtInfo.Columns.Add("M_DIA_CHI2");
                dtInfo.Columns.Add("M_TINH_THANH");
                dtInfo.Columns.Add("M_QUAN_HUYEN");
                dtInfo.Columns.Add("M_PHONE");
                dtInfo.Columns.Add("M_FAX");
                dtInfo.Columns.Add("M_EMAIL");
                // Rows 5 and 6 of the registration info hold the two address lines; when they are
                // missing the address stays empty.
                string diaChi = "", diaChi2 = "";
                try
                {
                    DataTable rd = SysObj.GetRegInfo();
                    diaChi = rd.Rows[5]["content"].ToString();
                    diaChi2 = rd.Rows[6]["content"].ToString();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
                dtInfo.Rows.Add(LorlaNor.NgayTC.StartOfPeriod(Nam, Ky1), LorlaNor.NgayTC.EndOfPeriod(Nam, Ky2),
                    SysObj.GetOption("M_TEN_GD").ToString(), SysObj.GetOption("M_TEN_KTT").ToString(), nLanbosung,
                    SysObj.GetOption("M_MA_THUE").ToString(), diaChi, diaChi2,
                    SysObj.GetOption("M_TINH_THANH").ToString(), SysObj.GetOption("M_QUAN_HUYEN").ToString(),
                    SysObj.GetOption("M_PHONE").ToString(), SysObj.GetOption("M_FAX").ToString(), SysObj.GetOption("M_EMAIL").ToString());

                string keys = drCommandInfo[M_LAN == "V" ? "Vbrowse1" : "Ebrowse1"].ToString().Split('|')[0];
                oBrowse = new FormBrowse(SysObj, dtGlthuetk1tt26.DefaultView, keys);
                oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
                oBrowse.frmBrw.DisplayLanguage = M_LAN;
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "Title" : "Title2"].ToString().Trim());
                oBrowse.frmBrw.LanguageID = "Glthuetk1TT26Browse";
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>Opens the HTKK XML export of the declaration.</summary>
        void oBrowse_F4(object sender, EventArgs e)
        {
            Glthuetk1nAF4 frm = new Glthuetk1nAF4();
            frm.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo[M_LAN == "V" ? "bar" : "bar2"].ToString().Trim());
            frm.ShowDialog();
        }

        /// <summary>Prints the declaration: the header table and the lines as the grid filters them, under their own name.</summary>
        void oBrowse_F7(object sender, EventArgs e)
        {
            DataSet dsSource = new DataSet();
            dsSource.Tables.Add(dtInfo.Copy());
            dsSource.Tables.Add(dtGlthuetk1tt26.DefaultView.ToTable());
            new ReportManager(SysObj, drCommandInfo["rep_file"].ToString()).Preview(dsSource);
        }

        /// <summary>Computes the declaration again with the same filter.</summary>
        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet ds = SysObj.ExcuteReader(cmdQuery);
            if (ds == null || ds.Tables.Count == 0) return;
            dsGlthuetk1tt26 = ds;
            dtGlthuetk1tt26 = ds.Tables[0];
            oBrowse.DataGrid.DataSource = dtGlthuetk1tt26.DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }
    }
}
