/*
 * Code-behind for the header panel of a receipt voucher hosted in an FrmInsoctpng window. When the
 * customer code or debit account field loses focus, it copies the looked-up values into the header
 * row (row 0 of table 0 of SmVoucherLib.StartUpTrans.DsTrans). It also updates the tax-invoice
 * rows in table 2 and refreshes the customer balance through ArFuncLib.GetSdkh13. Text changes in
 * those fields queue a background recheck of the owner's istrungTT flag. The owner calls OnNew,
 * OnCopy, OnEdit and OnChonInv to reset the tab and focus or to replay the lookups. IsInEditMode
 * is resolved only in the Loaded handler, so the customer lost-focus handler depends on Loaded
 * having run.
 */
using ArapLib;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using LordeVik;
using SmDefine;
using Smdmdoc;
using LorlaNor;
using LorlaNor.SM.SMFormMstInfo;
using SmReport;
using JalroTra;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System;
using SmErrorLib;

namespace Insoctpng.Components
{
    /// <summary>
    /// Interaction logic for ReceiptVoucherLayout.xaml
    /// </summary>
    public partial class ReceiptVoucherLayout
    {
        #region Declaration - Khai báo

        /// <summary>
        /// Assigned from the control's resources in GridLayout_Loaded and read by
        /// txtMa_kh_PreviewLostFocus; it stays null until Loaded has run.
        /// </summary>
        public CodeValueBindingObject IsInEditMode;
        public CodeValueBindingObject Voucher_Ma_nt0;
        /// <summary>
        /// Cache for the Owner property, filled on first access.
        /// </summary>
        private FrmInsoctpng _owner = null;
        /// <summary>
        /// Set false when the customer lookup supplies a non-empty address, so txtDia_chi_GotFocus
        /// tabs past the address box; set true when the lookup address is blank.
        /// </summary>
        private bool txtDiaChiFocusable = true;
        #endregion Declaration

        #region Generate Code

        public ReceiptVoucherLayout()
        {
            InitializeComponent();
           
        }

        #endregion Generate Code

        private void GridLayout_Loaded(object sender, RoutedEventArgs e)
        {
            // In the designer, return before resolving resources, so both binding fields stay
            // null.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return;

            // IsInEditMode.Value false: Enter View Mode; true: Else.
            IsInEditMode = (CodeValueBindingObject)FindResource("IsInEditMode");
            Voucher_Ma_nt0 = (CodeValueBindingObject)FindResource("Voucher_Ma_nt0");
        }

        /// <summary>
        /// Returns null in the designer; otherwise casts the hosting window to FrmInsoctpng once
        /// and reuses it, and the cast throws if the window is another type.
        /// </summary>
        private FrmInsoctpng Owner
        {
            get
            {
                if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return null;

                if (_owner == null)
                    _owner = (FrmInsoctpng)Window.GetWindow(this);
                return _owner;
            }
        }

        #region Events - Sự kiện

