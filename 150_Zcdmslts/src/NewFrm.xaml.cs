/*
 * A dialog that checks one record bound through a DataTable in DataContext and closes with
 * DialogResult true only if every check passes. In edit mode, OK runs these checks in order: the
 * asset and unit lookups, the period range, a duplicate-key count in ctslts for the year, and a
 * quantity check through the Zcdmslts_check procedure. OldItem, set by the caller, separates
 * editing an existing row from adding a new one. The lookup boxes fill their name fields from the
 * chosen row, picking the column by language.
 */
using Britevex.Windows;
using JalroTra;
using System;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Input;
using Infragistics.Windows;

namespace Zcdmslts
{
    /// <summary>
    /// Interaction logic for NewFrm.xaml
    /// </summary>
    public partial class NewFrm : Form
    {
        /// <summary>
        /// Taken from the IsInEditMode resource; when it is false, the form only views a record and
        /// OK just closes it.
        /// </summary>
        public EditModeBindingObject InEditMode;
        public Infragistics.Windows.DataPresenter.DataRecord ActiveRecord;
        public NewFrm()
        {
            InitializeComponent();
            InEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            BindingSysObj = StartupBase.SysObj;
            //Load icon form
            LorlaNor.SysFunc.LoadIcon(this);
            // The quantity box uses the number format stored in the M_IP_SL option.
            txtSl_kh.Format = BindingSysObj.GetOption("M_IP_SL").ToString();
        }

        /// <summary>
        /// Each failed check shows a message, moves focus to the field at fault and returns, so the
        /// dialog stays open.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!InEditMode.IsEditMode)
            {
                DialogResult = true;
                return;
            }
            if (!txtSo_the_ts.CheckLostFocus())
            {
                ExMessageBox.Show(9001, StartupBase.SysObj, "Chưa vào mã tài sản!");
                txtSo_the_ts.IsFocus = true;
                return;
            }
            if (!txtMa_bpsd.CheckLostFocus())
            {
                ExMessageBox.Show(9003, StartupBase.SysObj, "Chưa vào mã bộ phận sử dụng!");
                txtMa_bpsd.IsFocus = true;
                return;
            }
            DataTable dtSrc = DataContext as DataTable;
            // Convert.ToInt16 throws if the period value is outside the short range or is not
            // numeric.
            int ky = Convert.ToInt16(dtSrc.Rows[0]["ky"]);
            // For example, with StartUp.ky 1 and ky2 12, the values 0 and 13 are both rejected.
            if (ky == 0 || ky < StartUp.ky || ky > StartUp.ky2)
            {
                ExMessageBox.Show(306, StartupBase.SysObj, "Kỳ không hợp lệ!");
                txtKy.Focus();
                return;
            }
            string so_the_ts = txtSo_the_ts.Text.Trim();
            string ma_bpts = txtMa_bpsd.Text.Trim();
            // The duplicate count runs only for a new row, or when the asset, unit or period
            // differs from OldItem. An unchanged edited row would otherwise count itself and
            // always be reported as already present.
            bool checkCount = false;
            if (OldItem != null)
            {
                if (OldItem["so_the_ts"].ToString().Trim() != so_the_ts
                    || OldItem["ma_bpts"].ToString().Trim() != ma_bpts
                    || OldItem["ky"].ToString().Trim() != ky.ToString())
                    checkCount = true;
            }
            else checkCount = true;
            SqlCommand oSql = null;
            if (checkCount)
            {
                oSql = new SqlCommand("SELECT COUNT(1) FROM ctslts WHERE so_the_ts = @So_the_ts AND ma_bpts = @ma_bpts AND nam = @nam and ky = @ky");
                oSql.Parameters.Add("@So_the_ts", SqlDbType.VarChar).Value = so_the_ts;
                oSql.Parameters.Add("@ma_bpts", SqlDbType.VarChar).Value = ma_bpts;
                oSql.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.nam;
                oSql.Parameters.Add("@ky", SqlDbType.Int).Value = ky;
                // COUNT returns an int, so this cast assumes ExcuteScalar passes the value through
                // unchanged.
                if ((int)StartupBase.SysObj.ExcuteScalar(oSql) != 0)
                {
                    ExMessageBox.Show(100, StartupBase.SysObj, "Mã đã có!");
                    txtSo_the_ts.IsFocus = true;
                    return;
                }
            }

