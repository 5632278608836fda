/*
 * Holds the print window for the report. DsPrint is bound to the report grid and is expected to
 * hold at least four tables. With print type "2", tables 1 and 2 are unfiltered and a single
 * preview or print is made. With any other type, each row of table 3 is handled in turn. Its item
 * fields are copied into the first row of table 0, tables 1 and 2 are filtered to that item, and
 * one preview or print is made per item.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using LorlaNor;
using System.Data.SqlClient;
using SmReport;
using Infragistics.Windows.DataPresenter;
using SysLib;

namespace INSO1T
{
    /// <summary>
    /// Interaction logic for FrmPrintSocthda.xaml
    /// </summary>
    public partial class FrmPrintSocthda : Form
    {
        #region Khai báo
        /// <summary>
        /// Set before the window loads; Form_Loaded hands it to the grid as its data source.
        /// </summary>
        public DataSet DsPrint = new DataSet();
        #endregion

        #region Phương thức Khởi tạo

        public FrmPrintSocthda()
        {
            InitializeComponent();

            BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);

            GridSearch.LocalSysObj = StartupBase.SysObj;
            // The report group comes from the command's "rep_file" setting and the sub-group from
            // the print type. Both are read at construction, so StartUp.Kieu_in has to be set
            // before this window is created.
            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString().Trim();
            GridSearch.SubReportGroupName = StartUp.Kieu_in;
            
        }
        #endregion

        #region Even
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Double-clicking a report in the grid runs the same preview as the Xem button.
            GridSearch.ReportPreviewMouseDoubleClick += GridSearch_ReportPreviewMouseDoubleClick;
            GridSearch.DSource = DsPrint;
        }

        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Xem();
        }
        #endregion



        #region Function



        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            In();
        }

        /// <summary>
        /// Does nothing unless the report grid has an active record. With print type "2", a "1=1"
        /// filter restores all rows for one combined preview. Otherwise the first row of table 0 is
        /// overwritten for each item, so three rows in table 3 give three previews, and an empty
        /// table 3 gives none.
        /// </summary>
        private void Xem()
        {
            System.Data.DataRow looaddata = null;
            DataRecord row = GridSearch.XGReport.ActiveRecord as DataRecord;
            if (row != null)
            {
                if (StartUp.Kieu_in == "2")
                {
                    DsPrint.Tables[1].DefaultView.RowFilter = "1=1";
                    DsPrint.Tables[2].DefaultView.RowFilter = "1=1";
                   
                    GridSearch.V_Xem(true);

                }
                else
                {
                   
                    looaddata = DsPrint.Tables[0].Rows[0];
                  
                    for (int i = 0; i < DsPrint.Tables[3].Rows.Count; i++)
                    {
                        DataRow dr = DsPrint.Tables[3].Rows[i];
                        looaddata["ma_vt"] = dr["ma_vt"].ToString().Trim();
                        looaddata["ten_vt"] = dr["ten_vt"].ToString().Trim();
                        looaddata["ten_vt2"] = dr["ten_vt2"].ToString().Trim();
                        looaddata["dvt"] = dr["dvt"].ToString().Trim();
                        looaddata["tk_vt"] = dr["tk_vt"].ToString().Trim();
                      
                        
                        // The pattern has no wildcard, so the view keeps just the rows whose ma_vt
                        // matches this item's code.
                        DsPrint.Tables[1].DefaultView.RowFilter = " ma_vt LIKE '" + dr["ma_vt"].ToString() + "'";
                        DsPrint.Tables[2].DefaultView.RowFilter = " ma_vt LIKE '" + dr["ma_vt"].ToString() + "'";
                        GridSearch.V_Xem(true);
                    }
                }
               
            }
        }

        /// <summary>
        /// Follows the same item-by-item flow as Xem, but sends each pass to the printer with
        /// V_In(1) instead of opening a preview.
        /// </summary>
        private void In()
        {
           System.Data.DataRow looaddata = null;
            DataRecord row = GridSearch.XGReport.ActiveRecord as DataRecord;
            if (row != null)
            {
                if (StartUp.Kieu_in == "2")
                {
                    DsPrint.Tables[1].DefaultView.RowFilter = "1=1";
                    DsPrint.Tables[2].DefaultView.RowFilter = "1=1";

                    GridSearch.V_In(1);

                }
                else
                {

                    looaddata = DsPrint.Tables[0].Rows[0];

                    for (int i = 0; i < DsPrint.Tables[3].Rows.Count; i++)
                    {
                        DataRow dr = DsPrint.Tables[3].Rows[i];
                        looaddata["ma_vt"] = dr["ma_vt"].ToString().Trim();
                        looaddata["ten_vt"] = dr["ten_vt"].ToString().Trim();
                        looaddata["ten_vt2"] = dr["ten_vt2"].ToString().Trim();
                        looaddata["dvt"] = dr["dvt"].ToString().Trim();
                        looaddata["tk_vt"] = dr["tk_vt"].ToString().Trim();
                        DsPrint.Tables[1].DefaultView.RowFilter = " ma_vt LIKE '" + dr["ma_vt"].ToString() + "'";
                        DsPrint.Tables[2].DefaultView.RowFilter = " ma_vt LIKE '" + dr["ma_vt"].ToString() + "'";

                        GridSearch.V_In(1);
                    }
                }
            
            }
        }


        #endregion

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            Xem();
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // The window's native handle is passed to the export, together with an empty string as
            // its first argument.
            IntPtr mWindowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf(string.Empty, mWindowHandle);
        }
    }
}
