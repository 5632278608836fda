// Stand-in for the Infragistics WPF 10.2 editors assembly, written for this project because the library is not available here.
// Editor event arguments, editor string customisation and small types the project names.
using System.Windows;

namespace Infragistics.Windows.Editors.Events
{
    public class EditModeStartedEventArgs : RoutedEventArgs
    {
    }

    public class EditModeEndedEventArgs : RoutedEventArgs
    {
        public EditModeEndedEventArgs(bool changesAccepted) { ChangesAccepted = changesAccepted; }
        public bool ChangesAccepted { get; private set; }
    }

    // Raised when edit mode should end with an invalid value. Setting InvalidValueBehavior to AllowLeavingField
    // lets edit mode end anyway; RetainValue keeps the editor in edit mode.
    public class EditModeValidationErrorEventArgs : RoutedEventArgs
    {
        public EditModeValidationErrorEventArgs(InvalidValueBehavior invalidValueBehavior) { InvalidValueBehavior = invalidValueBehavior; }
        public InvalidValueBehavior InvalidValueBehavior { get; set; }
    }
}

namespace Infragistics.Windows.Editors.Resources
{
    // Replacement texts for the editors' built-in strings; shares the store of Infragistics.Windows.Resources.Customizer.
    public static class Customizer
    {
        public static void SetCustomizedString(string name, string value)
        {
            Infragistics.Windows.Resources.Customizer.SetCustomizedString(name, value);
        }
    }
}

namespace Infragistics.Windows.Editors
{
    // List of the sections of a mask.
    public class SectionsList : System.Collections.ObjectModel.Collection<object>
    {
    }

    // The next four types are named only in `using X = Infragistics.Windows.Editors.X;` aliases of the project;
    // no member of them is used.
    public class ComboFieldEditor { }
    public class NumericEditor { }
    public enum NumericMode { Integer, Decimal }
    public class ValueType { }
}

// The project imports these namespaces with `using` but uses no type from them; each gets one empty marker class.
namespace Infragistics.Controls.Editors { public static class NamespaceMarker { } }
namespace Infragistics.Windows.Editors.Commands { public static class NamespaceMarker { } }
namespace Infragistics.Windows.Editors.Events.Deprecated { public static class NamespaceMarker { } }
namespace Infragistics.Windows.Data.ValueEditors { public static class NamespaceMarker { } }
