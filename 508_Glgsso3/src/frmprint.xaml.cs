/*
 * Lets the user preview, print or export a report for each document row ticked in the shared
 * StartUp.dsGlgsso3 grid. Loading binds dsPrint to GridSearch, and a double-click in the report
 * preview, the view button or the print button all lead to View. View reads the ticked stt_ctgs
 * values, closes the form, then filters dsPrint to each value in turn before handing it to
 * GridSearch. Closing always clears every tag back to 0.
 */
using System.Linq;
using System;
using System.Windows;
using EXP = JalroTra;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.Windows.Input;
using System.Windows.Controls;
using LorlaNor;
using SmReport;

namespace Glgsso3
{
    public partial class FrmPrint : JalroTra.Form
    {
        /// <summary>
        /// Report data bound to GridSearch on load; View expects table 0, table 1 and a "tableInfo"
        /// table with at least one row.
        /// </summary>
        public DataSet dsPrint = new DataSet();
        private string[] arrStt_ctgs;
        public FrmPrint()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = EXP.StartupBase.SysObj;
            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString();
            // Chooses between GetSysVar and GetSysVar2 for the export button label depending on
            // whether the M_LAN option is "V".
            if (this.BindingSysObj.GetOption("M_LAN").ToString().Equals("V"))
            {
                BtnExport.Content = this.BindingSysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            }
            else
            {
                BtnExport.Content = this.BindingSysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
            }
        }

        private void FrmPrint_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.DSource = dsPrint;
            GridSearch.ReportPreviewMouseDoubleClick += this.GridSearch_ReportPreviewMouseDoubleClick;
        }

        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.View(true);
        }

        private void btnXem_Click(object sender, RoutedEventArgs e)
        {
            this.View(true);
        }

        private void btnIn_Click(object sender, RoutedEventArgs e)
        {
            this.View(false);
        }
        /// <summary>
        /// Shows the report when íPreview is true and prints it otherwise, once per ticked
        /// stt_ctgs.
        /// </summary>
        private void View(bool íPreview)
        {
            
            // chọn stt_ctgs có tick nồi
            var results = from list in StartUp.dsGlgsso3.Tables[0].AsEnumerable()
                          where Convert.ToInt16(list["tag"]) == 1
                          select list["stt_ctgs"].ToString();
            // The selection must be copied here, because Close below runs Form_Closed, which
            // resets every tag to 0.
            arrStt_ctgs = results.ToArray();// sẽ chưa stt_ctgs tick nổi nối

            this.Close();
            // in ra
            if (arrStt_ctgs.Length > 0)
            {
                for (int i = 0; i < arrStt_ctgs.Length; i++)
                {
                    string str_stt_ctgs = arrStt_ctgs[i].Replace("'", "''");
                    // Doubling single quotes keeps the RowFilter literal valid, so O'B becomes
                    // 'O''B'.
                    dsPrint.Tables[0].DefaultView.RowFilter = "stt_ctgs = '" + str_stt_ctgs + "'";
                    dsPrint.Tables[1].DefaultView.RowFilter = "stt_ctgs = '" + str_stt_ctgs + "'";
                    // Reads the first filtered row of table 0, so each selected stt_ctgs needs at
                    // least one matching row.
                    dsPrint.Tables["tableInfo"].Rows[0]["ct_goc"] = dsPrint.Tables[0].DefaultView[0]["sl_ct_ht"].ToString().Trim();

                    // V_Xem gets true for every item but the last; with three items it gets true,
                    // true, false.
                    if (íPreview)
                        GridSearch.V_Xem((i == arrStt_ctgs.Length - 1) ? false : true);
                    else
                        GridSearch.V_In(1);
                }
            }
        }

        private void btncancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Form_Closed(object sender, EventArgs e)
        {
            if (StartUp.dsGlgsso3.Tables[0].Rows.Count > 0)
            {
                for (int i = 0; i < StartUp.dsGlgsso3.Tables[0].Rows.Count; i++)
                {
                    StartUp.dsGlgsso3.Tables[0].Rows[i]["tag"] = 0;
                }
                // AcceptChanges keeps the tag resets from counting as pending row edits.
                StartUp.dsGlgsso3.Tables[0].AcceptChanges();
            }
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            IntPtr pWindowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf(string.Empty, pWindowHandle);
        }
    }
}
