/*
 * Report filter dialog for Gltcb99. It collects the period count, month, year and report template,
 * and validates them. It then marks the chosen template as the default and, after the first
 * showing, has the StartUp object rebuild its SQL and refresh the browse. Templates come from
 * dmmaubc into cboChon_mau, and their detail lines are edited in a Manager window whose commands
 * open a Gltcb99TF editor for one line. CheckTemplate, CheckNorm, IsInFomula and Check2SideAcounts
 * check line codes, formulas and two-sided accounts, both on OK and when the Manager exits.
 * Closing only hides the window, so one instance is reused.
 */
using NorvaVia;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using LorlaNor;
using SmReport;
using JalroTra;
using Gltcd200;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;
using SmDefine;
using System.ComponentModel;
using System.Windows.Threading;
using System.Diagnostics;
namespace Gltcb99T
{
    public partial class Gltcb99TLoc : SmReport.FormFilter
    {
        /// <summary>
        /// Template maintenance window for report code Gltcb99; its FormDetail grid holds the
        /// detail lines read by ReportDataTemplate, CheckCode, EditMau and manager_CommandExit.
        /// </summary>
        private Manager manager;
        /// <summary>
        /// OnOk calls GenSql and oBrowse_CTRL_R on this object when the dialog is confirmed after
        /// the first showing.
        /// </summary>
        private StartUp xuly;
        private string ttQd;
        /// <summary>
        /// Set true by OnOk and returned by ShowDialog; nothing in this class resets it, so once OK
        /// has been pressed, later calls on the same instance also return true.
        /// </summary>
        private bool bResult = false;
        public StartUp Xuly
        {
            get { return xuly; }
            set { xuly = value; }
        }
        public string Tt_qd
        {
            get { return ttQd; }
            set { ttQd = value; }
        }

        /// <summary>
        /// Generates the grid-search SQL first, then returns the first generated filter string;
        /// GridSearch is given its settings in the Loaded handler.
        /// </summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        /// <summary>
        /// Each check stops at the first failure, shows a message, focuses the offending box and
        /// leaves the dialog open; ky_bc is written to dtFilter before its check, so a rejected
        /// value is still stored there.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            StartUp.dtFilter.Rows[0]["ky_bc"] = txtKy_bc.Text;
            if (txtKy_bc.nValue < 1)
            {
                ExMessageBox.Show(3011, StartupBase.SysObj, "Số kỳ báo cáo phải lớn hơn 0!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy_bc.Focus();
                return;
            }
            int m = (int)txtThang.nValue;
            int y = (int)txtYear.nValue;
            DateTime ngay_lap_bd;
            if (m < 1 || m > 12)
            {
                ExMessageBox.Show(3012, StartupBase.SysObj, "Tháng từ 1 đến 12!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtThang.Focus();
                return;
            }

            // The DateTime constructor throws for a year outside 1 to 9999, for example year 0,
            // and that case is reported as a year error.
            try
            {
                ngay_lap_bd = new DateTime(y, m, 1);
            }
            catch (Exception)
            {
                ExMessageBox.Show(2520, StartupBase.SysObj, "Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus();
                return;
            }

            // The selected template row supplies the file name saved into chon_mau and the tt_qd
            // value; a selection is needed here, which LoadTemplate sets whenever templates exist.
            string mau = (cboChon_mau.SelectedItem as DataRowView).Row["file_maubc"].ToString();
            Tt_qd = (cboChon_mau.SelectedItem as DataRowView).Row["tt_qd"].ToString();
            (DataContext as DataTable).Rows[0]["chon_mau"] = mau;
            // Reads the distinct detail lines of the chosen template, leaving out rows without
            // ma_so and rows with ngoai_bang 2, and runs the same checks as when the Manager
            // exits, showing any warnings.
            string sql = @"select DISTINCT ma_so, kind, cach_tinh, dorsarel_no,khong_am,ts_nv, tk from dmmaubcct where ma_so IS NOT NULL and mau_bc = @mau_bc AND ngoai_bang != 2";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.AddWithValue("@mau_bc", mau);
            DataTable dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
            CheckTemplate(dt);

            bResult = true;
            DataRowView drv = cboChon_mau.SelectedItem as DataRowView;
            // Sets the default flag across all templates of this ma_maubc: with files A, B and C
            // and B chosen, B gets 1 and A and C get 0, so LoadTemplate preselects B next time.
            SqlCommand cmdDefault = new SqlCommand("UPDATE Dmmaubc SET [default] = CASE WHEN file_maubc = @file_maubc THEN 1 ELSE 0 END WHERE ma_maubc = @ma_maubc");
            cmdDefault.Parameters.AddWithValue("@file_maubc", drv["file_maubc"]);
            cmdDefault.Parameters.AddWithValue("@ma_maubc", drv["ma_maubc"]);
            StartupBase.SysObj.ExcuteNonQuery(cmdDefault);

            // While isFirstLoad is true nothing is rerun here; on later confirmations the dialog
            // regenerates the SQL and refreshes the browse itself.
            if (!isFirstLoad)
            {
                Xuly.GenSql();
                Xuly.oBrowse_CTRL_R(null, null);
            }

            // Hiding instead of closing keeps the instance and its values for the next ShowDialog.
            Hide();
        }

        /// <summary>
        /// Hides the base ShowDialog and returns bResult rather than the window's DialogResult.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        public Gltcb99TLoc()
        {
            InitializeComponent();

            // Skipped in the designer so the database query runs only at run time.
            if (!DesignerProperties.GetIsInDesignMode(this))
            LoadTemplate();

            manager = new Manager(StartupBase.SysObj, "Gltcb99", StartUp.TemplateFields,"stt;ma_so");
            // Background priority defers the unit-code box setup until the dispatcher has finished
            // higher-priority work, such as loading and layout.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
            {
                txtMaDVCS.SearchInit();
                txtMaDVCS_LostFocus(null, null);
            }));
        }
        /// <summary>
        /// Only OnOk reads this flag.
        /// </summary>
        public bool isFirstLoad = true;

