using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using LorlaNor.SM.SMFrameBrowse;
using System.Data;
using System.IO;
using System.Collections;
using BraviLor;
using System.ComponentModel;
using ElreMex;

namespace SmReport
{
    public class QuickReport
    {
        private static List<QuickReportHandler> list = new List<QuickReportHandler>();
        private static List<QuickReportArgs> args = new List<QuickReportArgs>();
        public static Report Properties = new Report();

        /// <summary>
        /// A name with '|' holds more than one part and is never treated as the quick-report file.
        /// Any exception, such as a null name, gives false.
        /// </summary>
        public static bool IsSmQuickReport(string filename)
        {
            try
            {
                if (filename.Split('|').ToArray().Length > 1) return false;
                if (Path.GetFileName(filename).Equals("SmQuickReport.repx")) return true;
            }
            catch{}
            return false;
        }

        public static string M_Quick_Report
        {
            get
            {
                try
                {
                    // "NONE" marks a value that has not been read yet. The option is read once and
                    // then cached. If reading it fails, "NONE" stays, so the next access tries
                    // again.
                    if (_Quick_Report != "NONE") return _Quick_Report;
                    _Quick_Report = JalroTra.StartupBase.SysObj.GetOption("M_QREPORT_CK").ToString();
                    return _Quick_Report;
                }
                catch (Exception)
                {}
                return _Quick_Report;
            }
            set{ _Quick_Report = value;}
        }
        static string _Quick_Report = "NONE";

        public static bool IsExist()
        {
            return list.Any();
        }

        public static void Register(QuickReportHandler action)
        {
            // Registration is ignored unless option M_QREPORT_CK is "1".
            if (M_Quick_Report != "1") return;
            if (list.Any(x => x == action)) return;
            list.Add(action);
        }

        public static void UnRegister(QuickReportHandler action)
        {
            if (list.Any(x => x == action)) list.Remove(action);
        }

        internal static void GenReport(string filename)
        {
            if (!list.Any()) return;
            if (!IsSmQuickReport(filename)) return;
            QuickReportArgs arg = new QuickReportArgs();
            // Only the first registered handler is asked for grids and titles. It is invoked with
            // a null sender.
            list.First().Invoke(null, arg);
            // Only the latest args are kept, and SwitchDataSet later reads them.
            args.Clear();
            args.Add(arg);
            if (arg.Browses.Count < 1) return;
            // One grid or two grids are passed on. Any grids beyond the second are not used.
            if (arg.Browses.Count < 2) BraviLor.ReporGenerator.Create(filename,arg.Browses[0], arg);
            else BraviLor.ReporGenerator.Create(filename, arg.Browses[0], arg.Browses[1], arg);
        }

        internal static DataSet SwitchDataSet(string filename, DataSet ds)
        {
            try
            {
                if (!args.Any()) return ds;
                if (!IsSmQuickReport(filename)) return ds;
                DataTable table = null;

                QuickReportArgs quickReportArg = args[0];
                XamDataGrid browse = quickReportArg.Browses[0];
                DataView dv = browse.DataSource as DataView;
                Window window = Window.GetWindow(browse);
                // When the grid sits on an FrmFrame and the caller already built tables, the data
                // table is taken from the caller's set and detached from it. Otherwise the data is
                // rebuilt from the grid.
                if (window is FrmFrame && ds.Tables.Count != 0)
                {
                    /// khi in tren form
                    var form = window as FrmFrame;
                    if (ds.Tables.Count == 1) table = ds.Tables[0];
                    else
                    {
                        // With several tables, a first table whose name contains INFO is treated
                        // as the header, so the second table holds the rows.
                        if (ds.Tables.Count > 1 && ds.Tables[0].TableName.ToUpper().Contains("INFO")) table = ds.Tables[1];
                        else table = ds.Tables[0];
                    }

                    // A DataTable can belong to only one DataSet, so it must leave ds before it is
                    // added to ds2.
                    ds.Tables.Remove(table);
                }
                else
                {
                    /// khi in khong co record trong form
                    var dt = browse.RecordManager.GetFilteredInDataRecords().Select(x => (x.DataItem as DataRowView).Row).ToArray();
                    // CopyToDataTable throws on an empty sequence, so an empty grid yields a clone
                    // with the source columns and no rows.
                    if (dt.Length == 0) table = dv.Table.Clone();
                    else table = dt.CopyToDataTable();
                    if (!string.IsNullOrEmpty(dv.RowFilter))
                    {
                        table.DefaultView.RowFilter = dv.RowFilter;
                        // ToTable bakes the view's RowFilter into a new table, so the report sees
                        // only the matching rows.
                        table = table.DefaultView.ToTable();
                    }

                    /// Chỉnh lại HR data
                    string[] hrFields = quickReportArg.GetHRFields();
                    string[] hr = hrFields.Where(x => table.Columns.Contains(x)).Where(a => table.Columns[a].DataType == typeof(string)).ToArray();
                    if (table.Rows.Count > 0)
                    {
                        foreach (string fields in hr)
                        {
                            string value = table.Rows[0][fields].ToString();
                            // TrimStart with an empty char array trims leading white space, so
                            // indented text in the HR columns prints flush left.
                            foreach (DataRow row in table.Rows) { row[fields] = row[fields].ToString().TrimStart(new char[] { }); }
                        }
                    }
                    if (!string.IsNullOrEmpty(dv.Sort) || browse.FieldLayouts[0].SortedFields.Any())
                    {
                        string sort = dv.Sort;
                        // Lay thontin sord cua field layout
                        if (browse.FieldLayouts[0].SortedFields.Any())
                        {
                            string[] SortFields = browse.FieldLayouts[0].SortedFields.Select(x =>
                            {
                                if (x.Direction == ListSortDirection.Ascending) return x.FieldName;
                                return x.FieldName + " DESC";
                            }).ToArray();
                            sort = string.Join(", ", SortFields);
                        }
                        table.DefaultView.Sort = sort;
                    }
                    table.TableName = dv.Table.TableName;
                }

                // The result always has two tables: tbInfo at index 0 and the row table at index
                // 1.
                DataSet ds2 = new DataSet();
                DataTable info = new DataTable("tbInfo");
                // Each args entry becomes one tbInfo column whose DefaultValue is that entry's
                // value. The single NewRow then carries all of them.
                foreach (KeyValuePair<string, object> pair in quickReportArg)
                {
                    DataColumn column = new DataColumn(pair.Key);
                    column.DefaultValue = pair.Value;
                    info.Columns.Add(column);
                }
                info.Rows.Add(info.NewRow());
                ds2.Tables.Add(info);
                ds2.Tables.Add(table);
                return ds2;
            }
            catch(Exception) {}
            // On any exception the caller's DataSet comes back unchanged.
            return ds;
        }

