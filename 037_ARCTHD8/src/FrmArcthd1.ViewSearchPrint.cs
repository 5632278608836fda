/*
 * Covers the voucher form's post, browse, search, print, add-detail-row and delete-row actions.
 * These actions all work on StartUpTrans.DsTrans, with Tables[0] holding headers and Tables[1]
 * holding detail lines, both linked by stt_rec. Most methods read DefaultView[0] of the header
 * view as the current voucher, so they depend on that view being filtered to one voucher. V_Xem is
 * what sets that filter on both tables after the user picks a row. NewRowCt uses IsFastEinvoice to
 * cap detail lines when the unit issues electronic invoices.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Resources;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Resizing;
using JalroTra;
using LordeVik;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;
using System.Data.Sql;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using System.Linq.Expressions;
using System.Windows.Markup;
namespace ARCTHD8
{
    public partial class FrmArcthd1 : FormTrans
    {
        #region DUOC SUA DOI

        #region POST CHUNG TU
        /// <summary>
        /// Runs the post stored procedure between VoucherAction.Posting and Posted. The procedure
        /// name is Post_store[2] when that array has at least three entries; otherwise it falls
        /// back to the fixed name.
        /// </summary>
        private void Post()
        {
            VoucherAction.Posting();
            string _procedure = "exec [dbo].{0} @stt_rec";
            if (StartUpTrans.Post_store != null && StartUpTrans.Post_store.Length > 2)
                _procedure = string.Format(_procedure, StartUpTrans.Post_store[2]);
            else
                _procedure = string.Format(_procedure, "[ARCTHD8-Post]");
            SqlCommand cmd = new SqlCommand(_procedure);
            // The voucher key comes from the first row of the filtered header view, so an empty
            // view throws here before anything is executed.
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            Sql.ExcuteNonQuery(cmd);
            VoucherAction.Posted();
        }
        #endregion
        #region XEM CHUNG TU
        private void V_Xem()
        {
            currActionTask=ActionTask.View;
            string id="";
            string Title="";
            if (StartUpTrans.M_LAN.Equals("V") )
            {
                // Each browse setting holds "id|title", and the key read depends on M_LAN.
                if(StartUpTrans.CommandInfo["Vbrowse2"]!=null)
                {
                    string[] tDef = StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split('|');
                    id = tDef[0];
                    Title = tDef[1];
                }
            }
            else
            {
                if (StartUpTrans.CommandInfo["Ebrowse2"] != null)
                {
                    string[] tDef = StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split('|');
                    id = tDef[0];
                    Title = tDef[1];
                }
            }
            // The copy leaves the live table untouched and drops the table's first row, so the
            // browse lists only the remaining headers.
            DataTable dt = StartUpTrans.DsTrans.Tables[0].Copy();
            dt.Rows.RemoveAt(0);
            FormView frm = new FormView(JalroTra.StartupBase.SysObj, dt.DefaultView, StartUpTrans.DsTrans.Tables[1].DefaultView, id, Title, "stt_rec");
            FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, frm.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, 1);
            ((Window)frm.frmBrw).Title = LorlaNor.SysFunc.Cat_Dau(base.M_LAN.Equals("V") ? StartUpTrans.CommandInfo["bar"].ToString() : StartUpTrans.CommandInfo["bar2"].ToString());
            
            
            
            // Names the columns, separated by semicolons, that the browse totals.
            frm.ListFieldSum = "t_tt_nt;t_tt";

            frm.frmBrw.LanguageID="ARCTHD8_6";
            frm.ShowDialog();

            // Only a positive selection changes the current voucher; closing without an active
            // record keeps the old filters.
            if (frm.DataGrid.ActiveRecord != null)
            {
                int _index = ((DataRecord)frm.DataGrid.ActiveRecord).Index;
                if (_index >= 0)
                {
                    DataRowView drvSelected = ((DataRecord)frm.DataGrid.ActiveRecord).DataItem as DataRowView;
                    string value = drvSelected["stt_rec"].ToString();
                    // Adding 1 maps the copy's index back to the live table, since the copy lost
                    // row 0. For example, copy row 2 gives iRow 3.
                    iRow = dt.Rows.IndexOf(drvSelected.Row) + 1;
                    // Filtering both views by the same key keeps the header and its detail lines
                    // aligned; the key is placed directly inside quotes in the filter text.
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + value + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + value + "'";
                }
            }
        }
        #endregion
        #region TIM CHUNG TU
        private void V_Tim()
        {
            try
            {
                currActionTask = ActionTask.View;
                // Any exception from the search dialog is logged, and LoadButtonPhatHanh below
                // still runs afterwards.
                FrmTim3 frmtim = new FrmTim3(StartupBase.SysObj, StartUpTrans.filterId, StartUpTrans.filterView);
                frmtim.ShowDialog();

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            LoadButtonPhatHanh();


        }
        #endregion
        #region IN CHUNG TU
        private void V_In()
        {
            // The payment-method text is stored before the print dialog opens.
            hinhthuc_tt = txtHt_tt.Text.Trim();
            
            FrmIn frm=new FrmIn(base.IsNd51);
            txtMa_qs.SearchInit();
            // Uses the lookup's selected row, or reloads that row by code when the lookup has
            // none.
            StartUp.qsResult = txtMa_qs.RowResult;
            if (StartUp.qsResult == null)
                StartUp.qsResult = StartUp.GetDmqsInfo(txtMa_qs.Text.Trim());
            frm.ShowDialog();
            
        }
        #endregion
        /// <summary>
        /// Returns true only when M_SD_HDDT is "1", the unit's tkhddt row has dich_vu_hddt "4", and
        /// the txtMa_qs row's is_hddt converts to 1. A null unit is sent as DBNull, and no matching
        /// row returns false.
        /// </summary>
        private bool IsFastEinvoice(string ma_dvcs)
        {
            txtMa_qs.SearchInit();
            if (StartUp.M_SD_HDDT.Trim().Equals("1"))
            {
                       string sqlraw = "SELECT dich_vu_hddt FROM tkhddt WHERE ma_kn = (SELECT ma_kn FROM tkhddtdv WHERE ma_dvcs = @ma_dvcs)";
                       SqlCommand cmd = new SqlCommand(sqlraw);
                       cmd.Parameters.Add("@ma_dvcs", SqlDbType.NVarChar).Value = (object)ma_dvcs ?? DBNull.Value;
                           DataTable dtct = JalroTra.Sql.ExcuteReader(cmd).Tables[0];

                           if (dtct.Rows.Count == 0)
                               return false;
                           if (dtct.Rows[0]["dich_vu_hddt"].ToString().Equals("4"))
                           {
                               if (txtMa_qs.RowResult != null && (int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1)
                                    return true;
                               else
                                   return false;
                           }
                           else
                           {
                               return false;
                           }
             
            }
            else return false;
        }
        #region THEM DONG HANG HOA
        private void NewRowCt()
        {
            int _count;
            if (IsFastEinvoice(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString()))
            {
                // The count includes the row about to be added. For example, with a limit of 10
                // and 10 existing lines, 11 exceeds the limit, so the message shows and no row is
                // added.
                _count = StartUpTrans.DsTrans.Tables[1].DefaultView.Count + 1;
                if (_count >StartUp.M_LIMIT_HDDT_CT)
                {
                    ExMessageBox.Show(8015,"Số dòng chi tiết hóa đơn không được lớn hơn khai báo!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }
           
            DataRow drNew = StartUpTrans.DsTrans.Tables[1].NewRow();
            drNew["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            int _i = 0;
            
            int _max = 0;
            if (GrdCt.Records.Count > 0)
            {
                // Takes the largest stt_rec0 among this voucher's lines. Max compares strings, so
                // the order is textual, and a value that fails to parse leaves _max at 0.
                var _stt_rec0 =System.Data.EnumerableRowCollectionExtensions.Where(StartUpTrans.DsTrans.Tables[1].AsEnumerable(), x => x.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Max(x => x.Field<string>("stt_rec0"));
                if (_stt_rec0 != null)
                    int.TryParse(_stt_rec0.ToString(), out _max);
            }
            _i = _max;
            _i++;
            // The next line number is one above the maximum, so a maximum of 3 yields 4, formatted
            // with the M_FORMAT_stt_rec0 system variable.
            drNew["stt_rec0"] = string.Format(StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), _i);
            drNew["ma_ct"] = StartUpTrans.Ma_ct;
            // Uses today's date when the voucher date is empty.
            drNew["ngay_ct"] = txtNgay_ct.Value == null ? DateTime.Now.Date : txtNgay_ct.dValue.Date;
            drNew["so_luong"] = 0;
            drNew["tien_nt2"] = 0;
            drNew["tien2"] = 0;
            drNew["thue_suati"] = 0;
            drNew["ma_kh2_i"] = string.Empty;
            drNew["thue_nt"] = 0;
            drNew["thue"] = 0;
            int _max_unit = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;

                 // The line inherits the header description and, when lines already exist, the
                 // warehouse of the last line in the view.
                 drNew["dien_giaii"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row["dien_giai"];
           
                if (_max_unit > 0)
                    drNew["ma_kho_i"] = StartUpTrans.DsTrans.Tables[1].DefaultView[_max_unit - 1].Row["ma_kho_i"];
              

            // Defaults and carried free-code fields are filled in before Rows.Add, so the row
            // enters the table already complete.
            LoadDmfixDmkho(drNew, "ma_kho_i");
            FreeCodeFieldLib.CarryFreeCodeFields(JalroTra.StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, drNew, 1);
            
            StartUpTrans.DsTrans.Tables[1].Rows.Add(drNew);
        }
        #endregion
        private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            // After a delete, focus moves to the tax account box when M_MUTI_TAX_HDDT is "1", and
            // to the tax code box otherwise.
            if (StartUp.M_MUTI_TAX_HDDT == "1")
                txtTk_thue_no.IsFocus = true;
            else
                txtMa_thue.IsFocus = true;
        }
        #endregion
    }
}
