/*
 * Handles browsing, searching and printing of vouchers, adds detail rows, and sends a receipt row
 * to a stored procedure. The vouchers are held in StartUpTrans.DsTrans, where Tables[0] holds
 * header rows and Tables[1] holds detail rows, linked by stt_rec. V_Xem filters both default views
 * down to the chosen voucher. V_In and NewRowCt read DefaultView[0] of the header table, so they
 * assume its first visible row is the current voucher. IsFastEinvoice decides whether NewRowCt
 * enforces the detail-row limit.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;

using System.Windows.Controls;

using SmVoucherLib;
using SmErrorLib;
using JalroTra;
using System.Windows.Forms;
using System.Linq;

namespace ARCTHDS
{    
    public partial class FrmARCTHDS : SmVoucherLib.FormTrans
    {        
        /// <summary>
        /// Set by V_Xem to the chosen record's row index in Tables[0]. It is static, so every
        /// instance of the form shares it.
        /// </summary>
        public static int iRow;

        #region Tạo phiếu thu
        /// <summary>
        /// Only row 0 of dt is read, and extra rows are ignored. Any failure, including an empty
        /// table, is logged by the catch and not reported to the caller.
        /// </summary>
        private void CreatePT1(DataTable dt)
        {
            try
            {
                SqlCommand sqlCommand = new SqlCommand("exec [dbo].[ARCTHDS-CREATEPT1] @Stt_rec, @Stt_recPT, @ma_qs, @so_ct, @ma_nt, @ty_gia, @ty_giaf, @nguoinop, @lydonop, @ma_gd, @ma_ct");
                sqlCommand.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = dt.Rows[0]["stt_rec"];
                sqlCommand.Parameters.Add("@Stt_recPT", SqlDbType.VarChar).Value = dt.Rows[0]["stt_recPT"];
                sqlCommand.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = dt.Rows[0]["ma_qs"];
                sqlCommand.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = dt.Rows[0]["so_ct"];
                sqlCommand.Parameters.Add("@ma_nt", SqlDbType.VarChar).Value = dt.Rows[0]["ma_nt"];
                sqlCommand.Parameters.Add("@ty_gia", SqlDbType.Decimal).Value = dt.Rows[0]["ty_gia"];
                sqlCommand.Parameters.Add("@ty_giaf", SqlDbType.Decimal).Value = dt.Rows[0]["ty_giaf"];
                sqlCommand.Parameters.Add("@nguoinop", SqlDbType.NVarChar).Value = dt.Rows[0]["nguoinop"];
                sqlCommand.Parameters.Add("@lydonop", SqlDbType.NVarChar).Value = dt.Rows[0]["lydonop"];
                sqlCommand.Parameters.Add("@ma_gd", SqlDbType.VarChar).Value = dt.Rows[0]["ma_gd"];
                // ma_ct is sent as fixed-length Char(3), unlike the other VarChar keys.
                sqlCommand.Parameters.Add("@ma_ct", SqlDbType.Char, 3).Value = dt.Rows[0]["ma_ct"];
                StartupBase.SysObj.ExcuteNonQuery(sqlCommand);
            }
            catch (System.Exception error)
            {
                ErrorLog.CatchMessage(error);
            }
        }
        #endregion
        // Xem và tìm theo điều kiện
        private void V_Xem()
        {
            // The action task is marked as View before the browse opens.
            FormTrans.currActionTask = SmDefine.ActionTask.View;            
            string sEditFields = "";
            string sViewFields = "";

            // The language picks the Vbrowse2 or Ebrowse2 entry, which is split on '|' into edit
            // and view field lists. For example, "a;b|c;d" gives sEditFields "a;b" and sViewFields
            // "c;d". When the entry is null, both lists stay empty.
            if (StartUpTrans.M_LAN.Equals("V"))
            {//Đổi ngôn ngữ
                // Kiểm tra trường Edit Fields
                if (StartUpTrans.CommandInfo["Vbrowse2"] != null)
                {
                    string[] aList = StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split('|');
                    sEditFields = aList[0];
                    sViewFields = aList[1];
                }
            }
            else
            {
                // Kiểm tra trường Edit Fields
                if (StartUpTrans.CommandInfo["Ebrowse2"] != null)
                {
                    string[] aList = StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split('|');
                    sEditFields = aList[0];
                    sViewFields = aList[1];
                }
            }
            // When M_AR_CK is 0, both field lists are passed through StartUp.EditFields before the
            // browse uses them.
            if (StartUp.M_AR_CK == 0)
            {
                sEditFields = StartUp.EditFields(sEditFields);
                sViewFields = StartUp.EditFields(sViewFields);
            }

            // The removal is done on a copy, so the row stays in the dataset.
            DataTable dt = StartUpTrans.DsTrans.Tables[0].Copy();
            dt.Rows.RemoveAt(0); // xóa dòng mới thêm vào

            // The detail view is passed uncopied, and stt_rec is the key that joins the header and
            // detail grids.
            FormView frmView = new FormView(StartupBase.SysObj, dt.DefaultView, StartUpTrans.DsTrans.Tables[1].DefaultView, sEditFields, sViewFields, "stt_rec");
            FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, frmView.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, 1);
            frmView.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? StartUpTrans.CommandInfo["bar"].ToString() : StartUpTrans.CommandInfo["bar2"].ToString());
            // The footer totals are computed over t_tt_nt and t_tt.
            frmView.ListFieldSum = "t_tt_nt;t_tt";
            frmView.TongDorsarelLabel = "Tổng cộng:";
            frmView.frmBrw.LanguageID = "ARCTHDS_6";
            frmView.ShowDialog();
            // If the dialog closes with no active record, the existing filters are left as they
            // were.
            if (frmView.DataGrid.ActiveRecord != null)
            {
                int position = ((Infragistics.Windows.DataPresenter.DataRecord)frmView.DataGrid.ActiveRecord).DataItemIndex;
                if (position >= 0)
                {
                    string stt_rec = (frmView.DataGrid.DataSource as DataView)[position]["stt_rec"].ToString();
                    // DataItemIndex counts from the copy, which lacks the unsaved row at index 0,
                    // so position 0 maps to iRow 1 in the original table.
                    iRow = position + 1;
                    // Filtering both tables on stt_rec makes the chosen voucher header
                    // DefaultView[0] and limits the detail view to its lines.
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                }
            }
        }

        private void V_Tim()
        {
            try
            {
                FormTrans.currActionTask = SmDefine.ActionTask.View;                
                FrmTim3 frmTim = new FrmTim3(StartupBase.SysObj, StartUpTrans.filterId, StartUpTrans.filterView);               
                // The series lookup is limited to rows whose ma_cts contains HDS, with status 1,
                // that also match StrFilterQS.
                frmTim.txtMa_qs.Filter = "ma_cts like '%HDS%' and status =1 AND (" + StrFilterQS + ")";
                frmTim.ShowDialog();
            }
            catch (System.Exception error)
            {
                ErrorLog.CatchMessage(error);
            }
            // This call is outside the try block, so it runs even when the search dialog throws.
            LoadButtonPhatHanh();
        }

        private void V_In()
        {
            // The series lookup is refreshed and its current row stored in StartUp.qsResult before
            // the voucher is loaded for printing.
            FrmIn frmIn = new FrmIn(IsNd51);
            txtMa_qs.SearchInit();
            StartUp.qsResult = txtMa_qs.RowResult;

            string strSql = string.Empty;
            strSql = "exec LoadVoucher @ma_ct, @PhFilter, @CtFilter, @GtFilter, @Sl_ct";
            SqlCommand sqlCommand = new SqlCommand(strSql);
            sqlCommand.Parameters.Add("@ma_ct", SqlDbType.Char).Value = StartUpTrans.Ma_ct;
            string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            // Only the current voucher is selected. The "1=1" filters put no limit on the detail
            // and other tables, and Sl_ct is 1.
            sqlCommand.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = "stt_rec = '" + stt_rec + "'";
            sqlCommand.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            sqlCommand.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            sqlCommand.Parameters.Add("@Sl_ct", SqlDbType.Int).Value = 1;
            frmIn.dsSource = StartupBase.SysObj.ExcuteReader(sqlCommand);
            // At least two result tables are expected, renamed to the names the print form uses.
            frmIn.dsSource.Tables[0].TableName = "TablePH";
            frmIn.dsSource.Tables[1].TableName = "TableCT";

            // When a header row has a non-empty ten_kh_thue, it replaces ten_kh for printing. A
            // DBNull value converts to "" and leaves ten_kh unchanged.
            foreach (DataRow dr in frmIn.dsSource.Tables[0].Rows )
            {
                if (dr["ten_kh_thue"].ToString() != "") dr["ten_kh"] = dr["ten_kh_thue"];
            }

            frmIn.ShowDialog();
        }

        /// <summary>
        /// Returns true only when M_SD_HDDT trims to "1", the unit's lookup finds a row whose
        /// dich_vu_hddt is "4", and GetSd_hddt_yn of the series row's is_hddt casts to 1.
        /// SearchInit runs first so RowResult is current.
        /// </summary>
        private bool IsFastEinvoice(string ma_dvcs)
        {
            txtMa_qs.SearchInit();
            if (StartUp.M_SD_HDDT.Trim().Equals("1"))
            {
                SqlCommand sqlCommand = new SqlCommand("SELECT dich_vu_hddt FROM tkhddt WHERE ma_kn = (SELECT ma_kn FROM tkhddtdv WHERE ma_dvcs = @ma_dvcs)");
                // A null unit code is sent as DBNull.
                sqlCommand.Parameters.Add("@ma_dvcs", SqlDbType.NVarChar).Value = (object)ma_dvcs ?? DBNull.Value;
                DataTable dt = StartupBase.SysObj.ExcuteReader(sqlCommand).Tables[0];
                // When the unit has no matching row, the limit check is skipped.
                if (dt.Rows.Count == 0) return false;
                else
                {
                    if (dt.Rows[0]["dich_vu_hddt"].ToString().Equals("4")) // fast e-ind
                        if ((int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1) // hoa don dien tu
                            return true; else return false;
                        else return false;
                }
            }
            else return false;
                
        }

        /// <summary>
        /// Appends a blank detail row to the current voucher.
        /// </summary>
        private void NewRowCt()
        {
            //check so dong chi tiet hoa don
            if (IsFastEinvoice(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString()))
            {
                // The count includes the row about to be added. With a limit of 10 and 10 visible
                // rows, 11 > 10 shows the message and adds nothing.
                int countRowCt = StartUpTrans.DsTrans.Tables[1].DefaultView.Count + 1;
                if (countRowCt > StartUp.M_LIMIT_HDDT_CT)
                {
                    ExMessageBox.Show(8015, StartupBase.SysObj, "Số dòng chi tiết hóa đơn không được lớn hơn khai báo!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return;
                }
            }

            System.Data.DataRow row = StartUpTrans.DsTrans.Tables[1].NewRow();
            row["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            int stt_rec0Ct = 0;
            int countRow = 0;
            if (GrdCt.Records.Count > 0)
            {
                // Takes the largest stt_rec0 among the current voucher's non-deleted rows. It
                // compares strings, so correct ordering depends on the fixed-width
                // M_FORMAT_stt_rec0 format. If no row matches, Max returns null and countRow stays
                // 0.
                string maxValue = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.RowState != DataRowState.Deleted && b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString())
                    .Max(x => x.Field<string>("stt_rec0"));
                if (maxValue != null)
                    int.TryParse(maxValue.ToString(), out countRow);

            }

            stt_rec0Ct = countRow;
            stt_rec0Ct++;
            // The next sequence number is formatted with the system format. For example, a max of
            // "003" gives 4, which is then formatted.
            row["stt_rec0"] = string.Format(StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), stt_rec0Ct);
            row["ma_ct"] = StartUpTrans.Ma_ct;                       
            // The date comes from txtNgay_ct, or today's date when it has no value.
            row["ngay_ct"] = txtNgay_ct.Value == null ? DateTime.Now.Date : txtNgay_ct.dValue.Date;
            // Amount, price, quantity, discount and tax fields start at zero.
            row["tien_nt2"] = 0;
            row["tien2"] = 0;
            row["gia_nt2"] = 0;
            row["gia2"] = 0;
            row["so_luong"] = 0;
            row["tl_ck"] = 0;
            row["ck_nt"] = 0;
            row["thue_suati"] = 0;
            row["thue_nt"] = 0;
            row["ck"] = 0;
            row["thue"] = 0;            
            // Free code fields are carried from the existing detail rows into the new row before
            // it is added.
            FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, row, 1);            
            StartUpTrans.DsTrans.Tables[1].Rows.Add(row);            
        }

        private void GrdCt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {                           
            // Focus is queued at Background priority so it runs after the grid finishes handling
            // the deletion.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.txtma_thck.IsFocus = true;
            }), System.Windows.Threading.DispatcherPriority.Background);            
        }
    }
}
