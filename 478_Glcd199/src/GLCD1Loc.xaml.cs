/*
 * Date-range filter dialog for the report. OK checks both dates, stores the chosen template's
 * tt_qd in StartUp.M_TT_QD and sets the result flag. When isFirstLoad is false it also rebuilds
 * the query through XuLy and pushes the new dates into StartUp. Closing only hides the window, so
 * the same instance can be shown again through the ShowDialog override, which returns the flag.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using JalroTra;
using SmReport;
using System.ComponentModel;

namespace Glcd199
{
    public partial class Glcd1Loc : FormFilter
    {
        /// <summary>
        /// Set to true once OK passes validation; this is what ShowDialog returns.
        /// </summary>
        bool bResult = false;

        /// <summary>
        /// While true, OK only records the template; when false, OK also regenerates the SQL and
        /// refreshes the browse through XuLy.
        /// </summary>
        public bool isFirstLoad = true;

        /// <summary>
        /// Must be assigned before OK is pressed with isFirstLoad false, since that path calls into
        /// it.
        /// </summary>
        public StartUp XuLy { get;set;}

        public Glcd1Loc()
        {
            InitializeComponent();
        }
        
        public string AdvanceFilter
        {
            get
            {
                // The SQL must be generated before arrStrFilter is read; only the first entry is
                // returned.
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }
                
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Each date must be non-null, non-DBNull, valid in the editor and non-empty; the first
            // failing check shows its message and returns focus to that field.
            if ((txtNgay_ct1.Value is DBNull || txtNgay_ct1.Value == null || !txtNgay_ct1.IsValueValid) || txtNgay_ct1.Value.ToString() == "")
            {
                ExMessageBox.Show(165, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct1.Focus();
            }

            else if ((txtNgay_ct2.Value is DBNull || txtNgay_ct2.Value == null || !txtNgay_ct2.IsValueValid) || txtNgay_ct2.Value.ToString() == "")
            {
                ExMessageBox.Show(170, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct2.Focus();
            }
            else if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(180, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNgay_ct2.Focus();
            }
            else
            {
                // Lấy tên file mẫu báo cáo trên combobox
                if (cboChon_mau.SelectedIndex < 0) StartUp.M_TT_QD = "";
                else StartUp.M_TT_QD = ((DataRowView)cboChon_mau.SelectedItem).Row["tt_qd"].ToString();

                // Gán dữ liệu để thực thích in
                bResult = true;

                if (!isFirstLoad)
                {
                    XuLy.GenSql();
                    XuLy.oBrowse_CTRL_R(null, null);
                    // The dates come from the base form's M_NGAY_CT1/2 via their string form, not
                    // from the editors, and are written to row 0 of dtInfo, which must already
                    // exist.
                    StartUp._ngay_ct1 = DateTime.Parse(base.M_NGAY_CT1.ToString());
                    StartUp._ngay_ct2 = DateTime.Parse(base.M_NGAY_CT2.ToString());
                    StartUp.dtInfo.Rows[0]["ngay_ct1"] = StartUp._ngay_ct1;
                    StartUp.dtInfo.Rows[0]["ngay_ct2"] = StartUp._ngay_ct2;
                }

                // Hidden rather than closed so the instance and bResult survive for the ShowDialog
                // override.
                Hide();
            }
        }

        /// <summary>
        /// Hides the base ShowDialog with new: it blocks until the window hides, then returns
        /// bResult in place of the nullable dialog result; a call through a base-typed reference
        /// skips it.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void FrmGlcd1Loc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.filterID = "Glcd199";
            GridSearch.tableList = "ct00";

            // Đọc CheckBox lấy cây giá trị
            lblgccdkt.IsChecked = StartUp.Parameter == "1";
            
            // Load mẫu báo cáo
            LoadTemplate();
            txtNgay_ct1.Focus();
        }

        // Load dữ liệu vào combobox
        private void LoadTemplate()
        {
            //  Chọn những thông số mẫu báo cáo có cùng nhóm mã với báo cáo đang đứng
            string strSQL = string.Format("SELECT file_maubc, ten_maubc, ten_maubc2, tt_qd, nh_bc, ma_maubc, [default] FROM {0} WHERE ma_maubc = '{1}' ORDER BY [order]",
                                        "dmmaubc", "Gltcb99");

            // Table and code are fixed, so only templates with ma_maubc Gltcb99 load, ordered by
            // [order]; if no table comes back the combobox is left untouched.
            DataSet dt = Sql.ExcuteReader(new SqlCommand(strSQL));

            if (dt.Tables.Count == 0) return;

            cboChon_mau.SelectedIndex = -1;
            cboChon_mau.ItemsSource = dt.Tables[0].DefaultView;
            // An M_LAN of V shows ten_maubc; any other value shows ten_maubc2.
            cboChon_mau.DisplayMemberPath = (StartupBase.M_LAN.Equals("V")) ? "ten_maubc" : "ten_maubc2";

            // Chọn mặc định tương ứng với biến môi trường
            cboChon_mau.SelectedIndex = 0;
            // Index 0 is chosen first, then each row whose default column trims to 1 takes over,
            // so with several such rows the last one wins.
            for (int i = 0; i < dt.Tables[0].DefaultView.Count; i++)
                if (dt.Tables[0].Rows[i]["default"].ToString().Trim() == "1")
                    cboChon_mau.SelectedIndex = i;
        }

        private void lblgccdkt_Checked(object sender, RoutedEventArgs e)
        {
            // The template combobox is enabled only while the checkbox is checked; the null check
            // covers the event firing during InitializeComponent, before the combobox is assigned.
            if (cboChon_mau != null) cboChon_mau.IsEnabled = true;
        }

        private void lblgccdkt_Unchecked(object sender, RoutedEventArgs e)
        {
            if (cboChon_mau != null) cboChon_mau.IsEnabled = false;
        }

        private void txtNum_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox text = (sender as NumericTextBox);
            text.SelectAll();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling the close and hiding keeps the window reusable for a later ShowDialog on
            // the same instance.
            e.Cancel = true;
            base.OnClosing(e);
            Hide();
        }
    }
}
