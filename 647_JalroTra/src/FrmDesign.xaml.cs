/*
 * Builds an editable WPF preview of a form layout stored in the first table of a DataSet and keeps
 * the table and the preview in step. Each row describes one control by Type, Name and ParentName,
 * plus its layout columns. CreateUI walks the table from the root rows down through ParentName,
 * creating each control, applying its row through the matching Create method and wiring selection
 * and drag-and-drop. A click puts the control's row into the property panel GrdProperty. Panel
 * edits raise ColumnChanged, which reapplies or moves the control, and drops write the new cell
 * and parent back to the row. Save diffs the working copy against an untouched baseline and writes
 * only the changed rows and fields to a temporary XML file for a save dialog, while the thread
 * culture stays en-US until closing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Linq;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using JalroTra.ControlLib;

namespace JalroTra;

/// <summary>
/// Interaction logic for frmDesign.xaml
/// </summary>
public partial class FrmDesign : Form
{
    /// <summary>
    /// Culture of the UI thread before construction. frmDesign_Closing puts it back after Save has
    /// run, so every parse and format in between uses en-US.
    /// </summary>
    CultureInfo culInfo;
    /// <summary>
    /// Names of the container controls that accept drops: GridLayout, StackPanel, Grid and
    /// DragDropBasicGridView, added by CreateUI. DragDropHelper_ItemDropped ignores any target
    /// whose Name is not listed, and the constructor offers this list in txtParent as the parent
    /// choices.
    /// </summary>
    ArrayList lstLayout = new ArrayList();
    /// <summary>
    /// Fixed choice lists for the property panel combo boxes. Their strings are exactly the values
    /// the Create methods' switch statements recognise, so an entry without a matching case there
    /// would be accepted in the panel and then silently ignored.
    /// </summary>
    ArrayList lstHorizontalAlignment = new ArrayList();
    ArrayList lstVerticalAlignment = new ArrayList();
    ArrayList lstVisibility = new ArrayList();
    ArrayList lstOrientation = new ArrayList();
    /// <summary>
    /// Every XamDataGrid built by CreateUI, in creation order. Save turns each one's field layout
    /// back into a browse string, and the constructor maps each one to its enclosing tab.
    /// </summary>
    ArrayList lstDataGridView = new ArrayList();
    /// <summary>
    /// Baseline copy of the caller's DataSet, never bound to any control. Save diffs the working
    /// copy against it, and it is replaced by a copy of the working set only when the save dialog
    /// returns true.
    /// </summary>
    DataSet _dsSource;
    /// <summary>
    /// Working copy: the preview is built from it, its first table's DefaultView feeds the property
    /// panel, and its ColumnChanged event drives FrmDesigner_ColumnChanged.
    /// </summary>
    DataSet _dsCurrent;
    /// <summary>
    /// Maps each XamDataGrid to the Name of the TabItemEx containing it. The Ctrl+Tab handler in
    /// CreateUI reads it to cycle the grids that belong to one tab.
    /// </summary>
    Dictionary<XamDataGrid, string> refDataGridTabItem = new Dictionary<XamDataGrid, string>();
    /// <summary>
    /// Language id passed on unchanged to FrmSaveTemplate when saving.
    /// </summary>
    string _languageID = string.Empty;
    bool _isAddNew;

    /// <summary>
    /// Both DataSets are Copy results of the caller's data, so edits here never reach the caller's
    /// object. The order of steps matters. CreateUI runs first because it fills lstLayout and
    /// lstDataGridView, which are snapshotted into txtParent and mapped to tabs further down. The
    /// ColumnChanged handler is attached only after every control exists, so it never looks for
    /// controls that are not yet built.
    /// </summary>
    public FrmDesign(DataSet ds, SysLib.SysObject sysObj, string languageid, bool isAddNew)
    {
        culInfo = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        InitializeComponent();
        _dsSource = ds.Copy();
        _dsCurrent = ds.Copy();
        _languageID = languageid;
        _isAddNew = isAddNew;
        // Root call: the rows whose ParentName matches the empty name passed here are built into
        // GridVisual, and the recursion inside CreateUI builds everything below them.
        CreateUI(_dsCurrent, "", this.GridVisual);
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
        // ToArray takes a snapshot, so txtParent offers exactly the layout names CreateUI
        // registered above and no later additions.
        this.txtParent.ItemsSource = lstLayout.ToArray(typeof(string));
        this.txtHorizontalAlignment.ItemsSource = lstHorizontalAlignment.ToArray(typeof(string));
        this.txtVerticalAlignment.ItemsSource = lstVerticalAlignment.ToArray(typeof(string));
        this.txtVisibility.ItemsSource = lstVisibility.ToArray(typeof(string));
        this.txtOrientation.ItemsSource = lstOrientation.ToArray(typeof(string));
        // From here on every cell write on the working table, whether typed in the property panel
        // or made by code, reaches FrmDesigner_ColumnChanged. ChangeParent detaches this handler
        // around its own writes to avoid re-entry.
        _dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
        // ItemDropped is reached through the DragDropHelper type, so it is a static event. Drops
        // from any control that DragDropHelper registered arrive in this one handler.
        DragDropHelper.ItemDropped += new EventHandler<DragDropEventArgs>(DragDropHelper_ItemDropped);

        // Each grid is linked to the nearest enclosing TabItemEx found by GetParentControl2. Grids
        // outside any tab are left out and never take part in Ctrl+Tab cycling. Every grid object
        // is distinct, so Add never meets a duplicate key.
        foreach (XamDataGrid _xGrid in lstDataGridView)
        {
            TabItemEx tb = ControlFunction.GetParentControl2(_xGrid, typeof(TabItemEx)) as TabItemEx;
            if (tb != null)
            {
                refDataGridTabItem.Add(_xGrid, tb.Name);
            }
        }
    }

    #region Drag and Drop
    /// <summary>
    /// Maps a point, relative to the grid, to the cell under it. It sums row ActualHeight until it
    /// finds the row containing p.Y, then sums column ActualWidth within that row. Bounds are
    /// strict, so a point exactly on a line between cells matches neither side. Example: rows 30
    /// and 40 high, columns 100 and 50 wide, point (120, 50). Row 0 fails and iHeight becomes 30,
    /// then row 1 holds with 30 &lt; 50 &lt; 70. Column 0 fails and iWidth becomes 100, then column
    /// 1 holds with 100 &lt; 120 &lt; 150, giving (1, 1).
    /// </summary>
    Position FindPosition(Grid parent, Point p)
    {
        Position position = new Position();
        int iRowCount = parent.RowDefinitions.Count;
        int iColumnCount = parent.ColumnDefinitions.Count;
        double iWidth = 0;
        double iHeight = 0;

        for (int i = 0; i < iRowCount; i++)
        {
            if (p.Y > iHeight && p.Y < iHeight + parent.RowDefinitions[i].ActualHeight)
            {
                for (int j = 0; j < iColumnCount; j++)
                {
                    if (p.X > iWidth && p.X < iWidth + parent.ColumnDefinitions[j].ActualWidth)
                    {
                        return new Position(i, j);
                    }
                    else
                    {
                        iWidth = iWidth + parent.ColumnDefinitions[j].ActualWidth;
                    }
                }
            }
            else
            {
                iHeight = iHeight + parent.RowDefinitions[i].ActualHeight;
            }
        }

        // Reached when no cell contains the point. Callers treat a row or column of -1 as no cell
        // before using the result.
        return position;
    }

    /// <summary>
    /// Handles a finished drag. The dragged element, its current parent and the drop target come
    /// from the event args. The move happens only when the target's Name is in lstLayout, so drops
    /// onto labels, buttons and other non-containers are ignored. TargetPosition is passed on so
    /// ChangeParent can work out the grid cell. Any failure, including a failed cast to
    /// FrameworkElement, is shown in a message box instead of escaping into the drag code.
    /// </summary>
    void DragDropHelper_ItemDropped(object sender, DragDropEventArgs e)
    {
        try
        {
            FrameworkElement srcControl = (FrameworkElement)e.Content;
            FrameworkElement dstControl = (FrameworkElement)e.parentControl;
            FrameworkElement srcParent = (FrameworkElement)srcControl.Parent;

            if (lstLayout.Contains(dstControl.Name))
            {
                ChangeParent(srcControl, dstControl, srcParent, e.TargetPosition);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }
    #endregion Drag and Drop

    /// <summary>
    /// Keeps the preview in step with writes to the working table. The row's Type picks the control
    /// kind, and its Name finds the control anywhere in this form's logical tree. A change of
    /// ParentName moves the control under the element with the new name. Any other column reapplies
    /// the whole row through the matching Create method, so one edit re-reads every layout column
    /// of that row. Nothing happens for rows whose control is not found or for types without a
    /// case, such as TabItemEx and DataGridView.
    /// </summary>
    void FrmDesigner_ColumnChanged(object sender, DataColumnChangeEventArgs e)
    {
        if (e.Row != null)
        {
            // The new value is already in the row when ColumnChanged fires. A DBNull write is
            // skipped so the Create methods never run Convert on an empty cell.
            if (e.Row[e.Column.ColumnName] != DBNull.Value)
            {
                DataRow rowInfo = e.Row;
                string tType = rowInfo["Type"].ToString();

                switch (tType)
                {
                    case "GridLayout":
                        {
                            // Name is unique within the logical tree only if the table keeps names
                            // unique. FindLogicalNode returns the first element it meets with that
                            // name.
                            GridLayout gGridLayout = (GridLayout)LogicalTreeHelper.FindLogicalNode(this, rowInfo["Name"].ToString());
                            if (gGridLayout != null)
                            {
                                // Only a ParentName edit moves the control. Every other column,
                                // including GridRow and GridColumn, goes through CreateGridLayout
                                // below.
                                if (e.Column.ColumnName.Equals("ParentName"))
                                {
                                    FrameworkElement gGridLayout_Parent = LogicalTreeHelper.FindLogicalNode(this, rowInfo["ParentName"].ToString()) as FrameworkElement;
                                    // A ParentName that names no element in the form leaves the
                                    // control where it is, even though the row now holds the new
                                    // name.
                                    if (gGridLayout_Parent != null)
                                    {
                                        // An empty Point tells ChangeParent there is no drop
                                        // position, so the control keeps its current Grid.Row and
                                        // Grid.Column.
                                        ChangeParent(gGridLayout, gGridLayout_Parent, gGridLayout.Parent as FrameworkElement, new Point());
                                    }
                                }
                                else
                                {
                                    // Reapplies RowCount, ColumnCount, sizes and placement. This
                                    // is the only path by which a panel edit of the grid structure
                                    // reaches the preview.
                                    CreateGridLayout(gGridLayout, rowInfo);
                                }
                            }
                            break;
                        }

                    case "GroupBox":
                        {
                            // Same move-or-reapply pattern as GridLayout. A GroupBox is not in
                            // lstLayout, but it can still be moved by naming a new parent in the
                            // panel.
                            GroupBox gGroupBox = (GroupBox)LogicalTreeHelper.FindLogicalNode(this, rowInfo["Name"].ToString());
                            if (gGroupBox != null)
                            {
                                if (e.Column.ColumnName.Equals("ParentName"))
                                {
                                    FrameworkElement gGroupBox_Parent = LogicalTreeHelper.FindLogicalNode(this, rowInfo["ParentName"].ToString()) as FrameworkElement;
                                    if (gGroupBox_Parent != null)
                                    {
                                        ChangeParent(gGroupBox, gGroupBox_Parent, gGroupBox.Parent as FrameworkElement, new Point());
                                    }
                                }
                                else
                                {
                                    CreateGroupBox(gGroupBox, rowInfo);
                                }
                            }
                            break;
                        }

                    case "StackPanel":
                        {
                            // StackPanel rows also carry Orientation, which CreateStackPanel
                            // reapplies with the rest of the row.
                            StackPanel sStackPanel = (StackPanel)LogicalTreeHelper.FindLogicalNode(this, rowInfo["Name"].ToString());
                            if (sStackPanel != null)
                            {
                                if (e.Column.ColumnName.Equals("ParentName"))
                                {
                                    FrameworkElement sStackPanel_Parent = LogicalTreeHelper.FindLogicalNode(this, rowInfo["ParentName"].ToString()) as FrameworkElement;
                                    if (sStackPanel_Parent != null)
                                    {
                                        ChangeParent(sStackPanel, sStackPanel_Parent, sStackPanel.Parent as FrameworkElement, new Point());
                                    }
                                }
                                else
                                {
                                    CreateStackPanel(sStackPanel, rowInfo);
                                }
                            }
                            break;
                        }

                    case "TabControl":
                        {
                            // A tab control is never moved here. Even a ParentName edit only
                            // reapplies its layout columns through CreateTabControl.
                            XamTabControl tTab = (XamTabControl)LogicalTreeHelper.FindLogicalNode(this, rowInfo["Name"].ToString());
                            if (tTab != null)
                            {
                                CreateTabControl(tTab, rowInfo);
                            }
                            break;
                        }

                    case "Label":
                        {
                            // Label rows are previewed as TextBlock controls, so the lookup casts
                            // to TextBlock.
                            TextBlock tBlock = (TextBlock)LogicalTreeHelper.FindLogicalNode(this, rowInfo["Name"].ToString());
                            if (tBlock != null)
                            {
                                if (e.Column.ColumnName.Equals("ParentName"))
                                {
                                    FrameworkElement tBlock_Parent = LogicalTreeHelper.FindLogicalNode(this, rowInfo["ParentName"].ToString()) as FrameworkElement;
                                    if (tBlock_Parent != null)
                                    {
                                        ChangeParent(tBlock, tBlock_Parent, tBlock.Parent as FrameworkElement, new Point());
                                    }
                                }
                                else
                                {
                                    CreateLabel(tBlock, rowInfo);
                                }
                            }
                            break;
                        }

                    case "InputElement":
                        {
                            // InputElement rows are previewed as read-only TextBox controls, so
                            // the lookup casts to TextBox.
                            TextBox tTextBox = (TextBox)LogicalTreeHelper.FindLogicalNode(this, rowInfo["Name"].ToString());
                            if (tTextBox != null)
                            {
                                if (e.Column.ColumnName.Equals("ParentName"))
                                {
                                    FrameworkElement tTextBox_Parent = LogicalTreeHelper.FindLogicalNode(this, rowInfo["ParentName"].ToString()) as FrameworkElement;
                                    if (tTextBox_Parent != null)
                                    {
                                        ChangeParent(tTextBox, tTextBox_Parent, tTextBox.Parent as FrameworkElement, new Point());
                                    }
                                }
                                else
                                {
                                    CreateTextBox(tTextBox, rowInfo);
                                }
                            }
                            break;
                        }

                    case "Button":
                        {
                            // Buttons follow the same pattern. CreateButton also reapplies
                            // TabIndex from the row.
                            Button tButton = (Button)LogicalTreeHelper.FindLogicalNode(this, rowInfo["Name"].ToString());
                            if (tButton != null)
                            {
                                if (e.Column.ColumnName.Equals("ParentName"))
                                {
                                    FrameworkElement tButton_Parent = LogicalTreeHelper.FindLogicalNode(this, rowInfo["ParentName"].ToString()) as FrameworkElement;
                                    if (tButton_Parent != null)
                                    {
                                        ChangeParent(tButton, tButton_Parent, tButton.Parent as FrameworkElement, new Point());
                                    }
                                }
                                else
                                {
                                    CreateButton(tButton, rowInfo);
                                }
                            }
                            break;
                        }

                    case "CheckBox":
                        {
                            // Check boxes follow the same pattern, with TabIndex reapplied by
                            // CreateCheckBox.
                            CheckBox tCheckBox = (CheckBox)LogicalTreeHelper.FindLogicalNode(this, rowInfo["Name"].ToString());
                            if (tCheckBox != null)
                            {
                                if (e.Column.ColumnName.Equals("ParentName"))
                                {
                                    FrameworkElement tCheckBox_Parent = LogicalTreeHelper.FindLogicalNode(this, rowInfo["ParentName"].ToString()) as FrameworkElement;
                                    if (tCheckBox_Parent != null)
                                    {
                                        ChangeParent(tCheckBox, tCheckBox_Parent, tCheckBox.Parent as FrameworkElement, new Point());
                                    }
                                }
                                else
                                {
                                    CreateCheckBox(tCheckBox, rowInfo);
                                }
                            }
                            break;
                        }

                    case "Grid":
                        {
                            // A plain Grid has no row or column structure in its row, so a reapply
                            // only changes its outer placement and size.
                            Grid gGrid = (Grid)LogicalTreeHelper.FindLogicalNode(this, rowInfo["Name"].ToString());
                            if (gGrid != null)
                            {
                                if (e.Column.ColumnName.Equals("ParentName"))
                                {
                                    FrameworkElement gGrid_Parent = LogicalTreeHelper.FindLogicalNode(this, rowInfo["ParentName"].ToString()) as FrameworkElement;
                                    if (gGrid_Parent != null)
                                    {
                                        ChangeParent(gGrid, gGrid_Parent, gGrid.Parent as FrameworkElement, new Point());
                                    }
                                }
                                else
                                {
                                    CreateGrid(gGrid, rowInfo);
                                }
                            }
                            break;
                        }

                    case "DragDropBasicGridView":
                        {
                            // Handled like Grid. Once the row has been reapplied,
                            // CreateDragDropBasicGridView leaves the control's own inner structure
                            // untouched.
                            DragDropBasicGridView gridView = (DragDropBasicGridView)LogicalTreeHelper.FindLogicalNode(this, rowInfo["Name"].ToString());
                            if (gridView != null)
                            {
                                if (e.Column.ColumnName.Equals("ParentName"))
                                {
                                    FrameworkElement gridView_Parent = LogicalTreeHelper.FindLogicalNode(this, rowInfo["ParentName"].ToString()) as FrameworkElement;
                                    if (gridView_Parent != null)
                                    {
                                        ChangeParent(gridView, gridView_Parent, gridView.Parent as FrameworkElement, new Point());
                                    }
                                }
                                else
                                {
                                    CreateDragDropBasicGridView(gridView, rowInfo);
                                }
                            }
                            break;
                        }
                }
            }
        }
    }

    /// <summary>
    /// Detaches control from its old parent, attaches it to the new one, and records the move in
    /// the selected row. Panels and grids lose the child from Children, while GroupBox and
    /// TabItemEx lose their whole Content. For grid-type targets, a non-empty point is turned into
    /// a cell by FindPosition, applied as Grid.Row and Grid.Column, and written to GridRow,
    /// GridColumn and ParentName. Without a point, only ParentName is written. StackPanel targets
    /// record only ParentName. Errors are shown in a message box.
    /// </summary>
    void ChangeParent(FrameworkElement control, FrameworkElement _newParent, FrameworkElement _oldParent, Point point)
    {
        try
        {
            // The old parent is matched by its exact runtime type name, so a subclass of these
            // types gets no case. Removal comes first because a WPF element can have only one
            // logical parent, and adding it while it is still attached throws.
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

                case "GroupBox":
                    (_oldParent as GroupBox).Content = null;
                    break;

                case "TabItemEx":
                    (_oldParent as TabItemEx).Content = null;
                    break;
            }

            switch (_newParent.GetType().Name)
            {
                case "GridLayout":
                    // A default Point (0, 0) means no drop position, which is what the
                    // ColumnChanged path passes. A real drop at exactly (0, 0) is treated the same
                    // way.
                    if (point != new Point())
                    {
                        // GridLayout is passed where FindPosition expects a Grid, and the cell is
                        // measured from the layout's current ActualHeight and ActualWidth values.
                        Position position = FindPosition(_newParent as GridLayout, point);
                        // If the point lies on no cell, the control is still added below but keeps
                        // its previous Grid.Row and Grid.Column, and the row is not updated.
                        if (position.iRow != -1 && position.iColumn != -1)
                        {
                            Grid.SetRow(control, position.iRow);
                            Grid.SetColumn(control, position.iColumn);
                            if (this.GrdProperty.DataContext != null)
                            {
                                // The handler is detached while writing, so these writes do not
                                // come back through FrmDesigner_ColumnChanged. For ParentName,
                                // that handler would call ChangeParent again on a control already
                                // in the middle of a move. A fresh delegate removes the
                                // subscription because delegates compare equal by target and
                                // method.
                                _dsCurrent.Tables[0].ColumnChanged -= new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);

                                // Row 0 of the panel's DataView is the selected control, because
                                // the click handlers filter that view by Name. The write therefore
                                // lands on whichever control is currently selected, and dragging
                                // starts from a click that selects the dragged control.
                                DataView tSource = this.GrdProperty.DataContext as DataView;
                                tSource[0]["GridRow"] = position.iRow;
                                tSource[0]["GridColumn"] = position.iColumn;
                                tSource[0]["ParentName"] = (_newParent as GridLayout).Name;

                                // Reattached right after the three writes, so later panel edits
                                // are handled again.
                                _dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
                            }
                        }
                    }
                    else if (this.GrdProperty.DataContext != null)
                    {
                        _dsCurrent.Tables[0].ColumnChanged -= new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);

                        DataView tSource = this.GrdProperty.DataContext as DataView;
                        tSource[0]["ParentName"] = (_newParent as GridLayout).Name;

                        _dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
                    }

                    (_newParent as GridLayout).Children.Add(control);
                    // UpdateLayout runs measure and arrange now, so the moved control shows in its
                    // new cell at once and later FindPosition calls see current sizes.
                    control.UpdateLayout();
                    break;

                case "StackPanel":
                    // A StackPanel has no cells, so only ParentName is recorded and the control is
                    // appended after the panel's existing children.
                    if (this.GrdProperty.DataContext != null)
                    {
                        _dsCurrent.Tables[0].ColumnChanged -= new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);

                        DataView tSource = this.GrdProperty.DataContext as DataView;
                        tSource[0]["ParentName"] = (_newParent as StackPanel).Name;

                        _dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
                    }

                    (_newParent as StackPanel).Children.Add(control);
                    control.UpdateLayout();
                    break;

                case "Grid":
                    {
                        // Same steps as the GridLayout case, for plain Grid targets.
                        if (point != new Point())
                        {
                            Position position = FindPosition(_newParent as Grid, point);
                            if (position.iRow != -1 && position.iColumn != -1)
                            {
                                Grid.SetRow(control, position.iRow);
                                Grid.SetColumn(control, position.iColumn);
                                if (this.GrdProperty.DataContext != null)
                                {
                                    _dsCurrent.Tables[0].ColumnChanged -= new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);

                                    DataView tSource = this.GrdProperty.DataContext as DataView;
                                    tSource[0]["GridRow"] = position.iRow;
                                    tSource[0]["GridColumn"] = position.iColumn;
                                    tSource[0]["ParentName"] = (_newParent as Grid).Name;

                                    _dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
                                }
                            }
                        }
                        else if (this.GrdProperty.DataContext != null)
                        {
                            _dsCurrent.Tables[0].ColumnChanged -= new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);

                            DataView tSource = this.GrdProperty.DataContext as DataView;
                            tSource[0]["ParentName"] = (_newParent as Grid).Name;

                            _dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
                        }

                        (_newParent as Grid).Children.Add(control);
                        control.UpdateLayout();
                        break;
                    }

                case "DragDropBasicGridView":
                    {
                        // Same steps again for DragDropBasicGridView, which FindPosition also
                        // accepts as a Grid.
                        if (point != new Point())
                        {
                            Position position = FindPosition(_newParent as DragDropBasicGridView, point);
                            if (position.iRow != -1 && position.iColumn != -1)
                            {
                                Grid.SetRow(control, position.iRow);
                                Grid.SetColumn(control, position.iColumn);
                                if (this.GrdProperty.DataContext != null)
                                {
                                    _dsCurrent.Tables[0].ColumnChanged -= new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);

                                    DataView tSource = this.GrdProperty.DataContext as DataView;
                                    tSource[0]["GridRow"] = position.iRow;
                                    tSource[0]["GridColumn"] = position.iColumn;
                                    tSource[0]["ParentName"] = (_newParent as DragDropBasicGridView).Name;

                                    _dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
                                }
                            }
                        }
                        else if (this.GrdProperty.DataContext != null)
                        {
                            _dsCurrent.Tables[0].ColumnChanged -= new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);

                            DataView tSource = this.GrdProperty.DataContext as DataView;
                            tSource[0]["ParentName"] = (_newParent as DragDropBasicGridView).Name;

                            _dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
                        }

                        (_newParent as DragDropBasicGridView).Children.Add(control);
                        control.UpdateLayout();
                        break;
                    }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Copies one row onto a GridLayout. First come its own row and column structure, passed as
    /// RowCount, RowHeights, HeightPerRow and the column counterparts. Then come its placement in
    /// the parent grid, its alignments, its Margin and its size. It runs both on creation and for
    /// every later edit of the row, so it only assigns values and never adds anything. A DBNull or
    /// non-numeric value in a numeric column makes Convert throw, and the exception goes back to
    /// whoever called this method.
    /// </summary>
    private void CreateGridLayout(GridLayout grid, DataRow rowInformation)
    {
        grid.RowCount = Convert.ToInt32(rowInformation["RowCount"]);
        grid.RowHeights = rowInformation["RowHeights"].ToString();
        grid.HeightPerRow = Convert.ToDouble(rowInformation["HeightPerRow"]);
        grid.ColumnCount = Convert.ToInt32(rowInformation["ColumnCount"]);
        grid.ColumnWidths = rowInformation["ColumnWidths"].ToString();
        grid.WidthPerColumn = Convert.ToDouble(rowInformation["WidthPerColumn"]);

        // Row, column and spans are attached properties. They are set whatever the parent is, but
        // only a Grid-based parent reads them.
        Grid.SetRow(grid, Convert.ToInt32(rowInformation["GridRow"]));
        Grid.SetRowSpan(grid, Convert.ToInt32(rowInformation["GridRowSpan"]));
        Grid.SetColumn(grid, Convert.ToInt32(rowInformation["GridColumn"]));
        Grid.SetColumnSpan(grid, Convert.ToInt32(rowInformation["GridColumnSpan"]));

        // Strings outside these four cases leave the alignment as it was. A mistyped value
        // therefore keeps the previous setting instead of failing.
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

        // Margin is stored as left,top,right,bottom separated by commas. For example, "5,10,5,0"
        // gives left 5, top 10, right 5 and bottom 0. Fewer than four parts throw
        // IndexOutOfRangeException, and parts after the fourth are ignored.
        string[] tMargin = rowInformation["Margin"].ToString().Split(new char[] { ',' });
        grid.Margin = new Thickness(Convert.ToDouble(tMargin[0]), Convert.ToDouble(tMargin[1]), Convert.ToDouble(tMargin[2]), Convert.ToDouble(tMargin[3]));

        // Width and Height are always assigned from the row, so both columns must hold a parsable
        // number for every control kind.
        grid.Width = Convert.ToDouble(rowInformation["Width"]);
        grid.Height = Convert.ToDouble(rowInformation["Height"]);
    }

    /// <summary>
    /// Applies the shared placement, alignments, Margin and size to a GroupBox. Unlike
    /// CreateGridLayout, no inner row or column structure is read, because a GroupBox holds a
    /// single Content.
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

        string[] tMargin = rowInformation["Margin"].ToString().Split(new char[] { ',' });
        group.Margin = new Thickness(Convert.ToDouble(tMargin[0]), Convert.ToDouble(tMargin[1]), Convert.ToDouble(tMargin[2]), Convert.ToDouble(tMargin[3]));

        group.Width = Convert.ToDouble(rowInformation["Width"]);
        group.Height = Convert.ToDouble(rowInformation["Height"]);
    }

    /// <summary>
    /// Adds Orientation to the shared placement. Only "Horizontal" and "Vertical" are recognised,
    /// matching lstOrientation, and any other value leaves the orientation unchanged.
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

        string[] tMargin = rowInformation["Margin"].ToString().Split(new char[] { ',' });
        stack.Margin = new Thickness(Convert.ToDouble(tMargin[0]), Convert.ToDouble(tMargin[1]), Convert.ToDouble(tMargin[2]), Convert.ToDouble(tMargin[3]));

        stack.Width = Convert.ToDouble(rowInformation["Width"]);
        stack.Height = Convert.ToDouble(rowInformation["Height"]);
    }

    /// <summary>
    /// Applies the shared placement to a XamTabControl. Its tabs are created and attached by
    /// CreateUI, not here.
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

        string[] tMargin = rowInformation["Margin"].ToString().Split(new char[] { ',' });
        tabcontrol.Margin = new Thickness(Convert.ToDouble(tMargin[0]), Convert.ToDouble(tMargin[1]), Convert.ToDouble(tMargin[2]), Convert.ToDouble(tMargin[3]));

        tabcontrol.Width = Convert.ToDouble(rowInformation["Width"]);
        tabcontrol.Height = Convert.ToDouble(rowInformation["Height"]);
    }

    /// <summary>
    /// Applies the shared placement to a tab. It is called only while CreateUI builds the preview,
    /// because FrmDesigner_ColumnChanged has no TabItemEx case, so panel edits of a tab row do not
    /// reach this control.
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

        string[] tMargin = rowInformation["Margin"].ToString().Split(new char[] { ',' });
        tabitem.Margin = new Thickness(Convert.ToDouble(tMargin[0]), Convert.ToDouble(tMargin[1]), Convert.ToDouble(tMargin[2]), Convert.ToDouble(tMargin[3]));

        tabitem.Width = Convert.ToDouble(rowInformation["Width"]);
        tabitem.Height = Convert.ToDouble(rowInformation["Height"]);
    }

    /// <summary>
    /// Applies placement and size, then builds the grid's single FieldLayout from the row's
    /// StringBrowse. The grid is bound to an empty DataTable with one column per field, so headers
    /// show without data. The resulting field order, widths, fixing and Tag are what Save later
    /// turns back into a browse string.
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

        string[] tMargin = rowInformation["Margin"].ToString().Split(new char[] { ',' });
        datagrid.Margin = new Thickness(Convert.ToDouble(tMargin[0]), Convert.ToDouble(tMargin[1]), Convert.ToDouble(tMargin[2]), Convert.ToDouble(tMargin[3]));

        datagrid.Width = Convert.ToDouble(rowInformation["Width"]);
        datagrid.Height = Convert.ToDouble(rowInformation["Height"]);

        Infragistics.Windows.DataPresenter.FieldLayout gridLayout = new Infragistics.Windows.DataPresenter.FieldLayout();
        DataTable dt = new DataTable();

        // StringBrowse lists fields separated by ';', each given as a name followed by
        // ':'-separated tags. A number sets the width, FL pins the field to the near edge, and IV
        // or V is kept in Tag. Any other tag is ignored. For example, "Code:80:FL;Desc:200:V"
        // gives Code 80 wide and fixed, and Desc 200 wide with Tag V.
        string strB = rowInformation["StringBrowse"].ToString();

        string[] arrBrow = strB.Split(';');
        foreach (string s in arrBrow)
        {
            string[] arrTag = s.Split(':');
            Field f = new Field(arrTag[0]);
            // A repeated field name makes Columns.Add throw DuplicateNameException. That happens
            // outside the inner try, so it ends this method and goes to the caller's catch.
            dt.Columns.Add(arrTag[0]);

            // Only tag parsing is guarded. A failing tag shows a message, and the field is still
            // added with whatever was set before it.
            try
            {
                for (int i = 1; i < arrTag.Length; i++)
                {
                    double iWidth = 0;
                    // TryParse uses the thread culture, en-US here, so a width such as "80.5"
                    // parses with a period as the decimal point.
                    if (double.TryParse(arrTag[i], out iWidth))
                    {
                        f.Width = new FieldLength(iWidth);
                    }
                    else if (arrTag[i].Equals("FL"))
                    {
                        f.FixedLocation = FixedFieldLocation.FixedToNearEdge;
                    }
                    else if (arrTag[i].Equals("IV") || arrTag[i].Equals("V"))
                    {
                        f.Tag = arrTag[i];
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            gridLayout.Fields.Add(f);
        }

        // styleField must be a resource reachable from this form, because FindResource throws when
        // the key is not found.
        datagrid.FieldSettings.LabelPresenterStyle = this.FindResource("styleField") as System.Windows.Style;
        // The preview grid is locked against editing, grouping, adding and deleting rows. Fields
        // can still be fixed near and moved within the row, and those moves change the
        // ActualPosition that Save reads.
        datagrid.FieldSettings.AllowEdit = false;
        datagrid.FieldSettings.AllowGroupBy = false;
        datagrid.FieldSettings.AllowFixing = AllowFieldFixing.Near;
        datagrid.FieldLayoutSettings.AllowDelete = false;
        datagrid.FieldLayoutSettings.AllowAddNew = false;
        datagrid.FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.WithinLogicalRow;
        datagrid.GroupByAreaLocation = GroupByAreaLocation.Default;
        datagrid.FieldLayouts.Add(gridLayout);
        // DefaultView of the empty table supplies matching column names and no records.
        // FieldLayouts.Add just above makes the defined layout the first one, which Save reads as
        // FieldLayouts[0].
        datagrid.DataSource = dt.DefaultView;

        // The name caption can only be added once the grid's template has produced its visual
        // tree, so the work is hooked to Loaded. Loaded can fire more than once, and
        // AddTextToXamDataGrid guards against adding the caption twice.
        datagrid.Loaded += delegate(object s, RoutedEventArgs e)
        {
            XamDataGrid _xGrid = s as XamDataGrid;
            AddTextToXamDataGrid(_xGrid);
        };
    }

    /// <summary>
    /// Overlays the grid's Name in large centred text, so an empty preview grid can be identified
    /// on the design surface. The work is queued at ContextIdle so it runs after pending layout has
    /// built the template. It acts only when the grid has exactly one visual child and the Grid
    /// found two levels down has exactly one child. Once the caption is added that Grid has two
    /// children, so repeated calls from Loaded or Ctrl+Tab do not stack captions.
    /// </summary>
    private void AddTextToXamDataGrid(XamDataGrid _xGrid)
    {
        Action action = delegate
        {
            if (VisualTreeHelper.GetChildrenCount(_xGrid) == 1 && VisualTreeHelper.GetChildrenCount(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(_xGrid, 0), 0)) == 1)
            {
                Grid _grd = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(_xGrid, 0), 0) as Grid;
                TextBlock _tb = new TextBlock();
                _tb.FontSize = 25;
                _tb.Text = _xGrid.Name;
                // The caption spans every row and column of that inner Grid, so it is centred over
                // the whole area rather than the first cell.
                if (_grd.ColumnDefinitions.Count > 0)
                {
                    Grid.SetColumnSpan(_tb, _grd.ColumnDefinitions.Count);
                }
                if (_grd.RowDefinitions.Count > 0)
                {
                    Grid.SetRowSpan(_tb, _grd.RowDefinitions.Count);
                }
                _tb.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                _tb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                _grd.Children.Add(_tb);
            }
        };

        // BeginInvoke returns at once. The overlay is added later on the grid's own dispatcher,
        // after higher-priority layout work.
        _xGrid.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, action);
    }

    /// <summary>
    /// Applies the shared placement to a TextBlock. The label's text is its Name, set once in
    /// CreateUI and not refreshed here.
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

        string[] tMargin = rowInformation["Margin"].ToString().Split(new char[] { ',' });
        label.Margin = new Thickness(Convert.ToDouble(tMargin[0]), Convert.ToDouble(tMargin[1]), Convert.ToDouble(tMargin[2]), Convert.ToDouble(tMargin[3]));

        label.Width = Convert.ToDouble(rowInformation["Width"]);
        label.Height = Convert.ToDouble(rowInformation["Height"]);
    }

    /// <summary>
    /// Applies the shared placement plus TabIndex, which the TextBox, Button and CheckBox rows
    /// carry and other kinds do not read.
    /// </summary>
    private void CreateTextBox(TextBox textbox, DataRow rowInformation)
    {
        Grid.SetRow(textbox, Convert.ToInt32(rowInformation["GridRow"]));
        Grid.SetRowSpan(textbox, Convert.ToInt32(rowInformation["GridRowSpan"]));
        Grid.SetColumn(textbox, Convert.ToInt32(rowInformation["GridColumn"]));
        Grid.SetColumnSpan(textbox, Convert.ToInt32(rowInformation["GridColumnSpan"]));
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

        string[] tMargin = rowInformation["Margin"].ToString().Split(new char[] { ',' });
        textbox.Margin = new Thickness(Convert.ToDouble(tMargin[0]), Convert.ToDouble(tMargin[1]), Convert.ToDouble(tMargin[2]), Convert.ToDouble(tMargin[3]));

        textbox.Width = Convert.ToDouble(rowInformation["Width"]);
        textbox.Height = Convert.ToDouble(rowInformation["Height"]);
    }

    /// <summary>
    /// Applies the shared placement and TabIndex to a Button. Its caption is set to its Name in
    /// CreateUI, not here.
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

        string[] tMargin = rowInformation["Margin"].ToString().Split(new char[] { ',' });
        button.Margin = new Thickness(Convert.ToDouble(tMargin[0]), Convert.ToDouble(tMargin[1]), Convert.ToDouble(tMargin[2]), Convert.ToDouble(tMargin[3]));

        button.Width = Convert.ToDouble(rowInformation["Width"]);
        button.Height = Convert.ToDouble(rowInformation["Height"]);
    }

    /// <summary>
    /// Applies the shared placement and TabIndex to a CheckBox. As with buttons, the caption comes
    /// from CreateUI.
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

        string[] tMargin = rowInformation["Margin"].ToString().Split(new char[] { ',' });
        checkbox.Margin = new Thickness(Convert.ToDouble(tMargin[0]), Convert.ToDouble(tMargin[1]), Convert.ToDouble(tMargin[2]), Convert.ToDouble(tMargin[3]));

        checkbox.Width = Convert.ToDouble(rowInformation["Width"]);
        checkbox.Height = Convert.ToDouble(rowInformation["Height"]);
    }

    /// <summary>
    /// Applies only the outer placement to a plain Grid. Unlike CreateGridLayout, no row or column
    /// definitions are read, so RowCount and ColumnCount in a Grid row have no effect here.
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

        string[] tMargin = rowInformation["Margin"].ToString().Split(new char[] { ',' });
        grid.Margin = new Thickness(Convert.ToDouble(tMargin[0]), Convert.ToDouble(tMargin[1]), Convert.ToDouble(tMargin[2]), Convert.ToDouble(tMargin[3]));

        grid.Width = Convert.ToDouble(rowInformation["Width"]);
        grid.Height = Convert.ToDouble(rowInformation["Height"]);
    }

    /// <summary>
    /// Applies the outer placement to a DragDropBasicGridView. As with CreateGrid, its inner rows
    /// and columns are not read from the row.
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

        string[] tMargin = rowInformation["Margin"].ToString().Split(new char[] { ',' });
        grid.Margin = new Thickness(Convert.ToDouble(tMargin[0]), Convert.ToDouble(tMargin[1]), Convert.ToDouble(tMargin[2]), Convert.ToDouble(tMargin[3]));

        grid.Width = Convert.ToDouble(rowInformation["Width"]);
        grid.Height = Convert.ToDouble(rowInformation["Height"]);
    }

    /// <summary>
    /// Recursively builds the preview. It selects the rows whose ParentName matches parentName and
    /// creates one control per row by Type. For each control it applies the row, wires selection
    /// and drag-and-drop, and recurses with the new control as parent for container kinds. Finally
    /// it attaches the control to parentLayout, so children are attached to a container before that
    /// container joins its own parent. An exception stops the current level, so its remaining
    /// siblings are not built, but the levels above carry on.
    /// </summary>
    private void CreateUI(DataSet ds, string parentName, UIElement parentLayout)
    {
        try
        {
            // The pattern has no wildcard, so the filter returns just the direct children of
            // parentName. Each recursive call repeats the Select on the whole table.
            DataRow[] rows = ds.Tables[0].Select("ParentName LIKE '" + parentName + "'");
            foreach (DataRow rowInformation in rows)
            {
                // One local per control kind. A row's Type matches at most one branch below, so at
                // most one local ends up non-null, and the attach chain at the end picks that one.
                // A Type with no branch leaves every local null, and nothing is attached.
                GridLayout gridLayout = null;
                GroupBox groupBox = null;
                StackPanel stackPanel = null;
                XamTabControl tabControl = null;
                TabItemEx tabItem = null;
                XamDataGrid datagrid = null;
                TextBlock label = null;
                TextBox textBox = null;
                Button button = null;
                CheckBox checkBox = null;
                Grid grid = null;
                DragDropBasicGridView dragBasicView = null;

                if (rowInformation["Type"].ToString().Equals("GridLayout"))
                {
                    gridLayout = new GridLayout();
                    // Grid lines and the faint grey Rectangle make the cells visible in the
                    // designer. The Rectangle spans every cell, so a click on any empty cell
                    // selects this layout.
                    gridLayout.ShowGridLines = true;
                    gridLayout.Name = rowInformation["Name"].ToString();
                    CreateGridLayout(gridLayout, rowInformation);
                    Rectangle tRect = new Rectangle();
                    tRect.Fill = Brushes.Gray;
                    tRect.Opacity = 0.1;
                    Grid.SetRowSpan(tRect, Convert.ToInt32(rowInformation["RowCount"]));
                    Grid.SetColumnSpan(tRect, Convert.ToInt32(rowInformation["ColumnCount"]));
                    gridLayout.Children.Add(tRect);
                    tRect.MouseLeftButtonDown += delegate(object s, MouseButtonEventArgs e)
                    {
                        // Selecting filters the shared DefaultView of the working table down to
                        // this control's row and rebinds GrdProperty. DataContext is cleared first
                        // because assigning the same DefaultView instance again would not raise
                        // DataContextChanged. Handled stops the click from bubbling to enclosing
                        // containers, which would otherwise select themselves instead.
                        ds.Tables[0].DefaultView.RowFilter = "Name LIKE '" + (((Rectangle)s).Parent as GridLayout).Name + "'";
                        this.GrdProperty.DataContext = null;
                        this.GrdProperty.DataContext = ds.Tables[0].DefaultView;
                        e.Handled = true;
                    };
                    // Registering the name makes the layout a valid drop target and a parent
                    // choice in txtParent.
                    lstLayout.Add(gridLayout.Name);

                    // Root containers and containers placed directly in a GroupBox are not made
                    // draggable. Every other container gets an adorner and records its parent's
                    // Name as drop target.
                    if (!parentName.Equals(""))
                    {
                        if (!(parentLayout is GroupBox))
                        {
                            DragDropHelper.SetAdornerLayer(gridLayout, "adornerLayer");
                            DragDropHelper.SetDragDropControl(gridLayout, new AdornerControl());
                            DragDropHelper.SetDropTarget(gridLayout, (parentLayout as FrameworkElement).Name);
                            DragDropHelper.SetIsDragSource(gridLayout, true);
                        }
                    }

                    // Children are built and attached inside this layout before the layout itself
                    // is attached below.
                    CreateUI(ds, gridLayout.Name, gridLayout);
                }

                // A GroupBox is not added to lstLayout, so nothing can be dropped onto it. It also
                // shows only one child, because each child built below replaces its Content.
                if (rowInformation["Type"].ToString().Equals("GroupBox"))
                {
                    groupBox = new GroupBox();
                    groupBox.Name = rowInformation["Name"].ToString();
                    CreateGroupBox(groupBox, rowInformation);
                    groupBox.Background = Brushes.Gray;
                    // Clicks land on the GroupBox itself, since no covering Rectangle is added,
                    // and Handled again keeps outer containers from taking the selection.
                    groupBox.MouseLeftButtonDown += delegate(object s, MouseButtonEventArgs e)
                    {
                        ds.Tables[0].DefaultView.RowFilter = "Name LIKE '" + ((GroupBox)s).Name + "'";
                        this.GrdProperty.DataContext = null;
                        this.GrdProperty.DataContext = ds.Tables[0].DefaultView;
                        e.Handled = true;
                    };

                    if (!parentName.Equals(""))
                    {
                        if (!(parentLayout is GroupBox))
                        {
                            DragDropHelper.SetAdornerLayer(groupBox, "adornerLayer");
                            DragDropHelper.SetDragDropControl(groupBox, new AdornerControl());
                            DragDropHelper.SetDropTarget(groupBox, (parentLayout as FrameworkElement).Name);
                            DragDropHelper.SetIsDragSource(groupBox, true);
                        }
                    }
                    CreateUI(ds, groupBox.Name, groupBox);
                }

                if (rowInformation["Type"].ToString().Equals("StackPanel"))
                {
                    stackPanel = new StackPanel();
                    stackPanel.Name = rowInformation["Name"].ToString();
                    CreateStackPanel(stackPanel, rowInformation);
                    stackPanel.Background = Brushes.Gray;
                    stackPanel.MouseLeftButtonDown += delegate(object s, MouseButtonEventArgs e)
                    {
                        ds.Tables[0].DefaultView.RowFilter = "Name LIKE '" + ((StackPanel)s).Name + "'";
                        this.GrdProperty.DataContext = null;
                        this.GrdProperty.DataContext = ds.Tables[0].DefaultView;
                        e.Handled = true;
                    };

                    if (!parentName.Equals(""))
                    {
                        if (!(parentLayout is GroupBox))
                        {
                            DragDropHelper.SetAdornerLayer(stackPanel, "adornerLayer");
                            DragDropHelper.SetDragDropControl(stackPanel, new AdornerControl());
                            DragDropHelper.SetDropTarget(stackPanel, (parentLayout as FrameworkElement).Name);
                            DragDropHelper.SetIsDragSource(stackPanel, true);
                        }
                    }
                    // StackPanel is registered after its drag setup, and before its children are
                    // built, so it is a drop target like the grid kinds.
                    lstLayout.Add(stackPanel.Name);
                    CreateUI(ds, stackPanel.Name, stackPanel);
                }

                // A tab control gets no selection handler or drag setup. Its child rows are
                // expected to be TabItemEx, the only kind the XamTabControl branch below attaches.
                if (rowInformation["Type"].ToString().Equals("TabControl"))
                {
                    tabControl = new XamTabControl();
                    tabControl.Name = rowInformation["Name"].ToString();
                    CreateTabControl(tabControl, rowInformation);
                    CreateUI(ds, tabControl.Name, tabControl);
                }

                if (rowInformation["Type"].ToString().Equals("TabItemEx"))
                {
                    tabItem = new TabItemEx();
                    tabItem.Name = rowInformation["Name"].ToString();
                    // The header shows the tab's Name, as the other preview controls show theirs.
                    tabItem.Header = rowInformation["Name"].ToString();
                    // Ctrl+Tab inside a tab cycles which of that tab's XamDataGrids is visible. It
                    // finds the first visible grid and picks the next one, wrapping to the first
                    // after the last, and hides all the others. With three grids and grid 1
                    // visible, id becomes 2. With grid 2 visible, id wraps to 0. If none is
                    // visible, id stays -1 and every grid is hidden.
                    tabItem.PreviewKeyDown += delegate(object s, KeyEventArgs e)
                    {
                        if (Keyboard.IsKeyDown(Key.Tab))
                        {
                            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                TabItemEx _tab = s as TabItemEx;
                                // The query is lazy and runs again on each Count and ElementAt
                                // call. Both loops see the grids in the same dictionary
                                // enumeration order.
                                var elements = refDataGridTabItem.Where(x => x.Value.Equals(_tab.Name)).Select(x => x.Key);
                                int id = -1;
                                for (int i = 0; i < elements.Count(); i++)
                                {
                                    XamDataGrid element = elements.ElementAt(i);
                                    if (element.Visibility == Visibility.Visible)
                                    {
                                        if (i == elements.Count() - 1)
                                        {
                                            id = 0;
                                            break;
                                        }
                                        else
                                        {
                                            id = i + 1;
                                            break;
                                        }
                                    }
                                }

                                for (int i = 0; i < elements.Count(); i++)
                                {
                                    XamDataGrid element = elements.ElementAt(i);
                                    if (i == id)
                                    {
                                        element.Visibility = Visibility.Visible;
                                        // The grid being shown may never have received its
                                        // caption, so the caption is requested again. The
                                        // child-count check inside prevents a duplicate.
                                        AddTextToXamDataGrid(element);
                                    }
                                    else
                                    {
                                        // Hidden rather than Collapsed keeps each grid's space in
                                        // the layout while it is not shown.
                                        element.Visibility = Visibility.Hidden;
                                    }
                                }
                                // Marking the key handled stops the default Ctrl+Tab navigation
                                // from also running.
                                e.Handled = true;
                            }
                        }
                    };
                    CreateTabItem(tabItem, rowInformation);

                    // Tabs are always made draggable, with the tab control's Name as drop target,
                    // whatever parentName is.
                    DragDropHelper.SetAdornerLayer(tabItem, "adornerLayer");
                    DragDropHelper.SetDragDropControl(tabItem, new AdornerControl());
                    DragDropHelper.SetDropTarget(tabItem, (parentLayout as FrameworkElement).Name);
                    DragDropHelper.SetIsDragSource(tabItem, true);
                    // The tab's content is built by recursion, with the tab as parent, so the
                    // TabItemEx branch of the attach chain sets its Content.
                    CreateUI(ds, tabItem.Name, tabItem);
                }

                // Grids are collected for Save and for the tab map and made draggable. They get no
                // click handler that selects their row, and they are never containers.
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

                // Labels show their Name as text and select their row on click. Handled keeps the
                // enclosing container from taking over the selection.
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
                    label.MouseLeftButtonDown += delegate(object s, MouseButtonEventArgs e)
                    {
                        ds.Tables[0].DefaultView.RowFilter = "Name LIKE '" + ((TextBlock)s).Name + "'";
                        this.GrdProperty.DataContext = null;
                        this.GrdProperty.DataContext = ds.Tables[0].DefaultView;
                        e.Handled = true;
                    };
                }

                // InputElement rows preview as read-only TextBoxes showing their Name. Selection
                // follows keyboard focus through GotFocus rather than a mouse handler, so tabbing
                // between fields also changes the panel.
                if (rowInformation["Type"].ToString().Equals("InputElement"))
                {
                    textBox = new TextBox();
                    textBox.Name = rowInformation["Name"].ToString();
                    textBox.Text = textBox.Name;
                    textBox.IsReadOnly = true;
                    CreateTextBox(textBox, rowInformation);

                    DragDropHelper.SetAdornerLayer(textBox, "adornerLayer");
                    DragDropHelper.SetDragDropControl(textBox, new AdornerControl());
                    DragDropHelper.SetDropTarget(textBox, (parentLayout as FrameworkElement).Name);
                    DragDropHelper.SetIsDragSource(textBox, true);
                    textBox.GotFocus += delegate(object s, RoutedEventArgs e)
                    {
                        ds.Tables[0].DefaultView.RowFilter = "Name LIKE '" + ((TextBox)s).Name + "'";
                        this.GrdProperty.DataContext = null;
                        this.GrdProperty.DataContext = ds.Tables[0].DefaultView;
                    };
                }

                // Buttons show their Name as content and select their row when they gain focus.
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
                    button.GotFocus += delegate(object s, RoutedEventArgs e)
                    {
                        ds.Tables[0].DefaultView.RowFilter = "Name LIKE '" + ((Button)s).Name + "'";
                        this.GrdProperty.DataContext = null;
                        this.GrdProperty.DataContext = ds.Tables[0].DefaultView;
                    };
                }

                // Check boxes show their Name as content and select their row when they gain
                // focus, like buttons.
                if (rowInformation["Type"].ToString().Equals("CheckBox"))
                {
                    checkBox = new CheckBox();
                    checkBox.Name = rowInformation["Name"].ToString();
                    checkBox.Content = checkBox.Name;
                    CreateCheckBox(checkBox, rowInformation);

                    DragDropHelper.SetAdornerLayer(checkBox, "adornerLayer");
                    DragDropHelper.SetDragDropControl(checkBox, new AdornerControl());
                    DragDropHelper.SetDropTarget(checkBox, (parentLayout as FrameworkElement).Name);
                    DragDropHelper.SetIsDragSource(checkBox, true);
                    checkBox.GotFocus += delegate(object s, RoutedEventArgs e)
                    {
                        ds.Tables[0].DefaultView.RowFilter = "Name LIKE '" + ((CheckBox)s).Name + "'";
                        this.GrdProperty.DataContext = null;
                        this.GrdProperty.DataContext = ds.Tables[0].DefaultView;
                    };
                }

                // Like GridLayout but for a plain Grid. Here the Rectangle gets no span, and the
                // click handler reads Name from the Rectangle's parent through reflection.
                if (rowInformation["Type"].ToString().Equals("Grid"))
                {
                    grid = new Grid();
                    grid.ShowGridLines = true;
                    grid.Name = rowInformation["Name"].ToString();
                    CreateGrid(grid, rowInformation);
                    Rectangle tRect = new Rectangle();
                    tRect.Fill = Brushes.Gray;
                    tRect.Opacity = 0.1;
                    grid.Children.Add(tRect);
                    tRect.MouseLeftButtonDown += delegate(object s, MouseButtonEventArgs e)
                    {
                        ds.Tables[0].DefaultView.RowFilter = "Name LIKE '" + ((Rectangle)s).Parent.GetType().GetProperty("Name").GetValue(((Rectangle)s).Parent, null) + "'";
                        this.GrdProperty.DataContext = null;
                        this.GrdProperty.DataContext = ds.Tables[0].DefaultView;
                        e.Handled = true;
                    };
                    lstLayout.Add(grid.Name);
                    if (!parentName.Equals(""))
                    {
                        if (!(parentLayout is GroupBox))
                        {
                            DragDropHelper.SetAdornerLayer(grid, "adornerLayer");
                            DragDropHelper.SetDragDropControl(grid, new AdornerControl());
                            DragDropHelper.SetDropTarget(grid, (parentLayout as FrameworkElement).Name);
                            DragDropHelper.SetIsDragSource(grid, true);
                        }
                    }
                    CreateUI(ds, grid.Name, grid);
                }

                // Same setup as Grid, for DragDropBasicGridView, including registration in
                // lstLayout so drops onto it are accepted.
                if (rowInformation["Type"].ToString().Equals("DragDropBasicGridView"))
                {
                    dragBasicView = new DragDropBasicGridView();
                    dragBasicView.ShowGridLines = true;
                    dragBasicView.Name = rowInformation["Name"].ToString();
                    CreateDragDropBasicGridView(dragBasicView, rowInformation);
                    Rectangle tRect = new Rectangle();
                    tRect.Fill = Brushes.Gray;
                    tRect.Opacity = 0.1;
                    dragBasicView.Children.Add(tRect);
                    tRect.MouseLeftButtonDown += delegate(object s, MouseButtonEventArgs e)
                    {
                        ds.Tables[0].DefaultView.RowFilter = "Name LIKE '" + ((Rectangle)s).Parent.GetType().GetProperty("Name").GetValue(((Rectangle)s).Parent, null) + "'"; 
                        this.GrdProperty.DataContext = null;
                        this.GrdProperty.DataContext = ds.Tables[0].DefaultView;
                        e.Handled = true;
                    };
                    lstLayout.Add(dragBasicView.Name);

                    if (!parentName.Equals(""))
                    {
                        if (!(parentLayout is GroupBox))
                        {
                            DragDropHelper.SetAdornerLayer(dragBasicView, "adornerLayer");
                            DragDropHelper.SetDragDropControl(dragBasicView, new AdornerControl());
                            DragDropHelper.SetDropTarget(dragBasicView, (parentLayout as FrameworkElement).Name);
                            DragDropHelper.SetIsDragSource(dragBasicView, true);
                        }
                    }

                    CreateUI(ds, dragBasicView.Name, dragBasicView);
                }

                // The attach branch is chosen by parentLayout's type. A Form, GroupBox or
                // TabItemEx holds one Content, so a later sibling replaces an earlier one, while
                // panels and grids add every child. A Form takes only container kinds, a GroupBox
                // takes no label, text box, button or check box, and a XamTabControl takes only
                // tabs. A control outside those sets is built but attached nowhere.
                if (parentLayout is Form)
                {
                    Form tFrm = parentLayout as Form;
                    if (gridLayout != null)
                    {
                        tFrm.Content = gridLayout;
                    }
                    else if (grid != null)
                    {
                        tFrm.Content = grid;
                    }
                    else if (dragBasicView != null)
                    {
                        tFrm.Content = dragBasicView;
                    }
                    else if (groupBox != null)
                    {
                        tFrm.Content = groupBox;
                    }
                    else if (stackPanel != null)
                    {
                        tFrm.Content = stackPanel;
                    }
                    else if (tabControl != null)
                    {
                        tFrm.Content = tabControl;
                    }
                }
                else if (parentLayout is Canvas)
                {
                    Canvas tCan = parentLayout as Canvas;
                    if (gridLayout != null)
                    {
                        tCan.Children.Add(gridLayout);
                    }
                    else if (grid != null)
                    {
                        tCan.Children.Add(grid);
                    }
                    else if (dragBasicView != null)
                    {
                        tCan.Children.Add(dragBasicView);
                    }
                    else if (groupBox != null)
                    {
                        tCan.Children.Add(groupBox);
                    }
                    else if (stackPanel != null)
                    {
                        tCan.Children.Add(stackPanel);
                    }
                    else if (tabControl != null)
                    {
                        tCan.Children.Add(tabControl);
                    }
                    else if (label != null)
                    {
                        tCan.Children.Add(label);
                    }
                    else if (textBox != null)
                    {
                        tCan.Children.Add(textBox);
                    }
                    else if (button != null)
                    {
                        tCan.Children.Add(button);
                    }
                    else if (checkBox != null)
                    {
                        tCan.Children.Add(checkBox);
                    }
                    else if (datagrid != null)
                    {
                        tCan.Children.Add(datagrid);
                    }
                }
                else if (parentLayout is GridLayout)
                {
                    GridLayout tGrid = parentLayout as GridLayout;
                    if (gridLayout != null)
                    {
                        tGrid.Children.Add(gridLayout);
                    }
                    else if (grid != null)
                    {
                        tGrid.Children.Add(grid);
                    }
                    else if (dragBasicView != null)
                    {
                        tGrid.Children.Add(dragBasicView);
                    }
                    else if (groupBox != null)
                    {
                        tGrid.Children.Add(groupBox);
                    }
                    else if (stackPanel != null)
                    {
                        tGrid.Children.Add(stackPanel);
                    }
                    else if (tabControl != null)
                    {
                        tGrid.Children.Add(tabControl);
                    }
                    else if (label != null)
                    {
                        tGrid.Children.Add(label);
                    }
                    else if (textBox != null)
                    {
                        tGrid.Children.Add(textBox);
                    }
                    else if (button != null)
                    {
                        tGrid.Children.Add(button);
                    }
                    else if (checkBox != null)
                    {
                        tGrid.Children.Add(checkBox);
                    }
                    else if (datagrid != null)
                    {
                        tGrid.Children.Add(datagrid);
                    }
                }
                else if (parentLayout is GroupBox)
                {
                    GroupBox tGroup = parentLayout as GroupBox;
                    if (gridLayout != null)
                    {
                        tGroup.Content = gridLayout;
                    }
                    else if (grid != null)
                    {
                        tGroup.Content = grid;
                    }
                    else if (dragBasicView != null)
                    {
                        tGroup.Content = dragBasicView;
                    }
                    else if (groupBox != null)
                    {
                        tGroup.Content = groupBox;
                    }
                    else if (stackPanel != null)
                    {
                        tGroup.Content = stackPanel;
                    }
                    else if (tabControl != null)
                    {
                        tGroup.Content = tabControl;
                    }
                    else if (datagrid != null)
                    {
                        tGroup.Content = datagrid;
                    }
                }
                else if (parentLayout is StackPanel)
                {
                    StackPanel tStack = parentLayout as StackPanel;
                    if (gridLayout != null)
                    {
                        tStack.Children.Add(gridLayout);
                    }
                    else if (grid != null)
                    {
                        tStack.Children.Add(grid);
                    }
                    else if (dragBasicView != null)
                    {
                        tStack.Children.Add(dragBasicView);
                    }
                    else if (groupBox != null)
                    {
                        tStack.Children.Add(groupBox);
                    }
                    else if (stackPanel != null)
                    {
                        tStack.Children.Add(stackPanel);
                    }
                    else if (tabControl != null)
                    {
                        tStack.Children.Add(tabControl);
                    }
                    else if (label != null)
                    {
                        tStack.Children.Add(label);
                    }
                    else if (textBox != null)
                    {
                        tStack.Children.Add(textBox);
                    }
                    else if (button != null)
                    {
                        tStack.Children.Add(button);
                    }
                    else if (checkBox != null)
                    {
                        tStack.Children.Add(checkBox);
                    }
                    else if (datagrid != null)
                    {
                        tStack.Children.Add(datagrid);
                    }
                }
                else if (parentLayout is XamTabControl)
                {
                    XamTabControl tControl = parentLayout as XamTabControl;
                    if (tabItem != null)
                    {
                        tControl.Items.Add(tabItem);
                    }
                }
                else if (parentLayout is TabItemEx)
                {
                    TabItemEx tTabEx = parentLayout as TabItemEx;
                    if (gridLayout != null)
                    {
                        tTabEx.Content = gridLayout;
                    }
                    else if (grid != null)
                    {
                        tTabEx.Content = grid;
                    }
                    else if (dragBasicView != null)
                    {
                        tTabEx.Content = dragBasicView;
                    }
                    else if (groupBox != null)
                    {
                        tTabEx.Content = groupBox;
                    }
                    else if (stackPanel != null)
                    {
                        tTabEx.Content = stackPanel;
                    }
                    else if (tabControl != null)
                    {
                        tTabEx.Content = tabControl;
                    }
                    else if (label != null)
                    {
                        tTabEx.Content = label;
                    }
                    else if (textBox != null)
                    {
                        tTabEx.Content = textBox;
                    }
                    else if (button != null)
                    {
                        tTabEx.Content = button;
                    }
                    else if (checkBox != null)
                    {
                        tTabEx.Content = checkBox;
                    }
                    else if (datagrid != null)
                    {
                        tTabEx.Content = datagrid;
                    }
                }
                else if (parentLayout is DragDropBasicGridView)
                {
                    DragDropBasicGridView tGridView = parentLayout as DragDropBasicGridView;
                    if (gridLayout != null)
                    {
                        tGridView.Children.Add(gridLayout);
                    }
                    else if (grid != null)
                    {
                        tGridView.Children.Add(grid);
                    }
                    else if (dragBasicView != null)
                    {
                        tGridView.Children.Add(dragBasicView);
                    }
                    else if (groupBox != null)
                    {
                        tGridView.Children.Add(groupBox);
                    }
                    else if (stackPanel != null)
                    {
                        tGridView.Children.Add(stackPanel);
                    }
                    else if (tabControl != null)
                    {
                        tGridView.Children.Add(tabControl);
                    }
                    else if (label != null)
                    {
                        tGridView.Children.Add(label);
                    }
                    else if (textBox != null)
                    {
                        tGridView.Children.Add(textBox);
                    }
                    else if (button != null)
                    {
                        tGridView.Children.Add(button);
                    }
                    else if (checkBox != null)
                    {
                        tGridView.Children.Add(checkBox);
                    }
                    else if (datagrid != null)
                    {
                        tGridView.Children.Add(datagrid);
                    }
                }
                else if (parentLayout is Grid)
                {
                    Grid tParentGrid = parentLayout as Grid;
                    if (gridLayout != null)
                    {
                        tParentGrid.Children.Add(gridLayout);
                    }
                    else if (grid != null)
                    {
                        tParentGrid.Children.Add(grid);
                    }
                    else if (dragBasicView != null)
                    {
                        tParentGrid.Children.Add(dragBasicView);
                    }
                    else if (groupBox != null)
                    {
                        tParentGrid.Children.Add(groupBox);
                    }
                    else if (stackPanel != null)
                    {
                        tParentGrid.Children.Add(stackPanel);
                    }
                    else if (tabControl != null)
                    {
                        tParentGrid.Children.Add(tabControl);
                    }
                    else if (label != null)
                    {
                        tParentGrid.Children.Add(label);
                    }
                    else if (textBox != null)
                    {
                        tParentGrid.Children.Add(textBox);
                    }
                    else if (button != null)
                    {
                        tParentGrid.Children.Add(button);
                    }
                    else if (checkBox != null)
                    {
                        tParentGrid.Children.Add(checkBox);
                    }
                    else if (datagrid != null)
                    {
                        tParentGrid.Children.Add(datagrid);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Shows the property panel section for the selected row's Type. GrdFeatureGridInfo covers
    /// GridLayout, Grid and DragDropBasicGridView, GrdFeatureStackInfo covers StackPanel, and
    /// GrdFeatureInputInfo covers the four input kinds. All three are hidden first, so any other
    /// type shows none. Setting DataContext to null or to an empty view returns early and leaves
    /// the sections as they were.
    /// </summary>
    private void GrdProperty_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (this.GrdProperty.DataContext != null)
        {
            if (this.GrdProperty.DataContext is DataView)
            {
                DataView tSource = this.GrdProperty.DataContext as DataView;
                // An empty view occurs when the name filter matches no row, and reading tSource[0]
                // would then throw.
                if (tSource.Count == 0)
                {
                    return;
                }
                string sType = tSource[0]["Type"].ToString();

                this.GrdFeatureGridInfo.Visibility = Visibility.Hidden;
                this.GrdFeatureStackInfo.Visibility = Visibility.Hidden;
                this.GrdFeatureInputInfo.Visibility = Visibility.Hidden;
                switch (sType)
                {
                    case "GridLayout":
                    case "Grid":
                    case "DragDropBasicGridView":
                        this.GrdFeatureGridInfo.Visibility = Visibility.Visible;
                        break;

                    case "StackPanel":
                        this.GrdFeatureStackInfo.Visibility = Visibility.Visible;
                        break;

                    case "Label":
                    case "InputElement":
                    case "Button":
                    case "CheckBox":
                        this.GrdFeatureInputInfo.Visibility = Visibility.Visible;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Offers to save before closing, then restores the culture saved in the constructor. Save runs
    /// first, so its conversions and comparisons still run under en-US.
    /// </summary>
    private void frmDesign_Closing(object sender, CancelEventArgs e)
    {
        Save(true);
        Thread.CurrentThread.CurrentCulture = culInfo;
    }

    /// <summary>
    /// Collects changes and hands them to FrmSaveTemplate. It first writes each XamDataGrid's
    /// current field layout back into its working row. It then pairs baseline and working rows by
    /// Name and keeps the working rows where any layout column differs as text. When closing, the
    /// user is asked first, while Ctrl+S saves without asking. Changed rows go to a temporary XML
    /// file, fields equal to those in Fa11_tmp.xml are stripped, and the dialog receives the file.
    /// </summary>
    private void Save(bool isClosing)
    {
        bool choice = false;
        Dictionary<string, string> changedBrowse = new Dictionary<string, string>();
        foreach (XamDataGrid _xGrid in lstDataGridView)
        {

            // Rebuilds the browse string in displayed order. Each field's entry goes into the slot
            // of its ActualPosition.Column, so columns the user moved are saved in their new
            // order. An entry is name, width and Tag joined by ':', with FL inserted when the
            // field is fixed near. A null Tag leaves an empty last part.
            string[] sBrowse = new string[_xGrid.FieldLayouts[0].Fields.Count];
            foreach (Field f in _xGrid.FieldLayouts[0].Fields)
            {
                string currArrTag = "";
                currArrTag = currArrTag + f.Name + ":" + f.Width.ToString();
                if (f.FixedLocation == FixedFieldLocation.FixedToNearEdge)
                {
                    currArrTag = currArrTag + ":FL";
                }
                currArrTag = currArrTag + ":" + f.Tag;
                sBrowse[f.ActualPosition.Column] = currArrTag;
            }

            // The baseline string for the same grid is split the same way and compared slot by
            // slot, and an unchanged slot becomes empty. For example, if slot 0 matches and slot 1
            // differs, the reduced string is ";" followed by the new slot 1 entry. Positions are
            // kept while unchanged entries are blanked.
            string[] oldArrBrow = this._dsSource.Tables[0].Select("Name LIKE '" + _xGrid.Name + "'")[0]["StringBrowse"].ToString().Split(';');
            string[] sBrowse2 = new string[sBrowse.Length]; 
            for(int i = 0; i < sBrowse.Length; i++)
            {
                if (sBrowse[i] != oldArrBrow[i])
                {
                    sBrowse2[i] = sBrowse[i];
                }
                else
                {
                    sBrowse2[i] = "";
                }
            }

            // This write fires FrmDesigner_ColumnChanged, which has no case for "DataGridView" and
            // so leaves the grid control alone. The working row keeps the full string; only the
            // saved file gets the reduced one.
            this._dsCurrent.Tables[0].Select("Name LIKE '" + _xGrid.Name + "'")[0]["StringBrowse"] = string.Join(";", sBrowse);
            // The reduced string is kept per grid name and substituted only into the rows written
            // to the XML below.
            changedBrowse[_xGrid.Name] = string.Join(";", sBrowse2);
        }

        // Pairs baseline and working rows that share a Name and keeps the working row whenever any
        // listed column differs as text. Rows present in only one table never appear. The query is
        // lazy, so Count and the later foreach each run it again against the tables as they are at
        // that moment.
        IEnumerable<DataRow> nowDT = (from tbSource in this._dsSource.Tables[0].AsEnumerable()
                         join tbCurrent in this._dsCurrent.Tables[0].AsEnumerable()
                         on tbSource["Name"] equals tbCurrent["Name"]
                         select new
                         {
                             tbSource = tbSource,
                             tbCurrent = tbCurrent
                         }
                        ).Where(a => !a.tbSource["ParentName"].ToString().Equals(a.tbCurrent["ParentName"].ToString()) ||
                              !a.tbSource["RowCount"].ToString().Equals(a.tbCurrent["RowCount"].ToString()) ||
                              !a.tbSource["RowHeights"].ToString().Equals(a.tbCurrent["RowHeights"].ToString()) ||
                              !a.tbSource["HeightPerRow"].ToString().Equals(a.tbCurrent["HeightPerRow"].ToString()) ||
                              !a.tbSource["ColumnCount"].ToString().Equals(a.tbCurrent["ColumnCount"].ToString()) ||
                              !a.tbSource["ColumnWidths"].ToString().Equals(a.tbCurrent["ColumnWidths"].ToString()) ||
                              !a.tbSource["WidthPerColumn"].ToString().Equals(a.tbCurrent["WidthPerColumn"].ToString()) ||
                              !a.tbSource["GridRow"].ToString().Equals(a.tbCurrent["GridRow"].ToString()) ||
                              !a.tbSource["GridRowSpan"].ToString().Equals(a.tbCurrent["GridRowSpan"].ToString()) ||
                              !a.tbSource["GridColumn"].ToString().Equals(a.tbCurrent["GridColumn"].ToString()) ||
                              !a.tbSource["GridColumnSpan"].ToString().Equals(a.tbCurrent["GridColumnSpan"].ToString()) ||
                              !a.tbSource["Orientation"].ToString().Equals(a.tbCurrent["Orientation"].ToString()) ||
                              !a.tbSource["TabIndex"].ToString().Equals(a.tbCurrent["TabIndex"].ToString()) ||
                              !a.tbSource["HorizontalAlignment"].ToString().Equals(a.tbCurrent["HorizontalAlignment"].ToString()) ||
                              !a.tbSource["VerticalAlignment"].ToString().Equals(a.tbCurrent["VerticalAlignment"].ToString()) ||
                              !a.tbSource["Margin"].ToString().Equals(a.tbCurrent["Margin"].ToString()) ||
                              !a.tbSource["Width"].ToString().Equals(a.tbCurrent["Width"].ToString()) ||
                              !a.tbSource["Height"].ToString().Equals(a.tbCurrent["Height"].ToString()) ||
                              !a.tbSource["Visibility"].ToString().Equals(a.tbCurrent["Visibility"].ToString()) ||
                              !a.tbSource["StringBrowse"].ToString().Equals(a.tbCurrent["StringBrowse"].ToString())
                            ).Select(a => a.tbCurrent);

        // With no differing row there is nothing to save, and the method returns without a prompt
        // or a file.
        if (nowDT.Count() > 0)
        {
            if (isClosing)
            {
                // Only the closing path asks. Answering No discards the changes for this session,
                // since the form is closing anyway.
                if (MessageBox.Show("Do you want to save?", "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    choice = true;
                }
            }
            else
            {
                choice = true;
            }
            if (choice)
            {

                //-----------FOR SAVE
                DataSet clone = this._dsSource.Clone();
                foreach (DataRow dr in nowDT)
                {
                    // ItemArray copies values by column position. This works because the clone has
                    // the baseline's columns and the working table is a Copy of the same DataSet.
                    DataRow row = clone.Tables[0].Rows.Add(dr.ItemArray);
                    if (changedBrowse.ContainsKey(row["Name"].ToString()))
                        row["StringBrowse"] = changedBrowse[row["Name"].ToString()];
                }
                // The changed rows go to a fixed file name in the user's temp folder and overwrite
                // any earlier file of that name.
                string pathTemp = System.IO.Path.GetTempPath();
                clone.WriteXml(pathTemp + "\\Fa11_tmp_changed.xml");

                XDocument changedDoc = XDocument.Load(pathTemp + "\\Fa11_tmp_changed.xml");
                // The comparison base is Fa11_tmp.xml in the same folder. It has to exist already,
                // because XDocument.Load throws otherwise.
                XDocument oldDoc = XDocument.Load(pathTemp + "\\Fa11_tmp.xml");

                // For every Object element in the changed file, the element with the same Name in
                // the base file is found, and First throws if there is none. Each child whose text
                // equals the base value is removed, except Type and Name, which identify the
                // object. The number of Object elements stays constant during the loop because
                // only their children are removed.
                for (int iCurrOldDocument = 0; iCurrOldDocument < changedDoc.Descendants("Object").Count(); iCurrOldDocument++)
                {
                    XElement objectA = changedDoc.Descendants("Object").ElementAt(iCurrOldDocument);
                    XElement objectB = oldDoc.Descendants("Object").Where(b => b.Element("Name").Value == objectA.Element("Name").Value).First();

                    // Children are copied to an array first, because removing nodes from a live
                    // LINQ to XML sequence while enumerating it would disturb the iteration.
                    XElement[] removableElement = objectA.Elements().ToArray();

                    foreach (XElement x in removableElement)
                    {
                        if (x.Value == objectB.Element(x.Name).Value && x.Name != "Type" && x.Name != "Name")
                        {
                            x.Remove();
                        }
                    }
                }

                // The stripped document overwrites the changed file, so the dialog sees only
                // differing fields plus Type and Name.
                changedDoc.Save(pathTemp + "\\Fa11_tmp_changed.xml");

                // The dialog gets the stripped file's path. Only a true result replaces the
                // baseline with a copy of the working set, so a cancelled save is offered again
                // next time.
                FrmSaveTemplate frmSaveTemplate = new FrmSaveTemplate(StartupBase.SysObj, this._languageID, pathTemp + "\\Fa11_tmp_changed.xml");
                if (frmSaveTemplate.ShowDialog() == true)
                {
                    this._dsSource = this._dsCurrent.Copy();
                }
                //---------FOR SAVE
            }
        }
    }

    /// <summary>
    /// Ctrl+S anywhere in the form saves without the confirmation prompt. Key state is read from
    /// Keyboard, and the event is not marked handled, so the focused control still receives the
    /// key.
    /// </summary>
    private void frmDesign_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (Keyboard.IsKeyDown(Key.S))
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                Save(false);
            }
        }
    }

    /// <summary>
    /// After the window has closed, drops the DataSets, lists and grid map, then forces a full
    /// collection. The second Collect reclaims objects whose finalizers ran during
    /// WaitForPendingFinalizers.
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

        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
    }
}
