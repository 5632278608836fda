using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace FastLoader.AppSetting
{
    /// <summary>
    /// FastLoader's settings (Port, ProcessCount, ConnectionCount), kept in FastLoader.xml in the
    /// program folder as &lt;root&gt;&lt;setting name="..." value="..." /&gt;&lt;/root&gt;, the form of the
    /// shell's Module_Setting.xml; and the shell's own settings, read from ..\Startup\Config.xml.
    /// </summary>
    public static class ConnectInfo
    {
        public static string FileName
        {
            get { return App.AppPath + "FastLoader.xml"; }
        }

        public static string Get(string name)
        {
            if (!File.Exists(FileName)) return string.Empty;
            XElement setting = XDocument.Load(FileName).Root.Elements("setting")
                .FirstOrDefault(s => (string)s.Attribute("name") == name);
            return setting == null ? string.Empty : (string)setting.Attribute("value") ?? string.Empty;
        }

        public static void Set(string name, string value)
        {
            XDocument doc = File.Exists(FileName) ? XDocument.Load(FileName) : new XDocument(new XElement("root"));
            XElement setting = doc.Root.Elements("setting").FirstOrDefault(s => (string)s.Attribute("name") == name);
            if (setting == null)
            {
                setting = new XElement("setting", new XAttribute("name", name), new XAttribute("value", string.Empty));
                doc.Root.Add(setting);
            }
            setting.SetAttributeValue("value", value);
            doc.Save(FileName);
        }

        /// <summary>
        /// A value of the shell's ..\Startup\Config.xml (the AppCode element whose CertNo is the
        /// name), read the way the shell reads it; empty when there is none.
        /// </summary>
        public static string GetShellSetting(string certNo)
        {
            string path = App.AppPath + @"..\Startup\Config.xml";
            if (!File.Exists(path)) return string.Empty;
            XElement appCode = XDocument.Load(path).Element("InfoFAS").Descendants("AppCode")
                .FirstOrDefault(x => (string)x.Element("CertNo") == certNo && x.Element("Value") != null);
            return appCode == null ? string.Empty : appCode.Element("Value").Value;
        }
    }
}
