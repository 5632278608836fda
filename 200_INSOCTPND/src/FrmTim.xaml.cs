using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmDefine;
using SmErrorLib;
using SmReport;
using SmVoucherLib;

namespace INSOCTPND
{
    /// <summary>
    /// Search window (V_Tim) after the family's FrmTim (636_INCTPXE): the filter goes into
    /// StartUp.TransFilterCmd, the vouchers found are shown in a FormView and replace those of the
    /// window, which then shows the one picked.
    /// </summary>
    public partial class FrmTim : FormFilter
    {
        public FrmTim(string _filterID, string _tableList)
        {
            this.InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
            this.GridSearch.SysObj = StartupBase.SysObj;
            this.GridSearch.filterID = _filterID;
            this.GridSearch.tableList = _tableList;
            this.Title = LorlaNor.SysFunc.Cat_Dau(Title);
        }

        private void FrmTim_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }

        private void FrmTim_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtloc_nsd.Value = StartUpTrans.DmctInfo["m_loc_nsd"] == DBNull.Value ? 0 : StartUpTrans.DmctInfo["m_loc_nsd"];
            this.txtNgay_ct1.Value = (DateTime)StartupBase.SysObj.GetSysVar("M_ngay_ct1");
            this.txtNgay_ct2.Value = (DateTime)StartupBase.SysObj.GetSysVar("M_ngay_ct2");
            this.txtMaDVCS.SearchInit();
            txtMaDVCS_LostFocus(null, null);
            this.txtSo_ct1.Focus();
        }

        /// <summary>
        /// The header filter: dates as yyyyMMdd, numbers padded to the so_ct width, quotes doubled.
        /// </summary>
        private string GetPhFilterExpr()
        {
            int so_ct_length = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            string strFilter = "1=1 ";
            if (!string.IsNullOrEmpty(this.txtNgay_ct1.Text))
                strFilter += " and ngay_ct >= '" + this.txtNgay_ct1.dValue.ToString("yyyyMMdd") + "'";
            if (!string.IsNullOrEmpty(this.txtNgay_ct2.Text))
                strFilter += " and ngay_ct <= '" + this.txtNgay_ct2.dValue.ToString("yyyyMMdd") + "'";
            if (!string.IsNullOrEmpty(this.txtSo_ct1.Text))
                strFilter += " and so_ct >= '" + this.txtSo_ct1.Text.Trim().PadLeft(so_ct_length, ' ').Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(this.txtSo_ct2.Text))
                strFilter += " and so_ct <= '" + this.txtSo_ct2.Text.Trim().PadLeft(so_ct_length, ' ').Replace("'", "''") + "'";
            if (Convert.ToInt16(this.txtloc_nsd.Value) == 1)
                strFilter += " and [user_id] = " + StartUpTrans.M_User_Id;
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
                strFilter += " and ma_dvcs LIKE '" + this.txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            if (!LorlaNor.SysFunc.CheckPermission(StartupBase.SysObj, ActionTask.View, StartupBase.Menu_Id))
                strFilter += " and user_id0 = " + StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString();
            if (!string.IsNullOrEmpty(this.GridSearch.arrStrFilter[0]))
                strFilter += " and " + this.GridSearch.arrStrFilter[0];
            return strFilter;
        }

        private string GetCtFilterExpr()
        {
            string strFilter = " 1=1 ";
            if (!string.IsNullOrEmpty(this.GridSearch.arrStrFilter[1]))
                strFilter += " and " + this.GridSearch.arrStrFilter[1];
            return strFilter;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!IsHopLe()) return;

                StartupBase.SysObj.SetSysvar("M_ngay_ct1", txtNgay_ct1.dValue);
                StartupBase.SysObj.SetSysvar("M_ngay_ct2", txtNgay_ct2.dValue);

                this.GridSearch._GenerateSQLString();
                ((DataPresenterBase)this.GridSearch.GrdSearch).ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

                StartUp.TransFilterCmd.Parameters["@PhFilter"].Value = GetPhFilterExpr();
                StartUp.TransFilterCmd.Parameters["@CtFilter"].Value = GetCtFilterExpr();
                StartUp.TransFilterCmd.Parameters["@GtFilter"].Value = "1=1";
                StartUp.TransFilterCmd.Parameters["@sl_ct"].Value = 0;
                DataSet dsTam = DataProvider.FillCommand(StartupBase.SysObj, StartUp.TransFilterCmd);

                int count = dsTam.Tables[0].Rows.Count;
                if (count == 0)
                {
                    ExMessageBox.Show(1380, StartupBase.SysObj, "Không có chứng từ nào như vậy ! ", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                decimal sum = dsTam.Tables[0].AsEnumerable().Sum(p => p.Field<decimal?>("t_tien") ?? 0);
                decimal sum_nt = dsTam.Tables[0].AsEnumerable().Sum(p => p.Field<decimal?>("t_tien_nt") ?? 0);
                ExMessageBox.Show(1375, StartupBase.SysObj, "Có [" + count + "] chứng từ. Tổng phát sinh  [" + sum_nt.ToString(StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString()) + "] / [" + sum.ToString(StartupBase.SysObj.GetOption("M_IP_TIEN").ToString()) + "]", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                string[] browse = (StartUpTrans.M_LAN.Equals("V") ? StartUpTrans.CommandInfo["Vbrowse2"].ToString() : StartUpTrans.CommandInfo["Ebrowse2"].ToString()).Split('|');
                FormView frmGl = new FormView(StartupBase.SysObj, dsTam.Tables[0].DefaultView, dsTam.Tables[1].DefaultView, browse[0], browse[1], "stt_rec");
                frmGl.frmBrw.Title = StartUp.M_Tilte + (StartUpTrans.M_LAN.Equals("V") ? ". Ky " : ". Period ") + this.txtNgay_ct1.Text + " - " + this.txtNgay_ct2.Text;
                frmGl.ListFieldSum = "t_tien_nt;t_tien";
                FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, frmGl.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, 1);
                frmGl.frmBrw.LanguageID = "INSOCTPND_5";
                frmGl.ShowDialog();

                // The vouchers found replace those of the window; the blank row 0 stays.
                StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString());
                for (int i = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1; i >= 1; i--)
                    StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(i);
                StartUpTrans.DsTrans.Tables[1].Rows.Clear();
                foreach (DataRow r in dsTam.Tables[0].Rows)
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(r.ItemArray);
                foreach (DataRow r in dsTam.Tables[1].Rows)
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(r.ItemArray);
                StartUpTrans.DsTrans.AcceptChanges();

                int idform = 0;
                if (frmGl.DataGrid.ActiveRecord != null)
                    idform = Math.Max(0, (frmGl.DataGrid.ActiveRecord as DataRecord).DataItemIndex);
                string stt_rec = (frmGl.DataGrid.DataSource as DataView)[idform]["stt_rec"].ToString();
                FrmINSOCTPND.iRow = idform + 1;
                StartUp.DataFilter(stt_rec);
                this.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private bool IsHopLe()
        {
            if (string.IsNullOrEmpty(this.txtNgay_ct1.Text) || !this.txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(1385, StartupBase.SysObj, "Hãy nhập từ ngày !", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtNgay_ct1.Focus();
                return false;
            }
            if (string.IsNullOrEmpty(this.txtNgay_ct2.Text) || !this.txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(1390, StartupBase.SysObj, "Hãy nhập đến ngày !", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtNgay_ct2.Focus();
                return false;
            }
            return true;
        }

        private void txtMaDVCS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtMaDVCS.RowResult != null)
                this.lblTenDVCS.Text = StartUpTrans.M_LAN.ToUpper().Equals("V") ? this.txtMaDVCS.RowResult["ten_dvcs"].ToString() : this.txtMaDVCS.RowResult["ten_dvcs2"].ToString();
            else
                this.lblTenDVCS.Text = "";
        }

        private void txtloc_nsd_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtloc_nsd.Text.Trim() == "")
                this.txtloc_nsd.Value = 1;
        }
    }
}
