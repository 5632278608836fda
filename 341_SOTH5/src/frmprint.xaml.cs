/*
 * Lets the user pick a report layout from GridSearch and print, preview or export it from DsPrint,
 * which GridSearch is bound to on load. Print, preview and double-click all go through Xem and
 * then close the form. Xem reads tbListnhom, one row per group, and walks the groups three at a
 * time: for each batch it refills tbHeader with the three titles and tbColumn with each item's
 * quantity and amount for those groups, then previews or prints once, so a report with several
 * batches is output several times. The slot right after the last group holds the total.
 */
namespace SOTH5
{
    using System;
    using System.Data;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using Infragistics.Windows.DataPresenter;
    using JalroTra;
    using LorlaNor;
    using SmReport;

    public partial class frmPrint : Form
    {
        /// <summary>
        /// GridSearch is pointed at the report group named by rep_file, and the export button
        /// caption is M_EXPORT_SIGN read with GetSysVar when M_LAN is V, otherwise GetSysVar2.
        /// </summary>
        public frmPrint()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;

            SysFunc.LoadIcon(this);
            //set data context cho Search
            GridSearch.LocalSysObj = StartupBase.SysObj;
            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString().Trim();
            if (BindingSysObj.GetOption("M_LAN").ToString().Equals("V"))
            {
                BtnExport.Content = BindingSysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            }
            else
            {
                BtnExport.Content = BindingSysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
            }
        }

        /// <summary>
        /// Nothing in this form fills it; Xem reads tbListnhom and tbDetail and rewrites tbHeader
        /// and tbColumn.
        /// </summary>
        public DataSet DsPrint = new DataSet();

