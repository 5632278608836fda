// Stays a copy of 050_POCTPNB's FrmIn: it reads this part's StartUp (GetDmnt, GetSttList, GetDsSourceLT) and FrmInctpng.iRow.
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.Editors;
using SmErrorLib;
using LorlaNor;
using SmVcLib4;
using ZalsaNex;
using DalnoLio;
using SmReport4;
using static SmReport.Report;
using System.Resources;
using SmWeb;

namespace Inctpng
{
    public partial class FrmIn : DalnoLio.Form
    {
        /// <summary>
        /// Working copy of the transaction data. Discount replacement, extra columns and view
        /// filters are applied here so that StartUpTrans.DsTrans keeps its original amounts.
        /// </summary>
        DataSet dsSource = new DataSet();
        /// <summary>
        /// Number of blank lines to add to the voucher body. Every print, preview and export
        /// handler re-reads it from txtso_dong before running.
        /// </summary>
        int so_dong_in = 1;

        /// <summary>
        /// Builds dsSource from StartUpTrans.DsTrans, narrows it to the first voucher in DsTrans's
        /// current view, and numbers that voucher's item lines.
        /// StartUpTrans.DsTrans.Tables[0].DefaultView must hold at least one row.
        /// </summary>
        public FrmIn()
        {
            InitializeComponent();

            // Convert.ToInt16 throws if so_dong_in is outside the Int16 range.
            this.so_dong_in = Convert.ToInt16(StartUpTrans.DmctInfo["so_dong_in"]);
            this.GridSearch.ReportGroupName = StartUpTrans.CommandInfo["rep_file"].ToString();
            this.GridSearch.XGReport.RecordActivated += new EventHandler<RecordActivatedEventArgs>(XGReport_RecordActivated);
            GridSearch.ReportPreviewMouseDoubleClick += new ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
            this.GridSearch.PrepairDesignDsSource += new EventHandler(this.GridSearch_PrepairDesignDsSource);
            // The signing date can be typed only when Loai_ngay_ky is "0". Other values fill
            // ngay_ky_phieu in Form_Loaded and UpdateToPhin_Inlt.
            if (StartUpTrans.Loai_ngay_ky != "0") this.txtNgay_ky.IsEnabled = false;
            string m_view_lt = Sys.Option["M_VIEW_LT"].ToString().Trim();
            if (m_view_lt.Equals("0"))
            {
                // When M_VIEW_LT is "0", continuous preview is hidden. The window shrinks by the
                // button width plus 12, the button's column collapses to zero width, and the
                // button leaves the tab order so it cannot be reached while invisible.
                this.Width -= this.BtnXemLT.Width + 12;
                (this.BtnXemLT.Parent as Grid).ColumnDefinitions[Grid.GetColumn(BtnXemLT)].Width = new GridLength(0);
                this.BtnXemLT.IsTabStop = false;
            }

            // Tạo dsSource từ DsTrans. Lọc chỉ những chứng từ cần xuất thôi
            this.dsSource = StartUpTrans.DsTrans.Copy();
            // This must run before the columns below are added and before the filters are set. It
            // works on every row of the copy, so all vouchers carry post-discount amounts.
            UpdateTienSauck(dsSource);

            // Cập nhật các trường danh mục
            StartUp.GetDmnt(this.dsSource);

            DataColumn col = new DataColumn("so_lien", typeof(int));
            col.DefaultValue = 1;
            // so_lien defaults to 1, so a new master row counts as one copy until a print handler
            // overwrites it.
            dsSource.Tables[0].Columns.Add(col);

            // Thêm trường số chứng từ gốc ( số chứng từ đưa vào từ phiếu in )

            col = new DataColumn("so_ct_goc", typeof(int));
            // so_ct_goc is an int column. Values written to it later (txtctu0.Text, txtctu0.Value)
            // must convert to a number, which is why an empty box is reset to 0 on LostFocus.
            col.DefaultValue = 0;
            dsSource.Tables[0].Columns.Add(col);

            // Chỉ thêm trường ma_nx cho bảng 1 và table stt
            col = new DataColumn("ma_nx", typeof(string));
            // ma_nx goes only on the detail table and is copied from the master row in the
            // numbering loop below, so the report can show it on each line.
            col.DefaultValue = "";
            dsSource.Tables[1].Columns.Add(col);

            // stt has no default. Lines skipped by the numbering loop keep DBNull and print
            // without a number.
            col = new DataColumn("stt", typeof(int));
            dsSource.Tables[1].Columns.Add(col);

            // Lọc chỉ dòng đầu tiên
            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            // The detail and third tables follow the same stt_rec as the master filter. Details
            // are sorted by stt_rec0 so line order is stable before numbering.
            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
            dsSource.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";


            // Cập nhật trường ma_nx cho bảng 1 và trường stt
            int stt = 1;
            // Numbering counts only lines with a ma_vt. For item, fee line, item the result is 1,
            // empty, 2. The ma_nx copy happens before the skip, so fee lines get it too.
            foreach (DataRowView drv in dsSource.Tables[1].DefaultView)
            {
                drv["ma_nx"] = dsSource.Tables[0].DefaultView[0]["ma_nx"].ToString();

                // Nếu là dòng ghi phí TM thì không đánh số
                if (drv["ma_vt"].ToString().Trim().Equals(string.Empty))
                    continue;

                drv["stt"] = stt;
                stt++;
            }

            // Chỉ xuất những chứng từ có trong Grid
            this.GridSearch.DSource = this.dsSource;
        }

