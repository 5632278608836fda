/*
 * Loads a session's system settings from the database into the shared StartupBase.SysObj and
 * Sm.MainSys state, and exposes connection-string details and a cached database check.
 * InitializeSession runs two queries chosen by the step number. The settings rows build the
 * culture used for dates and numbers and yield four precision counts. The second result's rows
 * become system variables, with date rows parsed through that culture. Step 1 is the only step
 * that creates the connections and ties SysObj to Sm.CurVar, and step 2 is the only one that
 * publishes the four counts. Errors are logged, not rethrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Windows;
using JalroTra;

namespace Launcher
{
    public partial class StartupApplication : Application
    {
        internal void InitializeSession(int Step)
        {
            string SysCode = string.Empty;
            string ParCode = string.Empty;
            try
            {
                if (Step == 1)
                {
                    Sm.CurVar.SysObj = StartupBase.SysObj;
                    StartupBase.SysObj.SysConn = new SqlConnection(ConnectionString);
                    StartupBase.SysObj.DEFAULT_CONNECTION_STRING = ConnectionString;
                    // The value is parsed as unsigned, so negative or non-numeric text throws and
                    // the outer catch skips the rest of the step.
                    StartupBase.SysObj.nQConnection = uint.Parse(Sm.StateTools.mStr(ConfigValue));

                    // Every slot gets its own connection on the same connection string, so
                    // QConnection needs at least nQConnection slots.
                    for (int i = 0; i < StartupBase.SysObj.nQConnection; i++)
                    {
                        StartupBase.SysObj.QConnection[i] = new SqlConnection(ConnectionString);
                    }

                    StartupBase.SysObj.MainForm = ActiveLoginWindow;
                    StartupBase.SysObj.VersionInfo = LicenseTable;
                }

                SqlCommand cmdsys = Sm.StateTools.CommandSql(CmdOthSys("80", Step.ToString().Trim()));
                // ConfigTable2 must already hold a row here, or indexing Rows[0] throws before
                // either query runs.
                cmdsys.Parameters.Add("QuickAccessSyscomCode", SqlDbType.Int).Value = ConfigTable2.Rows[0]["SysComCode"];
                cmdsys.Parameters.Add("AppConnectionString", SqlDbType.VarChar).Value = SplashView.DatabaseList.SelectedValue;

                SqlCommand cmd = Sm.StateTools.CommandSql(CmdOthSys("85", Step.ToString().Trim()));
                // dtS holds the settings rows used for culture and counts, and dtC holds the
                // parameter rows stored as system variables.
                DataTable dtS = StartupBase.SysObj.ExcuteReader(cmdsys).Tables[0];
                DataTable dtC = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];

                DataRow[] drVal = dtS.Select(Def.SelectExpression("SysComCode", "13"));
                // Only the first character of ParVal is used as the short date pattern, and "Y" is
                // used when no row has SysComCode 13.
                string ShortDate = drVal.Count() > 0 ? drVal[0]["ParVal"].ToString().Substring(0, 1) : "Y";

                int iOthSysTotal = 0;
                int iOthSysCount = 0;
                int iQADistinctSysCodeCount = 0;
                int iQASysCodeCount = 0;

                // The culture has to be built before the loops below, because the "40" and "80"
                // cases change its separators and DATE parameters are parsed with it.
                DataRow[] drx = dtS.Select(Def.SelectExpression("SysComCode", "80"));
                
                // Each matching row replaces SysCultureInfo with a fresh en-US culture, so the
                // last matching row decides the result.
                foreach (DataRow dtr in drx)
                {
                    if ("1".Equals(dtr["ParVal"].ToString().Substring(0, 1)))
                    {
                        StartupBase.SysObj.SysCultureInfo = new CultureInfo("en-US", true);
                        StartupBase.SysObj.SysCultureInfo.DateTimeFormat.ShortDatePattern = ShortDate;
                    }
                    else
                    {
                        StartupBase.SysObj.SysCultureInfo = new CultureInfo("en-US", true);
                        StartupBase.SysObj.SysCultureInfo.DateTimeFormat.ShortDatePattern = ShortDate;
                        // When ParVal does not start with "1", the date and time separators are
                        // also forced to "/" and ":".
                        StartupBase.SysObj.SysCultureInfo.DateTimeFormat.DateSeparator = "/";
                        StartupBase.SysObj.SysCultureInfo.DateTimeFormat.TimeSeparator = ":";
                    }
                }

                foreach (DataRow dw in dtS.Rows)
                {
                    SysCode = dw["SysCode"].ToString().Trim().ToUpper();
                    // The row is stored with SetConfig before the switch, so it is kept even if
                    // its special handling below fails.
                    Sm.MainSys.SetConfig(SysCode, dw["ParVal"]);
                    // A failure on one row is swallowed so that the remaining rows are still
                    // processed.
                    try
                    {
                        switch (SysCode)
                        {
                            case "40":
                                StartupBase.SysObj.SysCultureInfo.NumberFormat.NumberDecimalSeparator =
                                    dw["ParVal"].ToString().Substring(0, 1);
                                break;

                            case "80":
                                StartupBase.SysObj.SysCultureInfo.NumberFormat.NumberGroupSeparator =
                                    dw["ParVal"].ToString().Substring(0, 1);
                                break;
                        
                            case "43":
                                // For example, ParVal "1,234.56" gives 2, the number of digits
                                // after the dot.
                                iOthSysTotal = ParseSettingNumber(dw["ParVal"].ToString());
                                break;
                        
                            case "44":
                                iOthSysCount = ParseSettingNumber(dw["ParVal"].ToString());
                                break;
                        
                            case "45":
                                iQADistinctSysCodeCount = ParseSettingNumber(dw["ParVal"].ToString());
                                break;
                        
                            case "46":
                                iQASysCodeCount = ParseSettingNumber(dw["ParVal"].ToString());
                                break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                foreach (DataRow dw in dtC.Rows)
                {
                    ParCode = dw["SysCode"].ToString().Trim().ToUpper();
                    try
                    {
                        // DATE rows are stored only through SetSysvar. Other rows also store
                        // ParDesc through SetSysvar2.
                        if (dw["ParType"].ToString().Trim().ToUpper() == "DATE")
                        {
                            // An empty value becomes DateTime.MinValue instead of being parsed.
                            DateTime dVal = string.IsNullOrEmpty(dw["ParVal"].ToString())
                                ? DateTime.MinValue
                                : DateTime.Parse(dw["ParVal"].ToString(), StartupBase.SysObj.SysCultureInfo);
                            StartupBase.SysObj.SetSysvar(ParCode, (object)dVal);
                        }
                        else
                        {
                            StartupBase.SysObj.SetSysvar(ParCode, dw["ParVal"]);
                            StartupBase.SysObj.SetSysvar2(ParCode, dw["ParDesc"]);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // The counts collected from codes 43 to 46 are published only on step 2, both
                // through SetSysvar and through SetSysvar2.
                if (Step == 2)
                {
                    StartupBase.SysObj.SetSysvar("OthSysTotal", (object)iOthSysTotal);
                    StartupBase.SysObj.SetSysvar("OthSysCount", (object)iOthSysCount);
                    StartupBase.SysObj.SetSysvar("QADistinctSysCodeCount", (object)iQADistinctSysCodeCount);
                    StartupBase.SysObj.SetSysvar("QASysCodeCount", (object)iQASysCodeCount);
                    StartupBase.SysObj.SetSysvar2("OthSysTotal", (object)iOthSysTotal);
                    StartupBase.SysObj.SetSysvar2("OthSysCount", (object)iOthSysCount);
                    StartupBase.SysObj.SetSysvar2("QADistinctSysCodeCount", (object)iQADistinctSysCodeCount);
                    StartupBase.SysObj.SetSysvar2("QASysCodeCount", (object)iQASysCodeCount);
                }
                else
                {
                    // Every step other than 2 writes StartupBase.M_LAN under this fixed key
                    // instead.
                    Sm.MainSys.SetConfig("No Corresponding Sys Code Found", StartupBase.M_LAN);
                }
            }
            catch (SqlException SqlEx)
            {
                SmErrorLib.ErrorLog.CatchMessage(SqlEx);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Counts the decimal places in the second comma-separated part of the text before the
        /// first semicolon. For "1,234.56;9", splitting on ';' gives "1,234.56", splitting on ','
        /// gives "234.56", and splitting on '.' gives "56", so the result is 2.
        /// </summary>
        public static int ParseSettingNumber(string ParameterValue)
        {
            ParameterValue = ParameterValue.Trim();
            int Val = 0;
            string[] QAArrVal1 = ParameterValue.Split(';');
            string[] QAArrVal2 = QAArrVal1[0].Split(',');
            // Text without a comma, such as "12.5", or without a dot after the comma, returns 0.
            if (QAArrVal2.Length >= 2)
            {
                string[] QAArrVal3 = QAArrVal2[1].Split('.');

                if (QAArrVal3.Length >= 2)
                    Val = QAArrVal3[1].Length;
            }
            return Val;
        }

        /// <summary>
        /// Reads the catalog name from the shared connection string on each access.
        /// </summary>
        public static string Database
        {
            get
            {
                SqlConnectionStringBuilder x = new SqlConnectionStringBuilder(ConnectionString);
                string y = x.InitialCatalog;
                y = y.Replace("Intranet2050", "Intranet2050");
                return y;
            }
        }

        /// <summary>
        /// Reads the data source from the same connection string.
        /// </summary>
        private string Server
        {
            get
            {
                SqlConnectionStringBuilder x = new SqlConnectionStringBuilder(ConnectionString);
                string y = x.DataSource;
                y = y.Replace("Intranet2050", "Intranet2050");
                return y;
            }
        }

        /// <summary>
        /// Caches the outcome in SupportEmail, so the database is queried only while that value is
        /// empty. If DB_NAME() returns "Sales", SupportEmail becomes "Sales", and this call and
        /// later ones return false without querying again.
        /// </summary>
        public static bool IsDbAzure
        {
            get
            {
                if (SupportEmail != "")
                    return SupportEmail == "Y";

                SqlCommand cmd = Sm.StateTools.CommandSql("Select DB_NAME();");
                DataTable dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];

                if (dt.Rows.Count > 0)
                {
                    SupportEmail = dt.Rows[0][0].ToString().Trim();
                }
                // An empty query result defaults the cache to "Y", so the property then returns
                // true.
                if (SupportEmail == "")
                    SupportEmail = "Y";

                return SupportEmail == "Y";
            }
        }
    }
}
