/*
 * Shows a list of report forms over a prepared DataSet and sends the chosen form to preview, print
 * or PDF export. The caller fills dsPrint before the window loads, and loading binds it to
 * GridSearch. Preview and print close the window, then call Print. Print trims a copy of tbDetail
 * to the columns for the selected currency plus the grid's trailing value columns, then feeds
 * GridSearch one page-sized table at a time.
 */
using SmReport;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Controls;
using SmDefine;
using LorlaNor;
using JalroTra;
namespace TrialBalance
{
    /// <summary>
    /// Interaction logic for PrintWindow.xaml
    /// </summary>
    public partial class PrintWindow : Form
    {
        /// <summary>
        /// Print reads both its tbDetail and tbInfo tables, so the caller must add both before
        /// either button is used.
        /// </summary>
        public DataSet dsPrint = new DataSet();
        public PrintWindow()
        {
            InitializeComponent();
            GridSearch.LocalSysObj = StartupBase.SysObj;
            GridSearch.ReportGroupName = StartUp.drCommandInfo["rep_file"].ToString().Trim();
            if (StartupBase.M_LAN != "V") this.Title = "Report form list"; else this.Title = SysFunc.Cat_Dau(this.Title);
            // The export caption comes from GetSysVar when the M_LAN option is V, and from
            // GetSysVar2 otherwise.
            if (BindingSysObj.GetOption("M_LAN").ToString().Equals("V"))
            {
                BtnExport.Content = BindingSysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            }
            else
            {
                BtnExport.Content = BindingSysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
            }

        }
        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.Close();
            Print(true);
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.DSource = dsPrint;
        }
        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

            Print(true);

        }
        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            Print(false);
        }
        private void Print(bool isPreview)
        {
            var fields = StartUp.oBrowse.DataGrid.FieldLayouts[0].Fields.ToList();

            // Finds the grid field named tk so that it and every field after it can be cut,
            // leaving only the leading fields for the ordering step below.
            var ntx = fields.IndexOf(fields.FirstOrDefault(x => x.Name == "tk"));

            while (ntx < fields.Count)
                fields.RemoveAt(ntx);
            PrintData rt = new PrintData();
            rt.dtRoot = dsPrint.Tables["tbDetail"].Copy();
            // When the selected form's mau is VND, columns starting with A, C, T_A or T_C are
            // dropped with their grid fields; any other value drops those starting with B, D, T_B
            // or T_D.
            if (((((Infragistics.Windows.DataPresenter.DataPresenterBase)GridSearch.XGReport).ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView)["mau"].Equals("VND"))
            {
                // i advances only when nothing is removed, because RemoveAt shifts the next column
                // into slot i.
                for (int i = 0; i < rt.dtRoot.Columns.Count; )
                {
                    if ((rt.dtRoot.Columns[i].ColumnName.StartsWith("A") || rt.dtRoot.Columns[i].ColumnName.StartsWith("C") || rt.dtRoot.Columns[i].ColumnName.StartsWith("T_A") || rt.dtRoot.Columns[i].ColumnName.StartsWith("T_C")))
                    {
                        fields.Remove(fields.Find(p => p.Name == rt.dtRoot.Columns[i].ColumnName));
                        rt.dtRoot.Columns.RemoveAt(i);
                    }
                    else
                        i++;
                }
            }
            else
            {
                for (int i = 0; i < rt.dtRoot.Columns.Count; )
                {
                    if ((rt.dtRoot.Columns[i].ColumnName.StartsWith("B") || rt.dtRoot.Columns[i].ColumnName.StartsWith("D") || rt.dtRoot.Columns[i].ColumnName.StartsWith("T_B") || rt.dtRoot.Columns[i].ColumnName.StartsWith("T_D")))
                    {
                        fields.Remove(fields.Find(p => p.Name == rt.dtRoot.Columns[i].ColumnName));
                        rt.dtRoot.Columns.RemoveAt(i);
                    }
                    else
                        i++;
                }
            }
            int j = 0;

            int k = 0;
           
            // Walks the fields backward from the last one to ma_so, moving each matching column to
            // the end so they keep grid order. With fields ma_so, X, Y, column Y goes to the last
            // slot and X to the one before it, and k ends at 2.
            for (j = fields.Count - 1 - k; j > 0 && fields[j].Name != "ma_so"; j = j - 1)
            {
                rt.dtRoot.Columns[fields[j].Name].SetOrdinal(rt.dtRoot.Columns.Count - k - 1);
                k++;
            }
            int page = 0;
         
                // Each page holds four value columns, so k = 6 gives two pages.
                page = int.Parse(Math.Ceiling(k / 4d).ToString());

            // Keeps the first five columns as the fixed left part and drops everything between
            // them and the k moved columns.
            while (rt.dtRoot.Columns.Count > 5 + k)

                rt.dtRoot.Columns.RemoveAt(5);
            if (page == 0) page = 1;
            while (page > 0)
            {
                DataSet dataSet = new DataSet();
                DataTable dataTable = new DataTable("tbDetail");
                // With ten or more columns, the page takes the first nine, meaning the five fixed
                // columns and the next four values; otherwise it takes all that remain.
                if (rt.dtRoot.Columns.Count >= 10)
                {
                    for (int i = 0; i < 9; i++)
                    {
                        DataColumn column = new DataColumn();
                        column.ColumnName = rt.dtRoot.Columns[i].ColumnName;
                        column.DataType = rt.dtRoot.Columns[i].DataType;

                        dataTable.Columns.Add(column);
                    }
                }

                else
                {
                    for (int i = 0; i < rt.dtRoot.Columns.Count; i++)
                    {
                        DataColumn column = new DataColumn();
                        column.ColumnName = rt.dtRoot.Columns[i].ColumnName;
                        column.DataType = rt.dtRoot.Columns[i].DataType;

                        dataTable.Columns.Add(column);
                    }
                }
                // Ignore keeps the page's own schema, so only the chosen columns receive row
                // values.
                dataTable.Merge(rt.dtRoot, true, MissingSchemaAction.Ignore);

               
                dataSet.Tables.Add(dsPrint.Tables["tbInfo"].Copy());

                dataSet.Tables.Add(dataTable);
                GridSearch.DSource = dataSet;
                // The preview flag is true only while ten or more columns remain.
                if (isPreview)
                    GridSearch.V_Xem(rt.dtRoot.Columns.Count >= 10 ? true : false);
                else
                    GridSearch.V_In(1);

                // Drops the four value columns just sent, so the next page starts at the following
                // four. With 11 columns, page one shows columns 0 to 8; the removal leaves 7, and
                // page two shows them all.
                if (rt.dtRoot.Columns.Count >= 10)
                {
                    for (int i = 8; i >= 5; i--)
                    {
                        rt.dtRoot.Columns.RemoveAt(i);
                    }
                }
                page--;
            }
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            IntPtr winHandle = new WindowInteropHelper(this).Handle;
            // Passes this window's native handle and an empty string to the PDF export call.
            GridSearch.V_XuatPdf(string.Empty, winHandle);
        }

        /// <summary>
        /// Holds the working copy of tbDetail that Print trims page by page.
        /// </summary>
        private sealed class PrintData
        {
            public DataTable dtRoot;
        }
    }
}
