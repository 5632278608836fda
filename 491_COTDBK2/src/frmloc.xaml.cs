/*
 * Filter dialog for the StartUp report. OK checks the date range and that ma_nx codes were
 * entered, stores the range as "tbInfo" in StartUp.DataSourceReport, builds the SQL condition with
 * GetFilter, hides itself and calls StartUp.CallGridVouchers. isFirstLoad starts true and is set
 * false by StartUp's Ctrl+L handler, so a later OK rebinds the existing grid and replaces tbInfo.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using SmErrorLib;
using JalroTra;

namespace COTDBK2
{
    /// <summary>
    /// Interaction logic for frmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        /// <summary>
        /// Also decides whether OK must remove an earlier tbInfo before it adds a new one.
        /// </summary>
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            BindingSysObj = JalroTra.StartupBase.SysObj;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtKieuBc.Focus();
            // GridSearch builds its extra conditions against the view v_ct70.
            GridSearch.SysObj = JalroTra.StartupBase.SysObj;
            GridSearch.tableList = "v_ct70"; 
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Combo editors always count as Enter-passing; every other sender follows the base
            // rule.
            if (sender is Infragistics.Windows.Editors.XamComboEditor)
                return true;
            else
                return base.IsEnterToPassObject(sender);
        }

        /// <summary>
        /// hàm này sử dụng để tạo ra chuỗi điều kiện sẽ được truyền vào biến @filter của procedure đã cho
        /// vd : and ma_nx = 'A'
        /// </summary>
        /// <returns></returns>
        public string GetFilter()
        {
            // Starts with " and 1=1" so that each clause can begin with " and". E.g. account
            // "A,B", unit "01" and cbNoCo 1 give " and 1=1 and dbo.InList(ma_nx,'A,B', ',') = 1
            // and ma_dvcs like '01%' and nxt = 1".
            string filter = " and 1=1";
            if (!string.IsNullOrEmpty(txtAccount.Text.Trim()))
            {
                // Single quotes in user text are doubled before being placed inside SQL string
                // literals.
                filter += " and dbo.InList(ma_nx,'" + txtAccount.Text.Replace("'", "''") + "', ',') = 1";
            }
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                filter += " and ma_dvcs like '" + txtMaDVCS.Text.Replace("'", "''") + "%'";
            }
            // cbNoCo must hold integer text; txtNoCo_LostFocus puts "1" into it when it is left
            // blank.
            filter += " and nxt = " + int.Parse(cbNoCo.Value.ToString()).ToString();

            // Only the first generated condition is used, and only when it is not empty.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    filter += " and " + GridSearch.arrStrFilter[0];
                }
            }

            return filter;
        }

        //Function này sử dụng để gọi tới procedure đã cho, có thể điều chỉnh cho phù hợp với nhu cầu
        //và hiển thị dữ liệu xuống grid.
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checks run in order and stop at the first failure, showing its numbered
                // message and focusing the field involved.
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(3735, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                    TxtStartDateTime.Focus();
                    return;
                }

                if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(3740, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                    TxtEndDateTime.Focus();
                    return;
                }

                if (TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
                {
                    ExMessageBox.Show(3745, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                    TxtStartDateTime.Focus();
                    return;

                }
                if (TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
                {
                    ExMessageBox.Show(3750, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                    TxtEndDateTime.Focus();
                    return;
                }
                if (((DateTime)TxtStartDateTime.Value) > ((DateTime)TxtEndDateTime.Value))
                {
                    ExMessageBox.Show(3760, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                    TxtEndDateTime.Focus();
                    return;
                }

                // A ma_nx code is required even though GetFilter would accept an empty one.
                if ((string.IsNullOrEmpty(txtAccount.Text.Trim())))
                {
                    ExMessageBox.Show(3580, StartupBase.SysObj, "Chưa vào mã nhập xuất!");
                    txtAccount.Focus();
                    return;
                }

                //Neu đã lọc thì remove
                if (!isFirstLoad)
                    StartUp.DataSourceReport.Tables.Remove("tbInfo");


                DataTable tbInfo = new DataTable("tbInfo");
                tbInfo.Columns.Add("StartDate", typeof(DateTime));
                tbInfo.Columns.Add("EndDate", typeof(DateTime));
                tbInfo.Rows.Add(TxtStartDateTime.Value, TxtEndDateTime.Value);
                StartUp.DataSourceReport.Tables.Add(tbInfo);

                string filter = GetFilter();
                // Hidden before the call, because on the first load CallGridVouchers shows the
                // browse modally. The form stays alive for Ctrl+L.
                this.Hide();

                bool KindReport = true;
                if (cbMauBaoCao2.Value.ToString().Equals("1"))
                    KindReport = false;

                StartUp.CallGridVouchers(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, filter, cbNoCo.Value, txtKieuBc.Value.ToString(), KindReport);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void frmCOTDBK2_KeyDown(object sender, KeyEventArgs e)
        {
            // After Ctrl+L has attached StartUp's Closing handler, this only hides the form while
            // the browse is still open.
            if (e.Key == Key.Escape)
                // ESC to close this form
                this.Close();

        }

        private void txtNoCo_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty selector becomes "1", which keeps int.Parse in GetFilter working.
            if (string.IsNullOrEmpty(cbNoCo.Text.Trim()))
                cbNoCo.Text = "1";
        }
    }
}
