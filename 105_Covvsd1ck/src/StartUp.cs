using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using SmReport;

namespace Covvsd1ck
{
    /// <summary>
    /// Entry of the report: Run opens the filter window FrmCOVVSD1CK; its OK calls
    /// CallGridCOVVSD1CK, which runs the menu command's store_proc and shows the result in a
    /// FormBrowse (F7 prints, Ctrl+L reopens the filter, Ctrl+R refreshes with it).
    /// </summary>
    public class StartUp : StartupBase
    {
        public static FormBrowse oBrowse;
        public static int kindStyleReport = -1;
        public static FrmCOVVSD1CK _frmCOVVSD1CK;
        private static bool browseClosed;
        public static string tableList = "v_dmvv";
        public static DataRow commandInfo;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        static SqlCommand cmd = new SqlCommand();
        public static DataSet dsReport = new DataSet();

        public override void Run()
        {
            StartupBase.Namespace = "Covvsd1ck";
            try
            {
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                commandInfo = SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);
                if (commandInfo != null)
                {
                    _frmCOVVSD1CK = new FrmCOVVSD1CK();
                    browseClosed = false;
                    _frmCOVVSD1CK.Title = SysFunc.Cat_Dau(commandInfo[M_LAN == "V" ? "bar" : "bar2"].ToString());
                    _frmCOVVSD1CK.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Runs store_proc with the filter values as parameters. mau_nt picks the column set and
        /// print layout: false the VND one (1), true the foreign-currency one (2). dau_cuoi goes
        /// to the header table the print reads.
        /// </summary>
        public static void CallGridCOVVSD1CK(bool isFirstLoad, string loai, int dau_cuoi, object EndDate, string strFilter, string strCondition, bool mau_nt)
        {
            kindStyleReport = mau_nt ? 2 : 1;
            string iCommand_zone = fieldShow(kindStyleReport);
            string date = EndDate == null || string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);

            if (isFirstLoad)
            {
                cmd = new SqlCommand("Exec " + commandInfo["store_proc"] + " @date, @filter, @condition, @loai");
                cmd.Parameters.Add("@date", SqlDbType.VarChar).Value = date;
                cmd.Parameters.Add("@filter", SqlDbType.NVarChar).Value = strFilter;
                cmd.Parameters.Add("@condition", SqlDbType.NVarChar).Value = strCondition;
                cmd.Parameters.Add("@loai", SqlDbType.VarChar).Value = loai;
                dsReport = StartupBase.SysObj.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbDetail";
                dsReport.Tables.Add(CreateTableInfo(_frmCOVVSD1CK.txtTaiKhoan.Text, _frmCOVVSD1CK.tblTen_tk.Text, Convert.ToDateTime(EndDate).Date.ToShortDateString(), dau_cuoi.ToString()));

                oBrowse = new FormBrowse(StartupBase.SysObj, dsReport.Tables[0].DefaultView, iCommand_zone);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo[M_LAN == "V" ? "bar" : "bar2"].ToString());
                oBrowse.frmBrw.LanguageID = "Covvsd1ck_0";
                oBrowse.ShowDialog();
                browseClosed = true;
                _frmCOVVSD1CK.Close();
            }
            else
            {
                cmd.Parameters["@date"].Value = date;
                cmd.Parameters["@filter"].Value = strFilter;
                cmd.Parameters["@condition"].Value = strCondition;
                cmd.Parameters["@loai"].Value = loai;
                DataTable tbInfo = CreateTableInfo(_frmCOVVSD1CK.txtTaiKhoan.Text, _frmCOVVSD1CK.tblTen_tk.Text, Convert.ToDateTime(EndDate).Date.ToShortDateString(), dau_cuoi.ToString());
                dsReport = StartupBase.SysObj.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbDetail";
                dsReport.Tables.Add(tbInfo);

                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout fLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, iCommand_zone, dsReport.Tables[0]);
                oBrowse.DataGrid.FieldLayouts.Add(fLayout);
                SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, iCommand_zone);
                oBrowse.DataGrid.DataSource = dsReport.Tables[0].DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
        }

        /// <summary>Shows the filter window again; its OK then refreshes the open browse.</summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmCOVVSD1CK.isFirstLoad = false;
            _frmCOVVSD1CK.Visibility = Visibility.Visible;
            _frmCOVVSD1CK.txtTaiKhoan.IsFocus = true;
            _frmCOVVSD1CK.Closing += delegate(object ss, CancelEventArgs ee)
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmCOVVSD1CK.Visibility = Visibility.Hidden;
            };
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridCOVVSD1CK(false, _frmCOVVSD1CK.txtLoai.Text.Trim(), 1, _frmCOVVSD1CK.txtDenNgay.Value, _frmCOVVSD1CK.getFilter(), _frmCOVVSD1CK.getCondition(), bool.Parse(_frmCOVVSD1CK.cbMau_bc.Value.ToString()));
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            DataSet ds_F7 = dsReport.Copy();
            ReportManager oLocation = new ReportManager(StartupBase.SysObj, commandInfo["rep_file"].ToString().Trim(), kindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref ds_F7, "tbDetail");
            oLocation.Preview(ds_F7);
        }

        /// <summary>The one-row header table the print reads (account, its name, date, money masks).</summary>
        public static DataTable CreateTableInfo(string ma_tk, string ten_tk, object ngay, string dau_cuoi)
        {
            DataTable table = new DataTable("tbInfo");
            table.Columns.Add(new DataColumn("tk", typeof(string)) { DefaultValue = ma_tk.Trim() });
            table.Columns.Add(new DataColumn("ten_tk", typeof(string)) { DefaultValue = ten_tk.Trim() });
            table.Columns.Add(new DataColumn("ngay_ct2", typeof(string)) { DefaultValue = ngay });
            table.Columns.Add(new DataColumn("M_IP_TIEN", typeof(string)) { DefaultValue = M_IP_TIEN });
            table.Columns.Add(new DataColumn("M_IP_TIEN_NT", typeof(string)) { DefaultValue = M_IP_TIEN_NT });
            table.Columns.Add(new DataColumn("DC", typeof(string)) { DefaultValue = dau_cuoi });
            table.Rows.Add(table.NewRow());
            return table;
        }

        /// <summary>The browse columns: the command's [V|E]browse1 or 2 by language, up to its first '|'.</summary>
        public static string fieldShow(int kindReport)
        {
            string column = (SysObj.GetOption("M_LAN").ToString().ToUpper() == "V" ? "Vbrowse" : "Ebrowse") + kindReport;
            return commandInfo[column].ToString().Split('|')[0];
        }
    }
}
