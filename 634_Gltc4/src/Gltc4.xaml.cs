/*
 * A WPF filter dialog for the Gltc4 report. It fills a combo of report templates from dmmaubc,
 * validates the date range, and on OK stores the chosen template as the report default. It then
 * hides itself so that ShowDialog can return whether the user confirmed. A second path opens a
 * template manager, where each template line is edited on a one-row copy in a Gltc4F form. Line
 * formulas are checked so that every code they use exists among the lines' ma_so values.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Data.SqlClient;
using System.Windows.Documents;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using JalroTra;
using System.Diagnostics;
using System.Windows.Threading;
using LorlaNor;

namespace Gltc4
{
    public partial class Gltc4Loc : SmReport.FormFilter
    {
        #region private variable
        /// <summary>
        /// Created in the constructor and shared by btnTaoMau_Click, EditMau, CheckCode and
        /// ReportDataTemplate, which all read its detail grid's DataView.
        /// </summary>
        private NorvaVia.Manager manager;
        #endregion

        #region "Constructors"
        public Gltc4Loc()
        {
            InitializeComponent();
            this.LoadReportTemplate();

            // Built after LoadReportTemplate, so the combo is already filled before the manager
            // exists.
            this.manager = new NorvaVia.Manager(StartupBase.SysObj, "Gltc4", Gltc4.StartUp.TemplateFields, "stt;ma_so");
            // Queued at Background priority, so the unit search setup runs after the constructor
            // returns and higher-priority dispatcher work is done.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                txtma_dvcs.SearchInit();
                // Called with null sender and args, so the handler must not depend on either.
                txtMaDVCS_LostFocus(null, null);
            }), DispatcherPriority.Background);
        }

        #endregion

        #region Members

        /// <summary>
        /// Becomes true only when ConfirmGridView_OnOk passes every check; any other way of closing
        /// leaves it false.
        /// </summary>
        bool bResult = false;
        public string AdvanceFilter
        {
            get
            {
                // The SQL is regenerated on every read, so the value always reflects the current
                // grid criteria.
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        /// <summary>
        /// The chosen template file is written into row 0 of the DataContext before validation, so
        /// even a rejected attempt changes that field.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            //Set report template
            ((DataTable)this.DataContext).Rows[0]["chon_mau"] = ((DataRowView)this.cboChon_mau.SelectedItem).Row["file_maubc"];

            // The checks run in order (start date, end date, then range) and stop at the first
            // failure, focusing the offending box.
            if ((txtNgay_ct1.Value == null) || (txtNgay_ct1.Value is DBNull) || !txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(2285, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
            }

            if ((txtNgay_ct2.Value == null) || (txtNgay_ct2.Value is DBNull) || !txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(2290, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }

            // For example, a start date later than the end date shows message 2300 and moves focus
            // to the end date.
            if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(2300, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }

            DataRowView drView = cboChon_mau.SelectedItem as DataRowView;
            // Every dmmaubc row for this report code is rewritten: rows whose file_maubc matches
            // get 1 and all others 0, so LoadReportTemplate preselects this template next time.
            SqlCommand cmd = new SqlCommand("UPDATE Dmmaubc SET [default] = CASE WHEN file_maubc = @file_maubc THEN 1 ELSE 0 END WHERE ma_maubc = @ma_maubc");
            cmd.Parameters.AddWithValue("@file_maubc", drView["file_maubc"]);
            cmd.Parameters.AddWithValue("@ma_maubc", drView["ma_maubc"]);
            StartupBase.SysObj.ExcuteNonQuery(cmd);

            bResult = true;

            // Hide keeps the instance alive so ShowDialog can return bResult after the modal loop
            // ends.
            Hide();

        }

        /// <summary>
        /// Declared with new, so only calls made through the Gltc4Loc type get the bool result; a
        /// call through the base type runs the base method.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Check editors report true here; every other sender falls back to the base rule.
            if (sender is Infragistics.Windows.Editors.XamCheckEditor)
                return true;
            else
                return base.IsEnterToPassObject(sender);
        }

        #endregion

        private void FrmGltc4Loc_Loaded(object sender, RoutedEventArgs e)
        {
            // These three settings must be in place before AdvanceFilter reads GridSearch.
            GridSearch.SysObj = this.BindingSysObj;
            GridSearch.filterID = "Gltc4";
            GridSearch.tableList = "ct00";

            this.txtNgay_ct1.Focus();
        }

        /// <summary>
        /// Loads the templates ordered by stt, shows the name column that matches M_LAN, and
        /// selects the default template.
        /// </summary>
        private void LoadReportTemplate()
        {
            string sql = string.Format("SELECT file_maubc, ten_maubc, ten_maubc2, ma_maubc, [default] FROM {0} WHERE ma_maubc = '{1}' ORDER BY stt", "dmmaubc", "Gltc4");
            DataSet ds = StartupBase.SysObj.ExcuteReader(new SqlCommand(sql));

            // With no result table, the combo keeps its previous source and selection.
            if (ds.Tables.Count == 0) return;
            // The selection is cleared before the source is swapped, so no stale index is applied
            // to the new list.
            this.cboChon_mau.SelectedIndex = -1;
            this.cboChon_mau.ItemsSource = ds.Tables[0].DefaultView;

            // Chọn ngôn ngữ hiển thị
            if (StartupBase.M_LAN == "V")
                this.cboChon_mau.DisplayMemberPath = "ten_maubc";
            else
                this.cboChon_mau.DisplayMemberPath = "ten_maubc2";

            this.cboChon_mau.SelectedIndex = 0;
            // The loop does not break, so the last row marked 1 wins. For defaults 0,1,0 the
            // selection ends at index 1, and with none marked it stays at 0.
            for (int i = 0; i < ds.Tables[0].DefaultView.Count; i++)
                if (ds.Tables[0].Rows[i]["default"].ToString().Trim() == "1")
                    this.cboChon_mau.SelectedIndex = i;
        }

        /// <summary>
        /// Handlers are attached only around Show and removed afterwards, so repeated clicks do not
        /// stack them. Removal works because delegates with the same target and method compare
        /// equal.
        /// </summary>
        private void btnTaoMau_Click(object sender, RoutedEventArgs e)
        {
            this.manager.CommandInsert += new NorvaVia.Manager.Command(manager_CommandInsert);
            this.manager.CommandModify += new NorvaVia.Manager.Command(manager_CommandModify);
            this.manager.CommandExit += new NorvaVia.Manager.Command2(manager_CommandExit);
            this.manager.Show();
            this.manager.CommandInsert -= new NorvaVia.Manager.Command(manager_CommandInsert);
            this.manager.CommandModify -= new NorvaVia.Manager.Command(manager_CommandModify);
            this.manager.CommandExit -= new NorvaVia.Manager.Command2(manager_CommandExit);

            // Reloading picks up any templates added, renamed or re-defaulted in the manager.
            this.LoadReportTemplate();
        }

        void manager_CommandExit(object sender, EventArgs e)
        {
            // Counts the non-blank ma_so codes in the grid. For codes A, A, B the group A has
            // count 2, so it is listed in duplicates and errorR becomes ",A".
            DataView dv = this.manager.FormDetail.DataGrid.DataSource as DataView;
            DataTable tb = dv.ToTable(false, new string[] { "ma_so" }).Copy();
            var q = (from d in tb.AsEnumerable()
                     where d.Field<string>("ma_so") != null && d.Field<string>("ma_so").Trim().Length > 0
                     group d by d.Field<string>("ma_so") into g
                     select new { ma_so = g.Key, count = g.Sum(x => 1) });

            var duplicates = from a in q
                             where a.count > 1
                             select a.ma_so;

            string errorR = "";
            foreach (string e1 in duplicates)
                errorR += "," + e1.Trim();

            this.CheckTemplate(this.ReportDataTemplate);
        }

        /// <summary>
        /// Checks every line's cach_tinh formula against all codes and stops at the first bad line,
        /// naming its ma_so.
        /// </summary>
        private bool CheckTemplate(DataTable data)
        {
            DataTable tb1 = data;
            // A copy is passed to CheckNorm because CheckNorm sets a primary key on the table it
            // receives.
            DataTable tb2 = tb1.Copy();
            object cach_tinh;
            object ma_so;

            foreach (DataRow dr in tb1.Rows)
            {
                cach_tinh = dr["cach_tinh"];
                ma_so = dr["ma_so"];

                if (!Gltc4Loc.CheckNorm(tb2, cach_tinh.ToString(), false))
                {
                    ExMessageBox.Show(2330, StartupBase.SysObj, string.Format("Khai báo sai chỉ tiêu: [{0}]!", ma_so.ToString().Trim()), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }

            return true;
        }

        public System.Data.DataTable ReportDataTemplate
        {
            get
            {
                // The RowFilter is set on the grid's own view, so the filter stays on the grid
                // after this getter returns.
                DataView dv = this.manager.FormDetail.DataGrid.DataSource as DataView;
                dv.RowFilter = "ma_so NOT IS NULL";
                // Passing true keeps only distinct (ma_so, cach_tinh) pairs in the returned table.
                return dv.ToTable(true, new string[] { "ma_so", "cach_tinh" }).Copy();
            }
        }

        /// <summary>
        /// This is a plain substring test, so code "1" also matches the formula "10+2".
        /// </summary>
        private bool IsInFomula(DataTable data, string code)
        {
            object obj;
            foreach (DataRow dr in data.Rows)
            {
                obj = dr["cach_tinh"];
                if ((obj is DBNull) || (obj.ToString().Trim().Length == 0)) continue;

                if (obj.ToString().Contains(code.Trim())) return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when every operand of norm is an existing ma_so. An empty formula passes.
        /// </summary>
        public static bool CheckNorm(System.Data.DataTable data, string norm, bool notify)
        {
            norm = norm.Trim();
            if (norm.Length == 0) return true;

            try
            {
                // If the key cannot be set, for example because ma_so holds repeated or null
                // values, the method returns true and the formula is not checked.
                data.PrimaryKey = new System.Data.DataColumn[] { data.Columns["ma_so"] };
            }
            catch (Exception ex)
            {
                Debug.Write(ex.Message);
                return true;
            }

            // Pieces are split on + and - without trimming. "A+B-C" gives A, B and C, while "-A"
            // gives an empty first piece that must also be found as a key.
            string[] ss = norm.Split("+-".ToCharArray());

            for (int i = 0; i < ss.Length; i++)
            {
                if (!data.Rows.Contains(ss[i]))
                {
                    if (notify)
                        ExMessageBox.Show(2335, StartupBase.SysObj, "Khai báo công thức sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }

            return true;
        }

        void manager_CommandInsert(DataRowView drv)
        {
            this.EditMau(drv, SmDefine.ActionTask.Add);
        }

        void manager_CommandModify(DataRowView drv)
        {
            this.EditMau(drv, SmDefine.ActionTask.Edit);
        }

        /// <summary>
        /// Edits one template line on a one-row clone, so the grid row changes only after the
        /// dialog returns.
        /// </summary>
        private void EditMau(DataRowView drv, SmDefine.ActionTask mode)
        {
            // A snapshot taken before any change, used to restore the row when an edit is
            // cancelled.
            object[] value_ = drv.Row.ItemArray;
            // The title uses cell 0 for Vietnamese and cell 1 otherwise, then appends the template
            // file and the action.
            string title = (this.manager.ActiveRecordFrmListTemplate as DataRecord).Cells[0].Value.ToString().Trim();
            if (StartupBase.M_LAN != "V")
                title = (this.manager.ActiveRecordFrmListTemplate as DataRecord).Cells[1].Value.ToString().Trim();
            title = title + " - " + (((this.manager.ActiveRecordFrmListTemplate as DataRecord).DataItem as DataRowView))["file_maubc"].ToString().Trim();

            if (mode == SmDefine.ActionTask.Edit)
            {
                if (StartupBase.M_LAN == "V")
                    title += " - Sửa";
                else
                    title += " - Edit";
            }
            else
            {
                if (StartupBase.M_LAN == "V")
                    title += " - Thêm";
                else
                    title += " - New";

                // A new line starts as a copy of the active detail record, but keeps its own id.
                if ((this.manager.FormDetail.ActiveRecord != null) && (this.manager.FormDetail.ActiveRecord.DataItem != null))
                {
                    object value = drv.Row["id"];
                    drv.Row.ItemArray = (this.manager.FormDetail.ActiveRecord.DataItem as DataRowView).Row.ItemArray;
                    drv.Row["id"] = value;
                }
            }

            title = SysFunc.Cat_Dau(title);
            DataTable tb = drv.Row.Table.Clone();
            tb.Rows.Add(drv.Row.ItemArray);
            Gltc4F frm = new Gltc4F();
            frm.DisplayLanguage = this.DisplayLanguage;
            frm.DataContext = tb;
            frm.BindingSysObj = this.BindingSysObj;
            frm.Title = title;
            frm.Mode = mode;
            // Reading this property also sets the RowFilter on the manager's grid view.
            frm.ReportDataTemplate = this.ReportDataTemplate;
            frm.CodeIsExisted = new Gltc4F.ValidateCode(this.CheckCode);
            LorlaNor.SysFunc.LoadIcon(frm);

            // On cancel, an added row is deleted and an edited row gets its snapshot back. On OK,
            // the clone's values are copied into the grid row.
            if (!frm.ShowDialog())
            {
                if (mode == SmDefine.ActionTask.Add)
                {
                    drv.Delete();
                    drv.EndEdit();
                }
                else
                    drv.Row.ItemArray = value_;
            }
            else
                drv.Row.ItemArray = tb.Rows[0].ItemArray;
        }

        private bool CheckCode(string ma_so)
        {
            // A blank code is reported as not existing.
            if (ma_so.Trim() == "") return false;
            DataView dv = this.manager.FormDetail.DataGrid.DataSource as DataView;

            return false;

        }

        private void txtNgay_ct3_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtNgay_ct4_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtNgay_ct1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!this.txtNgay_ct1.IsFocusWithin)
            {
                if ((this.txtNgay_ct1.Value == null) || (this.txtNgay_ct1.Value is DBNull) || !this.txtNgay_ct1.IsValueValid)
                    return;
            }
        }

        private void txtNgay_ct2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!this.txtNgay_ct2.IsFocusWithin)
            {
                if ((this.txtNgay_ct2.Value == null) || (this.txtNgay_ct2.Value is DBNull) || !this.txtNgay_ct2.IsValueValid)
                    return;
            }
        }

        private void txtMaDVCS_LostFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}
