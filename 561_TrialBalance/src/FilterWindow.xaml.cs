/*
 * Filter dialog for a report: it collects a document date, one or more unit codes (ma_dvcs) and a
 * report template, and also hosts a template manager for editing template rows. On OK it validates
 * the inputs and loads the chosen template's detail rows from dmmaubcct to run the formula checks.
 * It then marks that template as the default in Dmmaubc and, after the first use, has Xuly
 * regenerate its SQL and refresh the browse. Closing only hides the window, so one instance and
 * its state (selection, cached unit list, bResult) are reused across openings. Template edits go
 * through EditMau, which works on a one-row clone and copies it back only when the editor is
 * accepted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using NorvaVia;
using SmErrorLib;
using LorlaNor;
using SysLib;
using SmDefine;
using JalroTra;
using SmReport;
using System.Linq;
using System.Data.SqlClient;
using NorsaNoF4 = Gltcb200.NorsaNoF4;
using GltcbdvDvcs = Glcd1dv.Glcd1dvDvcs;

namespace TrialBalance
{
	/// <summary>
	/// Interaction logic for FilterWindow.xaml
	/// </summary>
	public partial class FilterWindow : SmReport.FormFilter
	{
		#region Variable

		/// <summary>
		/// Created in the constructor; its command events are attached only for the duration of
		/// manager.Show in btnTaoMau_Click.
		/// </summary>
		private Manager manager;
		/// <summary>
		/// While true, OK only validates and hides; once false, OK also calls Xuly.GenSql and
		/// oBrowse_CTRL_R.
		/// </summary>
		public bool isFirstLoad = true;
		/// <summary>
		/// Returned by ShowDialog; a successful OK sets it to true and nothing in this class sets
		/// it back to false.
		/// </summary>
		bool bResult = false;
		bool bIsAddedCloseHandler = false;
		private StartUp startUp;
		private string decisionNumber;
        /// <summary>
        /// Unit list cache filled on the first ListDvcs read; its tag column keeps the ticks from
        /// the last picker session.
        /// </summary>
        private	DataTable _listDvcs = null;

		#endregion
		#region Constructor

		public FilterWindow()
		{
			this.InitializeComponent();

			#region Designer DesignHelp

			// The template combo is filled only at run time, not in the designer.
			if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
			{
				this.LoadTemplate();
			}

			#endregion

			this.manager = new Manager(StartupBase.SysObj, "Gltcb", StartUp.TemplateFields, "stt;ma_so");
			// Defaults the filter date to today with the time part removed.
			this.txtNgay_ct.Value = DateTime.Now.Date;
			
		}
        
        /// <summary>
        /// Used by OK when isFirstLoad is false, so it must be set before a second OK.
        /// </summary>
        public StartUp Xuly
		{
			get { return this.startUp; }
			set { this.startUp = value; }
		}
		#endregion
        
        private void txtMaDVCS_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F11 opens the unit picker only when no modifier key is held.
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
            {
                if (e.Key.Equals(System.Windows.Input.Key.F11))
                {
                    OnF11();
                }
            }
        }

        private void OnF11()
        {
            // DataTable.Select filter text; quotes in the code are doubled before insertion so
            // they stay inside the literal.
            const string cFormat = "ma_dvcs = '{0}'";

            DataTable dtDvcs = ListDvcs;

            // Ticks each typed code in the cached list before the picker opens, after clearing old
            // ticks. Unknown codes tick nothing.
            foreach (DataRow r in dtDvcs.Rows)
                r["tag"] = false;
            // Pieces are not trimmed, so "A01, B02" looks up " B02", which matches no row and
            // leaves it unticked.
            foreach (string strDvcs in txtMaDVCS.Text.Split(','))
            {
                DataRow[] roww = dtDvcs.Select(string.Format(cFormat, strDvcs.Replace("'", "''")));
                foreach (DataRow r in roww)
                    r["tag"] = true;
            }

            // Binding the picker to the cached table's DefaultView means its tag edits land in the
            // same rows read back below.
            GltcbdvDvcs fDVCS = new GltcbdvDvcs {GrdCt = {DataSource = dtDvcs.DefaultView}};


            if (StartupBase.M_LAN != "V") fDVCS.Title = "Unit list";

            bool? bResult = fDVCS.ShowDialog();

            // On cancel the text box is left unchanged, though the ticks set above remain in the
            // cache.
            if (!bResult.GetValueOrDefault() || bResult == null) return;

            // tag is a bit column, so "tag = 1" selects ticked rows; ticks on A01 and B02 produce
            // "A01,B02".
            DataRow[] drs = dtDvcs.Select("tag = 1");
            string strMa_dvcs = "";
            foreach (DataRow drrr in drs)
                strMa_dvcs += (strMa_dvcs == "" ? "" : ",") + drrr["ma_dvcs"].ToString().Trim();

            txtMaDVCS.Text = strMa_dvcs;
        }
        
		public string DecisionNumber
        {
			get
            {
				return decisionNumber;
			}
			set
            {
				decisionNumber = value;
			}
        }

        /// <summary>
        /// Regenerates the grid search SQL on every read and returns the first filter string;
        /// GridSearch is configured in FrmGltcbdvLoc_Loaded.
        /// </summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }
        
		#region Event Handler

		/// <summary>
		/// Checks run in order (valid date, non-blank units, every unit known); each failure shows
		/// a message, focuses the field and keeps the dialog open.
		/// </summary>
		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
            if (!txtNgay_ct.IsValueValid || txtNgay_ct.Value is DBNull || txtNgay_ct.Value == null)
            {
                JalroTra.ExMessageBox.Show(2225, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct.Focus();
                

                return;
            }

            if (txtMaDVCS.Text.Trim() == "")
            {
                JalroTra.ExMessageBox.Show(3245, StartupBase.SysObj, "Chưa chọn mã đơn vị!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaDVCS.Focus();
                return;
            }

            if (!IsInList(txtMaDVCS.Text.Trim()))
            {
                JalroTra.ExMessageBox.Show(5, StartupBase.SysObj, "Mã đơn vị không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaDVCS.Focus();
                return;
            }

			// LoadTemplate selects row 0 or the default row, so an item is normally selected here.
			string strMau = ((DataRowView)this.cboChon_mau.SelectedItem).Row["file_maubc"].ToString();

			this.DecisionNumber = ((DataRowView)this.cboChon_mau.SelectedItem).Row["tt_qd"].ToString();

			((DataTable)DataContext).Rows[0]["chon_mau"] = strMau;

			// Excludes rows with ngoai_bang = 2, matching the filter used by ReportDataTemplate.
			string strCommand = "select DISTINCT ma_so, kind, cach_tinh, dorsarel_no,khong_am,ts_nv, tk from dmmaubcct where ma_so IS NOT NULL and mau_bc = @mau_bc AND ngoai_bang != 2";

			SqlCommand cmdReport = new SqlCommand(strCommand);
			cmdReport.Parameters.AddWithValue("@mau_bc", strMau);
			DataTable dtReport = StartupBase.SysObj.ExcuteReader(cmdReport).Tables[0];

			// The result is not used: the checks only show warnings and OK continues regardless.
			this.CheckTemplate(dtReport);

			this.bResult = true;

            DataRowView drMau = cboChon_mau.SelectedItem as DataRowView;
            // One statement sets [default] to 1 for the chosen file_maubc and to 0 for the others
            // sharing its ma_maubc, so LoadTemplate preselects it next time.
            SqlCommand cmdDefault = new SqlCommand("UPDATE Dmmaubc SET [default] = CASE WHEN file_maubc = @file_maubc THEN 1 ELSE 0 END WHERE ma_maubc = @ma_maubc");
            cmdDefault.Parameters.AddWithValue("@file_maubc", drMau["file_maubc"]);
            cmdDefault.Parameters.AddWithValue("@ma_maubc", drMau["ma_maubc"]);
            StartupBase.SysObj.ExcuteNonQuery(cmdDefault);
			if (!this.isFirstLoad)
            {
                this.Xuly.GenSql();
				this.Xuly.oBrowse_CTRL_R(null, null);
			}

			// Hiding instead of closing keeps the dialog's inputs for the next ShowDialog.
			this.Hide();
		}
		/// <summary>
		/// Makes the window visible just while the message box is shown, then hides it again.
		/// </summary>
		public void HienMessage(int id, string message)
		{
			Visibility = Visibility.Visible;
            JalroTra.ExMessageBox.Show(id, StartupBase.SysObj, message, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			Hide();
		}

		/// <summary>
		/// Hides the base method so callers get bResult as a plain bool; this applies only when
		/// called through a FilterWindow reference.
		/// </summary>
		public new bool ShowDialog()
		{
			base.ShowDialog();
			return this.bResult;
		}

		private void FrmGltcbdvLoc_Loaded(object sender, RoutedEventArgs e)
		{
			this.GridSearch.SysObj = BindingSysObj;
			this.GridSearch.filterID = "Gltcbdv";
			this.GridSearch.tableList = "ct00";
			txtNgay_ct.Focus();
		}

		/// <summary>
		/// Clears the selection before swapping ItemsSource, then selects row 0; the loop moves the
		/// selection to any row whose default is "1", the last such row winning.
		/// </summary>
		private void LoadTemplate()
		{
			DataSet ds = LorlaNor.SysFunc.GetMauBC("Gltcb");
			
			// With no result table the combo keeps its previous contents.
			if (ds.Tables.Count == 0) return;
			this.cboChon_mau.SelectedIndex = -1;
			this.cboChon_mau.ItemsSource = ds.Tables[0].DefaultView;
			cboChon_mau.DisplayMemberPath = StartupBase.M_LAN != "V" ? "ten_maubc2" : "ten_maubc";
			this.cboChon_mau.SelectedIndex = 0;

			for (int i = 0; i < ds.Tables[0].DefaultView.Count; i++)
			{
				if (ds.Tables[0].Rows[i]["default"].ToString().Trim() == "1")
					cboChon_mau.SelectedIndex = i;
			}
		}

		/// <summary>
		/// Sets RowFilter on the manager's detail view, which persists after the read, and returns
		/// the distinct rows over the seven columns used by the checks.
		/// </summary>
		public DataTable ReportDataTemplate
		{
			get
            {
                DataView dv = this.manager.FormDetail.DataGrid.DataSource as DataView;
                dv.RowFilter = "ma_so NOT IS NULL AND ngoai_bang <> 2";
                return dv.ToTable(true, new[] { "ma_so", "kind", "cach_tinh", "khong_am", "ts_nv", "dorsarel_no", "tk" }).Copy();
			}
		}


		/// <summary>
		/// Handlers are attached before Show and removed after it returns, so manager commands
		/// reach this window only during that call; the combo is reloaded afterwards to pick up
		/// template changes.
		/// </summary>
		private void btnTaoMau_Click(object sender, RoutedEventArgs e)
		{
            this.manager.CommandInsert += new Manager.Command(this.manager_CommandInsert);
            this.manager.CommandModify += new Manager.Command(this.manager_CommandModify);
            this.manager.CommandExit += new Manager.Command2(this.manager_CommandExit);
            this.manager.CommandView += new Manager.Command(this.manager_CommandView);
            this.manager.CommandCopy += new Manager.Command(this.manager_CommandCopy);
			this.manager.CommandImport += new Manager.Command(this.manager_CommandImport);

			this.manager.Show();

			this.manager.CommandInsert -= new Manager.Command(this.manager_CommandInsert);
			this.manager.CommandModify -= new Manager.Command(this.manager_CommandModify);
			this.manager.CommandExit -= new Manager.Command2(this.manager_CommandExit);
			this.manager.CommandView -= new Manager.Command(this.manager_CommandView);
			this.manager.CommandCopy -= new Manager.Command(this.manager_CommandCopy);
            this.manager.CommandImport -= new Manager.Command(this.manager_CommandImport);
			
			this.LoadTemplate();
		}

		private void manager_CommandImport(DataRowView drv)
		{
			NorsaNoF4 frm = new NorsaNoF4(drv) {Title = StartupBase.M_LAN == "V" ? "Lay du lieu khai bao tu Excel" : "Import"};
			frm.ShowDialog();
		}

		private void manager_CommandCopy(DataRowView drv)
		{
			EditMau(drv, ActionTask.Copy);
		}

		private void manager_CommandView(DataRowView drv)
		{
			EditMau(drv, ActionTask.View);
		}

		/// <summary>
		/// Counts non-blank ma_so values in the detail grid and reports those used more than once;
		/// rows 10, 20, 10 produce "[10]". The whole template is then rechecked.
		/// </summary>
		private void manager_CommandExit(object sender, EventArgs e)
		{
			DataView dv = this.manager.FormDetail.DataGrid.DataSource as DataView;
			DataTable dtSO = dv.ToTable(false, "ma_so").Copy();
			var result = from d in dtSO.AsEnumerable()
						 where (d.Field<string>("ma_so") != null && d.Field<string>("ma_so").Trim().Length > 0)
						 group d by d.Field<string>("ma_so") into g
						 select new { ma_so = g.Key, count = g.Sum(x => 1) };

			var noTk = result.Where(a => a.count > 1).Select(a => a.ma_so);
			string strMaso = "";
			foreach (string t in noTk)
				strMaso += "," + t.Trim();

			if (strMaso.Length > 0)
				JalroTra.ExMessageBox.Show(2240, StartupBase.SysObj, string.Format("Chỉ tiêu [{0}] khai báo trùng!", strMaso.Substring(1)), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

			this.CheckTemplate(this.ReportDataTemplate);
		}

		/// <summary>
		/// Each row of kind "3" with a blank cach_tinh goes into the missing-formula list; every
		/// other row's formula must reference only ma_so codes of the same table. Both lists are
		/// reported, then the two-sided account check runs.
		/// </summary>
		private bool CheckTemplate(DataTable data)
		{
			// Lookups use a copy, and each CheckNorm call gets a fresh distinct ma_so table, so
			// setting its primary key never touches data.
			DataTable copy = data.Copy();
			string strNoDf = "";
			string strNorm = "";
			foreach (DataRow dr in data.Rows)
			{
				object cachtinh = dr["cach_tinh"];

				object maso = dr["ma_so"];
				object kind = dr["kind"];
				if ((cachtinh is DBNull || cachtinh.ToString().Trim().Length == 0) && kind.ToString() == "3")
					strNoDf += "," + (maso.ToString().Trim());
				else
				{
                    if (cachtinh.ToString().Contains("112C")) System.Diagnostics.Debug.WriteLine(cachtinh.ToString());
					if (!CheckNorm(copy.DefaultView.ToTable(true, "ma_so"), cachtinh.ToString(), false))
						strNorm += ("," + maso.ToString().Trim());
				}
			}
			if (strNoDf.Length > 0)
				JalroTra.ExMessageBox.Show(2245, StartupBase.SysObj, string.Format("Chỉ tiêu [{0}] chưa khai báo công thức tính!", strNoDf.Substring(1)), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			if (strNorm.Length > 0)
				JalroTra.ExMessageBox.Show(2250, StartupBase.SysObj, string.Format("Khai báo sai chỉ tiêu: [{0}]!", strNorm.Substring(1)), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

			// Check2SideAcounts comes first in the expression, so its message is shown even when
			// the other lists are non-empty.
			return Check2SideAcounts(copy) && strNoDf.Length == 0 && strNorm.Length == 0;
		}

		/// <summary>
		/// Takes rows with khong_am = 1 and kind "1" and groups them by trimmed tk and ts_nv. A tk
		/// seen with ts_nv 1 must also appear with ts_nv 2, and any other ts_nv must have a ts_nv 1
		/// partner. For example, tk 131 present only with ts_nv 1 is listed.
		/// </summary>
		private bool Check2SideAcounts(DataTable data)
		{
			var outcount = Enumerable.Select(
						Enumerable.GroupBy(data.AsEnumerable().Where(t => t.Field<Decimal?>("khong_am") == 1 && t.Field<string>("kind") == "1"),
							t => new { tk = t.Field<string>("tk").Trim(), ts_nv = t.Field<Decimal>("ts_nv") }), tk => new { Tk = tk.Key.tk, Ts_nv = tk.Key.ts_nv });  
            
            string strTk = "";
			foreach (var o in outcount)
			{
				if (o.Ts_nv == 1)
				{
                    int tkduno = Enumerable.Count(Enumerable.Select(Enumerable.Where(outcount, t => t.Tk == o.Tk && t.Ts_nv == 2), t => t.Tk));
					if (tkduno == 0)
						strTk += "," + o.Tk.Trim();
				}
				else
				{
					int tkduco = Enumerable.Count(Enumerable.Select(Enumerable.Where(outcount, t => t.Tk == o.Tk && t.Ts_nv == 1), t => t.Tk));
					if (tkduco == 0)
						strTk += "," + o.Tk.Trim();
				}
			}
					
			if (strTk.Length>0)
				JalroTra.ExMessageBox.Show(2258, StartupBase.SysObj, string.Format("Tk ở 2 vế (tk lưỡng tính): [{0}] nhưng chỉ khai báo 1 vế!", strTk.Substring(1)), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			
			return strTk.Length == 0;
		}

		/// <summary>
		/// Plain substring test over non-blank formulas, so code "10" also matches the formula
		/// "110+20".
		/// </summary>
		private bool IsInFomula(DataTable data, string code)
		{
			foreach (DataRow t in data.Rows)
			{
				object cachtinh = t["cach_tinh"];
				if (cachtinh is DBNull || cachtinh.ToString().Trim().Length == 0)
					continue;

				if (cachtinh.ToString().Contains(code.Trim()))
					return true;
			}
			return false;
		}

		/// <summary>
		/// A blank formula passes. ma_so becomes the primary key; if that fails (for example on
		/// duplicate or null codes) the check is skipped and true is returned. The formula is split
		/// on '+' and '-', and each piece must be a key: "10+20-30" looks up "10", "20" and "30". A
		/// leading sign yields an empty first piece, which fails.
		/// </summary>
		public static bool CheckNorm(DataTable data, string norm, bool notify)
		{
			norm = norm.Trim();
			if (norm.Length == 0)
				return true;
			try
			{
				data.PrimaryKey = new[] {data.Columns["ma_so"]};
			}
			catch(Exception ex)
			{
				System.Diagnostics.Debug.Write(ex.Message);
				return true;
			}
			
			string[] sp = norm.Split("+-".ToCharArray());
			for (int i = 0; i < sp.Length; i++)
				if (!data.Rows.Contains(sp[i]))
					{
                        // The message box is shown only on request; CheckTemplate passes false and
                        // reports failures itself.
                        if (notify)
                            JalroTra.ExMessageBox.Show(2260, StartupBase.SysObj, "Khai báo công thức sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

						return false;
					}
			return true;
		}

		private void manager_CommandInsert(DataRowView drv)
		{
			EditMau(drv, ActionTask.Add);
		}

		private void manager_CommandModify(DataRowView drv)
		{
			EditMau(drv, ActionTask.Edit);
		}

		/// <summary>
		/// Saves the row's values for rollback and builds the title from the active template's cell
		/// 0, or cell 1 outside the "V" language.
		/// </summary>
		private void EditMau(DataRowView drv, ActionTask mode)
		{
			object[] old = drv.Row.ItemArray;
			string strTitle = ((DataRecord)manager.ActiveRecordFrmListTemplate).Cells[0].Value.ToString().Trim();
			if (StartupBase.M_LAN != "V")
				strTitle = ((DataRecord)manager.ActiveRecordFrmListTemplate).Cells[1].Value.ToString().Trim();

			bool isView = false;
			if (mode == ActionTask.Edit)
			{
				strTitle += StartupBase.M_LAN=="V"?" - Sửa" : " - Edit";
			}
			else if (mode == ActionTask.View)
			{
				strTitle += StartupBase.M_LAN == "V" ? " - Xem" : " - View";
				isView = true;
			}
			else
			{
				strTitle += StartupBase.M_LAN == "V" ? " - Thêm" : " - New";
				// A copy takes every value of the active detail record but keeps the new row's own
				// id.
				if (manager.FormDetail.ActiveRecord != null)
					if (mode == ActionTask.Copy)
					{
						object id = drv.Row["id"];
						drv.Row.ItemArray = ((DataRowView)manager.FormDetail.ActiveRecord.DataItem).Row.ItemArray;
						drv.Row["id"] = id;
					}
			}

			// The editor works on a one-row clone, so the grid row changes only if the editor is
			// accepted.
			DataTable t1 = drv.Row.Table.Clone();
			t1.Rows.Add(drv.Row.ItemArray);

			GltcbdvF fGltcbdvF = new GltcbdvF(mode);
			// Only templates whose nh_bc starts with "GND" allow kind 2; all others accept 1, 3, 4
			// or 5.
			if (!((DataRowView) ((DataRecord)manager._frm.Grid.ActiveRecord).DataItem).Row["nh_bc"].ToString().ToUpper().StartsWith("GND"))
			{
				fGltcbdvF.txtKind.InputMask = "1,3,4,5";
				fGltcbdvF.lblCach_tinh2.Text = StartupBase.M_LAN.Equals("V")
					? "1 - Tính theo số dư tk, 3 – Tính theo các chỉ tiêu khác, 4 - Tự nhập, 5 - Không phát sinh"
					: "1 - Balance, 3 - Based on Formula, 4 - Manual, 5 - No incurred";
			}
			else
			{
				fGltcbdvF.txtKind.InputMask = "1,2,3,4,5";
				fGltcbdvF.lblCach_tinh2.Text = StartupBase.M_LAN.Equals("V")
					? "1 - Tính theo số dư tk, 2 - Tính theo số ps, 3 – Tính theo các chỉ tiêu khác, 4 - Tự nhập, 5 - Không phát sinh"
					: "1 - Balance, 2 - Arising, 3 - Based on Formula, 4 - Manual, 5 - No incurred";
			}

			fGltcbdvF.IsReadOnly = isView;

			fGltcbdvF.DisplayLanguage = DisplayLanguage;
			fGltcbdvF.DataContext = t1;
			fGltcbdvF.BindingSysObj = BindingSysObj;
			fGltcbdvF.Title = LorlaNor.SysFunc.Cat_Dau(strTitle);
			fGltcbdvF.Mode = mode;
            fGltcbdvF.CodeIsExisted = new GltcbdvF.ValidateCode(CheckCode);

			DataView dv = drv.DataView;
			// This RowFilter stays on the grid's view; the editor receives the distinct non-null
			// ma_so codes.
			dv.RowFilter = "ma_so NOT IS NULL";
			fGltcbdvF.ReportDataTemplate = dv.ToTable(true, new[] {"ma_so"}).Copy();

			// On cancel, an added or copied row is deleted and an edited or viewed row gets its
			// saved values back; on accept, the clone's values are written into the row.
			if (!fGltcbdvF.ShowDialog())
			{
				if (mode == ActionTask.Add || mode == ActionTask.Copy)
				{
					drv.Delete();
					drv.EndEdit();
				}
				else
					drv.Row.ItemArray = old;
			}
			else
				drv.Row.ItemArray = t1.Rows[0].ItemArray;	
		}

        /// <summary>
        /// A blank code counts as not existing. The search runs on the underlying table, so rows
        /// hidden by the view's RowFilter are still found; a match shows a message and returns
        /// true.
        /// </summary>
        private bool CheckCode(string ma_so)
        {
            if (ma_so.Trim() == "")
                return false;

            DataView dataview = manager.FormDetail.DataGrid.DataSource as DataView;

            if (dataview.Table.Select(string.Format("ma_so = '{0}'", ma_so)).Any())
            {
                JalroTra.ExMessageBox.Show(2265, StartupBase.SysObj, string.Format("Mã số '[{0}]' đã tồn tại!", ma_so.Trim()), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }

            return false;
        }

		/// <summary>
		/// Same "GND" prefix test as in EditMau: such templates set txtKyBc to "2", all others to
		/// "4".
		/// </summary>
		private void cboChon_mau_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (cboChon_mau.SelectedItem != null)
				if (((DataRowView) cboChon_mau.SelectedItem).Row["nh_bc"].ToString().ToUpper().StartsWith("GND"))
					txtKyBc.Text = "2";
				else
					txtKyBc.Text = "4";
		}

		#endregion

		/// <summary>
		/// Cancelling the close and hiding instead ends the modal loop while keeping the instance
		/// reusable.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = true;
			base.OnClosing(e);
			Hide();
		}


        /// <summary>
        /// Loaded once; if GetDvcs returns null the next read queries again.
        /// </summary>
        private DataTable ListDvcs
        {
            get
            {
                if (_listDvcs == null)
                    _listDvcs = GetDvcs();

                return _listDvcs;
            }
        }

        /// <summary>
        /// A user with a ma_dvcs sees only that unit; a blank ma_dvcs lists every unit. tag starts
        /// false as a bit column for the picker.
        /// </summary>
        private DataTable GetDvcs()
        {
            string strMa_dvcs = StartupBase.SysObj.UserInfo.Rows[0]["ma_dvcs"].ToString().Trim();
            string strWhere = " WHERE ma_dvcs = @ma_dvcs";
            if (strMa_dvcs == "")
                strWhere = "";

            SqlCommand cmdDvcs = new SqlCommand("SELECT CAST(0 as BIT) as tag, ma_dvcs, ten_dvcs, ten_dvcs2 FROM dmdvcs " + strWhere + " ORDER BY ma_dvcs");
            if (strWhere != "")
                cmdDvcs.Parameters.AddWithValue("@ma_dvcs", strMa_dvcs);
            DataSet rsDvcs = StartupBase.SysObj.ExcuteReader(cmdDvcs);

            if (rsDvcs == null || rsDvcs.Tables.Count == 0) return null;

            return rsDvcs.Tables[0];
        }

        /// <summary>
        /// Every comma-separated piece must match a cached unit; as in OnF11 pieces are not
        /// trimmed, and an empty piece such as in "A01," fails.
        /// </summary>
        private bool IsInList(string dvcs)
        {
            if (string.IsNullOrEmpty(dvcs))
                return false;

            string[] strDvcss = dvcs.Split(',');

            const string CFormat = "ma_dvcs = '{0}'";

            DataTable dtDvcs1 = ListDvcs;
            foreach (string strdvcs in strDvcss)
            {
                DataRow[] roww1 = dtDvcs1.Select(String.Format(CFormat, strdvcs.Replace("'", "''")));
                if (roww1.Length == 0)
                    return false;
            }
            return true;
        }
    }
}
