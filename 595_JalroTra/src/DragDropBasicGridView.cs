/*
 * Lets the user reorder the rows of a nested data grid by dragging them. When the Loaded handler
 * runs, it finds the grid inside a child Grid and attaches press, move and release handlers to it.
 * A left-button press near the grid's left edge snapshots the pressed record into a
 * semi-transparent rectangle on a canvas. Moving the mouse drags that rectangle and scrolls near
 * the edges. Releasing over another record moves the underlying DataRow in the bound DataTable and
 * renumbers stt_rec0 values in related DataSet tables, while the fields moving, rect and
 * isDragging carry drag state from press to release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Britevex;
using System.Resources;
using System.Windows.Automation.Peers;
using SmErrorLib;
using LordeVik;

namespace JalroTra
{
    /// <summary>
    /// Grid container that adds drag-to-reorder to a BasicGridView placed inside one of its child
    /// Grids.
    /// </summary>
    public class DragDropBasicGridView : Grid
    {
        /// <summary>
        /// Canvas that hosts the floating preview rectangle; the preview is positioned in the
        /// grid's coordinates.
        /// </summary>
        private Canvas DragSurface;
        public BasicGridView XamDataGrid;
        /// <summary>
        /// Record presenter under the pointer when the drag started; cleared after every release.
        /// </summary>
        private DataRecordPresenter moving;
        /// <summary>
        /// Snapshot preview of the dragged record; set to null once a drop has been applied.
        /// </summary>
        private Rectangle rect;
        bool isDragging = false;

        public DragDropBasicGridView()
        {

        }

        /// <summary>
        /// Detaches both lifecycle handlers, so later Loaded events no longer rescan the children
        /// or attach more mouse handlers.
        /// </summary>
        private void DragDropBasicGridView_Unloaded(object sender, RoutedEventArgs e)
        {
            Loaded -= DragDropBasicGridView_Loaded;
            Unloaded -= DragDropBasicGridView_Unloaded;
        }

        private void DragDropBasicGridView_Loaded(object sender, RoutedEventArgs e)
        {
            // Only one level of nesting is searched: direct Grid children and their own children.
            // If several grids match, the last one found wins.
            foreach (object obj in this.Children)
            {
                if (obj is Grid)
                {
                    foreach (object obj2 in (obj as Grid).Children)
                        if (obj2 is BasicGridView || obj2 is DataGridView)
                            XamDataGrid = obj2 as BasicGridView;
                }
            }
            if (XamDataGrid != null)
            {
                XamDataGrid.MouseMove += new MouseEventHandler(xamDataGrid_MouseMove);
                XamDataGrid.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(xamDataGrid_MouseRightButtonDown);
                XamDataGrid.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(xamDataGrid_MouseRightButtonUp);
                // Record selection is turned off so that pressing a row does not select it.
                XamDataGrid.FieldLayoutSettings.SelectionTypeRecord = SelectionType.None;
            }
        }

        /// <summary>
        /// Attached to PreviewMouseLeftButtonDown; starts a drag and builds the preview.
        /// </summary>
        private void xamDataGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only presses within 20 pixels of the grid's left edge start a drag; clicks elsewhere
            // fall through to normal grid handling.
            if (e.GetPosition(XamDataGrid).X >= 20) return;
            // A DataGridView whose Tag holds the boolean false has dragging disabled; any other
            // Tag value leaves it enabled.
            if (XamDataGrid is DataGridView)
            {
                DataGridView gird = XamDataGrid as DataGridView;
                if (gird.Tag != null && gird.Tag is bool)
                {
                    if (!((bool)gird.Tag))
                    {
                        return;
                    }
                }
            }
            // Removes a preview left over from an earlier press before a new one is created.
            if ((DragSurface.Children.Contains(rect)))
            {
                DragSurface.Children.Remove(rect);
            }
            DependencyObject source = e.OriginalSource as DependencyObject;
            if (source == null)
            {
                isDragging = false;
                return;
            }
            // When field fixing is allowed, the horizontal scroll is reset to zero and a layout
            // pass is forced before the record under the pointer is looked up.
            if (XamDataGrid.FieldSettings.AllowFixing != AllowFieldFixing.No)
            {
                XamDataGrid.ScrollInfo.SetHorizontalOffset(0);
                XamDataGrid.UpdateLayout();
            }
            // Climbs from the hit element to its enclosing record presenter; presses on headers or
            // empty space yield null and abort the drag.
            moving = Utilities.GetAncestorFromType(source, typeof(DataRecordPresenter), true) as DataRecordPresenter;
            if (moving == null)
            {
                isDragging = false;
                return;
            }
            // Places the preview at the pointer, fills it with a snapshot of the record, and marks
            // the drag as active.
            rect = new Rectangle();
            if (DragSurface.Children.Contains(rect) == false && rect != null)
            {
                DragSurface.Children.Add(rect);
                Canvas.SetTop((rect), e.GetPosition(XamDataGrid).Y);
                Canvas.SetLeft((rect), e.GetPosition(XamDataGrid).X);
                BuildDraggerFromRecord(moving);
                isDragging = true;
            }
            this.UpdateLayout();
        }

        /// <summary>
        /// Renders the record presenter into a bitmap at 96 DPI and uses it as the rectangle's
        /// fill. The preview is therefore a static picture sized to the record's actual width and
        /// height, not a live view.
        /// </summary>
        void BuildDraggerFromRecord(DataRecordPresenter drp)
        {

            rect.Opacity = 0.6;
            DropShadowEffect dse = new DropShadowEffect();
            dse.Color = Colors.Black;
            dse.BlurRadius = 15;
            dse.Opacity = 0.6;
            rect.Effect = dse;

            DrawingVisual topHeaderVisual = new DrawingVisual();
            VisualBrush b2;

            // The VisualBrush paints the live presenter into a DrawingVisual, which
            // RenderTargetBitmap can then freeze into pixels.
            using (DrawingContext topHeaderContext = topHeaderVisual.RenderOpen())
            {
                b2 = new VisualBrush(drp);
                topHeaderContext.DrawRectangle(b2, null, new Rect(new Point(), new Size(drp.ActualWidth, drp.ActualHeight)));
            }
            RenderTargetBitmap headerBitmap = new RenderTargetBitmap((int)Math.Round(drp.ActualWidth), (int)Math.Round(drp.ActualHeight), 96, 96, PixelFormats.Default);
            headerBitmap.Render(topHeaderVisual);

            ImageBrush ib = new ImageBrush();
            ib.ImageSource = headerBitmap;
            rect.Fill = ib;

            rect.Width = drp.ActualWidth;
            rect.Height = drp.ActualHeight;
        }

        /// <summary>
        /// Attached to PreviewMouseLeftButtonUp; applies the move when a drag is active.
        /// </summary>
        private void xamDataGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            DependencyObject source = e.OriginalSource as DependencyObject;

            string gridName = (sender as XamDataGrid).Name;
            // Record presenter under the release point, which is the drop target.
            DataRecordPresenter Moved = Utilities.GetAncestorFromType(source, typeof(DataRecordPresenter), true) as DataRecordPresenter;

            try
            {
                if (isDragging == false) return;
                // A record whose DataItemIndex is negative is not moved.
                if (moving.DataRecord.DataItemIndex < 0)
                    return;
                // Any exception raised while moving rows is swallowed by the empty catch,
                // including a DataSource that is not a DataView.
                DragDropGrid((sender as XamDataGrid), source, Moved);
            }
            catch
            {
            }
            finally
            {
                // Runs on every path, including the early returns, so the next press always starts
                // from a clean state.
                isDragging = false;
                moving = null;
                Moved = null;
            }
        }

        /// <summary>
        /// Moves the dragged row next to the drop target in the grid's DataTable and renumbers the
        /// stt_rec0 sequence values of the rows in between.
        /// </summary>
        private void DragDropGrid(XamDataGrid grid, DependencyObject source, DataRecordPresenter moved)
        {
            DragSurface.Children.Remove(rect);
            rect = null;
            // Sorting is cleared here and on the DefaultView further down, so the displayed order
            // follows the DataTable row order that this method rewrites.
            grid.FieldLayouts[0].SortedFields.Clear();
            DataTable dtSource = (grid.DataSource as DataView).Table;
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
            // Dropping a record on itself changes nothing.
            if (moved == moving)
            {
                this.UpdateLayout();
                return;
            }
            int oldDtRecIndex = -1;
            int newDtRecIndex = -1;
            bool hasNewDtRecIndex = false;
            // Renumbering needs both the stt_rec and stt_rec0 columns and integer-parsable
            // stt_rec0 values on both records. Otherwise the row is only repositioned and keeps
            // its old stt_rec0.
            if (dtSource.Columns.Contains("stt_rec0") && dtSource.Columns.Contains("stt_rec"))
            {
                string valOld = ((moving.Record as DataRecord).DataItem as DataRowView)["stt_rec0"].ToString();
                string valNew = ((moved.Record as DataRecord).DataItem as DataRowView)["stt_rec0"].ToString();
                if (Int32.TryParse(valOld, out oldDtRecIndex) && Int32.TryParse(valNew, out newDtRecIndex))
                {
                    hasNewDtRecIndex = true;

                    DataSet ds = (grid.DataSource as DataView).Table.DataSet;
                    bool isDragWithGrid0 = false;
                    // With three or more tables, the key is taken from the first row of table 0's
                    // default view. The join looks for rows of tables 1 and 2 under that key whose
                    // trimmed stt_rec0 values match.
                    if (ds != null && ds.Tables.Count >= 3)
                    {
                        string stt_rec = ds.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        DataTable dt1 = ds.Tables[1];
                        DataTable dt2 = ds.Tables[2];
                        if (dt1.Columns.Contains("stt_rec0") && dt1.Columns.Contains("stt_rec") && dt2.Columns.Contains("stt_rec0") && dt2.Columns.Contains("stt_rec"))
                        {
                            var query = from ct in dt1.AsEnumerable()
                                        join gt in dt2.AsEnumerable() on ct.Field<string>("stt_rec") equals gt.Field<string>("stt_rec")
                                        where ct.Field<string>("stt_rec0").Trim() == gt.Field<string>("stt_rec0").Trim() && ct.Field<string>("stt_rec") == stt_rec
                                        select new { ct, gt };
                            var ctAll = query.Select(a => a.ct);

                            // Count() runs the query. If any pair matched, only the grid's own
                            // table is renumbered, and the table 1 and table 2 branch below is
                            // skipped.
                            if (ctAll.Count() > 0)
                            {
                                isDragWithGrid0 = true;
                                int stt_rec0 = -1;

                                foreach (DataRow r in dtSource.Rows)
                                {
                                    // Only rows under the current stt_rec key are shifted. For
                                    // example, moving old 2 to new 5 turns 3, 4 and 5 into 2, 3
                                    // and 4. Moving old 5 to new 2 turns 2, 3 and 4 into 3, 4 and
                                    // 5, which leaves room for the moved row.
                                    if (r["stt_rec"].ToString().Equals(stt_rec))
                                        if (Int32.TryParse(r["stt_rec0"].ToString(), out stt_rec0))
                                            if (oldDtRecIndex < newDtRecIndex)
                                            {
                                                // Values are written back as text using the
                                                // M_FORMAT_stt_rec0 format string from Sys.Var.
                                                if (stt_rec0 > oldDtRecIndex && stt_rec0 <= newDtRecIndex) r["stt_rec0"] = String.Format(Sys.Var["M_FORMAT_stt_rec0"].ToString(), stt_rec0 - 1);
                                            }
                                            else if (oldDtRecIndex > newDtRecIndex)
                                            {
                                                if (stt_rec0 < oldDtRecIndex && stt_rec0 >= newDtRecIndex) r["stt_rec0"] = String.Format(Sys.Var["M_FORMAT_stt_rec0"].ToString(), stt_rec0 + 1);
                                            }


                                }
                            }
                        }
                    }
                    // With no matching pair, the same shift is applied to table 1 and, if present,
                    // to table 2 of the DataSet.
                    if (isDragWithGrid0 == false && ds != null && ds.Tables.Count >= 2)
                    {
                        if (ds.Tables[0].Columns.Contains("stt_rec"))
                        {
                            string stt_rec = ds.Tables[0].DefaultView[0]["stt_rec"].ToString();
                            DataTable dt1 = ds.Tables[1];

                            int stt_rec0 = -1;
                            if (dt1.Columns.Contains("stt_rec0"))
                            {
                                foreach (DataRow r in dt1.Rows)
                                {
                                    if (r["stt_rec"].ToString().Equals(stt_rec))
                                        if (Int32.TryParse(r["stt_rec0"].ToString(), out stt_rec0))
                                            if (oldDtRecIndex < newDtRecIndex)
                                            {
                                                if (stt_rec0 > oldDtRecIndex && stt_rec0 <= newDtRecIndex) r["stt_rec0"] = String.Format(Sys.Var["M_FORMAT_stt_rec0"].ToString(), stt_rec0 - 1);
                                            }
                                            else if (oldDtRecIndex > newDtRecIndex)
                                            {
                                                if (stt_rec0 < oldDtRecIndex && stt_rec0 >= newDtRecIndex) r["stt_rec0"] = String.Format(Sys.Var["M_FORMAT_stt_rec0"].ToString(), stt_rec0 + 1);
                                            }
                                }
                            }
                            if (ds.Tables.Count >= 3)
                            {
                                DataTable dt2 = ds.Tables[2];
                                stt_rec0 = -1;
                                if (dt2.Columns.Contains("stt_rec0"))
                                {
                                    foreach (DataRow r in dt2.Rows)
                                    {
                                        if (r["stt_rec"].ToString().Equals(stt_rec))
                                            if (Int32.TryParse(r["stt_rec0"].ToString(), out stt_rec0))
                                                if (oldDtRecIndex < newDtRecIndex)
                                                {
                                                    // In this decrement case, when StartupBase.SysObj is
                                                    // null a fixed four-digit pattern is used instead of
                                                    // Sys.Var, so 7 becomes "0007".
                                                    if (stt_rec0 > oldDtRecIndex && stt_rec0 <= newDtRecIndex) if (StartupBase.SysObj != null) r["stt_rec0"] = String.Format(Sys.Var["M_FORMAT_stt_rec0"].ToString(), stt_rec0 - 1); else r["stt_rec0"] = String.Format("{0:0000}", stt_rec0 - 1);
                                                }
                                                else if (oldDtRecIndex > newDtRecIndex)
                                                {
                                                    if (stt_rec0 < oldDtRecIndex && stt_rec0 >= newDtRecIndex) r["stt_rec0"] = String.Format(Sys.Var["M_FORMAT_stt_rec0"].ToString(), stt_rec0 + 1);
                                                }

                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Builds a copy of the dragged row, since a DataRow cannot be re-inserted while it
            // still belongs to the table. The copy receives the target's sequence number when
            // renumbering happened.
            DataRow dr = dtSource.NewRow();
            dr.ItemArray = ((moving.Record as DataRecord).DataItem as DataRowView).Row.ItemArray;
            if (dtSource.Columns.Contains("stt_rec0") && hasNewDtRecIndex) dr["stt_rec0"] = String.Format(Sys.Var["M_FORMAT_stt_rec0"].ToString(), newDtRecIndex);
            // Moving upward: the copy is inserted at the target's position, which pushes the
            // original down by one. For example, moving row 5 to row 2 inserts at 2 and then
            // removes at 6.
            if ((moving.Record as DataRecord).Index > (moved.Record as DataRecord).Index)
            {
                int newIndexDtRow = (grid.DataSource as DataView).Table.Rows.IndexOf(((moved.Record as DataRecord).DataItem as DataRowView).Row);
                int oldIndexDtRow = (grid.DataSource as DataView).Table.Rows.IndexOf(((moving.Record as DataRecord).DataItem as DataRowView).Row);
                dtSource.Rows.InsertAt(dr, newIndexDtRow);
                dtSource.Rows.RemoveAt(oldIndexDtRow + 1);
            }
            else
                if ((moving.Record as DataRecord).Index != -1)
            {

                int newIndexDtRow = (grid.DataSource as DataView).Table.Rows.IndexOf(((moved.Record as DataRecord).DataItem as DataRowView).Row);
                int oldIndexDtRow = (grid.DataSource as DataView).Table.Rows.IndexOf(((moving.Record as DataRecord).DataItem as DataRowView).Row);
                dtSource.Rows.InsertAt(dr, newIndexDtRow + 1);
                dtSource.Rows.RemoveAt(oldIndexDtRow);
            }
            dtSource.DefaultView.Sort = "";
            // Rebinding the unsorted DefaultView refreshes the grid with the new row order before
            // the drop target is scrolled into view.
            grid.DataSource = dtSource.DefaultView;
            grid.UpdateLayout();

            grid.BringRecordIntoView(moved.Record);
            this.UpdateLayout();
        }

        /// <summary>
        /// Keeps the preview under the pointer and auto-scrolls while a preview exists.
        /// </summary>
        void xamDataGrid_MouseMove(object sender, MouseEventArgs e)
        {
            this.UpdateLayout();
            if (rect != null)
            {
                // The preview stops following vertically within 80 pixels of the grid's bottom. It
                // keeps following horizontally.
                if (e.GetPosition(XamDataGrid).Y < XamDataGrid.ActualHeight - 80)
                    Canvas.SetTop((rect), e.GetPosition(XamDataGrid).Y);

                Canvas.SetLeft((rect), e.GetPosition(XamDataGrid).X);

                // Each move event within 80 pixels of the bottom scrolls down by one unit, and
                // each event within 30 pixels of the top scrolls up by one unit.
                if (e.GetPosition(XamDataGrid).Y >= XamDataGrid.ActualHeight - 80)
                    XamDataGrid.ScrollInfo.SetVerticalOffset(XamDataGrid.ScrollInfo.VerticalOffset + 1);
                else if (e.GetPosition(XamDataGrid).Y <= 30)
                    XamDataGrid.ScrollInfo.SetVerticalOffset(XamDataGrid.ScrollInfo.VerticalOffset - 1);
            }

        }
    }
}
