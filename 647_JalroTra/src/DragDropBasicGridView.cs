/*
 * Lets the user drag a record of a child grid view by its left edge and drop it on another record
 * to reorder the rows of the bound DataTable. On load the control finds the grid inside its child
 * Grids and hooks mouse handlers. Mouse-down captures the pressed record into moving and puts a
 * bitmap snapshot of it on DragSurface. Mouse-move makes the snapshot follow the pointer and
 * scrolls near the edges. Mouse-up finds the record under the pointer and calls DragDropGrid,
 * which renumbers stt_rec0 values and moves the row. The fields moving, rect and isDragging carry
 * the drag state between these handlers.
 */
using Infragistics.Windows.DataPresenter;
using JalroTra;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace JalroTra
{
    public class DragDropBasicGridView : Grid
    {
        /// <summary>
        /// Canvas that hosts the floating drag image. It must already exist before the first
        /// mouse-down, because that handler reads its Children.
        /// </summary>
        Canvas DragSurface;
        public BasicGridView XamDataGrid;
        /// <summary>
        /// Record presenter picked up at mouse-down. It stays set until mouse-up clears it in the
        /// finally block.
        /// </summary>
        DataRecordPresenter moving;
        /// <summary>
        /// Snapshot of the dragged record shown on DragSurface. It is set to null after a drop, so
        /// the mouse-move handler does nothing between drags.
        /// </summary>
        Rectangle rect;
        /// <summary>
        /// True only between a mouse-down that found a record and the next mouse-up. Mouse-up
        /// performs a drop only while it is true.
        /// </summary>
        bool isDragging;
        private void DragDropBasicGridView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches both lifecycle handlers so the control stops reacting once it is unloaded.
            this.Loaded -= DragDropBasicGridView_Loaded;
            this.Unloaded -= DragDropBasicGridView_Unloaded;
        }

        private void DragDropBasicGridView_Loaded(object sender, RoutedEventArgs e)
        {
            // Only looks one level down, at the children of direct child Grids. If several match,
            // the last one found wins.
            foreach (var i in this.Children)
            {
                if (i is Grid)
                {
                    foreach (var z in (i as Grid).Children)
                    {
                        if (z is BasicGridView || z is DataGridView)
                            XamDataGrid = z as BasicGridView;
                    }
                }
            }

            // Without a grid there is nothing to hook, so the control stays inert.
            if (XamDataGrid == null)
                return;


            XamDataGrid.MouseMove += xamDataGrid_MouseMove;
            // Preview (tunnelling) events are used here, so the drag starts and ends before the
            // grid handles the click itself.
            XamDataGrid.PreviewMouseLeftButtonDown += xamDataGrid_MouseRightButtonDown;
            XamDataGrid.PreviewMouseLeftButtonUp += xamDataGrid_MouseRightButtonUp;
            // Turns off record selection so that pressing a record to drag it doesn't also select
            // it.
            XamDataGrid.FieldLayoutSettings.SelectionTypeRecord = Infragistics.Windows.Controls.SelectionType.None;
        }

        private void xamDataGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridView g;
            DependencyObject source;
            // Dragging starts only from the leftmost 20 units of the grid; presses anywhere else
            // are ignored.
            if (e.GetPosition(XamDataGrid).X < 20)
            {
                if (XamDataGrid is DataGridView)
                {
                    g = XamDataGrid as DataGridView;
                    // For a DataGridView, a Tag holding the boolean false disables dragging. A
                    // null Tag or a non-bool Tag leaves dragging enabled.
                    if (g.Tag != null && g.Tag is bool && !(bool)g.Tag)
                        return;
                }

                // Removes any snapshot left from an earlier drag so that only one is ever on the
                // canvas.
                if (DragSurface.Children.Contains(rect))
                {
                    DragSurface.Children.Remove(rect);
                }

                source = e.OriginalSource as DependencyObject;
                if (source == null)
                {
                    isDragging = false;
                    return;
                }
                // When field fixing is allowed, scrolls back to the far left and forces a layout
                // pass, so the presenter found below and its snapshot match what is on screen.
                if (XamDataGrid.FieldSettings.AllowFixing != AllowFieldFixing.No)
                {
                    XamDataGrid.ScrollInfo.SetHorizontalOffset(0);
                    XamDataGrid.UpdateLayout();
                }

                // Walks up the visual tree from the clicked element to its record presenter. A
                // press outside any record aborts the drag.
                moving = Infragistics.Windows.Utilities.GetAncestorFromType(source, typeof(DataRecordPresenter), true) as DataRecordPresenter;
                if (moving == null)
                {
                    isDragging = false;
                    return;
                }

                rect = new Rectangle();
                if (!DragSurface.Children.Contains(rect) && rect != null)
                {
                    DragSurface.Children.Add(rect);

                    // Places the snapshot at the pointer position relative to the grid. The canvas
                    // is assumed to share the grid's origin.
                    Canvas.SetTop(rect, e.GetPosition(XamDataGrid).Y);
                    Canvas.SetLeft(rect, e.GetPosition(XamDataGrid).X);
                    BuildDraggerFromRecord(moving);
                    isDragging = true;
                }

                this.UpdateLayout();
            }
        }

        void BuildDraggerFromRecord(DataRecordPresenter drp)
        {
            // Makes the drag image semi-transparent and gives it a soft black shadow, so it reads
            // as floating over the grid.
            rect.Opacity = .6;
            var effect = new DropShadowEffect();
            effect.Color = Colors.Black;
            effect.BlurRadius = 15;
            effect.Opacity = .6;
            rect.Effect = effect;

            DrawingVisual visual = new DrawingVisual();
            // Paints the live presenter through a VisualBrush into a DrawingVisual at its current
            // size.
            using (DrawingContext context = visual.RenderOpen())
            {
                // draw the background
                VisualBrush visualBrush1 = new VisualBrush(drp);
                context.DrawRectangle(visualBrush1, null, new Rect(new Point(), new Size(drp.ActualWidth, drp.ActualHeight)));
            }
            // Pixel sizes are rounded. For example, an ActualWidth of 412.6 gives a 413-pixel-wide
            // bitmap at 96 DPI, which is one pixel per unit.
            var w = (int)Math.Round(drp.ActualWidth);
            var h = (int)Math.Round(drp.ActualHeight);

            {
                // Freezes the record's appearance into a bitmap, so the image stays fixed even if
                // the presenter is recycled or changes during the drag.
                RenderTargetBitmap bmp = new RenderTargetBitmap(w, h, 96d, 96d, PixelFormats.Default);
            
                bmp.Render(visual);

                ImageBrush brush = new ImageBrush();
                brush.ImageSource = bmp;
                rect.Fill = brush;
                rect.Width = drp.ActualWidth;
                rect.Height = drp.ActualHeight;
            }
            
        }

        private void xamDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The drop target is the record presenter under the pointer at release, found the same
            // way mouse-down found the source.
            var source = e.OriginalSource as DependencyObject;
            var name = (sender as XamDataGrid).Name;
            DataRecordPresenter moved = Infragistics.Windows.Utilities.GetAncestorFromType(source, typeof(DataRecordPresenter), true) as DataRecordPresenter;
            try
            {
                if (isDragging)
                {
                    // Returns without moving when the dragged record has a negative data item
                    // index; the finally block still resets the state.
                    if (moving.DataRecord.DataItemIndex < 0)
                        return;

                    DragDropGrid(sender as XamDataGrid, source, moved);
                }
            }
            catch
            {
            }
            finally
            {
                isDragging = false;
                moving = null;
                moved = null;
            }
        }

        void DragDropGrid(XamDataGrid grid, DependencyObject source, DataRecordPresenter moved)
        {
            // Takes the snapshot off the canvas first, so it disappears even when the checks below
            // end the drop early.
            DragSurface.Children.Remove(rect);
            rect = null;
            // Clears sorting so that record order follows the table's row order, which is what the
            // insert and remove below change.
            grid.FieldLayouts[0].SortedFields.Clear();
            var dt = (grid.DataSource as DataView).Table;

            if (source == null)
            {
                isDragging = false;
                return;
            }

            if (moved == null || moving == null)
            {
                isDragging = false;
                return;
            }

            // Dropping a record onto itself changes nothing apart from removing the snapshot.
            if (moved != moving)
            {
                int OldNoOrder = -1;
                int NewNoOrder = -1;
                if (dt.Columns.Contains("stt_rec0") && dt.Columns.Contains("stt_rec"))
                {
                    string OldSttRec0 = ((moving.Record as DataRecord).DataItem as DataRowView)["stt_rec0"].ToString();
                    string newSttRec0 = ((moved.Record as DataRecord).DataItem as DataRowView)["stt_rec0"].ToString();
                    // Renumbering happens only when both stt_rec0 values parse as integers.
                    // Otherwise the row is still moved below.
                    if (int.TryParse(OldSttRec0, out OldNoOrder) && int.TryParse(newSttRec0, out NewNoOrder))
                    {
                        var ds = (grid.DataSource as DataView).Table.DataSet;
                        var isHasChitiet = false;
                        // Tables 0, 1 and 2 of the DataSet are used together. The stt_rec key
                        // comes from the first row of table 0's default view.
                        if (ds != null && ds.Tables.Count >= 3)
                        {
                            var stt_rec = ds.Tables[0].DefaultView[0]["stt_rec"].ToString();
                            var ct = ds.Tables[1];

                            var dh = ds.Tables[2];

                            if (ct.Columns.Contains("stt_rec0") && ct.Columns.Contains("stt_rec") && dh.Columns.Contains("stt_rec0") && dh.Columns.Contains("stt_rec"))
                            {
                                // Selects rows of table 1 that have a table 2 row with the same
                                // stt_rec and the same trimmed stt_rec0, limited to the current
                                // stt_rec.
                                var arrChiTiet = (from c in ct.AsEnumerable()
                                                  join g in dh.AsEnumerable() on c.Field<string>("stt_rec") equals g.Field<string>("stt_rec")
                                                  select new { c, g }).Where(a => a.c.Field<string>("stt_rec0").Trim() == a.g.Field<string>("stt_rec0").Trim() && a.c.Field<string>("stt_rec") == stt_rec).Select(z => z.c);


                                // When such linked rows exist, only the grid's own table is
                                // renumbered, and the table 1 and table 2 branch below is skipped.
                                if (arrChiTiet.Count() > 0)
                                {
                                    isHasChitiet = true;
                                    int No = -1;
                                    foreach (var row in dt.Rows)
                                    {
                                        if ((row as DataRow)["stt_rec"].ToString().Equals(stt_rec) && int.TryParse((row as DataRow)["stt_rec0"].ToString(), out No))
                                        {
                                            // Shifts the rows between the old and new positions to
                                            // close the gap. For example, moving 2 to 5 turns rows
                                            // 3, 4 and 5 into 2, 3 and 4. Moving 5 to 2 turns rows
                                            // 2, 3 and 4 into 3, 4 and 5. The moved row then takes
                                            // 5 or 2.
                                            if (OldNoOrder < NewNoOrder)
                                            {
                                                if (No > OldNoOrder && No <= NewNoOrder)
                                                {
                                                    (row as DataRow)["stt_rec0"] = string.Format(Sys.Var["M_FORMAT_stt_rec0"].ToString(), (No - 1));
                                                }
                                            }
                                            else if (OldNoOrder > NewNoOrder && No < OldNoOrder && No >= NewNoOrder)
                                            {
                                                (row as DataRow)["stt_rec0"] = string.Format(Sys.Var["M_FORMAT_stt_rec0"].ToString(), (No + 1));
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Without linked rows, the same shift is applied to tables 1 and 2,
                        // matched on the stt_rec key, using the stt_rec0 format from Sys.Var.
                        if (!isHasChitiet && ds != null && ds.Tables.Count >= 2 && ds.Tables[0].Columns.Contains("stt_rec"))
                        {
                            var stt_rec = ds.Tables[0].DefaultView[0]["stt_rec"].ToString();

                            var ct = ds.Tables[1];
                            int No = -1;
                            if (ct.Columns.Contains("stt_rec0"))
                            {
                                foreach (var row in ct.Rows)
                                {
                                    if ((row as DataRow)["stt_rec"].ToString().Equals(stt_rec) && int.TryParse((row as DataRow)["stt_rec0"].ToString(), out No))
                                    {
                                        if (OldNoOrder < NewNoOrder)
                                        {
                                            if (No > OldNoOrder && No <= NewNoOrder)
                                            {
                                                (row as DataRow)["stt_rec0"] = string.Format(Sys.Var["M_FORMAT_stt_rec0"].ToString(), (No - 1));
                                            }
                                        }
                                        else if (OldNoOrder > NewNoOrder && No < OldNoOrder && No >= NewNoOrder)
                                        {
                                            (row as DataRow)["stt_rec0"] = string.Format(Sys.Var["M_FORMAT_stt_rec0"].ToString(), (No + 1));
                                        }
                                    }
                                }
                            }

                            if (ds.Tables.Count >= 3)
                            {
                                var dh = ds.Tables[2];
                                No = -1;
                                if (dh.Columns.Contains("stt_rec0"))
                                {
                                    foreach (var row in dh.Rows)
                                    {
                                        if ((row as DataRow)["stt_rec"].ToString().Equals(stt_rec) && int.TryParse((row as DataRow)["stt_rec0"].ToString(), out No))
                                        {
                                            if (OldNoOrder < NewNoOrder)
                                            {
                                                if (No > OldNoOrder && No <= NewNoOrder)
                                                {
                                                    // Only this case has a fallback. Without
                                                    // StartupBase.SysObj the value is zero-padded to
                                                    // four digits, for example 7 becomes "0007".
                                                    if (StartupBase.SysObj != null)
                                                        (row as DataRow)["stt_rec0"] = string.Format(Sys.Var["M_FORMAT_stt_rec0"].ToString(), (No - 1));
                                                    else
                                                        (row as DataRow)["stt_rec0"] = string.Format("{0:0000}", (No - 1));
                                                }
                                            }
                                            else if (OldNoOrder > NewNoOrder && No < OldNoOrder && No >= NewNoOrder)
                                            {
                                                (row as DataRow)["stt_rec0"] = string.Format(Sys.Var["M_FORMAT_stt_rec0"].ToString(), (No + 1));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Builds a copy of the dragged row carrying the new stt_rec0. The original row is
                // removed after the copy is inserted.
                var newRow = dt.NewRow();
                newRow.ItemArray = ((moving.Record as DataRecord).DataItem as DataRowView).Row.ItemArray;
                if (dt.Columns.Contains("stt_rec0"))
                    newRow["stt_rec0"] = string.Format(Sys.Var["M_FORMAT_stt_rec0"].ToString(), NewNoOrder);

                // Moving upward: the copy is inserted at the target's index, which pushes the
                // original down by one. For example, with the target at 1 and the source at 4, the
                // copy goes to 1 and the original, now at 5, is removed.
                if (moving.Record.Index > moved.Record.Index)
                {
                    int dt1Index = (grid.DataSource as DataView).Table.Rows.IndexOf(((moved.Record as DataRecord).DataItem as DataRowView).Row);
                    int dt2Index = (grid.DataSource as DataView).Table.Rows.IndexOf(((moving.Record as DataRecord).DataItem as DataRowView).Row);

                    dt.Rows.InsertAt(newRow, dt1Index);
                    dt.Rows.RemoveAt(dt2Index + 1);
                }
                else
                {
                    // Moving downward: the copy goes right after the target, and the original sits
                    // before it, so its index is unchanged. For example, with the source at 1 and
                    // the target at 4, insert at 5 and remove 1, which leaves the copy at 4.
                    if (moving.Record.Index != -1)
                    {
                        int dt1Index = (grid.DataSource as DataView).Table.Rows.IndexOf(((moved.Record as DataRecord).DataItem as DataRowView).Row);
                        int dt2Index = (grid.DataSource as DataView).Table.Rows.IndexOf(((moving.Record as DataRecord).DataItem as DataRowView).Row);

                        dt.Rows.InsertAt(newRow, dt1Index + 1);
                        dt.Rows.RemoveAt(dt2Index);
                    }
                }
                // Clears the view sort and rebinds the grid, so the records show the new table
                // order.
                dt.DefaultView.Sort = "";
                grid.DataSource = dt.DefaultView;
                grid.UpdateLayout();
                grid.BringRecordIntoView(moved.Record);

            }
            this.UpdateLayout();
        }

        private void xamDataGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // Forces a layout pass on every move, so the canvas and the grid's coordinates agree
            // before positioning.
            this.UpdateLayout();
            if (rect != null)
            {
                var position = e.GetPosition(XamDataGrid);
                // The snapshot follows the pointer vertically only above the bottom 80-unit band,
                // so it doesn't slide under the scrolling edge. Horizontal tracking is always
                // applied.
                if (position.Y < XamDataGrid.ActualHeight - 80)
                {
                    Canvas.SetTop(rect, e.GetPosition(XamDataGrid).Y);
                }
                Canvas.SetLeft(rect, e.GetPosition(XamDataGrid).X);
                var position12 = e.GetPosition(XamDataGrid);
                // In the bottom 80 units, each move scrolls down by one offset unit. In the top 30
                // units, each move scrolls up by one unit. This gives auto-scroll while dragging.
                if (position12.Y >= XamDataGrid.ActualHeight - 80)
                {
                    XamDataGrid.ScrollInfo.SetVerticalOffset(XamDataGrid.ScrollInfo.VerticalOffset + 1);
                }
                else
                {
                    var position1 = e.GetPosition(XamDataGrid);
                    if (position1.Y <= 30)
                    {
                        XamDataGrid.ScrollInfo.SetVerticalOffset(XamDataGrid.ScrollInfo.VerticalOffset - 1);
                    }
                }
            }
        }
    }
    
   
}
