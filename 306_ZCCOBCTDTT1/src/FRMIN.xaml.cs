/*
 * Prints and previews a report whose amount columns are split into groups of four. On load,
 * dsPrint gains a one-row header table and tbDetail0, a copy of tbDetail that keeps only the
 * columns up to ftag plus four decimal slots. V_Xem copies each group of four amount columns, with
 * their uppercased names, into those slots and previews each group in turn. V_In instead cuts the
 * semicolon lists in the first table's first row into tails of five items and prints once per
 * tail. Both hide the form first and close it at the end.
 */
namespace ZCCOBCTDTT1
{
	/// <summary>
	/// FrmIn
	/// </summary>
	public partial class FrmIn : JalroTra.Form
	{
		/// <summary>
		/// Must already hold a table named tbDetail with columns ftag and T_T when the form loads,
		/// since Form_Loaded reads their ordinals; the header and tbDetail0 tables are added to it
		/// there.
		/// </summary>
		public System.Data.DataSet dsPrint = new System.Data.DataSet();
		public bool nhom_sc = false;
		System.Data.DataTable tbHeader = new System.Data.DataTable();
		System.Data.DataTable tbDetail0 = new System.Data.DataTable();
		/// <summary>
		/// fix is the ordinal of ftag, the last fixed column; len is the ordinal of the last amount
		/// column to print, set from T_T on load and widened in V_Xem.
		/// </summary>
		int fix = 0;
		int len = 0;
		
		public FrmIn()
		{
			InitializeComponent();
			BindingSysObj = JalroTra.StartupBase.SysObj;
			LorlaNor.SysFunc.LoadIcon(this);
			GridSearch.LocalSysObj = JalroTra.StartupBase.SysObj;
			GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString().Trim();
			
			//Set ngôn ngữ hiển thị nút Xuất Export
			if ((BindingSysObj.GetOption("M_LAN")).ToString().Equals("V"))
			{
				// With the Vietnamese option the export label comes from GetSysVar, with any other
				// language from GetSysVar2.
				BtnExport.Content = BindingSysObj.GetSysVar("M_EXPORT_SIGN").ToString() + "";
			}
			else
			{
				BtnExport.Content = BindingSysObj.GetSysVar2("M_EXPORT_SIGN").ToString() + "";
			}
		}

		private void Form_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			GridSearch.DSource = dsPrint;
			
			GridSearch.ReportPreviewMouseDoubleClick += new SmReport.ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
			
			tbHeader.Columns.Add("cl1");
			tbHeader.Columns.Add("cl2");
			tbHeader.Columns.Add("cl3");
			tbHeader.Columns.Add("cl4");
			tbHeader.TableName = "tbHeader";
			// This single empty row is what V_Xem fills with the four column captions.
			tbHeader.Rows.Add(new object[]{"","","",""});
			dsPrint.Tables.Add(tbHeader.Copy());
			
			// The copy keeps tbDetail's rows, so tbDetail0 already has the rows that V_Xem writes
			// into.
			tbDetail0 = dsPrint.Tables["tbDetail"].Copy();
			tbDetail0.TableName = "tbDetail0";
			dsPrint.Tables.Add(tbDetail0.Copy());
			fix = dsPrint.Tables["tbDetail"].Columns["ftag"].Ordinal;
			len = dsPrint.Tables["tbDetail"].Columns["T_T"].Ordinal;
			
			// Drops every column after ftag, so the four decimal columns added next sit at
			// ordinals fix+1 to fix+4, the slots V_Xem fills.
			while (dsPrint.Tables["tbDetail0"].Columns.Count > fix + 1)
			{
				dsPrint.Tables["tbDetail0"].Columns.RemoveAt(fix + 1);
			}
			
			//tạo 4 cột mày cộng tiền
			
			dsPrint.Tables["tbDetail0"].Columns.Add("magd1",typeof(decimal));
			dsPrint.Tables["tbDetail0"].Columns.Add("magd2",typeof(decimal));
			dsPrint.Tables["tbDetail0"].Columns.Add("magd3",typeof(decimal));
			dsPrint.Tables["tbDetail0"].Columns.Add("magd4",typeof(decimal));
		}
		
