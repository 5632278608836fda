// Stand-in for the Infragistics WPF 10.2 core assembly, written for this project because the library is not available here.
// The project imports these namespaces with `using` but uses no type from them. Each gets one empty marker class
// so that the using directives compile.

namespace Infragistics.Collections { public static class NamespaceMarker { } }
namespace Infragistics.Controls { public static class NamespaceMarker { } }
namespace Infragistics.Controls.Charts { public static class NamespaceMarker { } }
namespace Infragistics.Controls.Grids { public static class NamespaceMarker { } }
namespace Infragistics.Controls.Grids.Primitives { public static class NamespaceMarker { } }
namespace Infragistics.Controls.Interactions { public static class NamespaceMarker { } }
namespace Infragistics.Controls.Layouts { public static class NamespaceMarker { } }
namespace Infragistics.Controls.Menus { public static class NamespaceMarker { } }
namespace Infragistics.Controls.Schedules { public static class NamespaceMarker { } }
namespace Infragistics.Data { public static class NamespaceMarker { } }
namespace Infragistics.Documents.Report { public static class NamespaceMarker { } }
namespace Infragistics.Documents.Report.Layout { public static class NamespaceMarker { } }
namespace Infragistics.Documents.Report.Report { public static class NamespaceMarker { } }
namespace Infragistics.Documents.Report.Text { public static class NamespaceMarker { } }
namespace Infragistics.Misc { public static class NamespaceMarker { } }
namespace Infragistics.Shared { public static class NamespaceMarker { } }
namespace Infragistics.Win { public static class NamespaceMarker { } }
namespace Infragistics.Windows.Charts { public static class NamespaceMarker { } }
namespace Infragistics.Windows.Controls.Argument { public static class NamespaceMarker { } }
namespace Infragistics.Windows.Data { public static class NamespaceMarker { } }
namespace Infragistics.Windows.DockManager { public static class NamespaceMarker { } }
namespace Infragistics.Windows.Documents.Excel { public static class NamespaceMarker { } }
namespace Infragistics.Windows.DragDrop { public static class NamespaceMarker { } }
namespace Infragistics.Windows.Events { public static class NamespaceMarker { } }
namespace Infragistics.Windows.Input { public static class NamespaceMarker { } }
namespace Infragistics.Windows.Licensing { public static class NamespaceMarker { } }
namespace Infragistics.Windows.Menus { public static class NamespaceMarker { } }
namespace Infragistics.Windows.Persistence { public static class NamespaceMarker { } }
namespace Infragistics.Windows.Presentation { public static class NamespaceMarker { } }
namespace Infragistics.Windows.Primitives { public static class NamespaceMarker { } }
namespace Infragistics.Windows.Reporting { public static class NamespaceMarker { } }
namespace Infragistics.Windows.Resizing { public static class NamespaceMarker { } }
namespace Infragistics.Windows.Ribbon { public static class NamespaceMarker { } }
namespace Infragistics.Windows.Ribbon.Events { public static class NamespaceMarker { } }
namespace Infragistics.Windows.Selection { public static class NamespaceMarker { } }
namespace Infragistics.Windows.Shared { public static class NamespaceMarker { } }
namespace Infragistics.Windows.Win32 { public static class NamespaceMarker { } }
