#define IS_HDDT

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SmVoucherLib;
using JalroTra;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Windows.Threading;

namespace ZCINCTPXV
{
	public partial class FrmINCTPXV : FormTrans
	{
		int iOldRow = 0; 
		public static int iRow; // Luu vi tri cua ban ghi hien hanh
		CodeChecker dsdm = new CodeChecker();
		
		CodeValueBindingObject Voucher_Ma_nt0;
		CodeValueBindingObject Voucher_Ma_nt1;

		CodeValueBindingObject Voucher_Lan0;
		CodeValueBindingObject Sd2Dvt;

		CodeValueBindingObject IsInEditMode = null;
		CodeValueBindingObject IsInEInvoice = null;

		CodeValueBindingObject IsCheckedSua_tien = null;
		CodeValueBindingObject IsSua_tk_no = null;
		CodeValueBindingObject IsCheckedSua_gia = null;

		CodeValueBindingObject Ty_Gia_ValueChange;


		private DataSet dsCheckData;

		public DataSet DsVitual;

		public static bool isDanhSoCtbyFail;
		public static bool isCancelVoucher;

		string so_ct_loc_pn = string.Empty;

		public FrmINCTPXV()
		{
			InitializeComponent();
			C_QS = txtMa_qs; C_NgayHT = txtNgay_ct; C_So_ct = txtSo_ct; C_Ma_nt = txtma_nt;
			if (SmVoucherLib.StartUpTrans.M_ma_nt0.Equals("VND")) gridlayoutHDDT10.RowDefinitions[5].Height = new GridLength(0, GridUnitType.Pixel);
		}

		private void FrmINCTPXV_Loaded(object sender, RoutedEventArgs e)
		{
			// Khoi tao cac phuong thuc static
			try
			{
				// Khai bao action task
				currActionTask = SmDefine.ActionTask.Edit;
				// ghi nhan ban ghi final
				if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count > 1)
					iRow = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
				else
					iRow = 0;

				IsInEditMode = (CodeValueBindingObject)FormMain.FindResource("IsInEditMode");
				IsInEInvoice = (CodeValueBindingObject)FormMain.FindResource("IsInEInvoice");
				Voucher_Ma_nt0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt0");
				Voucher_Ma_nt1 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Ma_nt1");
				Voucher_Lan0 = (CodeValueBindingObject)FormMain.FindResource("Voucher_Lan0");
				IsCheckedSua_tien = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_tien");
				IsSua_tk_no = (CodeValueBindingObject)FormMain.FindResource("IsSua_tk_no");
				IsCheckedSua_gia = (CodeValueBindingObject)FormMain.FindResource("IsCheckedSua_gia");
				Ty_Gia_ValueChange = (CodeValueBindingObject)FormMain.FindResource("Ty_Gia_ValueChange");

				Sd2Dvt = (CodeValueBindingObject)FormMain.FindResource("sd2dvt");


				var bindingIsInEEditMode = new Binding("Value");
				bindingIsInEEditMode.Source = IsInEditMode;
				bindingIsInEEditMode.Mode = BindingMode.OneWay;
				SetBinding(SmVoucherLib.FormTrans.IsEditModeProperty, bindingIsInEEditMode);

				var bindingInEInvoice = new Binding("Value");
				bindingInEInvoice.Source = IsInEInvoice;
				bindingInEInvoice.Mode = BindingMode.TwoWay;
				SetBinding(SmVoucherLib.FormTrans.IsEInvoiceProperty, bindingInEInvoice);


				M_LAN = JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString();
				GrdCt.Lan = M_LAN;
				Sd2Dvt.Text = StartUp.M_2DVT_CK;
				Sd2Dvt.Value = StartUp.M_2DVT_CK == "1";

				FreeCodeFieldLib.InitFreeCodeField(JalroTra.StartupBase.SysObj, GrdCt, StartUpTrans.Ma_ct, 1);
				if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
				{
					StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
					txtStatus.ItemsSource = SmVoucherLib.StartUpTrans.tbStatus.DefaultView;
					LoadData();
					IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
					IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1";
					IsSua_tk_no.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_dl"].ToString().Trim() != "";
					IsCheckedSua_gia.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["px_gia_dd"].ToString() == "1";
					Ty_Gia_ValueChange.Value = true;
				}

				if (StartUp.M_CT_PN_DC.Equals("2"))
				{
					gbPNDC.Visibility = Visibility.Collapsed;
					txtMa_qs_pn.IsTabStop = false;
					txtSo_ct_pn.IsTabStop = false;
					Grid.SetRowSpan(gbInfo, 2);
				}
				else
					txtMa_qs_pn.AllowEmty = false;

				if (!DesignerProperties.GetIsInDesignMode(this))
				{
					if (StartUp.M_SD_HDDT.Equals("1"))
						tabHDDT.Visibility = System.Windows.Visibility.Visible;
					else
						tabHDDT.Visibility = System.Windows.Visibility.Collapsed;
				}


				Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
				{
					if (StartUp.M_SD_HDDT.Equals("1"))
					{
						tabHDDT.Header = StartUpTrans.M_LAN.Equals("V") ? "_3. Px điện tử" : "_3. Electronic issue";
						tabItemNote.Header = StartUpTrans.M_LAN.Equals("V") ? "_4. Ghi chú" : "_4. Note";
					}
					else
					{
						tabHDDT.Header = StartUpTrans.M_LAN.Equals("V") ? "_2. Px điện tử" : "_2. Electronic issue";
						tabItemNote.Header = StartUpTrans.M_LAN.Equals("V") ? "_3. Ghi chú" : "_3. Note";
					}
				}));


