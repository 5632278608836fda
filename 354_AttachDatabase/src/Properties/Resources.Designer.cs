using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;
namespace AttachDatabase.Properties;

[DebuggerNonUserCode]
[CompilerGenerated]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
internal class Resources
{
  private static ResourceManager resourceMan;
  private static CultureInfo resourceCulture;

  internal Resources()
  {
  }

  [EditorBrowsable(EditorBrowsableState.Advanced)]
  internal static ResourceManager ResourceManager
  {
    get
    {
      if (object.ReferenceEquals((object) AttachDatabase.Properties.Resources.resourceMan, (object) null))
        AttachDatabase.Properties.Resources.resourceMan = new ResourceManager("AttachDatabase.Properties.Resources", typeof (AttachDatabase.Properties.Resources).Assembly);
      return AttachDatabase.Properties.Resources.resourceMan;
    }
  }

  [EditorBrowsable(EditorBrowsableState.Advanced)]
  internal static CultureInfo Culture
  {
    get => AttachDatabase.Properties.Resources.resourceCulture;
    set => AttachDatabase.Properties.Resources.resourceCulture = value;
  }
}
