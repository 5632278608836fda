/*
 * Runs several toolbar actions of a voucher form whose header rows live in
 * StartUpTrans.DsTrans.Tables[0] and whose detail lines live in Tables[1]: a check before saving
 * against linked issue records, copying the current voucher into a new one, browsing, searching
 * and printing. CheckSlhdVuotSlxuat gathers the linked references from the detail lines and asks a
 * stored procedure for their dates and quantities. It uses IsInMonth to compare each date with the
 * header's ngay_ct. V_Copy shows a copy dialog and hands off to OnCopy, which builds a new header
 * row and cleaned detail rows in the shared DataSet and then defers UI refreshes through the
 * Dispatcher. Browse and search let the user pick a voucher, which is then refiltered through
 * StartUp.DataFilter, while printing loads the voucher through LoadVoucher, reshapes it and opens
 * the print form.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using SmDefine;
using SmVoucherLib;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;

using LordeVik;
using static JalroTra.Sys;
using InvtLib;




#endregion

namespace INSocthda
{
	/// <summary>
	/// Interaction logic for FrmINSocthda.xaml
	/// </summary>
	public partial class FrmINSocthda : SmVoucherLib.FormTrans
	{
        /// <summary>
        /// Returns true when the save should stop: either the user answers No to the month warning,
        /// or, in Edit mode only, some detail line asks for more than the remaining quantity.
        /// Returns false otherwise.
        /// </summary>
        private bool CheckSlhdVuotSlxuat(string stt_rec)
        {
            // The two lists stay parallel, because both skip the same rows, so position i in each
            // joined string comes from the same detail row. Example: rows (A,001), ("",002),
            // (B,003) give "A;B" and "001;003".
            List<string> pxlist = new List<string>();
            List<string> pxlist0 = new List<string>();
            foreach (DataRowView rowItem in SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                string stt_rec_px = rowItem["stt_rec_px"].ToString().Trim();
                string stt_rec0_px = rowItem["stt_rec0_px"].ToString().Trim();
                if (stt_rec_px == "")
                    continue;
                pxlist.Add(stt_rec_px);
                pxlist0.Add(stt_rec0_px);

            }
            // The code reads stt_rec, stt_rec0, ngay_px, sl_xuat and sl_hd from the first table
            // this procedure returns.
            SqlCommand sql = new SqlCommand("CheckIssueOfInvoice");
            sql.CommandType = CommandType.StoredProcedure;
            sql.Parameters.Add("@Stt_rec", System.Data.SqlDbType.VarChar).Value = stt_rec;
            sql.Parameters.Add("@ListStt_rec", System.Data.SqlDbType.VarChar).Value = string.Join(";", pxlist.ToArray());
            sql.Parameters.Add("@ListStt_rec0", System.Data.SqlDbType.VarChar).Value = string.Join(";", pxlist0.ToArray());
            DataSet ds = JalroTra.Sql.ExcuteReader(sql);
            var dt = ds.Tables[0];
            // FindRows further down searches by this two-column sort, so the sort must be set and
            // its column order must match the key arrays.
            dt.DefaultView.Sort = "stt_rec,stt_rec0";
            // A missing date counts as in-month, so only non-null dates from another month or year
            // raise the question. The default button is No.
            bool check = dt.DefaultView.Cast<DataRowView>()
                           .Any(x => !IsInMonth(x["ngay_px"]));
            if (check)
            {
                if (JalroTra.ExMessageBox.Show(3323, "Hóa đơn khác tháng với phiếu xuất bán. Có chắc chắn lưu chứng từ?",
                                 MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    // Returning true here blocks the save whatever the current action is.
                    return true;

                }
            }

            // The quantity check runs only when editing; every other action passes once the month
            // question is answered.
            if (currActionTask != ActionTask.Edit)
                return false;
            // pxlist is reused to collect the ma_vt of flagged lines; only its count decides the
            // result.
            pxlist.Clear();
            foreach (DataRowView rowItem in SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                string stt_rec_px = rowItem["stt_rec_px"].ToString().Trim();
                string stt_rec0_px = rowItem["stt_rec0_px"].ToString().Trim();
                if (stt_rec_px == "")
                    continue;

                // If no procedure row matches, sl_du stays 0, so any positive so_luong is flagged.
                var items = dt.DefaultView.FindRows(new[] { stt_rec_px, stt_rec0_px });
                var sl_hd = JalroTra.Sys.Data.ToDec(rowItem["so_luong"]);
                decimal sl_xuat = 0;
                decimal sl_hd_xuat = 0;
                decimal sl_du = 0;
                if (items.Length > 0)
                {
                    sl_xuat = JalroTra.Sys.Data.ToDec(items[0]["sl_xuat"]);
                    sl_hd_xuat = JalroTra.Sys.Data.ToDec(items[0]["sl_hd"]);
                    // Example: sl_xuat 10 and sl_hd 6 give sl_du 4; a line with so_luong 5 is
                    // flagged, but one with 4 passes.
                    sl_du = sl_xuat - sl_hd_xuat;
                }
                if (sl_du < sl_hd)
                    pxlist.Add(rowItem["ma_vt"].ToString().Trim());

            }
            if (pxlist.Count == 0)
                return false;
            JalroTra.ExMessageBox.Show(3223, "Sl xuất vượt quá sl phiếu xuất!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return true;
        }
        /// <summary>
        /// Compares only month and year, so the first and last day of one month match, while the
        /// same month in different years does not.
        /// </summary>
        private bool IsInMonth(object date)
        {
            if (date == DBNull.Value)
                return true;
            DateTime dt1 = (DateTime)date;
            // Reads the header of the first visible row; the cast requires ngay_ct to hold a
            // DateTime.
            DateTime dt2 = (DateTime)SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
            if (dt1.Month != dt2.Month || dt1.Year != dt2.Year)
                return false;
            return true;
        }
        private void V_Copy()
		{
            // Nothing happens when no voucher is loaded, that is, when the header's stt_rec is
            // blank.
            if (string.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
                return;
            _formcopy = new FrmCopy();
            DsVitual = null;
            // OnCopy runs only when the dialog returns true; cancelling leaves the data untouched.
            if (_formcopy.ShowDialog() != true)
                return;
            OnCopy();
            LoadButtonPhatHanh();
        }
        /// <summary>
        /// Creates a new voucher from the row at iRow. It clones the header under a fresh key,
        /// resets the numbering and linked-document fields, appends cleaned copies of the visible
        /// detail lines, and then refreshes the customer, VAT and tab UI in deferred callbacks.
        /// </summary>
        private void OnCopy()
        {
            currActionTask = ActionTask.Copy;
            // loai is read from the source before anything changes, and later decides both the
            // ma_qs_px handling and which lines are dropped.
            string loai = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd_hd"].ToString();
            string stt_rec = DataProvider.NewTrans(StartupBase.SysObj, SmVoucherLib.StartUpTrans.Ma_ct, Option.M_WS_ID);
            // currActionTask is already Copy when this returns without a new key.
            if (string.IsNullOrEmpty(stt_rec))
                return;
            DataRow newRow = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].NewRow();
            // All columns are copied from the source header, then the e-invoice, payment-link,
            // attachment, numbering and print-count fields are overwritten so the copy does not
            // inherit them.
            newRow.ItemArray = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;
            // sd_hddt_yn is cleared only when M_SD_HDDT is "0"; otherwise the source value stays.
            if (Option.M_SD_HDDT.Equals("0"))
                newRow["sd_hddt_yn"] = 0;
            newRow["tinh_trang_hddt"] = 0;
            newRow["convert_hddt"] = 0; //chua chuyển đổi HĐĐTĐT
            newRow["mau_hddt"] = DBNull.Value;
            newRow["so_seri_hddt"] = DBNull.Value;
            newRow["so_ct_hddt"] = DBNull.Value;
            newRow["ma_hddt"] = DBNull.Value;
            newRow["ma_tt"] = DBNull.Value;
            newRow["so_ct_hddt0"] = DBNull.Value;
            newRow["so_seri_hddt0"] = DBNull.Value;
            newRow["mau_hddt0"] = DBNull.Value;
            newRow["stt_rec"] = stt_rec;
            newRow["stt_rec_pt"] = "";
            newRow["so_ct_pt"] = "";
            newRow["ma_ct_pt"] = "";
            newRow["ma_qs_pt"] = "";
            newRow["ma_gd"] = "1";
            newRow["ty_gia_hd"] = DBNull.Value;
            newRow["doc_ids"] = "";
            newRow["doc_files"] = "";
            newRow["ten_kh_thue"] = "";
            newRow["is_show_vat"] = 0;
            newRow["is_qlinso"] = 1;
            newRow["ngay_ct"] = _formcopy.ngay_ct;
            newRow["status"] = StartUpTrans.DmctInfo["ma_post"];
            // The filter puts ma_post in unquoted, and [0] requires tbStatus to hold a matching
            // status row.
            newRow["ten_post"] = StartUpTrans.tbStatus.Select("ma_post =" + StartUpTrans.DmctInfo["ma_post"])[0]["ten_post"];
            // ngay_lct follows the dialog date only when M_ngay_lct is "0"; otherwise it keeps the
            // source value.
            if (SmVoucherLib.StartUpTrans.M_ngay_lct.Trim().Equals("0"))
            {
                newRow["ngay_lct"] = _formcopy.ngay_ct;
            }
            // The series is chosen for the new date and user, with the source ma_qs passed along.
            // A new so_ct is generated only when a series comes back; otherwise it is left blank.
            newRow["ma_qs"] = GetDMQS(StartupBase.SysObj, SmVoucherLib.StartUpTrans.Ma_ct, Convert.ToDateTime(newRow["ngay_ct"]), User.M_User_Id,
                                      newRow["ma_qs"].ToString().Trim());

            if (newRow["ma_qs"].ToString().Trim() != "")
                newRow["so_ct"] = GetNewSoct(StartupBase.SysObj, newRow["ma_qs"].ToString());
            else
                newRow["so_ct"] = "";
            // When loai is "1", the issue side gets its own series and an empty number; otherwise
            // it mirrors the invoice's ma_qs and so_ct.
            if (loai == "1")
            {
                newRow["ma_qs_px"] = GetDMQS(StartupBase.SysObj, SmVoucherLib.StartUpTrans.Ma_ct, Convert.ToDateTime(newRow["ngay_ct"]), User.M_User_Id,
                                         newRow["ma_qs_px"].ToString().Trim());
                newRow["so_ct_px"] = "";
            }
            else
            {
                newRow["ma_qs_px"] = newRow["ma_qs"];
                newRow["so_ct_px"] = newRow["so_ct"];
            }

            newRow["so_ct_kt_info"] = "";
            newRow["so_cttmp"] = newRow["so_ct"];
            newRow["sl_in"] = 0;
            // When the selected series has is_hddt resolving to 1, the template, serial and padded
            // number replace the DBNull values set above, with so_ct padded to So_ct_length.
            gbInv.txtMa_qs.SearchInit();
            var oMaqsEInvoiceResult = gbInv.txtMa_qs.RowResult;
            if (oMaqsEInvoiceResult != null && GetSd_hddt_yn(oMaqsEInvoiceResult["is_hddt"]) == 1)
            {

                newRow["mau_hddt"] = oMaqsEInvoiceResult["mau_hd"].ToString();
                newRow["so_seri_hddt"] = oMaqsEInvoiceResult["so_seri"].ToString();
                newRow["so_ct_hddt"] = StartUp.PadLeft(newRow["so_ct"], StartUp.So_ct_length);
            }
            newRow["so_ct_pb"] = "";
            // The new header is appended last, which the iRow assignment below depends on.
            SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Add(newRow);

            if (SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
            {
                // ToTable copies only the visible lines, so the source voucher's own rows are not
                // modified by the changes below.
                System.Data.DataTable Table_ct = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable();

                //  bỏ các dòng phiếu xuất dịch vụ giao thông theo TT338 
                if (loai == "3")
                {
                    // Matches are collected into an array first, because removing rows while
                    // enumerating Rows would throw.
                    DataRow[] items = Table_ct.Rows
                                           .Cast<DataRow>().Where(
                                            x =>
                                            {
                                                var loai2 = x["loai_vt"].ToString().Trim();
                                                return StartUp.IsLoai7181(loai2);
                                            }
                                            ).ToArray();
                    foreach (DataRow item in items)
                        Table_ct.Rows.Remove(item);
                }

                // kho

                System.Data.DataTable table_ma_kho_i = GetListTk_vt(Table_ct, "ma_kho_i", "ma_vt");
                // FindRows below looks up by (ma_kho_i, ma_vt) in this sort order.
                table_ma_kho_i.DefaultView.Sort = "ma_kho,ma_vt";

                foreach (DataRow rowItem in Table_ct.Rows)
                {
                    // Prices and amounts are zeroed, links to issue and sales documents are
                    // blanked, and stt_rec ties each line to the new header.
                    rowItem["tien_cl_nt"] = 0;
                    rowItem["tien_cl"] = 0;
                    rowItem["gia"] = 0;
                    rowItem["tien"] = 0;
                    rowItem["gia_nt"] = 0;
                    rowItem["tien_nt"] = 0;
                    rowItem["stt_rec"] = stt_rec;
                    rowItem["stt_rec_px"] = "";
                    rowItem["stt_rec0_px"] = "";
                    rowItem["so_px"] = "";
                    rowItem["stt_rec_hdb"] = "";
                    rowItem["stt_rec0_hdb"] = "";
                    rowItem["so_hdb"] = "";
                    rowItem["ma_hd_i"] = "";
                    rowItem["key_hdb"] = "";


                    string ma_kho_i = rowItem["ma_kho_i"].ToString().Trim();
                    string ma_vt = rowItem["ma_vt"].ToString().Trim();
                    var items = table_ma_kho_i.DefaultView.FindRows(new[] { ma_kho_i, ma_vt });
                    // Lines with no lookup match, or with a blank tk_vt, keep the account copied
                    // from the source.
                    if (items.Length == 0)
                        continue;
                    string tk_vt = items[0]["tk_vt"].ToString().Trim();
                    if (tk_vt != "")
                        rowItem["tk_vt"] = tk_vt;
                }
                // Columns that Tables[1] lacks are ignored during the merge.
                SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Merge(Table_ct, true, MissingSchemaAction.Ignore);
            }
            // iRow_old keeps the source position, and DataFilter narrows the views to the copy, so
            // DefaultView[0] now refers to it.
            iRow_old = iRow;
            iRow = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUp.DataFilter(stt_rec);
            IsInEditMode.Value = true;
            IsCheckedCo_ck.Value = ChkCo_ck.IsChecked.Value;
            // The deferred work runs after the current changes are processed. IsDataChanged stays
            // false through the lost-focus call and becomes true only in the inner callback, which
            // runs after UpdateTonKho because it is queued later.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                GrdLayoutInv.txtMa_kh.SearchInit();
                GrdLayoutInv.txtMa_kh.IsDataChanged = false;
                GrdLayoutInv.txtMa_kh_PreviewLostFocus(null, null);
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["isrecieve_mail"] = 0;
                CopyVATInfoInPh();
                GrdLayoutInv.txtMa_kh.IsFocus = true;
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    GrdLayoutInv.txtMa_kh.IsDataChanged = true;
                    tabctrlMain.SelectedIndex = 0;
                    GrdLayoutInv.OnCopy();
                    GrdLayoutpx.OnCopy();

                }));
                UpdateTonKho();

            })); 
            // Runs synchronously, before either deferred callback.
            SetDkloc_ma_vt(loai);
        }

       
		/// <summary>
		/// Opens a browse list of header rows and switches the form to the row the user leaves
		/// active.
		/// </summary>
		private void V_Xem()
		{
            currActionTask = ActionTask.View;

            DataTable table = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Copy();
            // The first header row is dropped from the list, so grid index i maps to header row
            // i+1. Example: picking index 2 sets iRow to 3.
            table.Rows.RemoveAt(0);
            // HiddenFieldIsSetted makes these column edits happen at most once, even across later
            // calls.
            if (StartUp.M_AR_CK == 0 && !StartUp.HiddenFieldIsSetted)
            {
                StartUp.StringBrowse1 = StartUp.EditCkFields(StartUp.StringBrowse1);
                StartUp.StringBrowse2 = StartUp.EditCkFields(StartUp.StringBrowse2);
                StartUp.StringBrowse3 = StartUp.EditCkFields(StartUp.StringBrowse3);
                StartUp.StringBrowse4 = StartUp.EditCkFields(StartUp.StringBrowse4);
            }
            if (StartUp.M_KM_CK == 0 && !StartUp.HiddenFieldIsSetted)
            {
                StartUp.StringBrowse1 = StartUp.EditKmFields(StartUp.StringBrowse1);
                StartUp.StringBrowse2 = StartUp.EditKmFields(StartUp.StringBrowse2);
                StartUp.StringBrowse3 = StartUp.EditKmFields(StartUp.StringBrowse3);
                StartUp.StringBrowse4 = StartUp.EditKmFields(StartUp.StringBrowse4);
            }
            StartUp.HiddenFieldIsSetted = true;
            FormView frmView = new FormView(StartupBase.SysObj, table.DefaultView, SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView, StartUp.StringBrowse1, StartUp.StringBrowse2, "stt_rec");
            frmView.ListFieldSum = "t_tt_nt;t_tt";
            frmView.TongDorsarelLabel = "Tổng thanh toán";

            frmView.frmBrw.Title = StartUp.M_Tilte;

            SmVoucherLib.FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, frmView.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, 1);

            frmView.frmBrw.LanguageID = "INSocthda_9";
            frmView.ShowDialog();

            
            // With no active record or a negative index, the current voucher stays as it was, but
            // the buttons are still reloaded.
            if (frmView.DataGrid.ActiveRecord != null)
            {
                int iIndex = (frmView.DataGrid.ActiveRecord as DataRecord).DataItemIndex;

                if (iIndex >= 0)
                {
                    string stt_rec = (frmView.DataGrid.DataSource as DataView)[iIndex]["stt_rec"].ToString();
                    iRow = iIndex + 1;
                    StartUp.DataFilter(stt_rec);

                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());

                    #region 111444
                    UpdateTonKho("2");
                    #endregion

                }
            }

            LoadButtonPhatHanh();
        }
		/// <summary>
		/// Opens the search dialog, which is limited to series whose ma_cts contains HDA, with
		/// status 1 and matching base.StrFilterQS. Stock is refreshed after the dialog closes.
		/// </summary>
		private void V_Tim()
		{
			try
			{
                currActionTask = ActionTask.View;
                FrmSearchINSocthda frm = new FrmSearchINSocthda(SmVoucherLib.StartUpTrans.filterId, SmVoucherLib.StartUpTrans.filterView);
                frm.txtMa_qs.Filter = "ma_cts like '%HDA%' and status =1 AND ("+base.StrFilterQS+")";
                frm.Closed += _FrmTim_Closed;
                frm.ShowDialog();
                #region 111444
                UpdateTonKho("2");
                #endregion
                frm = null;
            }
			catch (Exception ex)
			{
				// Errors are logged; LoadButtonPhatHanh sits outside the try block, so it still
				// runs.
				ErrorLog.CatchMessage(ex);
			}
           
            LoadButtonPhatHanh();
        }
        private void _FrmTim_Closed(object sender, EventArgs e)
        {
            // Refreshes grid column visibility from the currency of the first visible header row.
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
        }
        /// <summary>
        /// Builds a print DataSet for the current voucher and opens the print form.
        /// </summary>
        private void V_In()
        {
            hinhthuc_tt = txtHt_tt.Text.Trim();

            try
            {
                FrmPrintINSocthda frm = new FrmPrintINSocthda(this.IsNd51);
                gbInv.txtMa_qs.SearchInit();
                StartUp.qsResult = gbInv.txtMa_qs.RowResult;
                // When the series control has no row, the series is looked up by its text instead.
                if (StartUp.qsResult == null)
                    StartUp.qsResult = StartUp.GetDmqsInfo(gbInv.txtMa_qs.Text.Trim());

                #region Load db print
                string sqlString = string.Empty;

                sqlString = "exec LoadVoucher @ma_ct, @PhFilter, @CtFilter, @GtFilter, @Sl_ct";

                SqlCommand sql = new SqlCommand(sqlString);
                sql.Parameters.Add("@ma_ct", System.Data.SqlDbType.Char).Value = SmVoucherLib.StartUpTrans.Ma_ct;

                var stt_rec = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                // Single quotes are doubled so the key stays inside the literal, so a'b becomes
                // 'a''b'. The CT and GT filters "1=1" add no restriction.
                sql.Parameters.Add("@PhFilter", System.Data.SqlDbType.NVarChar, 4000).Value =
                    "stt_rec = '" + stt_rec.Replace("'", "''") + "'";
                sql.Parameters.Add("@CtFilter", System.Data.SqlDbType.NVarChar, 4000).Value = "1=1";
                sql.Parameters.Add("@GtFilter", System.Data.SqlDbType.NVarChar, 4000).Value = "1=1";
                sql.Parameters.Add("@Sl_ct", System.Data.SqlDbType.Int).Value = 1;

                frm.DsPrint = JalroTra.Sql.ExcuteReader(sql); //load data print
                // Later code and the print form refer to these tables by name.
                frm.DsPrint.Tables[0].TableName = "TablePH";
                frm.DsPrint.Tables[1].TableName = "TableCT";
                #endregion Load db print

                #region padend
                // For printing, ten_kh_thue replaces ten_kh when it is set, and the totals take
                // their *_kem_km counterparts.
                foreach (DataRow row in frm.DsPrint.Tables[0].Rows)
                {
                    if (row["ten_kh_thue"].ToString() != "")
                        row["ten_kh"] = row["ten_kh_thue"];
                    //GÁN NGƯỢC LẠI 
                    row["t_tien_sau_ck_nt"] = row["t_th_sau_ck_kem_km_nt"];
                    row["t_tien_sau_ck"] = row["t_th_sau_ck_kem_km"];
                    row["t_tien_nt2"] = row["t_th_sau_ck_kem_km_nt"];
                    row["t_tien2"] = row["t_th_sau_ck_kem_km"];
                    row["t_thue_nt"] = row["t_thue_kem_km_nt"];
                    row["t_thue"] = row["t_thue_kem_km"];
                    row["t_tt_nt"] = row["t_tt_kem_km_nt"];
                    row["t_tt"] = row["t_tt_kem_km"];
                }
                StartUp.LoadDmkm();
                // Converted quantity and price default to the base values. Lines with a promotion
                // code get its print names appended, so ten_vt "X" with ten_km_in "Y" becomes "X -
                // Y".
                foreach (var item in frm.DsPrint.Tables[1].AsEnumerable())
                {
                    item["sl_qd"] = item["so_luong"];
                    item["gia_qd_nt"] = item["gia_nt"];
                    item["gia_qd"] = item["gia"];
                    item["gia_qd_nt2"] = item["gia_nt2"];
                    item["gia_qd2"] = item["gia2"];
                    var km_ck = item["km_ck"].ToString().Trim();
                    if (km_ck == "" || km_ck == "0")
                        continue;
                    DataRow rowItem = StartUp.GetKm(km_ck);
                    if (rowItem == null)
                        continue;
                    string ten_km_in = rowItem["ten_km_in"].ToString().Trim();
                    string ten_km_in2 = rowItem["ten_km_in2"].ToString().Trim();
                    if (ten_km_in != "")
                        item["ten_vt"] = item["ten_vt"].ToString().Trim() + " - " + ten_km_in;
                    if (ten_km_in2 != "")
                        item["ten_vt2"] = item["ten_vt2"].ToString().Trim() + " - " + ten_km_in2;
                }
                // The order matters: tax codes and line merging come before CalTax, and the
                // converted quantities are overwritten afterwards.
                UpdateEmptyTaxCode(frm.DsPrint);
                GopDong90(frm.DsPrint);
                CalTax(frm.DsPrint.Tables[0], frm.DsPrint.Tables[1]);
                #region fix so luong qd sau khi goi ham CalTax
                var ph_stt_rec = frm.DsPrint.Tables["TablePH"].Rows[0]["stt_rec"].ToString();
                var sql2 = new SqlCommand("EXEC dbo.[INSOCTHDA-Getslqd] @stt_rec");
                sql2.Parameters.Add("@stt_rec", System.Data.SqlDbType.VarChar).Value = ph_stt_rec;

                DataSet ds = StartupBase.SysObj.ExcuteReader(sql2);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    decimal sl_qd = 0;
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        // Procedure rows are matched to lines by stt_rec0 as a string, and the
                        // cast below requires sl_qd to arrive as a decimal.
                        var items = frm.DsPrint.Tables[1].AsEnumerable().Where(c => c.Field<string>("stt_rec0") == row["stt_rec0"].ToString());
                        foreach (var item in items)
                        {
                            item["sl_qd"] = sl_qd = (decimal)row["sl_qd"];
                            item["gia_qd_nt"] = row["gia_qd_nt"];
                            item["gia_qd"] = row["gia_qd"];
                            item["gia_qd_nt2"] = row["gia_qd_nt2"];
                            item["gia_qd2"] = row["gia_qd2"];
                        }
                    }
                }
                #endregion
                // The converted-quantity total is written back to the live header row, not only to
                // the print copy.
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_sl_qd"] = SumFunction(frm.DsPrint.Tables[1], "sl_qd", 0);

                // The added columns take their defaults on existing rows: so_lien 1, so_ct_goc 0,
                // ban_sao "", tag 0 and stt "".
                DataColumn column = null;
                column = new DataColumn("so_lien", typeof(int));
                column.DefaultValue = 1;
                frm.DsPrint.Tables["TablePH"].Columns.Add(column);
                column = new DataColumn("so_ct_goc", typeof(int));
                column.DefaultValue = 0;
                frm.DsPrint.Tables["TablePH"].Columns.Add(column);
                column = new DataColumn("ban_sao", typeof(string));
                column.DefaultValue = "";
                frm.DsPrint.Tables["TablePH"].Columns.Add(column);

                column = new DataColumn("tag", typeof(int));
                column.DefaultValue = 0;
                frm.DsPrint.Tables["TableCT"].Columns.Add(column);
                column = new DataColumn("stt", typeof(string));
                column.DefaultValue = "";
                frm.DsPrint.Tables["TableCT"].Columns.Add(column);
                #endregion

                // Both tables are narrowed to the voucher key, and detail lines are ordered by
                // stt_rec0.
                frm.DsPrint.Tables["TablePH"].DefaultView.RowFilter = "stt_rec= '" + ph_stt_rec + "'";
                frm.DsPrint.Tables["TableCT"].DefaultView.RowFilter = "stt_rec= '" + ph_stt_rec + "'";
                frm.DsPrint.Tables["TableCT"].DefaultView.Sort = "stt_rec0";
                frm.DsPrint.Tables.Add(StartUp.GetDmnt());
                frm.DsPrint.Tables.Add(CreateTableInfo());
                // The seller and buyer tax-code tables come from the system option and from the
                // header's ma_so_thue, trimmed of trailing spaces.
                frm.DsPrint.Tables.Add(CreateTableMST(JalroTra.Sys.Option.M_MA_THUE, "TableMST_NB"));
                frm.DsPrint.Tables.Add(CreateTableMST(frm.DsPrint.Tables["TablePH"].Rows[0]["ma_so_thue"].ToString().TrimEnd(), "TableMST_NM"));
                StartUp.CreateFormatMoney(frm.DsPrint);
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                // When an error is raised before ShowDialog, the print form is never shown.
                ErrorLog.CatchMessage(ex);
            }
        }
  
    }
}
