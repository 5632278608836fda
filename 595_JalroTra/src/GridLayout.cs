/*
 * Extends Grid with dependency properties that describe its rows and columns by count and by size
 * strings instead of explicit definitions. Count callbacks add or remove definitions at the end.
 * Size callbacks assign heights or widths only to the definitions that exist at that moment, so
 * counts must be set before sizes. The fixed per-row and per-column sizes also resize the grid
 * itself, and every callback that applies a change finishes with UpdateLayout to force a layout
 * pass.
 */
using System.Windows;
using System.Windows.Controls;

namespace JalroTra
{
    public partial class GridLayout : Grid
    {
        public GridLayout()
        {
            // One row and one column match the default RowCount and ColumnCount of 1, which the
            // change callbacks compare against the actual definition counts.
            RowDefinitions.Add(new RowDefinition());
            ColumnDefinitions.Add(new ColumnDefinition());
        }

        #region RowCountProperty
        public static readonly DependencyProperty RowCountProperty = DependencyProperty.Register(
                                                                "RowCount",
                                                                typeof(int),
                                                                typeof(GridLayout),
                                                                new UIPropertyMetadata(1, OnRowCountChanged));

        public int RowCount
        {
            get { return (int)GetValue(RowCountProperty); }
            set { SetValue(RowCountProperty, value); }
        }

        /// <summary>
        /// Trims or extends RowDefinitions to the new count, removing rows from the end. Existing
        /// rows keep their heights, and added rows get the default RowDefinition height of one star
        /// because RowHeights is not re-applied. For example, going from 2 rows to 4 adds rows 2
        /// and 3.
        /// </summary>
        private static void OnRowCountChanged(DependencyObject dependencyObject,
                                                DependencyPropertyChangedEventArgs e)
        {
            GridLayout gridLayout = (GridLayout)dependencyObject;
            int newValue = (int)e.NewValue;
            int rowCount = gridLayout.RowDefinitions.Count;
            if (rowCount == newValue) return;
            if (rowCount > newValue)
            {
                for (int i = rowCount - 1; i >= newValue; i--)
                    gridLayout.RowDefinitions.RemoveAt(i);
            }
            if (rowCount < newValue)
            {
                for (int i = rowCount; i < newValue; i++)
                    gridLayout.RowDefinitions.Add(new RowDefinition());
            }
            gridLayout.UpdateLayout();
        }
        #endregion

        #region RowHeightsProperty
        public static readonly DependencyProperty RowHeightsProperty = DependencyProperty.Register(
                                                                "RowHeights",
                                                                typeof(string),
                                                                typeof(GridLayout),
                                                                new UIPropertyMetadata("", OnRowHeightsChanged));

        public string RowHeights
        {
            get { return (string)GetValue(RowHeightsProperty); }
            set { SetValue(RowHeightsProperty, value); }
        }

        /// <summary>
        /// Assigns each comma-separated entry to the row at the same index. Rows without an entry
        /// become Auto, and surplus entries are ignored; for example, "2*,30" on three rows gives
        /// 2*, 30 pixels and Auto.
        /// </summary>
        private static void OnRowHeightsChanged(DependencyObject dependencyObject,
                                                DependencyPropertyChangedEventArgs e)
        {
            GridLayout gridLayout = (GridLayout)dependencyObject;
            // An empty string splits into one empty entry, which GetGridLengthByString turns into
            // a one-pixel height for row 0.
            string[] newValue = ((string)e.NewValue).Split(",".ToCharArray());
            for (int i = 0; i < gridLayout.RowDefinitions.Count; i++)
            {
                if (i < newValue.Length)
                    gridLayout.RowDefinitions[i].Height = GetGridLengthByString(newValue[i]);
                else
                    gridLayout.RowDefinitions[i].Height = GridLength.Auto;
            }
            gridLayout.UpdateLayout();
        }
        #endregion

        #region HeightPerRowProperty
        public static readonly DependencyProperty HeightPerRowProperty = DependencyProperty.Register(
                                                                "HeightPerRow",
                                                                typeof(double),
                                                                typeof(GridLayout),
                                                                new UIPropertyMetadata(25.0d, OnHeightPerRowChanged));

        public double HeightPerRow
        {
            get { return (double)GetValue(HeightPerRowProperty); }
            set { SetValue(HeightPerRowProperty, value); }
        }

        /// <summary>
        /// A zero value or a grid with no rows is ignored. Otherwise every row gets that fixed
        /// height and the grid's Height becomes the total, so 4 rows at 25 give 100. The default of
        /// 25 is not applied on its own, since the callback runs only when the value changes.
        /// </summary>
        private static void OnHeightPerRowChanged(DependencyObject dependencyObject,
                                                DependencyPropertyChangedEventArgs e)
        {
            GridLayout gridLayout = (GridLayout)dependencyObject;
            double newValue = (double)e.NewValue;
            if (newValue == 0 || gridLayout.RowDefinitions.Count == 0) return;
            for (int i = 0; i < gridLayout.RowDefinitions.Count; i++)
                gridLayout.RowDefinitions[i].Height = new GridLength(newValue);
            gridLayout.Height = gridLayout.RowDefinitions.Count * newValue;
            gridLayout.UpdateLayout();
        }
        #endregion

