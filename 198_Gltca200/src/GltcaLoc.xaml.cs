/*
 * Runs the filter dialog for the Gltca200 report: the user picks a date range and a report
 * template, and the chosen template is checked and remembered. The template list comes from
 * dmmaubc, with the row flagged default preselected. On OK the dates are validated in order and
 * the template's formulas are checked against its own codes. The template is then stored in the
 * DataContext row and made the new default. After the first load it also triggers a re-query. The
 * Manager window edits templates through the EditMau handlers, and the same
 * CheckTemplate/CheckNorm rules validate the result.
 */
#define DEBUG
using System;
using System.Diagnostics;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;

using Infragistics.Windows;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;

using SmDefine;
using DalnoLio;
using LorlaNor;
using SmReport4;


using NorvaVia4;
using NorsaNoF4 = Gltcd200.NorsaNoF4;

namespace Gltca200
{
    /// <summary>
    /// Interaction logic for GltcaLoc.xaml
    /// </summary>
    public partial class GltcaLoc : FormFilter
    {
        /// <summary>
        /// Becomes true only when OK passes all validation; ShowDialog resets it before each
        /// showing and returns it.
        /// </summary>
        private bool bResult = false;
        private Manager manager;
        public bool isFirstLoad = true;

        public GltcaLoc()
        {
            InitializeComponent();
            LoadReportTemplate();
            // The third argument names the key fields stt and ma_so for the template detail grid.
            manager = new Manager("Gltca200", StartUp.TemplateFields, "stt;ma_so");
            // SearchInit is queued at Background priority, so it runs after construction and
            // pending layout instead of inside the constructor.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate()
            {
                txtMaDVCS.SearchInit();
            });
        }

        #region [-- Public Properties --]

        public StartUp Xuly { get; set; }

