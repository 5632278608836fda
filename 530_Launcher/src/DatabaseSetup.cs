/*
 * Provides the launcher's database helpers. It checks a connection's database name against a list
 * decrypted from an embedded resource, and it stores and reads text files through DataCipher. It
 * also runs a setup script on a server, writes the new password into the saved connection metadata
 * and rebuilds the shared query connection on JalroTra.StartupBase.SysObj. File open and save
 * dialogs round it out. ExecuteSetupScript calls ApplyConnectionSettings itself, and only after
 * the script has run.
 */
#region

using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using Sm;

using Application = System.Windows.Application;

#endregion

namespace Launcher
{
    internal sealed class DatabaseSetup    {
        #region Recent DB Utilities

        /// <summary> DB 연결 검사 </summary>
        internal static int ValidateConnection(string connectionString)
        {
            // Result codes: -1 when no name can be read, 1 when the name is the first or second
            // list entry, 2 when it is any other entry, 3 when it fails the InstanceHolder115
            // pattern, and 0 otherwise. For example, the list "A;B;C" with the name "c" gives 2,
            // because matching ignores case.
            int nRet = -1;
            // Slot 2 is the third part from SplitConnectionParts. It stays null when parsing
            // fails, so that case returns -1.
            var strDBName = SplitConnectionParts(connectionString)[2];
            if (StringEmptyChecker.IsNullOrEmpty(strDBName)) return nRet; //-1

            var strAuthorizedDB = GetAuthorizedDatabases();
            var dbs = DataCipher.Decrypt(strAuthorizedDB, StartupApplication.DefaultFormat, 0).Split(';');
            // Guards the dbs[1] index. A one-entry list skips this block, and that entry is still
            // checked below, where a match gives 2.
            if (dbs.Length > 1)
            {
                if (SingletonHolder130.AreEqual(dbs[0], strDBName, StringComparison.OrdinalIgnoreCase) ||
                    SingletonHolder130.AreEqual(dbs[1], strDBName, StringComparison.OrdinalIgnoreCase)) return 1;
            }

            if (dbs.Any(db => SingletonHolder130.AreEqual(db, strDBName, StringComparison.OrdinalIgnoreCase))) return 2;
            if (!InstanceHolder115.IsMatch(strDBName)) return 3;

            return 0;
        }