        private void txtMa_kh_TextChanged(object sender, TextChangedEventArgs e)
        {
            // True only when the current action is Copy and the customer code is blank; any other
            // combination stores false.
            Owner.InvHash.Value = ((SmVoucherLib.FormTrans.currActionTask == ActionTask.Copy) && txtMa_kh.Text.Trim() == "");
            // Queued at Background priority, so the duplicate check runs after pending dispatcher
            // work and reads the owner's account, customer and currency fields as they then stand.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                Owner.istrungTT.Value = StartUp.check_trungTT(Owner.txttk_i.Text, Owner.txtMa_kh_i.Text, Owner.gbRcpt.cbMa_nt.Text);
            }));
        }

        internal void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Outside edit mode nothing is copied and the balance is not refreshed.
            if (IsInEditMode.Value)
            {
                txtMa_kh.SearchInit();
                // SearchInit resolves the typed code; with no matching row the handler stops
                // without changing the header.
                if (txtMa_kh.RowResult == null) return;
                // khach hang
                tblTen_kh.Text = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? txtMa_kh.RowResult["ten_kh"].ToString().Trim() : txtMa_kh.RowResult["ten_kh2"].ToString().Trim();
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_so_thue"] = txtMa_kh.RowResult["ma_so_thue"].ToString().Trim();
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["han_tt"] = txtMa_kh.RowResult["han_tt"];
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_thck"] = txtMa_kh.RowResult["ma_thck"];
                // When M_ong_ba is "0" the contact name is always overwritten from doi_tac;
                // otherwise it is filled only when the box is blank.
                if (SmVoucherLib.StartUpTrans.M_ong_ba == "0")
                    txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
                else if (string.IsNullOrEmpty(txtOng_ba.Text.Trim()))
                    txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
                // Update TKNO phai tra cua KH vao ma_nx
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"] = string.IsNullOrEmpty(txtMa_nx.Text.Trim()) ? txtMa_kh.RowResult["tk"].ToString().Trim() : txtMa_nx.Text.Trim();
                // Called with null arguments so the account names, invoice tk_du and balance
                // follow the ma_nx value just written.
                txtMa_nx_PreviewLostFocus(null, null);
                
                // A blank lookup address keeps the header address and leaves the box reachable by
                // Tab.
                if (string.IsNullOrEmpty(txtMa_kh.RowResult["dia_chi"].ToString().Trim()))
                {
                    txtDiaChiFocusable = true;
                }
                else
                {
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["dia_chi"] = txtMa_kh.RowResult["dia_chi"].ToString().Trim();
                    txtDiaChiFocusable = false;
                }
                // hóa đơn thuế
                if (!Owner.ChkSuanhieu_hdthue.IsChecked.Value && SmVoucherLib.StartUpTrans.DsTrans.Tables[2].DefaultView.Count == 1)
                {
                    DataRowView r = SmVoucherLib.StartUpTrans.DsTrans.Tables[2].DefaultView[0];
                    r["ma_kh"] = txtMa_kh.Text;
                    if (SmVoucherLib.StartUpTrans.M_LAN == "V")
                        r["ten_kh"] = txtMa_kh.RowResult["ten_kh"];
                    else
                        r["ten_kh"] = txtMa_kh.RowResult["ten_kh2"];
                    // Address and tax code overwrite the invoice only when non-empty, while the
                    // _dmkh columns always take the lookup values, including empty ones.
                    if (!string.IsNullOrEmpty(txtMa_kh.RowResult["dia_chi"].ToString()))
                        r["dia_chi"] = txtMa_kh.RowResult["dia_chi"];
                    if (!string.IsNullOrEmpty(txtMa_kh.RowResult["ma_so_thue"].ToString()))
                        r["ma_so_thue"] = txtMa_kh.RowResult["ma_so_thue"];
                    r["dia_chi_dmkh"] = txtMa_kh.RowResult["dia_chi"];
                    r["ma_so_thue_dmkh"] = txtMa_kh.RowResult["ma_so_thue"];
                }

                loaddataDu13();
            }
        }

        /// <summary>
        /// Tính số dư nợ khách hàng (ArFuncLib.GetSdkh13)
        /// </summary>
        internal void loaddataDu13()
        {
            // Reads customer code and ma_nx from the header row plus the voucher code Ma_ct, so
            // callers must update ma_nx before calling it.
            this.txtso_du_kh.Value = ArFuncLib.GetSdkh13(StartupBase.SysObj, SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString(), SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"].ToString(), SmVoucherLib.StartUpTrans.Ma_ct);
        }


        private void txtDia_chi_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!txtDiaChiFocusable)
            {
                // Sends a Tab keystroke, so focus moves on to the next control.
                JalroTra.Win32.SendKey(ModifierKeys.None, Key.Tab);
            }
        }

        private void btn_mst_update_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            TextBlock b = sender as TextBlock;
            // The setting holds texts separated by ';'. The first part is used for language "V" or
            // when there is only one part. For example, "A;B" with M_LAN "E" gives "B".
            string[] str = StartUp.M_TOOLTIP_CHECK_MST.Split(';');
            b.ToolTip = (SmVoucherLib.StartUpTrans.M_LAN.Equals("V")) || str.Length < 2 ? str[0] : str[1];
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Captured before the lookup and passed to FrmMstInfo for its placement.
            Point pos_w = LorlaNor.SysFunc.GetMousePosition();
            string mst = this.txtMaSoThue.Text.Trim();
            if (String.IsNullOrEmpty(mst)) return; // bỏ tra cứu khi ko có mã số thuế
            // A null result shows message 1835 with the tax code; otherwise the details open in a
            // modal dialog.
            System.Data.DataTable dt = LorlaNor.SysFunc.getInfoMST(mst);
            if (dt != null)
            {
                FrmMstInfo frMstInfo = new FrmMstInfo(pos_w, mst, dt);
                frMstInfo.ShowDialog();
            }
            else ExMessageBox.Show(1835, "Không tìm thấy thông tin mã số thuế [" + mst + "]", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        // tk no
        private void txtMa_nx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The balance is refreshed at the end even when the account lookup finds no row.
            txtMa_nx.SearchInit();
            if (txtMa_nx.RowResult != null)
            {
                // Đổi tên tài khoản (tab VA)
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_tk"] = txtMa_nx.RowResult["ten_nx"].ToString();
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_tk2"] = txtMa_nx.RowResult["ten_nx2"].ToString();
                // check sua_tkthue(update tkdu HĐ vòng file lưới)
                if (!SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tkthue"].ToString().Equals("1"))
                {
                    // With sua_tkthue not "1" and any invoice row having a non-blank so_ct0, every
                    // visible invoice row gets tk_du set to the header ma_nx. tk_thue_cohd also
                    // follows ma_nx unless nhieu_hdthue is "1".
                    DataView dtHdt = SmVoucherLib.StartUpTrans.DsTrans.Tables[2].DefaultView;
                    DataRowView dtHachToan = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                    if (dtHdt.Count > 0 && dtHdt.ToTable().AsEnumerable().Any(x => x["so_ct0"].ToString().Trim() != ""))
                    {
                        for (int i = 0; i < dtHdt.Count; i++)
                            dtHdt[i]["tk_du"] = dtHachToan["ma_nx"];
                        if (!SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["nhieu_hdthue"].ToString().Equals("1"))
                            dtHachToan["tk_thue_cohd"] = dtHachToan["ma_nx"];
                    }
                }
            }
            loaddataDu13();
        }

        // tk no
        private void txtMa_nx_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same deferred duplicate recheck as the customer code handler.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                Owner.istrungTT.Value = StartUp.check_trungTT(Owner.txttk_i.Text, Owner.txtMa_kh_i.Text, Owner.gbRcpt.cbMa_nt.Text);
            }));
        }

        #region phieu Nhap

        private void lblso_ct_pn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A blank link text means there is no linked receipt to open.
            if (string.IsNullOrEmpty((sender as TextBlock).Text.Trim())) return;
            // Returns this voucher's ph77 row only when its stt_rec_vc33 refers to an existing
            // ct33 record.
            string sql = "SELECT * FROM ph77 a WHERE a.stt_rec = @stt_rec AND EXISTS(SELECT 1 FROM dbo.ct33 b WHERE a.stt_rec_vc33 = b.stt_rec)";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.AddWithValue("@stt_rec", SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim());
            DataSet ds = Sql.ExcuteReader(cmd);
            if (ds == null) return;
            // When no such row exists, the stored receipt number is cleared instead of opening
            // anything.
            if (Sql.ExcuteReader(cmd).Tables[0].Rows.Count == 0)
            {
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_vc33"] = "";
                return;
            }
            string stt_rec_pn = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_vc33"].ToString().Trim();
            // Matches the header's stt_rec_vc33 against stt_rec_pn in the owner's TableTT and
            // opens that voucher in its own editor.
            DataRow r = Owner.TableTT.Rows.Cast<DataRow>().FirstOrDefault(x => x["stt_rec_pn"].ToString().Trim() == stt_rec_pn);
            if (r == null) return;
            string ma_ct = r["ma_ct"].ToString();
            string stt_rec = r["stt_rec_pn"].ToString();
            LorlaNor.SysFunc.EditVoucherFromBrowse(ma_ct, stt_rec, StartupBase.SysObj.M_ProcessName);

        }
        #endregion

        #endregion Events

        #region Private Function - Các hàm dùng nội bộ

        /// <summary>
        /// OnNew, OnCopy and OnEdit all select the first tab and then focus the customer code.
        /// </summary>
        internal void OnNew()
        {
            this.Owner.tabctrlMain.SelectedIndex = 0;
            // Focus is deferred to Background priority so the tab switch is processed first.
            this.Dispatcher.BeginInvoke((Action)(() => { txtMa_kh.SetFocus(); }), System.Windows.Threading.DispatcherPriority.Background);
        }

        internal void OnCopy()
        {
            this.Owner.tabctrlMain.SelectedIndex = 0;
            this.Dispatcher.BeginInvoke((Action)(() => { txtMa_kh.SetFocus(); }), System.Windows.Threading.DispatcherPriority.Background);
        }

        internal void OnEdit()
        {
            this.Owner.tabctrlMain.SelectedIndex = 0;
            this.Dispatcher.BeginInvoke((Action)(() => { txtMa_kh.SetFocus(); }), System.Windows.Threading.DispatcherPriority.Background);
        }

        internal void OnChonInv() // gọi cho chứng từ hóa đơn mua hàng
        {
            // Resolves both lookups and replays both handlers. The customer handler does nothing
            // outside edit mode and already calls the account handler, so in edit mode the account
            // logic runs twice.
            this.txtMa_kh.SearchInit();
            this.txtMa_nx.SearchInit();
            this.txtMa_kh_PreviewLostFocus(null, null);
            this.txtMa_nx_PreviewLostFocus(null, null);
        }

        #endregion Private Function
    }
}
