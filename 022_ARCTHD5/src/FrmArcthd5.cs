/*
 * Supports a sales-invoice voucher form: it posts the current voucher through a stored procedure,
 * browses saved vouchers, opens the search and print dialogs, and adds detail lines.
 * StartUpTrans.DsTrans is shared by all of these: table 0 holds voucher headers and table 1 holds
 * detail lines, linked by stt_rec. Browsing narrows both tables' default views to one stt_rec, and
 * NewRowCt then reads the first row of the header view as the current voucher. Post reads the
 * voucher key from a per-thread static field that must be filled before it is called.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Data;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System.Data.SqlClient;
using Infragistics.Windows.Editors;
using System.Linq;
using SmVoucherLib;
using System;
using System.Runtime.CompilerServices;
using Infragistics.Windows;

namespace ARCTHD5
{
	/// <summary>
	/// ARCTHD5 : Chứng Từ Hóa Đơn Bán Hàng
	/// </summary>
	public partial class FrmArcthd5 : FormTrans
	{
        /// <summary>
        /// ThreadStatic gives each thread its own copy, so a value set on one thread is not seen by
        /// Post running on another.
        /// </summary>
        [ThreadStatic]
        private static string postStt_rec;
        private void Post()
        {
            VoucherAction.Posting();
            // The {0} placeholder takes the procedure name. Post_store[2] is used only when the
            // array has at least three entries; otherwise the default [ARCTHD5-Post] is run.
            string sQuery = "exec [dbo].{0} @stt_rec";
            if (StartUpTrans.Post_store != null && StartUpTrans.Post_store.Length > 2)
                sQuery = string.Format(sQuery, StartUpTrans.Post_store[2]);
            else
                sQuery = string.Format(sQuery, "[ARCTHD5-Post]");
            SqlCommand cmdExec = new SqlCommand(sQuery);
            cmdExec.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = postStt_rec;
            Sql.ExcuteNonQuery(cmdExec);
            // Posted is only reached if the command returns without throwing, so a failed post
            // never signals completion.
            VoucherAction.Posted();
        }

        private void txtGc_thue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void V_Xem()
        {
            currActionTask = SmDefine.ActionTask.View;

            // Both strings stay empty when the language's browse setting is absent, so the view
            // opens with no configured field list or filter.
            string cFieldBrowse = "";
            string cFieldWhere = "";
            if (StartUpTrans.M_LAN.Equals("V"))
            {
                if (StartUpTrans.CommandInfo["Vbrowse2"] != null)
                {
                    string bar = StartUpTrans.CommandInfo["Vbrowse2"].ToString();
                    // The setting is split on '|' into the browse field list and the where clause,
                    // so it needs at least one '|'.
                    cFieldBrowse = bar.Split('|')[0];
                    cFieldWhere = bar.Split('|')[1];
                }
            }
            else
            {
                if (StartUpTrans.CommandInfo["Ebrowse2"] != null)
                {
                    string bar = StartUpTrans.CommandInfo["Ebrowse2"].ToString();
                    cFieldBrowse = bar.Split('|')[0];
                    cFieldWhere = bar.Split('|')[1];
                }
            }
            DataView dataview = new DataView(StartUpTrans.DsTrans.Tables[0]);
            // Excludes header rows whose key is empty, so they are not offered in the browse list.
            dataview.RowFilter = "stt_rec <> ''";
            FormView objView = new FormView(dataview, StartUpTrans.DsTrans.Tables[1].DefaultView, cFieldBrowse, cFieldWhere, "stt_rec");
            FreeCodeFieldLib.InitFreeCodeField(StartupBase.SysObj, objView.frmBrw.oBrowseCt, StartUpTrans.Ma_ct, 1);
            objView.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? StartUpTrans.CommandInfo["bar"].ToString() : StartUpTrans.CommandInfo["bar2"].ToString());
            objView.ListFieldSum = "t_tt_nt;t_tt";
            objView.TongDorsarelLabel = "Tổng cộng:";
            objView.frmBrw.LanguageID = "ARCTHD5_6";
            objView.ShowDialog();
            if (objView.DataGrid.ActiveRecord != null)
            {
                // DataItemIndex indexes the grid's data source view, which is why the key is read
                // from that view, not from the header table.
                int i = (objView.DataGrid.ActiveRecord as DataRecord).DataItemIndex;
                if (i >= 0)
                {
                    string stt_rec = (objView.DataGrid.DataSource as DataView)[i]["stt_rec"].ToString();
                    // Stores the chosen position one-based, so index 0 becomes iRow 1.
                    iRow = i + 1;
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                }
            }
        }

        private void V_Tim()
        {
            try
            {
                currActionTask = SmDefine.ActionTask.View;
                FrmTim3 frm_Tim = new FrmTim3(StartupBase.SysObj, StartUpTrans.filterId, StartUpTrans.filterView);
                frm_Tim.ShowDialog();

            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void V_In()
        {
            FrmIn frm = new FrmIn();
            frm.ShowDialog();
        }

        private void NewRowCt()
        {
            DataRow r = StartUpTrans.DsTrans.Tables[1].NewRow();
            
            // Khởi tạo nội dung ban đầu cho datarow mới r
            r["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];

            int i = 0;
            int n = 0;

            if (GrdCt.Records.Count > 0)
            {
                // Max compares stt_rec0 as strings among the current voucher's live rows, so
                // deleted lines are ignored and ordering depends on the numbers being padded to
                // the same width.
                var v1 = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.RowState != DataRowState.Deleted && b.Field<String>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Max(x => x.Field<String>("stt_rec0"));
                
                if (v1 != null)
                    Int32.TryParse(v1.ToString(), out n);

            }

            i = n;
            i++;
            r["stt_rec0"] = string.Format(StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), i);
            r["ma_ct"] = StartUpTrans.Ma_ct;
            r["ngay_ct"] = txtNgay_ct.Value == null ? DateTime.Now.Date : txtNgay_ct.dValue.Date;
            r["so_luong"] = 0;
            r["gia"] = 0;
            r["gia_nt"] = 0;
            r["tien_nt2"] = 0;
            r["tien2"] = 0;
            r["thue_suati"] = 0;
            r["thue_nt"] = 0;
            r["thue"] = 0;
            if (ChkThueDauVao.IsChecked == false)
            {
                if (txtMa_qs.RowResult == null)
                    txtMa_qs.SearchInit();
            }

            int rowcout = StartUpTrans.DsTrans.Tables[1].DefaultView.Count;
            // The description is copied from the last visible detail line, or from the header's
            // dien_giai when the voucher has no lines yet.
            if (rowcout > 0)
                r["dien_giaii"] = StartUpTrans.DsTrans.Tables[1].DefaultView[rowcout-1].Row["dien_giaii"];
            else
                r["dien_giaii"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row["dien_giai"];

            FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, r, 1);


            // The row is added only after every field is set, so handlers on the table see it
            // complete.
            StartUpTrans.DsTrans.Tables[1].Rows.Add(r);
        }

        private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            ToolBarButton btnMoi = Toolbar.FindName("btnSave") as ToolBarButton; 
            // Focus moves to the save button at Background priority, after the grid has finished
            // handling the deletion.
            btnMoi.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                btnMoi.Focus();
            }));
        }
    }
}
