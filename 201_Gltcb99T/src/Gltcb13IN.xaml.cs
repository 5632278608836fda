/*
 * Report-picker window that lists the report forms for the current command and prints or previews
 * the chosen one from the data set in dsPrint. The caller fills dsPrint, which must hold
 * "tbDetail" and "tbInfo" tables. Print narrows the detail columns to the fields the browse grid
 * shows. It then splits them into several runs of at most four value columns each. Each run goes
 * to the report grid as its own data set.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using SmReport;
using JalroTra;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using System.Collections.Generic;
using System.Linq;

namespace Gltcb99T
{
    public partial class Gltcb99TIn
    {
        public DataSet dsPrint = new DataSet();
        
        public Gltcb99TIn()
        {
            InitializeComponent();
            GridSearch.LocalSysObj = StartupBase.SysObj;
            // The report list is looked up by the "rep_file" value of the current command row.
            GridSearch.ReportGroupName = StartUp.drCommandInfo["rep_file"].ToString().Trim();
            Title = StartupBase.M_LAN != "V" ? "Report form list" : Title = SysFunc.Cat_Dau(Title);
        }

        private void GridSearch_ReportPreviewMouseDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            // Each action closes the window first; the print still runs afterwards through
            // GridSearch.
            Close();
            Print(true);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.DSource = (dsPrint);
        }

        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Print(true);
        }

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Print(false);
        }

        private void Print(bool isPreview)
        {
            // Nothing is printed unless a report row is selected.
            if (((DataPresenterBase)GridSearch.XGReport).ActiveRecord == null) return;
            var tb = dsPrint.Tables["tbDetail"].Copy();
            var fl = ((DataPresenterBase)StartUp.oBrowse.DataGrid).FieldLayouts[0].Fields.ToList();
            DataRecord dr = ((DataPresenterBase)GridSearch.XGReport).ActiveRecord as DataRecord;

            var fieldArrays = StartUp.sFieldArrays[3].Split(';');

            // Drops fields named before the ':' in any entry of the fourth field-array string.
            fl.RemoveAll((x1) => { return fieldArrays.Any((a) => { return a.Split(':')[0] == x1.Name; }); });

            for (int j = 0; j < fl.Count; j++)
            {
                // Hidden fields are dropped unless their names contain "B" or "nt0"; those are
                // kept so the currency check below can decide.
                if (fl[j].Visibility == Visibility.Collapsed && !fl[j].Name.Contains("B") && !fl[j].Name.Contains("nt0"))
                {
                    fl.RemoveAt(j);
                    j--;
                    continue;
                }
            }

            // For a VND report, the "B" and "nt0" fields are removed as well.
            if ("VND".Equals(dr.Cells["mau"].Value.ToString()))
            {
                for (int j = 0; j < fl.Count; j++)
                {
                    if (fl[j].Name.Contains("B") || (fl[j].Name.Contains("nt0")))
                    {
                        fl.RemoveAt(j);
                        j--;
                    }
                }
            }

            if (tb.Columns.Contains("tien0")) tb.Columns.Remove("tien0");
            if (tb.Columns.Contains("tien_nt0")) tb.Columns.Remove("tien_nt0");

            int i = 0, k = 0;
            // Walks fields backward to "ma_so" (or index 1), moving each matching column to the
            // table's end; k counts them, keeping their grid order.
            for (k = 0; (i = fl.Count - 1 - k) > 0 && fl[i].Name != "ma_so"; k++)
            {
                tb.Columns[fl[i].Name].SetOrdinal(tb.Columns.Count - k - 1);
            }
            

            int soTabTao = 0;
            // One run per four value columns, e.g. k = 6 gives 2 runs.
            soTabTao = int.Parse(Math.Ceiling(k / 4.00).ToString());

            // Keeps the five leading columns plus the k moved ones.
            while (tb.Columns.Count > 5 +k)
                tb.Columns.RemoveAt(5);

            while (soTabTao>0)
            {
                DataSet dsTam = new DataSet();
                DataTable dtTam = new DataTable("tbDetail");
                // From ten columns up, only the five leading plus the next four value columns are
                // taken.
                if (tb.Columns.Count >= 10)
                    for (int j = 0; j < 9; j++)
                    {
                        DataColumn dc = new DataColumn();
                        dc.ColumnName = tb.Columns[j].ColumnName;
                        dc.DataType = tb.Columns[j].DataType;
                        dtTam.Columns.Add(dc);
                    }
                else
                {
                    for (int j = 0; j < tb.Columns.Count; j++)
                    {
                        DataColumn dc = new DataColumn();
                        dc.ColumnName = tb.Columns[j].ColumnName;
                        dc.DataType = tb.Columns[j].DataType;
                        dtTam.Columns.Add(dc);
                    }
                }

                // Ignore keeps only the schema just built, so extra value columns are left out.
                dtTam.Merge(tb, true, MissingSchemaAction.Ignore);

                dsTam.Tables.Add(dsPrint.Tables["tbInfo"].Copy());
                dsTam.Tables.Add(dtTam);

                GridSearch.DSource = dsTam;//table detail

                if (isPreview)
                    GridSearch.V_Xem(tb.Columns.Count >= 10);//xem
                else
                    GridSearch.V_In(1);//in

                if (tb.Columns.Count >= 10)
                {
                    // Removes the four value columns just used; with k = 6, 11 columns become 7
                    // and the second run takes all 7.
                    for (int j = (8); j >= 5; j--)
                    {
                        tb.Columns.RemoveAt(j);
                    }
                }
                soTabTao--;
            }
        }


        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            System.IntPtr ptrHand = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // The window handle is passed to the PDF export along with an empty string.
            GridSearch.V_XuatPdf(string.Empty, ptrHand);
        }
    }
}