		private void GridSearch_ReportPreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			V_Xem();
		}
		
		private void btnxem_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			V_Xem();
		}

		public void V_Xem()
		{
			Hide();
			
			Infragistics.Windows.DataPresenter.DataRecord data = GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
			if (data != null)
			{
				string lan = data.Cells["lan"].Value.ToString().Trim().Equals("Việt") ? "V" : "E";
				string mau = data.Cells["mau"].Value.ToString().Trim();
				
				// For any template other than VND, every column after ftag is printed, not just
				// those up to T_T.
				if (!mau.Equals("VND"))
				{
					len = dsPrint.Tables["tbDetail"].Columns.Count - 1;
				}
				
				//Số lân lặp theo số cột in. Mỗi lần in 4 càc cột cộng tiền
				int slan = (len - fix) / 4;
				if ((len - fix) % 4 > 0) slan++;
				
				// i walks the source columns across all groups; sl counts the columns still to
				// print.
				int i = fix + 1;
				int sl = len - fix;
				
				for (int count = 0; count < slan; count++)
				{
					int j = 1;
					// Only the first four data rows are copied, each guarded by the source row
					// count; the header cell takes the source column name in upper case, with T_T
					// shown as a total caption in the chosen language.
					while (i <= len && j <= 4 && j <= sl)
					{
						if (dsPrint.Tables["tbDetail"].Rows.Count > 0) dsPrint.Tables["tbDetail0"].Rows[0][fix + j] = dsPrint.Tables["tbDetail"].Rows[0][i];
						if (dsPrint.Tables["tbDetail"].Rows.Count > 1) dsPrint.Tables["tbDetail0"].Rows[1][fix + j] = dsPrint.Tables["tbDetail"].Rows[1][i];
						if (dsPrint.Tables["tbDetail"].Rows.Count > 2) dsPrint.Tables["tbDetail0"].Rows[2][fix + j] = dsPrint.Tables["tbDetail"].Rows[2][i];
						if (dsPrint.Tables["tbDetail"].Rows.Count > 3) dsPrint.Tables["tbDetail0"].Rows[3][fix + j] = dsPrint.Tables["tbDetail"].Rows[3][i];
						dsPrint.Tables["tbHeader"].Rows[0][j-1] = dsPrint.Tables["tbDetail"].Columns[i].ColumnName.ToUpper();
						if (dsPrint.Tables["tbHeader"].Rows[0][j-1].ToString().Equals("T_T")) dsPrint.Tables["tbHeader"].Rows[0][j - 1] = lan.Equals("V") ? "TỔNG CỘNG" : "TOTAL";
						j++;
						i++;
					}
					
					// j ends one past the last filled slot, so j - 1 columns were used in this
					// group.
					sl -= j - 1;
					
					// Unused slots of a short last group get 0 and a blank caption so values from
					// the previous group do not show again.
					if (j <= 4)
					{
						for (; j <= 4; j++)
						{
							if (dsPrint.Tables["tbDetail"].Rows.Count > 0) dsPrint.Tables["tbDetail0"].Rows[0][fix + j] = 0;
							if (dsPrint.Tables["tbDetail"].Rows.Count > 1) dsPrint.Tables["tbDetail0"].Rows[1][fix + j] = 0;
							if (dsPrint.Tables["tbDetail"].Rows.Count > 2) dsPrint.Tables["tbDetail0"].Rows[2][fix + j] = 0;
							if (dsPrint.Tables["tbDetail"].Rows.Count > 3) dsPrint.Tables["tbDetail0"].Rows[3][fix + j] = 0;
							dsPrint.Tables["tbHeader"].Rows[0][j - 1] = "";
						}
					}
					
					//Đổ xuống dòng lưới in
					GridSearch.DSource = dsPrint;
					// Previews the current group before the next pass overwrites the slots.
					GridSearch.V_Xem(true);
				}
				
			}
			Close();
		}

		/// <summary>
		/// Returns the items of a semicolon list from index lan_hien*5 to the end, joined again
		/// with semicolons, or an empty string when the start is past the end; for a;b;c;d;e;f;g
		/// and lan_hien 1 it returns f;g, for lan_hien 0 the whole list.
		/// </summary>
		private string GetTitleOrDetailReport (string title_report, int lan_hien)
		{
			string _return = "";
			string[] _mang = title_report.Split(';');
			int begin = lan_hien*5;
			for(int i = begin; i < _mang.Length; i++)
			{
				_return += _mang[i].ToString() + ";";
			}
			if (_return == "") return "";
			return _return.Substring(0, _return.Length-1);
		}
		
		private void btnthoat_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			Close();
		}

		private void btnin_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			V_In();
		}
		
		public void V_In()
		{
			Hide();
			
			// The originals are kept in locals because the loop overwrites these same fields of
			// the first row.
			string _v_title_report = dsPrint.Tables[0].Rows[0]["v_title_report"].ToString();
			string _e_title_report = dsPrint.Tables[0].Rows[0]["e_title_report"].ToString();
			string _value_detail_report = dsPrint.Tables[0].Rows[0]["value_detail_report"].ToString();
			
			string _v_title_report_nt = dsPrint.Tables[0].Rows[0]["v_title_report_nt"].ToString();
			string _e_title_report_nt = dsPrint.Tables[0].Rows[0]["e_title_report_nt"].ToString();
			string _value_detail_report_nt = dsPrint.Tables[0].Rows[0]["value_detail_report_nt"].ToString();
			
			string[] _mang = _v_title_report.Split(';');
			// With 12 title items lan is 2, so passes 0, 1 and 2 print the items from index 0, 5
			// and 10 onward; the loop stops early once the detail list has nothing left at the
			// current start.
			int lan = _mang.Length / 5;
			for (int i = 0; i <= lan; i++)
			{
				if (GetTitleOrDetailReport(_value_detail_report, i) == "")
				{
					break;
				}
				dsPrint.Tables[0].Rows[0]["v_title_report"] = GetTitleOrDetailReport(_v_title_report, i);
				dsPrint.Tables[0].Rows[0]["e_title_report"] = GetTitleOrDetailReport(_e_title_report, i);
				dsPrint.Tables[0].Rows[0]["value_detail_report"] = GetTitleOrDetailReport(_value_detail_report, i);

				dsPrint.Tables[0].Rows[0]["v_title_report_nt"] = GetTitleOrDetailReport(_v_title_report_nt, i);
				dsPrint.Tables[0].Rows[0]["e_title_report_nt"] = GetTitleOrDetailReport(_e_title_report_nt, i);
				dsPrint.Tables[0].Rows[0]["value_detail_report_nt"] = GetTitleOrDetailReport(_value_detail_report_nt, i);
				GridSearch.DSource = dsPrint;
				
				GridSearch.V_In(1);
			}
			Close();
		}

		private void BtnExport_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// The native handle of this window is passed, with an empty string, to the PDF export.
			System.IntPtr windowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
			GridSearch.V_XuatPdf(string.Empty,windowHandle);
		}
	}
}
