/*
 * Startup helpers for the launcher: an ini-driven password-age check that can hand control to an
 * external program, two MD5 hashes that are compared with the loaded user row, a key/value table
 * saved as XML, an account check, and applying the chosen database entry. ConfigTable3 is the
 * shared static table. LoadConfigTable fills it, GetConfigValue and SetConfigValue read and change
 * it in memory, and only SaveConfigTable writes it to disk. RunLoginFlow and VerifyPassword both
 * read row 0 of ConfigTable2 and of UserInfo.
 */
using JalroTra;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Windows;

namespace Launcher
{
    public partial class StartupApplication : Application
    {
        #region Method
        /// <summary>
        /// Returns with no action when both ini settings are zero, when either query finds no rows,
        /// or when the hash column is blank. Otherwise it shows a message, hides the main window,
        /// logs, and starts the external program, blocking until that program exits.
        /// </summary>
        private static void RunLoginFlow(String pPassword)
        {
            try
            {
                if (Global.ReadIni().ChangePassAfter == 0 && Global.ReadIni().ChangePassLogin == 0) return;
                string sProgram = "SmDomain.exe";
                SqlCommand sqlcommand = new SqlCommand("" + ConfigTable2.Rows[0][""].ToString());
                DataSet ds = JalroTra.StartupBase.SysObj.ExcuteReader(sqlcommand);
                if (ds.Tables[0].Rows.Count == 0) return;
                DataTable dt = JalroTra.StartupBase.SysObj.ExcuteReader(new SqlCommand("" + sProgram + "")).Tables[0];
                if (dt.Rows.Count == 0) return;
                string sHashPassword = dt.Rows[0][""].ToString().Trim();
                if (sHashPassword == "") return;
                string TempPass = ds.Tables[0].Rows[0][""].ToString().Trim();
                // An empty stored value with ChangePassLogin 1 takes the first message. Otherwise
                // ChangePassAfter decides: 3 or more shows the second message and continues, while
                // 2 returns at once.
                if (TempPass == "" && Global.ReadIni().ChangePassLogin == 1)
                {
                    MessageBox.Show(ResourceLib.LoadString("1203"), "200101", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    if (Global.ReadIni().ChangePassAfter >= 3)
                        MessageBox.Show(ResourceLib.LoadString("1204"), string.Format("{0} TH√ÅNG", Global.ReadIni().ChangePassAfter), MessageBoxButton.OK, MessageBoxImage.Information);
                    else return;
                }
                // WaitForExit blocks this thread, so the window stays hidden while the external
                // program runs.
                Current.MainWindow.Hide();
                JalroTra.StartupBase.SysObj.WriteLog("200101", sProgram);
                Process Pro = new Process();
                Pro.StartInfo.FileName = sProgram;
                Pro.StartInfo.Arguments = string.Format("", sHashPassword, pPassword);
                Pro.Start();
                Pro.WaitForExit();
                // After the program exits, a password that still verifies sets IsBackgroundLoaded
                // to false and shuts the application down.
                if (VerifyPassword(pPassword))
                {
                    IsBackgroundLoaded = false;
                    Current.Shutdown();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Hashes pAsk and compares it with a column of UserInfo row 0. With IsNewPassword, the
        /// legacy hash is used, and a second column replaces the stored value when that column is
        /// not blank. Only on a match does it run the query, and it returns true when that query
        /// yields rows.
        /// </summary>
        private static Boolean VerifyPassword(String pAsk)
        {
            string sPass = HashUserPassword(pAsk);
            string sLegacyPass = HashLegacyPassword(pAsk);
            string sPassword = JalroTra.StartupBase.SysObj.UserInfo.Rows[0][""].ToString();
            Global.GetFunctionName();
            if (Global.ReadIni().IsNewPassword)
            {
                string sMe = JalroTra.StartupBase.SysObj.UserInfo.Rows[0][""].ToString();
                if (sMe != "")
                    sPassword = sMe;
                sPass = sLegacyPass;
            }
            if (sPassword != sPass) return false;
            SqlCommand L_Sql = new SqlCommand("" + ConfigTable2.Rows[0][""].ToString());
            DataSet ds = JalroTra.StartupBase.SysObj.ExcuteReader(L_Sql);
            return ds.Tables[0].Rows.Count != 0;
        }

        /// <summary>
        /// Always lowercases, so "Abc" and "abc" give the same hash.
        /// </summary>
        private static String HashUserPassword(String pAsk)
        {
            pAsk = pAsk.ToLower();
            byte[] passBytes = System.Text.Encoding.UTF8.GetBytes(pAsk);
            byte[] hashBytes = ((HashAlgorithm)CryptoConfig.CreateFromName("MD5")).ComputeHash(passBytes);
            return ConvertMd5.Md5(hashBytes);
        }

        /// <summary>
        /// Lowercases only when Level is 0, so at any other level "Abc" and "abc" hash differently.
        /// </summary>
        private static String HashLegacyPassword(String pAsk)
        {
            if (Global.ReadIni().Level == 0) pAsk = pAsk.ToLower();
            byte[] passBytes = System.Text.Encoding.UTF8.GetBytes(pAsk);
            byte[] hashBytes = ((HashAlgorithm)CryptoConfig.CreateFromName("MD5")).ComputeHash(passBytes);
            return ConvertMd5.Md5(hashBytes);
        }

        /// <summary>
        /// The path is plain concatenation, with no separator inserted. A missing file yields an
        /// empty table that has only the "table" and "value" columns.
        /// </summary>
        private void LoadConfigTable()
        {
            if (!File.Exists(ApplicationFolder + AppTitle))
            {
                ConfigTable3.TableName = "tab";
                ConfigTable3.Columns.Add("table");
                ConfigTable3.Columns.Add("value");
            }
            else
            {
                ConfigTable3.ReadXml(ApplicationFolder + AppTitle);
            }
            // FindRows searches on the view's sort key, so the sort must be on "table".
            ConfigTable3.DefaultView.Sort = "table";
        }

        /// <summary>
        /// Returns the value of the first row whose key matches, or "" when there is none. The sort
        /// is set again so the lookup still works if the view's sort was changed.
        /// </summary>
        public static string GetConfigValue(string table)
        {
            string args = "";
            ConfigTable3.DefaultView.Sort = "table";
            DataRowView[] drv = ConfigTable3.DefaultView.FindRows(table);
            if (drv.Length > 0)
                args = drv[0]["value"].ToString();
            return args;
        }

        /// <summary>
        /// Updates the first matching row, or appends a new row. Nothing is written to disk here.
        /// </summary>
        public static void SetConfigValue(string table, string tablename)
        {
            ConfigTable3.DefaultView.Sort = "table";
            DataRowView[] drv = ConfigTable3.DefaultView.FindRows(table);
            if (drv.Length > 0)
                drv[0]["value"] = tablename;
            else
            {
                DataRow dr = ConfigTable3.NewRow();
                dr["table"] = table;
                dr["value"] = tablename;
                ConfigTable3.Rows.Add(dr);
            }
        }

        public static void SaveConfigTable()
        {
            ConfigTable3.AcceptChanges();
            // Writing the schema lets a later ReadXml in LoadConfigTable restore the columns as
            // well.
            ConfigTable3.WriteXml(ApplicationFolder + AppTitle, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// Returns early when DmdmInfo.Exists() is true. If the query returns no rows, it shows
        /// message 602 and shuts down. Exceptions are logged but not shown.
        /// </summary>
        private void CheckAccountStatus()
        {
            try
            {
                if (DmdmInfo.Exists()) return;
                SqlCommand L_Sql = new SqlCommand("");
                if (JalroTra.StartupBase.SysObj.ExcuteReader(L_Sql).Tables[0].Rows.Count == 0)
                {
                    MessageBox.Show(ResourceLib.LoadString("602"), "200101", MessageBoxButton.OK, MessageBoxImage.Hand);
                    Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.Write(ex);
            }
        }

        private void ReportSelectionErrors()
        {
            try
            {
                if (SplashView.Databases.Rows.Count > 0)
                {
                    // The selected row supplies mahang, maphienban and malop, and the resulting
                    // M_ma_dvcs is then passed to DataClassLib.
                    JalroTra.StartupBase.SysObj.ChangeDmdvcs((SplashView.DatabaseList.SelectedItem as DataRowView)["mahang"].ToString(), (SplashView.DatabaseList.SelectedItem as DataRowView)["maphienban"].ToString(), (SplashView.DatabaseList.SelectedItem as DataRowView)["malop"].ToString());
                    Global.DataClassLib(Global.Path(), "\\SmConfig\\SmSavePrtScr.Sm", JalroTra.StartupBase.SysObj.M_ma_dvcs);
                }
                Launcher.MainWindow.CheckPath("");
                // The khachhang column is rewritten on every selected row only when mahang, after
                // trimming, is not blank.
                if (!string.IsNullOrEmpty(ConfigTable2.Rows[0]["mahang"].ToString().Trim()))
                {
                    foreach (DataRow dr in JalroTra.StartupBase.SysObj.DmdmInfo.Select(""))
                    {
                        dr["khachhang"] = string.Format("", ConfigTable2.Rows[0]["mahang"]);
                    }
                }
            }
            catch (Exception) { }
        }
        #endregion
    }
}