        #region ColumnCountProperty
        public static readonly DependencyProperty ColumnCountProperty = DependencyProperty.Register(
                                                                "ColumnCount",
                                                                typeof(int),
                                                                typeof(GridLayout),
                                                                new UIPropertyMetadata(1, OnColumnCountChanged));

        public int ColumnCount
        {
            get { return (int)GetValue(ColumnCountProperty); }
            set { SetValue(ColumnCountProperty, value); }
        }

        /// <summary>
        /// Works like OnRowCountChanged for ColumnDefinitions, with an extra lower bound of 0 on
        /// the removal loop.
        /// </summary>
        private static void OnColumnCountChanged(DependencyObject dependencyObject,
                                                DependencyPropertyChangedEventArgs e)
        {
            GridLayout gridLayout = (GridLayout)dependencyObject;
            int newValue = (int)e.NewValue;
            int columnCount = gridLayout.ColumnDefinitions.Count;
            if (columnCount == newValue) return;
            if (columnCount > newValue)
            {
                for (int i = columnCount - 1; i >= newValue && i >= 0; i--)
                    gridLayout.ColumnDefinitions.RemoveAt(i);
            }
            if (columnCount < newValue)
            {
                for (int i = columnCount; i < newValue; i++)
                    gridLayout.ColumnDefinitions.Add(new ColumnDefinition());
            }
            gridLayout.UpdateLayout();
        }
        #endregion

        #region ColumnWidthsProperty
        public static readonly DependencyProperty ColumnWidthsProperty = DependencyProperty.Register(
                                                                "ColumnWidths",
                                                                typeof(string),
                                                                typeof(GridLayout),
                                                                new UIPropertyMetadata("", OnColumnWidthsChanged));

        public string ColumnWidths
        {
            get { return (string)GetValue(ColumnWidthsProperty); }
            set { SetValue(ColumnWidthsProperty, value); }
        }

        private static void OnColumnWidthsChanged(DependencyObject dependencyObject,
                                                DependencyPropertyChangedEventArgs e)
        {
            GridLayout gridLayout = (GridLayout)dependencyObject;
            // Same mapping as RowHeights: missing entries become Auto. An empty string is skipped.
            if (string.IsNullOrEmpty((string)e.NewValue)) return;
            string[] newValue = ((string)e.NewValue).Split(",".ToCharArray());
            for (int i = 0; i < gridLayout.ColumnDefinitions.Count; i++)
            {
                if (i < newValue.Length)
                    gridLayout.ColumnDefinitions[i].Width = GetGridLengthByString(newValue[i]);
                else
                    gridLayout.ColumnDefinitions[i].Width = GridLength.Auto;
            }
            gridLayout.UpdateLayout();
        }
        #endregion

        #region WidthPerColumnProperty
        public static readonly DependencyProperty WidthPerColumnProperty = DependencyProperty.Register(
                                                               "WidthPerColumn",
                                                               typeof(double),
                                                               typeof(GridLayout),
                                                               new UIPropertyMetadata(0.0d, OnWidthPerColumnChanged));
        public double WidthPerColumn
        {
            get { return (double)GetValue(WidthPerColumnProperty); }
            set { SetValue(WidthPerColumnProperty, value); }
        }

        /// <summary>
        /// Works like OnHeightPerRowChanged: every column gets the fixed width and the grid's Width
        /// becomes count times width. The default of 0 leaves the columns as they are.
        /// </summary>
        private static void OnWidthPerColumnChanged(DependencyObject dependencyObject,
                                                DependencyPropertyChangedEventArgs e)
        {
            GridLayout gridLayout = (GridLayout)dependencyObject;
            double newValue = (double)e.NewValue;
            if (newValue == 0 || gridLayout.ColumnDefinitions.Count == 0) return;
            for (int i = 0; i < gridLayout.ColumnDefinitions.Count; i++)
                gridLayout.ColumnDefinitions[i].Width = new GridLength(newValue);
            gridLayout.Width = gridLayout.ColumnDefinitions.Count * newValue;
            gridLayout.UpdateLayout();
        }
        #endregion

        /// <summary>
        /// Parses one size entry: "*" gives 1 star, "3*" gives 3 stars and "49" gives 49 pixels.
        /// Unparsable text gives 1 star if it ends in a star, otherwise 1 pixel. Parsing uses the
        /// current culture, and there is no Auto keyword, so "Auto" becomes 1 pixel.
        /// </summary>
        private static GridLength GetGridLengthByString(string str)
        {
            double v;
            if (str.EndsWith("*"))
            {
                if (str.Length == 1)
                    return new GridLength(1, GridUnitType.Star);
                if (!double.TryParse(str.Substring(0, str.Length - 1), out v)) v = 1;
                return new GridLength(v, GridUnitType.Star);
            }
            if (!double.TryParse(str, out v)) v = 1;
            return new GridLength(v);
        }
    }
}
