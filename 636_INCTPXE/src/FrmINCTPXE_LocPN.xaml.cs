/*
 * A filter dialog that loads vouchers with StartUp.LoadPN, using a filter built from its fields
 * and the current unit. It returns one chosen voucher as a one-row header table tbPH, with that
 * voucher's detail rows in tbCT. With exactly one match and a typed number it takes that voucher
 * directly; with several matches it shows a SmVoucherLib.FormView browser; with none it shows a
 * message. isOk is set whenever the search runs, even if nothing is chosen, so tbPH can still be
 * null.
 */
using System.Data;
using System.Windows;
using JalroTra;

namespace INCTPXE
{
    public partial class FrmINCTPXE_LocPN : Form
    {
        #region khai bao bien
        public bool isOk = false;
        /// <summary>
        /// Set by the caller and inserted as text into the filter as an upper bound on ngay_ct; an
        /// empty value adds no bound.
        /// </summary>
        public string ngay_ct = string.Empty;
        /// <summary>
        /// Set by the caller as the initial search text, and replaced by the chosen voucher's
        /// number.
        /// </summary>
        public string so_ct = string.Empty;
        public DataTable tbCT;
        public DataTable tbPH;
        #endregion

        #region khoi tao
        public FrmINCTPXE_LocPN()
        {
            InitializeComponent();
            Loaded += frmCopy_Loaded;
            LorlaNor.SysFunc.LoadIcon(this);
        }

        void frmCopy_Loaded(object sender, RoutedEventArgs e)
        {
            Title = LorlaNor.SysFunc.Cat_Dau(Title); txtso_ct.Text = so_ct; txtso_ct.Focus();
        }
        #endregion

        #region Dieu kien loc
        /// <summary>
        /// Joins the conditions with AND. For example, typed text "PX1" with only a from-date gives
        /// rtrim(ltrim(so_ct)) LIKE 'PX1' AND ngay_ct &gt;= 'yyyyMMdd' AND ma_dvcs = 'code of the
        /// first unit row'.
        /// </summary>
        private string GenKey()
        {
            string mKey = "";
            if (!string.IsNullOrEmpty(ngay_ct))
                mKey = mKey + " ngay_ct <= '" + ngay_ct.Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtso_ct.Text.Trim()))
            {
                if (!string.IsNullOrEmpty(mKey)) mKey = mKey + " AND ";
                // No wildcards are added, so this is an exact match unless the user types wildcard
                // characters; single quotes are doubled, so O'K becomes 'O''K'.
                mKey = mKey + " rtrim(ltrim(so_ct)) LIKE '" + txtso_ct.Text.Trim().Replace("'", "''") + "'";
            }
            if (txtNgay_ct_Tu.Value != null)
            { 
                if (!string.IsNullOrEmpty(mKey)) mKey = mKey + " AND ";
                // Dates are written as yyyyMMdd text, in the same form as the upper bound below.
                mKey = mKey + " ngay_ct >= '" + string.Format("{0:yyyyMMdd}", txtNgay_ct_Tu.dValue) + "'";
            }
            if (txtNgay_ct_Den.Value != null)
            {
                if (!string.IsNullOrEmpty(mKey)) mKey = mKey + " AND ";
                mKey = mKey + " ngay_ct <= '" + string.Format("{0:yyyyMMdd}", txtNgay_ct_Den.dValue) + "'";
            }
            if (!string.IsNullOrEmpty(mKey)) mKey = mKey + " AND ";
            // The unit condition is always appended, which limits results to the unit in the first
            // row of DmdvcsInfo.
            mKey = mKey + " ma_dvcs = '" + StartupBase.SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString() + "'";

