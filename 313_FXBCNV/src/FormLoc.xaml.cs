/*
 * Filter dialog that collects year, period, a beginning/end-of-period flag, a report template, a
 * unit-code prefix and the grid search conditions, then passes them to StartUp.CallReport. After a
 * valid confirm it hides rather than closes, so the browse window can show it again. On a reopen
 * isFirstLoad is false and the same call refreshes the existing browse instead of creating a new
 * one. The public fields keep the last confirmed values so StartUp can re-run the report from
 * them. GetStringAdvance turns the unit prefix and grid filter into a WHERE fragment, and moves
 * any ma_bpcc condition into txtBpTS.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using FXBCNV.Properties;
using LorlaNor;
using SmReport;

namespace FXBCNV
{
    /// <summary>
    /// Interaction logic for FormLoc.xaml
    /// </summary>
    public partial class FormLoc : FormFilter
    {
        // Properties
        
        /// <summary>
        /// Năm lập báo cáo
        /// </summary>
        public int mNam;
        /// <summary>
        /// Đầu kỳ - cuối kỳ
        /// </summary>
        public int mDauCuoi;
        /// <summary>
        /// Kỳ lập báo cáo
        /// </summary>
        public int mKy;
        private int _nammax;

        /// <summary>
        /// Mẫu báo cáo
        /// </summary>
        public int mMauBC;

        /// <summary>
        /// Lần đầu
        /// </summary>
        public bool isFirstLoad = true;

        public FormLoc()
        {
            InitializeComponent();
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid search reads the shared view name so its filter columns match the report
            // source.
            GridSearch.tableList = StartUp.sqlTableView;
            var now = new DateTime();
            now = DateTime.Now;
            txtNam.Text = now.Year.ToString();
            txtKy.Text = StartupBase.SysObj.GetSysVar("M_THANG1").ToString();
            txtDauCuoiKy.Text = "2";
            // The LostFocus handlers are called directly with null arguments only to reuse their
            // defaulting. txtNam must already be set, because txtKy_LostFocus parses it to compute
            // the period range.
            txtDauCuoiKy_LostFocus(null, null);
            txtKy_LostFocus(null, null);
            txtNam.Focus();
        }


        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            decimal namValue;
            // The year must parse and lie within 1900–2078 inclusive; otherwise the form stays
            // open with focus on the year.
            if (!decimal.TryParse(txtNam.Text, out namValue) || namValue < 1900 || namValue > 2078)
            {
                ExMessageBox.Show(135, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Focus();
            }
            else
            {
                this.mMauBC = System.Convert.ToInt16(this.cbMauBaoCao.Value);
                // Only template 0 goes on to the report; any other value shows a message and
                // returns to the template box.
                if (this.mMauBC != 0)
                {
                    ExMessageBox.Show(140, StartupBase.SysObj, "Mẫu báo cáo ngoại tệ chưa có!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    cbMauBaoCao.Focus();
                }
                else
                {
                    // The filter SQL is regenerated and pending grid edits are committed first, so
                    // GetStringAdvance reads the current arrStrFilter.
                    GridSearch._GenerateSQLString();
                    GridSearch.GrdSearch.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndAcceptChanges);

                    // Hidden instead of closed so the browse window can reopen this same instance
                    // with its values intact.
                    Hide();

                    mNam = int.Parse(txtNam.Text);
                    mKy = int.Parse(txtKy.Text);
                    mDauCuoi = int.Parse(txtDauCuoiKy.Text);
                    // Writing the period back to M_THANG1 makes it the default the next time the
                    // form loads.
                    StartupBase.SysObj.SetSysvar("M_THANG1", mKy);

                    string advance = GetStringAdvance();

                    Report.Properties["M_NAM"] = txtNam.Value;
                    Report.Properties["M_KY"] = txtKy.Value;
                    // On the first load CallReport shows the browse modally, so this call returns
                    // only after the browse closes.
                    StartUp.CallReport(isFirstLoad, mNam, mKy, mDauCuoi, txtBpTS.Text.Trim(), txtKieuBc.Value.ToString(),advance, this.mMauBC);
                }
            }
        }

        //GenerateString advanceFilter

        public string GetStringAdvance()
        {
            // Seeding with "1=1" lets every later condition be appended with AND. For example, a
            // unit text A'B gives "1=1 AND ma_dvcs like 'A''B%'", with quotes doubled.
            string advance = "1=1";
            if (!string.IsNullOrEmpty(txtMa_dvcs.Text))
                advance +=    " AND ma_dvcs like '" + txtMa_dvcs.Text.Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                // Tách chuối
                string strcondition = GridSearch.arrStrFilter[0];
                // The first filter string is split on " AND" so that each condition can be
                // inspected separately.
                string[] split = strcondition.Split(new string[] { " AND" }, StringSplitOptions.None);
                // lấy mã bộ phận - // lấy giá trị cho text box bộ phận
                for (int i = 0; i < split.Length; i++)
                {
                    string s = split[i];
                    if (s.Contains("ma_bpcc "))
                    {
                        // The code starts after the first quote and drops the last two characters.
                        // For the piece "ma_bpcc = 'BP01%'" (length 17, first quote at 10), this
                        // takes 4 characters from 11, giving BP01.
                        string ma_bpcc = s.Substring(s.IndexOf("'") + 1, s.Length - s.IndexOf("'") - 3);
                        txtBpTS.Text = ma_bpcc;
                        // The department condition is neutralised here because the department
                        // travels as its own ma_bpcc parameter instead.
                        split[i] = "1=1";
                    }
                }
                // The remaining pieces are rejoined with " AND". For example, "a=1 AND ma_bpcc =
                // 'X%'" becomes "1=1 and a=1 AND 1=1".
                advance += " and " + string.Join(" AND ", split);
            }
            return advance;
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            // Once the browse is open, Close is cancelled by StartUp's Closing handler and the
            // form only hides.
            if (e.Key.Equals(Key.Escape))
                Close();
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }

        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtKy.SelectAll();
        }

        private void txtDauCuoiKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtDauCuoiKy.SelectAll();
        }

        /// <summary>
        /// An empty period falls back to the current month. Only values 1–12 refresh the label with
        /// that period's start and end dates, and other numbers leave the label unchanged.
        /// </summary>
        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtKy.Text.Trim().ToString()))
            {
                txtKy.Text = DateTime.Now.Month.ToString();
            }
           
                if (int.Parse(txtKy.Text.Trim()) > 0 && int.Parse(txtKy.Text.Trim()) < 13)
                {
                    DateTime dttungay = LorlaNor.NgayTC.StartOfPeriod(int.Parse(txtNam.Text.ToString()), int.Parse(txtKy.Text.Trim()));
                    DateTime dtdenngay = LorlaNor.NgayTC.EndOfPeriod(int.Parse(txtNam.Text.ToString()), int.Parse(txtKy.Text.Trim()));
                    lblKyDes.Text = string.Format("{0} -> {1}", dttungay.ToShortDateString(), dtdenngay.ToShortDateString());
                }
           
        }

        private void txtNam_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key ==Key.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// An empty flag defaults to 2. CreateTableInfo treats 1 as beginning of period and any
        /// other value as end of period.
        /// </summary>
        private void txtDauCuoiKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtDauCuoiKy.Text.Trim()))
                txtDauCuoiKy.Text = "2";
        }

        private void txtBpTS_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The name comes from the lookup's selected row: ten_bpts when the language is "V",
            // ten_bpts2 otherwise. It is cleared when nothing is selected.
            if (txtBpTS.RowResult != null)
            {
                if (StartupBase.M_LAN.ToUpper().Equals("V"))
                    txtten_Bpts.Text = txtBpTS.RowResult["ten_bpts"].ToString();
                else
                    txtten_Bpts.Text = txtBpTS.RowResult["ten_bpts2"].ToString();
            }
            else
                txtten_Bpts.Text = "";
        }

    
    }
}
