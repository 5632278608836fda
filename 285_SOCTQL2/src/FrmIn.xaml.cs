/*
 * Shows the print dialog for the current voucher and holds the application startup handler. The
 * constructor works on a copy of the shared transaction data set. It adds a so_lien column to the
 * master table and a stt column to the detail table, and filters both to the current stt_rec. It
 * then numbers the detail rows and gives the set to the report grid. On load, the stored print
 * settings table is fetched and a default row is created when it is empty. That table becomes the
 * DataContext, so the copy-count box edits it. Print and preview both insert a sub row before
 * calling the grid, then save the settings table back with SetPhIn.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using JalroTra;
using SmVoucherLib;
using LorlaNor;
using SmReport;

namespace SOCTQL2
{
	/// <summary>
	/// Interaction logic for FrmIn.xaml
	/// </summary>
	public partial class FrmIn : JalroTra.Form
	{
        /// <summary>
        /// Holds a copy, so the added columns and row filters never change StartUpTrans.DsTrans
        /// itself.
        /// </summary>
        private DataSet dsSource = new DataSet();
		public FrmIn()
		{
			this.InitializeComponent();
            SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = StartupBase.SysObj;
            GridSearch.ReportGroupName = StartUpTrans.CommandInfo["rep_file"].ToString();
            dsSource = StartUpTrans.DsTrans.Copy();
            DataColumn soluongct;
            soluongct = new DataColumn("so_lien", typeof(System.Int32));
            // Defaults to 1, which is the divisor used by the print button when a report row gives
            // no other value.
            soluongct.DefaultValue = 1;
            dsSource.Tables[0].Columns.Add(soluongct);

            // The column has no default value, so detail rows get a number only through the loop
            // below.
            soluongct = new DataColumn("stt", typeof(System.Int32));
            dsSource.Tables[1].Columns.Add(soluongct);

            // Both filters use the stt_rec of the first row in the original master view, which
            // restricts the copy to that one voucher.
            dsSource.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            dsSource.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'";
            // Numbers only the rows visible under the filter, in view order; for example, three
            // detail rows get stt values 1, 2 and 3.
            for (int i = 0; i < dsSource.Tables[1].DefaultView.Count; i++)
            {
                dsSource.Tables[1].DefaultView[i]["stt"] = i + 1;
            }
            GridSearch.DSource = dsSource;
            GridSearch.ReportPreviewMouseDoubleClick += new ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
            // When option M_LAN is "V", the export label comes from GetSysVar; any other language
            // uses GetSysVar2.
            if (BindingSysObj.GetOption("M_LAN").ToString().Equals("V"))
            {
                BtnExport.Content = this.BindingSysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            }
            else
            {
                BtnExport.Content = this.BindingSysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
            }
		}

        #region method

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = SysFunc.Cat_Dau(Title);
            DataTable dt1 = StartUpTrans.GetPhIn();
            // If no settings row exists, one is built from ma_ct, the trimmed stt_rec and so01.
            // so01 takes DmctInfo so_lien, or 1 when that is DBNull.
            if (dt1.Rows.Count == 0)
            {
                DataRow dr1 = dt1.NewRow();
                dr1["ma_ct"] = StartUpTrans.Ma_ct;
                dr1["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                dr1["so01"] = StartUpTrans.DmctInfo["so_lien"] != DBNull.Value ? StartUpTrans.DmctInfo["so_lien"] : 1;
                dt1.Rows.Add(dr1);
            }
            this.DataContext = dt1;
            this.txtlien.Focus();
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        #endregion

        private void BtnIn_Click(object sender, RoutedEventArgs e)
        {
            if (this.txtlien.Value != null)
            {
                int sln = 1;
                // Gets the number of print runs by dividing the requested copies by the active
                // report row's so_lien and rounding up. For example, 5 copies with so_lien 2 gives
                // ceiling(2.5) = 3 runs. A so_lien of 0 gives infinity, which Convert.ToInt16
                // rejects with an OverflowException.
                int iLanIn = Convert.ToInt16(Math.Ceiling(Convert.ToDouble(this.txtlien.Text) / Convert.ToDouble((GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells["so_lien"].Value)));
                // Each run inserts a sub row and then prints one set.
                while (sln <= iLanIn)
                {
                    GridSearch.InsertSubRow(StartUpTrans.Ma_ct, 1);
                    GridSearch.V_In(1);
                    sln++;
                }
                // Settings are saved only when the copy box has a value, but the window closes in
                // either case.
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
            // Follows the same order as printing: the sub row is inserted before the preview, and
            // the settings are saved afterwards.
            GridSearch.InsertSubRow(StartUpTrans.Ma_ct, 1);
            GridSearch.V_Xem();
            StartUpTrans.SetPhIn(this.DataContext as DataTable);
        }

        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtlien_LostFocus(object sender, RoutedEventArgs e)
        {
            // Acts only once focus has left the control entirely, and replaces an empty value with
            // 0.
            if (!this.txtlien.IsFocusWithin)
            {
                if (Convert.ToString(this.txtlien.Value) == "")
                    this.txtlien.Value = 0;
            }
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {

            // The native handle of this window is passed to the grid's PDF export, with an empty
            // string as the first argument.
            IntPtr wih = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf(string.Empty, wih);
        }
		
	}

    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {

            // Fills SysObj through the ref argument; a null result shows a message, and StartUp is
            // never run.
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);

            if (StartupBase.SysObj == null)
            {
                MessageBox.Show("Can not connect to server. Please login again", "Connection Error", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Applies the server object's culture to the current thread before any form is
            // created.
            System.Threading.Thread.CurrentThread.CurrentCulture = StartupBase.SysObj.SysCultureInfo;
            StartUp su = new StartUp();
            // The first command-line argument selects the menu, with a fixed default when it is
            // missing. The second argument, if present, is the stt_rec to edit; otherwise it is
            // empty.
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "40.06.00";
            StartUpTrans.Editing_Stt_Rec = e.Args.Count() > 1 ? e.Args[1].ToString() : string.Empty;
            su.Run();
        }
    }
}
