/*
 * Dialog form that shows a header row from table 0 and detail lines from table 1 of a DataSet. The
 * DataSet must be assigned through DataSource before the form loads, because Form_Loaded reads it
 * directly. On load the form passes table 1 to Ult.ReorderSttrec0 with the header's stt_rec, binds
 * both tables and sets the currency flags. OK closes the form with DialogResult true only after
 * txtMa_kh passes checkValid. Leaving txtMa_kh copies ten_kh and ten_kh2 from the looked-up row
 * into the header.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;
using System.Windows.Controls;
using Infragistics.Windows.Licensing;
using JalroTra.ControlLib;

namespace TordaZo
{
    /// <summary>
    /// Interaction logic for FrmInvHD5.xaml
    /// </summary>
    public partial class FrmInvHD5 : Form
    {

        /// <summary>
        /// Table 0 is only ever read through DefaultView[0] as a single header row, and table 1
        /// holds the detail lines.
        /// </summary>
        DataSet ds;
        CodeValueBindingObject Voucher_Lan0;
        CodeValueBindingObject Voucher_Ma_nt0;

        public DataSet DataSource
        {
            get { return ds; }
            set { ds = value; }
        }

        public FrmInvHD5()
        {
            InitializeComponent();

            // These are resources declared in the form's XAML, fetched here so code can set their
            // values.
            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");

            Voucher_Ma_nt0 = (CodeValueBindingObject)FindResource("Voucher_Ma_nt0");

            if (!StartupBase.IsVie)
            {
                Title = "Invoice";
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty header table leaves the form unbound, so the grids stay empty.
            if (ds.Tables[0].Rows.Count == 0)
                return;

            Ult.ReorderSttrec0(ds.Tables[0].DefaultView[0]["stt_rec"].ToString(), ds.Tables[1]);

            grdMain.DataContext = ds.Tables[0].DefaultView;
            GrdCt.DataSource = ds.Tables[1].DefaultView;
            // The sort still takes effect after binding because the grid shows this same
            // DefaultView instance.
            ds.Tables[1].DefaultView.Sort = "stt_rec0";

            Voucher_Ma_nt0.Text = ds.Tables[0].DefaultView[0]["ma_nt"].ToString();
            // Value is true only when the header's ma_nt equals StartupBase.M_MA_NT0.
            Voucher_Ma_nt0.Value = ds.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);

            // This is queued at Background priority so the focus request runs after the loading
            // work already queued on the dispatcher.
            Dispatcher.BeginInvoke(new Action(() => { this.txtMa_kh.IsFocus = true; }), DispatcherPriority.Background);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!checkValid())
                return;

            DialogResult = true;
        }

        /// <summary>
        /// There are two checks in order: the text must be non-empty, then RowResult must be
        /// non-null. A null RowResult is how typed text that matched nothing is rejected. On either
        /// failure a message is shown and focus returns to the box.
        /// </summary>
        public bool checkValid()
        {
            if (string.IsNullOrEmpty(txtMa_kh.Text))
            {
                Ult.Msg.Show(2, "Chưa vào mã nhà cung cấp!");
                txtMa_kh.IsFocus = true;
                return false;
            }

            if (txtMa_kh.RowResult == null)
            {
                Ult.Msg.Show(3, "Mã nhà cung cấp không hợp lệ!");
                txtMa_kh.IsFocus = true;
                return false;
            }

            return true;
        }

        private void txtMa_kh_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Without a matched row there is nothing to copy, and the header names keep their
            // previous values.
            if (this.txtMa_kh.RowResult == null)
                return;

            ds.Tables[0].DefaultView[0]["ten_kh"] = this.txtMa_kh.RowResult["ten_kh"].ToString().Trim();
            ds.Tables[0].DefaultView[0]["ten_kh2"] = this.txtMa_kh.RowResult["ten_kh2"].ToString().Trim();

        }
    }
}
