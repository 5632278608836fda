/*
 * Connects a client to a .NET Remoting server whose addresses come from MMP_Server.xml.
 * Read_ServerPathXML fills four static fields from that file, and each public Init method calls it
 * before building a proxy URL from those fields with Activator.GetObject. The SysObject path also
 * registers a binary TCP channel when none is registered yet, and it sets the current thread's
 * culture from the server object. On any exception, both paths leave the ref argument null. The
 * static fields are shared across calls, so a value read earlier stays when a later file lacks
 * that entry.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;//二進位Tcp/ip連線
using System.Runtime.Serialization.Formatters;
using System.Windows;//WPF視窗
using System.Linq;
using System.Xml.Linq;
using App;

namespace SysLib
{
    /// <summary>
    /// 與Middle Server溝通Client端Class
    /// </summary>
    public class RemotingClient
    {
        #region Static Fields
        static string Host;
        static string Port;
        static string MMP_IP;
        static string MMP_WCFPort;
        #endregion
        #region Private Methods
        static void Read_ServerPathXML(string StartUp_Path)
        {
            // An empty path falls back to the entry assembly's directory. A given path must
            // already end with a separator, because the file name is appended directly.
            if (string.IsNullOrEmpty(StartUp_Path)) StartUp_Path = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + @"\";
            XDocument google = XDocument.Load(StartUp_Path + @"MMP_Server.xml");
            var root = google.Element("ServerConnect");
            var collections = from c in root.Elements("ServerIP") select c;
            // Each ServerIP element names its role in one child and its value in another. Unknown
            // roles are ignored, and a repeated role keeps the last value.
            foreach (var collection in collections)
            {
                var MMP_Type = collection.Element(StringTable.ReadString(532)).Value;
                switch (MMP_Type)
                {
                    case "INNER_IP":
                        Host = collection.Element(StringTable.ReadString(603)).Value;
                        break;
                    case "INNER_PORT":
                        Port = collection.Element(StringTable.ReadString(603)).Value;
                        break;
                    case "WCF_IP":
                        MMP_IP = collection.Element(StringTable.ReadString(603)).Value;
                        break;
                    case "WCF_PORT":
                        MMP_WCFPort = collection.Element(StringTable.ReadString(603)).Value;
                        break;
                }
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// 與Middle Server連線
        /// </summary>
        /// <param name="SysObj">回傳的SysObject物件</param>
        public static void InitClientRemoteObject(ref SysObject SysObj)
        {
            InitClientRemoteObject(ref SysObj, string.Empty);
        }
        /// <summary>
        /// 與Middle Server連線
        /// </summary>
        /// <param name="SysObj">回傳的SysObject物件</param>
        /// <param name="StartUp_Path">Xml檔案位置</param>
        public static void InitClientRemoteObject(ref SysObject SysObj, string StartUp_Path)
        {
            Read_ServerPathXML(StartUp_Path);
            // Both sides use binary formatters, and the server-side provider at
            // TypeFilterLevel.Low limits which types incoming calls may deserialize.
            BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
            BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
            serverProvider.TypeFilterLevel = TypeFilterLevel.Low;
            IDictionary props = new Hashtable();
            props[StringTable.ReadString(614)] = 0;
            props[StringTable.ReadString(623)] = TypeFilterLevel.Low;
            // A configured WCF port adds extra channel properties, including that port value and
            // this machine's name.
            if (!string.IsNullOrEmpty(MMP_WCFPort))
            {
                props[StringTable.ReadString(654)] = true;
                props[StringTable.ReadString(679)] = MMP_WCFPort;
                props[StringTable.ReadString(692)] = Environment.MachineName;
            }
            TcpChannel channel = new TcpChannel(props, clientProvider, serverProvider);
            // Registering only when no channel exists avoids a second registration on repeated
            // calls. If any channel is already registered, the one built here is not registered.
            if (ChannelServices.RegisteredChannels.Length == 0) ChannelServices.RegisterChannel(channel, false);
            try
            {
                // GetObject only builds a proxy, and the SysCultureInfo read below is the first
                // remote call. An unreachable server therefore fails there, and the catch leaves
                // SysObj null.
                if (string.IsNullOrEmpty(MMP_WCFPort))
                    SysObj = (SysObject)Activator.GetObject(typeof(SysObject), string.Format(StringTable.ReadString(715), Host, Port));
                else
                    SysObj = (SysObject)Activator.GetObject(typeof(SysObject), string.Format(StringTable.ReadString(762) + MMP_WCFPort + StringTable.ReadString(775), Host, Port));
                System.Threading.Thread.CurrentThread.CurrentCulture = SysObj.SysCultureInfo;
            }
            catch
            {
                SysObj = null;
            }
        }
        /// <summary>
        /// 與Middle Server連線
        /// </summary>
        /// <param name="ReportObj">回傳的ReportObject物件</param>
        public static void InitClientRemoteReportObject<T>(ref T ReportObj) where T : MarshalByRefObject // T is SysReport's ReportObject; SysLib names no SysReport type
        {
            InitClientRemoteReportObject(ref ReportObj, string.Empty);
        }
        /// <summary>
        /// 與Middle Server連線
        /// </summary>
        /// <param name="ReportObj">回傳的ReportObject物件</param>
        /// <param name="StartUp_Path">Xml檔案位置</param>
        public static void InitClientRemoteReportObject<T>(ref T ReportObj, string StartUp_Path) where T : MarshalByRefObject
        {
            Read_ServerPathXML(StartUp_Path);
            try
            {
                // Here the second format argument is MMP_IP, where the SysObject path uses Port.
                // This method registers no channel of its own.
                if (string.IsNullOrEmpty(MMP_WCFPort))
                    ReportObj = (T)Activator.GetObject(typeof(T), string.Format(StringTable.ReadString(715), Host, MMP_IP));
                else
                    ReportObj = (T)Activator.GetObject(typeof(T), string.Format(StringTable.ReadString(762) + MMP_WCFPort + StringTable.ReadString(775), Host, MMP_IP));
            }
            catch
            {
                // Any exception reaches the caller as a null object instead of propagating.
                ReportObj = null;
            }
        }
        #endregion
    }
}