        /// <summary>
        /// Replaces ItemsSource on each call, so it can be rerun after templates are edited.
        /// </summary>
        private void LoadTemplate()
        {
            string sql = string.Format("SELECT nh_bc,tt_qd, file_maubc, ten_maubc, ten_maubc2, ma_maubc, [default] FROM {0} WHERE ma_maubc = '{1}' ORDER BY [order]",
                                   "dmmaubc", "Gltcb99");
            DataSet ds = StartupBase.SysObj.ExcuteReader(new SqlCommand(sql));
            if (ds.Tables.Count == 0) return;
            // Index 0 is selected first, then the loop moves the selection to each row flagged
            // default; with flags 0, 1, 1 the final selection is index 2.
            cboChon_mau.SelectedIndex = -1;
            cboChon_mau.ItemsSource = ds.Tables[0].DefaultView;
            cboChon_mau.DisplayMemberPath = StartupBase.M_LAN == "V" ? "ten_maubc" : "ten_maubc2";
            cboChon_mau.SelectedIndex = 0;
            // The loop counts DefaultView rows but reads Rows[i]; both follow the same order
            // because this view has no sort or filter.
            for (int i = 0; i < ds.Tables[0].DefaultView.Count; i++)
                if (ds.Tables[0].Rows[i]["default"].ToString().Trim() == "1")
                    cboChon_mau.SelectedIndex = i;
        }

        /// <summary>
        /// Returns the distinct detail lines in the columns the checks read; setting RowFilter
        /// changes the grid's own view, which keeps that filter afterwards.
        /// </summary>
        public DataTable ReportDataTemplate
        {
            get
            {
                DataView view = manager.FormDetail.DataGrid.DataSource as DataView;
                view.RowFilter = "ma_so NOT IS NULL AND ngoai_bang <> 2";
                return view.ToTable(true, new string[] { "ma_so", "kind", "cach_tinh", "khong_am", "ts_nv", "dorsarel_no", "tk" }).Copy();
            }
        }

        /// <summary>
        /// GridSearch gets its system object, filter id and source table ct00 here, before
        /// AdvanceFilter is read on OK.
        /// </summary>
        private void FrmGltcb99TLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "Gltcb99T";
            GridSearch.tableList = "ct00";
            cboKieu_bc.Focus();
        }

