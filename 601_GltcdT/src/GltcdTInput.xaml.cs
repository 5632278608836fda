/*
 * Report picker window that shows the available report layouts for dsPrint and prints or previews
 * the chosen one. Print copies the detail table and keeps the amount columns that match the
 * selected layout's mau value. It moves those columns behind five leading columns and sends the
 * data to GridSearch one page at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using DalnoLio;
using SmReport4;
using Infragistics.Windows.DataPresenter;
using Action = SmDefine.ActionTask;
using System.Windows.Interop;

namespace GltcdT
{
    public partial class GltcdTIn : Form
    {
        public DataSet dsPrint = new DataSet();
        public GltcdTIn()
        {
            InitializeComponent();
            // GridSearch takes the shared system object and the report group from the command's
            // rep_file entry.
            GridSearch.LocalSysObj = StartupBase.SysObj;
            GridSearch.ReportGroupName = StartUp.drCommandInfo["rep_file"].ToString().Trim();
        }
        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Close();
            // Preview and print both close the picker first, then work from the still-selected
            // report record.
            Print(true);
        }
        #region Events
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.DSource = dsPrint;
        }
        /// <summary>
        ///     Thực hiện xem báo cáo.
        /// </summary>
        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Print(true);
        }

        /// <summary>
        ///     Thực hiện thoát báo cáo.
        /// </summary>
        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        /// <summary>
        ///     Thực hiện in báo cáo
        /// </summary>
        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Print(false);
        }
        private void Print(bool isPreview)
        {
            // With no report selected, nothing is printed.
            if (GridSearch.XGReport.ActiveRecord == null) return;
            // Print
            DataTable dt = dsPrint.Tables["tbDetail"].Copy();
            // Field names come from the first layout of the main browse grid.
            List<Field> fields = StartUp.oBrowse.DataGrid.FieldLayouts[0].Fields.ToList();
            DataRecord dataRecord = GridSearch.XGReport.ActiveRecord as DataRecord;
            // For a "VND" layout only fields whose names contain "B" are kept; any other layout
            // also keeps names containing "A". Removing an item steps i back so that the shifted
            // item is not skipped.
            if ("VND".Equals(dataRecord.Cells["mau"].Value.ToString()))
            {
                for (int i = 0; i < fields.Count; i++)
                {
                    if (!fields[i].Name.Contains("B"))
                    {
                        fields.RemoveAt(i);
                        i--;
                    }
                }
            }
            else
            {
                for (int i = 0; i < fields.Count; i++)
                {
                    if (!fields[i].Name.Contains("B") && !fields[i].Name.Contains("A"))
                    {
                        fields.RemoveAt(i);
                        i--;
                    }
                }
            }
            var j = 0;
            int iAddColumns = 0;
            // Walks the kept fields from the last one back to "kind" and moves each to the tail,
            // which keeps their order; iAddColumns counts them.
            for (j = fields.Count-1-iAddColumns; j>=0 && fields[j].Name !="kind"; j--)
            {
                dt.Columns[fields[j].Name].SetOrdinal(dt.Columns.Count - iAddColumns - 1);

                iAddColumns++;
            }
            var page =0;
            int amountColumn = 5;
            // One page per five amount columns, rounded up: 12 amount columns give 3 pages.
            page = int.Parse(Math.Ceiling(iAddColumns / (amountColumn * 1.0)).ToString());
           
            while (dt.Columns.Count > 5 + iAddColumns) dt.Columns.RemoveAt(5);
            while (page > 0)
            {
                DataSet newds = new DataSet();
                DataTable dttmp = new DataTable("tbDetail");
                int amountColumnInTable = 10;
                // Each page takes at most 15 columns, the five leading ones plus ten amounts.
                // Example with 12 amounts (17 columns): page 1 gets amounts 1 to 10, then 1 to 5
                // are removed; page 2 gets amounts 6 to 12, then 6 to 10 are removed; page 3 gets
                // amounts 11 to 12.
                if (dt.Columns.Count >= 5 + amountColumnInTable + 1)
                {
                    for (int i = 0; i < 5 + amountColumnInTable; i++)
                    {
                        DataColumn column = new DataColumn();
                        column.ColumnName = dt.Columns[i].ColumnName;
                        column.DataType = dt.Columns[i].DataType;
                        dttmp.Columns.Add(column);
                    }
                }
                else
                {
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        DataColumn column = new DataColumn();
                        column.ColumnName = dt.Columns[i].ColumnName;
                        column.DataType = dt.Columns[i].DataType;
                        dttmp.Columns.Add(column);
                    }
                }
                // Ignore copies the rows while filling only the columns this page defined.
                dttmp.Merge(dt,true,MissingSchemaAction.Ignore);
                newds.Tables.Add(dsPrint.Tables["tbInfo"].Copy());
                newds.Tables.Add(dttmp);
                GridSearch.DSource = newds;
                // The flag passed to the preview is true when at least six amount columns remain.
                if (isPreview) GridSearch.V_Xem(dt.Columns.Count >= 11? true : false);
                else GridSearch.V_In(1);
                if (dt.Columns.Count >= 11)
                {
                    // Removes the five amount columns after the leading five, from index 9 down to
                    // 5, so that the indexes stay valid while removing.
                    for (int i = 5 + amountColumn - 1; i >= 5; i--)
                    {
                        dt.Columns.RemoveAt(i);
                    }
                }
                
                page--;
            }
        }
        #endregion
        #region Methods
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // The PDF export needs this window's native handle.
            var wih = new WindowInteropHelper(this);
            var ihanlde = wih.Handle;
            GridSearch.V_XuatPdf(String.Empty, ihanlde);
        }
        #endregion
    }
}
