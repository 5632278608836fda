/*
 * Keeps a sales voucher form's header, tabs and link panels in step with the voucher data in
 * StartUpTrans.DsTrans, where Tables[0] holds the single header row and Tables[1] the detail
 * lines. It builds the lookup filters for item and transaction codes. It turns comma-separated
 * document numbers into clickable text blocks that open the linked vouchers. It also opens the
 * payment allocation dialog, adds attachments, and applies tax-code defaults, merging of type 90
 * lines and multi-row delete and copy on the detail grid. Most handlers read column values
 * straight from the header row, so that row must exist before they run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Arttpb;
using INSocthda.Components;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.Editors.Events.Deprecated;
using Smdmdoc;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;
using JalroTra;
using static JalroTra.Sys;
using SysLib;

namespace INSocthda
{
	public partial class FrmINSocthda : SmVoucherLib.FormTrans
	{
        /// <summary>
        /// Copies the voucher currency from the header row into the form's Voucher_Ma_nt0 control,
        /// setting its Value to true only when the currency equals Option.M_MA_NT0. It then mirrors
        /// both values into each of the four child panels that exists and has that control.
        /// </summary>
        internal void UpdateMa_nt0()
        {
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(Option.M_MA_NT0);
            if (gbInv != null && gbInv.Voucher_Ma_nt0 != null)
            {
                gbInv.Voucher_Ma_nt0.Text = Voucher_Ma_nt0.Text;
                gbInv.Voucher_Ma_nt0.Value = Voucher_Ma_nt0.Value;
            }
            if (gbPx != null && gbPx.Voucher_Ma_nt0 != null)
            {
                gbPx.Voucher_Ma_nt0.Text = Voucher_Ma_nt0.Text;
                gbPx.Voucher_Ma_nt0.Value = Voucher_Ma_nt0.Value;
            }
            if (grdctGopVt != null && grdctGopVt.Voucher_Ma_nt0 != null)
            {
                grdctGopVt.Voucher_Ma_nt0.Text = Voucher_Ma_nt0.Text;
                grdctGopVt.Voucher_Ma_nt0.Value = Voucher_Ma_nt0.Value;
            }
            if(grdctThongKe != null && grdctThongKe.Voucher_Ma_nt0 != null)
            {
                grdctThongKe.Voucher_Ma_nt0.Text = Voucher_Ma_nt0.Text;
                grdctThongKe.Voucher_Ma_nt0.Value = Voucher_Ma_nt0.Value;
            }
        }

        #region ---- Update Tab Index Header ----
        /// <summary>
        /// Numbers only the visible tabs, consecutively from 1, so hidden tabs leave no gaps in the
        /// numbering.
        /// </summary>
        private void UpdateTabHeader()
        {
            int i = 1;
            foreach (TabItem item in TabInfo.Items)
            {
                if (item == null || item.Visibility != System.Windows.Visibility.Visible) continue;
                item.Header = GetHeader(i++, item);
            }
        }

        /// <summary>
        /// Strips underscores from both ends of the header and renumbers it only when its second
        /// character is a dot. For example "_3. Chi tiet" with index 1 becomes "_1. Chi tiet". A
        /// two-digit prefix such as "10." does not match and is returned unchanged apart from the
        /// trimmed underscores. The leading underscore added back makes the digit the tab's WPF
        /// access key.
        /// </summary>
        public static string GetHeader(int index, TabItem item)
        {
            string header = item.Header.ToString().Trim('_');
            if (header.Length > 2 && header.Substring(1, 1) == ".")
                header = string.Format("_{0}. {1}", index, header.Substring(2).Trim());
            return header;
        }
        #endregion

        /// <summary>
        /// Sets the item lookup filter from the invoice transaction code, but only in edit mode.
        /// Codes "3" and "5" both restrict items to material types 71 and 81. Any other code sets
        /// an empty string, which removes the restriction.
        /// </summary>
        internal void SetDkloc_ma_vt(string ma_gd_hd)
        {
            if (!(bool)IsInEditMode.Value) return;

            string sql = "";
            switch (ma_gd_hd)
            {
                case "3":
                    sql = " loai_vt IN ('71', '81')";
                    break;
                case "5":
                    sql = " loai_vt IN ('71', '81')";
                    break;
            }
            Dkloc_ma_vt = sql;
        }

		/// <summary>
		/// Dependency property backed by Dkloc_ma_vtProperty, so bindings on the item lookup see
		/// each new filter.
		/// </summary>
		public string Dkloc_ma_vt
		{
			get { return (string)GetValue(Dkloc_ma_vtProperty); }
			set { SetValue(Dkloc_ma_vtProperty, value); }
		}

        /// <summary>
        /// Builds the filter for the transaction-code lookup, but only in edit mode, starting from
        /// the filter stored for the dmmagd catalog and always adding the HDA voucher and
        /// active-status conditions. Code "5" adds nothing more. For any other code, if a live
        /// detail line has a material type for which NotIsLoai7181 is true, every other code in
        /// ma_gd_in is excluded. For example, with ma_gd_in holding 1, 3 and 5 and code "1", it
        /// appends " AND ma_gd NOT IN ('3' , '5')".
        /// </summary>
        internal void SetDkloc_ma_gd_hd(string ma_gd_hd)
        {
            if (!(bool)IsInEditMode.Value) return;

            string sql = StartupBase.SysObj.GetDmdmInfo("dmmagd").Rows[0]["filter"].ToString().Trim();
            sql += (string.IsNullOrEmpty(sql)? "" : " AND ") + " ma_ct like '%HDA%' and status = 1";

            switch (ma_gd_hd)
            {
                case "1":
                    if(StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Where(a => a.Row.RowState != DataRowState.Deleted && a.Row.RowState != DataRowState.Detached).Any(x => StartUp.NotIsLoai7181(x["loai_vt"].ToString())))
                        sql += " AND ma_gd NOT IN ('" + string.Join("' , '", ma_gd_in.Where(x => x != ma_gd_hd).ToArray()) + "')";
                    break;
                case "5":
                    break;
                default:
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Where(a => a.Row.RowState != DataRowState.Deleted && a.Row.RowState != DataRowState.Detached).Any(x => StartUp.NotIsLoai7181(x["loai_vt"].ToString())))
                        sql += " AND ma_gd NOT IN ('" + string.Join("' , '", ma_gd_in.Where(x => x != ma_gd_hd).ToArray()) + "')";
                    break;
            }

            Dkloc_ma_gd_hd = sql;
        }

		/// <summary>
		/// Dependency property backed by Dkloc_ma_gd_hdProperty that holds the filter built above.
		/// </summary>
		public string Dkloc_ma_gd_hd
		{
			get { return (string)GetValue(Dkloc_ma_gd_hdProperty); }
			set { SetValue(Dkloc_ma_gd_hdProperty, value); }
		}

        /// <summary>
        /// Opens the voucher behind a clicked number in the linked-document panel; it works only
        /// when drill-down type "1" is active. Spaces and commas are trimmed from the clicked text
        /// so it matches the stored numbers. Transaction "3" matches so_px and opens the issue
        /// voucher, using ma_ct2 from v_phxuatban when present and "PXD" otherwise. Every other
        /// transaction matches ma_hd_i and opens the linked invoice as "HDB".
        /// </summary>
        private void pnlSo_ct_kt_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (BrowseHelper.DrillDownType != "1") return;

            TextBlock txt = e.Source as TextBlock;
            if (txt == null)
                return;

            string ma_gd = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd_hd"].ToString().Trim();
            string data_trim = txt.Text.Trim().Trim(',');
            string stt_rec = "";
            string ma_ct = "PXD";
            DataRowView drv = null;
            switch (ma_gd)
            {
                case "3":
                    // Deleted and detached detail rows are skipped, and a row is used only when
                    // its stt_rec_px is filled, so a matching number without a stored link does
                    // nothing.
                    drv = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Where(a => (a.Row.RowState != DataRowState.Deleted && a.Row.RowState != DataRowState.Detached)).FirstOrDefault(x => ((data_trim == x["so_px"].ToString().Trim()) && x["stt_rec_px"].ToString().Trim() != "" ));
                    if (drv == null)
                        return;

                    stt_rec = drv["stt_rec_px"].ToString().Trim();
                    if (stt_rec == "")
                        return;

                    SqlCommand cmdCtpx = new SqlCommand("SELECT ma_ct2 FROM [v_phxuatban] WHERE stt_rec = @stt_rec");
                    cmdCtpx.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
                    DataSet dsCtpx = StartupBase.SysObj.ExcuteReader(cmdCtpx);
                    object oCtpx = (dsCtpx != null && dsCtpx.Tables.Count > 0 && dsCtpx.Tables[0].Rows.Count > 0) ? dsCtpx.Tables[0].Rows[0][0] : null;
                    if (oCtpx != null && !(oCtpx == DBNull.Value))
                        ma_ct = oCtpx.ToString().Trim();
                    break;
                default:
                    drv = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Where(a => (a.Row.RowState != DataRowState.Deleted && a.Row.RowState != DataRowState.Detached)).FirstOrDefault(x => ((data_trim == x["ma_hd_i"].ToString().Trim()) && x["stt_rec_hdb"].ToString().Trim() != "" ));
                    if (drv == null)
                        return;

                    stt_rec = drv["stt_rec_hdb"].ToString().Trim();
                    ma_ct = "HDB";
                    break;
            }

            LorlaNor.SysFunc.EditVoucherFromBrowse(ma_ct, stt_rec, StartupBase.SysObj.M_ProcessName);
        }

        /// <summary>
        /// Rebuilds the linked-document panel from the comma-separated text. Each non-empty piece
        /// becomes a text block ending in ", ", styled as a hyperlink only for drill-down type "1".
        /// The last block then loses its trailing comma, so "A, B" gives "A, " and "B".
        /// </summary>
        private void lblSo_ct_kt_info_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (pnlSo_ct_kt == null) return;
            pnlSo_ct_kt.Children.Clear();

            TextBox txt = sender as TextBox;
            if (txt.Text.Trim() == "") return;
            string[] arr_data = txt.Text.Trim().Split(',');

            for (int i = 0; i < arr_data.Length; i++)
            {
                string str_data = arr_data[i].Trim();
                if (str_data == "" || str_data == ",")
                    continue;

                TextBlock tb = new TextBlock();
                tb.Text = str_data + ", ";
                if (BrowseHelper.DrillDownType == "1")
                {
                    tb.Foreground = Brushes.Blue;
                    tb.Margin = new Thickness(0, 0, 5, 0);
                    tb.Cursor = Cursors.Hand;
                    tb.TextDecorations = TextDecorations.Underline;
                }

                pnlSo_ct_kt.Children.Add(tb);
            }

            if (pnlSo_ct_kt.Children.Count > 0)
            {
                TextBlock last_tb = pnlSo_ct_kt.Children[pnlSo_ct_kt.Children.Count - 1] as TextBlock;
                last_tb.Text = last_tb.Text.Trim().Trim(',');
            }
        }

        /// <summary>
        /// Clears warehouse, cost and discount accounts and sets km_ck to "0" on a grid record, but
        /// only for material types 71 and 81. For type 81 it also zeroes quantity, prices, amounts
        /// and tax, and clears the tax and revenue accounts. The chained assignments write 0 to
        /// both the foreign-currency grid cell and the matching base-currency column (gia2, tien2,
        /// thue) of the underlying row.
        /// </summary>
        private void SetEmptyByLoaivt(string loai_vt, DataRecord rec)
        {
            if (!StartUp.IsLoai7181(loai_vt)) return;

            if (rec == null || rec.DataItem == null) return;

            CellCollection cells = rec.Cells;
            DataRowView currentRow = rec.DataItem as DataRowView;

            cells["ma_kho_i"].Value = "";
            cells["tk_gv"].Value = "";
            cells["tk_ck"].Value = "";
            cells["km_ck"].Value = "0";

            switch (loai_vt)
            {
                case "71":
                    break;
                case "81":
                    cells["so_luong"].Value = 0;
                    cells["gia_nt2"].Value = currentRow["gia2"] = 0;
                    cells["tien_nt2"].Value = currentRow["tien2"] = 0;
                    cells["thue_nt"].Value = currentRow["thue"] = 0;
                    cells["ma_thue_i"].Value = "";
                    cells["tk_thue_i"].Value = "";
                    cells["thue_suati"].Value = 0;
                    cells["tk_dt"].Value = "";
                    cells["tk_km_i"].Value = "";    
                    cells["tk_vt"].Value = "";
                    break;
            }
        }

        /// <summary>
        /// Returns false for the focus text boxes of the invoice and issue panels so Enter does not
        /// move focus onward from them; every other sender is left to the base form.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender == gbInv.txtFocus)
                return false;
            else if (sender == gbPx.txtFocus)
                return false;
            else
                return base.IsEnterToPassObject(sender);
        }

        /// <summary>
        /// Gan ma_qs_px
        /// </summary>
        internal void InitVcIssue()
        {
            // Runs only for transaction "1" and only while adding, editing or copying; any other
            // action leaves the issue series untouched.
            DataRowView drv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string ma_gd = drv["ma_gd_hd"].ToString().Trim();
            // Ban hang
            if (ma_gd != "1")
                return;

            switch (FormTrans.currActionTask)
            {
                case ActionTask.Add:
                case ActionTask.Edit:
                case ActionTask.Copy:
                    string ma_qs_px = drv["ma_qs_px"].ToString().Trim();
                    if (ma_qs_px == "")
                    {
                        // With no series set, the default "PXD" series for the voucher date and
                        // current user is taken from GetDMQS. Except when editing, the issue
                        // number is cleared at the same time.
                        drv["ma_qs_px"] = GetDMQS(StartupBase.SysObj, "PXD", Convert.ToDateTime(drv["ngay_ct"]), JalroTra.Sys.User.M_User_Id);
                        if (FormTrans.currActionTask != ActionTask.Edit)
                            drv["so_ct_px"] = "";
                    }
                    else
                    {
                        // An existing series is run through the lookup. If it finds no row or
                        // fails its lost-focus check, it is replaced by the default series in the
                        // same way.
                        gbPx.txtMa_qs_px.Text = ma_qs_px;
                        gbPx.txtMa_qs_px.SearchInit();
                        if (gbPx.txtMa_qs_px.RowResult == null || !gbPx.txtMa_qs_px.CheckLostFocus())
                        {
                            drv["ma_qs_px"] = GetDMQS(StartupBase.SysObj, "PXD", Convert.ToDateTime(drv["ngay_ct"]), JalroTra.Sys.User.M_User_Id);
                            if (FormTrans.currActionTask != ActionTask.Edit)
                                drv["so_ct_px"] = "";
                        }
                    }

                    // If no series could be found at all, the issue number is cleared in every
                    // action mode.
                    if (drv["ma_qs_px"].ToString().Trim() == "")
                        drv["so_ct_px"] = "";
                    break;
            }
        }

        public SysObject SysObj
        {
            get { return StartupBase.SysObj; }
        }

        /// <summary>
        /// Removes all spaces from input and, only when the sample chuandata contains spaces, pads
        /// it to the sample's length, on the left when trc is true. For example, with input "12"
        /// and sample "  123" the result is "   12". A sample without spaces, or one shorter than
        /// input, gives the input back without padding.
        /// </summary>
        private string format_Data(string input, string chuandata, bool trc)
        {
            input = input.Replace(" ", "");
            int num = 0;
            if (chuandata.Length > chuandata.Replace(" ", "").Length) num = chuandata.Length - input.Length;
            for (int i = 0; i < num; i++)
            {
                if (trc)
                {
                    input = " " + input;
                }
                else { input += " "; }
            }
            return input;
        }

        /// <summary>
        /// Opens the allocation dialog for an already saved voucher; it shows a message and stops
        /// while the form is still being edited. It runs the first Arttpb procedure over a fixed
        /// wide date range with wildcard account and unit and the voucher's currency. It pads each
        /// saved allocation number to match the so_ct format of the first result row. After the
        /// dialog closes it reloads so_ct_pb from the header table named in m_phdbf.
        /// </summary>
        private void btnSoHD_Click(object sender, RoutedEventArgs e)
        {
            if (IsEditMode)
            {
                ExMessageBox.Show(845, "Phải lưu chứng từ rồi mới phân bổ cho các hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            Arttpb.StartUp.Procedure = "Arttpb;ArttpbModify;ArttpbF3;ArttpbF8;ArttpbAuto;ArttpbDel".Split(';'); 
            object TNgay_Ct1 = new DateTime(1900, 1, 1);
            object TNgay_Ct2 = new DateTime(2079, 6, 6);

            string Ma_dvcs = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_dvcs"].ToString();
            string Ma_nt = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"].ToString();
            string r_Ma_Ct = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_ct"].ToString();
            string r_stt_rec = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString();

            string r_so_ct_pb = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["so_ct_pb"].ToString().Replace(" ", "");
            //--Lay du lieu cho cac tham so cua procedure

            SqlCommand cmdPro = new SqlCommand(Arttpb.StartUp.Procedure[0]);
            cmdPro.CommandType = CommandType.StoredProcedure;
            cmdPro.Parameters.Add("@Ngay_ct1", SqlDbType.VarChar).Value = ((DateTime)TNgay_Ct1).ToString("yyyyMMdd");
            cmdPro.Parameters.Add("@Ngay_ct2", SqlDbType.VarChar).Value = ((DateTime)TNgay_Ct2).ToString("yyyyMMdd");
            cmdPro.Parameters.Add("@Ma_kh", SqlDbType.VarChar).Value = "";
            cmdPro.Parameters.Add("@Tk", SqlDbType.VarChar).Value = "%";
            cmdPro.Parameters.Add("@Tk_tt", SqlDbType.VarChar).Value = "";
            cmdPro.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = "%";
            cmdPro.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = "";
            cmdPro.Parameters.Add("@Ma_nt", SqlDbType.VarChar).Value = Ma_nt.Trim();
            DataSet _ds = SysObj.ExcuteReader(cmdPro);
            var splitStr = r_so_ct_pb.Split(',').ToList();
            int tam = splitStr.Count();
            if (_ds.Tables[0].Rows.Count > 0)
            {
                for (int i = 0; i < tam; i++)
                    splitStr[i] = format_Data(splitStr[i], _ds.Tables[0].Rows[0]["so_ct"].ToString(), true);
            }
            ArttpbView f = new Arttpb.ArttpbView
            {
                Ma_ct_hd = r_Ma_Ct.Replace(" ", ""),
                Arr_so_ct_hd = splitStr,
                Ma_dvcs_hd = Ma_dvcs,
                Stt_rec_hd = r_stt_rec,
                ShowInTaskbar = false,
                Title = M_LAN.Equals("V") ? "Phan bo tien thu cho cac hoa don" : "Allocation of collected money for bills"
            };
            f.SetSource(_ds.Tables[0], _ds.Tables[1]);
            f.ShowDialog();
            // Queued at background priority, so the label is refreshed from the database after the
            // modal dialog has returned. An empty result clears the label.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                SqlCommand _cmd = new SqlCommand("SELECT so_ct_pb FROM " + StartUpTrans.DmctInfo["m_phdbf"].ToString() + " WHERE stt_rec = @Stt_rec");
                _cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = r_stt_rec;
                DataSet dsRes = SysObj.ExcuteReader(_cmd);
                if (dsRes != null && dsRes.Tables.Count > 0 && dsRes.Tables[0].Rows.Count > 0)
                    lblSo_ct_pb.Text = dsRes.Tables[0].Rows[0][0].ToString();
                else
                    lblSo_ct_pb.Text = "";
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private DataTable PhData { get { return StartUpTrans.DsTrans.Tables[0]; } }
        public string Stt_rec
        {
            get { return GetPhValue("stt_rec").ToString(); }
            set { SetPhValue("stt_rec", value); }
        }

        /// <summary>
        /// Reads a column of the current header row. On any exception it returns "" for string
        /// columns, today's date for DateTime columns and null otherwise, so Stt_rec's ToString
        /// gets a value in the usual cases.
        /// </summary>
        public object GetPhValue(string columnName)
        {
            try
            {
                return PhData.Rows[iRow][columnName];
            }
            catch (Exception)
            {
                Type type = PhData.Columns[columnName].DataType;
                if (type.Equals(typeof(string)))
                    return "";
                else
                    if (type.Equals(typeof(DateTime)))
                    return DateTime.Now.Date;
                else
                    return null;
            }
        }

        /// <summary>
        /// Writes a column of the current header row and ignores any exception, so a failed write
        /// leaves the row unchanged without notice.
        /// </summary>
        public void SetPhValue(string columnName, object value)
        {
            try
            {
                PhData.Rows[iRow][columnName] = value;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Loads on first use, and then caches in tblpb, the cttt20 rows whose stt_rec_tt points at
        /// this voucher's stt_rec. lblSo_ct_pb_TextChanged resets the cache so the next click loads
        /// fresh rows.
        /// </summary>
        private DataTable TablePB
        {
            get
            {
                if (tblpb != null)
                    return tblpb;
                string sql = "SELECT a.stt_rec, a.ma_ct, a.so_ct, a.so_ct0 FROM cttt20 a JOIN cttt20 b ON a.stt_rec_tt = b.stt_rec WHERE b.stt_rec = @stt_rec";
                SqlCommand cmdPb = new SqlCommand(sql);
                cmdPb.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = Stt_rec;
                tblpb = StartupBase.SysObj.ExcuteReader(cmdPb).Tables[0];
                return tblpb;
            }
        }
        /// <summary>
        /// Finds the clicked allocation number in TablePB, trimming commas from the text. A "CMO"
        /// voucher is drilled down through the column "so_ct_cmo"; any other type is opened
        /// directly for editing.
        /// </summary>
        private void pnlSo_ct_pb_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock txt = e.Source as TextBlock;
            if (txt == null) return;
            string str_data = txt.Text.Trim(',');
            DataRow drow = TablePB.Rows.Cast<DataRow>().FirstOrDefault(x => (x["so_ct"].ToString().Trim() == str_data));
            if (drow == null) return;
            string tCtbutoan = drow["ma_ct"].ToString();
            string tSttRec = drow["stt_rec"].ToString();
            if (tCtbutoan != "CMO")
                LorlaNor.SysFunc.EditVoucherFromBrowse(tCtbutoan, tSttRec, StartupBase.SysObj.M_ProcessName);
            else
            {
                string col_name = "so_ct_" + tCtbutoan.Trim().ToLower();
                BrowseHelper.DrillDownCodeBy(col_name, tSttRec);
            }
        }


        /// <summary>
        /// Always clears the panel and the TablePB cache, then builds links only for drill-down
        /// type "1"; otherwise the plain label stays visible. A comma is kept on every piece except
        /// the one at the last index, so "A,B" gives "A," and "B".
        /// </summary>
        private void lblSo_ct_pb_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (pnlSo_ct_pb == null) return;
            pnlSo_ct_pb.Children.Clear();
            tblpb = null;

            if (BrowseHelper.DrillDownType != "1") return;
            TextBox txt = sender as TextBox;
            if (txt.Text.Trim() == "") return;
            lblSo_ct_pb.Visibility = System.Windows.Visibility.Hidden;
            string[] arr_data = txt.Text.Trim().Split(',');
            for (int i = 0; i < arr_data.Length; i++)
            {
                string str_data = arr_data[i].Trim();
                if (str_data == "")
                    continue;
                if (i < arr_data.Length - 1)
                    str_data += ",";

                TextBlock tb = new TextBlock();
                tb.Text = str_data;
                tb.Foreground = Brushes.Blue;
                tb.Margin = new Thickness(0, 0, 5, 0);
                tb.Cursor = Cursors.Hand;
                tb.TextDecorations = TextDecorations.Underline;

                pnlSo_ct_pb.Children.Add(tb);
            }
        }

        /// <summary>
        /// In edit mode, copies the payment method from the looked-up row into ht_tt, but only when
        /// ht_tt is still blank, so a value already entered is kept.
        /// </summary>
        private void txtma_thck_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsInEditMode.Value)
            {
                DataRowView drv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                txtma_thck.SearchInit();
                if (txtma_thck.RowResult != null)
                {
                    if (string.IsNullOrEmpty(drv["ht_tt"].ToString().Trim()))
                    {
                        drv["ht_tt"] = txtma_thck.RowResult["ht_tt"].ToString().Trim();
                    }
                }
            }
        }

        #region ---- Dinh kem ----
        /// <summary>
        /// Adds the attachments from Doc.GetFiles to the header's doc_ids and doc_files through
        /// Doc.Concat. A null result leaves both fields unchanged.
        /// </summary>
        private void btnDinhkem_Click(object sender, RoutedEventArgs e)
        {
            DataRowView drv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string stt_rec = drv["stt_rec"].ToString();

            Doc doc = Doc.GetFiles(stt_rec, StartUpTrans.Ma_ct);
            if (doc == null)
                return;

            string doc_ids = drv["doc_ids"].ToString().Trim();
            string doc_files = drv["doc_files"].ToString().Trim();
            doc_ids = Doc.Concat(doc_ids, doc.Doc_Ids);
            doc_files = Doc.Concat(doc_files, doc.Doc_FileNames);

            drv["doc_ids"] = doc_ids;
            drv["doc_files"] = doc_files;
        }
        #endregion

        /// <summary>
        /// Sets tax code "KT" on every detail line whose ma_thue_i is blank, except lines of type
        /// 90.
        /// </summary>
        public static void UpdateEmptyTaxCode(DataSet ds)
        {
            DataRowCollection rows = ds.Tables["TableCT"].Rows;
            for (int i = 0; i < rows.Count; i++)
            {
                if (rows[i]["ma_loai"].ToString().Trim() == "90")
                    continue;

                if (string.IsNullOrEmpty(rows[i]["ma_thue_i"].ToString().Trim()))
                    rows[i]["ma_thue_i"] = "KT";
            }
        }

        /// <summary>
        /// Merges, for each header with a non-blank stt_rec, all its type 90 detail lines into one
        /// new line holding the sums of tien2 and tien_nt2. The new line's other columns keep their
        /// table defaults.
        /// </summary>
        public static void GopDong90(DataSet ds)
        {
            foreach (DataRow drowH in ds.Tables["TablePH"].Rows)
            {
                string stt_rec = (drowH as DataRow)["stt_rec"].ToString().Trim();
                if (string.IsNullOrEmpty(stt_rec)) continue;
                var select90 = ds.Tables["TableCT"].AsEnumerable().Where(x => x["ma_loai"].ToString().Trim() == "90" && x["stt_rec"].ToString().Trim() == stt_rec);
                if (select90.Count() == 0) continue;
                DataRow newROW = ds.Tables["TableCT"].NewRow();
                newROW["stt_rec"] = stt_rec;
                // The new stt_rec0 is the largest existing one for the voucher, compared as a
                // string, with "1" appended, so "003" becomes "0031" and stays unique.
                newROW["stt_rec0"] = ds.Tables["TableCT"].AsEnumerable().Where(x => x["stt_rec"].ToString().Trim() == stt_rec).Max(x => x["stt_rec0"].ToString()) + "1";
                newROW["ma_loai"] = "90";
                newROW["tien2"] = select90.Sum(x => ParseDecimal(x["tien2"], 0));
                newROW["tien_nt2"] = select90.Sum(x => ParseDecimal(x["tien_nt2"], 0));
                // select90 is a deferred query, so it is evaluated again after each Remove and
                // ElementAt(0) is always the next remaining type 90 line. The count is taken first
                // and the new line is added only afterwards, so it is not removed.
                int count = select90.Count();
                for (int i = 0; i < count; i++)
                    ds.Tables["TableCT"].Rows.Remove(select90.ElementAt(0));
                ds.Tables["TableCT"].Rows.Add(newROW);
            }
            ds.Tables["TableCT"].AcceptChanges();
        }

        /// <summary>
        /// Handles DEL and COPY for the selected grid rows only in edit mode and not for
        /// e-invoices. Any other action string, or an empty selection, does nothing.
        /// </summary>
        protected override void OnMultiRecordAction(BasicGridView grd, string action)
        {
            if (grd == null)
                return;
            if (!(IsInEditMode.Value) || this.IsEInvoice)
                return;
            DataRecord[] reccords = grd.GetSelectedRecords().Cast<DataRecord>().ToArray<DataRecord>();
            if (reccords.Length == 0)
                return;
            string str = action;
            if (str != null)
            {
                if (str == "DEL")
                {
                    this.DelMultiRecord(reccords, (object)grd as JalroTra.DataGridView, "ma_vt");
                    return;
                }
                if (str == "COPY")
                {
                    this.CopyMultiRecord(reccords, (object)grd as JalroTra.DataGridView, "ma_vt");
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, with No as the default, then discards any pending cell edit
        /// before removing the selected rows and accepting the table changes. Header totals and tax
        /// are then recomputed from Tables[1]. The active row is restored at its old index, clamped
        /// to the end: with 5 rows, active index 4 and 2 deleted, index 2 becomes active.
        /// </summary>
        private void DelMultiRecord(DataRecord[] reccords, JalroTra.DataGridView grd, string activecolumn)
        {
            if (reccords.Length == 0)
                return;
            int confirm = (int)ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (confirm == (int)MessageBoxResult.No)
                return;
            grd.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
            DataRecord drActive = grd.ActiveRecord as DataRecord;
            if (drActive == null)
                drActive = reccords[0];

            int index = drActive.Index;
            DataView dv = grd.DataSource as DataView;
            DataTable tbl = dv.Table;
            foreach (DataRecord r in reccords)
                tbl.Rows.Remove((r.DataItem as DataRowView).Row);
            tbl.AcceptChanges();

            DataRowView drv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            drv["t_so_luong"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "so_luong", 0);
            drv["t_tien_nt2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 0);
            drv["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 0);
            UpdateTongThue();

            if (grd.Records.Count == 0)
                return;
            if (index >= grd.Records.Count)
                index = grd.Records.Count - 1;
            grd.ActiveRecord = grd.Records[index];
        }

        /// <summary>
        /// Copies the selected rows and then recomputes quantity, amount and tax totals on the
        /// header the same way as deletion does.
        /// </summary>
        private void CopyMultiRecord(DataRecord[] records, JalroTra.DataGridView grd, string activecolumn)
        {
            CopyRecord(records, grd, activecolumn);
            DataRowView drv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            drv["t_so_luong"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "so_luong", 0);
            drv["t_tien_nt2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 0);
            drv["t_tien2"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 0);
            UpdateTongThue();
        }

        /// <summary>
        /// Hands the looked-up row to the cell-based overload only when the lookup found one.
        /// </summary>
        private void OnMa_vt_Changed(Cell cell, AutoCompleteTextBox txt)
        {
            if (txt.RowResult == null) return;
            OnMa_vt_Changed(cell, txt.RowResult);
        }
    }
}
