/*
 * Code-behind for the receipt voucher box. On Loaded it takes its binding objects from resources
 * and sets the creation-date flag. It then asks the owning window to update base-currency state.
 * Its handlers keep the creation date in step with the voucher date and warn when they differ.
 * They react to a currency change by setting the rate type and exchange rate. They generate
 * voucher numbers, using two master-row columns as a cache of the last generated number and its
 * series. A hidden focus sink switches the window to the issue tab.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using DalnoLio;
using SmVcLib4;
using SmDefine;
using System.Data;
using Infragistics.Windows.Editors;
using ZalsaNex;
using System;

namespace Inctpng.Components
{
	/// <summary>
	/// Interaction logic for ReceiptVoucherBox.xaml
	/// </summary>
	public partial class ReceiptVoucherBox : GroupBox
	{
		public CodeValueBindingObject IsInEditMode;
		private CodeValueBindingObject M_Ngay_lct;
		public CodeValueBindingObject Voucher_Ma_nt0;

		private FrmInctpng _owner = null;

        public ReceiptVoucherBox()
		{
			this.InitializeComponent();
		}

		private void GroupBox_Loaded(object sender, RoutedEventArgs e)
		{
			if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
				return;
            // Resources are fetched on Loaded, not in the constructor, so these fields stay null
            // until then. The currency handler guards against that.
            this.IsInEditMode = (CodeValueBindingObject)this.FindResource(nameof(IsInEditMode));
            this.M_Ngay_lct = (CodeValueBindingObject)this.FindResource(nameof(M_Ngay_lct));
            this.Voucher_Ma_nt0 = (CodeValueBindingObject)this.FindResource(nameof(Voucher_Ma_nt0));
            this.M_Ngay_lct.Value = StartUpTrans.M_ngay_lct.Equals("1");
			// Runs on Loaded, when the box is in the window's visual tree, so Owner can resolve
			// the host window.
			Owner.UpdateMa_nt0();

		}

		private FrmInctpng Owner
		{
			get
			{
				if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
					return null;
				if ((object)this._owner == null)
					this._owner = (FrmInctpng)Window.GetWindow(this);
				return this._owner;
			}
		}
		private void txtngay_lct_GotFocus(object sender, RoutedEventArgs e)
		{
			// With setting "0" and a voucher date present, the creation date is always copied from
			// the voucher date. Otherwise it is filled only when empty.
			if (StartUpTrans.M_ngay_lct.Equals("0")
				&& !string.IsNullOrEmpty(txtNgay_ct.Text.ToString()))
			{
				this.txtngay_lct.Value = this.txtNgay_ct.Value;
			}
			else
			{
				if (string.IsNullOrEmpty(txtngay_lct.Text.ToString()))
				{
					this.txtngay_lct.Value = this.txtNgay_ct.Value;
				}
			}
		}

		private void txtngay_lct_LostFocus(object sender, RoutedEventArgs e)
		{
			// IsFocusWithin keeps the warning from firing when focus moves only between parts of
			// the date editor.
			if (!txtngay_lct.IsFocusWithin)
			{
				if (FormTrans.currActionTask == ActionTask.Add || FormTrans.currActionTask == ActionTask.Copy || FormTrans.currActionTask == ActionTask.Edit)
				{
					// Only the date parts are compared, so differing times do not trigger the
					// message.
					if (!txtNgay_ct.dValue.Date.Equals(this.txtngay_lct.dValue.Date))
						ExMessageBox.Show( 780 , "Ngày lập chứng từ khác với ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
			}
		}
		private void cbMa_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (this.Voucher_Ma_nt0 == null)
				return;
			// Nothing is recalculated when the currency is unchanged.
			if (cbMa_nt.IsDataChanged)
			{
				// Text holds the currency code; Value is true when it equals the base currency.
				this.Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
				this.Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);
				Owner.IsVisibilityFieldsXamDataGrid((StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString()));
				if (cbMa_nt.RowResult != null)
				{
					StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = cbMa_nt.RowResult["loai_tg"];
					// For the base currency the rate is set to 1 on both the editor and the master
					// row. For other currencies only the editor gets the rate, looked up for that
					// currency on the voucher date.
					if (cbMa_nt.RowResult["ma_nt"].ToString().Trim().Equals((StartupBase.M_MA_NT0.Trim())))
					{
						txtTy_gia.Value = 1 ;
						StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = 1;
					}
					else
						txtTy_gia.Value = StartUp.GetRates(cbMa_nt.RowResult["ma_nt"].ToString().Trim(), Convert.ToDateTime(this.txtNgay_ct.Value).Date);
				}
				// The owner recalculates even when the lookup row is null.
				Owner.TyGiaValueChange();
			}
		}

		private void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
		{
			// Base-currency vouchers have a fixed rate of 1, so focus is pushed on with a Tab key
			// press.
			if (!Voucher_Ma_nt0.Value)
				return;
			Win32.SendKey(ModifierKeys.None, Key.Tab);
		}

		private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
		{
			// No recalculation happens while viewing or when no action is active.
			if (FormTrans.currActionTask == ActionTask.View || FormTrans.currActionTask == ActionTask.None)
				return;
			// The owner recalculates only when the rate value actually changed.
			if (this.txtTy_gia.OldValue != this.txtTy_gia.nValue)
				Owner.TyGiaValueChange();
		}

		private void txtNgay_ct_LostFocus(object sender, RoutedEventArgs e)
		{

			// An empty voucher date defaults to the current date and time.
			if(txtNgay_ct.Value == DBNull.Value)
			{
				txtNgay_ct.Value = DateTime.Now;
			}
			if (!txtNgay_ct.IsFocusWithin)
			{
				if (FormTrans.currActionTask == ActionTask.Add || FormTrans.currActionTask == ActionTask.Edit || FormTrans.currActionTask == ActionTask.Copy)
				{
					if (StartUpTrans.M_ngay_lct.Equals("0")
					&& !string.IsNullOrEmpty(txtNgay_ct.Text.ToString()))
						this.txtngay_lct.Value = this.txtNgay_ct.Value;
				}
			}
		}

		private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (this.IsInEditMode.Value)
				if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
				{
					// Numbering applies only when the number is empty. so_cttmp and ma_qstmp hold
					// the last generated number and its series. Example: series A generated
					// "0001". If the number is cleared and the series is still A, "0001" is
					// reused. If the series is now B, a fresh number is generated and cached.
					if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()))
					{

						if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim()) ||
							!StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim().Equals(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"].ToString().Trim()))
						{
							this.txtSo_ct.Text = Owner.GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
							StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = this.txtSo_ct.Text;
							StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"] = this.txtMa_qs.Text;
						}
						else
							this.txtSo_ct.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim();
					}

					// Whenever CheckValidSoct returns true for this series, number and record id,
					// the number is replaced by a fresh one and the cache is updated.
					if (Owner.CheckValidSoct(StartupBase.SysObj, txtMa_qs.Text, txtSo_ct.Text, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
					{
						this.txtSo_ct.Text = Owner.GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
						StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = this.txtSo_ct.Text;
						StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"] = this.txtMa_qs.Text;
					}
				}
		}

		private void txtSo_ct_GotFocus(object sender, RoutedEventArgs e)
		{
			System.Data.DataTable data = null;
			data = ListFunc.GetSqlTableFieldList("v_PH77");
			// The limit follows the so_ct column length reported for that table.
			this.txtSo_ct.MaxLength = ListFunc.GetLengthColumn(data, "so_ct");
		}

		private void cbMa_nt_TextChanged(object sender, TextChangedEventArgs e)
		{
			this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
			{
				// Deferred to Background priority. The owner's istrungTT flag is recomputed from
				// the account, customer and currency texts.
				Owner.istrungTT.Value = StartUp.check_trungTT(Owner.txttk_i.Text, Owner.txtMa_kh_i.Text, this.cbMa_nt.Text);

			}));
		}
		/// <summary>
		/// tam thơi nhảy sang phiếu xuất
		/// </summary>
		
		private void txtFocus_GotFocus(object sender, RoutedEventArgs e)
		{
			
			// The issue group is shown, the receipt group hidden and the second tab selected
			// before focus moves to the issue layout's sink.
			Owner.gbPx.Visibility = System.Windows.Visibility.Visible;
			Owner.gbRcpt.Visibility = System.Windows.Visibility.Hidden;
			Owner.tabctrlMain.SelectedIndex = 1;
			// Deferred so the focus request runs after the tab switch has been processed.
			this.Dispatcher.BeginInvoke(new System.Action(() =>
			{
				 Owner.Grdpx.txtFocus.Focus();
			}), System.Windows.Threading.DispatcherPriority.Background);
		}

		internal void OnChonInv()
		{
			
			// The series lookup is refreshed first. The lost-focus logic is then reused with null
			// arguments, which that handler never reads.
			this.txtMa_qs.SearchInit();
			this.txtMa_qs_PreviewLostFocus(null, null);

		}
	}
}
