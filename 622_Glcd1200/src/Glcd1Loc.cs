/*
 * Filter dialog that collects a date range and a report template before a report run.
 * ConfirmGridView_OnOk checks the two dates and stores the chosen template's tt_qd value in
 * StartUp.M_TT_QD. On any open after the first, it also regenerates the query through XuLy and
 * copies the range into StartUp and its dtInfo table. Both OK and the window's close button hide
 * the window rather than close it, so one instance can be shown again with its earlier values. The
 * shadowing ShowDialog reports whether OK was accepted.
 */
using System;
using System.Data;
using System.Windows;
using JalroTra;
using System.Windows.Controls;
using System.ComponentModel;
using Infragistics.Windows.Editors;
using LorlaNor;
using SmReport;

namespace Glcd1200
{
    public partial class Glcd1Loc : FormFilter
    {
        /// <summary>
        /// Builds the SQL condition from the advanced-search grid and returns its first generated
        /// string, so every read regenerates that string.
        /// </summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }
        StartUp xuLy;
        bool bResult = false;
        /// <summary>
        /// While this is true, OK only checks and stores values; the reload through XuLy runs only
        /// once it is false.
        /// </summary>
        public bool isFirstLoad = true;
        public Glcd1Loc()
        {
            InitializeComponent();
            LoadTemplate();
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {

            if (txtNgay_ct1.Value is System.DBNull || txtNgay_ct1.Value == null || !txtNgay_ct1.IsValueValid ||
              txtNgay_ct1.Value.ToString() == "")
            {
                ExMessageBox.Show(165, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!",
                    JalroTra.StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
            }
            if (txtNgay_ct2.Value is System.DBNull || txtNgay_ct2.Value == null || !txtNgay_ct2.IsValueValid ||
                    txtNgay_ct2.Value.ToString() == "")
            {
                ExMessageBox.Show(170, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!",
                    JalroTra.StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            // The checks above ruled out null, DBNull and invalid input, so the casts rely on both
            // values holding DateTime; an equal start and end date passes.
            if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(180, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!",
                    "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            StartUp.M_TT_QD = ((DataRowView)cboChon_mau.SelectedItem).Row["tt_qd"].ToString();
            bResult = true;
            //Khởi tạo giá trị cho bảng kết quả bên XuLy
            if (!isFirstLoad)
            {
                XuLy.GenSql();
                XuLy.oBrowse_CTRL_R(null, null);
                // The range is read back from the base form's M_NGAY_CT1 and M_NGAY_CT2 by parsing
                // their text, after GenSql and the browse refresh have run.
                StartUp._ngay_ct1 = DateTime.Parse(base.M_NGAY_CT1.ToString());
                StartUp._ngay_ct2 = DateTime.Parse(base.M_NGAY_CT2.ToString());
                StartUp.dtInfo.Rows[0]["ngay_ct1"] = StartUp._ngay_ct1;
                StartUp.dtInfo.Rows[0]["ngay_ct2"] = StartUp._ngay_ct2;
            }
            Hide();
        }

        public StartUp XuLy { get => xuLy; set => xuLy = value; }
        public new bool ShowDialog()
        {
            // Reset on every show, so closing through the window's close button, which skips OnOk,
            // returns false.
            bResult = false;
            base.ShowDialog();
            return bResult;
        }
        private void FrmGlcd1Loc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = this.BindingSysObj;
            GridSearch.filterID = "Glcd1200";
            GridSearch.tableList = "ct00";
            lblgccdkt.IsChecked = StartUp.Parameter == "1";
            txtNgay_ct1.Focus();
        }

        private void LoadTemplate()
        {
            DataSet ds = SysFunc.GetMauBC("GLTCB200");
            if (ds.Tables.Count == 0) return;

            cboChon_mau.SelectedIndex = -1;
            cboChon_mau.ItemsSource = ds.Tables[0].DefaultView;
            cboChon_mau.DisplayMemberPath = StartupBase.M_LAN.Equals("V") ? "ten_maubc" : "ten_maubc2";
            cboChon_mau.SelectedIndex = 0;

            // Overrides the index-0 choice with a row whose default column is "1"; if several are
            // marked, the last wins, e.g. rows 1 and 3 marked leaves index 3 selected.
            for (int i = 0; i < ds.Tables[0].DefaultView.Count; i++) if (ds.Tables[0].Rows[i]["default"].ToString().Trim() == "1") cboChon_mau.SelectedIndex = i; 
        }

        private void lblgccdkt_Checked(object sender, RoutedEventArgs e)
        {
            // The null check covers the event firing before the combo box field is assigned while
            // the XAML is still loading.
            if(cboChon_mau!=null)
                cboChon_mau.IsEnabled = true;
        }

        private void lblgccdkt_Unchecked(object sender, RoutedEventArgs e)
        {
            if (cboChon_mau != null)
                cboChon_mau.IsEnabled = false;
        }
        private void txtNum_GotFocus(object sender, RoutedEventArgs e)
        {
            var p = sender as NumericTextBox;
            p.SelectAll();
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling the close and hiding instead keeps this instance alive for later
            // ShowDialog calls.
            e.Cancel = true;
            base.OnClosing(e);
            Hide();
        }
    }
}
