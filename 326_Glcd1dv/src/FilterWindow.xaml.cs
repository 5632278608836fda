/*
 * Filter dialog that checks a date range and a comma-separated list of unit codes before letting
 * the report run. The constructor fills the template combo. ListDvcs loads the unit rows once and
 * shares them between IsInList, which validates the typed codes, and the F11 picker, which tags
 * rows in that same table. A successful OK sets the result flag. After the first load, OK also
 * makes Xuly rebuild its SQL and refresh. Closing only hides the window, so one instance is
 * reused.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using JalroTra;
using SmReport;

namespace Glcd1dv
{
    public partial class FilterWindow : FormFilter
    {
        /// <summary>
        /// Becomes true only when OK passes every check; ShowDialog returns it.
        /// </summary>
        private bool bResult = false;
        /// <summary>
        /// While true, OK only records the result for the caller; once false, OK itself drives Xuly
        /// to regenerate and reload.
        /// </summary>
        public bool isFirstLoad = true;
        private DataTable _listDvcs;

        public FilterWindow()
        {
            InitializeComponent();
            BindingSysObj = JalroTra.StartupBase.SysObj;
            LoadTemplate();
        }

        public StartUp Xuly { get; set; }

        /// <summary>
        /// Each read rebuilds the SQL on the search grid and returns its first filter string.
        /// </summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The null and DBNull tests come before ToString, so an empty value is rejected
            // instead of throwing.
            if (txtNgay_ct1.Value is System.DBNull || txtNgay_ct1.Value == null ||
                !txtNgay_ct1.IsValueValid || txtNgay_ct1.Value.ToString() == "")
            {
                ExMessageBox.Show(165, StartupBase.SysObj,
                    "Ngày lọc chứng từ không hợp lệ!", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(),
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
            }

            if (txtNgay_ct2.Value is System.DBNull || txtNgay_ct2.Value == null ||
                !txtNgay_ct2.IsValueValid || txtNgay_ct2.Value.ToString() == "")
            {
                ExMessageBox.Show(170, StartupBase.SysObj,
                    "Ngày lọc chứng từ không hợp lệ!", StartupBase.SysObj.GetSysVar("M_FAST_VER").ToString(),
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }

            // Both values passed the checks above, so the casts see dates; a start later than the
            // end is rejected, and equal days pass.
            if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(180, StartupBase.SysObj,
                    "Ngày lọc chứng từ không hợp lệ!"
                    , "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }

            #region Check Ma Don Vi

            if (txtMaDVCS.Text.Trim() == "")
            {
                ExMessageBox.Show(3245, StartupBase.SysObj,
                    "Chưa chọn mã đơn vị!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                txtMaDVCS.Focus();
                return;
            }

            // Every comma-separated code must exist in ListDvcs. With only unit A loaded, "A,Z"
            // fails.
            if (!IsInList(txtMaDVCS.Text.Trim()))
            {
                ExMessageBox.Show(5, StartupBase.SysObj, "Mã đơn vị không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaDVCS.Focus();
                return;
            }


            #endregion

            bResult = true;

            if (!isFirstLoad)
            {
                Xuly.GenSql();
                Xuly.oBrowse_CTRL_R(null, null);
            }

            // Hiding instead of closing keeps the instance and its inputs for the next showing.
            Hide();
        }

        /// <summary>
        /// Replaces the base nullable result with bResult, so callers get true only after a
        /// validated OK.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }


        #region Private Methods

        private void FrmGlcd1dvLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "Glcd1dv";
            GridSearch.tableList = "ct00";

            txtNgay_ct1.Focus();
        }

        private void LoadTemplate()
        {


            // Reads the report templates for code GLTCB200 in their stored order.
            string sql = string.Format("SELECT file_maubc, ten_maubc, ten_maubc2, tt_qd, nh_bc, ma_maubc, [default] FROM {0} WHERE ma_maubc = '{1}' ORDER BY [order]",
                "dmmaubc", "GLTCB200");
            DataSet ds = StartupBase.SysObj.ExcuteReader(new SqlCommand(sql));
            if (ds.Tables.Count == 0) return;

            // The index is cleared before ItemsSource is replaced and then set to 0, so the first
            // template is the fallback.
            cboChon_mau.SelectedIndex = -1;
            cboChon_mau.ItemsSource = ds.Tables[0].DefaultView;
            cboChon_mau.DisplayMemberPath = (JalroTra.StartupBase.M_LAN.Equals("V")) ? "ten_maubc" : "ten_maubc2";
            cboChon_mau.SelectedIndex = 0;

            // The last row whose default is "1" wins; if no row has it, index 0 stays.
            for (int i = 0; i < ds.Tables[0].DefaultView.Count; i++)
            {
                if (ds.Tables[0].Rows[i]["default"].ToString().Trim() == "1")
                {
                    cboChon_mau.SelectedIndex = i;
                }
            }
        }

        #endregion

        #region Events

        private void txtMaDVCS_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.None &&
                e.Key == Key.F11)
            {
                OnF11();
            }
        }

        /// <summary>
        /// Resets every tag from the current text and shows the picker over the same table. On OK,
        /// it writes the tagged codes back in table order. The text "B,A" comes back as "A,B".
        /// Codes are matched as written, so "A, B" leaves B untagged. A cancelled picker leaves the
        /// text as it was, and the next F11 resets the tags from it.
        /// </summary>
        private void OnF11()
        {
            var dvcs = ListDvcs;
            var selected = txtMaDVCS.Text.Split(',');
            foreach (DataRow row in dvcs.Rows)
            {
                row["tag"] = false;
            }
            foreach (string s in selected)
            {
                // Doubling single quotes keeps a code containing an apostrophe a valid literal in
                // the Select filter.
                DataRow[] rows = dvcs.Select(string.Format("ma_dvcs = '{0}'", s.Replace("'", "''")));
                foreach (DataRow row in rows)
                {
                    row["tag"] = true;
                }
            }

            var temp = new Glcd1dvDvcs();
            temp.GrdCt.DataSource = dvcs.DefaultView;
            if (StartupBase.M_LAN != "V")
            {
                temp.Title = "Unit list";
            }


            bool? result = temp.ShowDialog();
            if (result != true) return;

            // The tag column is a bit, so "tag = 1" picks the checked rows.
            var rws = dvcs.Select("tag = 1");
            string _ma_dvcs = "";
            foreach (DataRow drow in rws)
            {
                _ma_dvcs += (_ma_dvcs == "" ? "" : ",") + drow["ma_dvcs"].ToString().Trim();
            }

            txtMaDVCS.Text = _ma_dvcs;
        }
        /// <summary>
        /// cboChon_mau may still be null when this fires while the XAML is loading.
        /// </summary>
        private void lblgccdkt_Checked(object sender, RoutedEventArgs e)
        {
            if (cboChon_mau != null)
                this.cboChon_mau.IsEnabled = true;

        }

        private void lblgccdkt_Unchecked(object sender, RoutedEventArgs e)
        {
            if (cboChon_mau != null)
                this.cboChon_mau.IsEnabled = false;

        }

        /// <summary>
        /// Cancelling the close and hiding keeps the dialog alive for reuse, in line with the Hide
        /// in OK.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            base.OnClosing(e);
            Hide();
        }

        #endregion

        #region Danh sach don vi hach toan
        /// <summary>
        /// Loaded once per window and cached; tags are reset from the text box before each opening.
        /// </summary>
        private DataTable ListDvcs
        {
            get
            {
                // A null result is not cached, so the next access queries again.
                if (_listDvcs == null)
                {
                    _listDvcs = GetDvcs();
                }
                return _listDvcs;
            }
        }

        private DataTable GetDvcs()
        {
            // A user bound to a unit sees only that unit; an empty ma_dvcs removes the condition
            // and lists all units, with the unused parameter left harmless.
            string ma_dvcs = StartupBase.SysObj.UserInfo.Rows[0]["ma_dvcs"].ToString().Trim();
            string cond = " WHERE ma_dvcs = @ma_dvcs";
            if (ma_dvcs == "") cond = "";
            // Every row starts with tag false for the picker's checkboxes.
            SqlCommand cmd = new SqlCommand("SELECT CAST(0 as BIT) as tag, ma_dvcs, ten_dvcs, ten_dvcs2 FROM dmdvcs " + cond + " ORDER BY ma_dvcs");
            cmd.Parameters.AddWithValue("@ma_dvcs", ma_dvcs);
            DataSet dt = StartupBase.SysObj.ExcuteReader(cmd);
            if (dt == null || dt.Tables.Count == 0) return null;

            return dt.Tables[0];
        }

        private bool IsInList(string dvcs)
        {
            // Empty input is invalid; otherwise a single unmatched code makes the whole list fail.
            if (string.IsNullOrEmpty(dvcs)) return false;

            string[] allDvcs = dvcs.Split(',');
            DataTable listDvcs = ListDvcs;

            foreach (string s in allDvcs)
            {
                var drows = listDvcs.Select(string.Format("ma_dvcs = '{0}'", s.Replace("'", "''")));
                if (drows.Length == 0)
                {
                    return false;
                }
            }

            return true;
        }
        #endregion
    }
}
