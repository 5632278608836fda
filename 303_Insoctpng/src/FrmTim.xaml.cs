using System;
using System.Data;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmErrorLib;
using SmVoucherLib;

namespace Insoctpng
{
    /// <summary>
    /// Search of the vouchers (V_Tim): OK runs StartUp's load command (TransFilterCmd) with the
    /// filter typed here, lists what it finds and, on a pick, puts the found vouchers in DsTrans
    /// (row 0, the new-voucher slot, stays) and shows the one picked. The tables come in the
    /// order the load command returns them (header, detail, tax: _tableList), which is also the
    /// order of the detail-filter grid's clauses (GridSearch.arrStrFilter).
    /// </summary>
    public partial class FrmTim : Form
    {
        private readonly string filterId;

        public FrmTim(string _filterId, string _tableList)
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            filterId = _filterId;
            GridSearch.filterID = _filterId;
            GridSearch.tableList = _tableList;
            GridSearch.SysObj = StartupBase.SysObj;
        }

        private void FrmTim_Loaded(object sender, RoutedEventArgs e)
        {
            txtNgay_ct1.Value = StartupBase.SysObj.GetSysVar("M_NGAY_CT1");
            txtNgay_ct2.Value = StartupBase.SysObj.GetSysVar("M_NGAY_CT2");
            txtNgay_ct1.Focus();
        }

        private static string Quote(string value)
        {
            return "'" + value.Replace("'", "''") + "'";
        }

        private string GetPhFilterExpr()
        {
            string filter = "ma_dvcs = " + Quote(StartupBase.SysObj.M_ma_dvcs.Trim());
            filter += " AND ngay_ct BETWEEN '" + Convert.ToDateTime(txtNgay_ct1.Value).ToString("yyyyMMdd") + "' AND '" + Convert.ToDateTime(txtNgay_ct2.Value).ToString("yyyyMMdd") + "'";
            int soCtLen = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            if (txtSo_ct1.Text.Trim() != "") filter += " AND so_ct >= " + Quote(txtSo_ct1.Text.Trim().PadLeft(soCtLen, ' '));
            if (txtSo_ct2.Text.Trim() != "") filter += " AND so_ct <= " + Quote(txtSo_ct2.Text.Trim().PadLeft(soCtLen, ' '));
            if (txtMa_qs.Text.Trim() != "") filter += " AND ma_qs LIKE " + Quote(txtMa_qs.Text.Trim() + "%");
            if (txtMa_kh.Text.Trim() != "") filter += " AND ma_kh = " + Quote(txtMa_kh.Text.Trim());
            if (txtMa_nx.Text.Trim() != "") filter += " AND ma_nx LIKE " + Quote(txtMa_nx.Text.Trim() + "%");
            if (!SysFunc.CheckPermission(StartupBase.SysObj, SmDefine.ActionTask.View, StartupBase.Menu_Id))
                filter += " AND user_id0 = " + StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString();
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                filter += " AND " + GridSearch.arrStrFilter[0];
            return filter;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (txtNgay_ct1.Value == null || txtNgay_ct1.Value == DBNull.Value || txtNgay_ct2.Value == null || txtNgay_ct2.Value == DBNull.Value
                    || Convert.ToDateTime(txtNgay_ct1.Value) > Convert.ToDateTime(txtNgay_ct2.Value))
                {
                    ExMessageBox.Show(1555, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct1.Focus();
                    return;
                }
                StartupBase.SysObj.SetSysvar("M_NGAY_CT1", txtNgay_ct1.Value);
                StartupBase.SysObj.SetSysvar("M_NGAY_CT2", txtNgay_ct2.Value);

                // Must run before the filter expressions, which read the arrStrFilter it fills.
                GridSearch._GenerateSQLString();
                GridSearch.GrdSearch.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndAcceptChanges);
                StartUp.TransFilterCmd.Parameters["@PhFilter"].Value = GetPhFilterExpr();
                StartUp.TransFilterCmd.Parameters["@CtFilter"].Value = string.IsNullOrEmpty(GridSearch.arrStrFilter[1]) ? "1=1" : "1=1 AND " + GridSearch.arrStrFilter[1];
                StartUp.TransFilterCmd.Parameters["@GtFilter"].Value = GridSearch.arrStrFilter[2] ?? "";
                StartUp.TransFilterCmd.Parameters["@sl_ct"].Value = -1;
                DataSet ds = DataProvider.FillCommand(StartupBase.SysObj, StartUp.TransFilterCmd);
                if (ds.Tables[0].Rows.Count == 0)
                {
                    ExMessageBox.Show(1550, "Không có chứng từ nào như vậy! ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                FormView list = new FormView(StartupBase.SysObj, ds.Tables[0].DefaultView, ds.Tables[1].DefaultView,
                    StartUp.stringBrowse1, StartUp.stringBrowse2, "stt_rec");
                list.ListFieldSum = "t_tt_nt;t_tt";
                list.frmBrw.Title = Title + ": " + txtNgay_ct1.Text + " - " + txtNgay_ct2.Text;
                FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, list.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, 1);
                list.frmBrw.LanguageID = filterId + "_8";
                if (!list.ShowDialog2()) return;

                string stt_rec = ((list.DataGrid.DataSource as DataView)[(list.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItemIndex]["stt_rec"]).ToString();
                DataSet dsTrans = StartUpTrans.DsTrans;
                for (int i = dsTrans.Tables[0].Rows.Count - 1; i >= 1; i--)
                    dsTrans.Tables[0].Rows.RemoveAt(i);
                for (int t = 1; t < dsTrans.Tables.Count && t < ds.Tables.Count; t++)
                {
                    dsTrans.Tables[t].Rows.Clear();
                    foreach (DataRow row in ds.Tables[t].Rows) dsTrans.Tables[t].ImportRow(row);
                }
                foreach (DataRow row in ds.Tables[0].Rows) dsTrans.Tables[0].ImportRow(row);

                for (int i = 1; i < dsTrans.Tables[0].Rows.Count; i++)
                    if (dsTrans.Tables[0].Rows[i]["stt_rec"].ToString() == stt_rec) FrmInsoctpng.iRow = i;
                string rowFilter = "stt_rec= '" + stt_rec.Replace("'", "''") + "'";
                for (int t = 0; t < dsTrans.Tables.Count && t < 3; t++)
                    dsTrans.Tables[t].DefaultView.RowFilter = rowFilter;
                Close();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}
