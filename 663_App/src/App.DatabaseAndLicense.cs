/*
 * Reads connection details and checks the license stored in the database for the application.
 * ValidateLicense decrypts and verifies the stored license blob and reads the server and client
 * registration rows. It then compares the registration fields with the database server's store
 * value, its time of day and an MD5 of the blob, and loads the license table. Depending on the
 * result it continues, re-registers the client or shuts the application down. IsDbAzure caches the
 * server version in the shared ServerVersion field. LogLocale writes today's date to a file.
 */
using SmDefine;
using SmErrorLib;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace App
{
    public partial class MainApplication : Application
    {
        // 접속 DB
        public static string Database
        {
            get
            {
                // The builder is rebuilt from ConnectionString on every read, and one string-table
                // value is replaced by another in the catalog name.
                System.Data.SqlClient.SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder(ConnectionString);
                string sDB = sb.InitialCatalog;

                sDB = sDB.Replace(StringTable.ReadString(1648), StringTable.ReadString(15042));

                return sDB;
            }
        }

        // 서버접속 대상 DB의 Server명을 돌려준다.
        private string Server
        {
            get
            {
                SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder(ConnectionString);
                string sDB = sb.DataSource;  // Server
                sDB = sDB.Replace(StringTable.ReadString(1648), StringTable.ReadString(15042));

                return sDB;
            }
        }

        public static bool IsDbAzure
        {
            get
            {
                // An empty ServerVersion means it has not been queried yet, so only the first call
                // reaches the database. If the query returns no row or an empty value, a fallback
                // string is stored so later calls do not query again.
                if (ServerVersion == "")
                {
                    SqlCommand cmd = CommandInfo.CreateDbCommand(StringTable.ReadString(15047));
                    DataTable result = SystemInfo.slSQLDBService.DbExecuteQuery(cmd).Tables[0];
                    // Parsing Count.ToString() gives back Count, so this simply tests for at least
                    // one row.
                    if (Int32.Parse(result.Rows.Count.ToString()) > 0)
                        ServerVersion = result.Rows[0][StringTable.ReadString(8072)].ToString().Trim();
                    if (ServerVersion == "")
                        ServerVersion = StringTable.ReadString(2984);
                }
                return ServerVersion == StringTable.ReadString(3430);
            }
        }

        /// <summary>
        /// DB에 저장된 라이선스 정보를 복호화하여 검증한다.
        /// 검증이 끝나면 5분 주기로 Client 확인 Timer를 시작한다.
        /// </summary>
        private bool ValidateLicense()
        {
            string sSvrRegInfo = "";
            string sClientRegInfo = "";
            DateTime sDate;
            double dDateTimeStamp;
            string store;
            // This command object is reused below for several queries: first the registration
            // rows, then the server date, the store value and the registration date.
            SqlCommand cmd = CommandInfo.CreateDbCommand(StringTable.ReadString(15140));

            try
            {
                // 암호화된 라이선스 값을 읽는다.
                SqlCommand cmdServer = CommandInfo.CreateDbCommand(StringTable.ReadString(15263));
                DataTable dt = new DataTable();

                byte[] _stream = null;
                byte[] _byteserial = null;

                dt = SystemInfo.slSQLDBService.DbExecuteQuery(cmdServer).Tables[0];

                // When no license row exists, an empty array goes on to Decrypt and Verify, and
                // Verify's result decides whether to stop.
                if (dt.Rows.Count > 0)
                    _stream = (byte[])dt.Rows[0][StringTable.ReadString(15300)];
                else
                    _stream = new byte[] { };

                // These two values are set on SessionState before Decrypt and Verify run; the same
                // two values are later passed directly to Codec.Decrypt.
                SessionState.ConfigFolder = GetConfigFolder();
                SessionState.RotationIndex = GetRotationIndex();
                DataTable dtSerial = SessionState.Decrypt(_stream);

                int rtn = SessionState.Verify(dtSerial);

                if (SessionState.IsInvalid(rtn)) return false;

                // The MD5 of the raw blob is kept and later compared with the third field of the
                // server registration string. A mismatch forces re-registration.
                LastMessage = Codec.ComputeMd5(_stream);

                DataTable dtReg = SystemInfo.slSQLDBService.DbExecuteQuery(cmd).Tables[0];

                foreach (DataRow row in dtReg.Rows)
                {
                    // The key column is trimmed and uppercased before matching. If several rows
                    // match the same key, the last one wins.
                    string sTemp = row[StringTable.ReadString(3061)].ToString().Trim().ToUpper();
                    if (sTemp == StringTable.ReadString(1991))
                    {
                        sSvrRegInfo = row[StringTable.ReadString(8072)].ToString().Trim() ?? "";
                    }
                    else if (sTemp == StringTable.ReadString(2006))
                    {
                        sClientRegInfo = row[StringTable.ReadString(8072)].ToString().Trim() ?? "";
                    }
                }

                DataTable dtServer = null;

                // DB에 접속해서 Server정보를 가지고 온다.
                if (IsDbAzure)
                    cmd.CommandText = StringTable.ReadString(1561) + Database + StringTable.ReadString(1648);
                else
                    cmd.CommandText = StringTable.ReadString(15315);

                // The first server-date query is chosen by IsDbAzure. If it yields no tables, the
                // other query is tried once. An exception from either returns false without
                // logging.
                try
                {
                    DataSet ds = SystemInfo.slSQLDBService.DbExecuteQuery(cmd);

                    if (ds.Tables.Count == 0)
                    {
                        if (!IsDbAzure)
                            cmd.CommandText = StringTable.ReadString(1561) + Database + StringTable.ReadString(1648);
                        else
                            cmd.CommandText = StringTable.ReadString(15315);

                        DataSet dsRetry = SystemInfo.slSQLDBService.DbExecuteQuery(cmd);
                        dtServer = dsRetry.Tables[0];
                    }
                    else
                        dtServer = ds.Tables[0];
                }
                catch (Exception)
                {
                    return false;
                }

                // Only the time of day is kept, e.g. 14:30:15 gives 14*3600+30*60+15 = 52215
                // seconds. This is compared exactly with the registered time field.
                sDate = (DateTime)dtServer.Rows[0][StringTable.ReadString(1768)]; // DB Server Date
                dDateTimeStamp = sDate.Hour * 3600 + sDate.Minute * 60 + sDate.Second;

                cmd.CommandText = StringTable.ReadString(1781);
                store = Convert.ToString(SystemInfo.slSQLDBService.DbExecuteScalar(cmd)) ?? "";

                // Both registration strings are decrypted with the same salt, index and mode. The
                // license block below runs only if the results are identical and split into at
                // least three fields.
                string svrRegInfo = Codec.DecryptText(sSvrRegInfo, KeySalt, KeyIndex, 1);
                string clientRegInfo = Codec.DecryptText(sClientRegInfo, KeySalt, KeyIndex, 1);

                // 라이선스 값을 분석한다. 
                string[] conStrArrary = FieldSplitter.Split(svrRegInfo);

                // Field 0 is compared with the store value, field 1 is the registered time in
                // seconds (0 if unparsable), and field 2 is compared with the blob's MD5.
                if (svrRegInfo == clientRegInfo && conStrArrary.Length >= 3)
                {
                    string sRegTime = conStrArrary[1];

                    LookupUpdater updater = new LookupUpdater();
                    updater.Owner = this;

                    // The same blob is decrypted again through Codec and parsed from XML into
                    // RegInfo.
                    _byteserial = Codec.Decrypt(_stream, Codec.GetBytes(GetConfigFolder()), GetRotationIndex(), 0);
                    JalroTra.StartupBase.SysObj.RegInfo = Codec.ParseXmlTable(Codec.GetString(_byteserial));

                    cmd.CommandText = StringTable.ReadString(15432);
                    DateTime regDate = (DateTime)SystemInfo.slSQLDBService.DbExecuteScalar(cmd);

                    // These defaults stay in place unless the store value and time stamp both
                    // match below.
                    StatusMessage = StringTable.ReadString(15465);
                    ErrorText = StringTable.ReadString(15554);

                    updater.Table = JalroTra.StartupBase.SysObj.GetLicenseTable();

                    bool bRecheck = false;
                    double dRegTime = 0d;
                    double.TryParse(sRegTime, out dRegTime);

                    // CheckResult 1 marks a missing table and 2 marks a row 12 value that differs.
                    // A table of 20 rows or fewer shows a message, shuts down and returns false.
                    // Rows are read by position (0, 1, 2, 5, 12).
                    if (updater.Table == null)
                    {
                        CheckResult = 1;
                        bRecheck = true;
                    }
                    else if (updater.Table.Rows.Count > 20)
                    {
                        if (updater.Table.Rows[12][StringTable.ReadString(1255)].ToString().ToUpper() != StringTable.ReadString(7171))
                        {
                            CheckResult = 2;
                            bRecheck = true;

                            // Even when a recheck is forced, the messages are taken from the table
                            // if the store value and time match.
                            if (conStrArrary[0].Trim() == store && dDateTimeStamp == dRegTime)
                            {
                                StatusMessage = updater.Table.Rows[0][StringTable.ReadString(1255)].ToString();
                                ErrorText = updater.Table.Rows[2][StringTable.ReadString(1255)].ToString();
                            }
                        }

                        // Any table with more than 20 rows is applied, whatever row 12 holds.
                        ApplyLicenseTable(updater.Table);
                    }
                    else
                    {
                        MessageHelper.Show(220, StringTable.ReadString(15595), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        Application.Current.Shutdown();
                        return false;
                    }

                    if (LastMessage != conStrArrary[2])
                        bRecheck = true;

                    // LicenseTable is assigned in this method only here. A store or time mismatch
                    // clears RegInfo instead.
                    if (!bRecheck)
                    {
                        // Server 값과 등록 시각이 맞는지를 확인한다.
                        if (conStrArrary[0].Trim() == store && dDateTimeStamp == dRegTime)
                        {
                            StatusMessage = updater.Table.Rows[0][StringTable.ReadString(1255)].ToString();
                            ErrorText = updater.Table.Rows[2][StringTable.ReadString(1255)].ToString();
                            LicenseTable = updater.Table;

                            // Rows 1 and 5 of the table are saved into application settings.
                            AppSettings.Current.SetValue(StringTable.ReadString(2155), updater.Table.Rows[1][StringTable.ReadString(1255)].ToString());
                            AppSettings.Current.SetValue(StringTable.ReadString(15680), updater.Table.Rows[5][StringTable.ReadString(1255)].ToString());
                        }
                        else
                            JalroTra.StartupBase.SysObj.RegInfo = null;
                    }

                    // Thread.Start() without an argument passes null to RefreshLookup. The refresh
                    // starts whenever the registration block runs, recheck or not.
                    Thread thread = new Thread(new ParameterizedThreadStart(updater.RefreshLookup));
                    thread.Start();

                    if (bRecheck)
                    {
                        // Any recheck condition (missing table, row 12 mismatch or MD5 mismatch)
                        // leads to client registration.
                        RegisterClient();
                    }
                }

                // This check runs even when the registration block was skipped. On failure a modal
                // countdown is shown before shutdown.
                if (!CheckLicenseTable(LicenseTable))
                {
                    CountdownWindow countdown = new CountdownWindow();
                    countdown.ShowDialog();
                    Application.Current.Shutdown();
                    return false;
                }

                // The timer is started only after every check passes. DispatcherTimer raises Tick
                // on the UI dispatcher every five minutes. It is held only in a local variable, so
                // nothing here stops it.
                DispatcherTimer timer = new DispatcherTimer();
                timer.Tick += new EventHandler(ClientCheckTimer_Tick);
                timer.Interval = new TimeSpan(0, 5, 0);
                timer.Start();
            }
            catch (Exception ex)
            {
                // Other failures are logged and reported as false, the same result the shutdown
                // paths return.
                SmErrorLog.WriteLog(ex);
                return false;
            }

            return true;
        }

        private void LogLocale()
        {
            try
            {
                // The culture is built from a string-table name with its short date pattern
                // overridden, so the file's date format follows that pattern.
                CultureInfo culture = new CultureInfo(StringTable.ReadString(14749));
                culture.DateTimeFormat.ShortDatePattern = StringTable.ReadString(14709);

                string sPath = Path.Combine(Environment.CurrentDirectory, StringTable.ReadString(15699));
                string sLogFile = sPath;

                DateTime now = DateTime.Now;
                // The time is cleared, so the general "G" format written below shows midnight
                // after the date. The file in the current directory is overwritten each call, and
                // errors are ignored.
                now = now.Date;

                File.WriteAllText(sLogFile, now.ToString(culture));
            }
            catch (Exception)
            {
            }
        }
    }
}
