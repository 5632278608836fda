/*
 * Reads the launcher's startup configuration and publishes shared objects over .NET Remoting.
 * LoadConfiguration derives the install folder from the executable path, loads ClientInfo.xml and
 * Config.xml, builds connection strings from the first row matching ApplicationID '0001', and
 * stores the other entries in static fields. RegisterRemotingChannel reads several of those fields
 * (the port, machine name and object URI), so it depends on LoadConfiguration having run first. A
 * second object is published only after the login window first loses focus.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Runtime.Remoting;
using System.IO;
using System.Xml.Linq;
using System.Data;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization.Formatters;

using JalroTra;

using SysLib;
using SmErrorLib;
using Sm;


namespace Launcher
{
    public partial class StartupApplication : System.Windows.Application
    {
        public static void LoadConfiguration()
        {
            ApplicationFolder = System.Environment.GetCommandLineArgs()[0];
            // Keeps the path up to and including the backslash before "\LATE"; if that marker is
            // absent, IndexOf gives -1, so the result is an empty string and the relative paths
            // below resolve against the working directory.
            ApplicationFolder = ApplicationFolder.Substring(0, ApplicationFolder.IndexOf(@"\LATE", 0) + 1);
            JalroTra.StartupBase.SysObj.M_StartUp_Path = ApplicationFolder;
            JalroTra.StartupBase.M_LAN = GetConfigValue("Language");
            if (string.IsNullOrEmpty(JalroTra.StartupBase.M_LAN)) JalroTra.StartupBase.M_LAN = "KR";
            try
            {
                // Any failure from here on, such as a missing file or element, skips the rest of
                // the loading and is only logged by the catch.
                XmlReadMode nReadSuccess = LicenseTable.ReadXml(ApplicationFolder + @"..\Startup\ClientInfo.xml");
                XDocument Configxml = XDocument.Load(ApplicationFolder + @"..\Startup\Config.xml", LoadOptions.PreserveWhitespace);
                XElement xeConfig = Configxml.Element("InfoFAS");
                var BusinessType = (from config in xeConfig.Descendants("AppCode") select config);
                foreach (var xe in BusinessType)
                {
                    string CertNo = xe.Element("CertNo").Value;
                    if (CertNo != null)
                    {
                        switch (CertNo)
                        {
                            case "AppCode":
                                var configNameAppCode = (from config in Configxml.Descendants("InfoFAS") select config);
                                IEnumerable<XElement> ieAppCode = configNameAppCode.Elements("AppCode");
                                // First throws when no AppCode element passes IsValidElement; the
                                // exception goes to the catch below.
                                XElement xeAppCode = ieAppCode.Where(IsValidElement).First();
                                ConfigTable = JalroTra.XmlTrans.DataTableDeserialize(xeAppCode);
                                DataRow[] xeNameFormat = ConfigTable.Select("ApplicationID = '0001'");
                                foreach (DataRow dr in xeNameFormat)
                                {
                                    string strTimeOut = "";
                                    // TitleGrade may carry an option after a semicolon, for
                                    // example "Name;Timeout=30".
                                    int n = dr["TitleGrade"].ToString().Split(';').Count();
                                    if (n > 1)
                                    {
                                        string strOption = dr["TitleGrade"].ToString().Split(';')[1];
                                        if (strOption.Trim().Replace(" ", "").Contains("="))
                                        {
                                            // With "Name;Timeout=30", strTimeOut becomes
                                            // ";Timeout=30" and both timeout fields become 30;
                                            // int.Parse throws if the text after '=' is not
                                            // numeric.
                                            strTimeOut = ";" + dr["TitleGrade"].ToString().Split(';')[1];
                                            JalroTra.StartupBase.SysObj.nTimeOutExecute = ExecuteTimeout = int.Parse(dr["TitleGrade"].ToString().Split(';')[1].Split('=')[1].Trim());
                                        }
                                    }

                                    // Joins five parts, each cut at its first semicolon: data
                                    // source, ReportTitle, TitleGrade with any timeout option,
                                    // user ID and decrypted password.
                                    ConnectionString = string.Format("{0};{1};{2};{3};{4}",
                                        dr["DataSource"].ToString().Split(';')[0],
                                        ReportTitle,
                                        dr["TitleGrade"].ToString().Split(';')[0] + strTimeOut,
                                        dr["UserID"].ToString().Split(';')[0],
                                        DataCipher.Decrypt(dr["Password"].ToString(), DefaultFormat, 0).Split(';')[0]);

                                    // The secondary string reuses the primary credentials and
                                    // timeout and differs only in its data source; it is left
                                    // empty when the column is absent or blank.
                                    if (dr.Table.Columns.Contains("SubDataSource") && !string.IsNullOrEmpty(dr["SubDataSource"].ToString()))
                                    {
                                        SecondaryArgs = string.Format("{0};{1};{2};{3};{4}",
                                            dr["SubDataSource"].ToString().Split(';')[0],
                                            ReportTitle,
                                            dr["TitleGrade"].ToString().Split(';')[0] + strTimeOut,
                                            dr["UserID"].ToString().Split(';')[0],
                                            DataCipher.Decrypt(dr["Password"].ToString(), DefaultFormat, 0).Split(';')[0]);
                                    }
                                    else
                                        SecondaryArgs = "";

                                    DisplayLabel = dr.Table.Columns.Contains("Label") ? dr["Label"].ToString() : "Default";
                                    // Leaves the foreach after the first matching row, so any
                                    // further rows with the same ApplicationID are ignored.
                                    break;
                                }
                                break;
                            case "FolderCode":
                                // Later parsed as the TCP port by RegisterRemotingChannel.
                                DisplayName = xe.Element("Value").Value;
                                break;
                            case "FormCode":
                                // Used as the URI under which SysObj is published.
                                HelpUrl = xe.Element("Value").Value;
                                break;
                            case "IndustryCode":
                                // Used as the URI under which the report object is published.
                                CompanyName = xe.Element("Value").Value;
                                break;
                            case "LangCode":
                                PortName = xe.Element("Value").Value;
                                break;
                            case "SystemCode":
                                // A non-numeric value leaves FastLoaderFlag at 0, because TryParse
                                // writes 0 on failure.
                                int.TryParse(xe.Element("Value").Value, out FastLoaderFlag);
                                JalroTra.StartupBase.SysObj.M_Fast_Loader = FastLoaderFlag;
                                break;
                            case "PayrollGroupCode":
                                ConfigValue = xe.Element("Value").Value;
                                break;
                            case "PropertyInventoryCode":
                                ProcessName = xe.Element("Value").Value;
                                JalroTra.StartupBase.SysObj.M_ProcessName = ProcessName;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception CloseE)
            {
                ErrorLog.CatchMessage(CloseE);
            }
        }

        /// <summary>
        /// Returns the raw Config.xml text, or an empty string when the file is missing or cannot
        /// be read.
        /// </summary>
        public static string ReadSettingsText()
        {
            string tmpPath = ApplicationFolder + @"..\Startup\Config.xml";
            string ret = "";
            try
            {
                if (System.IO.File.Exists(tmpPath) == true)
                {
                    ret = System.IO.File.ReadAllText(tmpPath);
                }
            }
            catch (Exception eNodeIP)
            {
                
            }
            return ret;
        }

        private void RegisterRemotingChannel()
        {
            try
            {
                BinaryClientFormatterSinkProvider clientProv = null;
                BinaryServerFormatterSinkProvider serverProv = new BinaryServerFormatterSinkProvider();
                serverProv.TypeFilterLevel = TypeFilterLevel.Full;
                System.Collections.IDictionary dictip = new System.Collections.Hashtable();
                // int.Parse throws if DisplayName is null or non-numeric, so no channel is created
                // and the error is only logged.
                dictip.Add("port", int.Parse(DisplayName));
                dictip.Add("typeFilterLevel", TypeFilterLevel.Full);
                // Makes the channel accept connections from the local machine only.
                dictip.Add("rejectRemoteRequests", true);
                // When a machine name is configured, the channel reports that name and binds using
                // IP addresses.
                if (!string.IsNullOrEmpty(PortName))
                {
                    dictip.Add("useIpAddress", true);
                    dictip.Add("machineName", PortName);
                    dictip.Add("ipAddresses", System.Net.Dns.GetHostName());
                }

                // Passes a null client provider, so the channel uses its default client formatter.
                TcpChannel ch = new TcpChannel(dictip, clientProv, serverProv);
                ObjRef objRef = RemotingServices.Marshal(JalroTra.StartupBase.SysObj, HelpUrl);
                // Defers publishing the report object until the login window first loses focus.
                ActiveLoginWindow.Deactivated += new EventHandler(MainWindow_Deactivated);

            }
            catch (Exception CloseE)
            {
                ErrorLog.CatchMessage(CloseE);
            }
        }

        void MainWindow_Deactivated(object sender, EventArgs e)
        {
            // Removing a new delegate for the same method and target detaches the handler, so this
            // body runs at most once.
            ActiveLoginWindow.Deactivated -= new EventHandler(MainWindow_Deactivated);
            Report = new ReportObject(ActiveLoginWindow, JalroTra.StartupBase.SysObj);
            ObjRef objRef = RemotingServices.Marshal(Report, CompanyName);
        }
    }
}
