/*
 * Runs a report filter dialog. The user picks a report template, date and filters, and can edit
 * template definition rows through a template manager. On OK, the date is validated and the
 * template's definition rows are checked: formulas may only reference existing codes, every
 * formula-less kind "3" row must appear in some formula, and accounts must be declared on both
 * sides. The chosen template then becomes the stored default, and on runs after the first the
 * caller's query is rebuilt and refreshed. `bResult` carries the OK outcome to `ShowDialog`. The
 * window is hidden rather than closed, so one instance serves repeated calls.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Controls;

using System.Windows.Markup;
using System.Linq;
using System.Windows.Threading;
using System.Data.SqlClient;
using LorlaNor;
using JalroTra;
using SmReport;
using NorvaVia;
using Infragistics.Windows.DataPresenter;

namespace Gltcb200
{
    public partial class GltcbLoc : SmReport.FormFilter
    {
        /// <summary>
        /// Template manager for "GLTCB200" keyed on "stt;ma_so". Its detail grid's DataView is the
        /// source read by ReportDataTemplate, manager_CommandExit, CheckCode and EditMau.
        /// </summary>
        private Manager manager;
        /// <summary>
        /// Set to true only in ConfirmGridView_OnOk after the date check passes, and returned by
        /// ShowDialog.
        /// </summary>
        private bool bResult = false;

        public GltcbLoc()
        {
            // Template loading queries the database, so it is skipped in the designer.
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
                LoadTemplate();
            manager = new Manager(StartupBase.SysObj, "GLTCB200", StartUp.TemplateFields
                    , "stt;ma_so"
                );
            // Deferred at Background priority so SearchInit runs after construction and pending
            // layout work has finished.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
            {
                txtMaDVCS.SearchInit();
            }));
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // An invalid, DBNull or null date stops here, before bResult is set, so ShowDialog
            // keeps returning its current value.
            if (!txtNgay_ct2.IsValueValid || txtNgay_ct2.Value is DBNull || txtNgay_ct2.Value == null)
            {
                ExMessageBox.Show(2225, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            string s_mau;
            // LoadTemplate selects index 0 whenever templates exist, so a selected row is expected
            // here.
            s_mau = ((cboChon_mau.SelectedItem as DataRowView).Row)["file_maubc"].ToString();
            StartUp.M_TT_QD = ((cboChon_mau.SelectedItem as DataRowView).Row)["tt_qd"].ToString();
            StartUp.NH_BC = ((cboChon_mau.SelectedItem as DataRowView).Row)["nh_bc"].ToString();

            (DataContext as DataTable).Rows[0]["chon_mau"] = s_mau;

            // Uses the same row filter as ReportDataTemplate (non-null ma_so, ngoai_bang not 2),
            // so the OK check and the manager-exit check see the same rows.
            string strSql = "select DISTINCT ma_so, kind, cach_tinh, dorsarel_no,khong_am,ts_nv, tk from dmmaubcct where ma_so IS NOT NULL and mau_bc = @mau_bc AND ngoai_bang != 2";
            SqlCommand cmd = new SqlCommand(strSql);
            cmd.Parameters.AddWithValue("@mau_bc", s_mau);
            DataTable dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
            // The boolean result is not used here, so failed checks only show messages and the OK
            // path continues.
            CheckTemplate(dt);

            bResult = true;

            DataRowView row = cboChon_mau.SelectedItem as DataRowView;

            // The CASE gives default 1 to rows of this ma_maubc whose file matches the chosen one
            // and 0 to the rest, so LoadTemplate preselects this template next time.
            SqlCommand updateCmd = new SqlCommand(
                                                  "UPDATE Dmmaubc SET [default] = CASE WHEN file_maubc = @file_maubc THEN 1 ELSE 0 END WHERE ma_maubc = @ma_maubc");
            updateCmd.Parameters.AddWithValue("@file_maubc", row["file_maubc"]);
            updateCmd.Parameters.AddWithValue("@ma_maubc", row["ma_maubc"]);
            StartupBase.SysObj.ExcuteNonQuery(updateCmd);

            // isFirstLoad is public and set by the caller. Only on later runs is the query
            // regenerated and browsed, and the date copied into StartUp.Ngay_ct and dtInfo.
            if (!isFirstLoad)
            {
                Xuly.GenSql();
                Xuly.oBrowse_CTRL_R(null, null);

                // The check at the top guarantees a non-null value before it is parsed as text.
                StartUp.Ngay_ct = DateTime.Parse(txtNgay_ct2.Value.ToString());
                StartUp.dtInfo.Rows[0]["ngay_ct"] = StartUp.Ngay_ct;
            }

            // Hidden rather than closed so this instance can be shown again. OnClosing does the
            // same.
            Hide();
        }

        public bool isFirstLoad = true;

        /// <summary>
        /// Returns bResult instead of the base dialog result, so callers get true only after a
        /// passing OK.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void FrmGltcbLoc_Loaded(object sender, RoutedEventArgs e)
        {
            // Configures the advanced-filter grid that AdvanceFilter later reads.
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "Gltcb200";
            GridSearch.tableList = "ct00";
            txtNgay_ct2.Focus();
        }

        private void LoadTemplate()
        {
            // With no result tables the combo is left without items.
            DataSet ds = SysFunc.GetMauBC("GLTCB200");
            if (ds.Tables.Count == 0)
                return;
            // Index 0 is the fallback, and the loop then keeps the last row flagged "1". For
            // example, defaults 0,1,1 select index 2. The loop reads table Rows by view index, so
            // it relies on the view being unsorted and unfiltered.
            cboChon_mau.SelectedIndex = -1;
            cboChon_mau.ItemsSource = ds.Tables[0].DefaultView;
            cboChon_mau.DisplayMemberPath = StartupBase.M_LAN.Equals("V") ? "ten_maubc" : "ten_maubc2";
            cboChon_mau.SelectedIndex = 0;
            for (int i = 0; i < ds.Tables[0].DefaultView.Count; i++)
                if (ds.Tables[0].Rows[i]["default"].ToString().Trim() == "1")
                    cboChon_mau.SelectedIndex = i;
        }

        public DataTable ReportDataTemplate
        {
            get
            {
                // Setting RowFilter changes the shared view the manager grid displays.
                // ToTable(true, ...) then keeps distinct rows over the listed columns.
                DataView dv = manager.FormDetail.DataGrid.DataSource as DataView;
                dv.RowFilter = "ma_so NOT IS NULL AND ngoai_bang <> 2";
                return dv.ToTable(true, new string[] { "ma_so", "kind", "cach_tinh", "khong_am", "ts_nv", "dorsarel_no", "tk" }).Copy();
            }
        }

        public StartUp Xuly { get; set; }

        public string AdvanceFilter
        {
            get
            {
                // Rebuilds the filter strings from the grid's current contents before returning
                // the first one.
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        private void btnTaoMau_Click(object sender, RoutedEventArgs e)
        {
            // Handlers are attached only around Show and removed afterwards, so repeated clicks do
            // not stack duplicate handlers. LoadTemplate then refreshes the combo with any
            // template changes.
            manager.CommandInsert += new Manager.Command(manager_CommandInsert);
            manager.CommandView += new Manager.Command(manager_CommandView);
            manager.CommandCopy += new Manager.Command(manager_CommandCopy);
            manager.CommandModify += new Manager.Command(manager_CommandModify);
            manager.CommandExit += new Manager.Command2(manager_CommandExit);
            manager.CommandImport += new Manager.Command(manager_CommandImport);
            manager.Show();
            manager.CommandInsert -= new Manager.Command(manager_CommandInsert);
            manager.CommandView -= new Manager.Command(manager_CommandView);
            manager.CommandCopy -= new Manager.Command(manager_CommandCopy);
            manager.CommandModify -= new Manager.Command(manager_CommandModify);
            manager.CommandExit -= new Manager.Command2(manager_CommandExit);
            manager.CommandImport -= new Manager.Command(manager_CommandImport);
            LoadTemplate();
        }

        /// <summary>
        /// Opens the import form for the selected template row, titled by interface language.
        /// </summary>
        void manager_CommandImport(DataRowView drv)
        {
            NorsaNoF4 f;
            f = new NorsaNoF4(drv);
            f.Title = StartupBase.M_LAN == "V" ? "Lay du lieu mau bao cao tu Excel" : "Import";
            f.ShowDialog();
        }

        private void manager_CommandCopy(DataRowView drv)
        {
            EditMau(drv, SmDefine.ActionTask.Copy);
        }

        private void manager_CommandView(DataRowView drv)
        {
            EditMau(drv, SmDefine.ActionTask.View);
        }

        /// <summary>
        /// Finds non-blank ma_so values occurring more than once. For example, A, B, A, "" yields
        /// A. Duplicates are reported but do not stop the exit. Grouping is by the untrimmed value,
        /// so "A" and "A " count separately.
        /// </summary>
        void manager_CommandExit(object sender, EventArgs e)
        {
            DataView dv = manager.FormDetail.DataGrid.DataSource as DataView;

            DataTable dt = dv.ToTable(false, new string[] { "ma_so" }).Copy();
            var duplicates = from d in dt.AsEnumerable()
                             where d.Field<string>("ma_so") != null && d.Field<string>("ma_so").Trim().Length > 0
                             group d by d.Field<string>("ma_so") into g
                             select new { ma_so = g.Key, count = g.Sum(x => 1) }
                             into a
                             where a.count > 1
                             select a.ma_so;

            string duplicateCode = "";
            // Builds ",A,B", and Substring(1) drops the leading comma.
            foreach (string d in duplicates) duplicateCode = duplicateCode + "," + d.Trim();
            if (duplicateCode.Length > 0)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
                {
                    ExMessageBox.Show(2240, StartupBase.SysObj, string.Format("Chỉ tiêu [{0}] khai báo trùng!", duplicateCode.Substring(1)), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }));
            }
            // Checks the filtered definition rows just as OK does.
            CheckTemplate(ReportDataTemplate);
        }

        /// <summary>
        /// Kiểm tra các mã số khai báo đúng theo hàng và theo các quy định
        /// </summary>
        /// <param name="data"></param>
        bool CheckTemplate(DataTable data)
        {
            // Rows of kind "3" with a blank formula must be referenced by some formula. All other
            // rows must have a formula built only from existing codes, and a blank formula passes
            // CheckNorm.
            DataTable _data = data;
            // The checks read from a copy, so CheckNorm's primary-key change falls on copied
            // tables rather than the caller's.
            DataTable dataCopy = _data.Copy();

            string failure = "";
            string failNorm = "";
            foreach (DataRow row in _data.Rows)
            {
                object norm = row["cach_tinh"];
                object colCode = row["ma_so"];
                if (row["kind"].ToString() == "3" && (norm is DBNull || norm.ToString().Trim().Length == 0))
                {
                    // IsInFomula matches by substring, so code "1" counts as referenced by
                    // "110+120".
                    if (!IsInFomula(dataCopy.DefaultView.ToTable(true, new string[] { "cach_tinh" }), colCode.ToString())) // Neu chi tieu ngoai hang dong thoi cung ko phai la phan tu hinh thanh dorsarel thuc
                        failure = failure + "," + colCode.ToString().Trim();
                }
                else
                {
                    // Writes to debug output only and does not affect the result.
                    if (norm.ToString().Contains("112C"))
                        System.Diagnostics.Debug.WriteLine(norm.ToString());
                    if (!CheckNorm(dataCopy.DefaultView.ToTable(true, new string[] { "ma_so" }), norm.ToString(), false))
                        failNorm = failNorm + "," + colCode.ToString().Trim();
                }
            }
            if (failure.Length > 0)
                ExMessageBox.Show(2245, StartupBase.SysObj,
                                    string.Format("Chỉ tiêu [{0}] chưa khai báo công thức tính!", failure.Substring(1)),
                                    "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            if (failNorm.Length > 0)
                ExMessageBox.Show(2250, StartupBase.SysObj,
                                    string.Format("Khai báo sai chỉ tiêu: [{0}]!", failNorm.Substring(1)),
                                    "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            // Check2SideAcounts is called first and so runs every time. All three conditions must
            // hold for true.
            return Check2SideAcounts(dataCopy) && failure.Length == 0 && failNorm.Length == 0;
        }

        /// <summary>
        /// Kiểm tra 2 tài khoản lưỡng tính phải khai báo hết 2 bên (âm và dương)
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        bool Check2SideAcounts(DataTable data)
        {
            // Takes kind "1" rows with khong_am 1 and groups them by trimmed tk and ts_nv. Each
            // account must appear with both ts_nv 1 and ts_nv 2.
            var duplicates = from t in data.AsEnumerable()
                             where t.Field<decimal?>("khong_am") == 1 && t.Field<string>("kind") == "1"
                             group t by new { tk = t.Field<string>("tk").Trim(), ts_nv = t.Field<decimal>("ts_nv") } into tk
                             select new { tk = tk.Key.tk, ts_nv = tk.Key.ts_nv };

            string failTk = "";
            foreach (var dg in duplicates)
            {
                decimal itemTsnv = dg.ts_nv;
                // For example, tk 131 present only with ts_nv 1 is reported. Any ts_nv other than
                // 1 falls into the else branch, which looks for a ts_nv 1 partner.
                if (itemTsnv == 1)
                {
                    if (duplicates.Where(t => t.tk == dg.tk && t.ts_nv == 2).Select(t => t.tk).Count() == 0)
                        failTk = failTk + "," + dg.tk.Trim();
                }
                else
                {
                    if (duplicates.Where(t => t.tk == dg.tk && t.ts_nv == 1).Select(t => t.tk).Count() == 0)
                        failTk = failTk + "," + dg.tk.Trim();
                }
            }
            if (failTk.Length > 0)
                ExMessageBox.Show(2256, StartupBase.SysObj,
                                    string.Format("Tk ở 2 vế (tk lưỡng tính): [{0}] nhưng chỉ khai báo 1 vế!", failTk.Substring(1)),
                                    "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return failTk.Length == 0;
        }

        /// <summary>
        /// Kiểm tra mã số có tham chiếu đến trong cách tính hay không?
        /// </summary>
        /// <param name="data"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        bool IsInFomula(DataTable data, string code)
        {
            // Returns true at the first non-blank formula containing the code, and false when none
            // does.
            foreach (DataRow row in data.Rows)
            {
                object norm = row["cach_tinh"];
                if (norm is DBNull || norm.ToString().Trim().Length == 0)
                {
                    continue;
                }
                else if (norm.ToString().Contains(code.Trim()))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Kiểm tra cách tính có đứng không?
        /// </summary>
        /// <param name="data"></param>
        /// <param name="norm">chuỗi biểu thức</param>
        /// <param name="notify">Có cần đưa ra hộp thoại báo lỗi?</param>
        /// <returns></returns>
        public static bool CheckNorm(DataTable data, String norm, bool notify)
        {
            // An empty formula counts as valid.
            norm = norm.Trim();
            if (norm.Length == 0)
                return true;
            try
            {
                // Setting the key fails if ma_so has duplicates or nulls. The catch then returns
                // true, so the formula is accepted unchecked.
                data.PrimaryKey = new DataColumn[] { data.Columns["ma_so"] };
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.Write(e.Message);
                return true;
            }

            // Splits only on + - * / and each fragment must equal a code exactly. For "A+B*2", "2"
            // must itself be a code. "A + B", "A++B" and "(A+B)" all fail, because of the leftover
            // spaces, empty fragment and parentheses.
            char[] sp = "+-*/".ToCharArray();
            string[] fragments = norm.Split(sp);
            for (int i = 0; i < fragments.Length; i++)
            {
                if (!data.Rows.Contains(fragments[i]))
                {
                    if (notify)
                    {
                        ExMessageBox.Show(2260, StartupBase.SysObj, "Khai báo công thức sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    return false;
                }
            }
            return true;
        }

        void manager_CommandInsert(DataRowView drv)
        {
            EditMau(drv, SmDefine.ActionTask.Add);
        }
        void manager_CommandModify(DataRowView drv)
        {
            EditMau(drv, SmDefine.ActionTask.Edit);
        }

        void EditMau(DataRowView drv, SmDefine.ActionTask mode)
        {
            #region Xử lý chọn item trên bảng kê danh sách Dm mẫu
            // Snapshot restored if the edit form is cancelled.
            object[] trash = drv.Row.ItemArray;// Lưu lại nội dung cũ
            // The title uses cell 0 for Vietnamese and cell 1 otherwise, then the file name and a
            // mode label.
            string Title = (manager.ActiveRecordFrmListTemplate as DataRecord).Cells[0].Value.ToString().Trim();
            if (StartupBase.M_LAN != "V")
                Title = (manager.ActiveRecordFrmListTemplate as DataRecord).Cells[1].Value.ToString().Trim();
            Title += " - " + ((manager.ActiveRecordFrmListTemplate as DataRecord).DataItem as DataRowView)["file_maubc"].ToString();
            bool tmpReadonly = false;

            if (mode == SmDefine.ActionTask.Edit)
                if (StartupBase.M_LAN == "V") Title += " - Sửa";
                else Title += " - Edit";
            if (mode == SmDefine.ActionTask.Add)
                if (StartupBase.M_LAN == "V") Title += " - Thêm";
                else Title += " - Add";
            if (mode == SmDefine.ActionTask.Copy)
            {
                if (StartupBase.M_LAN == "V") Title += " - Thêm";
                else Title += " - Add";

                #region Cần tranh bị ghi đè (bỏ chồng) dòng id của row chọn Copy

                // Copy fills the new row with the detail grid's active record but keeps the new
                // row's own id.
                if (manager.FormDetail.ActiveRecord != null)
                {
                    object id = drv.Row["id"];
                    drv.Row.ItemArray = (manager.FormDetail.ActiveRecord.DataItem as DataRowView).Row.ItemArray;
                    drv.Row["id"] = id;
                }

                #endregion
            }
            if (mode == SmDefine.ActionTask.View)
            {
                if (StartupBase.M_LAN == "V") Title += " - Xem";
                else Title += " - View";
                tmpReadonly = true;
            }
            
            #endregion

            // The form edits a one-row clone, so drv changes only when OK is confirmed.
            DataTable data = drv.Row.Table.Clone();
            data.Rows.Add(drv.Row.ItemArray);

            GltcbF fMaufrm = new GltcbF(mode);
            // Templates whose nh_bc starts with "GND" allow kind 2. All others accept only kinds 1
            // and 3.
            if (!((((manager._frm.Grid).ActiveRecord as DataRecord).DataItem as DataRowView).Row["nh_bc"].ToString().ToUpper().StartsWith("GND")))
            {
                fMaufrm.txtKind.InputMask = "1,3";
                fMaufrm.lblCach_tinh2.Text = StartupBase.M_LAN.Equals("V") ? "1 - Tính theo số dư tk, 3 – Tính theo các chỉ tiêu khác" : "1 - Balance, 3 - Based on Formula";
            }
            else
            {
                fMaufrm.txtKind.InputMask = "1,2,3";
                fMaufrm.lblCach_tinh2.Text = StartupBase.M_LAN.Equals("V") ? "1 - Tính theo số dư tk, 2 - Tính theo số ps, 3 – Tính theo các chỉ tiêu khác" : "1 - Balance, 2 - Arising, 3 - Based on Formula";
            }
            fMaufrm.IsReadOnly = tmpReadonly;
            fMaufrm.DisplayLanguage = DisplayLanguage;
            fMaufrm.DataContext = data;
            fMaufrm.BindingSysObj = BindingSysObj;
            fMaufrm.Title = SysFunc.Cat_Dau(Title);
            fMaufrm.Mode = mode;
            // Lets the form reject codes already present in the manager table.
            fMaufrm.CodeIsExisted = new GltcbF.ValidateCode(CheckCode);
            var dv=drv.DataView;
            // This filter also applies to the shared view shown in the manager grid.
            dv.RowFilter="ma_so NOT IS NULL";
            fMaufrm.ReportDataTemplate = dv.ToTable(true, new string[] { "ma_so" }).Copy();
            // On cancel, added or copied rows are deleted and edited or viewed rows get their
            // snapshot back.
            if (!fMaufrm.ShowDialog())
            {
                if (mode == SmDefine.ActionTask.Add || mode == SmDefine.ActionTask.Copy)
                {
                    drv.Delete();
                    drv.EndEdit();
                }
                else drv.Row.ItemArray = trash; // Trả lại giá trị cũ
            }
            else
            {
                // Deferred so the grid finishes its own update first. Each cell leaves edit mode
                // before its value is set, so a pending edit does not overwrite the new value.
                drv.Row.ItemArray = data.Rows[0].ItemArray;

                //Update thong tin row tren bang Dmmaubcct
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
                {
                    if (manager.FormDetail.ActiveRecord != null)
                    {
                        DataRecord tmp = manager.FormDetail.ActiveRecord;
                        object id = drv.Row["id"];

                        foreach (var f in (((tmp.DataPresenter as XamDataGrid).DefaultFieldLayout.Fields as Collection<Field>)))
                        {
                            tmp.Cells[f.Name].EndEditMode();
                            tmp.Cells[f.Name].Value = drv[f.Name];
                        }
                    }
                }));

            }
        }

        // Trùng mã số
        private bool CheckCode(string ma_so)
        {
            // A blank code is never reported as existing.
            if (ma_so.Trim() == "")
                return false;
            DataView dv = manager.FormDetail.DataGrid.DataSource as DataView;
            // Select searches the whole table, so rows hidden by the view's filter also count. The
            // code is compared untrimmed.
            if (dv.Table.Select(string.Format("ma_so = '{0}'", ma_so)).Any())
            {
                ExMessageBox.Show(2265, StartupBase.SysObj, string.Format("Mã số '[{0}]' đã tồn tại!", ma_so.Trim()), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }
            return false;
        }

        /// <summary>
        /// "GND" templates set report period "2", all others "4".
        /// </summary>
        private void cboChon_mau_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (cboChon_mau.SelectedItem != null)
                if (((cboChon_mau.SelectedItem as DataRowView).Row)["nh_bc"].ToString().ToUpper().StartsWith("GND"))
                    txtKyBc.Text = "2";
                else
                    txtKyBc.Text = "4";
        }

        private void grdMain_OnCancel(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        /// <summary>
        /// Closing is cancelled and the window hidden so the instance survives for the next
        /// ShowDialog.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            base.OnClosing(e);
            Hide();
        }
    }
}
