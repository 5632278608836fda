using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ArapLib;
using DalnoLio;
using LorlaNor.SM.SMFormMstInfo;
using SmDefine;
using SmVcLib4;

namespace Inctpng.Components
{
    /// <summary>
    /// The receipt header of FrmInctpng's first tab (tabRcpt): customer, address, tax code,
    /// deliverer, balance, description, credit account and the linked receipt voucher (vc33).
    /// In the shape of the family's receipt header (303_Insoctpng's ReceiptVoucherLayout), on the
    /// v4 libraries and this module's window.
    /// </summary>
    public partial class ReceiptVoucherLayout : GridLayout
    {
        public CodeValueBindingObject IsInEditMode;
        public CodeValueBindingObject Voucher_Ma_nt0;
        private FrmInctpng _owner = null;
        private bool txtDiaChiFocusable = true;

        public ReceiptVoucherLayout()
        {
            InitializeComponent();
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return;
            Loaded += GridLayout_Loaded;
        }

        private void GridLayout_Loaded(object sender, RoutedEventArgs e)
        {
            IsInEditMode = (CodeValueBindingObject)FindResource("IsInEditMode");
            Voucher_Ma_nt0 = (CodeValueBindingObject)FindResource("Voucher_Ma_nt0");
        }

        private FrmInctpng Owner
        {
            get
            {
                if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return null;
                if (_owner == null)
                    _owner = (FrmInctpng)Window.GetWindow(this);
                return _owner;
            }
        }

