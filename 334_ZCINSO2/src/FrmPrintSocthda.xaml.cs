/*
 * A print and preview window over DsPrint, which the caller fills before showing it; GridSearch
 * lists the report templates of the group named by StartUp.CommandInfo["rep_file"]. Preview, print
 * and PDF export act on the template row active in GridSearch.XGReport. The per-item path needs at
 * least four tables in DsPrint, with one header row in table 0. For each row of table 3 it copies
 * the item fields into that header row and filters tables 1 and 2 to the item's ma_vt before
 * calling V_Xem. This gives one call per item.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using JalroTra;
using SmReport;
using LorlaNor;
using SmErrorLib;
using System.Data;
using System.Windows.Interop;

namespace ZCINSO2
{
    /// <summary>
    /// Interaction logic for FrmPrintSocthda.xaml
    /// </summary>
    public partial class FrmPrintSocthda : Form
    {
        #region Field
        public DataSet DsPrint = new DataSet();
        #endregion
        public FrmPrintSocthda()
        {
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = StartupBase.SysObj;
            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString().Trim();
        }
        #region Event Procedures
        /// <summary>
        /// GridSearch receives DsPrint here, so DsPrint must be filled before the window loads.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.ReportPreviewMouseDoubleClick += new ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
            GridSearch.DSource = DsPrint;
        }
        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
              Xem();
        }
        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            In();
        }

        #endregion

        #region Other Procedures
        /// <summary>
        /// Does nothing without an active template row. When StartUp.Kieu_in is "2", the filters on
        /// tables 1 and 2 are reset to "1=1" so a single V_Xem covers every row.
        /// </summary>
        private void Xem()
        {
            DataRecord dr = ((DataPresenterBase)this.GridSearch.XGReport).ActiveRecord as DataRecord;
            if (dr == null) return;
            if (StartUp.Kieu_in == "2"){
                // xem ở mẫu tổng hợp
                DsPrint.Tables[1].DefaultView.RowFilter = "1=1";
                DsPrint.Tables[2].DefaultView.RowFilter = "1=1";
                this.GridSearch.V_Xem(true);

            }
            else{
                // xem ở mẫu chi tiết
                DataRow dts = DsPrint.Tables[0].Rows[0];
                // With three rows in table 3, the header row is overwritten three times and V_Xem
                // runs three times, each over one ma_vt. An empty table 3 shows nothing.
                for (int i = 0; i < DsPrint.Tables[3].Rows.Count; i++)
                {
                    DataRow dr1 = DsPrint.Tables[3].Rows[i];
                    
                    dts["ma_vt"] = dr1["ma_vt"].ToString().Trim();
                    dts["ten_vt"] = dr1["ten_vt"].ToString().Trim();
                    dts["ten_vt2"] = dr1["ten_vt2"].ToString().Trim();
                    dts["dvt"] = dr1["dvt"].ToString().Trim();
                    dts["tk_vt"] = dr1["tk_vt"].ToString().Trim();

                    DsPrint.Tables[1].DefaultView.RowFilter = " ma_vt LIKE '" + dr1["ma_vt"].ToString() + "'";
                    DsPrint.Tables[2].DefaultView.RowFilter = " ma_vt LIKE '" + dr1["ma_vt"].ToString() + "'";
                    this.GridSearch.V_Xem(true); 

                }
            }
        }

        /// <summary>
        /// For the ZCINSO2 and INSO1T2 templates the same per-item loop as in Xem runs with V_Xem.
        /// Any other template goes straight to V_In(1) without touching the filters.
        /// </summary>
        private void In()
        {
            DataRecord dr = ((DataPresenterBase)this.GridSearch.XGReport).ActiveRecord as DataRecord;
            if (dr == null) return;
            
            if (dr.Cells["report"].Value.ToString().Trim().Equals("ZCINSO2") || dr.Cells["report"].Value.ToString().Trim().Equals("INSO1T2"))
            {

                DataRow dts = DsPrint.Tables[0].Rows[0];
                for (int i = 0; i < DsPrint.Tables[3].Rows.Count; i++)
                {
                    DataRow dr1 = DsPrint.Tables[3].Rows[i];

                    dts["ma_vt"] = dr1["ma_vt"].ToString().Trim();
                    dts["ten_vt"] = dr1["ten_vt"].ToString().Trim();
                    dts["ten_vt2"] = dr1["ten_vt2"].ToString().Trim();
                    dts["dvt"] = dr1["dvt"].ToString().Trim();
                    dts["tk_vt"] = dr1["tk_vt"].ToString().Trim();

                    DsPrint.Tables[1].DefaultView.RowFilter = " ma_vt LIKE '" + dr1["ma_vt"].ToString() + "'";
                    DsPrint.Tables[2].DefaultView.RowFilter = " ma_vt LIKE '" + dr1["ma_vt"].ToString() + "'";
                    this.GridSearch.V_Xem(true);

                }
            }
            else
            this.GridSearch.V_In(1);
        }
        #endregion

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            Xem();
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // The native handle of this window is passed to V_XuatPdf along with an empty first
            // argument.
            var p = (new System.Windows.Interop.WindowInteropHelper(this)).Handle;
            this.GridSearch.V_XuatPdf("", p);
        }

    }
}
