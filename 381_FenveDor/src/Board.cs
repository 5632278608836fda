/*
 * Builds a bordered dashboard panel for one Ma_phan_he that lays out up to four ReportPanel
 * instances in a grid, and a static BoardManager that hands out and clears these boards. The Board
 * constructor first shapes the grid from the frame count, then LoadData fills its cells. Each
 * panel is given the report row whose vitri_theo_ph matches its position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DalnoLio;

namespace FenveDor
{
    public class Board : Border
    {
        public string Ma_phan_he { get; set; }
        /// <summary>
        /// The grid is attached as Child only when framecount is nonzero, and both InitPanel and
        /// LoadData fill it.
        /// </summary>
        Grid grid = new Grid();

        public Board(string ma_phan_he, int framecount)
        {
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(1);
            Background = Brushes.White;
            Ma_phan_he = ma_phan_he;
            // A framecount of 0 leaves an empty white box with a gray border and loads no data.
            if (framecount == 0) return;

            Child = grid;

            InitPanel(framecount);
            LoadData(framecount);
        }

        /// <summary>
        /// A count of 1 leaves the grid with no definitions, so one panel fills it. A count of 2
        /// gives two rows split by a 12-pixel gutter row. A count of 3 or more adds matching
        /// columns with a 12-pixel gutter, so content cells sit at indexes 0 and 2.
        /// </summary>
        void InitPanel(int count)
        {
            if (count < 2)  return;

            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(12) });
            grid.RowDefinitions.Add(new RowDefinition());

            if (count == 2) return;

            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(12) });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
        }

        /// <summary>
        /// The number of panels is the smaller of framecount and the report row count, capped at
        /// four. For example, framecount 4 with 3 rows places panels at (0,0), (0,2) and (2,0).
        /// Each panel gets borders only on the sides that face the gutters.
        /// </summary>
        void LoadData(int framecount)
        {
            DataTable dt_bc = Func.GetDsBc(Ma_phan_he);
            int count = dt_bc.Rows.Count;

            var panel = new ReportPanel(Ma_phan_he);
            grid.Children.Add(panel);
            panel.LoadData(Ma_phan_he);
            // When no row has vitri_theo_ph "1", FirstOrDefault yields null and that null is
            // passed on.
            panel.SelectReport(dt_bc.Rows.Cast<DataRow>().FirstOrDefault(x => x["vitri_theo_ph"].ToString().Trim() == "1"));
            panel.BorderThickness = new Thickness(0, 0, 1, 1);

            // The first panel is added even when the report list is empty, because this check
            // comes after it.
            if (framecount < 2 || count < 2)
                return;

            panel = new ReportPanel(Ma_phan_he);
            grid.Children.Add(panel);
            panel.LoadData(Ma_phan_he);
            panel.SelectReport(dt_bc.Rows.Cast<DataRow>().FirstOrDefault(x => x["vitri_theo_ph"].ToString().Trim() == "2"));

            // With only two panels, the second goes below the first in row 2. With three or more,
            // it moves to the right column and the third takes the lower-left cell.
            if (framecount < 3 || count < 3)
            {
                Grid.SetRow(panel, 2);
                panel.BorderThickness = new Thickness(0, 1, 1, 0);
            }
            else
            {
                Grid.SetColumn(panel, 2);
                panel.BorderThickness = new Thickness(1, 0, 0, 1);

                panel = new ReportPanel(Ma_phan_he);
                grid.Children.Add(panel);
                panel.LoadData(Ma_phan_he);
                panel.SelectReport(dt_bc.Rows.Cast<DataRow>().FirstOrDefault(x => x["vitri_theo_ph"].ToString().Trim() == "3"));
                Grid.SetRow(panel, 2);
                Grid.SetColumn(panel, 0);
                panel.BorderThickness = new Thickness(0, 1, 1, 0);

                if (framecount < 4 || count < 4)
                    return;

                panel = new ReportPanel(Ma_phan_he);
                grid.Children.Add(panel);
                panel.LoadData(Ma_phan_he);
                panel.SelectReport(dt_bc.Rows.Cast<DataRow>().FirstOrDefault(x => x["vitri_theo_ph"].ToString().Trim() == "4"));
                Grid.SetRow(panel, 2);
                Grid.SetColumn(panel, 2);
                panel.BorderThickness = new Thickness(1, 1, 0, 0);
            }
        }
    }

    
    class BoardManager
    {
        static Dictionary<string, Board> boards = new Dictionary<string, Board>();
        /// <summary>
        /// Returns the board stored under key when the dictionary has it, otherwise builds a new
        /// one through Load.
        /// </summary>
        internal static Board GetBoard(string key)
        {
            if (boards.ContainsKey(key)) return boards[key];

            return Load(key);
        }

        /// <summary>
        /// Empties the board dictionary and queues a full garbage collection at ApplicationIdle
        /// priority, so it runs once the UI is idle. Any exception raised while dispatching is
        /// ignored.
        /// </summary>
        internal static void Clear() 
        {
            boards.Clear();

            try
            {
                Application.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the frame count from Res and passes it to Board, so a count of zero yields an
        /// empty board.
        /// </summary>
        internal static Board Load(string ma_phan_he)
        {
            var count = Res.GetFrameCount(ma_phan_he);
            if (count == 0)
                return new Board(ma_phan_he,0);

            return new Board(ma_phan_he, count);
        }
    }
}
