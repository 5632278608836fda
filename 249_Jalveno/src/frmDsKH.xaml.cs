/*
 * A dialog that adds one unit (ma_dvcs) with a comma-separated list of customer codes into
 * StartUp's update table. The codes can be typed, or picked in a Frmkh multi-select list filled
 * from dmkh. On OK, CheckValid checks the unit and each code, and saveData fetches rows through
 * StartUp.GetDSkh, stamps them with unit, user and time, then inserts or updates them.
 * StartUp.currActionTask drives View, Add and Edit behaviour. Resetting it to None after a save
 * decides whether closing rolls back. The dskhlt field carries the parsed codes from CheckValid to
 * saveData, so CheckValid must run first.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using JalroTra;
using LorlaNor;
using LordeVik;
using SmErrorLib;
using SmDefine;
using FA11Einvoice;


namespace Jalveno
{
    /// <summary>
    /// Interaction logic for frmDsKH.xaml
    /// </summary>
    public partial class frmDsKH : Form
    {
        /// <summary>
        /// Database version digits read in the constructor; Chonkh parses them as an integer to
        /// decide whether to filter customers by unit.
        /// </summary>
        public string version;
        EditModeBindingObject FormInEditMode;
        DataTable newDataTable = new DataTable();
        DataTable OldRow = null;
        /// <summary>
        /// Customer codes split out of txtma_kh by CheckValid; saveData then rewrites them as
        /// quoted SQL literals.
        /// </summary>
        string[] dskhlt = null;

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="frmDsKH"/> class.
        /// </summary>
        public frmDsKH()
        {
            InitializeComponent();
            this.FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            // Every mode except View starts as cancelled, so the form counts as cancelled unless
            // OK completes.
            this.IsCancel = (StartUp.currActionTask == SmDefine.ActionTask.View) ? false : true;
            if (StartUp.currActionTask == SmDefine.ActionTask.View) this.GrdDetail.ButtonType = 1; // 1: the close-only button
            // Takes characters 4–5 of the stored value: a value beginning "10.08" yields "08",
            // which Chonkh later parses as 8.
            string version_sql = "SELECT RIGHT(LEFT(VALUE,5),2) version FROM sysvar WHERE NAME = 'M_DATABASE_VERSION'";
            this.version = StartupBase.SysObj.ExcuteReader(new SqlCommand(version_sql)).Tables[0].Rows[0][0].ToString();
        }
        #endregion
        private void LoadForm()
        {
            DataTable sysVarData = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableView);
            this.Title = SysFunc.Cat_Dau(StartUp.titleWindow);
        }

        private void frmDsKH_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            // Looks up the key field's text box by the naming convention "txt" + key column, and
            // selects its text when found.
            TextBox edt = LorlaNor.SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);

            if (edt != null)
            {
                edt.SelectAll();
                edt.Focus();
            }
            else
            {
                System.Diagnostics.Debug.Write("Findchild not found");
            }
            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    try
                    {
                        // In Add mode, focus moves to the unit box after the window has loaded,
                        // overriding the key-box focus set above.
                        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                        {
                            this.txtMa_dvcs.IsFocus = true;
                        }));
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                default:
                    break;
            }

            GridLayout main = this.gridMain;
            ConfirmGridView GrdDetailDtl = this.GrdDetail;
            // The table is still empty here, so the grid and layout bind to an empty DataContext
            // until saveData replaces the field.
            object cnt = newDataTable;
            GrdDetailDtl.DataContext = cnt;
            main.DataContext = cnt;

            // Deferred to background priority so the unit lookup is initialized after layout;
            // calling the lost-focus handler with null args then fills the unit name label.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.txtMa_dvcs.SearchInit();
                this.txtMa_dvcs_PreviewLostFocus(this.txtMa_dvcs, null);
            }), DispatcherPriority.Background);
        }
        private bool CheckValid()
        {
            bool flagOK = true;

            if (flagOK && !this.txtMa_dvcs.CheckLostFocus())
            {
                ExMessageBox.Show(100, StartupBase.SysObj, "Mã ĐVCS không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                flagOK = false;
                this.txtMa_dvcs.IsFocus = true;
            }
            // A blank customer field fails at once without checking the list.
            if (flagOK && (txtma_kh.Text.Trim() == ""))
            {
                ExMessageBox.Show(6, StartupBase.SysObj, "Mã khách chưa nhập!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                txtma_kh.Focus();
                flagOK = false;
                return false;
            }
            else
            {
                // Any empty entry, for example "A,,B" or a trailing comma, marks the input
                // invalid, as does any code that chk_makh rejects.
                dskhlt = txtma_kh.Text.Split(',').ToArray();
                int tongds = dskhlt.Count();
                bool flag = false;
                for (int i = 0; i < tongds; i++)
                {
                    if (dskhlt[i] == string.Empty)
                    {
                        flag = true;
                        break;
                    }
                    else if (!chk_makh(dskhlt[i]))
                    {
                        flag = true;
                        break;
                    }
                }
                if (flagOK && flag)
                {
                    ExMessageBox.Show(7, StartupBase.SysObj, "Mã khách nhập giá trị không hợp lệ!", "Xac nhan nhap lieu", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    txtma_kh.Focus();
                    flagOK = false;

                }
            }
            return flagOK;
        }
        /// <summary>
        /// Returns at once in View mode; otherwise it relies on dskhlt having been filled by a
        /// successful CheckValid.
        /// </summary>
        private void saveData()
        {
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == SmDefine.ActionTask.View) return;
            // Wraps each code in single quotes and doubles any embedded quote, so the input A and
            // O'B becomes 'A','O''B' for use in an IN-style list.
            dskhlt = dskhlt.Select<string, string>(x => { if (x == "") return x; else return "'" + x.Replace("'", "''") + "'"; }).ToArray();
            string str = string.Join(",", dskhlt);

            // The returned rows are accepted as unchanged before stamping; each row is then
            // written out explicitly by the ListFunc calls below.
            newDataTable = StartUp.GetDSkh("v_khhddt2", str);
            newDataTable.AcceptChanges();
            foreach (DataRow r in newDataTable.Rows)
            {
                // The current user comes from the first row of UserInfo and is re-read for every
                // customer row.
                int user_id = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
                string user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
                r["ma_dvcs"] = this.txtMa_dvcs.Text.Trim();
                switch (StartUp.currActionTask)
                {
                    // The Edit branch stamps only the modification fields, and writes to the
                    // database only when OldRow holds the previous row to match by key.
                    case SmDefine.ActionTask.Edit:
                        r["date"] = DateTime.Now;
                        r["time"] = DateTime.Now.ToString("HH:mm:ss");
                        r["user_id"] = user_id;
                        r["user_name"] = user_name;
                        if (OldRow != null)
                        {
                            ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableUpdateName, StartUp.SqlTableKey, OldRow.Rows[0], r, StartupBase.SysObj);
                        }
                        break;
                    // The Add and other branches stamp both the creation fields (suffix 0) and the
                    // modification fields with the same moment, then insert the row.
                    default:
                        r["date"] = DateTime.Now;
                        r["time"] = DateTime.Now.ToString("HH:mm:ss");
                        r["user_id"] = user_id;
                        r["user_name"] = user_name;
                        r["date0"] = DateTime.Now;
                        r["time0"] = DateTime.Now.ToString("HH:mm:ss");
                        r["user_id0"] = user_id;
                        r["user_name0"] = user_name;
                        if (EInfo.Partner == 4)
                            r["status"] = 1;
                        ListFunc.inserRowInDataBase(StartUp.sqlTableUpdateName, r, StartupBase.SysObj);
                        break;
                }
            }
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        /// <summary>
        /// In View mode OK only closes. Otherwise an invalid entry keeps the dialog open, and after
        /// a save the task is reset to None so FormList_Closed skips its rollback.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == SmDefine.ActionTask.View)
            {
                this.IsCancel = false;
                this.Close();
                return;
            }
            else
            {
                if (!this.CheckValid())
                    return;
                else
                {
                    this.saveData();
                    StartUp.currActionTask = ActionTask.None;
                    this.IsCancel = false;
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Any close that happens while a task is still set counts as unsaved and triggers the
        /// rollback. This includes Escape, the window close button and Cancel.
        /// </summary>
        private void FormList_Closed(object sender, EventArgs e)
        {
            if (StartUp.currActionTask != SmDefine.ActionTask.None)
            {
                //xóa bỏ key nếu lỗi
                SysFunc.RollbackMadm(StartupBase.SysObj, StartUp.sqlTableName);

            }
            StartUp.currActionTask = SmDefine.ActionTask.None;
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            //xóa bỏ key nếu lỗi
            SysFunc.RollbackMadm(StartupBase.SysObj, StartUp.sqlTableName);
            StartUp.LastEditTable = null;
            this.Close();
        }

        private void FormList_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.LastEditTable = null;
                this.Close();
            }
        }

        private void txtMa_dvcs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Shows the unit name in the current language: ten_dvcs for "V", otherwise ten_dvcs2.
            // The label is cleared when the lookup found no row.
            if (this.txtMa_dvcs.RowResult != null)
                this.lblTen_dvcs.Text = StartupBase.M_LAN == "V" ? this.txtMa_dvcs.RowResult["ten_dvcs"].ToString() :
                                      this.txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
            else
                this.lblTen_dvcs.Text = "";
        }

        private void Chonkh()
        {
            string dvcs_filter = "";
            // The unit filter is built only when the unit box is non-blank. It keeps customers of
            // that unit plus customers with no unit.
            if (this.txtMa_dvcs.Text.Trim() != string.Empty || !string.IsNullOrEmpty(this.txtMa_dvcs.Text.Trim()) || this.txtMa_dvcs.Text.Trim() != "")
                dvcs_filter = $" AND (ISNULL(ma_dvcs,'') = '{ this.txtMa_dvcs.Text.Trim().Replace("'", "''")}' OR ISNULL(ma_dvcs,'') = '') ";//add điều kiện tìm theo dvcs
            // The list only offers customers not already present in the target table.
            string where = $"SELECT CAST(0 as BIT) as tag, ma_kh, ten_kh, ten_kh2 FROM dmkh WHERE ma_kh not in (SELECT ma_kh FROM {StartUp.sqlTableName}) ORDER BY ma_kh";
            // The unit filter is applied only when the database version number is 8 or higher.
            if (int.Parse(version) >= 8)
                where = $"SELECT CAST(0 as BIT) as tag, ma_kh, ten_kh, ten_kh2 FROM dmkh WHERE ma_kh not in (SELECT ma_kh FROM {StartUp.sqlTableName}) {dvcs_filter} ORDER BY ma_kh";
            DataSet data = StartupBase.SysObj.ExcuteReader(new SqlCommand(where));
            if (data == null || data.Tables.Count == 0) return;
            // Codes already typed are pre-ticked, matching each trimmed ma_kh against the
            // comma-split text.
            string[] names = txtma_kh.Text.Split(',');
            foreach (DataRow r in data.Tables[0].Rows)
            {
                r["tag"] = names.Any(x => x == r["ma_kh"].ToString().Trim());
            }
            Frmkh wd = new Frmkh();
            wd.GrdCt.DataSource = data.Tables[0].DefaultView;
            if (StartupBase.M_LAN != "V")
                wd.Title = "Customer list";
            // Frmkh sets DialogResult true only on its OK, so Escape or closing leaves the text
            // unchanged.
            bool? res = wd.ShowDialog();
            if (res != true) return;
            // The ticked rows replace the whole text, so ticking KH01 and KH02 gives "KH01,KH02",
            // and codes the list did not offer are dropped.
            DataRow[] rows = data.Tables[0].Select("tag = 1");
            this.txtma_kh.Text = string.Join(",", rows.Select(x => x["ma_kh"].ToString().Trim()).ToArray());
        }
        private void btnma_kh_Click(object sender, RoutedEventArgs e)
        {
            Chonkh();
        }
        private bool chk_makh(string ma_kh)
        {

            // A code is valid only if it exists in dmkh and is not yet in the target table; the
            // row count alone decides the result.
            string cmd1 = $"SELECT CAST(0 as BIT) as tag, ma_kh, ten_kh, ten_kh2 FROM dmkh WHERE ma_kh ='{ma_kh.Replace("'", "''")}' and ma_kh not in (SELECT ma_kh FROM {StartUp.sqlTableName}) ORDER BY ma_kh";
            DataSet data1 = StartupBase.SysObj.ExcuteReader(new SqlCommand(cmd1));
            int num = data1.Tables[0].Rows.Count;
            if (num > 0) return true;
            else return false;
        }
    }
}