        public string AdvanceFilter
        {
            get
            {
                // The SQL text must be regenerated first, so the value reflects the grid's current
                // conditions rather than a stale string.
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        #endregion

        #region [-- Form Events --]
        
        /// <summary>
        /// The checks run in order: start date, end date, then start not after end. The first
        /// failure shows its message, moves focus to the field at fault and leaves the dialog open
        /// with bResult false.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Bắt buộc phải kiểm tra các giá trị Required trước!!!!!!!!!!!!
            // Form Loc CTtu            
            if (txtNgay_ct1.Value == null || txtNgay_ct1.Value is DBNull || !txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(2355,"Ngày lọc chứng từ không hợp lệ!",MessageBoxButton.OK,MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
            }
            else if (txtNgay_ct2.Value == null || txtNgay_ct2.Value is DBNull || !txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(2360,"Ngày lọc chứng từ không hợp lệ!",MessageBoxButton.OK,MessageBoxImage.Asterisk);

                txtNgay_ct2.Focus();
            }
            else if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(2370,"Ngày lọc chứng từ không hợp lệ!",MessageBoxButton.OK,MessageBoxImage.Asterisk);

                txtNgay_ct2.Focus();
            }
            else
            {
                //Luu ten mau
                string strMau = ((DataRowView)cboChon_mau.SelectedItem).Row["file_maubc"].ToString();
                (DataContext as DataTable).Rows[0]["chon_mau"] = strMau;

                //tt_qd,nh_bc
                StartUp.M_TT_QD = ((DataRowView)cboChon_mau.SelectedItem).Row["tt_qd"].ToString();
                StartUp.NH_BC = ((DataRowView)cboChon_mau.SelectedItem).Row["nh_bc"].ToString();
                // Loads the distinct formula rows of the chosen template so CheckTemplate can test
                // them without the Manager grid being open.
                string sqlCheck = @"select DISTINCT kind, ma_so, cach_tinh from dmmaubcct where ma_so IS NOT NULL and mau_bc = @mau_bc";

                SqlCommand cmdCheck = new SqlCommand(sqlCheck);
                cmdCheck.Parameters.AddWithValue("@mau_bc", strMau);
                DataTable dtCheckTemplate = Sql.ExcuteReader(cmdCheck).Tables[0];
                CheckTemplate(dtCheckTemplate);
                bResult = true;
                //Cap nhat mau mac dinh moi
                DataRowView drv = cboChon_mau.SelectedItem as DataRowView;
                // One statement sets [default] to 1 for the chosen file and 0 for every other
                // template with the same ma_maubc, so at most one file per report stays flagged.
                SqlCommand cmdDefault = new SqlCommand(
                    "UPDATE Dmmaubc SET [default] = CASE WHEN file_maubc = @file_maubc THEN 1 ELSE 0 END WHERE ma_maubc = @ma_maubc");
                cmdDefault.Parameters.AddWithValue("@file_maubc", drv["file_maubc"]);
                cmdDefault.Parameters.AddWithValue("@ma_maubc", drv["ma_maubc"]);
                Sql.ExcuteNonQuery(cmdDefault);

                // On the first showing there is no browse yet, so the query rebuild and refresh
                // run only on later openings, together with copying the dates into StartUp and its
                // dtInfo row.
                if (!isFirstLoad)
                {
                    Xuly.GenSql();
                    Xuly.oBrowse_CTRL_R(null, null);

                    StartUp._ngay_ct1 = DateTime.Parse(M_NGAY_CT1.ToString());
                    StartUp._ngay_ct2 = DateTime.Parse(M_NGAY_CT2.ToString());

                    StartUp.dtInfo.Rows[0]["ngay_ct1"] = StartUp._ngay_ct1;
                    StartUp.dtInfo.Rows[0]["ngay_ct2"] = StartUp._ngay_ct2;
                }

                // The window is hidden, not closed, so the same instance and its field values are
                // reused the next time ShowDialog is called.
                this.Hide();
            }
        }

        /// <summary>
        /// Hides the base ShowDialog so callers get the OK result as a plain bool instead of the
        /// window's nullable result.
        /// </summary>
        public bool ShowDialog()
        {
            this.bResult = false;
            base.ShowDialog();
            return this.bResult;
        }
        
        /// <summary>
        /// Enter on a check editor moves focus to the next control and reports the key as handled;
        /// other senders fall back to the base rule.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamCheckEditor)
            {
                (sender as XamCheckEditor).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                return true;
            }
            return base.IsEnterToPassObject(sender);
        }

        private void FrmGltcaLoc_Loaded(object sender, RoutedEventArgs e)
        {
            // The filter id and table must be set before the user edits the search grid, because
            // AdvanceFilter builds its SQL from them.
            GridSearch.filterID = "Gltca200";
            GridSearch.tableList = "ct00";
            txtNgay_ct1.Focus();
        }
        #endregion
 
        /// <summary>
        /// Fills the template combo and preselects a row; it is called again after the Manager
        /// closes, so edits there show up.
        /// </summary>
        private void LoadReportTemplate()
        {
            string temp = "1=1";
            SqlCommand cmd = new SqlCommand();

            // M_MAU_TT_QD is read as "part0;part1"; with fewer than two parts the filter stays
            // "1=1" and every template for Gltca200 is listed.
            string[] tt_qd = StartUp.M_MAU_TT_QD.Split(';');
            if (tt_qd.Length > 1)
            {
                // When part1 is "2", nh_dh must match exactly; otherwise rows with an empty nh_dh
                // also qualify. In both cases mau_ttqd is matched with LIKE against part0, or may
                // be empty.
                if (tt_qd[1].Trim() == "2")
                    temp = "nh_dh=@nh_dh AND (mau_ttqd like @mau_ttqd OR isnull(mau_ttqd,'')='')";
                else
                    temp = "(nh_dh=@nh_dh OR isnull(nh_dh,'')='') AND (mau_ttqd like @mau_ttqd OR isnull(mau_ttqd,'')='')"; 
                cmd.Parameters.AddWithValue("@nh_dh", tt_qd[1].Trim());
                cmd.Parameters.AddWithValue("@mau_ttqd", tt_qd[0].Trim());
            }

            string sqlPT = string.Format("SELECT file_maubc, ten_maubc, ten_maubc2, tt_qd, nh_bc, ma_maubc, [default] FROM {0} WHERE ma_maubc = '{1}' AND  {2} ORDER BY [order]","dmmaubc", "Gltca200", temp);
            cmd.CommandText = sqlPT;

            DataSet ds = Sql.ExcuteReader(cmd);
            if (ds.Tables.Count == 0) return;

            // Clearing the index before swapping ItemsSource avoids keeping a selection that
            // points into the old view.
            cboChon_mau.SelectedIndex = -1;
            cboChon_mau.ItemsSource = ds.Tables[0].DefaultView;
            cboChon_mau.DisplayMemberPath = DalnoLio.StartupBase.IsVie ? "ten_maubc" : "ten_maubc2";
            cboChon_mau.SelectedIndex = 0;

            // Index 0 is the fallback; each row whose default is "1" overrides it, so with several
            // flagged rows the last one in [order] wins.
            for (int i = 0; i < ds.Tables[0].DefaultView.Count; i++)
                if (ds.Tables[0].Rows[i]["default"].ToString().Trim() == "1")
                    cboChon_mau.SelectedIndex = i;
        }

