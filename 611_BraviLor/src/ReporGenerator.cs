/*
 * Builds a report file from a grid. Create copies a template chosen by the output path, loads it
 * as an XtraReport, rebuilds the tables named HeaderTable and DetailTable in each band from the
 * grid's first field layout, and saves the layout back over the copy. Properties passed to Create
 * are first sorted by MapProperties into column rules (format, alignment or style name, keyed by
 * field name) or into a settings map. RenderHeader and RenderDetail use the same field filter,
 * order and width algorithm, so header cells line up with the bound detail cells. Exceptions
 * during mapping or rendering are caught, so the caller gets no error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using System.Drawing;
using DevExpress.XtraPrinting;
using System.IO;
using DevExpress.XtraReports.UI;
using Infragistics.Windows.DataPresenter;

namespace BraviLor
{
    public class ReporGenerator
    {
        /// <summary>
        /// Keyed store for properties that match no column rule. Reading a missing key returns an
        /// empty string instead of throwing, and enumeration yields the dictionary's KeyValuePair
        /// entries.
        /// </summary>
        internal class ReportSettings : IEnumerable
        {
            private Dictionary<string, object> _map = new Dictionary<string, object>();

            public object this[string key]
            {
                get { return GetValue(key); }
                set { SetValue(key, value); }
            }

            public object GetValue(string key)
            {
                if (_map.Any(p => p.Key == key))
                    return _map[key];
                return "";
            }
            public void SetValue(string key, object value)
            {
                _map[key] = value;
            }

            public IEnumerator GetEnumerator()
            {
                return _map.GetEnumerator();
            }
        }

        /// <summary>
        /// Holds three rule lists, each mapping a result string to a set of field names. Matching
        /// is exact, case-sensitive equality on the field name.
        /// </summary>
        private class ColumnRuleSet
        {
            private List<ColumnRule> _formats = new List<ColumnRule>();
            private List<ColumnRule> _alignments = new List<ColumnRule>();
            private List<ColumnRule> _captions = new List<ColumnRule>();
            private static string[] _negativeWords = new string[] { "omit", "don't", "not", "no", "exclude", "ignore" };

            /// <summary>
            /// The first matching format rule wins, so an earlier property takes precedence over
            /// later ones for the same field.
            /// </summary>
            internal string FindFormat(string fieldName)
            {
                var f = _formats.FirstOrDefault((p) => p.MatchesField(fieldName));
                if (f != null)
                    return f.caption;
                return "";
            }
            internal void AddFormatRule(string toreplace, params string[] patterns)
            {
                _formats.Add(new ColumnRule(patterns, toreplace));
            }

            /// <summary>
            /// Unlike the other lookups, the last matching alignment rule wins. With no alignment
            /// rule the result is "Source Data", which RenderDetail treats as left alignment. If an
            /// alignment rule matches and the field also has a format rule whose caption is a
            /// negative word or contains "length", the result is "Optimum" instead, which gives
            /// right alignment.
            /// </summary>
            internal string FindAlignment(string fieldName)
            {
                var f = _alignments.LastOrDefault((p) => p.MatchesField(fieldName));
                if (f == null)
                    return "Source Data";

                var cs = _formats.Where((p) => p.MatchesField(fieldName));
                if (cs.Any(IsNegativeWord))
                    return "Optimum";

                return f.caption;
            }
            internal void AddAlignmentRule(string toreplace, params string[] patterns)
            {
                _alignments.Add(new ColumnRule(patterns, toreplace));
            }

            internal string FindCaption(string fieldName)
            {
                var f = _captions.FirstOrDefault((p) => p.MatchesField(fieldName));
                if (f == null)
                    return "";

                return f.caption;
            }

            internal void AddCaptionRule(string toreplace, params string[] patterns)
            {
                _captions.Add(new ColumnRule(patterns, toreplace));
            }


            /// <summary>
            /// True when the caption contains "length" or equals one of the negative words exactly.
            /// </summary>
            private static bool IsNegativeWord(ColumnRule p)
            {
                return p.caption.Contains("length") || _negativeWords.Any((q) => q == p.caption);
            }
        }

        /// <summary>
        /// One result string (caption) together with the field names it applies to.
        /// </summary>
        private class ColumnRule
        {
            private List<string> StringList = new List<string>();
            public string caption = "";

            public ColumnRule(string[] patterns, string toreplace)
            {
                StringList.AddRange(patterns);
                caption = toreplace;
            }

            public bool MatchesField(string fieldName)
            {
                return StringList.Any((p) => p == fieldName);
            }
        }

        private string strOutput = "";
        private string strTemplateFolder = "Templates";
        private string strReportTitle = "Report";
        private ColumnRuleSet _columnRules = new ColumnRuleSet();
        private ReportSettings _settings = new ReportSettings();

        public ReporGenerator() { }

        /// <summary>
        /// Each element must be a KeyValuePair&lt;string, object&gt;, and its value is split on
        /// commas into field names. Negative keys and keys containing "density" become format
        /// rules. "Normal Density" and "Optimum" become alignment rules, "Reference Number" becomes
        /// a caption rule, and every other key becomes a setting. Splitting does not trim, so "a,
        /// b" yields "a" and " b", and " b" never matches field b.
        /// </summary>
        private void MapProperties(IEnumerable properties)
        {
            if (properties == null)
                return;

            try
            {
                foreach (var element in properties)
                {
                    // An element of another type or a null value throws here. The catch below then
                    // ends the loop, and rules added before it remain.
                    var prop = (KeyValuePair<string, object>)element;
                    switch (prop.Key)
                    {
                        case "omit":
                        case "don't":
                        case "not":
                        case "no":
                        case "exclude":
                        case "ignore":
                            _columnRules.AddFormatRule(prop.Key, prop.Value.ToString().Split(','));
                            continue;
                        case "Normal Density":
                        case "Optimum":
                            _columnRules.AddAlignmentRule(prop.Key, prop.Value.ToString().Split(','));
                            continue;
                        case "Reference Number":
                            _columnRules.AddCaptionRule(prop.Key, prop.Value.ToString().Split(','));
                            continue;
                    }

                    // The check is case-sensitive, so a key such as "low density" becomes a format
                    // rule while "Low Density" is stored as a setting.
                    if (prop.Key.Contains("density"))
                        _columnRules.AddFormatRule(prop.Key, prop.Value.ToString().Split(','));
                    else
                        _settings[prop.Key] = prop.Value;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each call uses a fresh generator, so rules and settings do not carry over between
        /// reports. Properties are mapped before RenderReport reads the rules.
        /// </summary>
        public static void Create(string filename, XamDataGrid browse, IEnumerable properties)
        {
            var rg = new ReporGenerator();
            rg.strOutput = filename;
            rg.MapProperties(properties);

            rg.RenderReport(browse);
        }

        public static void Create(string filename, XamDataGrid browseph, XamDataGrid browsect, IEnumerable properties)
        {
        }


        /// <summary>
        /// Paths are derived from the output name. For strOutput "Reports\Sales\summary.repx" the
        /// title is "Sales", the template is BaseDirectory\Templates\Sales\summary.repx and the
        /// report is BaseDirectory\Reports\Sales\summary.repx. A rooted strOutput makes
        /// Path.Combine return it unchanged.
        /// </summary>
        private void RenderReport(XamDataGrid browse)
        {
            strReportTitle = Path.GetFileName(Path.GetDirectoryName(strOutput));
            var templatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strTemplateFolder);
            templatePath = Path.Combine(templatePath, strReportTitle);
            var templateFile = Path.Combine(templatePath, Path.GetFileName(strOutput));
            var reportFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strOutput);
            var reportFolder = Path.GetDirectoryName(reportFile);
            try
            {
                // Replace an existing report
                if (File.Exists(reportFile))
                    File.Delete(reportFile);

                if (!Directory.Exists(reportFolder))
                    Directory.CreateDirectory(reportFolder);

                // The report is always built from a fresh template copy. If the template is
                // missing, this throws and no report file remains, because the old one was already
                // deleted.
                File.Copy(templateFile, reportFile, true);

                // The copy is loaded and changed in memory, and SaveLayout then writes the result
                // over the same file.
                var xtra = XtraReport.FromFile(reportFile, true);
                FillReport(browse, xtra);

                // Save resulting file
                xtra.SaveLayout(reportFile);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each band is searched for both tables. A band lacking one passes null, which the render
        /// methods ignore.
        /// </summary>
        private void FillReport(XamDataGrid browse, XtraReport xtra)
        {
            foreach (XRControl band in xtra.Bands)
            {
                // The detail report band is pointed at the grid's table by name, so the
                // "Table.Field" binding paths built in RenderDetail resolve inside the DataSet.
                if (band is DetailReportBand)
                {
                    var dt = browse.DataSource as DataView;
                    var dc = dt.Table;
                    var detailReport = band as DetailReportBand;
                    detailReport.DataMember = dc.TableName;
                }

                var header = FindControl(band, "HeaderTable");
                RenderHeader(browse, header);
                var detail = FindControl(band, "DetailTable");
                RenderDetail(browse, detail);
            }
        }

        /// <summary>
        /// Depth-first search that returns the first control with exactly this name, including
        /// psource itself, or null.
        /// </summary>
        private XRControl FindControl(XRControl psource, string pstrName)
        {
            XRControl lret;

            if (psource == null)
                return null;
            if (psource.Name == pstrName)
                return psource;

            foreach (XRControl c1 in psource.Controls)
            {
                lret = FindControl(c1, pstrName);

                if (lret != null)
                    return lret;
            }

            return null;
        }

        private void RenderHeader(XamDataGrid browse, XRControl band)
        {
            // A null control casts to null and the method returns, while a control of another type
            // throws on the cast.
            var detailBand = (XRTable)band;

            if (detailBand == null)
                return;

            detailBand.Rows.Clear();

            var row = new XRTableRow();
            float dCursor = 0f;
            float fTableWidth = detailBand.WidthF;
            float fSum = 0f;
            var cells = new List<XRTableCell>();

            var fieldCollection = browse.FieldLayouts[0].Fields;

            // OrderBy is stable, so primary fields come first and the rest keep their layout
            // order.
            var fields = fieldCollection.OrderBy(c => c.IsPrimary ? 0 : 1).ToArray();

            foreach (var field in fields)
            {
                var visibleLabelFrame = (float)field.CellWidthResolved;

                // Fields under 10 units wide are left out, and RenderDetail applies the same
                // filter.
                if (visibleLabelFrame < 10f)
                    continue;

                var cell = new XRTableCell();

                if (field.Label == null)
                    cell.Text = field.Name.ToUpper();
                else
                    cell.Text = field.Label.ToString().ToUpper();

                cell.BackColor = Color.FromArgb(224, 242, 224);
                cell.BorderColor = Color.Black;
                cell.Borders = BorderSide.All;
                cell.BorderWidth = 1;
                cell.TextAlignment = TextAlignment.MiddleCenter;
                cell.Font = new Font(detailBand.Font.FontFamily, detailBand.Font.Size, FontStyle.Bold);

                // Wraps columns into segments of the table's design width. With width 500 and
                // fields 200, 200, 200, the third field would end at 600. The second cell
                // therefore grows by 500-400=100 to 300, dCursor and fSum both become 500, and the
                // third cell spans 500 to 700.
                if (dCursor - fSum + visibleLabelFrame > fTableWidth)
                {
                    var c = cells[cells.Count - 1];
                    c.WidthF = c.WidthF + ((fTableWidth) - (dCursor - fSum));
                    dCursor += ((fTableWidth) - (dCursor - fSum));
                    fSum += fTableWidth;
                }
                dCursor += visibleLabelFrame;
                cell.WidthF = visibleLabelFrame;
                cells.Add(cell);
            }

            // The table is resized to the sum of all cell widths, including any stretching.
            detailBand.WidthF = dCursor;
            row.Cells.AddRange(cells.ToArray());
            detailBand.Rows.Add(row);
        }

        /// <summary>
        /// The grid's DataSource must be a DataView whose table belongs to a DataSet, since its
        /// table name and DataSet feed every binding.
        /// </summary>
        private void RenderDetail(XamDataGrid browse, XRControl band)
        {
            var detailBand = (XRTable)band;

            if (detailBand == null)
                return;

            var dt = browse.DataSource as DataView;
            var dc = dt.Table;
            var ds = dc.DataSet;

            float dCursor = 0f;
            float fTableWidth = detailBand.WidthF;
            float fSum = 0f;

            detailBand.Rows.Clear();

            var row = new XRTableRow();
            var cells = new List<XRTableCell>();

            var fieldCollection = browse.FieldLayouts[0].Fields;

            var fields = fieldCollection.OrderBy(c => c.IsPrimary ? 0 : 1).ToArray();

            foreach (var field in fields)
            {
                var visibleLabelFrame = (float)field.CellWidthResolved;
                if (visibleLabelFrame < 10f)
                    continue;

                var cell = new XRTableCell();

                // String columns get no format and DateTime columns a fixed format. Other types
                // use a format rule for the field, if there is one.
                string format = FormatFor(field, dc);

                // Binds Text to "TableName.FieldName" in the DataSet, which matches the DataMember
                // set on the detail report band.
                cell.DataBindings.Add(new XRBinding("Text", ds, string.Format("{0}.{1}", dc.TableName, field.Name), format));
                // The caption rule's result becomes the style name. With no rule it is an empty
                // string.
                cell.StyleName = CaptionFor(field.Name);
                cell.BorderColor = Color.Black;
                cell.Borders = BorderSide.Left | BorderSide.Right | BorderSide.Bottom;
                cell.BorderWidth = 1;
                cell.Padding = new PaddingInfo(2f);

                // Only "Normal Density" and "Optimum" change the alignment. Any other result,
                // including "Source Data", aligns left.
                switch (AlignmentFor(field.Name))
                {
                    case "Normal Density":
                        cell.TextAlignment = TextAlignment.MiddleCenter;
                        break;
                    case "Optimum":
                        cell.TextAlignment = TextAlignment.MiddleRight;
                        break;
                    default:
                        cell.TextAlignment = TextAlignment.MiddleLeft;
                        break;
                }

                if (dCursor - fSum + visibleLabelFrame > fTableWidth)
                {
                    var xrControl = cells[cells.Count - 1];
                    xrControl.WidthF = xrControl.WidthF + ((fTableWidth) - (dCursor - fSum));
                    dCursor += ((fTableWidth) - (dCursor - fSum));
                    fSum += fTableWidth;
                }
                dCursor += visibleLabelFrame;
                cell.WidthF = visibleLabelFrame;
                cells.Add(cell);
            }

            detailBand.WidthF = dCursor;
            row.Cells.AddRange(cells.ToArray());
            detailBand.Rows.Add(row);
        }

        /// <summary>
        /// The field name must match a column of the grid's table, and that column's DataType
        /// chooses the format.
        /// </summary>
        private string FormatFor(Field fld, DataTable table)
        {
            var dataColumn = table.Columns[fld.Name];
            var type = dataColumn.DataType;

            if (type == typeof(String))
                return "";
            if (type == typeof(System.DateTime))
                return "[example]";

            return _columnRules.FindFormat(fld.Name);
        }

        private string AlignmentFor(string fieldName)
        {
            return _columnRules.FindAlignment(fieldName);
        }

        private string CaptionFor(string fieldName)
        {
            return _columnRules.FindCaption(fieldName);
        }
    }
}