        internal static string[] SplitConnectionParts(string connectionString)
        {
            // Always returns a three-slot array. For null or empty input, or a parse exception,
            // the untouched slots stay null, so a throw in a later getter leaves the earlier slots
            // filled.
            string[] strAry = new string[3];

            if (!StringEmptyChecker.IsNullOrEmpty(connectionString))
            {
                try
                {
                    var conn = SingletonHolder001.Create(connectionString);

                    strAry[0] = ConnectionStringServer.Get(conn);
                    strAry[1] = CatalogGetter.Get(conn);
                    strAry[2] = InstanceHolder043.Get(conn);

                    return strAry;
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            return strAry;
        }

        /// <summary> 인증된 DB명을 가져온다 </summary>
        private static string GetAuthorizedDatabases()
        {
            var currAssembly = AssemblyProvider.Get();
            string strResourceName = StringResources.Get(15382);
            string strAuthorizedDB = "";

            // Both usings dispose the resource stream and its reader once the whole text has been
            // read.
            using (var reader = ResourceStreamOpener.Open(currAssembly, strResourceName))
            using (var sw = DefaultHolder081.Create(reader)) strAuthorizedDB = InstanceHolder092.ReadToEnd(sw);

            return strAuthorizedDB;
        }

        internal static string GetSegment(int index)
        {
            string strKeyString = StringResources.Get(15433);

            // Any index outside 0 to the key length becomes 10. The upper check is inclusive, so
            // an index equal to the length is kept.
            if (index < 0 || index > SharedInstanceHolder22.GetLength(strKeyString)) index = 10;

            // The start is 0 to 4 and the length is 5 to 12. Index 10 gives start 0 and length
            // 2+5=7; index 13 gives start 3 and length 5+5=10.
            var spos = index % 5;
            var len = index % 8;
            len += 5;

            return TextPadder.Substring(strKeyString, spos, len);
        }

        internal static void SaveProtectedValue(string value, string filePath)
        {
            // Empty input and any failure below are silently ignored, so the caller cannot tell
            // whether the file was written.
            if (StringEmptyChecker.IsNullOrEmpty(value) ||
                StringEmptyChecker.IsNullOrEmpty(filePath)) return;


            try
            {
                // The value is run through Crypt, then Encode. LoadProtectedValue applies these
                // steps in reverse order.
                var origEN = DataCipher.Crypt(value);
                FileTextWriter.Write(filePath, DataCipher.Encode(origEN)); // Encrypt
            }
            catch (Exception)
            {
                // ignored
            }
        }

        internal static string LoadProtectedValue(string filePath)
        {
            try
            {
                // Returns "" for an empty path, a missing file or any read or decode failure, so
                // these cases look the same to callers.
                if (StringEmptyChecker.IsNullOrEmpty(filePath)) return "";
                if (!EmptyChecks.FileExists(filePath)) return "";

                var data = SingletonHolder0442.ReadAllText(filePath);
                var result = DataCipher.Crypt(DataCipher.Decode(data)); // Decrypt;
                return result;
            }
            catch (Exception)
            {
                // ignored
            }

            return "";
        }

        internal static bool IsValidKey(string key)
        {
            // Rejects a key when the length of ValueReader.Read(key) is below 8. Otherwise it
            // applies the same pattern that gives code 3 in ValidateConnection.
            if (StringEmptyChecker.IsNullOrEmpty(key) || SharedInstanceHolder22.GetLength(ValueReader.Read(key)) < 8) return false;

            return InstanceHolder115.IsMatch(key);
        }
        #endregion

        #region DB Connection Utilities

        /// <summary> DB 연결상태 검사 </summary>
        internal static int ExecuteSetupScript(string server, string userId, string password, string newPassword)
        {
            // nStep tracks progress, and an exception returns the last step reached: -1 while
            // building, 1 while opening, 2 during the script and close, and 3 while applying
            // settings. Success returns 0, not 4.
            int nStep = -1;
            try
            {
                var sqlConnStr = ConnectionBuilderFactory.Create();
                DataSourceSetter.Set(sqlConnStr, server); // Data Source
                SharedInstanceHolder52.Set(sqlConnStr, StringResources.Get(15585));
                UserIdSetter.Set(sqlConnStr, userId); // User ID
                InstanceHolder148.Set(sqlConnStr, password); // Password


                // Single quotes in both passwords are doubled so each fits inside a quoted SQL
                // literal in the formatted script.
                string strSqlText = LogHolder.Format(StringResources.Get(15598), userId, (newPassword ?? "").Replace("'", "''"), (password ?? "").Replace("'", "''"));

                nStep = 1;
                var conn = ConnectionFactory.Create(ConnectionStringReader.Get(sqlConnStr));
                SingletonHolder0902.Open(conn);
                nStep = 2;
                var cmd = SingletonHolder0742.Create(strSqlText, conn);
                var nResult = SingletonHolder095.Execute(cmd);
                ConnectionCloser.Close(conn);

                nStep = 3;
                // The saved settings are updated only after the script has executed without an
                // exception.
                ApplyConnectionSettings(server, userId, newPassword);

                nStep = 4;
            }
            catch (Exception)
            {
                return nStep;
            }

            return 0;
        }

        internal static void ApplyConnectionSettings(string server, string userId, string password)
        {
            // Loads the stored metadata, then uses the four-argument overload.
            var meta_data = new DetailModel();
            meta_data.Load();
            ApplyConnectionSettings(server, userId, password, meta_data);
        }

        internal static void ApplyConnectionSettings(string server, string userId, string password, DetailModel userData)
        {
            // The password is encrypted once before the loop. Every row whose server and user
            // match, ignoring case, gets this value. With no match, the data is saved unchanged.
            var strPW = DataCipher.EncryptString(password, StartupApplication.DefaultFormat, 1);
            foreach (DataRow row in InstanceHolder112.GetRows(userData.Table))
                if (SingletonHolder130.AreEqual(InstanceHolder1012.ToText(ItemAccessor.GetItem(row, StringResources.Get(4510))), server, StringComparison.OrdinalIgnoreCase) &&
                    SingletonHolder130.AreEqual(InstanceHolder1012.ToText(ItemAccessor.GetItem(row, StringResources.Get(4531))), userId, StringComparison.OrdinalIgnoreCase)) RowValueSetter.SetItem(row, StringResources.Get(4544), strPW);

            userData.Save(); // 저장

            // Reloads configuration after saving so StartupApplication.ConnectionString reflects
            // the new password. Open connections are then closed one by one, and each failure is
            // ignored so the rest still close.
            StartupApplication.LoadConfiguration();
            if (JalroTra.StartupBase.SysObj != null && JalroTra.StartupBase.SysObj.QConnection != null)
                foreach (var conn in JalroTra.StartupBase.SysObj.QConnection)
                    try
                    {
                        if (ConnectionStateReader.Get(conn) == ConnectionState.Open) ConnectionCloser.Close(conn);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }

            // 쿼리용 Conn 객체 생성

            try
            {
                // The new connection string must be set before the query connection object is
                // built from SysObj. If SysObj is null, both steps are skipped through the ignored
                // exception.
                JalroTra.StartupBase.SysObj.DEFAULT_CONNECTION_STRING = StartupApplication.ConnectionString;
                InstanceHolder0942.Assign(JalroTra.StartupBase.SysObj, SingletonHolder086.Create(JalroTra.StartupBase.SysObj));
            }
            catch (Exception)
            {
                // ignored
            }
        }

        #endregion

        #region File Utilities

        public static string BrowseOpenFile()
        {
            var dlg = SharedInstanceHolder11.Create();
            dlg.DefaultExt = StringResources.Get(15717);
            dlg.Filter = StringResources.Get(15728);
            dlg.InitialDirectory = SingletonHolder1132.GetFolderPath(Environment.SpecialFolder.Desktop);
            var eRet = FileDialogOpener.Show(dlg);
            // Returns "" when the dialog result is null or false, as on cancel; otherwise it
            // returns the chosen file name.
            return !SharedInstanceHolder58.HasValue(ref eRet) || !NullableValueChecker.GetValue(ref eRet) ? "" : ConfigHolder.GetFileName(dlg);
        }

        public static string BrowseSaveFile()
        {
            var dlg = SingletonHolder074.Create();
            dlg.DefaultExt = StringResources.Get(15717);
            dlg.Filter = StringResources.Get(15728);
            dlg.InitialDirectory = SingletonHolder1132.GetFolderPath(Environment.SpecialFolder.Desktop);
            var eRet = FileDialogOpener.Show(dlg);
            // Uses the same extension, filter and Desktop start folder as BrowseOpenFile, but
            // opens a save dialog.
            return !SharedInstanceHolder58.HasValue(ref eRet) || !NullableValueChecker.GetValue(ref eRet) ? "" : ConfigHolder.GetFileName(dlg);
        }

        #endregion
    }
}
