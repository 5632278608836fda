/*
 * Collects report filter input (a year, a period range within 1 to 12, a unit code, a type filter
 * and a report template), checks it, and hands the report a condition string plus year and period
 * properties. On OK, CheckValid reads the year and periods and stops at the first bad input. Only
 * when every check passes is the window hidden, the condition built and the report started. Both
 * condition builders double single quotes in user text.
 */
using System;
using System.Windows;
using JalroTra;
using SmReport;

namespace Glbkpbdk
{
    public partial class FrmFilter
    {
        #region Field

        public bool isClosed = true;

        /// <summary>
        /// Filled from the inputs by CheckValid on each OK click.
        /// </summary>
        int kyBatDau = 0;
        int kyKetThuc = 0;
        int nam = 0;

        /// <summary>
        /// Passed unchanged to StartUp.CallReport on each successful OK.
        /// </summary>
        public bool isFirstLoad = true; 

        #endregion

        public FrmFilter()
        {
            InitializeComponent();

        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            //Load mac dinh ky Bắt Đầu = ky Kết thúc

            txtMonthTo.Value = txtMonthFrom.Value;
            // In both condition builders, "*" adds no loai_pb clause.
            txtLoaiPb.Text = "*";
            
            TxtYear.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // The template choice is converted to a number before being passed to CallReport.
                int mauBaoCao = Convert.ToInt16(cbmau_bc.Value);
                string loaiPb = txtLoaiPb.Text.Trim();
                // Hide keeps the window and its entered values alive instead of closing it.
                this.Hide();
                string v_condition = GetConditionV2(loaiPb);
                // The report gets the year and period range as raw text, separate from the
                // condition string.
                Report.Properties["M_NAM"] = TxtYear.Text;
                Report.Properties["M_KY1"] = txtMonthFrom.Text;
                Report.Properties["M_KY2"] = txtMonthTo.Text;
                
                StartUp.CallReport(isFirstLoad, v_condition, mauBaoCao);
            }
            // Runs on every OK click, whether or not validation passed.
            isClosed = false;
        }

        public string GetCondition(int nam, int kyBatDau, int kyKetThuc)
        {
            string condition = " 1=1 ";
            // The unit code matches as a prefix; doubling quotes keeps the entered text inside the
            // SQL string literal.
            if (!string.IsNullOrEmpty(txtMa_dvcs.Text.Trim())) condition += " AND ma_dvcs like '" + txtMa_dvcs.Text.Trim().Replace("'", "''") + "%'";

            // Periods are compared as month ordinals (year * 12 + period). For year 2024, periods
            // 3 to 5, a row matches when it starts at or before 2024*12+3 = 24291 and ends at or
            // after 2024*12+5 = 24293.
            condition += " and nam_bd * 12 + ky_bd <= " + string.Format("{0} * 12 + {1}", nam, kyBatDau);
            condition += " and nam_kt * 12 + ky_kt >= " + string.Format("{0} * 12 + {1}", nam, kyKetThuc);

            string loaiPb = txtLoaiPb.Text.Trim();
            if (loaiPb != "*")
            {
                condition += " AND loai_pb = '" + loaiPb.Replace("'", "''") + "'";
            }

            return condition;
        }

        public string GetConditionV2(string loaiPb)
        {
            // For example, loaiPb "A" gives " 1=1 and loai_pb = 'A' and" and "*" gives " 1=1 and";
            // both results end with "and".
            string condition = " 1=1 and";
            
            if (loaiPb != "*")
            {
                // A null type is treated as empty.
                condition += " loai_pb = '" + (loaiPb ?? "").Replace("'", "''") + "' and";
            }

            return condition;
        }

        private bool CheckValid()
        {
            kyBatDau = Sys.Data.ToInt(txtMonthFrom.Value);
            kyKetThuc = Sys.Data.ToInt(txtMonthTo.Value);
            nam = Sys.Data.ToInt(TxtYear.Value);
            // Each failure shows a message, moves focus to the bad field and returns. The year
            // must lie between 1900 and 2070 inclusive.
            if (nam < 1900 || nam > 2070)
            {
                ExMessageBox.Show(110, "Năm không hợp lệ!");
                TxtYear.Focus();
                return false;
            }
            else
            {
                // True when a period lies outside 1..12.
                Func<int, bool> Check = (ky) => { return ky < 1 || ky > 12; };
                if (Check(kyBatDau))
                {
                    ExMessageBox.Show(3001, "Hiệu lực từ kỳ không hợp lệ!");
                    txtMonthFrom.Focus();
                    return false;
                }
                else if (Check(kyKetThuc) || kyKetThuc < kyBatDau)
                {
                    ExMessageBox.Show(3001, "Hiệu lực đến kỳ không hợp lệ!");
                    txtMonthTo.Focus();
                    return false;
                }
                else if (!txtMa_dvcs.CheckLostFocus())
                {
                    ExMessageBox.Show(302, "Chưa vào mã đơn vị cơ sở!");
                    txtMa_dvcs.SetFocus();
                    return false;
                }
                return true;
            }
        }

        private void txttk_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
        }

        private void txtghi_no_co_LostFocus(object sender, RoutedEventArgs e)
        {
            // A blank type field reverts to the "*" wildcard, so leaving it empty means no type
            // filter.
            if (txtLoaiPb.Text.Trim() == "") txtLoaiPb.Text = "*";
        }

        private void cbloai_bc_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtTK_du_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
        }

        private void txtMa_qs_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void Txt_GotFocus(object sender, RoutedEventArgs e)
        {
            // The hard cast throws if this handler is attached to any other control type.
            // Selecting all lets typing replace the whole value.
            var textBox = (JalroTra.NumericTextBox)sender;
            if (textBox.IsInEditMode) textBox.SelectAll();
        }
    }
}
