/*
 * Builds a DevExpress report layout file from a template and the column layout of an Infragistics
 * XamDataGrid. Create sets the output path and feeds a property bag through LoadProperties, which
 * turns it into per-field format, alignment and tag rules. GenReport then copies the template, and
 * UpdateReportData rebuilds the tables named tableheader, tabledetail and tablesummary from the
 * grid's fields. All three builders put fixed fields first, skip fields under 10 units wide, and
 * wrap columns into page-wide strips by stretching the last cell of each strip. The header's final
 * width decides how many times DuplicatePageInfo repeats the page-info label, and each generator
 * instance holds the state for one run only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.XtraReports.UI;
using DevExpress.XtraReports.Serialization;
using System.Drawing;
using System.Collections;
using System.Data;
using System.IO;

namespace BraviLor
{
    public class ReporGenerator
    {
        string Title = "";
        string Title2 = "";
        string FileName = "";
        /// <summary>
        /// Root folder of the templates, relative to ReportHelper.AppPath. A subfolder named after
        /// the output file's parent directory is appended to it.
        /// </summary>
        string TemplatePath = @"Template\Reports\VND";
        /// <summary>
        /// Overwritten in GenReport with the name of the output file's parent directory, so this
        /// default is only seen before that call.
        /// </summary>
        string ReportLanuage = "V";
        FormatStringProvider FormatProvider = new FormatStringProvider();
        ReportProperties Properties = new ReportProperties();
        /// <summary>
        /// Negative-number display mode for summary cells. Only "2" changes anything: it puts
        /// negatives in parentheses. Set from the "M_KIEU_SO_AM" property.
        /// </summary>
        string M_KIEU_SO_AM = "1";
        /// <summary>
        /// Holds three rule lists, each mapping a set of field names to one string. Format and tag
        /// lookups take the first rule that names the field, while alignment takes the last, so a
        /// later HC/HR entry overrides an earlier one.
        /// </summary>
        private class FormatStringProvider
        {
            List<FieldFormatString> Formats = new List<FieldFormatString>();
            List<FieldFormatString> Alignments = new List<FieldFormatString>();
            List<FieldFormatString> Tags = new List<FieldFormatString>();

            /// <summary>
            /// Format codes treated as numeric when GetAlignment decides whether to force right
            /// alignment.
            /// </summary>
            static string[] NumericFormats = new string[] { "Q", "P0", "P1", "N", "N0", "N1" };

            internal string GetFormat(string field)
            {
                // Returns the format of the first rule listing the field, or an empty string when
                // no rule does.
                var f = Formats.FirstOrDefault(x => x.Contains(field));
                if (f != null) return f.Format;
                return "";
            }

            internal void AddFormat(string format, params string[] fields)
            {
                Formats.Add(new FieldFormatString(fields, format));
            }

            internal string GetAlignment(string field)
            {
                // Without any alignment rule for the field the result is "HL", even when the field
                // has a numeric format, so numbers are not right-aligned by default.
                var f = Alignments.LastOrDefault(x => x.Contains(field));
                if (f == null) return "HL";
                // Once the field has an alignment rule, any numeric format overrides it. For
                // example, HC plus N0 for the same field gives "HR", and so does a "{0:#,##0}"
                // format because it contains '#'.
                var o = Formats.Where(a => a.Contains(field)).Any(x => x.Format.Contains("#") || NumericFormats.Any(b => b == x.Format));
                if (o) return "HR";
                return f.Format;
            }

            internal void AddAlignment(string format, params string[] fields)
            {
                Alignments.Add(new FieldFormatString(fields, format));
            }

            internal string GetTag(string field)
            {
                var f = Tags.FirstOrDefault(x => x.Contains(field));
                if (f == null) return "";
                return f.Format;
            }

            internal void AddTag(string format, params string[] fields)
            {
                Tags.Add(new FieldFormatString(fields, format));
            }
        }

        class FieldFormatString
        {
            /// <summary>
            /// Matching is exact and case-sensitive, so " B" with a leading space never matches
            /// "B".
            /// </summary>
            List<string> Fields = new List<string>();
            public string Format = "";
            public FieldFormatString(string[] fields, string format)
            {
                Fields.AddRange(fields);
                Format = format;
            }

            public bool Contains(string field)
            {
                return Fields.Any(x => x == field);
            }
        }

        /// <summary>
        /// String-keyed bag of loose report properties. Reading a missing name gives "" rather than
        /// null or an exception, and setting a name replaces its earlier value.
        /// </summary>
        internal class ReportProperties : IEnumerable
        {
            Dictionary<string, object> _dic = new Dictionary<string, object>();

            public object this[string name]
            {
                get { return GetValue(name); }
                set { SetValue(name, value); }
            }

            public object GetValue(string name)
            {
                if (_dic.Any(x => x.Key == name)) return _dic[name]; else return "";
            }

            public void SetValue(string name, object value)
            {
                _dic[name] = value;
            }

            public System.Collections.IEnumerator GetEnumerator()
            {
                // Enumerates KeyValuePair<string, object> entries, the shape LoadProperties
                // expects, so one bag can be fed back into another generator.
                return _dic.GetEnumerator();
            }
        }
        /// <summary>
        /// Sorts each property into the rule lists by its key, and uses its value as a
        /// comma-separated list of field names. For example, key "N0" with value "A,B" adds format
        /// N0 for fields A and B. Split does not trim, so "A, B" yields " B", which matches no
        /// field.
        /// </summary>
        void LoadProperties(IEnumerable pro)
        {
            // A null bag simply means no rules, so every field keeps the defaults.
            if (pro == null) return;
            // Every item must be a KeyValuePair<string, object> with a non-null value. A bad item
            // throws, and the empty catch then stops processing without notice; rules added before
            // that item stay in place.
            try
            {
                foreach (object item in pro)
                {
                    KeyValuePair<string, object> curentry = (KeyValuePair<string, object>)item;
                    switch (curentry.Key)
                    {
                        case "Q":
                        case "P0":
                        case "P1":
                        case "N":
                        case "N0":
                        case "N1":
                            // The key itself becomes the stored format string, so "N0" is later
                            // passed to the cell binding as its format.
                            FormatProvider.AddFormat(curentry.Key, curentry.Value.ToString().Split(','));
                            break;
                        case "HC":
                        case "HR":
                            FormatProvider.AddAlignment(curentry.Key, curentry.Value.ToString().Split(','));
                            break;
                        case "I0":
                            FormatProvider.AddTag(curentry.Key, curentry.Value.ToString().Split(','));
                            break;
                        case "M_KIEU_SO_AM":
                            M_KIEU_SO_AM = curentry.Value.ToString().Trim();
                            break;
                        default:
                            // A key containing "{" is taken as a complete format pattern, such as
                            // "{0:#,##0}", and stored for the listed fields.
                            if (curentry.Key.Contains("{"))
                            {
                                FormatProvider.AddFormat(curentry.Key, curentry.Value.ToString().Split(','));
                            }
                            else
                                Properties[curentry.Key] = curentry.Value;
                            break;
                    }
                }

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Resolves both paths from FileName. For example, "Out\E\R1.repx" reads the template
        /// AppPath\Template\Reports\VND\E\R1.repx and writes AppPath\Out\E\R1.repx. If FileName is
        /// absolute, Path.Combine returns it unchanged as the output path.
        /// </summary>
        void GenReport(XamDataGrid grd)
        {
            ReportLanuage = Path.GetFileName(Path.GetDirectoryName(FileName));
            var report = Path.Combine(ReportHelper.AppPath, TemplatePath);
            report = Path.Combine(report, ReportLanuage);
            var d = Path.Combine(report, Path.GetFileName(FileName));
            var n = Path.Combine(ReportHelper.AppPath, FileName);
            var m = Path.GetDirectoryName(n);
            try
            {
                // The old output is deleted and the template copied fresh every time, so edits
                // never pile up on a previous run. Any IO or layout error removes the partial copy
                // and is passed on to the caller.
                if (File.Exists(n)) File.Delete(n);
                if (!Directory.Exists(m)) Directory.CreateDirectory(m);

                File.Copy(d, n, true);

                // The copied template is loaded, edited in memory by UpdateReportData, then saved
                // over the same file, so the output is the template plus the generated tables.
                XtraReport report1 = XtraReport.FromFile(n, true);
                UpdateReportData(grd, report1);
                report1.SaveLayout(n);
            }
            catch (Exception)
            {
                if (File.Exists(n)) File.Delete(n);
                throw;
            }
        }
        /// <summary>
        /// Visits each top-level band and searches its whole subtree for the named controls. If
        /// several bands hold a control with the same name, the builders run on each one, and for
        /// the page-info label the last band's match is kept.
        /// </summary>
        void UpdateReportData(XamDataGrid grd, XtraReport report)
        {
            XRControl tableheader = null;
            XRControl pagetable = null;
            XRControl pagetable2 = null;
            float tableheaderWidth = 0;
            foreach (XRControl band in report.Bands)
            {
                if (band is DetailReportBand)
                {
                    // The grid's DataSource must be a DataView; anything else leaves dataView
                    // null, and the next line throws.
                    var dataView = (grd.DataSource as DataView);
                    var table = dataView.Table;
                    var dataset = table.DataSet;
                    var detail = (band as DetailReportBand);
                    // The detail band is pointed at the grid's table by name, so the "Table.Field"
                    // bindings made in CreateReportDetail resolve against the same DataSet.
                    detail.DataMember = table.TableName;
                }

                var c = FindControlByName(band, "tableheader");
                if (c != null)
                {
                    tableheader = c;
                    // The width is read before CreateReportHeader resizes the table. It is
                    // therefore the template's single-strip width, which DuplicatePageInfo later
                    // divides the built width by.
                    tableheaderWidth = tableheader.WidthF;
                }

                // Called even when c is null; the builder returns at once in that case.
                CreateReportHeader(grd, c);


                var table1 = FindControlByName(band, "tabledetail");
                CreateReportDetail(grd, table1);

                var table2 = FindControlByName(band, "tablesummary");
                CreateReportSummary(grd, table2);


                var pageinfo = FindControlByName(band, "lblpageinfo");
                if (pageinfo != null)
                    pagetable = pageinfo;

                pageinfo = FindControlByName(band, "lblpageinfo2");
                if (pageinfo != null)
                    pagetable2 = pageinfo;

            }

            // The non-zero check keeps DuplicatePageInfo from dividing by zero. The label named
            // "lblpageinfo" is preferred over "lblpageinfo2".
            if (tableheader != null && tableheaderWidth != 0)
            {
                DuplicatePageInfo(tableheader, pagetable == null ? pagetable2 : pagetable, tableheaderWidth);
            }
        }

        void DuplicatePageInfo(XRControl table, XRControl pageinfo, float pagewidth)
        {
            if (pageinfo == null) return;
            XRLine hline = null;
            // Counts how many extra strips the built header spans. For example, a 1200-wide header
            // over a 500-wide template gives (int)2.4 = 2 copies, placed at Left 500 and 1000.
            int duplicateTimes = (int)(table.WidthF / pagewidth);
            XRControl parent = pageinfo.Parent;

            // The last XRLine among the label's siblings is the one copied under each new label.
            foreach (XRControl item in parent.Controls)
            {
                if (item is XRLine)
                    hline = (XRLine)item;
            }

            for (int i = 0; i < duplicateTimes; i++)
            {
                if (pageinfo != null)
                {
                    if (hline != null)
                    {
                        XRLine newhline = new XRLine();
                        newhline.TopF = hline.TopF;
                        // Each copy sits one strip further right but keeps the original's vertical
                        // position and size.
                        newhline.LeftF = (i + 1) * pagewidth;
                        newhline.WidthF = hline.WidthF;
                        newhline.HeightF = hline.HeightF;
                        newhline.Visible = true;
                        newhline.BackColor = hline.BackColor;
                        newhline.BorderColor = hline.BorderColor;
                        parent.Controls.Add(newhline);
                    }

                    XRLabel pagenew = new XRLabel();
                    // Only position, size and alignment are copied from the original. Its name
                    // goes into Tag because Name is left unset.
                    pagenew.Tag = pageinfo.Name;
                    pagenew.LeftF = (i + 1) * pagewidth;
                    pagenew.TopF = pageinfo.TopF;
                    pagenew.WidthF = pageinfo.WidthF;
                    pagenew.HeightF = pageinfo.HeightF;
                    pagenew.TextAlignment = pageinfo.TextAlignment;
                    pagenew.Visible = true;
                    parent.Controls.Add(pagenew);
                }

            }
        }
        /// <summary>
        /// Truong hop khong ton tai tong, remove bot dong tong
        /// </summary>
        void RemoveSummary(XRControl item)
        {
            // A null item, or one with no parent, has nothing to detach.
            if (item == null || item.Parent == null) return;
            float h = item.HeightF;
            XRControl parent = item.Parent;
            parent.Controls.Remove(item);
        }

        /// <summary>
        /// Builds one row per summary line. The row count is the largest number of summary results
        /// any single field has: if Amount has Sum and Average and Qty has only Sum, there are 2
        /// rows and Qty's second cell is empty. A SummaryRecordPresenter must exist in the grid's
        /// visual tree.
        /// </summary>
        void CreateReportSummary(XamDataGrid grd, XRControl item)
        {
            // The cast lets null through to the next line's check, but throws if "tablesummary" is
            // some other kind of control.
            var ctable = (XRTable)item;
            if (ctable == null) return;
            // With no summary definitions the template's total table is detached instead of being
            // left empty.
            if (!grd.DefaultFieldLayout.SummaryDefinitions.Any())
            {
                RemoveSummary(item);
                return;
            }

            var sums = grd.DefaultFieldLayout.SummaryDefinitions;
            var sumpre = (SummaryRecordPresenter)ReportHelper.FindChild<SummaryRecordPresenter>(grd);
            var sumrec = (SummaryRecord)sumpre.Record;
            var maxrow = sumrec.SummaryResults.Select(x => x.SourceField)
                        .GroupBy(x => x.Name)
                        .Select(g => new { Text = g.Key, Count = g.Count() })
                        .Max(b => b.Count);
            var pp = sumpre.Parent;
            var dataView = (grd.DataSource as DataView);
            var table = dataView.Table;
            var dataset = table.DataSet;

            // The template's own rows are discarded and replaced with generated ones.
            ctable.Rows.Clear();
            var cols = new List<XRTableCell>[maxrow];
            for (int i = 0; i < maxrow; i++)
            {
                cols[i] = new List<XRTableCell>();
            }

            float ctableSum = 0;
            float ctableWidth = ctable.WidthF;
            float extracol = 0;
            // OrderBy is stable, so fixed fields move to the front while each group keeps the
            // grid's order. The header and detail builders use the same ordering, so their columns
            // line up.
            var cc = grd.FieldLayouts[0].Fields.OrderBy(x => x.IsFixed ? 0 : 1).ToArray();
            foreach (var field in cc)
            {
                float width = (float)field.CellWidthResolved;
                // The same 10-unit threshold is used by all three builders, so the tables keep
                // matching columns.
                if (width < 10) continue;



                // Results are matched by field name and kept in SummaryResults order, so result i
                // goes to row i.
                var finditems = sumrec.SummaryResults.Where(x => x.SourceField.Name == field.Name).ToArray();
                float ExtraWidth = 0;
                for (int i = 0; i < maxrow; i++)
                {
                    string text = "";
                    if (i < finditems.Length)
                    {
                        text = finditems[i].DisplayText;
                        // In mode "2", "-1,234" becomes "(1,234)". Only display text that starts
                        // with '-' after leading spaces is changed.
                        if (M_KIEU_SO_AM == "2")
                        {
                            if (text.TrimStart().StartsWith("-"))
                                text = "(" + text.Trim().TrimStart('-') + ")";
                        }
                    }



                    // Init Table Cell
                    var cell = new XRTableCell();
                    string fm = GetFormatString(field, table);
                    cell.Text = text;
                    cell.Tag = GetTagString(field.Name);
                    cell.BorderColor = System.Drawing.Color.Gray;
                    cell.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top;
                    cell.BorderWidth = 1;
                    cell.Padding = new DevExpress.XtraPrinting.PaddingInfo(2);
                    cell.Font = new Font(ctable.Font.FontFamily, ctable.Font.Size, FontStyle.Bold);
                    // Alignment
                    string alig = GetAlignmentString(field.Name);
                    switch (alig)
                    {
                        case "HC":
                            cell.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
                            break;
                        case "HR":
                            cell.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleRight;
                            break;
                        default:
                            cell.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
                            break;
                    }
                    // Check Kich thuoc, cot der phai mo rong, cot sau angj dong lui
                    if (i == 0)
                    {
                        if (ctableSum - extracol + width > ctableWidth)
                        {
                            ExtraWidth = ctableWidth - (ctableSum - extracol);
                            // When the first field alone overflows, there is no earlier cell to
                            // stretch, and only the running totals move.
                            if (ExtraWidth != 0 && cols[i].Count > 0)
                            {
                                var ot = cols[i][cols[i].Count - 1];
                                ot.WidthF = ot.WidthF + ExtraWidth;
                            }

                            ctableSum = ctableSum + ExtraWidth;
                            extracol = extracol + ctableWidth;
                        }
                    }
                    else
                    {
                        // Lower rows reuse ExtraWidth, which row 0 computed for this same field,
                        // so every row's last cell in the strip grows by the same amount and the
                        // rows stay aligned.
                        if (ExtraWidth != 0 && cols[i].Count > 0)
                        {
                            var ot = cols[i][cols[i].Count - 1];
                            ot.WidthF = ot.WidthF + ExtraWidth;
                        }
                    }
                    // All rows share the same widths, so only row 0 adds to the running total.
                    if (i == 0)
                        ctableSum += width;

                    cell.WidthF = width;

                    cols[i].Add(cell);
                }


            }


            float ctableX = cols[0].Sum(x => x.WidthF);
            // The table is set to the full width across all strips, not the template width.
            ctable.WidthF = ctableSum;
            for (int i = 0; i < maxrow; i++)
            {
                var rw = new XRTableRow();
                rw.SetCellRange(cols[i].ToArray());
                ctable.Rows.Add(rw);
            }
        }

        /// <summary>
        /// Builds the single caption row in uppercase, using the same strip-wrapping rule as the
        /// summary and detail tables. The resulting width drives DuplicatePageInfo.
        /// </summary>
        void CreateReportHeader(XamDataGrid grd, XRControl item)
        {
            var ctable = (XRTable)item;
            if (ctable == null) return;

            ctable.Rows.Clear();
            var row = new XRTableRow();
            float ctableSum = 0;
            float ctableWidth = ctable.WidthF;
            float extracol = 0;
            var cols = new List<XRTableCell>();
            var cc = grd.FieldLayouts[0].Fields.OrderBy(x => x.IsFixed ? 0 : 1).ToArray();
            foreach (var field in cc)
            {
                float width = (float)field.CellWidthResolved;
                if (width < 10)
                {
                    continue;
                }

                var cell = new XRTableCell();
                // Fields without a label fall back to their name.
                if (field.Label == null)
                    cell.Text = field.Name.ToUpper();
                else
                    cell.Text = field.Label.ToString().ToUpper();
                cell.BackColor = System.Drawing.Color.FromArgb(224, 242, 224);
                cell.BorderColor = System.Drawing.Color.Gray;
                cell.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top | DevExpress.XtraPrinting.BorderSide.Bottom;
                cell.BorderWidth = 1;
                cell.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
                cell.Font = new Font(ctable.Font.FontFamily, ctable.Font.Size, FontStyle.Bold);

                float extra = 0;
                // Check Kich thuoc, cot der phai mo rong, cot sau angj dong lui
                if (ctableSum - extracol + width > ctableWidth)
                {
                    extra = ctableWidth - (ctableSum - extracol);
                    XRTableCell ot = cols[cols.Count - 1];
                    ot.WidthF = ot.WidthF + extra;
                    ctableSum = ctableSum + extra;

                    extracol = extracol + ctableWidth;
                }
                ctableSum += width;

                cell.WidthF = width;

                cols.Add(cell);


            }

            float ctableX = cols.Sum(x => x.WidthF);
            ctable.WidthF = ctableSum;
            {
                row.SetCellRange(cols.ToArray());
            }

            ctable.Rows.Add(row);
        }

        /// <summary>
        /// Builds one bound detail row. Each cell shows "TableName.FieldName" from the grid's
        /// DataSet through the format chosen by GetFormatString.
        /// </summary>
        void CreateReportDetail(XamDataGrid grd, XRControl item)
        {
            var ctable = (XRTable)item;
            if (ctable == null) return;
            var dataView = (grd.DataSource as DataView);
            var table = dataView.Table;
            var dataset = table.DataSet;
            float ctableSum = 0;
            float ctableWidth = ctable.WidthF;
            float extracol = 0;

            ctable.Rows.Clear();
            var row = new XRTableRow();
            var cols = new List<XRTableCell>();
            var cc = grd.FieldLayouts[0].Fields.OrderBy(x => x.IsFixed ? 0 : 1).ToArray();
            foreach (var field in cc)
            {
                float width = (float)field.CellWidthResolved;
                if (width < 10) continue;

                // Every shown field name must be a column of the grid's table. The
                // DataColumnCollection indexer returns null for an unknown name, and the later
                // DataType access then throws.
                var dcol = table.Columns[field.Name];
                var type = dcol.DataType;

                // Init Table Cell
                var cell = new XRTableCell();
                string fm = GetFormatString(field, table);
                // An empty format string from GetFormatString is passed on as-is for string
                // columns and for fields with no rule.
                cell.DataBindings.Add(new XRBinding("Text", dataset, string.Format("{0}.{1}", table.TableName, field.Name), fm));
                cell.Tag = GetTagString(field.Name);
                cell.BorderColor = System.Drawing.Color.Gray;
                cell.Borders = DevExpress.XtraPrinting.BorderSide.Left | DevExpress.XtraPrinting.BorderSide.Right | DevExpress.XtraPrinting.BorderSide.Top;
                cell.BorderWidth = 1;
                cell.Padding = new DevExpress.XtraPrinting.PaddingInfo(2);
                // Alignment
                string alig = GetAlignmentString(field.Name);
                switch (alig)
                {
                    case "HC":
                        cell.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleCenter;
                        break;
                    case "HR":
                        cell.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleRight;
                        break;
                    default:
                        cell.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
                        break;
                }

                float extra = 0;
                // Check Kich thuoc, cot der phai mo rong, cot sau angj dong lui
                if (ctableSum - extracol + width > ctableWidth)
                {
                    extra = ctableWidth - (ctableSum - extracol);
                    XRTableCell ot = cols[cols.Count - 1];
                    ot.WidthF = ot.WidthF + extra;
                    ctableSum = ctableSum + extra;

                    extracol = extracol + ctableWidth;
                }
                ctableSum += width;

                cell.WidthF = width;

                cols.Add(cell);


            }

            ctable.WidthF = ctableSum;
            row.SetCellRange(cols.ToArray());

            ctable.Rows.Add(row);
        }

        /// <summary>
        /// String columns never get a format, and DateTime columns always get day-month-year
        /// whatever the rules say. Other types use the first format rule naming the field, or "".
        /// </summary>
        private string GetFormatString(Field field, DataTable data)
        {
            var dcol = data.Columns[field.Name];
            var type = dcol.DataType;
            if (type == typeof(string)) return "";
            if (type == typeof(DateTime)) return "{0:dd-MM-yyyy}";

            string fieldname = field.Name;
            return FormatProvider.GetFormat(fieldname);
        }
        private string GetAlignmentString(string fieldname)
        {
            return FormatProvider.GetAlignment(fieldname);
        }
        private string GetTagString(string fieldname)
        {
            return FormatProvider.GetTag(fieldname);
        }

        /// <summary>
        /// Depth-first search that returns the first control whose Name matches, including the
        /// starting control itself. Returns null when nothing matches.
        /// </summary>
        XRControl FindControlByName(XRControl parent, string name)
        {
            if (parent == null) return null;
            if (parent.Name == name) return parent;
            foreach (XRControl c in parent.Controls)
            {
                var o = FindControlByName(c, name);
                if (o != null) return o;
            }

            return null;
        }

        /// <summary>
        /// Each call uses a fresh instance, so rules and settings never carry over between reports.
        /// Properties must be loaded before GenReport because the builders read FormatProvider and
        /// M_KIEU_SO_AM. Exceptions from GenReport reach the caller after the partial output is
        /// deleted.
        /// </summary>
        public static void Create(string filename, XamDataGrid browse, IEnumerable properties)
        {
            ReporGenerator app = new ReporGenerator();
            app.FileName = filename;
            app.LoadProperties(properties);
            app.GenReport(browse);
        }

        public static void Create(string filename, XamDataGrid browseph, XamDataGrid browsect, IEnumerable properties)
        {
        }
    }
}
