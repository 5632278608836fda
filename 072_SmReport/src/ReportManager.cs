/*
 * Loads the report templates of one report group from the v_dmbc view into shared static tables,
 * picks a starting template for the user, and hands the data to print to a preview form. The
 * constructors and CreateReportManager run a two-statement batch: the first result becomes dt and
 * the second becomes dtdmbcuser. When the user has no saved choice, a row pointing at a default
 * template is added in memory. Preview stores the dataset in DataSetReport before opening the
 * modal form held in _frm. The template methods call stored procedures on dmbc and, on success,
 * reload dt for the group in SqlTableObjectMa_File, so a constructor or CreateReportManager must
 * set that field first.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Security.Cryptography;
using System.Text;
using Infragistics.Windows.DataPresenter;
using DevExpress.XtraReports.UI;
using System.IO;

using SysLib;
using SmErrorLib;
using SmVoucherLib;
using JalroTra;
using Sql = JalroTra.Sql;
using System.Security;
using System.Data.SqlClient;

namespace SmReport
{
    /// <summary>
    /// Every field except _frm is static, so two ReportManager objects share dt, dtdmbcuser, the
    /// filter fragment and the preview data. The last constructor or load to run decides what every
    /// caller sees.
    /// </summary>
    public class ReportManager
    {
        public static string sqlTableName = "dmbc";
        public static string sqlViewName = "v_dmbc";
        /// <summary>
        /// Column list used by every SELECT on sqlViewName here; default is bracketed because
        /// DEFAULT is a T-SQL keyword. The reloads after insert, modify and delete use the same
        /// list, so dt keeps its columns across reloads.
        /// </summary>
        public static string SqlTableObjectName = "id,stt,ma_file,nhom_bc,mau,lan,report,caption,caption2,title,status,[default],subreport,"+
                                                "hidden,refreport,nd51,mau_tu_in,so_lien,sl_dong,pre_show,is_hddt,mau_ttqd,tt68,rpt_inlt";
        /// <summary>
        /// Report group code, set by each constructor and by CreateReportManager. The reload
        /// queries, UpdateDmbcuser and setActiveReportUNC read it later, so those calls only make
        /// sense after a load.
        /// </summary>
        public static string SqlTableObjectMa_File;
        /// <summary>
        /// Dataset the preview works on; Preview replaces it with the caller's object and
        /// InitDataReportManager with a trimmed copy.
        /// </summary>
        public static DataSet DataSetReport = null;
        /// <summary>
        /// Adapter passed to the second Preview overload; the first overload resets it to null, so
        /// an adapter from an earlier preview does not linger.
        /// </summary>
        public static SqlDataAdapter DataAdapterReport = null;

        public static string Root = System.Reflection.Assembly.GetExecutingAssembly().Location;

        #region Calling sysObject

        public static SysObject SysObj;
        /// <summary>
        /// Filled by reference through RemotingClient.InitClientRemoteReportObject at the start of
        /// each constructor and of CreateReportManager.
        /// </summary>
        public static ReportObject ReportObj;

        #endregion

        #region Khoi tao: ghi report, xu ly dataset, danh sach list view

        /// <summary>
        /// Template rows of the current group, taken from the first result of the load batch. Every
        /// load replaces it, as does each successful insert, modify or delete.
        /// </summary>
        public static DataTable dt = new System.Data.DataTable();
        /// <summary>
        /// The user's saved template choice from dmbcuser. It may receive an in-memory default row
        /// when the load finds none, and setActiveReportUNC replaces it when its procedure returns
        /// rows.
        /// </summary>
        public static DataTable dtdmbcuser = new System.Data.DataTable();

        public static string reportfilter = "";
        public static int KindStyleReport = -1;// -1: Hien tat ca va hien KindRowReport; 0: Chi hien loai 01; 1: Chi hien loai 02; 2: Chi hien loai 03

        /// <summary>
        /// Set only by the four-argument constructor; the other loads leave its previous value in
        /// place.
        /// </summary>
        public static string nh_bc = string.Empty;

        /// <summary>
        /// SQL fragment appended to the WHERE clause of the constructors' query; it is rebuilt from
        /// the options on every constructor call.
        /// </summary>
        public static string _mau_ttqd = string.Empty;

        /// <summary>
        /// Shared by the GetPath methods below to get the folder prefix of a template file.
        /// </summary>
        public static ReportDrive Drive = new ReportDrive();

        /// <summary>
        /// Loads the templates of ReportGroupName under the mau_ttqd and tt68 filters, stores them
        /// in dt and the user's saved choice in dtdmbcuser. When the group has templates but no
        /// saved choice, it adds an in-memory choice row. LocalSysObj is not read; the options and
        /// the user name come from StartupBase.SysObj. An exception is logged, and the statics keep
        /// whatever had been assigned before the failure.
        /// </summary>
        public ReportManager(SysObject LocalSysObj, string ReportGroupName)
        {
            // Created before the try block, so the instance has a form even when loading fails.
            _frm = new FrmManageReport();
            try
            {
                SysLib.RemotingClient.InitClientRemoteReportObject(ref ReportObj);
                bool ischeck = true;

                // Only the first ';'-separated value of M_MAU_TT_QD is used. For an option of
                // "A;B" the clause becomes and (mau_ttqd like 'A%' or isnull(mau_ttqd,'')=''), so
                // rows with a blank mau_ttqd pass as well.
                string[] arrMattqd = StartupBase.SysObj.GetOption("M_MAU_TT_QD").ToString().Split(';');

                bool TT_AD_HDDT = StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2");
                // String.Split returns at least one element, so this branch always runs and
                // _mau_ttqd is rebuilt from scratch on each load instead of growing.
                if (arrMattqd.Length > 0)
                {
                    // The option value is concatenated into the SQL text rather than bound as a
                    // parameter. Each single quote is doubled so the value stays inside the
                    // literal: O'K becomes O''K.
                    _mau_ttqd = " and (mau_ttqd like '" + arrMattqd[0].Trim().Replace("'", "''") + "%' or isnull(mau_ttqd,'')='')";
                }
                // The tt68 condition keeps rows flagged '1' when M_TT_AD_HDDT is "2" and rows
                // flagged '0' otherwise; rows with a blank tt68 pass in both cases.
                if (TT_AD_HDDT)
                {
                    _mau_ttqd = _mau_ttqd + " and (tt68 like '1' or isnull(tt68,'')='')";
                }
                else
                {
                    _mau_ttqd = _mau_ttqd + " and (tt68 like '0' or isnull(tt68,'')='')";
                }
                SqlTableObjectMa_File = ReportGroupName;
                #region
                // Two statements in one command. The first selects the group's templates,
                // excluding any with a non-blank is_rptlt, ordered by lan, mau, stt. The second
                // selects the dmbcuser rows for the group and the user. Their results arrive as
                // Tables[0] and Tables[1] in that order.
                SqlCommand myCommand = new SqlCommand(

                      " Select "
                    + SqlTableObjectName
                    + " From "
                    + sqlViewName
                    + " where ma_file=@ma_file"
                    + (_mau_ttqd != string.Empty ? _mau_ttqd : "")
                    + " and ISNULL(is_rptlt, '') = '' ORDER BY lan,mau,stt;"
                    );

                // Here ma_file and user_name are compared with LIKE, so a % or _ in either value
                // acts as a wildcard, while the first statement compares ma_file with =.
                myCommand.CommandText = myCommand.CommandText
                    + " SELECT * FROM dmbcuser WHERE ma_file LIKE @ma_file AND user_name LIKE @user_name";
                // A null group name is sent as an empty string; both statements share this one
                // parameter.
                myCommand.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File ?? string.Empty));
                // Reads the first row of UserInfo; an empty UserInfo throws here, and the catch
                // block ends the load.
                myCommand.Parameters.Add(new SqlParameter("@user_name", StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString()));
                #endregion
                
                // Sql.ExcuteReader runs the whole batch and returns both results in one DataSet.
                DataSet data_src = Sql.ExcuteReader(myCommand);
                dt = data_src.Tables[0];
                // Called on the fresh table before anything else reads it; every reload of dt in
                // this class repeats the call.
                QuickReport.AddQuickReport(dt);
                dtdmbcuser = data_src.Tables[1];

                // A default choice is built only when the group has at least one template and the
                // user has no saved row; otherwise dtdmbcuser stays as loaded, possibly empty.
                if(dt.Rows.Count>0)
                if (dtdmbcuser.Rows.Count == 0)
                {
                    // Rows flagged as default. The choice below prefers, in order: a default row
                    // with mau 'VND' and lan 'Việt', then the first default row, then a
                    // non-default row with that mau and lan, and last the first row of dt in the
                    // query's ordering.
                    DataRow[] dRowdeft = dt.Select("[default] = 1");
                    if (ischeck)
                    {
                        if (dRowdeft.Length > 0)
                        {
                            // CopyToDataTable throws on an empty array, which the length check
                            // above rules out. The returned row belongs to the copy, but only its
                            // id is read.
                            DataRow dr_start_VND_V = get_Start_VND_V(dRowdeft.CopyToDataTable());
                            if (dr_start_VND_V != null)
                            {
                                // The new row is only added to the in-memory table; this
                                // constructor sends no write to dmbcuser. Columns not set here
                                // keep their defaults.
                                DataRow dr = dtdmbcuser.NewRow();
                                // The group and user in the new row are the same values the second
                                // statement filtered on.
                                dr["ma_file"] = SqlTableObjectMa_File;
                                dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                dr["id"] = dr_start_VND_V["id"];
                                dtdmbcuser.Rows.Add(dr);
                            }
                            else
                            {
                                DataRow dr = dtdmbcuser.NewRow();
                                dr["ma_file"] = SqlTableObjectMa_File;
                                dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                dr["id"] = dRowdeft[0]["id"];
                                dtdmbcuser.Rows.Add(dr);
                            }
                        }
                        else
                        {
                            // With no default rows, the whole of dt is searched for the
                            // 'VND'/'Việt' pair instead. Example: rows (Anh, VND) then (Việt,
                            // VND), none flagged default, give the id of the second row; if
                            // neither row matched, dt.Rows[0]'s id would be used.
                            DataRow dr_start_VND_V = get_Start_VND_V(dt);
                            if (dr_start_VND_V != null)
                            {
                                DataRow dr = dtdmbcuser.NewRow();
                                dr["ma_file"] = SqlTableObjectMa_File;
                                dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                dr["id"] = dr_start_VND_V["id"];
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
                        ischeck = false;
                    }
                    else
                    {
                        if (dRowdeft.Length > 0)
                        {
                            DataRow dr = dtdmbcuser.NewRow();
                            dr["ma_file"] = SqlTableObjectMa_File;
                            dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                            dr["id"] = dRowdeft[0]["id"];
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
                    if (dtdmbcuser.Rows.Count == 0)
                    if (dRowdeft.Length > 0)
                    {
                        DataRow dr = dtdmbcuser.NewRow();
                        dr["ma_file"] = SqlTableObjectMa_File;
                        dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                        dr["id"] = dRowdeft[0]["id"];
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

            }
            catch (Exception ex)
            {
                // Errors from reading the options, from the query or from the choice logic all
                // land here; dt and dtdmbcuser keep whatever was assigned before the failure.
                ErrorLog.CatchMessage(ex);
            }

        }
        /// <summary>
        /// The preview form of this instance, opened by the Preview overloads; it is the only
        /// per-instance field.
        /// </summary>
        public FrmManageReport _frm;
        /// <summary>
        /// Same load and default choice as the two-argument constructor. It also copies
        /// _KindStyleReport into the static KindStyleReport when the value lies between -1 and 2.
        /// Any exception is discarded without logging.
        /// </summary>
        public ReportManager(SysObject LocalSysObj, string ReportGroupName, int _KindStyleReport)
        {
            _frm = new FrmManageReport();
            try
            {
                SysLib.RemotingClient.InitClientRemoteReportObject(ref ReportObj);
                bool ischeck = true;
                // Same option handling as the two-argument constructor: only the first part of
                // M_MAU_TT_QD is used, and _mau_ttqd is rebuilt.
                string[] arrMattqd = StartupBase.SysObj.GetOption("M_MAU_TT_QD").ToString().Split(';');

                bool TT_AD_HDDT = StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2");
                if (arrMattqd.Length > 0)
                {
                    _mau_ttqd = " and (mau_ttqd like '" + arrMattqd[0].Trim().Replace("'", "''") + "%' or isnull(mau_ttqd,'')='')";
                }
                if (TT_AD_HDDT)
                {
                    _mau_ttqd = _mau_ttqd + " and (tt68 like '1' or isnull(tt68,'')='')";
                }
                else
                {
                    _mau_ttqd = _mau_ttqd + " and (tt68 like '0' or isnull(tt68,'')='')";
                }

                SqlTableObjectMa_File = ReportGroupName;
                // Out-of-range values keep the previous static value: passing 5 after an earlier
                // load with 1 leaves KindStyleReport at 1.
                if (_KindStyleReport >= -1 && _KindStyleReport <= 2)
                    KindStyleReport = _KindStyleReport;

               
                // Same two-statement batch as in the two-argument constructor, with the same
                // filters and ordering.
                SqlCommand myCommand = new SqlCommand(

                      " Select "
                    + SqlTableObjectName
                    + " From "
                    + sqlViewName
                    + " where ma_file=@ma_file"
                    + (_mau_ttqd != string.Empty ? _mau_ttqd : "")
                    + " and ISNULL(is_rptlt, '') = '' ORDER BY lan,mau,stt;"
                    );

                myCommand.CommandText = myCommand.CommandText
                    + " SELECT * FROM dmbcuser WHERE ma_file LIKE @ma_file AND user_name LIKE @user_name";
                myCommand.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File ?? string.Empty));
                myCommand.Parameters.Add(new SqlParameter("@user_name", StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString()));

                // The results follow the batch order: Tables[0] holds the templates and Tables[1]
                // the user's saved choice.
                DataSet data_src = Sql.ExcuteReader(myCommand);
                dt = data_src.Tables[0];
                QuickReport.AddQuickReport(dt);
                dtdmbcuser = data_src.Tables[1];


                // Same preference as in the two-argument constructor: a VND/Việt default row, then
                // the first default row, then a VND/Việt row, then the first row.
                if (dt.Rows.Count > 0)
                    if (dtdmbcuser.Rows.Count == 0)
                    {
                        DataRow[] dRowdeft = dt.Select("[default] = 1");
                        if (ischeck)
                        {
                            if (dRowdeft.Length > 0)
                            {
                                DataRow dr_start_VND_V = get_Start_VND_V(dRowdeft.CopyToDataTable());
                                if (dr_start_VND_V != null)
                                {
                                    DataRow dr = dtdmbcuser.NewRow();
                                    dr["ma_file"] = SqlTableObjectMa_File;
                                    dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                    dr["id"] = dr_start_VND_V["id"];
                                    dtdmbcuser.Rows.Add(dr);
                                }
                                else
                                {
                                    DataRow dr = dtdmbcuser.NewRow();
                                    dr["ma_file"] = SqlTableObjectMa_File;
                                    dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                    dr["id"] = dRowdeft[0]["id"];
                                    dtdmbcuser.Rows.Add(dr);
                                }
                            }
                            else
                            {
                                DataRow dr_start_VND_V = get_Start_VND_V(dt);
                                if (dr_start_VND_V != null)
                                {
                                    DataRow dr = dtdmbcuser.NewRow();
                                    dr["ma_file"] = SqlTableObjectMa_File;
                                    dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                    dr["id"] = dr_start_VND_V["id"];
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
                            ischeck = false;
                        }
                        else
                        {
                            if (dRowdeft.Length > 0)
                            {
                                DataRow dr = dtdmbcuser.NewRow();
                                dr["ma_file"] = SqlTableObjectMa_File;
                                dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                dr["id"] = dRowdeft[0]["id"];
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

                    }
            }
            catch
            {
            }

        }
        /// <summary>
        /// Like the three-argument constructor, and it also stores nhom_bc in the static nh_bc.
        /// nhom_bc does not enter the query here, so dt holds the whole group, as it does with the
        /// other constructors.
        /// </summary>
        public ReportManager(SysObject LocalSysObj, string ReportGroupName, int _KindStyleReport, string nhom_bc)
        {
            _frm = new FrmManageReport();
            try
            {
                bool ischeck = true;
                SysLib.RemotingClient.InitClientRemoteReportObject(ref ReportObj);

                // Assigned before the options are read, so nh_bc is set even when a later step
                // throws.
                nh_bc = nhom_bc;
                string[] arrMattqd = StartupBase.SysObj.GetOption("M_MAU_TT_QD").ToString().Split(';');

                bool TT_AD_HDDT = StartupBase.SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2");
                if (arrMattqd.Length > 0)
                {
                    _mau_ttqd = " and (mau_ttqd like '" + arrMattqd[0].Trim().Replace("'", "''") + "%' or isnull(mau_ttqd,'')='')";
                }
                if (TT_AD_HDDT)
                {
                    _mau_ttqd = _mau_ttqd + " and (tt68 like '1' or isnull(tt68,'')='')";
                }
                else
                {
                    _mau_ttqd = _mau_ttqd + " and (tt68 like '0' or isnull(tt68,'')='')";
                }

                SqlTableObjectMa_File = ReportGroupName;
                // Same range rule as the three-argument constructor: only -1 to 2 replaces
                // KindStyleReport.
                if (_KindStyleReport >= -1 && _KindStyleReport <= 2)
                    KindStyleReport = _KindStyleReport;

                
                SqlCommand myCommand = new SqlCommand(

                      " Select "
                    + SqlTableObjectName
                    + " From "
                    + sqlViewName
                    + " where ma_file=@ma_file"
                    + (_mau_ttqd != string.Empty ? _mau_ttqd : "")
                    + " and ISNULL(is_rptlt, '') = '' ORDER BY lan,mau,stt;"
                    );

                myCommand.CommandText = myCommand.CommandText
                    + " SELECT * FROM dmbcuser WHERE ma_file LIKE @ma_file AND user_name LIKE @user_name";
                myCommand.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File ?? string.Empty));
                myCommand.Parameters.Add(new SqlParameter("@user_name", StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString()));

                DataSet data_src = Sql.ExcuteReader(myCommand);
                dt = data_src.Tables[0];
                QuickReport.AddQuickReport(dt);
                dtdmbcuser = data_src.Tables[1];

                // Builds the in-memory default choice with the same preference order as the other
                // constructors.
                if (dt.Rows.Count > 0)
                    if (dtdmbcuser.Rows.Count == 0)
                    {
                        DataRow[] dRowdeft = dt.Select("[default] = 1");
                        if (ischeck)
                        {
                            if (dRowdeft.Length > 0)
                            {
                                DataRow dr_start_VND_V = get_Start_VND_V(dRowdeft.CopyToDataTable());
                                if (dr_start_VND_V != null)
                                {
                                    DataRow dr = dtdmbcuser.NewRow();
                                    dr["ma_file"] = SqlTableObjectMa_File;
                                    dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                    dr["id"] = dr_start_VND_V["id"];
                                    dtdmbcuser.Rows.Add(dr);
                                }
                                else
                                {
                                    DataRow dr = dtdmbcuser.NewRow();
                                    dr["ma_file"] = SqlTableObjectMa_File;
                                    dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                    dr["id"] = dRowdeft[0]["id"];
                                    dtdmbcuser.Rows.Add(dr);
                                }
                            }
                            else
                            {
                                DataRow dr_start_VND_V = get_Start_VND_V(dt);
                                if (dr_start_VND_V != null)
                                {
                                    DataRow dr = dtdmbcuser.NewRow();
                                    dr["ma_file"] = SqlTableObjectMa_File;
                                    dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                    dr["id"] = dr_start_VND_V["id"];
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
                            ischeck = false;
                        }
                        else
                        {
                            if (dRowdeft.Length > 0)
                            {
                                DataRow dr = dtdmbcuser.NewRow();
                                dr["ma_file"] = SqlTableObjectMa_File;
                                dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                dr["id"] = dRowdeft[0]["id"];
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
                    }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Static load that needs no instance and no form. It fills dt and dtdmbcuser and builds
        /// the default choice like the constructors, but it matches ma_file with LIKE and applies
        /// neither the mau_ttqd nor the tt68 condition. KindStyleReport, nh_bc and _mau_ttqd are
        /// left untouched, and exceptions are logged.
        /// </summary>
        public static void CreateReportManager(SysObject LocalSysObj, string ReportGroupName)
        {
            try
            {
                bool ischeck = true;
                SysLib.RemotingClient.InitClientRemoteReportObject(ref ReportObj);

                SqlTableObjectMa_File = ReportGroupName;
                // Document type code taken from SmVoucherLib.StartUpTrans. The parameter is always
                // sent, but the query only uses it when the M_MAU_IN_HDDT branch below adds its
                // condition.
                string mctte = SmVoucherLib.StartUpTrans.Ma_ct;

                string sql = " Select "
                              + SqlTableObjectName
                              + " From "
                              + sqlViewName
                              + " where (ma_file LIKE @ma_file"
                              + " and ISNULL(is_rptlt, '') = '')";
                // With M_MAU_IN_HDDT = "1", templates from other groups are also loaded when
                // ma_file or report contains the code and nhom_bc contains CUST. Example: code X1
                // pulls in a row with report 'AB_X1' and nhom_bc 'CUST01'. The is_rptlt test sits
                // inside the first parenthesis only, so rows matched by this OR are not filtered
                // on it.
                if (StartupBase.SysObj.GetOption("M_MAU_IN_HDDT").ToString().Trim().Equals("1"))
                {
                    // SQL Server builds '%' + @ma_ct + '%' itself, so the code is bound as a
                    // parameter and still matched as a substring.
                    sql = sql + " OR((ma_file LIKE '%' + @ma_ct + '%' OR report LIKE '%' + @ma_ct + '%')" +
                                                        "AND ISNULL(nhom_bc, '') LIKE '%CUST%')";
                }
                sql = sql + " ORDER BY lan,mau,stt;";

                // The batch gets its second statement appended below, as in the constructors, so
                // Tables[1] is again the user's dmbcuser rows.
                SqlCommand myCommand = new SqlCommand(sql);

                myCommand.CommandText = myCommand.CommandText
                    + " SELECT * FROM dmbcuser WHERE ma_file LIKE @ma_file AND user_name LIKE @user_name";
                myCommand.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File ?? string.Empty));
                myCommand.Parameters.Add(new SqlParameter("@ma_ct", mctte ?? string.Empty));
                myCommand.Parameters.Add(new SqlParameter("@user_name", StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString()));

                DataSet data_src = Sql.ExcuteReader(myCommand);
                dt = data_src.Tables[0];
                QuickReport.AddQuickReport(dt);
                dtdmbcuser = data_src.Tables[1];

                if (dt.Rows.Count > 0)
                    if (dtdmbcuser.Rows.Count == 0)
                    {
                        // Unlike in the constructors, dt may here include rows from other groups
                        // through the M_MAU_IN_HDDT condition, and the default choice can pick
                        // among them too.
                        DataRow[] dRowdeft = dt.Select("[default] = 1");
                        if (ischeck)
                        {
                            if (dRowdeft.Length > 0)
                            {
                                DataRow dr_start_VND_V = get_Start_VND_V(dRowdeft.CopyToDataTable());
                                if (dr_start_VND_V != null)
                                {
                                    DataRow dr = dtdmbcuser.NewRow();
                                    dr["ma_file"] = SqlTableObjectMa_File;
                                    dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                    dr["id"] = dr_start_VND_V["id"];
                                    dtdmbcuser.Rows.Add(dr);
                                }
                                else
                                {
                                    DataRow dr = dtdmbcuser.NewRow();
                                    dr["ma_file"] = SqlTableObjectMa_File;
                                    dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                    dr["id"] = dRowdeft[0]["id"];
                                    dtdmbcuser.Rows.Add(dr);
                                }
                            }
                            else
                            {
                                DataRow dr_start_VND_V = get_Start_VND_V(dt);
                                if (dr_start_VND_V != null)
                                {
                                    DataRow dr = dtdmbcuser.NewRow();
                                    dr["ma_file"] = SqlTableObjectMa_File;
                                    dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                    dr["id"] = dr_start_VND_V["id"];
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
                            ischeck = false;
                        }
                        else
                        {
                            if (dRowdeft.Length > 0)
                            {
                                DataRow dr = dtdmbcuser.NewRow();
                                dr["ma_file"] = SqlTableObjectMa_File;
                                dr["user_name"] = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
                                dr["id"] = dRowdeft[0]["id"];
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
                    }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// Returns the first row, in the table's current row order, whose mau is 'VND' and whose
        /// lan is 'Việt', or null when none matches. The comparison follows the table's
        /// CaseSensitive setting, which is false unless changed.
        /// </summary>
        public static DataRow get_Start_VND_V(DataTable dt)
        {
            DataRow[] rows = dt.Select("mau = 'VND' AND lan = 'Việt'");
            return rows.Length > 0 ? rows[0] : null;
        }

        #endregion

        #region Xu ly trong ReportManager

        /// <summary>
        /// Builds DataSetReport from a copy of LocalDataSet whose rows follow each table's
        /// DefaultView, so the report sees the same filter and sort as the view. Relations are
        /// detached while rows are replaced and re-attached afterwards. On an exception the error
        /// is logged and DataSetReport keeps its previous value.
        /// </summary>
        public static void InitDataReportManager(DataSet LocalDataSet)
        {
            try
            {
                // Copy takes both schema and data; the data is cleared below and refilled from the
                // views.
                DataSet DataSetMain = LocalDataSet.Copy();
                DataRelation[] drArray = null;
                // The relations are captured from the copy, so the objects re-attached at the end
                // belong to DataSetMain.
                if (LocalDataSet.Relations.Count > 0)
                {
                    drArray = new DataRelation[DataSetMain.Relations.Count];
                    DataSetMain.Relations.CopyTo(drArray, 0);
                }

                DataSetMain.Relations.Clear();

                for (int i = 0; i < LocalDataSet.Tables.Count; i++)
                {
                    DataSetMain.Tables[i].Rows.Clear();
                    DataTable dtMain = new DataTable();
                    // ToTable applies the view's RowFilter and Sort and keeps the column order,
                    // which lets the ItemArray below line up with DataSetMain's columns. Example:
                    // a view filtered to 3 of 10 rows leaves 3 rows in the report table.
                    dtMain = LocalDataSet.Tables[i].DefaultView.ToTable();
                    // The copied table takes the current thread culture, which governs
                    // culture-sensitive comparison and sorting inside that table.
                    DataSetMain.Tables[i].Locale = Thread.CurrentThread.CurrentCulture;
                    for (int j = 0; j < dtMain.Rows.Count; j++)
                    {
                        // so_ct values are trimmed before copying, so ' 0012 ' becomes '0012';
                        // null cells are skipped.
                        if (dtMain.Columns.Contains("so_ct"))
                            if (dtMain.Rows[j]["so_ct"] != null
                                && dtMain.Rows[j]["so_ct"] != DBNull.Value)
                                dtMain.Rows[j]["so_ct"] = dtMain.Rows[j]["so_ct"].ToString().Trim();
                        // Rows are added from their value arrays, so the new rows get the values
                        // but not the row state of the source rows.
                        DataSetMain.Tables[i].Rows.Add(dtMain.Rows[j].ItemArray);
                    }
                }

                if (drArray != null)
                    DataSetMain.Relations.AddRange(drArray);

                // Assigned only after all tables and relations are rebuilt, so a failure midway
                // leaves the previous DataSetReport in place.
                DataSetReport = DataSetMain;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Returns a copy of DataSetMain in which each row whose ma_nt equals the M_MA_NT0 option
        /// has ma_nt set to DBNull, and ty_gia too where that column exists. Tables without ma_nt
        /// are copied unchanged, and the input dataset is not modified. Returns null when SysO is
        /// null or on an exception, which is logged.
        /// </summary>
        public static DataSet ChangeMa_nt0DataReportManager(DataSet DataSetMain, SysObject SysO)
        {
            if (SysO == null) return null;
            try
            {
                DataSet dsNew = DataSetMain.Copy();
                for (int i = 0; i < dsNew.Tables.Count; i++)
                {
                    if (dsNew.Tables[i].Columns.Contains("ma_nt"))
                    {
                        bool blTyGia = dsNew.Tables[i].Columns.Contains("ty_gia");
                        for (int j = 0; j < dsNew.Tables[i].Rows.Count; j++)
                        {
                            // Exact, case-sensitive string comparison, with the option read again
                            // for each row. Example: with the option "X", rows holding "X" are
                            // cleared, while rows holding "x" or "X " are kept.
                            if (dsNew.Tables[i].Rows[j]["ma_nt"].ToString().Equals(SysO.GetOption("M_MA_NT0").ToString()))
                            {
                                dsNew.Tables[i].Rows[j]["ma_nt"] = DBNull.Value;
                                if (blTyGia)
                                    dsNew.Tables[i].Rows[j]["ty_gia"] = DBNull.Value;
                            }
                        }
                    }
                }
                return dsNew;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return null;
        }

        /// <summary>
        /// Points the shared DataSetReport at the caller's dataset itself rather than a copy and
        /// clears any adapter from an earlier call. It then blocks in the modal form until the form
        /// closes.
        /// </summary>
        public void Preview(DataSet LocalDataSet)
        {
            DataSetReport = LocalDataSet;
            DataAdapterReport = null;
            _frm.ShowDialog();
        }

        /// <summary>
        /// Like the one-argument Preview, but keeps LocalDataAdapter in DataAdapterReport while the
        /// dialog is open and afterwards, until the next Preview.
        /// </summary>
        public void Preview(DataSet LocalDataSet, SqlDataAdapter LocalDataAdapter)
        {
            DataSetReport = LocalDataSet;
            DataAdapterReport = LocalDataAdapter;
            _frm.ShowDialog();
        }

        #endregion

        #region Thao tac tren dmbc report

        /// <summary>
        /// Builds the file path of a template and its subreports from a grid record. It takes the
        /// folder prefix from Drive.GetPath, appends report plus .repx, then adds a '|' and the
        /// same prefix with the name plus .repx for each '|'-separated subreport. Example: prefix
        /// P, report R1 and subreport 'S1|S2' give PR1.repx|PS1.repx|PS2.repx. Returns an empty
        /// string when lan, mau or report is blank after trimming.
        /// </summary>
        public static string GetPathTemplateReport(Infragistics.Windows.DataPresenter.DataRecord currentRecord)
        {
            string path = Drive.GetPath(currentRecord.DataItem as DataRowView);
            string mau = currentRecord.Cells["mau"].Value.ToString().Trim();
            string lan = currentRecord.Cells["lan"].Value.ToString().Trim();
            string report = currentRecord.Cells["report"].Value.ToString().Trim();
            string[] subreport = null;
            // A DBNull or blank subreport leaves subreport null, so no '|' part is added.
            if (currentRecord.Cells["subreport"].Value != DBNull.Value && !String.IsNullOrEmpty(currentRecord.Cells["subreport"].Value.ToString().Trim()))
                subreport = currentRecord.Cells["subreport"].Value.ToString().Trim().Split('|');

            // Keeps the bare prefix, since path grows below and each subreport needs the prefix
            // alone.
            string path2 = path;

            if (!string.IsNullOrEmpty(lan) && !string.IsNullOrEmpty(mau) && !string.IsNullOrEmpty(report))
            {
                // Inserting at the end has the same effect as appending the extension.
                path += report.Insert(report.Length, ".repx");
                if (subreport != null)
                {
                    for (int i = 0; i < subreport.Length; i++)
                        path += "|" + path2 + subreport[i].Insert(subreport[i].Length, ".repx");
                }
                return path;
            }
            else
                return "";
        }
        /// <summary>
        /// Same path rule for a DataRow. The prefix comes from Drive.GetPath given the untrimmed
        /// mau and lan values, while the blank test uses the trimmed ones.
        /// </summary>
        public static string GetPathTemplateReport(DataRow currentRecord)
        {
            string path = Drive.GetPath(currentRecord["mau"].ToString(),currentRecord["lan"].ToString());
            string mau = currentRecord["mau"].ToString().Trim();
            string lan = currentRecord["lan"].ToString().Trim();
            string report = currentRecord["report"].ToString().Trim();
            string[] subreport = null;
            if (currentRecord["subreport"] != DBNull.Value && !String.IsNullOrEmpty(currentRecord["subreport"].ToString().Trim()))
                subreport = currentRecord["subreport"].ToString().Trim().Split('|');

            string path2 = path;

            if (!string.IsNullOrEmpty(lan) && !string.IsNullOrEmpty(mau) && !string.IsNullOrEmpty(report))
            {
                path += report.Insert(report.Length, ".repx");
                if (subreport != null)
                {
                    for (int i = 0; i < subreport.Length; i++)
                        path += "|" + path2 + subreport[i].Insert(subreport[i].Length, ".repx");
                }
                return path;
            }
            else
                return "";
        }
        /// <summary>
        /// Path of the template named in rpt_inlt, with .repx appended, using the same prefix and
        /// blank checks as GetPathTemplateReport; no subreports are added. rpt_inlt is read from
        /// the DataRowView behind the record rather than from a grid cell.
        /// </summary>
        public static string GetPathTemplateRpt_PreviewLT(Infragistics.Windows.DataPresenter.DataRecord currentRecord)
        {
            string path = Drive.GetPath(currentRecord.DataItem as DataRowView);
            string mau = currentRecord.Cells["mau"].Value.ToString().Trim();
            string lan = currentRecord.Cells["lan"].Value.ToString().Trim();
            string report_lt = (currentRecord.DataItem as DataRowView)["rpt_inlt"].ToString().Trim();
            if (!string.IsNullOrEmpty(lan) && !string.IsNullOrEmpty(mau) && !string.IsNullOrEmpty(report_lt))
            {
                path += report_lt.Insert(report_lt.Length, ".repx");
                return path;
            }
            else
                return "";
        }

        /// <summary>
        /// Counts rows in v_dmbc whose mau, lan and report match the template's values with LIKE,
        /// and returns true when there is at least one. Null fields are sent as empty strings. The
        /// int cast matches the int type that COUNT(*) returns.
        /// </summary>
        public static bool CheckExistsReport(TemplateReport template, DataTable tb)
        {
            bool exists = false;
            SqlCommand myCommand = new SqlCommand(" Select COUNT(*) From " + sqlViewName + " where mau LIKE @mau AND lan LIKE @lan AND report LIKE @report");
            myCommand.Parameters.Add(new SqlParameter("@mau", (object)template.mau ?? string.Empty));
            myCommand.Parameters.Add(new SqlParameter("@lan", (object)template.lan ?? string.Empty));
            myCommand.Parameters.Add(new SqlParameter("@report", (object)template.report ?? string.Empty));
            int reCount = (int)Sql.ExcuteScalar(myCommand);
            if (reCount > 0) exists = true;
            return exists;
        }

        /// <summary>
        /// Tao Report moi: INSERT INTO dmbc
        /// </summary>
        /// <param name="newTemplate">Ban mau ket hop voi tam report can tao moi</param>
        /// <returns>Log</returns>
        public static string InsertTemplateReport(TemplateReport newTemplate, string mau_tu_in)
        {
            try
            {
                // The text of mau and lan is mapped to the codes the procedure takes. mau "VND"
                // gives 0 and "Ngoại tệ" gives 1; lan "Việt" gives 0, "Anh" 1 and " Việt - Anh" 2.
                // The comparison is exact, including the leading space of the last value. Any
                // other text falls through to 0, so an unknown lan is sent as 0.
                int Mau = 0;
                int Lan = 0;
                if (newTemplate.mau == "VND") Mau = 0;
                else if (newTemplate.mau == "Ngoại tệ") Mau = 1;
                if (newTemplate.lan == "Việt") Lan = 0;
                else if (newTemplate.lan == "Anh") Lan = 1;
                else if (newTemplate.lan == " Việt - Anh") Lan = 2;

                // Proc_InsertDmbc takes the group from the template itself, while the reload below
                // uses SqlTableObjectMa_File.
                SqlCommand myCommand = new SqlCommand("Proc_InsertDmbc");
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add(new SqlParameter("@ma_file", newTemplate.ma_file));
                myCommand.Parameters.Add(new SqlParameter("@mau", Mau));
                myCommand.Parameters.Add(new SqlParameter("@nhom_bc", newTemplate.nhom_bc));
                myCommand.Parameters.Add(new SqlParameter("@lan", Lan));
                myCommand.Parameters.Add(new SqlParameter("@report", newTemplate.report));
                myCommand.Parameters.Add(new SqlParameter("@caption", newTemplate.caption));
                myCommand.Parameters.Add(new SqlParameter("@caption2", newTemplate.caption2));
                myCommand.Parameters.Add(new SqlParameter("@title", newTemplate.title));
                myCommand.Parameters.Add(new SqlParameter("@status", newTemplate.status));
                myCommand.Parameters.Add(new SqlParameter("@default", newTemplate.def));
                myCommand.Parameters.Add(new SqlParameter("@nd51", newTemplate.nd51));
                myCommand.Parameters.Add(new SqlParameter("@subreport", newTemplate.subreport));
                myCommand.Parameters.Add(new SqlParameter("@refreport", newTemplate.refreport));
                myCommand.Parameters.Add(new SqlParameter("@hidden", newTemplate.hidden));
                // mau_tu_in comes from the method argument, not from the template.
                myCommand.Parameters.Add(new SqlParameter("@mau_tu_in", mau_tu_in));
                myCommand.Parameters.Add(new SqlParameter("@so_lien", newTemplate.so_lien));
                myCommand.Parameters.Add(new SqlParameter("@stt", newTemplate.stt));
                myCommand.Parameters.Add(new SqlParameter("@sl_dong", newTemplate.sl_dong));
                myCommand.Parameters.Add(new SqlParameter("@pre_show", newTemplate.pre_show));


                // The first cell of the procedure's first result is its answer. "0" is treated as
                // failure, and any other value as success, which is returned to the caller.
                DataTable tb = Sql.ExcuteReader(myCommand).Tables[0];
                string result = tb.Rows[0][0].ToString();

                if (!result.Equals("0"))
                {
                    // Reloads dt for the current group so the list reflects the insert. Unlike the
                    // constructors' load, this query has no mau_ttqd, tt68 or is_rptlt condition
                    // and no ORDER BY; instead the view is sorted by lan desc, mau desc, stt.
                    myCommand = new System.Data.SqlClient.SqlCommand(
                    " Select "
                    + SqlTableObjectName
                    + " From "
                    + sqlViewName
                    + " where ma_file=@ma_file"
                    );
                    myCommand.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File ?? string.Empty));
                    
                    dt = Sql.ExcuteReader(myCommand).Tables[0];
                    QuickReport.AddQuickReport(dt);
                    dt.DefaultView.Sort = "lan desc,mau desc, stt";
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Exceptions only reach the debug output, and the method then returns "0", the
                // same value a refusal from the procedure gives.
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return "0";
        }

        /// <summary>
        /// Tao Report moi: INSERT INTO dmbc
        /// </summary>
        /// <param name="newTemplate">Ban mau ket hop voi tam report can tao moi</param>
        /// <returns>Log</returns>
        public static string InsertTemplateReport(DataRow newTemplate, string mau_tu_in)
        {
            // DataRow form of the insert. Every value is read from a column of newTemplate by
            // name, so the row needs all these columns; otherwise the lookup throws and "0" is
            // returned.
            try
            {
                int Mau = 0;
                int Lan = 0;
                // Same text-to-code mapping as the TemplateReport overload, applied to the
                // ToString of the cells.
                if (newTemplate["mau"].ToString() == "VND") Mau = 0;
                else if (newTemplate["mau"].ToString() == "Ngoại tệ") Mau = 1;
                if (newTemplate["lan"].ToString() == "Việt") Lan = 0;
                else if (newTemplate["lan"].ToString() == "Anh") Lan = 1;
                else if (newTemplate["lan"].ToString() == " Việt - Anh") Lan = 2;

                SqlCommand myCommand = new SqlCommand("Proc_InsertDmbc");
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add(new SqlParameter("@ma_file", newTemplate["ma_file"].ToString()));
                myCommand.Parameters.Add(new SqlParameter("@mau", Mau));
                myCommand.Parameters.Add(new SqlParameter("@nhom_bc", newTemplate["nhom_bc"].ToString()));
                myCommand.Parameters.Add(new SqlParameter("@lan", Lan));
                myCommand.Parameters.Add(new SqlParameter("@report", newTemplate["report"].ToString()));
                myCommand.Parameters.Add(new SqlParameter("@caption", newTemplate["caption"].ToString()));
                myCommand.Parameters.Add(new SqlParameter("@caption2", newTemplate["caption2"].ToString()));
                myCommand.Parameters.Add(new SqlParameter("@title", newTemplate["title"].ToString()));
                myCommand.Parameters.Add(new SqlParameter("@status", newTemplate["status"].ToString()));
                myCommand.Parameters.Add(new SqlParameter("@default", newTemplate["default"].ToString()));
                myCommand.Parameters.Add(new SqlParameter("@nd51", newTemplate["nd51"].ToString()));
                myCommand.Parameters.Add(new SqlParameter("@subreport", newTemplate["subreport"].ToString()));
                myCommand.Parameters.Add(new SqlParameter("@refreport", newTemplate["refreport"].ToString()));
                myCommand.Parameters.Add(new SqlParameter("@hidden", newTemplate["hidden"].ToString()));
                myCommand.Parameters.Add(new SqlParameter("@mau_tu_in", mau_tu_in));
                myCommand.Parameters.Add(new SqlParameter("@so_lien", newTemplate["so_lien"].ToString()));
                // stt, sl_dong and pre_show are passed as the raw cell objects, while the other
                // columns are sent as strings.
                myCommand.Parameters.Add(new SqlParameter("@stt", newTemplate["stt"]));
                myCommand.Parameters.Add(new SqlParameter("@sl_dong", newTemplate["sl_dong"]));
                myCommand.Parameters.Add(new SqlParameter("@pre_show", newTemplate["pre_show"]));


                DataTable tb = Sql.ExcuteReader(myCommand).Tables[0];
                string result = tb.Rows[0][0].ToString();

                // Same success rule as the other overload: any answer other than "0" reloads dt
                // and is returned.
                if (!result.Equals("0"))
                {
                    myCommand = new System.Data.SqlClient.SqlCommand(
                    " Select "
                    + SqlTableObjectName
                    + " From "
                    + sqlViewName
                    + " where ma_file=@ma_file"
                    );
                    myCommand.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File ?? string.Empty));
                    
                    dt = Sql.ExcuteReader(myCommand).Tables[0];
                    QuickReport.AddQuickReport(dt);
                    dt.DefaultView.Sort = "lan desc,mau desc, stt";
                    return result;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return "0";
        }

		/// <summary>
		/// Cap nhat Report: UPDATE dmbc
		/// </summary>
		/// <param name="newTemplate">Bao gom ban mau ket hop voi ten tam report</param>
		/// <returns></returns>
		public static bool ModifyTemplateReport(TemplateReport newTemplate)
		{
			// Same mau and lan mapping as the insert. The update also sends mau_ttqd, and it does
			// not send mau_tu_in.
			try
			{
				int Mau = 0;
				int Lan = 0;
				if (newTemplate.mau == "VND") Mau = 0;
				else if (newTemplate.mau == "Ngoại tệ") Mau = 1;
				if (newTemplate.lan == "Việt") Lan = 0;
				else if (newTemplate.lan == "Anh") Lan = 1;
				else if (newTemplate.lan == " Việt - Anh") Lan = 2;

				SqlCommand myCommand = new SqlCommand("Proc_ModifyDmbc");
				myCommand.CommandType = CommandType.StoredProcedure;
				myCommand.Parameters.Add(new SqlParameter("@ma_file", newTemplate.ma_file));
				myCommand.Parameters.Add(new SqlParameter("@mau", Mau));
				myCommand.Parameters.Add(new SqlParameter("@nhom_bc", newTemplate.nhom_bc));
				myCommand.Parameters.Add(new SqlParameter("@lan", Lan));
				myCommand.Parameters.Add(new SqlParameter("@report", newTemplate.report));
				myCommand.Parameters.Add(new SqlParameter("@caption", newTemplate.caption));
				myCommand.Parameters.Add(new SqlParameter("@caption2", newTemplate.caption2));
				myCommand.Parameters.Add(new SqlParameter("@title", newTemplate.title));
				myCommand.Parameters.Add(new SqlParameter("@status", newTemplate.status));
				myCommand.Parameters.Add(new SqlParameter("@default", newTemplate.def));
				myCommand.Parameters.Add(new SqlParameter("@nd51", newTemplate.nd51));
				myCommand.Parameters.Add(new SqlParameter("@mau_ttqd", newTemplate.mau_ttqd));
				myCommand.Parameters.Add(new SqlParameter("@subreport", newTemplate.subreport));
				myCommand.Parameters.Add(new SqlParameter("@refreport", newTemplate.refreport));
				myCommand.Parameters.Add(new SqlParameter("@hidden", newTemplate.hidden));
				myCommand.Parameters.Add(new SqlParameter("@so_lien", newTemplate.so_lien));
				myCommand.Parameters.Add(new SqlParameter("@stt", newTemplate.stt));
				myCommand.Parameters.Add(new SqlParameter("@sl_dong", newTemplate.sl_dong));
				myCommand.Parameters.Add(new SqlParameter("@pre_show", newTemplate.pre_show));


				DataTable tb = Sql.ExcuteReader(myCommand).Tables[0];
				string result = tb.Rows[0][0].ToString();

				// Only the answer "1" counts as success here, unlike the insert, which accepts
				// anything but "0". On success dt is reloaded as after an insert and true is
				// returned. Any exception is discarded and false returned.
				if (result.Equals("1"))
				{
					myCommand = new System.Data.SqlClient.SqlCommand(
					" Select "
					+ SqlTableObjectName
					+ " From "
					+ sqlViewName
					+ " where ma_file=@ma_file"
					);
					myCommand.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File ?? string.Empty));
					
					dt = Sql.ExcuteReader(myCommand).Tables[0];
					QuickReport.AddQuickReport(dt);
					dt.DefaultView.Sort = "lan desc,mau desc, stt";
					return true;
				}
			}
			catch
			{

			}
			return false;
		}

		/// <summary>
        /// Xoa Report: DELETE FROM dmbc
        /// </summary>
        /// <param name="newTemplate">Dieu kien xoa report trong dmbc</param>
        /// <returns></returns>
        public static bool DeleteTemplateReport(TemplateReport newTemplate)
        {
            try
            {
                // The row to delete is identified by ma_file, the mapped mau and lan codes, and
                // report; only these four values are sent.
                int Mau = 0;
                int Lan = 0;
                if (newTemplate.mau == "VND") Mau = 0;
                else if (newTemplate.mau == "Ngoại tệ") Mau = 1;
                if (newTemplate.lan == "Việt") Lan = 0;
                else if (newTemplate.lan == "Anh") Lan = 1;
                else if (newTemplate.lan == " Việt - Anh") Lan = 2;

                SqlCommand myCommand = new SqlCommand("Proc_DeleteDmbc");
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add(new SqlParameter("@ma_file", newTemplate.ma_file));
                myCommand.Parameters.Add(new SqlParameter("@mau", Mau));
                myCommand.Parameters.Add(new SqlParameter("@lan", Lan));
                myCommand.Parameters.Add(new SqlParameter("@report", newTemplate.report));

                DataTable tb = Sql.ExcuteReader(myCommand).Tables[0];
                string result = tb.Rows[0][0].ToString();

                // As with modify, only "1" counts as success and triggers the reload; exceptions
                // are discarded and give false.
                if (result.Equals("1"))
                {
                    myCommand = new System.Data.SqlClient.SqlCommand(
                    " Select "
                    + SqlTableObjectName
                    + " From "
                    + sqlViewName
                    + " where ma_file=@ma_file"
                    );
                    myCommand.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File ?? string.Empty));
                    
                    dt = Sql.ExcuteReader(myCommand).Tables[0];
                    QuickReport.AddQuickReport(dt);
                    // After a delete the view is sorted by lan and mau only, without stt.
                    dt.DefaultView.Sort = "lan desc,mau desc";
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Checks by reflection whether BasicGridView has a public member named AllowDrillDown.
        /// GetMembers without binding flags lists public members only, so a non-public member of
        /// that name gives false.
        /// </summary>
        public static bool GetMode()
        {

            MemberInfo[] mi = typeof(BasicGridView).GetMembers();
            if (mi.Any(x => x.Name == "AllowDrillDown")) return true;
            return false;
        }
        #endregion

        /// <summary>
        /// Cap nhat mau in: UPDATE dmbcuser
        /// </summary>
        /// <param name="id">id trong dmbc</param>
        /// <param name="printer">Doi tuong printer trong DrawControl</param>
        /// <returns></returns>
        public static bool UpdateDmbcuser(int id, string printer)
        {
            // Sends the current group, the user name from the first row of UserInfo, the template
            // id and the printer to Proc_UpdateDmbcuser. True means the call returned without an
            // exception; the number of affected rows is not checked. Errors are logged and give
            // false.
            try
            {
                SqlCommand myCommand = new SqlCommand("[Proc_UpdateDmbcuser]");
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File));
                myCommand.Parameters.Add(new SqlParameter("@user_name", StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString()));
                myCommand.Parameters.Add(new SqlParameter("@id", id));
                myCommand.Parameters.Add(new SqlParameter("@printer", printer));

                Sql.ExcuteNonQuery(myCommand);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return false;
        }

        /// <summary>
        /// Ham GetMD5HashFromFile tao hash code tu file Report de kiem tra khi thay doi report
        /// 
        /// </summary>
        /// <param name="fileName">String: Duong dan file Report</param>
        /// <returns></returns>
        private static string GetMD5HashFromFile(string fileName)
        {
            // ComputeHash reads the file to its end, and the stream is closed afterwards. Each of
            // the 16 hash bytes becomes two lowercase hex digits, so the result has 32 characters;
            // a byte of 10 becomes "0a".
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
        /// Ham ReadBinFileToBytes dung FileStream de doc file sau do convert ve byte[]
        /// </summary>
        /// <param name="BinFilePathOut"></param>
        /// <returns></returns>
        private static byte[] ReadBinFileToBytes(string BinFilePathOut)
        {
            // Stays null when opening or reading fails; the error is logged first.
            byte[] binstreambyte = null;
            try
            {
                FileStream fsbinRead = new FileStream(BinFilePathOut, FileMode.Open, FileAccess.Read);
                
                BinaryReader brbinread = new BinaryReader(fsbinRead);
                // The file length is cast to int, and the whole file is read in one call.
                binstreambyte = brbinread.ReadBytes((int)fsbinRead.Length);
                // Closing the reader also closes the underlying FileStream.
                brbinread.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return binstreambyte;
        }

        /// <summary>
        /// Ham CopyReport, nhap file Report vao rpt_data phuc vu cho viec thiet ke report online
        /// </summary>
        /// <param name="id">id cua Report dang su dung(dmbc)</param>
        /// <param name="filename">Duong dan file Report</param>
        /// <returns></returns>
        public static int CopyReport(string id, string filename)
        {
            // Stores the file's bytes and its MD5 hex string in the dmbc row with this id,
            // together with the machine name in host. The file is opened twice, once for the bytes
            // and once for the hash.
            try
            {
                byte[] data = ReadBinFileToBytes(filename);
                string hash_code = GetMD5HashFromFile(filename);

                SqlCommand cmdInsertRpt = new SqlCommand();
                // The update only touches a row that already has rpt_data. A row whose rpt_data is
                // NULL is left as it is, so the affected count is 0 for it.
                cmdInsertRpt.CommandText = "UPDATE dmbc SET rpt_data = @rpt_data, hash_code = @hash_code, host = @host " +
                                           " WHERE id = @id AND rpt_data IS NOT NULL";
                cmdInsertRpt.Parameters.Add("@rpt_data", SqlDbType.Image).Value = data;
                cmdInsertRpt.Parameters.Add("@hash_code", SqlDbType.VarChar).Value = hash_code;
                cmdInsertRpt.Parameters.Add("@host", SqlDbType.VarChar).Value = Environment.MachineName;
                // id arrives as a string and is bound to an Int parameter, so it is converted when
                // the command runs. Non-numeric text fails there, and the method returns -1.
                cmdInsertRpt.Parameters.Add("@id", SqlDbType.Int).Value = id;

                // Returns what Sql.ExcuteNonQuery returns for the update; -1 below signals an
                // exception.
                return Sql.ExcuteNonQuery(cmdInsertRpt);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return -1;
        }

        /// <summary>
        /// Has the template list this manager opens next take its language and currency from the
        /// user's report choice (setActiveReportUNC, read once when the list loads) instead of the
        /// defaults.
        /// </summary>
        public void SetActiveReport()
        {
            isActiveReportUNC = true;
        }

        /// <summary>
        /// Template ids as text, read by setActiveReportUNC; text that does not parse as an integer
        /// is sent as 0.
        /// </summary>
        public static string _idreport_v = string.Empty;
        public static string _idreport_e = string.Empty;
        public static string _idreport_b = string.Empty;
        /// <summary>
        /// Set to true by SetActiveReport; nothing here resets it.
        /// </summary>
        public static bool isActiveReportUNC = false;
        /// <summary>
        /// Second result set of the GetReportUNC procedure, stored by setActiveReportUNC.
        /// </summary>
        public static DataTable _dtReportUNC;
        /// <summary>
        /// Calls GetReportUNC with the trimmed group, the user name and the three parsed ids. When
        /// the first result has rows, that table replaces dtdmbcuser; in both cases _dtReportUNC
        /// receives the procedure's second result. SqlTableObjectMa_File must have been set by a
        /// load first, or Trim throws on null.
        /// </summary>
        public static void setActiveReportUNC()
        {
            string ma_ct = SqlTableObjectMa_File.Trim();
            string user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
            int id_rpt = 0;
            int id_rpt_e = 0;
            int id_rpt_b = 0;
            // TryParse leaves 0 on failure: " 12 " after Trim gives 12, while "abc" gives 0.
            int.TryParse(_idreport_v.Trim(), out id_rpt);
            int.TryParse(_idreport_e.Trim(), out id_rpt_e);
            int.TryParse(_idreport_b.Trim(), out id_rpt_b);

            SqlCommand cmd = new SqlCommand("[GetReportUNC]");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@ma_file", ma_ct));
            cmd.Parameters.Add(new SqlParameter("@user_name", user_name));
            cmd.Parameters.Add(new SqlParameter("@id_v", id_rpt));
            cmd.Parameters.Add(new SqlParameter("@id_e", id_rpt_e));
            cmd.Parameters.Add(new SqlParameter("@id_b", id_rpt_b));
            DataSet ds = Sql.ExcuteReader(cmd);
            DataTable dttemp = ds.Tables[0];
            bool rp = false;
            if (dttemp.Rows.Count > 0)
            {
                // Removing the first table shifts the second one to index 0. Example: results [A,
                // B]; if A has rows, A is removed and Tables[0] is B; if A is empty, Tables[1] is
                // B. Either way _dtReportUNC ends up as B.
                ds.Tables.Remove(dttemp);
                rp = true;
                dtdmbcuser = dttemp;
            }
            _dtReportUNC = new DataTable();
            _dtReportUNC = rp ? ds.Tables[0] : ds.Tables[1];
        }
    }
}