        /// <summary>
        /// The handlers are attached only around manager.Show and then removed, which works with
        /// new delegate instances because delegates to the same method and target compare equal;
        /// LoadTemplate then refreshes the combo with any template changes.
        /// </summary>
        private void btnTaoMau_Click(object sender, RoutedEventArgs e)
        {
            manager.CommandInsert += new Manager.Command(manager_CommandInsert);
            manager.CommandModify += new Manager.Command(manager_CommandModify);
            manager.CommandExit += new Manager.Command2(manager_CommandExit);
            manager.CommandView += new Manager.Command(manager_CommandView);
            manager.CommandCopy += new Manager.Command(manager_CommandCopy);
            manager.CommandImport += new Manager.Command(manager_CommandImport);

            manager.Show();

            manager.CommandInsert -= new Manager.Command(manager_CommandInsert);
            manager.CommandModify -= new Manager.Command(manager_CommandModify);
            manager.CommandExit -= new Manager.Command2(manager_CommandExit);
            manager.CommandView -= new Manager.Command(manager_CommandView);
            manager.CommandCopy -= new Manager.Command(manager_CommandCopy);
            manager.CommandImport -= new Manager.Command(manager_CommandImport);

            LoadTemplate();
        }

        private void manager_CommandImport(DataRowView drv)
        {
            new NorsaNoF4(drv)
            {
                Title = (StartupBase.M_LAN == "V" ? "Lay du lieu mau bao cao tu Excel" : "Import")
            }.ShowDialog();
        }

        private void manager_CommandCopy(DataRowView drv)
        {
            EditMau(drv, ActionTask.Copy);
        }

        private void manager_CommandView(DataRowView drv)
        {
            EditMau(drv, ActionTask.View);
        }

        private void manager_CommandExit(object sender, EventArgs e)
        {
            DataView view = manager.FormDetail.DataGrid.DataSource as DataView;
            DataTable dt = view.ToTable(false, new string[] { "ma_so" }).Copy();
            var rs = dt.AsEnumerable()
                .Where(d => d.Field<string>("ma_so") != null && d.Field<string>("ma_so").Trim().Length > 0)
                .GroupBy(d => d.Field<string>("ma_so"))
                .Select(g => new { ma_so = g.Key, count = g.Sum(x => 1) });

            var duplicate = rs.Where(a => a.count > 1).Select(a => a.ma_so);
            string tmp = "";
            foreach (string err_code in duplicate)
                tmp += "," + err_code.Trim();
            if (tmp.Length > 0)
                ExMessageBox.Show(2240, StartupBase.SysObj, String.Format("Chỉ tiêu [{0}] khai báo trùng!", tmp.Substring(1)), "",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);

            CheckTemplate(ReportDataTemplate);
        }

        /// <summary>
        /// A kind 3 line without a formula is reported only if its code appears in no formula.
        /// Every other line's formula must consist of existing codes. All three messages can
        /// appear, and the result is true only when every check passes.
        /// </summary>
        private bool CheckTemplate(DataTable data)
        {
            DataTable norm = data;
            DataTable all = norm.Copy();
            string none_normming = "";
            string invalid_normming = "";
            foreach (DataRow row in norm.Rows)
            {

                object obj = row["cach_tinh"];
                object code = row["ma_so"];
                if (row["kind"].ToString() == "3" && (obj is DBNull || obj.ToString().Trim().Length == 0))
                {
                    if (!IsInFomula(all.DefaultView.ToTable(true, new string[] { "cach_tinh" }), code.ToString()))
                        none_normming += "," + code.ToString().Trim();
                    continue;
                }
                if (obj.ToString().Contains("112C")) Debug.WriteLine(obj.ToString());
                if (!CheckNorm(all.DefaultView.ToTable(true, new string[] { "ma_so" }), obj.ToString(), false))
                    invalid_normming += "," + code.ToString().Trim();
            }
            if (none_normming.Length > 0)
                ExMessageBox.Show(2245, StartupBase.SysObj, String.Format("Chỉ tiêu [{0}] chưa khai báo công thức tính!", none_normming.Substring(1)), "",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);

            if (invalid_normming.Length > 0)
                ExMessageBox.Show(2250, StartupBase.SysObj, String.Format("Khai báo sai chỉ tiêu: [{0}]!", invalid_normming.Substring(1)), "",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);

            // Check2SideAcounts is evaluated first, so its check and message always run, even when
            // the other checks already failed.
            return Check2SideAcounts(all) && none_normming.Length == 0 && invalid_normming.Length == 0;
        }

