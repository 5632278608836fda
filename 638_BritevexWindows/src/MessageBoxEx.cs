/*
 * Builds a 300 by 100 layout: a two-by-two grid with visible grid lines, whose bottom row holds a
 * gradient-filled panel spanning both columns.
 */
using JalroTra;
using System.Windows.Controls;
using System.Windows.Media;

namespace Britevex.Windows
{
    public sealed class MessageBoxEx : Form
    {
        public MessageBoxEx()
            : base()
        {
            Width = 300;
            Height = 100;

            Grid grid = new Grid();
            grid.ShowGridLines = true;

            // Definitions without explicit sizes are star-sized, so both rows share the height
            // equally.
            RowDefinition rd1 = new RowDefinition();
            grid.RowDefinitions.Add(rd1);

            RowDefinition rd2 = new RowDefinition();
            grid.RowDefinitions.Add(rd2);

            ColumnDefinition cdef1 = new ColumnDefinition();
            grid.ColumnDefinitions.Add(cdef1);

            ColumnDefinition cdef2 = new ColumnDefinition();
            grid.ColumnDefinitions.Add(cdef2);

            StackPanel targetContainer = new StackPanel();
            // An angle of 90 degrees runs the gradient vertically.
            targetContainer.Background = new LinearGradientBrush(Colors.LightBlue,
                Colors.SlateBlue, 90);
            grid.Children.Add(targetContainer);
            Grid.SetColumn(targetContainer, 0);
            // Column 0 with a span of 2 covers both columns; row index 1 is the bottom row.
            Grid.SetColumnSpan(targetContainer, 2);
            Grid.SetRow(targetContainer, 1);

            this.Content = grid;
        }
    }
}
