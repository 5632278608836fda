/*
 * Previews, prints or exports the account report for each account ticked on
 * StartUp.dsGlso1.tbDetail. DsPrint holds three tables: tableFilter (the ticked accounts),
 * tbDetail (the detail rows from the stored procedure) and tableInfo, with a relation from
 * tableFilter.tk to tbDetail.tk_ref. PrintData runs the stored procedure for one or more accounts
 * and fills in running totals. Xem and In reload tbDetail from PrintData, narrow tableFilter's
 * view to the matching accounts, and hand the data set to GridSearch to show or print. The window
 * closes after previewing or printing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;
using System.Data;
using LorlaNor;
using SmReport;
using JalroTra;
using Microsoft.Win32;
using SmErrorLib;

namespace GLGSSO4T
{
    /// <summary>
    /// Interaction logic for frmprint.xaml
    /// </summary>
    public partial class FrmPrint : JalroTra.Form
    {
        public DataSet DsPrint = new DataSet();

        public FrmPrint()
        {
            InitializeComponent();

            LorlaNor.SysFunc.LoadIcon(this);

            GridSearch.LocalSysObj = StartupBase.SysObj;
            // Report layouts are looked up in the group named by the rep_file command setting.
            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString();

            // The export button label comes from the M_EXPORT_SIGN system variable, in the
            // Vietnamese form when M_LAN is "V".
            if (BindingSysObj.GetOption("M_LAN").ToString().Equals("V"))
            {
                btnExport.Content = BindingSysObj.GetSysVar("M_EXPORT_SIGN").ToString();
               
            }
            else
            {
                btnExport.Content = BindingSysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
            }

        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Works on a copy of the ticked rows (tag=1), so the view filters set later never
            // touch StartUp.dsGlso1.
            DataTable tableFilter = StartUp.dsGlso1.Tables["tbDetail"].Copy();
            tableFilter.DefaultView.RowFilter = "tag=1";
            tableFilter = tableFilter.DefaultView.ToTable();
            tableFilter.TableName = "tableFilter";
            // The tbDetail table returned by this PrintData call gives DsPrint its initial detail
            // table.
            DataSet dthead = PrintData("XXXX");            
            DsPrint.Tables.Add(tableFilter);
            DsPrint.Tables.Add(dthead.Tables["tbDetail"].Copy());
            DsPrint.Tables.Add(StartUp.dsReport.Tables["tableInfo"].Copy());            
            // The last argument, false, creates the relation without constraints, so
            // tableFilter.tk does not have to be unique and tbDetail rows need no matching parent.
            DsPrint.Relations.Add(new DataRelation("rl", DsPrint.Tables["tableFilter"].Columns["tk"], DsPrint.Tables["tbDetail"].Columns["tk_ref"], false));
            // pageIndex is added only when the procedure result lacks it, so a returned column is
            // not duplicated.
            if (!DsPrint.Tables["tbDetail"].Columns.Contains("pageIndex"))
                DsPrint.Tables["tbDetail"].Columns.Add("pageIndex", typeof(int));
            GridSearch.DSource = DsPrint;
            GridSearch.ReportPreviewMouseDoubleClick += new ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
        }

        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Xem();
        }

        /// <summary>
        /// Only runs when a report layout is selected in the grid. The view filter starts as " 1 =
        /// 0" so that later " OR tk = '...'" terms can be appended. For the layout group "LT",
        /// ticked accounts are gathered: a and b give the filter " 1 = 0 OR tk = 'a' OR tk = 'b'"
        /// and the list ",a,b", which becomes "a,b" and is sent to PrintData in one call. For any
        /// other group, each ticked account is previewed on its own with its data and filter.
        /// Exceptions go to ErrorLog, and the window closes either way.
        /// </summary>
        private void Xem()
        {
            Infragistics.Windows.DataPresenter.DataRecord row = GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            if (row != null)
            {
                string mProc;
                mProc = StartUp.CommandInfo["store_proc"].ToString().Split('|')[1];

                DataSet dt = null;
                try
                {
                    String lstTk = "";
                    DsPrint.Tables["tableFilter"].DefaultView.RowFilter = " 1 = 0";
                    for (int i = 0; i < StartUp.dsGlso1.Tables["tbDetail"].Rows.Count; i++)
                    {
                        // Rows are compared as "True" because the tag value is a boolean converted
                        // to text.
                        if (StartUp.dsGlso1.Tables["tbDetail"].Rows[i]["tag"].ToString() == "True") // Check xem dong có dc chon ko
                        {
                                
                                if ((row.DataItem as DataRowView)["nhom_bc"].ToString().Trim().ToUpper().Equals("LT"))
                                {
                                    lstTk = lstTk + "," + StartUp.dsGlso1.Tables["tbDetail"].Rows[i]["tk"].ToString();
                                    // --- Them tk nay vao filter
                                    DataView tablefilter = DsPrint.Tables["tableFilter"].DefaultView;
                                    tablefilter.RowFilter = tablefilter.RowFilter + " OR tk = '" + StartUp.dsGlso1.Tables["tbDetail"].Rows[i]["tk"].ToString() + "'";
                                }
                                else
                                {
                                    dt = PrintData(StartUp.dsGlso1.Tables["tbDetail"].Rows[i]["tk"].ToString());
                                    // Clearing and then accepting changes empties tbDetail before
                                    // the merge, so rows from an earlier account are not left in
                                    // the table.
                                    DsPrint.Tables["tbDetail"].Rows.Clear();
                                    DsPrint.Tables["tbDetail"].AcceptChanges();
                                    DsPrint.Tables["tbDetail"].Merge(dt.Tables[dt.Tables.Count - 1]);

                                    string tk_ref = StartUp.dsGlso1.Tables["tbDetail"].Rows[i]["tk"].ToString();
                                    DsPrint.Tables["tableFilter"].DefaultView.RowFilter = " tk = '" + tk_ref + "'";
                                    GridSearch.V_Xem(true);
                                }
                        }
                    }
                    if (!string.IsNullOrEmpty(lstTk))
                    {
                        lstTk = lstTk.Substring(1);
                        dt = PrintData(lstTk);
                        DsPrint.Tables["tbDetail"].Rows.Clear();
                        DsPrint.Tables["tbDetail"].AcceptChanges();
                        DsPrint.Tables["tbDetail"].Merge(dt.Tables[dt.Tables.Count - 1]);
                        GridSearch.V_Xem(true);
                    }
                }
                catch (Exception xE)
                {
                    ErrorLog.CatchMessage(xE);
                }
                this.Close();
            }
        }

        /// <summary>
        /// Runs the procedure named after the '|' in store_proc, with the two dates taken from
        /// StartUp.cmd, the detail filter in StartUp.g_loc_detail, and the trimmed account text.
        /// The last result table is renamed tbDetail. An empty row is then appended to it.
        /// </summary>
        static DataSet PrintData(String sTk)
        {
            DataSet Ds = new DataSet();
            SqlCommand cmdTemp = new SqlCommand();
            string dm_store_proc = StartUp.CommandInfo["store_proc"].ToString();
            string proc = dm_store_proc.Split('|')[1];
            cmdTemp.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @loc, @tk";
            cmdTemp.Parameters.Add("@store", SqlDbType.VarChar).Value = proc;
            cmdTemp.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = StartUp.cmd.Parameters["@ngay_ct1"].Value;
            cmdTemp.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = StartUp.cmd.Parameters["@ngay_ct2"].Value;
            cmdTemp.Parameters.Add("@loc", SqlDbType.VarChar, 4000).Value = StartUp.g_loc_detail;
            cmdTemp.Parameters.Add("@tk", SqlDbType.VarChar).Value = sTk.Trim();
            Ds = StartupBase.SysObj.ExcuteReader(cmdTemp);
            Ds.Tables[Ds.Tables.Count - 1].TableName = "tbDetail";
            DataRow dr;
            dr = Ds.Tables["tbDetail"].NewRow();
            Ds.Tables["tbDetail"].Rows.Add(dr);
            // Fills running totals: row 0 starts at zero, and each later idu_* value is the
            // previous row's idu_* plus its ps_*. With ps_no values 100 and 50 followed by the
            // appended row, idu_no becomes 0, 100, 150, so the appended row carries the totals.
            // The ps_* and idu_* values are cast to decimal.
            for (int i = 0; i < Ds.Tables["tbDetail"].Rows.Count; i++)
            {
                if (i == 0)
                {
                    Ds.Tables["tbDetail"].Rows[i]["idu_no"] = 0;
                    Ds.Tables["tbDetail"].Rows[i]["idu_co"] = 0;
                    Ds.Tables["tbDetail"].Rows[i]["idu_no_nt"] = 0;
                    Ds.Tables["tbDetail"].Rows[i]["idu_co_nt"] = 0;
                }
                else
                {
                    Ds.Tables["tbDetail"].Rows[i]["idu_no"] = (decimal)Ds.Tables["tbDetail"].Rows[i - 1]["idu_no"] + (decimal)Ds.Tables["tbDetail"].Rows[i - 1]["ps_no"];
                    Ds.Tables["tbDetail"].Rows[i]["idu_co"] = (decimal)Ds.Tables["tbDetail"].Rows[i - 1]["idu_co"] + (decimal)Ds.Tables["tbDetail"].Rows[i - 1]["ps_co"];
                    Ds.Tables["tbDetail"].Rows[i]["idu_no_nt"] = (decimal)Ds.Tables["tbDetail"].Rows[i - 1]["idu_no_nt"] + (decimal)Ds.Tables["tbDetail"].Rows[i - 1]["ps_no_nt"];
                    Ds.Tables["tbDetail"].Rows[i]["idu_co_nt"] = (decimal)Ds.Tables["tbDetail"].Rows[i - 1]["idu_co_nt"] + (decimal)Ds.Tables["tbDetail"].Rows[i - 1]["ps_co_nt"];
                }
            }

            return Ds;
        }

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            Xem();

            this.Close();
        }

        /// <summary>
        /// Like Xem's per-account branch, but without grouping accounts. Each ticked account's
        /// detail is loaded and filtered, then printed with V_In(1). Exceptions are logged and the
        /// window closes.
        /// </summary>
        private void In()
        {
            Infragistics.Windows.DataPresenter.DataRecord row = GridSearch.XGReport.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
            if (row != null)
            {
                string mProc;
                mProc = StartUp.CommandInfo["store_proc"].ToString().Split('|')[1];

                DataSet dt = null;
                try
                {
                    for (int i = 0; i < StartUp.dsGlso1.Tables["tbDetail"].Rows.Count; i++)
                    {
                        if (StartUp.dsGlso1.Tables["tbDetail"].Rows[i]["tag"].ToString() == "True") // Check xem dong có dc chon ko
                        {
                            dt = PrintData(StartUp.dsGlso1.Tables["tbDetail"].Rows[i]["tk"].ToString());
                            DsPrint.Tables["tbDetail"].Rows.Clear();
                            DsPrint.Tables["tbDetail"].AcceptChanges();
                            DsPrint.Tables["tbDetail"].Merge(dt.Tables[dt.Tables.Count - 1]);
                            string tk_ref = StartUp.dsGlso1.Tables["tbDetail"].Rows[i]["tk"].ToString();
                            DsPrint.Tables["tableFilter"].DefaultView.RowFilter = " tk = '" + tk_ref + "'";
                            GridSearch.V_In(1);
                        }
                    }
                }
                catch (Exception xE)
                {
                    ErrorLog.CatchMessage(xE);
                }
                this.Close();
            }
        }

        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            In();
            this.Close();
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Export to PDF only happens when tbDetail's default view shows exactly one row. The
            // window handle is passed so the export can use this window as its owner.
            if (DsPrint.Tables["tbDetail"].DefaultView.Count == 1)
            {
                string strPathReport = "";
                IntPtr hWnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;                
                GridSearch.V_XuatPdf(strPathReport, hWnd);                
            }
        }
    }
}
