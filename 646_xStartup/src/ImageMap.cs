/*
 * Shows a picture in a WPF Image and maps mouse positions to hotspots through a second,
 * color-coded image (MapImage) whose pixels are read from a System.Drawing copy, m_bmp. Loading
 * and resizing set the scale factors from control coordinates to bitmap pixels. Mouse moves and
 * clicks read the pixel color there, ask HotSpots for the matching element, and raise
 * HotSpotFound, HotSpotClicked or HotSpotDoubleClicked. When highlighting is enabled, a flood fill
 * over m_bmp from the pointer gives the hotspot's bounding rectangle, and that rectangle is
 * redrawn on a copy of the default picture, either by copying pixels from m_bmp3 or m_bmp4 or by
 * glow and bevel effects, before the result becomes the control's Source.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Imaging;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Interop;
using System.IO;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using JalroTra;
using Bitmap = System.Drawing.Bitmap;

namespace xStartup
{
    /// <summary>
    /// The control's own Source is the picture the user sees, and MapImage supplies the hit-test
    /// map. _defaultBitmapSource keeps the unhighlighted picture so each highlight starts from a
    /// clean copy.
    /// </summary>
    public class ImageMap : System.Windows.Controls.Image
    {
        static ImageMap()
        {
            // Overriding the default style key makes WPF look up a style keyed to ImageMap rather
            // than to the base Image type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageMap),
                                                    new FrameworkPropertyMetadata(typeof(ImageMap)));
        }
        /// <summary>
        /// One helper instance does every Bitmap/BitmapSource conversion, resize, hue change and
        /// color comparison in this class.
        /// </summary>
        private BitmapImageHelper bitmapImageHelper = new BitmapImageHelper();
        /// <summary>
        /// The hit-test bitmap's size is divided by this value, and flood-fill coordinates are
        /// multiplied by it to get back to full size. With the value 1, sizes are unchanged.
        /// </summary>
        private int resizeRate = 1;
        #region Declaration

        /// <summary>
        /// This tooltip is opened and closed directly through IsOpen. Its Content is set to the
        /// current hotspot's Title when the pointer enters a new hotspot.
        /// </summary>
        public System.Windows.Controls.ToolTip m_tooltip;

        /// <summary>
        /// Hit-test bitmap built from MapImage.Source. Every pixel lookup, every flood fill and the
        /// scale factors are based on it.
        /// </summary>
        public Bitmap m_bmp;
        /// <summary>
        /// x_rate is m_bmp.Height divided by ActualHeight and scales vertical control positions
        /// into rows. y_rate is m_bmp.Width divided by ActualWidth and scales horizontal positions
        /// into columns. For an 800x600 map in a 400x300 control, both are 2.
        /// </summary>
        public double x_rate = 1;
        public double y_rate = 1;

        /// <summary>
        /// m_bmp3 is the source of highlight pixels on mouse move and m_bmp4 on click. Both are
        /// read only when IsUseImage3 is true and must cover the highlighted region.
        /// </summary>
        public Bitmap m_bmp3;
        public Bitmap m_bmp4;
        private bool m_beSmart;
        /// <summary>
        /// True copies highlight pixels from m_bmp3 or m_bmp4. False draws the glow-and-bevel
        /// effects of TaoHieuUng3 (move) or TaoHieuUng4 (click) instead.
        /// </summary>
        public bool IsUseImage3 = true;

        /// <summary>
        /// Together with isDoubleClick, this timer separates single clicks from double clicks on a
        /// hotspot.
        /// </summary>
        private DispatcherTimer tmDbClick;
        private bool isDoubleClick = false;

        #endregion

        #region Properties

        /// <summary>
        /// The collection is created with the control and exposed read-only. The
        /// DesignerSerializationVisibility.Content attribute makes a designer serialize its items
        /// rather than the property itself.
        /// </summary>
        private HotSpotElementCollection m_hotSpots = new HotSpotElementCollection();
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
        public HotSpotElementCollection HotSpots
        {
            get { return m_hotSpots; }
        }

        /// <summary>
        /// Holds a separate Image whose Source is the color-coded map. Its Width and Height bound
        /// hit-testing, and its source becomes m_bmp on load or in UpdateMapImage2.
        /// </summary>
        [System.ComponentModel.Editor("System.Windows.Forms.ImageEditorIndex, System.Design",
        typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.Description("The image associated with the control")]
        [System.ComponentModel.Bindable(true)]
        [System.ComponentModel.Category("Appearance")]
        public System.Windows.Controls.Image MapImage
        {
            get
            {
                if (_mapImage != null)
                    return _mapImage;
                return _mapImage;
            }
            set
            {
                _mapImage = value;
            }
        }

        private System.Windows.Controls.Image _mapImage;

        /// <summary>
        /// The setter stores the title and also assigns it to the ToolTip property of m_tooltip.
        /// The text shown while hovering comes from m_tooltip.Content, which the move handler sets.
        /// </summary>
        public string TooltipTitle
        {
            get { return m_tooltipTitle; }
            set
            {
                m_tooltipTitle = value;
                m_tooltip.ToolTip = m_tooltipTitle;
            }
        }
        private string m_tooltipTitle;

        /// <summary>
        /// When false, hotspots are still detected and HotSpotFound is still raised on mouse move,
        /// but the tooltip is not opened.
        /// </summary>
        public bool EnableTipsOnMouseMove
        {
            get { return m_enableOnMouseMove; }
            set { m_enableOnMouseMove = value; }
        }
        private bool m_enableOnMouseMove;

        private bool m_enableCoverColorOnMouseMove;
        /// <summary>
        /// Enables the flood-fill highlight drawn when the pointer enters a new hotspot.
        /// </summary>
        public bool IsEnableCoverColorOnMouseMove
        {
            get { return m_enableCoverColorOnMouseMove; }
            set { m_enableCoverColorOnMouseMove = value; }
        }

        private bool m_enableCoverColorOnMouseClick;
        /// <summary>
        /// Enables the flood-fill highlight drawn on click. Clicks only go as far as this when a
        /// click or double-click handler is attached.
        /// </summary>
        public bool IsEnableCoverColorOnMouseClick
        {
            get { return m_enableCoverColorOnMouseClick; }
            set { m_enableCoverColorOnMouseClick = value; }
        }

        #endregion

        #region Events
        /// <summary>
        /// Raised when a hotspot is first found during mousing over the image.
        /// </summary>
        public event EventHandler<HotSpotEventArgs> HotSpotFound;
        public event EventHandler<HotSpotEventArgs> HotSpotNotFound;
        /// <summary>
        /// Raised when clicking on hotspot region
        /// </summary>
        public event EventHandler<HotSpotEventArgs> HotSpotClicked;
        /// <summary>
        /// Raised when double-clicking on hotspot region
        /// </summary>
        public event EventHandler<HotSpotEventArgs> HotSpotDoubleClicked;
        #endregion

        #region Memebers
        public Image _imageAfterConvert;
        public BitmapSource _defaultBitmapSource;
        /// <summary>
        /// Last hotspot seen by the move handler. Entering the same element again skips the redraw
        /// and the HotSpotFound event, and leaving all hotspots resets it to null.
        /// </summary>
        protected HotSpotElement old_elem = null;

        /// <summary>
        /// Created in the Loaded handler. Each highlight or fill assigns it a new source Bitmap
        /// (the hit-test map) and Filled_Bitmap (the picture copy) before calling FloodFill.
        /// </summary>
        protected xStartup.FloodFill.AbstractFloodFiller floodFiller;
        #endregion
        /// <summary>
        /// Setting t1 here starts the 1500 ms clock that the move handler checks before setting
        /// IsInHotSpot.
        /// </summary>
        public ImageMap()
        {
            InitializeAsSmartPictureBox();
            t1 = DateTime.Now;
        }
        /// <summary>
        /// Initialize the smart picture box.
        /// </summary>
        private void InitializeAsSmartPictureBox()
        {
            // m_beSmart gates both mouse-move processing and GetUnderlyingHotSpot. It is set true
            // here and nowhere else in this class.
            m_beSmart = true;
            m_tooltip = new System.Windows.Controls.ToolTip();
            m_tooltipTitle = "";
            tmDbClick = new DispatcherTimer();
            // A 200 ms window is set for telling a double click. The timer starts on a hotspot
            // click and its Tick ends the window.
            tmDbClick.Interval = new TimeSpan(0, 0, 0, 0, 200);
            tmDbClick.Tick += (s, ev) => { isDoubleClick = false; tmDbClick.Stop(); };

            // The tooltip is semi-transparent and is placed at the mouse pointer.
            m_tooltip.Opacity = 0.8;
            m_tooltip.HasDropShadow = true;
            m_tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            this.SnapsToDevicePixels = true;
            // Mouse-down and mouse-move drive hotspot detection. Loaded builds the hit-test
            // bitmap, and SizeChanged keeps the scale factors in step with the rendered size.
            this.MouseDown += new System.Windows.Input.MouseButtonEventHandler(ImageMap_MouseDown);
            this.Loaded += new RoutedEventHandler(ImageMap_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(ImageMap_SizeChanged);
            this.MouseMove += new MouseEventHandler(OnMouseMoveOverControl);
        }
        /// <summary>
        /// Rebuilds m_bmp from MapImage's current source. x_rate and y_rate keep their old values
        /// until UpdateRate runs, which happens on SizeChanged or in GetColor.
        /// </summary>
        public void UpdateMapImage2()
        {
            if (MapImage != null)
            {
                if (MapImage.Source != null)
                {
                    this.m_bmp = bitmapImageHelper.ConvertBitMapImageToBitmap(MapImage.Source as BitmapSource);
                    // Shrinks the copy by resizeRate in each dimension. With resizeRate 1, it
                    // stays the same size.
                    this.m_bmp = bitmapImageHelper.ResizeBitmap(m_bmp, m_bmp.Width / resizeRate, m_bmp.Height / resizeRate);
                }
            }
        }
        void ImageMap_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateRate();
        }
        /// <summary>
        /// The branch runs only when this control has a Source. m_bmp is built from MapImage's
        /// source, while this control's own Source is saved as the default picture that highlights
        /// start from and that leaving a hotspot restores.
        /// </summary>
        void ImageMap_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Source != null)
                {
                    m_bmp = bitmapImageHelper.ConvertBitMapImageToBitmap((MapImage.Source as BitmapSource));
                    m_bmp = bitmapImageHelper.ResizeBitmap(m_bmp, m_bmp.Width / resizeRate, m_bmp.Height / resizeRate);
                    // Same ratios as in UpdateRate: height feeds x_rate and width feeds y_rate.
                    // For example, a 600-pixel-high map shown 300 units high gives x_rate 2.
                    this.x_rate = ((double)m_bmp.Height) / this.ActualHeight;
                    this.y_rate = ((double)m_bmp.Width) / this.ActualWidth;
                    _defaultBitmapSource = Source as BitmapSource;
                }
                // The filler is created even when there is no Source, so the highlight and fill
                // paths have an object to work with. Its default fill color is LightCoral until
                // DoFloodFill changes it.
                floodFiller = new FloodFill.QueueLinearFloodFiller(floodFiller);
                floodFiller.FillColor = System.Drawing.Color.LightCoral;
            }
            catch (Exception ex)
            {
                // Failures are logged only outside the designer, so a missing image at design time
                // does not produce error logs.
                if (!DesignerProperties.GetIsInDesignMode(this))
                    SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Does nothing until m_bmp exists. The integer width and height are divided by the double
        /// actual sizes, so the result is fractional.
        /// </summary>
        public void UpdateRate()
        {
            if (m_bmp != null)
            {
                this.x_rate = m_bmp.Height / this.ActualHeight;
                this.y_rate = m_bmp.Width / this.ActualWidth;
            }
        }

        /// <summary>
        /// Refreshes the ratios first, so a lookup after a resize uses the current scale. X is
        /// scaled by y_rate into a column and Y by x_rate into a row.
        /// </summary>
        public System.Drawing.Color GetColor(System.Windows.Point p)
        {
            UpdateRate();
            System.Drawing.Color cl = m_bmp.GetPixel((int)(p.X * y_rate), (int)(p.Y * x_rate));
            return cl;
        }

        private void ImageMap_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Point mousePosition = e.GetPosition(this);
            PrepareAndRaiseClickEvent(mousePosition.X, mousePosition.Y, e);
        }

        #region Event Catching

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
        }

        protected virtual void OnClickInternal(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Each mouse move over the control is hit-tested, as long as m_beSmart is set.
        /// </summary>
        private void OnMouseMoveOverControl(object sender, MouseEventArgs e)
        {
            Point mousePosition = e.GetPosition(this);
            if (m_beSmart)
            {
                PrepareAndRaiseFoundEvent(mousePosition.X, mousePosition.Y, e);
            }
        }
        #endregion

        #region Event Raising

        /// <summary>
        /// Set true only when more than 1500 ms have passed since t1 when a hotspot is hit, and set
        /// false when the pointer is over no hotspot. Example: t1 is reset at 2000 ms; leaving and
        /// re-entering at 2500 ms leaves the flag false, because only 500 ms have passed.
        /// </summary>
        public bool IsInHotSpot = false;
        DateTime t1;
        DateTime t2;
        int count = 0;
        /// <summary>
        /// The caller passes the horizontal position as y and the vertical one as x.
        /// GetUnderlyingHotSpot receives them in that order, so its x is scaled by the height ratio
        /// into a row and its y by the width ratio into a column.
        /// </summary>
        private void PrepareAndRaiseFoundEvent(double y, double x, MouseEventArgs e)
        {

            HotSpotElement hotspot = GetUnderlyingHotSpot(x, y);
            // Off any hotspot, the default picture is restored and old_elem is cleared, so the
            // next hotspot hit counts as new and is redrawn.
            if (hotspot == null)
            {
                this.Source = _defaultBitmapSource;
                HideTooltip();
                old_elem = hotspot;
                IsInHotSpot = false;
                return;
            }
            else
            {
                var args = new HotSpotEventArgs();
                args.HotSpot = hotspot;
                args.mouseArg = e;
                // The args are checked right after they are created, before any handler has seen
                // them.
                if (!args.CancelTooltip)
                {
                    t2 = DateTime.Now;
                    double so = (t2 - t1).TotalMilliseconds;
                    // t1 is reset only when the 1500 ms window has passed, so time is measured
                    // from the last reset and not from the last move.
                    if (so > 1500)
                    {
                        t1 = DateTime.Now;
                        t2 = DateTime.Now;
                        IsInHotSpot = true;
                    }
                    // Everything in this branch happens once per hotspot entry. Moving within the
                    // same hotspot skips the redraw and HotSpotFound.
                    if (!hotspot.Equals(old_elem))
                    {
                        if (m_enableOnMouseMove)
                            m_tooltip.IsOpen = true;

                        old_elem = hotspot;
                        System.Diagnostics.Debug.WriteLine(args.HotSpot.Description);
                        m_tooltip.Content = args.HotSpot.Title;
                        m_tooltip.ClipToBounds = true;
                        if (m_enableCoverColorOnMouseMove)
                        {
                            MouseEventArgs mouseargs = e as MouseEventArgs;
                            // Restoring the default picture first means the highlight is drawn on
                            // the clean image, not on an earlier highlight.
                            this.Source = _defaultBitmapSource;
                            // bit is the picture copy that receives the effect. The fill reads
                            // region boundaries from m_bmp, the color-coded map.
                            Bitmap bit = bitmapImageHelper.ConvertBitMapImageToBitmap(this.Source as BitmapSource).Clone() as Bitmap;

                            floodFiller.Bitmap = new FloodFill.EditableBitmap(m_bmp, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                            floodFiller.Filled_Bitmap = new FloodFill.EditableBitmap(bit, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                            Point pt = mouseargs.GetPosition(this);
                            if (floodFiller.Bitmap != null)
                            {
                                System.Drawing.Point fromPoint = new System.Drawing.Point((int)pt.X, (int)pt.Y);
                                // Scales control coordinates to bitmap pixels: horizontal by the
                                // width ratio, vertical by the height ratio. At 2x2 scale, the
                                // point (100, 50) becomes pixel (200, 100).
                                fromPoint.X = (int)(fromPoint.X * y_rate);
                                fromPoint.Y = (int)(fromPoint.Y * x_rate);
                                DoFill(fromPoint);
                            }
                            // The filled pixels' bounding box, stored with rows in the X fields
                            // and columns in the Y fields. It is handed to handlers through
                            // args.RectHot.
                            MyRectangle rectHot = GetRectFromPoints(floodFiller.FillPostionArray);
                            args.RectHot = rectHot;
                            Bitmap bit2;
                            // Picks the effect: glow and bevel when IsUseImage3 is false, or
                            // copying the same region from m_bmp3 when it is true.
                            if (!IsUseImage3)
                            {
                                bit2 = TaoHieuUng3(bit, rectHot.X1, rectHot.X2, rectHot.Y1, rectHot.Y2);
                            }
                            else
                            {
                                bit2 = TaoHieuUng1(bit, m_bmp3, rectHot.X1, rectHot.X2, rectHot.Y1, rectHot.Y2);
                                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bit2);
                                // showing hotspot element which doesn't have command
                                if (hotspot != null && string.IsNullOrEmpty(hotspot.Command.procedure))
                                {
                                    System.Drawing.Brush b = new System.Drawing.SolidBrush(System.Drawing.Color.LightSeaGreen);
                                    // Marks hotspots with an empty Command.procedure by two
                                    // overlapping 12x10 rectangles. The first is 5 pixels and the
                                    // second 8 pixels inside the region's top-left corner (column
                                    // Y1, row X1).
                                    g.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.LightSlateGray), (int)rectHot.Y1 + 5, (int)rectHot.X1 + 5, 12, 10);
                                    g.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.Brown), (int)rectHot.Y1 + 8, (int)rectHot.X1 + 8, 12, 10);


                                }
                                g.Dispose();
                            }

                            // The result is converted to a BitmapSource before the System.Drawing
                            // bitmaps are disposed, so the displayed image does not depend on
                            // them.
                            this.Source = bitmapImageHelper.ConvertBitMapToImageBitmap(bit2);
                            bit2.Dispose();
                            bit.Dispose();
                            floodFiller.Bitmap.Dispose();
                            floodFiller.Filled_Bitmap.Dispose();
                        }
                        if (this.HotSpotFound != null)
                        {
                            this.HotSpotFound(this, args);
                        }
                    }
                    else
                    {
                        args.RectHot.X1 = -1;
                        args.RectHot.X2 = -1;
                        args.RectHot.Y1 = -1;
                        args.RectHot.Y2 = -1;
                    }
                    count++;
                }
                else
                {
                    HideTooltip();
                }
                // A full collection, a wait for pending finalizers and a second collection run
                // after every move over a hotspot. Objects released by finalizers are reclaimed in
                // the same pass.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }

        /// <summary>
        /// Any exception from the fill is caught and reported in a message box instead of
        /// propagating to the mouse handler.
        /// </summary>
        private void DoFill(System.Drawing.Point pt)
        {
            try
            {
                floodFiller.FloodFill(pt);
            }
            catch (Exception ex)
            {
                var rs = MessageBox.Show(string.Format("Bạn chưa load ảnh hoặc định dạng ảnh không chính xác", ex.GetType().Name));
            }
        }

        /// <summary>
        /// Like the move handler, this takes the horizontal position as y and the vertical as x.
        /// With no hotspot under the pointer, it only hides the tooltip and raises nothing.
        /// </summary>
        private void PrepareAndRaiseClickEvent(double y, double x, MouseButtonEventArgs e)
        {

            HotSpotElement hotspot = GetUnderlyingHotSpot(x, y);
            if (hotspot == null)
            {
                HideTooltip();

                return;
            }

            var args = new HotSpotEventArgs();
            args.HotSpot = hotspot;
            args.mouseArg = e;
            // Without any click or double-click subscriber, a hotspot click neither highlights nor
            // touches the double-click timer.
            if (this.HotSpotClicked != null || this.HotSpotDoubleClicked != null)
            {
                if (m_enableCoverColorOnMouseClick)
                {
                    MouseButtonEventArgs mouseargs = e as MouseButtonEventArgs;
                    this.Source = this._defaultBitmapSource;
                    Bitmap bit = bitmapImageHelper.ConvertBitMapImageToBitmap(this.Source as BitmapSource).Clone() as Bitmap;

                    floodFiller.Bitmap = new FloodFill.EditableBitmap(m_bmp, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    floodFiller.Filled_Bitmap = new FloodFill.EditableBitmap(bit, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                    // Rebuilds the point in the usual horizontal-then-vertical order from the
                    // swapped parameters.
                    Point pt = new Point(y, x);
                    if (floodFiller.Bitmap != null)
                    {
                        System.Drawing.Point fromPoint = new System.Drawing.Point((int)pt.X, (int)pt.Y);
                        fromPoint.X = (int)(fromPoint.X * y_rate);
                        fromPoint.Y = (int)(fromPoint.Y * x_rate);
                        DoFill(fromPoint);
                    }
                    MyRectangle rectHot = GetRectFromPoints(floodFiller.FillPostionArray);
                    Bitmap bit2;
                    // The click effect uses TaoHieuUng4's stronger glow and reversed bevel, or
                    // copies from m_bmp4 instead of m_bmp3.
                    if (!IsUseImage3)
                        bit2 = TaoHieuUng4(bit, rectHot.X1, rectHot.X2, rectHot.Y1, rectHot.Y2);
                    else
                        bit2 = TaoHieuUng1(bit, m_bmp4, rectHot.X1, rectHot.X2, rectHot.Y1, rectHot.Y2);
                    this.Source = bitmapImageHelper.ConvertBitMapToImageBitmap(bit2);
                    bit2.Dispose();
                    bit.Dispose();
                    floodFiller.Bitmap.Dispose();
                    floodFiller.Filled_Bitmap.Dispose();

                }
                // A click raises HotSpotClicked and opens the double-click window; a second click
                // within it raises HotSpotDoubleClicked.
                if (isDoubleClick)
                {
                    // Clearing the flag means a third quick click starts a new window and is
                    // reported as a single click.
                    isDoubleClick = false;
                    if (this.HotSpotDoubleClicked != null)
                    {
                        this.HotSpotDoubleClicked(this, args);
                    }
                    this.tmDbClick.Stop();
                }
                else
                {
                    isDoubleClick = true;
                    this.tmDbClick.Start();
                    if (this.HotSpotClicked != null)
                    {
                        this.HotSpotClicked(this, args);
                    }
                }
            }
        }
        /// <summary>
        /// sử dụng tạo hiệu ứng mất màu
        /// </summary>
        /// <param name="p"> vị trí Point khi MouseMove trên Picture
        /// </param>
        /// <param name="fillColor"> mất màu fillColor
        /// </param>
        public void DoFloodFill(Point p, System.Windows.Media.Color fillColor)
        {
            // Converts the WPF color channel by channel. The filler keeps this color for every
            // later fill as well.
            floodFiller.FillColor = System.Drawing.Color.FromArgb(fillColor.A, fillColor.R, fillColor.G, fillColor.B);
            this.Source = _defaultBitmapSource;
            // Filling a clone leaves m_bmp, the map used for hit-testing, unchanged.
            Bitmap bm = m_bmp.Clone() as Bitmap;
            Bitmap bit = bitmapImageHelper.ConvertBitMapImageToBitmap(this.Source as BitmapSource).Clone() as Bitmap;
            floodFiller.Bitmap = new FloodFill.EditableBitmap(bm, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            floodFiller.Filled_Bitmap = new FloodFill.EditableBitmap(bit, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            if (floodFiller.Bitmap != null)
            {
                System.Drawing.Point fromPoint = new System.Drawing.Point();
                fromPoint.X = (int)(p.X * y_rate);
                fromPoint.Y = (int)(p.Y * x_rate);

                DoFill(fromPoint);
            }
            // Unlike the highlight paths, the fill result itself is shown here, with no bounding
            // box and no effect.
            BitmapSource btm = bitmapImageHelper.ConvertBitMapToImageBitmap(floodFiller.Filled_Bitmap.Bitmap);
            this.Source = btm;
        }
        /// <summary>
        /// hàm này dùng để tạo hiệu ứng phát sáng sử dụng ở hotspot được gọi ở chương trình chính
        /// </summary>
        /// <param name="p"> vị trí Point khi MouseMove trên Picture
        /// </param>
        /// <param name="fillColor"> mất màu fillColor
        /// </param>
        public void DoFloodFill(Point p, System.Drawing.Color fillColor)
        {
            // Same steps as the overload above, but it also runs the click path afterwards.
            floodFiller.FillColor = fillColor;
            this.Source = _defaultBitmapSource;
            Bitmap bm = m_bmp.Clone() as Bitmap;
            Bitmap bit = bitmapImageHelper.ConvertBitMapImageToBitmap(this.Source as BitmapSource).Clone() as Bitmap;
            floodFiller.Bitmap = new FloodFill.EditableBitmap(bm, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            floodFiller.Filled_Bitmap = new FloodFill.EditableBitmap(bit, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            if (floodFiller.Bitmap != null)
            {
                System.Drawing.Point fromPoint = new System.Drawing.Point();
                fromPoint.X = (int)(p.X * y_rate);
                fromPoint.Y = (int)(p.Y * x_rate);

                DoFill(fromPoint);
            }
            BitmapSource btm = bitmapImageHelper.ConvertBitMapToImageBitmap(floodFiller.Filled_Bitmap.Bitmap);
            this.Source = btm;
            // Passes p.X as the y parameter, matching the mouse handlers, with no mouse args. If
            // click highlighting is enabled, that path restores the default picture and draws its
            // own highlight over this fill. The call also counts toward the double-click timer.
            PrepareAndRaiseClickEvent(p.X, p.Y, null);
        }
        #endregion

        /// <summary>
        /// Hàm này tô màu một vùng của ảnh
        /// </summary>
        /// <param name="btm">
        /// ảnh đầu vào chưa được tạo hiệu ứng
        /// </param>
        /// <param name="X1,X2,Y1,Y2">
        /// chỉ số tọa độ
        /// </param>
        /// <returns></returns>
        private BitmapImage ToMau(BitmapImage btm, int X1, int X2, int Y1, int Y2, System.Windows.Media.Color color)
        {
            // Pixels are indexed [j, i]: the outer loop runs i from X1 up to Y1, and the inner
            // loop runs j from X2 up to Y2, both with exclusive upper bounds.
            PixelColor[,] pixel = bitmapImageHelper.GetPixels((BitmapImage)btm);

            for (int i = X1; i < Y1; i++)
                for (int j = X2; j < Y2; j++)
                {
                    pixel[j, i].SetColor(color);
                }
            // Stride is the byte length of one row, rounded up to whole bytes: (width ×
            // bitsPerPixel + 7) / 8. For example, 101 pixels at 24 bpp give (2424 + 7) / 8 = 303.
            var stride = int.Parse(((btm.PixelWidth * btm.Format.BitsPerPixel + 7) / 8).ToString());
            BitmapImage output;

            Image image = new Image();
            image.Source = BitmapSource.Create(btm.PixelWidth, btm.PixelHeight,
                                               btm.DpiX, btm.DpiY,
                                               btm.Format,
                                               btm.Palette,
                                               pixel, stride);
            output = image.Source as BitmapImage;
            return output;
        }
        /// <summary>
        /// Hàm này tạo ra hiệu ứng mất màu
        /// </summary>
        /// <param name="btm">
        /// ảnh đầu vào chưa được tạo hiệu ứng
        /// </param>
        /// <param name="X1,X2,Y1,Y2">
        /// chỉ số tọa độ
        /// </param>
        /// <returns></returns>
        private Bitmap ToMau2(Bitmap btm, int Y1, int Y2, int X1, int X2, System.Drawing.Color color)
        {
            // The work is done on bmm, the result of converting btm to a BitmapSource and back.
            // Each pixel in the region widened by resizeRate and clamped to the image gets SetHue
            // with 1.
            var bm = bitmapImageHelper.ConvertBitMapToImageBitmap(btm);
            Bitmap bmm = bitmapImageHelper.ConvertBitMapImageToBitmap(bm);
            // Widens each side by resizeRate. The lower bounds clamp to 0 and the upper bounds to
            // the bitmap's size, which is exclusive in the loops.
            int _X1 = X1 - this.resizeRate > 0 ? X1 - this.resizeRate : 0;
            int _X2 = X2 + this.resizeRate < btm.Height ? X2 + this.resizeRate : btm.Height;
            int _Y1 = Y1 - this.resizeRate > 0 ? Y1 - this.resizeRate : 0;
            int _Y2 = Y2 + this.resizeRate < btm.Width ? Y2 + this.resizeRate : btm.Width;
            for (int i = _X1; i < _X2; i++)
            {
                for (int j = _Y1; j < _Y2; j++)
                {
                    System.Drawing.Color cl = bmm.GetPixel(i, j);
                    cl = bitmapImageHelper.SetHue(cl, 1);
                    bmm.SetPixel(i, j, cl);
                }
            }

            return bmm;
        }
        /// <summary>
        /// Hàm này tạo ra hiệu ứng phát sáng
        /// </summary>
        /// <param name="btm">
        /// ảnh đầu vào chưa được tạo hiệu ứng
        /// </param>
        /// <param name="X1,X2,Y1,Y2">
        /// chỉ số tọa độ
        /// </param>
        /// <returns></returns>
        private Bitmap TaoHieuUng1(Bitmap btm, Bitmap btm3, int Y1, int Y2, int X1, int X2)
        {
            // Both the picture and the source of highlight pixels must exist. Otherwise a message
            // box is shown and a 1x1 bitmap is returned.
            if (btm != null && btm3 != null)
            {
                var bm = bitmapImageHelper.ConvertBitMapToImageBitmap(btm);
                Bitmap bmm = bitmapImageHelper.ConvertBitMapImageToBitmap(bm);
                // The padding is twice resizeRate (2 pixels when resizeRate is 1) on every side.
                // Example: columns 50–90 and rows 10–40 become columns 48–91 and rows 8–41,
                // because the upper bounds are exclusive after clamping.
                int VungLan = this.resizeRate * 2;
                int _X1 = X1 - VungLan > 0 ? X1 - VungLan : 0;
                int _X2 = X2 + VungLan < btm.Width ? X2 + VungLan : btm.Width;
                int _Y1 = Y1 - VungLan > 0 ? Y1 - VungLan : 0;
                int _Y2 = Y2 + VungLan < btm.Height ? Y2 + VungLan : btm.Height;
                for (int i = _X1; i < _X2; i++)
                {
                    for (int j = _Y1; j < _Y2; j++)
                    {
                        // Copies pixels one for one at the same position, so btm3 must be at least
                        // as large as the padded region in btm.
                        System.Drawing.Color cl = btm3.GetPixel(i,j);
                        bmm.SetPixel(i, j, cl);
                    }
                }

                return bmm;
            }
            else
            {
                var rs = MessageBox.Show("Bạn chưa load ảnh");
                return new Bitmap(1, 1);
            }
        }


        /// <summary>
        /// Hàm này tạo ra hiệu ứng
        /// </summary>
        /// <param name="btm">
        /// ảnh đầu vào chưa được tạo hiệu ứng
        /// </param>
        /// <param name="X1,X2,Y1,Y2">
        /// chỉ số tọa độ
        /// </param>
        /// <returns></returns>
        private Bitmap TaoHieuUng3(Bitmap btm, int Y1, int Y2, int X1, int X2)
        {
            // Callers pass the rectangle as X1, X2, Y1, Y2 into the parameters named Y1, Y2, X1,
            // X2. So X here covers columns and Y covers rows.
            var bm = bitmapImageHelper.ConvertBitMapToImageBitmap(btm);
            Bitmap bmm = bitmapImageHelper.ConvertBitMapImageToBitmap(bm);
            int w = X2 - X1;
            int h = Y2 - Y1;
            // An empty or inverted region returns the unchanged copy. The width excludes the last
            // column: X1 = 50 and X2 = 90 give a 40-pixel-wide patch.
            if (w > 0 && h > 0)
            {
                // The patch starts as opaque white, and every pixel is then overwritten from btm
                // by the next loop.
                Bitmap bitmap2 = new Bitmap(w, h);
                for (int i = 0; i < w; i++)
                {
                    for (int j = 0; j < h; j++)
                    {
                        System.Drawing.Color color2 = System.Drawing.Color.FromArgb(255, 255, 255, 255);
                        bitmap2.SetPixel(i, j, color2);
                    }
                }

                for (int i = 0; i < w; i++)
                {
                    for (int j = 0; j < h; j++)
                    {
                        System.Drawing.Color cl = btm.GetPixel(i + X1, j + Y1);
                        bitmap2.SetPixel(i, j, cl);
                    }
                }
                // A white outer glow of size 1 and then a bevel of width 1 are applied to the
                // patch alone, through WPF bitmap effects, converting to BitmapSource and back
                // each time.
                OuterGlowBitmapEffect outerGlow = new OuterGlowBitmapEffect();
                outerGlow.GlowColor = System.Windows.Media.Color.FromArgb((byte)255, (byte)255, (byte)255, (byte)255);
                outerGlow.GlowSize = 1.0;
                bitmap2 = bitmapImageHelper.ConvertBitMapImageToBitmap(outerGlow.GetOutput(new BitmapEffectInput((bitmapImageHelper.ConvertBitMapToImageBitmap(bitmap2)))));

                BevelBitmapEffect bevelEffect = new BevelBitmapEffect();
                bevelEffect.BevelWidth = 1.0;
                bitmap2 = bitmapImageHelper.ConvertBitMapImageToBitmap(bevelEffect.GetOutput(new BitmapEffectInput((bitmapImageHelper.ConvertBitMapToImageBitmap(bitmap2)))));


                // The whole processed patch is written back, including any margin the effects
                // added around it.
                for (int i = 0; i < bitmap2.Width; i++)
                {
                    for (int j = 0; j < bitmap2.Height; j++)
                    {
                        System.Drawing.Color cl = bitmap2.GetPixel(i, j);
                        // The patch is written back shifted by 1 px up and left, matching the 1 px
                        // glow and bevel. Pixels shifted past the top or left edge are skipped.
                        if (i + X1 - 1 >= 0 && j + Y1 - 1 >= 0)
                            bmm.SetPixel(i + X1 - 1, j + Y1 - 1, cl);
                    }
                }
            }
            return bmm;
        }


        /// <summary>
        /// Hàm này tạo ra hiệu ứng
        /// </summary>
        /// <param name="btm">
        /// ảnh đầu vào chưa được tạo hiệu ứng
        /// </param>
        /// <param name="X1,X2,Y1,Y2">
        /// chỉ số tọa độ
        /// </param>
        /// <returns></returns>
        private Bitmap TaoHieuUng4(Bitmap btm, int Y1, int Y2, int X1, int X2)
        {
            // Same region handling as TaoHieuUng3. The region must be at least one pixel wide and
            // high, because a Bitmap cannot be created with zero or negative size.
            var bm = bitmapImageHelper.ConvertBitMapToImageBitmap(btm);
            Bitmap bmm = bitmapImageHelper.ConvertBitMapImageToBitmap(bm);
            int w = X2 - X1;
            int h = Y2 - Y1;

            Bitmap bitmap2 = new Bitmap(w, h);
            for (int i = 0; i < w; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    System.Drawing.Color color2 = System.Drawing.Color.FromArgb(255, 255, 255, 255);
                    bitmap2.SetPixel(i, j, color2);
                }
            }

            for (int i = 0; i < w; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    System.Drawing.Color cl = btm.GetPixel(i + X1, j + Y1);
                    bitmap2.SetPixel(i, j, cl);
                }
            }
            OuterGlowBitmapEffect outerGlow = new OuterGlowBitmapEffect();
            outerGlow.GlowColor = System.Windows.Media.Color.FromArgb((byte)255, (byte)255, (byte)255, (byte)255);
            // Glow and bevel are 1.5 here, against 1.0 for the move effect. The light angle is
            // turned 180 degrees from its default.
            outerGlow.GlowSize = 1.5;
            bitmap2 = bitmapImageHelper.ConvertBitMapImageToBitmap(outerGlow.GetOutput(new BitmapEffectInput((bitmapImageHelper.ConvertBitMapToImageBitmap(bitmap2)))));

            BevelBitmapEffect bevelEffect = new BevelBitmapEffect();
            bevelEffect.BevelWidth = 1.5;
            bevelEffect.LightAngle += 180;
            bitmap2 = bitmapImageHelper.ConvertBitMapImageToBitmap(bevelEffect.GetOutput(new BitmapEffectInput((bitmapImageHelper.ConvertBitMapToImageBitmap(bitmap2)))));


            for (int i = 0; i < bitmap2.Width; i++)
            {
                for (int j = 0; j < bitmap2.Height; j++)
                {
                    System.Drawing.Color cl = bitmap2.GetPixel(i, j);
                    // The 2 px shift matches the 1.5 px glow and bevel. Pixels shifted past the top
                    // or left edge are skipped.
                    if (i + X1 - 2 >= 0 && j + Y1 - 2 >= 0)
                        bmm.SetPixel(i + X1 - 2, j + Y1 - 2, cl);
                }
            }
            return bmm;
        }


        /// <summary>
        /// Hàm này tạo ra hiệu ứng mờ đồng màu có độ đậm cao
        /// </summary>
        /// <param name="btm">
        /// ảnh đầu vào chưa được tạo hiệu ứng
        /// </param>
        /// <param name="X1,X2,Y1,Y2">
        /// chỉ số tọa độ
        /// </param>
        /// <returns></returns>
        private Bitmap TaoHieuUng2(Bitmap btm, int Y1, int Y2, int X1, int X2)
        {
            if (btm != null)
            {
                var bm = bitmapImageHelper.ConvertBitMapToImageBitmap(btm);
                Bitmap bmm = bitmapImageHelper.ConvertBitMapImageToBitmap(bm);
                // Same widening and clamping as ToMau2, but each pixel gets SetHue with 0.25.
                int _X1 = X1 - this.resizeRate > 0 ? X1 - this.resizeRate : 0;
                int _X2 = X2 + this.resizeRate < btm.Height ? X2 + this.resizeRate : btm.Height;
                int _Y1 = Y1 - this.resizeRate > 0 ? Y1 - this.resizeRate : 0;
                int _Y2 = Y2 + this.resizeRate < btm.Width ? Y2 + this.resizeRate : btm.Width;
                for (int i = _X1; i < _X2; i++)
                {
                    for (int j = _Y1; j < _Y2; j++)
                    {
                        System.Drawing.Color cl = bmm.GetPixel(i, j);
                        cl = bitmapImageHelper.SetHue(cl, 0.25);
                        bmm.SetPixel(i, j, cl);
                    }
                }

                return bmm;
            }
            else
            {
                var rs = MessageBox.Show("Bạn chưa load ảnh");
                return new Bitmap(1, 1);
            }
        }
        /// <summary>
        /// Hàm dùng để so sánh 2 màu giống nhau hay không
        /// </summary>
        /// <param name="c1">
        /// màu 1
        /// </param>
        /// <param name="c2">
        /// màu 2
        /// </param>
        /// <returns></returns>
        private bool SoSanhMau(System.Windows.Media.Color c1, System.Windows.Media.Color c2)
        {
            // Compares only red, green and blue. Colors that differ only in alpha count as equal.
            if (c1.B == c2.B && c1.G == c2.G && c1.R == c2.R)
                return true;
            return false;
        }
        private Rectangle GetRectHotSpot(Point clickedPoint, System.Windows.Media.Color hotSpotColor, BitmapImage btm)
        {
            Rectangle hotSpotRectangle = new Rectangle();

            return hotSpotRectangle;
        }

        /// <summary>
        /// The array must be non-empty, because Enumerable.Min and Max throw on an empty sequence.
        /// Rows (fill Y) go into the X fields and columns (fill X) into the Y fields, each scaled
        /// by resizeRate. Example: fill columns 50–90 and rows 10–40 give X1 = 10, X2 = 40, Y1 =
        /// 50, Y2 = 90.
        /// </summary>
        MyRectangle GetRectFromPoints(FloodFill.FillPosition[] arrChangePosition)
        {

            MyRectangle rect;
            rect = new MyRectangle();
            int minYidx = arrChangePosition.Min(x => x.X);
            int minXidx = arrChangePosition.Min(x => x.Y);
            int maxYidx = arrChangePosition.Max(x => x.X);
            int maxXidx = arrChangePosition.Max(x => x.Y);
            rect.Y1 = minYidx * resizeRate;
            rect.Y2 = maxYidx * resizeRate;
            rect.X1 = minXidx * resizeRate;
            rect.X2 = maxXidx * resizeRate;
            return rect;
        }
        /// <summary>
        /// xác định vùng có cùng màu quanh điểm được chọn
        /// </summary>
        /// <param name="clickedPoint">
        /// điểm được chọn
        /// </param>
        /// <param name="hotSpotColor">
        /// màu của vùng
        /// </param>
        /// <param name="btm">
        /// ảnh ban đầu chưa được tạo hiệu ứng
        /// </param>
        /// <returns></returns>
        MyRectangle GetRectHotSpot2(System.Drawing.Point clickedPoint, System.Windows.Media.Color hotSpotColor, Bitmap btm)
        {
            // Walks outward from the point in steps of 2 pixels in each of four directions, using
            // bitmapImageHelper.SoSanhMau on pixels of m_bmp, not btm. btm only supplies the scan
            // limits. Each edge is the last matching sample and stays 0 if the first sample fails.
            MyRectangle rect;
            int bw = btm.Width;
            int bh = btm.Height;
            int clickplacey = clickedPoint.Y;
            int clickplacex = clickedPoint.X;
            int top = 0, left = 0, bottom = 0, right = 0;

            // Sampling every second pixel can miss the true edge by one. Starting at 20 with
            // matches down to 13 and a mismatch at 12, the samples 20, 18, 16 and 14 match, 12
            // fails, and top ends at 14.
            for (int i = clickplacey; i > 0; i -= 2)
            {
                if (bitmapImageHelper.SoSanhMau(m_bmp.GetPixel(i, clickplacex), hotSpotColor))
                {
                    top = i;
                }
                else
                {
                    break;
                }
            }
            for (int i = clickplacey; i < bh; i += 2)
            {
                if (bitmapImageHelper.SoSanhMau(m_bmp.GetPixel(i, clickplacex), hotSpotColor))
                {
                    bottom = i;
                }
                else
                {
                    break;
                }
            }

            for (int i = clickplacex; i > 0; i -= 2)
            {
                if (bitmapImageHelper.SoSanhMau(m_bmp.GetPixel(clickplacey, i), hotSpotColor))
                {
                    left = i;
                }
                else
                {
                    break;
                }
            }

            for (int i = clickplacex; i < bw; i += 2)
            {
                if (bitmapImageHelper.SoSanhMau(m_bmp.GetPixel(clickplacey, i), hotSpotColor))
                {
                    right = i;
                }
                else
                {
                    break;
                }
            }
            // Here X holds the horizontal bounds (left, right), unlike GetRectFromPoints, where X
            // holds rows.
            rect.X1 = left;
            rect.Y1 = top;
            rect.X2 = right;
            rect.Y2 = bottom;
            return rect;
        }

        /// <summary>
        /// A plain bounds holder. Whether X or Y means rows depends on the method that fills it.
        /// </summary>
        public struct MyRectangle
        {
            public int X1;
            public int Y1;
            public int X2;
            public int Y2;
        }
        /// <summary>
        /// x arrives as the vertical control position and y as the horizontal one, as the event
        /// handlers pass them.
        /// </summary>
        private HotSpotElement GetUnderlyingHotSpot(double x, double y)
        {
            if (!m_beSmart)
                return null;
            // Positions at or beyond MapImage's size, or no hit-test bitmap yet, mean no hotspot.
            if (x >= MapImage.Width || y >= MapImage.Height || m_bmp == null)
                return null;
            int width = m_bmp.Width;
            int height = m_bmp.Height;
            // digitx is the row (scaled by the height ratio) and digity the column (scaled by the
            // width ratio). Either one falling outside the bitmap returns null.
            int digitx = (int)(x * x_rate);
            int digity = (int)(y * y_rate);
            if (digitx >= height | digity >= width)
                return null;
            // GetPixel takes the column first. The color, alpha included, is converted to a WPF
            // Color for the lookup.
            var cl = m_bmp.GetPixel(digity, digitx);
            System.Windows.Media.Color c = System.Windows.Media.Color.FromArgb((byte)cl.A, (byte)cl.R, (byte)cl.G, (byte)cl.B);
            // The hotspot is identified only by the map color under the pointer, so each hotspot's
            // region must be painted in the color HotSpots associates with it.
            HotSpotElement hotspot = HotSpots.FindHotSpot(c);
            return hotspot;
        }

        /// <summary>
        /// Clears the tooltip's own ToolTip property and closes it. Content is left as it was until
        /// the next hotspot entry replaces it.
        /// </summary>
        private void HideTooltip()
        {
            m_tooltip.ToolTip = string.Empty;
            m_tooltip.IsOpen = false;
        }

    }
}