				tabPHInfo.Visibility = Visibility.Visible;

				IsInEInvoice.Value = IsEInvoice;
				Voucher_Lan0.Value = this.M_LAN.Equals("V");

				Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
				Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(SmVoucherLib.StartUpTrans.M_ma_nt0);
				binding_ma_nt1(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());

				TabInfo.SelectedIndex = 0;
				SetFocusToolbar();

				if (JalroTra.StartupBase.SysObj.GetOption("M_TON_KHO13").ToString() != "1")
				{
					// Ton kho du 2 don vi tinh
					if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13"))
						GrdCt.FieldLayouts[0].Fields["ton13"].Visibility = Visibility.Collapsed;
					if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13_dvt_hai"))
						GrdCt.FieldLayouts[0].Fields["ton13_dvt_hai"].Visibility = Visibility.Collapsed;
				}

				if (!StartUp.M_TON_KHO13_2DVT.Equals("3"))
				{
					// Neu cau hinh ton kho 1 don vi tinh
					if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13_dvt_hai"))
						GrdCt.FieldLayouts[0].Fields["ton13_dvt_hai"].Visibility = Visibility.Collapsed;
				}

				if (JalroTra.StartupBase.SysObj.GetOption("M_TON_KHO13").ToString() == "1")
					if (!StartUp.M_TON_KHO13_2DVT.Equals("3"))
						if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13"))
							GrdCt.FieldLayouts[0].Fields["ton13"].Width = new Infragistics.Windows.DataPresenter.FieldLength(80);


