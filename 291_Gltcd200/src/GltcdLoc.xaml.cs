/*
 * Drives a report's filter dialog: it checks the current and comparison date ranges, saves the
 * chosen report template as the default, and validates that template's formula rows before hiding
 * itself. The same instance is shown again rather than recreated, because closing is turned into
 * hiding and the result flag is kept in a field. A button opens a template manager whose view,
 * add, copy and edit commands route through EditMau to a detail form working on a one-row copy.
 * CheckTemplate, IsInFomula and CheckNorm together check that every row either has a formula whose
 * + and - terms name existing codes or is itself used by some formula.
 */
#define DEBUG
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DataTable = System.Data.DataTable;
using DalnoLio;
using SmDefine;
using LorlaNor;
using DataRowList = System.Collections.Generic.IEnumerable<System.Data.DataRow>;
using DataRowDict = System.Collections.Generic.Dictionary<string, System.Data.DataRow>;
using DataRowGp = System.Linq.IGrouping<string, System.Data.DataRow>;
using NorvaVia4;


namespace Gltcd200
{
    /// <summary>
    /// Interaction logic for GltcdLoc.xaml
    /// </summary>
    public partial class GltcdLoc : SmReport4.FormFilter
    {
        /// <summary>
        /// Template manager window, created once in the constructor and reused on every click of
        /// the template button.
        /// </summary>
        private Manager manager;
        /// <summary>
        /// Set to true only when OK passes validation; ShowDialog returns it.
        /// </summary>
        bool bResult = false;
        /// <summary>
        /// While true, OK only stores the filter; once false, OK also rebuilds and refreshes Xuly.
        /// </summary>
        public bool isFirstLoad = true;
        public GltcdLoc()
        {
            this.InitializeComponent();
            this.LoadReportTemplate();
            this.manager = new Manager("GLTCD200", StartUp.TemplateFields, "stt;ma_so");
            // Queued at Background priority so it runs after the visual tree is built, when the
            // unit search box can be initialised.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                txtMaDVCS.SearchInit();
                txtMaDVCS_LostFocus(null, null);
            }),
                DispatcherPriority.Background);
        }

        public StartUp Xuly { get; set; }
        /// <summary>
        /// Regenerates the grid search's SQL first so the returned first filter string reflects the
        /// current grid contents.
        /// </summary>
        public string AdvanceFilter { get { GridSearch._GenerateSQLString(); return this.GridSearch.arrStrFilter[0]; } }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Checks run in order and stop at the first failure, focusing the offending field. The
            // main range must be present, valid and not reversed. The comparison dates only need
            // to be valid and may be empty.
            if (txtNgay_ct1.Value == null || txtNgay_ct1.Value is DBNull || !txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(2355, "Ngày lọc chứng từ không hợp lệ!");
                txtNgay_ct1.Focus();
            }
            else if (txtNgay_ct2.Value == null || txtNgay_ct2.Value is DBNull || !txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(2360, "Ngày lọc chứng từ không hợp lệ!");
                txtNgay_ct2.Focus();
            }
            else if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(2370, "Ngày lọc chứng từ không hợp lệ!");
                txtNgay_ct2.Focus();
            }
            else if (!txtNgay_ct3.IsValueValid)
            {
                ExMessageBox.Show(2375, "Ngày lọc chứng từ không hợp lệ!");
                txtNgay_ct3.Focus();
            }
            else if (!txtNgay_ct4.IsValueValid)
            {
                ExMessageBox.Show(2380, "Ngày lọc chứng từ không hợp lệ!");
                txtNgay_ct4.Focus();
            }
            else
            {
                // The order of the comparison range is only checked when both ends are filled in.
                if (txtNgay_ct3.Value != null && txtNgay_ct4.Value != null)
                {
                    if ((DateTime)txtNgay_ct3.Value > (DateTime)txtNgay_ct4.Value)
                    {
                        ExMessageBox.Show(2385, "Ngày lọc chứng từ không hợp lệ!");
                        txtNgay_ct4.Focus();
                        return;
                    }
                }
                // The selected template row supplies the file name stored in the bound table and
                // the tt_qd and nh_bc values copied to StartUp.
                DataRowView t = cboChon_mau.SelectedItem as DataRowView;
                string mau = t.Row["file_maubc"].ToString();
                (this.DataContext as DataTable).Rows[0]["chon_mau"] = mau;

                #region 2014.03.13 Query lay dorsarel thuc de validate
                // Loads each distinct code and formula pair of the chosen template so
                // CheckTemplate can validate it.
                string sql = @"select DISTINCT ma_so, cach_tinh from dmmaubcct where ma_so IS NOT NULL and mau_bc = @mau_bc";
                SqlCommand cmdMau = new SqlCommand(sql);
                cmdMau.Parameters.AddWithValue("@mau_bc", mau);
                DataTable mautinhtoan = Sql.ExcuteReader(cmdMau).Tables[0];
                #endregion

                StartUp.M_TT_QD = t.Row["tt_qd"].ToString();
                StartUp.NH_BC = t.Row["nh_bc"].ToString();
                // Shows a message for the first row whose formula is missing or names an unknown
                // code.
                CheckTemplate(mautinhtoan);

                bResult = true;
                #region Luu user yeu cau mau nao khi vao form la mac dinh
                var row = cboChon_mau.SelectedItem as DataRowView;
                // Marks the chosen file as default (1) and every other file with the same ma_maubc
                // as 0, so LoadReportTemplate preselects it next time.
                SqlCommand cmdDefault = new SqlCommand(@"UPDATE Dmmaubc SET [default] = CASE WHEN file_maubc = @file_maubc THEN 1 ELSE 0 END WHERE ma_maubc = @ma_maubc");
                cmdDefault.Parameters.AddWithValue("@file_maubc", row["file_maubc"]);
                cmdDefault.Parameters.AddWithValue("@ma_maubc", row["ma_maubc"]);
                Sql.ExcuteNonQuery(cmdDefault);
                #endregion

                #region Update Xuly in lai
                // On later openings the dialog drives the refresh itself: it regenerates the
                // query, reloads the browse, then copies the new range into StartUp and its info
                // row.
                if (!isFirstLoad)
                {
                    Xuly.GenSql();
                    Xuly.oBrowse_CTRL_R(null, null);
                    StartUp._ngay_ct1 = DateTime.Parse(M_NGAY_CT1.ToString());
                    StartUp._ngay_ct2 = DateTime.Parse(M_NGAY_CT2.ToString());
                    StartUp.dtInfo.Rows[0]["ngay_ct1"] = StartUp._ngay_ct1;
                    StartUp.dtInfo.Rows[0]["ngay_ct2"] = StartUp._ngay_ct2;



                }
                #endregion
                // Hides instead of closing so the instance and its values survive for the next
                // ShowDialog.
                this.Hide();
            }
        }

        /// <summary>
        /// Hides the base ShowDialog to return the OK flag instead of the base result.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        /// <summary>
        /// Enter on a check editor moves focus to the next control and is reported as handled,
        /// instead of going through the base handling.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is Infragistics.Windows.Editors.XamCheckEditor)
            {
                (sender as Infragistics.Windows.Editors.XamCheckEditor).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                return true;
            }
            return base.IsEnterToPassObject(sender);
        }
        /// <summary>
        /// Fixes the grid search's filter id and table, then derives the comparison dates from the
        /// main ones before focusing the first date.
        /// </summary>
        private void FrmGltcdLoc_Loaded(object sender, RoutedEventArgs e)
        {
            // Khoi tao table name va filterid
            this.GridSearch.filterID = "Gltcd200";
            this.GridSearch.tableList = "ct00";
            this.txtNgay_ct1_LostFocus(null, null);
            this.txtNgay_ct2_LostFocus(null, null);
            this.txtNgay_ct1.Focus();
        }

        /// <summary>
        /// Fills the template combo from the report's template table. Clearing the selection before
        /// swapping the source avoids keeping a stale index. Index 0 is chosen first, then the last
        /// row whose default column is "1" overrides it.
        /// </summary>
        private void LoadReportTemplate()
        {
            var template = SysFunc.GetMauBC("Gltcd200");
            if (template.Tables.Count == 0) return;
            cboChon_mau.SelectedIndex = -1;
            cboChon_mau.ItemsSource = template.Tables[0].DefaultView;
            cboChon_mau.DisplayMemberPath = IsVie ? "ten_maubc" : "ten_maubc2";
            cboChon_mau.SelectedIndex = 0;
            for (int i = 0; i < template.Tables[0].DefaultView.Count; i++)
                if (template.Tables[0].Rows[i]["default"].ToString().Trim() == "1")
                    cboChon_mau.SelectedIndex = i;
        }
        public string Mau_bc { get; set; }
        // 2014.03.13 Sua tao mau
        private void btnTaoMau_Click(object sender, RoutedEventArgs e)
        {
            // Handlers are attached just around Show and removed afterwards so repeated clicks
            // don't stack duplicate subscriptions. Removing with a new delegate works because
            // delegates compare equal by target and method. The combo is reloaded afterwards to
            // pick up template changes.
            manager.CommandView += new Manager.Command(manager_CommandView);
            manager.CommandInsert += new Manager.Command(manager_CommandInsert);
            manager.CommandCopy += new Manager.Command(manager_CommandCopy);
            manager.CommandModify += new Manager.Command(manager_CommandModify);
            manager.CommandExit += new Manager.Command2(manager_CommandExit);
            manager.CommandImport += new Manager.Command(manager_CommandImport);
            manager.Show();
            manager.CommandView -= new Manager.Command(manager_CommandView);
            manager.CommandInsert -= new Manager.Command(manager_CommandInsert);
            manager.CommandCopy -= new Manager.Command(manager_CommandCopy);
            manager.CommandModify -= new Manager.Command(manager_CommandModify);
            manager.CommandExit -= new Manager.Command2(manager_CommandExit);
            manager.CommandImport -= new Manager.Command(manager_CommandImport);
            LoadReportTemplate();
        }


        void manager_CommandImport(DataRowView drv)
        {
            NorsaNoF4 frm = new NorsaNoF4(drv);
            frm.ShowDialog();
        }
        /// <summary>
        /// On leaving the manager, validates the formula rows currently shown in its detail grid.
        /// </summary>
        void manager_CommandExit(object sender, EventArgs e)
        {
            CheckTemplate(ReportDataTemplate);
        }

        /// <summary>
        /// Returns false at the first bad row after showing a message. A row with no formula must
        /// appear in some other row's formula. A row with a formula must have every term found
        /// among the codes.
        /// </summary>
        private bool CheckTemplate(DataTable data)
        {
            // Lookups run against a copy because CheckNorm sets a primary key on the table it is
            // given, leaving the iterated table unchanged.
            DataTable tbl = data;
            // Lay tham chieu de tim kiem
            DataTable temp = tbl.Copy();
            object formula, ma_so;
            foreach (DataRow dr in tbl.Rows)
            {
                formula = dr["cach_tinh"];
                ma_so = dr["ma_so"];
                if (formula is DBNull || formula.ToString().Trim().Length == 0)
                {
                    if (!IsInFomula(temp, ma_so.ToString()))
                    {
                        ExMessageBox.Show(2400, string.Format("Chỉ tiêu [{0}] chưa khai báo công thức tính!", ma_so.ToString().Trim()));
                        return false;
                    }

                }
                else if (!CheckNorm(temp, formula.ToString(), false))
                {
                    ExMessageBox.Show(2405, string.Format("Khai báo sai chỉ tiêu: [{0}]!", ma_so.ToString().Trim()));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets a row filter on the grid's own view, which stays in effect afterwards. It returns a
        /// detached table of distinct code and formula pairs.
        /// </summary>
        public DataTable ReportDataTemplate
        {
            get
            {
                var t = (manager.FormDetail.DataGrid as Infragistics.Windows.DataPresenter.XamDataGrid).DataSource as DataView;
                t.RowFilter = "ma_so NOT IS NULL";
                return t.ToTable(true, new string[] { "ma_so", "cach_tinh" }).Copy();
            }
        }

        /// <summary>
        /// A plain substring test: code "05" counts as used by a formula "105+20" as well as by
        /// "05+20". Rows with empty formulas are skipped.
        /// </summary>
        private bool IsInFomula(DataTable data, string code)
        {
            object formula;
            foreach (DataRow dr in data.Rows)
            {
                formula = dr["cach_tinh"];

                if (formula is DBNull || formula.ToString().Trim().Length == 0)
                {
                }
                else
                    if (formula.ToString().Contains(code.Trim())) return true;
            }
            return false;
        }


        /// <summary>
        /// Splits the formula on '+' and '-' and requires each piece to be a ma_so key: "01+02-03"
        /// needs rows 01, 02 and 03. A leading sign yields an empty first piece, which must also
        /// match. An empty formula passes.
        /// </summary>
        public static bool CheckNorm(DataTable data, string norm, bool notify)
        {
            #region Check
            norm = norm.Trim();
            if (norm.Length == 0) return true;
            try
            {
                // If ma_so cannot be made a key, for example because codes repeat, the check is
                // skipped and passes.
                data.PrimaryKey = new DataColumn[] { data.Columns["ma_so"] };
            }
            catch (Exception e)
            {
                Debug.Write(e.Message);
                return true;
            }
            string[] arg = norm.Split("+-".ToCharArray());
            for (int i = 0; i < arg.Length; i++)
            {
                if (!data.Rows.Contains(arg[i]))
                {
                    if (notify) ExMessageBox.Show(2410, "Khai báo công thức sai!");
                    return false;
                }
            }
            #endregion
            return true;
        }


        private void manager_CommandCopy(DataRowView drv)
        {
            EditMau(drv, ActionTask.Copy);
        }

        private void manager_CommandView(DataRowView drv)
        {
            EditMau(drv, ActionTask.View);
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
        /// Builds a window title from the list's name column (column 0 in Vietnamese, else 1), the
        /// file name and a mode word; Copy shares the Add wording. It edits a one-row copy in
        /// GltcdF, then commits it or rolls back.
        /// </summary>
        private void EditMau(DataRowView drv, SmDefine.ActionTask mode)
        {
            // Snapshot used to restore the row if an edit or view is cancelled.
            object[] objs = drv.Row.ItemArray;
            string title = ((manager.ActiveRecordFrmListTemplate as Infragistics.Windows.DataPresenter.DataRecord).Cells[0].Value).ToString().Trim();
            if (StartupBase.M_LAN != "V")
                title = ((manager.ActiveRecordFrmListTemplate as Infragistics.Windows.DataPresenter.DataRecord).Cells[1].Value).ToString().Trim();
            title += " - " + ((manager.ActiveRecordFrmListTemplate as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView)["file_maubc"].ToString();

            if (mode == ActionTask.Edit)
            {
                if (StartupBase.M_LAN == "V") title += " - Sửa"; else title += " - Edit";
            }

            else if (mode == ActionTask.View)
            {
                if (StartupBase.M_LAN == "V") title += " - Xem"; else title += " - View";
            }
            else
            {
                if (StartupBase.M_LAN == "V") title += " - Thêm"; else title += " - Add";
                // A new or copied row takes the values of the detail grid's active record but
                // keeps its own id. Without an active record it is only tied to the current
                // template file.
                if (manager.FormDetail.ActiveRecord != null && manager.FormDetail.ActiveRecord.DataItem != null)
                {
                    object id = drv.Row["id"];
                    // copy them du lieu bang
                    drv.Row.ItemArray = (manager.FormDetail.ActiveRecord.DataItem as DataRowView).Row.ItemArray;
                    drv.Row["id"] = id;
                }
                else drv.Row["mau_bc"] = (manager.ActiveRecordFrmListTemplate as Infragistics.Windows.DataPresenter.DataRecord).Cells["file_maubc"].Value;


            }

            // The form edits this one-row clone, so cancelling never touches the live row
            // directly.
            DataTable dtemp = drv.Row.Table.Clone();
            dtemp.Rows.Add(drv.Row.ItemArray);

            GltcdF frm = new GltcdF(mode);
            frm.DataContext = dtemp;
            frm.Title = LorlaNor.SysFunc.Cat_Dau(title);
            frm.Mode = mode;
            frm.ReportDataTemplate = ReportDataTemplate;
            frm.CodeIsExisted = new GltcdF.ValidateCode(this.CheckCode);
            if (!frm.ShowDialog())
            {
                // Cancel deletes a row created by Add or Copy. Edit and View restore the snapshot.
                if (mode == ActionTask.Add || mode == ActionTask.Copy)
                {
                    drv.Delete();
                    drv.EndEdit();
                }
                else drv.Row.ItemArray = objs;
            }
            else
            {
                drv.Row.ItemArray = dtemp.Rows[0].ItemArray;
                // Queued at Background so the grid has settled. Each cell leaves edit mode before
                // being assigned, so the active record shows the committed values.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (manager.FormDetail.ActiveRecord != null)
                    {
                        var tmp = manager.FormDetail.ActiveRecord;
                        object id = drv.Row["id"];
                        foreach (var field in (tmp.DataPresenter as Infragistics.Windows.DataPresenter.XamDataGrid).DefaultFieldLayout.Fields)
                        {
                            tmp.Cells[field.Name].EndEditMode();
                            tmp.Cells[field.Name].Value = drv[field.Name];
                        }

                    }
                }),
                DispatcherPriority.Background);
            }
        }
        private bool CheckCode(string ma_so)
        {
            // A blank code is reported as not existing.
            if (ma_so.Trim() == "") return false;
            var t = (manager.FormDetail.DataGrid as Infragistics.Windows.DataPresenter.XamDataGrid).DataSource as DataView;
            DataRow[] drs = t.Table.Select(string.Format("ma_so = '{0}'", ma_so));
            return false;
        }
        private void txtNgay_ct3_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void txtNgay_ct4_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Only when focus has really left the editor and free editing is off does the comparison
        /// start follow the main start, twelve months earlier. AddMonths clamps a missing day to
        /// the month's last day.
        /// </summary>
        private void txtNgay_ct1_LostFocus(object sender, RoutedEventArgs e)
        {

            if (!txtNgay_ct1.IsFocusWithin && chk_AllowEdit_date.IsChecked == false && this.txtNgay_ct1.Value is DateTime)
            {
                txtNgay_ct3.Value = ((DateTime)this.txtNgay_ct1.Value).AddMonths(-12);
            }
        }

        /// <summary>
        /// Same rule for the comparison end, derived from the main end.
        /// </summary>
        private void txtNgay_ct2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtNgay_ct2.IsFocusWithin && chk_AllowEdit_date.IsChecked == false && this.txtNgay_ct2.Value is DateTime)
            {
                txtNgay_ct4.Value = ((DateTime)this.txtNgay_ct2.Value).AddMonths(-12);
            }
        }



        private void txtMaDVCS_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Cancels the close and hides the window, so the instance can be shown again.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            base.OnClosing(e);
            this.Hide();
        }

        /// <summary>
        /// Unchecking free editing recomputes both comparison dates from the valid main dates.
        /// While checked, the user sets them by hand.
        /// </summary>
        private void chk_AllowEdit_date_Click(object sender, RoutedEventArgs e)
        {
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
