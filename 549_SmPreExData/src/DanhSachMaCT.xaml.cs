/*
 * Dialog for picking voucher codes of one voucher type from a checkbox grid. The constructor loads
 * the list through the shared system object and checks rows from the passed semicolon-separated
 * codes. On load, codes already in strVouchers are checked again and the first row gets focus.
 * Space toggles the active row, Ctrl+A checks all rows, Ctrl+U clears all rows, and Escape closes
 * the dialog. Both closing and OK join the checked codes back into strVouchers, which the caller
 * reads after ShowDialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using SmErrorLib;

namespace SmPreExData
{
	/// <summary>
	/// Interaction logic for DanhSachMaCT.xaml
	/// </summary>
	public partial class DanhSachMaCT : FormList
	{
		private CodeValueBindingObject Voucher_Lan0;
		public string strVouchers = string.Empty;
		private string[] arrVoucher = null;
		private int loaiPhieu = 1;
		private string ma_cts = "";

		public DanhSachMaCT(int _loaiPhieu, string _ma_cts)
		{
			this.InitializeComponent();
			loaiPhieu = _loaiPhieu;
			ma_cts = _ma_cts;
			LoadData(loaiPhieu);
		}

		/// <summary>
		/// Backing list for the grid; key handling matches rows to grid records by index, so its
		/// order must stay that of the loaded table.
		/// </summary>
		private List<VoucherViewModel> Vouchers = new List<VoucherViewModel>();

		private void DanhSachMaCT_Loaded(object sender, RoutedEventArgs e)
		{
			this.Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");
			this.Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");

		   
			if (strVouchers.Trim()!=string.Empty)
			{
				// This loop only adds checks: a code in strVouchers that matches no loaded row is
				// ignored, and rows already checked stay checked.
				arrVoucher = strVouchers.Trim().Split(';');
				for(int i=0;i<arrVoucher.Count();i++)
				{
					bool discoverId = false;
					for(int j=0;j< Vouchers.Count && discoverId == false ;j++)
					{
						if (Vouchers[j].ma_ct.Trim() == arrVoucher[i].Trim())
                        {
							Vouchers[j].IsChecked = true;
							discoverId = true;
						}
					}
				}
			}

			if (this.GrdDsCT.Records.Count > 0)
			{
				Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
				{
					this.GrdDsCT.ActiveRecord = (Record)(this.GrdDsCT.Records[0] as DataRecord);
					this.GrdDsCT.Focus();
				}));
			}
		}
		private void LoadData(int _loaiPhieu)
		{
			try
			{

				DataTable dtCT = new DataTable();
				var command = new System.Data.SqlClient.SqlCommand($"Exec GetDMCT3 @loai_phieu");
				command.Parameters.Add("@loai_phieu", SqlDbType.Int).Value = _loaiPhieu;
				dtCT = StartupBase.SysObj.ExcuteReader(command).Tables[0];
				// Every row starts checked, so with no preset codes the whole list is selected.
				Vouchers = dtCT.AsEnumerable().Select(v => new VoucherViewModel
				{
					IsChecked = true,
					ma_ct = v.Field<string>("ma_ct"),
					ten_ct = v.Field<string>("ten_ct"),
					ten_ct2 = v.Field<string>("ten_ct2"),
				}).ToList();

				// With preset codes, all rows are cleared first and then only exact matches are
				// checked, so "A;B" leaves just A and B checked.
				if (!string.IsNullOrEmpty(ma_cts))
				{
					foreach (VoucherViewModel v in Vouchers) { v.IsChecked = false; }
					foreach (string mact in ma_cts.Split(';'))
					{
						foreach (VoucherViewModel v in Vouchers)
						{
							if (mact.Equals(v.ma_ct)) v.IsChecked = true;
						}
					}
				}

				this.GrdDsCT.DataContext = new CommunityViewModel(Vouchers);
			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}

		}
		private void DanhSachMaCT_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			string strResult = string.Empty;
			for (int i = 0; i < this.Vouchers.Count; i++)
			{
				if (this.Vouchers[i].IsChecked)
					strResult += ";" + this.Vouchers[i].ma_ct.Trim();
			}
			// Drops the leading separator: checked rows A and B give ";A;B" and then "A;B", and no
			// checked rows give an empty string.
			this.strVouchers = strResult.Length == 0 ? strResult : strResult.Substring(1);
		}
		

		private void GrdDsCT_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			int index = -1;
			if (Keyboard.IsKeyDown(Key.Space))
			{
				// Uses the active record's index into Vouchers, which holds while the grid shows
				// the list in its loaded order.
				index = this.GrdDsCT.ActiveRecord.Index;
				Vouchers[index].IsChecked = Vouchers[index].IsChecked ? false : true;
			}
		}

		private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.A && (Keyboard.Modifiers == ModifierKeys.Control) )
			{
				foreach (VoucherViewModel v in Vouchers) { v.IsChecked = true; }
			}

			if (e.Key == Key.U && (Keyboard.Modifiers == ModifierKeys.Control) )
			{
				foreach (VoucherViewModel v in Vouchers) { v.IsChecked = false; }
			}
			if (e.Key == Key.Escape && (Keyboard.Modifiers == ModifierKeys.None))
				this.Close();
		}

		public bool CheckValid()
		{
			string strResult = string.Empty;
			for (int i = 0; i < this.Vouchers.Count; i++)
			{
				if (this.Vouchers[i].IsChecked)
					strResult += ";" + this.Vouchers[i].ma_ct.Trim();
			}
			this.strVouchers = strResult.Length == 0 ? strResult : strResult.Substring(1);
			// Never rejects; it only refreshes strVouchers so the result is ready before the
			// dialog closes.
			return true;
		}

		private void grdMain_OnOk(object sender, RoutedEventArgs e)
		{
			if (CheckValid())
			{
				this.DialogResult = true;
			}           
		}

	   
	}
}
