/*
 * Hosts a layout designer: it builds a tree of WPF and Infragistics controls from the rows of a
 * DataSet, lets the user select, edit and drag them, and saves what changed. CreateUI walks the
 * first table recursively by ParentName. Each row becomes one control, which the matching Create*
 * method configures and then attaches to its parent. Two copies of the input are kept: _dsSource
 * is the baseline and _dsCurrent takes the edits, and FrmDesigner_ColumnChanged pushes each edit
 * back onto the live control. Drops and ParentName edits go through ChangeParent, which writes
 * positions back to the row with that handler detached. Save compares the two copies, strips the
 * changed rows down to their changed XML elements and passes the file to FrmSaveTemplate, while
 * the thread culture stays en-US until closing.
 */
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Newtonsoft.Json;
using JalroTra.API.FacadeService.DataExchange;
using JalroTra.API.FacadeService.Menu;
using JalroTra.ControlLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;

namespace JalroTra
{
    /// <summary>
    /// Interaction logic for FrmDesign.xaml
    /// </summary>
    public partial class FrmDesign : Form
    {
        #region Field

        #region private
        /// <summary>
        /// Baseline copy of the layout rows; Save compares _dsCurrent against it and replaces it
        /// with a fresh copy of _dsCurrent once FrmSaveTemplate confirms.
        /// </summary>
        private DataSet _dsSource = null;
        /// <summary>
        /// Working copy of the layout rows; CreateUI builds the controls from it, the selection
        /// handlers filter its first table's DefaultView, and its ColumnChanged event drives
        /// FrmDesigner_ColumnChanged.
        /// </summary>
        private DataSet _dsCurrent = null;

        /// <summary>
        /// Names of the container controls (GridLayout, StackPanel, Grid, DragDropBasicGridView)
        /// filled in by CreateUI; a drop is accepted only onto a control named here, and the list
        /// also feeds the txtParent choices.
        /// </summary>
        private ArrayList lstLayout = new ArrayList();
        /// <summary>
        /// The four option lists below hold the exact strings that the Create* switch statements
        /// recognise, so the property combos offer only values those methods can apply.
        /// </summary>
        private ArrayList lstHorizontalAlignment = new ArrayList();
        private ArrayList lstVerticalAlignment = new ArrayList();
        private ArrayList lstVisibility = new ArrayList();
        private ArrayList lstOrientation = new ArrayList();

        /// <summary>
        /// Every XamDataGrid created by CreateUI, in creation order; Save reads column widths,
        /// fixing and order back from each one.
        /// </summary>
        private ArrayList lstDataGridView = new ArrayList();
        /// <summary>
        /// Maps each data grid to the Name of its enclosing TabItemEx, so the Ctrl+Tab handler of a
        /// tab can find the grids that belong to it.
        /// </summary>
        private Dictionary<XamDataGrid, string> refDataGridTabItem = new Dictionary<XamDataGrid, string>();

        private string _languageID = string.Empty;
        private bool _isAddNew = false;
        /// <summary>
        /// Thread culture in effect before the window opened, restored in frmDesign_Closing after
        /// the en-US override.
        /// </summary>
        private System.Globalization.CultureInfo culInfo;
        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// Receives the layout rows, copies them twice, builds the design surface, fills the
        /// property option lists and wires the change and drop events. The caller's DataSet is only
        /// copied here and is not modified by this form.
        /// </summary>
        public FrmDesign(DataSet ds, SysLib.SysObject sysObj, string languageid, bool isAddNew)
        {
            culInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            InitializeComponent();
            // DataSet.Copy copies both schema and rows, so later edits to _dsCurrent leave
            // _dsSource unchanged as the comparison baseline.
            this._dsSource = ds.Copy();
            this._dsCurrent = ds.Copy();
            this._languageID = languageid;
            this._isAddNew = isAddNew;
            // The root call uses an empty parent name, so only rows whose ParentName is "" become
            // direct children of GridVisual; everything below them is built recursively.
            CreateUI(_dsCurrent, "", GridVisual);

            lstHorizontalAlignment.Add("Center");
            lstHorizontalAlignment.Add("Left");
            lstHorizontalAlignment.Add("Right");
            lstHorizontalAlignment.Add("Stretch");
            lstVerticalAlignment.Add("Bottom");
            lstVerticalAlignment.Add("Center");
            lstVerticalAlignment.Add("Stretch");
            lstVerticalAlignment.Add("Top");
            lstVisibility.Add("Collapsed");
            lstVisibility.Add("Hidden");
            lstVisibility.Add("Visible");
            lstOrientation.Add("Horizontal");
            lstOrientation.Add("Vertical");

            // This must come after CreateUI, because lstLayout is filled only while the controls
            // are built; ToArray(typeof(string)) turns the ArrayList into a typed string array for
            // the combo.
            txtParent.ItemsSource = lstLayout.ToArray(typeof(string));
            txtHorizontalAlignment.ItemsSource = lstHorizontalAlignment.ToArray(typeof(string));
            txtVerticalAlignment.ItemsSource = lstVerticalAlignment.ToArray(typeof(string));
            txtVisibility.ItemsSource = lstVisibility.ToArray(typeof(string));
            txtOrientation.ItemsSource = lstOrientation.ToArray(typeof(string));

            // Attached after the tree is built, so later changes to any column of the working
            // table are reflected on the matching control.
            this._dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
            // Drops reported by the shared drag helper are routed to DragDropHelper_ItemDropped
            // for reparenting.
            DragDropHelper.ItemDropped += DragDropHelper_ItemDropped;

            // The visual tree now exists, so each grid's ancestor TabItemEx can be looked up;
            // grids with no tab ancestor are left out of the map and are never cycled by Ctrl+Tab.
            foreach (Infragistics.Windows.DataPresenter.XamDataGrid grd in lstDataGridView)
            {
                TabItemEx tab = ControlLib.ControlFunction.GetParentControl2(grd, typeof(TabItemEx)) as TabItemEx;
                if (tab != null)
                {
                    refDataGridTabItem.Add(grd, tab.Name);
                }
            }
        }
        #endregion

        #region Method

