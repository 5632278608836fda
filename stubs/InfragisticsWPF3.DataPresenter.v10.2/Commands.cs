// Stand-in for the Infragistics WPF DataPresenter library (InfragisticsWPF3.DataPresenter.v10.2),
// written for this project because the library is not available here.
// The commands DataPresenterBase.ExecuteCommand carries out.
using System.Windows.Input;

namespace Infragistics.Windows.DataPresenter
{
    public static class DataPresenterCommands
    {
        public static readonly RoutedCommand StartEditMode = Create("StartEditMode");
        public static readonly RoutedCommand EndEditModeAndAcceptChanges = Create("EndEditModeAndAcceptChanges");
        public static readonly RoutedCommand EndEditModeAndDiscardChanges = Create("EndEditModeAndDiscardChanges");
        public static readonly RoutedCommand EndEditModeAndCommitRecord = Create("EndEditModeAndCommitRecord");
        public static readonly RoutedCommand RecordFirstOverall = Create("RecordFirstOverall");
        public static readonly RoutedCommand RecordLastOverall = Create("RecordLastOverall");
        public static readonly RoutedCommand CellFirstOverall = Create("CellFirstOverall");
        public static readonly RoutedCommand CellNext = Create("CellNext");
        public static readonly RoutedCommand DeleteSelectedDataRecords = Create("DeleteSelectedDataRecords");

        private static RoutedCommand Create(string name) { return new RoutedCommand(name, typeof(DataPresenterCommands)); }
    }
}

namespace Infragistics.Windows.DataPresenter.Commands
{
    // The project imports this namespace (and maps it in one XAML file) but uses no type from it.
    public static class NamespaceMarker { }
}
