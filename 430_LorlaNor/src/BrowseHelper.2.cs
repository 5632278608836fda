/*
 * Provides the shared static logic behind the browse grids: link-looking cell styles, drill-down
 * from a clicked cell to a voucher or a category module, report titles with filter captions, and
 * small grid utilities. DrillDown runs on the grid's dispatcher and picks a path from the column
 * name and the row's ma_ct. Each path ends in SysFunc.EditVoucherFromBrowse or in a reflected
 * module call through DrillDownCode or DrillDownCodeBy. Loaded modules are cached in lstModule and
 * the dmtcn category map is read once into CodeFields. SetTitle fills DKL_VIE and DKL_ENG, which
 * InitQuickReportArgs later uses as fallback captions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using LordeVik;
using SmDefine;
using SmDefine.ConstLang;
using SmErrorLib;
using SmReport;
using SmGeneral;
using LorlaNor.SM.FrameBrowse;
using LorlaNor.SM.SMFormBrowse;
using LorlaNor.SM.SMFormBrowse1;
using LorlaNor.SM.SMFormBrowse2;
using LorlaNor.SM.SMFormBrowseHDDT;
using LorlaNor.SM.SMFormBrowseHDDT2;
using LorlaNor.SM.SMFrameBrowse;
using JalroTra;
using SmReport.ConstLang;
using SysLib;

namespace LorlaNor
{
    /// <summary>
    /// Every member is static, so cached styles, option values, category maps and loaded modules
    /// are shared by all browse windows in the process.
    /// </summary>
    public class BrowseHelper
    {
        /// <summary>
        /// Filter captions for the report header. SetTitle overwrites both for each title type it
        /// recognises and clears both for any other type. InitQuickReportArgs uses them only when
        /// the quick report's own Dkloc/Dkloc2 properties are empty.
        /// </summary>
        public static string DKL_VIE = "";
        public static string DKL_ENG = "";

        /// <summary>
        /// Style for code columns: it replaces the XamTextEditor template with a bare TextBlock
        /// that shows the editor's Value. When DrillDownType is "1" the text is blue and underlined
        /// and the cursor turns to a hand on hover. The style is built once, so a later change of
        /// DrillDownType does not affect a style already handed out.
        /// </summary>
        public static Style LinkCellStyle
        {
            get
            {
                // Each caller gets this same cached Style instance.
                if (_codecellstyle != null) return _codecellstyle;

                var ct = new ControlTemplate(typeof(XamTextEditor));
                var g = new FrameworkElementFactory(typeof(TextBlock));
                // TemplatedParent binds to the XamTextEditor the template is applied to, so the
                // TextBlock shows the cell's Value untrimmed.
                g.SetBinding(TextBlock.TextProperty, new BindingEx("Value") { RelativeSource = RelativeSource.TemplatedParent });
                ct.VisualTree = g;

                _codecellstyle = new Style(typeof(XamTextEditor));
                _codecellstyle.Setters.Add(new Setter(Control.TemplateProperty, ct));


                // g is already the template's VisualTree, but it can still take values here
                // because the factory is sealed only when the template is first used.
                if (DrillDownType == "1")
                {
                    g.SetValue(TextBlock.TextDecorationsProperty, TextDecorations.Underline);
                    g.SetValue(TextBlock.ForegroundProperty, Brushes.Blue);

                    // Tạo trigger để đổi Cursor khi Mouse nằm trên
                    var trg = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
                    trg.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Hand));
                    _codecellstyle.Triggers.Add(trg);
                }

                return _codecellstyle;
            }
        }

        /// <summary>
        /// Same construction as LinkCellStyle, with two differences: the text passes through
        /// TrimConverter and the editor is right-aligned. It has its own cache, _vccellstyle, and
        /// follows the same DrillDownType "1" rule for the link look.
        /// </summary>
        public static Style LinkVcCellStyle
        {
            get
            {
                if (_vccellstyle != null) return _vccellstyle;

                var ct = new ControlTemplate(typeof(XamTextEditor));
                var g = new FrameworkElementFactory(typeof(TextBlock));
                g.SetBinding(TextBlock.TextProperty, new BindingEx("Value") { RelativeSource = RelativeSource.TemplatedParent, Converter = new TrimConverter() });
                ct.VisualTree = g;

                _vccellstyle = new Style(typeof(XamTextEditor));
                _vccellstyle.Setters.Add(new Setter(Control.TemplateProperty, ct));
                _vccellstyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right));

                if (DrillDownType == "1")
                {
                    g.SetValue(TextBlock.TextDecorationsProperty, TextDecorations.Underline);
                    g.SetValue(TextBlock.ForegroundProperty, Brushes.Blue);

                    // Tạo trigger để đổi Cursor khi Mouse nằm trên
                    var trg = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
                    trg.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Hand));
                    _vccellstyle.Triggers.Add(trg);
                }
                return _vccellstyle;
            }
        }

        /// <summary>
        /// Builds a new style on every call and stores the latest one in _padcellstyle. A
        /// horizontal StackPanel holds an optional prefix TextBlock followed by the trimmed Value.
        /// The prefix binds to the templated editor's DataContext through PaddingConverter, with
        /// fieldname as the converter parameter. Only the value TextBlock gets the link look under
        /// DrillDownType "1".
        /// </summary>
        public static Style GetLinkPadCellStyle(string fieldname)
        {
            var ct = new ControlTemplate(typeof(XamTextEditor));
            var stId = new FrameworkElementFactory(typeof(StackPanel));
            stId.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            
            var g = new FrameworkElementFactory(typeof(TextBlock));
            g.SetBinding(TextBlock.TextProperty, new BindingEx("Value") { RelativeSource = RelativeSource.TemplatedParent, Converter = new TrimConverter() });
            ct.VisualTree = stId;
            
            // With an empty fieldname no prefix is added. Because the prefix is appended first, it
            // sits to the left of the value.
            if (fieldname != "")
            {
                var g1 = new FrameworkElementFactory(typeof(TextBlock));
                g1.SetBinding(TextBlock.TextProperty, new Binding("DataContext")
                                                         {
                                                             RelativeSource = RelativeSource.TemplatedParent,
                                                             Converter = new PaddingConverter(),
                                                             ConverterParameter = fieldname
                                                         });
                stId.AppendChild(g1);
            }
            stId.AppendChild(g);

            _padcellstyle = new Style(typeof(XamTextEditor));
            _padcellstyle.Setters.Add(new Setter(Control.TemplateProperty, ct));

            if (DrillDownType == "1")
            {
                g.SetValue(TextBlock.TextDecorationsProperty, TextDecorations.Underline);
                g.SetValue(TextBlock.ForegroundProperty, Brushes.Blue);

                // Tạo trigger để đổi Cursor khi Mouse nằm trên
                var trg = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
                trg.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Hand));
                _padcellstyle.Triggers.Add(trg);
            }

            return _padcellstyle;
        }

        /// <summary>
        /// Compares the full type name as text, so only these four exact types match and derived
        /// types return false. The text form also lets the check include TextBoxView, a WPF type
        /// that is not public and so cannot be named with typeof.
        /// </summary>
        public static bool IsDrilDownControl(Type type)
        {
            var tp = type.ToString();

            if (tp == "System.Windows.Controls.TextBlock") return true;
            if (tp == "System.Windows.Controls.TextBox") return true;
            if (tp == "System.Windows.Controls.TextBoxView") return true;
            if (tp == "Infragistics.Windows.Editors.XamTextEditor") return true;

            return false;
        }

        #region >> Drilldown Voucher_Dynamic <<
        /// <summary>
        /// Caches for the cell styles above; null means the style has not been built yet.
        /// </summary>
        private static Style _codecellstyle = null;
        private static Style _vccellstyle = null;
        private static Style _padcellstyle = null;

        /// <summary>
        /// Column names that DrillDown treats as voucher numbers. The list is built on first access
        /// and the same instance is returned after that, so adding to it changes the rule for every
        /// caller.
        /// </summary>
        private static List<string> _fieldVcno = null;
        internal static List<string> FieldVcno
        {
            get
            {
                if (_fieldVcno != null) return _fieldVcno;

                _fieldVcno = new List<string>();
                _fieldVcno.AddRange(new[] { "so_ct", "so_ct0", "so_ct1", "so_ct2", "so_ct_nhap", "so_ct_xuat", "so_ct_thu", "so_ct_chi", "so_ct_trim", "so_ct_goc" });
                return _fieldVcno;
            }
        }

        private static List<string> _fieldVcnoEx = null;
        internal static List<string> FieldVcnoEx
        {
            get
            {
                if (_fieldVcnoEx != null) return _fieldVcnoEx;

                _fieldVcnoEx = new List<string>();
                _fieldVcnoEx.AddRange(new[] { "ma_hd", "ma_hdm" });
                return _fieldVcnoEx;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match: "so_ct_thu" is true, while "SO_CT" and "so_ct " are false.
        /// </summary>
        public static bool IsVcNo(string column)
        {
            return FieldVcno.Any(x => x == column);
        }

        /// <summary>
        /// A table allows voucher drill-down only when it has ma_ct, at least one FieldVcno column,
        /// ngay_ct, and stt_rec or stt_rec_pn. Example: columns ma_ct, so_ct1, ngay_ct and
        /// stt_rec_pn pass; the same set without ngay_ct fails.
        /// </summary>
        public static bool CanDrillDown(DataTable tbl)
        {
            if (!tbl.Columns.Contains("ma_ct")) return false;

            // Any one of the FieldVcno names is enough.
            if (!FieldVcno.Any(x => tbl.Columns.Contains(x))) return false;
            if (!tbl.Columns.Contains("ngay_ct")) return false;

            if (!tbl.Columns.Contains("stt_rec") && !tbl.Columns.Contains("stt_rec_pn")) return false;

            return true;
        }

        /// <summary>
        /// Entry point for a drill-down click. The work is queued at Background priority, so it
        /// runs after the grid has finished setting ActiveCell and ActiveRecord for the click.
        /// Voucher-number columns take the voucher path. so_hdb, so_lsx, ma_hdm(_me) and ma_hd(_me)
        /// look the record up by its number, and every other column goes to DrillDownCode.
        /// </summary>
        public static void DrillDown(XamDataGrid browse)
        {
            browse.Dispatcher.BeginInvoke(new Action(() =>
            {
                var cell = browse.ActiveCell;
                if (cell == null) return;

                var dr = cell.Record.DataItem as DataRowView;
                var column = cell.Field.Name;

                var dataRec = browse.ActiveRecord as DataRecord;
                var drv = dataRec.DataItem as DataRowView;
                // A row that is not backed by a DataRowView ends the drill-down here.
                if (drv == null) return;

                var stt_rec = "";
                var ma_ct = "";
                // ma_ct stays empty when the table has no ma_ct column, which sends voucher-number
                // columns to the default DrillDownVoucher branch.
                if (drv.Row.Table.Columns.Contains("ma_ct")) ma_ct = drv["ma_ct"].ToString();

                if (IsVcNo(column))
                {
                    switch (ma_ct)
                    {
                        // For these three types the key is stt_rec. It is passed to the category
                        // module registered for the field so_ct_<lower-case ma_ct>; for example,
                        // ma_ct "HD0" gives the field so_ct_hd0.
                        case "CMO":
                        case "HD0":
                        case "PN0":
                            if (!drv.Row.Table.Columns.Contains("stt_rec")) return;
                            stt_rec = drv["stt_rec"].ToString().Trim();
                            string fieldName = string.Format("so_ct_{0}", ma_ct.ToLower());
                            // Tạo điều kiện
                            string so_ct = stt_rec;
                            // HD0 and PN0 add a suffix to the key: stt_rec "A123" becomes "A123;B"
                            // for HD0 and "A123;A" for PN0. CMO passes stt_rec unchanged.
                            switch (ma_ct)
                            {
                                case "HD0":
                                    so_ct = stt_rec + ";B";
                                    break;
                                case "PN0":
                                    so_ct = stt_rec + ";A";
                                    break;
                            }
                            DrillDownCodeBy(fieldName, so_ct);
                            break;

                        default:
                            DrillDownVoucher(browse);
                            break;
                    }
                    // Voucher-number columns never reach the lookups by number below.
                    return;
                }

                // ma_dvcs limits the lookup by number to the row's unit when the clicked record
                // has that column; an empty value means no unit filter.
                string ma_dvcs = "";
                if (dr != null && dr.DataView.Table.Columns.Contains("ma_dvcs"))
                    ma_dvcs = dr["ma_dvcs"].ToString().Trim();

                switch (column)
                {
                    // The so_hdb number is looked up under ma_ct "HDA", or under "HD1" when the
                    // row's own ma_ct is "HD4".
                    case "so_hdb":
                        ma_ct = "HDA";
                        if (dr != null && dr.DataView.Table.Columns.Contains("ma_ct"))
                            if (dr["ma_ct"].ToString() == "HD4") ma_ct = "HD1";
                        // GetStt_Rec_By_Value can replace ma_ct with the code stored on the record
                        // it finds, so the voucher opens with the found record's own type.
                        stt_rec = GetStt_Rec_By_Value(ref ma_ct, cell.Value.ToString(), ma_dvcs);
                        break;
                    case "so_lsx":
                        ma_ct = "LSX";
                        stt_rec = GetStt_Rec_By_Value(ref ma_ct, cell.Value.ToString(), ma_dvcs);
                        break;
                    case "ma_hdm":
                    case "ma_hdm_me":
                        ma_ct = "HDM";
                        stt_rec = GetStt_Rec_By_Value(ref ma_ct, cell.Value.ToString(), ma_dvcs);
                        break;
                    case "ma_hd":
                    case "ma_hd_me":
                        ma_ct = "HDB";
                        stt_rec = GetStt_Rec_By_Value(ref ma_ct, cell.Value.ToString(), ma_dvcs);
                        break;
                    // Any other column is handled as a code column through the category-module
                    // path.
                    default:
                        DrillDownCode(browse);
                        return;
                }
                // Nothing opens when the lookup returns no record.
                if (stt_rec != "") SysFunc.EditVoucherFromBrowse(ma_ct, stt_rec, StartupBase.SysObj.M_ProcessName);

            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Two-step lookup. First it reads from dmct, for the given ma_ct, a SQL text built around
        /// that type's m_phdbf table. Then it runs that text to find the record whose trimmed so_ct
        /// equals the trimmed value. It returns that record's stt_rec and writes its ma_ct back
        /// through ref. It returns "" and leaves ma_ct untouched when dmct has no row, when the
        /// built text is empty, or when nothing matches.
        /// </summary>
        private static string GetStt_Rec_By_Value(ref string ma_ct, string value, string ma_dvcs)
        {
            // This first query returns a string, not rows. If m_phdbf is T, the scalar result is
            // "SELECT stt_rec, ma_ct FROM [T] WHERE LTRIM(RTRIM(so_ct)) = @so_ct", plus " AND
            // ma_dvcs = @ma_dvcs" when ma_dvcs is not empty.
            var sql = "SELECT 'SELECT stt_rec, ma_ct FROM [' + m_phdbf + '] WHERE LTRIM(RTRIM(so_ct)) = @so_ct";
            if (ma_dvcs != "") sql += " AND ma_dvcs = @ma_dvcs";
            sql += "' FROM dmct WHERE ma_ct = @ma_ct";

            var cmd = new SqlCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("@so_ct", value.Trim());
            // All three parameters are bound once and stay on the command for the second query,
            // which uses only @so_ct and, when present, @ma_dvcs.
            cmd.Parameters.AddWithValue("@ma_dvcs", ma_dvcs ?? "");
            cmd.Parameters.AddWithValue("@ma_ct", ma_ct ?? "");
            var result = StartupBase.SysObj.ExcuteScalar(cmd);
            if (result == null || result == DBNull.Value) return "";

            // The same command object is reused so the generated text runs with the parameter
            // values already bound.
            cmd.CommandText = result.ToString().Trim();
            if (cmd.CommandText == "") return "";
            var ds = Sql.ExcuteReader(cmd);

            // When several records share the number, only the first row returned is used.
            if (ds.Tables[0].Rows.Count == 0) return "";

            var r = ds.Tables[0].Rows[0];
            var stt_rec = r[0].ToString().Trim();
            var sMa_ct = r[1].ToString().Trim();
            ma_ct = sMa_ct;
            return stt_rec;
        }

        /// <summary>
        /// Drilldown theo cột có Field là kicxh thước và column trỏ CategoryLookup
        /// </summary>
        /// <param name="browse"></param>
        public static void DrillDownCode(XamDataGrid browse)
        {
            // Uses the active cell's current value; nothing happens when no cell is active.
            var cell = browse.ActiveCell;
            if (cell == null) return;

            DrillDownCode(browse, cell.Value);

        }

        /// <summary>
        /// Drilldown theo cột có Field là kicxh thước và column trỏ CategoryLookup
        /// </summary>
        /// <param name="browse">FrameBrowse</param>
        /// <param name="value"></param>
        public static void DrillDownCode(XamDataGrid browse, object value)
        {
            // Drill-down works only on a BasicGridView with AllowDrillDown set; any other
            // XamDataGrid is ignored.
            if (!(browse is BasicGridView) || !(browse as BasicGridView).AllowDrillDown)
                return;

            var cell = browse.ActiveCell;
            if (cell == null) return;
            // A blank or all-whitespace value is not drilled into.
            if (value.ToString().Trim() == "") return;

            // The overload below returns early when no presenter is found for the cell.
            var prensenter = CellValuePresenter.FromCell(cell);
            DrillDownCode(browse, value, prensenter);
        }

        /// <summary>
        /// Drilldown theo cột có Field là kicxh thước và column trỏ CategoryLookup
        /// </summary>
        /// <param name="browse">FrameBrowse</param>
        /// <param name="prensenter">CellValuePresenter</param>
        public static void DrillDownCode(XamDataGrid browse, object value, CellValuePresenter prensenter)
        {
            // Resolves the category module for the presenter's column and calls it with the value.
            // It first looks in the lstModule cache by lower-cased column. Otherwise it reads the
            // category row from GetDmDrillDown, whose f2 field holds the assembly file, type name
            // and method name separated by semicolons. The assembly is then loaded, the type is
            // instantiated once, and the result is cached, so later clicks reuse the same object.
            if (!(browse is BasicGridView) || !(browse as BasicGridView).AllowDrillDown)
                return;

            if (prensenter == null) return;
            if (value.ToString().Trim() == "") return;

            var column = prensenter.Field.Name.Trim();
            // This is an exact type check, so cells shown by any other editor type stop here.
            if (!prensenter.Editor.GetType().Equals(typeof(XamTextEditor))) return;

            // The key is trimmed and lower-cased, so "Ma_KH" and "ma_kh" share one cache entry,
            // while GetDmDrillDown gets the column in its original case.
            var modules = lstModule.Where(p => (p.key == column.Trim().ToLower())).ToArray();
            if (modules.Length == 0)
            {
                var dr = GetDmDrillDown(column);
                if (dr == null) return;

                var infoTable = StartupBase.SysObj.DmdmInfo.Clone();
                infoTable.Rows.Add(dr.ItemArray);
                // Example: f2 "Mod.dll;Ns.Form;Run" gives the file Mod.dll, the type Ns.Form and
                // the method Run. An empty first part means no module is registered, so modules
                // stays empty and the method returns.
                var strInfor = dr["f2"].ToString().Split(';');
                if (!string.IsNullOrEmpty(strInfor[0]))
                {
                    // SynchroFile receives the file name before Assembly.LoadFile reads that file
                    // from SysFunc.AppPath.
                    StartupBase.SysObj.SynchroFile(".", strInfor[0].Trim());

                    // LoadFile needs an absolute path, so AppPath must already end with a
                    // separator for this concatenation to form one.
                    var refmodule = Assembly.LoadFile(SysFunc.AppPath + strInfor[0]);
                    Type t = refmodule.GetType(strInfor[1]);
                    MethodInfo theMethod = t.GetMethod(strInfor[2]);
                    var obj = Activator.CreateInstance(t);

                    var m = new Module();
                    m.key = column.ToLower();
                    m.refmodule = refmodule;
                    m.t = t;
                    m.theMethod = theMethod;
                    m.obj = obj;
                    lstModule.Add(m);
                    // The cache is queried again so modules now holds the entry just added.
                    modules = lstModule.Where(p => (p.key == column.Trim().ToLower())).ToArray();
                }
            }

            if (modules.Length <= 0) return;

            // The grid must be bound to a DataView, because the source table's columns are checked
            // below.
            var data = prensenter.Record.DataPresenter.DataSource as DataView;
            if (data == null) return;

            var record = prensenter.Record as DataRecord;
            var drv = record.DataItem as DataRowView;
            var svalue = value.ToString().Trim();
            // For ma_gd, when the module's full type name starts with SMDMGD in any casing, the
            // module receives "<ma_ct>;<value>". For example, ma_ct "PC1" and value "01" give
            // "PC1;01". A table without ma_ct is not drilled.
            if (modules[0].key.Equals("ma_gd") && modules[0].obj.GetType().ToString().ToUpper().StartsWith("SMDMGD"))
            {
                if (!data.Table.Columns.Contains("ma_ct")) return;
                var ma_ct = drv["ma_ct"].ToString();
                svalue = string.Format("{0};{1}", ma_ct, value.ToString().Trim());
            }

            // The type_link key opens the row's link_tra_cuu value in the default browser instead
            // of calling the module. Nothing happens unless the value parses as an absolute http
            // or https URI.
            if (modules[0].key.Equals("type_link"))
            {
                var rowid = prensenter.Record.DataItemIndex;
                // The link is read from the clicked cell's own record, so sorting or grouping
                // does not change which row is used.
                var link = (record.Cells["link_tra_cuu"].Value).ToString().Trim();
                Uri uri;
                if (!Uri.TryCreate(link, UriKind.Absolute, out uri)) return;
                if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) return;
                System.Diagnostics.Process.Start(uri.AbsoluteUri);
                return;
            }

            // Module arguments: the system object, ActionTask.Open and the trimmed value.
            var o = new object[] { StartupBase.SysObj, ActionTask.Open, svalue };
            SysFunc.CallModule(modules[0], o);
        }


        /// <summary>
        /// Drilldown theo cột có Field là kicxh thước và column trỏ CategoryLookup
        /// </summary>
        /// <param name="fieldname"></param>
        /// <param name="value"></param>
        public static void DrillDownCodeBy(string fieldname, string value)
        {
            // Same module resolution and caching as DrillDownCode, but keyed by a given field name
            // instead of a grid cell. It skips the AllowDrillDown, editor and blank-value checks.
            // DrillDown uses it for CMO, HD0 and PN0 voucher numbers.
            var modules = lstModule.Where(p => (p.key == fieldname.Trim().ToLower())).ToArray();
            if (modules.Length == 0)
            {
                var dr = GetDmDrillDown(fieldname);
                if (dr == null) return;

                var infoTable = StartupBase.SysObj.DmdmInfo.Clone();
                infoTable.Rows.Add(dr.ItemArray);
                var strInfor = dr["f2"].ToString().Split(';');
                if (!string.IsNullOrEmpty(strInfor[0]))
                {
                    StartupBase.SysObj.SynchroFile(".", strInfor[0].Trim());

                    var refmodule = Assembly.LoadFile(SysFunc.AppPath + strInfor[0]);
                    Type t = refmodule.GetType(strInfor[1]);
                    MethodInfo theMethod = t.GetMethod(strInfor[2]);
                    var obj = Activator.CreateInstance(t);

                    var m = new Module();
                    m.key = fieldname.ToLower();
                    m.refmodule = refmodule;
                    m.t = t;
                    m.theMethod = theMethod;
                    m.obj = obj;
                    lstModule.Add(m);
                    modules = lstModule.Where(p => (p.key == fieldname.Trim().ToLower())).ToArray();
                }
            }

            if (modules.Length > 0)
            {
                var svalue = value.ToString().Trim();

                var o = new object[] { StartupBase.SysObj, ActionTask.Open, svalue };
                SysFunc.CallModule(modules[0], o);
            }
        }

        /// <summary>
        /// Drilldown theo form khác để xem chứng từ chi tiết
        /// </summary>
        /// <param name="browse">FrameBrowse</param>
        public static void DrillDownVoucher(XamDataGrid browse)
        {
            // Opens the voucher behind the active row. The row's table must pass CanDrillDown, and
            // the key comes from stt_rec_pn, stt_rec or stt_rec_goc depending on ma_ct and the
            // clicked column.
            if (!(browse is BasicGridView) || !(browse as BasicGridView).AllowDrillDown) return;
            var cell = browse.ActiveCell;
            var rec = browse.ActiveRecord as DataRecord;
            // A record that is not a DataRecord, such as a group-by row, stops here, and so does a
            // negative index.
            if ((rec == null) || (rec.Index < 0)) return;
            if (cell == null && rec != null)
            {
                // With no active cell, the record's so_ct cell stands in, but only if the first
                // field layout has a so_ct field.
                if (browse.FieldLayouts[0].Fields.Any(x => x.Name == "so_ct"))
                    cell = rec.Cells["so_ct"];
            }
            if (cell == null) return;

            var column = cell.Field.Name.Trim();
            if (cell.Value.ToString().Trim() == "") return;

            var data = rec.DataPresenter.DataSource as DataView;
            if (data == null) return;
            if (!CanDrillDown(data.Table)) return;

            var drv = rec.DataItem as DataRowView;
            var ma_ct = drv["ma_ct"].ToString();
            // A click on so_ct_goc opens the source voucher: its type comes from ma_ct_goc when
            // that column exists, and its key from stt_rec_goc below.
            if (column == "so_ct_goc" && data.Table.Columns.Contains("ma_ct_goc"))
                ma_ct = drv["ma_ct_goc"].ToString().Trim();

            // stt_rec_pn takes priority when ma_ct is one of SysFunc.Ma_ct_pn. When it is blank or
            // absent, the key falls back to stt_rec.
            var stt_rec = "";
            // Trường hợp kiểm tra lại là PN gọi từ HDM nên có 2 stt_rec
            if (data.Table.Columns.Contains("stt_rec_pn")
                && SysFunc.Ma_ct_pn.Any(x => x == ma_ct))
                stt_rec = drv["stt_rec_pn"].ToString().Trim();

            // Without a stt_rec column the method ends here, even if stt_rec_pn existed but was
            // blank.
            if (stt_rec == "")
            {
                if (!data.Table.Columns.Contains("stt_rec")) return;
                stt_rec = drv["stt_rec"].ToString().Trim();
                if (column == "so_ct_goc" && data.Table.Columns.Contains("stt_rec_goc"))
                    stt_rec = drv["stt_rec_goc"].ToString().Trim();
            }

            if (stt_rec != "")
            {
                SysFunc.EditVoucherFromBrowse(ma_ct, stt_rec, StartupBase.SysObj.M_ProcessName);
            }
        }
        #endregion

        #region >> LinkBrw and LinkBC <<
        /// <summary>
        /// Cache for the M_DD_LINK_CK option. It is public, so assigning "" forces a fresh read on
        /// the next access.
        /// </summary>
        public static string _ddt = "";
        /// <summary>
        /// Returns "" while StartupBase.SysObj is null and tries again on the next call. A
        /// non-empty value is kept for the life of the process, while an option whose trimmed value
        /// is empty is read again on every access.
        /// </summary>
        public static string DrillDownType
        {
            get
            {
                if (_ddt == "" && StartupBase.SysObj != null)
                    _ddt = StartupBase.SysObj.GetOption("M_DD_LINK_CK").ToString().Trim();
                return _ddt;
            }
        }

        /// <summary>
        /// Cache for M_BRW_MAXIMIZE. IsMaxBrowser is true only for "1", and it needs
        /// StartupBase.SysObj to be set on first use.
        /// </summary>
        private static string _maxbrw = "";
        private static bool IsMaxBrowser
        {
            get
            {
                if (_maxbrw == "")
                    _maxbrw = StartupBase.SysObj.GetOption("M_BRW_MAXIMIZE").ToString().Trim();
                return (_maxbrw == "1");
            }
        }

        /// <summary>
        /// Finishes opening a browse window by queuing work on its dispatcher. The quick-report
        /// callback, the title and the grid focus are set up at Background priority. The wait form
        /// closes at ApplicationIdle, after that Background work because Background has the higher
        /// priority. When the maximize option is on, a third item maximizes the window, and the
        /// size change at the end runs right away, before any queued item.
        /// </summary>
        public static void ShowBrowse(Window frm)
        {
            // ci is the command row for the current menu id and is captured by the queued
            // callbacks. It may be null: InitQuickReportArgs and the title step both check for
            // that.
            var ci = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);

            frm.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                                       new Action(() =>
                                                      {
                                                          Browse.Wait.Close();
                                                      }));

            frm.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                 new Action(delegate()
                               {
                                   Action theAction = null;

                                   // Runs each time a quick report is built: it fills the title
                                   // and filter values and passes the grid of whichever known
                                   // browse form frm is. For a form type not listed, no browser is
                                   // set.
                                   QuickReport.Register(delegate(object s, QuickReportArgs e)
                                   {
                                       InitQuickReportArgs(e, ci);
                                       if (frm is FrmBrowse2)
                                           e.SetBrowser((frm as FrmBrowse2).oBrowse);
                                       if (frm is LorlaNor.SM.SMFormBrowse.FrmBrowse)
                                           e.SetBrowser((frm as LorlaNor.SM.SMFormBrowse.FrmBrowse).oBrowse);
                                       if (frm is FrmBrowse1)
                                           e.SetBrowser((frm as FrmBrowse1).oBrowse);
                                       if (frm is FrmBrowse3)
                                           e.SetBrowser((frm as FrmBrowse3).oBrowse);
                                       if (frm is LorlaNor.SM.FormBrowseDynamic.FrmBrowse)
                                           e.SetBrowser((frm as LorlaNor.SM.FormBrowseDynamic.FrmBrowse).oBrowse);
                                       if (frm is FrmBrowseHDDT)
                                           e.SetBrowser((frm as FrmBrowseHDDT).oBrowse);
                                       if (frm is FrmBrowseHDDT2)
                                           e.SetBrowser((frm as FrmBrowseHDDT2).oBrowse);
                                       if (frm is FrmFrame)
                                           e.SetBrowser((frm as FrmFrame).oBrowse);
                                   });

                                   // Any exception from titling or focusing is swallowed, so the
                                   // window still opens. A failure part-way skips the remaining
                                   // steps.
                                   try
                                   {
                                       if (ci != null && ci.Table.Columns.Contains("loai_title_bc"))
                                       {
                                           // SetTitle runs now, and the same call is handed to
                                           // Report.Properties.RegisterAction; theAction keeps a
                                           // reference to that delegate.
                                           SetTitle((Form)frm, ci["loai_title_bc"].ToString().Trim());
                                           Report.Properties.RegisterAction(theAction = () => SetTitle((Form)frm, ci["loai_title_bc"].ToString().Trim()));
                                       }

                                       if (frm is FrmBrowse2)
                                           ((frm as FrmBrowse2).oBrowse).Focus();
                                       if (frm is LorlaNor.SM.SMFormBrowse.FrmBrowse)
                                           ((frm as LorlaNor.SM.SMFormBrowse.FrmBrowse).oBrowse).Focus();
                                       if (frm is FrmBrowse1)
                                           ((frm as FrmBrowse1).oBrowse).Focus();
                                       if (frm is FrmBrowse3)
                                           ((frm as FrmBrowse3).oBrowse).Focus();
                                       if (frm is LorlaNor.SM.FormBrowseDynamic.FrmBrowse)
                                           ((frm as LorlaNor.SM.FormBrowseDynamic.FrmBrowse).oBrowse).Focus();
                                       if (frm is FrmBrowseHDDT)
                                           ((frm as FrmBrowseHDDT).oBrowse).Focus();
                                       if (frm is FrmBrowseHDDT2)
                                           ((frm as FrmBrowseHDDT2).oBrowse).Focus();
                                       if (frm is FrmFrame)
                                           ((frm as FrmFrame).oBrowse).Focus();
                                   }
                                   catch (Exception)
                                   { }
                               }));

            // With the maximize option off, the window keeps its own size.
            if (!IsMaxBrowser) return;
            frm.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                frm.WindowState = WindowState.Maximized;
            }));

            // The normal size is saved and the window is first set to the work-area size. Any
            // later state change, including the queued maximize and a later restore, puts Width
            // and Height back to the saved values, so restoring returns to the normal size. The
            // handler stays attached for the window's life.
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
        /// Each value prefers the quick report's own property and falls back only when it is empty:
        /// titles to the command row's bar/bar2 columns, filter captions to DKL_VIE/DKL_ENG. All
        /// four values are upper-cased. The M_KIEU_SO_AM option and every FieldFormatString entry
        /// are passed along as well.
        /// </summary>
        private static void InitQuickReportArgs(QuickReportArgs e, DataRow r)
        {
            var title = QuickReport.Properties["Title"].ToString().Trim();
            var title2 = QuickReport.Properties["Title2"].ToString().Trim();
            var dkloc = QuickReport.Properties["Dkloc"].ToString().Trim();
            var dkloc2 = QuickReport.Properties["Dkloc2"].ToString().Trim();

            // With a null command row, an empty title stays empty.
            if (title == "" && r != null) title = r["bar"].ToString().Trim();
            if (title2 == "" && r != null) title2 = r["bar2"].ToString().Trim();
            if (dkloc == "") dkloc = DKL_VIE.Trim();
            if (dkloc2 == "") dkloc2 = DKL_ENG.Trim();

            e.SetValue("Title", title.ToUpper());
            e.SetValue("Title2", title2.ToUpper());
            e.SetValue("Dkloc", dkloc.ToUpper());
            e.SetValue("Dkloc2", dkloc2.ToUpper());

            e.SetValue("M_KIEU_SO_AM", StartupBase.SysObj.GetOption("M_KIEU_SO_AM").ToString().Trim());

            foreach (var vr in FieldFormatString.GetAll())
            {
                e.SetValue(vr.Key, vr.Value);
            }
        }

        /// <summary>
        /// Appends a period suffix to the window title and sets the DKL captions for types "1" to
        /// "10", using date, month, period, quarter and year values from Report.Properties. The
        /// suffix follows StartupBase.M_LAN, with "V" selecting Vietnamese text, except type "1",
        /// whose numeric form is the same in both languages. Any other type clears both captions
        /// and returns without touching the title.
        /// </summary>
        public static void SetTitle(Form win, string type)
        {
            if (win == null) return;

            // The {0:dd/MM/yyyy} format applies only when these values are DateTime; any other
            // object prints through its own ToString.
            var tungay = Report.Properties["M_NGAY_CT1"];
            var denngay = Report.Properties["M_NGAY_CT2"];

            string temp = "";
            switch (type)
            {
                case "1":// tu ngay den ngay
                    temp = string.Format(" ({0:dd/MM/yyyy} - {1:dd/MM/yyyy})", tungay, denngay);
                    DKL_VIE = string.Format("Từ ngày: {0:dd/MM/yyyy} Đến ngày: {1:dd/MM/yyyy}", tungay, denngay);
                    DKL_ENG = string.Format("From date: {0:dd/MM/yyyy} To date: {1:dd/MM/yyyy}", tungay, denngay);
                    break;

                case "2": // den ngay
                    if (StartupBase.M_LAN == "V")
                        temp = string.Format(" (đến ngày {0:dd/MM/yyyy})", denngay);
                    else
                        temp = string.Format(" (to date {0:dd/MM/yyyy})", denngay);
                    DKL_VIE = string.Format("Đến ngày: {0:dd/MM/yyyy}", denngay);
                    DKL_ENG = string.Format("To date: {0:dd/MM/yyyy}", denngay);
                    break;

                case "3": // thang
                    if (StartupBase.M_LAN == "V")
                        temp = string.Format(" (Tháng {0} năm {1})", Report.Properties["M_THANG"], Report.Properties["M_NAM"]);
                    else
                        temp = string.Format(" (Month {0} Year {1})", Report.Properties["M_THANG"], Report.Properties["M_NAM"]);
                    DKL_VIE = string.Format("Tháng: {0} Năm: {1}", Report.Properties["M_THANG"], Report.Properties["M_NAM"]);
                    DKL_ENG = string.Format("Month: {0} Year: {1}", Report.Properties["M_THANG"], Report.Properties["M_NAM"]);
                    break;

                case "4": // thang den thang
                    if (StartupBase.M_LAN == "V")
                        temp = string.Format(" (Từ tháng {0} đến tháng {1} năm {2})", Report.Properties["M_THANG1"], Report.Properties["M_THANG2"], Report.Properties["M_NAM"]);
                    else
                        temp = string.Format(" (From month {0} to month {1}, year {2})", Report.Properties["M_THANG1"], Report.Properties["M_THANG2"], Report.Properties["M_NAM"]);
                    DKL_VIE = string.Format("Từ tháng: {0} Đến tháng: {1} năm: {2}", Report.Properties["M_THANG1"], Report.Properties["M_THANG2"], Report.Properties["M_NAM"]);
                    DKL_ENG = string.Format("From month: {0} To month: {1}, year: {2}", Report.Properties["M_THANG1"], Report.Properties["M_THANG2"], Report.Properties["M_NAM"]);
                    break;

                case "5": // thang den thang
                    if (StartupBase.M_LAN == "V")
                        temp = string.Format(" (Từ tháng {0} năm {1} đến tháng {2} năm {3})",
                                                        Report.Properties["M_THANG1"], Report.Properties["M_NAM1"],
                                                        Report.Properties["M_THANG2"], Report.Properties["M_NAM2"]);
                    else
                        temp = string.Format(" (From month {0} year {1} to month {2} year {3})",
                                                        Report.Properties["M_THANG1"], Report.Properties["M_NAM1"],
                                                        Report.Properties["M_THANG2"], Report.Properties["M_NAM2"]);

                    DKL_VIE = string.Format("Từ tháng: {0} năm: {1} Đến tháng: {2} năm: {3}",
                                                        Report.Properties["M_THANG1"], Report.Properties["M_NAM1"],
                                                        Report.Properties["M_THANG2"], Report.Properties["M_NAM2"]);
                    DKL_ENG = string.Format("From month: {0} year: {1} To month: {2} year: {3}",
                                                        Report.Properties["M_THANG1"], Report.Properties["M_NAM1"],
                                                        Report.Properties["M_THANG2"], Report.Properties["M_NAM2"]);
                    break;

                case "6": // Ky
                    if (StartupBase.M_LAN == "V")
                        temp = string.Format(" (Kỳ {0} năm {1})", Report.Properties["M_KY"], Report.Properties["M_NAM"]);
                    else
                        temp = string.Format(" (Period {0} year {1})", Report.Properties["M_KY"], Report.Properties["M_NAM"]);
                    DKL_VIE = string.Format("Kỳ: {0} năm: {1}", Report.Properties["M_KY"], Report.Properties["M_NAM"]);
                    DKL_ENG = string.Format("Period: {0} year: {1}", Report.Properties["M_KY"], Report.Properties["M_NAM"]);
                    break;

                case "7": // Ky den ky
                    if (StartupBase.M_LAN == "V")
                        temp = string.Format(" (Từ kỳ {0} đến kỳ {1} năm {2})", Report.Properties["M_KY1"], Report.Properties["M_KY2"], Report.Properties["M_NAM"]);
                    else
                        temp = string.Format(" (From period {0} to period {1}, year {2})", Report.Properties["M_KY1"], Report.Properties["M_KY2"], Report.Properties["M_NAM"]);
                    DKL_VIE = string.Format("Từ kỳ: {0} đến kỳ: {1} năm: {2}", Report.Properties["M_KY1"], Report.Properties["M_KY2"], Report.Properties["M_NAM"]);
                    DKL_ENG = string.Format("From period: {0} to period: {1}, year: {2})", Report.Properties["M_KY1"], Report.Properties["M_KY2"], Report.Properties["M_NAM"]);
                    break;

                case "8": // Ky den ky
                    if (StartupBase.M_LAN == "V")
                        temp = string.Format(" (Từ kỳ {0} năm {1} đến kỳ {2} năm {3})", 
                                                        Report.Properties["M_KY1"], Report.Properties["M_NAM1"], 
                                                        Report.Properties["M_KY2"], Report.Properties["M_NAM2"]);
                    else
                        temp = string.Format(" (From period {0} year {1} to period {2} year {3})", 
                                                        Report.Properties["M_KY1"], Report.Properties["M_NAM1"],
                                                        Report.Properties["M_KY2"], Report.Properties["M_NAM2"]);

                    DKL_VIE = string.Format("Từ kỳ: {0} năm: {1} đến kỳ: {2} năm: {3}",
                                                        Report.Properties["M_KY1"], Report.Properties["M_NAM1"], 
                                                        Report.Properties["M_KY2"], Report.Properties["M_NAM2"]);
                    DKL_ENG = string.Format("From period: {0} year {1} to period: {2} year: {3}",
                                                        Report.Properties["M_KY1"], Report.Properties["M_NAM1"],
                                                        Report.Properties["M_KY2"], Report.Properties["M_NAM2"]);
                    break;

                case "9": // Quy
                    if (StartupBase.M_LAN == "V")
                        temp = string.Format(" (Quý {0} năm {1})", Report.Properties["M_QUY"], Report.Properties["M_NAM"]);
                    else
                        temp = string.Format(" (Quarter {0} Year {1})", Report.Properties["M_QUY"], Report.Properties["M_NAM"]);
                    DKL_VIE = string.Format("Quý: {0} năm: {1}", Report.Properties["M_QUY"], Report.Properties["M_NAM"]);
                    DKL_ENG = string.Format("Quarter: {0} Year: {1}", Report.Properties["M_QUY"], Report.Properties["M_NAM"]);
                    break;

                case "10": // Nam
                    if (StartupBase.M_LAN == "V")
                        temp = string.Format(" (Năm {0})", Report.Properties["M_NAM"]);
                    else
                        temp = string.Format(" (Year {0})", Report.Properties["M_NAM"]);
                    DKL_VIE = string.Format("Năm: {0}", Report.Properties["M_NAM"]);
                    DKL_ENG = string.Format("Year: {0}", Report.Properties["M_NAM"]);
                    break;

                default:
                    DKL_VIE = "";
                    DKL_ENG = "";
                    return;
            }


            // The base title is stored under TITLE_<LanguageID>, and the last built title under
            // TITLE_<LanguageID>NEW_VALUE. Example: "Report" with type "10" becomes "Report (Year
            // Y)". On the next call the title still equals the stored new value, so the stored
            // base is reused and the result is "Report (Year Z)" rather than stacked suffixes. If
            // the title was changed elsewhere in between, the current title becomes the new base.
            string newTitle;

            var oldTitle = (string)Report.Properties["TITLE_" + win.LanguageID];

            if (string.IsNullOrEmpty(oldTitle))
            {
                oldTitle = win.Title.Trim();
                Report.Properties["TITLE_" + win.LanguageID] = SysFunc.Cat_Dau(oldTitle);
            }
            else
            {
                var preNewTitle = (string)Report.Properties["TITLE_" + win.LanguageID + "NEW_VALUE"];

                var curTitle = win.Title.Trim();

                if (curTitle != preNewTitle) oldTitle = curTitle;
                
                Report.Properties["TITLE_" + win.LanguageID] = SysFunc.Cat_Dau(oldTitle);
            }


            newTitle = oldTitle + temp;
            newTitle = SysFunc.Cat_Dau(newTitle);

            // This is what the next call compares against to tell whether the title was changed in
            // between.
            Report.Properties["TITLE_" + win.LanguageID + "NEW_VALUE"] = newTitle;
            win.Title = newTitle;
        }
        #endregion

        #region >> Utils <<

        /// <summary>
        /// Called when a browse grid loads; it does nothing in the designer. ShowHiddenWin tests
        /// _vgroup, which SetVisibleGroup fills, so the hidden window can appear only on loads
        /// after M_VISIBLE_GROUP has been read as "1".
        /// </summary>
        public static void LoadedBrowse(XamDataGrid oBrowse)
        {
            if (DesignerProperties.GetIsInDesignMode(oBrowse)) return; // In design mode.
            ShowHiddenWin();
            SetVisibleGroup(oBrowse);
        }

        /// <summary>
        /// Cache for M_VISIBLE_GROUP: "0" collapses the grid's group-by area, and any other value
        /// leaves it as it is.
        /// </summary>
        private static string _vgroup = "";
        private static void SetVisibleGroup(XamDataGrid oBrowse)
        {
            if (_vgroup == "")
                _vgroup = StartupBase.SysObj.GetOption("M_VISIBLE_GROUP").ToString().Trim();
            
            if (_vgroup == "0") oBrowse.IsGroupByAreaExpanded = false;
        }

        private static string _ftype = "";
        /// <summary>
        /// When _vgroup is "1", shows a zero-size window far off-screen as a modal dialog. Once it
        /// has loaded, it closes itself from a Background dispatcher item, so the dialog returns
        /// shortly after opening.
        /// </summary>
        private static void ShowHiddenWin()
        {
            if (_ftype == "")
                _ftype = StartupBase.SysObj.GetSysVar("M_LOAD_FRAME_TYPE").ToString().Trim();
            if (_vgroup != "1") return;

            var win1 = new Window { Width = 0, Height = 0, Left = -1000, Top = -1000 };
            win1.Loaded += delegate(object sender, RoutedEventArgs e) // Window are opened.
            {
                win1.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    new Action(() => { win1.Close(); }));
            };

            // ShowDialog blocks here and runs a nested message loop until the queued Close runs.
            win1.ShowDialog();
        }

        /// <summary>
        /// Maps column_name to ma_dm for every row of dmtcn, loaded once on first use and never
        /// refreshed. Dictionary.Add throws if two rows have the same trimmed column_name.
        /// </summary>
        private static Dictionary<string, string> _codefields = null;
        private static Dictionary<string, string> CodeFields
        {
            get
            {
                if (_codefields == null)
                {
                    _codefields = new Dictionary<string, string>();
                    var ds = Sql.ExcuteReader(new SqlCommand("SELECT * FROM dmtcn ORDER BY column_name"));
                    foreach (DataRow r in ds.Tables[0].Rows)
                    {
                        _codefields.Add(r["column_name"].ToString().Trim(), r["ma_dm"].ToString().Trim());
                    }
                }

                return _codefields;
            }
        }

        /// <summary>
        /// Extra column-to-category entries. For the same key, GetDmDrillDown gives them precedence
        /// over CodeFields.
        /// </summary>
        internal static Dictionary<string, string> ExtendFields = new Dictionary<string, string>();

        /// <summary>
        /// Loaded drill-down modules, keyed by lower-cased column or field name. Entries are only
        /// ever added, and lookups use the first match.
        /// </summary>
        internal static List<Module> lstModule = new List<Module>();

        /// <summary>
        /// Exact, case-sensitive key match, unlike the lower-cased keys in lstModule.
        /// </summary>
        public static bool IsCodeField(string field)
        {
            if (CodeFields.Any(x => x.Key == field)) return true;
            if (ExtendFields.Any(x => x.Key == field)) return true;
            return false;
        }

        /// <summary>
        /// Maps a column to its category row in DmdmInfo. ExtendFields is checked after dmtcn and
        /// overrides it: if dmtcn maps ma_kh to K and ExtendFields maps ma_kh to K2, the row for K2
        /// is returned. A column in neither map, or a ma_dm that DmdmInfo does not contain, gives
        /// null.
        /// </summary>
        private static DataRow GetDmDrillDown(string column)
        {
            string ma_dm = "";

            // Bảng dmtcn
            var kvp = CodeFields.FirstOrDefault(x => x.Key == column);
            if (!string.IsNullOrEmpty(kvp.Value)) ma_dm = kvp.Value;
            // Bảng lưu trữ từng chương trình
            kvp = ExtendFields.FirstOrDefault(x => x.Key == column);
            if (!string.IsNullOrEmpty(kvp.Value)) ma_dm = kvp.Value;

            if (string.IsNullOrEmpty(ma_dm)) return null;

            // Exact equality filter; only the first matching row is used.
            var rows = StartupBase.SysObj.DmdmInfo.Select("ma_dm = '" + ma_dm + "'");
            if (rows.Any()) return rows[0];

            return null;
        }

        /// <summary>
        /// Rows whose ma_nt equals StartupBase.M_MA_NT0 get ma_nt, and ty_gia/ty_giaf where
        /// present, set to DBNull. AcceptChanges then leaves every row Unchanged, which also
        /// accepts any edits that were pending before this call.
        /// </summary>
        internal static void UpdateVisibleMaNt0(DataView dv)
        {
            if (dv == null) return;

            var dt = dv.Table;
            if (!dt.Columns.Contains("ma_nt")) return;

            var hasNt = dt.Columns.Contains("ty_gia");
            var hasNtf = dt.Columns.Contains("ty_giaf");
            foreach (DataRow dr in dt.Rows)
            {
                if (dr["ma_nt"].ToString() != StartupBase.M_MA_NT0) continue;
                if (hasNt) dr["ty_gia"] = DBNull.Value;
                if (hasNtf) dr["ty_giaf"] = DBNull.Value;
                dr["ma_nt"] = DBNull.Value;
            }
            dt.AcceptChanges();
        }

        /// <summary>
        /// Returns obj itself if it is a CellValuePresenter, otherwise the nearest such ancestor in
        /// the visual tree, or null once the root is passed.
        /// </summary>
        public static DependencyObject FindAncestor(DependencyObject obj)
        {
            if (obj is CellValuePresenter) return obj;

            var next = VisualTreeHelper.GetParent(obj);
            if (next == null) return null;
            return FindAncestor(next);
        }
        #endregion

        /// <summary>
        /// Opens the change-log browse for the frame's category code from Listinfo["ma_dm"]. A null
        /// frame or Listinfo does nothing, and any exception is swallowed.
        /// </summary>
        public static void ShowHistory(FrameBrowse framebrowse)
        {
            try
            {
                if (framebrowse == null || framebrowse.Listinfo == null) return;

                var ma_dm = framebrowse.Listinfo["ma_dm"].ToString();
                Smdmlog.Dmlog.ShowBrowse(ma_dm);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Synchronises the feedback executable, then starts it only when row 12, column 1 of
        /// GetRegInfo reads "true" in any casing; otherwise it shows the not-licensed message.
        /// GetRegInfo must return at least 13 rows for this check.
        /// </summary>
        public static void CallFeedback()
        {
            StartupBase.SysObj.SynchroFile(".", "SMFeedBack.exe");
            var dt = StartupBase.SysObj.GetRegInfo();
            if (dt != null && dt.Rows[12][1].ToString().ToLower().Equals(true.ToString().ToLower()))
            {
                // Menu_Id is wrapped in quotes so the feedback program receives it as one argument
                // even if it contains spaces.
                System.Diagnostics.Process.Start(System.IO.Path.Combine(StartupBase.SysObj.M_StartUp_Path, "SMFeedBack.exe"),
                string.Format("\"{0}\"", StartupBase.Menu_Id));
            }
            else
            {
                ExMessageBox.Show(-501, StartupBase.SysObj, "Chương trình chưa được cấp bản quyền sử dụng!", "Ledger Suite", 
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
    }
}
