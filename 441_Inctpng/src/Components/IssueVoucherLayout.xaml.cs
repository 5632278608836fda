/*
 * Code-behind for the issue voucher layout. Outside the designer it reads the edit-mode flag from
 * its resources. It chooses a tooltip by language and opens a tax-code information dialog for the
 * entered code. When the customer code is left in edit mode, it fills the customer name, the
 * master row's tax code and the contact person. The address is written only when the code actually
 * changed. A hidden focus sink sends focus back to the customer code field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using DalnoLio;
using SmVcLib4;
using LorlaNor.SM.SMFormMstInfo;
using LorlaNor;

namespace Inctpng.Components
{
    public partial class IssueVoucherLayout : GridLayout
    {
        public CodeValueBindingObject IsInEditMode;

        private FrmInctpng _owner = null;

        public IssueVoucherLayout()
        {
            this.InitializeComponent();
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode((DependencyObject)this))
                return;
            this.IsInEditMode = (CodeValueBindingObject)this.FindResource("IsInEditMode");
        }

        private FrmInctpng Owner
        {
            get
            {
                if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                    return null;
                // Looked up once and cached; the cast requires the layout to sit inside a
                // FrmInctpng.
                if ((object)this._owner == null)
                    this._owner = (FrmInctpng)Window.GetWindow((DependencyObject)this);
                return this._owner;
            }
        }
        private void btn_mst_update_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            TextBlock b_put_tr_loaiqs = sender as TextBlock;
            // The setting holds two texts separated by ';'. The first is shown for language "V"
            // and the second for any other language; without a second part the first is shown.
            string[] words = StartUp.M_TOOLTIP_CHECK_MST.Split(';');
            b_put_tr_loaiqs.ToolTip = (StartupBase.M_LAN.Equals("V") || words.Length < 2 ? words[0] : words[1]);
        }
        private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The mouse position is captured first so the information dialog can be placed at the
            // click point.
            System.Windows.Point re = SysFunc.GetMousePosition();
            // An empty or all-blank tax code does nothing; no lookup or message is shown.
            if (string.IsNullOrEmpty(txtMaSoThue.Text.Trim())) return;
            System.Data.DataTable dt = SysFunc.getInfoMST(txtMaSoThue.Text.Trim());
            // A null result from the lookup shows a message instead of the dialog.
            if (dt != null)
            {
                FrmMstInfo frminfo = new FrmMstInfo(re, txtMaSoThue.Text.Trim(), dt);
                frminfo.ShowDialog();
            }
            else
                ExMessageBox.Show(1835, "Không tìm thấy thông tin mã số thuế [" + txtMaSoThue.Text.Trim() + "]", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
        }
        internal void OnNew()
        {
        }

        internal void OnCopy()
        {
        }

        internal void OnEdit()
        {
        }

        private void txtMa_kh_px_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!this.IsInEditMode.Value)
                return;
            // SearchInit refreshes RowResult from the typed code. A null result means no matching
            // customer, and no field is filled.
            this.txtMa_kh_px.SearchInit();
            if (this.txtMa_kh_px.RowResult == null)
                return;
            // Language "V" uses ten_kh; any other language uses ten_kh2.
            this.txtTen_kh_px.Text = !StartupBase.M_LAN.Equals("V") ? this.txtMa_kh_px.RowResult["ten_kh2"].ToString().Trim() : this.txtMa_kh_px.RowResult["ten_kh"].ToString().Trim();
            // The tax code is written straight into the master row rather than into an editor.
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_so_thue_px"] = (object)this.txtMa_kh_px.RowResult["ma_so_thue"].ToString().Trim();
            // The contact is filled only while adding or copying. With setting "0" it is always
            // overwritten; otherwise it is filled only when empty.
            if (FormTrans.currActionTask == SmDefine.ActionTask.Add || FormTrans.currActionTask == SmDefine.ActionTask.Copy)
            {
                if (StartUpTrans.M_ong_ba == "0")
                    this.txtOng_ba_px.Text = this.txtMa_kh_px.RowResult["doi_tac"].ToString();
                else if (string.IsNullOrEmpty(this.txtOng_ba_px.Text.Trim()))
                    this.txtOng_ba_px.Text = this.txtMa_kh_px.RowResult["doi_tac"].ToString();
            }
            // The address is overwritten only when the customer code was changed, so leaving an
            // unchanged code keeps the stored or hand-edited address.
            if (!this.txtMa_kh_px.IsDataChanged)
                return;
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["dia_chi_px"] = (object)this.txtMa_kh_px.RowResult["dia_chi"].ToString().Trim();
        }

        private void txtFocus_GotFocus(object sender, RoutedEventArgs e)
        {
            // Deferred at Background priority so the focus move happens after the sink's own focus
            // event completes.
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                this.txtMa_kh_px.SetFocus();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
    }
}
