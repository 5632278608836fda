// Stand-in for the Infragistics WPF DataPresenter library (InfragisticsWPF3.DataPresenter.v10.2),
// written for this project because the library is not available here.
// Enumerations: only the values the project uses (plus the obvious counterpart values).
using System;

namespace Infragistics.Windows.DataPresenter
{
    public enum AddNewRecordLocation { Default, OnTop, OnTopFixed, OnBottom, OnBottomFixed }
    public enum AllowClipboardOperations { None, Copy, Cut, Paste, ClearContents, All }
    public enum AllowFieldFixing { Default, No, Near, Far, NearOrFar }
    public enum AllowFieldMoving { Default, No, Yes, WithinLogicalRow, WithinLogicalColumn }
    public enum AllowRecordFixing { Default, No, None, Top, Bottom, Near }
    public enum CellClickAction { Default, EnterEditModeIfAllowed, SelectCell, SelectRecord }
    public enum CellContainerGenerationMode { Virtualize, Recycle, PreLoad, LazyLoad }
    public enum EditModeEndingReason { Unknown, UIStateChange, Command, Code }
    public enum FieldGroupByMode { Default, Value, Text, FirstCharacter }
    public enum FixedFieldLocation { Scrollable, NotFixed, FixedToNearEdge, FixedToFarEdge, FixedToLeft, FixedToNearSide }
    public enum GroupByAreaLocation { Default, None, AboveDataArea, AboveDataRecordsPanel, BelowDataArea }
    public enum HeaderPlacementInGroupBy { Default, OnTopOnly, WithDataRecords }
    public enum LabelClickAction { Default, Nothing, SelectField, SortByOneFieldOnly, SortByMultipleFields }
    public enum RecordType { DataRecord, FilterRecord, SummaryRecord, GroupByField, GroupByFieldLayout, ExpandableFieldRecord }
    public enum ScrollingMode { Immediate, Deferred, DeferredWithScrollTips }
    public enum UpdateMode { Default, OnCellChange, OnCellChangeOrLostFocus, OnRecordChange, OnRecordChangeOrLostFocus, OnUpdate }

    [Flags]
    public enum SummaryDisplayAreas { None = 0, Top = 1, TopFixed = 2, Bottom = 4, BottomFixed = 8, InGroupByRecords = 16 }
}
