using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;

namespace DalnoLio
{
    /// <summary>
    /// Routes drag and drop for every element marked with the attached IsDragSource property. All
    /// marked elements share one lazily created instance, so the drag fields below describe at most
    /// one drag at a time.
    /// </summary>
    public class DragDropHelper
    {
        //--------------------------
        //single tone use instance
        private static DragDropHelper instance;

        #region "properties"
        //--------------------------

        //Attached IsDragSource Property
        public static readonly DependencyProperty IsDragSourceProperty =
                                                    DependencyProperty.RegisterAttached("IsDragSource",
                                                                                        typeof(bool),
                                                                                        typeof(DragDropHelper),
                                                                                        new UIPropertyMetadata(false, IsDragSourceChanged));

        public static bool GetIsDragSource(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDragSourceProperty);
        }

        public static void SetIsDragSource(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDragSourceProperty, value);
        }

        /// <summary>
        /// Hooks or unhooks the shared instance's handlers when IsDragSource changes; objects that
        /// are not UIElement are ignored. The callback runs only on a real value change, so setting
        /// true twice does not attach the handlers twice.
        /// </summary>
        private static void IsDragSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = obj as UIElement;
            if (element != null)
            {
                if (e.NewValue.Equals(true))
                {
                    element.PreviewMouseLeftButtonDown += Instance.DragSource_PreviewMouseLeftButtonDown;
                    element.PreviewMouseLeftButtonUp += Instance.DragSource_PreviewMouseLeftButtonUp;
                    element.PreviewMouseMove += Instance.DragSource_PreviewMouseMove;
                }
                else
                {
                    element.PreviewMouseLeftButtonDown -= Instance.DragSource_PreviewMouseLeftButtonDown;
                    element.PreviewMouseLeftButtonUp -= Instance.DragSource_PreviewMouseLeftButtonUp;
                    element.PreviewMouseMove -= Instance.DragSource_PreviewMouseMove;
                }
            }
        }

        //Attached UIElement Property for which UIElement inside the adorner to display
        public static readonly DependencyProperty DragDropControlProperty =
                                                    DependencyProperty.RegisterAttached("DragDropControl",
                                                                                        typeof(UIElement),
                                                                                        typeof(DragDropHelper),
                                                                                        new UIPropertyMetadata(null));

        public static UIElement GetDragDropControl(DependencyObject obj)
        {
            return (UIElement)obj.GetValue(DragDropControlProperty);
        }

        public static void SetDragDropControl(DependencyObject obj, UIElement value)
        {
            obj.SetValue(DragDropControlProperty, value);
        }

        //attached property for the name of the element that acts as the drop target
        public static readonly DependencyProperty DropTargetProperty =
                                                  DependencyProperty.RegisterAttached("DropTarget",
                                                                                      typeof(string),
                                                                                      typeof(DragDropHelper),
                                                                                      new UIPropertyMetadata(string.Empty));

        public static string GetDropTarget(DependencyObject obj)
        {
            return (string)obj.GetValue(DropTargetProperty);
        }

        public static void SetDropTarget(DependencyObject obj, string value)
        {
            obj.SetValue(DropTargetProperty, value);
        }

        //attached property for canvas(XAML code behind the canvas named) to render the dragged element in (adorner or overlay)
        public static readonly DependencyProperty AdornerLayerProperty =
                                                  DependencyProperty.RegisterAttached("AdornerLayer",
                                                                                      typeof(string),
                                                                                      typeof(DragDropHelper),
                                                                                      new UIPropertyMetadata(null));

        public static string GetAdornerLayer(DependencyObject obj)
        {
            return (string)obj.GetValue(AdornerLayerProperty);
        }

        public static void SetAdornerLayer(DependencyObject obj, string value)
        {
            obj.SetValue(AdornerLayerProperty, value);
        }

        /// <summary>
        /// Created on first access and never reset, so every drag source uses the same handlers and
        /// the same state.
        /// </summary>
        private static DragDropHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DragDropHelper();
                }
                return instance;
            }
        }
        #endregion


        #region "events"

        //occurs when the item is dropped in the correct place
        public static event EventHandler<DragDropEventArgs> ItemDropped;

        #endregion

        //declare an instance of adorder - the custom UI which follows the cursor around
        DragDropAdornerBase _adorner;

        //declare initial point and delta - to know where we started and how far we have moved
        Point _initialMousePosition;
        Point _delta;

        //declare a point to scroll to and a point to drop
        Point _scrollTarget;
        UIElement _dropTarget;

        /// <summary>
        /// Kept in the adorner canvas's coordinates and recomputed on every move, because the
        /// target can scroll or resize during a drag.
        /// </summary>
        Rect _dropBoundingBox; //declare a bounding box - so that we can know when we are dropping within the target area

        /// <summary>
        /// True from a successful Mouse.Capture until mouse up; while true, moves over the source
        /// cannot start a second drag.
        /// </summary>
        bool _mouseCaptured; //declare a boolean to test whether capturing the mouse or not

        UIElement _draggedControl; //control being dragged

        Window _topWindow; //the topmost parent window/page that contains everything

        Canvas _adornerLayer; //the canvas that is being dropped into

        //--------------------------
        public DragDropHelper()
        {

        }
        //--------------------------

        //find the parent of the control the event was sent to - via a visual tree
        public static FrameworkElement FindAncestor(Type ancestorType, Visual visual)
        {
            // Walks up the visual tree to the first visual assignable to ancestorType. It returns
            // null if none is found or if the match is not a FrameworkElement.
            while (visual != null && !ancestorType.IsInstanceOfType(visual))
                visual = (Visual)VisualTreeHelper.GetParent(visual);

            return visual as FrameworkElement;
        }

        //helper method to determine if the mouse has moved
        public static bool IsMovementBigEnough(Point initialMousePosition, Point currentPosition)
        {
            // Either axis reaching the system minimum counts. With a 4 pixel minimum, a move of
            // (4, 0) starts a drag but (3, 3) does not.
            return (Math.Abs(currentPosition.X - initialMousePosition.X) >= SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(currentPosition.Y - initialMousePosition.Y) >= SystemParameters.MinimumVerticalDragDistance);
        }

        //--------------------------------
        //Event Handlers
        //--------------------------------
        //occurs when the mouse button is pressed down
        private void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Setup is skipped when nothing has keyboard focus, or when the focused element's
                // direct base type is named XamDataGrid. Only the immediate base type name is
                // compared.
                if (Keyboard.FocusedElement != null && !Keyboard.FocusedElement.GetType().BaseType.Name.Equals("XamDataGrid"))
                {

                    //determine visual from event
                    Visual topLevelVisual = e.Source as Visual;

                    //find the parent 'window/page' which acts as origin for the mouse movement calc
                    _topWindow = (Window)FindAncestor(typeof(Window), topLevelVisual);

                    //get initial point of cursor/mouse
                    _initialMousePosition = e.GetPosition(_topWindow);

                    // AdornerLayer holds the x:Name of a Canvas in the window's name scope. Any
                    // exception here, such as no enclosing Window or a wrongly typed element, is
                    // caught below and leaves the drag fields partly set.
                    string strAdorner = (string)GetAdornerLayer(sender as DependencyObject);

                    //find where we are dropping as well
                    _adornerLayer = (Canvas)_topWindow.FindName(strAdorner);

                    string drpTarget = (string)GetDropTarget(sender as DependencyObject);

                    // The drop target is looked up by name in the logical tree, not the name
                    // scope. An unmatched name leaves _dropTarget null, so the move handler never
                    // reports CanDrop.
                    _dropTarget = (UIElement)LogicalTreeHelper.FindLogicalNode(_topWindow, drpTarget);

                    // Setting _draggedControl arms the move handler; nothing is shown until the
                    // pointer passes the drag threshold.
                    _draggedControl = sender as UIElement;

                }
            }
            catch (Exception ex)
            {
                // Logs the inner exception when there is one, otherwise the exception itself.
                Console.WriteLine("Exception in DragDropHelper: " + (ex.InnerException ?? ex).ToString());
            }
        }

        //occurs when the mouse is moved whilst in drag mode
        private void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Grids and tab items never start a drag, even when marked as drag sources.
            if (_draggedControl is XamDataGrid || _draggedControl is TabItemEx)
                return;

            //check we have captured the mouse and the moved control is not null
            if (!_mouseCaptured && _draggedControl != null && e.LeftButton == MouseButtonState.Pressed)
            {
                //code here for the drag drop - check the movement is big enough etc
                if (IsMovementBigEnough(_initialMousePosition, e.GetPosition(_topWindow)))
                {
                    //------------------------------------------------------
                    //initialise the adorner, set properties and get ready to add content
                    //------------------------------------------------------
                    //get the control to display underneath from the attached property of the dragged control
                    _adorner = (DragDropAdornerBase)GetDragDropControl(sender as DependencyObject);

                    // DragDropControl must hold a DragDropAdornerBase. The same instance is reused
                    // for every drag from this element, so its Content is replaced on each drag.
                    _adorner.Opacity = .7;

                    // The preview is a new control that copies the text or content, because a WPF
                    // element can have only one parent. Types not listed keep whatever Content the
                    // adorner already had.
                    if (_draggedControl is TextBlock)
                    {
                        _adorner.Content = new TextBlock()
                        {
                            Text = (_draggedControl as TextBlock).Text
                        };
                    }
                    else if (_draggedControl is TextBox)
                    {
                        _adorner.Content = new TextBox()
                        {
                            Text = (_draggedControl as TextBox).Text
                        };
                    }
                    else if (_draggedControl is Button)
                    {
                        _adorner.Content = new Button()
                        {
                            Content = (_draggedControl as Button).Content is DependencyObject ? (object)(_draggedControl as Button).Name : (_draggedControl as Button).Content
                        };
                    }
                    else if (_draggedControl is CheckBox)
                    {
                        _adorner.Content = new CheckBox
                        {
                            Content = (_draggedControl as CheckBox).Content

                        };
                    }
                    else if (_draggedControl is GridLayout || _draggedControl is GroupBox || _draggedControl is StackPanel || _draggedControl is Grid || _draggedControl is DragDropBasicGridView)
                    {
                        // Containers are previewed as a button labelled with their Name.
                        _adorner.Content = new Button()
                        {
                            Content = (_draggedControl as FrameworkElement).Name
                        };

                    }

                    //make the canvas visible and add the adorner to it
                    _adornerLayer.Visibility = Visibility.Visible;
                    // The adorner stays on the canvas until Children.Clear runs on mouse up.
                    _adornerLayer.Children.Add(_adorner);


                    //-----------------------------------
                    //move the adorder to the mouse position so it follows the mouse overlay
                    //-----------------------------------
                    _mouseCaptured = Mouse.Capture(_adorner); //capture the mouse position whilst adorner is added

                    // Places the preview 20 to the left of and 15 above the cursor, so the cursor
                    // sits inside it. For example, a press at (200, 100) puts it at (180, 85). The
                    // position is in window coordinates, so it matches the canvas only when the
                    // canvas origin is at the window origin.
                    Canvas.SetLeft(_adorner, _initialMousePosition.X - 20);
                    Canvas.SetTop(_adorner, _initialMousePosition.Y - 15);

                    //hook up mouse move and up events
                    _adornerLayer.PreviewMouseMove += new MouseEventHandler(_adorner_MouseMove);
                    // With capture on the adorner, preview mouse events tunnel through its parent
                    // canvas, so the canvas sees every move and the release.
                    _adornerLayer.PreviewMouseUp += new MouseButtonEventHandler(_adorner_MouseUp);
                }
            }
        }

        //occurs when the mouse is moved in drag mode
        private void _adorner_MouseMove(object sender, MouseEventArgs e)
        {
            if (_draggedControl is XamDataGrid || _draggedControl is TabItemEx)
                return;

            Point relativePosition = e.GetPosition(_topWindow);

            // Same (20, 15) offset as at drag start, so the preview keeps a fixed place relative
            // to the cursor.
            relativePosition.X -= 20; relativePosition.Y -= 15; //using a grid content does not know where you are grabbing it from

            //calculate delta and distance to scroll (generic - in case the view loses the focus / scope)
            _delta = new Point((_initialMousePosition.X - relativePosition.X), (_initialMousePosition.Y - relativePosition.Y));
            // _delta cancels out, so _scrollTarget always equals relativePosition. For example, a
            // start of (200, 100) and a relative position of (150, 80) give a delta of (50, 20)
            // and a target of (150, 80).
            _scrollTarget = new Point(_initialMousePosition.X - _delta.X, _initialMousePosition.Y - _delta.Y);

            //move the adorner around with the cursor/mouse
            Canvas.SetLeft(_adorner, _scrollTarget.X);
            Canvas.SetTop(_adorner, _scrollTarget.Y);

            // Reset on every move; it becomes CanDrop only while the cursor is inside the target
            // box.
            _adorner.AdornerDropState = DropState.CannotDrop;

            //now determine if we are in the bounding box of the drop target 
            if (_dropTarget != null)
            {
                // Converts the target's bounds into the canvas's space so they can be compared
                // with the cursor position in that same space. A point on an edge counts as
                // outside.
                GeneralTransform gtf = _dropTarget.TransformToVisual(_adornerLayer);

                _dropBoundingBox = gtf.TransformBounds(
                                    new Rect(0, 0, _dropTarget.RenderSize.Width, _dropTarget.RenderSize.Height));

                if ((e.GetPosition(_adornerLayer).X > _dropBoundingBox.Left && e.GetPosition(_adornerLayer).X < _dropBoundingBox.Right) &&
                      e.GetPosition(_adornerLayer).Y > _dropBoundingBox.Top && e.GetPosition(_adornerLayer).Y < _dropBoundingBox.Bottom)
                {
                    //set adorner style
                    _adorner.AdornerDropState = DropState.CanDrop;
                }
            }
        }

        //occurs when the mouse is released and we are considering dropping the content
        private void _adorner_MouseUp(object sender, MouseEventArgs e)
        {
            if (_draggedControl is XamDataGrid || _draggedControl is TabItemEx)
                return;

            // Acts on the state the last move left behind.
            switch (_adorner.AdornerDropState)
            {
                case DropState.CanDrop:
                    {

                        //items can be dropped here - here providing generic event for when items are dropped
                        //consuming client app can then implement delegate event handler for when the item is correctly dropped

                        //clear an remove the adorner controls
                        try
                        {
                            // Clear removes every child of the canvas, not only the adorner.
                            _adornerLayer.Children.Clear();
                            _adornerLayer.Visibility = Visibility.Hidden;

                            // The sender is the adorner, Content is the dragged control, and
                            // TargetPosition is relative to the drop target.
                            if (ItemDropped != null)
                            {
                                //raise the delegate event for when the item has been correctly dropped 
                                Point position = e.GetPosition(_dropTarget);
                                ItemDropped(_adorner, new DragDropEventArgs(_draggedControl, position, _dropTarget));
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                        break;
                    }
                case DropState.CannotDrop:
                    {
                        //clear an remove the adorner controls
                        try
                        {
                            _adornerLayer.Children.Clear();
                            _adornerLayer.Visibility = Visibility.Hidden;

                            // On a miss, hit-tests under the cursor and walks up to the nearest
                            // container of the listed types. The drop is still reported, with that
                            // container as parentControl and the position relative to it. If
                            // nothing is hit, the exception is caught and no event is raised.
                            Point position = e.GetPosition(_topWindow);
                            HitTestResult result = VisualTreeHelper.HitTest(_topWindow, position);

                            DependencyObject parentControl = ControlLib.ControlFunction.GetParentControl(result.VisualHit, new Type[] { typeof(GridLayout), typeof(StackPanel), typeof(Grid), typeof(DragDropBasicGridView) });
                            if (ItemDropped != null && parentControl != null)
                            {
                                //raise the delegate event for when the item has been dropped on a parent container
                                position = e.GetPosition(parentControl as UIElement);
                                ItemDropped(_adorner, new DragDropEventArgs(_draggedControl, position, parentControl));
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                        break;
                    }
            }

            //reset to null and clean up
            _draggedControl = null;

            //unhook event handlers
            _adornerLayer.PreviewMouseMove -= new MouseEventHandler(_adorner_MouseMove);
            // Removal works with new delegate instances because delegates compare by target and
            // method.
            _adornerLayer.PreviewMouseUp -= new MouseButtonEventHandler(_adorner_MouseUp);

            //release the mouse from the adorner
            if (_adorner != null)
               _adorner.ReleaseMouseCapture();

            // Clearing the adorner and the capture flag lets the next press and move start a fresh
            // drag.
            _adorner = null;
            _mouseCaptured = false;
        }

        //occurs when the mouse button is released
        private void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_draggedControl is XamDataGrid || _draggedControl is TabItemEx)
                return;

            // Releases capture if a preview exists. _draggedControl stays set, but the move
            // handler starts a drag only while the left button is pressed.
            _mouseCaptured = false; //disable the mouse 

            //release the mouse from the adorner
            if (_adorner != null)
                _adorner.ReleaseMouseCapture();
        }
        //--------------------------------

    }
}
