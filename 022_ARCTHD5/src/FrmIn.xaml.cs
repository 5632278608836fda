using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using SmVoucherLib;

namespace ARCTHD5
{
    /// <summary>
    /// Print window of the voucher (V_In), after the AR family's FrmIn (405_ARCTHD4): the
    /// templates of the command's rep_file, the current voucher as source, print one or all
    /// filtered vouchers, preview, close.
    /// </summary>
    public partial class FrmIn : Form
    {
        private DataSet dsSource = new DataSet();

        public FrmIn()
        {
            InitializeComponent();
            GridSearch.ReportGroupName = StartUpTrans.CommandInfo["rep_file"].ToString();
            dsSource = StartUpTrans.DsTrans.Copy();
            StartUp.GetDmnt(dsSource);
            dsSource.Tables[0].Columns.Add(new DataColumn("so_lien", typeof(int)) { DefaultValue = 1 });
            dsSource.Tables[0].Columns.Add(new DataColumn("so_ct_goc", typeof(int)) { DefaultValue = 0 });
            string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
            dsSource.Tables[1].DefaultView.Sort = "stt_rec0";
            dsSource.Tables[0].TableName = "TablePH";
            dsSource.Tables[1].TableName = "TableCT";
            GridSearch.DSource = dsSource;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            DataTable tab1 = StartUpTrans.GetPhIn();
            if (tab1.Rows.Count == 0)
            {
                DataRow dr = tab1.NewRow();
                dr["ma_ct"] = StartUpTrans.Ma_ct;
                dr["stt_rec"] = dsSource.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                dr["so01"] = 0;
                dr["so02"] = StartUpTrans.DmctInfo["so_lien"] == DBNull.Value ? 1 : StartUpTrans.DmctInfo["so_lien"];
                tab1.Rows.Add(dr);
            }
            DataContext = tab1;
            txtctu0.Focus();
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                base.Close();
        }

        private short SoLien()
        {
            short n = 1;
            short.TryParse(Convert.ToString(txtlien.Value), out n);
            return n < 1 ? (short)1 : n;
        }

        private void SetSource(string sttlist)
        {
            if (GridSearch.IsSelectedInlt)
            {
                GridSearch.DSource = StartUp.GetDsSourceLT(dsSource, sttlist);
                GridSearch.InsertSubRowLT(StartUpTrans.Ma_ct, GridSearch.DSource.Tables.Count - 1);
            }
            else
            {
                dsSource.Tables[0].DefaultView[0]["so_ct_goc"] = Convert.ToInt32(Convert.ToString(txtctu0.Value) == "" ? 0 : txtctu0.Value);
                dsSource.Tables[0].DefaultView[0]["so_lien"] = SoLien();
                GridSearch.DSource = dsSource;
                GridSearch.InsertSubRow(StartUpTrans.Ma_ct, 1);
            }
            StartUpTrans.SetPhIn(DataContext as DataTable);
        }

        private void BtnIn_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null) return;
            SetSource(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
            GridSearch.V_In(GridSearch.IsSelectedInlt ? (short)1 : SoLien());
            base.Close();
        }

        private void BtnInLT_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null) return;
            if (StartUpTrans.M_IN_HOI_CK == 1)
                if (ExMessageBox.Show(940, "Có chắc chắn in tất cả các chứng từ đã được lọc?", MessageBoxButton.YesNo,
                    MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return;
            GridSearch.DSource = StartUp.GetDsSourceLT(dsSource, StartUp.GetSttList(StartUpTrans.DsTrans));
            GridSearch.InsertSubRowLT(StartUpTrans.Ma_ct, GridSearch.DSource.Tables.Count - 1);
            GridSearch.V_In(SoLien());
            base.Close();
        }

        private void BtnXem_Click(object sender, RoutedEventArgs e)
        {
            if (GridSearch.XGReport.ActiveRecord == null) return;
            SetSource(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
            GridSearch.V_Xem();
        }

        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }
    }
}
