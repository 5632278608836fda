/*
 * A confirmation dialog applies shared settings to several selected invoice rows at once. OK first
 * checks each lookup box in a fixed order. It then runs CheckPh on the selected header rows and
 * CheckCt on their detail rows in the browse grid, and the first failure shows a numbered message
 * and stops. A blank box on the form is accepted only when every affected row already carries its
 * own value for that column. The caller reads the accepted values through Items, which leaves out
 * blank boxes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio;
using LorlaNor;
using SmReport4;

namespace SOImexInv.Imex
{
    public partial class FrmNhieuHD1 : FormFilter
    {
        /// <summary>
        /// These are the selected header rows. Only the array constructor sets this field, and both
        /// CheckPh and CheckCt read it.
        /// </summary>
        DataRowView[] Rows;
        public FrmNhieuHD1()
        {
            InitializeComponent();
        }

        public FrmNhieuHD1(DataRowView[] rows)
        {
            InitializeComponent();
            this.Rows = rows;
           
        }


        #region Xử lý sự kiện

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {

            // The call is deferred at Background priority so focus is set after loading and
            // rendering have run.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                txtMa_nx.SetFocus();
            }),
            System.Windows.Threading.DispatcherPriority.Background);// sau khi tải xong
        }

        #endregion

        #region ConfirmGridView
        //Xử lý nút đồng ý
        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            // The lookup boxes are checked in this order, stopping at the first invalid one, which
            // gets focus back. CheckPh runs before CheckCt, and DialogResult is set only after
            // both return true.
            if (!txtMa_nx.CheckLostFocus())
            {
                ExMessageBox.Show(1002, "Tk nợ không hợp lệ!", System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Asterisk);
                txtMa_nx.SetFocus();
            }
            else if (!txtMa_bp.CheckLostFocus())
            {
                ExMessageBox.Show(1003, "Mã nvbp không hợp lệ!", System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Asterisk);
                txtMa_bp.SetFocus();
            }
            else if (!txtMa_qs.CheckLostFocus())
            {
                ExMessageBox.Show(1004, "Quyển chứng từ không hợp lệ!", System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Asterisk);
                txtMa_qs.SetFocus();
            }
            else if (!txtTk_dt.CheckLostFocus())
            {
                ExMessageBox.Show(1006, "Tk doanh thu không hợp lệ!", System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Asterisk);
                txtTk_dt.SetFocus();
            }
            else if (!txtMa_thck.CheckLostFocus())
            {
                ExMessageBox.Show(1010, "Mã điều khoản thanh toán không hợp lệ!", System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Asterisk);
                txtMa_thck.SetFocus();
            }
            else
            {
                if (!CheckPh()) return;
                if (!CheckCt()) return;
                DialogResult = true;
            }

        }

        bool CheckPh()
        {
            
            // Every selected row needs its own ma_kh, since no box here supplies it. Failing
            // invoices are listed by distinct so_ct0 in string order: rows with so_ct0 "9", "10",
            // "9" give "10, 9".
            var query = Rows.Where(a => a["ma_kh"].ToString().Trim() == "").ToArray();
            if (query.Length > 0)
            {
                var ghs = string.Join(", ", query.Select(a => a["so_ct0"].ToString().Trim()).Distinct().OrderBy(b => b));
                ExMessageBox.Show(1101, string.Format("Hóa đơn [{0}] chưa vào mã khách hàng.", ghs), System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Asterisk);
                return false;
            }
            // A blank txtMa_nx is accepted only if every selected row has its own ma_nx. When the
            // box is filled, the rows are not checked for this column.
            if (txtMa_nx.Text.Trim() == "")
            {
                var query1 = Rows.Where(a => a["ma_nx"].ToString().Trim() == "").ToArray();
                if (query1.Length > 0)
                {
                    var ghs = string.Join(", ", query1.Select(a => a["so_ct0"].ToString().Trim()).Distinct().OrderBy(b => b));
                    ExMessageBox.Show(1102, string.Format("Hóa đơn [{0}] chưa vào tk nợ.", ghs), System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Asterisk);
                    txtMa_nx.SetFocus();
                    return false;
                }
            }

            // The same rule applies to ma_qs against txtMa_qs, and a failure refocuses txtMa_qs.
            if (txtMa_qs.Text.Trim() == "")
            {
                var query2 = Rows.Where(a => a["ma_qs"].ToString().Trim() == "").ToArray();
                if (query2.Length > 0)
                {
                    var ghs = string.Join(", ", query2.Select(a => a["so_ct0"].ToString().Trim()).Distinct().OrderBy(b => b));
                    ExMessageBox.Show(1103, string.Format("Hóa đơn [{0}] chưa vào quyển chứng từ.", ghs), System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Asterisk);
                    txtMa_qs.SetFocus();
                    return false;
                }
            }

            return true;
        }
        bool CheckCt()
        {
            // This reads the whole underlying table of the browse grid's detail source, not only
            // the rows its view shows, so rows hidden by a view filter are still checked.
            var viewPh = StartUp.obrowse.frmBrw.oBrowseCt.DataSource as DataView;
            var viewCt = viewPh.Table;
            // Detail rows are kept when their id_hd, compared as text, matches the id_hd of any
            // selected row. Rows is scanned once for each detail row.
            var query = viewCt.Rows.Cast<DataRow>().Where(a => Rows.Any(b => a["id_hd"].ToString() == b["id_hd"].ToString())).ToArray();
            // A blank txtTk_dt requires tk_dt on each matching detail row. Unlike the header
            // checks on ma_nx and ma_qs, no box is refocused on failure.
            if (txtTk_dt.Text.Trim() == "")
            {
                var query2 = query.Where(a => a["tk_dt"].ToString().Trim() == "").ToArray();
                if (query2.Length > 0)
                {
                    var ghs = string.Join(", ", query2.Select(a => a["so_ct0"].ToString().Trim()).Distinct().OrderBy(b => b));
                    ExMessageBox.Show(5001, string.Format("Hóa đơn [{0}] chưa vào tk doanh thu.", ghs), System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }

        private void txtMa_nx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When the lookup found no row, the name box keeps its current text. Otherwise IsVie
            // picks the name column: ten_tk when it is set, else ten_tk2.
            if (txtMa_nx.RowResult == null) return;
            if (txtMa_nx.RowResult != null)
                txtTen_nx.Text = txtMa_nx.RowResult[IsVie ? "ten_tk" : "ten_tk2"].ToString();
            else
                txtTen_nx.Text = "";
        }

        private void txtTk_dt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtTk_dt.RowResult == null) return;
            if (txtTk_dt.RowResult != null)
                txtTen_tk_dt.Text = txtTk_dt.RowResult[IsVie ? "ten_tk" : "ten_tk2"].ToString();
            else
                txtTen_tk_dt.Text = "";
        }

        public void txtMa_bp_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Unlike the two account boxes, a missing lookup row clears the name box here.
            if (txtMa_bp.RowResult == null) txtTen_bp.Text = "";
            else txtTen_bp.Text = txtMa_bp.RowResult[IsVie ? "ten_bp" : "ten_bp2"].ToString();
        }

        private void txtMasked_LostFocus(object sender, RoutedEventArgs e)
        {
            DalnoLio.MaskedTextBox obj = sender as DalnoLio.MaskedTextBox;
            // An empty masked box falls back to the first comma-separated part of its InputMask,
            // so a mask of "0,1" fills in "0".
            if (obj.Text.Trim() == "")
                obj.Text = obj.InputMask.Trim().Split(',')[0];
        }
        #endregion ConfirmGridView

        public System.Collections.Generic.Dictionary<string, string> Items
        {
            get
            {
                System.Collections.Generic.Dictionary<string, string> items =
                    new System.Collections.Generic.Dictionary<string, string>();
                // Blank boxes are left out rather than stored as empty strings, so a caller must
                // treat a missing key as not set. The values that are stored are trimmed.
                if (txtMa_nx.Text.Trim() != "") items.Add("Ma_nx", txtMa_nx.Text.Trim());
                if (txtMa_bp.Text.Trim() != "") items.Add("Ma_bp", txtMa_bp.Text.Trim());
                if (txtDien_giai.Text.Trim() != "") items.Add("Dien_giai", txtDien_giai.Text.Trim());
                if (txtMa_qs.Text.Trim() != "") items.Add("Ma_qs", txtMa_qs.Text.Trim());
                if (txtTk_dt.Text.Trim() != "") items.Add("Tk_dt", txtTk_dt.Text.Trim());
                if (txtMa_thck.Text.Trim() != "") items.Add("Ma_thck", txtMa_thck.Text.Trim());
                // Loai_dl and Gop_ht are always present. Gop_ht is taken without trimming.
                items.Add("Loai_dl", cbLoai_dl.Value.ToString());
                items.Add("Gop_ht", txtGop_ht.Text);
                return items;
            }
        }


    }
}
