/*
 * A text block that can swap in an alternate text when the application language setting is "E".
 * Once loaded inside a DockPanel, it also rebuilds the panel's grid header. It takes the
 * HeaderLabelArea out of the panel. When a HeaderPrefixArea and a field layout exist, it re-hosts
 * the label next to a prefix column whose width a splitter can change, and that width feeds the
 * record selector extent. Otherwise the label goes back where it was. Both handlers are detached
 * on unload.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra.ControlLib;
using System.Windows.Controls;

namespace JalroTra
{
    public class ExTextBlock : System.Windows.Controls.TextBlock
    {
        public static readonly DependencyProperty IsHeaderPrefixAreaProperty =
            DependencyProperty.Register("IsHeaderPrefixArea", typeof(Boolean), typeof(ExTextBlock),
            new UIPropertyMetadata(false));

        public bool IsHeaderPrefixArea
        {
            get { return (bool)this.GetValue(IsHeaderPrefixAreaProperty); }
            set { this.SetValue(IsHeaderPrefixAreaProperty, value); }
        }

        private String _text2;
        public String Text2
        {
            get { return _text2; }
            set
            {
                // Equal values return early, so Onchange runs only on a real change.
                if (_text2 == value) return;
                _text2 = value;
                Onchange();
            }
        }

        private void Onchange()
        {
            // Text is replaced only when the language code is "E" and the alternate text is
            // non-empty; otherwise Text keeps whatever was set.
            if (StartupBase.M_LAN.Equals("E") && !String.IsNullOrEmpty(Text2))
                Text = Text2;
        }

        public ExTextBlock()
            : base()
        {
            Loaded += new RoutedEventHandler(ExTextBlock_Loaded);
            Unloaded += new RoutedEventHandler(ExTextBlock_Unloaded);
        }

        void ExTextBlock_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing both handlers means that after an unload, the header is not rebuilt if the
            // block is loaded again.
            Loaded -= ExTextBlock_Loaded;
            Unloaded -= ExTextBlock_Unloaded;
        }

        void ExTextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            // If no DockPanel is found, the panel is left unchanged.
            var _smain = ControlFunction.GetParentControl(this, typeof(DockPanel));
            if (_smain != null)
            {
                DockPanel _panel = _smain as DockPanel;
                HeaderPrefixArea prefix = null;
                HeaderLabelArea headerlabel = null;
                int _labelIndex = -1;
                for (int i = 0; i < _panel.Children.Count; i++)
                {
                    var _item = _panel.Children[i];
                    if (_item.GetType().Name.Equals("HeaderPrefixArea"))
                    {
                        prefix = _item as HeaderPrefixArea;
                    }
                    else if (_item.GetType().Name.Equals("HeaderLabelArea"))
                    {
                        headerlabel = _item as HeaderLabelArea;
                        _labelIndex = i;
                        // Removing the label shifts later children down one slot, so i steps back
                        // to visit the element that moved into this index. _labelIndex keeps the
                        // original position so the label can be reinserted there.
                        _panel.Children.Remove(headerlabel);
                        i--;
                    }

                }
                // Without a prefix area or a field layout, the header is not rebuilt and the label
                // is restored below.
                if ((prefix != null) && (headerlabel != null) && (headerlabel.FieldLayout != null))
                {
                    BasicGridView _gridview = headerlabel.FieldLayout.DataPresenter as BasicGridView;
                    //label 를 제거한 가상 gridview창을 생성한다
                    DragDropBasicGridView _dummygrid = new DragDropBasicGridView();
                    Grid _dummycontainer = new Grid();
                    _dummygrid.Children.Add(_dummycontainer);

                    //prefix 영역위에 위치시킨다
                    Grid _gridPrefix = new Grid();
                    Grid _header = new Grid();
                    // The three columns hold the prefix, the 2-unit splitter and the label. For
                    // example, a 20-wide prefix gives a first column of 20, then 2, then the label
                    // column.
                    _header.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(prefix.Width) });
                    _header.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2) });
                    _header.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength() });
                    // A negative left margin equal to the prefix width pulls the header left by
                    // that amount; a 20-wide prefix shifts it 20 units.
                    _header.Margin = new Thickness(-prefix.Width, 0, 0, 0);
                    bool ischanged = false;
                    // The flag flips on every size change, and the extent is written only when the
                    // flag was already true. The first event therefore only sets the flag, and the
                    // second copies the prefix column's actual width into the first field layout's
                    // RecordSelectorExtent. So only every second SizeChanged takes effect.
                    _gridPrefix.SizeChanged+=new SizeChangedEventHandler((ss, a) => {
                        if (ischanged)
                            if (_gridview.FieldLayouts.Count > 0) _gridview.FieldLayouts[0].Settings.RecordSelectorExtent = _gridPrefix.ActualWidth;
                        ischanged = !ischanged;
                    });

                    Grid.SetColumn(_gridPrefix, 0);

                    _gridPrefix.Children.Add(_dummygrid);
                    Grid _gridlabel = new Grid();
                    Grid.SetColumn(_gridlabel, 2);
                    DragDropBasicGridView _gridview1 = new DragDropBasicGridView();
                    Grid _gridview2 = new Grid();
                    _gridview1.Children.Add(_gridview2);
                    _gridview2.Children.Add(headerlabel);
                    _gridlabel.Children.Add(_gridview1);

                    _header.Children.Add(_gridPrefix);
                    _header.Children.Add(_gridlabel);


                    GridSplitter _splitter = new GridSplitter();
                    Grid.SetColumn(_splitter, 1);
                    _splitter.ResizeDirection = GridResizeDirection.Columns;
                    _splitter.ShowsPreview = true;
                    _splitter.Width = 2;
                    _splitter.Margin = new Thickness(0);
                    _splitter.HorizontalAlignment = HorizontalAlignment.Stretch;
                    _splitter.VerticalAlignment = VerticalAlignment.Stretch;
                    _header.Children.Add(_splitter);
                    _panel.Children.Add(_header);

                }
                else if (headerlabel != null)
                {
                    // Reinserting at the saved index restores the panel's original child order.
                    _panel.Children.Insert(_labelIndex, headerlabel);
                }
            }
        }
    }

}
