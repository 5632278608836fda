/*
 * Code-behind for a group box of issue-voucher fields. Outside the designer it takes three binding
 * objects from its resources and sets the creation-date flag from a startup setting. When the
 * issue series field loses focus, it defers a check to the dispatcher. If the form is in edit mode
 * and the master row is live, it asks the owning window for a new voucher number when the number
 * is empty or the series has changed. The number field's length limit comes from a table column
 * length on focus. On leaving, the number is left-padded to that length.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Inctpng.Components
{
	/// <summary>
	/// Interaction logic for IssueVoucherBox.xaml
	/// </summary>
	public partial class IssueVoucherBox : GroupBox
	{
		public DalnoLio.CodeValueBindingObject IsInEditMode;
		private DalnoLio.CodeValueBindingObject M_Ngay_lct;
		public DalnoLio.CodeValueBindingObject Voucher_Ma_nt0;

		private FrmInctpng _owner = null;

		public IssueVoucherBox()
		{
			this.InitializeComponent();
			if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
				return;
            this.IsInEditMode = (DalnoLio.CodeValueBindingObject) FindResource(nameof(IsInEditMode));
            this.M_Ngay_lct = (DalnoLio.CodeValueBindingObject) FindResource(nameof(M_Ngay_lct));
            this.Voucher_Ma_nt0 = (DalnoLio.CodeValueBindingObject) FindResource(nameof(Voucher_Ma_nt0));
            // The flag is true only when the setting is exactly "1".
            this.M_Ngay_lct.Value = SmVcLib4.StartUpTrans.M_ngay_lct.Equals("1");
		}

		private FrmInctpng Owner
		{
			get
			{
				if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
					return null;
				// The window lookup runs once and is cached; the cast requires the box to be
				// hosted in a FrmInctpng.
				if ((object)this._owner == null)
					this._owner = (FrmInctpng)Window.GetWindow(this);
				return this._owner;
			}
		}

		private void txtMa_qs_px_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Deferred at Background priority so the check runs after the current focus change has
			// been processed.
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
			{
				var masterDR = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0];
				var drInvo = txtMa_qs_px.RowResult;

				// The non-short-circuit | evaluates all three tests. Nothing happens outside edit
				// mode or when the master row is deleted or detached.
				if (!IsInEditMode.Value | masterDR.Row.RowState == System.Data.DataRowState.Deleted | masterDR.Row.RowState == System.Data.DataRowState.Detached)
					return;

				// Moving focus to a toolbar button skips numbering, so a toolbar command does not
				// regenerate the number. A null NewFocus still proceeds.
				if (e.NewFocus == null || e.NewFocus.GetType() != typeof(SmVcLib4.ToolBarButton))
					if (!string.IsNullOrEmpty(masterDR["ma_qs_px"].ToString()))
					{
						if (string.IsNullOrEmpty(masterDR["so_ct_px"].ToString().Trim()) || txtMa_qs_px.IsDataChanged)
                            txtSo_ct_px.Text = Owner.GetNewSoct(DalnoLio.StartupBase.SysObj, this.txtMa_qs_px.Text).Trim();
					}
			}));
		}

		private void txtSo_ct_px_GotFocus(object sender, RoutedEventArgs e)
		{
			System.Data.DataTable data = null;
            data = ZalsaNex.ListFunc.GetSqlTableFieldList("v_PH77");
            txtSo_ct_px.MaxLength = ZalsaNex.ListFunc.GetLengthColumn(data, "so_ct_px");
		}

		private void txtSo_ct_px_LostFocus(object sender, RoutedEventArgs e)
		{
			// Example: with MaxLength 5, " 12 " becomes "   12". With MaxLength 0 the text is only
			// trimmed.
			this.txtSo_ct_px.Text = txtSo_ct_px.Text.Trim().PadLeft(txtSo_ct_px.MaxLength);
		}

		private void txtFocus_px_GotFocus(object sender, RoutedEventArgs e)
		{
			// The focus sink hands focus to the owner's detail grid once the current focus event
			// has finished.
			this.Dispatcher.BeginInvoke(new System.Action(() =>
			{
                Owner.GrdCt.Focus();
			}), System.Windows.Threading.DispatcherPriority.Background);
		}
	}
}