        /// <summary>
        /// Takes only lines with khong_am 1 and kind "1". Each distinct account must appear with
        /// ts_nv 1 and with ts_nv 2: 131 with both passes, and 331 with only 2 is listed. Any ts_nv
        /// other than 1 takes the else branch and needs a partner with 1. ts_nv and tk are read as
        /// non-null values on these lines.
        /// </summary>
        private bool Check2SideAcounts(DataTable data)
        {
            var rs = data.AsEnumerable().Where(t => t.Field<decimal?>("khong_am") == 1 && t.Field<string>("kind") == "1").GroupBy(t => new
            {
                tk = t.Field<string>("tk").Trim(),
                ts_nv = t.Field<decimal>("ts_nv")
            }).Select(tk => new { tk = tk.Key.tk, ts_nv = tk.Key.ts_nv });
            string t22 = "";
            foreach (var r in rs)
            {
                string tk = r.tk;
                decimal ts_nv = r.ts_nv;
                if (ts_nv == 1)
                {
                    var count1 = rs.Where(t => t.tk == tk && t.ts_nv == 2)
                        .Select(t => t.tk)
                        .Count();

                    if (count1 == 0)
                        t22 += "," + r.tk.Trim();
                }
                else
                {
                    var count2 = rs.Where(t => t.tk == tk && t.ts_nv == 1)
                        .Select(t => t.tk)
                        .Count();

                    if (count2 == 0)
                        t22 += "," + r.tk.Trim();
                }
            }

            if (t22.Length > 0)
                ExMessageBox.Show(2256, StartupBase.SysObj, String.Format("Tk ở 2 vế (tk lưỡng tính): [{0}] nhưng chỉ khai báo 1 vế!", t22.Substring(1)), "",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);

            return t22.Length == 0;
        }

