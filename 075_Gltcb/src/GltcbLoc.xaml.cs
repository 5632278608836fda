/*
 * Report filter window that lists the GLTCB report templates from dmmaubc and lets the user pick
 * one, edit its lines through Manager and confirm. On OK it validates the date, copies the chosen
 * template's file, tt_qd and nh_bc into StartUp statics and the DataContext row, and reloads that
 * template's lines from dmmaubcct to run CheckTemplate. CheckTemplate combines three checks on
 * those lines: formula presence via IsInFomula, formula codes via CheckNorm and one-sided accounts
 * via Check2SideAcounts. Editing goes through manager: insert and modify open a GltcbF editor on a
 * one-row copy, and exit reruns duplicate and template checks. The shared manager field ties the
 * template grid, ReportDataTemplate and CheckCode together.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Data;
using System.Windows;
using System.Data.SqlClient;
using System.Diagnostics;
using JalroTra;
using SmReport;
using SmDefine;
using LorlaNor;
using System.ComponentModel;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using NorvaVia;

namespace Gltcb
{
    public partial class GltcbLoc : FormFilter
    {
        /// <summary>
        /// Becomes true only after OK passes the date check; ShowDialog hands it back to the
        /// caller.
        /// </summary>
        private bool bResult = false;
        private bool bIsAddedCloseHandler = false;
        /// <summary>
        /// Created once in the constructor for the GLTCB templates; the template button,
        /// ReportDataTemplate, EditMau and CheckCode all read its detail grid.
        /// </summary>
        Manager manager;

        public GltcbLoc()
        {
            InitializeComponent();
            // LoadTemplate queries the database, so it is skipped while the designer renders the
            // form.
            if (!DesignerProperties.GetIsInDesignMode(this))
                LoadTemplate();
            manager = new Manager(StartupBase.SysObj, "GLTCB", StartUp.TemplateFields, "stt;ma_so");
            // Queued at Background priority so the search box is initialised after the window has
            // finished its higher-priority layout work.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.txtMaDVCS.SearchInit();
                this.txtMaDVCS_LostFocus(null, null);
            }), DispatcherPriority.Background);
        }
        public string AdvanceFilter
        {
            // Each read regenerates the SQL from the grid filter and returns only the first
            // generated string.
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // An invalid entry, DBNull or null date stops here and returns focus to the date box
            // without closing.
            if (!txtNgay_ct.IsValueValid || txtNgay_ct.Value is DBNull || txtNgay_ct.Value == null)
            {
                ExMessageBox.Show(2225, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct.Focus();
            }
            else
            {
                // Assumes a template row is selected in cboChon_mau; the casts to DataRowView rely
                // on LoadTemplate having filled it.
                string file_maubc = (cboChon_mau.SelectedItem as DataRowView).Row["file_maubc"].ToString();
                StartUp.M_TT_QD = (cboChon_mau.SelectedItem as DataRowView).Row["tt_qd"].ToString();
                StartUp.NH_BC = (cboChon_mau.SelectedItem as DataRowView).Row["nh_bc"].ToString();
                (this.DataContext as DataTable).Rows[0]["chon_mau"] = file_maubc;

                //Kiem tra het ma so va cac ma tham chieu
                
                string sql = "select DISTINCT ma_so, cach_tinh, dorsarel_no, tk from dmmaubcct where ma_so IS NOT NULL and mau_bc = @mau_bc AND ngoai_bang = 0";
                // Loads the same four distinct columns that ReportDataTemplate returns, skipping
                // rows with no ma_so and rows with ngoai_bang set, so CheckTemplate sees one shape
                // from both paths.
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.AddWithValue("@mau_bc", file_maubc);
                DataTable template = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                // The result is not used: problems are only shown as messages and the dialog still
                // closes as confirmed.
                CheckTemplate(template);
                this.bResult = true;
                var drv = (cboChon_mau.SelectedItem as DataRowView);

                // Marks the chosen file as default (1) and every other template of the same
                // ma_maubc as 0, so LoadTemplate preselects it next time.
                SqlCommand cmdDefault = new SqlCommand("UPDATE Dmmaubc SET [default] = CASE WHEN file_maubc = @file_maubc THEN 1 ELSE 0 END WHERE ma_maubc = @ma_maubc");
                cmdDefault.Parameters.AddWithValue("@file_maubc", drv["file_maubc"]);
                cmdDefault.Parameters.AddWithValue("@ma_maubc", drv["ma_maubc"]);
                StartupBase.SysObj.ExcuteNonQuery(cmdDefault);
                // Stored trimmed here, unlike NH_BC above, which keeps the raw value.
                StartUp.nh_bc = drv["nh_bc"].ToString().Trim();
                // Hiding ends the modal ShowDialog but keeps the instance, so the caller can still
                // read AdvanceFilter and the DataContext afterwards.
                this.Hide();
            }
        }

        public bool ShowDialog()
        {
            base.ShowDialog();
            return this.bResult;
        }

        private void FrmGltcbLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = this.BindingSysObj;
            GridSearch.filterID = "Gltcb";
            GridSearch.tableList = "ct00";
            txtNgay_ct.Focus();
            // PrepairTemplateFields is static on Manager, so this handler runs whenever a Manager
            // raises it; SetTemplateFields guards on manager being set.
            Manager.PrepairTemplateFields += SetTemplateFields;
        }

        /// <summary>
        /// Picks the browse layout from the '|'-separated Vbrowse1 or Ebrowse1 by language: with
        /// "a|b|c|d", an nh_bc containing TT200 or TT133 gets "d" (last), any other gets "c" (index
        /// 2), so at least three parts are needed.
        /// </summary>
        void SetTemplateFields(RowEventArgs e)
        {
            if (manager != null)
            {
                string[] ssArr1 = null;
                if (StartupBase.M_LAN == "V")
                    ssArr1 = StartUp.drCommandInfo["Vbrowse1"].ToString().Split("|".ToArray());
                else
                    ssArr1 = StartUp.drCommandInfo["Ebrowse1"].ToString().Split("|".ToArray());
                DataRowView row = e.Row;
                if (row["nh_bc"].ToString().Trim().Contains("TT200") || row["nh_bc"].ToString().Trim().Contains("TT133"))
                    manager.StrFormBrowse = ssArr1.Last();
                else
                    manager.StrFormBrowse = ssArr1[2];
            }
        }

        private void LoadTemplate()
        {
            // Templates come back in [order] sequence, which fixes the combo order and the default
            // scan below.
            string sql = string.Format("SELECT file_maubc, ten_maubc, ten_maubc2, tt_qd, nh_bc, ma_maubc, [default] FROM {0} WHERE ma_maubc = '{1}' ORDER BY [order]"
                , "dmmaubc", "GLTCB");
            DataSet ds = StartupBase.SysObj.ExcuteReader(new SqlCommand(sql));

            if (ds.Tables.Count == 0)
            {
            }
            else
            {
                // Clearing the selection before swapping ItemsSource avoids carrying an old index
                // onto the new list; index 0 is the fallback when no row is marked default.
                cboChon_mau.SelectedIndex = -1;
                cboChon_mau.ItemsSource = ds.Tables[0].DefaultView;
                cboChon_mau.DisplayMemberPath = StartupBase.M_LAN.Equals("V") ? "ten_maubc" : "ten_maubc2";
                cboChon_mau.SelectedIndex = 0;
                // The last row whose default is "1" wins: with defaults 0,1,1 the selection ends
                // at index 2. Rows and DefaultView share order because the view has no sort.
                for (int i = 0; i < ds.Tables[0].DefaultView.Count; i++)
                    if (ds.Tables[0].Rows[i]["default"].ToString().Trim() == "1")
                        cboChon_mau.SelectedIndex = i;
            }
        }

        public DataTable ReportDataTemplate
        {
            get
            {
                // The row filter is set on the grid's own view and stays there after the call;
                // ToTable(true, ...) then returns distinct rows of the four checked columns.
                DataView view = manager.FormDetail.DataGrid.DataSource as DataView;
                view.RowFilter = "ma_so NOT IS NULL AND ngoai_bang = 0";
                return view.ToTable(true, "ma_so", "cach_tinh", "dorsarel_no", "tk").Copy();
            }
        }

        private void btnTaoMau_Click(object sender, RoutedEventArgs e)
        {
            // The handlers are attached only around manager.Show() and removed once it returns;
            // LoadTemplate then refreshes the combo so added or renamed templates appear.
            manager.CommandInsert += manager_CommandInsert;
            manager.CommandModify += manager_CommandModify;
            manager.CommandExit += manager_CommandExit;
            manager.Show();
            manager.CommandInsert -= manager_CommandInsert;
            manager.CommandModify -= manager_CommandModify;
            manager.CommandExit -= manager_CommandExit;
            LoadTemplate();
        }

        void manager_CommandExit(object sender, EventArgs e)
        {
            // Reports every non-blank ma_so used more than once: with codes A, B, A the list is
            // ",A" and the message shows "A". Blank detection trims, but grouping uses the
            // untrimmed code.
            DataView view = manager.FormDetail.DataGrid.DataSource as DataView;
            DataTable table = view.ToTable(false, "ma_so").Copy();
            var duplicates = table.AsEnumerable()
                .Where(d => d.Field<string>("ma_so") != null && d.Field<string>("ma_so").Trim().Length > 0)
                .GroupBy(d => d.Field<string>("ma_so"))
                .Select(g => new { ma_so = g.Key, count = g.Sum(x => 1) })
                .Where(a => a.count > 1)
                .Select(a => a.ma_so);
            string duplicateCode = "";
            foreach (string c in duplicates)
                duplicateCode = duplicateCode + "," + c.Trim();
            if (duplicateCode.Length > 0)
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ExMessageBox.Show(2240, StartupBase.SysObj, string.Format("Chỉ tiêu [{0}] khai báo trùng!", duplicateCode.Substring(1))
                        , "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }), DispatcherPriority.Background);
            CheckTemplate(ReportDataTemplate);
        }

        /// <summary>
        /// Returns true only when no line lacks a formula, every formula code exists and no account
        /// is one-sided; each failing check shows its own message.
        /// </summary>
        private bool CheckTemplate(DataTable data)
        {
            DataTable table = data;
            // Lookups use a copy, and each lookup builds a fresh distinct table because CheckNorm
            // sets a primary key on the table it is given.
            DataTable copy = table.Copy();
            string isEmpty = "";
            string invalidNorm = "";

            object bSCThsCach_tinh;
            object msThcong_no;
            foreach (DataRow row in table.Rows)
            {
                bSCThsCach_tinh = row["cach_tinh"];
                msThcong_no = row["ma_so"];
                if (bSCThsCach_tinh is DBNull || bSCThsCach_tinh.ToString().Trim().Length == 0)
                {
                    //check thuoc ham dau ra
                    if (!IsInFomula(copy.DefaultView.ToTable(true, "cach_tinh"), msThcong_no.ToString()))
                        isEmpty = isEmpty + "," + msThcong_no.ToString().Trim();
                }
                else
                {
                    if (bSCThsCach_tinh.ToString().Contains("112C"))
                        Debug.WriteLine(bSCThsCach_tinh.ToString());
                    // A line with a formula is listed when any code in that formula is not a ma_so
                    // of this template.
                    if (!CheckNorm(copy.DefaultView.ToTable(true, "ma_so"), bSCThsCach_tinh.ToString(), false))
                        invalidNorm = invalidNorm + "," + msThcong_no.ToString().Trim();
                }
            }
            if (isEmpty.Length > 0)
                ExMessageBox.Show(2245, StartupBase.SysObj, string.Format("Chỉ tiêu [{0}] chưa khai báo công thức tính!", isEmpty.Substring(1)), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            if (invalidNorm.Length > 0)
                ExMessageBox.Show(2250, StartupBase.SysObj, string.Format("Khai báo sai chỉ tiêu: [{0}]!", invalidNorm.Substring(1)), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            // Check2SideAcounts comes first in the expression, so it always runs and shows its
            // message even when the other checks already failed.
            return Check2SideAcounts(copy) && isEmpty.Length == 0 && invalidNorm.Length == 0;
        }

        public decimal ParseDecimal(object value, decimal defaultvalue)
        {
            // For DBNull, ToString gives an empty string; TryParse then fails and leaves output at
            // 0, so such a row is not treated as dorsarel_no = 1.
            decimal output = defaultvalue;
            decimal.TryParse(value.ToString().Trim(), out output);
            return output;
        }

        /// <summary>
        /// Among rows with dorsarel_no = 1, each tk must appear at least twice, once per side. A tk
        /// seen once, such as 131, is listed. A blank tk is left out of the message.
        /// </summary>
        private bool Check2SideAcounts(DataTable data)
        {
            // A null tk is grouped with blank ones as "". Only the count is tested, so two rows
            // with the same tk pass whatever side they are on; the sorted keys give an ordered
            // message.
            var q = data.AsEnumerable().Where(t => ParseDecimal(t["dorsarel_no"], 0) == (decimal) 1).GroupBy(t => (t.Field<string>("tk") ?? "").Trim())
                .Where(tk => tk.Count() < 2).OrderBy(tk => tk.Key)
                .Select(tk => new { tk = tk.Key });

            string info = "";
            foreach (var n in q)
            {
                // The blank group is dropped here, so rows without an account never appear in the
                // message.
                if (n.tk.Trim().Length > 0)
                    info = info + "," + n.tk.Trim();
            }

            Debug.WriteLine(info, "One side");
            if (info.Length > 0)
                ExMessageBox.Show(2255, StartupBase.SysObj, string.Format("Tài khoản: [{0}] chỉ khai báo 1 bên, hoặc tài sản hoặc nguồn vốn!", info.Substring(1)), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            // True only when no non-blank account was found with a single row.
            return info.Length == 0;
        }

        private bool IsInFomula(DataTable data, string code)
        {
            object bSCThsCach_tinh;
            foreach (DataRow row in data.Rows)
            {
                bSCThsCach_tinh = row["cach_tinh"];
                if (bSCThsCach_tinh is DBNull || bSCThsCach_tinh.ToString().Trim().Length == 0)
                {
                    continue;
                }
                else
                {
                    // Substring match, so a short code also matches inside longer codes or numbers
                    // in a formula.
                    if (bSCThsCach_tinh.ToString().Contains(code.Trim()))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Splits the formula on '+' and '-' and requires each piece to be a ma_so key:
        /// "110+120-130" checks 110, 120 and 130. Pieces are not trimmed, and a leading sign gives
        /// an empty first piece that must also match.
        /// </summary>
        public static bool CheckNorm(DataTable data, string norm, bool notify)
        {
            norm = norm.Trim();
            if (norm.Length == 0)
                return true;
            try
            {
                // Setting the key fails when ma_so holds duplicates or nulls; in that case the
                // formula is accepted as valid.
                data.PrimaryKey = new DataColumn[] { data.Columns["ma_so"] };
            }
            catch (Exception ex)
            {
                Debug.Write(ex.Message);
                return true;
            }

            string[] signs = norm.Split("+-".ToCharArray());
            for (int i = 0; i < signs.Length; i++)
            {
                if (!data.Rows.Contains(signs[i]))
                {
                    if (notify)
                        ExMessageBox.Show(2260, StartupBase.SysObj, "Khai báo công thức sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }

        void manager_CommandInsert(DataRowView drv)
        {
            // Insert and modify share EditMau; only the mode and the title suffix differ.
            EditMau(drv, ActionTask.Add);
        }

        void manager_CommandModify(DataRowView drv)
        {
            EditMau(drv, ActionTask.Edit);
        }

        private void EditMau(DataRowView drv, ActionTask mode)
        {
            // Kept so a cancelled edit can restore the row exactly.
            object[] originalValues = drv.Row.ItemArray;
            // The title uses cell 0 of the active template in Vietnamese and cell 1 otherwise,
            // followed by its file_maubc and the action word.
            string showTitle = (manager.ActiveRecordFrmListTemplate as DataRecord).Cells[0].Value.ToString().Trim();
            if (StartupBase.M_LAN != "V")
                showTitle = (manager.ActiveRecordFrmListTemplate as DataRecord).Cells[1].Value.ToString().Trim();
            showTitle = showTitle + " - " + ((manager.ActiveRecordFrmListTemplate as DataRecord).DataItem as DataRowView)["file_maubc"].ToString();
            if (mode == ActionTask.Edit)
            {
                if (StartupBase.M_LAN == "V")
                    showTitle += " - Sửa";
                else
                    showTitle += " - Edit";
            }
            else
            {
                if (StartupBase.M_LAN == "V")
                    showTitle += " - Thêm";
                else
                    showTitle += " - Add";
                // In Add mode with a current detail row, the new row starts as a copy of that row
                // but keeps its own id.
                if (manager.FormDetail.ActiveRecord != null)
                {
                    object oldId = drv.Row["id"];
                    drv.Row.ItemArray = (manager.FormDetail.ActiveRecord.DataItem as DataRowView).Row.ItemArray;
                    drv.Row["id"] = oldId;
                }
            }
            // Clone copies only the schema; the editor works on this detached one-row table, so
            // drv changes only when the editor is confirmed.
            DataTable table = drv.Row.Table.Clone();
            table.Rows.Add(drv.Row.ItemArray);

            GltcbF ch = new GltcbF();
            ch.DisplayLanguage = DisplayLanguage;
            ch.DataContext = table;
            ch.BindingSysObj = BindingSysObj;

            ch.Title = LorlaNor.SysFunc.Cat_Dau(showTitle);
            ch.Mode = mode;
            ch.CodeIsExisted = new GltcbF.ValidateCode(CheckCode);
            DataView view = drv.DataView;
            // The filter also stays on drv's own view; the editor receives the distinct non-null
            // codes as its reference list.
            view.RowFilter = "ma_so NOT IS NULL";
            ch.ReportDataTemplate =  view.ToTable(true, "ma_so").Copy();
            LorlaNor.SysFunc.LoadIcon(ch);
            if (!ch.ShowDialog())
            {
                // Cancelling an add deletes the new row and ends the edit so it leaves the grid;
                // cancelling an edit puts the saved values back.
                if (mode == ActionTask.Add)
                {
                    drv.Delete();
                    drv.EndEdit();
                }
                else
                    drv.Row.ItemArray = originalValues;
            }
            else
            {
                drv.Row.ItemArray = table.Rows[0].ItemArray;
                // Runs at Background priority after the dialog closes, ending any open cell edit
                // before each cell takes the value from drv so the active grid record shows the
                // saved row.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (manager.FormDetail.ActiveRecord != null)
                    {
                        DataRecord r = manager.FormDetail.ActiveRecord;
                        object oldId = drv.Row["id"];
                        foreach (Field f in (r.DataPresenter as XamDataGrid).DefaultFieldLayout.Fields)
                        {
                            r.Cells[f.Name].EndEditMode();
                            r.Cells[f.Name].Value = drv[f.Name];
                        }
                    }
                }), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Returns true when the code is already taken, after showing a message; blank codes return
        /// false. It searches the whole table, not the filtered view, and doubles quotes so the
        /// Select expression stays valid.
        /// </summary>
        private bool CheckCode(string ma_so)
        {
            if (ma_so.Trim() == "")
                return false;
            DataView view = manager.FormDetail.DataGrid.DataSource as DataView;
            if (view.Table.Select(string.Format("ma_so = '{0}'", ma_so.Replace("'", "''"))).Any())
            {
                ExMessageBox.Show(2265, StartupBase.SysObj, string.Format("Mã số '[{0}]' đã tồn tại!", ma_so.Trim())
                        , "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }
            return false;
        }

        private void txtMaDVCS_LostFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}