        private void txtMa_kh_TextChanged(object sender, TextChangedEventArgs e)
        {
            Owner.InvHash.Value = (FormTrans.currActionTask == ActionTask.Copy) && txtMa_kh.Text.Trim() == "";
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                Owner.istrungTT.Value = StartUp.check_trungTT(Owner.txttk_i.Text, Owner.txtMa_kh_i.Text, Owner.gbRcpt.cbMa_nt.Text);
            }));
        }

        internal void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            txtMa_kh.SearchInit();
            if (txtMa_kh.RowResult == null) return;
            DataRowView ph = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            tblTen_kh.Text = StartupBase.M_LAN.Equals("V") ? txtMa_kh.RowResult["ten_kh"].ToString().Trim() : txtMa_kh.RowResult["ten_kh2"].ToString().Trim();
            ph["ma_so_thue"] = txtMa_kh.RowResult["ma_so_thue"].ToString().Trim();
            if (StartUpTrans.M_ong_ba == "0")
                txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
            else if (string.IsNullOrEmpty(txtOng_ba.Text.Trim()))
                txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
            ph["ma_nx"] = string.IsNullOrEmpty(txtMa_nx.Text.Trim()) ? txtMa_kh.RowResult["tk"].ToString().Trim() : txtMa_nx.Text.Trim();
            txtMa_nx_PreviewLostFocus(null, null);

            if (string.IsNullOrEmpty(txtMa_kh.RowResult["dia_chi"].ToString().Trim()))
                txtDiaChiFocusable = true;
            else
            {
                ph["dia_chi"] = txtMa_kh.RowResult["dia_chi"].ToString().Trim();
                txtDiaChiFocusable = false;
            }
            // With a single tax line and not several tax invoices, the line takes the customer.
            if (!Owner.ChkSuanhieu_hdthue.IsChecked.Value && StartUpTrans.DsTrans.Tables[2].DefaultView.Count == 1)
            {
                DataRowView r = StartUpTrans.DsTrans.Tables[2].DefaultView[0];
                r["ma_kh"] = txtMa_kh.Text;
                r["ten_kh"] = StartupBase.M_LAN == "V" ? txtMa_kh.RowResult["ten_kh"] : txtMa_kh.RowResult["ten_kh2"];
                if (!string.IsNullOrEmpty(txtMa_kh.RowResult["dia_chi"].ToString()))
                    r["dia_chi"] = txtMa_kh.RowResult["dia_chi"];
                if (!string.IsNullOrEmpty(txtMa_kh.RowResult["ma_so_thue"].ToString()))
                    r["ma_so_thue"] = txtMa_kh.RowResult["ma_so_thue"];
            }
            loaddataDu13();
        }

        /// <summary>The customer's balance on the credit account (ArFuncLib.GetSdkh13).</summary>
        internal void loaddataDu13()
        {
            DataRowView ph = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            txtso_du_kh.Value = ArFuncLib.GetSdkh13(StartupBase.SysObj, ph["ma_kh"].ToString(), ph["ma_nx"].ToString());
        }

        private void txtDia_chi_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!txtDiaChiFocusable)
                Win32.SendKey(ModifierKeys.None, Key.Tab);
        }

        private void btn_mst_update_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            TextBlock b = sender as TextBlock;
            string[] str = StartUp.M_TOOLTIP_CHECK_MST.Split(';');
            b.ToolTip = StartupBase.M_LAN.Equals("V") || str.Length < 2 ? str[0] : str[1];
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point pos = LorlaNor.SysFunc.GetMousePosition();
            string mst = txtMaSoThue.Text.Trim();
            if (string.IsNullOrEmpty(mst)) return;
            DataTable dt = LorlaNor.SysFunc.getInfoMST(mst);
            if (dt != null)
            {
                FrmMstInfo frm = new FrmMstInfo(pos, mst, dt);
                frm.ShowDialog();
            }
            else ExMessageBox.Show(1835, "Không tìm thấy thông tin mã số thuế [" + mst + "]", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void txtMa_nx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtMa_nx.SearchInit();
            if (txtMa_nx.RowResult != null)
            {
                DataRowView ph = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                ph["ten_tk"] = txtMa_nx.RowResult["ten_nx"].ToString();
                ph["ten_tk2"] = txtMa_nx.RowResult["ten_nx2"].ToString();
                if (!ph["sua_tkthue"].ToString().Equals("1"))
                {
                    DataView hdt = StartUpTrans.DsTrans.Tables[2].DefaultView;
                    if (hdt.Count > 0 && hdt.ToTable().AsEnumerable().Any(x => x["so_ct0"].ToString().Trim() != ""))
                    {
                        for (int i = 0; i < hdt.Count; i++)
                            hdt[i]["tk_du"] = ph["ma_nx"];
                        if (!ph["nhieu_hdthue"].ToString().Equals("1"))
                            ph["tk_thue_cohd"] = ph["ma_nx"];
                    }
                }
            }
            loaddataDu13();
        }

        private void txtMa_nx_TextChanged(object sender, TextChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                Owner.istrungTT.Value = StartUp.check_trungTT(Owner.txttk_i.Text, Owner.txtMa_kh_i.Text, Owner.gbRcpt.cbMa_nt.Text);
            }));
        }

        /// <summary>Opens the linked receipt voucher (vc33) of this voucher's payment.</summary>
        private void lblso_ct_pn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (string.IsNullOrEmpty((sender as TextBlock).Text.Trim())) return;
            SqlCommand cmd = new SqlCommand("SELECT * FROM ph77 a WHERE a.stt_rec = @stt_rec AND EXISTS(SELECT 1 FROM dbo.ct33 b WHERE a.stt_rec_vc33 = b.stt_rec)");
            cmd.Parameters.AddWithValue("@stt_rec", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim());
            DataSet ds = Sql.ExcuteReader(cmd);
            if (ds == null) return;
            if (ds.Tables[0].Rows.Count == 0)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_vc33"] = "";
                return;
            }
            string stt_rec_pn = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_vc33"].ToString().Trim();
            DataRow r = Owner.TableTT.Rows.Cast<DataRow>().FirstOrDefault(x => x["stt_rec_pn"].ToString().Trim() == stt_rec_pn);
            if (r == null) return;
            LorlaNor.SysFunc.EditVoucherFromBrowse(r["ma_ct"].ToString(), r["stt_rec_pn"].ToString(), StartupBase.SysObj.M_ProcessName);
        }

        internal void OnNew()
        {
            Owner.tabctrlMain.SelectedIndex = 0;
            Dispatcher.BeginInvoke((Action)(() => { txtMa_kh.SetFocus(); }), DispatcherPriority.Background);
        }

        internal void OnCopy()
        {
            Owner.tabctrlMain.SelectedIndex = 0;
            Dispatcher.BeginInvoke((Action)(() => { txtMa_kh.SetFocus(); }), DispatcherPriority.Background);
        }

        internal void OnEdit()
        {
            Owner.tabctrlMain.SelectedIndex = 0;
            Dispatcher.BeginInvoke((Action)(() => { txtMa_kh.SetFocus(); }), DispatcherPriority.Background);
        }

        /// <summary>After an invoice is chosen: resolves the customer and the account again.</summary>
        internal void OnChonInv()
        {
            txtMa_kh.SearchInit();
            txtMa_nx.SearchInit();
            txtMa_kh_PreviewLostFocus(null, null);
            txtMa_nx_PreviewLostFocus(null, null);
        }
    }
}
