using System;
using System.Data;
using System.Windows;
using Infragistics.Excel;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using Microsoft.Win32;

namespace Gltctm133
{
    /// <summary>
    /// Print window of the TT133 financial statements: the report forms of the command's rep_file
    /// filled from DsPrint (Gltctm15X.LoadDs), printed or previewed; Export writes the pages'
    /// grids (StartUp.dgw, page p is dgw[p - 1]) to an Excel workbook, one sheet per page, as the
    /// TT200 sibling's Gltctm15In does.
    /// </summary>
    public partial class Gltctm15In : Form
    {
        public DataSet DsPrint = new DataSet();

        public Gltctm15In()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = StartupBase.SysObj;
            GridSearch.ReportGroupName = StartUp.drCommandInfo["rep_file"].ToString().Trim();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.DSource = DsPrint;
            txtTrang1.Value = 1;
            txtTrang2.Value = StartUp.dgw == null ? 1 : StartUp.dgw.Count;
        }

        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            GridSearch.V_In(1);
            Close();
        }

        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            GridSearch.V_Xem();
            Close();
        }

        private void btnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            Export(null, Convert.ToInt32(txtTrang1.Value), Convert.ToInt32(txtTrang2.Value));
        }

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Pages trang1..trang2 (1-based, within StartUp.dgw) to one sheet each: every grid of the
        /// page in turn, its field captions then its rows.
        /// </summary>
        public static void Export(DataRecord record, int trang1, int trang2)
        {
            if (StartUp.dgw == null || StartUp.dgw.Count == 0) return;
            trang1 = Math.Max(1, trang1);
            trang2 = Math.Min(StartUp.dgw.Count, trang2);
            if (trang1 > trang2) return;

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Excel files (*.xls)|*.xls";
            saveFileDialog.FileName = string.Format("Ban thuyet minh bao cao tai chinh(TT133)({0})", DateTime.Now.ToString("dd_MM_yyyy"));
            if (saveFileDialog.ShowDialog() != true || string.IsNullOrEmpty(saveFileDialog.FileName)) return;
            try
            {
                Workbook workbook = new Workbook();
                for (int p = trang1; p <= trang2; p++)
                {
                    Worksheet worksheet = workbook.Worksheets.Add(string.Format("P{0:00}", p));
                    int row = 0;
                    foreach (XamDataGrid grid in StartUp.dgw[p - 1])
                    {
                        if (grid == null || grid.FieldLayouts.Count == 0) continue;
                        FieldLayout layout = grid.FieldLayouts[0];
                        for (int col = 0; col < layout.Fields.Count; col++)
                            worksheet.Rows[row].Cells[col].Value = layout.Fields[col].Label == null ? layout.Fields[col].Name : layout.Fields[col].Label.ToString();
                        row++;
                        DataView view = grid.DataSource as DataView;
                        if (view == null) continue;
                        foreach (DataRowView item in view)
                        {
                            for (int col = 0; col < layout.Fields.Count; col++)
                            {
                                string name = layout.Fields[col].Name;
                                if (view.Table.Columns.Contains(name) && !(item[name] is DBNull))
                                    worksheet.Rows[row].Cells[col].Value = item[name];
                            }
                            row++;
                        }
                        row++;
                    }
                }
                workbook.Save(saveFileDialog.FileName);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
    }
}
