/*
 * Exposes the application's shared system object over a .NET Remoting TCP channel and loads system
 * settings from the database into that same object. InitializeRemoting publishes the object under
 * Region and subscribes to the main window's Deactivated event. The first deactivation then
 * publishes a report object under ObjRefUri. LoadSystemData runs two stored procedures whose names
 * end in the flag value. Their rows set the culture, the ParameterInfo.INFO entries, the system
 * values and, for flag 2, four layout parameters. The culture must be set before the second result
 * set's dates are parsed.
 */
using JalroTra;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Windows;
using SmSys = SmErrorLib.SmSys;

namespace App
{

    public partial class MainApplication : Application
    {
        void InitializeRemoting()
        {
            try
            {
                // The null client provider and the binary server provider with full type filtering
                // are passed together to the channel constructor below.
                BinaryClientFormatterSinkProvider clientProvider = null;
                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                serverProvider.TypeFilterLevel = TypeFilterLevel.Full;
                IDictionary dict = new Hashtable();
                // The port comes from ChannelName; a non-numeric value throws a FormatException,
                // which the catch below reports in a message box, so nothing gets published.
                dict["port"] = Convert.ToInt32(ChannelName);
                dict["typeFilterLevel"] = TypeFilterLevel.Full;
                // rejectRemoteRequests makes the channel accept connections only from the local
                // machine.
                dict["rejectRemoteRequests"] = true;
                // These three extra channel properties are added only when Language is non-empty,
                // with Language itself used as the path.
                if (!string.IsNullOrEmpty(Language))
                {
                    dict["pypclon"] = true;
                    dict["path"] = Language;
                    dict["IsAlreadyLibListMenu"] = Environment.MachineName;
                }
                var channel = new TcpChannel(dict, clientProvider, serverProvider);

                // The shared system object is published under the Region URI; the returned
                // reference is not used further here.
                ObjRef objref = RemotingServices.Marshal(JalroTra.StartupBase.SysObj as MarshalByRefObject, Region);

                // Hooking Deactivated defers publishing the report object until the main window
                // first loses activation.
                mainForm.Deactivated += MainWindow_Deactivated;

            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            // Unsubscribing first makes this handler run once, so later deactivations do not
            // publish a second report object under the same URI.
            mainForm.Deactivated -= MainWindow_Deactivated;
            RemoteRef = new SysLib.ReportObject(mainForm, JalroTra.StartupBase.SysObj);
            RemotingServices.Marshal(RemoteRef, ObjRefUri);
        }

        /// <summary>
        /// A flag of 1 also creates the connections and main-form links on the system object before
        /// querying. A flag of 2 also stores the layout values as parameters. Any other flag writes
        /// M_LAN into INFO after the rows are processed.
        /// </summary>
        internal void LoadSystemData(int intFlag)
        {
            string strVersionKey = "";
            string strParamKey = "";

            try
            {
                if (intFlag == 1)
                {
                    JalroTra.StartupBase.SysObj.SysConn = new SqlConnection(ConnectionString);
                    JalroTra.StartupBase.SysObj.DEFAULT_CONNECTION_STRING = ConnectionString;
                    JalroTra.StartupBase.SysObj.pattern(JalroTra.Utility.GetDbms(ConfigPath));

                    // Each slot of QConnection gets its own new connection built from the same
                    // connection string.
                    for (int y = 0; y < JalroTra.StartupBase.SysObj.QConnection.Length; y++)
                    {
                        JalroTra.StartupBase.SysObj.QConnection[y] = new SqlConnection(ConnectionString);
                    }
                    JalroTra.StartupBase.SysObj.MainForm = mainForm;
                    JalroTra.StartupBase.SysObj.VersionInfo = RecordTable;
                }

                SqlCommand objCmd;

                // The procedure name carries the flag as a suffix, so a flag of 2 calls
                // sys_version_select2.
                objCmd = new SqlCommand("sys_version_select" + intFlag.ToString().Trim());
                // S_COMP is read from the first row of CurrentUserTable; an empty table throws and
                // ends the load through the outer catch.
                objCmd.Parameters.Add("S_COMP", System.Data.SqlDbType.Int).Value = CurrentUserTable.Rows[0][StringTable.ReadString(7156)];
                objCmd.Parameters.Add("S_MENU", System.Data.SqlDbType.VarChar).Value = loginWindow.cmbDatabase.Text;

                SqlCommand objCmd2;
                objCmd2 = new SqlCommand("sys_version_bno_select" + intFlag.ToString().Trim());

                DataTable dtMain = JalroTra.Utility.GetQueryResult(objCmd).Tables[0];
                DataTable dtSub = JalroTra.Utility.GetQueryResult(objCmd2).Tables[0];

                DataRow[] rows = dtMain.Select("S_COMP = " + StringTable.ReadString(14676));
                // When no row matches, the separator defaults to "Z". A matching row with an empty
                // S_VERS makes Substring throw, and the outer catch then ends the whole load.
                string strVersionNameTmp = (rows.Count() > 0 ? (rows[0]["S_VERS"].ToString()).Substring(0, 1) : "Z");

                int intTop = 0;
                int intHeight = 0;
                int intButton = 0;
                int intBar = 0;

                DataRow[] formatRows = dtMain.Select("S_COMP = " + StringTable.ReadString(14712));
                foreach (DataRow drFormat in formatRows)
                {
                    if (drFormat["S_VERS"].ToString().Substring(0, 1) == StringTable.ReadString(14735))
                    {
                        JalroTra.StartupBase.SysObj.SysCultureInfo = new CultureInfo("ko-KR", true);
                        JalroTra.StartupBase.SysObj.SysCultureInfo.DateTimeFormat.DateSeparator = strVersionNameTmp;
                    }
                    else
                    {
                        JalroTra.StartupBase.SysObj.SysCultureInfo = new CultureInfo(StringTable.ReadString(14749), true);
                        JalroTra.StartupBase.SysObj.SysCultureInfo.DateTimeFormat.DateSeparator = strVersionNameTmp;
                        JalroTra.StartupBase.SysObj.SysCultureInfo.DateTimeFormat.LongDatePattern = StringTable.ReadString(14760);
                        JalroTra.StartupBase.SysObj.SysCultureInfo.DateTimeFormat.ShortDatePattern = StringTable.ReadString(14793);
                    }
                }

                // The INFO entry is written before the inner try, so a row that fails in the key
                // checks below is still stored.
                foreach (DataRow drRows in dtMain.Rows)
                {
                    strVersionKey = drRows[StringTable.ReadString(3061)].ToString().Trim().ToUpper();
                    JalroTra.ParameterInfo.INFO[strVersionKey] = drRows["S_VERS"];

                    // Failures are swallowed per row, so one bad value leaves that setting
                    // unchanged and processing goes on with the next row.
                    try
                    {
                        if (strVersionKey == StringTable.ReadString(14814))
                            JalroTra.StartupBase.SysObj.SysCultureInfo.NumberFormat.NumberDecimalSeparator = drRows["S_VERS"].ToString().Substring(0, 1);
                        else if (strVersionKey == StringTable.ReadString(14712))
                            JalroTra.StartupBase.SysObj.SysCultureInfo.NumberFormat.NumberGroupSeparator = drRows["S_VERS"].ToString().Substring(0, 1);
                        else if (strVersionKey == StringTable.ReadString(14845))
                            intTop = ParseMinorVersion(drRows["S_VERS"].ToString());
                        else if (strVersionKey == StringTable.ReadString(14864))
                            intHeight = ParseMinorVersion(drRows["S_VERS"].ToString());
                        else if (strVersionKey == StringTable.ReadString(14889))
                            intButton = ParseMinorVersion(drRows["S_VERS"].ToString());
                        else if (strVersionKey == StringTable.ReadString(14906))
                            intBar = ParseMinorVersion(drRows["S_VERS"].ToString());
                    }
                    catch (Exception)
                    {
                    }
                }

                // Date values here are parsed with SysCultureInfo, so they depend on the
                // separators and patterns set above.
                foreach (DataRow drRows in dtSub.Rows)
                {
                    strParamKey = drRows[StringTable.ReadString(3061)].ToString().Trim().ToUpper();

                    try
                    {
                        string strType = drRows[StringTable.ReadString(14929)].ToString().Trim().ToUpper();
                        if (strType == StringTable.ReadString(14938))
                        {
                            DateTime dtValue;
                            // An empty value is stored as DateTime.MinValue instead of being
                            // parsed; date-typed rows get no remark.
                            if (string.IsNullOrEmpty(drRows["S_VERS"].ToString()))
                                dtValue = DateTime.MinValue;
                            else
                                dtValue = Convert.ToDateTime(drRows["S_VERS"].ToString(), JalroTra.StartupBase.SysObj.SysCultureInfo);
                            JalroTra.StartupBase.SysObj.SetSystemValue(strParamKey, dtValue);
                        }
                        else
                        {
                            JalroTra.StartupBase.SysObj.SetSystemValue(strParamKey, drRows["S_VERS"]);
                            JalroTra.StartupBase.SysObj.SetSystemRemark(strParamKey, drRows[StringTable.ReadString(14941)]);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Layout values not found in the first result set stay at 0 and are stored as 0
                // both as current and default parameters.
                if (intFlag == 2)
                {
                    JalroTra.StartupBase.SysObj.SetParameter("G_A_TOP", intTop);
                    JalroTra.StartupBase.SysObj.SetParameter("G_A_HEIGHT", intHeight);
                    JalroTra.StartupBase.SysObj.SetParameter("G_A_BUTTON", intButton);
                    JalroTra.StartupBase.SysObj.SetParameter("G_A_BAR", intBar);
                    JalroTra.StartupBase.SysObj.SetDefaultParameter("G_A_TOP", intTop);
                    JalroTra.StartupBase.SysObj.SetDefaultParameter("G_A_HEIGHT", intHeight);
                    JalroTra.StartupBase.SysObj.SetDefaultParameter("G_A_BUTTON", intButton);
                    JalroTra.StartupBase.SysObj.SetDefaultParameter("G_A_BAR", intBar);
                }
                else
                {
                    JalroTra.ParameterInfo.INFO[StringTable.ReadString(7021)] = StartupBase.M_LAN;
                }
            }
            catch (SqlException exSql)
            {
                SmSys.ShowMessage(exSql);
            }
            catch (Exception ex)
            {
                SmSys.ShowMessage(ex);
            }

        }

        /// <summary>
        /// Returns the digits after the first dot in the second comma field of the text before the
        /// first semicolon, and 0 when there is no comma or no dot. For example, "a,1.5;x" gives
        /// "a,1.5", then "1.5", then 5. Non-numeric digits make Convert.ToInt32 throw.
        /// LoadSystemData's per-row catch absorbs that, and the target variable keeps its earlier
        /// value.
        /// </summary>
        public static int ParseMinorVersion(string strZenDesk)
        {
            strZenDesk = strZenDesk.Trim();
            int intReturn = 0;
            string[] strSplite1, strSprite2, strSprite3;

            strSplite1 = strZenDesk.Split(';');

            strSprite2 = strSplite1[0].Split(',');

            if (strSprite2.Length > 1)
            {
                strSprite3 = strSprite2[1].Split('.');

                if (strSprite3.Length > 1)
                    intReturn = Convert.ToInt32(strSprite3[1]);
            }

            return intReturn;

        }
    }
}
