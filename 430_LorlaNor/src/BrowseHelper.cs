/*
 * Drives drill-down, styling and report setup for the grid browse windows, using only static
 * members and shared static state. Cell styles mark linkable cells, and DrillDown decides what a
 * double-clicked cell opens: a voucher through SysFunc.EditVoucherFromBrowse, or a module loaded
 * by reflection and cached in lstModule. Which columns count as linkable comes from the dmtcn
 * table, ExtendFields and ExceptionFields, and the module to load comes from the matching DmdmInfo
 * row. ShowBrowse and SetTitle prepare an opened window: they focus its grid, add a date or period
 * suffix to its title and supply the QuickReport with titles and filter captions. Options read
 * from StartupBase.SysObj are cached in static strings on first use, so later option changes are
 * not picked up.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using System.Reflection;
using JalroTra;
using System.Collections.Generic;
using System.ComponentModel;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Smdmlog;
using static JalroTra.Sys;
using SmReport;
using SmErrorLib;
using System.Diagnostics;
using LorlaNor.SM.SMFormBrowse;
using LorlaNor.SM.SMFormBrowse1;
using LorlaNor.SM.SMFormBrowse2;
using LorlaNor.SM.SMFormBrowseHDDT;
using LorlaNor.SM.SMFormBrowseHDDT2;
using LorlaNor.SM.SMFrameBrowse;


namespace LorlaNor
{
    /// <summary>
    /// Every member is static, so the caches, option values and captions here are shared by all
    /// browse windows in the process.
    /// </summary>
    public class BrowseHelper
    {
        #region Const + Readonly + Static fileds

        #region

        /// <summary>
        /// Filter captions written by SetTitle. InitQuickReportArgs uses them when Dkloc and Dkloc2
        /// are blank.
        /// </summary>
        /// <summary>The field names of a browse string ("ma_vt:100:h=...;ten_vt:200").</summary>
        public static string[] GetFieldList(string strBrowse)
        {
            // Keeps only the first element of each entry returned by SysFunc.BrowseEntries, so for
            // "ma_vt:100;ten_vt:200" the result would be ma_vt and ten_vt, assuming each entry is
            // split on colons.
            return SysFunc.BrowseEntries(strBrowse).Select(e => e[0]).ToArray();
        }

        /// <summary>The browse string without the columns named.</summary>
        public static string RemoveFields(string strBrowse, string[] fields)
        {
            // Compares the trimmed text before the first colon of each entry, so removing ten_vt
            // from "ma_vt:100;ten_vt:200" leaves "ma_vt:100". A null browse string yields an empty
            // string, and entry order is kept.
            return string.Join(";", (strBrowse ?? "").Split(';').Where(e => !fields.Contains(e.Split(':')[0].Trim())));
        }

        /// <summary>
        /// Vietnamese filter caption. SetTitle overwrites it on every call and clears it when the
        /// title type is not one of "1" to "10".
        /// </summary>
        public static string DKL_VIE = "";

        /// <summary>
        /// English counterpart of DKL_VIE, written and cleared at the same points.
        /// </summary>
        public static string DKL_ENG = "";
        #endregion
        /// <summary>
        /// Built on first use by LinkCellStyle and LinkVcCellStyle and then returned unchanged.
        /// _padcellstyle holds only the most recent style from GetLinkPadCellStyle.
        /// </summary>
        static Style _codecellstyle = null;
        static Style _vccellstyle = null;
        static Style _padcellstyle = null;
        
        /// <summary>
        /// Stays null until SetFieldVcno or FieldVcno fills it. After that it is never reset here.
        /// </summary>
        static List<string> _fieldVcno = null;
        static List<string> _fieldVcnoEx = null;
        /// <summary>
        /// Cache of reflected modules keyed by a trimmed, lower-cased field name. Both
        /// DrillDownCode and DrillDownCodeBy read and append to it, so a module loaded by one is
        /// reused by the other.
        /// </summary>
        internal static List<Module> lstModule = new List<Module>();

        /// <summary>
        /// Public and empty until DrillDownType reads the M_DD_LINK_CK option into it. Whatever
        /// value it holds when a style is first built decides whether that style shows link
        /// formatting.
        /// </summary>
        public static string _ddt = "";//0.Disable	1.Drill-Down	2.Auto-Lookup
        static string _maxbrw = "";//0.Normal		1.Maximize
        static string _vgroup = "";//0.Hide grouped columns	1.Show grouped columns
        static string _ftype = "";//0.Transparent	1.Blankness
              
        /// <summary>
        /// Filled once by CodeFields from the dmtcn table, mapping a column name to its ma_dm
        /// value.
        /// </summary>
        static Dictionary<string, string> _codefields = null;
        /// <summary>
        /// Extra column-to-ma_dm pairs. IsCodeField treats them as code fields, and GetDmDrillDown
        /// lets them override dmtcn entries.
        /// </summary>
        internal static Dictionary<string, string> ExtendFields = new Dictionary<string, string>();
        /// <summary>
        /// Column names listed here are never treated as code fields and never resolve to a
        /// drill-down row, whatever dmtcn or ExtendFields say.
        /// </summary>
        public static Dictionary<string, string> ExceptionFields = new Dictionary<string, string>();
        
       
        #endregion

        #region Style

        /// <summary>
        /// Replaces the XamTextEditor template with a single TextBlock bound to the editor's Value.
        /// The style is built once and cached.
        /// </summary>
        public static Style LinkCellStyle
        {
            get
            {
                if (_codecellstyle != null)
                    return _codecellstyle;

                ControlTemplate ct = new ControlTemplate(typeof(XamTextEditor));
                FrameworkElementFactory daFactory = new FrameworkElementFactory(typeof(TextBlock));
                // TemplatedParent resolves to the XamTextEditor the template is applied to, so the
                // text follows that editor's Value.
                daFactory.SetBinding(TextBlock.TextProperty, new BindingEx("Value") { RelativeSource = RelativeSource.TemplatedParent });
                ct.VisualTree = daFactory;

                _codecellstyle = new Style(typeof(XamTextEditor));
                _codecellstyle.Setters.Add(new Setter(Control.TemplateProperty, ct));

                // DrillDownType is checked only when the style is first built. With "1" the text
                // is blue and underlined, and a trigger on the editor's IsMouseOver sets a hand
                // cursor while the pointer is over the editor.
                if (DrillDownType == "1")
                {
                    daFactory.SetValue(TextBlock.TextDecorationsProperty, TextDecorations.Underline);
                    daFactory.SetValue(TextBlock.ForegroundProperty, Brushes.Blue);
                    Trigger trglClickCode = new Trigger();
                    trglClickCode.Property = TextBlock.IsMouseOverProperty;
                    trglClickCode.Value = true;
                    trglClickCode.Setters.Add(new Setter(TextBlock.CursorProperty, Cursors.Hand));
                    _codecellstyle.Triggers.Add(trglClickCode);
                }

                return _codecellstyle;
            }
        }

        /// <summary>
        /// Same shape as LinkCellStyle, but the value passes through TrimConverter and the editor
        /// is right-aligned. The result is cached separately in _vccellstyle.
        /// </summary>
        public static Style LinkVcCellStyle
        {
            get
            {
                if (_vccellstyle != null)
                    return _vccellstyle;

                ControlTemplate ct = new ControlTemplate(typeof(XamTextEditor));
                FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
                textBlockFactory.SetBinding(TextBlock.TextProperty, new BindingEx("Value") { RelativeSource = RelativeSource.TemplatedParent, Converter = new TrimConverter() });
                ct.VisualTree = textBlockFactory;

                _vccellstyle = new Style(typeof(XamTextEditor));
                _vccellstyle.Setters.Add(new Setter(Control.TemplateProperty, ct));
                _vccellstyle.Setters.Add(new Setter(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right));


                if (DrillDownType == "1")
                {
                    textBlockFactory.SetValue(TextBlock.TextDecorationsProperty, TextDecorations.Underline);
                    textBlockFactory.SetValue(TextBlock.ForegroundProperty, Brushes.Blue);
                    Trigger trglClickVc = new Trigger();
                    trglClickVc.Property = TextBlock.IsMouseOverProperty;
                    trglClickVc.Value = true;
                    trglClickVc.Setters.Add(new Setter(TextBlock.CursorProperty, Cursors.Hand));
                    _vccellstyle.Triggers.Add(trglClickVc);
                }

                return _vccellstyle;
            }
        }

        /// <summary>
        /// Builds a new style on every call; it is not cached. The template is a horizontal
        /// StackPanel. When fieldname is not empty, a padding TextBlock comes first, followed by
        /// the value TextBlock, so the padding sits to the left of the value.
        /// </summary>
        public static Style GetLinkPadCellStyle(string fieldname)
        {
            ControlTemplate ct = new ControlTemplate(typeof(XamTextEditor));
            FrameworkElementFactory container = new FrameworkElementFactory(typeof(StackPanel));
            container.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            //Value field
            FrameworkElementFactory textFactory2 = new FrameworkElementFactory(typeof(TextBlock));
            textFactory2.SetBinding(TextBlock.TextProperty, new BindingEx("Value") { RelativeSource = RelativeSource.TemplatedParent, Converter = new TrimConverter() });

            ct.VisualTree = container;

            //fieldname - fieldname + value
            if (fieldname != "")
            {
                FrameworkElementFactory textFactory1 = new FrameworkElementFactory(typeof(TextBlock));
                // The padding TextBlock binds to the whole record DataContext and not to Value, so
                // PaddingConverter receives the row along with fieldname as its parameter.
                textFactory1.SetBinding(TextBlock.TextProperty, new Binding("DataContext") { RelativeSource = RelativeSource.TemplatedParent, Converter = new PaddingConverter(), ConverterParameter = fieldname });
                container.AppendChild(textFactory1);
            }

            container.AppendChild(textFactory2);

            // Overwrites _padcellstyle on each call. A caller that keeps a reference to an earlier
            // result is not affected.
            _padcellstyle = new Style(typeof(XamTextEditor));
            _padcellstyle.Setters.Add(new Setter(Control.TemplateProperty, ct));

            // Only the value TextBlock gets link formatting. The padding text keeps its default
            // look.
            if (DrillDownType == "1")
            {
                textFactory2.SetValue(TextBlock.TextDecorationsProperty, TextDecorations.Underline);
                textFactory2.SetValue(TextBlock.ForegroundProperty, Brushes.Blue);
                Trigger trglClick = new Trigger();
                trglClick.Property = TextBlock.IsMouseOverProperty;
                trglClick.Value = true;
                trglClick.Setters.Add(new Setter(TextBlock.CursorProperty, Cursors.Hand));
                _padcellstyle.Triggers.Add(trglClick);
            }

            return _padcellstyle;
        }

        #endregion

        #region Common

        //Cell content must be show as text line only
        public static bool IsDrilDownControl(Type type)
        {
            // Matches by exact full type name, including TextBoxView, which is compared by name.
            // Subclasses of these types do not match.
            string typeName = type.ToString();
            if (typeName == "System.Windows.Controls.TextBlock")
                return true;
            if (typeName == "System.Windows.Controls.TextBox")
                return true;
            if (typeName == "System.Windows.Controls.TextBoxView")
                return true;
            if (typeName == "Infragistics.Windows.Editors.XamTextEditor")
                return true;
            return false;
        }

        #region VC No

        /// <summary>
        /// Replaces the voucher-number column list with the ';'-separated names, without trimming.
        /// A null or empty argument leaves the current list, or the built-in defaults, in place.
        /// </summary>
        public static void SetFieldVcno(string fields)
        {
            if (string.IsNullOrEmpty(fields))
                return;

            _fieldVcno = fields.Split(';').ToList();
        }

        /// <summary>
        /// Returns the list set by SetFieldVcno. If none was set, it fills a default list of ten
        /// so_ct-style names on first read and keeps it.
        /// </summary>
        static internal List<string> FieldVcno
        {
            get
            {
                if (_fieldVcno != null)
                    return _fieldVcno;

                _fieldVcno = new List<string>();
                _fieldVcno.AddRange(new string[] { "so_ct", "so_ct0", "so_ct1", "so_ct2", "so_ct_nhap", "so_ct_xuat", "so_ct_thu", "so_ct_chi", "so_ct_trim", "so_ct_goc" });
                return _fieldVcno;
            }
        }

        /// <summary>
        /// Built once with the two names ma_hd and ma_hdm. Nothing in this class assigns it
        /// otherwise.
        /// </summary>
        static internal List<string> FieldVcnoEx
        {
            get
            {
                if (_fieldVcnoEx != null)
                    return _fieldVcnoEx;

                _fieldVcnoEx = new List<string>();
                _fieldVcnoEx.AddRange(new string[] { "ma_hd", "ma_hdm" });
                return _fieldVcnoEx;
            }
        }

        /// <summary>
        /// Uses an exact, case-sensitive match against FieldVcno, so "SO_CT" or " so_ct" does not
        /// count as a voucher-number column.
        /// </summary>
        public static bool IsVcNo(string column)
        {
            return FieldVcno.Any(x => x == column);
        }

        #region Single Field No

        /// <summary>
        /// A table supports voucher drill-down only if it has ma_ct, at least one FieldVcno column,
        /// ngay_ct, and either stt_rec or stt_rec_pn. A missing column returns false rather than
        /// throwing.
        /// </summary>
        public static bool CanDrillDown(DataTable tbl)
        {
            if (!tbl.Columns.Contains("ma_ct"))
                return false; 
            if (!FieldVcno.Any(x => tbl.Columns.Contains(x)))
                return false;
            if (!tbl.Columns.Contains("ngay_ct"))
                return false;
            if (!tbl.Columns.Contains("stt_rec") && !tbl.Columns.Contains("stt_rec_pn"))
                return false;
            
            return true;
        }

        public static void DrillDown(XamDataGrid browse)
        {
            // The work is queued at Background priority, so it runs after the click that triggered
            // it has been processed and ActiveCell reflects the clicked cell.
            browse.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Cell cell = browse.ActiveCell;
                    if (cell == null)
                        return;

                    DataRecord record = cell.Record;
                    // Clicks on the filter row are ignored. Only data records drill down.
                    if (record is FilterRecord)
                        return;

                    //Dynamic
                    DrillDownArgs e = new DrillDownArgs(record, cell.Field);
                    DrillDownFunc.DrillDown(browse, e);
                    if (e.Handle)
                        return;

                    DataRowView drv = cell.Record.DataItem as DataRowView;
                    string colname = cell.Field.Name;
                    DataRowView r = record.DataItem as DataRowView;
                    if (r == null)
                        return;

                    string stt_rec = "";
                    string ma_ct = "";

                    // ma_ct stays empty when the table lacks that column, and the switch below
                    // then falls to DrillDownVoucher.
                    if (r.Row.Table.Columns.Contains("ma_ct"))
                        ma_ct = r["ma_ct"].ToString();

                    // Voucher-number columns open the voucher of the row. Other columns either
                    // resolve a voucher from the cell value or open a code module.
                    if (IsVcNo(colname))
                    {
                        //Drill each record
                        switch (ma_ct)
                        {
                            case "CMO":
                            case "HD0":
                            case "PN0":
                                if (!r.Row.Table.Columns.Contains("stt_rec"))
                                    return;
                                stt_rec = r["stt_rec"].ToString().Trim();
                                // Builds the module key from the voucher type. For example, ma_ct
                                // "HD0" with stt_rec "A1" calls DrillDownCodeBy("so_ct_hd0",
                                // "A1;B"), while "CMO" passes stt_rec with no suffix.
                                string key = string.Format("so_ct_{0}", ma_ct.ToLower());
                                string value = stt_rec;
                                switch (ma_ct)
                                {
                                    case "HD0":
                                        value = stt_rec + ";B";
                                        break;
                                    case "PN0":
                                        value = stt_rec + ";A";
                                        break;
                                }
                                DrillDownCodeBy(key, value);
                                break;
                            default:
                                // Any other voucher type goes through DrillDownVoucher, which
                                // checks AllowDrillDown and CanDrillDown.
                                DrillDownVoucher(browse);
                                break;
                        }
                    }
                    else
                    {
                        string ma_dvcs = "";
                        if (drv != null && drv.DataView.Table.Columns.Contains("ma_dvcs"))
                            ma_dvcs = drv["ma_dvcs"].ToString().Trim();

                        // These columns hold a document number rather than a row key.
                        // GetStt_Rec_By_Value looks up the row key, and the voucher type is fixed
                        // by the column name.
                        switch (colname)
                        {
                            case "so_hdb":
                                ma_ct = "HDA";
                                if (drv != null && drv.DataView.Table.Columns.Contains("ma_ct"))
                                {
                                    // so_hdb normally opens as HDA, but a row whose own ma_ct is
                                    // exactly "HD4" opens as HD1.
                                    if (drv["ma_ct"].ToString() == "HD4")
                                        ma_ct = "HD1";
                                }

                                // ma_ct is passed by ref because the lookup replaces it with the
                                // ma_ct stored on the found voucher row.
                                stt_rec = GetStt_Rec_By_Value(ref ma_ct, ((cell.Value).ToString()), ma_dvcs);
                                break;
                            case "so_lsx":
                                ma_ct = "LSX";
                                stt_rec = GetStt_Rec_By_Value(ref ma_ct, ((cell.Value).ToString()), ma_dvcs);
                                break;
                            case "ma_hdm":
                            case "ma_hdm_me":
                                ma_ct = "HDM";
                                stt_rec = GetStt_Rec_By_Value(ref ma_ct, ((cell.Value).ToString()), ma_dvcs);
                                break;
                            case "ma_hd":
                            case "ma_hd_me":
                                ma_ct = "HDB";
                                stt_rec = GetStt_Rec_By_Value(ref ma_ct, ((cell.Value).ToString()), ma_dvcs);
                                break;
                            default:
                                // Any column not listed is treated as a code field. It returns
                                // here so the EditVoucherFromBrowse call below is skipped.
                                DrillDownCode(browse); //Code--Value
                                return;
                        }
                        // An empty stt_rec means the lookup found nothing, and no voucher window
                        // is opened.
                        if (stt_rec != "")
                            SysFunc.EditVoucherFromBrowse(ma_ct, stt_rec, StartupBase.SysObj.M_ProcessName);
                    }
                }), DispatcherPriority.Background);
        }

        //Link with dmct
        private static string GetStt_Rec_By_Value(ref string ma_ct, string value, string ma_dvcs)
        {
            // This first query does not read voucher data. It returns SQL text built from the
            // m_phdbf value of the dmct row for @ma_ct, for example "SELECT stt_rec, ma_ct FROM
            // [x] WHERE LTRIM(RTRIM(so_ct)) = @so_ct".
            string sql = "SELECT 'SELECT stt_rec, ma_ct FROM [' + m_phdbf + '] WHERE LTRIM(RTRIM(so_ct)) = @so_ct";
            if (ma_dvcs != "")
                sql += " AND ma_dvcs = @ma_dvcs";
            // The ma_dvcs filter is appended inside the generated text only when a unit value
            // exists. The outer query always filters dmct by @ma_ct.
            sql += "' FROM dmct WHERE ma_ct = @ma_ct";

            var sqlcmd = new SqlCommand();
            sqlcmd.CommandText = sql;
            sqlcmd.Parameters.AddWithValue("@so_ct", value.Trim());
            // All three parameters are added every time. The second query reuses the same command,
            // so it can resolve @so_ct and @ma_dvcs when the generated text names them.
            sqlcmd.Parameters.AddWithValue("@ma_dvcs", ma_dvcs);
            sqlcmd.Parameters.AddWithValue("@ma_ct", ma_ct);
            var obj = Sql.ExcuteScalar(sqlcmd);
            if (obj == null || obj == DBNull.Value)
                return "";

            // Runs the generated text as the second query with the same parameters. A missing dmct
            // row or blank text returns "" before any table is touched.
            sqlcmd.CommandText = obj.ToString().Trim();
            if (sqlcmd.CommandText == "")
                return "";

            DataSet ds = Sql.ExcuteReader(sqlcmd);
            if (ds.Tables[0].Rows.Count == 0)
                return "";

            DataRow r = ds.Tables[0].Rows[0];

            // Only the first matching row is used. Its first column is the row key and its second
            // is the voucher type.
            string rs_stt_rec = r[0].ToString().Trim(); ;
            string rs_ma_ct = r[1].ToString().Trim();
            // Passes the stored ma_ct back to the caller, so a caller's guessed type such as "HDA"
            // becomes whatever the voucher row holds.
            ma_ct = rs_ma_ct;

            return rs_stt_rec;
        }

        //Single field link with Value -> stt_rec
        public static void DrillDownCode(XamDataGrid browse)
        {
            // Uses the active cell's own value. Without an active cell nothing happens.
            Cell cell = browse.ActiveCell;
            if (cell == null) return;

            DrillDownCode(browse, cell.Value);
        }
        /// <summary>
        /// Runs only on a BasicGridView with AllowDrillDown set. Blank values are skipped, and the
        /// active cell's presenter is passed on to the overload that does the work.
        /// </summary>
        public static void DrillDownCode(XamDataGrid browse, object value)
        {
            //End of Drag
            if (browse is BasicGridView)
            {
                if (!(browse as BasicGridView).AllowDrillDown)
                    return;
            }
            else
                return;

            Cell cell = browse.ActiveCell;
            if (cell == null) return;

            if (value.ToString().Trim() == "") return;
            // FromCell can give null when the cell has no presenter, and the next overload returns
            // in that case.
            CellValuePresenter presenter = CellValuePresenter.FromCell(cell);
            DrillDownCode(browse, value, presenter);
        }

        //By code field
        public static void DrillDownCode(XamDataGrid browse, object value, CellValuePresenter prensenter)
        {
            //End of Drag
            if (browse is BasicGridView)
            {
                if (!(browse as BasicGridView).AllowDrillDown)
                    return;
            }
            else
                return;

            // Repeats the grid checks because it can be called directly. It then resolves the
            // module for the presenter's field name and calls it with SysObj, ActionTask.Edit and
            // the value.
            if (prensenter == null)
                return;

            if (value.ToString().Trim() == "")
                return;

            string name = prensenter.Field.Name.Trim();

            // Only cells edited by exactly XamTextEditor drill down. Other editor types, such as
            // numeric or date editors, return here.
            if (!prensenter.Editor.GetType().Equals(typeof(XamTextEditor)))
                return;

            // Checks the cache by lower-cased, trimmed name before any database or assembly work.
            Module[] modules = lstModule.Where(p => p.key == name.Trim().ToLower()).ToArray();
            if (modules.Length == 0)
            {
                //Get reference of .exe (.dll)
                DataRow row = GetDmDrillDown(name);
                if (row == null)
                    return;

                #region
                DataTable dmdm = StartupBase.SysObj.DmdmInfo.Clone();
                dmdm.Rows.Add(row.ItemArray);

                // f2 holds three ';'-separated parts: a file name relative to the application
                // path, a full type name, and a method name, for example "Mod.dll;Ns.Type;Show".
                string[] dvs = row["f2"].ToString().Split(';');
                if (!string.IsNullOrEmpty(dvs[0]))
                {
                    // SynchroFile is given the trimmed file name, but LoadFile joins
                    // SysFunc.AppPath with the untrimmed one.
                    StartupBase.SysObj.SynchroFile(".", dvs[0].Trim());
                    Assembly assembly = Assembly.LoadFile(SysFunc.AppPath + dvs[0]);
                    Type t = assembly.GetType(dvs[1]);
                    MethodInfo theMethod = t.GetMethod(dvs[2]);
                    // One instance is created when the module is first loaded and reused for every
                    // later call through the cache.
                    object obj = Activator.CreateInstance(t);
                    //Lưu vào Cache để sử dụng lại
                    Module mo = new Module();
                    mo.key = name.Trim().ToLower();
                    mo.refmodule = assembly;
                    mo.t = t;
                    mo.theMethod = theMethod;
                    mo.obj = obj;

                    // When the file part of f2 is empty, nothing is cached. The lookup is then
                    // repeated on every click and no module is called.
                    lstModule.Add(mo);
                }
                #endregion

                modules = lstModule.Where(p => p.key == name.Trim().ToLower()).ToArray();
            }

            if (modules.Length > 0)
            {

                #region
                // kiem tra cho mo man hinh HdGd moi khi double click vao ma_gd tren browse hang hoa
                DataView dataView = prensenter.Record.DataPresenter.DataSource as DataView;
                // Code drill-down also requires the grid to be bound to a DataView. Any other data
                // source ends the call here.
                if (dataView == null) return;
        


                DataRecord dataRecord = prensenter.Record;
                DataRowView dataRowView = dataRecord.DataItem as DataRowView;
                //// gt là từ ma_ct+ ma_gd
                string gt = value.ToString().Trim();
                // For ma_gd, when the cached object's type name starts with "SMDMGD" in upper
                // case, the value sent becomes "ma_ct;value", for example "PX1;GD01". A row source
                // without ma_ct cancels the drill-down.
                if (modules[0].key.Equals("ma_gd"))
                {
                    if(modules[0].obj.GetType().ToString().ToUpper().StartsWith("SMDMGD"))
                    {
                        if (!dataView.Table.Columns.Contains("ma_ct")) return;
                        string ma_ct = dataRowView["ma_ct"].ToString();
                        gt = string.Format("{0};{1}", ma_ct, value.ToString().Trim());
                    }

                }
                //// thêm chỗ mở link tra cứu
                if (modules[0].key.Equals("type_link"))
                {
                    // The address comes from the link_tra_cuu cell of the clicked record. It is
                    // started only when it is an absolute http or https URI. The
                    // return means the module itself is never called for type_link.
                    int index = prensenter.Record.DataItemIndex;
                    string link = (prensenter.Record.Cells["link_tra_cuu"].Value).ToString();
                    Uri uri;
                    if (Uri.TryCreate(link, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                        Process.Start(link);
                    return;
                }
                
                #endregion
                // Every module is called with the same three arguments: the system object,
                // ActionTask.Edit, and the trimmed value or the combined ma_ct;value string.
                object[] o = new object[] { StartupBase.SysObj, SmDefine.ActionTask.Edit, gt };
                SysFunc.CallModule(modules[0], o);
            }
        }
        /// <summary>
        /// Follows the same lookup and caching as DrillDownCode, but with no grid, editor or
        /// AllowDrillDown checks, keyed by the given field name. DrillDown uses it for so_ct_cmo,
        /// so_ct_hd0 and so_ct_pn0 keys.
        /// </summary>
        public static void DrillDownCodeBy(string fieldname, string value)
        {
            Module[] modules = lstModule.Where(p => p.key == fieldname.Trim().ToLower()).ToArray();
            if (modules.Length == 0)
            {
                //Get reference of .exe (.dll)
                DataRow row = GetDmDrillDown(fieldname);
                if (row == null)
                    return;

                #region

                DataTable dmdm = StartupBase.SysObj.DmdmInfo.Clone();
                dmdm.Rows.Add(row.ItemArray);

                string[] dvs = row["f2"].ToString().Split(';');
                if (!string.IsNullOrEmpty(dvs[0]))
                {
                    StartupBase.SysObj.SynchroFile(".", dvs[0].Trim());
                    Assembly assembly = Assembly.LoadFile(SysFunc.AppPath + dvs[0]);
                    Type t = assembly.GetType(dvs[1]);
                    MethodInfo theMethod = t.GetMethod(dvs[2]);
                    object obj = Activator.CreateInstance(t);
                    //Lưu vào Cache để sử dụng lại
                    Module mo = new Module();
                    mo.key = fieldname.Trim().ToLower();
                    mo.refmodule = assembly;
                    mo.t = t;
                    mo.theMethod = theMethod;
                    mo.obj = obj;

                    lstModule.Add(mo);
                }
                #endregion

                modules = lstModule.Where(p => p.key == fieldname.Trim().ToLower()).ToArray();
            }

            if (modules.Length > 0)
            {
                // A null value would fail here, because ToString is called before any null check.
                string data = value.ToString().Trim();
                object[] o = new object[] { StartupBase.SysObj, SmDefine.ActionTask.Edit, data };
                SysFunc.CallModule(modules[0], o);
            }
        }

        /// <summary>
        /// Opens the voucher of the active record. It requires a BasicGridView with AllowDrillDown
        /// and a table that passes CanDrillDown.
        /// </summary>
        public static void DrillDownVoucher(XamDataGrid browse)
        {
            if (browse is BasicGridView)
            {
                if (!(browse as BasicGridView).AllowDrillDown)
                    return;
            }
            else
                return;

            Cell cell = browse.ActiveCell;
            // A negative record index is rejected. When no cell is active, for example while the
            // filter editor has focus, the so_ct cell of the active record is used if the layout
            // has that field.
            DataRecord record = browse.ActiveRecord as DataRecord;
            if (record == null || record.Index < 0)
                return;

            //FilterCellEditor
            if (cell == null && record != null && browse.FieldLayouts[0].Fields.Any(x => x.Name == "so_ct"))
                cell = record.Cells["so_ct"];

            if (cell == null)
                return;

            string colname = cell.Field.Name.Trim();

            // A blank voucher number ends the call, so empty rows never open a window.
            if (cell.Value.ToString().Trim() == "")
                return;

            DataView dataView = record.DataPresenter.DataSource as DataView;

            if (dataView == null)
                return;

            if (!CanDrillDown(dataView.Table))
                return;

            DataRowView drv = record.DataItem as DataRowView;
            // CanDrillDown has already guaranteed the ma_ct column, so this read does not depend
            // on the column check below.
            string ma_ct = drv["ma_ct"].ToString();

            // For so_ct_goc the voucher type comes from ma_ct_goc when that column exists.
            // Otherwise the row's own ma_ct is kept.
            if (colname == "so_ct_goc")
            {
                if (dataView.Table.Columns.Contains("ma_ct_goc"))
                    ma_ct = drv["ma_ct_goc"].ToString().Trim();
            }

            // stt_rec_pn is read only when the table has that column and ma_ct is in
            // SysFunc.Ma_ct_pn.
            string stt_rec_pn = "";
            //Trả tiền và nhận tiền, hình thức TTCK
            if (dataView.Table.Columns.Contains("stt_rec_pn") && SysFunc.Ma_ct_pn.Any(x=>x == ma_ct))
                stt_rec_pn = drv["stt_rec_pn"].ToString().Trim();

            string stt_rec = "";
            // A non-empty stt_rec_pn wins over stt_rec and stt_rec_goc, even when the clicked
            // column is so_ct_goc.
            if (stt_rec_pn != "")
            {
                stt_rec = stt_rec_pn;
            }
            else
            {
                if (!dataView.Table.Columns.Contains("stt_rec"))
                    return;

                stt_rec = drv["stt_rec"].ToString().Trim();

                if (colname == "so_ct_goc")
                {
                    if (dataView.Table.Columns.Contains("stt_rec_goc"))
                        stt_rec = drv["stt_rec_goc"].ToString().Trim();
                }
            }

            // Only a non-empty key opens the voucher, under the current process name.
            if (stt_rec != "")
                SysFunc.EditVoucherFromBrowse(ma_ct, stt_rec, StartupBase.SysObj.M_ProcessName);
        }

        #endregion

        #endregion

        #region Browse

        #region Event

        // Drilldown bao gồm link, title, cấu trúc và visibile Group
        public static string DrillDownType
        {
            // Reads M_DD_LINK_CK once when SysObj exists. While SysObj is null, or when the option
            // is blank, it returns "" and tries again on the next read.
            get
            {
                //0.Disable	1.Drill-Down	2.DrillDownType
                if (_ddt == "" && StartupBase.SysObj != null)
                    _ddt = StartupBase.SysObj.GetOption("M_DD_LINK_CK").ToString().Trim();
                return _ddt;
            }
        }
        /// <summary>
        /// Reads M_BRW_MAXIMIZE once and treats only "1" as maximize. A blank option is read again
        /// on each access.
        /// </summary>
        static bool IsMaxBrowser
        {
            get
            {
                if (_maxbrw == "")
                    _maxbrw = StartupBase.SysObj.GetOption("M_BRW_MAXIMIZE").ToString().Trim();

                return _maxbrw == "1";
            }
        }

        /// <summary>
        /// Sets up a newly shown browse window by queueing work on its dispatcher. The command info
        /// row for StartupBase.Menu_Id is fetched first and captured for the queued work.
        /// </summary>
        public static void ShowBrowse(Window frm)
        {
            var info = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);

            // ApplicationIdle is lower than Background, so the wait window closes only after the
            // title, focus and QuickReport registration queued next have run.
            frm.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => { Browse.Wait.Close(); }));
            frm.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
               

                // The callback runs when the QuickReport raises it. It fills titles and captions,
                // then hands over the grid of whichever known window type frm is.
                QuickReport.Register((s, e) =>
                {
                    InitQuickReportArgs(e, info);

                    // The checks are independent ifs, and a window matching none of these types
                    // gets no browser set.
                    if(frm is FrmBrowse2)
                        e.SetBrowser((frm as FrmBrowse2).oBrowse);
                    if(frm is FrmBrowse)
                        e.SetBrowser((frm as FrmBrowse).oBrowse);
                    if (frm is FrmBrowse1)
                        e.SetBrowser((frm as FrmBrowse1).oBrowse);
                    if (frm is FrmBrowse3)
                        e.SetBrowser((frm as FrmBrowse3).oBrowse);
                    if (frm is SM.FormBrowseDynamic.FrmBrowse)
                        e.SetBrowser((frm as SM.FormBrowseDynamic.FrmBrowse).oBrowse);
                    if (frm is FrmBrowseHDDT)
                        e.SetBrowser((frm as FrmBrowseHDDT).oBrowse);
                    if (frm is FrmBrowseHDDT2)
                        e.SetBrowser((frm as FrmBrowseHDDT2).oBrowse);
                    if (frm is FrmFrame)
                        e.SetBrowser((frm as FrmFrame).oBrowse);
                });

                #region Auto-Focus
                // Any exception from setting the title or focusing is swallowed, so one bad window
                // does not stop the rest of the setup.
                try
                {
                    #region Title và Title_lcid

                    // The title is set now and also registered with
                    // Report.Properties.RegisterAction, so the same SetTitle call can be made
                    // again later with the values current then.
                    if (info != null && info.Table.Columns.Contains("loai_title_bc"))
                    {
                        BrowseHelper.SetTitle((JalroTra.Form)frm, info["loai_title_bc"].ToString().Trim());
                        Report.Properties.RegisterAction(() => BrowseHelper.SetTitle((JalroTra.Form)frm, info["loai_title_bc"].ToString().Trim()));
                    }
                    #endregion

                    if (frm is FrmBrowse2)
                        (frm as FrmBrowse2).oBrowse.Focus();
                    if (frm is FrmBrowse)
                        (frm as FrmBrowse).oBrowse.Focus();
                    if (frm is FrmBrowse1)
                        (frm as FrmBrowse1).oBrowse.Focus();
                    if (frm is FrmBrowse3)
                        (frm as FrmBrowse3).oBrowse.Focus();
                    if (frm is SM.FormBrowseDynamic.FrmBrowse)
                        (frm as SM.FormBrowseDynamic.FrmBrowse).oBrowse.Focus();
                    if (frm is FrmBrowseHDDT)
                        (frm as FrmBrowseHDDT).oBrowse.Focus();
                    if (frm is FrmBrowseHDDT2)
                        (frm as FrmBrowseHDDT2).oBrowse.Focus();
                    if (frm is FrmFrame)
                        (frm as FrmFrame).oBrowse.Focus();

                   
                }
                catch (Exception) { }

                #endregion
            }));

            #region Window Size

            // Without the maximize option, the window keeps its own size and the remaining steps
            // are skipped.
            if (!IsMaxBrowser)
                return;
            // The Maximized state is applied later at Background priority, after the sizing below
            // has run.
            frm.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { frm.WindowState = WindowState.Maximized; }));

            #endregion

            // The window is first sized to the work area. The saved size, for example 800 by 600,
            // is restored on every state change, so restoring from maximized returns to the
            // original size.
            double dWidth = frm.Width;
            double dHeight = frm.Height;
            frm.Width = SystemParameters.WorkArea.Width;
            frm.Height = SystemParameters.WorkArea.Height;
            frm.StateChanged += (s, e) =>
            {
                frm.Width = dWidth;
                frm.Height = dHeight;
            };
        }


        /// <summary>
        /// Each quick report value falls back in order. Title and Title2 use the report property
        /// first, then the bar and bar2 columns of the command row. Dkloc and Dkloc2 use the
        /// property first, then the captions from SetTitle.
        /// </summary>
        static void InitQuickReportArgs(QuickReportArgs e, DataRow r)
        {
            string bar = QuickReport.Properties["Title"].ToString().Trim();
            string bar2 = QuickReport.Properties["Title2"].ToString().Trim();
            string dkloc = QuickReport.Properties["Dkloc"].ToString().Trim();
            string dkloc2 = QuickReport.Properties["Dkloc2"].ToString().Trim();

            // With a null command row, an empty title stays empty rather than throwing.
            if (bar == "" && r != null) bar = r["bar"].ToString().Trim();
            if (bar2 == "" && r != null) bar2 = r["bar2"].ToString().Trim();
            if (dkloc == "") dkloc = DKL_VIE.Trim();
            if (dkloc2 == "") dkloc2 = DKL_ENG.Trim();


           

            // Titles and captions are sent upper-cased, while the negative-number option
            // M_KIEU_SO_AM is sent trimmed only.
            e.SetValue("Title", bar.ToUpper());  
            e.SetValue("Title2", bar2.ToUpper());
            e.SetValue("Dkloc", dkloc.ToUpper());
            e.SetValue("Dkloc2", dkloc2.ToUpper());
            e.SetValue("M_KIEU_SO_AM", StartupBase.SysObj.GetOption("M_KIEU_SO_AM").ToString().Trim());
            // Every entry from FieldFormatString.GetAll is passed through unchanged, after the
            // fixed values. A duplicate key could overwrite one of them, depending on how SetValue
            // behaves.
            foreach (var item in FieldFormatString.GetAll())
                e.SetValue(item.Key, item.Value);
        }

        #endregion

        #region Title

        /// <summary>
        /// Appends a range suffix chosen by type "1" to "10" to the window title and writes the
        /// Vietnamese and English filter captions. Case 1 uses dd/MM/yyyy dates and the same suffix
        /// for both languages. Other cases follow StartupBase.M_LAN, where "V" selects Vietnamese.
        /// </summary>
        public static void SetTitle(JalroTra.Form win, string type)
        {
            if (win == null) return;

            // The dates are formatted with {0:dd/MM/yyyy}, which applies only when the property
            // value supports that format. Otherwise it prints as is.
            object iNgayCT1 = Report.Properties["M_NGAY_CT1"];
            object iNgayCT2 = Report.Properties["M_NGAY_CT2"];
            string item = "";
            switch (type)
            {
                case "1":
                    item = string.Format(" ({0:dd/MM/yyyy}", iNgayCT1) + " - " + string.Format("{0:dd/MM/yyyy})", iNgayCT2);
                    DKL_VIE = string.Format("Từ ngày: {0:dd/MM/yyyy}", iNgayCT1) + " Đến ngày: " +
                                        string.Format("{0:dd/MM/yyyy}", iNgayCT2);
                    DKL_ENG = string.Format("From date: {0:dd/MM/yyyy}", iNgayCT1) + " To date: " +
                                       string.Format("{0:dd/MM/yyyy}", iNgayCT2);
                    break;
                case "2":
                    if (StartupBase.M_LAN == "V")
                    {
                        item = string.Format(" (đến ngày {0:dd/MM/yyyy})", iNgayCT2);
                    }
                    else
                    {
                        item = string.Format(" (to date {0:dd/MM/yyyy})", iNgayCT2);
                    }
                    DKL_VIE = string.Format("Đến ngày: {0:dd/MM/yyyy}", iNgayCT2);
                    DKL_ENG = string.Format("To date: {0:dd/MM/yyyy}", iNgayCT2);
                    break;
                case "3":
                    if (StartupBase.M_LAN == "V")
                    {
                        item = string.Format(" (Tháng {0} năm {1})", Report.Properties["M_THANG"],
                                             Report.Properties["M_NAM"]);
                    }
                    else
                    {
                        item = string.Format(" (Month {0} Year {1})", Report.Properties["M_THANG"], Report.Properties["M_NAM"]);
                    }
                    DKL_VIE =  string.Format("Tháng: {0}", Report.Properties["M_THANG"]) + " Năm: " + string.Format("{0}", Report.Properties["M_NAM"]);
                    DKL_ENG =  string.Format("Month: {0}", Report.Properties["M_THANG"]) + " Year: " + string.Format("{0}", Report.Properties["M_NAM"]);
                    break;
                case "4":
                    if (StartupBase.M_LAN == "V")
                    {
                        item = string.Format(" (Từ tháng {0} đến tháng {1} năm {2})", Report.Properties["M_THANG1"],
                                             Report.Properties["M_THANG2"], Report.Properties["M_NAM"]);
                    }
                    else
                    {
                        item = string.Format(" (From month {0} to month {1}, year {2})", Report.Properties["M_THANG1"],
                                             Report.Properties["M_THANG2"], Report.Properties["M_NAM"]);
                    }
                    DKL_VIE =  string.Format("Từ tháng: {0}", Report.Properties["M_THANG1"]) + " Đến tháng: "  + string.Format("{0}", Report.Properties["M_THANG2"]) + " năm: "  + string.Format("{0}", Report.Properties["M_NAM"]);
                    DKL_ENG =  string.Format("From month: {0}", Report.Properties["M_THANG1"]) + " To month: " + string.Format("{0}", Report.Properties["M_THANG2"]) + ", year: " + string.Format("{0}", Report.Properties["M_NAM"]);
                    break;
                case "5":
                    if (StartupBase.M_LAN == "V")
                    {
                        item = string.Format(" (Từ tháng {0} năm {1} đến tháng {2} năm {3})",
                                             Report.Properties["M_THANG1"], Report.Properties["M_NAM1"],
                                             Report.Properties["M_THANG2"], Report.Properties["M_NAM2"]);
                    }
                    else
                    {
                        item = string.Format(" (From month {0} year {1} to month {2} year {3})",
                                             Report.Properties["M_THANG1"], Report.Properties["M_NAM1"],
                                             Report.Properties["M_THANG2"], Report.Properties["M_NAM2"]);
                    }
                    DKL_VIE =  string.Format("Từ tháng: {0}", Report.Properties["M_THANG1"]) + " năm: " + string.Format("{0}", Report.Properties["M_NAM1"]) + " Đến tháng: "  + string.Format("{0}", Report.Properties["M_THANG2"]) + " năm: "+ string.Format("{0}", Report.Properties["M_NAM2"]);
                    DKL_ENG =  string.Format("From month: {0}", Report.Properties["M_THANG1"]) + " year: " + string.Format("{0}", Report.Properties["M_NAM1"]) + " To month: "  + string.Format("{0}", Report.Properties["M_THANG2"]) + " year: "+ string.Format("{0}", Report.Properties["M_NAM2"]);
                    break;
                case "6":
                    if (StartupBase.M_LAN == "V")
                    {
                        item = string.Format(" (Kỳ {0} năm {1})", Report.Properties["M_KY"], Report.Properties["M_NAM"]);
                    }
                    else
                    {
                        item = string.Format(" (Period {0} year {1})", Report.Properties["M_KY"], Report.Properties["M_NAM"]);
                    }
                    DKL_VIE =  string.Format("Kỳ: {0}", Report.Properties["M_KY"])+ " năm: " +  string.Format("{0}", Report.Properties["M_NAM"]);
                    DKL_ENG =  string.Format("Period: {0}", Report.Properties["M_KY"])+" year: " +  string.Format("{0}", Report.Properties["M_NAM"]);
                    break;
                case "7":
                    if (StartupBase.M_LAN == "V")
                    {
                        item = string.Format(" (Từ kỳ {0} đến kỳ {1} năm {2})", Report.Properties["M_KY1"],
                                             Report.Properties["M_KY2"], Report.Properties["M_NAM"]);
                    }
                    else
                    {
                        item = string.Format(" (From period {0} to period {1}, year {2})", Report.Properties["M_KY1"],
                                             Report.Properties["M_KY2"], Report.Properties["M_NAM"]);
                    }
                    DKL_VIE =  string.Format("Từ kỳ: {0}", Report.Properties["M_KY1"]) + " đến kỳ: "  + string.Format("{0}",Report.Properties["M_KY2"]) + " năm: "  + string.Format("{0}", Report.Properties["M_NAM"]);
                    DKL_ENG =  string.Format("From period: {0}", Report.Properties["M_KY1"]) + " to period: " + string.Format("{0}", Report.Properties["M_KY2"]) + ", year: " + string.Format("{0}", Report.Properties["M_NAM"])+")";
                    break;
                case "8":
                    if (StartupBase.M_LAN == "V")
                    {
                        item = string.Format(" (Từ kỳ {0} năm {1} đến kỳ {2} năm {3})", Report.Properties["M_KY1"],
                                             Report.Properties["M_NAM1"], Report.Properties["M_KY2"],
                                             Report.Properties["M_NAM2"]);
                    }
                    else
                    {
                        item = string.Format(" (From period {0} year {1} to period {2} year {3})",
                                             Report.Properties["M_KY1"], Report.Properties["M_NAM1"],
                                             Report.Properties["M_KY2"], Report.Properties["M_NAM2"]);
                    }
                    DKL_VIE =  string.Format("Từ kỳ: {0} năm: {1} đến kỳ: {2} năm: {3}", Report.Properties["M_KY1"], Report.Properties["M_NAM1"], Report.Properties["M_KY2"], Report.Properties["M_NAM2"]);
                    DKL_ENG =  string.Format("From period: {0} year {1} to period: {2} year: {3}", Report.Properties["M_KY1"], Report.Properties["M_NAM1"], Report.Properties["M_KY2"], Report.Properties["M_NAM2"]);
                    break;
                case "9":
                    if (StartupBase.M_LAN == "V")
                    {
                        item = string.Format(" (Quý {0} năm {1})", Report.Properties["M_QUY"], Report.Properties["M_NAM"]);
                    }
                    else
                    {
                        item = string.Format(" (Quarter {0} Year {1})", Report.Properties["M_QUY"], Report.Properties["M_NAM"]);
                    }
                    DKL_VIE =  string.Format("Quý: {0}", Report.Properties["M_QUY"]) + " năm: " + string.Format("{0}", Report.Properties["M_NAM"]);
                    DKL_ENG =  string.Format("Quarter: {0}", Report.Properties["M_QUY"]) + " Year: " + string.Format("{0}", Report.Properties["M_NAM"]);
                    break;
                case "10":
                    if (StartupBase.M_LAN == "V")
                    {
                        item = string.Format(" (Năm {0})", Report.Properties["M_NAM"]);
                    }
                    else
                    {
                        item = string.Format(" (Year {0})", Report.Properties["M_NAM"]);
                    }

                    DKL_VIE = string.Format("Năm: {0}", Report.Properties["M_NAM"]);
                    DKL_ENG = string.Format("Year: {0}", Report.Properties["M_NAM"]);
                    break;
                // An unknown type clears both captions and returns before any title handling, so
                // the window title is left as it was.
                default:
                    DKL_VIE = "";
                    DKL_ENG = "";
                    return;
            }

            // Report.Properties keeps two entries per language: TITLE_<id> holds the base title
            // without a suffix, and TITLE_<id>NEW_VALUE holds the last title this method set.
            string title = (string)Report.Properties["TITLE_" + win.LanguageID];

            if (string.IsNullOrEmpty(title))
            {
                title = win.Title.Trim();
                Report.Properties["TITLE_" + win.LanguageID] = SysFunc.Cat_Dau(title);
            }
            else
            {
                // If the window title still equals the last value set here, the stored base is
                // reused so suffixes do not pile up. For example, "Report (Year N)" becomes
                // "Report (Year M)", not "Report (Year N) (Year M)". A title changed elsewhere
                // becomes the new base.
                string title_old = (string)Report.Properties["TITLE_" + win.LanguageID + "NEW_VALUE"];
                string windowsTitle = win.Title.Trim();
                if (windowsTitle != title_old)
                    title = windowsTitle;

                Report.Properties["TITLE_" + win.LanguageID] = SysFunc.Cat_Dau(title);
            }

            // The suffix is added to the base, and the result passes through Cat_Dau before being
            // stored and shown.
            title += item;
            title = SysFunc.Cat_Dau(title);

            Report.Properties["TITLE_" + win.LanguageID + "NEW_VALUE"] = title;
            win.Title = title;
        }

        #endregion

        /// <summary>
        /// Skipped in the designer. At run time it may show the hidden window, then applies the
        /// group-area option.
        /// </summary>
        public static void LoadedBrowse(XamDataGrid oBrowse)
        {
            if (DesignerProperties.GetIsInDesignMode(oBrowse))
                return;

            // ShowHiddenWin checks _vgroup, which SetVisibleGroup fills afterwards, so the hidden
            // window can appear only once the option has already been read as "1".
            ShowHiddenWin();
            SetVisibleGroup(oBrowse);
        }

        /// <summary>
        /// Reads M_VISIBLE_GROUP once. Only "0" collapses the group-by area; any other value leaves
        /// the grid setting unchanged.
        /// </summary>
        static void SetVisibleGroup(XamDataGrid oBrowse)
        {
            //0.Hide grouped columns	1.Show grouped columns
            if (_vgroup == "")
                _vgroup = StartupBase.SysObj.GetOption("M_VISIBLE_GROUP").ToString().Trim();

            if (_vgroup == "0")
                oBrowse.IsGroupByAreaExpanded = false;
        }

        /// <summary>
        /// Reads M_LOAD_FRAME_TYPE into _ftype once. The window below is shown only when _vgroup is
        /// "1".
        /// </summary>
        static void ShowHiddenWin()
        {
            if (_ftype == "")
                _ftype = StartupBase.SysObj.GetSysVar("M_LOAD_FRAME_TYPE").ToString().Trim();

            if (_vgroup != "1")
                return;

            // A zero-sized window placed off screen, so it is not visible while it exists.
            Window w1 = new Window();
            w1.Width = 0;
            w1.Height = 0;
            w1.Left = -1000;
            w1.Top = -1000;
            // Closing is queued at Background priority from Loaded, so the window finishes loading
            // before it closes.
            w1.Loaded += (sender, e) => w1.Dispatcher.BeginInvoke(DispatcherPriority.Background,new Action(() =>
            {
                w1.Close();
            }));
            // ShowDialog blocks the caller until the queued Close runs, while still pumping
            // dispatcher messages.
            w1.ShowDialog();
        }

        #endregion

        #region Event

        #endregion

        #endregion

        #region Code Fields

        /// <summary>
        /// Loaded from dmtcn on first access and cached for the life of the process. A duplicate
        /// column_name after trimming makes Dictionary.Add throw, and the field is left partly
        /// filled.
        /// </summary>
        static Dictionary<string, string> CodeFields
        {
            get
            {
                if (_codefields == null)
                {
                    _codefields = new Dictionary<string, string>();
                    DataSet ds = Sql.ExcuteReader(new SqlCommand("SELECT * FROM dmtcn ORDER BY column_name"));
                    foreach (DataRow r in ds.Tables[0].Rows)
                        _codefields.Add(r["column_name"].ToString().Trim(), r["ma_dm"].ToString().Trim());
                }

                return _codefields;
            }
        }

        public static bool IsCodeField(string field)
        {
            // ExceptionFields is checked first, so a listed name is never a code field, even when
            // dmtcn or ExtendFields contain it.
            if (ExceptionFields.Any(x => x.Key == field))
                return false;
            if (CodeFields.Any(x => x.Key == field))
                return true;
            if (ExtendFields.Any(x => x.Key == field))
                return true;
            return false;
        }

        /// <summary>
        /// Maps a column to its DmdmInfo row. ExtendFields overrides dmtcn, ExceptionFields returns
        /// null, and a column with no ma_dm also returns null.
        /// </summary>
        static DataRow GetDmDrillDown(string column)
        {
            string ma_dm = "";

            var s = CodeFields.FirstOrDefault(x => x.Key == column);
            if (!string.IsNullOrEmpty(s.Value))
                ma_dm = s.Value;

            // A blank value in ExtendFields does not clear a ma_dm already found in dmtcn.
            s = ExtendFields.FirstOrDefault(x => x.Key == column);
            if (!string.IsNullOrEmpty(s.Value))
                ma_dm = s.Value;

            if (ExceptionFields.Any(x => x.Key == column))
                return null;

            if (string.IsNullOrEmpty(ma_dm))
                return null;

            // Only the first matching DmdmInfo row is used. The ma_dm value is inserted into the
            // filter expression inside single quotes.
            DataRow[] rows = StartupBase.SysObj.DmdmInfo.Select("ma_dm = '" + ma_dm + "'");

            if (rows.Any())
                return rows[0];

            return null;
        }

        #endregion

        #region BeginEdit + EndEdit
        /// <summary>
        /// Clears ma_nt, ty_gia and ty_giaf in every row whose ma_nt exactly equals
        /// StartupBase.M_MA_NT0. A null view or a table without ma_nt is left unchanged.
        /// </summary>
        public static void UpdateVisibleMaNt0(DataView dv)
        {
            if (dv == null)
                return;

            //Ẩn cột ma_nt = M_MA_NT0
            DataTable tbl = dv.Table;
            if (!tbl.Columns.Contains("ma_nt"))
                return;
            // The exchange-rate columns are optional. Each one is cleared only when the table has
            // it.
            bool exTy_gia = tbl.Columns.Contains("ty_gia");
            bool exTy_giaf = tbl.Columns.Contains("ty_giaf");

            foreach (DataRow r in tbl.Rows)
            {
                // The comparison is exact and untrimmed, so a padded value such as "VND " does not
                // match "VND".
                if (r["ma_nt"].ToString() != StartupBase.M_MA_NT0)
                    continue;
                if (exTy_gia)
                    r["ty_gia"] = DBNull.Value;
                if (exTy_giaf)
                    r["ty_giaf"] = DBNull.Value;
                r["ma_nt"] = DBNull.Value;
            }

            // AcceptChanges turns the cleared values into the rows' original state, so they do not
            // show up as pending edits.
            tbl.AcceptChanges();
        }

        /// <summary>
        /// Walks up the visual tree one parent at a time and returns the first CellValuePresenter,
        /// which may be the starting object. It returns null when the root is reached without
        /// finding one.
        /// </summary>
        static public DependencyObject FindAncestor(DependencyObject obj)
        {
            if (obj is CellValuePresenter)
                return obj;

            var parentObject = VisualTreeHelper.GetParent(obj);
            if (parentObject == null) return null;
            return FindAncestor(parentObject);
        }

        #region Validating
        #endregion

        #region Validated
        #endregion

        #endregion
        /// <summary>
        /// Show History..
        /// </summary>
        /// <param name="framebrowse"></param>
        public static void ShowHistory(SM.FrameBrowse.FrameBrowse framebrowse)
        {            
            // Any exception, including a missing ma_dm entry, is swallowed and the call does
            // nothing.
            try
            {
                if (framebrowse == null || framebrowse.Listinfo == null)
                    return;

                // The ma_dm value of the frame's list info is passed as the key of the log browse.
                string ma_ct = framebrowse.Listinfo["ma_dm"].ToString();               
                Dmlog.ShowBrowse(ma_ct);
            }
            catch (Exception)
            { }

        }


        /// <summary>
        /// Synchronizes SMFeedBack.exe, then starts it with the current menu id only if the
        /// registration check below passes.
        /// </summary>
        public static void CallFeedback()
        {
            
            StartupBase.SysObj.SynchroFile(".", "SMFeedBack.exe");
            DataTable tbl = StartupBase.SysObj.GetRegInfo();

            // The check reads row 12, column 1 of the registration table and compares it
            // case-insensitively with "true". A null table shows the message instead.
            if (tbl!=null && tbl.Rows[12][1].ToString().ToLower().Equals("true"))
            {
                string[] parameters = new string[] { StartupBase.Menu_Id };
                // The module receives one parameter, StartupBase.Menu_Id, and is started from
                // Env.AppPath with the fixed name and SysObj.
                SysFunc.CallModule("SMFeedBack.exe", parameters, Env.AppPath, "ZalnoVel86", StartupBase.SysObj);
            }
            else
                ExMessageBox.Show(-501,"Chương trình chưa được cấp bản quyền sử dụng!", MessageBoxButton.OK,MessageBoxImage.Information);
            
        }
    }
}