        public static void AddQuickReport(DataTable dt)
        {
            try
            {
                if (!list.Any()) return;
                if (M_Quick_Report != "1") return;

                // This local shadows the static args field, so the stored args are left as they
                // are.
                QuickReportArgs args = new QuickReportArgs();
                list.First().Invoke(null, args);
                DataRow dr = dt.NewRow();
                if (dt.Rows.Count == 0) dr["default"] =  1;
                dr["id"] = -999;
                dr["stt"] = 999;
                dr["ma_file"] = "QUICKREPORT";
                dr["nhom_bc"] = "";
                dr["report"] = "SmQuickReport";
                dr["caption"] = "Báo cáo nhanh";
                dr["caption2"] = "Quick report";
                dr["status"] = "1";
                dr["hidden"] = 9;
                dr["default"] = 0;
                dr["nd51"] = 0;
                dr["so_lien"] = 1;
                dr["mau_tu_in"] = 0;
                dr["pre_show"] = 0;
                dr["is_hddt"] = 0;
                dr["subreport"] = "";
                dr["refreport"] = "";
                dr["mau_ttqd"] = "";
                dr["tt68"] = "";
                dr["title"] = args["Title"].ToString();
                dr["mau"] = "VND";
                dr["lan"] = "Việt";
                // ItemArray copies the row's current values, so the one NewRow acts as a template.
                // Only title, mau and lan change before each add, giving four rows: VND/Việt,
                // VND/Anh, Ngoại tệ/Việt and Ngoại tệ/Anh.
                dt.Rows.Add(dr.ItemArray);
                dr["title"] = args["Title2"].ToString();
                dr["mau"] = "VND";
                dr["lan"] = "Anh";
                dt.Rows.Add(dr.ItemArray);
                dr["title"] = args["Title"].ToString();
                dr["mau"] = "Ngoại tệ";
                dr["lan"] = "Việt";
                dt.Rows.Add(dr.ItemArray);
                dr["title"] = args["Title2"].ToString();
                dr["mau"] = "Ngoại tệ";
                dr["lan"] = "Anh";
                dt.Rows.Add(dr.ItemArray);
            }
            catch (Exception){}
        }
    }

    public class QuickReportArgs:IEnumerable
    {
        internal List<XamDataGrid> Browses = new List<XamDataGrid>();
        private Dictionary<string, object> _dic = new Dictionary<string, object>(); 

        public void SetBrowser(params XamDataGrid[] browses)
        {
            Browses.Clear();
            if(browses == null || browses.Length==0) return;
            Browses.AddRange(browses);
        }

        public object this[string name]
        {
            get { return GetValue(name); }
            set { SetValue(name, value); }
        }

        public object GetValue(string name)
        {
            // A missing key gives an empty string rather than an exception.
            if( _dic.Any(x=> x.Key == name))
                return _dic[name];
            return "";
        }

        public void SetValue(string name, object value)
        {
            _dic[name] = value;
        }

        internal string[] GetHRFields()
        {
            if(!_dic.Any(x=> x.Key == "HR")) return new string[0];
            // HR is a comma-separated list of column names. Names are not trimmed, so a space
            // after a comma becomes part of the name.
            return _dic.FirstOrDefault(x=> x.Key == "HR").Value.ToString().Split(',');
        }

        public IEnumerator GetEnumerator()
        {
            return _dic.GetEnumerator();
        }
    }

    public class IsEmptyStringConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // The check is true for white-space-only text and false for null.
                if (String.IsNullOrEmpty(value.ToString().Trim()))
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }


}
