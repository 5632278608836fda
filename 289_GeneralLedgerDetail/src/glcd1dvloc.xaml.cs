/*
 * Filter dialog that checks a date range and a comma-separated list of unit codes before it
 * accepts. Unit rows come from dmdvcs, are cached in _listDvcs on first use, and are limited to
 * the user's own ma_dvcs when the user info has one. F11 opens UnitSelectionWindow over that
 * cached table to pick codes. Closing only hides the form, so one instance can be shown again.
 * Once isFirstLoad is false, a valid OK also regenerates SQL and reruns the browse through Xuly.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using JalroTra;
using SmReport;

namespace GeneralLedgerDetail
{
    /// <summary>
    /// Interaction logic for glcd1dvloc.xaml
    /// </summary>
    public partial class UnitFilterForm : FormFilter
    {
        #region "Khai bao bien toan cuc"

        StartUp g;
        bool bResult = false;
        /// <summary>
        /// While true, OK only records the result and hides; when false, OK also calls GenSql and
        /// oBrowse_CTRL_R on Xuly, which must be set by then.
        /// </summary>
        public bool isFirstLoad = true;
        DataTable _listDvcs = null;

        #endregion

        #region Init-Prop

        public StartUp Xuly
        {
            get { return g; }
            set { g = value; }
        }

        public string AdvanceFilter
        {
            get
            {
                // Rebuilds GridSearch's filter strings on every read and returns the first one.
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        #endregion

        #region Constructor
        public UnitFilterForm()
        {
            InitializeComponent();
            LoadTemplate();
        }
        #endregion

        #region Methods
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Checks run in order; the first failure shows its message, focuses that field and
            // leaves the form open with bResult unchanged.
            if (txtNgay_ct1.Value is DBNull || txtNgay_ct1.Value == null || !txtNgay_ct1.IsValueValid || txtNgay_ct1.Value.ToString() == "")
            {
                ExMessageBox.Show(165, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK,
                                  MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                
            }
            else if (txtNgay_ct2.Value is DBNull || txtNgay_ct2.Value == null || !txtNgay_ct2.IsValueValid || txtNgay_ct2.Value.ToString() == "")
            {
                ExMessageBox.Show(170, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK,
                                  MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
            }
            else if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(180, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK,
                                  MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
            }
            else if (txtMaDVCS.Text.Trim() == "")
            {
                ExMessageBox.Show(3245, "Chưa chọn mã đơn vị!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaDVCS.Focus();
            }
            else if (!IsInList(txtMaDVCS.Text.Trim()))
            {
                ExMessageBox.Show(5, "Mã đơn vị không hợp lệ!", MessageBoxButton.OK,
                                  MessageBoxImage.Asterisk);
                txtMaDVCS.Focus();
            }
            else
            {
                bResult = true;
                if (!isFirstLoad)
                {
                    Xuly.GenSql();
                    Xuly.oBrowse_CTRL_R(null, null);
                }
                // Hides instead of closing, so ShowDialog returns while the instance and its field
                // values stay usable.
                this.Hide();
            }
        }

        /// <summary>
        /// Returns bResult in place of the nullable dialog result; it is never reset here, so once
        /// true it stays true on later showings.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void FrmGlcd199dvLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.filterID = "Glcd199dv";
            GridSearch.tableList = "ct00";
            txtNgay_ct1.Focus();
        }

        void LoadTemplate()
        {
            string sql =
                string.Format(
                    "SELECT file_maubc, ten_maubc, ten_maubc2, tt_qd, nh_bc, ma_maubc, [default] FROM {0} WHERE ma_maubc = '{1}' ORDER BY [order]",
                    "dmmaubc", "GLTCB200");
            SqlCommand cm1 = new SqlCommand(sql);
            DataSet ds = Sql.ExcuteReader(cm1);
            if (ds.Tables.Count == 0) return;
            cboChon_mau.SelectedIndex = -1;
            cboChon_mau.ItemsSource = ds.Tables[0].DefaultView;
            cboChon_mau.DisplayMemberPath = StartupBase.M_LAN.Equals("V") ? "ten_maubc" : "ten_maubc2";
            // Starts on the first template, then the loop moves the selection to the last row
            // whose default column is "1".
            cboChon_mau.SelectedIndex = 0;
            for (int i = 0; i < ds.Tables[0].DefaultView.Count; i++)
            {
                if (ds.Tables[0].Rows[i]["default"].ToString().Trim() == "1")
                    cboChon_mau.SelectedIndex = i;
            }
        }
        #endregion

        private void txtMaDVCS_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.F11)
            {
                OnF11();
            }
        }

        void OnF11()
        {
            DataTable dvcs = ListDvcs;
            // Clears all tags, then ticks the rows matching codes already typed, so the window
            // opens on the current selection; codes are not trimmed, so " 02" from "01, 02"
            // matches nothing.
            foreach (DataRow row in dvcs.Rows)
                row["tag"] = false;
            string[] strDvcs = txtMaDVCS.Text.Split(',');
            foreach (string key in strDvcs)
            {
                DataRow[] drs = dvcs.Select(string.Format("ma_dvcs = '{0}'", key.Replace("'", "''")));
                foreach (var dr in drs)
                    dr["tag"] = true;
            }

            // The window edits the cached table itself, so its ticks stay in ListDvcs even if
            // cancelled, until the next F11 resets them.
            var f = new UnitSelectionWindow();
            f.GrdCt.DataSource = dvcs.DefaultView;
            if (StartupBase.M_LAN != "V")
                f.Title = "Unit list";

            bool? retVal = f.ShowDialog();
            // A null dialog result counts as a cancel and leaves the text unchanged.
            if (retVal ?? false)
            {
                // Rebuilds the text from the ticked rows in table order, trimmed and joined by
                // commas; for example, ticked "01" and "03" gives "01,03".
                DataRow[] rows = dvcs.Select("tag = 1");
                string dvcsList = "";
                foreach (DataRow row in rows)
                    dvcsList += (dvcsList == "" ? "" : ",") + row["ma_dvcs"].ToString().Trim();
                txtMaDVCS.Text = dvcsList;
            }
        }

        private void lblgccdkt_Checked(object sender, RoutedEventArgs e)
        {
            if(cboChon_mau != null)
                cboChon_mau.IsEnabled = true;
        }

        private void lblgccdkt_Unchecked(object sender, RoutedEventArgs e)
        {
            if (cboChon_mau != null)
                cboChon_mau.IsEnabled = false;
        }

        #region Override
        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancels the close and hides instead, keeping the form for reuse.
            e.Cancel = true;
            base.OnClosing(e);
            this.Hide();
        }

        DataTable ListDvcs
        {
            get
            {
                if (_listDvcs == null)
                    _listDvcs = GetDvcs();
                return _listDvcs;
            }
        }
        private DataTable GetDvcs()
        {
            // Takes ma_dvcs from the first UserInfo row; an empty value drops the WHERE clause, so
            // every unit is listed.
            string dvcs = StartupBase.SysObj.UserInfo.Rows[0]["ma_dvcs"].ToString().Trim();

            string whereClause = " WHERE ma_dvcs = @ma_dvcs";
            if (dvcs == "")
                whereClause = "";
            // Every row starts with a bit 0 tag, which gives the bool column UnitSelectionWindow
            // flips.
            string sql = "SELECT CAST(0 as BIT) as tag, ma_dvcs, ten_dvcs, ten_dvcs2 FROM dmdvcs "
                + whereClause + " ORDER BY ma_dvcs";
            SqlCommand cm1 = new SqlCommand(sql);
            // Added even when the WHERE clause is dropped, in which case the query does not
            // reference it.
            cm1.Parameters.AddWithValue("@ma_dvcs", dvcs);
            DataSet ds = Sql.ExcuteReader(cm1);
            if (ds == null || ds.Tables.Count == 0) return null;
            return ds.Tables[0];
        }

        bool IsInList(string dvcs)
        {
            // Null or empty input fails.
            if (string.IsNullOrEmpty(dvcs)) return false;
            string[] dvcss = dvcs.Split(',');
            DataTable accessList = ListDvcs;
            foreach (string key in dvcss)
            {
                // Quotes are doubled for the Select expression, and the first unknown code fails
                // the whole list.
                DataRow[] drs = accessList.Select(string.Format("ma_dvcs = '{0}'", key.Replace("'", "''")));
                if (drs.Length == 0)
                    return false;
            }
            return true;
        }
        #endregion
    }
}
