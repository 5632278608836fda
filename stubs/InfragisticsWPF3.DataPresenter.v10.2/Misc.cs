// Stand-in for the Infragistics WPF DataPresenter library (InfragisticsWPF3.DataPresenter.v10.2),
// written for this project because the library is not available here.
// Resource string customizer and the namespaces the project only imports.
using System.Collections.Generic;

namespace Infragistics.Windows.DataPresenter.Resources
{
    /// <summary>Replacement texts for the grid's own strings, by resource name.</summary>
    public static class Customizer
    {
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static void SetCustomizedString(string name, string value)
        {
            if (value == null) strings.Remove(name); else strings[name] = value;
        }

        public static string GetCustomizedString(string name)
        {
            string v;
            return strings.TryGetValue(name, out v) ? v : null;
        }

    }
}

// Namespaces the project imports with `using` (or names in a `using X = ...` alias) without using a type
// from them: each gets one empty marker class so the directive compiles.
namespace Infragistics.DataPresenter { public static class NamespaceMarker { } }
namespace Infragistics.Windows.DataPresenter.Commanding { public static class NamespaceMarker { } }
namespace Infragistics.Windows.DataPresenter.ControlGeneration { public static class NamespaceMarker { } }
namespace Infragistics.Windows.DataPresenter.Data { public static class NamespaceMarker { } }
namespace Infragistics.Windows.DataPresenter.Excel { public static class NamespaceMarker { } }
namespace Infragistics.Windows.DataPresenter.Internal { public static class NamespaceMarker { } }
namespace Infragistics.Windows.DataPresenter.DataGrid { public static class NamespaceMarker { } }
namespace Infragistics.Windows.DataPresenter.State { public static class NamespaceMarker { } }
