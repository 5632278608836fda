/*
 * Print dialog for the current stock voucher. It copies the shared voucher dataset, adds
 * print-only columns, and lets the user preview, print or export to PDF either the one voucher
 * under the view filter or every filtered voucher in a batch. Form_Loaded prepares the
 * print-settings table that becomes the DataContext. Each action handler checks the signing date,
 * saves those settings with SetPhIn, then either builds a continuous-print source through
 * LoadDsSourceLT or pads the detail rows with InsertRowCT before calling the grid's print, preview
 * or export routine. The active report row decides the copy count, whether the copy box is locked
 * and whether a login is needed. Batch paths move dsSource's view filters from voucher to voucher,
 * so that filter state is shared between the methods and changes as they run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using static SmReport.Report;
using FrmLogin = INCTPXE.FrmLogin;
using SmVoucherLib;
using System.Diagnostics;
using System.Windows.Interop;
using JalroTra;
using LorlaNor;

namespace ZCINCTPXV
{
	public partial class FrmIn : Form
	{
		/// <summary>
		/// Working copy of the transaction dataset, filled in the constructor. Table 0 holds
		/// voucher headers and table 1 detail lines, both filtered by stt_rec. Handlers write print
		/// flags such as so_lien and ban_sao into its first filtered header row.
		/// </summary>
		DataSet dsSource = new DataSet();
		/// <summary>
		/// Number of detail lines a printed page is padded to. It starts from the voucher-type
		/// setting and is overwritten from txtso_dong before each print, preview or export.
		/// </summary>
		int so_dong_in = 1;

		/// <summary>
		/// Joins ngay_ct formatted yyyyMMdd, the trimmed ma_qs and the trimmed so_ct with
		/// underscores. For ma_qs "AB" and so_ct "12" that gives the date digits followed by
		/// "_AB_12"; DeleteSpecialCharacter then strips characters unfit for a file name. A null or
		/// non-date ngay_ct makes Convert.ToDateTime throw.
		/// </summary>
		public string GetFilePDFName(DataRow dr)
		{
			string fileName = "";
			fileName = string.Format("{0}_{1}_{2}", Convert.ToDateTime(dr["ngay_ct"]).ToString("yyyyMMdd"), dr["ma_qs"].ToString().Trim(), dr["so_ct"].ToString().Trim());
			return SysFunc.DeleteSpecialCharacter(SysObj, fileName);
		}

		/// <summary>
		/// Returns the mau_tu_in value of the invoice template that series ma_qs points to: the
		/// CT89 row supplies kh_hd and mau_hd, which select a row of v_dmmauhd. The batch loops
		/// compare the result with 2 to decide whether to skip some vouchers from another unit.
		/// </summary>
		public int KiemTraQSHDDT(string ma_qs)
		{
			int mau_tu_in = 0;
			DataTable dtCT89;
			string sql = "SELECT * FROM CT89 WHERE ma_qs = @ma_qs";
			System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(sql);
			// A null series code is sent as an empty string, so the parameter always carries a
			// value.
			cmd.Parameters.AddWithValue("@ma_qs", ma_qs ?? "");
			dtCT89 = Sql.ExcuteReader(cmd).Tables[0];
			if (dtCT89.Rows.Count > 0)
			{
				// Only the first CT89 row is used if several share the code.
				string kh_hd = dtCT89.Rows[0]["kh_hd"].ToString().Trim();
				string mau_hd = dtCT89.Rows[0]["mau_hd"].ToString().Trim();
				sql = "SELECT * FROM v_dmmauhd WHERE ky_hieu_mau_hd = @kh_hd AND mau_hd = @mau_hd";
				cmd = new System.Data.SqlClient.SqlCommand(sql);
				cmd.Parameters.AddWithValue("@kh_hd", kh_hd);
				cmd.Parameters.AddWithValue("@mau_hd", mau_hd);
				DataSet ds = Sql.ExcuteReader(cmd);
				// Both the table count and the row count are checked. When either lookup finds
				// nothing, or the value is not an integer, the result stays 0.
				if (ds.Tables.Count > 0)
					if (ds.Tables[0].Rows.Count > 0)
						int.TryParse(ds.Tables[0].Rows[0]["mau_tu_in"].ToString().Trim(), out mau_tu_in);
			}
			return mau_tu_in;
		}

	    #region construction

		/// <summary>
		/// Set from the constructor argument. It decides where the report group name comes from
		/// and, in Form_Loaded, where the default copy count so02 comes from.
		/// </summary>
		bool IsND51;

        /// <summary>
        /// The order matters: dsSource must be a copy of DsTrans with the extra columns before it
        /// is given to GridSearch.DSource, and the grid event handlers are attached last. The first
        /// row of DsTrans table 0's view is treated as the current voucher throughout, so that view
        /// must hold a row.
        /// </summary>
        public FrmIn(bool isND51)
        {
            InitializeComponent();
            IsND51 = isND51;

            // The report group comes from the current voucher's ma_file when isND51 is true, and
            // from the command's rep_file otherwise.
            if (isND51)
                GridSearch.ReportGroupName = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_file"].ToString();
            else
                GridSearch.ReportGroupName = SmVoucherLib.StartUpTrans.CommandInfo["rep_file"].ToString();

            this.so_dong_in = Convert.ToInt16(SmVoucherLib.StartUpTrans.DmctInfo["so_dong_in"]);
            // Any signing-date mode other than "0" fills the date in Form_Loaded, so the date box
            // is disabled.
            if (SmVoucherLib.StartUpTrans.Loai_ngay_ky != "0")
                txtNgay_ky.IsEnabled = false;
            // With option M_VIEW_LT set to "0", the continuous-preview button is hidden: its grid
            // column is collapsed to zero width, the window shrinks by the button width plus 12
            // pixels, and the button leaves the tab order.
            string m_VIEW_LT = (JalroTra.Sys.Option["M_VIEW_LT"]).ToString().Trim();
            if (m_VIEW_LT.Equals("0"))
            {
                this.Width = this.Width - BtnXemLT.Width - 12;
                System.Windows.Controls.Grid parent = BtnXemLT.Parent as System.Windows.Controls.Grid;
                int intCol = System.Windows.Controls.Grid.GetColumn(BtnXemLT);
                parent.ColumnDefinitions[intCol].Width = new GridLength(0);
                BtnXemLT.IsTabStop = false;
            }
            if (SmVoucherLib.StartUpTrans.Loai_ngay_ky != "0")
                this.txtNgay_ky.IsEnabled = false;
            // Copied so that the added columns and filters below do not touch the shared DsTrans.
            dsSource = SmVoucherLib.StartUpTrans.DsTrans.Copy();
            DataColumn dtColumn;
            StartUp.GetDmnt(dsSource);
            // Print-only columns. so_lien carries the copy number (default 1), so_ct_goc the
            // original-document count and ban_sao the copy caption; on the detail table, tag marks
            // padding rows and stt holds the renumbered line number.
            dtColumn = new DataColumn("so_lien");
            dtColumn.DataType = typeof(int);
            dtColumn.DefaultValue = 1;
            dsSource.Tables[0].Columns.Add(dtColumn);
            dtColumn = new DataColumn("so_ct_goc");
            dtColumn.DataType = typeof(int);
            dtColumn.DefaultValue = 0;
            dsSource.Tables[0].Columns.Add(dtColumn);
            dtColumn = new DataColumn("ban_sao", typeof(string));
            dtColumn.DefaultValue = "";
            dsSource.Tables[0].Columns.Add(dtColumn);
            dtColumn = new DataColumn("tag");
            dtColumn.DataType = typeof(int);
            dtColumn.DefaultValue = 0;
            dsSource.Tables[1].Columns.Add(dtColumn);
            dtColumn = new DataColumn("stt", typeof(string));
            dtColumn.DefaultValue = "";
            dsSource.Tables[1].Columns.Add(dtColumn);
            if (!dsSource.Tables[0].Columns.Contains("ngay_ky_phieu"))
                dsSource.Tables[0].Columns.Add("ngay_ky_phieu", typeof(DateTime));
            if (!dsSource.Tables[0].Columns.Contains("nguoi_lap_phieu"))
                dsSource.Tables[0].Columns.Add("nguoi_lap_phieu");
            // When the column is missing, rows not given a value take the current voucher's ong_ba
            // as nguoi_nhan_hang.
            if (!dsSource.Tables[0].Columns.Contains("nguoi_nhan_hang"))
            {
                dtColumn = new DataColumn("nguoi_nhan_hang");
                dtColumn.DefaultValue = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ong_ba"];
                dsSource.Tables[0].Columns.Add(dtColumn);
            }
            if (!dsSource.Tables[0].Columns.Contains("ho_ten_thukho_xuat"))
                dsSource.Tables[0].Columns.Add("ho_ten_thukho_xuat");
            if (!dsSource.Tables[0].Columns.Contains("ho_ten_thukho_nhap"))
                dsSource.Tables[0].Columns.Add("ho_ten_thukho_nhap");
            // Both views are narrowed to the current voucher's stt_rec. Details are ordered by
            // stt_rec0, and InsertRowCT numbers lines in that order.
            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
            // The company-name table is appended after the tables already in the copy.
            dsSource.Tables.Add(CreateTableInfo());
			GridSearch.DSource = dsSource;
            // gán lại tên button
			if(SmVoucherLib.StartUpTrans.M_LAN.Equals("V"))
				btnExport.Content = SysObj.GetSysVar("M_EXPORT_SIGN").ToString();
			else
				btnExport.Content = SysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
			GridSearch.XGReport.RecordActivated += XGReport_RecordActivated;
			GridSearch.ReportPreviewMouseDoubleClick += GridSearch_ReportPreviewMouseDoubleClick;
			GridSearch.PrepairDesignDsSource += GridSearch_PrepairDesignDsSource;

        }
		/// <summary>
		/// Runs when the report designer asks for its data source. It makes sure GridSearch.DSource
		/// has a table1 with every column the continuous-print source would have: it adds an empty
		/// clone of that table, or adds only the columns that are missing. GetDsSourceLT is given
		/// an empty clone of DsTrans and "NONE", and only the schema of its result is taken.
		/// </summary>
		void GridSearch_PrepairDesignDsSource(object sender, EventArgs e)
		{
			//Ảnh và cột lt
			DataSet dsSourceLt = StartUp.GetDsSourceLT(SmVoucherLib.StartUpTrans.DsTrans.Clone(), "NONE");

			if (!GridSearch.DSource.Tables.Contains("table1"))
				GridSearch.DSource.Tables.Add(dsSourceLt.Tables["table1"].Clone());
			else
			{
				foreach (DataColumn col in dsSourceLt.Tables["table1"].Columns)
				{
					if (!GridSearch.DSource.Tables["table1"].Columns.Contains(col.ColumnName))
						GridSearch.DSource.Tables["table1"].Columns.Add(col.ColumnName, col.DataType);
				}
			}
		}

        /// <summary>
        /// Prepares the print-settings row the form binds to. When GetPhIn returns no row, one is
        /// built: so01 is 0, so02 is the voucher's so_lien_hd (0 when not numeric), so03 is the
        /// line count, gc02 is ong_ba, and gc03 and gc04 are the GetThu_kho results for ma_kho and
        /// ma_khon.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
			Title = LorlaNor.SysFunc.Cat_Dau(Title);
            DataTable dt3 = SmVoucherLib.StartUpTrans.GetPhIn();
            DataRow dr = null;
            if (dt3.Rows.Count == 0)
            {
                dr = dt3.NewRow();
                SmVoucherLib.StartUpTrans.UpdateDefaultPhIn(dr);
                dr["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
                dr["stt_rec"] = this.dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                dr["so01"] = 0;
                Decimal so_lien_hd = 0;
                Decimal.TryParse(this.dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString().Trim(), out so_lien_hd);
                dr["so02"] = so_lien_hd;
                dr["so03"] = this.so_dong_in;
                dr["gc02"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ong_ba"].ToString();
                string ma_kho = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kho"].ToString().Trim();
                dr["gc03"] = SmVoucherLib.StartUpTrans.GetThu_kho(ma_kho);
                string ma_khon = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_khon"].ToString().Trim();
                dr["gc04"] = SmVoucherLib.StartUpTrans.GetThu_kho(ma_khon);
                dt3.Rows.Add(dr);
            }
            // Signing date by Loai_ngay_ky: "1" uses ngay_lct, "2" uses ngay_ct and "3" uses
            // today's date. Any other value keeps what the settings row already had.
            dr = dt3.Rows[0];
            switch (SmVoucherLib.StartUpTrans.Loai_ngay_ky)
            {
                case "1": dr["ngay_ky_phieu"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_lct"]; break;
                case "2": dr["ngay_ky_phieu"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"]; break;
                case "3": dr["ngay_ky_phieu"] = DateTime.Now.Date; break;
            }

            // The default copy count is then overwritten. An ND51 form uses the voucher's
            // so_lien_hd unless the series came from the series catalogue (from_dmqs "1"); every
            // other case uses the voucher type's so_lien.
            if (IsND51 && !StartUp.qsResult["from_dmqs"].ToString().Equals("1"))
                dr["so02"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"].ToString().Trim();
            else
                dr["so02"] = SmVoucherLib.StartUpTrans.DmctInfo["so_lien"].ToString().Trim();

            // dt3 becomes the DataContext. Every action reads it back through this.DataContext and
            // passes it to SetPhIn or UpdateFromPhIn, so what the form writes into this table is
            // what gets saved and printed.
            DataContext = dt3;
            txtctu0.Focus();
            // When no report row is active, the first grid record is made active and its first
            // cell focused, so the code below and the print handlers have a record to read.
            if (GridSearch.XGReport.ActiveRecord == null)
                GridSearch.XGReport.Records.DataPresenter.ActiveRecord = GridSearch.XGReport.Records[0] as DataRecord;
            GridSearch.XGReport.Records.DataPresenter.ActiveCell = (GridSearch.XGReport.Records.DataPresenter.ActiveRecord as DataRecord).Cells[0];
            if (GridSearch.XGReport.ActiveRecord != null || GridSearch.XGReport.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                // Same rule as XGReport_RecordActivated, except that from_dmqs is not consulted
                // here. nd51 "1" locks txtlien and fills it with so_lien_hd; any other value
                // unlocks it and fills in the voucher type's so_lien.
                DataRowView viewRow = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
                string strND51 = viewRow["nd51"].ToString();
                if (strND51 == "1")
                {
                    this.txtlien.IsReadOnly = true;
					txtlien.Text = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"].ToString().Trim();
                }
                else
                {
                    this.txtlien.IsReadOnly = false;
                    txtlien.Text = SmVoucherLib.StartUpTrans.DmctInfo["so_lien"].ToString().Trim();
                }
            }
            // Called last, so PhinInfo already holds rows for the other vouchers in DsTrans before
            // any batch action reads it.
            UpdateToPhin_Inlt();
        }

        /// <summary>
        /// Adds a default settings row to PhinInfo for each voucher in DsTrans table 0 that has a
        /// non-blank stt_rec and no PhinInfo row yet, with the same defaults Form_Loaded uses,
        /// taken per voucher. nguoi_lap_phieu is set to the user's Comment only when
        /// La_nguoi_lap_phieu is true. ngay_ky_phieu stays empty when Loai_ngay_ky is outside "1"
        /// to "3".
        /// </summary>
        void UpdateToPhin_Inlt()
        {
            string[] listCols = { "stt_rec","ma_ct","so01","so02","so03","gc02","gc03","gc04","nguoi_lap_phieu","ngay_ky_phieu" };
            var newRows = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].AsEnumerable()
                           .Where(x => x["stt_rec"].ToString().Trim() != "" && !SmVoucherLib.StartUpTrans.PhinInfo.Rows.Cast<DataRow>().Any(y => x["stt_rec"].ToString().Trim() == y["stt_rec"].ToString().Trim()))
                           .Select(x =>
                           {
                               DataRow row = SmVoucherLib.StartUpTrans.PhinInfo.NewRow();
                               foreach (string colName in listCols)
                               {
                                   switch (colName)
                                   {
                                       case "stt_rec": row[colName] = x[colName]; break;
                                       case "ma_ct": row[colName] = SmVoucherLib.StartUpTrans.Ma_ct; break;
                                       case "so01": row[colName] = 0; break;
                                       case "so02":
                                           Decimal so_lien_hd = 0;
                                           Decimal.TryParse(x["so_lien_hd"].ToString().Trim(), out so_lien_hd);
                                           row[colName] = so_lien_hd;
                                           break;
                                       case "so03": row[colName] = this.so_dong_in; break;
                                       case "gc02": row[colName] = x["ong_ba"].ToString(); break;
                                       case "gc03": row["gc03"] = SmVoucherLib.StartUpTrans.GetThu_kho(x["ma_kho"].ToString().Trim()); break;
                                       case "gc04": row["gc04"] = SmVoucherLib.StartUpTrans.GetThu_kho(x["ma_khon"].ToString().Trim()); break;
                                       case "ngay_ky_phieu":
                                           switch (SmVoucherLib.StartUpTrans.Loai_ngay_ky)
                                           {
                                               case "1": row["ngay_ky_phieu"] = x["ngay_lct"]; break;
                                               case "2": row["ngay_ky_phieu"] = x["ngay_ct"]; break;
                                               case "3": row["ngay_ky_phieu"] = DateTime.Now.Date; break;
                                           }
                                           break;
                                       case "nguoi_lap_phieu":
                                           if (JalroTra.Sys.User.La_nguoi_lap_phieu)
                                               row["nguoi_lap_phieu"] = JalroTra.Sys.User.Comment;
                                           break;
                                   }
                               }
                               return row;
                           }).ToArray();
            // CopyToDataTable throws on an empty sequence, hence the count check. Merge with
            // MissingSchemaAction.Ignore drops any column that PhinInfo lacks.
            if (newRows.Count() > 0)
                SmVoucherLib.StartUpTrans.PhinInfo.Merge(newRows.CopyToDataTable(), false, MissingSchemaAction.Ignore);
        }

        /// <summary>
        /// Keeps the copy box and the continuous-preview button in step with the report row the
        /// user picks. BtnXemLT is enabled only when is_rptlt is 1. An ND51 report whose series is
        /// not from the catalogue locks txtlien to the voucher's so_lien_hd; other reports unlock
        /// it with the voucher type's so_lien.
        /// </summary>
        private void XGReport_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null || GridSearch.XGReport.ActiveRecord.RecordType != RecordType.DataRecord) return;
            DataRowView viewRow = (GridSearch.XGReport.ActiveRecord as DataRecord).DataItem as DataRowView;
            this.BtnXemLT.IsEnabled = JalroTra.Sys.Data.ToInt(viewRow["is_rptlt"]) == 1;
            string strND51 = viewRow["nd51"].ToString();
            if (strND51 == "1" && !StartUp.qsResult["from_dmqs"].ToString().Equals("1"))
            {
                this.txtlien.IsReadOnly = true;
                txtlien.Text = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_lien_hd"].ToString().Trim();
            }
            else
            {
                this.txtlien.IsReadOnly = false;
                txtlien.Text = SmVoucherLib.StartUpTrans.DmctInfo["so_lien"].ToString().Trim();
            }
        }

        /// <summary>
        /// Builds a one-row table, TableInfo, whose single column M_Ten_CTY gets the system
        /// variable's value through its default, so reports can print the company name.
        /// </summary>
        private DataTable CreateTableInfo()
        {
            DataTable tb = new DataTable();
            tb.TableName = "TableInfo";
            DataColumn dcol = new DataColumn("M_Ten_CTY", typeof(string));
            dcol.DefaultValue = SysObj.GetSysVar("M_Ten_CTY").ToString();
            tb.Columns.Add(dcol);
            DataRow row = tb.NewRow();
            tb.Rows.Add(row);
            return tb;
        }

        /// <summary>
        /// Pads the current voucher's visible detail lines up to so_dong_in rows. It returns at
        /// once when a padding row (tag 1) is already visible, so repeated calls for the same
        /// voucher add nothing and leave the numbering as it was.
        /// </summary>
        private void InsertRowCT(string nd51)
        {
            DataRow[] tagRows = dsSource.Tables[1].DefaultView.ToTable().Select("tag = 1");
            if (tagRows.Count() > 0)
                return;
            string stt_rec = dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString();
            int i = 1;
            // Visible lines are numbered 1, 2, 3 and so on into stt, in stt_rec0 order. Padding
            // rows keep the default empty stt.
            foreach(DataRowView row in dsSource.Tables[1].DefaultView)
            {
                row["stt"] = i; // re-number nhừ ra chèn dòng vào thì thêm số thừa
                i++;
            }
            int row_count = dsSource.Tables[1].DefaultView.Count;
            // Example: 3 detail lines with so_dong_in 8 add 5 rows, each with stt_rec0 "999" and
            // tag 1. With 8 or more lines nothing is added.
            if (row_count < this.so_dong_in)
            {
                for(int k = row_count; k < this.so_dong_in; k++)
                {
                    DataRow dr = dsSource.Tables[1].NewRow();
                    dr["stt_rec"] = stt_rec;
                    dr["stt_rec0"] = "999";
                    dr["tag"] = 1;
                    dsSource.Tables[1].Rows.Add(dr);
                }
            }
            // Filter and sort are set again, and the dataset is reassigned to DSource, so the grid
            // picks up the added rows.
            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
            GridSearch.DSource = dsSource;
        }

        /// <summary>
        /// Prints the current voucher. It checks the signing date, that a report row is active,
        /// and, under per-unit licensing, that the voucher belongs to the current unit. Settings
        /// are saved before printing. The form closes after either print path, including when no
        /// copy count was entered.
        /// </summary>
        private void BtnIn_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid())
                return;
            if (GridSearch.XGReport.ActiveRecord == null) return;
            if (Checker.IsLicByUnit() && dsSource.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != SysObj.M_ma_dvcs.Trim())
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                return;
            }
            // so_dong_in is read from the box before InsertRowCT or LoadDsSourceLT use it.
            this.so_dong_in = (int)this.txtso_dong.nValue;
            SmVoucherLib.StartUpTrans.SetPhIn(this.DataContext as DataTable);
            // Continuous-print report: the LT source is built for this voucher alone and printed
            // once.
            if (GridSearch.IsSelectedInlt)
            {
                this.LoadDsSourceLT(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
                GridSearch.V_In(1);
                Close();
            }
            else
            {
                string tableHDon = "Table";
                string tableCtu = "Table1";
                DataRowView currentRow = (DataRowView)((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem);
                string nd51 = currentRow["nd51"].ToString();
                if(nd51.Equals("1"))
                {
                    tableHDon = "Table";
                    tableCtu = "Table1";
                }
                this.dsSource.Tables[0].TableName = tableHDon;
                this.dsSource.Tables[1].TableName = tableCtu;
                // mau_tu_in "1" on the report row is combined below with nd51 "1" and a print
                // count sl_in above zero to demand a fresh login before reprinting.
                string mau_tu_in = currentRow["mau_tu_in"].ToString();
                if (txtlien.Value != null)
                {
                    // Copies the saved settings into the current header row. The mapping pairs
                    // nguoi_nhan_hang with gc02 and the two storekeeper columns with gc03 and
                    // gc04.
                    SmVoucherLib.StartUpTrans.UpdateFromPhIn(this.DataContext as System.Data.DataTable, dsSource.Tables[0].DefaultView[0].Row, "nguoi_nhan_hang=gc02;ho_ten_thukho_xuat=gc03;ho_ten_thukho_nhap=gc04");

					int so_lien_in = Convert.ToInt16(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"]);
					// A failed login returns without printing and without closing the form.
					if (mau_tu_in == "1" && nd51 == "1" && so_lien_in > 0)
					{
                        FrmLogin login = new FrmLogin();
                        login.ShowDialog();
                        if (!login.IsLogined)
                            return;
                    }

					int liens = 1;
					int sotoi_in_chungtu_tinhtrang_chuathongbao, so_lien_xac_minh;
					// GetSo_lien's value for this voucher and the numeric so_lien_hd (0 when blank
					// or not numeric) together decide which passes carry the "BẢN SAO" caption.
					int so_lien_in_from_phie_nhap = Convert.ToInt32(SmVoucherLib.StartUpTrans.GetSo_lien((DataRecord)GridSearch.XGReport.ActiveRecord, "" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()));
                	int.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString(),out sotoi_in_chungtu_tinhtrang_chuathongbao);
					int.TryParse(SmVoucherLib.StartUpTrans.DmctInfo["so_lien_xac_minh"].ToString(),out so_lien_xac_minh);
					// When GetSo_lien is above so_lien_hd, the caption is set once here and the
					// per-pass rule below is skipped, so every pass prints as a copy.
					if (so_lien_in_from_phie_nhap > sotoi_in_chungtu_tinhtrang_chuathongbao) dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
					// The number of passes is the requested count divided by the report's copies
					// per sheet, rounded up. txtlien 5 with so_lien 2 gives ceil(2.5) = 3 passes,
					// and each pass writes its number into so_lien.
					var call_in_sincetwe = Convert.ToInt16( Math.Ceiling(Convert.ToDouble( txtlien.Text) / Convert.ToDouble(((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value))));
				while (liens <= call_in_sincetwe)
                    {
						dsSource.Tables[0].DefaultView[0]["so_lien"] = liens;
						// Otherwise pass n is a copy when n is at most GetSo_lien or above
						// so_lien_hd. With GetSo_lien 1 and so_lien_hd 3, passes 1 to 4 print
						// copy, original, original, copy.
						if (so_lien_in_from_phie_nhap <= sotoi_in_chungtu_tinhtrang_chuathongbao)
						{ 
							if (liens <= so_lien_in_from_phie_nhap || liens > sotoi_in_chungtu_tinhtrang_chuathongbao) dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                        	else dsSource.Tables[0].DefaultView[0]["ban_sao"] = "";
						}
                        InsertRowCT(nd51);
                        // The second argument is true only for passes up to so_lien_xac_minh that
                        // are not copies. With so_lien_xac_minh 2 and the example above, only pass
                        // 2 gets true.
                        GridSearch.V_In(1, so_lien_xac_minh >= liens && string.IsNullOrEmpty( (dsSource.Tables[0].DefaultView[0]["ban_sao"] ).ToString()));
                        liens++;
                    }
                    // update sl_in
                    if (nd51 == "1" && GridSearch.PrintSuccess)
                    {
                        // After a successful ND51 print, the stored print count is updated from
                        // the copy box and read back into DsTrans. That sl_in is what the login
                        // check tests on the next print.
                        string _stt_rec = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        SmVoucherLib.StartUpTrans.UpdateSl_in(_stt_rec, currentRow["id"].ToString(),txtlien.Text);
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sl_in"] = SmVoucherLib.StartUpTrans.GetSl_in(_stt_rec);
                    }
                }
                Close();
            }
        }

        /// <summary>
        /// Prints every voucher under the filter. Continuous-print reports go through
        /// LoadDsSourceLT with the whole stt list and a single V_In call. Other reports loop over
        /// copy passes and header rows, moving both view filters onto one voucher at a time;
        /// afterwards the filters are pointed back at the row named by FrmINCTPXV.iRow. The
        /// validation, unit check, login, refusal and confirmation steps can each stop the run.
        /// </summary>
        private void BtnInLT_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid())
                return;
            if (GridSearch.XGReport.ActiveRecord == null) return;
            if (!Checker.IsValidUnit2Print(this.GridSearch.DSource))
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                return;
            }
            this.so_dong_in = (int)this.txtso_dong.nValue;
            SmVoucherLib.StartUpTrans.SetPhIn(this.DataContext as DataTable);
            if (GridSearch.IsSelectedInlt)
            {
                this.LoadDsSourceLT(StartUp.GetSttList(SmVoucherLib.StartUpTrans.DsTrans));
                GridSearch.V_In(1);
                Close();
            }
            else
            {
                string tableHDon = "Table";
                string tableCtu = "Table1";
                DataRowView currentRow = (DataRowView)((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem);
                string nd51 = currentRow["nd51"].ToString();
                if (nd51.Equals("1"))
                {
                    tableHDon = "Table";
                    tableCtu = "Table1";
                }
                this.dsSource.Tables[0].TableName = tableHDon;
                this.dsSource.Tables[1].TableName = tableCtu;
                string mau_tu_in = currentRow["mau_tu_in"].ToString();
                bool exists_qshd_dientu = false;
                // The scan starts at row index 1, so row 0 is not looked at. Any tinh_trang_hddt
                // value other than "0" counts.
                for (int i = 1; i < dsSource.Tables[0].Rows.Count; i++)
                {
                    if(!dsSource.Tables[0].Rows[i]["tinh_trang_hddt"].ToString().Equals("0"))
                    {
                        exists_qshd_dientu = true;
                        break;
                    }
                }
                if (exists_qshd_dientu)
                {
                    nd51 = currentRow["nd51"].ToString();
                    if (mau_tu_in == "1" && nd51 == "1")
                    {
                        FrmLogin login = new FrmLogin();
                        login.ShowDialog();
                        if (!login.IsLogined)
                            return;
                    }
                }
                // With invoice management on, a self-printed template cannot be batch printed.
                // This is checked after the login prompt.
                if (StartUp.IsQLHD && mau_tu_in == "1")
                {
                    ExMessageBox.Show(1145, "Có chứng từ thuộc mẫu hóa đơn tự in, không in liên tục được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                // With M_IN_HOI_CK "1" the user is asked first; when the answer is No, nothing
                // is printed and the form just closes.
                {
                    if (SysObj.GetOption("M_IN_HOI_CK").ToString() != "1" || ExMessageBox.Show(1150, "Có chắc chắn in tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        // Row index whose voucher the views are pointed back to after the loop.
                        int currentRow_ext = FrmINCTPXV.iRow;
                        int lien = 1;
                        // GetSo_lien results keyed by header-row index. They are filled on the
                        // first pass and reused by later passes.
                        Dictionary<int, int> List_So_lien = new Dictionary<int, int>();
                        if (txtlien.Value != null)
                        {
                            bool print_phieu = false;
                            // The pass count is computed once from the active report row and
                            // applies to every voucher: txtlien 4 with so_lien 2 gives 2 passes
                            // over the whole list.
                            int so_lien_can_in = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble(((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value))));
                            int so_lien_xac_minh = 0;
							int.TryParse(SmVoucherLib.StartUpTrans.DmctInfo["so_lien_xac_minh"].ToString(), out so_lien_xac_minh);
							// update sl_in
                            SmVoucherLib.StartUpTrans.UpdateFromPhIn(SmVoucherLib.StartUpTrans.PhinInfo, dsSource.Tables[0], "nguoi_nhan_hang=gc02;ho_ten_thukho_xuat=gc03;ho_ten_thukho_nhap=gc04");

                        	// The outer loop is the copy pass and the inner loop the vouchers, so
                        	// 2 passes over vouchers A and B print A, B, A, B.
                        	while (lien <= so_lien_can_in)
                            { // vong for print nhieu lan
                                for (int i = 1; i < dsSource.Tables[0].Rows.Count; i++)
                                {
                                    string CurrentMa_dvcs = SysObj.M_ma_dvcs.Trim();
                                    string BillMa_dvcs = dsSource.Tables[0].Rows[i]["Ma_dvcs"].ToString().Trim();
                                    // Skips vouchers with status "3", and vouchers of another unit
                                    // whose sd_hddt_yn is not "0". Because && binds tighter than
                                    // ||, the unit test applies only to the second part.
                                    if (dsSource.Tables[0].Rows[i]["status"].ToString() == "3" || CurrentMa_dvcs != BillMa_dvcs && !dsSource.Tables[0].Rows[i]["sd_hddt_yn"].ToString().Equals("0") )
                                        continue;
									// Other-unit vouchers with sd_hddt_yn "0" are also skipped
									// when their series template is 2; those with any other
									// template value are printed. The database is queried for each
									// row on every pass.
									if (KiemTraQSHDDT(dsSource.Tables[0].Rows[i]["ma_qs"].ToString().Trim()) == 2 && dsSource.Tables[0].Rows[i]["sd_hddt_yn"].ToString().Equals("0") && CurrentMa_dvcs != BillMa_dvcs)
										continue;

                                    string _stt_rec = dsSource.Tables[0].Rows[i]["stt_rec"].ToString();
                                    // Narrowing both views to this voucher makes DefaultView[0]
                                    // below its header row and lets InsertRowCT pad its details.
                                    dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + _stt_rec + "'";
                                    dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + _stt_rec + "'";
                                    dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
                                    if (lien == 1)
                                    {
                                        List_So_lien[i] = Convert.ToInt32(SmVoucherLib.StartUpTrans.GetSo_lien((DataRecord)GridSearch.XGReport.ActiveRecord, _stt_rec));
                                    }
                                    if (dsSource.Tables[0].Rows[i]["status"].ToString() != "3")
                                    {
                                        int so_lien_in_from_phie_nhap = List_So_lien[i];
                                        int sotoi_in_chungtu_tinhtrang_chuathongbao = 0;
                                        // so_lien_hd is read from the filtered header, which is
                                        // this voucher's row.
                                        int.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString(),out sotoi_in_chungtu_tinhtrang_chuathongbao);
                                        if (so_lien_in_from_phie_nhap > sotoi_in_chungtu_tinhtrang_chuathongbao) dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                                        else
                                        {
                                            if (lien <= so_lien_in_from_phie_nhap || lien > sotoi_in_chungtu_tinhtrang_chuathongbao) dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                                            else dsSource.Tables[0].DefaultView[0]["ban_sao"] = "";
                                        }
                                        // so_lien here holds the total pass count, the same value
                                        // on every pass.
                                        dsSource.Tables[0].DefaultView[0]["so_lien"] = so_lien_can_in;
                                        int sl_in = Convert.ToInt16(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[i]["sl_in"]);
                                        // The login is asked at most once per click, because
                                        // print_phieu records a successful login for the rest of
                                        // the batch. sl_in is read from DsTrans at the same index
                                        // i, so DsTrans and dsSource rows must stay in the same
                                        // order.
                                        if (mau_tu_in == "1" && nd51 == "1" && sl_in > 0 && !print_phieu)
                                        {
                                            FrmLogin login = new FrmLogin();
                                            login.ShowDialog();
                                            if (!login.IsLogined)
                                                return;
                                            print_phieu = true;
                                        }
                                        InsertRowCT(nd51);
                                        // Same original-copy flag as in BtnIn_Click, using the
                                        // pass number lien.
                                        GridSearch.V_In(1, so_lien_xac_minh >= lien && string.IsNullOrEmpty((dsSource.Tables[0].DefaultView[0]["ban_sao"]).ToString()));
                                        // update sl_in
                                        if (mau_tu_in == "1" && lien == 1 && GridSearch.PrintSuccess)
                                        {
                                            // For self-printed templates the count is saved after
                                            // the first pass only. PrintSuccess is read right
                                            // after this voucher's V_In call.
                                            SmVoucherLib.StartUpTrans.UpdateSl_in(_stt_rec, currentRow["id"].ToString(),txtlien.Text);
                                            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[i]["sl_in"] = SmVoucherLib.StartUpTrans.GetSl_in(_stt_rec);
                                        }
                                    }
                                }
                                lien++;
                            }
							// Afterwards, for mau_tu_in "2", print counts are updated for ND51
							// rows whose sd_hddt_yn is "1". PrintSuccess here is whatever the last
							// print left, and the skip rules above are not applied.
							for (int i = 1; i < dsSource.Tables[0].Rows.Count; i++)
							{
								if (nd51 == "1" && dsSource.Tables[0].Rows[i]["sd_hddt_yn"].ToString().Trim().Equals("1"))
								{
									string _stt_rec = dsSource.Tables[0].Rows[i]["stt_rec"].ToString();
									// update sl_in
									if (mau_tu_in == "2" && GridSearch.PrintSuccess)
									{
										SmVoucherLib.StartUpTrans.UpdateSl_in(_stt_rec, currentRow["id"].ToString(), txtlien.Text);
										SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[i]["sl_in"] = SmVoucherLib.StartUpTrans.GetSl_in(_stt_rec);
									}
								}
							}
                            // Points the views back at the voucher in row currentRow_ext. None of
                            // this runs when txtlien is empty.
                            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[currentRow_ext]["stt_rec"].ToString() + "'";
                            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + dsSource.Tables[0].Rows[currentRow_ext]["stt_rec"].ToString() + "'";
                            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
                        }                        
                    }
                }
                Close();
            }
        }

        /// <summary>
        /// Previews the current voucher with the same checks as BtnIn_Click. Unlike printing, the
        /// form stays open afterwards.
        /// </summary>
        private void BtnXem_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid())
                return;
            if (GridSearch.XGReport.ActiveRecord == null) return;
            if (Checker.IsLicByUnit() && dsSource.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != SysObj.M_ma_dvcs.Trim())
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                return;
            }
            this.so_dong_in = (int)this.txtso_dong.nValue;
            SmVoucherLib.StartUpTrans.SetPhIn(this.DataContext as DataTable);
            if (GridSearch.IsSelectedInlt)
            {
                this.LoadDsSourceLT(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
                GridSearch.V_Xem();
            }
            else
            {
                // Settings go into the header row first; View then pads the voucher and previews
                // it.
                SmVoucherLib.StartUpTrans.UpdateFromPhIn(this.DataContext as System.Data.DataTable, dsSource.Tables[0].DefaultView[0].Row, "nguoi_nhan_hang=gc02;ho_ten_thukho_xuat=gc03;ho_ten_thukho_nhap=gc04");
                View();
            }
        }

        /// <summary>
        /// Sets the "BẢN SAO" caption when GetSo_lien is above zero, and writes the txtctu0 text
        /// into so_ct_goc, before padding and previewing. ban_sao is not reset here, so a caption
        /// left by an earlier print pass stays.
        /// </summary>
        private void View()
        {
            string tableHDon = "Table";
            string tableCtu = "Table1";
            DataRowView currentRow = (DataRowView)((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem);
            string nd51 = currentRow["nd51"].ToString();
            if (nd51.Equals("1"))
            {
                tableHDon = "Table";
                tableCtu = "Table1";
            }
            this.dsSource.Tables[0].TableName = tableHDon;
            this.dsSource.Tables[1].TableName = tableCtu;
            int so_lien_in_from_phie_nhap = Convert.ToInt32(SmVoucherLib.StartUpTrans.GetSo_lien((DataRecord)GridSearch.XGReport.ActiveRecord, "" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()));
            if (so_lien_in_from_phie_nhap > 0) dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
            dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = txtctu0.Text;
            InsertRowCT(nd51);
            GridSearch.V_Xem();
        }

        /// <summary>
        /// Escape closes the form.
        /// </summary>
        private void Form_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
        /// <summary>
        /// Double-clicking the report list runs the same path as the preview button.
        /// </summary>
        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            BtnXem_Click(null, null);
        }
        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        /// <summary>
        /// Exports the current voucher to a signed PDF named by GetFileNameExportWithSignature. It
        /// does nothing unless the header view holds exactly one row.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid())
                return;
            if (this.dsSource.Tables[0].DefaultView.Count == 1)
            {
                if (Checker.IsLicByUnit() && dsSource.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() != SysObj.M_ma_dvcs.Trim())
                {
                    ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                String fileName = StartUpTrans.GetFileNameExportWithSignature(this.dsSource.Tables[0].DefaultView[0]);
                IntPtr hWnd = new WindowInteropHelper(this).Handle;
                this.so_dong_in = (int)this.txtso_dong.nValue;
                SmVoucherLib.StartUpTrans.SetPhIn(this.DataContext as System.Data.DataTable);

                if (GridSearch.IsSelectedInlt)
                    this.LoadDsSourceLT(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
                else
                    SmVoucherLib.StartUpTrans.UpdateFromPhIn(this.DataContext as System.Data.DataTable, dsSource.Tables[0].DefaultView[0].Row, "nguoi_nhan_hang=gc02;ho_ten_thukho_xuat=gc03;ho_ten_thukho_nhap=gc04");

                // Details are padded to so_dong_in lines before export, as for printing.
                this.InsertRowCT("0");
                GridSearch.V_XuatPdf(fileName, hWnd);
            }
        }

        /// <summary>
        /// Batch PDF export. It checks the signing date and saves the settings, then hands over to
        /// ExportPDT_LT.
        /// </summary>
        private void btnPDF_lt_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid())
                return;
            this.so_dong_in = (int)this.txtso_dong.nValue;
            SmVoucherLib.StartUpTrans.SetPhIn(this.DataContext as System.Data.DataTable);
            this.ExportPDT_LT();
        }

        /// <summary>
        /// Writes one PDF per filtered voucher into a folder the user picks, each named by
        /// GetFilePDFName, with the skip and login rules of BtnInLT_Click. It returns without
        /// closing at the unit check, a failed login or the self-printed refusal; otherwise it
        /// closes the form, and first offers to open the folder if a folder was chosen.
        /// </summary>
        public void ExportPDT_LT()
        {
            if (!Checker.IsValidUnit2Print(GridSearch.DSource))
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                return;
            }
            bool is_success = false;
            String folder_path = "";
            string tableHDon = "Table";
			string tableCtu = "Table1";
			DataRowView currentRow = (DataRowView)((GridSearch.XGReport.ActiveRecord as DataRecord).DataItem);
			string nd51 = currentRow["nd51"].ToString();
			if (nd51.Equals("1"))
			{
				tableHDon = "Table";
				tableCtu = "Table1";
			}
			this.dsSource.Tables[0].TableName = tableHDon;
            this.dsSource.Tables[1].TableName = tableCtu;
            // In every header row, so_lien_hd 0 is raised to 1. A non-empty value that is not an
            // integer makes int.Parse throw.
            foreach (DataRow dr in this.dsSource.Tables[0].Rows)
            {
                if (dr["so_lien_hd"].ToString() != "")
                    if (int.Parse(dr["so_lien_hd"].ToString()) == 0)
                        dr["so_lien_hd"] = 1;
            }
            string mau_tu_in = currentRow["mau_tu_in"].ToString();
			bool exists_qshd_dientu = false;
			for (int i = 1; i < dsSource.Tables[0].Rows.Count; i++)
			{
				if (!dsSource.Tables[0].Rows[i]["tinh_trang_hddt"].ToString().Equals("0"))
				{
					exists_qshd_dientu = true;
					break;
				}
			}
			if (exists_qshd_dientu)
			{
				nd51 = currentRow["nd51"].ToString();
				if (mau_tu_in == "1" && nd51 == "1")
				{
					FrmLogin login = new FrmLogin();
					login.ShowDialog();
					if (!login.IsLogined)
						return;
				}
			}
			if (StartUp.IsQLHD && mau_tu_in == "1")
            {
                ExMessageBox.Show(1145, "Có chứng từ thuộc mẫu hóa đơn tự in, không in liên tục được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            // Export only happens when a folder is chosen and, with M_IN_HOI_CK "1", the user
            // confirms; in every other case the form closes with no file written.
            {
                if (SysObj.GetOption("M_IN_HOI_CK").ToString() != "1" || ExMessageBox.Show(4002, "Có chắc chắn xuất PDF tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // The folder dialog opens at My Computer. Cancelling it exports nothing and
                    // leaves is_success false.
                    using (var dialog = new System.Windows.Forms.FolderBrowserDialog() { RootFolder = Environment.SpecialFolder.MyComputer })
                    {
                        System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                        if (result == System.Windows.Forms.DialogResult.OK)
                        {
							int print_CLICK = 0;

							// Settings for all vouchers are copied from PhinInfo into the header
							// rows before any file is written.
							SmVoucherLib.StartUpTrans.UpdateFromPhIn(SmVoucherLib.StartUpTrans.PhinInfo, dsSource.Tables[0], "nguoi_nhan_hang=gc02;ho_ten_thukho_xuat=gc03;ho_ten_thukho_nhap=gc04");
							folder_path = dialog.SelectedPath;
                            // Gets one entry per voucher that reaches the per-copy branch.
                            // print_CLICK counts those entries, so print_CLICK - 1 is the index of
                            // the one just added.
                            List<int> List_So_lien = new List<int>();

							for (int i = 1; i < dsSource.Tables[0].Rows.Count; i++)
							{
								string CurrentMa_dvcs = SysObj.M_ma_dvcs.Trim();
								string BillMa_dvcs = dsSource.Tables[0].Rows[i]["Ma_dvcs"].ToString().Trim();
								if (dsSource.Tables[0].Rows[i]["status"].ToString() == "3" || CurrentMa_dvcs != BillMa_dvcs && !dsSource.Tables[0].Rows[i]["sd_hddt_yn"].ToString().Equals("0"))
									continue;
								if (KiemTraQSHDDT(dsSource.Tables[0].Rows[i]["ma_qs"].ToString().Trim()) == 2 && dsSource.Tables[0].Rows[i]["sd_hddt_yn"].ToString().Equals("0") && CurrentMa_dvcs != BillMa_dvcs)
									continue;
								string _stt_rec = dsSource.Tables[0].Rows[i]["stt_rec"].ToString();
								string pdfFileName = GetFilePDFName(dsSource.Tables[0].Rows[i]);
								// Continuous-print reports rebuild the LT source for each voucher
								// and export it directly.
								if (GridSearch.IsSelectedInlt)
								{
									this.LoadDsSourceLT(_stt_rec);
									GridSearch.V_XuatPdf_LT(folder_path, pdfFileName, hWnd);
								}
								else if (txtlien.Value != null)
								{
									// lien is set to 1 and not changed, so each voucher is
									// exported once and the lien == 1 branch always runs.
									// so_lien_can_in is used only as the value written into
									// so_lien.
									int lien = 1;
									bool print_phieu = false;
									int so_lien_can_in = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble(((GridSearch.XGReport.ActiveRecord as DataRecord).Cells["so_lien"].Value))));							
									dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + _stt_rec + "'";
									dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + _stt_rec + "'";
									dsSource.Tables[1].DefaultView.Sort = "stt_rec0";

									if (lien == 1)
									{
										List_So_lien.Add(Convert.ToInt32(SmVoucherLib.StartUpTrans.GetSo_lien((DataRecord)GridSearch.XGReport.ActiveRecord, _stt_rec)));
										print_CLICK ++;
									}
									if (dsSource.Tables[0].Rows[i]["status"].ToString() != "3" && CurrentMa_dvcs == BillMa_dvcs)
									{
										// The caption rule matches BtnInLT_Click with pass number
										// 1. Because of the added unit test, other-unit vouchers
										// that pass the skip rules are exported without this
										// caption step, the login check or padding.
										int so_lien_in_from_phie_nhap = List_So_lien[print_CLICK - 1];
										int sotoi_in_chungtu_tinhtrang_chuathongbao = 0;
										int.TryParse(dsSource.Tables[0].DefaultView[0]["so_lien_hd"].ToString(), out sotoi_in_chungtu_tinhtrang_chuathongbao);
										if (so_lien_in_from_phie_nhap > sotoi_in_chungtu_tinhtrang_chuathongbao) dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                                        else
                                        {
                                            if (lien <= so_lien_in_from_phie_nhap || lien > sotoi_in_chungtu_tinhtrang_chuathongbao) dsSource.Tables[0].DefaultView[0]["ban_sao"] = "BẢN SAO";
                                            else dsSource.Tables[0].DefaultView[0]["ban_sao"] = "";
                                        }
                                        dsSource.Tables[0].DefaultView[0]["so_lien"] = so_lien_can_in;
                                        int sl_in = Convert.ToInt16(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[i]["sl_in"]);
                                        // print_phieu is declared per voucher here, so the login
                                        // can be asked again for each self-printed voucher with a
                                        // count above zero. nd51 is not tested in this check.
                                        if (mau_tu_in == "1" && sl_in > 0 && !print_phieu)
                                        {
                                            FrmLogin login = new FrmLogin();
                                            login.ShowDialog();
                                            if (!login.IsLogined)
                                                return;
                                            print_phieu = true;
                                        }
                                    	InsertRowCT(nd51);
                                        // update sl_in
                                        if (mau_tu_in == "1" && lien == 1 && GridSearch.PrintSuccess)
                                        {
                                            SmVoucherLib.StartUpTrans.UpdateSl_in(_stt_rec, currentRow["id"].ToString(),txtlien.Text);
                                            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[i]["sl_in"] = SmVoucherLib.StartUpTrans.GetSl_in(_stt_rec);
                                        }
									}

                                    // DSource is reassigned so the export sees the filtered views
                                    // and any padding rows.
                                    GridSearch.DSource = dsSource;
									GridSearch.V_XuatPdf_LT(folder_path, pdfFileName, hWnd);
								}
							}

                            // Set once a folder was chosen, whether or not any voucher was
                            // written.
                            is_success = true;
                        }
                    }
                }
            }
            // If the export ran, the user may open the folder through Process.Start.
            if (is_success)
            {
                if (ExMessageBox.Show(3901, "Chương trình đã thực hiện xong, có muốn mở thư mục chứa tệp PDF?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    System.Diagnostics.Process.Start(folder_path);
            }
            Close();
        }

        /// <summary>
        /// Continuous preview of all filtered vouchers: LoadDsSourceLT builds the source from the
        /// stt list and V_XemLT shows it for the voucher type. The form stays open.
        /// </summary>
        private void BtnXemLT_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid())
                return;
            if (GridSearch.XGReport.ActiveRecord == null) return;
            if (!Checker.IsValidUnit2Print(this.GridSearch.DSource))
            {
                ExMessageBox.Show(54321, "Chứng từ không thuộc đơn vị hiện thời!", MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                return;
            }
            this.so_dong_in = (int)this.txtso_dong.nValue;
            SmVoucherLib.StartUpTrans.SetPhIn(this.DataContext as DataTable);
            this.LoadDsSourceLT(StartUp.GetSttList(SmVoucherLib.StartUpTrans.DsTrans));
            GridSearch.V_XemLT(SmVoucherLib.StartUpTrans.Ma_ct);
        }

        /// <summary>
        /// True when the active report row's nhom_bc is "VcIn". LoadDsSourceLT uses it to choose
        /// the source builder, and it needs an active DataRecord.
        /// </summary>
        private bool IsPhieuht()
        {
            DataRecord dr = (DataRecord)GridSearch.XGReport.ActiveRecord;
            DataRowView viewRow = dr.DataItem as DataRowView;
            string nhom_bc = viewRow["nhom_bc"].ToString().Trim();
            return nhom_bc == "VcIn";
        }

        /// <summary>
        /// Replaces GridSearch.DSource with a continuous-print source for the vouchers in sttlist,
        /// then copies settings from PhinInfo into its table1. Both branches pass true as the last
        /// argument.
        /// </summary>
        private void LoadDsSourceLT(string sttlist)
        {
            if (IsPhieuht())
            {
                // The "VcIn" group builds its source from DsTrans itself, not the working copy,
                // and gets no padding or stock refresh.
                GridSearch.DSource = StartUp.GetDsSourceHTLT(SmVoucherLib.StartUpTrans.DsTrans, sttlist);
                SmVoucherLib.StartUpTrans.UpdateFromPhIn(SmVoucherLib.StartUpTrans.PhinInfo, GridSearch.DSource.Tables["table1"],
                    "nguoi_nhan_hang=gc02;ho_ten_thukho_xuat=gc03;ho_ten_thukho_nhap=gc04", true);
            }
            else
            {
                // Other reports build the source from the working copy. Its header table is named
                // "Table" or, failing that, "TablePH".
                GridSearch.DSource = StartUp.GetDsSourceLT(dsSource, sttlist);
                string tbname = "";
                if (GridSearch.DSource.Tables.Contains("Table"))
                    tbname = "Table";
                else
                    tbname = "TablePH";
                // Stock balances are refreshed from DsTrans before the header view takes the
                // working copy's filter. The first visible header then receives the txtctu0 value
                // in so_ct_goc.
                UpdateTon13LT(GridSearch.DSource);
                GridSearch.DSource.Tables[tbname].DefaultView.RowFilter = dsSource.Tables[tbname].DefaultView.RowFilter;
                GridSearch.DSource.Tables[tbname].DefaultView[0]["so_ct_goc"] = txtctu0.Value;
                // Pads the LT details using the source's last table index and so_dong_in, so
                // so_dong_in must already be read from the box.
                GridSearch.InsertSubRowLT(SmVoucherLib.StartUpTrans.Ma_ct, GridSearch.DSource.Tables.Count - 1, so_dong_in);
                SmVoucherLib.StartUpTrans.UpdateFromPhIn(SmVoucherLib.StartUpTrans.PhinInfo, GridSearch.DSource.Tables["table1"],
                    "nguoi_nhan_hang=gc02;ho_ten_thukho_xuat=gc03;ho_ten_thukho_nhap=gc04", true);
            }
        }

        /// <summary>
        /// For each table1 row, finds the DsTrans detail line with the same trimmed stt_rec and
        /// stt_rec0 and copies ton13 and ton13_dvt_hai from it. Rows with no match keep their
        /// values.
        /// </summary>
        private void UpdateTon13LT(DataSet ds)
        {
            for (int i = 0; i < ds.Tables["table1"].Rows.Count; i++)
            {
                DataRow dr = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Select("stt_rec = '" + ds.Tables["table1"].Rows[i]["stt_rec"].ToString().Trim() + "' and stt_rec0 = '" + ds.Tables["table1"].Rows[i]["stt_rec0"].ToString().Trim() + "'").FirstOrDefault();
                if (dr != null)
                {
                    ds.Tables["table1"].Rows[i]["ton13"] = dr["ton13"];
                    ds.Tables["table1"].Rows[i]["ton13_dvt_hai"] = dr["ton13_dvt_hai"];
                }
            }
            // Marks every table1 row unchanged after the copy.
            ds.Tables["table1"].AcceptChanges();
        }

		#region Valid
		/// <summary>
		/// Only the signing-date box is checked. On an invalid value a message is shown and the
		/// calling handler stops.
		/// </summary>
		private bool CheckValid()
		{
			if (!txtNgay_ky.IsValueValid)
			{
				ExMessageBox.Show(2024, "Ngày ký không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);               
				return false;
			}
			return true;
		}
		#endregion
    }
}