            if (string.IsNullOrEmpty(mKey)) mKey = " 1=1 ";
            return mKey;
        }
        #endregion

        #region Events
        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An invalid entry in either date box stops the search before any query runs.
                if (!txtNgay_ct_Tu.IsValueValid || !txtNgay_ct_Den.IsValueValid)
                {
                    ExMessageBox.Show(1363, StartupBase.SysObj
                          , "Ngày lọc chứng từ không hợp lệ!"
                          , "Loc chung tu",
                          MessageBoxButton.OK,
                          MessageBoxImage.Hand);
                    return;
                }
                else
                {
                    // Cleared first, so the result of an earlier search is not returned when this
                    // one selects nothing.
                    tbCT = null; tbPH = null;
                    DataSet result = StartUp.LoadPN(GenKey());
                    // A direct pick needs exactly one header row and a typed number; a single row
                    // found by the dates alone still goes through the browser.
                    if (result.Tables[0].Rows.Count == 1 && !string.IsNullOrEmpty(txtso_ct.Text.Trim()))
                    {
                        // Copy gives the caller tables that are separate from the query result.
                        tbPH = result.Tables[0].Copy();
                        tbCT = result.Tables[1].Copy();
                        so_ct = txtso_ct.Text.Trim();
                    }
                    else if (result.Tables[0].Rows.Count > 0)
                    {
                        string mPH = string.Empty;
                        string mCT = string.Empty;
                        // The column layouts for the browser are chosen by M_LAN: "V" gets one set
                        // of headings and any other value gets the other.
                        if (SmVoucherLib.StartUpTrans.M_LAN.Equals("V"))
                        {
                            mPH = "ngay_ct:H=Ngày c.từ:100:FL:D;so_ct:H=Số c.từ:100:FL;ma_kh:H=Mã khách:130;ten_kh:H=Tên khách hàng:250;dia_chi:H=Ðịa chỉ:250;dien_giai:H=Diễn giải:250;ma_nx:H=Mã nx:100;ma_nt:H=Mã n.tệ:100;ty_gia:H=Tỷ giá:130:R;t_thue_nt:H=Tiền thuế n.tệ:130:N1;t_thue:H=Tiền thuế [M_MA_NT0]:130:N0;tk_thue_no:H=Tk thuế:100;t_so_luong:H=Số lượng:130:Q;t_tien_nt:H=Tiền n.tệ:130:N1;t_tien:H=Tiền [M_MA_NT0]:130:N0;t_tien_nt0:H=Tiền mua n.tệ:130:N1;t_tien0:H=Tiền mua [M_MA_NT0]:130:N0;t_cp_nt:H=Tổng chi phí n.tệ:130:N1;t_cp:H=Tổng chi phí [M_MA_NT0]:130:N0";
                            mCT = "ma_vt:H=Mã vật tư:100:FL;ten_vt:H=Tên vật tư:250:FL;ma_kho_i:H=Mã kho:100;tien_nt:H=Tiền n.tệ:130:N1:AS;tien:H=Tiền [M_MA_NT0]:130:N0:AS;cp_nt:H=Chi phí n.tệ:130:N1;cp:H=Chi phí [M_MA_NT0]:130:N0";
                        }
                        else
                        {
                            mPH = "ngay_ct:H=Voucher date:100:FL:D;so_ct:H=Voucher no.:100:FL;ma_kh:H=Customer ID:130;ten_kh2:H=Customer name:250;dia_chi:H=Address:250;dien_giai:H=Description:250;ma_nx:H=Dr./Cr. account:100;ma_nt:H=Currency:100;ty_gia:H=Ex. rate:130:R;t_thue_nt:H=FC tax amount:130:N1;t_thue:H=[M_MA_NT0] tax amount:130:N0;tk_thue_no:H=Tax account:100;t_so_luong:H=Quanity:130:Q;t_tien_nt:H=FC amount:130:N1;t_tien:H=[M_MA_NT0] amount:130:N0;t_tien_nt0:H=FC purchase amount:130:N1;t_tien0:H=[M_MA_NT0] Purchase amount:130:N0;t_cp_nt:H=FC total charges:130:N1;t_cp:H=[M_MA_NT0] Total cost:130:N0";
                            mCT = "ma_vt:H=Item code:100:FL;ten_vt2:H=Item name:250:FL;ma_kho_i:H=Site code:100;tien_nt:H=FC amount:130:N1:AS;tien:H=[M_MA_NT0] Amount:130:N0:AS;cp_nt:H=FC charges:130:N1;cp:H=[M_MA_NT0] Charges:130:N0";
                        }
                        // stt_rec is the key that links header rows to their detail rows in the
                        // browser.
                        SmVoucherLib.FormView v = new SmVoucherLib.FormView(StartupBase.SysObj,result.Tables[0].DefaultView, result.Tables[1].DefaultView, mPH, mCT, "stt_rec");
                        v.frmBrw.Title = StartUp.M_Tilte;
                        SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, v.frmBrw.oBrowseCt, "PNA", 1);
                        v.ListFieldSum = "t_tien_nt;t_tien";
                        v.frmBrw.LanguageID = "INCTPXE_7";
                        v.ShowDialog();
                        if (v.DataGrid.ActiveRecord != null)
                        {
                            // DataItemIndex is the record's position in DefaultView, also when the grid is sorted.
                            int i = (v.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItemIndex;
                            // A negative index means the record has no data item, and then nothing
                            // is copied.
                            if (i >= 0)
                            {
                                tbPH = result.Tables[0].Clone();
                                // Selects the header again by stt_rec and adds its values to an
                                // empty clone, so tbPH holds exactly one row; r[0] requires that
                                // the key is found.
                                System.Data.DataRow[] r = result.Tables[0].Select(" stt_rec ='" + result.Tables[0].DefaultView[i]["stt_rec"].ToString() + "'");
                                tbPH.Rows.Add(r[0].ItemArray);

                                tbCT = result.Tables[1].Clone();
                                // Every detail row with the same stt_rec is copied, in table
                                // order.
                                System.Data.DataRow[] row = result.Tables[1].Select(" stt_rec ='" + result.Tables[0].DefaultView[i]["stt_rec"].ToString() + "'");
                                foreach (System.Data.DataRow r1 in row)
                                    tbCT.Rows.Add(r1.ItemArray);
                                so_ct = result.Tables[0].DefaultView[i]["so_ct"].ToString();
                            }
                        }
                    }
                    else
                    {
                        ExMessageBox.Show(1365, StartupBase.SysObj
                            , "Không có chứng từ nào như vậy!"
                            , "",
                            MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                    }
                    // Reached on every path through the search, including no match and no
                    // selection.
                    isOk = true;
                    Close();
                }

            }
            catch (System.Exception ex)
            {
                // An exception, for example from LoadPN, is logged and the dialog stays open.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Escape cancels, and the false isOk tells the caller to ignore the tables.
        /// </summary>
        private void Form_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                isOk = false;
                Close();
            }
        }
        #endregion

    }
}
