using System.Windows;

namespace JalroTra
{
    /// <summary>Where a box looks its code up; InOtherTable: by its own SQL (CmdSource, SearchTable).</summary>
    public enum AutoCompleteSearchType
    {
        InOtherTable
    }

    /// <summary>How Enter moves the focus on from a box.</summary>
    public enum FocusMoveTreatmentType
    {
        NumEnter
    }

    /// <summary>
    /// Settings filter windows give a box that looks its code up by its own SQL (090_Zcgtspdv
    /// ZcgtspdvLoc: SearchType="InOtherTable", FocusMoveTreatment="NumEnter", DefaultButton, the name of
    /// a button of the window). The lookup itself is CmdSource's (AutoCompleteTextBox.Lookup.cs); no
    /// code in the tree shows a use of FocusMoveTreatment or DefaultButton, so the box holds them only.
    /// </summary>
    public partial class AutoCompleteTextBox
    {
        public static readonly DependencyProperty SearchTypeProperty = DependencyProperty.Register("SearchType",
            typeof(AutoCompleteSearchType), typeof(AutoCompleteTextBox),
            new UIPropertyMetadata(AutoCompleteSearchType.InOtherTable, OnOwnLookupChanged));

        public AutoCompleteSearchType SearchType
        {
            get { return (AutoCompleteSearchType)GetValue(SearchTypeProperty); }
            set { SetValue(SearchTypeProperty, value); }
        }

        public static readonly DependencyProperty FocusMoveTreatmentProperty = DependencyProperty.Register("FocusMoveTreatment",
            typeof(FocusMoveTreatmentType), typeof(AutoCompleteTextBox), new UIPropertyMetadata(FocusMoveTreatmentType.NumEnter));

        public FocusMoveTreatmentType FocusMoveTreatment
        {
            get { return (FocusMoveTreatmentType)GetValue(FocusMoveTreatmentProperty); }
            set { SetValue(FocusMoveTreatmentProperty, value); }
        }

        public static readonly DependencyProperty DefaultButtonProperty = DependencyProperty.Register("DefaultButton",
            typeof(string), typeof(AutoCompleteTextBox), new UIPropertyMetadata(string.Empty));

        /// <summary>The name of a button of the box's window ("btnTaoMau").</summary>
        public string DefaultButton
        {
            get { return (string)GetValue(DefaultButtonProperty); }
            set { SetValue(DefaultButtonProperty, value); }
        }
    }
}