        #region Private Event
        /// <summary>
        /// Finds the row and column cell of a Grid that contains point p, using the ActualHeight
        /// and ActualWidth of its definitions. Example: row heights 30 and 40, column widths 100
        /// and 50, p = (120, 45); row 0 fails because 45 &gt;= 30, row 1 holds 45 between 30 and
        /// 70, column 0 fails because 120 &gt;= 100, column 1 holds 120 between 100 and 150, so the
        /// result is (1, 1).
        /// </summary>
        private Position FindPosition(Grid parent, System.Windows.Point p)
        {
            Position pos = new Position();

            int row = parent.RowDefinitions.Count;
            int column = parent.ColumnDefinitions.Count;

            double w = 0; double h = 0;
            // The comparisons are strict, so a point lying exactly on a row or column boundary, or
            // at 0, matches no cell.
            for (int i = 0; i < row; i++)
            {
                if (p.Y > h && p.Y < h + parent.RowDefinitions[i].ActualHeight)
                {
                    for (int j = 0; j < column; j++)
                    {
                        if (p.X > w && p.X < w + parent.ColumnDefinitions[j].ActualWidth)
                        {
                            pos = new Position(i, j);
                            return pos;
                        }
                        // w carries the running left edge of the next column; it is advanced only
                        // inside the row that matched the Y test.
                        w += parent.ColumnDefinitions[j].ActualWidth;
                    }
                }
                else
                {
                    // h carries the running top edge of the next row and grows only past rows that
                    // did not contain the point.
                    h += parent.RowDefinitions[i].ActualHeight;
                }
            }

            // When no cell contains the point, the default Position is returned; ChangeParent
            // treats an iRow or iColumn of -1 as no cell and skips placement.
            return pos;
        }
        /// <summary>
        /// Handles a drop from the drag helper: the dragged control, the control under the drop and
        /// the dragged control's current parent are taken from the event and the drop is turned
        /// into a reparent. Any exception, including a null content or target, is shown in a
        /// message box rather than propagated.
        /// </summary>
        private void DragDropHelper_ItemDropped(object sender, DragDropEventArgs e)
        {
            try
            {
                FrameworkElement dragingControl = e.Content as FrameworkElement;
                FrameworkElement targetControl = e.parentControl as FrameworkElement;
                FrameworkElement oldParent = ((FrameworkElement)dragingControl.Parent) as FrameworkElement;
                // Only containers registered in lstLayout accept drops; dropping onto a label,
                // button, group box or tab control is silently ignored.
                if (lstLayout.Contains(targetControl.Name))
                {
                    ChangeParent(dragingControl, targetControl, oldParent, e.TargetPosition);
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Runs whenever a column value of the working table changes and applies that row to its
        /// live control, found by Name in the logical tree. For a ParentName change the control is
        /// moved to the named container; for any other column the whole row is re-applied through
        /// the matching Create* method.
        /// </summary>
        private void FrmDesigner_ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            if (e.Row != null)
            {
                // A change to DBNull is ignored, because the Create* methods convert every value
                // and would throw on a null cell.
                if (e.Row[e.Column.ColumnName] != DBNull.Value)
                {
                    DataRow rowInformation = e.Row;
                    // Row types with no case here, such as TabItemEx and DataGridView, are left
                    // untouched; a name that finds no control, or a control of another type, also
                    // does nothing.
                    switch (rowInformation["Type"].ToString())
                    {
                        case "GridLayout":

                            GridLayout layout = LogicalTreeHelper.FindLogicalNode(this, rowInformation["Name"].ToString()) as GridLayout;
                            if (layout != null)
                            {
                                // ParentName edits move the control instead of restyling it; a new
                                // parent name that matches no element is ignored and the control
                                // stays where it is.
                                if (e.Column.ColumnName.Equals("ParentName"))
                                {
                                    FrameworkElement newparent = LogicalTreeHelper.FindLogicalNode(this, rowInformation["ParentName"].ToString()) as FrameworkElement;
                                    if (newparent != null)
                                        ChangeParent(layout, newparent, layout.Parent as FrameworkElement, new System.Windows.Point());
                                }
                                else
                                    CreateGridLayout(layout, rowInformation);
                            }
                            break;
                        case "GroupBox":
                            GroupBox group = LogicalTreeHelper.FindLogicalNode(this, rowInformation["Name"].ToString()) as GroupBox;
                            if (group != null)
                            {
                                if (e.Column.ColumnName.Equals("ParentName"))
                                {
                                    FrameworkElement newparent = LogicalTreeHelper.FindLogicalNode(this, rowInformation["ParentName"].ToString()) as FrameworkElement;
                                    if (newparent != null)
                                        ChangeParent(group, newparent, group.Parent as FrameworkElement, new System.Windows.Point());
                                }
                                else
                                    CreateGroupBox(group, rowInformation);
                            }
                            break;
                        case "StackPanel":
                            StackPanel stack = LogicalTreeHelper.FindLogicalNode(this, rowInformation["Name"].ToString()) as StackPanel;
                            if (stack != null)
                            {
                                if (e.Column.ColumnName.Equals("ParentName"))
                                {
                                    FrameworkElement newparent = LogicalTreeHelper.FindLogicalNode(this, rowInformation["ParentName"].ToString()) as FrameworkElement;
                                    if (newparent != null)
                                        ChangeParent(stack, newparent, stack.Parent as FrameworkElement, new System.Windows.Point());
                                }
                                else
                                    CreateStackPanel(stack, rowInformation);
                            }
                            break;
                        // The tab control has no ParentName branch, so every column change, a
                        // ParentName change included, only re-applies its layout properties.
                        case "TabControl":
                            XamTabControl tabcontrol = LogicalTreeHelper.FindLogicalNode(this, rowInformation["Name"].ToString()) as XamTabControl;
                            if (tabcontrol != null)
                            {
                                CreateTabControl(tabcontrol, rowInformation);
                            }
                            break;
                        case "Label":
                            TextBlock label = LogicalTreeHelper.FindLogicalNode(this, rowInformation["Name"].ToString()) as TextBlock;
                            if (label != null)
                            {
                                if (e.Column.ColumnName.Equals("ParentName"))
                                {
                                    FrameworkElement newparent = LogicalTreeHelper.FindLogicalNode(this, rowInformation["ParentName"].ToString()) as FrameworkElement;
                                    if (newparent != null)
                                        ChangeParent(label, newparent, label.Parent as FrameworkElement, new System.Windows.Point());
                                }
                                else
                                {
                                    CreateLabel(label, rowInformation);
                                }
                            }
                            break;
                        case "InputElement":
                            TextBox textbox = LogicalTreeHelper.FindLogicalNode(this, rowInformation["Name"].ToString()) as TextBox;
                            if (textbox != null)
                            {
                                if (e.Column.ColumnName.Equals("ParentName"))
                                {
                                    FrameworkElement newparent = LogicalTreeHelper.FindLogicalNode(this, rowInformation["ParentName"].ToString()) as FrameworkElement;
                                    if (newparent != null)
                                        ChangeParent(textbox, newparent, textbox.Parent as FrameworkElement, new System.Windows.Point());
                                }
                                else
                                    CreateTextBox(textbox, rowInformation);
                            }
                            break;
                        case "Button":
                            Button button = LogicalTreeHelper.FindLogicalNode(this, rowInformation["Name"].ToString()) as Button;
                            if (button != null)
                            {
                                if (e.Column.ColumnName.Equals("ParentName"))
                                {
                                    FrameworkElement newparent = LogicalTreeHelper.FindLogicalNode(this, rowInformation["ParentName"].ToString()) as FrameworkElement;
                                    if (newparent != null)
                                        ChangeParent(button, newparent, button.Parent as FrameworkElement, new System.Windows.Point());
                                }
                                else
                                    CreateButton(button, rowInformation);
                            }
                            break;
                        case "CheckBox":
                            CheckBox checkbox = LogicalTreeHelper.FindLogicalNode(this, rowInformation["Name"].ToString()) as CheckBox;
                            if (checkbox != null)
                            {
                                if (e.Column.ColumnName.Equals("ParentName"))
                                {
                                    FrameworkElement newparent = LogicalTreeHelper.FindLogicalNode(this, rowInformation["ParentName"].ToString()) as FrameworkElement;
                                    if (newparent != null)
                                        ChangeParent(checkbox, newparent, checkbox.Parent as FrameworkElement, new System.Windows.Point());
                                }
                                else
                                    CreateCheckBox(checkbox, rowInformation);
                            }
                            break;
                        case "Grid":
                            Grid grid = LogicalTreeHelper.FindLogicalNode(this, rowInformation["Name"].ToString()) as Grid;
                            if (grid != null)
                            {
                                if (e.Column.ColumnName.Equals("ParentName"))
                                {
                                    FrameworkElement newparent = LogicalTreeHelper.FindLogicalNode(this, rowInformation["ParentName"].ToString()) as FrameworkElement;
                                    if (newparent != null)
                                        ChangeParent(grid, newparent, grid.Parent as FrameworkElement, new System.Windows.Point());
                                }
                                else
                                    CreateGrid(grid, rowInformation);
                            }
                            break;
                        case "DragDropBasicGridView":
                            DragDropBasicGridView dragdropbasicgridview = LogicalTreeHelper.FindLogicalNode(this, rowInformation["Name"].ToString()) as DragDropBasicGridView;
                            if (dragdropbasicgridview != null)
                            {
                                if (e.Column.ColumnName.Equals("ParentName"))
                                {
                                    FrameworkElement newparent = LogicalTreeHelper.FindLogicalNode(this, rowInformation["ParentName"].ToString()) as FrameworkElement;
                                    if (newparent != null)
                                        ChangeParent(dragdropbasicgridview, newparent, dragdropbasicgridview.Parent as FrameworkElement, new System.Windows.Point());
                                }
                                else
                                    CreateDragDropBasicGridView(dragdropbasicgridview, rowInformation);
                            }
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Detaches control from _oldParent and adds it to _newParent, and records the new
        /// placement in the working table. A non-default point means a drop, whose cell is found
        /// with FindPosition; the default point (0,0) means a move requested from the property
        /// panel, with no cell change. Errors are shown in a message box.
        /// </summary>
        private void ChangeParent(FrameworkElement control, FrameworkElement _newParent, FrameworkElement _oldParent, System.Windows.Point point)
        {
            try
            {
                // The control is removed first because a WPF element can have only one parent, so
                // adding it to the new container while still attached would throw. Parents of
                // other types, such as GroupBox or TabItemEx, are not detached here.
                switch (_oldParent.GetType().Name)
                {
                    case "GridLayout":
                        (_oldParent as GridLayout).Children.Remove(control);
                        break;
                    case "StackPanel":
                        (_oldParent as StackPanel).Children.Remove(control);
                        break;
                    case "Grid":
                        (_oldParent as Grid).Children.Remove(control);
                        break;
                    case "DragDropBasicGridView":
                        (_oldParent as DragDropBasicGridView).Children.Remove(control);
                        break;
                }
                switch (_newParent.GetType().Name)
                {
                    case "GridLayout":
                        // A point of (0,0) marks the call from FrmDesigner_ColumnChanged, which
                        // passes new Point(); a drop exactly at the container's top-left corner
                        // also takes this branch.
                        if (point != new System.Windows.Point())
                        {
                            // When the drop falls outside every cell, the row is not updated, but
                            // the control is still added below and keeps the Grid.Row and
                            // Grid.Column it already had.
                            Position pos = FindPosition(_newParent as GridLayout, point);
                            if (pos.iRow != -1 && pos.iColumn != -1)
                            {
                                Grid.SetRow(control, pos.iRow);
                                Grid.SetColumn(control, pos.iColumn);

                                if (GrdProperty.DataContext != null)
                                {
                                    // The handler is detached while the row is written, because
                                    // writing ParentName would otherwise re-enter
                                    // FrmDesigner_ColumnChanged and call ChangeParent again for
                                    // the same move; it is re-attached right after the three
                                    // writes.
                                    _dsCurrent.Tables[0].ColumnChanged -= new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
                                    DataView dv = new DataView(_dsCurrent.Tables[0], "Name = '" + control.Name + "'", "", DataViewRowState.CurrentRows);
                                    // dv is filtered to the moved control's name, so dv[0] is
                                    // that control's row.
                                    dv[0]["GridRow"] = pos.iRow;
                                    dv[0]["GridColumn"] = pos.iColumn;
                                    dv[0]["ParentName"] = (_newParent as GridLayout).Name;
                                    _dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
                                }
                            }
                        }
                        else
                        {
                            // Without a drop point, the row to update is the one currently shown
                            // in the property panel; the selection handlers filter that view to
                            // the edited control, so dv[0] is its row.
                            if (GrdProperty.DataContext != null)
                            {
                                _dsCurrent.Tables[0].ColumnChanged -= new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
                                DataView dv = GrdProperty.DataContext as DataView;
                                dv[0]["ParentName"] = (_newParent as GridLayout).Name;
                                _dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
                            }
                        }
                        (_newParent as GridLayout).Children.Add(control);
                        // UpdateLayout forces an immediate measure and arrange so the control's
                        // ActualWidth and ActualHeight reflect the new parent before any further
                        // drag work.
                        control.UpdateLayout();
                        break;
                    // A StackPanel has no cells, so only ParentName is recorded, and GridRow and
                    // GridColumn keep their old values in the row.
                    case "StackPanel":
                        if (GrdProperty.DataContext != null)
                        {
                            _dsCurrent.Tables[0].ColumnChanged -= new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
                            DataView dv = new DataView(_dsCurrent.Tables[0], "Name = '" + control.Name + "'", "", DataViewRowState.CurrentRows);
                            dv[0]["ParentName"] = (_newParent as StackPanel).Name;
                            _dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
                        }
                        (_newParent as StackPanel).Children.Add(control);
                        control.UpdateLayout();
                        break;
                    // Same handling as the GridLayout case: a drop point picks a cell and records
                    // GridRow, GridColumn and ParentName; otherwise only ParentName is written to
                    // the selected row.
                    case "Grid":
                        if (point != new System.Windows.Point())
                        {
                            Position pos = FindPosition(_newParent as Grid, point);
                            if (pos.iRow != -1 && pos.iColumn != -1)
                            {
                                Grid.SetRow(control, pos.iRow);
                                Grid.SetColumn(control, pos.iColumn);

                                if (GrdProperty.DataContext != null)
                                {
                                    _dsCurrent.Tables[0].ColumnChanged -= new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
                                    DataView dv = new DataView(_dsCurrent.Tables[0], "Name = '" + control.Name + "'", "", DataViewRowState.CurrentRows);
                                    dv[0]["GridRow"] = pos.iRow;
                                    dv[0]["GridColumn"] = pos.iColumn;
                                    dv[0]["ParentName"] = (_newParent as Grid).Name;
                                    _dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
                                }
                            }
                        }
                        else
                        {
                            if (GrdProperty.DataContext != null)
                            {
                                _dsCurrent.Tables[0].ColumnChanged -= new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
                                DataView dv = GrdProperty.DataContext as DataView;
                                dv[0]["ParentName"] = (_newParent as Grid).Name;
                                _dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
                            }
                        }
                        (_newParent as Grid).Children.Add(control);
                        control.UpdateLayout();
                        break;
                    // DragDropBasicGridView is passed to FindPosition as a Grid, so its row and
                    // column definitions are searched in the same way.
                    case "DragDropBasicGridView":
                        if (point != new System.Windows.Point())
                        {
                            Position pos = FindPosition(_newParent as DragDropBasicGridView, point);
                            if (pos.iRow != -1 && pos.iColumn != -1)
                            {
                                Grid.SetRow(control, pos.iRow);
                                Grid.SetColumn(control, pos.iColumn);

                                if (GrdProperty.DataContext != null)
                                {
                                    _dsCurrent.Tables[0].ColumnChanged -= new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
                                    DataView dv = new DataView(_dsCurrent.Tables[0], "Name = '" + control.Name + "'", "", DataViewRowState.CurrentRows);
                                    dv[0]["GridRow"] = pos.iRow;
                                    dv[0]["GridColumn"] = pos.iColumn;
                                    dv[0]["ParentName"] = (_newParent as DragDropBasicGridView).Name;
                                    _dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
                                }
                            }
                        }
                        else
                        {
                            if (GrdProperty.DataContext != null)
                            {
                                _dsCurrent.Tables[0].ColumnChanged -= new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
                                DataView dv = GrdProperty.DataContext as DataView;
                                dv[0]["ParentName"] = (_newParent as DragDropBasicGridView).Name;
                                _dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
                            }
                        }
                        (_newParent as DragDropBasicGridView).Children.Add(control);
                        control.UpdateLayout();
                        break;
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        private void CreateGridLayout(GridLayout grid, DataRow rowInformation)
        {
            grid.RowCount = Convert.ToInt32(rowInformation["RowCount"]);
            grid.RowHeights = rowInformation["RowHeights"].ToString();
            grid.HeightPerRow = Convert.ToDouble(rowInformation["HeightPerRow"]);
            grid.ColumnCount = Convert.ToInt32(rowInformation["ColumnCount"]);
            grid.ColumnWidths = rowInformation["ColumnWidths"].ToString();
            grid.WidthPerColumn = Convert.ToDouble(rowInformation["WidthPerColumn"]);

            // Attached Grid properties only take effect when the parent is a Grid-derived panel;
            // under other parents they are stored but ignored by layout.
            Grid.SetRow(grid, Convert.ToInt32(rowInformation["GridRow"]));
            Grid.SetRowSpan(grid, Convert.ToInt32(rowInformation["GridRowSpan"]));
            Grid.SetColumn(grid, Convert.ToInt32(rowInformation["GridColumn"]));
            Grid.SetColumnSpan(grid, Convert.ToInt32(rowInformation["GridColumnSpan"]));

            // Only the four listed names are applied; any other text leaves the control's current
            // alignment unchanged.
            switch (rowInformation["HorizontalAlignment"].ToString())
            {
                case "Center":
                    grid.HorizontalAlignment = HorizontalAlignment.Center;
                    break;
                case "Left":
                    grid.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case "Right":
                    grid.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                case "Stretch":
                    grid.HorizontalAlignment = HorizontalAlignment.Stretch;
                    break;
            }
            switch (rowInformation["VerticalAlignment"].ToString())
            {
                case "Bottom":
                    grid.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case "Center":
                    grid.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case "Stretch":
                    grid.VerticalAlignment = VerticalAlignment.Stretch;
                    break;
                case "Top":
                    grid.VerticalAlignment = VerticalAlignment.Top;
                    break;
            }

            // Margin is stored as "left,top,right,bottom", matching the Thickness constructor
            // order; "5,10,5,10" gives 5 left, 10 top, 5 right and 10 bottom. Fewer than four
            // parts throws IndexOutOfRangeException.
            string[] margin = rowInformation["Margin"].ToString().Split(',');
            grid.Margin = new Thickness(Convert.ToDouble(margin[0]), Convert.ToDouble(margin[1]), Convert.ToDouble(margin[2]), Convert.ToDouble(margin[3]));

            // Width and Height are parsed with the en-US culture set in the constructor; a stored
            // value that parses to NaN leaves the size automatic.
            grid.Width = Convert.ToDouble(rowInformation["Width"]);
            grid.Height = Convert.ToDouble(rowInformation["Height"]);
        }
        /// <summary>
        /// Applies placement, alignment, margin and size from the row to a GroupBox, following the
        /// same rules and value formats as CreateGridLayout.
        /// </summary>
        private void CreateGroupBox(GroupBox group, DataRow rowInformation)
        {
            Grid.SetRow(group, Convert.ToInt32(rowInformation["GridRow"]));
            Grid.SetRowSpan(group, Convert.ToInt32(rowInformation["GridRowSpan"]));
            Grid.SetColumn(group, Convert.ToInt32(rowInformation["GridColumn"]));
            Grid.SetColumnSpan(group, Convert.ToInt32(rowInformation["GridColumnSpan"]));

            switch (rowInformation["HorizontalAlignment"].ToString())
            {
                case "Center":
                    group.HorizontalAlignment = HorizontalAlignment.Center;
                    break;
                case "Left":
                    group.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case "Right":
                    group.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                case "Stretch":
                    group.HorizontalAlignment = HorizontalAlignment.Stretch;
                    break;
            }
            switch (rowInformation["VerticalAlignment"].ToString())
            {
                case "Bottom":
                    group.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case "Center":
                    group.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case "Stretch":
                    group.VerticalAlignment = VerticalAlignment.Stretch;
                    break;
                case "Top":
                    group.VerticalAlignment = VerticalAlignment.Top;
                    break;
            }

            string[] margin = rowInformation["Margin"].ToString().Split(',');
            group.Margin = new Thickness(Convert.ToDouble(margin[0]), Convert.ToDouble(margin[1]), Convert.ToDouble(margin[2]), Convert.ToDouble(margin[3]));

            group.Width = Convert.ToDouble(rowInformation["Width"]);
            group.Height = Convert.ToDouble(rowInformation["Height"]);
        }
        /// <summary>
        /// Applies placement, orientation, alignment, margin and size to a StackPanel; an
        /// Orientation other than "Horizontal" or "Vertical" keeps the current value.
        /// </summary>
        private void CreateStackPanel(StackPanel stack, DataRow rowInformation)
        {
            Grid.SetRow(stack, Convert.ToInt32(rowInformation["GridRow"]));
            Grid.SetRowSpan(stack, Convert.ToInt32(rowInformation["GridRowSpan"]));
            Grid.SetColumn(stack, Convert.ToInt32(rowInformation["GridColumn"]));
            Grid.SetColumnSpan(stack, Convert.ToInt32(rowInformation["GridColumnSpan"]));

            switch (rowInformation["Orientation"].ToString())
            {
                case "Horizontal":
                    stack.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    break;
                case "Vertical":
                    stack.Orientation = System.Windows.Controls.Orientation.Vertical;
                    break;
            }
            switch (rowInformation["HorizontalAlignment"].ToString())
            {
                case "Center":
                    stack.HorizontalAlignment = HorizontalAlignment.Center;
                    break;
                case "Left":
                    stack.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case "Right":
                    stack.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                case "Stretch":
                    stack.HorizontalAlignment = HorizontalAlignment.Stretch;
                    break;
            }
            switch (rowInformation["VerticalAlignment"].ToString())
            {
                case "Bottom":
                    stack.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case "Center":
                    stack.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case "Stretch":
                    stack.VerticalAlignment = VerticalAlignment.Stretch;
                    break;
                case "Top":
                    stack.VerticalAlignment = VerticalAlignment.Top;
                    break;
            }

            string[] margin = rowInformation["Margin"].ToString().Split(',');
            stack.Margin = new Thickness(Convert.ToDouble(margin[0]), Convert.ToDouble(margin[1]), Convert.ToDouble(margin[2]), Convert.ToDouble(margin[3]));

            stack.Width = Convert.ToDouble(rowInformation["Width"]);
            stack.Height = Convert.ToDouble(rowInformation["Height"]);
        }
        /// <summary>
        /// Applies placement, alignment, margin and size to a XamTabControl; tab items are created
        /// separately by CreateUI and configured with CreateTabItem.
        /// </summary>
        private void CreateTabControl(XamTabControl tabcontrol, DataRow rowInformation)
        {
            Grid.SetRow(tabcontrol, Convert.ToInt32(rowInformation["GridRow"]));
            Grid.SetRowSpan(tabcontrol, Convert.ToInt32(rowInformation["GridRowSpan"]));
            Grid.SetColumn(tabcontrol, Convert.ToInt32(rowInformation["GridColumn"]));
            Grid.SetColumnSpan(tabcontrol, Convert.ToInt32(rowInformation["GridColumnSpan"]));

            switch (rowInformation["HorizontalAlignment"].ToString())
            {
                case "Center":
                    tabcontrol.HorizontalAlignment = HorizontalAlignment.Center;
                    break;
                case "Left":
                    tabcontrol.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case "Right":
                    tabcontrol.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                case "Stretch":
                    tabcontrol.HorizontalAlignment = HorizontalAlignment.Stretch;
                    break;
            }
            switch (rowInformation["VerticalAlignment"].ToString())
            {
                case "Bottom":
                    tabcontrol.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case "Center":
                    tabcontrol.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case "Stretch":
                    tabcontrol.VerticalAlignment = VerticalAlignment.Stretch;
                    break;
                case "Top":
                    tabcontrol.VerticalAlignment = VerticalAlignment.Top;
                    break;
            }

            string[] margin = rowInformation["Margin"].ToString().Split(',');
            tabcontrol.Margin = new Thickness(Convert.ToDouble(margin[0]), Convert.ToDouble(margin[1]), Convert.ToDouble(margin[2]), Convert.ToDouble(margin[3]));

            tabcontrol.Width = Convert.ToDouble(rowInformation["Width"]);
            tabcontrol.Height = Convert.ToDouble(rowInformation["Height"]);
        }
        /// <summary>
        /// Applies the same placement, alignment, margin and size columns to a tab item, so a tab's
        /// row needs the full set of layout values even though it sits in a tab control.
        /// </summary>
        private void CreateTabItem(TabItemEx tabitem, DataRow rowInformation)
        {
            Grid.SetRow(tabitem, Convert.ToInt32(rowInformation["GridRow"]));
            Grid.SetRowSpan(tabitem, Convert.ToInt32(rowInformation["GridRowSpan"]));
            Grid.SetColumn(tabitem, Convert.ToInt32(rowInformation["GridColumn"]));
            Grid.SetColumnSpan(tabitem, Convert.ToInt32(rowInformation["GridColumnSpan"]));

            switch (rowInformation["HorizontalAlignment"].ToString())
            {
                case "Center":
                    tabitem.HorizontalAlignment = HorizontalAlignment.Center;
                    break;
                case "Left":
                    tabitem.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case "Right":
                    tabitem.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                case "Stretch":
                    tabitem.HorizontalAlignment = HorizontalAlignment.Stretch;
                    break;
            }
            switch (rowInformation["VerticalAlignment"].ToString())
            {
                case "Bottom":
                    tabitem.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case "Center":
                    tabitem.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case "Stretch":
                    tabitem.VerticalAlignment = VerticalAlignment.Stretch;
                    break;
                case "Top":
                    tabitem.VerticalAlignment = VerticalAlignment.Top;
                    break;
            }

            string[] margin = rowInformation["Margin"].ToString().Split(',');
            tabitem.Margin = new Thickness(Convert.ToDouble(margin[0]), Convert.ToDouble(margin[1]), Convert.ToDouble(margin[2]), Convert.ToDouble(margin[3]));

            tabitem.Width = Convert.ToDouble(rowInformation["Width"]);
            tabitem.Height = Convert.ToDouble(rowInformation["Height"]);
        }
        /// <summary>
        /// Configures a XamDataGrid from the row. Besides the usual placement, alignment, margin
        /// and size, it builds the columns from StringBrowse and binds an empty table so only the
        /// headers are shown. It then locks editing, adding and deleting while still allowing
        /// columns to be resized, fixed and reordered.
        /// </summary>
        private void CreateDataGridView(XamDataGrid datagrid, DataRow rowInformation)
        {
            Grid.SetRow(datagrid, Convert.ToInt32(rowInformation["GridRow"]));
            Grid.SetRowSpan(datagrid, Convert.ToInt32(rowInformation["GridRowSpan"]));
            Grid.SetColumn(datagrid, Convert.ToInt32(rowInformation["GridColumn"]));
            Grid.SetColumnSpan(datagrid, Convert.ToInt32(rowInformation["GridColumnSpan"]));

            switch (rowInformation["HorizontalAlignment"].ToString())
            {
                case "Center":
                    datagrid.HorizontalAlignment = HorizontalAlignment.Center;
                    break;
                case "Left":
                    datagrid.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case "Right":
                    datagrid.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                case "Stretch":
                    datagrid.HorizontalAlignment = HorizontalAlignment.Stretch;
                    break;
            }
            switch (rowInformation["VerticalAlignment"].ToString())
            {
                case "Bottom":
                    datagrid.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case "Center":
                    datagrid.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case "Stretch":
                    datagrid.VerticalAlignment = VerticalAlignment.Stretch;
                    break;
                case "Top":
                    datagrid.VerticalAlignment = VerticalAlignment.Top;
                    break;
            }

            string[] margin = rowInformation["Margin"].ToString().Split(',');
            datagrid.Margin = new Thickness(Convert.ToDouble(margin[0]), Convert.ToDouble(margin[1]), Convert.ToDouble(margin[2]), Convert.ToDouble(margin[3]));

            datagrid.Width = Convert.ToDouble(rowInformation["Width"]);
            datagrid.Height = Convert.ToDouble(rowInformation["Height"]);

            // StringBrowse lists columns separated by ";", each as name followed by ":"-separated
            // options. Example: "Code:120:FL;Desc:200:V" gives a Code field 120 wide fixed to the
            // near edge and a Desc field 200 wide tagged "V".
            FieldLayout fl = new FieldLayout();
            DataTable dt = new DataTable();
            string sb = rowInformation["StringBrowse"].ToString();
            string[] columnconfig = sb.Split(';');
            foreach (string conif in columnconfig)
            {
                string[] config = conif.Split(':');
                Field fd = new Field(config[0]);
                // One string column per field gives the grid something to bind to; a repeated
                // column name makes DataTable throw DuplicateNameException, which is outside the
                // inner try and ends the whole CreateUI pass at its outer catch.
                dt.Columns.Add(config[0]);
                // The try covers only the option parsing, so a bad option still lets the field be
                // added to the layout below.
                try
                {
                    for (int i = 1; i < config.Length; i++)
                    {
                        double s = 0;
                        // Any token that parses as a number becomes the width, and a later numeric
                        // token overrides an earlier one; tokens other than a number, "FL", "IV"
                        // or "V" are ignored.
                        if (double.TryParse(config[i], out s))
                        {
                            fd.Width = new FieldLength(s);
                        }
                        else if (config[i].Equals("FL")) fd.FixedLocation = FixedFieldLocation.FixedToNearEdge;
                        else if (config[i].Equals("IV") || config[i].Equals("V"))
                        {
                            // The "IV" or "V" marker is kept in Tag so Save can write it back
                            // unchanged after the field's name and width.
                            fd.Tag = config[i];
                        }
                    }
                }
                catch (Exception ex) { MessageBox.Show(ex.Message); }
                fl.Fields.Add(fd);
            }
            // styleField must exist as a resource reachable from this window; FindResource throws
            // if it does not.
            datagrid.FieldSettings.LabelPresenterStyle = this.FindResource("styleField") as Style;
            datagrid.FieldSettings.AllowEdit = false;
            datagrid.FieldSettings.AllowGroupBy = false;
            datagrid.FieldSettings.AllowFixing = AllowFieldFixing.Near;
            datagrid.FieldLayoutSettings.AllowDelete = false;
            datagrid.FieldLayoutSettings.AllowAddNew = false;
            // Moving fields within the row lets the designer change the column order, which Save
            // reads back through ActualPosition.
            datagrid.FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.WithinLogicalRow;
            datagrid.GroupByAreaLocation = Infragistics.Windows.DataPresenter.GroupByAreaLocation.None;
            datagrid.FieldLayouts.Add(fl);
            // The empty table's DefaultView has zero rows, so the grid shows only the configured
            // headers.
            datagrid.DataSource = dt.DefaultView;

            // The caption is added once the grid is loaded, because its template's visual tree
            // does not exist before that.
            datagrid.Loaded += (s, e) =>
            {
                XamDataGrid _xGrid = s as XamDataGrid;
                AddTextToXamDataGrid(_xGrid);
            };
        }
        /// <summary>
        /// Overlays a large TextBlock showing the grid's Name in the middle of the grid's inner
        /// panel, so an empty grid on the design surface can be identified.
        /// </summary>
        private void AddTextToXamDataGrid(XamDataGrid _xGrid)
        {
            // Queued at ContextIdle so it runs after pending layout and template work; until then
            // the visual children checked below may not exist.
            _xGrid.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(delegate
            {
                // The caption is added only when the grid has one visual child and the inner panel
                // two levels down has exactly one child. After a caption is added the panel has
                // two children, so later calls from Loaded or Ctrl+Tab do not stack further
                // captions.
                if (VisualTreeHelper.GetChildrenCount(_xGrid) == 1 && VisualTreeHelper.GetChildrenCount(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(_xGrid, 0), 0)) == 1)
                {
                    Grid g = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(_xGrid, 0), 0) as Grid;
                    TextBlock text = new TextBlock();
                    text.FontSize = 25;
                    text.Text = _xGrid.Name;

                    // Spanning every row and column keeps the centred caption across the whole
                    // panel instead of the first cell.
                    if (g.ColumnDefinitions.Count > 0)
                        Grid.SetColumnSpan(text, g.ColumnDefinitions.Count);
                    if (g.RowDefinitions.Count > 0)
                        Grid.SetRowSpan(text, g.RowDefinitions.Count);
                    text.HorizontalAlignment = HorizontalAlignment.Center;
                    text.VerticalAlignment = VerticalAlignment.Center;
                    g.Children.Add(text);
                }
            }));
        }
        /// <summary>
        /// Applies placement, alignment, margin and size to a TextBlock that stands in for a label
        /// on the design surface.
        /// </summary>
        private void CreateLabel(TextBlock label, DataRow rowInformation)
        {
            Grid.SetRow(label, Convert.ToInt32(rowInformation["GridRow"]));
            Grid.SetRowSpan(label, Convert.ToInt32(rowInformation["GridRowSpan"]));
            Grid.SetColumn(label, Convert.ToInt32(rowInformation["GridColumn"]));
            Grid.SetColumnSpan(label, Convert.ToInt32(rowInformation["GridColumnSpan"]));

            switch (rowInformation["HorizontalAlignment"].ToString())
            {
                case "Center":
                    label.HorizontalAlignment = HorizontalAlignment.Center;
                    break;
                case "Left":
                    label.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case "Right":
                    label.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                case "Stretch":
                    label.HorizontalAlignment = HorizontalAlignment.Stretch;
                    break;
            }
            switch (rowInformation["VerticalAlignment"].ToString())
            {
                case "Bottom":
                    label.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case "Center":
                    label.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case "Stretch":
                    label.VerticalAlignment = VerticalAlignment.Stretch;
                    break;
                case "Top":
                    label.VerticalAlignment = VerticalAlignment.Top;
                    break;
            }

            string[] margin = rowInformation["Margin"].ToString().Split(',');
            label.Margin = new Thickness(Convert.ToDouble(margin[0]), Convert.ToDouble(margin[1]), Convert.ToDouble(margin[2]), Convert.ToDouble(margin[3]));

            label.Width = Convert.ToDouble(rowInformation["Width"]);
            label.Height = Convert.ToDouble(rowInformation["Height"]);
        }
        /// <summary>
        /// Applies placement, tab order, alignment, margin and size to the TextBox that stands in
        /// for an input element.
        /// </summary>
        private void CreateTextBox(TextBox textbox, DataRow rowInformation)
        {
            Grid.SetRow(textbox, Convert.ToInt32(rowInformation["GridRow"]));
            Grid.SetRowSpan(textbox, Convert.ToInt32(rowInformation["GridRowSpan"]));
            Grid.SetColumn(textbox, Convert.ToInt32(rowInformation["GridColumn"]));
            Grid.SetColumnSpan(textbox, Convert.ToInt32(rowInformation["GridColumnSpan"]));

            // TabIndex is read as an integer, so the row for an input element must hold a numeric
            // TabIndex.
            textbox.TabIndex = Convert.ToInt32(rowInformation["TabIndex"]);

            switch (rowInformation["HorizontalAlignment"].ToString())
            {
                case "Center":
                    textbox.HorizontalAlignment = HorizontalAlignment.Center;
                    break;
                case "Left":
                    textbox.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case "Right":
                    textbox.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                case "Stretch":
                    textbox.HorizontalAlignment = HorizontalAlignment.Stretch;
                    break;
            }
            switch (rowInformation["VerticalAlignment"].ToString())
            {
                case "Bottom":
                    textbox.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case "Center":
                    textbox.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case "Stretch":
                    textbox.VerticalAlignment = VerticalAlignment.Stretch;
                    break;
                case "Top":
                    textbox.VerticalAlignment = VerticalAlignment.Top;
                    break;
            }

            string[] margin = rowInformation["Margin"].ToString().Split(',');
            textbox.Margin = new Thickness(Convert.ToDouble(margin[0]), Convert.ToDouble(margin[1]), Convert.ToDouble(margin[2]), Convert.ToDouble(margin[3]));

            textbox.Width = Convert.ToDouble(rowInformation["Width"]);
            textbox.Height = Convert.ToDouble(rowInformation["Height"]);
        }
        /// <summary>
        /// Applies placement, tab order, alignment, margin and size to a Button, with the same
        /// value formats as CreateTextBox.
        /// </summary>
        private void CreateButton(Button button, DataRow rowInformation)
        {
            Grid.SetRow(button, Convert.ToInt32(rowInformation["GridRow"]));
            Grid.SetRowSpan(button, Convert.ToInt32(rowInformation["GridRowSpan"]));
            Grid.SetColumn(button, Convert.ToInt32(rowInformation["GridColumn"]));
            Grid.SetColumnSpan(button, Convert.ToInt32(rowInformation["GridColumnSpan"]));

            button.TabIndex = Convert.ToInt32(rowInformation["TabIndex"]);

            switch (rowInformation["HorizontalAlignment"].ToString())
            {
                case "Center":
                    button.HorizontalAlignment = HorizontalAlignment.Center;
                    break;
                case "Left":
                    button.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case "Right":
                    button.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                case "Stretch":
                    button.HorizontalAlignment = HorizontalAlignment.Stretch;
                    break;
            }
            switch (rowInformation["VerticalAlignment"].ToString())
            {
                case "Bottom":
                    button.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case "Center":
                    button.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case "Stretch":
                    button.VerticalAlignment = VerticalAlignment.Stretch;
                    break;
                case "Top":
                    button.VerticalAlignment = VerticalAlignment.Top;
                    break;
            }

            string[] margin = rowInformation["Margin"].ToString().Split(',');
            button.Margin = new Thickness(Convert.ToDouble(margin[0]), Convert.ToDouble(margin[1]), Convert.ToDouble(margin[2]), Convert.ToDouble(margin[3]));

            button.Width = Convert.ToDouble(rowInformation["Width"]);
            button.Height = Convert.ToDouble(rowInformation["Height"]);
        }
        /// <summary>
        /// Applies placement, tab order, alignment, margin and size to a CheckBox, with the same
        /// value formats as CreateTextBox.
        /// </summary>
        private void CreateCheckBox(CheckBox checkbox, DataRow rowInformation)
        {
            Grid.SetRow(checkbox, Convert.ToInt32(rowInformation["GridRow"]));
            Grid.SetRowSpan(checkbox, Convert.ToInt32(rowInformation["GridRowSpan"]));
            Grid.SetColumn(checkbox, Convert.ToInt32(rowInformation["GridColumn"]));
            Grid.SetColumnSpan(checkbox, Convert.ToInt32(rowInformation["GridColumnSpan"]));

            checkbox.TabIndex = Convert.ToInt32(rowInformation["TabIndex"]);

            switch (rowInformation["HorizontalAlignment"].ToString())
            {
                case "Center":
                    checkbox.HorizontalAlignment = HorizontalAlignment.Center;
                    break;
                case "Left":
                    checkbox.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case "Right":
                    checkbox.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                case "Stretch":
                    checkbox.HorizontalAlignment = HorizontalAlignment.Stretch;
                    break;
            }
            switch (rowInformation["VerticalAlignment"].ToString())
            {
                case "Bottom":
                    checkbox.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case "Center":
                    checkbox.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case "Stretch":
                    checkbox.VerticalAlignment = VerticalAlignment.Stretch;
                    break;
                case "Top":
                    checkbox.VerticalAlignment = VerticalAlignment.Top;
                    break;
            }

            string[] margin = rowInformation["Margin"].ToString().Split(',');
            checkbox.Margin = new Thickness(Convert.ToDouble(margin[0]), Convert.ToDouble(margin[1]), Convert.ToDouble(margin[2]), Convert.ToDouble(margin[3]));

            checkbox.Width = Convert.ToDouble(rowInformation["Width"]);
            checkbox.Height = Convert.ToDouble(rowInformation["Height"]);
        }
        /// <summary>
        /// Applies placement, alignment, margin and size to a plain Grid; unlike CreateGridLayout
        /// it sets no row or column definition values.
        /// </summary>
        private void CreateGrid(Grid grid, DataRow rowInformation)
        {
            Grid.SetRow(grid, Convert.ToInt32(rowInformation["GridRow"]));
            Grid.SetRowSpan(grid, Convert.ToInt32(rowInformation["GridRowSpan"]));
            Grid.SetColumn(grid, Convert.ToInt32(rowInformation["GridColumn"]));
            Grid.SetColumnSpan(grid, Convert.ToInt32(rowInformation["GridColumnSpan"]));

            switch (rowInformation["HorizontalAlignment"].ToString())
            {
                case "Center":
                    grid.HorizontalAlignment = HorizontalAlignment.Center;
                    break;
                case "Left":
                    grid.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case "Right":
                    grid.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                case "Stretch":
                    grid.HorizontalAlignment = HorizontalAlignment.Stretch;
                    break;
            }
            switch (rowInformation["VerticalAlignment"].ToString())
            {
                case "Bottom":
                    grid.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case "Center":
                    grid.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case "Stretch":
                    grid.VerticalAlignment = VerticalAlignment.Stretch;
                    break;
                case "Top":
                    grid.VerticalAlignment = VerticalAlignment.Top;
                    break;
            }

            string[] margin = rowInformation["Margin"].ToString().Split(',');
            grid.Margin = new Thickness(Convert.ToDouble(margin[0]), Convert.ToDouble(margin[1]), Convert.ToDouble(margin[2]), Convert.ToDouble(margin[3]));

            grid.Width = Convert.ToDouble(rowInformation["Width"]);
            grid.Height = Convert.ToDouble(rowInformation["Height"]);
        }
        /// <summary>
        /// Applies placement, alignment, margin and size to a DragDropBasicGridView, with the same
        /// value formats as CreateGrid.
        /// </summary>
        private void CreateDragDropBasicGridView(DragDropBasicGridView grid, DataRow rowInformation)
        {
            Grid.SetRow(grid, Convert.ToInt32(rowInformation["GridRow"]));
            Grid.SetRowSpan(grid, Convert.ToInt32(rowInformation["GridRowSpan"]));
            Grid.SetColumn(grid, Convert.ToInt32(rowInformation["GridColumn"]));
            Grid.SetColumnSpan(grid, Convert.ToInt32(rowInformation["GridColumnSpan"]));

            switch (rowInformation["HorizontalAlignment"].ToString())
            {
                case "Center":
                    grid.HorizontalAlignment = HorizontalAlignment.Center;
                    break;
                case "Left":
                    grid.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case "Right":
                    grid.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                case "Stretch":
                    grid.HorizontalAlignment = HorizontalAlignment.Stretch;
                    break;
            }
            switch (rowInformation["VerticalAlignment"].ToString())
            {
                case "Bottom":
                    grid.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case "Center":
                    grid.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case "Stretch":
                    grid.VerticalAlignment = VerticalAlignment.Stretch;
                    break;
                case "Top":
                    grid.VerticalAlignment = VerticalAlignment.Top;
                    break;
            }

            string[] margin = rowInformation["Margin"].ToString().Split(',');
            grid.Margin = new Thickness(Convert.ToDouble(margin[0]), Convert.ToDouble(margin[1]), Convert.ToDouble(margin[2]), Convert.ToDouble(margin[3]));

            grid.Width = Convert.ToDouble(rowInformation["Width"]);
            grid.Height = Convert.ToDouble(rowInformation["Height"]);
        }

        /// <summary>
        /// Builds every control whose ParentName equals parentName and attaches it to parentLayout,
        /// recursing into containers with their own Name as the next parent. Each row is created,
        /// configured, given a selection handler and, where allowed, registered with the drag
        /// helper. Children are built before their container is attached. An exception stops the
        /// remaining rows of this level and is shown in a message box.
        /// </summary>
        private void CreateUI(DataSet ds, string parentName, UIElement parentLayout)
        {
            try
            {
                // The filter is an exact match on ParentName, so the root call with "" picks the
                // top-level rows. A name containing a single quote breaks the filter expression
                // and throws.
                DataRow[] dtSource = ds.Tables[0].Select("ParentName = '" + parentName + "'");
                foreach (DataRow rowInformation in dtSource)
                {
                    // Exactly one of these is set per row, chosen by Type; the Add region below
                    // finds the non-null one and attaches it, and a row with an unknown Type
                    // produces nothing.
                    GridLayout grid = null;
                    GroupBox group = null;
                    StackPanel stack = null;
                    XamTabControl tabcontrol = null;
                    TabItemEx tabitem = null;
                    XamDataGrid datagrid = null;
                    TextBlock label = null;
                    TextBox textbox = null;
                    Button button = null;
                    CheckBox checkbox = null;
                    Grid _grid = null;
                    DragDropBasicGridView _dragDropBasicGridView = null;

                    #region Factory
                    // ShowGridLines is turned on so the cell boundaries are visible while
                    // designing.
                    if (rowInformation["Type"].ToString().Equals("GridLayout"))
                    {
                        grid = new GridLayout();
                        grid.ShowGridLines = true;
                        grid.Name = rowInformation["Name"].ToString();
                        CreateGridLayout(grid, rowInformation);

                        // A nearly transparent rectangle spanning every cell gives the layout a
                        // surface that receives clicks in empty cells, so clicking the grid
                        // background selects the layout itself.
                        System.Windows.Shapes.Rectangle rt = new System.Windows.Shapes.Rectangle();
                        rt.Fill = Brushes.Gray;
                        rt.Opacity = 0.1;
                        Grid.SetRowSpan(rt, Convert.ToInt32(rowInformation["RowCount"]));
                        Grid.SetColumnSpan(rt, Convert.ToInt32(rowInformation["ColumnCount"]));
                        grid.Children.Add(rt);

                        // Selecting a control filters the shared DefaultView down to its row and
                        // shows that view in the property panel.
                        rt.MouseLeftButtonDown += (s, e) =>
                        {
                            ds.Tables[0].DefaultView.RowFilter = "Name = '" + ((s as System.Windows.Shapes.Rectangle).Parent as GridLayout).Name + "'";
                            // DataContext is cleared first because the same DefaultView object is
                            // assigned again; without the null step the value would not change and
                            // GrdProperty_DataContextChanged would not run.
                            GrdProperty.DataContext = null;
                            GrdProperty.DataContext = ds.Tables[0].DefaultView;
                            // Marking the click handled keeps it from bubbling to an enclosing
                            // container, whose own handler would otherwise select the parent
                            // instead.
                            e.Handled = true;
                        };

                        // Registering the name makes this layout a valid drop target and a choice
                        // in the parent list.
                        lstLayout.Add(grid.Name);

                        // Top-level containers and containers inside a GroupBox are not made
                        // draggable; every other container is, with its current parent as drop
                        // target.
                        if (!parentName.Equals("") && !(parentLayout is GroupBox))
                        {
                            DragDropHelper.SetAdornerLayer(grid, "adornerLayer");
                            DragDropHelper.SetDragDropControl(grid, new AdornerControl());
                            DragDropHelper.SetDropTarget(grid, (parentLayout as FrameworkElement).Name);
                            DragDropHelper.SetIsDragSource(grid, true);
                        }
                        // Recursion builds this container's children before the container itself
                        // is attached below.
                        CreateUI(ds, grid.Name, grid);
                    }
                    // A GroupBox is not added to lstLayout, so it never accepts drops even though
                    // it can hold content through CreateUI.
                    if (rowInformation["Type"].ToString().Equals("GroupBox"))
                    {
                        group = new GroupBox();
                        group.Name = rowInformation["Name"].ToString();
                        CreateGroupBox(group, rowInformation);
                        group.Background = Brushes.Gray;

                        group.MouseLeftButtonDown += (s, e) =>
                        {
                            ds.Tables[0].DefaultView.RowFilter = "Name = '" + (s as GroupBox).Name + "'";
                            GrdProperty.DataContext = null;
                            GrdProperty.DataContext = ds.Tables[0].DefaultView;
                            e.Handled = true;
                        };

                        if (!parentName.Equals("") && !(parentLayout is GroupBox))
                        {
                            DragDropHelper.SetAdornerLayer(group, "adornerLayer");
                            DragDropHelper.SetDragDropControl(group, new AdornerControl());
                            DragDropHelper.SetDropTarget(group, (parentLayout as FrameworkElement).Name);
                            DragDropHelper.SetIsDragSource(group, true);
                        }
                        CreateUI(ds, group.Name, group);
                    }
                    // StackPanels are selected by a click on their gray background and, like the
                    // grid types, are added to lstLayout as drop targets.
                    if (rowInformation["Type"].ToString().Equals("StackPanel"))
                    {
                        stack = new StackPanel();
                        stack.Name = rowInformation["Name"].ToString();
                        CreateStackPanel(stack, rowInformation);
                        stack.Background = Brushes.Gray;

                        stack.MouseLeftButtonDown += (s, e) =>
                        {
                            ds.Tables[0].DefaultView.RowFilter = "Name = '" + (s as StackPanel).Name + "'";
                            GrdProperty.DataContext = null;
                            GrdProperty.DataContext = ds.Tables[0].DefaultView;
                            e.Handled = true;
                        };

                        if (!parentName.Equals("") && !(parentLayout is GroupBox))
                        {
                            DragDropHelper.SetAdornerLayer(stack, "adornerLayer");
                            DragDropHelper.SetDragDropControl(stack, new AdornerControl());
                            DragDropHelper.SetDropTarget(stack, (parentLayout as FrameworkElement).Name);
                            DragDropHelper.SetIsDragSource(stack, true);
                        }
                        lstLayout.Add(stack.Name);
                        CreateUI(ds, stack.Name, stack);
                    }
                    // A tab control gets no selection handler or drag registration; its children
                    // are the tab items built by the recursive call.
                    if (rowInformation["Type"].ToString().Equals("TabControl"))
                    {
                        tabcontrol = new XamTabControl();
                        tabcontrol.Name = rowInformation["Name"].ToString();
                        CreateTabControl(tabcontrol, rowInformation);
                        CreateUI(ds, tabcontrol.Name, tabcontrol);
                    }
                    // The tab's header shows its Name, so the designer can tell tabs apart without
                    // a separate caption column.
                    if (rowInformation["Type"].ToString().Equals("TabItemEx"))
                    {
                        tabitem = new TabItemEx();
                        tabitem.Name = rowInformation["Name"].ToString();
                        tabitem.Header = rowInformation["Name"].ToString();

                        // Ctrl+Tab on a tab cycles which of its data grids is visible, which
                        // allows stacked grids in one tab to be designed one at a time.
                        tabitem.PreviewKeyDown += (s, e) =>
                        {
                            if (Keyboard.IsKeyDown(Key.Tab) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                            {
                                TabItemEx _tab = s as TabItemEx;
                                //get datagrid in TabItemEx
                                IEnumerable<XamDataGrid> _xGrid = from x in refDataGridTabItem.Where(x => x.Value.Equals(_tab.Name)) select x.Key;
                                // rr becomes the index after the first visible grid, wrapping to
                                // 0. With three grids and grid 1 visible rr is 2; with grid 2
                                // visible it is 0; with none visible it stays -1 and every grid
                                // ends up hidden. Order follows the enumeration of
                                // refDataGridTabItem.
                                int rr = -1;
                                for (int i = 0; i < _xGrid.Count(); i++)
                                {
                                    XamDataGrid grid_tab = _xGrid.ElementAt(i);
                                    if (grid_tab.Visibility == Visibility.Visible)
                                    {
                                        if (i == _xGrid.Count() - 1) rr = 0;
                                        else rr = i + 1;
                                        break;
                                    }
                                }
                                // Exactly one grid, the one at rr, is made visible and gets its
                                // caption; the others are set to Hidden, which keeps their layout
                                // space.
                                for (int i = 0; i < _xGrid.Count(); i++)
                                {
                                    XamDataGrid grid_tab = _xGrid.ElementAt(i);
                                    if (i == rr)
                                    {
                                        grid_tab.Visibility = Visibility.Visible;
                                        AddTextToXamDataGrid(grid_tab);
                                    }
                                    else
                                    {
                                        grid_tab.Visibility = Visibility.Hidden;
                                    }
                                }
                                // Handling the key stops other handlers from also acting on
                                // Ctrl+Tab.
                                e.Handled = true;
                            }
                        };
                        CreateTabItem(tabitem, rowInformation);
                        DragDropHelper.SetAdornerLayer(tabitem, "adornerLayer");
                        DragDropHelper.SetDragDropControl(tabitem, new AdornerControl());
                        // Tab items are always made draggable with the tab control as drop target,
                        // since a tab item is only ever built under a tab control.
                        DragDropHelper.SetDropTarget(tabitem, (parentLayout as FrameworkElement).Name);
                        DragDropHelper.SetIsDragSource(tabitem, true);
                        CreateUI(ds, tabitem.Name, tabitem);
                    }
                    // Data grids get no selection handler; they are tracked in lstDataGridView so
                    // that Save and the Ctrl+Tab map can reach them.
                    if (rowInformation["Type"].ToString().Equals("DataGridView"))
                    {
                        datagrid = new XamDataGrid();
                        datagrid.Name = rowInformation["Name"].ToString();
                        CreateDataGridView(datagrid, rowInformation);
                        lstDataGridView.Add(datagrid);
                        DragDropHelper.SetAdornerLayer(datagrid, "adornerLayer");
                        DragDropHelper.SetDragDropControl(datagrid, new AdornerControl());
                        DragDropHelper.SetDropTarget(datagrid, (parentLayout as FrameworkElement).Name);
                        DragDropHelper.SetIsDragSource(datagrid, true);
                    }
                    // The label shows its own Name as text so it is identifiable on the design
                    // surface.
                    if (rowInformation["Type"].ToString().Equals("Label"))
                    {
                        label = new TextBlock();
                        label.Name = rowInformation["Name"].ToString();
                        label.Text = label.Name;
                        CreateLabel(label, rowInformation);

                        DragDropHelper.SetAdornerLayer(label, "adornerLayer");
                        DragDropHelper.SetDragDropControl(label, new AdornerControl());
                        DragDropHelper.SetDropTarget(label, (parentLayout as FrameworkElement).Name);
                        DragDropHelper.SetIsDragSource(label, true);

                        label.MouseLeftButtonDown += (s, e) =>
                        {
                            ds.Tables[0].DefaultView.RowFilter = "Name = '" + (s as TextBlock).Name + "'";
                            GrdProperty.DataContext = null;
                            GrdProperty.DataContext = ds.Tables[0].DefaultView;
                            e.Handled = true;
                        };
                    }
                    // The text box is read-only and shows its Name, so typing cannot change what
                    // is displayed on the surface.
                    if (rowInformation["Type"].ToString().Equals("InputElement"))
                    {
                        textbox = new TextBox();
                        textbox.Name = rowInformation["Name"].ToString();
                        textbox.Text = textbox.Name;
                        textbox.IsReadOnly = true;
                        CreateTextBox(textbox, rowInformation);

                        DragDropHelper.SetAdornerLayer(textbox, "adornerLayer");
                        DragDropHelper.SetDragDropControl(textbox, new AdornerControl());
                        DragDropHelper.SetDropTarget(textbox, (parentLayout as FrameworkElement).Name);
                        DragDropHelper.SetIsDragSource(textbox, true);

                        // Input controls are selected on focus rather than on click; the event is
                        // not marked handled, and the filter-and-reset sequence is the same as for
                        // containers.
                        textbox.GotFocus += (s, e) =>
                        {
                            ds.Tables[0].DefaultView.RowFilter = "Name = '" + (s as TextBox).Name + "'";
                            GrdProperty.DataContext = null;
                            GrdProperty.DataContext = ds.Tables[0].DefaultView;
                        };
                    }
                    // The button's caption is its Name, and it is selected when it receives focus.
                    if (rowInformation["Type"].ToString().Equals("Button"))
                    {
                        button = new Button();
                        button.Name = rowInformation["Name"].ToString();
                        button.Content = button.Name;
                        CreateButton(button, rowInformation);

                        DragDropHelper.SetAdornerLayer(button, "adornerLayer");
                        DragDropHelper.SetDragDropControl(button, new AdornerControl());
                        DragDropHelper.SetDropTarget(button, (parentLayout as FrameworkElement).Name);
                        DragDropHelper.SetIsDragSource(button, true);

                        button.GotFocus += (s, e) =>
                        {
                            ds.Tables[0].DefaultView.RowFilter = "Name = '" + (s as Button).Name + "'";
                            GrdProperty.DataContext = null;
                            GrdProperty.DataContext = ds.Tables[0].DefaultView;
                        };
                    }
                    // The check box's caption is its Name, and it is selected when it receives
                    // focus.
                    if (rowInformation["Type"].ToString().Equals("CheckBox"))
                    {
                        checkbox = new CheckBox();
                        checkbox.Name = rowInformation["Name"].ToString();
                        checkbox.Content = checkbox.Name;
                        CreateCheckBox(checkbox, rowInformation);

                        DragDropHelper.SetAdornerLayer(checkbox, "adornerLayer");
                        DragDropHelper.SetDragDropControl(checkbox, new AdornerControl());
                        DragDropHelper.SetDropTarget(checkbox, (parentLayout as FrameworkElement).Name);
                        DragDropHelper.SetIsDragSource(checkbox, true);
                        checkbox.GotFocus += (s, e) =>
                        {
                            ds.Tables[0].DefaultView.RowFilter = "Name = '" + (s as CheckBox).Name + "'";
                            GrdProperty.DataContext = null;
                            GrdProperty.DataContext = ds.Tables[0].DefaultView;
                        };
                    }
                    // Plain Grid containers show grid lines and a faint click surface like
                    // GridLayout, and are registered as drop targets.
                    if (rowInformation["Type"].ToString().Equals("Grid"))
                    {
                        _grid = new Grid();
                        _grid.ShowGridLines = true;
                        _grid.Name = rowInformation["Name"].ToString();
                        CreateGrid(_grid, rowInformation);

                        System.Windows.Shapes.Rectangle rt = new System.Windows.Shapes.Rectangle();
                        rt.Fill = Brushes.Gray;
                        rt.Opacity = 0.1;
                        // No span is set on this rectangle, so it occupies only the first cell of
                        // the grid.
                        _grid.Children.Add(rt);

                        rt.MouseLeftButtonDown += (s, e) =>
                        {
                            ds.Tables[0].DefaultView.RowFilter = "Name = '" + ((s as System.Windows.Shapes.Rectangle).Parent as Grid).Name + "'";
                            GrdProperty.DataContext = null;
                            GrdProperty.DataContext = ds.Tables[0].DefaultView;
                            e.Handled = true;
                        };

                        lstLayout.Add(_grid.Name);

                        if (!parentName.Equals("") && !(parentLayout is GroupBox))
                        {
                            DragDropHelper.SetAdornerLayer(_grid, "adornerLayer");
                            DragDropHelper.SetDragDropControl(_grid, new AdornerControl());
                            DragDropHelper.SetDropTarget(_grid, (parentLayout as FrameworkElement).Name);
                            DragDropHelper.SetIsDragSource(_grid, true);
                        }
                        CreateUI(ds, _grid.Name, _grid);
                    }
                    // DragDropBasicGridView is handled like the plain Grid: grid lines, a faint
                    // click surface in the first cell, drop-target registration and recursion into
                    // its children.
                    if (rowInformation["Type"].ToString().Equals("DragDropBasicGridView"))
                    {
                        _dragDropBasicGridView = new DragDropBasicGridView();
                        _dragDropBasicGridView.ShowGridLines = true;
                        _dragDropBasicGridView.Name = rowInformation["Name"].ToString();
                        CreateDragDropBasicGridView(_dragDropBasicGridView, rowInformation);

                        System.Windows.Shapes.Rectangle rt = new System.Windows.Shapes.Rectangle();
                        rt.Fill = Brushes.Gray;
                        rt.Opacity = 0.1;
                        _dragDropBasicGridView.Children.Add(rt);

                        rt.MouseLeftButtonDown += (s, e) =>
                        {
                            ds.Tables[0].DefaultView.RowFilter = "Name = '" + ((s as System.Windows.Shapes.Rectangle).Parent as Grid).Name + "'";
                            GrdProperty.DataContext = null;
                            GrdProperty.DataContext = ds.Tables[0].DefaultView;
                            e.Handled = true;
                        };

                        lstLayout.Add(_dragDropBasicGridView.Name);

                        if (!parentName.Equals("") && !(parentLayout is GroupBox))
                        {
                            DragDropHelper.SetAdornerLayer(_dragDropBasicGridView, "adornerLayer");
                            DragDropHelper.SetDragDropControl(_dragDropBasicGridView, new AdornerControl());
                            DragDropHelper.SetDropTarget(_dragDropBasicGridView, (parentLayout as FrameworkElement).Name);
                            DragDropHelper.SetIsDragSource(_dragDropBasicGridView, true);
                        }
                        CreateUI(ds, _dragDropBasicGridView.Name, _dragDropBasicGridView);
                    }

                    #endregion

                    #region Add
                    // Attaches the single created control to parentLayout according to the
                    // parent's type. Content-based parents (Form, GroupBox, TabItemEx) hold one
                    // child, so a later sibling replaces an earlier one. Panel parents append.
                    // Types not listed for a parent are not attached at all.
                    if (parentLayout is Form)
                    {
                        Form parent = parentLayout as Form;
                        // Only containers can be the window content; a top-level label, input,
                        // button, check box or data grid row is created but never shown.
                        if (grid != null) parent.Content = grid;
                        else if (_grid != null) parent.Content = _grid;
                        else if (_dragDropBasicGridView != null) parent.Content = _dragDropBasicGridView;
                        else if (group != null) parent.Content = group;
                        else if (stack != null) parent.Content = stack;
                        else if (tabcontrol != null) parent.Content = tabcontrol;
                    }
                    else if (parentLayout is Canvas)
                    {
                        Canvas parent = parentLayout as Canvas;
                        if (grid != null) parent.Children.Add(grid);
                        else if (_grid != null) parent.Children.Add(_grid);
                        else if (_dragDropBasicGridView != null) parent.Children.Add(_dragDropBasicGridView);
                        else if (group != null) parent.Children.Add(group);
                        else if (stack != null) parent.Children.Add(stack);
                        else if (tabcontrol != null) parent.Children.Add(tabcontrol);
                        else if (label != null) parent.Children.Add(label);
                        else if (textbox != null) parent.Children.Add(textbox);
                        else if (button != null) parent.Children.Add(button);
                        else if (checkbox != null) parent.Children.Add(checkbox);
                        else if (datagrid != null) parent.Children.Add(datagrid);
                    }
                    else if (parentLayout is GridLayout)
                    {
                        GridLayout parent = parentLayout as GridLayout;
                        if (grid != null) parent.Children.Add(grid);
                        else if (_grid != null) parent.Children.Add(_grid);
                        else if (_dragDropBasicGridView != null) parent.Children.Add(_dragDropBasicGridView);
                        else if (group != null) parent.Children.Add(group);
                        else if (stack != null) parent.Children.Add(stack);
                        else if (tabcontrol != null) parent.Children.Add(tabcontrol);
                        else if (label != null) parent.Children.Add(label);
                        else if (textbox != null) parent.Children.Add(textbox);
                        else if (button != null) parent.Children.Add(button);
                        else if (checkbox != null) parent.Children.Add(checkbox);
                        else if (datagrid != null) parent.Children.Add(datagrid);
                    }
                    else if (parentLayout is GroupBox)
                    {
                        // A GroupBox accepts containers and data grids but not labels, inputs,
                        // buttons or check boxes.
                        GroupBox parent = parentLayout as GroupBox;
                        if (grid != null) parent.Content = grid;
                        else if (_grid != null) parent.Content = _grid;
                        else if (_dragDropBasicGridView != null) parent.Content = _dragDropBasicGridView;
                        else if (group != null) parent.Content = group;
                        else if (stack != null) parent.Content = stack;
                        else if (tabcontrol != null) parent.Content = tabcontrol;
                        else if (datagrid != null) parent.Content = datagrid;
                    }
                    else if (parentLayout is StackPanel)
                    {
                        StackPanel parent = parentLayout as StackPanel;
                        if (grid != null) parent.Children.Add(grid);
                        else if (_grid != null) parent.Children.Add(_grid);
                        else if (_dragDropBasicGridView != null) parent.Children.Add(_dragDropBasicGridView);
                        else if (group != null) parent.Children.Add(group);
                        else if (stack != null) parent.Children.Add(stack);
                        else if (tabcontrol != null) parent.Children.Add(tabcontrol);
                        else if (label != null) parent.Children.Add(label);
                        else if (textbox != null) parent.Children.Add(textbox);
                        else if (button != null) parent.Children.Add(button);
                        else if (checkbox != null) parent.Children.Add(checkbox);
                        else if (datagrid != null) parent.Children.Add(datagrid);
                    }
                    else if (parentLayout is XamTabControl)
                    {
                        // A tab control accepts only tab items; any other child row under it is
                        // created but not attached.
                        XamTabControl parent = parentLayout as XamTabControl;
                        if (tabitem != null) parent.Items.Add(tabitem);
                    }
                    else if (parentLayout is TabItemEx)
                    {
                        // A tab item accepts every control type as its single Content.
                        TabItemEx parent = parentLayout as TabItemEx;
                        if (grid != null) parent.Content = grid;
                        else if (_grid != null) parent.Content = _grid;
                        else if (_dragDropBasicGridView != null) parent.Content = _dragDropBasicGridView;
                        else if (group != null) parent.Content = group;
                        else if (stack != null) parent.Content = stack;
                        else if (tabcontrol != null) parent.Content = tabcontrol;
                        else if (label != null) parent.Content = label;
                        else if (textbox != null) parent.Content = textbox;
                        else if (button != null) parent.Content = button;
                        else if (checkbox != null) parent.Content = checkbox;
                        else if (datagrid != null) parent.Content = datagrid;
                    }
                    else if (parentLayout is DragDropBasicGridView)
                    {
                        DragDropBasicGridView parent = parentLayout as DragDropBasicGridView;
                        if (grid != null) parent.Children.Add(grid);
                        else if (_grid != null) parent.Children.Add(_grid);
                        else if (_dragDropBasicGridView != null) parent.Children.Add(_dragDropBasicGridView);
                        else if (group != null) parent.Children.Add(group);
                        else if (stack != null) parent.Children.Add(stack);
                        else if (tabcontrol != null) parent.Children.Add(tabcontrol);
                        else if (label != null) parent.Children.Add(label);
                        else if (textbox != null) parent.Children.Add(textbox);
                        else if (button != null) parent.Children.Add(button);
                        else if (checkbox != null) parent.Children.Add(checkbox);
                        else if (datagrid != null) parent.Children.Add(datagrid);
                    }
                    else if (parentLayout is Grid)
                    {
                        Grid parent = parentLayout as Grid;
                        if (grid != null) parent.Children.Add(grid);
                        else if (_grid != null) parent.Children.Add(_grid);
                        else if (_dragDropBasicGridView != null) parent.Children.Add(_dragDropBasicGridView);
                        else if (group != null) parent.Children.Add(group);
                        else if (stack != null) parent.Children.Add(stack);
                        else if (tabcontrol != null) parent.Children.Add(tabcontrol);
                        else if (label != null) parent.Children.Add(label);
                        else if (textbox != null) parent.Children.Add(textbox);
                        else if (button != null) parent.Children.Add(button);
                        else if (checkbox != null) parent.Children.Add(checkbox);
                        else if (datagrid != null) parent.Children.Add(datagrid);
                    }
                    #endregion
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Shows the property sub-panel that fits the selected control's Type: grid settings for
        /// the grid containers, stack settings for StackPanel, and input settings for labels,
        /// inputs, buttons and check boxes. Other types show none of them.
        /// </summary>
        private void GrdProperty_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (GrdProperty.DataContext != null)
            {
                if (GrdProperty.DataContext is DataView)
                {
                    DataView dv = (GrdProperty.DataContext as DataView);
                    // An empty view, for instance after a filter that matched no row, returns
                    // before the panels are touched, so the previous panel stays visible.
                    if (dv.Count == 0) return;
                    string type = dv[0]["Type"].ToString();

                    // All three panels are hidden first so at most one is visible after the
                    // switch.
                    GrdFeatureGridInfo.Visibility = Visibility.Hidden;
                    GrdFeatureStackInfo.Visibility = Visibility.Hidden;
                    GrdFeatureInputInfo.Visibility = Visibility.Hidden;
                    switch (type)
                    {
                        case "GridLayout":
                        case "Grid":
                        case "DragDropBasicGridView":
                            GrdFeatureGridInfo.Visibility = Visibility.Visible;
                            break;
                        case "StackPanel":
                            GrdFeatureStackInfo.Visibility = Visibility.Visible;
                            break;
                        case "Label":
                        case "InputElement":
                        case "Button":
                        case "CheckBox":
                            GrdFeatureInputInfo.Visibility = Visibility.Visible;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Offers to save on close and then restores the culture captured in the constructor; the
        /// close itself is never cancelled.
        /// </summary>
        private void frmDesign_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Save(true);
            // Restored after Save, so the en-US culture still applies while Save formats field
            // widths.
            System.Threading.Thread.CurrentThread.CurrentCulture = culInfo;
        }
        /// <summary>
        /// Collects pending changes and, after confirmation when closing, passes them to
        /// FrmSaveTemplate. First each data grid's column settings are written back into its
        /// StringBrowse in a reduced form. Then rows that differ from the baseline are gathered,
        /// written to XML, stripped down to changed elements and offered for saving. isClosing only
        /// decides whether the user is asked first.
        /// </summary>
        private void Save(bool isClosing)
        {
            bool isSave = false;
            foreach (XamDataGrid grd in lstDataGridView)
            {
                // One slot per field, filled by the field's current visual position, so the array
                // reflects any column reordering done in the designer.
                string[] columnarray = new string[grd.FieldLayouts[0].Fields.Count];
                foreach (Field FD in grd.FieldLayouts[0].Fields)
                {
                    string fieldsetting = "";
                    fieldsetting += FD.Name + ":";
                    fieldsetting += FD.Width.ToString();
                    if (FD.FixedLocation == FixedFieldLocation.FixedToNearEdge) fieldsetting += ":FL";
                    fieldsetting += ":" + FD.Tag;
                    // Each slot is rebuilt as name, ":" and width, then ":FL" if fixed, then ":"
                    // and the Tag, which is empty when Tag is null.
                    columnarray[FD.ActualPosition.Column] = fieldsetting;
                }
                // The baseline StringBrowse for this grid is split the same way; the grid's Name
                // must match a baseline row, otherwise indexing [0] throws.
                string[] orgcolumnarray = _dsSource.Tables[0].Select("Name = '" + grd.Name + "'")[0]["StringBrowse"].ToString().Split(';');
                string[] finalcolumnarray = new string[columnarray.Length];
                // Positions whose setting matches the baseline become empty strings. Example:
                // three columns where only the second changed give ";Code:150:;" once joined, so
                // only changed positions carry data.
                for (int i = 0; i < columnarray.Length; i++)
                {
                    if (columnarray[i] != orgcolumnarray[i])
                        finalcolumnarray[i] = columnarray[i];
                    else
                        finalcolumnarray[i] = "";
                }
                // The reduced string replaces StringBrowse in the working row; this write fires
                // ColumnChanged, and the handler ignores DataGridView rows.
                _dsCurrent.Tables[0].Select("Name = '" + grd.Name + "'")[0]["StringBrowse"] = string.Join(";", finalcolumnarray);
            }

            //get data row modify
            var lstDataRowModify = from tbSource in _dsSource.Tables[0].AsEnumerable()
                                   join tbCurrent in _dsCurrent.Tables[0].AsEnumerable()
                                   on (string)tbSource["Name"] equals (string)tbCurrent["Name"]
                                   select new { tbSource = tbSource, tbCurrent = tbCurrent }
                                        into a
                                   where (!(a.tbSource["ParentName"].ToString().Equals(a.tbCurrent["ParentName"].ToString()) &&
                                   a.tbSource["RowCount"].ToString().Equals(a.tbCurrent["RowCount"].ToString()) &&
                                   a.tbSource["RowHeights"].ToString().Equals(a.tbCurrent["RowHeights"].ToString()) &&
                                   a.tbSource["HeightPerRow"].ToString().Equals(a.tbCurrent["HeightPerRow"].ToString()) &&
                                   a.tbSource["ColumnCount"].ToString().Equals(a.tbCurrent["ColumnCount"].ToString()) &&
                                   a.tbSource["ColumnWidths"].ToString().Equals(a.tbCurrent["ColumnWidths"].ToString()) &&
                                   a.tbSource["WidthPerColumn"].ToString().Equals(a.tbCurrent["WidthPerColumn"].ToString()) &&
                                   a.tbSource["GridRow"].ToString().Equals(a.tbCurrent["GridRow"].ToString()) &&
                                   a.tbSource["GridRowSpan"].ToString().Equals(a.tbCurrent["GridRowSpan"].ToString()) &&
                                   a.tbSource["GridColumn"].ToString().Equals(a.tbCurrent["GridColumn"].ToString()) &&
                                   a.tbSource["GridColumnSpan"].ToString().Equals(a.tbCurrent["GridColumnSpan"].ToString()) &&
                                   a.tbSource["Orientation"].ToString().Equals(a.tbCurrent["Orientation"].ToString()) &&
                                   a.tbSource["TabIndex"].ToString().Equals(a.tbCurrent["TabIndex"].ToString()) &&
                                   a.tbSource["HorizontalAlignment"].ToString().Equals(a.tbCurrent["HorizontalAlignment"].ToString()) &&
                                   a.tbSource["VerticalAlignment"].ToString().Equals(a.tbCurrent["VerticalAlignment"].ToString()) &&
                                   a.tbSource["Margin"].ToString().Equals(a.tbCurrent["Margin"].ToString()) &&
                                   a.tbSource["Width"].ToString().Equals(a.tbCurrent["Width"].ToString()) &&
                                   a.tbSource["Height"].ToString().Equals(a.tbCurrent["Height"].ToString()) &&
                                   a.tbSource["Visibility"].ToString().Equals(a.tbCurrent["Visibility"].ToString())) ||
                                   !(a.tbSource["StringBrowse"].ToString().Equals(a.tbCurrent["StringBrowse"].ToString()))
                                   )
                                   select a.tbCurrent;

            // The query above joins baseline and working rows by Name and keeps working rows where
            // any layout column or StringBrowse differs as text. No rows means nothing to save,
            // and no prompt is shown.
            if (lstDataRowModify.Count() > 0)
            {
                // When closing, the user is asked; with Ctrl+S the save goes ahead without a
                // question.
                if (isClosing)
                {
                    if (MessageBox.Show("Do you want to save?", "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                        isSave = true;
                }
                else
                    isSave = true;

                if (isSave)
                {
                    //binding data row modify to dataset
                    DataSet dsResult = _dsSource.Clone();
                    // Clone copies only the schema, and each row is added from its ItemArray
                    // because a DataRow cannot belong to two tables at once.
                    foreach (DataRow itm in lstDataRowModify)
                    {
                        dsResult.Tables[0].Rows.Add(itm.ItemArray);
                    }

                    //get temp folder path
                    string path = System.IO.Path.GetTempPath();
                    //write file local
                    dsResult.WriteXml(path + "\\Fa11_tmp_changed.xml");

                    // The changed rows just written are compared element by element with
                    // Fa11_tmp.xml in the temp folder, which must already exist there;
                    // XDocument.Load throws if it does not.
                    XDocument xObjectA = XDocument.Load(path + "\\Fa11_tmp_changed.xml");
                    XDocument xObjectB = XDocument.Load(path + "\\Fa11_tmp.xml");
                    // Each Object element corresponds to one changed row, and its child elements
                    // are the row's columns.
                    for (int i = 0; i < xObjectA.Descendants("Object").Count(); i++)
                    {
                        var _objA = xObjectA.Descendants("Object").ElementAt(i);

                        // First throws if Fa11_tmp.xml has no Object with the same Name, so every
                        // changed row must have a counterpart there.
                        var _objB = xObjectB.Descendants("Object").Where(b => b.Element("Name").Value == _objA.Element("Name").Value).First();

                        var elements = _objA.Elements().ToArray();
                        foreach (var element in elements)
                        {
                            // Elements equal to the counterpart are removed, but Type and Name are
                            // always kept so the object stays identifiable. The ToArray snapshot
                            // lets elements be removed while iterating, and each element name must
                            // also exist under the counterpart.
                            if (element.Value == _objB.Element(element.Name).Value)
                            {
                                if (element.Name != "Type" && element.Name != "Name")
                                    element.Remove();
                            }
                        }
                    }
                    // The file now holds, for each changed object, only its Type, Name and the
                    // elements whose values differ.
                    xObjectA.Save(path + "\\Fa11_tmp_changed.xml");

                    // FrmSaveTemplate receives the reduced file; the baseline is replaced only
                    // when its dialog returns true, so a cancelled save is offered again next
                    // time.
                    FrmSaveTemplate frm = new FrmSaveTemplate(StartupBase.SysObj, _languageID, path + "\\Fa11_tmp_changed.xml");
                    if (frm.ShowDialog() == true)
                    {
                        // The working rows become the new baseline, so a later save compares
                        // against what was just saved.
                        _dsSource = _dsCurrent.Copy();
                    }
                }
            }
        }

        /// <summary>
        /// Ctrl+S saves without asking; the keys are read from the keyboard state, so Ctrl must be
        /// held while S is down.
        /// </summary>
        private void frmDesign_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.S) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                Save(false);
        }

        /// <summary>
        /// Drops references to the datasets, lists and maps once the window has closed, then forces
        /// a collection.
        /// </summary>
        private void frmDesign_Closed(object sender, EventArgs e)
        {
            _dsSource = null;
            _dsCurrent = null;

            lstLayout = new ArrayList();
            lstHorizontalAlignment = new ArrayList();
            lstVerticalAlignment = new ArrayList();
            lstVisibility = new ArrayList();
            lstOrientation = new ArrayList();

            lstDataGridView = new ArrayList();
            culInfo = null;
            refDataGridTabItem.Clear();
            refDataGridTabItem = null;

            // The second Collect reclaims objects whose finalizers ran during
            // WaitForPendingFinalizers.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        #endregion

        #endregion
    }
}
