/*
 * Print dialog for the current voucher. The constructor copies the shared transaction DataSet,
 * adds print-only columns (so_lien defaulting to 1 and so_ct_goc defaulting to 0 on the header
 * table, stt on the detail table), filters both tables to the current voucher's stt_rec and hands
 * the copy to GridSearch. Form_Loaded binds DataContext to the saved print settings from
 * StartUpTrans.GetPhIn, creating a default row when none exists. The print, preview, batch print,
 * LT preview and PDF export handlers push the typed so_ct_goc into the copy before calling
 * GridSearch. Print and preview handlers save the settings back with SetPhIn.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using static SmReport.Report;
using SmVoucherLib;

namespace Tncnkdk
{
    public partial class FrmIn
    {

        /// <summary>
        /// Working copy used by the report grid, so added columns and filters stay off
        /// StartUpTrans.DsTrans.
        /// </summary>
        private DataSet dsSource = new DataSet();

        public FrmIn()
        {
            InitializeComponent();
            GridSearch.ReportGroupName = StartUpTrans.CommandInfo["rep_file"].ToString();
            dsSource = StartUpTrans.DsTrans.Copy();

            DataColumn column = new DataColumn("so_lien", typeof(System.Int32) );
            column.DefaultValue = 1;
            dsSource.Tables[0].Columns.Add(column);

            column = new DataColumn("so_ct_goc", typeof(System.Int32) );
            column.DefaultValue = 0;
            dsSource.Tables[0].Columns.Add(column);

            column = new DataColumn("stt", typeof(System.Int32) );
            dsSource.Tables[1].Columns.Add(column);

            // Both tables are filtered by the stt_rec of the first visible header row of the
            // shared set, built by string concatenation.
            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";

            // Detail rows of the filtered view are numbered 1, 2, 3… in view order into the added
            // stt column.
            int stt = 1;
            foreach (DataRowView r in dsSource.Tables[1].DefaultView)
            {
                r["stt"] = stt;
                stt++;
            }

            GridSearch.DSource = dsSource;
            // M_LAN "V" reads the button caption through GetSysVar; any other language uses
            // GetSysVar2.
            if (BindingSysObj.GetOption("M_LAN").ToString().Equals("V"))
            {
                btnExport.Content = BindingSysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            }
            else
            {
                btnExport.Content = BindingSysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Title = SysFunc.Cat_Dau(Title);
                string viewlt = JalroTra.StartupBase.SysObj.GetOption("M_VIEW_LT").ToString().Trim();
                // With M_VIEW_LT "0", the third button column is collapsed, the window is narrowed
                // to 750, and that button is taken out of tab order.
                if (viewlt.Equals("0"))
                {
                    frmIn.Width = 750;
                    BtnList.ColumnDefinitions[2].Width = new GridLength(0);
                    BtnXemLT.IsTabStop = false;
                }

                var dt = StartUpTrans.GetPhIn();
                // A default settings row has so01 0 and so02 taken from DmctInfo so_lien, or 1
                // when that is DBNull.
                if (dt.Rows.Count == 0)
                {
                    DataRow dtRow = dt.NewRow();
                    dtRow["ma_ct"] = StartUpTrans.Ma_ct;
                    dtRow["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                    dtRow["so01"] = 0;
                    dtRow["so02"] = StartUpTrans.DmctInfo["so_lien"] == DBNull.Value ? 1 : StartUpTrans.DmctInfo["so_lien"];
                    dt.Rows.Add(dtRow);
                }
                DataContext = dt;
                txtctu0.Focus();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        /* 
         * Hàm in
         */
        private void BtnIn_Click(object sender, RoutedEventArgs e)
        {
            // When licensing is by unit, the voucher's ma_dvcs must match the logged-in unit or
            // nothing is printed.
            if (Checker.IsLicByUnit())
                if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != StartupBase.SysObj.M_ma_dvcs.Trim())
                {
                    ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            // With no copy count entered nothing is printed, but the window still closes.
            if (txtlien.Value != null)
            {
                dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                if (GridSearch.XGReport.ActiveRecord == null) return;
                // Passes are the requested copies divided by the active template's so_lien,
                // rounded up. Example: txtlien 5 with template so_lien 2 gives ceiling(2.5) = 3
                // passes. A template so_lien of 0 gives an infinite quotient, which
                // Convert.ToInt16 rejects with OverflowException.
                int so_lien = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));
                dsSource.Tables[0].DefaultView[0]["so_lien"] = so_lien;
                for (int lien = 1; lien <= so_lien; lien++)
                {
                    // Each pass rebuilds the sub rows and renumbers stt before printing a single
                    // copy.
                    GridSearch.InsertSubRow(StartUpTrans.Ma_ct, 1);
                    var stt = 1;
                    foreach (DataRowView r in dsSource.Tables[1].DefaultView)
                    {
                        r["stt"] = stt;
                        stt++;
                    }
                    GridSearch.V_In(1);
                }
                StartUpTrans.SetPhIn(DataContext as DataTable);
            }

            Close();
        }

        private void BtnInLT_Click(object sender, RoutedEventArgs e)
        {
            if (!Checker.IsValidUnit2Print(GridSearch.DSource))
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (txtlien.Value != null)
            {
                if (GridSearch.XGReport.ActiveRecord == null) return;
                // With M_IN_HOI_CK 1 the user must confirm; the default button is No.
                if (StartUp.M_IN_HOI_CK == 1)
                {
                    if (ExMessageBox.Show(415, "Có chắc chắn in tất cả các chứng từ đã được lọc ?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
                }
                
                // The selected row index is saved so the shared set's filters can be put back
                // after the batch.
                int no_Row = FrmTncnkdk.iRow;
                dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                int so_lien = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));
                dsSource.Tables[0].DefaultView[0]["so_lien"] = so_lien;
                for (var lien = 1; lien <= so_lien; lien++)
                {
                    // Header rows from index 1 onward are printed one by one, each time
                    // refiltering both copied tables to that row's stt_rec.
                    for (var c = 1; c < StartUpTrans.DsTrans.Tables[0].Rows.Count; c++)
                    {
                        dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[c]["stt_rec"].ToString() + "'";
                        dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[c]["stt_rec"].ToString() + "'";
                        GridSearch.InsertSubRow(StartUpTrans.Ma_ct, 1);
                        var stt = 1;
                        foreach (DataRowView r in dsSource.Tables[1].DefaultView)
                        {
                            r["stt"] = stt;
                            stt++;
                        }
                        GridSearch.V_In(1);
                    }
                }
                StartUpTrans.SetPhIn(DataContext as DataTable);
                // Restores the shared set's filters to the voucher at the saved index.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[no_Row]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[no_Row]["stt_rec"].ToString() + "'";
            }

            Close();
        }   

        /* 
         * Hàm Xem
         */
        private void BtnXem_Click(object sender, RoutedEventArgs e)
        {
            if (Checker.IsLicByUnit())
                if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != StartupBase.SysObj.M_ma_dvcs.Trim())
                {
                    ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            // Preview needs no copy count or active record and does not close the window.
            dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
            GridSearch.InsertSubRow(StartUpTrans.Ma_ct, 1);
            GridSearch.V_Xem();
            StartUpTrans.SetPhIn(DataContext as DataTable);
        }

        /* 
		*  Các hàm đóng của sổ
		*/
        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /* 
        *  Truyền dữ liệu in 
        */

        private void GridSearch_GotFocus(object sender, RoutedEventArgs e)
        {
            // Sub rows are rebuilt whenever the grid gains focus.
            GridSearch.InsertSubRow(StartUpTrans.Ma_ct, 1);
        }

        private void txtctu0_LostFocus(object sender, RoutedEventArgs e)
        {
            // LostFocus also bubbles up from inner elements, so the check makes the code run only
            // once focus has left the whole control. An empty value becomes 0 before it is copied
            // into so_ct_goc.
            if (!txtctu0.IsFocusWithin)
            {
                if (txtctu0.Value.ToString().Equals(""))
                    txtctu0.Value = 0;
                dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Value;
            }

        }

        private void txtlien_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtlien.IsFocusWithin)
            {
                // An empty copy count is turned into 0.
                if (txtlien.Value.ToString().Equals(""))
                    txtlien.Value = 0;
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Export runs only when exactly one header row is visible, and the file name is
            // derived from that row.
            if (dsSource.Tables[0].DefaultView.Count == 1)
            {
                if (Checker.IsLicByUnit())
                    if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != StartupBase.SysObj.M_ma_dvcs.Trim())
                    {
                        ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                string sPath = StartUpTrans.GetFileNameExportWithSignature(dsSource.Tables[0].DefaultView[0]);
                // The window handle is passed to the export call together with the path.
                IntPtr ip = new WindowInteropHelper(this).Handle;
                GridSearch.V_XuatPdf(sPath,ip);
            }
        }

        private void BtnXemLT_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null) return;
            if (!Checker.IsValidUnit2Print(GridSearch.DSource))
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // so_ct_goc is written to GridSearch.DSource, the grid's current data set. DSource is
            // then swapped for the LT set for this preview and set back to dsSource afterwards.
            GridSearch.DSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
            var tempDs = dsSource;
            GridSearch.DSource = StartUp.GetDsSourceLT(GridSearch.DSource);
            GridSearch.InsertSubRowLT(StartUpTrans.Ma_ct, GridSearch.DSource.Tables.Count - 1);
            GridSearch.V_XemLT(StartUpTrans.Ma_ct);
            StartUpTrans.SetPhIn(DataContext as DataTable);
            GridSearch.DSource = tempDs;
        }       
    }
}
