/*
 * A filter dialog that checks a date range and turns its inputs into an SQL condition string for a
 * voucher listing. On OK, it validates both dates and puts a one-row header table into
 * StartUp.DataSourceReport. It then builds the condition with GetFilter, hides itself and passes
 * dates, condition and txtPS to StartUp.CallGridVouchers. Form_Loaded must run first, because
 * GetFilter reads GridSearch, which that method points at the v_GLBK1_2 table.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using JalroTra;
using LorlaNor;
using SmErrorLib;
using SmReport;

namespace GLBK1_2
{
    public partial class FrmLoc : FormFilter
    {
        public FrmLoc()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            // GetFilter calls BindingSysObj to read the so_ct column length, so it must be set
            // here before any filter is built.
            this.BindingSysObj = JalroTra.StartupBase.SysObj;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            TxtStartDateTime.Focus();
            GridSearch.SysObj = JalroTra.StartupBase.SysObj;
            GridSearch.tableList = "v_GLBK1_2";
            txtPS.Value = StartUp.Parameter; // Phat sinh tai khoan
            txtTK.SearchInit();
            // Called directly with a null event argument so that lblTenTk shows the name for
            // whatever account txtTK starts with; the handler never reads its event argument.
            txtTK_PreviewLostFocus(txtTK,null);
        }

        /// <summary>
        /// Returning true for a XamComboEditor lets Enter move focus off combo editors as well; all
        /// other senders keep the base behaviour.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamComboEditor) return true;
            return base.IsEnterToPassObject(sender);
        }

        public bool isFirstLoad = true;

        public string GetFilter()
        {
            int intFieldLength = this.BindingSysObj.GetDatabaseFieldLength("so_ct");
            // The fragment starts with " and 1=1" so each optional clause can simply append " and
            // ..." and the caller can put the whole string after its own condition.
            string filter = " and 1=1";

            if (!string.IsNullOrEmpty(txtStartNumberVouchers.Text))
            {
                // The value is padded on the left with spaces to the so_ct column length before
                // comparing, e.g. with length 12, "15" becomes ten spaces then "15". Quotes are
                // doubled before the value is placed in the literal.
                filter += " and a.so_ct >= '" + txtStartNumberVouchers.Text.Trim().PadLeft(intFieldLength,' ').Replace("'", "''") + "'";
            }

            if (!string.IsNullOrEmpty(txtEndNumberVouchers.Text))
            {
                filter += " and a.so_ct <= '" + txtEndNumberVouchers.Text.Trim().PadLeft(intFieldLength, ' ').Replace("'", "''") + "'";
            }

            // StartUp.Ps is updated on every call, even when txtPS is empty.
            StartUp.Ps = txtPS.Text.Trim();
            if (!string.IsNullOrEmpty(txtPS.Text)) 
            {
                // Only "1" (Ps_no columns non-zero) and "2" (Ps_co columns non-zero) add a
                // condition; "*", which txtPS_LostFocus puts in an empty box, adds none.
                if (txtPS.Text.Equals("1")) 
                {
                    filter += " and (Ps_no <> 0 OR Ps_no_nt <> 0)";
                }
                else if (txtPS.Text.Equals("2")) 
                {
                    filter += " and (Ps_co <> 0 OR Ps_co_nt <> 0)";
                }
            }

            if (!string.IsNullOrEmpty(txtTK.Text))
            {
                // txtTK may hold several accounts separated by commas, matched through dbo.InList
                // with ',' as separator.
                filter += "  AND dbo.InList(a.tk,  '" + txtTK.Text.Replace("'", "''") + "', ',') = 1";
            }

            if (!string.IsNullOrEmpty(txtMa_dvcs.Text))
            {
                // LIKE is used, so wildcards typed in txtMa_dvcs take effect.
                filter += "  AND a.ma_dvcs LIKE '" + txtMa_dvcs.Text.Replace("'", "''") + "'";
            }

            // _GenerateSQLString must run before arrStrFilter is read. The Replace adds the "a."
            // alias to the first column after each "and ( ".
            this.GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!String.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    filter += " and " + GridSearch.arrStrFilter[0].Replace("and ( ", "and ( a.");
                }
            }


            return filter;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {

                // Each check shows a message with its own code, focuses the bad editor and returns
                // before any report data is changed.
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(10, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }

                if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(15, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                if (TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
                {
                    ExMessageBox.Show(20, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
                {
                    ExMessageBox.Show(25, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                // The casts are reached only after null and DBNull were ruled out above; equal
                // start and end dates pass.
                if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(35, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    TxtEndDateTime.SelectAll();
                    return;
                }
                StartUp.DataSourceReport.Tables.Clear();
                StartUp.DataSourceReport.Tables.Clear();

                // The header columns are untyped, so every value is stored as a string, including
                // the dates as they are shown in the editors.
                DataTable infoTable = new DataTable("tbInfo");
                infoTable.Columns.Add("StartDateTime");
                infoTable.Columns.Add("EndDateTime");
                infoTable.Columns.Add("Ma_nt0");
                infoTable.Columns.Add("ps");

                infoTable.Columns.Add("M_IP_TIEN");
                infoTable.Columns.Add("M_IP_TIEN_NT");
                string M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
                string M_IP_TIEN_NT = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();

                infoTable.Rows.Add(TxtStartDateTime.Text, TxtEndDateTime.Text, StartupBase.SysObj.GetOption("M_MA_NT0").ToString(), txtPS.Text, M_IP_TIEN, M_IP_TIEN_NT);
                StartUp.DataSourceReport.Tables.Add(infoTable);

                String Sqlwhere = this.GetFilter();
                // The filter is built before the form hides; any exception in this handler goes to
                // ErrorLog.CatchMessage.
                this.Hide();
                bool isLoadConso = true;
                    StartUp.CallGridVouchers(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, Sqlwhere, isLoadConso, txtPS.Text);
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        private void txtPS_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box becomes "*", which GetFilter treats as no restriction.
            if(string.IsNullOrEmpty( txtPS.Text)) txtPS.Value="*";
        }

        private void txtTK_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtTK.Text.Trim()) && txtTK.RowResult != null)
            {
                // The trimmed M_LAN is compared without regard to case: "V" selects ten_tk, any
                // other value selects ten_tk2. An empty txtTK or a missing RowResult clears the
                // label.
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTenTk.Text = txtTK.RowResult["ten_tk"].ToString();
                }
                else
                {
                    lblTenTk.Text = txtTK.RowResult["ten_tk2"].ToString();
                }
            }
            else lblTenTk.Text = "";
        }

        private void frmGLBK1_2_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
    }
}
