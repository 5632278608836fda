/*
 * A Grid subclass driven by dependency properties. RowCount and ColumnCount add or remove
 * definitions at the end. RowHeights and ColumnWidths parse comma-separated size lists through
 * GetGridLengthByString. HeightPerRow and WidthPerColumn give every row or column one fixed size
 * and size the grid to match. Each callback only sees the definitions that exist at that moment,
 * so counts must be set before sizes, and a later count change adds definitions with WPF's default
 * size.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace JalroTra
{
    public class GridLayout : Grid
    {
        /// <summary>
        /// Default 1 matches the single row the constructor adds; callbacks fire only on change, so
        /// a value equal to a default is never applied.
        /// </summary>
        public static readonly DependencyProperty RowCountProperty =
                DependencyProperty.Register(
                "RowCount", typeof(int), typeof(GridLayout), new UIPropertyMetadata(1, OnRowCountChanged));

        public static readonly DependencyProperty RowHeightsProperty =
            DependencyProperty.Register(
                "RowHeights", typeof(String), typeof(GridLayout), new UIPropertyMetadata("", OnRowHeightsChanged));

        /// <summary>
        /// The default 25 is never applied by itself, because the callback only fires when the
        /// value changes away from it.
        /// </summary>
        public static readonly DependencyProperty HeightPerRowProperty =
                    DependencyProperty.Register(
                    "HeightPerRow", typeof(double), typeof(GridLayout), new UIPropertyMetadata((double)25, OnHeightPerRowChanged));

        /// <summary>
        /// Starts with one row and one column so the definitions agree with the RowCount and
        /// ColumnCount defaults of 1.
        /// </summary>
        public GridLayout()
        {
            this.RowDefinitions.Add(new RowDefinition());
            this.ColumnDefinitions.Add(new ColumnDefinition());
        }

        /// <summary>
        /// Số lượng Row
        /// </summary>
        public int RowCount
        {
            get { return (int)GetValue(RowCountProperty); }
            set { SetValue(RowCountProperty, value); }
        }

        private static void OnRowCountChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            GridLayout grid = (GridLayout)dependencyObject;
            int rowCountNew = (int)e.NewValue;


            // The old count is read from the actual definitions rather than e.OldValue, so rows
            // added or removed directly on RowDefinitions are taken into account.
            int rowCountOld = grid.RowDefinitions.Count;

            if (rowCountOld == rowCountNew)
                return;

            if (rowCountOld > rowCountNew)
            {
                // Removes from the end, so the first rows and their heights survive; e.g. going
                // from 5 to 2 removes indexes 4, 3 and 2 in that order.
                for (int i = rowCountOld - 1; i >= rowCountNew; i--)
                    grid.RowDefinitions.RemoveAt(i);

            }

            if (rowCountOld < rowCountNew)
            {
                // New rows get RowDefinition's default height, not the entries of RowHeights;
                // RowHeights must be assigned again to size them.
                for (int i = rowCountOld; i < rowCountNew; i++)
                    grid.RowDefinitions.Add(new RowDefinition());
            }

            grid.UpdateLayout();
        }

        /// <summary>
        /// Độ cao của các row
        /// Vd: "Auto,*,100,200",   "*,15.5" 
        /// </summary>
        public string RowHeights
        {
            get
            {
                return (string)GetValue(RowHeightsProperty);
            }
            set { SetValue(RowHeightsProperty, value); }
        }

        private static void OnRowHeightsChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            GridLayout grid = (GridLayout)dependencyObject;
            string strRowHeights = (String)e.NewValue;
            // Example: "Auto,*,100" on four rows gives Auto, 1 star, 100 pixels, and Auto for the
            // fourth row, which has no entry; entries beyond the row count are ignored.
            string[] arrRowHeights = strRowHeights.Split(",".ToCharArray());

            for (int i = 0; i < grid.RowDefinitions.Count; i++)
            {
                if (i < arrRowHeights.Length)
                    grid.RowDefinitions[i].Height = GetGridLengthByString(arrRowHeights[i]);
                else
                    grid.RowDefinitions[i].Height = GridLength.Auto;
            }

            grid.UpdateLayout();
        }

        /// <summary>
        /// Chiều cao trên mỗi hàng, truyền giá trị này phải đi sau RowCount, nếu truyền RowHeight trước RowCount, thì khi RowCount thay đổi
        /// sẽ liệt kê tất cả các hàng lại bằng GridLength.Auto
        /// </summary>
        public double HeightPerRow
        {
            get
            {
                return (double)GetValue(HeightPerRowProperty);
            }
            set { SetValue(HeightPerRowProperty, value); }
        }

        private static void OnHeightPerRowChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            GridLayout grid = (GridLayout)dependencyObject;
            double height = (double)e.NewValue;

            // Zero is ignored, so the callback never sets every row and the grid's Height to 0.
            if (height == 0 || grid.RowDefinitions.Count == 0)
                return;

            for (int i = 0; i < grid.RowDefinitions.Count; i++)
                grid.RowDefinitions[i].Height = new GridLength(height);

            // Example: three rows at 25 give a grid Height of 75; this height stays fixed through
            // later RowCount changes.
            grid.Height = grid.RowDefinitions.Count * height;
            grid.UpdateLayout();
        }

        /// <summary>
        /// Số lượng Column
        /// </summary>
        public int ColumnCount
        {
            get { return (int)GetValue(ColumnCountProperty); }
            set { SetValue(ColumnCountProperty, value); }
        }

        private static void OnColumnCountChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            GridLayout grid = (GridLayout)dependencyObject;
            int columnCountNew = (int)e.NewValue;
            // Same approach as OnRowCountChanged: counts from the actual ColumnDefinitions and
            // trims or extends at the end.
            int columnCountOld = grid.ColumnDefinitions.Count;

            if (columnCountOld == columnCountNew)
                return;

            if (columnCountOld > columnCountNew)
            {
                for (int i = columnCountOld - 1; i >= columnCountNew; i--)
                    grid.ColumnDefinitions.RemoveAt(i);
            }

            if (columnCountOld < columnCountNew)
            {
                for (int i = columnCountOld; i < columnCountNew; i++)
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            grid.UpdateLayout();
        }

        /// <summary>
        /// Chiều dài của các column
        /// Vd: "Auto,*,100,200",   "*,15.5" 
        /// </summary>
        public string ColumnWidths
        {
            get
            {
                return (string)GetValue(ColumnWidthsProperty);
            }
            set { SetValue(ColumnWidthsProperty, value); }
        }
        public static readonly DependencyProperty ColumnCountProperty =
           DependencyProperty.Register(
               "ColumnCount", typeof(int), typeof(GridLayout),
               new UIPropertyMetadata(1, OnColumnCountChanged));

        public static readonly DependencyProperty ColumnWidthsProperty =
                        DependencyProperty.Register(
                            "ColumnWidths", typeof(string), typeof(GridLayout),
                            new UIPropertyMetadata("", OnColumnWidthsChanged));

        private static void OnColumnWidthsChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            GridLayout grid = (GridLayout)dependencyObject;
            string strColumnWidths = (String)e.NewValue;
            // Parsed exactly like RowHeights; columns past the end of the list get Auto.
            string[] arrColumnWidths = strColumnWidths.Split(",".ToCharArray());

            for (int i = 0; i < grid.ColumnDefinitions.Count; i++)
            {
                if (i < arrColumnWidths.Length)
                    grid.ColumnDefinitions[i].Width = GetGridLengthByString(arrColumnWidths[i]);
                else
                    grid.ColumnDefinitions[i].Width = GridLength.Auto;
            }

            grid.UpdateLayout();
        }

        /// <summary>
        /// Độ rộng trên mỗi cột, truyền giá trị này phải đi sau ColumnCount, nếu truyền WidthPerColumn trước ColumnCount, thì khi ColumnCount thay đổi
        /// sẽ liệt kê tất cả các cột lại bằng GridLength.Auto
        /// </summary>
        public double WidthPerColumn
        {
            get
            {
                return (double)GetValue(WidthPerColumnProperty);
            }
            set { SetValue(WidthPerColumnProperty, value); }
        }

        public static readonly DependencyProperty WidthPerColumnProperty =
DependencyProperty.Register(
    "WidthPerColumn", typeof(double), typeof(GridLayout), new UIPropertyMetadata(0.0, OnWidthPerColumnChanged));

        private static void OnWidthPerColumnChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            GridLayout grid = (GridLayout)dependencyObject;
            double width = (double)e.NewValue;

            // The default 0.0 and an explicit zero both leave the columns and Width unchanged.
            if (width == 0 || grid.ColumnDefinitions.Count == 0)
                return;

            for (int i = 0; i < grid.ColumnDefinitions.Count; i++)
                grid.ColumnDefinitions[i].Width = new GridLength(width);

            // Example: four columns at 80 set Width to 320.
            grid.Width = grid.ColumnDefinitions.Count * width;
            grid.UpdateLayout();
        }

        /// <summary>
        /// Turns one list entry into a GridLength: a trailing * means star sizing, Auto in any
        /// letter case means automatic, and anything else is pixels.
        /// </summary>
        private static GridLength GetGridLengthByString(string str)
        {
            if (str.EndsWith("*"))
            {
                if (str.Length == 1)
                    return new GridLength(1, GridUnitType.Star);

                double num;

                // Example: "2.5*" gives 2.5 stars; a prefix that does not parse falls back to 1
                // star. Parsing follows the current culture's number format.
                if(!double.TryParse(str.Substring(0, str.Length - 1), out num))
                    num = 1;

                return new GridLength(num, GridUnitType.Star);
            }
            else
            {
                double num;

                // The entry is compared as it stands, so " Auto" with a leading space misses this
                // check, fails to parse and becomes 1 pixel.
                if (string.Equals(str, "Auto", StringComparison.OrdinalIgnoreCase))
                    return GridLength.Auto;

                // Example: "100" gives 100 pixels; text that does not parse becomes 1 pixel.
                if (!double.TryParse(str, out num))
                    num = 1;

                return new GridLength(num);
            }
        }
    }
}
