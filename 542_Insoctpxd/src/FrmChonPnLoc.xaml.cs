using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using SmErrorLib;
using SmVoucherLib;

namespace Insoctpxd
{
    /// <summary>
    /// Filter for picking receipt (PN) lines into the voucher, after 218_INSOCTPXE's
    /// FrmINSOCTPXE_LocPN: OK loads the matching receipts through StartUp.LoadPN and opens
    /// FrmPnView on them, which copies the ticked receipts' lines into DsTrans.Tables[1].
    /// </summary>
    public partial class FrmChonPnLoc : Form
    {
        public bool isOk = false;

        public FrmChonPnLoc()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(FrmChonPnLoc_Loaded);
        }

        void FrmChonPnLoc_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = LorlaNor.SysFunc.Cat_Dau(this.Title);
            // The end date defaults to the date on the header of the voucher being edited.
            txtNgay_ct2.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
            txtNgay_ct1.Focus();
        }

        /// <summary>
        /// WHERE clause for StartUp.LoadPN, as 218's GenKey: a blank box adds no condition.
        /// </summary>
        private string GenKey()
        {
            int so_ct_length = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            string where = " 1=1 ";
            where += " and ma_dvcs like '" + StartupBase.SysObj.DmdvcsInfo.Rows[0][0].ToString() + "%'";
            if (!string.IsNullOrEmpty(txtNgay_ct1.Text))
                where += " and ngay_ct >= " + ConvertDataToSql(txtNgay_ct1.Value, typeof(DateTime));
            if (!string.IsNullOrEmpty(txtNgay_ct2.Text))
                where += " and ngay_ct <= " + ConvertDataToSql(txtNgay_ct2.Value, typeof(DateTime));
            if (!string.IsNullOrEmpty(txtSo_ct1.Text))
                where += " and so_ct >= " + ConvertDataToSql(txtSo_ct1.Text.Trim().PadLeft(so_ct_length, ' '), typeof(string));
            if (!string.IsNullOrEmpty(txtSo_ct2.Text))
                where += " and so_ct <= " + ConvertDataToSql(txtSo_ct2.Text.Trim().PadLeft(so_ct_length, ' '), typeof(string));
            if (!string.IsNullOrEmpty(txtMa_kh.Text))
                where += " and ma_kh = " + ConvertDataToSql(txtMa_kh.Text.Trim(), typeof(string));
            return where;
        }

        public string ConvertDataToSql(object value, Type ValueType)
        {
            switch (ValueType.ToString())
            {
                case "System.String":
                    return string.Format("'{0}'", (value as string).Replace("'", "''"));
                case "System.DateTime":
                    return string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                default:
                    return string.Format("'{0}'", value);
            }
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(txtNgay_ct1.Text) && !txtNgay_ct1.IsValueValid)
                {
                    ExMessageBox.Show(105, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct1.Focus();
                    return;
                }
                if (!string.IsNullOrEmpty(txtNgay_ct2.Text) && !txtNgay_ct2.IsValueValid)
                {
                    ExMessageBox.Show(110, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct2.Focus();
                    return;
                }
                if (!string.IsNullOrEmpty(txtNgay_ct1.Text) && !string.IsNullOrEmpty(txtNgay_ct2.Text)
                    && (DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
                {
                    ExMessageBox.Show(980, "Ngày lọc chứng từ chưa hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct1.Focus();
                    return;
                }

                DataSet tds = StartUp.LoadPN(GenKey());
                if (tds.Tables.Count > 1 && tds.Tables[0].Rows.Count > 0)
                {
                    DataTable tbPH = tds.Tables[0];
                    DataTable tbCT = tds.Tables[1];
                    // FrmPnView ticks receipts through a bool "tag" column of the headers.
                    if (!tbPH.Columns.Contains("tag"))
                        tbPH.Columns.Add("tag", typeof(bool));
                    foreach (DataRow dr in tbPH.Rows)
                        dr["tag"] = false;
                    // FrmPnView reads the receipt's number, date and customer on each line.
                    foreach (string col in new[] { "so_ct", "ngay_ct", "ma_kh" })
                        if (!tbCT.Columns.Contains(col) && tbPH.Columns.Contains(col))
                        {
                            tbCT.Columns.Add(col, tbPH.Columns[col].DataType);
                            foreach (DataRow drCt in tbCT.Rows)
                            {
                                DataRow[] ph = tbPH.Select("stt_rec = '" + drCt["stt_rec"].ToString().Replace("'", "''") + "'");
                                if (ph.Length > 0) drCt[col] = ph[0][col];
                            }
                        }

                    // FrmPnView sorts the lines by "id, stt_rec0"; without an id column the
                    // receipt's position among the headers keeps each receipt's lines together.
                    if (!tbCT.Columns.Contains("id"))
                    {
                        tbCT.Columns.Add("id", typeof(int));
                        foreach (DataRow drCt in tbCT.Rows)
                            for (int k = 0; k < tbPH.Rows.Count; k++)
                                if (tbPH.Rows[k]["stt_rec"].ToString() == drCt["stt_rec"].ToString())
                                {
                                    drCt["id"] = k;
                                    break;
                                }
                    }

                    FrmPnView frmView = new FrmPnView(tbPH, tbCT);
                    frmView.ShowDialog();
                }
                else
                    ExMessageBox.Show(1365, "Không có chứng từ nào như vậy!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isOk = true;
                Close();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void Form_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                isOk = false;
                Close();
            }
        }

        private void txtMa_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMa_kh.RowResult == null)
                tblten_kh.Text = "";
            else
                tblten_kh.Text = StartUpTrans.M_LAN == "V" ? txtMa_kh.RowResult["ten_kh"].ToString() : txtMa_kh.RowResult["ten_kh2"].ToString();
        }
    }
}
