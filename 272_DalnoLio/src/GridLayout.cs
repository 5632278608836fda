/*
 * Extends Grid so that rows and columns are set by count instead of by definition lists. Changing
 * RowCount or ColumnCount adds or removes definitions at the end. Row heights come from the
 * comma-separated RowHeights string when it is non-empty, and from HeightPerRow otherwise. They
 * are reapplied after any change that alters the row count, RowHeights or HeightPerRow. Column
 * widths are applied only when ColumnWidths or WidthPerColumn changes, and only to the columns
 * that exist at that moment, so ColumnCount has to be set before them.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalnoLio
{
    public class GridLayout : Grid
    {

        /// <summary>
        /// The default of 1 does not raise OnRowCountChanged, and neither does setting 1
        /// explicitly, so until RowCount changes to another value the grid adds no RowDefinitions.
        /// </summary>
        public static readonly DependencyProperty RowCountProperty = DependencyProperty.Register("RowCount", typeof(int), typeof(GridLayout), new UIPropertyMetadata(1, OnRowCountChanged));

        public int RowCount
        {
            get { return (int)GetValue(RowCountProperty); }
            set { this.SetValue(RowCountProperty, value); }
        }

        private static void OnRowCountChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var gridForm = (GridLayout)dependencyObject;
            var newValue = (int)e.NewValue;
            var currentCount = gridForm.RowDefinitions.Count;
            if (currentCount == newValue) return;

            if (currentCount > newValue)
            {
                // Removal runs from the last index down so each RemoveAt stays in range; for
                // example, going from 5 to 3 removes index 4 and then index 3.
                for (var i = currentCount - 1; i >= newValue; i--) gridForm.RowDefinitions.RemoveAt(i);
            }

            if (currentCount < newValue)
            {
                for (var i = currentCount; i < newValue; i++) gridForm.RowDefinitions.Add(new RowDefinition());
            }
            // Heights are reapplied to every row, not only to the added ones, because RowHeights
            // entries are matched to rows by position.
            gridForm.UpdateRowHeights();
        }

        public static readonly DependencyProperty RowHeightsProperty = DependencyProperty.Register("RowHeights", typeof(string), typeof(GridLayout), new UIPropertyMetadata("", OnRowHeightsChanged));

        public string RowHeights
        {
            get { return (string)GetValue(RowHeightsProperty); }
            set { SetValue(RowHeightsProperty, value); }
        }

        private static void OnRowHeightsChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var gridForm = (GridLayout)dependencyObject;
            gridForm.UpdateRowHeights();
        }

        /// <summary>
        /// Row i takes the i-th comma-separated entry, and rows beyond the entries get Auto. For
        /// example, RowHeights "30,*,2*" with four rows gives 30 pixels, 1 star, 2 star and Auto.
        /// With RowHeights empty, every row gets HeightPerRow pixels, 25 by default.
        /// </summary>
        private void UpdateRowHeights()
        {
            if (!string.IsNullOrEmpty(RowHeights))
            {
                var heights = RowHeights.Split(",".ToCharArray());
                for (var i = 0; i < RowDefinitions.Count; i++)
                {
                    if (i < heights.Length) RowDefinitions[i].Height = GetGridLengthByString(heights[i]);
                    else RowDefinitions[i].Height = GridLength.Auto;
                }
            }
            else
            {
                for (var i = 0; i < RowDefinitions.Count; i++) RowDefinitions[i].Height = new GridLength(HeightPerRow);
            }
            UpdateLayout();
        }

        /// <summary>
        /// HeightPerRow is only used while RowHeights is null or empty.
        /// </summary>
        public static readonly DependencyProperty HeightPerRowProperty = DependencyProperty.Register("HeightPerRow", typeof(double), typeof(GridLayout), new UIPropertyMetadata(25.0d, OnHeightPerRowChanged));

        public double HeightPerRow
        {
            get { return (double)GetValue(HeightPerRowProperty); }
            set { SetValue(HeightPerRowProperty, value); }
        }

        private static void OnHeightPerRowChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var gridForm = (GridLayout)dependencyObject;

            gridForm.UpdateRowHeights();
        }

        /// <summary>
        /// The same default rule as RowCount applies: the initial 1 adds no ColumnDefinitions.
        /// </summary>
        public static readonly DependencyProperty ColumnCountProperty = DependencyProperty.Register("ColumnCount", typeof(int), typeof(GridLayout), new UIPropertyMetadata(1, OnColumnCountChanged));

        public int ColumnCount
        {
            get { return (int)GetValue(ColumnCountProperty); }
            set { SetValue(ColumnCountProperty, value); }
        }

        private static void OnColumnCountChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var gridForm = (GridLayout)dependencyObject;
            var newValue = (int)e.NewValue;
            var currentCount = gridForm.ColumnDefinitions.Count;
            if (currentCount == newValue) return;

            if (currentCount > newValue)
            {
                for (var i = currentCount - 1; i >= newValue; i--) gridForm.ColumnDefinitions.RemoveAt(i);
            }

            if (currentCount < newValue)
            {
                for (var i = currentCount; i < newValue; i++) gridForm.ColumnDefinitions.Add(new ColumnDefinition());
            }
            // Unlike the row callback, this only re-lays out the grid: new columns keep the
            // default ColumnDefinition width, and ColumnWidths or WidthPerColumn are not
            // reapplied.
            gridForm.UpdateLayout();
        }

        public static readonly DependencyProperty ColumnWidthsProperty = DependencyProperty.Register("ColumnWidths", typeof(string), typeof(GridLayout), new UIPropertyMetadata("", OnColumnWidthsChanged));

        public string ColumnWidths
        {
            get { return (string)GetValue(ColumnWidthsProperty); }
            set { SetValue(ColumnWidthsProperty, value); }
        }

        private static void OnColumnWidthsChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var gridForm = (GridLayout)dependencyObject;

            // A null or empty ColumnWidths leaves the current widths unchanged rather than
            // resetting them.
            if (string.IsNullOrEmpty((string)e.NewValue)) return;
            string[] widths = ((string)e.NewValue).Split(",".ToCharArray());
            // Uses the same positional rule as rows: column i takes entry i and extra columns get
            // Auto; columns added later by ColumnCount are not covered.
            for (int i = 0; i < gridForm.ColumnDefinitions.Count; i++)
            {
                if (i < widths.Length) gridForm.ColumnDefinitions[i].Width = GetGridLengthByString(widths[i]);
                else
                    gridForm.ColumnDefinitions[i].Width = GridLength.Auto;
            }
            gridForm.UpdateLayout();

        }

        public static readonly DependencyProperty WidthPerColumnProperty = DependencyProperty.Register("WidthPerColumn", typeof(double), typeof(GridLayout), new UIPropertyMetadata(0.0d, OnWidthPerColumnChanged));

        public double WidthPerColumn
        {
            get { return (double)GetValue(WidthPerColumnProperty); }
            set { SetValue(WidthPerColumnProperty, value); }
        }

        private static void OnWidthPerColumnChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var gridForm = (GridLayout)dependencyObject;
            double newValue = (double)e.NewValue;

            // Zero, the default, turns the feature off, and with no columns there is nothing to
            // size.
            if (newValue == 0 || gridForm.ColumnDefinitions.Count == 0) return;

            for (int i = 0; i < gridForm.ColumnDefinitions.Count; i++)
                gridForm.ColumnDefinitions[i].Width = new GridLength(newValue);

            // The grid's own Width is fixed to the total; for example, 4 columns at 80 gives 320.
            // A later ColumnWidths change resizes the columns but leaves this Width.
            gridForm.Width = gridForm.ColumnDefinitions.Count * newValue;
            gridForm.UpdateLayout();
        }

        /// <summary>
        /// A trailing * makes a star size from the number before it, and a bare * is 1 star;
        /// anything else is read as pixels. A number that fails to parse falls back to 1, so "x*"
        /// is 1 star and a word such as Auto becomes 1 pixel. Parsing uses the current culture, and
        /// entries are not trimmed before the * check.
        /// </summary>
        private static GridLength GetGridLengthByString(string str)
        {
            double d;
            if (str.EndsWith("*"))
            {
                if (str.Length == 1)
                {
                    return new GridLength(1.0, GridUnitType.Star);
                }
                if (!double.TryParse(str.Substring(0, str.Length - 1), out d)) d = 1.0;
                return new GridLength(d, GridUnitType.Star);
            }
            else
            {
                if (!double.TryParse(str, out d)) d = 1.0;
                return new GridLength(d);
            }
        }
    }
}
