/*
 * Handles a voucher form's posting, browsing, search, printing and detail-row actions, all working
 * on the shared dataset StartUpTrans.DsTrans, where Tables[0] holds voucher headers and Tables[1]
 * holds detail lines, each linked by stt_rec. Browsing narrows the DefaultView of both tables to
 * one stt_rec, and later steps read the current header from DefaultView[0]. Adding a detail line
 * first checks the e-invoice line limit, then numbers the line from the highest existing stt_rec0.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Data.SqlClient;

using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;

using JalroTra;
using SmVoucherLib;

namespace ARCTHD4
{
    public partial class FrmArcthd1
    {
        #region Nhóm các hàm dùng chung
        /// <summary>
        /// Because of ThreadStatic, each thread sees its own value; when it is null, Post falls
        /// back to the current header row.
        /// </summary>
        [ThreadStatic]
        private static string postStt_rec;
        private void Post()
        {
            VoucherAction.Posting();
            string sPostSql = "exec [dbo].{0} @stt_rec";
            // Post_store must have at least three entries for index 2 to name the procedure;
            // otherwise the default procedure is used.
            if (StartUpTrans.Post_store != null && StartUpTrans.Post_store.Length > 2)
                sPostSql = string.Format(sPostSql, StartUpTrans.Post_store[2]);
            else
                sPostSql = string.Format(sPostSql, "[ARCTHD4-Post]");
            SqlCommand objCmd = new SqlCommand(sPostSql);
            objCmd.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = postStt_rec ?? StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            Sql.ExcuteNonQuery(objCmd);
            VoucherAction.Posted();
        }

        private void V_Xem()
        {
            FormTrans.currActionTask = SmDefine.ActionTask.View;
            // Works on a copy so that removing the first row does not change the shared header
            // table.
            DataTable dtViewTmp = StartUpTrans.DsTrans.Tables[0].Copy();
            dtViewTmp.Rows.RemoveAt(0);
            FormView view = new FormView(StartupBase.SysObj, dtViewTmp.DefaultView, StartUpTrans.DsTrans.Tables[1].DefaultView, StartUp.stringBrowse1, StartUp.stringBrowse2, "stt_rec");
            FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, view.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, 1);
            view.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? StartUpTrans.CommandInfo["bar"].ToString() : StartUpTrans.CommandInfo["bar2"].ToString());
            view.ListFieldSum = "t_tt_nt;t_tt";
            view.frmBrw.LanguageID = "ARCTHD4_6";
            view.ShowDialog();
            if (view.DataGrid.ActiveRecord != null)
            {
                int record = ((DataRecord)(view.DataGrid.ActiveRecord as DataRecord)).DataItemIndex;
                if (record > -1)
                {
                    string mRec = (view.DataGrid.DataSource as DataView)[record]["stt_rec"].ToString();
                    // One is added because the browsed copy lacks the first row of the original
                    // table.
                    iRow = record + 1;
                    // Both views are filtered to the chosen stt_rec, so header and details show
                    // that one voucher.
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + mRec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + mRec + "'";
                }
            }
        }
        private void V_Tim()
        {
            try
            {
                FormTrans.currActionTask = SmDefine.ActionTask.View;
                FrmTim3 fTim3 = new FrmTim3(StartupBase.SysObj, StartUpTrans.filterId, StartUpTrans.filterView);
                fTim3.ShowDialog();
            }
            catch (Exception ex)
            { SmErrorLib.ErrorLog.CatchMessage(ex); }
            // Runs even when the search dialog throws, since the exception is only logged.
            LoadButtonPhatHanh();
        }        
        private void V_In()
        {
            hinhthuc_tt = txtHt_tt.Text.Trim();
            FrmIn In = new FrmIn(IsNd51);
            txtMa_qs.SearchInit();
            StartUp.qsResult = txtMa_qs.RowResult;
            // Falls back to looking up the series by its typed code when the lookup returned no
            // row.
            if (StartUp.qsResult == null)
                StartUp.qsResult = StartUp.GetDmqsInfo(txtMa_qs.Text.Trim());
            In.ShowDialog();
        }
        #endregion
        #region Kiểm tra hóa đơn điện tử nhanh
        /// <summary>
        /// Returns true only when M_SD_HDDT is "1", the unit's first tkhddt row has dich_vu_hddt
        /// "4", a series row is resolved, and its is_hddt maps to 1; a null ma_dvcs is queried as
        /// an empty string.
        /// </summary>
        private bool IsFastEinvoice(string ma_dvcs)
        {            
            txtMa_qs.SearchInit();
            if (StartUp.M_SD_HDDT.Trim().Equals("1"))
            {
                string sql = "SELECT dich_vu_hddt FROM tkhddt WHERE ma_kn = (SELECT ma_kn FROM tkhddtdv WHERE ma_dvcs = @ma_dvcs)";
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs ?? string.Empty;
                DataTable dt = Sql.ExcuteReader(cmd).Tables[0];
                if (dt.Rows.Count == 0) return false;
                if (dt.Rows[0]["dich_vu_hddt"].ToString().Equals("4"))
                {
                    if (txtMa_qs.RowResult == null) return false;
                    if ((int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1)
                        return true;
                    else return false;
                }                
                else return false;
            }
            else return false;
        }
        #endregion
        private void NewRowCt()
        {
            int slct;
            if (IsFastEinvoice(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString()))
            {
                slct = StartUpTrans.DsTrans.Tables[1].DefaultView.Count + 1;
                // For example, with a limit of 10 and 10 lines already shown, slct is 11, so the
                // message is shown and no row is added.
                if (slct > StartUp.M_LIMIT_HDDT_CT)
                {
                    ExMessageBox.Show(8015, "Số dòng chi tiết hóa đơn không được lớn hơn khai báo!", MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
                    return;
                }
            }
            DataRow newRow = StartUpTrans.DsTrans.Tables[1].NewRow();
            newRow["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            int i = 0, max = 0;
            if (((DataPresenterBase)this.GrdCt).Records.Count > 0)
            {
                var j = from b in StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                        where b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()
                        select new { stt_rec0 = b.Field<string>("stt_rec0") };
                // Max compares the stt_rec0 strings as text, so it finds the highest number only
                // when the values have equal width.
                string item = j.Max(x => x.stt_rec0);
                if (item != null) int.TryParse(item.ToString(), out max);
            }
            // With no grid records, or an unparsable value, max stays 0 and the new line is
            // numbered 1.
            i = max;
            i++;
            // The number is formatted with the M_FORMAT_stt_rec0 system variable, so a format such
            // as {0:000} turns 4 into "004".
            newRow["stt_rec0"] = String.Format((StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0")).ToString(), i);

            newRow["ma_ct"] = StartUpTrans.Ma_ct;
            newRow["ngay_ct"] = txtNgay_ct.Value == null ? System.DateTime.Now.Date : txtNgay_ct.dValue.Date;
            newRow["tien_nt2"] = 0;
            newRow["tien2"] = 0;
            newRow["thue_suati"] = 0;
            newRow["thue_nt"] = 0;
            newRow["thue"] = 0;
            int stt_ct = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
            // The description is carried from the last visible detail line, or from the header
            // description when there are no lines.
            if (stt_ct > 0)
                newRow["dien_giaii"] = StartUpTrans.DsTrans.Tables[1].DefaultView[stt_ct - 1].Row["dien_giaii"];
            else
                newRow["dien_giaii"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row["dien_giai"];

            // Free code fields are carried into the row before it is added, so the row already has
            // them when it enters the table.
            FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, newRow, 1);
            StartUpTrans.DsTrans.Tables[1].Rows.Add(newRow);
        }

        private void GrdCt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            // Background priority delays the focus change until the grid has finished processing
            // the deletion; focus goes to txtGc_thue when the tax account field is read-only.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.txtTk_du_voi_Tk_thue.IsReadOnly)
                    this.txtGc_thue.Focus();
                else txtTk_du_voi_Tk_thue.IsFocus = true;
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

    }
}
