/*
 * Loads the report template rows for one report group from the view v_dmbc into static tables, and
 * picks a per-user selected template when the user has none stored. It copies the caller's data
 * set into a printable form and shows the report management dialog modally. Static helpers add,
 * change and delete template rows through stored procedures and then reload the shared template
 * table. Other helpers build .repx file paths, store a template file's bytes with an MD5 hash, and
 * fetch per-user selection data. All state is static and shared across instances, so a constructor
 * or CreateReportManager must run first: it sets SqlTableObjectMa_File, which the later reloads,
 * UpdateDmbcuser and setActiveReportUNC all read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using System.Windows.Controls;
using SysLib;
using QuickReport;
using DevExpress.XtraReports;
using System.IO;
using DevExpress.XtraReports.UI;
using System.Reflection;
using System.Security.Cryptography;
using System.Data.Common;
using System.Security.Permissions;
using Infragistics;
using Infragistics.Controls;
using System.Threading;
using Infragistics.Windows.DataPresenter;
using System.Windows.Media.Animation;
using SmReport.Resources;
namespace SmReport
{
    #region ReportManager
    /// <summary>
    /// Holds no per-instance state except the dialog in _frm, so every instance reads and
    /// overwrites the same static tables and settings.
    /// </summary>
    public class ReportManager
    {
        #region Declaration
        /// <summary>
        /// Base table name; the shown queries read from sqlViewName and CopyReport writes to dmbc
        /// directly.
        /// </summary>
        public static string sqlTableName = "dmbc";
        public static string sqlViewName = "v_dmbc";
        /// <summary>
        /// Column list used by every template query; default is bracketed because it is a reserved
        /// word in T-SQL.
        /// </summary>
        public static string SqlTableObjectName = "id,stt,ma_file,nhom_bc,mau,lan,report,caption,caption2,title,status,[default],subreport,hidden,refreport,nd51,mau_tu_in,so_lien,sl_dong,pre_show,is_hddt,mau_ttqd,tt68";
        /// <summary>
        /// Report group key set by each constructor and by CreateReportManager; every later reload,
        /// UpdateDmbcuser and setActiveReportUNC filter by it, and setActiveReportUNC throws if it
        /// is still null.
        /// </summary>
        public static string SqlTableObjectMa_File;
        /// <summary>
        /// Data handed to the report: set by InitDataReportManager to a filtered copy, or by
        /// Preview to the caller's own set.
        /// </summary>
        public static DataSet DataSetReport;
        public static SqlDataAdapter DataAdapterReport;
        public static SysObject SysObj;
        public static ReportObject ReportObj;
        public static string Root = System.Reflection.Assembly.GetExecutingAssembly().Location;
        /// <summary>
        /// Template rows for the current group, replaced wholesale on each load or reload rather
        /// than merged.
        /// </summary>
        public static DataTable dt = new DataTable();
        /// <summary>
        /// The user's stored selection rows for the group; a load may add one row that exists only
        /// in memory until UpdateDmbcuser saves a choice.
        /// </summary>
        public static DataTable dtdmbcuser = new DataTable();


        public FrmManageReport _frm;
        public static string reportfilter = "";
        /// <summary>
        /// Stays -1 until a constructor receives a value from 0 to 2, and keeps its last accepted
        /// value across later constructions.
        /// </summary>
        public static int KindStyleReport = -1;
        public static string nh_bc = string.Empty;
        /// <summary>
        /// SQL fragment appended to the template query; it is rebuilt from the options on each
        /// construction, not accumulated.
        /// </summary>
        public static string _mau_ttqd = string.Empty;
        public static ReportDrive Drive = new ReportDrive();
        /// <summary>
        /// The three ids below are kept as text; setActiveReportUNC parses them, and empty or
        /// non-numeric text becomes 0.
        /// </summary>
        public static string _idreport_v = string.Empty;
        public static string _idreport_e = string.Empty;
        public static string _idreport_b = string.Empty;
        public static bool isActiveReportUNC = false;
        /// <summary>
        /// Second result set of GetReportUNC, as chosen by setActiveReportUNC.
        /// </summary>
        public static DataTable _dtReportUNC;
        #endregion Declaration

        #region Constructors
        /// <summary>
        /// Loads the group's templates filtered by the two options, then the current user's stored
        /// rows, in one batch. If templates exist but the user has none, it adds an in-memory
        /// selection row. Any exception is logged and the static fields keep whatever was assigned
        /// before the failure.
        /// </summary>
        public ReportManager(SysObject LocalSysObj, string ReportGroupName)
        {
            
            _frm = new FrmManageReport();
            #region InitClientRemoteReportObject
            try
            {
               
                // Fills the static ReportObj through the ref argument, so all instances share the
                // result.
                SysLib.RemotingClient.InitClientRemoteReportObject(ref ReportObj);


                // Sử dụng mẫu báo cáo theo Thông tư QÐ 15 hay 19
             
                
               
                string[] _MAU_TT = JalroTra.StartupBase.SysObj.GetOption("M_MAU_TT_QD").ToString().Split(';');
                // Trimmed option value "2" selects tt68 rows marked '1'; any other value selects
                // rows marked '0'. In both cases rows with an empty or null tt68 are kept.
                bool _hddttt68 = JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2");

               
                // String.Split always returns at least one element, even for an empty option, so
                // this test always passes and the fragment restarts here. Example: option
                // "abc;def" gives " and (mau_ttqd like 'abc%' or isnull(mau_ttqd,'')='')".
                if (_MAU_TT.Length > 0) _mau_ttqd = " and (mau_ttqd like '" + _MAU_TT[0].Trim() + "%' or isnull(mau_ttqd,'')='')";
                if (_hddttt68) _mau_ttqd = _mau_ttqd + " and (tt68 like '1' or isnull(tt68,'')='')"; else _mau_ttqd = _mau_ttqd + " and (tt68 like '0' or isnull(tt68,'')='')";
                SqlTableObjectMa_File = ReportGroupName;
           
                #region Sql
                SqlCommand cm = new SqlCommand(
                   " Select "
                + SqlTableObjectName
                + " From "
                + sqlViewName
                + " where ma_file=@ma_file"
                + (_mau_ttqd != string.Empty ? _mau_ttqd :"")
                + " ORDER BY lan,mau,stt;");
                // Second statement of the same batch. Because it uses LIKE, any % or _ in the
                // group name act as wildcards here but not in the first query's equality test.
                cm.CommandText = cm.CommandText + " SELECT * FROM dmbcuser WHERE ma_file LIKE @ma_file AND user_name LIKE @user_name";
                // A null group is sent as an empty string, so the batch still runs and matches
                // only rows with an empty ma_file.
                cm.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File ?? ""));
                // Reads the first row of UserInfo; an empty table throws and ends up in the catch
                // below.
                cm.Parameters.Add(new SqlParameter("@user_name", StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString()));
                #endregion Sql

                #region ExcuteReader
                // Result sets arrive in batch order: templates first, user rows second.
                DataSet DS = JalroTra.Sql.ExcuteReader(cm);
                dt = DS.Tables[0];
                // The template table goes to QuickReport and BuildinReport before the fallback
                // choice below, so that choice sees the table as they leave it.
                QuickReport.QuickReport.AddQuickReport(dt);
                BuildinReport.Drive.AddBuildinReport(dt);
                dtdmbcuser = DS.Tables[1];
                // The inner if has no braces of its own; both conditions must hold, meaning
                // templates exist and the user has no stored row.
                if (dt.Rows.Count >0)
                if(dtdmbcuser.Rows.Count ==0)
                {
                    // Compares the default column as text "1" and takes the first match in the
                    // order the rows arrived (lan, mau, stt).
                    DataRow[] drs = dt.AsEnumerable().Where(dr => dr["default"].ToString().Equals("1")).ToArray();
                    if (drs.Length > 0)
                    {
                        // Only added to the in-memory table, not written to the database.
                        DataRow dr = dtdmbcuser.NewRow();
                        dr["ma_file"] = SqlTableObjectMa_File;
                        dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                        dr["id"] = drs[0]["id"];
                        dtdmbcuser.Rows.Add(dr);

                    }
                    else
                    {
                        DataRow dr = dtdmbcuser.NewRow();
                        dr["ma_file"] = SqlTableObjectMa_File;
                        dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                        // No template is marked default, so the first row of the result is used
                        // instead.
                        dr["id"] = dt.Rows[0]["id"];
                        dtdmbcuser.Rows.Add(dr);
                    }
                }
                #endregion ExcuteReader
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
            #endregion InitClientRemoteReportObject
        }

        /// <summary>
        /// Same load as the two-argument constructor, plus a report kind, but any exception is
        /// swallowed without logging.
        /// </summary>
        public ReportManager(SysObject LocalSysObj, string ReportGroupName, int _KindStyleReport)
        {
            
            _frm = new FrmManageReport();
            #region InitClientRemoteReportObject
            try
            {

                SysLib.RemotingClient.InitClientRemoteReportObject(ref ReportObj);


                // Sử dụng mẫu báo cáo theo Thông tư QÐ 15 hay 19



                string[] _MAU_TT = JalroTra.StartupBase.SysObj.GetOption("M_MAU_TT_QD").ToString().Split(';');
                bool _hddttt68 = JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2");


                if (_MAU_TT.Length > 0) _mau_ttqd = " and (mau_ttqd like '" + _MAU_TT[0].Trim() + "%' or isnull(mau_ttqd,'')='')";
                if (_hddttt68) _mau_ttqd = _mau_ttqd + " and (tt68 like '1' or isnull(tt68,'')='')"; else _mau_ttqd = _mau_ttqd + " and (tt68 like '0' or isnull(tt68,'')='')";
                SqlTableObjectMa_File = ReportGroupName;
                // Example: 3 or -1 is ignored, so KindStyleReport keeps the value from an earlier
                // call, or -1 if none was ever accepted.
                if (_KindStyleReport >= 0 && _KindStyleReport <= 2) KindStyleReport = _KindStyleReport;
               
                #region Sql
                SqlCommand cm = new SqlCommand(
                   " Select "
                + SqlTableObjectName
                + " From "
                + sqlViewName
                + " where ma_file=@ma_file"
                + (_mau_ttqd != string.Empty ? _mau_ttqd : "")
                + " ORDER BY lan,mau,stt;");
                cm.CommandText = cm.CommandText + " SELECT * FROM dmbcuser WHERE ma_file LIKE @ma_file AND user_name LIKE @user_name";
                cm.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File ?? ""));
                cm.Parameters.Add(new SqlParameter("@user_name", StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString()));
                #endregion Sql

                #region ExcuteReader
                DataSet DS = JalroTra.Sql.ExcuteReader(cm);
                dt = DS.Tables[0];
                QuickReport.QuickReport.AddQuickReport(dt);
                BuildinReport.Drive.AddBuildinReport(dt);
                dtdmbcuser = DS.Tables[1];
                if (dt.Rows.Count > 0)
                    if (dtdmbcuser.Rows.Count == 0)
                    {
                        DataRow[] drs = dt.AsEnumerable().Where(dr => dr["default"].ToString().Equals("1")).ToArray();
                        if (drs.Length > 0)
                        {
                            DataRow dr = dtdmbcuser.NewRow();
                            dr["ma_file"] = SqlTableObjectMa_File;
                            dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                            dr["id"] = drs[0]["id"];
                            dtdmbcuser.Rows.Add(dr);

                        }
                        else
                        {
                            DataRow dr = dtdmbcuser.NewRow();
                            dr["ma_file"] = SqlTableObjectMa_File;
                            dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                            dr["id"] = dt.Rows[0]["id"];
                            dtdmbcuser.Rows.Add(dr);
                        }
                    }
                #endregion ExcuteReader
            }
            catch
            {
               
            }
            #endregion InitClientRemoteReportObject
        }

        /// <summary>
        /// Same as the three-argument constructor, and also records nhom_bc in the static nh_bc.
        /// </summary>
        public ReportManager(SysObject LocalSysObj, string ReportGroupName, int _KindStyleReport,string nhom_bc)
        {
            
            _frm = new FrmManageReport();
            #region InitClientRemoteReportObject
            try
            {

                SysLib.RemotingClient.InitClientRemoteReportObject(ref ReportObj);
                // Stored before the option reads, so nh_bc is set even if a later step throws.
                nh_bc = nhom_bc;

                 // Sử dụng mẫu báo cáo theo Thông tư QÐ 15 hay 19



                string[] _MAU_TT = JalroTra.StartupBase.SysObj.GetOption("M_MAU_TT_QD").ToString().Split(';');
                bool _hddttt68 = JalroTra.StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2");


                if (_MAU_TT.Length > 0) _mau_ttqd = " and (mau_ttqd like '" + _MAU_TT[0].Trim() + "%' or isnull(mau_ttqd,'')='')";
                if (_hddttt68) _mau_ttqd = _mau_ttqd + " and (tt68 like '1' or isnull(tt68,'')='')"; else _mau_ttqd = _mau_ttqd + " and (tt68 like '0' or isnull(tt68,'')='')";
                SqlTableObjectMa_File = ReportGroupName;
                if (_KindStyleReport >= 0 && _KindStyleReport <= 2) KindStyleReport = _KindStyleReport;
               
                #region Sql
                SqlCommand cm = new SqlCommand(
                   " Select "
                + SqlTableObjectName
                + " From "
                + sqlViewName
                + " where ma_file=@ma_file"
                + (_mau_ttqd != string.Empty ? _mau_ttqd : "")
                + " ORDER BY lan,mau,stt;");
                cm.CommandText = cm.CommandText + " SELECT * FROM dmbcuser WHERE ma_file LIKE @ma_file AND user_name LIKE @user_name";
                cm.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File ?? ""));
                cm.Parameters.Add(new SqlParameter("@user_name", StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString()));
                #endregion Sql

                #region ExcuteReader
                DataSet DS = JalroTra.Sql.ExcuteReader(cm);
                dt = DS.Tables[0];
                QuickReport.QuickReport.AddQuickReport(dt);
                BuildinReport.Drive.AddBuildinReport(dt);
                dtdmbcuser = DS.Tables[1];
                if (dt.Rows.Count > 0)
                    if (dtdmbcuser.Rows.Count == 0)
                    {
                        DataRow[] drs = dt.AsEnumerable().Where(dr => dr["default"].ToString().Equals("1")).ToArray();
                        if (drs.Length > 0)
                        {
                            DataRow dr = dtdmbcuser.NewRow();
                            dr["ma_file"] = SqlTableObjectMa_File;
                            dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                            dr["id"] = drs[0]["id"];
                            dtdmbcuser.Rows.Add(dr);

                        }
                        else
                        {
                            DataRow dr = dtdmbcuser.NewRow();
                            dr["ma_file"] = SqlTableObjectMa_File;
                            dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                            dr["id"] = dt.Rows[0]["id"];
                            dtdmbcuser.Rows.Add(dr);
                        }
                    }
                #endregion ExcuteReader
            }
            catch
            {

            }
            #endregion InitClientRemoteReportObject
        }

        #endregion Constructors

        #region Static Method
        /// <summary>
        /// Static load with no dialog and no mau_ttqd or tt68 filtering. It leaves _mau_ttqd and
        /// KindStyleReport untouched. It fills dt and dtdmbcuser with the same default-or-first
        /// fallback as the constructors, and logs any exception.
        /// </summary>
        public static void CreateReportManager(SysObject LocalSysObj, string ReportGroupName)
        {
           
            #region InitClientRemoteReportObject
            try
            {

                SysLib.RemotingClient.InitClientRemoteReportObject(ref ReportObj);
                SqlTableObjectMa_File = ReportGroupName;

                #region Sql
                // Unlike the constructors, this query matches ma_file with LIKE in both
                // statements.
                SqlCommand cm = new SqlCommand(
                   " Select "
                + SqlTableObjectName
                + " From "
                + sqlViewName
                + " where ma_file LIKE @ma_file ORDER BY lan,mau,stt;");
                cm.CommandText = cm.CommandText + " SELECT * FROM dmbcuser WHERE ma_file LIKE @ma_file AND user_name LIKE @user_name";
                cm.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File ?? ""));
                cm.Parameters.Add(new SqlParameter("@user_name", StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString()));
                #endregion Sql

                #region ExcuteReader
                DataSet DS = JalroTra.Sql.ExcuteReader(cm);
                dt = DS.Tables[0];
                QuickReport.QuickReport.AddQuickReport(dt);
                BuildinReport.Drive.AddBuildinReport(dt);
                dtdmbcuser = DS.Tables[1];
                if (dt.Rows.Count > 0)
                if(dtdmbcuser.Rows.Count ==0)
                {
                    DataRow[] drs = dt.AsEnumerable().Where(dr => dr["default"].ToString().Equals("1")).ToArray();
                    if (drs.Length > 0)
                    {
                        DataRow dr = dtdmbcuser.NewRow();
                        dr["ma_file"] = SqlTableObjectMa_File;
                        dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                        dr["id"] = drs[0]["id"];
                        dtdmbcuser.Rows.Add(dr);

                    }
                    else
                    {
                        DataRow dr = dtdmbcuser.NewRow();
                        dr["ma_file"] = SqlTableObjectMa_File;
                        dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                        dr["id"] = dt.Rows[0]["id"];
                        dtdmbcuser.Rows.Add(dr);
                    }
                }
                #endregion ExcuteReader
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
            #endregion InitClientRemoteReportObject
        }
        /// <summary>
        /// Builds DataSetReport from a structural and data copy of LocalDataSet. Each table's rows
        /// are replaced by the rows its DefaultView currently shows, in view order, so report data
        /// follows the caller's filter and sort. Example: a view filtering 10 rows down to 3 leaves
        /// 3 rows in the report table.
        /// </summary>
        public static void InitDataReportManager(DataSet LocalDataSet)
        {
            #region InitDataReport
            try
            {
                // Copy keeps table order and column order, which the index-based refill and
                // ItemArray adds below rely on.
                DataSet ds = LocalDataSet.Copy();
                //Copy Relation           

                DataRelation[] DataRelations = null;

                // Relations are saved, detached while rows are rebuilt, and reattached afterwards.
                if (LocalDataSet.Relations.Count > 0)
                {
                    DataRelations = new DataRelation[ds.Relations.Count];
                    // copy relations
                    ds.Relations.CopyTo(DataRelations, 0);
                }
                //Temporarily remove relation
                ds.Relations.Clear();
                for (int i = 0; i < LocalDataSet.Tables.Count; i++)
                {
                    ds.Tables[i].Rows.Clear();
                    // ToTable applies the view's RowFilter and Sort; rows are read from this
                    // snapshot, not from the original table.
                    DataTable tmp = LocalDataSet.Tables[i].DefaultView.ToTable();
                    // The report copy takes the current thread's culture for comparisons and
                    // formatting.
                    ds.Tables[i].Locale = Thread.CurrentThread.CurrentCulture;
                    for (int j = 0; j < tmp.Rows.Count; j++)
                    {
                        // Trims so_ct in the snapshot only, so the caller's data keeps its
                        // original spacing; null and DBNull values are left as they are.
                        if (tmp.Columns.Contains("so_ct"))
                            if (tmp.Rows[j]["so_ct"] != null && !tmp.Rows[j]["so_ct"].Equals(DBNull.Value))
                                tmp.Rows[j]["so_ct"] = tmp.Rows[j]["so_ct"].ToString().Trim();
                        ds.Tables[i].Rows.Add(tmp.Rows[j].ItemArray);
                    }
                }

                // Add Relation too
                if (DataRelations != null)
                    ds.Relations.AddRange(DataRelations);

                // Assigned only after the full rebuild succeeds; on an exception the previous
                // DataSetReport stays in place.
                DataSetReport = ds;
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
            #endregion InitDataReport
        }
        /// <summary>
        /// Returns a copy in which every row whose ma_nt text equals the M_MA_NT0 option has ma_nt,
        /// and ty_gia if that column exists, set to DBNull. The input set is not changed. Returns
        /// null if SysO is null or an exception is logged.
        /// </summary>
        public static DataSet ChangeMa_nt0DataReportManager(DataSet DataSetMain, SysObject SysO)
        {
            #region Coding
            if (SysO == null) return null;
            try
            {
                DataSet DataSetReportTam = DataSetMain.Copy();
                for (int i = 0; i < DataSetReportTam.Tables.Count; i++)
                {
                    if (DataSetReportTam.Tables[i].Columns.Contains("ma_nt"))
                    {
                        bool Existty_gia = DataSetReportTam.Tables[i].Columns.Contains("ty_gia");
                        for (int j = 0; j < DataSetReportTam.Tables[i].Rows.Count; j++)
                        {
                            // Reads the option again for each row; the comparison is exact and
                            // case-sensitive, with no trimming.
                            if (DataSetReportTam.Tables[i].Rows[j]["ma_nt"].ToString().Equals(SysO.GetOption("M_MA_NT0").ToString()))
                            {
                                DataSetReportTam.Tables[i].Rows[j]["ma_nt"] = DBNull.Value;
                                if (Existty_gia)
                                    DataSetReportTam.Tables[i].Rows[j]["ty_gia"] = DBNull.Value;
                            }
                        }
                    }
                }
                return DataSetReportTam;
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
            return null;
            #endregion
        }
        #endregion Static Method

        #region Method
        /// <summary>
        /// Sets the shared data and clears any adapter left from an earlier Preview, then blocks
        /// until the dialog closes. The set is used as given; no view filtering is applied here.
        /// </summary>
        public void Preview(DataSet LocalDataSet)
        {
            DataSetReport = LocalDataSet;
            DataAdapterReport = null;
            _frm.ShowDialog();
        }

        /// <summary>
        /// Same as Preview, but also shares the caller's adapter through DataAdapterReport.
        /// </summary>
        public void Preview(DataSet LocalDataSet, SqlDataAdapter LocalDataAdapter)
        {
            DataSetReport = LocalDataSet;
            DataAdapterReport = LocalDataAdapter;
            _frm.ShowDialog();
        }

        /// <summary>
        /// Builds the template file list for a grid record: the folder from Drive, plus
        /// report.repx, plus one '|'-separated entry for each subreport. Returns an empty string if
        /// lan, mau or report is blank. Example: folder F, report A, subreport "B|C" gives
        /// "FA.repx|FB.repx|FC.repx".
        /// </summary>
        public static string GetPathTemplateReport(DataRecord currentRecord)
        {
            string path = Drive.GetPath(currentRecord.DataItem as DataRowView);
                
            string mau = currentRecord.Cells["mau"].Value.ToString().Trim();
            string lang = currentRecord.Cells["lan"].Value.ToString().Trim();
            string rpt = currentRecord.Cells["report"].Value.ToString().Trim();
            string[] subrpt = null;
            if (currentRecord.Cells["subreport"].Value != DBNull.Value && !string.IsNullOrEmpty(currentRecord.Cells["subreport"].Value.ToString().Trim()))
                subrpt = currentRecord.Cells["subreport"].Value.ToString().Trim().Split('|');
            string temppath = path;
            if (!string.IsNullOrEmpty(lang) && !string.IsNullOrEmpty(mau) && !string.IsNullOrEmpty(rpt))
            {
                // Inserting at the string's length appends .repx; no separator is added, so the
                // folder from Drive.GetPath is joined as returned.
                path += rpt.Insert(rpt.Length, ".repx");
                if (subrpt != null)
                {
                    for (int i = 0; i < subrpt.Length; i++)
                        path = path + "|" + temppath + subrpt[i].Insert(subrpt[i].Length, ".repx");
                }
                return path;
            }
            else return "";

        }
        /// <summary>
        /// Same path building as the record overload, but the folder is resolved from the row's mau
        /// and lan text instead of a row view.
        /// </summary>
        public static string GetPathTemplateReport(DataRow currentRecord)
        {
            string path = Drive.GetPath(currentRecord["mau"].ToString(), currentRecord["lan"].ToString());

            string mau = currentRecord["mau"].ToString().Trim();
            string lang = currentRecord["lan"].ToString().Trim();
            string rpt = currentRecord["report"].ToString().Trim();
            string[] subrpt = null;
            // A DBNull or whitespace-only subreport yields only the main file.
            if (currentRecord["subreport"] != DBNull.Value && !string.IsNullOrEmpty(currentRecord["subreport"].ToString().Trim()))
                subrpt = currentRecord["subreport"].ToString().Trim().Split('|');
            string temppath = path;
            if (!string.IsNullOrEmpty(lang) && !string.IsNullOrEmpty(mau) && !string.IsNullOrEmpty(rpt))
            {
                path += rpt.Insert(rpt.Length, ".repx");
                if (subrpt != null)
                {
                    for (int i = 0; i < subrpt.Length; i++)
                        path = path + "|" + temppath + subrpt[i].Insert(subrpt[i].Length, ".repx");
                }
                return path;
            }
            else return "";

        }

        /// <summary>
        /// Returns true when the view holds at least one row matching the template's mau, lan and
        /// report through LIKE patterns. A null field is sent as an empty pattern, which matches
        /// only empty values.
        /// </summary>
        public static bool CheckExistsReport(TemplateReport template, DataTable tb)
        {
            bool b = false;

            //kiem tra xem mau bao cao do da co trong database chua
            SqlCommand cm2 = new SqlCommand(" Select COUNT(*) From " + sqlViewName + " where mau LIKE @mau AND lan LIKE @lan AND report LIKE @report");
            cm2.Parameters.Add(new SqlParameter("@mau", template.mau ?? ""));
            cm2.Parameters.Add(new SqlParameter("@lan", template.lan ?? ""));
            cm2.Parameters.Add(new SqlParameter("@report", template.report ?? ""));
            // COUNT(*) comes back as an int, so the direct cast holds.
            int count = (int)Sql.ExcuteScalar(cm2);
            if (count > 0)
                b = true;
            return b;
        }

        /// <summary>
        /// Adds a template through Proc_InsertDmbc and returns the new id as text, or "0" when the
        /// procedure returns 0 or any step throws; exceptions only go to debug output. On success
        /// dt is reloaded for SqlTableObjectMa_File, not for the template's own ma_file, with no
        /// mau_ttqd filter and without BuildinReport.
        /// </summary>
        public static string InsertTemplateReport(TemplateReport newTemplate, string mau_tu_in)
        {
            #region
            try
            {
                int iMau = 0, iLan = 0;
                // Text is mapped to codes by exact match: mau "VND" gives 0 and "Ngoại tệ" gives
                // 1. For lan, "Việt" gives 0, "Anh" gives 1 and " Việt - Anh" (with its leading
                // space) gives 2. Any other text falls back to 0.
                if (newTemplate.mau == "VND")
                    iMau = 0;
                else if (newTemplate.mau == "Ngoại tệ")
                    iMau = 1;

                if (newTemplate.lan == "Việt")
                    iLan = 0;
                else if (newTemplate.lan == "Anh")
                    iLan = 1;
                else if (newTemplate.lan == " Việt - Anh")
                    iLan = 2;

                SqlCommand cm = new SqlCommand("Proc_InsertDmbc");
                cm.CommandType = CommandType.StoredProcedure;
                cm.Parameters.Add(new SqlParameter("@ma_file", newTemplate.ma_file));
                cm.Parameters.Add(new SqlParameter("@mau", iMau));
                cm.Parameters.Add(new SqlParameter("@nhom_bc", newTemplate.nhom_bc));
                cm.Parameters.Add(new SqlParameter("@lan", iLan));
                cm.Parameters.Add(new SqlParameter("@report", newTemplate.report));
                cm.Parameters.Add(new SqlParameter("@caption", newTemplate.caption));
                cm.Parameters.Add(new SqlParameter("@caption2", newTemplate.caption2));
                cm.Parameters.Add(new SqlParameter("@title", newTemplate.title));
                cm.Parameters.Add(new SqlParameter("@status", newTemplate.status));
                cm.Parameters.Add(new SqlParameter("@default", newTemplate.def));
                cm.Parameters.Add(new SqlParameter("@nd51", newTemplate.nd51));
                cm.Parameters.Add(new SqlParameter("@subreport", newTemplate.subreport));
                cm.Parameters.Add(new SqlParameter("@refreport", newTemplate.refreport));
                cm.Parameters.Add(new SqlParameter("@hidden", newTemplate.hidden));
                cm.Parameters.Add(new SqlParameter("@mau_tu_in", mau_tu_in));
                cm.Parameters.Add(new SqlParameter("@so_lien", newTemplate.so_lien));
                cm.Parameters.Add(new SqlParameter("@stt", newTemplate.stt));
                cm.Parameters.Add(new SqlParameter("@sl_dong", newTemplate.sl_dong));
                cm.Parameters.Add(new SqlParameter("@pre_show", newTemplate.pre_show));

                // The first cell of the first result row carries the outcome; an empty result
                // throws and is reported as "0".
                DataTable dt2 = Sql.ExcuteReader(cm).Tables[0];
                string id = dt2.Rows[0][0].ToString();
                if (!id.Equals("0"))
                {
                    cm = new SqlCommand(
                    " Select "
                    + SqlTableObjectName
                    + " From "
                    + sqlViewName
                    + " where ma_file=@ma_file");
                    cm.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File ?? ""));

                    dt = Sql.ExcuteReader(cm).Tables[0];
                    QuickReport.QuickReport.AddQuickReport(dt);
                    // The sort applies only to the DefaultView; the rows in dt keep the order the
                    // query returned them in.
                    dt.DefaultView.Sort = "lan desc,mau desc, stt";
                    return id;
                }
            }
            catch (Exception exc)
            {
                System.Diagnostics.Debug.WriteLine(exc.Message);
            }
            return "0";
            #endregion
        }
        /// <summary>
        /// Same insert flow as the TemplateReport overload, reading fields from a row. Text fields
        /// go through ToString, so DBNull becomes an empty string. stt, sl_dong and pre_show are
        /// passed as raw values, so DBNull reaches the procedure as SQL NULL.
        /// </summary>
        public static string InsertTemplateReport(System.Data.DataRow newTemplate, string mau_tu_in)
        {
            #region
            try
            {
                int iMau = 0, iLan = 0;
                if (newTemplate["mau"].ToString() == "VND")
                    iMau = 0;
                else if (newTemplate["mau"].ToString() == "Ngoại tệ")
                    iMau = 1;

                if (newTemplate["lan"].ToString() == "Việt")
                    iLan = 0;
                else if (newTemplate["lan"].ToString() == "Anh")
                    iLan = 1;
                else if (newTemplate["lan"].ToString() == " Việt - Anh")
                    iLan = 2;

                SqlCommand cm = new SqlCommand("Proc_InsertDmbc");
                cm.CommandType = CommandType.StoredProcedure;
                cm.Parameters.Add(new SqlParameter("@ma_file", newTemplate["ma_file"].ToString()));
                cm.Parameters.Add(new SqlParameter("@mau", iMau));
                cm.Parameters.Add(new SqlParameter("@nhom_bc", newTemplate["nhom_bc"].ToString()));
                cm.Parameters.Add(new SqlParameter("@lan", iLan));
                cm.Parameters.Add(new SqlParameter("@report", newTemplate["report"].ToString()));
                cm.Parameters.Add(new SqlParameter("@caption", newTemplate["caption"].ToString()));
                cm.Parameters.Add(new SqlParameter("@caption2", newTemplate["caption2"].ToString()));
                cm.Parameters.Add(new SqlParameter("@title", newTemplate["title"].ToString()));
                cm.Parameters.Add(new SqlParameter("@status", newTemplate["status"].ToString()));
                cm.Parameters.Add(new SqlParameter("@default", newTemplate["default"].ToString()));
                cm.Parameters.Add(new SqlParameter("@nd51", newTemplate["nd51"].ToString()));
                cm.Parameters.Add(new SqlParameter("@subreport", newTemplate["subreport"].ToString()));
                cm.Parameters.Add(new SqlParameter("@refreport", newTemplate["refreport"].ToString()));
                cm.Parameters.Add(new SqlParameter("@hidden", newTemplate["hidden"].ToString()));
                cm.Parameters.Add(new SqlParameter("@mau_tu_in", mau_tu_in ));
                cm.Parameters.Add(new SqlParameter("@so_lien", newTemplate["so_lien"].ToString()));
                cm.Parameters.Add(new SqlParameter("@stt", newTemplate["stt"]));
                cm.Parameters.Add(new SqlParameter("@sl_dong", newTemplate["sl_dong"]));
                cm.Parameters.Add(new SqlParameter("@pre_show", newTemplate["pre_show"] ));

                DataTable dt2 = Sql.ExcuteReader(cm).Tables[0];
                string id = dt2.Rows[0][0].ToString();
                if (!id.Equals("0"))
                {
                    cm = new SqlCommand(
                    " Select "
                    + SqlTableObjectName
                    + " From "
                    + sqlViewName
                    + " where ma_file=@ma_file");
                    cm.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File ?? ""));

                    dt = Sql.ExcuteReader(cm).Tables[0];
                    QuickReport.QuickReport.AddQuickReport(dt);
                    dt.DefaultView.Sort = "lan desc,mau desc, stt";
                    return id;
                }
            }
            catch (Exception exc)
            {
                System.Diagnostics.Debug.WriteLine(exc.Message);
            }
            return "0";
            #endregion
        }

        /// <summary>
        /// Updates a template through Proc_ModifyDmbc, which also receives mau_ttqd but not
        /// mau_tu_in. Returns true only when the first result cell is "1", after reloading dt for
        /// the current group. Any other result or exception yields false, with nothing logged.
        /// </summary>
        public static bool ModifyTemplateReport(TemplateReport newTemplate)
        {
            #region Coding
            try
            {
                int iMau = 0, iLan = 0;
                if (newTemplate.mau == "VND")
                    iMau = 0;
                else if (newTemplate.mau == "Ngoại tệ")
                    iMau = 1;

                if (newTemplate.lan == "Việt")
                    iLan = 0;
                else if (newTemplate.lan == "Anh")
                    iLan = 1;
                else if (newTemplate.lan == " Việt - Anh")
                    iLan = 2;

                SqlCommand cm = new SqlCommand("Proc_ModifyDmbc");
                cm.CommandType = CommandType.StoredProcedure;

                cm.Parameters.Add(new SqlParameter("@ma_file", newTemplate.ma_file));
                cm.Parameters.Add(new SqlParameter("@mau", iMau));
                cm.Parameters.Add(new SqlParameter("@nhom_bc", newTemplate.nhom_bc));
                cm.Parameters.Add(new SqlParameter("@lan", iLan));
                cm.Parameters.Add(new SqlParameter("@report", newTemplate.report));
                cm.Parameters.Add(new SqlParameter("@caption", newTemplate.caption));
                cm.Parameters.Add(new SqlParameter("@caption2", newTemplate.caption2));
                cm.Parameters.Add(new SqlParameter("@title", newTemplate.title));
                cm.Parameters.Add(new SqlParameter("@status", newTemplate.status));
                cm.Parameters.Add(new SqlParameter("@default", newTemplate.def));
                cm.Parameters.Add(new SqlParameter("@nd51", newTemplate.nd51));
                cm.Parameters.Add(new SqlParameter("@mau_ttqd", newTemplate.mau_ttqd));
                cm.Parameters.Add(new SqlParameter("@subreport", newTemplate.subreport));
                cm.Parameters.Add(new SqlParameter("@refreport", newTemplate.refreport));
                cm.Parameters.Add(new SqlParameter("@hidden", newTemplate.hidden));
                cm.Parameters.Add(new SqlParameter("@so_lien", newTemplate.so_lien));
                cm.Parameters.Add(new SqlParameter("@stt", newTemplate.stt));
                cm.Parameters.Add(new SqlParameter("@sl_dong", newTemplate.sl_dong));
                cm.Parameters.Add(new SqlParameter("@pre_show", newTemplate.pre_show));

                DataTable dt2 = Sql.ExcuteReader(cm).Tables[0];
                string id = dt2.Rows[0][0].ToString();
                if (id.Equals("1"))
                {
                    cm = new SqlCommand(
                    " Select "
                    + SqlTableObjectName
                    + " From "
                    + sqlViewName
                    + " where ma_file=@ma_file"
                    );
                    cm.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File ?? ""));
                    dt = Sql.ExcuteReader(cm).Tables[0];
                    QuickReport.QuickReport.AddQuickReport(dt);
                    dt.DefaultView.Sort = "lan desc,mau desc, stt";
                    return true;
                }
            }
            catch { }
            return false;
            #endregion
        }

        /// <summary>
        /// Deletes the template identified by ma_file, mau code, lan code and report. The
        /// text-to-code mapping is the same as for insert. It returns true only when the procedure
        /// reports "1", reloading dt first; the reload sort omits stt.
        /// </summary>
        public static bool DeleteTemplateReport(TemplateReport newTemplate)
        {
            try
            {
                int iMau = 0, iLan = 0;
                if (newTemplate.mau == "VND")
                    iMau = 0;
                else if (newTemplate.mau == "Ngoại tệ")
                    iMau = 1;

                if (newTemplate.lan == "Việt")
                    iLan = 0;
                else if (newTemplate.lan == "Anh")
                    iLan = 1;
                else if (newTemplate.lan == " Việt - Anh")
                    iLan = 2;

                SqlCommand cm = new SqlCommand("Proc_DeleteDmbc");
                cm.CommandType = CommandType.StoredProcedure;
                cm.Parameters.Add(new SqlParameter("@ma_file", newTemplate.ma_file));
                cm.Parameters.Add(new SqlParameter("@mau", iMau));
                cm.Parameters.Add(new SqlParameter("@lan", iLan));
                cm.Parameters.Add(new SqlParameter("@report", newTemplate.report));
                DataTable dt2 = Sql.ExcuteReader(cm).Tables[0];
                string id = dt2.Rows[0][0].ToString();
                if (id.Equals("1"))
                {
                    cm = new SqlCommand(
                    " Select "
                    + SqlTableObjectName
                    + " From "
                    + sqlViewName
                    + " where ma_file=@ma_file"
                    );
                    cm.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File ?? ""));
                    dt = Sql.ExcuteReader(cm).Tables[0];
                    QuickReport.QuickReport.AddQuickReport(dt);
                    dt.DefaultView.Sort = "lan desc,mau desc";
                    return true;
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Checks by reflection whether BasicGridView exposes a public member named AllowDrillDown;
        /// GetMembers without flags lists only public members.
        /// </summary>
        public static bool GetMode()
        {

            MemberInfo[] membersOfMyType = typeof(BasicGridView).GetMembers();
            if (membersOfMyType.Any(x => x.Name == "AllowDrillDown"))
                return true;
            else return false;


        }
        /// <summary>
        /// Saves the chosen template id and printer for the current group and user. It returns true
        /// whenever the call completes, whatever row count results; failures are logged and return
        /// false.
        /// </summary>
        public static bool UpdateDmbcuser(int id,string printer)
        {
            try
            {
                SqlCommand cm = new SqlCommand("[Proc_UpdateDmbcuser]");
                cm.CommandType = CommandType.StoredProcedure;
                cm.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File));
                cm.Parameters.Add(new SqlParameter("@user_name", StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString() ));
                cm.Parameters.Add(new SqlParameter("@id", id));
                cm.Parameters.Add(new SqlParameter("@printer", printer));


                Sql.ExcuteNonQuery(cm);
                return true;
            }
            catch(Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
            return false;
        }        
        #endregion Method

        #region Function
        /// <summary>
        /// Returns the file's MD5 as lowercase hex, two digits per byte, so 16 bytes give 32
        /// characters. It opens the file on its own, separately from ReadBinFileToBytes.
        /// </summary>
        private static string GetMD5HashFromFile(string fileName)
        {
            FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the whole file as bytes, or null after logging if it cannot be opened or read.
        /// </summary>
        private static byte[] ReadBinFileToBytes(String BinFilePathOut)
        {
            byte[] File = null;
            try
            {
                //Open a Filestream to the bin file
                FileStream FS = new FileStream(BinFilePathOut, FileMode.Open, FileAccess.Read);
                BinaryReader BR = new BinaryReader(FS);

                // The stream length is cast to int, so the whole file is read in one call.
                File = BR.ReadBytes((int)FS.Length);
                BR.Close();
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
            return File;
        }

        /// <summary>
        /// Replaces a template's stored file bytes, MD5 hash and host machine name. Returns the
        /// affected row count, which is 0 when the id has no stored data yet, or -1 after logging
        /// an exception.
        /// </summary>
        public static int CopyReport(string id, string filename)
        {
            try
            {
                byte[] MyData = ReadBinFileToBytes(filename);
                string hashcode = GetMD5HashFromFile(filename);
                SqlCommand cm = new SqlCommand();
                // The rpt_data IS NOT NULL condition limits this to rows that already hold file
                // data; it never fills an empty row.
                cm.CommandText = "UPDATE dmbc SET " +
                    "rpt_data = @rpt_data," +
                    "hash_code = @hash_code, " +
                    "host = @host " +
                    " WHERE id = @id AND rpt_data IS NOT NULL";

                // params
                cm.Parameters.Add("@rpt_data", SqlDbType.Image).Value = MyData;
                cm.Parameters.Add("@hash_code", SqlDbType.VarChar).Value = hashcode;
                cm.Parameters.Add("@host", SqlDbType.VarChar).Value = System.Environment.MachineName;
                // The id text is converted to int when the command runs; text that is not an
                // integer throws inside the try and yields -1.
                cm.Parameters.Add("@id", SqlDbType.Int).Value = id;
                return Sql.ExcuteNonQuery(cm);
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
            return -1;

        }
        #endregion Function
 
        #region Buildin
        /// <summary>
        /// Calls GetReportUNC with the group, the user and the three parsed ids. If the first
        /// result table has rows, it becomes dtdmbcuser; otherwise dtdmbcuser is left unchanged.
        /// Either way _dtReportUNC ends up as the second result set. There is no try block, so
        /// database errors reach the caller.
        /// </summary>
        public static void setActiveReportUNC()
        {
            String _ma_file = SqlTableObjectMa_File.Trim();
            String _user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();

            int _iReported_v = 0;
            int _iReported_e = 0;
            int _iReported_b = 0;
            // TryParse leaves 0 for empty or non-numeric text, so the procedure always gets an
            // integer.
            int.TryParse(_idreport_v.Trim(), out _iReported_v);
            int.TryParse(_idreport_e.Trim(), out _iReported_e);
            int.TryParse(_idreport_b.Trim(), out _iReported_b);

            SqlCommand cm = new SqlCommand("[GetReportUNC]");
            cm.CommandType = CommandType.StoredProcedure;
            cm.Parameters.Add(new SqlParameter("@ma_file", _ma_file));
            cm.Parameters.Add(new SqlParameter("@user_name", _user_name));
            cm.Parameters.Add(new SqlParameter("@id_v", _iReported_v));
            cm.Parameters.Add(new SqlParameter("@id_e", _iReported_e));
            cm.Parameters.Add(new SqlParameter("@id_b", _iReported_b));
            DataSet DS = Sql.ExcuteReader(cm);
            DataTable dt = DS.Tables[0];
            bool getUserTable = false;
            if (dt.Rows.Count > 0)
            {
                // Removing the first table shifts the next one to index 0, which is why the pick
                // below uses Tables[0] in this case and Tables[1] otherwise.
                DS.Tables.Remove(dt);
                getUserTable = true;
                dtdmbcuser = dt;
            }
            _dtReportUNC = new DataTable();
            _dtReportUNC = getUserTable ? DS.Tables[0] : DS.Tables[1];
        }
        #endregion
    }
    #endregion ReportManager
}