        void XGReport_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            // Continuous preview is enabled only for report templates whose is_rptlt is 1.
            DataRecord rec = (DataRecord)this.GridSearch.XGReport.ActiveRecord;
            DataRowView drv = rec.DataItem as DataRowView;
            this.BtnXemLT.IsEnabled = Sys.Data.ToInt(drv["is_rptlt"]) == 1;
        }

        // Khi form load
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Errors are logged and swallowed, so the form stays open even if the print settings
            // could not be prepared.
            try
            {
                this.Title = LorlaNor.SysFunc.Cat_Dau(this.Title);

                // phin holds a single row of print settings, and the dialog's bindings edit that
                // row. A row is created only on the first open. Later opens reuse the saved
                // values, except the signing date.
                DataTable phin = StartUpTrans.GetPhIn();

                DataRow phinRow = null;

                if (phin.Rows.Count == 0)
                {
                    // Nếu bảng phin chưa có dòng nào thì tạo dòng và cập nhật các giá trị
                    phinRow = phin.NewRow();

                    // Library defaults go in first so that the explicit assignments below override
                    // them.
                    StartUpTrans.UpdateDefaultPhIn(phinRow);

                    phinRow["ma_ct"] = StartupBase.Ma_ct;
                    phinRow["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();

                    // Cập nhật thêm các trường cần thiết  

                    phinRow["so01"] = 0; // Ctừ gốc
                    // A null so_lien in the voucher-type settings falls back to one copy.
                    phinRow["so02"] = StartUpTrans.DmctInfo["so_lien"] == System.DBNull.Value ? 1 : StartUpTrans.DmctInfo["so_lien"]; // Số liên
                    phinRow["so03"] = so_dong_in; // Số dòng In
                    phinRow["gc02"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ong_ba"].ToString(); // Người giao hàng
                    string ma_kho_i = ""; // Thu kho
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                        ma_kho_i = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_kho_i"].ToString().Trim();
                    // The storekeeper is looked up from the warehouse of the first detail line. An
                    // empty warehouse code is passed through when there are no detail lines.
                    phinRow["gc03"] = StartUpTrans.GetThu_kho(ma_kho_i);

                    phin.Rows.Add(phinRow);
                }

                // Nếu bảng phin đã có dòng, thì lấy dòng này để cập nhật ngayky
                phinRow = phin.Rows[0];

                // The signing date is recomputed on every open, overwriting any saved value. "1"
                // takes ngay_lct, "2" takes ngay_ct, and "3" takes today. Any other value,
                // including "0", leaves whatever the row already holds.
                switch (StartUpTrans.Loai_ngay_ky)
                {
                    case "1":
                        phinRow["ngay_ky_phieu"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_lct"];
                        break;
                    case "2":
                        phinRow["ngay_ky_phieu"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                        break;
                    case "3":
                        phinRow["ngay_ky_phieu"] = DateTime.Now.Date;
                        break;
                }


                // Binding to the table makes the controls edit the row that SetPhIn later saves.
                this.DataContext = phin;

                // This runs after the current voucher's row exists, so that voucher is already in
                // PhinInfo and is not added again.
                UpdateToPhin_Inlt();
                txtctu0.Focus();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }


        /// <summary>
        /// Adds a PhinInfo row for every voucher in DsTrans that has a non-empty stt_rec and no
        /// PhinInfo row yet. Existing rows are never touched, so settings already entered for a
        /// voucher persist. Defaults follow the same rules as Form_Loaded, but each voucher uses
        /// its own dates, deliverer and warehouse.
        /// </summary>
        void UpdateToPhin_Inlt()
        {
            string[] field_update = new string[]
                {
                    "stt_rec",
                    "ma_ct",
                    "so01",
                    "so02",
                    "so03",
                    "gc02",
                    "gc03",
                    "nguoi_lap_phieu",
                    "ngay_ky_phieu",
                };



            var phinRows = (from x in StartUpTrans.DsTrans.Tables[0].AsEnumerable()
                            where x["stt_rec"].ToString().Trim() != "" &&
                            (from y in StartUpTrans.PhinInfo.Rows.Cast<DataRow>()
                             where x["stt_rec"].ToString().Trim() == y["stt_rec"].ToString().Trim()
                             select y).Any() == false
                            select new Func<DataRow>(() =>
                            {
                                // The lambda is invoked immediately for each voucher x, so each
                                // new row is built with that voucher's values.
                                DataRow newRow = StartUpTrans.PhinInfo.NewRow();


                                foreach (var fu in field_update)
                                {
                                    switch (fu)
                                    {
                                        case "stt_rec":
                                            {
                                                newRow[fu] = x[fu];

                                                break;
                                            }
                                        case "ma_ct":
                                            {
                                                newRow[fu] = StartupBase.Ma_ct;
                                                break;
                                            }
                                        case "so01":
                                            {
                                                newRow[fu] = 0;
                                                break;
                                            }
                                        case "so02":
                                            {
                                                newRow[fu] = StartUpTrans.DmctInfo["so_lien"] == System.DBNull.Value ? 1 : StartUpTrans.DmctInfo["so_lien"];

                                                break;
                                            }
                                        case "so03":
                                            {
                                                newRow[fu] = so_dong_in;
                                                break;
                                            }
                                        case "gc02":
                                            {
                                                newRow[fu] = x["ong_ba"].ToString();
                                                break;
                                            }

                                        case "gc03":
                                            {
                                                // If the detail table has no ma_kho_i column, gc03
                                                // is left unset.
                                                if (StartUpTrans.DsTrans.Tables[1].Columns.Contains("ma_kho_i"))
                                                {
                                                    string ma_kho_i = "";

                                                    var filterRows = (from z in StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                                                                      where x["stt_rec"].ToString().Trim() == z["stt_rec"].ToString().Trim()
                                                                      select z);

                                                    if (filterRows.Count() > 0)
                                                        ma_kho_i = filterRows.FirstOrDefault()["ma_kho_i"].ToString().Trim();


                                                    newRow[fu] = StartUpTrans.GetThu_kho(ma_kho_i);
                                                }
                                                break;
                                            }
                                        case "ngay_ky_phieu":
                                            {
                                                switch (StartUpTrans.Loai_ngay_ky)
                                                {
                                                    case "1":
                                                        newRow["ngay_ky_phieu"] = x["ngay_lct"];
                                                        break;
                                                    case "2":
                                                        newRow["ngay_ky_phieu"] = x["ngay_ct"];
                                                        break;
                                                    case "3":
                                                        newRow["ngay_ky_phieu"] = DateTime.Now.Date;
                                                        break;
                                                }
                                                break;
                                            }
                                        case "nguoi_lap_phieu":
                                            {
                                                // The preparer is filled from the user's comment
                                                // only for users flagged as La_nguoi_lap_phieu.
                                                // Otherwise it stays empty.
                                                if (Sys.User.La_nguoi_lap_phieu)
                                                    newRow["nguoi_lap_phieu"] = Sys.User.Comment;

                                                break;
                                            }
                                    }
                                }

                                return newRow;
                            })()).ToArray();

            //update to phin
            if (phinRows.Count() > 0)
                StartUpTrans.PhinInfo.Merge(phinRows.CopyToDataTable(), false, MissingSchemaAction.Ignore);
        }


        // Trước khi thiết kế mẫu in, bổ sung các trường ngày ký, người lập phiếu, người giao hàng, thủ kho vào datasource
        private void GridSearch_PrepairDesignDsSource(object sender, EventArgs e)
        {
            // Template design needs the flat "table1" layout. If it is missing, the data is
            // reloaded with "NONE" as the stt_rec list before columns are added.
            if (!this.GridSearch.DSource.Tables.Contains("table1") || this.GridSearch.DSource.Tables["table1"].TableName != "table1")
            {
                LoadDsSource("NONE");
            }

            // These columns are added only when missing, so the designer lists the signature
            // fields in both "table1" and the first table even when no data carries them yet.
            if (!this.GridSearch.DSource.Tables["table1"].Columns.Contains("ngay_ky_phieu"))
                this.GridSearch.DSource.Tables["table1"].Columns.Add("ngay_ky_phieu", typeof(System.DateTime));

            if (!this.GridSearch.DSource.Tables["table1"].Columns.Contains("nguoi_lap_phieu"))
                this.GridSearch.DSource.Tables["table1"].Columns.Add("nguoi_lap_phieu");

            if (!this.GridSearch.DSource.Tables["table1"].Columns.Contains("nguoi_giao_hang"))
                this.GridSearch.DSource.Tables["table1"].Columns.Add("nguoi_giao_hang");

            if (!this.GridSearch.DSource.Tables["table1"].Columns.Contains("ho_ten_thukho"))
                this.GridSearch.DSource.Tables["table1"].Columns.Add("ho_ten_thukho");

            if (!this.GridSearch.DSource.Tables[0].Columns.Contains("ngay_ky_phieu"))
                this.GridSearch.DSource.Tables[0].Columns.Add("ngay_ky_phieu", typeof(System.DateTime));

            if (!this.GridSearch.DSource.Tables[0].Columns.Contains("nguoi_lap_phieu"))
                this.GridSearch.DSource.Tables[0].Columns.Add("nguoi_lap_phieu");

            if (!this.GridSearch.DSource.Tables[0].Columns.Contains("nguoi_giao_hang"))
                this.GridSearch.DSource.Tables[0].Columns.Add("nguoi_giao_hang");

            if (!this.GridSearch.DSource.Tables[0].Columns.Contains("ho_ten_thukho"))
                this.GridSearch.DSource.Tables[0].Columns.Add("ho_ten_thukho");
        }


        private void BtnIn_Click(object sender, RoutedEventArgs e)
        {
            // The unit check runs only under per-unit licensing, and only for the voucher
            // currently filtered into view.
            if (!CheckValid()) return;

            // Kiểm tra tính hợp lệ về đơn vị của chứng từ
            if (Checker.IsLicByUnit() && this.dsSource.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != StartupBase.SysObj.M_ma_dvcs.Trim())
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Both the blank-line count and the saved settings must be current before any data is
            // loaded or printed.
            so_dong_in = (int)this.txtso_dong.nValue;
            StartUpTrans.SetPhIn(this.DataContext as DataTable);


            if (this.GridSearch.IsSelectedInlt)
            {
                // With the flat continuous layout selected, the single voucher is reloaded through
                // LoadDsSource and printed once, without the copy-count loop.
                LoadDsSource(dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString());
                this.GridSearch.V_In(1);
                this.Close();
            }
            else
            {
                // An empty copy count prints nothing, but the form still closes.
                if (this.txtlien.Value != null)
                {
                    dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = this.txtctu0.Text;
                    // Passes are the requested copies divided by the copies the active template
                    // holds, rounded up. For example, 3 requested with a 2-copy template gives 2
                    // passes, and 0 requested gives none. A template so_lien of 0 or null makes
                    // the division fail.
                    int in_lien = Convert.ToInt32(Math.Ceiling((Convert.ToDouble(this.txtlien.Text) / Convert.ToDouble((this.GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value))));
                    for (int i = 1; i <= in_lien; i++)
                    {
                        dsSource.Tables[0].DefaultView[0]["so_lien"] = in_lien;
                        this.GridSearch.InsertSubRow(dsSource.Tables[1], so_dong_in);
                        // The deliverer and storekeeper are copied from the saved settings into
                        // the report fields before each print.
                        StartUpTrans.UpdateFromPhIn(StartUpTrans.PhinInfo, GridSearch.DSource.Tables[0], "nguoi_giao_hang=gc02;ho_ten_thukho=gc03");

                        // Cập nhật lại số thứ tự sau khi in số dòng trắng
                        int stt = 1;
                        // Renumbering is needed because InsertSubRow has just changed the detail
                        // data.
                        foreach (DataRowView drv in dsSource.Tables[1].DefaultView)
                        {
                            // Nếu là dòng ghi phí TM thì không đánh số
                            if (drv["ma_vt"].ToString().Trim().Equals(string.Empty))
                                continue;

                            drv["stt"] = stt;
                            stt++;
                        }
                        this.GridSearch.V_In(1);
                    }
                }
              
                this.Close();
            }
        }


        private void BtnInLT_Click(object sender, RoutedEventArgs e)
        {
            // Continuous printing validates the units of every voucher in the report source, not
            // just the one in view.
            if (!CheckValid()) return;

            // Kiểm tra tính hợp lệ về đơn vị của chứng từ
            if (!Checker.IsValidUnit2Print(this.GridSearch.DSource))
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            so_dong_in = (int)this.txtso_dong.nValue;
            StartUpTrans.SetPhIn(this.DataContext as DataTable);


            if (this.GridSearch.IsSelectedInlt)
            {
                LoadDsSource(StartUp.GetSttList(this.GridSearch.DSource));
                this.GridSearch.V_In(1);
                this.Close();
            }
            else
            {
                if (this.txtlien.Value != null)
                {
                    // Confirmation is asked only when M_IN_HOI_CK is 1. The default answer is No.
                    if (StartUpTrans.M_IN_HOI_CK == 1)
                    {
                        if (ExMessageBox.Show(565, "Có chắc chắn in tất cả các chứng từ đã được lọc ?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                            return;
                    }
                    // Hiện tại đang lọc bản ghi dc chọn
                    // Cần lặp qua toàn bộ các trường stt_rec => fill ra dữ liệu cần in
                    int oldrow = FrmInctpng.iRow;

                    // The same original-document count goes to every voucher. AcceptChanges leaves
                    // no pending edits in the master table.
                    for (int i = 0; i < dsSource.Tables[0].Rows.Count; i++)
                        dsSource.Tables[0].Rows[i]["so_ct_goc"] = this.txtctu0.Text;
                    dsSource.Tables[0].AcceptChanges();
                    dsSource.Tables[0].DefaultView[0]["so_lien"] = Convert.ToInt32(this.txtlien.Text.ToString());
                    int so_lien, in_lien = Convert.ToInt32(Math.Ceiling((Convert.ToDouble(this.txtlien.Text) / Convert.ToDouble((this.GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value))));
                    for (int j = 1; j < StartUpTrans.DsTrans.Tables[0].Rows.Count; j++)
                    {
                        for (so_lien = 1; so_lien <= in_lien; so_lien++)
                        {
                            // Each pass re-filters all three tables to one voucher, so
                            // InsertSubRow and the renumbering below see only its lines.
                            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[j]["stt_rec"].ToString() + "'";
                            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[j]["stt_rec"].ToString() + "'";
                            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
                            dsSource.Tables[2].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[j]["stt_rec"].ToString() + "'";

                            // Fill vào phiếu in lần lượt số dòng trắng trong đó
                            this.GridSearch.InsertSubRow(dsSource.Tables[1], so_dong_in);

                            // Cập nhật lại số thứ tự sau khi in số dòng trắng
                            int stt = 1;
                            foreach (DataRowView drv in dsSource.Tables[1].DefaultView)
                            {
                                // Nếu là dòng ghi phí TM thì không đánh số
                                if (drv["ma_vt"].ToString().Trim().Equals(string.Empty))
                                    continue;

                                drv["stt"] = stt;
                                stt++;
                            }
                            this.GridSearch.V_In(1);
                        }
                    }

                    // Puts DsTrans's views back on the voucher at FrmInctpng.iRow, the one the
                    // caller had selected.
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[oldrow]["stt_rec"].ToString() + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[oldrow]["stt_rec"].ToString() + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.Sort = "stt_rec0";
                    StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[oldrow]["stt_rec"].ToString() + "'";
                }

                this.Close();
            }
        }


        private void BtnXem_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;

            // Kiểm tra tính hợp lệ về đơn vị của chứng từ
            if (Checker.IsLicByUnit() && this.dsSource.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != StartupBase.SysObj.M_ma_dvcs.Trim())
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            so_dong_in = (int)this.txtso_dong.nValue;
            StartUpTrans.SetPhIn(this.DataContext as DataTable);

            // Preview leaves the dialog open so settings can be changed and previewed again. It
            // renders one copy, with no copy-count loop.
            if (this.GridSearch.IsSelectedInlt)
            {
                LoadDsSource(dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString());
                this.GridSearch.V_Xem();
            }
            else
            {
                dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = this.txtctu0.Text;
                this.GridSearch.InsertSubRow(dsSource.Tables[1], so_dong_in);
                StartUpTrans.UpdateFromPhIn(this.DataContext as DataTable, dsSource.Tables[0].DefaultView[0].Row, "nguoi_giao_hang=gc02;ho_ten_thukho=gc03");
                this.GridSearch.V_Xem();
            }
        }


        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtctu0_LostFocus(object sender, RoutedEventArgs e)
        {
            // IsFocusWithin is checked so that focus moving between parts of the box itself does
            // not trigger the reset.
            if (this.txtctu0.IsFocusWithin == false)
            {
                if (Convert.ToString(this.txtctu0.Value) == "")
                    this.txtctu0.Value = 0;
                dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = this.txtctu0.Value;
            }
        }

        private void GridSearch_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtlien_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.txtlien.IsFocusWithin == false)
            {
                // An empty copy count becomes 0, which makes every copy loop run zero times.
                if (this.txtlien.Text.ToString() == "")
                    this.txtlien.Value = 0;
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;

            // Single PDF export runs only when exactly one voucher is in view. Otherwise the click
            // does nothing.
            if (this.dsSource.Tables[0].DefaultView.Count == 1) // Chỉ cho phép xuất 1 chứng từ
            {
                // Kiểm tra tính hợp lệ về đơn vị của chứng từ
                if (Checker.IsLicByUnit() && this.dsSource.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != StartupBase.SysObj.M_ma_dvcs.Trim())
                {
                    ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                so_dong_in = (int)this.txtso_dong.nValue;
                StartUpTrans.SetPhIn(this.DataContext as DataTable);


                string pdfFile = StartUpTrans.GetFileNameExportWithSignature(this.dsSource.Tables[0].DefaultView[0]);

                // The window handle is passed to the exporter as the owner for any dialogs it
                // shows.
                nint hInstance = new System.Windows.Interop.WindowInteropHelper(this).Handle;

                if (this.GridSearch.IsSelectedInlt)
                    LoadDsSource(dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString());
                else
                    StartUpTrans.UpdateFromPhIn(this.DataContext as DataTable, dsSource.Tables[0].DefaultView[0].Row, "nguoi_giao_hang=gc02;ho_ten_thukho=gc03");

                this.GridSearch.V_XuatPdf(pdfFile, hInstance);
            }
        }

        /// <summary>
        /// Builds "yyyyMMdd_ma_qs_so_ct" from ngay_ct and the trimmed series and number, then
        /// passes it through DeleteSpecialCharacter. A DBNull ngay_ct makes Convert.ToDateTime
        /// throw.
        /// </summary>
        public string GetFilePDFName(DataRow dr)
        {
            string file_name = "";

            file_name = string.Format("{0}_{1}_{2}",
                Convert.ToDateTime(dr["ngay_ct"]).ToString("yyyyMMdd"),
                dr["ma_qs"].ToString().Trim(),
                dr["so_ct"].ToString().Trim()
                );

            return LorlaNor.SysFunc.DeleteSpecialCharacter(file_name);
        }

        private void btnPDF_lt_Click(object sender, RoutedEventArgs e)
        {
            ExportPDT_LT();
        }

        public void ExportPDT_LT()
        {
            if (!CheckValid()) return;

            // The folder is offered to be opened only after a folder was chosen and the loop
            // finished.
            bool isOpenFolder = false;
            string folderPath = "";

            // Kiểm tra tính hợp lệ về đơn vị của chứng từ
            if (!Checker.IsValidUnit2Print(this.GridSearch.DSource))
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            so_dong_in = (int)this.txtso_dong.nValue;
            StartUpTrans.SetPhIn(this.DataContext as DataTable);
            nint hInstance = new System.Windows.Interop.WindowInteropHelper(this).Handle;

            var drv = (this.GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;

            // This reads Sys.Option.M_IN_HOI_CK as a string, not StartUpTrans.M_IN_HOI_CK. When
            // it is "1", nothing is exported and no message appears unless the user answers Yes.
            {
                if (Sys.Option.M_IN_HOI_CK != "1" || ExMessageBox.Show(4002, "Có chắc chắn xuất PDF tất cả các chứng từ đã được lọc?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.Yes)
                {
                    using (var fd = new System.Windows.Forms.FolderBrowserDialog())
                    {
                        // mở hộp thoại lấy địa chỉ
                        fd.RootFolder = Environment.SpecialFolder.MyComputer;
                        // RootFolder limits the browser to the tree under My Computer.
                        System.Windows.Forms.DialogResult result = fd.ShowDialog();

                        if (result == System.Windows.Forms.DialogResult.OK)
                        {
                            // The signature fields are copied once for all vouchers before the
                            // loop, because every file is built from the same dsSource.
                            StartUpTrans.UpdateFromPhIn(StartUpTrans.PhinInfo, this.dsSource.Tables[0], "nguoi_giao_hang=gc02;ho_ten_thukho=gc03");
                            folderPath = fd.SelectedPath;
                            for (int j = 1; j < dsSource.Tables[0].Rows.Count; j++)
                            {
                                // Vouchers with status "3" get no file.
                                if (dsSource.Tables[0].Rows[j]["status"].ToString() == "3")
                                    continue;

                                string stt_rec = dsSource.Tables[0].Rows[j]["stt_rec"].ToString();
                                string fileName = GetFilePDFName(
                                                                    dsSource.Tables[0].Rows[j]
                                                                    );

                                if (this.GridSearch.IsSelectedInlt)
                                {
                                    LoadDsSource(stt_rec);
                                    this.GridSearch.V_XuatPdf_LT(folderPath, fileName, hInstance);
                                }
                                else if (this.txtlien.Value != null)
                                {
                                    int oldrow = FrmInctpng.iRow;
                                    int so_lien = 1, in_lien = Convert.ToInt32(Math.Ceiling((Convert.ToDouble(this.txtlien.Text) / Convert.ToDouble((this.GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value))));
                                    dsSource.Tables[0].DefaultView[0]["so_lien"] = so_lien;

                                    for (so_lien = 1; so_lien <= in_lien; so_lien++)
                                    {
                                        dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[j]["stt_rec"].ToString() + "'";
                                        dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[j]["stt_rec"].ToString() + "'";
                                        dsSource.Tables[1].DefaultView.Sort = "stt_rec0";

                                        for (int i = 0; i < dsSource.Tables[1].Rows.Count; i++)
                                        {
                                            // Lines whose stt_rec0 is "999" keep their own ma_nx.
                                            // All other lines take the master's value.
                                            if (!dsSource.Tables[1].Rows[i]["stt_rec0"].ToString().Equals("999"))
                                                dsSource.Tables[1].Rows[i]["ma_nx"] = dsSource.Tables[0].DefaultView[0]["ma_nx"];
                                        }
                                        dsSource.Tables[1].AcceptChanges();
                                        dsSource.Tables[2].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[j]["stt_rec"].ToString() + "'";

                                        this.GridSearch.InsertSubRow(dsSource.Tables[1], so_dong_in);

                                        // Cập nhật lại số thứ tự sau khi in số dòng trắng
                                        int stt = 1;
                                        // Here "999" lines, rather than lines with an empty ma_vt,
                                        // are left without a number.
                                        foreach (DataRowView drv2 in dsSource.Tables[1].DefaultView)
                                        {
                                            if (drv2["stt_rec0"].ToString() == "999")
                                                drv2["stt"] = DBNull.Value;
                                            else
                                                drv2["stt"] = stt;
                                            stt++;
                                        }
                                    }

                                    // This is reassigned so the exporter picks up the filters and
                                    // inserted rows of the current voucher.
                                    this.GridSearch.DSource = dsSource;
                                    this.GridSearch.V_XuatPdf_LT(folderPath, fileName, hInstance);
                                }
                            }
                            isOpenFolder = true;

                        }
                    }
                }
            }

            if (isOpenFolder)
            {
                if (ExMessageBox.Show(3901, "Chương trình đã thực hiện xong, có muốn mở thư mục chứa tệp PDF?",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    System.Diagnostics.Process.Start(folderPath);
            }
        }
        private void BtnXemLT_Click(object sender, RoutedEventArgs e)
        {
            // Without an active template there is no is_rptlt or layout to preview, so the click
            // is ignored.
            if (this.GridSearch.XGReport.ActiveRecord == null) return;
            if (!CheckValid()) return;

            // Kiểm tra tính hợp lệ về đơn vị của chứng từ
            if (!Checker.IsValidUnit2Print(this.GridSearch.DSource))
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            so_dong_in = (int)this.txtso_dong.nValue;
            StartUpTrans.SetPhIn(this.DataContext as DataTable);

            LoadDsSource(StartUp.GetSttList(this.GridSearch.DSource));
            this.GridSearch.V_XemLT(StartupBase.Ma_ct);
        }

        /// <summary>
        /// Load lại datasource theo danh sách chứng từ sttlist
        /// </summary>
        /// <param name="sttlist"></param>
        private void LoadDsSource(string sttlist)
        {
            // Replaces the report source with the flat data for the given stt_rec list. Each step
            // below depends on the one before it: discount replacement, copying the master filter
            // from dsSource so the same voucher stays in view, blank-line insertion into the last
            // table, and finally the signature fields.
            this.GridSearch.DSource = StartUp.GetDsSourceLT(GridSearch.DSource, sttlist);

            UpdateTienSauck_LT(this.GridSearch.DSource);
            this.GridSearch.DSource.Tables[0].DefaultView.RowFilter = dsSource.Tables[0].DefaultView.RowFilter;

            // Chèn thêm dòng trống vào nếu có
            this.GridSearch.InsertSubRowLT(StartupBase.Ma_ct, this.GridSearch.DSource.Tables.Count - 1, so_dong_in);
            StartUpTrans.UpdateFromPhIn(StartUpTrans.PhinInfo, this.GridSearch.DSource.Tables["table1"], "nguoi_giao_hang=gc02;ho_ten_thukho=gc03", true);
        }

        /// <summary>
        /// Sự kiện kích đôi chuột vào lưới
        /// </summary>
        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double-click on the grid behaves exactly like the Xem button.
            BtnXem_Click(sender, e);
        }

        // Replace tổng trước CK cho ds
        void UpdateTienSauck(System.Data.DataSet ds)
        {
            #region Tạo cột mới
            // The source needs both a master and a detail table. Otherwise nothing changes and no
            // columns are added.
            if (ds == null || ds.Tables.Count < 2) return;

            // Thêm cột vào bảng master
            if (!ds.Tables[0].Columns.Contains("t_tien_trc_update0"))
                ds.Tables[0].Columns.Add("t_tien_trc_update0", typeof(decimal));
            if (!ds.Tables[0].Columns.Contains("t_tien_trc_update_nt0"))
                ds.Tables[0].Columns.Add("t_tien_trc_update_nt0", typeof(decimal));

            // Thêm cột vào bảng detail
            if (!ds.Tables[1].Columns.Contains("gia_trc_update0"))
                ds.Tables[1].Columns.Add("gia_trc_update0", typeof(decimal));
            if (!ds.Tables[1].Columns.Contains("gia_trc_update_nt0"))
                ds.Tables[1].Columns.Add("gia_trc_update_nt0", typeof(decimal));
            if (!ds.Tables[1].Columns.Contains("tien_trc_update0"))
                ds.Tables[1].Columns.Add("tien_trc_update0", typeof(decimal));
            if (!ds.Tables[1].Columns.Contains("tien_trc_update_nt0"))
                ds.Tables[1].Columns.Add("tien_trc_update_nt0", typeof(decimal));
            #endregion

            // Invoice values are replaced with post-discount values so the voucher prints
            // discounted amounts. The *_trc_update* columns keep the pre-discount values, which is
            // why they are copied before being overwritten.
            decimal so_luong = 0, tien = 0, tien_nt = 0, ck = 0;

            DataTable mst = ds.Tables[0], det = ds.Tables[1];

            // Các trường chung giữa table Master và detail
            foreach (DataRow row in mst.Rows)
            {
                row["t_tien_trc_update_nt0"] = row["t_tien_nt0"];
                row["t_tien_trc_update0"] = row["t_tien0"];

                row["t_tien_nt0"] = row["t_tien_sau_ck_nt"];
                row["t_tien0"] = row["t_tien_sau_ck"];
            }

            // The unit price is recomputed only for discounted lines with a quantity, which also
            // avoids dividing by zero. For example, tien_sau_ck 900 and so_luong 3 give gia0 300,
            // rounded to M_ROUND_GIA places.
            foreach (DataRow row in det.Rows)
            {
                row["tien_trc_update_nt0"] = row["tien_nt0"];
                row["tien_trc_update0"] = row["tien0"];
                row["gia_trc_update_nt0"] = row["gia_nt0"];
                row["gia_trc_update0"] = row["gia0"];

                row["tien_nt0"] = row["tien_sau_ck_nt"];
                row["tien0"] = row["tien_sau_ck"];
                ck = Sys.Data.ToDec(row["ck"]);//chiết khấu

                if (ck == 0)
                    continue;
                so_luong = Sys.Data.ToDec(row["so_luong"]);

                if (so_luong == 0)
                    continue;

                tien_nt = Sys.Data.ToDec(row["tien_sau_ck_nt"]);
                tien = Sys.Data.ToDec(row["tien_sau_ck"]);

                row["gia_nt0"] = LorlaNor.SysFunc.Round(tien_nt / so_luong, SmVcLib4.StartUpTrans.M_ROUND_GIA_NT);
                row["gia0"] = LorlaNor.SysFunc.Round(tien / so_luong, SmVcLib4.StartUpTrans.M_ROUND_GIA);

            }
        }

        // Replace tổng trước CK cho ds
        void UpdateTienSauck_LT(System.Data.DataSet ds)
        {
            #region Tạo cột mới
            // This is the flat-layout version. "table1" holds master and line fields in the same
            // row, so totals and line amounts are both replaced row by row, using the same price
            // rule as UpdateTienSauck.
            if (ds == null || !ds.Tables.Contains("table1")) return;

            // Thêm cột vào bảng master
            if (!ds.Tables["table1"].Columns.Contains("t_tien_trc_update0"))
                ds.Tables["table1"].Columns.Add("t_tien_trc_update0", typeof(decimal));
            if (!ds.Tables["table1"].Columns.Contains("t_tien_trc_update_nt0"))
                ds.Tables["table1"].Columns.Add("t_tien_trc_update_nt0", typeof(decimal));

            // Thêm cột vào bảng detail
            if (!ds.Tables["table1"].Columns.Contains("gia_trc_update0"))
                ds.Tables["table1"].Columns.Add("gia_trc_update0", typeof(decimal));
            if (!ds.Tables["table1"].Columns.Contains("gia_trc_update_nt0"))
                ds.Tables["table1"].Columns.Add("gia_trc_update_nt0", typeof(decimal));
            if (!ds.Tables["table1"].Columns.Contains("tien_trc_update0"))
                ds.Tables["table1"].Columns.Add("tien_trc_update0", typeof(decimal));
            if (!ds.Tables["table1"].Columns.Contains("tien_trc_update_nt0"))
                ds.Tables["table1"].Columns.Add("tien_trc_update_nt0", typeof(decimal));
            #endregion

            decimal so_luong = 0, tien = 0, tien_nt = 0, ck = 0;

            DataTable mst = ds.Tables["table1"];

            // Các trường chung giữa table Master và detail
            foreach (DataRow row in mst.Rows)
            {
                row["t_tien_trc_update_nt0"] = row["t_tien_nt0"];
                row["t_tien_trc_update0"] = row["t_tien0"];

                row["tien_trc_update_nt0"] = row["tien_nt0"];
                row["tien_trc_update0"] = row["tien0"];
                row["gia_trc_update_nt0"] = row["gia_nt0"];
                row["gia_trc_update0"] = row["gia0"];

                row["t_tien_nt0"] = row["t_tien_sau_ck_nt"];
                row["t_tien0"] = row["t_tien_sau_ck"];

                row["tien_nt0"] = row["tien_sau_ck_nt"];
                row["tien0"] = row["tien_sau_ck"];
                ck = Sys.Data.ToDec(row["ck"]);//chiết khấu

                if (ck == 0)
                    continue;
                so_luong = Sys.Data.ToDec(row["so_luong"]);

                if (so_luong == 0)
                    continue;

                tien_nt = Sys.Data.ToDec(row["tien_sau_ck_nt"]);
                tien = Sys.Data.ToDec(row["tien_sau_ck"]);

                row["gia_nt0"] = LorlaNor.SysFunc.Round(tien_nt / so_luong, SmVcLib4.StartUpTrans.M_ROUND_GIA_NT);
                row["gia0"] = LorlaNor.SysFunc.Round(tien / so_luong, SmVcLib4.StartUpTrans.M_ROUND_GIA);

            }
        }

        /// <summary>
        /// Only the signing date is checked. An invalid date blocks every print, preview and
        /// export.
        /// </summary>
        private bool CheckValid()
        {
            if (!txtNgay_ky.IsValueValid)
            {
                ExMessageBox.Show(2024, "Ngày ký không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk,
                    MessageBoxResult.OK);
                return false;
            }
            return true;
        }
    }
}
