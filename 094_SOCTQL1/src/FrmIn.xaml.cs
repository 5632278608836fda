/*
 * Prepares and runs printing, preview and PDF export for the current voucher. The constructor
 * copies the shared transaction DataSet, adds a so_lien column defaulting to 1 to its first table,
 * and merges the third table's rows into one row of joined names and departments. It then filters
 * the first four tables to the voucher's stt_rec and gives the copy to GridSearch. On load, the
 * table from StartUpTrans.GetPhIn becomes the DataContext, seeded with one row if empty. Print and
 * preview run through GridSearch and then save that table with SetPhIn.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using System.Windows.Interop;
using SmVoucherLib;
using LorlaNor;
using SmReport;
namespace SOCTQL1
{
    /// <summary>
    /// Interaction logic for frmIn.xaml
    /// </summary>
    public partial class FrmIn : Form
    {
        /// <summary>
        /// Working copy, so adding a column and replacing rows here leave StartUpTrans.DsTrans
        /// unchanged.
        /// </summary>
        DataSet dsSource = new DataSet();
        public FrmIn()
        {
            InitializeComponent();
            //Bo sung CommandInfo Report cho phan loc ctu
            this.GridSearch.ReportGroupName = StartUpTrans.CommandInfo["rep_file"].ToString();

            //chuẩn bị source cho Report
            dsSource = StartUpTrans.DsTrans.Copy();

            //Add cot so_lien vao bang tsttemp00
            DataColumn dCol = new DataColumn("so_lien", typeof(System.Int32));
            // Adding a column with a default fills existing rows too; BtnIn_Click reads so_lien
            // from the active grid record as copies per print run.
            dCol.DefaultValue = 1;
            dsSource.Tables[0].Columns.Add(dCol);

            //Thêm table ban giao hàng => tên người nhận hàng
            DataRow dRowGiaoHang = dsSource.Tables[2].NewRow();
            // The key is the first visible voucher row's stt_rec, the same value the filters below
            // match.
            dRowGiaoHang["stt_rec"] = (string)StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            dRowGiaoHang["ten"]     = "";
            dRowGiaoHang["bo_phan"] = "";
            // Names are always joined with ", ", but a department separator is added only when
            // both the text so far and the row's value are non-blank. Rows (A, X), (B, blank), (C,
            // Y) give ten "A, B, C" and bo_phan "X, Y".
            for( int i = 0; i < dsSource.Tables[2].Rows.Count; i++)
            {
                if(i > 0)
                {
                    dRowGiaoHang["ten"] = (dRowGiaoHang["ten"] + ", ");
                    if(!string.IsNullOrEmpty(dRowGiaoHang["bo_phan"].ToString().Trim()) 
                        && !string.IsNullOrEmpty(dsSource.Tables[2].Rows[i]["bo_phan"].ToString().Trim()))
                    {
                        dRowGiaoHang["bo_phan"] = (dRowGiaoHang["bo_phan"] + ", ");
                    }
                }
                dRowGiaoHang["ten"] = (dRowGiaoHang["ten"] + dsSource.Tables[2].Rows[i]["ten"].ToString());
                if (!string.IsNullOrEmpty(dsSource.Tables[2].Rows[i]["bo_phan"].ToString().Trim()))
                {
                    dRowGiaoHang["bo_phan"] = (dRowGiaoHang["bo_phan"] + dsSource.Tables[2].Rows[i]["bo_phan"].ToString());
                }
            }
            // The merged row was created with NewRow but not yet added, so clearing does not
            // remove it.
            dsSource.Tables[2].Rows.Clear();
            dsSource.Tables[2].Rows.Add(dRowGiaoHang);

            // Each filter is built by placing the stt_rec text directly inside quotes.
            dsSource.Tables[0].DefaultView.RowFilter = ("stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
            dsSource.Tables[1].DefaultView.RowFilter = ("stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
            dsSource.Tables[2].DefaultView.RowFilter = ("stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
            dsSource.Tables[3].DefaultView.RowFilter = ("stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
        
            GridSearch.DSource = dsSource;
            // Double-clicking the report preview runs the same path as the preview button.
            GridSearch.ReportPreviewMouseDoubleClick += new ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);


            //Thiết lập tên cho button xuất
            if (StartUpTrans.M_LAN.Equals("V"))
            {
                this.BtnExport.Content = StartupBase.SysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            }
            else
            {
                this.BtnExport.Content = StartupBase.SysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
            }
           
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = SysFunc.Cat_Dau(this.Title);
            DataTable dbGetst = StartUpTrans.GetPhIn();
            if (dbGetst.Rows.Count == 0)
            {
                DataRow dr = dbGetst.NewRow();
                dr["ma_ct"] = StartUpTrans.Ma_ct;
                dr["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                // A null copy count in the voucher definition falls back to 1.
                dr["so01"] = StartUpTrans.DmctInfo["so_lien"] == DBNull.Value ? 1 : StartUpTrans.DmctInfo["so_lien"];
                dbGetst.Rows.Add(dr);
            }
            this.DataContext = dbGetst;
            txtlien.Focus();
        }

        private void Form_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }

        }

        private void BtnIn_Click(object sender, RoutedEventArgs e)
        {
            if (this.txtlien.Value != null)
            {
                int L_Count = 1;
                // Runs needed is entered copies divided by copies per run, rounded up: 5 entered
                // with so_lien 2 gives ceiling(2.5) = 3 calls of V_In(1).
                int L_Tsolien = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(txtlien.Text) / Convert.ToDouble((GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells["so_lien"].Value)));
                while (L_Count <= L_Tsolien)
                {
                    GridSearch.V_In(1);
                    L_Count++;
                }
                // Settings are saved only when a copy count exists, but the window closes in both
                // cases.
                StartUpTrans.SetPhIn(this.DataContext as DataTable);
            }
            this.Close();
        }

        void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            BtnXem_Click(sender, e);
        }

        private void BtnXem_Click(object sender, RoutedEventArgs e)
        {
            GridSearch.V_Xem();
            StartUpTrans.SetPhIn(this.DataContext as DataTable);
        }

        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtlien_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtlien.IsFocusWithin)
            {
                // A blank count becomes 0, so printing then makes zero runs but still saves the
                // settings.
                if (txtlien.Value == null || txtlien.Value.ToString() == "") txtlien.Value = 0;
            }
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // The window handle is passed with an empty string to the PDF export.
            IntPtr Handle = new WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf(string.Empty, Handle);
        }

    }
}
