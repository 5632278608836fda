/*
 * Lets the user pick a report layout in a grid and print, preview or export to PDF either the
 * current voucher or every voucher in the shared transaction data. The constructor copies that
 * data, adds print-only columns, filters the copy's views to the current record and numbers its
 * detail lines before giving it to the grid. Form_Loaded binds a one-row settings table (so01 to
 * so03, signing date, creator) as DataContext. Each output action first validates the date, reads
 * so_dong_in from txtso_dong and stores the settings through SetPhIn. It then picks one of three
 * data paths: the continuous layout through LoadDsSourceLT, a "VcIn" group layout loaded by
 * GetPhieuht, or the form's own dsSource.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Interop;
using System.Windows.Forms;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmReport;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Infragistics.Windows.Editors;

namespace Poctpn3
{
    /// <summary>
    /// Interaction logic for FrmIn.xaml
    /// </summary>
    public partial class FrmIn : JalroTra.Form
    {
        /// <summary>
        /// Working copy of the transaction data. The grid reads it after construction, and the
        /// print handlers re-filter its views for each record they output.
        /// </summary>
        DataSet dsSource = new DataSet();
        /// <summary>
        /// Row count passed to InsertSubRow and InsertSubRowLT and stored as so03. It starts from
        /// DmctInfo and is replaced by txtso_dong before every output.
        /// </summary>
        private int so_dong_in = 1;
       
        public FrmIn()
        {
            InitializeComponent();
            // Convert.ToInt16 throws if so_dong_in is DBNull or outside the Int16 range, so the
            // form fails to construct in that case.
            so_dong_in = Convert.ToInt16(SmVoucherLib.StartUpTrans.DmctInfo["so_dong_in"]);
            GridSearch.ReportGroupName = SmVoucherLib.StartUpTrans.CommandInfo["rep_file"].ToString();
            // Any language code other than "V" gets the English title.
            if (SmVoucherLib.StartUpTrans.M_LAN != "V")
                Title = "Report form list";

            // Activating a record toggles BtnXemLT, a double-click previews through BtnXem_Click,
            // and the design event makes sure the data source has the fields layouts bind to.
            GridSearch.XGReport.RecordActivated += XGReport_RecordActivated;
            GridSearch.ReportPreviewMouseDoubleClick += new SmReport.ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
            GridSearch.PrepairDesignDsSource += GridSearch_PrepairDesignDsSource;
            // Only Loai_ngay_ky "0" leaves the signing date editable; the other codes have the
            // date filled in by Form_Loaded.
            if (SmVoucherLib.StartUpTrans.Loai_ngay_ky != "0")
                txtNgay_ky.IsEnabled = false;

            string M_VIEW_LT = Sys.Option["M_VIEW_LT"].ToString().Trim();
            // With M_VIEW_LT "0", the continuous-preview button is hidden by giving its grid
            // column zero width. The window shrinks by the button width plus 12, and the button
            // leaves the tab order.
            if (M_VIEW_LT.Equals("0"))
            {
                this.Width -= this.BtnXemLT.Width + 12;
                Grid bt = this.BtnXemLT.Parent as Grid;
                int index = Grid.GetColumn(this.BtnXemLT);
                bt.ColumnDefinitions[index].Width = new GridLength(0);
                this.BtnXemLT.IsTabStop = false;
            }

            // Copy duplicates both schema and rows, so the columns added below and the per-row
            // edits made while printing do not reach DsTrans.
            dsSource = SmVoucherLib.StartUpTrans.DsTrans.Copy();
            StartUp.GetDmnt(dsSource);
            // Every header row gets so_lien defaulting to 1 and so_ct_goc defaulting to 0. The
            // print handlers overwrite both for the current record from txtlien and txtctu0.
            DataColumn dt = new DataColumn("so_lien", typeof(int));
            dt.DefaultValue = 1;
            dsSource.Tables[0].Columns.Add(dt);
            dt = new DataColumn("so_ct_goc", typeof(int));
            dt.DefaultValue = 0;
            dsSource.Tables[0].Columns.Add(dt);
 
            // The detail table gains ma_nx, copied from the header, and stt, a line number. The
            // loop below fills both.
            dt = new DataColumn("ma_nx", typeof(string));
            dt.DefaultValue = "";
            dsSource.Tables[1].Columns.Add(dt);
            dt = new DataColumn("stt", typeof(int));
            dsSource.Tables[1].Columns.Add(dt);

            // All three views are filtered to the stt_rec of the first visible header row in
            // DsTrans, which is the voucher currently shown there. Detail lines are sorted by
            // stt_rec0.
            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
            dsSource.Tables[2].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            // Table 2 may have no row for this voucher, so so_ct0 is trimmed only when one exists.
            if (dsSource.Tables[2].DefaultView.Count > 0)
                dsSource.Tables[2].DefaultView[0]["so_ct0"] = dsSource.Tables[2].DefaultView[0]["so_ct0"].ToString().Trim();

            // Visible detail rows are numbered 1, 2, 3 and so on, in stt_rec0 order.
            int stt = 1;

            foreach (DataRowView dr in dsSource.Tables[1].DefaultView)
            {
                // When the header's ma_gd contains a '2' or a '5' anywhere (for example "2" or
                // "15"), each detail line prints tien_tt in place of tien.
                if (dsSource.Tables[0].DefaultView[0]["ma_gd"].ToString().IndexOfAny(new char[] { '2', '5' }) >= 0)
                    dr["tien"] = dr["tien_tt"];
                dr["ma_nx"] = dsSource.Tables[0].DefaultView[0]["ma_nx"].ToString();
                dr["stt"] = stt;
                stt++;
            }

            // The set is assigned only after its columns, filters and numbering are ready, so the
            // grid sees the prepared data.
            GridSearch.DSource = dsSource;

            // The export caption comes from M_EXPORT_SIGN: GetSysVar for language "V", GetSysVar2
            // otherwise.
            if (SmVoucherLib.StartUpTrans.M_LAN.Equals("V"))
            {
                btnExport.Content = StartupBase.SysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            }
            else btnExport.Content = StartupBase.SysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
        }

        /// <summary>
        /// Loads the settings table for the current voucher, creating its row with defaults when
        /// GetPhIn returns none, sets the signing date and binds the table. UpdateToPhin_Inlt then
        /// adds settings for the other vouchers. Any exception goes to ErrorLog and is not
        /// rethrown, so the window still opens.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Title = LorlaNor.SysFunc.Cat_Dau(Title);


                DataTable dtPhin = SmVoucherLib.StartUpTrans.GetPhIn();
                DataRow drPhin = null;
                if (dtPhin.Rows.Count == 0)
                {
                    drPhin = dtPhin.NewRow();
                    SmVoucherLib.StartUpTrans.UpdateDefaultPhIn(drPhin);
                    drPhin["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
                    drPhin["stt_rec"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();

                    drPhin["so01"] = 0;
                    // A DBNull so_lien in DmctInfo falls back to 1; any other value is stored as
                    // it stands.
                    drPhin["so02"] = SmVoucherLib.StartUpTrans.DmctInfo["so_lien"] == DBNull.Value ? 1 : SmVoucherLib.StartUpTrans.DmctInfo["so_lien"];
                    drPhin["so03"] = so_dong_in;
                    dtPhin.Rows.Add(drPhin);
                }

                // Whether the row was fetched or just added, row 0 is the one that gets the date
                // and is bound.
                drPhin = dtPhin.Rows[0];
                // "1" takes ngay_lct, "2" takes ngay_ct and "3" takes today's date. "0" and any
                // other code leave the loaded value, which the user can edit.
                switch (SmVoucherLib.StartUpTrans.Loai_ngay_ky)
                {
                    case "1":
                        {
                            drPhin["ngay_ky_phieu"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_lct"];
                            break;
                        }
                    case "2":
                        {
                            drPhin["ngay_ky_phieu"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                            break;
                        }
                    case "3":
                        {
                            drPhin["ngay_ky_phieu"] = DateTime.Now.Date;
                            break;
                        }
                }
                // The controls bind to dtPhin, and the output handlers later pass this same table
                // back to SetPhIn and UpdateFromPhIn through DataContext.
                DataContext = dtPhin;
                UpdateToPhin_Inlt();
                txtctu0.Focus();
                    
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Adds a PhinInfo row for each DsTrans header row whose trimmed stt_rec is non-blank and
        /// not yet present in PhinInfo, so multi-voucher printing has settings for every voucher.
        /// It walks the table rows, not the filtered view. Defaults match Form_Loaded, but the
        /// signing date comes from each row's own ngay_lct or ngay_ct. Example: DsTrans holds A, B
        /// and C and PhinInfo holds only A, so rows for B and C are merged in.
        /// </summary>
        private void UpdateToPhin_Inlt()
        {
            string[] columns = { "stt_rec", "ma_ct", "so01", "so02", "so03", "nguoi_lap_phieu", "ngay_ky_phieu" };
                DataRow[] query = (from x in SmVoucherLib.StartUpTrans.DsTrans.Tables[0].AsEnumerable()
                            where x["stt_rec"].ToString().Trim() != ""
                                && !SmVoucherLib.StartUpTrans.PhinInfo.Rows.Cast<DataRow>().Any(y => x["stt_rec"].ToString().Trim() == y["stt_rec"].ToString().Trim())
                            select x).Select(x =>
                            {
                                DataRow drTarget = SmVoucherLib.StartUpTrans.PhinInfo.NewRow();
                                foreach (string column in columns)
                                {
                                    switch (column)
                                    {
                                        case "stt_rec":
                                            drTarget[column] = x[column];
                                            break;
                                        case "ma_ct":
                                            drTarget[column] = SmVoucherLib.StartUpTrans.Ma_ct;
                                            break;
                                        case "so01":
                                            drTarget[column] = 0;
                                            break;
                                        case "so02":
                                            drTarget[column] = SmVoucherLib.StartUpTrans.DmctInfo["so_lien"] == DBNull.Value ? 1 : SmVoucherLib.StartUpTrans.DmctInfo["so_lien"];
                                            break;
                                        case "so03":
                                            drTarget[column] = so_dong_in;
                                            break;
                                        case "ngay_ky_phieu":
                                            #region Kỳ
                                            switch (SmVoucherLib.StartUpTrans.Loai_ngay_ky)
                                            {
                                                case "1":
                                                    {
                                                        drTarget["ngay_ky_phieu"] = x["ngay_lct"];
                                                        break;
                                                    }
                                                case "2":
                                                    {
                                                        drTarget["ngay_ky_phieu"] = x["ngay_ct"];
                                                        break;
                                                    }
                                                case "3":
                                                    {
                                                        drTarget["ngay_ky_phieu"] = DateTime.Now.Date;
                                                        break;
                                                    }
                                            }
                                            #endregion
                                            break;
                                        case "nguoi_lap_phieu":
                                            // The creator is filled with Sys.User.Comment only
                                            // when the current user is flagged La_nguoi_lap_phieu;
                                            // otherwise the column stays DBNull.
                                            if (Sys.User.La_nguoi_lap_phieu)
                                                drTarget["nguoi_lap_phieu"] = Sys.User.Comment;
                                            break;
                                    }
                                }
                                return drTarget;
                            }).ToArray();
                // CopyToDataTable throws on an empty sequence, so the merge runs only when at
                // least one row was built.
                if (query.Count() > 0)
                {
                    // MissingSchemaAction.Ignore drops any incoming column PhinInfo lacks instead
                    // of adding it to PhinInfo's schema.
                    SmVoucherLib.StartUpTrans.PhinInfo.Merge(query.CopyToDataTable(), false, MissingSchemaAction.Ignore);
                }
            
        }
        /// <summary>
        /// Runs when the grid asks for a design-time data source. It gives DSource a table1 and the
        /// signing-date and creator columns, so layouts can bind these fields even when no
        /// continuous data has been loaded. Every add is guarded, so repeated calls change nothing.
        /// </summary>
        void GridSearch_PrepairDesignDsSource(object sender, EventArgs e)
        {
            DataSet dsTempHT = StartUp.GetDsSourceLT(SmVoucherLib.StartUpTrans.DsTrans.Clone(), "NONE");

            // Builds the continuous schema from a clone of DsTrans, which has no rows. It makes
            // sure the grid source has every table1 column, adding only missing names with their types.
            if (!GridSearch.DSource.Tables.Contains("table1"))
                GridSearch.DSource.Tables.Add(dsTempHT.Tables["table1"].Clone());
            else
            {
                foreach (DataColumn dc in dsTempHT.Tables["table1"].Columns)
                {
                    if (!GridSearch.DSource.Tables["table1"].Columns.Contains(dc.ColumnName))
                        GridSearch.DSource.Tables["table1"].Columns.Add(dc.ColumnName, dc.DataType);
                }
            }

            // ngay_ky_phieu is added as DateTime and nguoi_lap_phieu as the default string column,
            // on both table1 and the header table. This lets single-voucher and continuous layouts
            // bind the same names.
            if (!GridSearch.DSource.Tables["table1"].Columns.Contains("ngay_ky_phieu"))
                GridSearch.DSource.Tables["table1"].Columns.Add("ngay_ky_phieu", typeof(DateTime));
            if (!GridSearch.DSource.Tables["table1"].Columns.Contains("nguoi_lap_phieu"))
                GridSearch.DSource.Tables["table1"].Columns.Add("nguoi_lap_phieu");

            if (!GridSearch.DSource.Tables[0].Columns.Contains("ngay_ky_phieu"))
                GridSearch.DSource.Tables[0].Columns.Add("ngay_ky_phieu", typeof(DateTime));
            if (!GridSearch.DSource.Tables[0].Columns.Contains("nguoi_lap_phieu"))
                GridSearch.DSource.Tables[0].Columns.Add("nguoi_lap_phieu");
        }

        void GridSearch_ReportPreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // BtnXem_Click does not read its arguments, so passing nulls is enough.
            BtnXem_Click(null, null);
        }

        #region EventHandler
        private void XGReport_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            // Group and header records are ignored. For a layout data row, BtnXemLT is enabled
            // only when is_rptlt converts to 1.
            if (GridSearch.XGReport.ActiveRecord == null || GridSearch.XGReport.ActiveRecord.RecordType != RecordType.DataRecord)
                return;
            DataRowView drv = ((DataRecord)(GridSearch.XGReport.ActiveRecord)).DataItem as DataRowView;
            BtnXemLT.IsEnabled = Sys.Data.ToInt(drv["is_rptlt"]) == 1;
        }
        /// <summary>
        /// Prints the current voucher with the chosen layout and closes the window. An active
        /// layout and a valid date are required.
        /// </summary>
        private void BtnIn_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null) return;

            if (!CheckValid()) return;

            so_dong_in = (int)txtso_dong.nValue;
            SmVoucherLib.StartUpTrans.SetPhIn(DataContext as DataTable);
            string stt_rec = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();

            // With the continuous layout selected, only this voucher's stt_rec is passed, so the
            // continuous data set holds one voucher.
            if (GridSearch.IsSelectedInlt)
            {
                LoadDsSourceLT(stt_rec);
                GridSearch.V_In(1);
                Close();
            }
            else if (IsPhieuht())
            {
                // A "VcIn" layout prints from GetPhieuht data. An empty result gets one blank,
                // accepted row so the layout still has a record to render.
                GridSearch.DSource = StartUp.GetPhieuht(stt_rec);
                if (GridSearch.DSource.Tables[0].Rows.Count == 0)
                {
                    GridSearch.DSource.Tables[0].Rows.Add(GridSearch.DSource.Tables[0].NewRow());
                    GridSearch.DSource.Tables[0].AcceptChanges();
                }
                GridSearch.InsertSubRow(GridSearch.DSource.Tables[0], so_dong_in);
                SmVoucherLib.StartUpTrans.UpdateFromPhIn(SmVoucherLib.StartUpTrans.PhinInfo, GridSearch.DSource.Tables[0]);
                GridSearch.V_In(1);
                Close();
            }
            else
            {
                // When txtlien has no value nothing is printed, but the window still closes.
                if (txtlien.Value != null)
                {
                    SmVoucherLib.StartUpTrans.UpdateFromPhIn(DataContext as DataTable, dsSource.Tables[0].DefaultView[0].Row);
                    dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                    int I = 1;
                    // nTo = ceiling(typed copy count / layout so_lien). For example, 5 with a
                    // layout so_lien of 2 gives 3 passes, and 4 with 2 gives 2. A layout so_lien
                    // of 0 yields infinity or NaN, and Convert.ToInt16 throws.
                    int nTo = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));
                    // The header keeps the count the user typed, while nTo only sets how many
                    // times V_In runs.
                    dsSource.Tables[0].DefaultView[0]["so_lien"] = Convert.ToInt16(txtlien.Text.ToString());

                    while (I <= nTo)
                    {
                        GridSearch.InsertSubRow(dsSource.Tables[1], so_dong_in);
                        GridSearch.V_In(1);
                        I++;
                    }
                }
                Close();
            }
        }

        /// <summary>
        /// Prints every voucher in DsTrans after an optional confirmation, which is asked when
        /// StartUp.M_IN_HOI_CK is 1. Every branch closes the window except the "VcIn" loop, which
        /// returns and leaves it open.
        /// </summary>
        private void BtnInLT_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null) return;

            if (!CheckValid()) return;

            if (StartUp.M_IN_HOI_CK == 1)
            {
                if (ExMessageBox.Show(340, "Có chắc chắn in tất cả các chứng từ đã được lọc ?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return;
            }

            so_dong_in = (int)txtso_dong.nValue;
            SmVoucherLib.StartUpTrans.SetPhIn(DataContext as DataTable);
            if (GridSearch.IsSelectedInlt)
            {
                // In continuous mode, GetSttList over DsTrans supplies the voucher list, and
                // everything goes out as one V_In job.
                LoadDsSourceLT(StartUp.GetSttList(SmVoucherLib.StartUpTrans.DsTrans));
                GridSearch.V_In(1);
                Close();
            }
            else
            {
                if (txtlien.Value != null)
                {
                    if (IsPhieuht())
                    {
                        // The grid's data set is saved and restored around the loop, because each
                        // voucher replaces DSource with its own GetPhieuht result.
                        DataSet dsTemp = GridSearch.DSource;
                        for (int i = 1; i < dsSource.Tables[0].Rows.Count; i++)
                        {
                            GridSearch.DSource = StartUp.GetPhieuht(dsSource.Tables[0].Rows[i]["stt_rec"].ToString());
                            SmVoucherLib.StartUpTrans.UpdateFromPhIn(SmVoucherLib.StartUpTrans.PhinInfo, GridSearch.DSource.Tables[0]);
                            if (GridSearch.DSource.Tables[0].Rows.Count == 0)
                            {
                                GridSearch.DSource.Tables[0].Rows.Add(GridSearch.DSource.Tables[0].NewRow());
                                GridSearch.DSource.Tables[0].AcceptChanges();
                            }
                            GridSearch.V_In(1);
                        }
                        GridSearch.DSource = dsTemp;
                        return;
                    }
                    else
                    {
                        SmVoucherLib.StartUpTrans.UpdateFromPhIn(SmVoucherLib.StartUpTrans.PhinInfo, GridSearch.DSource.Tables[0]);
                        // FrmPoctpn3.iRow is kept so the shared DsTrans views can be pointed back
                        // to the caller's current voucher after the loop.
                        int initialRow = FrmPoctpn3.iRow;
                        int I = 1;
                        int nTo = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));
                        // Every header row gets the same so_ct_goc from txtctu0, and AcceptChanges
                        // marks these edits as unchanged.
                        for (int i = 0; i < dsSource.Tables[0].Rows.Count; i++)
                            dsSource.Tables[0].Rows[i]["so_ct_goc"] = txtctu0.Text;
                        dsSource.Tables[0].AcceptChanges();
                        // Here so_lien on the current view row holds the pass count nTo, not the
                        // typed number.
                        dsSource.Tables[0].DefaultView[0]["so_lien"] = nTo;
                        // For each header row, the views are re-filtered to that voucher on every
                        // pass. stt is renumbered only on detail lines with a non-blank ma_vt, so
                        // blank lines keep their earlier number.
                        for (int R1 = 1; R1 < SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count; R1++)
                        {
                            I = 1;
                            while (I <= nTo)
                            {
                                dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[R1]["stt_rec"].ToString() + "'";
                                dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[R1]["stt_rec"].ToString() + "'";
                                dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
                                dsSource.Tables[2].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[R1]["stt_rec"].ToString() + "'";
                                int stt = 1;
                                foreach (DataRowView dr in dsSource.Tables[1].DefaultView)
                                {
                                    if (!String.IsNullOrEmpty(dr["ma_vt"].ToString().Trim()))
                                    {
                                        dr["stt"] = stt;
                                        stt++;
                                    }
                                }
                                GridSearch.InsertSubRow(dsSource.Tables[1], so_dong_in);
                                GridSearch.V_In(1);
                                I++;
                            }
                        }
                        // DsTrans views are filtered back to the row at initialRow, so
                        // DefaultView[0] again returns the caller's voucher. The views of dsSource
                        // stay on the last voucher printed.
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[initialRow]["stt_rec"].ToString() + "'";
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[initialRow]["stt_rec"].ToString() + "'";
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[initialRow]["stt_rec"].ToString() + "'";
                    }
                }
                Close();
            }
        }

        /// <summary>
        /// Previews without closing the window, using the same three branches as BtnIn_Click but
        /// one V_Xem call. The copy count in txtlien is not used.
        /// </summary>
        private void BtnXem_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null) return;

            if (!CheckValid()) return;

            so_dong_in = (int)txtso_dong.nValue;
            SmVoucherLib.StartUpTrans.SetPhIn(DataContext as DataTable);
            string stt_rec = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            if (GridSearch.IsSelectedInlt)
            {
                LoadDsSourceLT(stt_rec);
                GridSearch.V_Xem();
            }
            else
                if (IsPhieuht())
                {
                    GridSearch.DSource = StartUp.GetPhieuht(stt_rec);
                    if (GridSearch.DSource.Tables[0].Rows.Count == 0)
                    {
                        GridSearch.DSource.Tables[0].Rows.Add(GridSearch.DSource.Tables[0].NewRow());
                        GridSearch.DSource.Tables[0].AcceptChanges();
                    }
                    GridSearch.InsertSubRow(GridSearch.DSource.Tables[0], so_dong_in);
                    SmVoucherLib.StartUpTrans.UpdateFromPhIn(SmVoucherLib.StartUpTrans.PhinInfo, GridSearch.DSource.Tables[0]);
                    GridSearch.V_Xem();
                }
                else
                {
                    // On the own-data path, so_ct_goc is set and the detail lines are padded
                    // before the bound settings are copied into the current header row.
                    dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                    GridSearch.InsertSubRow(dsSource.Tables[1], so_dong_in);
                    SmVoucherLib.StartUpTrans.UpdateFromPhIn(DataContext as DataTable, dsSource.Tables[0].DefaultView[0].Row);
                    GridSearch.V_Xem();
                }
        }

        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        #endregion

        private void txtctu0_LostFocus(object sender, RoutedEventArgs e)
        {
            // Runs only once focus has left the editor completely. An empty entry becomes 0 and is
            // written to so_ct_goc of the current header row.
            if (!txtctu0.IsFocusWithin)
            {
                if (Convert.ToString(txtctu0.Value) == "") txtctu0.Value = 0;
                dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Value;
            }
        }

        private void GridSearch_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        private void txtlien_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtlien.IsFocusWithin)
            {
                // An emptied copy count is reset to 0 once focus has fully left the editor.
                if (txtlien.Text.ToString() == "") txtlien.Value = 0;
            }
        }

        /// <summary>
        /// Exports the current voucher to a PDF whose default file name
        /// GetFileNameExportWithSignature builds from the current header row. The window handle is
        /// handed to the grid's export call, and the window closes afterwards.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null) return;

            if (!CheckValid()) return;

            IntPtr handle = new WindowInteropHelper(this).Handle;
            string filePathNameDefault = SmVoucherLib.StartUpTrans.GetFileNameExportWithSignature(dsSource.Tables[0].DefaultView[0]);

            string stt_rec = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();

            so_dong_in = (int)txtso_dong.nValue;
            SmVoucherLib.StartUpTrans.SetPhIn(DataContext as DataTable);
            if (GridSearch.IsSelectedInlt)
            {
                LoadDsSourceLT(stt_rec);
                GridSearch.V_XuatPdf(filePathNameDefault, handle);
                Close();
            }
            else
            {
                if (IsPhieuht())
                {
                    GridSearch.DSource = StartUp.GetPhieuht(stt_rec);
                    if (GridSearch.DSource.Tables[0].Rows.Count == 0)
                    {
                        GridSearch.DSource.Tables[0].Rows.Add(GridSearch.DSource.Tables[0].NewRow());
                        GridSearch.DSource.Tables[0].AcceptChanges();
                    }
                    GridSearch.InsertSubRow(GridSearch.DSource.Tables[0], so_dong_in);
                    SmVoucherLib.StartUpTrans.UpdateFromPhIn(SmVoucherLib.StartUpTrans.PhinInfo, GridSearch.DSource.Tables[0]);
                    GridSearch.V_XuatPdf(filePathNameDefault, handle);
                    Close();
                }
                else
                {
                    SmVoucherLib.StartUpTrans.UpdateFromPhIn(DataContext as DataTable, dsSource.Tables[0].DefaultView[0].Row);
                    // On the own-data path, the export runs only when the header view shows
                    // exactly one row; otherwise the window just closes.
                    if (dsSource.Tables[0].DefaultView.Count == 1)
                        GridSearch.V_XuatPdf(filePathNameDefault, handle);
                    Close();
                }
            }
        }
        #region [f_PDF_LT]
        /// <summary>
        /// Joins ngay_ct as eight digits (yyyyMMdd), trimmed ma_qs and trimmed so_ct with
        /// underscores, then passes the result to DeleteSpecialCharacter. A DBNull or non-date
        /// ngay_ct makes Convert.ToDateTime throw.
        /// </summary>
        public string GetFilePDFName(DataRow dr)
        {
            string filePDFName = "";
            filePDFName = string.Format("{0}_{1}_{2}", Convert.ToDateTime(dr["ngay_ct"]).ToString("yyyyMMdd"), dr["ma_qs"].ToString().Trim(), dr["so_ct"].ToString().Trim());

            return LorlaNor.SysFunc.DeleteSpecialCharacter(StartupBase.SysObj,filePDFName);
        }

        private void btnPDF_lt_Click(object sender, RoutedEventArgs e)
        {
            ExportPDT_LT();
        }

        /// <summary>
        /// Writes one PDF per header row into a folder the user picks, naming each file with
        /// GetFilePDFName and skipping rows whose status is "3". When anything was exported, it
        /// offers to open the folder. The window closes in every case.
        /// </summary>
        public void ExportPDT_LT()
        {
            if (GridSearch.XGReport.ActiveRecord == null) return;

            if (!CheckValid()) return;

            so_dong_in = (int)txtso_dong.nValue;
            SmVoucherLib.StartUpTrans.SetPhIn(DataContext as DataTable);
            bool iExport = false;
            string folderPath = "";
            IntPtr handle = new WindowInteropHelper(this).Handle;

            DataRowView drv = ((DataRecord)(GridSearch.XGReport.ActiveRecord)).DataItem as DataRowView;

            // The export runs only when a folder is chosen and, with M_IN_HOI_CK "1", the user
            // answers Yes. Otherwise iExport stays false and the dialog just closes.
            {
                if (JalroTra.Sys.Option.M_IN_HOI_CK != "1" || JalroTra.ExMessageBox.Show(4002, "Có chắc chắn xuất PDF tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    using (var folderBrowserDialog = new FolderBrowserDialog())
                    {
                        folderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;
                        DialogResult result = folderBrowserDialog.ShowDialog();
                        if (result == System.Windows.Forms.DialogResult.OK)
                        {
                            // Settings from PhinInfo are copied into the grid's header table once,
                            // before the loop.
                            SmVoucherLib.StartUpTrans.UpdateFromPhIn(SmVoucherLib.StartUpTrans.PhinInfo, GridSearch.DSource.Tables[0]);
                            folderPath = folderBrowserDialog.SelectedPath;
                            for (int stt_rec = 1; stt_rec < dsSource.Tables[0].Rows.Count; stt_rec++)
                            {
                                if (dsSource.Tables[0].Rows[stt_rec]["status"].ToString() != "3")
                                {
                                    string sttRec = dsSource.Tables[0].Rows[stt_rec]["stt_rec"].ToString();

                                    string fileName = GetFilePDFName(dsSource.Tables[0].Rows[stt_rec]);
                                    if (GridSearch.IsSelectedInlt)
                                    {
                                        // In continuous mode, each voucher is loaded separately
                                        // and written to its own file.
                                        LoadDsSourceLT(sttRec);
                                        GridSearch.V_XuatPdf_LT(folderPath, fileName, handle);
                                    }
                                    else if (txtlien.Value != null)
                                    {
                                        int initialRow = FrmPoctpn3.iRow;
                                        int I = 1;
                                        // The pass count is worked out the same way as in
                                        // BtnIn_Click: ceiling of the typed count divided by the
                                        // layout's so_lien.
                                        int nTo = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value)));
                                        dsSource.Tables[0].DefaultView[0]["so_lien"] = I;
                                        I = 1;
                                        // Each pass re-filters the views to this voucher and pads
                                        // its detail lines. stt is renumbered in stt_rec0 order,
                                        // and a line with stt_rec0 "999" gets DBNull but still
                                        // uses up a number. Example: 001, 002, 999 gives 1, 2 and
                                        // null.
                                        while (I <= nTo)
                                        {
                                            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[stt_rec]["stt_rec"].ToString() + "'";
                                            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[stt_rec]["stt_rec"].ToString() + "'";
                                            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
                                            dsSource.Tables[2].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[stt_rec]["stt_rec"].ToString() + "'";
                                            GridSearch.InsertSubRow(dsSource.Tables[1], so_dong_in);

                                            int sttPHT_NPT = 1;
                                            foreach (DataRowView dr in dsSource.Tables[1].DefaultView)
                                            {
                                                if (dr["stt_rec0"].ToString() == "999")
                                                    dr["stt"] = DBNull.Value;
                                                else
                                                    dr["stt"] = sttPHT_NPT;
                                                sttPHT_NPT++;
                                            }
                                            I++;
                                        }

                                        // The grid's data set is saved and restored after the file
                                        // is written, because a "VcIn" layout swaps in GetPhieuht
                                        // data. The blank-row guard applies to whichever set is
                                        // active, and the file is written once per voucher, after
                                        // all passes.
                                        DataSet dsTemp = GridSearch.DSource;
                                        if (IsPhieuht())
                                        GridSearch.DSource = StartUp.GetPhieuht(sttRec);
                                        if (GridSearch.DSource.Tables[0].Rows.Count == 0)
                                        {
                                            GridSearch.DSource.Tables[0].Rows.Add(GridSearch.DSource.Tables[0].NewRow());
                                            GridSearch.DSource.Tables[0].AcceptChanges();
                                        }
                                        GridSearch.V_XuatPdf_LT(folderPath, fileName, handle);
                                        GridSearch.DSource = dsTemp;
                                    }
                                }

                            }
                            iExport = true;
                        }
                    }
                }
            }
            if (iExport)
            {
                if (JalroTra.ExMessageBox.Show(3901, "Chương trình đã thực hiện xong, có muốn mở thư mục chứa tệp PDF?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    Process.Start(folderPath);
            }
            Close();
        }
        #endregion

        /// <summary>
        /// True when the active layout row's trimmed nhom_bc is exactly "VcIn" (case-sensitive). It
        /// casts ActiveRecord to DataRecord without checks, so callers test ActiveRecord for null
        /// first.
        /// </summary>
        private bool IsPhieuht()
        {
            DataRecord dr = (DataRecord)GridSearch.XGReport.ActiveRecord;
            DataRowView drv = dr.DataItem as DataRowView;
            string groupName = drv["nhom_bc"].ToString().Trim();
            return groupName == "VcIn"; 
        }

        protected override void OnClosed(EventArgs e)
        {
        }

        #region [BtnXemLT_Click()]
        /// <summary>
        /// Previews all vouchers of DsTrans in continuous form, whichever layout mode is selected,
        /// and leaves the window open.
        /// </summary>
        private void BtnXemLT_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null) return;
            if (!CheckValid()) return;

            so_dong_in = (int)txtso_dong.nValue;
            SmVoucherLib.StartUpTrans.SetPhIn(DataContext as DataTable);

            LoadDsSourceLT(StartUp.GetSttList(SmVoucherLib.StartUpTrans.DsTrans));
            GridSearch.V_XemLT(SmVoucherLib.StartUpTrans.Ma_ct);
        }

        /// <summary>
        /// Replaces DSource with a data set covering the vouchers in sttlist. "VcIn" layouts build
        /// it from DsTrans through GetDsSourceHTLT. Other layouts first write so_ct_goc into the
        /// current header row and then build from the current DSource, so the result depends on
        /// what DSource holds. InsertSubRowLT gets the index Tables.Count - 2 (2 when there are
        /// four tables). The PhinInfo settings are then copied into table1.
        /// </summary>
        private void LoadDsSourceLT(string sttlist)
        {
            // Lap phieu lien tuc
            if (IsPhieuht())
            {
                GridSearch.DSource = StartUp.GetDsSourceHTLT(SmVoucherLib.StartUpTrans.DsTrans, sttlist);
                GridSearch.InsertSubRowLT(SmVoucherLib.StartUpTrans.Ma_ct, GridSearch.DSource.Tables.Count - 2, so_dong_in);
                SmVoucherLib.StartUpTrans.UpdateFromPhIn(SmVoucherLib.StartUpTrans.PhinInfo, GridSearch.DSource.Tables["table1"], "", true);
            }
            else
            {
                GridSearch.DSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
                GridSearch.DSource = StartUp.GetDsSourceLT(GridSearch.DSource, sttlist);
                GridSearch.InsertSubRowLT(SmVoucherLib.StartUpTrans.Ma_ct, GridSearch.DSource.Tables.Count - 2, so_dong_in);
                SmVoucherLib.StartUpTrans.UpdateFromPhIn(SmVoucherLib.StartUpTrans.PhinInfo, GridSearch.DSource.Tables["table1"], "", true);
            }
        }
        #endregion

        /// <summary>
        /// Every output action calls this first. It checks only the signing date editor, shows a
        /// message and returns false when that value is invalid.
        /// </summary>
        private bool CheckValid()
        {
            if (txtNgay_ky.IsValueValid == false)
            {
                ExMessageBox.Show(2024, "Ngày ký không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                return false;

            }

            return true;
        }
    }
}
