/*
 * A TextBlock that can show a secondary text when StartupBase.M_LAN is "E", and that on load
 * rearranges the header inside an enclosing DockPanel. When the panel holds both a
 * HeaderPrefixArea and a HeaderLabelArea, the label area is moved into a new three-column grid:
 * the prefix width on the left, a 2-pixel GridSplitter, then the label. Resizing the left column
 * feeds back into the grid view's record selector width. Both handlers are removed on the first
 * unload, so a later load does not repeat the rearrangement.
 */
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using JalroTra.ControlLib;

namespace JalroTra
{
    public class ExTextBlock:TextBlock
    {
        public static readonly DependencyProperty IsHeaderPrefixAreaProperty = DependencyProperty.Register("IsHeaderPrefixArea", typeof(bool), typeof(ExTextBlock), new UIPropertyMetadata(false));
        public bool IsHeaderPrefixArea
        {
            get { return (bool)GetValue(IsHeaderPrefixAreaProperty); }
            set { SetValue(IsHeaderPrefixAreaProperty, value); }
        }    
        private string _text2;

        public string Text2
        {
            get { return this._text2; }
            set
            {
                // A repeated value is ignored; Text is overwritten only when M_LAN is "E" and
                // Text2 is non-empty.
                if (this._text2 == value) return;
                this._text2 = value;
                this.Onchange();
            }
        }
        private void Onchange()
        {
            if (StartupBase.M_LAN.Equals("E") && !string.IsNullOrEmpty(this.Text2))
            {
                this.Text = this.Text2;
            }
        }

        public ExTextBlock()
        {
            this.Loaded += this.ExTextBlock_Loaded;
            this.Unloaded += this.ExTextBlock_Unloaded;
        }

        private void ExTextBlock_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= this.ExTextBlock_Loaded;
            this.Unloaded -= this.ExTextBlock_Unloaded;
        }

        private void ExTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            // Looks up a DockPanel ancestor through ControlFunction.GetParentControl; without one,
            // nothing is changed.
            DependencyObject MainDockPanel = ControlFunction.GetParentControl(this, typeof(DockPanel));
            if (MainDockPanel != null)
            {
                DockPanel _dockPanel = MainDockPanel as DockPanel;
                HeaderPrefixArea _prefix = null;
                HeaderLabelArea _header=null;
                int _labelIndex = -1;
                // Children are matched by type name. The label area is removed during the scan,
                // and i is decremented so the element that shifts into its slot is not skipped.
                // For each kind, the last match wins.
                for (int i = 0; i < _dockPanel.Children.Count; i++)
                {
                    UIElement _element = _dockPanel.Children[i];
                    if (_element.GetType().Name.Equals("HeaderPrefixArea") == true)
                    {
                        _prefix = _element as HeaderPrefixArea;
                    }
                    else if (_element.GetType().Name.Equals("HeaderLabelArea") == true)
                    {
                        _header = _element as HeaderLabelArea;
                        _labelIndex = i;
                        _dockPanel.Children.Remove(_header);
                        i--;                      
                    }
                }
                // Building the split header needs both areas and a field layout; otherwise the
                // else branch puts the removed label back.
                if (_prefix != null && _header != null&&_header.FieldLayout!=null)
                {
                    BasicGridView _gridview = _header.FieldLayout.DataPresenter as BasicGridView;
                    Grid _mainGrid = new Grid();
                    // A negative left margin equal to the prefix width pulls the grid left over
                    // the prefix area's space; for example, a 20-wide prefix gives a margin of -20
                    // and a first column 20 wide.
                    _mainGrid.Margin = new Thickness(-_prefix.Width, 0, 0, 0);
                    _mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(_prefix.Width) });
                    _mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2) });
                    _mainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength() });

                    Grid _gridPrefix = new Grid();
                    bool ischanged = false;
                    // RecordSelectorExtent is written only on every second size change. ischanged
                    // starts false, so the first event just flips it, the second writes the prefix
                    // column's actual width to the first field layout, the third is skipped, and
                    // so on.
                    _gridPrefix.SizeChanged += (object ss, SizeChangedEventArgs a) => {
                        if (ischanged == true&& _gridview.FieldLayouts.Count>0)
                        {
                            _gridview.FieldLayouts[0].Settings.RecordSelectorExtent = _gridPrefix.ActualWidth;
                        }
                        ischanged = !ischanged;
                    };
                    Grid.SetColumn(_gridPrefix, 0);
                    DragDropBasicGridView _dragDropPrefix = new DragDropBasicGridView();
                    Grid _paddingPrefix = new Grid();
                    _dragDropPrefix.Children.Add(_paddingPrefix);
                    _gridPrefix.Children.Add(_dragDropPrefix);

                    Grid _gridHeader = new Grid();
                    Grid.SetColumn(_gridHeader, 2);
                    DragDropBasicGridView _dragDropHeader = new DragDropBasicGridView();                   
                    Grid _paddingHeader = new Grid();
                    // The HeaderLabelArea, already removed from the DockPanel, is reparented into
                    // the right column.
                    _paddingHeader.Children.Add(_header);
                    _dragDropHeader.Children.Add(_paddingHeader);
                    _gridHeader.Children.Add(_dragDropHeader);

                    _mainGrid.Children.Add(_gridPrefix);
                    _mainGrid.Children.Add(_gridHeader);

                    GridSplitter _gridSplitter = new GridSplitter();
                    Grid.SetColumn(_gridSplitter, 1);
                    _gridSplitter.ResizeDirection = GridResizeDirection.Columns;
                    _gridSplitter.ShowsPreview = true;
                    _gridSplitter.Width = 2;
                    _gridSplitter.Margin = new Thickness(0);
                    _gridSplitter.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    _gridSplitter.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                    _mainGrid.Children.Add(_gridSplitter);

                    _dockPanel.Children.Add(_mainGrid);
                }
                else if (_header != null)
                {
                    // Without a prefix area or a field layout, the label goes back to the index it
                    // was removed from.
                    _dockPanel.Children.Insert(_labelIndex, _header);
                }
            }
        }
    }
}