				if (JalroTra.StartupBase.SysObj.GetOption("M_TON_KHO13").ToString() == "1")
					if (StartUp.M_TON_KHO13_2DVT.Equals("3"))
						if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "ton13"))
							GrdCt.FieldLayouts[0].Fields["ton13"].Label = StartUpTrans.M_LAN.Equals("V") ? "Tồn kho đvt" : "Stock Unit";

				LoadGiaPX();

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void LoadData()
		{
			string M_VIEW_CK = JalroTra.Sys.Option["M_VIEW_CK"].ToString().Trim();
			if (M_VIEW_CK == "1")
			{
				if (Tables.Count > 0 && TablePh.Rows.Count > 2 && String.IsNullOrEmpty(StartUpTrans.Editing_Stt_Rec))
					StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "1=0";
			}

			// Tab thong tin chung
			GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
			gridlayout40.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
			gridlayout50.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;


			// Tab chi tiet
			GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
		}

		void V_Next()
		{
			if (iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1) iRow = iRow + 1; // bao gom ban ghi clone
			StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
			IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
			Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == SmVoucherLib.StartUpTrans.M_ma_nt0;
			Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
			LoadGiaPX();
		}

		void V_Previous()
		{
			if (iRow > 1 ) iRow = iRow - 1;
			StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
			IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
			Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == SmVoucherLib.StartUpTrans.M_ma_nt0;
			Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
			LoadGiaPX();
		}
		void V_Top()
		{
			iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count < 2 ? 0 : 1; // bao gom ban ghi clone
			StartUp.DataFilter(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
			IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
			Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == SmVoucherLib.StartUpTrans.M_ma_nt0;
			Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
			LoadGiaPX();
		}

		#region HDDT
#if IS_HDDT

		
		public int qs_hddt = 0; // 1: ap dung, ngược lại không
		public void LoadCtGridField()
		{
			// ap dung hoa don dien tu ==> bổ sung trường hiển thị cho giá và tiền VND
			string ma_qs = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString();
			SqlCommand cmd = new SqlCommand("select COUNT(*) from dmqs where ma_qs = @ma_qs and is_hddt = 1");
			cmd.Parameters.AddWithValue("@ma_qs", ma_qs);
			qs_hddt = (int)JalroTra.Sql.ExcuteScalar(cmd);

			if (StartUp.M_SD_HDDT.Equals("1"))
			{
				if (qs_hddt == 1)
				{
					if (StartUpTrans.M_ma_nt0.Equals(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"]))
					{
						GrdCt.FieldLayouts[0].Fields["gia2"].Visibility = Visibility.Hidden;
						GrdCt.FieldLayouts[0].Fields["tien2"].Visibility = Visibility.Hidden;
						GrdCt.FieldLayouts[0].Fields["gia2"].Settings.CellMaxWidth = 0;
						GrdCt.FieldLayouts[0].Fields["tien2"].Settings.CellMaxWidth = 0;
					}
					else
					{
						GrdCt.FieldLayouts[0].Fields["gia2"].Visibility = Visibility.Visible;
						GrdCt.FieldLayouts[0].Fields["tien2"].Visibility = Visibility.Visible;
						GrdCt.FieldLayouts[0].Fields["gia2"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["gia2"].Width.Value.Value;
						GrdCt.FieldLayouts[0].Fields["tien2"].Settings.CellMaxWidth = GrdCt.FieldLayouts[0].Fields["tien2"].Width.Value.Value;
					}
					GrdCt.FieldLayouts[0].Fields["gia_nt2"].Visibility = Visibility.Visible;
					GrdCt.FieldLayouts[0].Fields["tien_nt2"].Visibility = Visibility.Visible;
				}
				else
				{
					// ngược lại thì trường widthcell = 0
					GrdCt.FieldLayouts[0].Fields["gia2"].Visibility = Visibility.Hidden;
					GrdCt.FieldLayouts[0].Fields["tien2"].Visibility = Visibility.Hidden;
					GrdCt.FieldLayouts[0].Fields["gia_nt2"].Visibility = Visibility.Hidden;
					GrdCt.FieldLayouts[0].Fields["tien_nt2"].Visibility = Visibility.Hidden;
					GrdCt.FieldLayouts[0].Fields["gia2"].Settings.CellMaxWidth = 0;
					GrdCt.FieldLayouts[0].Fields["tien2"].Settings.CellMaxWidth = 0;
					GrdCt.FieldLayouts[0].Fields["gia_nt2"].Settings.CellMaxWidth = 0;
					GrdCt.FieldLayouts[0].Fields["tien_nt2"].Settings.CellMaxWidth = 0;
				}
			}
		}
#endif
		#endregion
	}

}
