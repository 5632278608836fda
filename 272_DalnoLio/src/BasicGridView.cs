using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;

namespace DalnoLio
{
    /// <summary>
    /// The data grid of the v4 windows: a XamDataGrid that reports when its data source is
    /// replaced and carries the drill-down switch the browse code reads. Ctrl+C / Ctrl+V on it
    /// are handled by the window (Form), which owns the paste hooks.
    /// </summary>
    public class BasicGridView : XamDataGrid
    {
        /// <summary>
        /// Text of the "all values" item of a filter drop-down, in the language of the last grid
        /// created (the filter check boxes compare items with it).
        /// </summary>
        public static string SpecialFilterOperand_All_DisplayContent = "(All)";

        public static readonly DependencyProperty IsSelectedAllRecordProperty = DependencyProperty.Register("IsSelectedAllRecord",
            typeof(bool?), typeof(BasicGridView), new FrameworkPropertyMetadata(false));

        public delegate void ExEvent(object sender, DependencyPropertyChangedEventArgs e);
        public delegate void ExEvent2(object sender);

        /// <summary>Raised when the user changes a record filter through the filter check boxes.</summary>
        public event ExEvent2 FilterChanged;

        public BasicGridView()
        {
            SpecialFilterOperand_All_DisplayContent = StartupBase.IsVie ? "(Tất cả)" : "(All)";
        }

        /// <summary>
        /// True when every data record is selected, false when none is, null in between; kept
        /// up to date by the record selector check boxes (UpdateIsSelectedAllRecord).
        /// </summary>
        public bool? IsSelectedAllRecord
        {
            get { return (bool?)GetValue(IsSelectedAllRecordProperty); }
            set { SetValue(IsSelectedAllRecordProperty, value); }
        }

        public void UpdateIsSelectedAllRecord()
        {
            DataRecord[] records = Records.OfType<DataRecord>().ToArray();
            int selected = records.Count(r => r.IsSelected);
            IsSelectedAllRecord = selected == 0 ? false : selected == records.Length ? true : (bool?)null;
        }

        public void CallRecordFilterChanged()
        {
            if (FilterChanged != null) FilterChanged(this);
        }

        /// <summary>Raised before the grid takes the new DataSource.</summary>
        public event ExEvent DataSourceChanged;

        /// <summary>Whether a double click on a row may open the document behind it.</summary>
        public bool AllowDrillDown { get; set; }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == DataSourceProperty && DataSourceChanged != null)
                DataSourceChanged(this, e);
            base.OnPropertyChanged(e);
        }
    }

    /// <summary>
    /// How NegativeSumSummaryCalculator treats the sign of the values it adds up.
    /// </summary>
    public enum NegativeSumType : int
    {
        None,
        Positive,
        Negative,
        NegativeAndInverse,
        Inverse,
        ABS
    }

    /// <summary>
    /// What the drag adorner shows over the element under the mouse. 0 is neither.
    /// </summary>
    public enum DropState : int
    {
        CanDrop = 1,
        CannotDrop = 2,
    }
}
