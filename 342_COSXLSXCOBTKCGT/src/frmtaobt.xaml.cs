/*
 * Dialog that asks for ma_qs and so_ct before entries are created. Leaving the ma_qs box, except
 * when moving to OK, fills so_ct with the next number for that ma_qs. OK checks both boxes, sets
 * isOk and closes. The caller reads isOk and the box texts after ShowDialog, and with Cancel
 * hidden, any other way of closing leaves isOk false.
 */
namespace COSXLSX.COBTKCGT {
    using System;
    using JalroTra;
    using System.Data;
    using SmVoucherLib;
    
    
    /// <summary>
    /// Interaction logic for frmtaobt.xaml
    /// </summary>
    public partial class FrmTaobt : Form {

        public bool isOk = false;
        public int kind = 1;
        public string Ma_nt_ht = "";
        public string so_hd = "";
        public string ngay_hd = "";
        public string filterma_qs = "";
        public DataTable tbInfoPT = null;
        public FrmTaobt()
        {
            this.InitializeComponent();
            this.GrdOkCancel.pnlButton.btnCancel.Visibility = System.Windows.Visibility.Collapsed;
            // The so_ct input is limited to the length of the so_ct database field.
            this.txtso_ct.MaxLength = (int)StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
     
        }

        private void Form_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            
        }

        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            SmVoucherLib.FormTrans frm_owner = this.Owner as SmVoucherLib.FormTrans;
            // ma_qs must be non-blank and must also pass CheckLostFocus.
            bool isvalid = !string.IsNullOrEmpty(this.txtMa_qs.Text.Trim()) && this.txtMa_qs.CheckLostFocus();
            if (!isvalid)
            {
                ExMessageBox.Show(697, StartupBase.SysObj, "Chưa vào mã quyển sổ", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                this.txtMa_qs.IsFocus = true;
                return;
            }

            // so_ct only has to be non-blank.
            isvalid = !string.IsNullOrEmpty(this.txtso_ct.Text.Trim());
            if (!isvalid)
            {
                ExMessageBox.Show(698, StartupBase.SysObj, "Chưa vào số chứng từ!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                this.txtso_ct.Focus();
                return;
            }
           
          
            this.isOk = true;
            this.Close();
        }

        private void txtMa_qs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // This is skipped when focus moves to OK, so clicking OK keeps a so_ct the user typed.
            if (e.NewFocus != GrdOkCancel.pnlButton.btnOk)
                this.txtso_ct.Text = GetNewSoct(this.txtMa_qs.Text);
        }
        /// <summary>
        /// Returns an empty string when no row comes back or its number column is null.
        /// </summary>
        public string GetNewSoct(string ma_qs)
        {
            DataTable dt = LorlaNor.SysFunc.GetNewSoct(ma_qs);
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                if (dr[1] != null && dr[1] != DBNull.Value)
                {
                    string so_ctt = dr[1].ToString();
                    // Column 0 is used as the format string and column 1 as the number, so a
                    // format of {0:000} with 7 gives 007.
                    return string.Format(dr[0].ToString(), Convert.ToDouble(so_ctt));
                }
            }
            return "";
        }
    }
}