        public string Mau_bc { get; set; }
        
        private void btnTaoMau_Click(object sender, RoutedEventArgs e)
        {
            // The handlers are attached only for the duration of Show and removed after it, so
            // repeated clicks never stack duplicate subscriptions on the shared manager.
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

        private void manager_CommandImport(DataRowView drv)
        {
            NorsaNoF4 frm = new NorsaNoF4(drv);
            frm.ShowDialog();
        }

        /// <summary>
        /// When the Manager exits, the template now shown in its detail grid is run through
        /// CheckTemplate.
        /// </summary>
        void manager_CommandExit(object sender, EventArgs e)
        {
            DataView dv = manager.FormDetail.DataGrid.DataSource as DataView;
            System.Data.DataTable dt = dv.ToTable(false, "ma_so").Copy();

            var expr = from d in dt.AsEnumerable()
                       where d.Field<string>("ma_so") != null && d.Field<string>("ma_so").Trim().Length > 0
                       group d by d.Field<string>("ma_so") into g
                       select new {ma_so = g.Key, count = g.Sum(x =>1)};

            var duplicates = from a in expr
                             where a.count > 1
                             select a.ma_so;

            string duplicate = "";
            foreach (string ma_so in duplicates)
                duplicate = duplicate + "," + ma_so.Trim();

            CheckTemplate(this.ReportDataTemplate);
        }

        /// <summary>
        /// Works on a copy because CheckNorm sets a primary key on the table it receives. A row
        /// with no formula passes only if its kind is "4" or its code appears in another formula. A
        /// row with a formula must reference only known codes. The first failing row shows a
        /// message and ends the check with false.
        /// </summary>
        private bool CheckTemplate(DataTable data)
        {
            DataTable dt = data;
            dt = dt.Copy();
            foreach (DataRow row in data.Rows)
            {
                object cach_tinh = row["cach_tinh"];
                object ma_so     = row["ma_so"];
                object kind      = row["kind"];
                if (cach_tinh == DBNull.Value || cach_tinh.ToString().Trim().Length == 0)
                {
                    if (kind.ToString().Trim() != "4") // Chi tieu tinh bien
                    {
                        if (!IsInFomula(dt, ma_so.ToString().Trim())) // Khong tham gia vao phep tinh
                        {
                            ExMessageBox.Show(2400, string.Format("Chỉ tiêu [{0}] chưa khai báo công thức tính!", ma_so.ToString().Trim()), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return false;
                        }
                    }
                }
                else if (!CheckNorm(dt, cach_tinh.ToString().Trim(), false))
                {
                    ExMessageBox.Show(2405, "Khai báo sai chỉ tiêu: [" + ma_so.ToString().Trim() + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets RowFilter on the grid's own view, so the filter stays applied there after the read.
        /// ToTable(true, ...) then returns distinct kind/ma_so/cach_tinh rows.
        /// </summary>
        public DataTable ReportDataTemplate
        {
            get
            {
                DataView dv = manager.FormDetail.DataGrid.DataSource as DataView;
                dv.RowFilter = "ma_so NOT IS NULL";
                return dv.ToTable(true, "kind", "ma_so", "cach_tinh").Copy();
            }
        }

        /// <summary>
        /// Matching is by substring on the raw formula text, so code 1 counts as used when a
        /// formula reads 10+2.
        /// </summary>
        private bool IsInFomula(DataTable data, string code)
        {
            foreach (DataRow row in data.Rows)
            {
                object cach_tinh = row["cach_tinh"];
                if (cach_tinh is DBNull || cach_tinh.ToString().Trim().Length == 0) continue;
                if (cach_tinh.ToString().Contains(code.Trim())) return true;
            }
            return false;
        }

        /// <summary>
        /// An empty formula is accepted. If ma_so cannot become a primary key, for example because
        /// of duplicate or null codes, the exception is logged and the formula is accepted
        /// unchecked.
        /// </summary>
        public static bool CheckNorm(DataTable data, string norm, bool notify)
        {
            norm = norm.Trim();
            if (norm.Length == 0)
                return true;
            try
            {
                data.PrimaryKey = new DataColumn[] { data.Columns["ma_so"] };
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Write(ex.Message);
                return true;
            }
            // Splits on the four operators only, so each operand must itself be a code. For
            // "A+B*C", each of A, B and C must exist. A trailing operator, as in "A+", leaves an
            // empty piece that is not a key, and the check fails.
            string[] split = norm.Split("+-*/".ToCharArray());
            for (int i = 0; i < split.Length; i++)
            {
                if (!data.Rows.Contains(split[i]))
                {
                    if (notify) ExMessageBox.Show(2410, "Khai báo công thức sai!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }        
        
        void manager_CommandView(DataRowView drv)
        {
            EditMau(drv, ActionTask.View);
        }

        void manager_CommandInsert(DataRowView drv)
        {
            EditMau(drv, ActionTask.Add);
        }

        void manager_CommandCopy(DataRowView drv)
        {
            EditMau(drv, ActionTask.Copy);
        }

        void manager_CommandModify(DataRowView drv)
        {
            EditMau(drv, ActionTask.Edit);
        }      
        
        /// <summary>
        /// The row's original values are saved up front so an Edit or View cancel can restore them.
        /// The dialog works on a one-row clone, so the grid changes only on OK.
        /// </summary>
        private void EditMau(DataRowView drv, ActionTask mode)
        {
            object[] values = drv.Row.ItemArray;

            // The caption takes the first cell of the active template record, or the second when
            // the language is not "V", then appends the file name and the mode word.
            string caption = (manager.ActiveRecordFrmListTemplate as DataRecord).Cells[0].Value.ToString().Trim();

            if (StartupBase.M_LAN != "V")
                caption = (manager.ActiveRecordFrmListTemplate as DataRecord).Cells[1].Value.ToString().Trim();

            caption = caption + " - "+ ((manager.ActiveRecordFrmListTemplate as DataRecord).DataItem as DataRowView)["file_maubc"].ToString().Trim();

            if (mode == ActionTask.Edit)
            {
                if (StartupBase.M_LAN == "V") caption += " - Sửa";
                else caption += " - Edit";
            }

            else if (mode == ActionTask.View)
            {
                if (StartupBase.M_LAN == "V") caption += " - Xem";
                else caption += " - View";
            }

            else
            {
                if (StartupBase.M_LAN == "V") caption += " - Thêm";
                else caption += " - New";

                // For Add and Copy, the new row takes every value of the detail grid's active
                // record except its own id, which is kept. With no active record, only mau_bc is
                // set to the template's file.
                if (manager.FormDetail.ActiveRecord != null && manager.FormDetail.ActiveRecord.DataItem != null)
                {
                    object lastID = drv.Row["id"];
                    drv.Row.ItemArray = (manager.FormDetail.ActiveRecord.DataItem as DataRowView).Row.ItemArray;
                    drv.Row["id"] = lastID;
                }
                else
                    drv.Row["mau_bc"] = (manager.ActiveRecordFrmListTemplate as DataRecord).Cells["file_maubc"].Value;
            }

            DataTable data = drv.Row.Table.Clone();
            data.Rows.Add(drv.Row.ItemArray);
            GltcaF frm = new GltcaF(mode);
            frm.DataContext = data;
            frm.Title = SysFunc.Cat_Dau(caption);
            frm.Mode = mode;
            frm.ReportDataTemplate = this.ReportDataTemplate;
            frm.CodeIsExisted = new GltcaF.ValidateCode(CheckCode);
            // A null dialog result is treated as cancel: new rows are deleted, existing rows get
            // their saved values back.
            if (!(frm.ShowDialog() ?? false))
            {
                if (mode == ActionTask.Add || mode == ActionTask.Copy)
                {
                    drv.Delete();
                    drv.EndEdit();
                }
                else
                    drv.Row.ItemArray = values;
            }
            else
            {
                drv.Row.ItemArray = data.Rows[0].ItemArray;
                // The grid cells are updated at Background priority, after the dialog has closed,
                // copying each field from the edited row. khong_am and loai_cn are not copied:
                // they are cleared only when kind is "3" or "4".
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate()
                {
                    if (manager.FormDetail.ActiveRecord != null)
                    {
                        DataRecord rcd = manager.FormDetail.ActiveRecord;
                        object lastID = drv.Row["id"];
                        foreach (Field field in (rcd.DataPresenter as XamDataGrid).DefaultFieldLayout.Fields)
                        {
                            rcd.Cells[field.Name].EndEditMode();
                            if (field.Name.Equals("khong_am") || field.Name.Equals("loai_cn"))
                            {
                                if (drv["kind"].ToString().Equals("3") || drv["kind"].ToString().Equals("4"))
                                {
                                    rcd.Cells[field.Name].Value = DBNull.Value;
                                }
                            }
                            else
                                rcd.Cells[field.Name].Value = drv[field.Name];
                        }
                    }
                });
            }
        }

        private bool CheckCode(string ma_so)
        {
            if (ma_so.Trim() == "")
                return false;

            DataView dv = manager.FormDetail.DataGrid.DataSource as DataView;
            DataRow[] drows = dv.Table.Select(string.Format("ma_so = '{0}'", ma_so.Replace("'", "''")));

            return false; 
        }

        /// <summary>
        /// While chk_AllowEdit_date is unchecked, the comparison start date follows the start date
        /// at exactly twelve months earlier; AddMonths moves a day that doesn't exist in the target
        /// month to that month's last day.
        /// </summary>
        private void txtNgay_ct1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct1.Value == null || txtNgay_ct1.Value is DBNull || !txtNgay_ct1.IsValueValid)
                return;

            if (chk_AllowEdit_date.IsChecked == false)
                txtNgay_ct3.Value = ((DateTime)txtNgay_ct1.Value).AddMonths(-12);
        }

        /// <summary>
        /// Same rule for the end date: txtNgay_ct4 is set to twelve months before txtNgay_ct2
        /// unless free editing is on.
        /// </summary>
        private void txtNgay_ct2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtNgay_ct2.Value == null || txtNgay_ct2.Value is DBNull || !txtNgay_ct2.IsValueValid)
                return;

            if (chk_AllowEdit_date.IsChecked == false)
                txtNgay_ct4.Value = ((DateTime)txtNgay_ct2.Value).AddMonths(-12);
        }

        private void grdMain_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Close is cancelled and turned into Hide, so closing with the window's close button keeps
        /// the instance alive for reuse, just like Cancel.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            base.OnClosing(e);
            this.Hide();
        }

        /// <summary>
        /// Unchecking the box brings both comparison dates back in line with the current valid
        /// dates at once; checking it leaves them as they are for manual edits.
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
