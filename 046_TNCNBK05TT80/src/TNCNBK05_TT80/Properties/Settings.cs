using System.CodeDom.Compiler;
using System.Configuration;
using System.Runtime.CompilerServices;

namespace TNCNBK05_TT80.Properties;

[CompilerGenerated]
[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
internal sealed class Settings : ApplicationSettingsBase
{
    private static Settings defaultInstance = (Settings)Synchronized(new Settings());

    public static Settings Default
    {
        get
        {
            return defaultInstance;
        }
    }
}
