/*
 * Entry point that connects to the shared system object, loads the rows of dmttqd, shows
 * SmImportDmtkLoc so the user can pick one, and imports that row's reference data. Update, called
 * from the form, reads up to four XML files named by the row's columns into SQL tables through
 * Upload2TableNotDeleteTable. It runs UpdateAll after the account list, then calls UpdateOptions
 * and copies the returned name/value rows into the system options. dt is shared static state: Run
 * fills it before the form opens, and the form indexes it by the combo's selected index.
 */
using System;
using System.Windows;
using System.Data.SqlClient;
using SmVoucherLib;
using SysLib;
using LorlaNor;
using JalroTra;
using System.Data;
using System.IO;
using System.Xml;
using SmErrorLib;

namespace SmImportDmtk
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Set only by passing "1" as the first argument, which makes Run skip the M_INSTALL check.
        /// </summary>
        private static bool IsDebug = false;
        private string M_INSTALL = "0;01.51.01";
        DataRow drCommandInfo;
        public static string tt;
        public static DataTable dt;
        [STAThread]
        static void Main(string[] Args)
        {
            string path = typeof(StartUp).Assembly.Location;
            string location = Path.GetDirectoryName(typeof(StartUp).Assembly.Location);
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // Default menu id, replaced by the first argument whenever that argument is anything
            // other than "1".
            Menu_Id = "01.60.00";
            if (Args.Length > 0)
            {
                if (Args[0] == "1") // debug
                    IsDebug = true;
                else
                {
                    Menu_Id = Args[0];
                }
            }
            StartUp startup = new StartUp();
            startup.Run();
        }
        public override void Run()
        {
            Namespace = "SmImportDmtk";
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, Menu_Id);
            string parameter = drCommandInfo["parameter"].ToString();
            M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();

            // Loaded before the form exists because both the form's combo and btnNhan_Click read
            // this table. An empty result throws at Rows[0] below.
            dt = SmVoucherLib.DataProvider.FillCommand(SysObj, new SqlCommand("Select * from dmttqd")).Tables[0];
            DataRow dr = dt.Rows[0];
            // Outside debug mode, the form only opens when the first ;-separated field of
            // M_INSTALL is "1". That field is then flipped to "0" and saved both through SetSysvar
            // and directly in Sysvar, so the next run returns here without showing the form. For
            // example, "1;abc" becomes "0;abc".
            if (!IsDebug)
            {
                M_INSTALL = StartupBase.SysObj.GetSysVar("M_INSTALL").ToString();
                string[] s;
                s = M_INSTALL.Split(';');
                if (s.Length == 0)
                    return;

                if (s[0] != "1")
                    return;
                M_INSTALL = "0" + M_INSTALL.Substring(1);
                SysObj.SetSysvar("M_INSTALL", M_INSTALL);
                SqlCommand cmdInstall = new SqlCommand("UPDATE Sysvar SET value = @value WHERE name = N'M_INSTALL'");
                cmdInstall.Parameters.Add("@value", SqlDbType.NVarChar).Value = M_INSTALL;
                SysObj.ExcuteNonQuery(cmdInstall);
            }
            SmImportDmtkLoc loc = new SmImportDmtkLoc();
            loc.cboLoai.ItemsSource =dt.DefaultView;
            loc.cboLoai.ValuePath = "dmtk";
            if (StartupBase.M_LAN == "V")
                loc.cboLoai.DisplayMemberPath = "ten";
            else
                loc.cboLoai.DisplayMemberPath = "ten2";
            loc.cboLoai.SelectedIndex = 0;
            // Blocks until the dialog ends; by then, any import has already run inside
            // btnNhan_Click.
            loc.ShowDialog();
            if (loc.IsOK == true)
                tt = "";
            // tt takes the first column of the selected row for Vietnamese and the second column
            // otherwise, overriding the empty value set just above.
            if(dt.DefaultView.Count>0)
            {
                DataRowView drv = (DataRowView)dt.DefaultView[loc.cboLoai.SelectedIndex];
                if (StartupBase.M_LAN == "V")
                    tt = drv[0].ToString().Trim();
                else
                    tt = drv[1].ToString().Trim();
            }
            
            // Moves the window above the top edge of the screen by its height plus 100, so a
            // window 300 units high gets Top = -400.
            loc.Top = -(loc.ActualHeight + 100);
            loc.Activate();
        }
        /// <summary>
        /// Reads the XML into the DataSet with DTD processing prohibited and no resolver. A file
        /// that contains a DTD makes the read throw, and no external resource is fetched.
        /// </summary>
        private static void ReadXmlFile(DataSet ds, string path)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(path, settings))
            {
                ds.ReadXml(reader);
            }
        }
        /// <summary>
        /// Each of the four sections calls SynchroFile for the file named in its column and builds
        /// that file's path in the program folder. Only if the file then exists does it delete the
        /// old table content, read the XML and bulk-copy the first table. An empty dmtk column
        /// leaves Dmtk0 untouched, while empty dmkc, dmcltg or Dmmaubcct columns clear their
        /// tables; a named file that is missing changes nothing. Any exception stops the remaining
        /// steps and is shown in a message box.
        /// </summary>
        public static void Update(DataRow dr, string _index)
        {
            try
            {
                DataSet ds;
                if (dr["dmtk"].ToString().Trim() != "")
                {
                    ds = new DataSet();
                    string f1 = dr["dmtk"].ToString();
                    string tb1 = "dmtk0";
                    string path = Path.GetDirectoryName(typeof(StartUp).Assembly.Location);
                    path = System.IO.Path.Combine(path, f1);
                    StartupBase.SysObj.SynchroFile(".", f1);
                    if (System.IO.File.Exists(path))
                    {
                        StartupBase.SysObj.ExcuteNonQuery(new SqlCommand("DELETE Dmtk0"));
                        ReadXmlFile(ds, path);
                        if (ds.Tables.Count > 0)
                        {
                            Upload2TableNotDeleteTable(tb1, ds.Tables[0]);
                            // The account-derived procedures run only after a fresh account list
                            // has been copied into dmtk0.
                            UpdateAll();
                        }
                    }
                }
                if (dr["dmkc"].ToString().Trim() != "")
                {
                    ds = new DataSet();
                    string f1 = dr["dmkc"].ToString();
                    string tb1 = "dmkc";
                    string path = System.IO.Path.GetDirectoryName(new StartUp().GetType().Assembly.Location);
                    path = System.IO.Path.Combine(path, f1);
                    StartupBase.SysObj.SynchroFile(".", f1);
                    if (System.IO.File.Exists(path))
                    {
                        StartupBase.SysObj.ExcuteNonQuery(new SqlCommand("DELETE Dmkc"));
                        ReadXmlFile(ds, path);
                        if (ds.Tables.Count > 0)
                        {
                            Upload2TableNotDeleteTable(tb1, ds.Tables[0]);
                        }
                    }
                }
                else
                    StartupBase.SysObj.ExcuteNonQuery(new SqlCommand("DELETE Dmkc"));
                if (dr["dmcltg"].ToString().Trim() != "")
                {
                    ds = new DataSet();
                    string f1 = dr["dmcltg"].ToString();
                    string tb1 = "dmcltg";
                    string path = System.IO.Path.GetDirectoryName(new StartUp().GetType().Assembly.Location);
                    path = System.IO.Path.Combine(path, f1);
                    StartupBase.SysObj.SynchroFile(".", f1);
                    if (System.IO.File.Exists(path))
                    {
                        StartupBase.SysObj.ExcuteNonQuery(new SqlCommand("DELETE dmcltg"));
                        ReadXmlFile(ds, path);
                        if (ds.Tables.Count > 0)
                        {
                            Upload2TableNotDeleteTable(tb1, ds.Tables[0]);
                        }
                    }
                }
                else
                    StartupBase.SysObj.ExcuteNonQuery(new SqlCommand("DELETE dmcltg"));
                if (dr["Dmmaubcct"].ToString().Trim() != "")
                {
                    ds = new DataSet();
                    string f1 = dr["Dmmaubcct"].ToString();
                    string tb1 = "Dmmaubcct";
                    string path = System.IO.Path.GetDirectoryName(new StartUp().GetType().Assembly.Location);
                    path = System.IO.Path.Combine(path, f1);
                    StartupBase.SysObj.SynchroFile(".", f1);
                    if (System.IO.File.Exists(path))
                    {
                        // Only the rows of report template GLTCHD44 are replaced; other templates
                        // in Dmmaubcct stay as they are.
                        StartupBase.SysObj.ExcuteNonQuery(new SqlCommand("DELETE Dmmaubcct WHERE mau_bc = 'GLTCHD44'"));
                        ReadXmlFile(ds, path);
                        if (ds.Tables.Count > 0)
                        {
                            Upload2TableNotDeleteTable(tb1, ds.Tables[0]);
                        }
                    }
                }
                else
                    StartupBase.SysObj.ExcuteNonQuery(new SqlCommand("DELETE Dmmaubcct WHERE mau_bc = 'GLTCHD44'"));

                // Joins the form code and the report group with a semicolon; for example, "A" and
                // "B" give "A;B".
                string M_MAU_TT_QD = string.Format("{0};{1}", dr["mau_TT_qd"].ToString().Trim(), dr["nh_bc"].ToString().Trim());
                SqlCommand xSql = new SqlCommand("exec [dbo].[UpdateOptions] @ThongTu,@M_SO_KT,@M_MAU_TT_QD,@isFirst");
                xSql.Parameters.Add("@ThongTu", System.Data.SqlDbType.VarChar).Value = dr["mau_TT_qd"].ToString().Trim();
                xSql.Parameters.Add("@M_SO_KT", System.Data.SqlDbType.NVarChar).Value = _index;
                xSql.Parameters.Add("@M_MAU_TT_QD", System.Data.SqlDbType.NVarChar).Value = M_MAU_TT_QD;
                xSql.Parameters.Add("@isFirst", System.Data.SqlDbType.TinyInt).Value = 1;

                // Each returned row is a name/value pair, pushed into the in-memory system options
                // with both parts trimmed.
                DataTable dt_option = StartupBase.SysObj.ExcuteReader(xSql).Tables[0];
                for (int i = 0; i < dt_option.Rows.Count; i++)
                {
                    StartupBase.SysObj.SetOption(dt_option.Rows[i]["name"].ToString().Trim(), dt_option.Rows[i]["value"].ToString().Trim());
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.ToString());
            }
        }
        /// <summary>
        /// Copies all rows of tbCopy into sqlTable inside one transaction on its own connection,
        /// mapping each column to the destination column of the same name. The XML column names
        /// must therefore exist in the table, and rows already there are kept. Returns -1 after a
        /// failed copy, which is rolled back. If opening the connection or starting the transaction
        /// fails, the error is swallowed and 0 is returned.
        /// </summary>
        public static int Upload2TableNotDeleteTable(string sqlTable, DataTable tbCopy)
        {
            int err = 0;
            try
            {
                SqlConnection cn = new SqlConnection(StartupBase.SysObj.M_ConnectString);
                cn.Open();
                SqlTransaction sqlTran = cn.BeginTransaction("UpdateCtTransaction");
                SqlBulkCopy bulkCopy = new SqlBulkCopy(cn, SqlBulkCopyOptions.Default, sqlTran);
                bulkCopy.BulkCopyTimeout = 900000;
                try
                {
                    // Rows are sent to the server five at a time, all within the one transaction.
                    bulkCopy.BatchSize = 5;
                    bulkCopy.DestinationTableName = sqlTable;
                    // map destination columns
                    foreach (DataColumn cl in tbCopy.Columns)
                        bulkCopy.ColumnMappings.Add(cl.ColumnName, cl.ColumnName);
                    bulkCopy.WriteToServer(tbCopy);
                    sqlTran.Commit();
                }
                catch (Exception x)
                {
                    sqlTran.Rollback();
                    err = -1;
                }
                cn.Close();
            }
            catch (Exception x)
            {

            }
            return err;
        }

        #region Other Function
        /// <summary>
        /// Runs UpdateBacTk, UpdateAllLoaiTk and GLTK0_CreateDMTK in that order. A SqlException
        /// from one of them skips the rest and is logged, while other exception types reach the
        /// caller.
        /// </summary>
        public static void UpdateAll()
        {

            try
            {
                SqlCommand xSql = new SqlCommand("exec UpdateBacTk");
                StartupBase.SysObj.ExcuteNonQuery(xSql);
                xSql = new SqlCommand("exec UpdateAllLoaiTk");
                StartupBase.SysObj.ExcuteNonQuery(xSql);
                xSql = new SqlCommand("exec GLTK0_CreateDMTK");
                StartupBase.SysObj.ExcuteNonQuery(xSql);

            }
            catch (SqlException x)
            {
                ErrorLog.CatchMessage(x);
            }
        }
        #endregion

    }
}
