using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Resources the code loads at run time by name: each must be in the built assembly under the name
    /// its caller asks for, in the shape the caller reads.
    /// </summary>
    public class ResourcesTests
    {
        static string ReadManifest(Assembly assembly, string name)
        {
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                Assert.True(stream != null, name + " is not embedded");
                using (StreamReader reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }

        [Fact]
        public void DatabaseScriptsSplitIntoTheBatchesThatCreateTheirProcedures()
        {
            Assembly database = typeof(Database.C_Data).Assembly;
            foreach (var script in new[] { new[] { "StoreBackup.sql", "Backup_ToolDatabase" }, new[] { "ProcSetSizeField.txt", "ChangeFieldSize" } })
            {
                // C_Data.ThucThi sends the text batch by batch, split on any line holding only GO;
                // in these scripts each such line stands between CRLFs.
                string[] batches = ReadManifest(database, "Database.Resources." + script[0]).Split(new[] { "\r\nGO\r\n" }, System.StringSplitOptions.None);
                Assert.Equal(2, batches.Length);
                Assert.Contains("DROP PROCEDURE dbo." + script[1], batches[0]);
                Assert.StartsWith("CREATE PROCEDURE dbo." + script[1], batches[1].TrimStart());
            }
        }

        [Fact]
        public void AboutSettingsHoldWhatTheAboutWindowReads()
        {
            XDocument about = XDocument.Parse(SmAbout.Properties.Resources.fastabout);
            string[] names = about.Descendants("Setting").Select(s => s.Attribute("name").Value).ToArray();
            Assert.Equal(new[] { "FastDescription", "Staff", "FastEndDescription" }, names);
            Assert.Contains(about.Descendants("Name"), n => n.Value == "{lblten_cty}");
        }

        [Fact]
        public void StyleDictionariesStandWhereJalroTraLoadsThem()
        {
            string[] smStyle = BamlNames(Assembly.Load("SmStyle"));
            foreach (string name in new[] { "BasicGridViewStyles", "BasicGridViewExpress", "DataGridViewStyles", "AutoCompleteTextBoxStyles", "TabItemExStyles", "NumericTextBoxStyles" })
                Assert.Contains(name.ToLowerInvariant() + ".baml", smStyle);
            Assert.Contains("themes/vistablue/resource/igtheme.infragistics.baml", BamlNames(typeof(JalroTra.Sys).Assembly));
        }

        static string[] BamlNames(Assembly assembly)
        {
            using (ResourceReader reader = new ResourceReader(assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources")))
                return reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToArray();
        }
    }
}
