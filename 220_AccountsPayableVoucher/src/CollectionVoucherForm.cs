/*
 * Handles posting, browsing and lookup for a collection voucher form, all on the shared
 * transaction dataset in StartUpTrans, whose tables 0, 1 and 2 are filtered together by stt_rec.
 * Post and the search refresh read the first row of table 0's default view, so the row filters
 * that V_Xem sets decide which voucher they act on. NotifyReload is static and asks another local
 * process, through a named pipe, to reload.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using SmVcLib4;

namespace AccountsPayableVoucher {
    /// <summary>
    /// Interaction logic for CollectionVoucherForm.xaml
    /// </summary>
    public partial class CollectionVoucherForm : FormTrans {


        /// <summary>
        /// Sends one line, reload, to a pipe server named VoucherReloadPipe on the local machine.
        /// Connect waits up to 2000 ms, and a timeout or any other failure goes only to debug
        /// output, so callers never see an exception.
        /// </summary>
        public static void NotifyReload()
        {
            try
            {
                using (var pipe = new System.IO.Pipes.NamedPipeClientStream(".", "VoucherReloadPipe", System.IO.Pipes.PipeDirection.Out))
                {
                    pipe.Connect(2000);
                    using (var writer = new System.IO.StreamWriter(pipe))
                    {
                        // AutoFlush sends the line during WriteLine, before the writer and pipe
                        // are disposed.
                        writer.AutoFlush = true;
                        writer.WriteLine("reload");
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("NotifyReload error: " + ex.Message);
            }
        }

        //Ghi so 
        private void Post() {
            // Posting and Posted bracket the stored procedure call; if the call throws, Posted is
            // not reached.
            VoucherAction.Posting();
            string sql = "exec [dbo].{0} @stt_rec";
            // Post_store needs at least three entries to supply the procedure name at index 2.
            // Otherwise the default is used, giving exec [dbo].[APCTPN2-Post] @stt_rec.
            if (StartUpTrans.Post_store != null && StartUpTrans.Post_store.Length > 2)
                sql = string.Format(sql, StartUpTrans.Post_store[2]);
            else
                sql = string.Format(sql, "[APCTPN2-Post]");
            SqlCommand cmd = new SqlCommand(sql);
            // The key is taken from the first row of the header default view, which is the voucher
            // currently filtered in. It is sent as char(11).
            cmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.Char, 11).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
            DalnoLio.Sql.ExcuteNonQuery(cmd);
            VoucherAction.Posted();
        }


        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            V_Nhan();
        }

        //xem chung từ
        private void V_Xem()
        {
            currActionTask = SmDefine.ActionTask.View;

            string f, w;
            // An M_LAN of V selects the Vbrowse2 setting, and any other value selects Ebrowse2.
            // Each setting is split on '|', and its first two parts go to FormView.
            if (DalnoLio.StartupBase.M_LAN == "V")
            {
                f = StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split('|')[0];
                w = StartUpTrans.CommandInfo["Vbrowse2"].ToString().Split('|')[1];
            }
            else
            {
                f = StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split('|')[0];
                w = StartUpTrans.CommandInfo["Ebrowse2"].ToString().Split('|')[1];
            }

            System.Data.DataView tabView = new System.Data.DataView(StartUpTrans.DsTrans.Tables[0]);
            // Rows with an empty stt_rec are hidden, and the rest are listed by date, then by
            // number.
            tabView.RowFilter = "stt_rec <> ''";
            tabView.Sort = "ngay_ct asc, so_ct asc";

            FormView frmX = new FormView(tabView, StartUpTrans.DsTrans.Tables[1].DefaultView, f, w, "stt_rec");
            SmVcLib4.FreeCodeFieldLib.InitFreeCodeField(frmX.frmBrw.oBrowseCt, DalnoLio.StartupBase.Ma_ct, 1);

            frmX.frmBrw.Title = SmLib4.SysFunc.Cat_Dau(DalnoLio.StartupBase.M_LAN == "V" ? StartUpTrans.CommandInfo["bar"].ToString() : StartUpTrans.CommandInfo["bar2"].ToString());
            frmX.ListFieldSum = "t_tt_nt;t_tt";
            frmX.frmBrw.LanguageID = "APCTPN2_4";

            frmX.ShowDialog();

            if (frmX.DataGrid.ActiveRecord != null)
            {
                int i = (frmX.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItemIndex;
                if (i >= 0)
                {
                    // DataItemIndex refers to the sorted DataView, so the key is read from that view
                    // and not from the table.
                    string id = (frmX.DataGrid.DataSource as System.Data.DataView)[i]["stt_rec"].ToString();
                    // iRow is 1-based, so picking the first row in the view gives iRow 1.
                    iRow = i + 1;
                    // Filtering all three tables on the chosen key makes later DefaultView[0]
                    // reads, as in Post, return this voucher.
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + id + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + id + "'";
                    StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + id + "'";
                }
            }
        }


        //tra cứu dữ liệu trên chung từ
        private void V_Tim()
        {
            try
            {
                currActionTask = SmDefine.ActionTask.View;

                FrmTim f = new FrmTim(StartUpTrans.filterId, StartUpTrans.filterView);
                f.ShowDialog();
                // Refreshes the currency box from the first header row. Value is true only when
                // that currency equals M_MA_NT0. An empty view makes this read throw, and the
                // catch logs the error.
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(DalnoLio.StartupBase.M_MA_NT0);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
    }
}
