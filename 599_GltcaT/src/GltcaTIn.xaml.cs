using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using System.Windows.Interop;
using SmReport;
using Infragistics.Windows.DataPresenter;

namespace GltcaT
{
    public partial class GltcaTIn : JalroTra.Form
    {
        public DataSet dsPrint = new DataSet();
        public GltcaTIn()
        {
            InitializeComponent();
            this.BindingSysObj = JalroTra.StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = JalroTra.StartupBase.SysObj;
            GridSearch.ReportGroupName = StartUp.drCommandInfo["rep_file"].ToString().Trim();
            this.EscToClose = true;
            // language
            if (JalroTra.StartupBase.M_LAN != "V")
                this.Title = "Report form list";
            else
                this.Title = LorlaNor.SysFunc.Cat_Dau(this.Title);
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
        void Print(bool isPreview)
        {
            if (GridSearch.XGReport.ActiveRecord == null) return;
            DataTable dtNew = dsPrint.Tables["tbDetail"].Copy();
            List<Field> fieldSource = StartUp.oBrowse.DataGrid.FieldLayouts[0].Fields.ToList();
            DataRecord drr = GridSearch.XGReport.ActiveRecord as DataRecord;
            // A VND template keeps only fields whose names contain "B"; other templates also keep
            // fields containing "A".
            if ("VND".Equals(drr.Cells["mau"].Value.ToString()))
            {
                for (int i = 0; i < fieldSource.Count; i++)
                    if (!fieldSource[i].Name.Contains("B"))
                    {
                        fieldSource.RemoveAt(i);
                        // Steps back so the element shifted into index i is not skipped.
                        i--;
                    }
            }
            else
            {
                for (int i = 0; i < fieldSource.Count; i++)
                    if (!fieldSource[i].Name.Contains("B") && !fieldSource[i].Name.Contains("A"))
                    {
                        fieldSource.RemoveAt(i);
                        i--;
                    }
            }
            int ind = 0, remainMoCo = 0;
            // Walks fieldSource backwards from its end until the "kind" field, moving each field's
            // column to the end of dtNew in the same order. remainMoCo ends up as the number of
            // amount columns after "kind", or all remaining fields if there is no "kind".
            for (remainMoCo = 0; (ind = fieldSource.Count - 1 - remainMoCo) >= 0 && fieldSource[ind].Name != "kind"; remainMoCo++)
                dtNew.Columns[fieldSource[ind].Name].SetOrdinal(dtNew.Columns.Count - remainMoCo - 1);
            // One printout per five amount columns, e.g. 12 columns give 3 printouts. The loop
            // after this drops every column between the first five and the amount columns.
            int remainMoCo5 = int.Parse(Math.Ceiling(remainMoCo / 5.0).ToString());
            while (dtNew.Columns.Count > 5 + remainMoCo) dtNew.Columns.RemoveAt(5);
            while (remainMoCo5 > 0)
            {
                DataSet tmpDs = new DataSet();
                DataTable dt = new DataTable("tbDetail");
                // Eleven or more columns means more than five amount columns remain, so this batch
                // takes only the five leading columns plus the next five.
                if (dtNew.Columns.Count >= 11)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        DataColumn col = new DataColumn();
                        col.ColumnName = dtNew.Columns[i].ColumnName;
                        col.DataType = dtNew.Columns[i].DataType;
                        dt.Columns.Add(col);
                    }
                }
                else
                {
                    for (int i = 0; i < dtNew.Columns.Count; i++)
                    {
                        DataColumn col = new DataColumn();
                        col.ColumnName = dtNew.Columns[i].ColumnName;
                        col.DataType = dtNew.Columns[i].DataType;
                        dt.Columns.Add(col);
                    }
                }
                // Ignore copies the rows but only the columns dt already has.
                dt.Merge(dtNew, true, MissingSchemaAction.Ignore);
                tmpDs.Tables.Add(dsPrint.Tables["tbInfo"].Copy());
                tmpDs.Tables.Add(dt);
                GridSearch.DSource = tmpDs;
                if (isPreview) GridSearch.V_Xem(dtNew.Columns.Count >= 11); else GridSearch.V_In(1);
                // Removes from index 9 down so the lower indexes stay valid; the next five amount
                // columns then shift into indexes 5 to 9.
                if (dtNew.Columns.Count >= 11)
                    for (int i = 9; i >= 5; i--)
                    {
                        dtNew.Columns.RemoveAt(i);
                    }
                remainMoCo5--;
            }
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            IntPtr hWND = new WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf(string.Empty, hWND);
        }
    }
}
