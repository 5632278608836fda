/*
 * Handles a voucher form's posting, view, search and print actions, adding detail rows, and what
 * follows a detail delete. StartUpTrans.DsTrans carries the shared state: table 0 holds header
 * rows keyed by stt_rec, and table 1 holds detail rows that carry the same key. Post runs a
 * configured or default stored procedure for one key, wrapped in VoucherAction.Posting and Posted.
 * V_Xem browses a copy of the headers, then filters both tables to the record left selected.
 * NewRowCt links each new detail row to the first visible header.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using SmErrorLib;
using SmVoucherLib;
using JalroTra;
using LorlaNor;
using SmDefine;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Threading;

namespace ARCTHD5_HDDT
{
    public partial class FrmArcthd5Hddt : FormTrans
    {
        /// <summary>
        /// Being ThreadStatic, each thread keeps its own copy, so on a thread that never assigned
        /// it the value is null and Post falls back to the header view's first row.
        /// </summary>
        [ThreadStatic]
        private static string postStt_rec;
        private void Post()
        {
            // If the command throws, VoucherAction.Posted is never reached, because nothing
            // catches the exception here.
            VoucherAction.Posting();
            // The {0} placeholder takes the procedure name, using Post_store[2] only when the
            // array has at least three entries; a two-entry array falls back to [ARCTHD5-Post].
            string sql = "exec [dbo].{0} @stt_rec";
            if (StartUpTrans.Post_store != null && StartUpTrans.Post_store.Length > 2)
                sql = string.Format(sql, StartUpTrans.Post_store[2]);
            else
                sql = string.Format(sql, "[ARCTHD5-Post]");
            SqlCommand command = new SqlCommand(sql);
            // The voucher key captured when the posting thread started, else the header view's first
            // row, is sent as a parameter rather than spliced into the SQL.
            command.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = postStt_rec ?? StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            JalroTra.Sql.ExcuteNonQuery(command);
            VoucherAction.Posted();
        }

        private void txtGc_thue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            
        }

        private void V_Xem()
        {
            currActionTask = ActionTask.View;
            string f_tables = "";
            string f_fields = "";
            // Language "V" reads Vbrowse2 and any other language reads Ebrowse2; the value must
            // contain a '|' separating tables from fields, and both stay empty if the key is
            // missing.
            if (StartUpTrans.M_LAN.Equals("V"))
            {
                if (StartUpTrans.CommandInfo["Vbrowse2"] != null)
                {
                    string K_browse = StartUpTrans.CommandInfo["Vbrowse2"].ToString();
                    f_tables = K_browse.Split('|')[0];
                    f_fields = K_browse.Split('|')[1];
                }
            }
            else
            {
                if (StartUpTrans.CommandInfo["Ebrowse2"] != null)
                {
                    string K_browse = StartUpTrans.CommandInfo["Ebrowse2"].ToString();
                    f_tables = K_browse.Split('|')[0];
                    f_fields = K_browse.Split('|')[1];
                }
            }

            // The browse works on a copy without the table's first row, so the form's own header
            // table keeps all its rows.
            DataTable dt = StartUpTrans.DsTrans.Tables[0].Copy();
            dt.Rows.RemoveAt(0);
            FormView f = new FormView(StartupBase.SysObj, dt.DefaultView, StartUpTrans.DsTrans.Tables[1].DefaultView, f_tables, f_fields, "stt_rec");
            FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, f.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, 1);
            f.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau((!M_LAN.Equals("V")) ? StartUpTrans.CommandInfo["bar2"].ToString() : StartUpTrans.CommandInfo["bar"].ToString());
            // The dialog totals these two columns.
            f.ListFieldSum = "t_tt_nt;t_tt";
            f.TongDorsarelLabel = "Tổng cộng:";
            f.frmBrw.LanguageID = "ARCTHD5_HDDT_6";
            f.ShowDialog();

            // khi từ filter màn hình mà clear kết quả thì ko gọi hàm DataContext thì data vẫn còn hoạt động
            if (f.DataGrid.ActiveRecord != null)
            {
                // Lay record dang nam tren Grid
                int activeRecord = (f.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItemIndex;
                if (activeRecord >= 0)
                {
                    string stt_rec_local = (f.DataGrid.DataSource as DataView)[activeRecord]["stt_rec"].ToString();
                    // The copy lost row 0, so browse item k matches position k+1 of the full
                    // header table when the view is unsorted; picking item 0 gives iRow 1.
                    iRow = activeRecord + 1;
                    // Header and detail views get the same filter, keeping the shown details in
                    // step with the chosen header.
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec_local + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec_local + "'";
                }
            }
            // Hàm replace các button khi mới gọi Form
            LoadButtonPhatHanh();
        }

        private void V_Tim()
        {
            try
            {
                currActionTask = ActionTask.View;
                FrmTim3 f = new FrmTim3(StartupBase.SysObj, StartUpTrans.filterId, StartUpTrans.filterView);
                f.ShowDialog();
                LoadButtonPhatHanh();
            }
            catch (System.Exception ex)
            {
                // Failures from the search dialog are logged here and do not propagate to the
                // caller.
                ErrorLog.CatchMessage(ex);
            }
        }

        private void V_In()
        {
            FrmIn f = new FrmIn(IsNd51);
            txtMa_qs.SearchInit();
            StartUp.qsResult = txtMa_qs.RowResult;
            // If the lookup produced no row, the settings are fetched by the trimmed code text
            // instead.
            if (StartUp.qsResult == null) StartUp.qsResult = StartUp.GetDmqsInfo(txtMa_qs.Text.Trim());
            f.ShowDialog();
        }

        void NewRowCt()
        {
            DataRow newrow = StartUpTrans.DsTrans.Tables[1].NewRow();
            newrow["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];

            // Line numbers are stored as formatted strings, and Max compares them as text, which
            // matches numeric order only while they share a zero-padded width. For example, "002"
            // and "010" give a max of 10, so the new line is 11. With no details, or an unparsable
            // max, numbering starts at 1.
            int stamax = 0;
            if (GrdCt.Records.Count > 0)
            {
                var xxx = from x in StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                          where x.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()
                          select (x.Field<string>("stt_rec0"));
                string svrkey_rec0_max = xxx.Max();
                if (svrkey_rec0_max != null)
                    int.TryParse(svrkey_rec0_max.ToString(), out stamax);
            }
            int svrkey_rec0 = stamax;
            svrkey_rec0++;
            newrow["stt_rec0"] = string.Format(StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), svrkey_rec0);
            newrow["ma_ct"] = StartUpTrans.Ma_ct;
            // The detail date follows the header date box, or today when it is empty.
            newrow["ngay_ct"] = txtNgay_ct.Value == null ? DateTime.Now.Date : txtNgay_ct.dValue.Date;
            newrow["so_luong"] = 0;
            newrow["gia"] = 0;
            newrow["gia_nt"] = 0;
            newrow["tien_nt2"] = 0;
            newrow["tien2"] = 0;
            newrow["thue_suati"] = 0;
            newrow["thue_nt"] = 0;
            newrow["thue"] = 0;
            // The lookup is initialised only when the checkbox is unchecked and no result is
            // loaded yet.
            if (ChkThueDauVao.IsChecked == false)
            {
                if (txtMa_qs.RowResult == null) txtMa_qs.SearchInit();
            }

            // Copy dòng cuối để tăng tính trơn tru của GRID
            var idxx = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
            // The description is carried from the last visible detail row, or from the header's
            // dien_giai when there are none.
            if (idxx > 0)
            {
                newrow["dien_giaii"] = StartUpTrans.DsTrans.Tables[1].DefaultView[idxx - 1].Row["dien_giaii"];
            }
            else
            {
                newrow["dien_giaii"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row["dien_giai"];
            }
            FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, newrow, 1);
            // The row is added only after free-code fields are carried into it, so the grid
            // receives it complete.
            StartUpTrans.DsTrans.Tables[1].Rows.Add(newrow);
        }

        private void GrdCt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            ToolBarButton btnMoi = (this.Toolbar.FindName("btnSave") as ToolBarButton);
            // This is queued at Background priority, so it runs after the delete event has
            // returned: focus goes to the Save button.
            btnMoi.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => btnMoi.Focus()));
        }
    }
}
