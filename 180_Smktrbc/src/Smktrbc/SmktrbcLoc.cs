/*
 * Filter window that takes a year, a period range, a unit code and a backup flag, then runs
 * whichever report tab is selected. The constructor reorders the tabs from the smktrbcmau table
 * and binds the report combo box. On OK the periods are checked and SmBackup.exe may run. Next the
 * selected tab's IReport.Execute is called, and then the window closes the shared waiting
 * indicator, shows a result message and shuts the application down. ReportChecking.HasError is
 * cleared before Execute and read afterwards to pick the message.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Data;
using System.Data.SqlClient;

using JalroTra;
using SmReport;

using Infragistics.Windows.Editors;
using LorlaNor;


namespace Smktrbc
{
	/// <summary>
	/// Interaction logic for SmktrbcLoc.xaml
	/// </summary>
	public partial class SmktrbcLoc : FormFilter
	{
		public SmktrbcLoc()
		{
			InitializeComponent();

			txtYear.Value = DateTime.Now.Year;
			// The date mask comes from the culture's short date pattern, with '/' replaced by the
			// first character of the culture's date separator.
			this.txtNgay_ct1.Format = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern.Replace('/', System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.DateSeparator[0]);
			this.txtNgay_ct2.Format = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern.Replace('/', System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.DateSeparator[0]);
			
			if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) LoadTemplate();
		}

		/// <summary>
		/// When Cmd.Parameter is not blank, it filters the type column as a substring: a parameter
		/// X becomes LIKE '%X%'.
		/// </summary>
		private void LoadTemplate()
		{
			string sql = "SELECT stt, ma_bc, ten_bc, ten_bc2 FROM smktrbcmau ORDER BY stt";
			SqlCommand cmd = new SqlCommand();
			if (Cmd.Parameter.Trim() != "")
			{
				sql = "SELECT stt, ma_bc, ten_bc, ten_bc2 FROM smktrbcmau WHERE type LIKE @type ORDER BY stt";
				cmd.Parameters.AddWithValue("@type", "%" + Cmd.Parameter.Trim() + "%");
			}
			cmd.CommandText = sql;
			DataSet ds1 = StartupBase.SysObj.ExcuteReader(cmd);
            if (ds1.Tables.Count == 0) return;
			// Each stt value is a 1-based position in the tab list defined in XAML, so stt rows 3,
			// 1 put the third tab first and then the first. An stt past the tab count throws
			// inside the try, and only the tabs added before it remain.
			int[] STT = ds1.Tables[0].Rows.Cast<DataRow>().Select(x => int.Parse(x["stt"].ToString())).ToArray();
			var TabItems = tabCtrl.Items.Cast<TabItem>().ToArray();
			try
			{
				tabCtrl.Items.Clear();
				foreach (int i in STT)
					tabCtrl.Items.Add(TabItems[i - 1]);
			}
			catch (Exception)
			{
			}
			cboBc.SelectedIndex = -1;
			cboBc.ItemsSource = ds1.Tables[0].DefaultView;
            // The display column follows M_LAN: "V" shows ten_bc, and any other value shows
            // ten_bc2.
            cboBc.DisplayMemberPath = StartupBase.M_LAN.Equals("V") ? "ten_bc" : "ten_bc2";
			cboBc.SelectedIndex = 0;

		}

		public int Year
		{
			get
			{
				return (int)txtYear.nValue;
			}
			set
			{
				txtYear.nValue = value;
			}
		}

		public int Ky1
		{
			get
			{
				return (int)txtKy1.nValue;
			}
			set
			{
				txtKy1.nValue = value;
			}
		}
		public int Ky2
		{
			get
			{
				return (int)txtKy2.nValue;
			}
			set
			{
				txtKy2.nValue = value;
			}
		}
		/// <summary>
		/// A year of 0 returns silently. The two LostFocus calls refresh both period dates before
		/// the checks. If either period is 0, or Ky1 is greater than Ky2, a message appears and the
		/// form stays open.
		/// </summary>
		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
			if (Year == 0)
				return;
			txtKy1_LostFocus(txtYear, null);
			txtKy2_LostFocus(txtYear, null);
			if (Ky1 == 0 || Ky2 == 0)
			{
				ExMessageBox.Show(360, StartUp.SysObj, "Kỳ từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}
			if (Ky1 > Ky2)
			{
				ExMessageBox.Show(365, StartUp.SysObj, "Đến kỳ phải lớn hơn từ kỳ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}
			base.Hide();
			// Backup text "1" copies SmBackup.exe through SysObj.SynchroFile and waits for that
			// process to exit before any check runs.
			if (txtBackup.Text.Trim() == "1")
			{
				StartupBase.SysObj.SynchroFile(".", "SmBackup.exe");
				System.Diagnostics.Process proc = System.Diagnostics.Process.Start("SmBackup.exe");
				proc.WaitForExit();
			}

			// Only a tab whose content implements IReport is executed. HasError is cleared just
			// before the call, so the message below reflects this run.
			if (tabCtrl.SelectedItem != null && (tabCtrl.SelectedItem as TabItem).Content is IReport)
			{
				ReportChecking.HasError = false;
				((tabCtrl.SelectedItem as TabItem).Content as IReport).Execute(Year, Ky1, Ky2, txtMa_dvcs.Text.Trim());
			}

			StartUp.waiting.Close();
			Activate();
			// HasError false and true show messages with different codes, 6021 and 54321.
			if (ReportChecking.HasError == false)
				ExMessageBox.Show(6021, StartUp.SysObj, "Chương trình không phát hiện ra sai lệch nào trong số liệu.", "", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
			else
				ExMessageBox.Show(54321, StartUp.SysObj, "Chương trình đã thực hiện xong.", "", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);

			// The window is a single-use tool: after one run the whole application exits.
			Application.Current.Shutdown();
		}
		/// <summary>
		/// This empty override skips the base OnClosed logic.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
		}

		protected override bool IsEnterToPassObject(object sender)
		{
			if (sender is MaskedBox || sender is CheckEditor) return true;

            return base.IsEnterToPassObject(sender);
		}

		/// <summary>
		/// Sets the start date of period Ky1 in Year through NgayTC; nothing happens while either
		/// value is 0.
		/// </summary>
		private void txtKy1_LostFocus(object sender, RoutedEventArgs e)
		{
			if (Year == 0 || Ky1 == 0)
				return;
			txtNgay_ct1.Value = NgayTC.StartOfPeriod(Year, Ky1);
		}
		/// <summary>
		/// Sets the end date of period Ky2 the same way.
		/// </summary>
		private void txtKy2_LostFocus(object sender, RoutedEventArgs e)
		{
			if (Year == 0 || Ky2 == 0)
				return;
			txtNgay_ct2.Value = NgayTC.EndOfPeriod(Year, Ky2);
		}
		/// <summary>
		/// Fills both period dates, then looks up the unit code and shows its name in the language
		/// chosen by M_LAN.
		/// </summary>
		private void Form_Loaded(object sender, RoutedEventArgs e)
		{
			txtKy1_LostFocus(null, null);
			txtKy2_LostFocus(null, null);

			txtYear.Focus();

			txtMa_dvcs.SearchInit();
			if (txtMa_dvcs.RowResult != null)
			{
                if(StartupBase.M_LAN=="V")
				    txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs"].ToString();
                else txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
			} 
		}
		private void txtKy_GotFocus(object sender, RoutedEventArgs e)
		{
			var txt = sender as NumericTextBox;
			txt.SelectAll();
		}
		/// <summary>
		/// Clears the unit name when the typed code has no matching row; otherwise it shows
		/// ten_dvcs or ten_dvcs2 according to M_LAN.
		/// </summary>
		private void txtMa_dvcs_LostFocus(object sender, RoutedEventArgs e)
		{
			var txt = sender as AutoCompleteTextBox;
			if(txt.RowResult==null)
            {
    			txtTen_dvcs.Text = "";
                return;
            }
			try
			{
				if (txt.RowResult != null)
				{
					if (StartupBase.M_LAN == "V")
                        txtTen_dvcs.Text = txt.RowResult["ten_dvcs"].ToString();
                    else txtTen_dvcs.Text = txt.RowResult["ten_dvcs2"].ToString();
				}
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// The code M_TK_DU0 returns Options.M_TK_DU0; every other code goes to the base lookup.
		/// </summary>
		public override string GetLanguageString(string code, string language)
		{
			if (code == "M_TK_DU0")
				return Options.M_TK_DU0;

			return base.GetLanguageString(code, language);
		}
	}
}