        /// <summary>
        /// Matches by substring and skips empty formulas, so code "10" counts as used by the
        /// formula "110+20".
        /// </summary>
        private bool IsInFomula(DataTable data, string code)
        {
            object obj;
            foreach (DataRow row in data.Rows)
            {
                obj = row["cach_tinh"];
                if (obj is DBNull || obj.ToString().Trim().Length == 0)
                    continue;
                if (obj.ToString().Contains(code.Trim()))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Splits the formula on '+' and '-', and every piece must be an existing ma_so key:
        /// "10+20-30" checks 10, 20 and 30. An empty formula is valid. Pieces are not trimmed one
        /// by one, so spaces around an operator stay in the looked-up code. If the key column
        /// cannot be set, the formula is accepted; notify only controls the message.
        /// </summary>
        public static bool CheckNorm(DataTable data, string norm, bool notify)
        {
            norm = norm.Trim();
            if (norm.Length == 0) return true;
            try
            {
                data.PrimaryKey = new DataColumn[] { data.Columns["ma_so"] };
            }
            catch (Exception e)
            {
                Debug.Write(e.Message);
                return true;
            }
            string[] arrcode = norm.Split("+-".ToCharArray());

            for (int i = 0; i < arrcode.Length; i++)
            {
                if (data.Rows.Contains(arrcode[i]))
                    continue;
                else
                {
                    if (notify)
                        ExMessageBox.Show(2260, StartupBase.SysObj, "Khai báo công thức sai!", "",
                                          MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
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
        private void EditMau(DataRowView drv, ActionTask mode)
        {
            // Original values, restored if an Edit or View is cancelled.
            object[] value = drv.Row.ItemArray;
            // Title is cell 0 of the active template record in Vietnamese or cell 1 otherwise,
            // followed by the file name and a mode label.
            string title = ((manager.ActiveRecordFrmListTemplate as DataRecord).Cells[0].Value).ToString().Trim();
            if (StartupBase.M_LAN != "V")
                title = ((manager.ActiveRecordFrmListTemplate as DataRecord).Cells[1].Value).ToString().Trim();
            title = title + " - " + ((manager.ActiveRecordFrmListTemplate as DataRecord).DataItem as DataRowView)["file_maubc"].ToString().Trim();
            bool isReadOnly = false;
            if (mode == ActionTask.Edit)
            {
                if (StartupBase.M_LAN == "V")
                    title += " - Sửa";
                else
                    title += " - Edit";
            }
            else if (mode == ActionTask.View)
            {
                if (StartupBase.M_LAN == "V")
                    title += " - Xem";
                else
                    title += " - View";
                isReadOnly = true;
            }
            else
            {
                if (StartupBase.M_LAN == "V")
                    title += " - Thêm";
                else
                    title += " - Add";
                // Copy fills the new row with the values of the detail line currently selected,
                // keeping the new row's own id.
                if (manager.FormDetail.ActiveRecord != null && mode == ActionTask.Copy)
                {
                    object id = drv.Row["id"];
                    drv.Row.ItemArray = (manager.FormDetail.ActiveRecord.DataItem as DataRowView).Row.ItemArray;
                    drv.Row["id"] = id;
                }
            }

            // The editor works on a one-row copy, so its changes reach the grid row only when it
            // returns true.
            DataTable dt = drv.Row.Table.Clone();
            dt.Rows.Add(drv.Row.ItemArray);

            Gltcb99TF f = new Gltcb99TF(mode);
            // Templates whose nh_bc starts with GND, in any case, also allow kind 2; all others
            // limit kind to 1, 3, 4 and 5.
            if (!(((manager._frm.Grid.ActiveRecord as DataRecord).DataItem as DataRowView).Row["nh_bc"].ToString().ToUpper().StartsWith("GND")))
            {
                f.txtKind.InputMask = "1,3,4,5";
                f.lblCach_tinh2.Text = StartupBase.M_LAN.Equals("V") ? "1 - Tính theo số dư tk, 3 – Tính theo các chỉ tiêu khác, 4 - Tự nhập, 5 - Không phát sinh" : "1 - Balance, 3 - Based on Formula, 4 - Manual, 5 - No incurred";
            }
            else
            {
                f.txtKind.InputMask = "1,2,3,4,5";
                f.lblCach_tinh2.Text = StartupBase.M_LAN.Equals("V") ? "1 - Tính theo số dư tk, 2 - Tính theo số ps, 3 – Tính theo các chỉ tiêu khác, 4 - Tự nhập, 5 - Không phát sinh" : "1 - Balance, 2 - Arising, 3 - Based on Formula, 4 - Manual, 5 - No incurred";
            }
            f.IsReadOnly = isReadOnly;
            f.DisplayLanguage = DisplayLanguage;
            f.DataContext = dt;
            f.BindingSysObj = BindingSysObj;
            f.Title = SysFunc.Cat_Dau(title);
            f.Mode = mode;
            // The editor calls CheckCode to learn whether a code is already taken.
            f.CodeIsExisted = new Gltcb99TF.ValidateCode(CheckCode);

            // This RowFilter stays on drv's own view; the editor receives the distinct list of
            // existing codes.
            DataView view = drv.DataView;
            view.RowFilter = "ma_so NOT IS NULL";
            f.ReportDataTemplate = view.ToTable(true, new string[] { "ma_so" }).Copy();
            // On cancel, added or copied rows are deleted and edited or viewed rows get their
            // original values back; on OK the edited values are copied into the grid row.
            if (!f.ShowDialog())
            {
                if (mode == ActionTask.Add || mode == ActionTask.Copy)
                {
                    drv.Delete();
                    drv.EndEdit();
                }
                else
                    drv.Row.ItemArray = value;
            }
            else
                drv.Row.ItemArray = dt.Rows[0].ItemArray;
        }
        /// <summary>
        /// Returns true after a message when the code already exists anywhere in the Manager table,
        /// whatever the view filter; a blank code returns false.
        /// </summary>
        private bool CheckCode(string ma_so)
        {
            if (ma_so.Trim() == "")
                return false;
            DataView view = manager.FormDetail.DataGrid.DataSource as DataView;
            if (view.Table.Select(string.Format("ma_so = '{0}'", ma_so)).Any())
            {
                ExMessageBox.Show(2265, StartupBase.SysObj, String.Format("Mã số '[{0}]' đã tồn tại!", ma_so.Trim()), "",
                                                             MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }
            return false;
        }

        private void txtMaDVCS_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The sender is cast to NumericTextBox, so this focus handler only suits those controls.
        /// </summary>
        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing is cancelled and the window hidden instead, matching the Hide in OnOk so the
            // instance keeps its state.
            e.Cancel = true;
            base.OnClosing(e);
            Hide();
        }
    }
}
