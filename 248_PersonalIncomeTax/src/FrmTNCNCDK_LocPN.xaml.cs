/*
 * Filters vouchers by document number and date range, loads them through StartUp.LoadPN, and hands
 * back one chosen header with its detail rows. The caller sets ngay_ct and so_ct before showing
 * the dialog, then reads isOk, so_ct, tbPH and tbCT after it closes. GenKey builds the filter
 * string that btnNhan_Click passes to the loader. If there are several matches, or the number box
 * is empty, a FormView lets the user pick a header, and its detail rows are matched by stt_rec.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;

namespace PersonalIncomeTax
{
	public partial class FrmTNCNCDK_LocPN : JalroTra.Form
	{
		/// <summary>
		/// Upper date bound set by the caller. GenKey adds it as ngay_ct &lt;= value, with single
		/// quotes doubled.
		/// </summary>
		public string ngay_ct = string.Empty;

		public bool isOk = false;

		public string so_ct = string.Empty;

		public DataTable tbCT;

		public DataTable tbPH;

		public FrmTNCNCDK_LocPN()
		{
			InitializeComponent();
			Loaded += FrmCopy_Loaded;
		}

		private void FrmCopy_Loaded(object sender, RoutedEventArgs e)
		{
			base.Title = SysFunc.Cat_Dau(base.Title);
			txtso_ct.Text = so_ct;
			txtso_ct.Focus();
		}

		private string GenKey()
		{
			string text = "";
			if (!string.IsNullOrEmpty(ngay_ct))
			{
				text = text + " ngay_ct <= '" + ngay_ct.Replace("'", "''") + "'";
			}
			if (!string.IsNullOrEmpty(txtso_ct.Text.Trim()))
			{
				// A clause is joined with AND only when an earlier clause exists, so the filter
				// never starts with AND.
				if (!string.IsNullOrEmpty(text))
				{
					text += " AND ";
				}
				// The typed number is used as a LIKE pattern, so any wildcards the user enters
				// take effect. Quotes are doubled.
				text = text + " so_ct LIKE '" + txtso_ct.Text.Trim().Replace("'", "''") + "'";
			}
			if (txtNgay_ct_Tu.Value != null)
			{
				if (!string.IsNullOrEmpty(text))
				{
					text += " AND ";
				}
				// Dates are written as yyyyMMdd text, so comparing the strings orders them the
				// same way as the dates.
				text = text + " ngay_ct >= '" + $"{txtNgay_ct_Tu.dValue:yyyyMMdd}" + "'";
			}
			if (txtNgay_ct_Den.Value != null)
			{
				if (!string.IsNullOrEmpty(text))
				{
					text += " AND ";
				}
				text = text + " ngay_ct <= '" + $"{txtNgay_ct_Den.dValue:yyyyMMdd}" + "'";
			}
			if (string.IsNullOrEmpty(text))
			{
				// With no filters, 1=1 keeps the condition valid and matches every row.
				text = " 1=1 ";
			}
			return text;
		}

		private void btnNhan_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Both tables are cleared first, so an empty result or a dialog closed without a
				// choice leaves them null.
				tbCT = null;
				tbPH = null;
				DataSet dataSet = StartUp.LoadPN(GenKey());
				// When exactly one header matches a typed number, the tables are copied directly
				// and no browse is shown.
				if (dataSet.Tables[0].Rows.Count == 1 && !string.IsNullOrEmpty(txtso_ct.Text.Trim()))
				{
					tbPH = dataSet.Tables[0].Copy();
					tbCT = dataSet.Tables[1].Copy();
					so_ct = txtso_ct.Text.Trim();
				}
				else if (dataSet.Tables[0].Rows.Count > 0)
				{
					string invoiceFields = "ngay_ct:FL:100:h=Ngày c.từ:D;so_ct:FL:70:h=Số c.từ;ma_kh:100:h=Mã khách;ten_kh:180:h=Tên khách;dia_chi:180:h=Ðịa chỉ;dien_giai:225:h=Diễn giải;ma_nx:100:h=Mã nx;ma_nt:100:h=Mã nt;ty_gia:130:h=Tỷ giá:R;t_thue_nt:130:h=Tiền thuế n.tệ:N1;t_thue:130:h=Tiền thuế:N0;tk_thue_no:80:h=Tk thuế;t_so_luong:130:h=Số lượng:Q;t_tien_nt:130:h=Tiền n.tệ:N1;t_tien:130:h=Tiền:N0;t_tien_nt0:130:h=Tiền mua n.tệ:N1;t_tien0:130:h=Tiền mua:N0;t_cp_nt:130:h=Tổng chi phí n.tệ:N1;t_cp:130:h=Tổng chi phí:N0";
					string tranFields = "ma_vt:FL:100:h=Mã vật tư;ten_vt:FL:270:h=Tên vật tư;ma_kho_i:70:h=Mã kho;tien_nt:130:h=Tiền n.tệ:N1:AS;tien:130:h=Tiền:N0:AS;cp_nt:130:h=Chi phí n.tệ:N1;cp:130:h=Chi phí:N0";
					FormView formView = new FormView(StartupBase.SysObj, dataSet.Tables[0].DefaultView, dataSet.Tables[1].DefaultView, invoiceFields, tranFields, "stt_rec");
					formView.frmBrw.Title = SysFunc.Cat_Dau("Phiếu nhập");
					FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, formView.frmBrw.oBrowseCt, "PNA", 1);
					formView.frmBrw.LanguageID = "TNCNCDK_7";
					formView.ShowDialog();
					if (formView.DataGrid.ActiveRecord != null)
					{
						// DataItemIndex indexes Tables[0].DefaultView to read stt_rec. Select then
						// copies the matching header and all its detail rows into fresh clones.
						int index = (formView.DataGrid.ActiveRecord as DataRecord).DataItemIndex;
						if (index >= 0)
						{
							tbPH = dataSet.Tables[0].Clone();
							DataRow[] array = dataSet.Tables[0].Select(" stt_rec ='" + dataSet.Tables[0].DefaultView[index]["stt_rec"].ToString() + "'");
							tbPH.Rows.Add(array[0].ItemArray);
							tbCT = dataSet.Tables[1].Clone();
							DataRow[] array2 = dataSet.Tables[1].Select(" stt_rec ='" + dataSet.Tables[0].DefaultView[index]["stt_rec"].ToString() + "'");
							for (int i = 0; i < array2.Length; i++)
							{
								tbCT.Rows.Add(array2[i].ItemArray);
							}
							so_ct = dataSet.Tables[0].DefaultView[index]["so_ct"].ToString();
						}
					}
				}
				else
				{
					ExMessageBox.Show(1415, "Không có chứng từ nào như vậy!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
				// isOk is set true even when nothing was found or chosen, so callers must check
				// tbPH for null.
				isOk = true;
				Close();
			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}
		}

		private void Form_KeyUp(object sender, KeyEventArgs e)
		{
			// Escape closes the dialog with isOk false.
			if (e.Key == Key.Escape)
			{
				isOk = false;
				Close();
			}
		}
	}
}
