using System.Collections.Generic;
using System.Data;
using System.IO;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Drawing;
using DevExpress.XtraReports.UI;

namespace SysReport
{
    /// <summary>
    /// The report that 667's ClsReport.cs prints, exports and opens in the designer: an XtraReport
    /// that loads its own layout and data and tells the designer what the layout holds. Written
    /// from those calls; the class is not in the tree.
    /// </summary>
    internal class clsXtraReport : XtraReport
    {
        /// <summary>A chart of the layout, with whether its legend is shown.</summary>
        internal class ReportChart
        {
            public XRControl Chart;
            public bool ShowLegend;
        }

        private string layoutFile = "";
        private string titleReport1 = "";

        public clsXtraReport()
        {
            PrintingSystem.StartPrint += delegate(object sender, PrintDocumentEventArgs e)
            {
                if (!string.IsNullOrEmpty(PrinterName)) e.PrintDocument.PrinterSettings.PrinterName = PrinterName;
            };
        }

        /// <summary>The report id: the layout path when printing, the template id in the designer.</summary>
        public string ID_Report { get; set; }

        public string Title { get; set; }

        /// <summary>The printer that Print uses; empty means the default printer.</summary>
        public string PrinterName { get; set; }

        /// <summary>The first detail band of the layout (null when it has none).</summary>
        public Band bandDetail { get; private set; }

        /// <summary>The charts of the layout, in the order they were found.</summary>
        public List<ReportChart> GRchart { get; } = new List<ReportChart>();

        /// <summary>The report title, also written into the title label (lblReportTitle) of the layout.</summary>
        public string TitleReport1
        {
            get { return titleReport1; }
            set
            {
                titleReport1 = value ?? "";
                XRControl label = FindControl("lblReportTitle", true);
                if (label != null) label.Text = titleReport1;
            }
        }

        /// <summary>
        /// Loads the layout file and binds the data. mau_tu_in -1 opens the layout for the designer
        /// (isHDMau then means "save the template copy"); otherwise isHDMau marks a document that is
        /// still being modified, which prints with the "Unapproved" watermark.
        /// </summary>
        public void LoadReport(string filePath, DataSet dataSource, int mau_tu_in, bool isHDMau, string id)
        {
            if (File.Exists(filePath))
            {
                LoadLayout(filePath);
                layoutFile = filePath;
            }
            if (id != null) ID_Report = id;
            DataSource = dataSource;

            bandDetail = null;
            foreach (Band band in Bands)
                if (band.GetType().Name == "DetailBand") { bandDetail = band; break; }

            GRchart.Clear();
            CollectCharts(Controls);

            if (mau_tu_in >= 0 && isHDMau)
            {
                Watermark.Text = "Unapproved";
                Watermark.TextDirection = DirectionMode.ForwardDiagonal;
                Watermark.TextTransparency = 150;
                Watermark.ShowBehind = false;
            }
        }

        private void CollectCharts(XRControlCollection controls)
        {
            foreach (XRControl control in controls)
            {
                // XRChart is reached only through layouts, so it is found by its type name. Its
                // legend is read through the Legend.Visible property it carries.
                if (control.GetType().Name == "XRChart")
                {
                    object legend = control.GetType().GetProperty("Legend")?.GetValue(control, null);
                    object visible = legend?.GetType().GetProperty("Visible")?.GetValue(legend, null);
                    GRchart.Add(new ReportChart { Chart = control, ShowLegend = visible is bool && (bool)visible });
                }
                if (control.Controls.Count > 0) CollectCharts(control.Controls);
            }
        }

        /// <summary>The preview flag of a layout that holds a TexPreview control: that control's text.</summary>
        public string GetPreShow()
        {
            XRControl flag = FindControl("TexPreview", true);
            return flag == null ? "" : flag.Text.Trim();
        }

        /// <summary>
        /// What the layout draws besides text: 2 when it holds pictures, 1 when it binds second
        /// values (the "...2" columns of bilingual layouts), 0 otherwise.
        /// </summary>
        public int DrawingControlsImage()
        {
            bool secondValues = false;
            bool images = ScanControls(Controls, ref secondValues);
            return images ? 2 : secondValues ? 1 : 0;
        }

        private static bool ScanControls(XRControlCollection controls, ref bool secondValues)
        {
            foreach (XRControl control in controls)
            {
                if (control.GetType().Name == "XRPictureBox") return true;
                foreach (XRBinding binding in control.DataBindings)
                    if (binding.DataMember != null && binding.DataMember.EndsWith("2")) secondValues = true;
                if (control.Controls.Count > 0 && ScanControls(control.Controls, ref secondValues)) return true;
            }
            return false;
        }

        /// <summary>The extension of the loaded layout file (".repx"), or "" when none was loaded.</summary>
        public string GetExetendRpt()
        {
            return layoutFile == "" ? "" : Path.GetExtension(layoutFile);
        }

        /// <summary>Lets the user pick the printer, then prints to it.</summary>
        public void PrintDialog()
        {
            using (System.Windows.Forms.PrintDialog dialog = new System.Windows.Forms.PrintDialog())
            {
                dialog.UseEXDialog = true;
                if (!string.IsNullOrEmpty(PrinterName)) dialog.PrinterSettings.PrinterName = PrinterName;
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                PrinterName = dialog.PrinterSettings.PrinterName;
                Print();
            }
        }
    }
}
