/*
 * Shows a dialog that filters vouchers by number and date range and returns one chosen voucher's
 * header and detail rows to the caller. The caller sets ngay_ct and so_ct before showing it, and
 * the Loaded handler copies so_ct into the number box. On confirm, GenKey builds a filter string
 * and btnNhan_Click passes it to StartUp.LoadPN, which returns header rows in table 0 and detail
 * rows in table 1. A single match on a typed number is taken directly; otherwise a FormView browse
 * lets the user pick, and the picked voucher's rows are copied into tbPH and tbCT.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using System.Windows.Input;
using COSXLT.COCTDC1.Properties;
using Infragistics.Windows.Controls;
using SmErrorLib;
using SmVoucherLib;

namespace COSXLT.COCTDC1
{
    public partial class FrmINCTPXE_LocPN : JalroTra.Form
    {
        /// <summary>
        /// True once the confirm handler finishes without an exception, even when no voucher was
        /// chosen; false after Escape. Callers should also test tbPH for null.
        /// </summary>
        public bool isOk;
        /// <summary>
        /// Caller-supplied upper bound, compared as text against ngay_ct in the filter.
        /// </summary>
        public string ngay_ct = string.Empty;
        public string so_ct = string.Empty;
        /// <summary>
        /// Results: tbPH holds the one chosen header row and tbCT its detail rows; both stay null
        /// when nothing is chosen.
        /// </summary>
        public DataTable tbCT, tbPH;
        public FrmINCTPXE_LocPN()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(FrmCopy_Loaded);
            LorlaNor.SysFunc.LoadIcon(this);
        }

        private void FrmCopy_Loaded(object sender, RoutedEventArgs e)
        {
            Title = LorlaNor.SysFunc.Cat_Dau(Title);
            txtso_ct.Text = so_ct;
            txtso_ct.Focus();
        }

        /// <summary>
        /// Each condition present is joined with AND. For example, with ngay_ct empty, number
        /// "PN01" and no dates, the result is " so_ct LIKE 'PN01'". Single quotes in text are
        /// doubled, and picker dates are written as yyyyMMdd.
        /// </summary>
        private string GenKey()
        {
            string key = "";
            if(!string.IsNullOrEmpty(ngay_ct))
            {
                key = key + " ngay_ct <= '" + ngay_ct.Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtso_ct.Text.Trim()))
            {
                if (!string.IsNullOrEmpty(key))
                {
                    key += " AND ";
                }
                // The typed text goes into LIKE as is, so any wildcards the user types take
                // effect; without them this is an exact match.
                key = key + " so_ct LIKE '" + txtso_ct.Text.Trim().Replace("'", "''") + "'";
            }
            if (txtNgay_ct_Tu.Value != null)
            {
                if (!string.IsNullOrEmpty(key))
                {
                    key += " AND ";
                }
                key = key + " ngay_ct >= '" + string.Format("{0:yyyyMMdd}", txtNgay_ct_Tu.dValue) + "'";
            }
            if (txtNgay_ct_Den.Value != null)
            {
                if (!string.IsNullOrEmpty(key))
                {
                    key += " AND ";
                }
                key = key + " ngay_ct <= '" + string.Format("{0:yyyyMMdd}", txtNgay_ct_Den.dValue) + "'";
            }
            if (string.IsNullOrEmpty(key))
            {
                // With no condition the filter matches every voucher.
                key = " 1=1 ";
            }
            return key;
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cleared first so results from an earlier click are never handed back.
                tbCT = null;
                tbPH = null;
                DataSet ds = StartUp.LoadPN(GenKey());
                // One row for a typed number skips the browse; Copy gives result tables that keep
                // both schema and rows.
                if (ds.Tables[0].Rows.Count == 1 && !string.IsNullOrEmpty(txtso_ct.Text.Trim()))
                {
                    tbPH = ds.Tables[0].Copy();
                    tbCT = ds.Tables[1].Copy();
                    so_ct = txtso_ct.Text.Trim();
                }
                else
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        #region --- Setup Form Edit ---
                        // Grid layout strings for header and detail columns, picked by
                        // StartUpTrans.M_LAN and passed unchanged to FormView.
                        string strFormatPH = StartUpTrans.M_LAN.Equals("V")
                            ? "ngay_ct:FL:100:h=Ngày c.từ:D;so_ct:FL:70:h=Số c.từ;ma_kh:100:h=Mã khách;ten_kh:180:h=Tên khách;dia_chi:180:h=Ðịa chỉ;dien_giai:225:h=Diễn giải;ma_nx:100:h=Mã nx;ma_nt:100:h=Mã nt;ty_gia:130:h=Tỷ giá:R;t_thue_nt:130:h=Tiền thuế n.tệ:N1;t_thue:130:h=Tiền thuế:N0;tk_thue_no:80:h=Tk thuế;t_so_luong:130:h=Số lượng:Q;t_tien_nt:130:h=Tiền n.tệ:N1;t_tien:130:h=Tiền:N0;t_tien_nt0:130:h=Tiền mua n.tệ:N1;t_tien0:130:h=Tiền mua:N0;t_cp_nt:130:h=Tổng chi phí n.tệ:N1;t_cp:130:h=Tổng chi phí:N0"
                            : "ngay_ct:FL:100:h=Date of voucher:D;so_ct:FL:70:h=Number of voucher;ma_kh:100:h=Mã khách;ten_kh:180:h=Customer name;dia_chi:180:h=Address;dien_giai:225:h=interpretation;ma_nx:100:h=I/O Id;ma_nt:100:h=Fc Id;ty_gia:130:h=Rate:R;t_thue_nt:130:h=Tax Fc:N1;t_thue:130:h=Tax:N0;tk_thue_no:80:h=Tax Account;t_so_luong:130:h=Quantity:Q;t_tien_nt:130:h=Fc Money:N1;t_tien:130:h=Money:N0;t_tien_nt0:130:h=Fc purchase:N1;t_tien0:130:h=purchase:N0;t_cp_nt:130:h=Fc total cost:N1;t_cp:130:h=Total cost:N0";
                        string strFormatCt = StartUpTrans.M_LAN.Equals("V")
                            ? "ma_vt:FL:100:h=Mã vật tư;ten_vt:FL:270:h=Tên vật tư;ma_kho_i:70:h=Mã kho;tien_nt:130:h=Tiền n.tệ:N1:AS;tien:130:h=Tiền:N0:AS;cp_nt:130:h=Chi phí n.tệ:N1;cp:130:h=Chi phí:N0"
                            : "ma_vt:FL:100:h=supplies Id;ten_vt:FL:270:h=supplies name;ma_kho_i:70:h=Factory Id;tien_nt:130:h=Fc money:N1:AS;tien:130:h=Money:N0:AS;cp_nt:130:h=Fc cost:N1;cp:130:h=Cost:N0";
                        #endregion
                        FormView frmSuaCtPh = new FormView(JalroTra.StartupBase.SysObj, ds.Tables[0].DefaultView, ds.Tables[1].DefaultView, strFormatPH, strFormatCt, "stt_rec");
                        frmSuaCtPh.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(StartUpTrans.M_LAN.Equals("V") ? "Phiếu nhập" : "import bills");
                        FreeCodeFieldLib.InitFreeCodeField(JalroTra.StartupBase.SysObj, frmSuaCtPh.frmBrw.oBrowseCt, "PNA", 1);
                        frmSuaCtPh.frmBrw.LanguageID = "COSXLT.COCTDC1_7";
                        // Blocks until the browse closes; the record active at that moment is
                        // taken as the user's pick.
                        frmSuaCtPh.ShowDialog();
                        if (frmSuaCtPh.DataGrid.ActiveRecord != null)
                        {
                            // DataItemIndex is a position in the table's DefaultView, so the row is read
                            // through that view, not through ds.Tables[0].Rows.
                            int iRow = (frmSuaCtPh.DataGrid.ActiveRecord as DataRecord).DataItemIndex;
                            if (iRow >= 0)
                            {
                                // The header row is found again by its stt_rec; Clone gives an
                                // empty table with the same columns, and ItemArray adds the values
                                // as a new row.
                                DataRow[] dr1 = ds.Tables[0].Select(" stt_rec ='" + ds.Tables[0].DefaultView[iRow]["stt_rec"].ToString() + "'");
                                tbPH = ds.Tables[0].Clone();
                                tbPH.Rows.Add(dr1[0].ItemArray);
                                tbCT = ds.Tables[1].Clone();
                                // All detail rows sharing the chosen header's stt_rec are copied
                                // the same way, keeping their order from Select.
                                DataRow[] dr2 = ds.Tables[1].Select(" stt_rec ='" + ds.Tables[0].DefaultView[iRow]["stt_rec"].ToString() + "'");
                                for (int i = 0; i < dr2.Length; i++)
                                {
                                    tbCT.Rows.Add(dr2[i].ItemArray);
                                }
                                // so_ct now reports the chosen voucher's number back to the
                                // caller.
                                so_ct = ds.Tables[0].DefaultView[iRow]["so_ct"].ToString();
                            }
                        }
                    }
                    else
                    {
                        // Shown when the filter matches nothing; the dialog still closes
                        // afterwards.
                        JalroTra.ExMessageBox.Show(2555, JalroTra.StartupBase.SysObj, "Không có chứng từ nào như vậy!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                // Reached after all three branches, so the dialog closes whether or not a voucher
                // was picked.
                isOk = true;
                this.Close();
            }
            catch (Exception ex)
            {
                // On an exception the dialog stays open and isOk keeps its previous value.
                ErrorLog.CatchMessage(ex);
            }
        }
        private void Form_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape cancels: isOk is set false and the results are left as they were.
            if (e.Key == Key.Escape)
            {
                isOk = false;
                Close();
            }
        }
    }
}
