/*
 * Shows progress while a worker thread downloads the issued invoice list page by page, once per
 * comma-separated check value. It merges the pages into one DataSet and passes it with the user's
 * token to Func.UploadInv. The caller fills the filter fields before ShowDialog. Background code
 * reports back through static helpers that reach the open form via the static Frm and marshal onto
 * its Dispatcher. Func.State is the shared run flag: LayDL sets it to 1, the paging loops keep
 * going only while it is 1, and Finish or a confirmed cancel sets it to 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows;
using DalnoLio;
using SmDefine;
using SmTCT;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System.Net.Mail;
using System.Linq;

namespace SOImexInv
{
    /// <summary>
    /// Interaction logic for FrmWaiting.xaml
    /// </summary>
    public partial class FrmWaiting : Form
    {
        private Thread t = null;
        internal DateTime Ngay_ct1;
        internal DateTime Ngay_ct2;
        internal string Ten_nsd;
        internal string Mst_mua;
        internal string Mau_so;
        internal string So_seri;
        internal string So_ct;
        internal string Trang_thai_hd;
        internal string Kiem_tra;

        /// <summary>
        /// Instance the static helpers update. It is set on the worker thread and cleared by Finish
        /// or a confirmed cancel, so the helpers test it both before queuing and again inside each
        /// queued action.
        /// </summary>
        private static FrmWaiting Frm;
        internal List<DataRow> ListOK = null;
        /// <summary>
        /// Number of invoices to process, stored by SetInfo and used by SetMessage as the progress
        /// denominator.
        /// </summary>
        private double Sl_con;

        public FrmWaiting()
        {
            InitializeComponent();
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return;

            if (IsVie) return;

            Title = "Get invoice data";
            lblCount.Text = "Invoice count:";
            lblDa.Text = "Exited count:";
            lblXl.Text = "Processing";
            lblNguoi_ban.Text = "Saller:";
            lblNgay_ct0.Text = "Invoice date:";
            lblSo_ct0.Text = "Invoice no.:";
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Closing is vetoed when a running download is not confirmed as cancelled.
            if (!DoCancel())
            {
                e.Cancel = true;
            }
            else base.OnClosing(e);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs LayDL off the UI thread. Any exception is shown in txtMsg, and its message and
            // stack trace are written to hddr.log in the temp folder. t is cleared at the end so
            // DoCancel does not abort a finished thread.
            t = new Thread((x) =>
            {
                Frm = this;
                try
                {
                    LayDL();
                }
                catch (Exception ex)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        txtMsg.Content = string.Format("Err: {0}", ex.Message);
                        File.WriteAllText(Path.Combine(Path.GetTempPath(), "hddr.log"), string.Format("{0}\n{1}", ex.Message, ex.StackTrace));
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
                t = null;
            });
            t.CurrentCulture = StartupBase.SysObj.SysCultureInfo;
            t.Start();
        }

        internal static void SetMessage(int i, string nguoi_ban, string ngay_ct0, string so_ct0)
        {
            if (Frm == null) return;
            Frm.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (Frm == null) return;
                Frm.txtNguoi_ban.Text = nguoi_ban;
                Frm.txtNgay_ct0.Text = ngay_ct0;
                Frm.txtSo_ct0.Text = so_ct0;

                Frm.PBar.Value = i;
                if (StartupBase.IsVie)
                {
                    // The percentage is i * 100 / Sl_con in double arithmetic, so 3 of 8 gives
                    // 37.5. When Sl_con is 0 the percentage is left out, so there is no division
                    // by zero.
                    if (Frm.Sl_con > 0)
                        Frm.txtMsg.Content = string.Format("Đã thực hiện {0}/{1} hóa đơn ({2}%)", i, Frm.Sl_con, Math.Round(i * 100 / Frm.Sl_con, 2));
                    else
                        Frm.txtMsg.Content = string.Format("Đã thực hiện {0}/{1} hóa đơn", i, Frm.Sl_con);
                }
                else
                {
                    if (Frm.Sl_con > 0)
                        Frm.txtMsg.Content = string.Format("There are {0}/{1} invoices ({2}%) completed", i, Frm.Sl_con, Math.Round(i * 100 / Frm.Sl_con, 2));
                    else
                        Frm.txtMsg.Content = string.Format("There are {0}/{1} invoices completed", i, Frm.Sl_con);
                }


            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        internal static void SetStatus(string msg)
        {
            if (Frm == null) return;
            Frm.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (Frm == null)
                    {
                        return;
                    }

                    Frm.txtMsg.Content = msg;
                }
                catch (Exception)
                {
                    //do nothing
                }
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        internal static void Finish(string msg)
        {
            // State is cleared before the Frm check so the paging loops stop even when the form is
            // already gone.
            Func.State = 0;
            if (Frm == null) return;
            Frm.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (Frm == null) return;
                ExMessageBox.Show(msg, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);

                Frm.Finish();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        private void Finish()
        {
            // Frm is cleared and State is 0 before Close, so DoCancel in OnClosing returns true
            // without asking.
            Func.State = 0;
            Frm = null;
            Close();
        }

        internal static void SetInfo(int sl_hd, int sl_da, int sl_con)
        {
            if (Frm == null) return;
            // Assigned on the calling thread, not in the queued action, so SetMessage calls queued
            // afterwards see the new total.
            Frm.Sl_con = sl_con;
            Frm.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (Frm == null) return;
                Frm.txtCount.Text = string.Format("{0}", sl_hd);
                Frm.txtDa.Text = string.Format("{0}", sl_da);
                Frm.PBar.Maximum = sl_con;

            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        internal void LayDL()
        {
            if (IsVie)
                SetStatus("Đang lấy danh sách hóa đơn");
            else SetStatus("Listing invoices");

            Func.State = 1;
            string token = StartUp.GetToken(Ten_nsd);
            DataSet ds = new DataSet();
            // Each comma-separated value is fetched separately with a fresh DataSet. The first
            // non-empty result becomes ds, and later ones are merged table by table by index, so
            // all results must share the same table order.
            string[] ktr = Kiem_tra.Split(',');
            foreach (string b in ktr)
            {
                // A cancel or Finish sets State to 0, and no further values are fetched.
                if (Func.State != 1) break;
                DataSet dsTemp = LayDshd(token, b, new DataSet());
                if (dsTemp.Tables.Count == 0) continue;
                if (ds.Tables.Count == 0) ds = dsTemp;
                else
                    for (int i = 0; i < ds.Tables.Count; i++)
                        ds.Tables[i].Merge(dsTemp.Tables[i]);
            }

            int sldh = 0;
            if (ds != null && ds.Tables.Count > 0) sldh = ds.Tables[0].Rows.Count;

            if (IsVie)
                SetStatus(string.Format("Có {0} hóa đơn.", sldh));
            else SetStatus(string.Format("There are {0} invoices.", sldh));

            // Receives whatever was gathered, which may be an empty DataSet when no value returned
            // data.
            Func.UploadInv(token, ds);
        }

        /// <summary>
        /// Pages through the list. Each JSON reply carries a "state" token that requests the next
        /// page, and an empty token marks the last page. Throttling (429), a timeout or an exception is retried
        /// after 1.5 s. Because sl starts at 1 and is never reset, at most 3 retries are allowed
        /// across all pages of one ktr value; after that, whatever has been gathered is returned.
        /// </summary>
        private DataSet LayDshd(string token, string ktr, DataSet ds)
        {
            int sl = 1;
            var state = "";

            while (Func.State == 1)
            {
                try
                {
                    string jsondata = Hddr.GetIssuedInvoiceList(token, Ngay_ct1, Ngay_ct2, Mst_mua, Mau_so, So_seri, So_ct, Trang_thai_hd, ktr, state);
                    // An empty reply ends paging and keeps the pages already merged.
                    if (string.IsNullOrEmpty(jsondata)) return ds;

                    // Replies that are not a JSON object are error texts. Throttling and timeouts
                    // are retried, the three recognised errors show a message on the UI thread,
                    // and any other text ends paging with no message.
                    if (!jsondata.StartsWith("{"))
                    {
                        if (jsondata.Contains("(429) Too Many Requests") || jsondata.Contains("The operation has timed out"))
                        {
                            sl = sl + 1;
                            if (sl > 4)
                            {
                                return ds;
                            }
                            else
                            {
                                Thread.Sleep(1500);
                                continue;
                            }
                        }
                        else
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (jsondata.Contains("Err: Not Use hddr"))
                                    ExMessageBox.Show(502, "Đã hết hạn dùng thử.", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                                if (jsondata.Contains("(401) Unauthorized"))
                                    ExMessageBox.Show(202, "Vui lòng đăng nhập trước khi thực hiện chức năng này!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                                if (jsondata.Contains("(400) Bad Request"))
                                    ExMessageBox.Show(203, "Thông tin lọc dữ liệu không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                            }), System.Windows.Threading.DispatcherPriority.Background);
                        return ds;
                    }

                    // Each page is parsed and merged into ds the same way LayDL merges the results
                    // of different check values.
                    DataSet dsTemp = Func.LoadPhData(jsondata);

                    if (ds.Tables.Count == 0) ds = dsTemp;
                    else
                        for (int i = 0; i < dsTemp.Tables.Count; i++)
                            ds.Tables[i].Merge(dsTemp.Tables[i]);
                    // An empty state marks the last page; otherwise the loop waits 2.5 s and
                    // requests the next page with this token.
                    state = JsonData.SelectToken(jsondata, "state");

                    if (state == "")
                    {
                        return ds;
                    }
                    else
                    {
                        Thread.Sleep(2500);//delay 2.5s để không bị lỗi server
                    }
                }
                catch (Exception)
                {
                    // Exceptions count against the same retry counter as throttling replies.
                    sl = sl + 1;
                    if (sl > 4) return ds;
                    Thread.Sleep(1500);
                }
            }
            return ds;
        }

        private bool DoCancel()
        {
            // When no download is running the form may close at once.
            if (Func.State != 1) return true;

            if (ExMessageBox.Show(1234, "Chương trình đang lấy dữ liệu, có chắc chắn hủy bỏ lấy số liệu không?", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                // State and Frm are cleared before the abort, so the paging loop stops and any
                // queued UI updates find no form. Exceptions from Abort are ignored.
                Func.State = 0;
                Frm = null;
                try
                {
                    if (t != null) t.Abort();
                    t = null;
                }
                catch (Exception)
                {
                    // do nothing
                }
                return true;
            }

            return false;
        }

    }
}
