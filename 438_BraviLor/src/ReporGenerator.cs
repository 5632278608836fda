/*
 * Turns a report layout template into a saved report whose header, detail and summary tables
 * mirror the visible columns of an Infragistics XamDataGrid. Create builds a generator, sets
 * FileName and passes key/value properties to LoadProperties before GenReport runs, because the
 * layout code reads the per-field format, alignment and tag lists that LoadProperties fills.
 * GenReport copies the template to the output path and loads it, and UpdateReportData walks every
 * band, rebuilding the header, detail and summary tables it finds by name, before GenReport saves
 * the result. Tables wider than one template page are split into page-width segments, and
 * DuplicatePageInfo repeats the page info label once per extra segment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using Infragistics.Windows.DataPresenter;
using BraviLor;


namespace BraviLor
{
    /// <summary>
    /// Each instance handles one report: its FileName, format lists and property bag are filled
    /// once and then read during generation.
    /// </summary>
    public class ReporGenerator
    {

        string Title = "";
        string Title2 = "";
        /// <summary>
        /// Relative to ReportHelper.AppPath; the name of its parent directory selects the language
        /// subfolder of the template.
        /// </summary>
        string FileName = "";
        string TemplatePath = @"Template\Reports\VND";
        /// <summary>
        /// Overwritten in GenReport with the parent directory name of FileName.
        /// </summary>
        string ReportLanuage = "V";
        FormatStringProvider FormatProvider = new FormatStringProvider();
        /// <summary>
        /// Holds every property whose key is neither a known format, alignment or tag key nor a key
        /// containing a brace.
        /// </summary>
        ReportProperties Properties = new ReportProperties();
        /// <summary>
        /// The value "2" makes negative summary values display in parentheses; any other value
        /// leaves them as they are.
        /// </summary>
        string M_KIEU_SO_AM = "1";

        /// <summary>
        /// Each item is cast to KeyValuePair&lt;string, object&gt;, and its value is turned into a
        /// string and split on commas into field names, so the key names a format and the value
        /// lists the fields that use it.
        /// </summary>
        void LoadProperties(IEnumerable pro)
        {
            if (pro == null)
                return;
            try
            {
                foreach (var f in pro)
                {
                    var x= (KeyValuePair<string, object>)f;

                    switch (x.Key)
                    {
                        // For example, key "N0" with value "QTY,AMOUNT" registers "N0" as the
                        // binding format of both fields, and GetAlignment later right-aligns them.
                        case "P0":
                        case "P1":
                        case "N":
                        case "N0":
                        case "N1":
                        case "Q":
                            FormatProvider.AddFormat(x.Key, x.Value.ToString().Split(','));
                            break;
                        // HC and HR record which fields are centred or right-aligned; fields not
                        // listed get "HL" from GetAlignment.
                        case "HC":
                        case "HR":
                            FormatProvider.AddAlignment(x.Key, x.Value.ToString().Split(','));
                            break;
                        // I0 lists the fields whose cells get "I0" as their Tag.
                        case "I0":
                            FormatProvider.AddTag(x.Key, x.Value.ToString().Split(','));
                            break;
                        case "M_KIEU_SO_AM":
                            M_KIEU_SO_AM = x.Value.ToString().Trim();
                            break;
                        default:
                            // A key containing a brace, such as "{0:#,##0}", is used directly as a
                            // composite format string for the listed fields.
                            if (x.Key.Contains("{"))
                                FormatProvider.AddFormat(x.Key, x.Value.ToString().Split(','));
                            else
                                Properties[x.Key] = x.Value;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// For example, FileName "Reports\E\sales.repx" gives ReportLanuage "E", template
        /// AppPath\Template\Reports\VND\E\sales.repx and output AppPath\Reports\E\sales.repx.
        /// </summary>
        void GenReport(XamDataGrid grd)
        {
            ReportLanuage = Path.GetFileName(Path.GetDirectoryName(FileName));
            string path = Path.Combine(ReportHelper.AppPath, TemplatePath);
            path = Path.Combine(path, ReportLanuage);
            string template = Path.Combine(path, Path.GetFileName(FileName));

            string filerpath = Path.Combine(ReportHelper.AppPath, FileName);
            string dir = Path.GetDirectoryName(filerpath);
            try
            {
                // Any failure of this assembly load is caught, so generation carries on whether or
                // not it succeeds.
                Assembly asam = Assembly.Load("System.Runtime, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
            }
            catch (Exception ex)
            {

            }

            try
            {
                // The old output is deleted and its directory created before the copy, so the
                // layout always starts from the template.
                if (File.Exists(filerpath))
                    File.Delete(filerpath);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                File.Copy(template, filerpath, true);
                // The layout is edited in memory and written back over the same copied file in the
                // next steps.
                XtraReport report = XtraReport.FromFile(filerpath, true);
                UpdateReportData(grd, report);
                report.SaveLayout(filerpath);
            }
            catch (Exception ex)
            {
                // If any step fails, the partly written output is deleted and the exception is
                // passed on to the caller.
                if (File.Exists(filerpath)) File.Delete(filerpath);
                throw;
            }
          

        }
        /// <summary>
        /// Every band is searched recursively for the named tables and labels, so they may sit at
        /// any depth inside a band.
        /// </summary>
        void UpdateReportData(XamDataGrid grd, XtraReport report)
        {
            //Find controls
            XRControl table_header_control = null;
            XRControl page_info_control = null;
            XRControl page_info_control2 = null;
            float pagewidth = 0;
            foreach (XRControl b in report.Bands)
            {

                // The grid's DataSource is read as a DataView; the detail band binds to its
                // table's name, which must match the binding paths built in CreateReportDetail.
                if (b is DetailReportBand)
                {
                    DataView view = grd.DataSource as DataView;
                    DataTable datatable = view.Table;
                    DataSet ds = datatable.DataSet;
                    DetailReportBand d = b as DetailReportBand;
                    d.DataMember = datatable.TableName;
                }

                XRControl c_header = FindControlByName(b, "tableheader");
                if (c_header != null)
                {
                    table_header_control = c_header;
                    // Width is read before CreateReportHeader widens the table, so pagewidth is
                    // the template width of one page segment.
                    pagewidth = table_header_control.WidthF;
                }

                // Each Create method returns at once when given null, so bands lacking a given
                // table are left as they are.
                CreateReportHeader(grd, c_header);

                XRControl c_detail = FindControlByName(b, "tabledetail");
                CreateReportDetail(grd, c_detail);

                XRControl c_summary = FindControlByName(b, "tablesummary");
                CreateReportSummary(grd, c_summary);

                XRControl c_pageinfo = FindControlByName(b, "lblpageinfo");
                if (c_pageinfo != null)
                    page_info_control = c_pageinfo;

                XRControl c_pageinfo2 = FindControlByName(b, "lblpageinfo2");
                if (c_pageinfo2 != null)
                    page_info_control2 = c_pageinfo2;

            }
            // pagewidth is nonzero only when a header table was found with a nonzero template
            // width.
            if (table_header_control != null && pagewidth != 0)
            {
                // lblpageinfo is preferred; lblpageinfo2 is used only when no lblpageinfo exists.
                DuplicatePageInfo(table_header_control, page_info_control ?? page_info_control2, pagewidth);
            }

        }

        /// <summary>
        /// The count is the whole number of page widths in the widened table, e.g. table 1850 and
        /// page 700 give 2, so copies go at left 700 and 1400.
        /// </summary>
        void DuplicatePageInfo(XRControl table, XRControl pageinfo, float pagewidth)
        {
            if (pageinfo == null)
                return;
            XRLine tbl_line = null;
            int no_pageinfo = (int)(table.WidthF / pagewidth);
            XRControl band = pageinfo.Parent;
            // The last XRLine found in the page info's band is used as the model for the separator
            // line drawn in each extra segment.
            foreach (XRControl c in band.Controls)
            {
                if (c is XRLine)
                    tbl_line = (XRLine)c;
            }
            for (int i = 0; i < no_pageinfo; i++)
            {
                if (pageinfo != null)
                {
                    if (tbl_line != null)
                    {
                        XRLine l = new XRLine();
                        l.TopF = tbl_line.TopF;
                        l.LeftF = (i + 1) * pagewidth;
                        l.WidthF = tbl_line.WidthF;
                        l.HeightF = tbl_line.HeightF;
                        l.Visible = true;
                        l.BackColor = tbl_line.BackColor;
                        l.BorderColor = tbl_line.BorderColor;
                        band.Controls.Add(l);
                    }

                    XRLabel lbl = new XRLabel();
                    // The copy takes only position, size and alignment from the original, and its
                    // Tag holds the original's name; no text is set here.
                    lbl.Tag = pageinfo.Name;
                    lbl.LeftF = (i + 1) * pagewidth;
                    lbl.TopF = pageinfo.TopF;
                    lbl.WidthF = pageinfo.WidthF;
                    lbl.HeightF = pageinfo.HeightF;
                    lbl.TextAlignment = pageinfo.TextAlignment;
                    lbl.Visible = true;

                    band.Controls.Add(lbl);
                }
            }
        }


        /// <summary>
        /// Detaches the summary table from its parent band.
        /// </summary>
        void RemoveSummary(XRControl item)
        {
            if (item == null || item.Parent == null)
                return;
            float deltah = item.HeightF;
            XRControl band = item.Parent;
            band.Controls.Remove(item);
        }
        /// <summary>
        /// Builds one row per top-level summary record in view, with one cell per visible grid
        /// field, so summary columns line up with the header and detail cells.
        /// </summary>
        void CreateReportSummary(XamDataGrid grd, XRControl item)
        {
            XRTable table = (XRTable)item;
            if (table == null)
                return;

            if (!grd.DefaultFieldLayout.SummaryDefinitions.Any())
            {
                RemoveSummary(item);
                return;
            }

            Record[] records = grd.GetRecordsInView(true);

            // Only summary records with no parent record count, which leaves out summaries of
            // nested record groups.
            var summ = records.Where(x => (x is SummaryRecord && ((SummaryRecord)(x as SummaryRecord)).ParentRecord == null)).Select(y => (SummaryRecord)(y as SummaryRecord)).ToArray();

            int no_col = summ.Length;

            DataView view = grd.DataSource as DataView;
            DataTable datatable = view.Table;
            DataSet ds = datatable.DataSet;


            table.Rows.Clear();
            var list = new List<XRTableCell>[no_col];
            for (int i = 0; i < no_col; i++)
            {
                list[i] = new List<XRTableCell>();
            }
            var stablesize = 0f;
            var maxsize = table.WidthF;
            var deltasize = 0f;
            var fields = grd.FieldLayouts[0].Fields.OrderBy(x => x.ActualPosition.Column).ToArray();
            foreach (Field f in fields)
            {

                float cell_width = (float)f.CellWidthResolved;
                // Fields under 10 units wide are skipped here as in the header and detail, keeping
                // every table's columns aligned.
                if (cell_width < 10)
                {
                    continue;
                }

                var deltawidth = 0f;
                for (int i = 0; i < no_col; i++)
                {
                    // A field with no summary result gets an empty cell that still takes up its
                    // column width.
                    var sr = summ[i].SummaryResults.FirstOrDefault(x => x.SourceField == f);
                    string value = "";
                    if (sr != null)
                    {
                        value = sr.DisplayText;
                        if (M_KIEU_SO_AM == "2")
                        {
                            // For example "-1,250" becomes "(1,250)" when M_KIEU_SO_AM is "2".
                            if (value.TrimStart().StartsWith("-"))
                                value = "(" + value.Trim().TrimStart('-') + ")";
                        }
                    }

                    XRTableCell cell = new XRTableCell();
                    string format = GetFormatString(f, datatable);
                    cell.Text = value;
                    cell.Tag = GetTagString(f.Name);
                    cell.BorderColor = Color.Gray;
                    cell.Borders = BorderSide.All ^ BorderSide.Top;
                    cell.BorderWidth = 1;
                    cell.Padding = new PaddingInfo(2);
                    cell.Font = new Font(table.Font.FontFamily, table.Font.Size, System.Drawing.FontStyle.Bold);
                    string align = GetAlignmentString(f.Name);
                    switch (align)
                    {
                        case "HC":
                            cell.TextAlignment = TextAlignment.MiddleCenter;
                            break;
                        case "HR":
                            cell.TextAlignment = TextAlignment.MiddleRight;
                            break;
                        default:
                            cell.TextAlignment = TextAlignment.MiddleLeft;
                            break;
                    }


                    // Page-wrap arithmetic runs only for row 0; because row 0 is handled first for
                    // each field, its deltawidth is then applied to the same column in the other
                    // rows.
                    if (i == 0)
                    {
                        // Same wrap rule as the header: with page 700, running width 600 and a 150
                        // cell, the previous cell grows by 100, running width becomes 700 and
                        // deltasize 700, then 850 after adding the cell.
                        if (stablesize - deltasize + cell_width > maxsize)
                        {
                            deltawidth = maxsize - (stablesize - deltasize);

                            if (deltawidth != 0 && list[i].Count > 0)
                            {
                                XRTableCell lastcell = list[i][list[i].Count - 1];
                                lastcell.WidthF = lastcell.WidthF + deltawidth;
                            }
                            stablesize += deltawidth;
                            deltasize += maxsize;
                        }
                    }
                    else
                    {
                        if (deltawidth != 0 && list[i].Count > 0)
                        {
                            XRTableCell lastcell = list[i][list[i].Count - 1];
                            lastcell.WidthF = lastcell.WidthF + deltawidth;
                        }
                    }
                    if (i == 0) stablesize += cell_width;
                    cell.WidthF = cell_width;
                    list[i].Add(cell);
                }
            }

            float tablewidth = no_col > 0 ? list[0].Sum(x => x.WidthF) : 0f;
            // Table width becomes the sum of row 0's widths, padding included.
            table.WidthF = stablesize;

            for (int i = 0; i < no_col; i++)
            {
                XRTableRow row = new XRTableRow();
                row.SetCellRange(list[i].ToArray());
                table.Rows.Add(row);

            }

        }
        /// <summary>
        /// Replaces the header table's rows with a single row of bold, centred cells whose text is
        /// the field label, or the field name if there is no label, in upper case.
        /// </summary>
        void CreateReportHeader(XamDataGrid grd, XRControl item)
        {
            XRTable table = (XRTable)item;
            if (table == null)
                return;

            table.Rows.Clear();
            XRTableRow row = new XRTableRow();
            float stablesize = 0;
            float maxsize = table.WidthF;
            float deltasize = 0;

            var list = new List<XRTableCell>();
            var fields = grd.FieldLayouts[0].Fields.OrderBy(x => x.ActualPosition.Column).ToArray();
            foreach (Field f in fields)
            {

                float cell_width = (float)f.CellWidthResolved;
                if (cell_width < 10)
                {
                    continue;
                }
                XRTableCell cell = new XRTableCell();
                cell.Text = f.Label == null ? f.Name.ToUpper() : f.Label.ToString().ToUpper();
                cell.BackColor = Color.FromArgb(224, 242, 224);
                cell.BorderColor = Color.Gray;
                cell.Borders = BorderSide.All;
                cell.BorderWidth = 1;
                cell.TextAlignment = TextAlignment.MiddleCenter;
                cell.Font = new Font(table.Font.FontFamily, table.Font.Size, System.Drawing.FontStyle.Bold);

                // A cell that would straddle a page boundary instead starts the next page: the
                // previous cell is widened to fill the rest of the page, and deltasize counts full
                // pages used, so stablesize minus deltasize is the width used on the current page.
                if (stablesize - deltasize + cell_width > maxsize)
                {
                    var x = maxsize - (stablesize - deltasize);
                    XRTableCell lastcell = list[list.Count - 1];
                    lastcell.WidthF = lastcell.WidthF + x;
                    stablesize += x;
                    deltasize += maxsize;
                }
                stablesize += cell_width;
                cell.WidthF = cell_width;
                list.Add(cell);
            }

            float tablewidth = list.Sum(x => x.WidthF);
            // The wrapped width set here is what UpdateReportData divides by the page width to
            // count extra page segments.
            table.WidthF = stablesize;
            row.SetCellRange(list.ToArray());
            table.Rows.Add(row);

        }
        /// <summary>
        /// Replaces the detail table's rows with one row of cells bound to the grid's table, one
        /// per visible field, using the same widths and wrap rule as the header.
        /// </summary>
        void CreateReportDetail(XamDataGrid grd, XRControl item)
        {
            XRTable table = (XRTable)item;
            if (table == null)
                return;

            DataView view = grd.DataSource as DataView;
            DataTable datatable = view.Table;
            DataSet ds = datatable.DataSet;
            float stablesize = 0;
            float maxsize = table.WidthF;
            float deltasize = 0;
            table.Rows.Clear();
            XRTableRow row = new XRTableRow();
            var list = new List<XRTableCell>();
            var fields = grd.FieldLayouts[0].Fields.OrderBy(x => x.ActualPosition.Column).ToArray();
            foreach (Field f in fields)
            {

                float cell_width = (float)f.CellWidthResolved;
                if (cell_width < 10)
                {
                    continue;
                }
                // Every visible grid field needs a column of the same name in the DataTable, which
                // is also read by GetFormatString.
                var data_column = datatable.Columns[f.Name] as DataColumn;
                var type = data_column.DataType;

                XRTableCell cell = new XRTableCell();
                string format = GetFormatString(f, datatable);
                // The binding path is "TableName.FieldName" on the DataSet, matching the
                // DataMember set on the detail report band.
                cell.DataBindings.Add(new XRBinding("Text", ds, string.Format("{0}.{1}", datatable.TableName, f.Name), format));

                cell.Tag = GetTagString(f.Name);
                cell.BorderColor = Color.Gray;
                cell.Borders = BorderSide.All ^ BorderSide.Top;
                cell.BorderWidth = 1;
                cell.Padding = new PaddingInfo(2);
                string align = GetAlignmentString(f.Name);
                switch (align)
                {
                    case "HC":
                        cell.TextAlignment = TextAlignment.MiddleCenter;
                        break;
                    case "HR":
                        cell.TextAlignment = TextAlignment.MiddleRight;
                        break;
                    default:
                        cell.TextAlignment = TextAlignment.MiddleLeft;
                        break;
                }
                if (stablesize - deltasize + cell_width > maxsize)
                {
                    // Same page-fill padding as the header, keeping the detail cells in line with
                    // the header cells.
                    var x = maxsize - (stablesize - deltasize);
                    XRTableCell lastcell = list[list.Count - 1];
                    lastcell.WidthF = lastcell.WidthF + x;
                    stablesize += x;
                    deltasize += maxsize;
                }
                stablesize += cell_width;


                cell.WidthF = cell_width;
                list.Add(cell);

            }

            table.WidthF = stablesize;

            row.SetCellRange(list.ToArray());
            table.Rows.Add(row);

        }

        /// <summary>
        /// Strings get no format and DateTime always gets day-month-year; any other type gets the
        /// first format registered for the field name, or an empty format if none is.
        /// </summary>
        string GetFormatString(Field field, DataTable data)
        {
            DataColumn col = data.Columns[field.Name];
            Type type = col.DataType;
            if (type == typeof(string))
                return "";
            else if (type == typeof(DateTime))
            {
                return "{0:dd-MM-yyyy}";
            }
            else
            {
                string name = field.Name;
                return FormatProvider.GetFormat(name);
            }
        }
        string GetAlignmentString(string fieldname)
        {
            return FormatProvider.GetAlignment(fieldname);
        }
        string GetTagString(string fieldname)
        {
            return FormatProvider.GetTag(fieldname);
        }
        /// <summary>
        /// Each list holds FieldFormatString entries whose Format is the property key, such as
        /// "N0", "HR" or "I0", and whose Fields are the field names given for it.
        /// </summary>
        class FormatStringProvider
        {
            List<FieldFormatString> Formats = new List<FieldFormatString>();
            List<FieldFormatString> Alignments = new List<FieldFormatString>();
            List<FieldFormatString> Tags = new List<FieldFormatString>();
            /// <summary>
            /// Format keys treated as numeric when GetAlignment decides on right alignment.
            /// </summary>
            static string[] NumericFormats = new[] { "Q", "P0", "P1", "N", "N0", "N1" };
            internal string GetFormat(string field)
            {
                // The first registered entry wins when a field appears under several formats.
                var item = Formats.FirstOrDefault(x => x.Contains(field));
                if (item != null)
                    return item.Format;
                return "";
            }

            internal void AddFormat(string format, params string[] fields)
            {
                Formats.Add(new FieldFormatString(fields, format));
            }
            /// <summary>
            /// The last matching alignment entry wins; with no alignment entry the result is "HL",
            /// even for numeric fields.
            /// </summary>
            internal string GetAlignment(string field)
            {
                var item = Alignments.LastOrDefault(x => x.Contains(field));
                if (item == null)
                    return "HL";
                // Once a field has any alignment entry, a numeric or "#"-based format overrides it
                // with "HR", e.g. a field listed under HC and N0 gets right alignment.
                if (Formats.Where(a => a.Contains(field)).Any(x => x.Format.Contains("#") || NumericFormats.Any(b => b == x.Format)))
                    return "HR";
                return item.Format;
            }

            internal void AddAlignment(string format, params string[] fields)
            {
                Alignments.Add(new FieldFormatString(fields, format));
            }
            internal string GetTag(string field)
            {
                // The first matching tag entry wins; an unlisted field gets an empty tag.
                var item = Tags.FirstOrDefault(x => x.Contains(field));
                if (item == null)
                    return "";
                return item.Format;
            }

            internal void AddTag(string format, params string[] fields)
            {
                Tags.Add(new FieldFormatString(fields, format));
            }
        }

        /// <summary>
        /// Pairs one format, alignment or tag key with the field names it applies to.
        /// </summary>
        class FieldFormatString
        {
            List<string> Fields = new List<string>();
            public string Format = "";
            public FieldFormatString(string[] fields, string format)
            {
                Fields.AddRange(fields);
                Format = format;
            }

            public bool Contains(string field)
            {
                // Matching is exact and case-sensitive, so field names in properties must be
                // spelled as in the grid.
                return Fields.Any(x => x == field);
            }
        }
        /// <summary>
        /// Property bag whose indexer returns an empty string, not null, for a missing name;
        /// enumeration yields KeyValuePair&lt;string, object&gt; items, the same shape
        /// LoadProperties expects.
        /// </summary>
        internal class ReportProperties : IEnumerable
        {
            Dictionary<string, object> _dic = new Dictionary<string, object>();
            public object this[string name]
            {
                get
                {
                    return GetValue(name);
                }
                set
                {
                    SetValue(name, value);
                }

            }
            public object GetValue(string name)
            {
                if (_dic.Any(x => x.Key == name))
                    return _dic[name];
                return "";
            }
            public void SetValue(string name, object value)
            {
                // Setting an existing name overwrites its value.
                _dic[name] = value;
            }

            public IEnumerator GetEnumerator()
            {
                return _dic.GetEnumerator();
            }
        }


        /// <summary>
        /// Depth-first search that checks a control before its children and returns the first
        /// control with the exact name, or null.
        /// </summary>
        XRControl FindControlByName(XRControl parent, string name)
        {
            if (parent == null)
                return null;
            if (parent.Name == name)
                return parent;

            foreach (var child in parent.Controls)
            {
                var item = FindControlByName((XRControl)child, name);
                if (item != null)
                    return item;
            }
            return null;
        }
        /// <summary>
        /// Entry point for one grid: FileName is set and properties are loaded before GenReport,
        /// which needs both.
        /// </summary>
        public static void Create(string filename, XamDataGrid browse, IEnumerable properties)
        {
            ReporGenerator o = new ReporGenerator();
            o.FileName = filename;
            o.LoadProperties(properties);
            o.GenReport(browse);
        }

        public static void Create(string filename, XamDataGrid browseph, XamDataGrid browsect, IEnumerable properties)
        {
        }
    }
}
