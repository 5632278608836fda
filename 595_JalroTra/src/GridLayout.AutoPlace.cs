using System.Windows;
using System.Windows.Controls;

namespace JalroTra
{
    /// <summary>
    /// Filter windows list a GridLayout's children in reading order (caption, box, name; caption,
    /// box, name ...) and let their styles give only the column. With AutoPlace the layout puts them
    /// in rows: a child whose column is not right of the one before it starts the next row, and a
    /// child that names no column goes in the column after the one before it.
    /// </summary>
    public partial class GridLayout
    {
        public static readonly DependencyProperty AutoPlaceProperty = DependencyProperty.Register(
            "AutoPlace", typeof(bool), typeof(GridLayout),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public bool AutoPlace
        {
            get { return (bool)GetValue(AutoPlaceProperty); }
            set { SetValue(AutoPlaceProperty, value); }
        }

        /// <summary>
        /// Sets each child's Grid.Row by the rule above and makes enough Auto rows and columns for
        /// them. Runs before each measure, so children added later are placed too.
        /// </summary>
        private void PlaceChildren()
        {
            if (!AutoPlace)
                return;
            int row = 0, lastColumn = -1, maxColumn = 0;
            foreach (UIElement child in InternalChildren)
            {
                int column;
                if (DependencyPropertyHelper.GetValueSource(child, Grid.ColumnProperty).BaseValueSource == BaseValueSource.Default)
                {
                    column = lastColumn + 1;
                    Grid.SetColumn(child, column);
                }
                else
                {
                    column = Grid.GetColumn(child);
                    if (column <= lastColumn)
                        row++;
                }
                if (Grid.GetRow(child) != row)
                    Grid.SetRow(child, row);
                lastColumn = column;
                if (column > maxColumn)
                    maxColumn = column;
            }
            while (RowDefinitions.Count < row + 1)
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            while (ColumnDefinitions.Count < maxColumn + 1)
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            foreach (RowDefinition definition in RowDefinitions)
                definition.Height = GridLength.Auto;
            foreach (ColumnDefinition definition in ColumnDefinitions)
                definition.Width = GridLength.Auto;
        }
    }
}
