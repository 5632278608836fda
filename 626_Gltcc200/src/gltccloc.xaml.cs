/*
 * Report filter dialog for GLTCC200. It collects a current date range (ct1–ct2), a comparison
 * range (ct3–ct4), a report template and a grid-built advanced filter. On OK it validates the
 * dates, copies template values into static StartUp fields and stores the chosen template as the
 * default. When this is not the first load, it also rebuilds the query and refreshes the browse.
 * The same form hosts a template manager whose row handlers edit template lines in GltccF and
 * check codes (ma_so) and formulas (cach_tinh). Closing only hides the form, so one instance keeps
 * its values across repeated ShowDialog calls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmReport;
using System.Data;
using LorlaNor;
using System.Linq;
using System.Diagnostics;
using NorvaVia;
using JalroTra;
using SmDefine;
using Infragistics.Windows.DataPresenter;

namespace Gltcc200
{
    /// <summary>
    /// Interaction logic for GltccLoc.xaml
    /// </summary>
    public partial class GltccLoc : FormFilter
    {
        /// <summary>
        /// Created once in the constructor and reused by every template-manager click; the button
        /// handler attaches and detaches its event handlers around each Show.
        /// </summary>
        private NorvaVia.Manager manager = null;
        /// <summary>
        /// While true, a successful OK only validates, saves the default template and hides. When
        /// false, OK also reruns GenSql and the browse refresh and pushes the dates into StartUp.
        /// </summary>
        public bool isFirstLoad=true;

        public GltccLoc()
        {
            InitializeComponent();
            // Fills the template combo before the manager exists, so the combo already has a
            // selection when the form first appears.
            LoadReportTemplate();

            manager = new NorvaVia.Manager(StartupBase.SysObj, "GLTCC200", StartUp.TemplateFields, "stt;ma_so");
        }
        public StartUp Xuly { get; set; }
        /// <summary>
        /// Set true only at the end of a fully validated OK; ShowDialog returns it to the caller.
        /// </summary>
        private bool bResult=false; 
        public string AdvanceFilter
        {
            get
            {
                // _GenerateSQLString must run first, because arrStrFilter[0] holds only the
                // criteria text built by the latest generation.
                GridSearch._GenerateSQLString();

                return GridSearch.arrStrFilter[0];
            }
        }
        /// <summary>
        /// The checks run in order and stop at the first failure: ct1 and ct2 must be present,
        /// valid and ct1 &lt;= ct2; ct3 and ct4 only need to be valid and may be empty. Each
        /// failure shows its own message id, focuses the field and leaves the dialog open.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            ((DataTable)DataContext).Rows[0]["chon_mau"] = (cboChon_mau.SelectedItem as DataRowView).Row["file_maubc"];

            if (txtNgay_ct1.Value == null || txtNgay_ct1.Value is DBNull || !txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(2285, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
            }
            else
                if (txtNgay_ct2.Value == null || txtNgay_ct2.Value is DBNull || !txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(2290, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
            }
            else
                if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
                {
                    ExMessageBox.Show(2300, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct2.Focus();
                }
            else
                    if (!txtNgay_ct3.IsValueValid)
                    {
                        ExMessageBox.Show(2305, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtNgay_ct3.Focus();

                    }
                    else
                        if (!txtNgay_ct4.IsValueValid)
                        {
                            ExMessageBox.Show(2310, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtNgay_ct4.Focus();

                        }
                    else
                            {
                                // The comparison range is ordered only when both ends are filled,
                                // so a half-empty ct3/ct4 pair passes.
                                if (txtNgay_ct3.Value != null && !(txtNgay_ct3.Value is DBNull) && txtNgay_ct4.Value != null && !(txtNgay_ct4.Value is DBNull))
                                {
                                    if ((DateTime)txtNgay_ct3.Value > (DateTime)txtNgay_ct4.Value)
                                    {
                                        ExMessageBox.Show(2315, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        txtNgay_ct4.Focus();
                                        return;
                                    }
                                }

                                // tt_qd and nh_bc come from the selected template row and are kept
                                // in static StartUp fields for the report run.
                                StartUp.M_TT_QD = (cboChon_mau.SelectedItem as DataRowView).Row["tt_qd"].ToString();

                                StartUp.NH_BC = (cboChon_mau.SelectedItem as DataRowView).Row["nh_bc"].ToString();

                                DataRowView row = cboChon_mau.SelectedItem as DataRowView;

                                // Set default là value trên màn chọn mẫu
                                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(
                                    "UPDATE Dmmaubc SET [default] = CASE WHEN file_maubc = @file_maubc THEN 1 ELSE 0 END WHERE ma_maubc = @ma_maubc");
                                // With both parameters the update sets [default] = 1 on the chosen
                                // file and 0 on every other row with the same ma_maubc, so the
                                // next LoadReportTemplate preselects this file.
                                cmd.Parameters.AddWithValue("@file_maubc", row["file_maubc"]);
                                cmd.Parameters.AddWithValue("@ma_maubc", row["ma_maubc"]);
                                StartupBase.SysObj.ExcuteNonQuery(cmd);

                                bResult = true;
                                // GenSql runs before oBrowse_CTRL_R so the refresh uses the newly
                                // built query. The dates are then copied both to the static fields
                                // and to dtInfo row 0.
                                if (!isFirstLoad)
                                {
                                    Xuly.GenSql();
                                    Xuly.oBrowse_CTRL_R(null, null);

                                    // M_NGAY_CT1 and M_NGAY_CT2 are converted by formatting to
                                    // text and parsing back into DateTime.
                                    StartUp._ngay_ct1 = DateTime.Parse(M_NGAY_CT1.ToString());
                                    StartUp._ngay_ct2 = DateTime.Parse(M_NGAY_CT2.ToString());

                                    StartUp.dtInfo.Rows[0]["ngay_ct1"] = StartUp._ngay_ct1;
                                    StartUp.dtInfo.Rows[0]["ngay_ct2"] = StartUp._ngay_ct2;
                                }
                                // Hidden rather than closed, so the bound values survive for the
                                // next ShowDialog.
                                this.Hide();
                            }
        }
        /// <summary>
        /// Declared with its own bool result: base.ShowDialog returns once the form hides, and the
        /// value reported is bResult.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }



        /// <summary>
        /// Xác định object có thể chuyển con trỏ đến mà k bị lỗi biding
        /// Nguyên nhân bị lỗi là do con trỏ chuyển đến
        /// 1. Những đối tượng bind vào string trường nhập liệu, và đối tượng liên quan đến số k được quyền chuyển đến 
        /// mà phải gọi focus tắt và hàm kiểm tra trường hợp lệ
        /// 2. Những đối tượng khác trừ 1 thì có thể chuyển con trỏ đến bình thường
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            // Check editors may take focus on Enter; every other control type follows the base
            // rule described above.
            if (sender is Infragistics.Windows.Editors.XamCheckEditor)
                return true;
            return base.IsEnterToPassObject(sender);
        }

        /// <summary>
        /// GridSearch must get its SysObj, filter id and table ("ct00") before AdvanceFilter
        /// generates SQL. The two LostFocus calls with null arguments derive ct3/ct4 from the
        /// initial ct1/ct2.
        /// </summary>
        private void FrmGltccLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "Gltcc200";
            GridSearch.tableList = "ct00";

            txtNgay_ct1_LostFocus(null, null);
            txtNgay_ct2_LostFocus(null, null);

            txtNgay_ct1.Focus();
        }

        #region Form Template Report

        /// <summary>
        /// Returns early and leaves the combo as it was when no table comes back. The index is
        /// cleared before ItemsSource is swapped, then set to 0. The loop moves the selection to
        /// each row whose default is "1", so the last such row wins: defaults 0,1,1 select index 2.
        /// The display column is ten_maubc when M_LAN is "V", otherwise ten_maubc2.
        /// </summary>
        private void LoadReportTemplate()
        {
            DataSet dt = LorlaNor.SysFunc.GetMauBC("GLTCC200");
            if (dt.Tables.Count == 0) return;
            cboChon_mau.SelectedIndex = -1;
            cboChon_mau.ItemsSource = dt.Tables[0].DefaultView;
            cboChon_mau.DisplayMemberPath = StartupBase.M_LAN == "V" ? "ten_maubc" : "ten_maubc2";
            cboChon_mau.SelectedIndex = 0;
            for (int i = 0; i < dt.Tables[0].DefaultView.Count; i++)
                if (dt.Tables[0].Rows[i]["default"].ToString().Trim() == "1")
                    cboChon_mau.SelectedIndex = i;
        }

        private void btnTaoMau_Click(object sender, RoutedEventArgs e)
        {
            // Handlers are added just before manager.Show and removed right after it, so repeated
            // clicks do not stack duplicate subscriptions. The combo is reloaded afterwards to
            // show template changes.
            manager.CommandInsert += new NorvaVia.Manager.Command(manager_CommandInsert);
            manager.CommandModify += new NorvaVia.Manager.Command(manager_CommandModify);
            manager.CommandExit += new NorvaVia.Manager.Command2(manager_CommandExit);
            manager.CommandCopy += new NorvaVia.Manager.Command(manager_CommandCopy);
            manager.CommandView += new NorvaVia.Manager.Command(manager_CommandView);
            manager.CommandImport += new NorvaVia.Manager.Command(manager_CommandImport);
            manager.Show();
            manager.CommandInsert -= new NorvaVia.Manager.Command(manager_CommandInsert);
            manager.CommandModify -= new NorvaVia.Manager.Command(manager_CommandModify);
            manager.CommandExit -= new NorvaVia.Manager.Command2(manager_CommandExit);
            manager.CommandCopy -= new NorvaVia.Manager.Command(manager_CommandCopy);
            manager.CommandView -= new NorvaVia.Manager.Command(manager_CommandView);
            manager.CommandImport -= new NorvaVia.Manager.Command(manager_CommandImport);
            LoadReportTemplate();

        }
        
        void manager_CommandImport(DataRowView drv)
        {
            // Import opens NorsaNoF4 modally for the row the manager passes.
            NorsaNoF4  frm = new NorsaNoF4(drv);
            frm.ShowDialog();
        }

        void manager_CommandView(DataRowView drv)
        {
            EditMau(drv, ActionTask.View);
        }

        void manager_CommandCopy(DataRowView drv)
        {
            EditMau(drv, ActionTask.Copy);
        }
        void manager_CommandExit(object sender, EventArgs e)
        {
            // Only ma_so is read from the manager's detail grid, and blank or null codes are
            // ignored when grouping.
            DataView dataView = ((DataPresenterBase)manager.FormDetail.DataGrid).DataSource as DataView;
            DataTable data = dataView.ToTable(false, new string[] { "ma_so" }).Copy();

            var cfg = from d in data.AsEnumerable()
                      where d.Field<string>("ma_so") != null && d.Field<string>("ma_so").Trim().Length > 0
                      group d by d.Field<string>("ma_so") into g
                      select new
                      {
                          ma_so = g.Key,
                          count = g.Sum(x => 1)
                      };
            var dup = from a in cfg
                      where a.count > 1
                      select a.ma_so;
            string strDuy = "";
            // Each duplicate is prefixed with a comma, and Substring(1) drops the first one. For
            // codes 10, 20, 10, 20, 20 the message lists "10,20".
            foreach (string s in dup) strDuy = strDuy + "," + s.Trim();
            if (strDuy.Length > 0) ExMessageBox.Show(2320, StartupBase.SysObj, string.Format("Chỉ tiêu [{0}] khai báo trùng!", strDuy.Substring(1)), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            // After the duplicate check, every line's formula is checked against the distinct
            // (ma_so, cach_tinh) set.
            CheckTemplate(ReportDataTemplate);
        }

        /// <summary>
        /// Stops at the first bad formula and names that line's ma_so. CheckNorm runs on a copy
        /// because it sets a primary key on the table it receives. A DBNull formula becomes "" and
        /// passes.
        /// </summary>
        private bool CheckTemplate(DataTable data)
        {
            DataTable refData = data;
            DataTable copyref = refData.Copy();
            foreach (DataRow row in refData.Rows)
            {
                Object fomula = row["cach_tinh"];
                Object code = row["ma_so"];
                if (!CheckNorm(copyref, fomula.ToString(), false))
                {
                    ExMessageBox.Show(2330, StartupBase.SysObj, string.Format("Khai báo sai chỉ tiêu: [{0}]!", code.ToString().Trim()), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The RowFilter is set on the grid's own DataView, so the grid stays filtered after the
        /// getter returns. The copy holds distinct ma_so and cach_tinh pairs.
        /// </summary>
        public DataTable ReportDataTemplate
        {
            get
            {
                DataView dataView = ((DataPresenterBase)manager.FormDetail.DataGrid).DataSource as DataView;
                dataView.RowFilter = "ma_so NOT IS NULL";
                return dataView.ToTable(true, new string[] { "ma_so", "cach_tinh" }).Copy();
            }
        }

        /// <summary>
        /// Matches by substring, so code "1" is reported as used in a formula "10+20". Empty or
        /// DBNull formulas are skipped.
        /// </summary>
        private bool IsInFomula(DataTable data, string code)
        {
            Object fomula;
            foreach (DataRow row in data.Rows)
            {
                fomula = row["cach_tinh"];
                if (fomula is DBNull || fomula.ToString().Trim().Length == 0)
                    continue;
                if (fomula.ToString().Contains(code.Trim()))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// An empty formula is valid. If ma_so cannot become the primary key (for example, repeated
        /// codes), the error is only written to debug output and the formula is treated as valid.
        /// </summary>
        public static bool CheckNorm(DataTable data, string norm, bool notify)
        {
            norm = norm.Trim();
            if (norm.Length == 0) return true;
            try
            {
                data.PrimaryKey = new DataColumn[] { data.Columns["ma_so"] };
            }
            catch (System.Exception ex)
            {
                Debug.Write(ex.Message);
                return true;
            }
            string tags = "+-*/";
            // The formula is split on + - * / and every piece must be an existing ma_so:
            // "10+20-30" needs rows 10, 20 and 30. Pieces are not trimmed, and a numeric constant
            // passes only if a row has that code.
            string[] code = norm.Split(tags.ToCharArray());
            for (int i = 0; i < code.Length; i++)
            {
                if (!data.Rows.Contains(code[i]))
                {
                    if(notify) ExMessageBox.Show(2335, StartupBase.SysObj, "Khai báo công thức sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }

        void manager_CommandInsert(DataRowView drv)
        {
            EditMau(drv, ActionTask.Add);

        }

        void manager_CommandModify(DataRowView drv)
        {
            EditMau(drv, ActionTask.Edit);
        }

        /// <summary>
        /// The row is edited through a one-row clone so the grid row stays untouched until the
        /// editor returns. oldValue holds the values restored when an edit or view is cancelled.
        /// </summary>
        void EditMau(DataRowView drv, ActionTask mode)
        {
            object[] oldValue = drv.Row.ItemArray;
            var row = manager.ActiveRecordFrmListTemplate as Infragistics.Windows.DataPresenter.DataRecord;
            // The title takes cell 0 of the active template record in Vietnamese and cell 1
            // otherwise, followed by its file_maubc and a mode suffix.
            string title = row.Cells[0].Value.ToString().Trim();
            if (StartupBase.M_LAN != "V") title = row.Cells[1].Value.ToString().Trim();
            title = title + " - " + ((row as DataRecord).DataItem as DataRowView)["file_maubc"].ToString();
            bool readOnlyValue = false;

            if (mode == ActionTask.Edit)
            {
                if (StartupBase.M_LAN == "V") title += " - Sửa";
                else title += " - Edit";
            }
            else
                if (mode == ActionTask.View)
                {
                    readOnlyValue = true;
                    if (StartupBase.M_LAN == "V") title += " - Xem";
                    else title += " - View";
                }
                else
                {
                    if (StartupBase.M_LAN == "V") title += " - Thêm";
                    else title += " - New";
                    // Copy takes all values from the active detail record but keeps the new row's
                    // own id. Add, or Copy with no active record, starts with in_ck = 1, bold = 1,
                    // giam_tru = 0.
                    if (manager.FormDetail.ActiveRecord != null && manager.FormDetail.ActiveRecord.DataItem != null && mode == ActionTask.Copy)
                    {
                        var drvCurrentID = drv.Row["id"];
                        drv.Row.ItemArray = ((DataRowView)manager.FormDetail.ActiveRecord.DataItem).Row.ItemArray;
                        drv.Row["id"] = drvCurrentID;
                    }
                    else
                    {
                        drv.Row["in_ck"] = 1;
                        drv.Row["bold"] = 1;
                        drv.Row["giam_tru"] = 0;
                    }
                }


            // Clone copies only the schema, so the current values are added as the single row the
            // editor binds to.
            DataTable resultValue = drv.Row.Table.Clone();
            resultValue.Rows.Add(drv.Row.ItemArray);

            GltccF frm = new GltccF(mode);
            frm.DisplayLanguage = this.DisplayLanguage;
            frm.DataContext = resultValue;
            frm.IsReadOnly = readOnlyValue;
            frm.BindingSysObj = BindingSysObj;
            frm.Title = LorlaNor.SysFunc.Cat_Dau(title);
            frm.Mode = mode;
            frm.ReportDataTemplate = ReportDataTemplate;
            // The editor calls CheckCode to ask whether a code is already taken in the detail
            // grid.
            frm.CodeIsExisted = new GltccF.ValidateCode(CheckCode);
            SysFunc.LoadIcon(frm);
            // On cancel, a row created by Add or Copy is deleted and its edit ended, while Edit or
            // View gets its old values back. On OK, the edited values are copied into the grid
            // row.
            if (!frm.ShowDialog())
            {
                if (mode == ActionTask.Add || mode == ActionTask.Copy)
                {
                    drv.Delete();
                    drv.EndEdit();
                }
                else
                    drv.Row.ItemArray = oldValue;
            }
            else
                drv.Row.ItemArray = resultValue.Rows[0].ItemArray;

        }

        /// <summary>
        /// A blank code counts as not existing. Single quotes are doubled so the code is safe
        /// inside the Select filter literal. A match shows a message and returns true.
        /// </summary>
        private bool CheckCode(string ma_so)
        {
            if (ma_so.Trim() == "") return false;
            DataView dataView = ((DataPresenterBase)this.manager.FormDetail.DataGrid).DataSource as DataView;
            DataRow[] rows = dataView.ToTable(true, new string[] { "ma_so" }).Select(string.Format("ma_so = '{0}'", ma_so.Replace("'", "''")));


            if (rows.Any())
            {
                ExMessageBox.Show(2340, StartupBase.SysObj, string.Format("Mã số '[{0}]' đã tồn tại!", ma_so.Trim()), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }
            return false;
        }
        #endregion

        private void txtNgay_ct1_LostFocus(object sender, RoutedEventArgs e)
        {
            // Returns while focus is still inside the editor, so the comparison date is set only
            // once focus has really left.
            if (txtNgay_ct1.IsFocusWithin) return;

            // While the allow-edit box is unchecked, ct3 follows ct1 one year earlier.
            // AddMonths(-12) clamps the day, so 29 February becomes 28 February.
            if (chk_AllowEdit_date.IsChecked == false && txtNgay_ct1.Value is DateTime)
                txtNgay_ct3.Value = ((DateTime)txtNgay_ct1.Value).AddMonths(-12);
        }

        private void txtNgay_ct2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct2.IsFocusWithin) return;

            if (chk_AllowEdit_date.IsChecked == false && txtNgay_ct2.Value is DateTime)
                txtNgay_ct4.Value = ((DateTime)txtNgay_ct2.Value).AddMonths(-12);
        }

        /// <summary>
        /// Close is always cancelled and turned into Hide, keeping this instance reusable; base
        /// still runs with Cancel already set.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            base.OnClosing(e);

            this.Hide();
        }

        private void chk_AllowEdit_date_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking re-derives both comparison dates at once from valid current dates.
            // Checking the box leaves ct3/ct4 as they are for manual entry.
            if (chk_AllowEdit_date.IsChecked == false)
            {
                if (txtNgay_ct1.Value != null && !(txtNgay_ct1.Value is DBNull) && txtNgay_ct1.IsValueValid)
                    txtNgay_ct3.Value = ((DateTime)txtNgay_ct1.Value).AddMonths(-12);
                if (txtNgay_ct2.Value != null && !(txtNgay_ct2.Value is DBNull) && txtNgay_ct2.IsValueValid)
                    txtNgay_ct4.Value = ((DateTime)txtNgay_ct2.Value).AddMonths(-12);
            }
        }
    }
}
