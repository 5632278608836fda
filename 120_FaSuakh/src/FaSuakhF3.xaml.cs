/*
 * A modal edit form for a single row, bound through a DataView that the caller assigns as
 * DataContext. When it loads, it formats three amount boxes and fills the name labels for the
 * preset asset, department and employee codes. It then keeps each name label in step with its
 * auto-complete box and recalculates a remaining value when one amount is left. Clicking OK sets
 * DialogResult to true, which the caller checks before it reads the edited row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SmReport;
using JalroTra;
using System.Data;
using System.Windows.Input;
using System.Windows.Threading;



namespace FaSuakh
{
	public partial class FaSuakhF3 : FormFilter
	{
		public FaSuakhF3()
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.
			LorlaNor.SysFunc.LoadIcon(this);
		}

		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult on a window shown with ShowDialog closes it and makes
			// ShowDialog return true; the caller saves nothing unless this happens.
			DialogResult = true;
		}

		private void FrmFaSuakhF3_Loaded(object sender, RoutedEventArgs e)
		{
			txtgt_kh_dc.Focus();
			// The SelectAll is queued at Background priority so it runs after the focus change
			// above has been processed.
			txtgt_kh_ky.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
			{
				txtgt_kh_dc.SelectAll();
			}));
			// The three amount boxes share the number format read from option M_IP_TIEN.
			txtgt_kh_ky.Format = txtgt_kh_dc.Format = txtgt_cl2.Format = BindingSysObj.GetOption("M_IP_TIEN").ToString();

			// Default in Firstable
			txtSo_the_ts.SearchInit();
			// The handlers are called directly with null event args so the name labels are filled
			// for the codes already in the row before the user moves focus.
			txtSo_the_ts_LostFocus(txtSo_the_ts, null);
			txtMa_bpsd.SearchInit();
			txtMa_bpsd_PreviewLostFocus(txtMa_bpsd, null);
			txtMa_nv.SearchInit();
			txtMa_nv_PreviewLostFocus(txtMa_nv, null);
		}


		private void txtSo_the_ts_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Hien ra the
			AutoCompleteTextBox send = sender as AutoCompleteTextBox;
			if (send.RowResult != null)
			{
				// When M_LAN is "V" the name is read from ten_ts, otherwise from ten_ts2; an empty
				// lookup clears the label.
				txtTen_ts.Text = send.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_ts" : "ten_ts2"].ToString();
			}
			else
				txtTen_ts.Text = "";
		}
		private void txtMa_bpsd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			AutoCompleteTextBox send = sender as AutoCompleteTextBox;
			if (send.RowResult != null)
			{
				txtTen_bpsd.Text = send.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_bpts" : "ten_bpts2"].ToString();
			}
			else
				txtTen_bpsd.Text = "";
		}
		private void txtMa_nv_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			AutoCompleteTextBox send = sender as AutoCompleteTextBox;
			if (send.RowResult != null)
			{
				txtTen_nv.Text = send.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_nv" : "ten_nv2"].ToString();
			}
			else
				txtTen_nv.Text = "";
		}

		#region Tính giá trị còn lại
		private void txtgt_kh_dc_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// kiem tra null de tranh Exception
			if (txtgt_kh_dc.Value != DBNull.Value && txtgt_kh_dc.nValue != 0)
				txtgt_cl2.Value = Convert.ToDecimal(((DataView)DataContext)[0]["gt_cl0"]) - txtgt_kh_dc.nValue + txtgt_kh_ky.nValue;
		}
		#endregion
	}
}
