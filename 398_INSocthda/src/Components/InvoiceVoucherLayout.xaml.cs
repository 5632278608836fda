using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using SmVoucherLib;

namespace INSocthda.Components
{
    /// <summary>
    /// Header of the invoice tab: invoice type, customer, address, tax code, buyer, salesman,
    /// description and debit account, bound to the voucher's header row.
    /// </summary>
    public partial class InvoiceVoucherLayout : GridLayout
    {
        public CodeValueBindingObject IsInEditMode;
        public CodeValueBindingObject IsInEInvoice;
        public CodeValueBindingObject IsEditKH;

        private FrmINSocthda _owner = null;

        public InvoiceVoucherLayout()
        {
            this.InitializeComponent();
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                return;

            this.IsInEditMode = (CodeValueBindingObject)this.FindResource("IsInEditMode");
            this.IsInEInvoice = (CodeValueBindingObject)this.FindResource("IsInEInvoice");
            this.IsEditKH = (CodeValueBindingObject)this.FindResource("IsEditKH");
        }

        private FrmINSocthda Owner
        {
            get
            {
                if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                    return null;
                return this._owner ?? (this._owner = (FrmINSocthda)Window.GetWindow(this));
            }
        }

        /// <summary>
        /// A new invoice type switches the tabs and filters of the owner form.
        /// </summary>
        private void txtMa_gd_hd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!this.IsInEditMode.Value || Owner == null) return;
            DataRowView dr = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            Owner.Ma_gd_hd_Changed(dr["ma_gd_hd"].ToString().Trim(), dr["ma_nt"].ToString().Trim());
        }

        /// <summary>
        /// Copies the chosen customer's name, buyer, debit account and salesman into the header
        /// row (the buyer follows M_ong_ba; account and salesman only fill blanks), then refreshes
        /// the customer balance. Callers from code pass nulls.
        /// </summary>
        public void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!this.IsInEditMode.Value) return;
            DataRow drKh = this.txtMa_kh.RowResult;
            if (drKh == null || string.IsNullOrEmpty(this.txtMa_kh.Text.Trim())) return;
            DataRowView rowMain = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            rowMain["ten_kh"] = drKh[StartUpTrans.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString().Trim();
            if (StartUpTrans.M_ong_ba == "0" || string.IsNullOrEmpty(this.txtOng_ba.Text.Trim()))
                this.txtOng_ba.Text = drKh["doi_tac"].ToString();
            if (drKh["tk"].ToString().Trim() != "" && rowMain["ma_nx"].ToString().Trim() == "")
            {
                this.txtMa_nx.Text = drKh["tk"].ToString().Trim();
                this.txtMa_nx.SearchInit();
            }
            if (string.IsNullOrEmpty(rowMain["ma_bp"].ToString().Trim()) && drKh.Table.Columns.Contains("ma_nvbh"))
                rowMain["ma_bp"] = drKh["ma_nvbh"].ToString().Trim();
            if (Owner != null)
                Owner.LoadDataDu13();
        }

        internal void OnNew()
        {
            this.IsEditKH.Value = true;
        }

        internal void OnCopy()
        {
            this.IsEditKH.Value = true;
        }

        internal void OnEdit()
        {
            this.txtMa_kh.SearchInit();
        }
    }
}