        #region print
        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            // Xem(false) prints; the form closes whether or not a layout row was active.
            Xem(false);
            this.Close();
        }

        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            Xem(true);
            this.Close();
        }

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion print

        #region DoubleClick
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Hooks the double-click preview and binds the grid to DsPrint once the form has
            // loaded.
            GridSearch.ReportPreviewMouseDoubleClick += new ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
            GridSearch.DSource = DsPrint;
        }

        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Xem(true);
            this.Close();

        }
        #endregion DoubleClick

        private void Xem(bool isPreview)
        {
            // Without an active record nothing is printed.
            DataRecord dr = GridSearch.XGReport.ActiveRecord as DataRecord;
            if (dr != null)
            {
                // mau VND selects the tien/gt columns, any other value the foreign-currency
                // tien_nt/gt_nt ones; lan Việt selects Vietnamese titles and ten_vt, otherwise
                // English TOTAL and ten_vt2.
                string m = dr.Cells["mau"].Value.ToString().Trim();
                string l = dr.Cells["lan"].Value.ToString().Trim();
                DataTable table = DsPrint.Tables["tbListnhom"];

                string slFiled1 = "";
                string slFiled2;
                string slFiled3;
                string tienFiled1;
                string tienFiled2;
                string tienFiled3;
                string column1;
                string column2;
                string column3;
                // Runs ky_bc / 3 + 1 times with integer division. With 4 groups and ky_bc 4 there
                // are 2 passes: pass 0 takes groups 0 to 2; pass 1 takes group 3, puts the total
                // in slot 2 because 3*1+1 equals the row count, and leaves slot 3 empty with null
                // field names.
                for (int i = 0; i < StartUp.ky_bc / 3 + 1; i++)
                {
                    // A slot below the group count takes that group's title and its so_luong/tien
                    // columns, e.g. nhom 01 with mau USD gives so_luong01 and tien_nt01.
                    if (3 * i < table.Rows.Count)
                    {
                        column1 = table.Rows[3 * i]["ten_nhom"].ToString().Trim();
                        slFiled1 = "so_luong" + table.Rows[3 * i]["nhom"].ToString().Trim();
                        tienFiled1 = (m == "VND" ? "tien" : "tien_nt") + table.Rows[3 * i]["nhom"].ToString().Trim();
                    }
                    else if (3 * i == table.Rows.Count)
                    {
                        // An index equal to the group count is the total slot, using sl and gt or
                        // gt_nt.
                        column1 = l.Equals("Việt") ? "TỔNG CỘNG" : "TOTAL";
                        slFiled1 = "sl";
                        tienFiled1 = m == "VND" ? "gt" : "gt_nt";
                    }
                    else
                    {
                        // Past the total the slot is blank; null field names mark it as unused
                        // below.
                        column1 = "";
                        slFiled1 = null;
                        tienFiled1 = null;
                    }
                    if (3 * i + 1 < table.Rows.Count)
                    {
                        column2 = table.Rows[3 * i + 1]["ten_nhom"].ToString().Trim();
                        slFiled2 = "so_luong" + table.Rows[(3 * i + 1)]["nhom"].ToString().Trim();
                        tienFiled2 = (m == "VND" ? "tien" : "tien_nt") + table.Rows[(3 * i + 1)]["nhom"].ToString().Trim();
                    }
                    else if ((3 * i + 1) == table.Rows.Count)
                    {
                        column2 = l.Equals("Việt") ? "TỔNG CỘNG" : "TOTAL";
                        slFiled2 = "sl";
                        tienFiled2 = m == "VND" ? "gt" : "gt_nt";
                    }
                    else
                    {
                        column2 = "";
                        slFiled2 = null;
                        tienFiled2 = null;
                    }
                    if (3 * i + 2 < table.Rows.Count)
                    {
                        column3 = table.Rows[3 * i + 2]["ten_nhom"].ToString().Trim();
                        slFiled3 = "so_luong" + table.Rows[3 * i + 2]["nhom"].ToString().Trim();
                        tienFiled3 = (m == "VND" ? "tien" : "tien_nt") + table.Rows[3 * i + 2]["nhom"].ToString().Trim();
                    }
                    else if ((3 * i + 2) == table.Rows.Count)
                    {
                        column3 = l.Equals("Việt") ? "TỔNG CỘNG" : "TOTAL";
                        slFiled3 = "sl";
                        tienFiled3 = m == "VND" ? "gt" : "gt_nt";
                    }
                    else
                    {
                        column3 = "";
                        slFiled3 = null;
                        tienFiled3 = null;
                    }

                    // Header and column tables are cleared each pass so the output shows only this
                    // pass's three slots.
                    DsPrint.Tables["tbHeader"].Clear();
                    DataRow newHeaderTable1 = DsPrint.Tables["tbHeader"].NewRow();
                    newHeaderTable1["header1"] = column1.Trim().ToUpper();
                    newHeaderTable1["header2"] = column2.Trim().ToUpper();
                    newHeaderTable1["header3"] = column3.Trim().ToUpper();
                    DsPrint.Tables["tbHeader"].Rows.Add(newHeaderTable1);

                    DsPrint.Tables["tbColumn"].Clear();
                    DataTable dataTable = new DataTable();
                    // A slot is null only if every later slot is too, so testing the first null
                    // one picks the right column set; ToTable(true, ...) keeps distinct rows over
                    // those columns.
                    if (slFiled1 == null)
                    {
                        dataTable = DsPrint.Tables["tbDetail"].DefaultView.ToTable(true, "stt", "ma_vt", "ten_vt", "ten_vt2", "dvt").Copy();
                    }
                    else if (slFiled2 == null)
                    {
                        dataTable = DsPrint.Tables["tbDetail"].DefaultView.ToTable(true, "stt", "ma_vt", "ten_vt", "ten_vt2", "dvt", slFiled1, tienFiled1).Copy();
                    }
                    else if (slFiled3 == null)
                    {
                        dataTable = DsPrint.Tables["tbDetail"].DefaultView.ToTable(true, "stt", "ma_vt", "ten_vt", "ten_vt2", "dvt", slFiled1, tienFiled1, slFiled2, tienFiled2).Copy();
                    }
                    else
                    {
                        dataTable = DsPrint.Tables["tbDetail"].DefaultView.ToTable(true, "stt", "ma_vt", "ten_vt", "ten_vt2", "dvt", slFiled1, tienFiled1, slFiled2, tienFiled2, slFiled3, tienFiled3).Copy();
                    }
                    foreach (DataRow row in dataTable.Rows)
                    {
                        newHeaderTable1 = DsPrint.Tables["tbColumn"].NewRow();
                        newHeaderTable1["stt"] = row["stt"];
                        newHeaderTable1["ma_vt"] = row["ma_vt"];
                        newHeaderTable1["ten_vt"] = l.Equals("Việt") ? row["ten_vt"] : row["ten_vt2"];
                        newHeaderTable1["dvt"] = row["dvt"];
                        // Each filled slot copies into the fixed columns sl1/tien1, sl2/tien2 or
                        // sl3/tien3; empty slots stay unset.
                        if (slFiled1 != null)
                        {
                            newHeaderTable1["sl1"] = row[slFiled1];
                            newHeaderTable1["tien1"] = row[tienFiled1];
                        }
                        if (slFiled2 != null)
                        {
                            newHeaderTable1["sl2"] = row[slFiled2];
                            newHeaderTable1["tien2"] = row[tienFiled2];
                        }
                        if (slFiled3 != null)
                        {
                            newHeaderTable1["sl3"] = row[slFiled3];
                            newHeaderTable1["tien3"] = row[tienFiled3];
                        }
                        DsPrint.Tables["tbColumn"].Rows.Add(newHeaderTable1);
                    }
                    // Outputs once per pass, inside the loop.
                    if (isPreview) GridSearch.V_Xem(true);
                    else GridSearch.V_In(1);
                }
            }
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // The form's native window handle is obtained for V_XuatPdf.
            IntPtr wnd = new WindowInteropHelper((Window)this).Handle;
            GridSearch.V_XuatPdf(string.Empty, wnd);
        }

    }
}
