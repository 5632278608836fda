/*
 * Builds a live design surface from a layout table and lets the user move and edit the elements,
 * then hands the changes on for saving. The constructor keeps two copies of that table, _dsSource
 * as the baseline and _dsCurrent as the working copy. CreateUI walks the rows by ParentName,
 * builds one WPF element per row and wires click or focus handlers that bind the element's row to
 * the GrdProperty panel. Edits in that panel raise ColumnChanged, which FrmDesigner_ColumnChanged
 * turns into Create* calls or a ChangeParent move; drops reported by DragDropHelper also end in
 * ChangeParent, which writes the new cell and parent back into the row. Save compares the two
 * tables, trims the changed rows against an XML file in the temp folder and shows FrmSaveTemplate.
 * The thread culture is en-US from construction until the window closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Linq;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using DalnoLio.ControlLib;

namespace DalnoLio
{
	/// <summary>
	/// Interaction logic for frmDesign.xaml
	/// </summary>
	public partial class FrmDesign : Form
	{
		/// <summary>
		/// Culture of the creating thread, saved before the constructor forces en-US and put back
		/// by frmDesign_Closing after the closing save has run.
		/// </summary>
		private System.Globalization.CultureInfo culInfo;

		#region PRIVATE VARIABLES

		/// <summary>
		/// Baseline copy of the layout table that Save compares against. After a confirmed save it
		/// becomes a copy of _dsCurrent with each data grid's full StringBrowse put back, so the
		/// next comparison starts from what was just saved.
		/// </summary>
		private DataSet _dsSource = null;
		/// <summary>
		/// Working copy. The property panel edits its first table through DefaultView, and
		/// ChangeParent and Save write into it. Every designed element is looked up here by its
		/// Name column, so names are expected to be unique.
		/// </summary>
		private DataSet _dsCurrent = null;
		/// <summary>
		/// Names of the container elements that can receive a dropped control: GridLayout,
		/// StackPanel, Grid and DragDropBasicGridView rows, added by CreateUI.
		/// DragDropHelper_ItemDropped ignores any drop whose target name is not in this list, and
		/// the txtParent choices are built from it.
		/// </summary>
		private ArrayList lstLayout = new ArrayList();
		/// <summary>
		/// This list and the next three hold exactly the strings that the alignment, visibility and
		/// orientation switches in the Create* methods recognise. They only feed the combo boxes
		/// and are filled in the constructor.
		/// </summary>
		private ArrayList lstHorizontalAlignment = new ArrayList();
		private ArrayList lstVerticalAlignment = new ArrayList();
		private ArrayList lstVisibility = new ArrayList();
		private ArrayList lstOrientation = new ArrayList();
		/// <summary>
		/// Every XamDataGrid built by CreateUI, in build order. The constructor reads it to map
		/// grids to tabs, and Save rebuilds each grid's StringBrowse from it.
		/// </summary>
		private ArrayList lstDataGridView = new ArrayList();
		/// <summary>
		/// Maps a data grid to the Name of the TabItemEx found above it; grids with no such tab are
		/// left out. The Ctrl+Tab handler of a tab reads it to know which grids to cycle.
		/// </summary>
		private Dictionary<XamDataGrid, string> refDataGridTabItem = new Dictionary<XamDataGrid, string>();
		private string _languageID = string.Empty;
		private bool _isAddNew = false;

		#endregion PRIVATE VARIABLES

		#region SYSTEM LOAD

		/// <summary>
		/// Both copies are taken from ds, so edits made in the designer do not reach the caller's
		/// DataSet. The order of steps matters. The culture switch comes before any value is
		/// parsed. CreateUI must run before the combo boxes are filled and before the grid-to-tab
		/// map is built, because it is what fills lstLayout and lstDataGridView.
		/// </summary>
		public FrmDesign(DataSet ds, SysLib.SysObject sysObj, string languageid, bool isAddNew)
		{
			culInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");

			InitializeComponent();

			_dsSource = ds.Copy();
			_dsCurrent = ds.Copy();
			_languageID = languageid;
			_isAddNew = isAddNew;

			// An empty parent name selects the rows at the top of the tree. CreateUI recurses from
			// there and hangs the root elements on GridVisual.
			CreateUI(_dsCurrent, "", GridVisual);

			#region MAIN INFO LOAD

			//HorizontalAlignment
			lstHorizontalAlignment.Add("Center");
			lstHorizontalAlignment.Add("Left");
			lstHorizontalAlignment.Add("Right");
			lstHorizontalAlignment.Add("Stretch");

			//VerticalAlignment
			lstVerticalAlignment.Add("Bottom");
			lstVerticalAlignment.Add("Center");
			lstVerticalAlignment.Add("Stretch");
			lstVerticalAlignment.Add("Top");

			//Visibility
			lstVisibility.Add("Collapsed");
			lstVisibility.Add("Hidden");
			lstVisibility.Add("Visible");

			//Orientation
			lstOrientation.Add("Horizontal");
			lstOrientation.Add("Vertical");

			// ToArray takes a snapshot, so the combo boxes show the containers present at this
			// point; names added to lstLayout later would not appear in them.
			txtParent.ItemsSource = lstLayout.ToArray(typeof(string)) as string[];
			txtHorizontalAlignment.ItemsSource = lstHorizontalAlignment.ToArray(typeof(string)) as string[];
			txtVerticalAlignment.ItemsSource = lstVerticalAlignment.ToArray(typeof(string)) as string[];
			txtVisibility.ItemsSource = lstVisibility.ToArray(typeof(string)) as string[];
			txtOrientation.ItemsSource = lstOrientation.ToArray(typeof(string)) as string[];

			#endregion MAIN INFO LOAD

			// From here on, every committed change to a row of the working table, such as one
			// typed into the property panel, reaches FrmDesigner_ColumnChanged, which applies it
			// to the live control. ChangeParent unhooks this handler around its own writes.
			_dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);

			// ItemDropped is subscribed through the DragDropHelper type, so every drop the helper
			// reports arrives at DragDropHelper_ItemDropped.
			DragDropHelper.ItemDropped += new EventHandler<DragDropEventArgs>(DragDropHelper_ItemDropped);

			foreach (XamDataGrid _dataGrid in this.lstDataGridView)
			{
				// GetParentControl2 is asked for a TabItemEx above the grid. Grids for which it
				// returns null are not mapped and so never take part in Ctrl+Tab cycling.
				TabItemEx _tabItem = ControlFunction.GetParentControl2(_dataGrid, typeof(TabItemEx)) as TabItemEx;
				if (_tabItem != null)
					refDataGridTabItem.Add(_dataGrid, _tabItem.Name);
			}
		}
		
		/// <summary>
		/// Returns the row and column of the parent cell that contains p. It uses the measured
		/// ActualHeight and ActualWidth, so it needs a completed layout pass. Rows are walked top
		/// to bottom, adding each height to top; inside the matching row the columns are walked,
		/// adding widths to left. Example: row heights 30 and 40, column widths 100 and 100, p =
		/// (150, 50). Row 0 fails because 50 is not below 30, so top becomes 30; row 1 spans 30 to
		/// 70 and matches. Column 0 fails and left becomes 100; column 1 spans 100 to 200, so (1,
		/// 1) is returned.
		/// </summary>
		private Position FindPosition(Grid parent, System.Windows.Point p)
		{
			Position position = new Position();
			int rowCount = parent.RowDefinitions.Count;
			int columnCount = parent.ColumnDefinitions.Count;
			double left = 0.0;
			double top = 0.0;
			for (int i = 0; i < rowCount; i++)
			{
				// Both bounds are strict, so a point lying exactly on a row or column edge, or on
				// the top or left border, matches no cell.
				if (p.Y > top && p.Y < top + parent.RowDefinitions[i].ActualHeight)
				{
					for (int j = 0; j < columnCount; j++)
					{
						if (p.X > left && p.X < left + parent.ColumnDefinitions[j].ActualWidth)
						{
							return new Position(i, j);
						}
						left += parent.ColumnDefinitions[j].ActualWidth;
					}
				}
				else
				{
					top += parent.RowDefinitions[i].ActualHeight;
				}
			}
			// No cell matched, so the parameterless Position is returned. ChangeParent only places
			// the control when neither iRow nor iColumn is -1.
			return position;
		}

		/// <summary>
		/// The dragged element is e.Content and the element it was dropped on is e.parentControl;
		/// the dragged element's current logical Parent is the old container. The move happens only
		/// when the target's Name is one of the registered layout containers, and e.TargetPosition
		/// is passed on so ChangeParent can pick the cell. Any exception, such as a cast failing
		/// because one of these is not a FrameworkElement, ends up in a message box.
		/// </summary>
		private void DragDropHelper_ItemDropped(object sender, DragDropEventArgs e)
		{
			try {
				FrameworkElement item = (FrameworkElement)e.Content;
				FrameworkElement target = (FrameworkElement)e.parentControl;
				FrameworkElement parent = (FrameworkElement)item.Parent;


				if (this.lstLayout.Contains(target.Name))
					this.ChangeParent(item, target, parent, e.TargetPosition);

			}
			catch (Exception ex) {
				MessageBox.Show(ex.Message);
			}

		}

		#endregion SYSTEM LOAD

		#region CHANGE PARENT
		
		/// <summary>
		/// Applies a committed change in the working table to the live control. The control is
		/// found by the row's Name through LogicalTreeHelper.FindLogicalNode and cast to the class
		/// its Type column implies. A change to ParentName moves the control under the element that
		/// carries that name. A change to any other column reapplies every placement and appearance
		/// column of the row through the matching Create* method. TabItemEx and DataGridView rows
		/// are not handled here.
		/// </summary>
		private void FrmDesigner_ColumnChanged(object sender, DataColumnChangeEventArgs e)
		{
			// A new value of DBNull is not applied, so a cell that is emptied leaves the control
			// as it was.
			if ((e.Row != null) && (e.Row[e.Column.ColumnName] != DBNull.Value))
			{
				DataRow _selectRow = e.Row;

				switch (_selectRow["Type"].ToString())
				{
					#region LAYOUT
					case "GridLayout":
						// The lookup walks the logical tree from the window by Name. If nothing
						// carries that name, the change is dropped without notice.
						GridLayout _gridLayout = (GridLayout)LogicalTreeHelper.FindLogicalNode(this, _selectRow["Name"].ToString());
						if (_gridLayout != null)
						{
							//Parent
							if (e.Column.ColumnName.Equals("ParentName"))
							{
								// An empty Point tells ChangeParent that there is no drop
								// position, so the control keeps its current GridRow and
								// GridColumn. ChangeParent adds the control only to GridLayout,
								// StackPanel, Grid and DragDropBasicGridView parents.
								FrameworkElement _parentLayout = LogicalTreeHelper.FindLogicalNode(this, _selectRow["ParentName"].ToString()) as FrameworkElement;
								if (_parentLayout != null)
									this.ChangeParent(_gridLayout, _parentLayout, _gridLayout.Parent as FrameworkElement, new System.Windows.Point());
							}
							else
								this.CreateGridLayout(_gridLayout, _selectRow);
						}
						
						break;
					#endregion LAYOUT
					#region STACKPANEL
					case "StackPanel":
						StackPanel _stackPanel = (StackPanel)LogicalTreeHelper.FindLogicalNode(this, _selectRow["Name"].ToString());
						if (_stackPanel != null)
						{
							//Parent
							if (e.Column.ColumnName.Equals("ParentName"))
							{
								FrameworkElement _parentLayout = LogicalTreeHelper.FindLogicalNode(this, _selectRow["ParentName"].ToString()) as FrameworkElement;
								if (_parentLayout != null)
									this.ChangeParent(_stackPanel, _parentLayout, _stackPanel.Parent as FrameworkElement, new System.Windows.Point());
							}
							else
								this.CreateStackPanel(_stackPanel, _selectRow);
						}
						
						break;
					#endregion STACKPANEL
					#region TABCONTROL
					// A tab control has no ParentName branch. Every change, ParentName included,
					// just reapplies its placement and look.
					case "TabControl":
						XamTabControl _tabControl = (XamTabControl)LogicalTreeHelper.FindLogicalNode(this, _selectRow["Name"].ToString());
						if (_tabControl != null)
							this.CreateTabControl(_tabControl, _selectRow);
						break;
					#endregion TABCONTROL
					#region GROUPBOX
					case "GroupBox":
						GroupBox _groupBox = (GroupBox)LogicalTreeHelper.FindLogicalNode(this, _selectRow["Name"].ToString());
						if (_groupBox != null)
						{
							//Parent
							if (e.Column.ColumnName.Equals("ParentName"))
							{
								FrameworkElement _parentLayout = LogicalTreeHelper.FindLogicalNode(this, _selectRow["ParentName"].ToString()) as FrameworkElement;
								if (_parentLayout != null)
									this.ChangeParent(_groupBox, _parentLayout, _groupBox.Parent as FrameworkElement, new System.Windows.Point());
							}
							else
								this.CreateGroupBox(_groupBox, _selectRow);
						}

						break;
					#endregion GROUPBOX
					#region CONTROLS
					// Label rows are built as TextBlock elements, so the cast is to TextBlock.
					case "Label":
						TextBlock _label = (TextBlock)LogicalTreeHelper.FindLogicalNode(this, _selectRow["Name"].ToString());
						if (_label != null)
						{
							//Parent
							if (e.Column.ColumnName.Equals("ParentName"))
							{
								FrameworkElement _parentLayout = LogicalTreeHelper.FindLogicalNode(this, _selectRow["ParentName"].ToString()) as FrameworkElement;
								if (_parentLayout != null)
									this.ChangeParent(_label, _parentLayout, _label.Parent as FrameworkElement, new System.Windows.Point());
							}
							else
								this.CreateLabel(_label, _selectRow);
						}

						break;
					// InputElement rows are built as read-only TextBox elements, so the cast is to
					// TextBox.
					case "InputElement":
						TextBox _textBox = (TextBox)LogicalTreeHelper.FindLogicalNode(this, _selectRow["Name"].ToString());
						if (_textBox != null)
						{
							//Parent
							if (e.Column.ColumnName.Equals("ParentName"))
							{
								FrameworkElement _parentLayout = LogicalTreeHelper.FindLogicalNode(this, _selectRow["ParentName"].ToString()) as FrameworkElement;
								if (_parentLayout != null)
									this.ChangeParent(_textBox, _parentLayout, _textBox.Parent as FrameworkElement, new System.Windows.Point());
							}
							else
								this.CreateTextBox(_textBox, _selectRow);
						}

						break;
					case "Button":
						Button _button = (Button)LogicalTreeHelper.FindLogicalNode(this, _selectRow["Name"].ToString());
						if (_button != null)
						{
							//Parent
							if (e.Column.ColumnName.Equals("ParentName"))
							{
								FrameworkElement _parentLayout = LogicalTreeHelper.FindLogicalNode(this, _selectRow["ParentName"].ToString()) as FrameworkElement;
								if (_parentLayout != null)
									this.ChangeParent(_button, _parentLayout, _button.Parent as FrameworkElement, new System.Windows.Point());
							}
							else
								this.CreateButton(_button, _selectRow);
						}
						
						break;
					case "CheckBox":
						CheckBox _checkbox = (CheckBox)LogicalTreeHelper.FindLogicalNode(this, _selectRow["Name"].ToString());
						if (_checkbox != null)
						{
							//Parent
							if (e.Column.ColumnName.Equals("ParentName"))
							{
								FrameworkElement _parentLayout = LogicalTreeHelper.FindLogicalNode(this, _selectRow["ParentName"].ToString()) as FrameworkElement;
								if (_parentLayout != null)
									this.ChangeParent(_checkbox, _parentLayout, _checkbox.Parent as FrameworkElement, new System.Windows.Point());
							}
							else
								this.CreateCheckBox(_checkbox, _selectRow);
						}

						break;
					#endregion CONTROLS
					#region GRIDVIEW
					// Grid and DragDropBasicGridView are separate Type values. Each maps to its
					// own element class and its own Create* method.
					case "Grid":
						Grid _grid = (Grid)LogicalTreeHelper.FindLogicalNode(this, _selectRow["Name"].ToString());
						if (_grid != null)
						{
							//Parent
							if (e.Column.ColumnName.Equals("ParentName"))
							{
								FrameworkElement _parentLayout = LogicalTreeHelper.FindLogicalNode(this, _selectRow["ParentName"].ToString()) as FrameworkElement;
								if (_parentLayout != null)
									this.ChangeParent(_grid, _parentLayout, _grid.Parent as FrameworkElement, new System.Windows.Point());
							}
							else
								this.CreateGrid(_grid, _selectRow);
						}

						break;
					case "DragDropBasicGridView":
						DragDropBasicGridView _dragDropBasicGridView = (DragDropBasicGridView)LogicalTreeHelper.FindLogicalNode(this, _selectRow["Name"].ToString());
						if (_dragDropBasicGridView != null)
						{
							//Parent
							if (e.Column.ColumnName.Equals("ParentName"))
							{
								FrameworkElement _parentLayout = LogicalTreeHelper.FindLogicalNode(this, _selectRow["ParentName"].ToString()) as FrameworkElement;
								if (_parentLayout != null)
									this.ChangeParent(_dragDropBasicGridView, _parentLayout, _dragDropBasicGridView.Parent as FrameworkElement, new System.Windows.Point());
							}
							else
								this.CreateDragDropBasicGridView(_dragDropBasicGridView, _selectRow);
						}
						break;
					#endregion GRIDVIEW
				}
			}
		}

		/// <summary>
		/// Change parent
		/// </summary>
		/// <param name="control"></param>
		/// <param name="_newParent"></param>
		/// <param name="_oldParent"></param>
		/// <param name="point"></param>
		private void ChangeParent(FrameworkElement control, FrameworkElement _newParent, FrameworkElement _oldParent, System.Windows.Point point)
		{
			// The move has two stages: detach the control from its old container, then attach it
			// to the new one. A WPF element can have only one logical parent, so the removal comes
			// first. The switch matches the exact runtime class name, not derived types.
			try
			{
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

				// GridLayout and DragDropBasicGridView both derive from Grid, since both are
				// passed to FindPosition as a Grid. That is why the exact type name, not an is
				// check, chooses the branch.
				switch (_newParent.GetType().Name)
				{
					case "GridLayout":
						// A default Point (0, 0) means the call came from the property panel
						// rather than from a drop. A real drop at exactly (0, 0) is handled the
						// same way.
						if (point != default(System.Windows.Point))
						{
							Position _position = FindPosition(_newParent as GridLayout, point);
							// If the point hit no cell, the control still moves but keeps whatever
							// Grid.Row and Grid.Column it already had.
							if (_position.iRow != -1 && _position.iColumn != -1)
							{
								GridLayout.SetRow(control, _position.iRow);
								GridLayout.SetColumn(control, _position.iColumn);

								// The row is updated only once the property panel has been bound
								// to the table; GrdProperty.DataContext is set on the first
								// selection. Before that, a move changes the screen but not the
								// working table.
								if (GrdProperty.DataContext != null)
								{
									// The handler is detached around these writes. Otherwise the
									// ParentName write would re-enter FrmDesigner_ColumnChanged
									// and call ChangeParent again for the same control. Removing a
									// freshly created delegate works because delegates compare
									// equal by target and method.
									_dsCurrent.Tables[0].ColumnChanged -= new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
									// The filter uses LIKE with the control's Name and no
									// wildcards, so it acts as an equality test. A row with that
									// Name must exist, since [0] is read without a check.
									DataRow _dragRow = _dsCurrent.Tables[0].Select("Name LIKE '" + control.Name + "'")[0];
									// _dragRow is the row of the dragged control, found by Name.
									// The new cell and parent are written into that row.
									_dragRow["GridRow"] = _position.iRow;
									_dragRow["GridColumn"] = _position.iColumn;
									_dragRow["ParentName"] = (_newParent as GridLayout).Name;
									_dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
								}
							}
						}
						else
						{
							if (GrdProperty.DataContext != null)
							{
								_dsCurrent.Tables[0].ColumnChanged -= new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
								// With no drop point, the call came from an edit in the property
								// panel. Its DataView is filtered to the edited row, so index 0 is
								// that row, and ParentName is written again with the parent's
								// actual Name.
								DataView dataView = GrdProperty.DataContext as DataView;
								dataView[0]["ParentName"] = (_newParent as GridLayout).Name;
								_dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
							}
						}
						(_newParent as GridLayout).Children.Add(control);
						// UpdateLayout runs a layout pass at once, so the ActualWidth and
						// ActualHeight that FindPosition measures are current for the next drop.
						control.UpdateLayout();
						break;
					// A StackPanel has no cells. The control is appended at the end of the stack
					// and only ParentName is recorded, whether or not a drop point was given.
					case "StackPanel":
						if (GrdProperty.DataContext != null)
						{
							_dsCurrent.Tables[0].ColumnChanged -= new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
							DataRow _dragRow = _dsCurrent.Tables[0].Select("Name LIKE '" + control.Name + "'")[0];
							_dragRow["ParentName"] = (_newParent as StackPanel).Name;
							_dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
						}
						(_newParent as StackPanel).Children.Add(control);
						control.UpdateLayout();
						break;
					case "Grid":
						if (point != default(System.Windows.Point))
						{
							Position _position = FindPosition(_newParent as Grid, point);
							if (_position.iRow != -1 && _position.iColumn != -1)
							{
								Grid.SetRow(control, _position.iRow);
								Grid.SetColumn(control, _position.iColumn);

								if (GrdProperty.DataContext != null)
								{
									_dsCurrent.Tables[0].ColumnChanged -= new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
									DataRow _dragRow = _dsCurrent.Tables[0].Select("Name LIKE '" + control.Name + "'")[0];
									_dragRow["GridRow"] = _position.iRow;
									_dragRow["GridColumn"] = _position.iColumn;
									_dragRow["ParentName"] = (_newParent as Grid).Name;
									_dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
								}
							}
						}
						else
						{
							if (GrdProperty.DataContext != null)
							{
								_dsCurrent.Tables[0].ColumnChanged -= new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
								DataView dataView = GrdProperty.DataContext as DataView;
								dataView[0]["ParentName"] = (_newParent as Grid).Name;
								_dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
							}
						}
						(_newParent as Grid).Children.Add(control);
						control.UpdateLayout();
	                    break;
	                case "DragDropBasicGridView":
						if (point != default(System.Windows.Point))
						{
							Position _position = FindPosition(_newParent as DragDropBasicGridView, point);
							if (_position.iRow != -1 && _position.iColumn != -1)
							{
								// DragDropBasicGridView is a Grid, so the plain Grid attached
								// properties place the child.
								Grid.SetRow(control, _position.iRow);
								Grid.SetColumn(control, _position.iColumn);

								if (GrdProperty.DataContext != null)
								{
									_dsCurrent.Tables[0].ColumnChanged -= new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
									DataRow _dragRow = _dsCurrent.Tables[0].Select("Name LIKE '" + control.Name + "'")[0];
									_dragRow["GridRow"] = _position.iRow;
									_dragRow["GridColumn"] = _position.iColumn;
									_dragRow["ParentName"] = (_newParent as DragDropBasicGridView).Name;
									_dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
								}
							}
						}
						else
						{
							if (GrdProperty.DataContext != null)
							{
								_dsCurrent.Tables[0].ColumnChanged -= new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
								DataView dataView = GrdProperty.DataContext as DataView;
								dataView[0]["ParentName"] = (_newParent as DragDropBasicGridView).Name;
								_dsCurrent.Tables[0].ColumnChanged += new DataColumnChangeEventHandler(FrmDesigner_ColumnChanged);
							}
						}
						(_newParent as DragDropBasicGridView).Children.Add(control);
						control.UpdateLayout();
						break;
	            }
			}
			catch (Exception ex)
			{
				// Any failure here, such as no row for the control's Name, is shown in a message
				// box. Steps already done, such as the removal from the old parent, stay done.
				MessageBox.Show(ex.Message);
			}
		}

		#endregion CHANGE PARENT

		#region CREATE UI

        #region LAYOUT
        /// <summary>
        /// Copies one row of the layout table onto a GridLayout: its own row and column setup, its
        /// cell and spans in the parent, alignment, margin and size. It is called both when
        /// CreateUI builds the element and when FrmDesigner_ColumnChanged reapplies an edited row.
        /// Each call resets all of these values from the row.
        /// </summary>
        private void CreateGridLayout(GridLayout grid, DataRow rowInformation)
        {
            // The counts and size strings are handed to GridLayout as they stand; GridLayout
            // itself turns them into row and column definitions.
            grid.RowCount = Convert.ToInt32(rowInformation["RowCount"]);
            grid.RowHeights = rowInformation["RowHeights"].ToString();
            grid.HeightPerRow = Convert.ToDouble(rowInformation["HeightPerRow"]);
            grid.ColumnCount = Convert.ToInt32(rowInformation["ColumnCount"]);
            grid.ColumnWidths = rowInformation["ColumnWidths"].ToString();
            grid.WidthPerColumn = Convert.ToDouble(rowInformation["WidthPerColumn"]);

            // These attached values only take effect when the parent is a Grid or one of its
            // subclasses; other parents ignore them.
            GridLayout.SetRow(grid, Convert.ToInt32(rowInformation["GridRow"]));
            GridLayout.SetRowSpan(grid, Convert.ToInt32(rowInformation["GridRowSpan"]));
            GridLayout.SetColumn(grid, Convert.ToInt32(rowInformation["GridColumn"]));
            GridLayout.SetColumnSpan(grid, Convert.ToInt32(rowInformation["GridColumnSpan"]));

            // An alignment string outside the four listed cases leaves the current value. For a
            // newly created element, that is the WPF default, Stretch.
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
            // Margin is four comma-separated numbers in Thickness order: left, top, right, bottom.
            // Example: "5,10,5,0" gives left 5, top 10, right 5, bottom 0. A string with fewer
            // than four parts throws IndexOutOfRangeException, and extra parts are ignored.
            string[] _arrMargin = rowInformation["Margin"].ToString().Split(',');
            grid.Margin = new Thickness(Convert.ToDouble(_arrMargin[0])
                                        , Convert.ToDouble(_arrMargin[1])
                                        , Convert.ToDouble(_arrMargin[2])
                                        , Convert.ToDouble(_arrMargin[3]));
            // Width and Height are converted as doubles under the en-US culture; text that is not
            // a number throws.
            grid.Width = Convert.ToDouble(rowInformation["Width"]);
            grid.Height = Convert.ToDouble(rowInformation["Height"]);
        }
        
        /// <summary>
        /// Same placement, alignment, margin and size mapping as CreateGridLayout, without the row
        /// and column setup. CreateUI assigns the group box's single Content afterwards.
        /// </summary>
        private void CreateGroupBox(GroupBox group, DataRow rowInformation)
        {
            GridLayout.SetRow(group, Convert.ToInt32(rowInformation["GridRow"]));
            GridLayout.SetRowSpan(group, Convert.ToInt32(rowInformation["GridRowSpan"]));
            GridLayout.SetColumn(group, Convert.ToInt32(rowInformation["GridColumn"]));
            GridLayout.SetColumnSpan(group, Convert.ToInt32(rowInformation["GridColumnSpan"]));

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
            string[] _arrMargin = rowInformation["Margin"].ToString().Split(',');
            group.Margin = new Thickness(Convert.ToDouble(_arrMargin[0])
                                        , Convert.ToDouble(_arrMargin[1])
                                        , Convert.ToDouble(_arrMargin[2])
                                        , Convert.ToDouble(_arrMargin[3]));
            group.Width = Convert.ToDouble(rowInformation["Width"]);
            group.Height = Convert.ToDouble(rowInformation["Height"]);
        }

        /// <summary>
        /// Adds Orientation to the common mapping. Only "Horizontal" and "Vertical" are recognised;
        /// any other text keeps the current orientation, which is Vertical for a new StackPanel.
        /// </summary>
        private void CreateStackPanel(StackPanel stack, DataRow rowInformation)
        {
            GridLayout.SetRow(stack, Convert.ToInt32(rowInformation["GridRow"]));
            GridLayout.SetRowSpan(stack, Convert.ToInt32(rowInformation["GridRowSpan"]));
            GridLayout.SetColumn(stack, Convert.ToInt32(rowInformation["GridColumn"]));
            GridLayout.SetColumnSpan(stack, Convert.ToInt32(rowInformation["GridColumnSpan"]));

            switch (rowInformation["Orientation"].ToString())
            {
                case "Horizontal":
                    stack.Orientation = Orientation.Horizontal;
                    break;
                case "Vertical":
                    stack.Orientation = Orientation.Vertical;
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
            string[] _arrMargin = rowInformation["Margin"].ToString().Split(',');
            stack.Margin = new Thickness(Convert.ToDouble(_arrMargin[0])
                                        , Convert.ToDouble(_arrMargin[1])
                                        , Convert.ToDouble(_arrMargin[2])
                                        , Convert.ToDouble(_arrMargin[3]));
            stack.Width = Convert.ToDouble(rowInformation["Width"]);
            stack.Height = Convert.ToDouble(rowInformation["Height"]);
        }

        /// <summary>
        /// Applies the common placement, alignment, margin and size to the tab control. CreateUI
        /// adds its tab items.
        /// </summary>
        private void CreateTabControl(XamTabControl tabcontrol, DataRow rowInformation)
        {
            GridLayout.SetRow(tabcontrol, Convert.ToInt32(rowInformation["GridRow"]));
            GridLayout.SetRowSpan(tabcontrol, Convert.ToInt32(rowInformation["GridRowSpan"]));
            GridLayout.SetColumn(tabcontrol, Convert.ToInt32(rowInformation["GridColumn"]));
            GridLayout.SetColumnSpan(tabcontrol, Convert.ToInt32(rowInformation["GridColumnSpan"]));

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
            string[] _arrMargin = rowInformation["Margin"].ToString().Split(',');
            tabcontrol.Margin = new Thickness(Convert.ToDouble(_arrMargin[0])
                                        , Convert.ToDouble(_arrMargin[1])
                                        , Convert.ToDouble(_arrMargin[2])
                                        , Convert.ToDouble(_arrMargin[3]));
            tabcontrol.Width = Convert.ToDouble(rowInformation["Width"]);
            tabcontrol.Height = Convert.ToDouble(rowInformation["Height"]);
        }

        /// <summary>
        /// Applies the same placement, alignment, margin and size columns to a tab item, reading
        /// them from the tab item's own row.
        /// </summary>
        private void CreateTabItem(TabItemEx tabitem, DataRow rowInformation)
        {
            GridLayout.SetRow(tabitem, Convert.ToInt32(rowInformation["GridRow"]));
            GridLayout.SetRowSpan(tabitem, Convert.ToInt32(rowInformation["GridRowSpan"]));
            GridLayout.SetColumn(tabitem, Convert.ToInt32(rowInformation["GridColumn"]));
            GridLayout.SetColumnSpan(tabitem, Convert.ToInt32(rowInformation["GridColumnSpan"]));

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
            string[] _arrMargin = rowInformation["Margin"].ToString().Split(',');
            tabitem.Margin = new Thickness(Convert.ToDouble(_arrMargin[0])
                                        , Convert.ToDouble(_arrMargin[1])
                                        , Convert.ToDouble(_arrMargin[2])
                                        , Convert.ToDouble(_arrMargin[3]));
            tabitem.Width = Convert.ToDouble(rowInformation["Width"]);
            tabitem.Height = Convert.ToDouble(rowInformation["Height"]);
        }
        #endregion LAYOUT

        #region GRIDVIEW
        /// <summary>
        /// Besides the common placement, builds the grid's fields from the StringBrowse text. It
        /// also binds an empty DataTable with matching columns, so the grid shows column headers
        /// but no records. Field order, widths and fixed state can then be changed in the designer,
        /// and Save reads them back.
        /// </summary>
        private void CreateDataGridView(XamDataGrid datagrid, DataRow rowInformation)
        {
            GridLayout.SetRow(datagrid, Convert.ToInt32(rowInformation["GridRow"]));
            GridLayout.SetRowSpan(datagrid, Convert.ToInt32(rowInformation["GridRowSpan"]));
            GridLayout.SetColumn(datagrid, Convert.ToInt32(rowInformation["GridColumn"]));
            GridLayout.SetColumnSpan(datagrid, Convert.ToInt32(rowInformation["GridColumnSpan"]));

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
            string[] _arrMargin = rowInformation["Margin"].ToString().Split(',');
            datagrid.Margin = new Thickness(Convert.ToDouble(_arrMargin[0])
                                        , Convert.ToDouble(_arrMargin[1])
                                        , Convert.ToDouble(_arrMargin[2])
                                        , Convert.ToDouble(_arrMargin[3]));
            datagrid.Width = Convert.ToDouble(rowInformation["Width"]);
            datagrid.Height = Convert.ToDouble(rowInformation["Height"]);

            FieldLayout _fieldLayout = new FieldLayout();
            DataTable _dataSource = new DataTable();

            // StringBrowse is a ';'-separated list of fields, each written as name[:option...]. A
            // number sets the width, FL fixes the field to the near edge, and IV or V is kept in
            // Tag. Example: "Code:80:FL;Name:200;Flag:IV" gives Code 80 wide and fixed, Name 200
            // wide, and Flag with Tag IV and the default width.
            string _stringBrowse = rowInformation["StringBrowse"].ToString();
            string[] _arrStringBrowse = _stringBrowse.Split(';');
            foreach (string _item in _arrStringBrowse)
            {
                // The first part names both the Field and the DataTable column it binds to. Names
                // must differ, since a repeated column name makes Columns.Add throw.
                string[] _itemSub = _item.Split(':');
                Field _field = new Field(_itemSub[0]);
                _dataSource.Columns.Add(_itemSub[0]);

                try
                {
                    // Options are applied left to right, so a later option overrides an earlier
                    // one of the same kind. A part that matches none of the forms is ignored.
                    for (int i = 1; i < _itemSub.Length; i++)
                    {
                        double _tempWidth = 0;
                        // TryParse reads with the en-US culture set by the constructor, so a width
                        // such as 80.5 is accepted.
                        if (double.TryParse(_itemSub[i], out _tempWidth))
                        {
                            _field.Width = new FieldLength(_tempWidth);
                        }
                        else if (_itemSub[i].Equals("FL"))
                        {
                            _field.FixedLocation = FixedFieldLocation.FixedToNearEdge;
                        }
                        else if (_itemSub[i].Equals("IV") || _itemSub[i].Equals("V"))
                        {
                            _field.Tag = _itemSub[i];
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                _fieldLayout.Fields.Add(_field);
            }

            // The label presenter style comes from the window's resources under the key
            // styleField; FindResource throws if that key is missing. Editing, grouping, adding
            // and deleting are switched off. Fixing to the near edge and moving fields within the
            // row stay on, so the user can rearrange and fix fields, which Save reads back.
            datagrid.FieldSettings.LabelPresenterStyle = this.FindResource("styleField") as Style;
            datagrid.FieldSettings.AllowEdit = false;
            datagrid.FieldSettings.AllowGroupBy = false;
            datagrid.FieldSettings.AllowFixing = AllowFieldFixing.Near;

            datagrid.FieldLayoutSettings.AllowDelete = false;
            datagrid.FieldLayoutSettings.AllowAddNew = false;
            datagrid.FieldLayoutSettings.AllowFieldMoving = AllowFieldMoving.WithinLogicalRow;
            datagrid.GroupByAreaLocation = GroupByAreaLocation.None;

            datagrid.FieldLayouts.Add(_fieldLayout);
            datagrid.DataSource = _dataSource.DefaultView;

            // The name overlay is added once the grid has loaded. AddTextToXamDataGrid queues the
            // actual work.
            datagrid.Loaded += delegate(Object s, RoutedEventArgs e) {
                XamDataGrid _xGrid = s as XamDataGrid;
                this.AddTextToXamDataGrid(_xGrid);
            };
        }
        /// <summary>
        /// Puts a 25-point TextBlock with the grid's Name over the grid's inner Grid, centred and
        /// spanning all its rows and columns, so the empty grid can be identified on the design
        /// surface. It is also called after Ctrl+Tab brings a hidden grid into view.
        /// </summary>
        private void AddTextToXamDataGrid(XamDataGrid _xGrid)
        {
            // The work is queued at ContextIdle, so it runs after pending layout and rendering
            // work and the template's visual tree is in place.
            _xGrid.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (Action)(() =>
            {
                // The overlay is added only when the grid has exactly one visual child and the
                // element two levels down has exactly one child; otherwise nothing happens. That
                // element two levels down is the Grid the text is drawn into.
                if (VisualTreeHelper.GetChildrenCount(_xGrid) == 1 && VisualTreeHelper.GetChildrenCount(VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(_xGrid, 0), 0)) == 1)
                {
                    Grid _xGridGrid = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(_xGrid, 0), 0) as Grid;

                    TextBlock _t = new TextBlock();
                    _t.FontSize = 25;
                    _t.Text = _xGrid.Name;
                    // Spans are set only when definitions exist. A Grid with none has a single
                    // implicit cell, which the TextBlock already fills.
                    if (_xGridGrid.ColumnDefinitions.Count > 0) Grid.SetColumnSpan(_t, _xGridGrid.ColumnDefinitions.Count);
                    if (_xGridGrid.RowDefinitions.Count > 0) Grid.SetRowSpan(_t, _xGridGrid.RowDefinitions.Count);
                    _t.HorizontalAlignment = HorizontalAlignment.Center;
                    _t.VerticalAlignment = VerticalAlignment.Center;

                    _xGridGrid.Children.Add(_t);
                }
            }));
        }
        #endregion GRIDVIEW

        #region CONTROLS
        private void CreateLabel(TextBlock label, DataRow rowInformation)
        {
            GridLayout.SetRow(label, Convert.ToInt32(rowInformation["GridRow"]));
            GridLayout.SetRowSpan(label, Convert.ToInt32(rowInformation["GridRowSpan"]));
            GridLayout.SetColumn(label, Convert.ToInt32(rowInformation["GridColumn"]));
            GridLayout.SetColumnSpan(label, Convert.ToInt32(rowInformation["GridColumnSpan"]));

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
            string[] _arrMargin = rowInformation["Margin"].ToString().Split(',');
            label.Margin = new Thickness(Convert.ToDouble(_arrMargin[0])
                                        , Convert.ToDouble(_arrMargin[1])
                                        , Convert.ToDouble(_arrMargin[2])
                                        , Convert.ToDouble(_arrMargin[3]));
            label.Width = Convert.ToDouble(rowInformation["Width"]);
            label.Height = Convert.ToDouble(rowInformation["Height"]);
        }

        private void CreateTextBox(TextBox textbox, DataRow rowInformation)
        {
            GridLayout.SetRow(textbox, Convert.ToInt32(rowInformation["GridRow"]));
            GridLayout.SetRowSpan(textbox, Convert.ToInt32(rowInformation["GridRowSpan"]));
            GridLayout.SetColumn(textbox, Convert.ToInt32(rowInformation["GridColumn"]));
            GridLayout.SetColumnSpan(textbox, Convert.ToInt32(rowInformation["GridColumnSpan"]));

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
            string[] _arrMargin = rowInformation["Margin"].ToString().Split(',');
            textbox.Margin = new Thickness(Convert.ToDouble(_arrMargin[0])
                                        , Convert.ToDouble(_arrMargin[1])
                                        , Convert.ToDouble(_arrMargin[2])
                                        , Convert.ToDouble(_arrMargin[3]));
            textbox.Width = Convert.ToDouble(rowInformation["Width"]);
            textbox.Height = Convert.ToDouble(rowInformation["Height"]);
        }

        private void CreateButton(Button button, DataRow rowInformation)
        {
            GridLayout.SetRow(button, Convert.ToInt32(rowInformation["GridRow"]));
            GridLayout.SetRowSpan(button, Convert.ToInt32(rowInformation["GridRowSpan"]));
            GridLayout.SetColumn(button, Convert.ToInt32(rowInformation["GridColumn"]));
            GridLayout.SetColumnSpan(button, Convert.ToInt32(rowInformation["GridColumnSpan"]));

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
            string[] _arrMargin = rowInformation["Margin"].ToString().Split(',');
            button.Margin = new Thickness(Convert.ToDouble(_arrMargin[0])
                                        , Convert.ToDouble(_arrMargin[1])
                                        , Convert.ToDouble(_arrMargin[2])
                                        , Convert.ToDouble(_arrMargin[3]));
            button.Width = Convert.ToDouble(rowInformation["Width"]);
            button.Height = Convert.ToDouble(rowInformation["Height"]);
        }

        private void CreateCheckBox(CheckBox checkbox, DataRow rowInformation)
        {
            GridLayout.SetRow(checkbox, Convert.ToInt32(rowInformation["GridRow"]));
            GridLayout.SetRowSpan(checkbox, Convert.ToInt32(rowInformation["GridRowSpan"]));
            GridLayout.SetColumn(checkbox, Convert.ToInt32(rowInformation["GridColumn"]));
            GridLayout.SetColumnSpan(checkbox, Convert.ToInt32(rowInformation["GridColumnSpan"]));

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
            string[] _arrMargin = rowInformation["Margin"].ToString().Split(',');
            checkbox.Margin = new Thickness(Convert.ToDouble(_arrMargin[0])
                                        , Convert.ToDouble(_arrMargin[1])
                                        , Convert.ToDouble(_arrMargin[2])
                                        , Convert.ToDouble(_arrMargin[3]));
            checkbox.Width = Convert.ToDouble(rowInformation["Width"]);
            checkbox.Height = Convert.ToDouble(rowInformation["Height"]);
        }
        #endregion CONTROLS

		#region GRID

		private void CreateGrid(Grid grid, DataRow rowInformation)
		{
			Grid.SetRow(grid, Convert.ToInt32(rowInformation["GridRow"]));
			Grid.SetRowSpan(grid, Convert.ToInt32(rowInformation["GridRowSpan"]));
			Grid.SetColumn(grid, Convert.ToInt32(rowInformation["GridColumn"]));
			Grid.SetColumnSpan(grid, Convert.ToInt32(rowInformation["GridColumnSpan"]));

			switch (rowInformation["HorizontalAlignment"].ToString()) {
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
			switch (rowInformation["VerticalAlignment"].ToString()) {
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
			string[] _arrMargin = rowInformation["Margin"].ToString().Split(',');
			grid.Margin = new Thickness(Convert.ToDouble(_arrMargin[0])
										, Convert.ToDouble(_arrMargin[1])
										, Convert.ToDouble(_arrMargin[2])
										, Convert.ToDouble(_arrMargin[3]));
			grid.Width = Convert.ToDouble(rowInformation["Width"]);
			grid.Height = Convert.ToDouble(rowInformation["Height"]);
		}

		#endregion GRID

		#region DragDropBasicGridView
		private void CreateDragDropBasicGridView(DragDropBasicGridView grid, DataRow rowInformation)
		{
			Grid.SetRow(grid, Convert.ToInt32(rowInformation["GridRow"]));
			Grid.SetRowSpan(grid, Convert.ToInt32(rowInformation["GridRowSpan"]));
			Grid.SetColumn(grid, Convert.ToInt32(rowInformation["GridColumn"]));
			Grid.SetColumnSpan(grid, Convert.ToInt32(rowInformation["GridColumnSpan"]));

			switch (rowInformation["HorizontalAlignment"].ToString()) {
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
			switch (rowInformation["VerticalAlignment"].ToString()) {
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
			string[] _arrMargin = rowInformation["Margin"].ToString().Split(',');
			grid.Margin = new Thickness(Convert.ToDouble(_arrMargin[0])
										, Convert.ToDouble(_arrMargin[1])
										, Convert.ToDouble(_arrMargin[2])
										, Convert.ToDouble(_arrMargin[3]));
			grid.Width = Convert.ToDouble(rowInformation["Width"]);
			grid.Height = Convert.ToDouble(rowInformation["Height"]);
		}

		#endregion DragDropBasicGridView

		/// <summary>
		/// Builds the design surface recursively from the layout table. Each call takes the rows
		/// whose ParentName equals parentName and creates the element named by Type. It applies the
		/// row through the element's Create* method and wires selection and drag handlers. For
		/// container types it recurses with the new element as parent, and only then attaches the
		/// element to parentLayout. Label, InputElement, Button, CheckBox and DataGridView rows get
		/// no recursion, so rows that name them as parent are not built.
		/// </summary>
		private void CreateUI(DataSet ds, string parentName, UIElement parentLayout)
        {
            try
            {
                // LIKE with no wildcards acts as an equality match; the empty root name selects
                // the top-level rows.
                DataRow[] _rowInformations = ds.Tables[0].Select("ParentName LIKE '" + parentName + "'");
                foreach (DataRow _rowInformation in _rowInformations)
                {
                    //Layout
					GridLayout _gridLayout = null;
					// At most one of these variables is set per row, according to Type, and the
					// attach block at the end picks the one that is not null. A row whose Type is
					// not handled here leaves them all null and is not attached.
					GroupBox _groupLayout = null;
					StackPanel _stackPanel = null;
					XamTabControl _tabControl = null;
					TabItemEx _tabItem = null;
					XamDataGrid _dataGrid = null;
					TextBlock _label = null;
					TextBox _textBox = null;
					Button _button = null;
					CheckBox _checkBox = null;
					Grid _grid = null;
					DragDropBasicGridView _dragdropBasicGridView = null;


                    if (_rowInformation["Type"].ToString().Equals("GridLayout"))
                    {
                        _gridLayout = new GridLayout();
						// Grid lines are shown so the cells of the layout are visible while
						// designing.
						_gridLayout.ShowGridLines = true;
                        _gridLayout.Name = _rowInformation["Name"].ToString();
                        this.CreateGridLayout(_gridLayout, _rowInformation);

                        // A faint rectangle spanning all RowCount by ColumnCount cells is the
                        // click target for selecting the layout itself, since a Grid with no
                        // background does not receive mouse clicks on its empty area. As the first
                        // child, it lies under the elements added later.
                        Rectangle _rect = new Rectangle();
                        _rect.Fill = Brushes.Gray;
                        _rect.Opacity = 0.1;
                        Grid.SetRowSpan(_rect, Convert.ToInt32(_rowInformation["RowCount"]));
                        Grid.SetColumnSpan(_rect, Convert.ToInt32(_rowInformation["ColumnCount"]));
                        _gridLayout.Children.Add(_rect);

                        _rect.MouseLeftButtonDown += delegate(Object s, MouseButtonEventArgs e)
                        {
                            // Selecting an element filters the table's DefaultView to its Name and
                            // rebinds GrdProperty. Setting DataContext to null first matters:
                            // DefaultView is the same object every time, so assigning it again on
                            // its own would not raise DataContextChanged and the feature panels
                            // would not switch. Handled stops the click from bubbling to an
                            // enclosing container, whose handler would select that container
                            // instead.
                            ds.Tables[0].DefaultView.RowFilter = "Name LIKE '" + ((s as Rectangle).Parent as GridLayout).Name + "'";
                            GrdProperty.DataContext = null;
                            GrdProperty.DataContext = ds.Tables[0].DefaultView;
                            e.Handled = true;
                        };

                        // Registered as a drop target for DragDropHelper_ItemDropped.
                        lstLayout.Add(_gridLayout.Name);
                        // Root containers, and containers placed directly in a GroupBox, are not
                        // made draggable. Any other container becomes a drag source, with the
                        // adorner layer named adornerLayer and its parent's Name as drop target.
                        if (!parentName.Equals("") && !(parentLayout is GroupBox))
                        {
                            DragDropHelper.SetAdornerLayer(_gridLayout, "adornerLayer");
							DragDropHelper.SetDragDropControl(_gridLayout, new AdornerControl());
                            DragDropHelper.SetDropTarget(_gridLayout, (parentLayout as FrameworkElement).Name);
                            DragDropHelper.SetIsDragSource(_gridLayout, true);
                        }
                        // Recurse with this layout as parent. Its children are built and attached
                        // before the layout itself is attached to parentLayout below.
                        CreateUI(ds, _gridLayout.Name, _gridLayout);
                    }
                    else if (_rowInformation["Type"].ToString().Equals("GroupBox"))
                    {
                        _groupLayout = new GroupBox();
                        _groupLayout.Name = _rowInformation["Name"].ToString();
                        this.CreateGroupBox(_groupLayout, _rowInformation);

                        // The gray background also makes the whole group box hit-testable, so a
                        // click anywhere in it selects it.
                        _groupLayout.Background = Brushes.Gray;
                        _groupLayout.MouseLeftButtonDown += delegate(Object s, MouseButtonEventArgs e)
                        {
                            ds.Tables[0].DefaultView.RowFilter = "Name LIKE '" + (s as GroupBox).Name + "'";
                            GrdProperty.DataContext = null;
                            GrdProperty.DataContext = ds.Tables[0].DefaultView;
                            e.Handled = true;
                        };

                        if (!parentName.Equals("") && !(parentLayout is GroupBox))
                        {
                            DragDropHelper.SetAdornerLayer(_groupLayout, "adornerLayer");
							DragDropHelper.SetDragDropControl(_groupLayout, new AdornerControl());
                            DragDropHelper.SetDropTarget(_groupLayout, (parentLayout as FrameworkElement).Name);
                            DragDropHelper.SetIsDragSource(_groupLayout, true);
                        }
                        CreateUI(ds, _groupLayout.Name, _groupLayout);
                    }
                    else if (_rowInformation["Type"].ToString().Equals("StackPanel"))
                    {
                        _stackPanel = new StackPanel();
                        _stackPanel.Name = _rowInformation["Name"].ToString();

                        this.CreateStackPanel(_stackPanel, _rowInformation);

                        _stackPanel.Background = Brushes.Gray;
                        _stackPanel.MouseLeftButtonDown += delegate(Object s, MouseButtonEventArgs e)
                        {
                            ds.Tables[0].DefaultView.RowFilter = "Name LIKE '" + (s as StackPanel).Name + "'";
                            GrdProperty.DataContext = null;
                            GrdProperty.DataContext = ds.Tables[0].DefaultView;
                            e.Handled = true;
                        };

                        if (!parentName.Equals("") && !(parentLayout is GroupBox))
                        {
                            DragDropHelper.SetAdornerLayer(_stackPanel, "adornerLayer");
							DragDropHelper.SetDragDropControl(_stackPanel, new AdornerControl());
                            DragDropHelper.SetDropTarget(_stackPanel, (parentLayout as FrameworkElement).Name);
                            DragDropHelper.SetIsDragSource(_stackPanel, true);
                        }

                        // Registered as a drop target, like the grid layouts.
                        lstLayout.Add(_stackPanel.Name);
                        CreateUI(ds, _stackPanel.Name, _stackPanel);
                    }
                    else if (_rowInformation["Type"].ToString().Equals("TabControl"))
                    {
                        // A tab control cannot be selected by click, cannot be dragged and is not
                        // a drop target. It only hosts the TabItemEx rows that name it as parent.
                        _tabControl = new XamTabControl();
                        _tabControl.Name = _rowInformation["Name"].ToString();

                        this.CreateTabControl(_tabControl, _rowInformation);

                        CreateUI(ds, _tabControl.Name, _tabControl);
                    }
                    else if (_rowInformation["Type"].ToString().Equals("TabItemEx"))
                    {
                        _tabItem = new TabItemEx();
                        _tabItem.Name = _rowInformation["Name"].ToString();
                        // The header shows the Name, so each tab is labelled by its row.
                        _tabItem.Header = _rowInformation["Name"].ToString();

                        this.CreateTabItem(_tabItem, _rowInformation);
                        // Ctrl+Tab inside a tab cycles which of its data grids is visible. The key
                        // state is read from Keyboard rather than from e.Key, so both keys must be
                        // down together. The constructor fills the grid map after CreateUI
                        // returns, which is before any key can arrive.
                        _tabItem.PreviewKeyDown += delegate(Object s, KeyEventArgs e) {
                            if (Keyboard.IsKeyDown(Key.Tab) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                            {
                                TabItemEx _tab = s as TabItemEx;

                                IEnumerable<XamDataGrid> _lstGrid = refDataGridTabItem.Where(x => x.Value.Equals(_tab.Name)).Select(x => x.Key);

                                // Find the first visible grid and choose the one after it,
                                // wrapping to the first. Example: grids A, B, C with B visible
                                // gives index 2, so C is shown; with C visible the index wraps to
                                // 0 and A is shown. If none is visible, the index stays -1 and the
                                // next loop hides them all.
                                int _idx = -1;
                                for (int i = 0; i < _lstGrid.Count(); i++)
                                {
                                    XamDataGrid _found = _lstGrid.ElementAt(i);
                                    if (_found.Visibility == Visibility.Visible)
                                    {
                                        if (i == (_lstGrid.Count() - 1))
                                            _idx = 0;
                                        else
                                            _idx = i + 1;
                                        break;
                                    }
                                }

                                // Shows the chosen grid, hides every other grid of this tab and
                                // draws the name overlay on the shown one.
                                for (int i = 0; i < _lstGrid.Count(); i++)
                                {
                                    XamDataGrid _found = _lstGrid.ElementAt(i);
                                    if (i == _idx)
                                    {
                                        _found.Visibility = Visibility.Visible;
                                        this.AddTextToXamDataGrid(_found);
                                    }
                                    else
                                    {
                                        _found.Visibility = Visibility.Hidden;
                                    }
                                        
                                }
                                // Handled keeps the key from going on to other handlers.
                                e.Handled = true;
                            }
                        };

                        // Tab items are always drag sources, with the tab control's Name as their
                        // drop target.
                        DragDropHelper.SetAdornerLayer(_tabItem, "adornerLayer");
						DragDropHelper.SetDragDropControl(_tabItem, new AdornerControl());
                        DragDropHelper.SetDropTarget(_tabItem, (parentLayout as FrameworkElement).Name);
                        DragDropHelper.SetIsDragSource(_tabItem, true);

                        CreateUI(ds, _tabItem.Name, _tabItem);
                    }
                    else if (_rowInformation["Type"].ToString().Equals("DataGridView"))
                    {
                        // Data grids are recorded in lstDataGridView for the tab map and for Save.
                        // They get no click handler here; selection comes from their header
                        // buttons through Button_Click.
                        _dataGrid = new XamDataGrid();
                        _dataGrid.Name = _rowInformation["Name"].ToString();

                        this.CreateDataGridView(_dataGrid, _rowInformation);
                        this.lstDataGridView.Add(_dataGrid);

						// The grid is draggable within its parent, whose Name is used as the drop
						// target.
						DragDropHelper.SetAdornerLayer(_dataGrid, "adornerLayer");
						DragDropHelper.SetDragDropControl(_dataGrid, new AdornerControl());
						DragDropHelper.SetDropTarget(_dataGrid, (parentLayout as FrameworkElement).Name);
						DragDropHelper.SetIsDragSource(_dataGrid, true);
                    }
                    else if (_rowInformation["Type"].ToString().Equals("Label"))
                    {
                        _label = new TextBlock();
                        _label.Name = _rowInformation["Name"].ToString();
                        // The text shows the Name, so each placeholder can be told apart on the
                        // surface.
                        _label.Text = _label.Name;

                        this.CreateLabel(_label, _rowInformation);

                        DragDropHelper.SetAdornerLayer(_label, "adornerLayer");
                        DragDropHelper.SetDragDropControl(_label, new AdornerControl());
                        DragDropHelper.SetDropTarget(_label, (parentLayout as FrameworkElement).Name);
                        DragDropHelper.SetIsDragSource(_label, true);

                        // Clicking the label selects its row in the property panel; Handled keeps
                        // an enclosing container from taking the selection.
                        _label.MouseLeftButtonDown += delegate(Object s, MouseButtonEventArgs e)
                        {
                            ds.Tables[0].DefaultView.RowFilter = "Name LIKE '" + (s as TextBlock).Name + "'";
                            GrdProperty.DataContext = null;
                            GrdProperty.DataContext = ds.Tables[0].DefaultView;
                            e.Handled = true;
                        };
                    }
                    else if (_rowInformation["Type"].ToString().Equals("InputElement"))
                    {
                        _textBox = new TextBox();
                        _textBox.Name = _rowInformation["Name"].ToString();
                        _textBox.Text = _textBox.Name;
                        // Read-only, so typing on the design surface cannot change the placeholder
                        // text.
                        _textBox.IsReadOnly = true;

                        this.CreateTextBox(_textBox, _rowInformation);

                        DragDropHelper.SetAdornerLayer(_textBox, "adornerLayer");
                        DragDropHelper.SetDragDropControl(_textBox, new AdornerControl());
                        DragDropHelper.SetDropTarget(_textBox, (parentLayout as FrameworkElement).Name);
                        DragDropHelper.SetIsDragSource(_textBox, true);

                        // A text box is selected when it gets focus rather than on click, so
                        // tabbing into it also selects it.
                        _textBox.GotFocus += delegate(Object s, RoutedEventArgs e)
                        {
                            ds.Tables[0].DefaultView.RowFilter = "Name LIKE '" + (s as TextBox).Name + "'";
                            GrdProperty.DataContext = null;
                            GrdProperty.DataContext = ds.Tables[0].DefaultView;
                        };
                    }
                    else if (_rowInformation["Type"].ToString().Equals("Button"))
                    {
                        _button = new Button();
                        _button.Name = _rowInformation["Name"].ToString();
                        _button.Content = _button.Name;

                        this.CreateButton(_button, _rowInformation);

                        DragDropHelper.SetAdornerLayer(_button, "adornerLayer");
                        DragDropHelper.SetDragDropControl(_button, new AdornerControl());
                        DragDropHelper.SetDropTarget(_button, (parentLayout as FrameworkElement).Name);
                        DragDropHelper.SetIsDragSource(_button, true);

                        // Buttons and check boxes are likewise selected when they get focus.
                        _button.GotFocus += delegate(Object s, RoutedEventArgs e)
                        {
                            ds.Tables[0].DefaultView.RowFilter = "Name LIKE '" + (s as Button).Name + "'";
                            GrdProperty.DataContext = null;
                            GrdProperty.DataContext = ds.Tables[0].DefaultView;
                        };
                    }
                    else if (_rowInformation["Type"].ToString().Equals("CheckBox"))
                    {
                        _checkBox = new CheckBox();
                        _checkBox.Name = _rowInformation["Name"].ToString();
                        _checkBox.Content = _checkBox.Name;

                        this.CreateCheckBox(_checkBox, _rowInformation);

                        DragDropHelper.SetAdornerLayer(_checkBox, "adornerLayer");
                        DragDropHelper.SetDragDropControl(_checkBox, new AdornerControl());
                        DragDropHelper.SetDropTarget(_checkBox, (parentLayout as FrameworkElement).Name);
                        DragDropHelper.SetIsDragSource(_checkBox, true);

                        _checkBox.GotFocus += delegate(Object s, RoutedEventArgs e)
                        {
                            ds.Tables[0].DefaultView.RowFilter = "Name LIKE '" + (s as CheckBox).Name + "'";
                            GrdProperty.DataContext = null;
                            GrdProperty.DataContext = ds.Tables[0].DefaultView;
                        };
                    }

					//Grid
					if (_rowInformation["Type"].ToString().Equals("Grid"))
					{
						// Grid and DragDropBasicGridView are handled by separate if blocks after
						// the else-if chain. Since Type holds one value, at most one branch of the
						// whole set runs for each row.
						_grid = new Grid();
						_grid.ShowGridLines = true;
						_grid.Name = _rowInformation["Name"].ToString();
						this.CreateGrid(_grid, _rowInformation);

						// Unlike the GridLayout case, the click rectangle gets no spans, so it
						// covers only the first cell of the grid.
						Rectangle _rect = new Rectangle();
						_rect.Fill = Brushes.Gray;
						_rect.Opacity = 0.1;
						_grid.Children.Add(_rect);

						_rect.MouseLeftButtonDown += delegate(Object s, MouseButtonEventArgs e)
						{
							ds.Tables[0].DefaultView.RowFilter = "Name LIKE '" + ((s as Rectangle).Parent as Grid).Name + "'";
							GrdProperty.DataContext = null;
							GrdProperty.DataContext = ds.Tables[0].DefaultView;
							e.Handled = true;
						};

						// Registered as a drop target.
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

					//DragDropBasicGridView
					if (_rowInformation["Type"].ToString().Equals("DragDropBasicGridView"))
					{
						_dragdropBasicGridView = new DragDropBasicGridView();
						_dragdropBasicGridView.ShowGridLines = true;
						_dragdropBasicGridView.Name = _rowInformation["Name"].ToString();
						this.CreateDragDropBasicGridView(_dragdropBasicGridView, _rowInformation);

						Rectangle _rect = new Rectangle();
						_rect.Fill = Brushes.Gray;
						_rect.Opacity = 0.1;
						_dragdropBasicGridView.Children.Add(_rect);

						_rect.MouseLeftButtonDown += delegate(Object s, MouseButtonEventArgs e)
						{
							// The cast to Grid works because DragDropBasicGridView derives from
							// Grid.
							ds.Tables[0].DefaultView.RowFilter = "Name LIKE '" + ((s as Rectangle).Parent as Grid).Name + "'";
							GrdProperty.DataContext = null;
							GrdProperty.DataContext = ds.Tables[0].DefaultView;
							e.Handled = true;
						};

						lstLayout.Add(_dragdropBasicGridView.Name);
						if (!parentName.Equals("") && !(parentLayout is GroupBox))
						{
							DragDropHelper.SetAdornerLayer(_dragdropBasicGridView, "adornerLayer");
							DragDropHelper.SetDragDropControl(_dragdropBasicGridView, new AdornerControl());
							DragDropHelper.SetDropTarget(_dragdropBasicGridView, (parentLayout as FrameworkElement).Name);
							DragDropHelper.SetIsDragSource(_dragdropBasicGridView, true);
						}
						CreateUI(ds, _dragdropBasicGridView.Name, _dragdropBasicGridView);
					}

                    #region Add UIelement to parent layout

                    // Attaches the new element to its parent. Content parents (Form, GroupBox,
                    // TabItemEx) hold one child, so a later sibling replaces an earlier one, and
                    // the Form branch only takes container types. GridLayout is tested earlier in
                    // the chain and DragDropBasicGridView before Grid, because both derive from
                    // Grid and the Grid branch would otherwise catch them.
                    if (parentLayout is Form)
                    {
						Form _child = parentLayout as Form;
                        if (_gridLayout != null) _child.Content = _gridLayout;
                        else if (_grid != null) _child.Content = _grid;
						else if (_dragdropBasicGridView != null) _child.Content = _dragdropBasicGridView;
                        else if (_groupLayout != null) _child.Content = _groupLayout;
                        else if (_stackPanel != null) _child.Content = _stackPanel;
                        else if (_tabControl != null) _child.Content = _tabControl;
                    }
                    else if (parentLayout is Canvas)
                    {
						Canvas _child = parentLayout as Canvas;
                        if (_gridLayout != null) _child.Children.Add(_gridLayout);
						else if (_grid != null) _child.Children.Add(_grid);
						else if (_dragdropBasicGridView != null) _child.Children.Add(_dragdropBasicGridView);
                        else if (_groupLayout != null) _child.Children.Add(_groupLayout);
                        else if (_stackPanel != null) _child.Children.Add(_stackPanel);
                        else if (_tabControl != null) _child.Children.Add(_tabControl);
                        else if (_label != null) _child.Children.Add(_label);
                        else if (_textBox != null) _child.Children.Add(_textBox);
                        else if (_button != null) _child.Children.Add(_button);
                        else if (_checkBox != null) _child.Children.Add(_checkBox);
                        else if (_dataGrid != null) _child.Children.Add(_dataGrid);
                    }
                    else if (parentLayout is GridLayout)
                    {
						GridLayout _child = parentLayout as GridLayout;
                        if (_gridLayout != null) _child.Children.Add(_gridLayout);
						else if (_grid != null) _child.Children.Add(_grid);
						else if (_dragdropBasicGridView != null) _child.Children.Add(_dragdropBasicGridView);
					    else if (_groupLayout != null) _child.Children.Add(_groupLayout);
                        else if (_stackPanel != null) _child.Children.Add(_stackPanel);
                        else if (_tabControl != null) _child.Children.Add(_tabControl);
                        else if (_label != null) _child.Children.Add(_label);
                        else if (_textBox != null) _child.Children.Add(_textBox);
                        else if (_button != null) _child.Children.Add(_button);
                        else if (_checkBox != null) _child.Children.Add(_checkBox);
                        else if (_dataGrid != null) _child.Children.Add(_dataGrid);
                    }
                    else if (parentLayout is GroupBox)
                    {
                        // A GroupBox accepts containers and data grids; labels, text boxes,
                        // buttons and check boxes placed in one are not attached.
                        GroupBox _child = parentLayout as GroupBox;
                        if (_gridLayout != null) _child.Content = _gridLayout;
						else if (_grid != null) _child.Content = _grid;
						else if (_dragdropBasicGridView != null) _child.Content = _dragdropBasicGridView;
						else if (_groupLayout != null) _child.Content = _groupLayout;
                        else if (_stackPanel != null) _child.Content = _stackPanel;
                        else if (_tabControl != null) _child.Content = _tabControl;
                        else if (_dataGrid != null) _child.Content = _dataGrid;
                    }
                    else if (parentLayout is StackPanel)
                    {
						StackPanel _child = parentLayout as StackPanel;
                        if (_gridLayout != null) _child.Children.Add(_gridLayout);
						else if (_grid != null) _child.Children.Add(_grid);
						else if (_dragdropBasicGridView != null) _child.Children.Add(_dragdropBasicGridView);
						else if (_groupLayout != null) _child.Children.Add(_groupLayout);
                        else if (_stackPanel != null) _child.Children.Add(_stackPanel);
                        else if (_tabControl != null) _child.Children.Add(_tabControl);
                        else if (_label != null) _child.Children.Add(_label);
                        else if (_textBox != null) _child.Children.Add(_textBox);
                        else if (_button != null) _child.Children.Add(_button);
                        else if (_checkBox != null) _child.Children.Add(_checkBox);
                        else if (_dataGrid != null) _child.Children.Add(_dataGrid);
                    }
                    else if (parentLayout is XamTabControl)
                    {
						// A tab control only accepts tab items; any other child row is left
						// unattached.
						XamTabControl _child = parentLayout as XamTabControl;
						if (_tabItem != null)
                        {
							_child.Items.Add(_tabItem);
                        }
                    }
                    else if (parentLayout is TabItemEx)
                    {
						TabItemEx _child = parentLayout as TabItemEx;
						if (_gridLayout != null) _child.Content = _gridLayout;
						else if (_grid != null) _child.Content = _grid;
						else if (_dragdropBasicGridView != null) _child.Content = _dragdropBasicGridView;
						else if (_groupLayout != null) _child.Content = _groupLayout;
                        else if (_stackPanel != null) _child.Content = _stackPanel;
                        else if (_tabControl != null) _child.Content = _tabControl;
                        else if (_label != null) _child.Content = _label;
                        else if (_textBox != null) _child.Content = _textBox;
                        else if (_button != null) _child.Content = _button;
                        else if (_checkBox != null) _child.Content = _checkBox;
                        else if (_dataGrid != null) _child.Content = _dataGrid;
                    }
					else if (parentLayout is DragDropBasicGridView)
					{
						// Checked ahead of the plain Grid branch, since a DragDropBasicGridView is
						// also a Grid.
						DragDropBasicGridView _child = parentLayout as DragDropBasicGridView;
						if (_gridLayout != null) _child.Children.Add(_gridLayout);
						else if (_dragdropBasicGridView != null) _child.Children.Add(_dragdropBasicGridView);
						else if (_grid != null) _child.Children.Add(_grid);
						else if (_groupLayout != null) _child.Children.Add(_groupLayout);
						else if (_stackPanel != null) _child.Children.Add(_stackPanel);
						else if (_tabControl != null) _child.Children.Add(_tabControl);
						else if (_label != null) _child.Children.Add(_label);
						else if (_textBox != null) _child.Children.Add(_textBox);
						else if (_button != null) _child.Children.Add(_button);
						else if (_checkBox != null) _child.Children.Add(_checkBox);
						else if (_dataGrid != null) _child.Children.Add(_dataGrid);
					}
					else if (parentLayout is Grid)
					{
						Grid _child = parentLayout as Grid;
						if (_gridLayout != null) _child.Children.Add(_gridLayout);
						else if (_grid != null) _child.Children.Add(_grid);
						else if (_dragdropBasicGridView != null) _child.Children.Add(_dragdropBasicGridView);
						else if (_groupLayout != null) _child.Children.Add(_groupLayout);
						else if (_stackPanel != null) _child.Children.Add(_stackPanel);
						else if (_tabControl != null) _child.Children.Add(_tabControl);
						else if (_label != null) _child.Children.Add(_label);
						else if (_textBox != null) _child.Children.Add(_textBox);
						else if (_button != null) _child.Children.Add(_button);
						else if (_checkBox != null) _child.Children.Add(_checkBox);
						else if (_dataGrid != null) _child.Children.Add(_dataGrid);
	                } 
                    #endregion Add UIelement to parent layout
                }
            }
            catch (Exception ex)
            {
                // The catch surrounds the whole loop, so a failing row ends the remaining rows of
                // this level. A failure inside a recursive call is caught there, and this level
                // carries on.
                MessageBox.Show(ex.Message);
            }
        }

        #endregion CREATE UI
        
        #region SAVE

        /// <summary>
        /// Shows the feature panel that fits the selected element's Type: grid options for the
        /// three grid kinds, stack options for StackPanel, and input options for the four control
        /// kinds. The three panels are hidden first, so other types such as TabControl, GroupBox
        /// and DataGridView show none. An empty view returns early and leaves the panels as they
        /// were.
        /// </summary>
        private void GrdProperty_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((GrdProperty.DataContext != null) && (GrdProperty.DataContext is DataView))
            {
                DataView _rowInformation = GrdProperty.DataContext as DataView;

				if (_rowInformation.Count == 0)
					return;

                string _type = _rowInformation[0]["Type"].ToString();
                GrdFeatureGridInfo.Visibility = Visibility.Hidden;
                GrdFeatureStackInfo.Visibility = Visibility.Hidden;
                GrdFeatureInputInfo.Visibility = Visibility.Hidden;

                switch (_type)
                {
					case "Grid":
					case "GridLayout":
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

        /// <summary>
        /// A column header of a designed grid is a button (styleField); clicking it selects that
        /// grid in the property panel, as a click selects the other controls.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            XamDataGrid grid = ControlFunction.GetParentControl(sender as DependencyObject, typeof(XamDataGrid)) as XamDataGrid;
            // Nothing is selected if the sender has no XamDataGrid above it, or if the window has
            // closed and _dsCurrent has been cleared. Otherwise the grid is selected with the same
            // null-then-rebind steps as the click handlers built in CreateUI.
            if (grid == null || _dsCurrent == null) return;
            _dsCurrent.Tables[0].DefaultView.RowFilter = "Name LIKE '" + grid.Name + "'";
            GrdProperty.DataContext = null;
            GrdProperty.DataContext = _dsCurrent.Tables[0].DefaultView;
            e.Handled = true;
        }

        /// <summary>
        /// Runs the save with a confirmation prompt, then restores the thread culture. The restore
        /// comes after Save, so its comparisons and XML writing still run under en-US. The close is
        /// not cancelled, whatever the answer.
        /// </summary>
        private void frmDesign_Closing(object sender, CancelEventArgs e)
        {
			Save(true);

			System.Threading.Thread.CurrentThread.CurrentCulture = this.culInfo;
        }

        /// <summary>
        /// Collects the designer's changes and hands them to FrmSaveTemplate. First, each data
        /// grid's live field order, widths, fixing and tags are turned back into StringBrowse text.
        /// Then rows of the working table are compared with the baseline by Name. Changed rows are
        /// written to an XML file in the temp folder, trimmed to the values that differ from the
        /// original file, and passed to the dialog. isClosing decides whether the user is asked
        /// first.
        /// </summary>
        private void Save(bool isClosing)
        {
			bool r = false;
			Dictionary<string, string> _fullBrowse = new Dictionary<string, string>();
			foreach(XamDataGrid _dataGrid in this.lstDataGridView) {
				// Rebuilt from FieldLayouts[0], the layout CreateDataGridView added. Each entry
				// goes at its field's ActualPosition.Column, so the text follows the order the
				// user arranged, in the name:width[:FL][:tag] form that CreateDataGridView parses.
				string[] _strCollection = new string[_dataGrid.FieldLayouts[0].Fields.Count];
				foreach(Field _field in _dataGrid.FieldLayouts[0].Fields) {
					string _strField = "";
					_strField = _strField + _field.Name + ":" + _field.Width.ToString();
					if (_field.FixedLocation == FixedFieldLocation.FixedToNearEdge)
						_strField = _strField + ":FL";
					if (_field.Tag != null)
						_strField = _strField + ":" + _field.Tag.ToString();
					// Each field's column position must fall between 0 and Fields.Count - 1 to fit
					// this array.
					_strCollection[_field.ActualPosition.Column] = _strField;
				}
				// The full text is kept for the baseline update after a successful save.
				_fullBrowse[_dataGrid.Name] = string.Join(";", _strCollection);

				// The baseline StringBrowse must have at least as many ';' entries as the grid has
				// fields, since it is indexed by the same positions.
				string[] _arrOldBrowse = _dsSource.Tables[0].Select("Name LIKE '" + _dataGrid.Name + "'")[0]["StringBrowse"].ToString().Split(';');

				string[] _newStringBrowse = new string[_strCollection.Length];
				// Only entries that differ from the baseline are kept, and unchanged positions
				// become empty. Example: baseline entries x;y and rebuilt entries x;z store ;z in
				// the working row.
				for (int i = 0; i < _strCollection.Length; i++) {
					if (_strCollection[i] != _arrOldBrowse[i]) {
						_newStringBrowse[i] = _strCollection[i];
					}
					else {
						_newStringBrowse[i] = "";
					}
				}
				_dsCurrent.Tables[0].Select("Name LIKE '" + _dataGrid.Name + "'")[0]["StringBrowse"] = string.Join(";", _newStringBrowse);
			}

            // Inner join of baseline and working rows on Name. A row counts as changed when any
            // listed column differs as text, or when its StringBrowse differs. Rows present in
            // only one of the two tables never appear. The casts in the join require Name to hold
            // strings.
            var _diffs =
	            from _tbSource in _dsSource.Tables[0].AsEnumerable()
	            join _tbCurrent in _dsCurrent.Tables[0].AsEnumerable() on (string)_tbSource["Name"] equals (string)_tbCurrent["Name"]
	            where !((_tbSource["ParentName"].ToString().Equals(_tbCurrent["ParentName"].ToString())) &&
	                (_tbSource["RowCount"].ToString().Equals(_tbCurrent["RowCount"].ToString())) &&
	                (_tbSource["RowHeights"].ToString().Equals(_tbCurrent["RowHeights"].ToString())) &&
	                (_tbSource["HeightPerRow"].ToString().Equals(_tbCurrent["HeightPerRow"].ToString())) &&
	                (_tbSource["ColumnCount"].ToString().Equals(_tbCurrent["ColumnCount"].ToString())) &&
	                (_tbSource["ColumnWidths"].ToString().Equals(_tbCurrent["ColumnWidths"].ToString())) &&
	                (_tbSource["WidthPerColumn"].ToString().Equals(_tbCurrent["WidthPerColumn"].ToString())) &&
	                (_tbSource["GridRow"].ToString().Equals(_tbCurrent["GridRow"].ToString())) &&
	                (_tbSource["GridRowSpan"].ToString().Equals(_tbCurrent["GridRowSpan"].ToString())) &&
	                (_tbSource["GridColumn"].ToString().Equals(_tbCurrent["GridColumn"].ToString())) &&
	                (_tbSource["GridColumnSpan"].ToString().Equals(_tbCurrent["GridColumnSpan"].ToString())) &&

	                (_tbSource["Orientation"].ToString().Equals(_tbCurrent["Orientation"].ToString())) &&
	                (_tbSource["TabIndex"].ToString().Equals(_tbCurrent["TabIndex"].ToString())) &&
	                (_tbSource["HorizontalAlignment"].ToString().Equals(_tbCurrent["HorizontalAlignment"].ToString())) &&
	                (_tbSource["VerticalAlignment"].ToString().Equals(_tbCurrent["VerticalAlignment"].ToString())) &&
	                (_tbSource["Margin"].ToString().Equals(_tbCurrent["Margin"].ToString())) &&
	                (_tbSource["Width"].ToString().Equals(_tbCurrent["Width"].ToString())) &&
	                (_tbSource["Height"].ToString().Equals(_tbCurrent["Height"].ToString())) &&
	                (_tbSource["Visibility"].ToString().Equals(_tbCurrent["Visibility"].ToString()))) || (!(_tbSource["StringBrowse"].ToString().Equals(_tbCurrent["StringBrowse"].ToString())))
	            select _tbCurrent;

            // Nothing is saved and nothing is asked when no row changed.
            if (_diffs.Count() > 0)
            {
                if (isClosing)
                {
                    // When closing, the user confirms with Yes, the default button; Ctrl+S saves
                    // without asking.
                    if (MessageBox.Show("Do you want to save?", "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.Yes) == MessageBoxResult.Yes)
						r = true;
                }
                else
					r = true;

				if (r)
                {
					// Clone copies the schema only, so _dsAdd holds just the changed rows.
					DataSet _dsAdd = _dsSource.Clone();
                    foreach (var r1 in _diffs)
                    {
                        _dsAdd.Tables[0].Rows.Add(r1.ItemArray);
                    }

					string temp = System.IO.Path.GetTempPath();
					// The changed rows are written next to Fa11_tmp.xml in the temp folder. That
					// file must already exist there, because it is read as the original for
					// comparison.
					_dsAdd.WriteXml(temp + @"\Fa11_tmp_changed.xml");

					XDocument _changed = XDocument.Load(temp + @"\Fa11_tmp_changed.xml");
					XDocument _origin = XDocument.Load(temp + @"\Fa11_tmp.xml");

					// For each changed Object element, the original Object with the same Name is
					// looked up. Every child element whose text equals the original is removed,
					// except Type and Name, which stay to identify the object. Example: an object
					// whose only change is Width keeps Type, Name and Width. First() needs that
					// Name in the original file, and each remaining element name must exist there
					// too.
					for (int i = 0; i < _changed.Descendants("Object").Count(); i++)	{
						XElement _objA = _changed.Descendants("Object").ElementAt(i);
						XElement _objB = _origin.Descendants("Object").Where(b => b.Element("Name").Value == _objA.Element("Name").Value).First();

						// The elements are copied to an array before removal, so removing them
						// does not disturb the enumeration.
						XElement[] _elements = _objA.Elements().ToArray();
						foreach (XElement item in _elements)
						{
							if (item.Value == _objB.Element(item.Name).Value && item.Name != "Type" && item.Name != "Name")
								item.Remove();
						}
					}
					_changed.Save(temp + @"\Fa11_tmp_changed.xml");

					// The trimmed file's path goes to FrmSaveTemplate with the system object and
					// language; only a true dialog result counts as saved.
					var _frm = new FrmSaveTemplate(StartupBase.SysObj, _languageID, temp + @"\Fa11_tmp_changed.xml");
					bool? _result = _frm.ShowDialog();
					if (_result == true)
					{
						// The working copy becomes the new baseline. Its StringBrowse values hold
						// only the changed entries, so the full strings gathered earlier are
						// written back, and the next comparison starts from the complete saved
						// layout.
						_dsSource = _dsCurrent.Copy();
						foreach (KeyValuePair<string, string> _kv in _fullBrowse)
							_dsSource.Tables[0].Select("Name LIKE '" + _kv.Key + "'")[0]["StringBrowse"] = _kv.Value;
					}
                }
            }
        }

        /// <summary>
        /// PreviewKeyDown on the window sees Ctrl+S even when a child control has focus. The save
        /// runs without a prompt, and the key is not marked handled.
        /// </summary>
        private void frmDesign_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.S) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                this.Save(false);
        }

        #endregion SAVE

        /// <summary>
        /// Drops the data sets, replaces the lists and clears the grid-to-tab map after the window
        /// has closed. After this, Button_Click finds _dsCurrent null and does nothing.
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

			this.culInfo = null;
			this.refDataGridTabItem.Clear();
	        this.refDataGridTabItem = null;
		}
	}
}