            // An edit passes the old key plus the year and period. A new row passes only the two
            // codes just typed.
            if (OldItem != null)
            {
                oSql = new SqlCommand("EXEC [Zcdmslts_check] @So_the_ts, @ma_bpts,@nam, @ky");
                oSql.Parameters.Add("@So_the_ts", SqlDbType.VarChar).Value = OldItem["so_the_ts"].ToString();
                oSql.Parameters.Add("@ma_bpts", SqlDbType.VarChar).Value = OldItem["ma_bpts"].ToString();
                oSql.Parameters.Add("@nam", SqlDbType.Int).Value = StartUp.nam;
                oSql.Parameters.Add("@ky", SqlDbType.Int).Value = ky;
            }
            else
            {
                oSql = new SqlCommand("EXEC [Zcdmslts_check] @So_the_ts, @ma_bpts");
                oSql.Parameters.Add("@So_the_ts", SqlDbType.VarChar).Value = txtSo_the_ts.Text.Trim();
                oSql.Parameters.Add("@ma_bpts", SqlDbType.VarChar).Value = txtMa_bpsd.Text.Trim();
            }
            DataSet ds = StartupBase.SysObj.ExcuteReader(oSql);
            System.Diagnostics.Debug.WriteLine(StartupBase.SysObj.SqlString(oSql));
            // The check needs two result sets with at least one row each: the first cell of the
            // first holds the quantity already used, the first cell of the second the total. If
            // either is missing, the check is skipped, and a cell that fails to parse counts as 0.
            // Example: used 40 plus entered 70 is 110, which is over a total of 100, so it is
            // rejected.
            if (ds != null && ds.Tables.Count > 1 && ds.Tables[0].Rows.Count > 0 && ds.Tables[1].Rows.Count > 0)
            {
                decimal spkh_ctslts = 0;
                decimal tong_sl = 0;
                decimal.TryParse(ds.Tables[0].Rows[0][0].ToString(), out spkh_ctslts);
                decimal.TryParse(ds.Tables[1].Rows[0][0].ToString(), out tong_sl);
                if (spkh_ctslts + txtSl_kh.nValue > tong_sl)
                {
                    ExMessageBox.Show(10010, StartupBase.SysObj, "Sản lượng khấu hao vượt quá tổng sản lượng!");
                    txtSl_kh.Focus();
                    return;
                }
            }
            DialogResult = true;
        }
        private DataRowView _oldItem;
        /// <summary>
        /// Null means a new record is being added.
        /// </summary>
        public DataRowView OldItem
        {
            get
            {
                return _oldItem;
            }
            set
            {
                _oldItem = value;
            }
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The asset lookup only offers rows whose kieu_kh is '2'.
            txtSo_the_ts.FilterAdd = string.Format("kieu_kh = '2'");
            if (!InEditMode.IsEditMode)
            {
                _confirmGridview.ButtonType = 0; // was EnumButtonType.OK
                // Focus is set at background priority so that it runs after the form has finished
                // loading and the OK button can take it.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    (Action)(() => _confirmGridview.pnlButton.btnOk.Focus()));
            }
            else txtSo_the_ts.IsFocus = true;
            txtMa_bpsd.SearchInit();
            // Called directly with a null argument to fill the unit name from the initial value;
            // the handler does not use its event argument.
            txtMa_bpsd_PreviewLostFocus(txtMa_bpsd, null);
        }

        private void txtSo_the_ts_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txt = sender as AutoCompleteTextBox;
            if (txt.RowResult != null)
            {
                // Language "V" reads ten_ts; any other language reads ten_ts2.
                txtTen_ts.Text = txt.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_ts" : "ten_ts2"].ToString();
            }
            else txtTen_ts.Text = "";
        }

        private void txtMa_bpsd_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            AutoCompleteTextBox txt = sender as AutoCompleteTextBox;
            if (txt.RowResult != null)
            {
                txtTen_bpsd.Text = txt.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_bpts" : "ten_bpts2"].ToString();
            }
            else txtTen_bpsd.Text = "";
        }

        private void txtSl_kh_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            // Selects the text only when this box itself holds focus.
            if (!txt.IsFocused)
                return;
            txt.SelectAll();
        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            txt.SelectAll();
        }
    }
}
