/*
 * Decides at startup whether the application may run. It reads two encrypted settings values and a
 * stored key blob from the database, decrypts them, and checks their fields against the server
 * clock, a scalar query result and a hash of the key blob. If the checks pass, the client name,
 * client code and other registration values go into shared application state. Otherwise the
 * registration info is cleared or a required-files check runs. A client table that fails
 * validation shows a countdown dialog and shuts the application down; otherwise a five-minute
 * timer starts repeated checks.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Threading;
using Sm;
using JalroTra;

namespace Launcher
{
    public partial class StartupApplication : Application
    {
        #region private bool VerifyLicense() 版號版控檢查
        /// <summary>
        /// Returns true only when execution reaches the timer start; every other path returns
        /// false, and two of them call Shutdown first.
        /// </summary>
        private bool VerifyLicense()
        {
            string _KeepOn = "", _StopRun = "";
            DateTime _ServerTime;
            double _ScSecs;
            string _ScalarValue;
            // This one command object is reused: its CommandText is replaced in turn for the time
            // query, the scalar query and the insert-time query.
            SqlCommand _Cmd = new SqlCommand(StringResources.Get(5363));
            SqlCommand _Cmd_ReadReg;
            DataTable _Rdt;
            byte[] _KeyA, _Ba_DecryptKey;
            DataTable _SrcTable;
            DataTable _TimeTable;
            try
            {
                _Cmd_ReadReg = new SqlCommand(StringResources.Get(5486));
                _Rdt = new DataTable();
                _KeyA = null;
                _Ba_DecryptKey = null;
                _Rdt = StartupBase.SysObj.ExcuteReader(_Cmd_ReadReg).Tables[0];
                // When the query returns no rows, the key becomes an empty byte array instead of
                // throwing, so the hash and the later decryption still run.
                _KeyA = (_Rdt.Rows.Count <= 0 ? new byte[0] : (byte[])_Rdt.Rows[0][StringResources.Get(5523)]);
                ExpectedHash = DataCipher.ComputeHash(_KeyA);
                _SrcTable = StartupBase.SysObj.ExcuteReader(_Cmd).Tables[0];
                // Settings rows are matched by trimmed, upper-cased name; if a name appears more
                // than once, the last matching row wins, and a missing name leaves its value
                // empty.
                foreach (DataRow r in _SrcTable.Rows)
                {
                    string _Name = Convert.ToString(r[StringResources.Get(2236)]).Trim().ToUpper();
                    if (_Name == StringResources.Get(5538))
                        _KeepOn = Convert.ToString(r[StringResources.Get(2245)]).Trim();
                    else if (_Name == StringResources.Get(5553))
                        _StopRun = Convert.ToString(r[StringResources.Get(2245)]).Trim();
                }
                _TimeTable = null;
                // The two server-time query forms are tried in an order set by IsDbAzure; if the
                // first returns no tables, the other form runs, so either database kind yields a
                // time table.
                if (IsDbAzure)
                    _Cmd.CommandText = string.Format(StringResources.Get(5568), DateTime.Now, StringResources.Get(1858));
                else
                    _Cmd.CommandText = StringResources.Get(5655);
                try
                {
                    DataSet _Ds = StartupBase.SysObj.ExcuteReader(_Cmd);
                    if (_Ds.Tables.Count == 0)
                    {
                        if (!IsDbAzure)
                            _Cmd.CommandText = string.Format(StringResources.Get(5568), DateTime.Now, StringResources.Get(1858));
                        else
                            _Cmd.CommandText = StringResources.Get(5655);
                        _TimeTable = StartupBase.SysObj.ExcuteReader(_Cmd).Tables[0];
                    }
                    else _TimeTable = _Ds.Tables[0];
                }
                catch (Exception)
                {
                    // A failure in either time query returns false without logging.
                    return false;
                }
                _ServerTime = (DateTime)_TimeTable.Rows[0][StringResources.Get(5772)];
                // Only the time of day is kept, as seconds since midnight: 14:05:09 gives 14*3600
                // + 5*60 + 9 = 50709, and the date is dropped.
                _ScSecs = _ServerTime.Hour * 3600 + _ServerTime.Minute * 60 + _ServerTime.Second;
                _Cmd.CommandText = StringResources.Get(5785);
                _ScalarValue = Convert.ToString(StartupBase.SysObj.ExcuteScalar(_Cmd)) ?? "";
                string _KeepOnText = DataCipher.Decrypt(_KeepOn, Culture, KeySize, 1);
                string _StopRunText = DataCipher.Decrypt(_StopRun, Culture, KeySize, 1);
                string[] _SplitMsg = FieldPattern.Split(_KeepOnText);
                // The block runs only when both decrypted values are identical and split into at
                // least three fields. Field 0 is compared with the scalar result, field 1 is
                // parsed as seconds, and field 2 is compared with ExpectedHash.
                if (_KeepOnText == _StopRunText && _SplitMsg.Length >= 3)
                {
                    string _OriMsg = _SplitMsg[1];
                    _Ba_DecryptKey = DataCipher.Decrypt(_KeyA, DataCipher.Bytes(GetStartupNamespace()), GetRetryLimit(), 0);
                    StartupBase.SysObj.RegInfo = DataCipher.ToDataTable(DataCipher.Unpack(_Ba_DecryptKey));
                    _Cmd.CommandText = StringResources.Get(5824);
                    DateTime _ScInsertTime = (DateTime)StartupBase.SysObj.ExcuteScalar(_Cmd);
                    ClientName = StringResources.Get(5857);
                    ClientCode = StringResources.Get(5946);
                    DataTable _RegInfo = StartupBase.SysObj.RegInfo;
                    bool _ScDoNot = false;
                    double _CheckSeconds = 0d;
                    // If parsing fails, _CheckSeconds stays 0, so the seconds test then passes
                    // only at exactly midnight server time.
                    double.TryParse(_OriMsg, out _CheckSeconds);
                    // A null registration table marks the check as not passed.
                    if (_RegInfo == null)
                    {
                        LaunchAttempts = 1;
                        _ScDoNot = true;
                    }
                    else
                    {
                        // Rows up to index 20 are read below, so tables with 20 or fewer rows end
                        // the application with a message instead.
                        if (_RegInfo.Rows.Count > 20)
                        {
                            if (Convert.ToString(_RegInfo.Rows[12][StringResources.Get(5987)]).ToUpper().Equals(StringResources.Get(6002)))
                            {
                                LaunchAttempts = 2;
                                _ScDoNot = true;
                                // On this branch the name and code are filled in when both fields
                                // match, even though the check stays marked as not passed.
                                if (_SplitMsg[0].Trim() == _ScalarValue && _ScSecs == _CheckSeconds)
                                {
                                    ClientName = Convert.ToString(_RegInfo.Rows[0][StringResources.Get(5987)]);
                                    ClientCode = Convert.ToString(_RegInfo.Rows[2][StringResources.Get(5987)]);
                                }
                            }
                            ShowExpiryNotice(_RegInfo);
                        }
                        else
                        {
                            SmMessageBox.Show(220, StringResources.Get(6011), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            Application.Current.Shutdown();
                            return false;
                        }
                    }
                    // Row 26 exists only when the count exceeds 26; otherwise IsAlreadyRunning
                    // keeps whatever value it already held.
                    if (_RegInfo != null && _RegInfo.Rows.Count > 26)
                    {
                        string _PassCode = Convert.ToString(_RegInfo.Rows[26][StringResources.Get(5987)]).Trim();
                        IsAlreadyRunning = _PassCode.StartsWith(StringResources.Get(6096));
                    }
                    // A hash mismatch blocks the success path even when every other field matched.
                    if (!ExpectedHash.Equals(_SplitMsg[2])) _ScDoNot = true;
                    if (!_ScDoNot)
                    {
                        // On success, the table is cached and rows 1 and 5 are copied into
                        // application properties; on a mismatch, RegInfo is cleared and
                        // CachedTable is left unchanged.
                        if (_SplitMsg[0].Trim() == _ScalarValue && _ScSecs == _CheckSeconds)
                        {
                            ClientName = Convert.ToString(_RegInfo.Rows[0][StringResources.Get(5987)]);
                            ClientCode = Convert.ToString(_RegInfo.Rows[2][StringResources.Get(5987)]);
                            CachedTable = _RegInfo;
                            Sys.App.Properties[StringResources.Get(6109)] = Convert.ToString(_RegInfo.Rows[1][StringResources.Get(5987)]);
                            Sys.App.Properties[StringResources.Get(6128)] = Convert.ToString(_RegInfo.Rows[5][StringResources.Get(5987)]);
                        }
                        else StartupBase.SysObj.RegInfo = null;
                    }
                    // Runs for each not-passed outcome inside this block.
                    if (_ScDoNot) CheckRequiredDataFiles();
                }
                // Set even when the decrypted values did not match and the block above was
                // skipped.
                StartupBase.SysObj.RunMode = IsAlreadyRunning ? 2 : 0;
                // CachedTable holds whatever it held before this call unless the success path
                // replaced it; IsClientTableValid alone decides whether to continue.
                if (!IsClientTableValid(CachedTable))
                {
                    App.CountdownWindow _CheckWindow = new App.CountdownWindow();
                    _CheckWindow.ShowDialog();
                    Application.Current.Shutdown();
                    return false;
                }
                // The timer is kept only in a local variable; once started, the dispatcher keeps
                // it alive and ticking every five minutes after this method returns.
                DispatcherTimer _ClientCheckTimer = new DispatcherTimer();
                _ClientCheckTimer.Tick += new EventHandler(ClientCheckTimer_Tick);
                _ClientCheckTimer.Interval = new TimeSpan(0, 5, 0);
                _ClientCheckTimer.Start();
            }
            catch (Exception ex)
            {
                // Unexpected errors are logged and reported as failure without a shutdown.
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return false;
            }
            return true;
        }
        #endregion
        /// <summary>
        /// Appends a suffix to a column of LicenseTable's first row. The suffix is chosen by
        /// matching the second column of Info's row 20 against four known values; an unmatched
        /// value appends nothing.
        /// </summary>
        private void ShowExpiryNotice(DataTable Info)
        {
            string _Suffix = Convert.ToString(Info.Rows[20][1]).Trim();
            if (!(Info == null || Info.Rows.Count <= 20))
            {
                if (_Suffix == StringResources.Get(1368)) _Suffix = StringResources.Get(6147);
                else if (_Suffix == StringResources.Get(1371)) _Suffix = StringResources.Get(6154);
                else if (_Suffix == StringResources.Get(1374)) _Suffix = StringResources.Get(6161);
                else if (_Suffix == StringResources.Get(1377)) _Suffix = StringResources.Get(6168);
                else _Suffix = "";
            }
            LicenseTable.Rows[0][StringResources.Get(6175)] = Convert.ToString(LicenseTable.Rows[0][StringResources.Get(6175)]).Trim() + _Suffix;
        }
    }
}
