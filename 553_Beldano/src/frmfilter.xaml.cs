/*
 * Gathers three codes through lookup boxes, each one narrowing the next, and on OK opens a report
 * filtered by them. Leaving the first box resets the lookup filters of the second and third from
 * the text typed so far, and leaving the second resets the third. Leaving any box also fills its
 * name label. On OK, the codes become a where-clause and a status is read from the first row of
 * the bound DataTable. Both are passed to StartUp.CallReport, but only after all three boxes pass
 * validation and the window has closed.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DalnoLio;
using SysLib;
using SmReport4;
using LorlaNor;

namespace Beldano
{
    public partial class FrmFilter : SmReport4.FormFilter
    {

        public bool isFirstLoad = true;
        /// <summary>
        /// Set true when this window closes, and also set by the LocRport cancel handler through
        /// StartUp._Form, so it records that the filter step was abandoned or finished.
        /// </summary>
        public bool iscloseWindow = false;
        public FrmFilter()
        {
            InitializeComponent();
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is set at Background priority so it runs after the window has finished loading
            // rather than during Loaded.
            Dispatcher.BeginInvoke(DispatcherPriority.Background,
                     (Action)(() =>
                     {
                         txtma_hoc_phan.IsFocus = true;
                     }));
            // Offers only codes that have at least one row in dmcauhoilt.
            txtma_hoc_phan.Filter = "exists(select * from dmcauhoilt a where v_dmhocphan.ma_hoc_phan = a.ma_hoc_phan)";
        }

        protected override void OnClosing( System.ComponentModel.CancelEventArgs e)
        {
            iscloseWindow = true;
            base.OnClosing(e);
        }


        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            string filter = GetStringAdvance();
            // Assumes the DataContext is a DataTable with at least one row whose status column
            // holds a boxed int; otherwise the cast or the index throws.
            int status = (int)(base.DataContext as DataTable).Rows[0]["status"];
            // The window is closed before the report call, so the report does not run with this
            // dialog still open.
            if (CheckValid())
            {
                this.Close();
                StartUp.CallReport(filter,status);                
            }

        }

        /// <summary>
        /// Starts from "1=1" so every condition can be appended with AND, and an empty box adds
        /// nothing. Single quotes are doubled, so ma_hoc_phan A'B gives "1=1 AND ma_hoc_phan =
        /// 'A''B'".
        /// </summary>
        public string GetStringAdvance()
        {
            string filter = "1=1";
            if (!string.IsNullOrEmpty(txtma_hoc_phan.Text.Trim()))
                filter = filter + " AND ma_hoc_phan = '" + txtma_hoc_phan.Text.Trim().Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtma_chu_de.Text.Trim()))
                filter = filter + " AND ma_chu_de = '" + txtma_chu_de.Text.Trim().Replace("'", "''") + "'";
            if(!string.IsNullOrEmpty(txtma_bac.Text.Trim()))
                filter = filter + " AND ma_bac = '" + txtma_bac.Text.Trim().Replace("'", "''") + "'";
            return filter;
        }

        /// <summary>
        /// Checks the boxes in screen order and stops at the first empty one, showing its numbered
        /// message and moving focus there, so at most one message appears per OK.
        /// </summary>
        private bool CheckValid()
        {
            bool bResult = true;

            if (bResult)
                if (string.IsNullOrEmpty(txtma_hoc_phan.Text.Trim()))
                {
                    ExMessageBox.Show(2490, "Học phần không được để trống!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    bResult = false;
                    txtma_hoc_phan.IsFocus = true;
                }
            if (bResult)
                if (string.IsNullOrEmpty(txtma_chu_de.Text.Trim()))
                {
                    ExMessageBox.Show(2495, "Nhóm nghiệp vụ không được để trống!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    bResult = false;
                    txtma_chu_de.IsFocus = true;
                }
            if (bResult)
                if (string.IsNullOrEmpty(txtma_bac.Text.Trim()))
                {
                    ExMessageBox.Show(2505, "Bậc không được để trống!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    bResult = false;
                    txtma_bac.IsFocus = true;
                }
            return bResult;
        }

        private void txtma_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtma_hoc_phan_LostFocus(object sender, RoutedEventArgs e)
        {
            // A null RowResult means no match, so the name is cleared. Otherwise M_LAN "V" takes
            // ten_hoc_phan and any other value takes ten_hoc_phan2.
            if (txtma_hoc_phan.RowResult == null) txtten_hoc_phan.Text =  ""; else txtten_hoc_phan.Text = StartupBase.M_LAN.Equals("V") ? txtma_hoc_phan.RowResult["ten_hoc_phan"].ToString() : txtma_hoc_phan.RowResult["ten_hoc_phan2"].ToString();
            txtma_chu_de.Filter = "exists(select 1 from dmcauhoilt a where v_dmchude.ma_chu_de = a.ma_chu_de AND dbo.v_dmchude.ma_hoc_phan = a.ma_hoc_phan AND a.ma_hoc_phan = '" + txtma_hoc_phan.Text.Trim().Replace("'", "''") + "')";

            // The bac filter is rebuilt here too, because it depends on the hoc_phan code as well
            // as on the current chu_de text.
            txtma_bac.Filter = "exists(select 1 from dmcauhoilt a where v_dmbac.ma_bac = a.ma_bac AND a.ma_chu_de = '" + txtma_chu_de.Text.Trim().Replace("'", "''") + "' AND a.ma_hoc_phan = '" + txtma_hoc_phan.Text.Trim().Replace("'", "''") + "')";
        }

        private void txtma_chu_de_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtma_chu_de.RowResult == null) txtten_chu_de.Text =  ""; else txtten_chu_de.Text = StartupBase.M_LAN.Equals("V") ? txtma_chu_de.RowResult["ten_chu_de"].ToString() : txtma_chu_de.RowResult["ten_chu_de2"].ToString();

            // Keeps the bac lookup limited to rows in dmcauhoilt matching both the chu_de and the
            // hoc_phan currently typed.
            txtma_bac.Filter = "exists(select 1 from dmcauhoilt a where v_dmbac.ma_bac = a.ma_bac AND a.ma_chu_de = '" + txtma_chu_de.Text.Trim().Replace("'", "''") + "' AND a.ma_hoc_phan = '" + txtma_hoc_phan.Text.Trim().Replace("'", "''") + "')";
        }

        private void txtma_bac_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtma_bac.RowResult == null) txtten_bac.Text =  ""; else txtten_bac.Text = StartupBase.M_LAN.Equals("V") ? txtma_bac.RowResult["ten_bac"].ToString() : txtma_bac.RowResult["ten_bac2"].ToString();
        }
    }
}
