/*
 * Print dialog for the voucher selected in the shared transaction data. The constructor works on a
 * copy of StartUpTrans.DsTrans: it adds print-only columns, filters header and detail to the
 * current stt_rec, appends a one-row company table, and then gives the set to GridSearch, which
 * previews, prints or exports the chosen report. Before each print or preview, InsertRowCT numbers
 * the detail lines and pads them with blank rows. The header fields so_lien and ban_sao are set
 * per copy. The print settings row from GetPhIn is the DataContext and is written back with
 * SetPhIn.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using LorlaNor;
using JalroTra;
using SysLib;
using SmReport;
using INCTPXE; // FrmLogin, the re-login asked before a reprint

namespace PersonalIncomeTax
{
    /// <summary>
    /// Interaction logic for frmIn.xaml
    /// </summary>
    public partial class FrmIn : Form
    {
        /// <summary>
        /// Working copy of the transaction data, so the added columns, padding rows and filters
        /// stay off StartUpTrans.DsTrans.
        /// </summary>
        private DataSet dsSource = new DataSet();
        /// <summary>
        /// Minimum number of detail lines a printed voucher shows; it is 1 until the form loads and
        /// then read from DmctInfo.
        /// </summary>
        private int so_dong_in = 1;

        public FrmIn()
        {
            InitializeComponent();

            GridSearch.ReportGroupName = SmVoucherLib.StartUpTrans.CommandInfo["rep_file"].ToString();
            dsSource = SmVoucherLib.StartUpTrans.DsTrans.Copy();

            #region Thêm các cột phục vụ in
            //Table0
            DataColumn coluSoLien = new DataColumn("so_lien", typeof(int));
            // so_lien receives the copy number being printed, so_ct_goc the txtctu0 text and
            // ban_sao the copy mark. The defaults fill these columns for every existing row.
            coluSoLien.DefaultValue = 1;
            dsSource.Tables[0].Columns.Add(coluSoLien);

            DataColumn colSoCtGoc = new DataColumn("so_ct_goc", typeof(int));
            colSoCtGoc.DefaultValue = 0;
            dsSource.Tables[0].Columns.Add(colSoCtGoc);

            DataColumn colSaoBanChinh = new DataColumn("ban_sao", typeof(string));
            colSaoBanChinh.DefaultValue = "";
            dsSource.Tables[0].Columns.Add(colSaoBanChinh);

            //Table1
            DataColumn colTag = new DataColumn("tag", typeof(int));
            // InsertRowCT sets tag to 1 on the blank padding rows it adds, while real detail rows
            // keep 0. stt receives the line number.
            colTag.DefaultValue = 0;
            dsSource.Tables[1].Columns.Add(colTag);

            DataColumn colStt = new DataColumn("stt", typeof(string));
            colStt.DefaultValue = "";
            dsSource.Tables[1].Columns.Add(colStt);
            #endregion
            //Filter ctu selected
            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            // The detail table is filtered on the same stt_rec as the header, which is the first
            // row of DsTrans' header view, so both tables show only that voucher.
            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables.Add(CreateTableInfo().Copy());

            GridSearch.DSource = dsSource;
            GridSearch.ReportPreviewMouseDoubleClick += GridSearch_ReportPreviewMouseDoubleClick;
            
            if (StartUp.IsQLHD)
            {
                BtnInLT.IsEnabled = false;
            }

            if (BindingSysObj.GetOption("M_LAN").ToString().Equals("V"))//button Ki
                btnExport.Content = BindingSysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            else
                btnExport.Content = BindingSysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            Title = LorlaNor.SysFunc.Cat_Dau(Title);
            string Op_M_Lan = JalroTra.StartupBase.SysObj.GetOption("M_VIEW_LT").ToString().Trim();

            // With M_VIEW_LT at 0, column 2 of the button grid collapses, BtnXemLT leaves the tab
            // order and the window shrinks to 750 wide.
            if (Op_M_Lan.Equals("0"))
            {
                frmIn.Width = 750;
                BtnList.ColumnDefinitions[2].Width = new GridLength(0);
                BtnXemLT.IsTabStop = false;
            }
            DataTable phIn = SmVoucherLib.StartUpTrans.GetPhIn();
            // With no saved print settings, a fresh row is made for this voucher type and stt_rec,
            // with so01 starting at 0.
            if (phIn.Rows.Count == 0)
            {
                DataRow drow = phIn.NewRow();
                drow["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
                drow["stt_rec"] = dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                drow["so01"] = 0;
                phIn.Rows.Add(drow);
            }
            // This also runs for the row just added. The copies field so02 defaults to the voucher
            // type's so_lien, or 1 when that is DBNull, and txtlien becomes editable only in this
            // one-row case.
            if (phIn.Rows.Count == 1)
            {
                DataRow drow = phIn.Rows[0];
                drow["so02"] = SmVoucherLib.StartUpTrans.DmctInfo["so_lien"] == DBNull.Value ? 1 : SmVoucherLib.StartUpTrans.DmctInfo["so_lien"];
                txtlien.IsReadOnly = false;
            }
            so_dong_in = Convert.ToInt16(SmVoucherLib.StartUpTrans.DmctInfo["so_dong_in"]);
            // The settings row becomes the form's binding source; the print and preview handlers
            // later save it back with SetPhIn.
            DataContext = phIn;
            txtctu0.Focus();
        }

        /// <summary>
        /// One-row table whose single column defaults to the company name, so the row added here
        /// already holds it for the report.
        /// </summary>
        private DataTable CreateTableInfo()
        {
            DataTable dt = new DataTable();
            dt.TableName = "TableInfo";
            DataColumn col = new DataColumn("M_Ten_CTY", typeof(string));
            col.DefaultValue = JalroTra.StartupBase.SysObj.GetSysVar("M_Ten_CTY").ToString(); 
            dt.Columns.Add(col);
            DataRow dr = dt.NewRow();
            dt.Rows.Add(dr);
            return dt;
        }


        /// <summary>
        /// Pads the detail lines of the voucher in view only once. If any row there already has tag
        /// 1 it does nothing; otherwise it numbers the visible detail rows in stt from 1 and adds
        /// blank rows tagged 1 until the count reaches so_dong_in. For example, 3 detail rows with
        /// so_dong_in 10 give stt 1 to 3 plus 7 blank rows, while 12 rows get no additions. The
        /// filter is then reapplied and the set handed back to GridSearch, so the report sees the
        /// new rows.
        /// </summary>
        private void InsertRowCT(string nd51)
        {
            // ToTable copies only the rows that pass the current filter, so the tag check is made
            // per voucher.
            DataRow[] checkRow = dsSource.Tables[1].DefaultView.ToTable().Select("tag = 1");
            if (checkRow.Count() > 0)
                return;
            string key = dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString();
            int value = 1;
            int count;
            foreach (DataRowView row in dsSource.Tables[1].DefaultView)
            {
                row["stt"] = value;
                value++;
            }
            count = dsSource.Tables[1].DefaultView.Count;
            if (count < so_dong_in)
            {
                for (int i = count; i < so_dong_in; i++)
                {
                    DataRow ro = dsSource.Tables[1].NewRow();
                    ro["stt_rec"] = key;
                    ro["tag"] = 1;
                    dsSource.Tables[1].Rows.Add(ro);
                }
            }
            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + key + "'";
            GridSearch.DSource = dsSource;
        }

        private void BtnIn_Click(object sender, RoutedEventArgs e)
        {
            if (((DataPresenterBase)GridSearch.XGReport).ActiveRecord == null)
                return;
            // Under per-unit licensing, a voucher from another unit is refused before anything
            // prints.
            if(Report.Checker.IsLicByUnit()
                && SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim())
            {
                JalroTra.ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!",
                           MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // With no copy count entered nothing prints, but the form still closes.
            if (txtlien.Value != null)
            {
                DataRowView drv = (((DataPresenterBase)GridSearch.XGReport).ActiveRecord as DataRecord).DataItem as DataRowView;
                string nd51 = drv["nd51"].ToString();
                // Only reports with nd51 set to 1 take part in the printed-count check and the
                // later sl_in update.
                if(nd51 == "1")
                if (SmVoucherLib.StartUpTrans.GetSl_in(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToString().Equals("0"))
                {
                    // Going on needs a Yes and then a successful login in FrmLogin. Either refusal
                    // returns without closing the form.
                    if (ExMessageBox.Show(1310, "Hóa đơn đã được in, có muốn in lại hay không?",
                            MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                        return;
                    FrmLogin frmLogin = new FrmLogin();
                    frmLogin.ShowDialog();
                    if (!frmLogin.IsLogined)
                        return;
                }
                int so_lien = 1;
                int iSoLienDoi;
                int so_lien_in = Convert.ToInt32(SmVoucherLib.StartUpTrans.GetSo_lien((DataRecord)((DataPresenterBase)GridSearch.XGReport).ActiveRecord,
                                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()));
                
                int so_lien_config = 0;
                // so_lien_config is the so_lien value now in the filtered header row. That is 1
                // from the column default unless a print loop has set it, and an unparsable value
                // leaves it 0.
                int.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien"].ToString(), out so_lien_config);
                // When more copies were already recorded than configured, every copy in this run
                // keeps the BẢN SAO mark, because the loop below rewrites ban_sao only in the
                // other case.
                if (so_lien_in > so_lien_config)
                    dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";

                // Passes are the entered copies divided by the report's own so_lien cell, using
                // integer division. Entering 4 with a report of 2 gives 2 passes; entering 3 gives
                // 1.
                iSoLienDoi = Convert.ToInt16(txtlien.Text) / Convert.ToInt16((
                    ((DataPresenterBase)GridSearch.XGReport).ActiveRecord as DataRecord).Cells["so_lien"].Value);
                while (so_lien <= iSoLienDoi)
                {
                    dsSource.Tables[0].DefaultView[0]["so_lien"] = so_lien;
                    if (so_lien_in <= so_lien_config)
                    {
                        // Example with so_lien_in 0 and so_lien_config 1: pass 1 prints without
                        // the mark, while pass 2 and later exceed the configured count and get BẢN
                        // SAO.
                        if (so_lien <= so_lien_in || so_lien > so_lien_config)
                            dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                        else dsSource.Tables[0].DefaultView[0]["ban_sao"] = "";
                    }
                    InsertRowCT(nd51);
                    // Each pass pads the detail lines and prints one run of the report. Later
                    // passes find the tag 1 rows and add none.
                    GridSearch.V_In(1);
                    
                    so_lien++;
                }
                // The printed count is updated only after GridSearch reports success. The fresh
                // sl_in is then copied back into the shared header row.
                if (nd51 == "1" && GridSearch.PrintSuccess)
                {
                    string stt_rec = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                    SmVoucherLib.StartUpTrans.UpdateSl_in(stt_rec, drv["id"].ToString(), txtlien.Text);
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"] = SmVoucherLib.StartUpTrans.GetSl_in(stt_rec);
                }
                SmVoucherLib.StartUpTrans.SetPhIn(DataContext as DataTable);
            }
            Close();
        }

        private void BtnInLT_Click(object sender, RoutedEventArgs e)
        {
            if (((DataPresenterBase)GridSearch.XGReport).ActiveRecord == null)
                return;
            if (!Report.Checker.IsValidUnit2Print(GridSearch.DSource))
            {
                JalroTra.ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!",
                           MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // With M_IN_HOI_CK "1" continuous printing runs only when the user answers Yes;
            // otherwise the form just closes.
            if (StartupBase.SysObj.GetOption("M_IN_HOI_CK").ToString() != "1"
                || ExMessageBox.Show(1315, "Có chắc chắn in tất cả các chứng từ đã được lọc?",
                     MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    int so_lien;
                    List<int> lstso_lien = new List<int>();
                    if (txtlien.Value != null)
                    {
                        // FrmTNCNCDK.iRow is kept so the filters can be put back on that voucher
                        // afterwards. The index applies here because dsSource is a copy of
                        // DsTrans.
                        int current = FrmTNCNCDK.iRow;
                        so_lien = 1;
                        DataRowView drv = (((DataPresenterBase)GridSearch.XGReport).ActiveRecord as DataRecord).DataItem as DataRowView;
                        string nd51 = drv["nd51"].ToString();
                        // The pass count is taken once, from the selected report, and used for all
                        // vouchers.
                        int iSoLienDoi = Convert.ToInt16(txtlien.Text) / Convert.ToInt16((
                                ((DataPresenterBase)GridSearch.XGReport).ActiveRecord as DataRecord).Cells["so_lien"].Value);
                        // Copies form the outer loop and vouchers the inner one, so with 2 passes
                        // every voucher prints copy 1 before any voucher prints copy 2.
                        while (so_lien <= iSoLienDoi)
                        {
                            // Walks header rows from index 1 onward, switching both filters to
                            // each voucher in turn so InsertRowCT and V_In see that voucher alone.
                            for (int i = 1; i < dsSource.Tables[0].Rows.Count; i++)
                            {
                                string stt_rec = dsSource.Tables[0].Rows[i]["stt_rec"].ToString();
                                dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                                dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                                if (so_lien == 1)
                                {
                                    lstso_lien.Add(Convert.ToInt32(SmVoucherLib.StartUpTrans.GetSo_lien((DataRecord)((DataPresenterBase)GridSearch.XGReport).ActiveRecord, stt_rec)));
                                }
                                // Vouchers with status 3 get no print; every other voucher is
                                // padded and printed once per pass.
                                if (dsSource.Tables[0].Rows[i]["status"].ToString() != "3")
                                {
                                    dsSource.Tables[0].DefaultView[0]["so_lien"] = so_lien;
                                    InsertRowCT(nd51);
                                    GridSearch.V_In(1);
                                }
                            }
                            so_lien++;
                        }
                        // Restores the filters to the voucher the form opened on, before the
                        // settings row is saved.
                        dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[current]["stt_rec"].ToString() + "'";
                        dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[current]["stt_rec"].ToString() + "'";
                        SmVoucherLib.StartUpTrans.SetPhIn(DataContext as DataTable);
                    }
                }
            Close();
        }

        private void BtnXem_Click(object sender, RoutedEventArgs e)
        {
            if (((DataPresenterBase)GridSearch.XGReport).ActiveRecord == null)
                return;
            if (Report.Checker.IsLicByUnit()
                && SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim())
            {
                JalroTra.ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!",
                           MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
                View();
        }

        /// <summary>
        /// Shared by the preview button and the report double-click. It marks the voucher as a copy
        /// when GetSo_lien reports any copies, stores the txtctu0 text in so_ct_goc, pads the
        /// detail lines, saves the settings row and shows the preview.
        /// </summary>
        private void View()
        {
            string nd51 = (((((DataPresenterBase)GridSearch.XGReport).ActiveRecord as DataRecord).DataItem as DataRowView)["nd51"]).ToString();
            int so_lien_in = Convert.ToInt32(SmVoucherLib.StartUpTrans.GetSo_lien((DataRecord)((DataPresenterBase)GridSearch.XGReport).ActiveRecord,
                                                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()));
            if (so_lien_in > 0)
                dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
            dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
            InsertRowCT(nd51);
            SmVoucherLib.StartUpTrans.SetPhIn(DataContext as DataTable);
            GridSearch.V_Xem();
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Unlike BtnXem_Click, no unit check runs before this preview.
            View();
        }

        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Export runs only while exactly one header row is in view; otherwise the click does
            // nothing.
            if (dsSource.Tables[0].DefaultView.Count == 1)
            {
                if (Report.Checker.IsLicByUnit()
                    && SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != JalroTra.StartupBase.SysObj.M_ma_dvcs.Trim())
                {
                    JalroTra.ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!",
                               MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else
                {
                    // The file name is built from the header row in view, and this window's handle
                    // is passed along to V_XuatPdf.
                    string file_name = SmVoucherLib.StartUpTrans.GetFileNameExportWithSignature(dsSource.Tables[0].DefaultView[0]);
                    IntPtr windowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                    GridSearch.V_XuatPdf(file_name, windowHandle);
                }
            }
            
        }

        private void BtnXemLT_Click(object sender, RoutedEventArgs e)
        {
            if (((DataPresenterBase)GridSearch.XGReport).ActiveRecord == null)
                return;
            if (!Report.Checker.IsValidUnit2Print(GridSearch.DSource))
            {
                JalroTra.ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!",
                           MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // GridSearch.DSource is swapped for the continuous-preview set from GetDsSourceLT,
                // whose last table receives the sub rows. Afterwards it is put back to the saved
                // reference, so later print and preview calls run on the usual set.
                GridSearch.DSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                DataSet ds = dsSource;
                GridSearch.DSource = StartUp.GetDsSourceLT(GridSearch.DSource);
                GridSearch.InsertSubRowLT(SmVoucherLib.StartUpTrans.Ma_ct, GridSearch.DSource.Tables.Count - 1);
                GridSearch.V_XemLT(SmVoucherLib.StartUpTrans.Ma_ct);
                SmVoucherLib.StartUpTrans.SetPhIn(DataContext as DataTable);
                GridSearch.DSource = ds;
            }
        }
    }
}
