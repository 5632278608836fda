/*
 * A WPF Image that turns its picture into a clickable map whose regions are found by color. A
 * separate MapImage is converted to a System.Drawing bitmap (m_bmp) on load. On each mouse move or
 * click, the pointer position is scaled from control size to image pixels using x_rate and y_rate.
 * The color at that pixel is looked up in HotSpots to find a HotSpotElement. A found hot spot
 * raises HotSpotFound or HotSpotClicked and updates one shared tooltip. If recoloring is enabled,
 * the region is also flood-filled with floodFiller, and the tinted result replaces Source;
 * _defaultBitmapSource is restored before every new fill.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Input;

using ToolEditCommand.FloodFill;

using Microsoft.Win32;

using System.IO;

using SmErrorLib;

using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace ToolEditCommand
{
    /// <summary>
    /// Hit-testing uses MapImage colors, while the visible picture is Source. The two images are
    /// expected to share pixel dimensions, because one pair of scale rates indexes both.
    /// </summary>
    public class ImageMap : Image
    {
        #region Thuoc tinh

        /// <summary>
        /// Searched by exact color in GetUnderlyingHotSpot. A pixel whose color matches no element
        /// counts as outside every hot spot.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public HotSpotElementCollection HotSpots
        {
            get { return m_hotSpots; }
        }

        /// <summary>
        /// One tooltip instance is reused for every hot spot and opens at the mouse point. Its
        /// Content is replaced with the title of each newly entered hot spot.
        /// </summary>
        public System.Windows.Controls.ToolTip m_tooltip;

        /// <summary>
        /// When true, entering a new hot spot repaints Source with that region filled.
        /// </summary>
        public bool IsEnableCoverColorOnMouseMove
        {
            get { return m_enableCoverColorOnMouseMove; }
            set { m_enableCoverColorOnMouseMove = value; }
        }

        /// <summary>
        /// When true, a click repaints the clicked region before HotSpotClicked is raised. This
        /// happens only if the event has at least one handler.
        /// </summary>
        public bool IsEnableCoverColorOnMouseClick
        {
            get { return m_enableCoverColorOnMouseClick; }
            set { m_enableCoverColorOnMouseClick = value; }
        }

        private string CurrentToolTip;
        private string NewToolTip;

        static ImageMap()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageMap), new FrameworkPropertyMetadata(typeof(ImageMap)));
        }

        public BitmapImage m_Hbmp;

        /// <summary>
        /// Set to true during construction. When false, GetUnderlyingHotSpot returns null and mouse
        /// moves raise no events.
        /// </summary>
        private bool m_beSmart;

        #endregion

        #region Methods

        private HotSpotElementCollection m_hotSpots = new HotSpotElementCollection();

        #endregion

        public ImageMap()
        {
            InitializeAsSmartPictureBox();
            // Starts the stamp that the hover code compares against a 1500 ms window.
            t1 = System.DateTime.Now;
        }

        #region HotSpotFound event

        /// <summary>
        /// Raised on mouse move over a hot spot, before the tooltip is shown. A handler can set
        /// CancelTooltip to hide the tooltip and skip recoloring.
        /// </summary>
        public event EventHandler<HotSpotEventArgs> HotSpotFound;
        #endregion

        #region HotSpotClicked event
        public event EventHandler<HotSpotEventArgs> HotSpotClicked;
        #endregion

        #region MapImage property

        [Editor("System.Windows.Forms.ImageEditorIndex, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        [Description("The image associated with the control")]
        [Category("Appearance")]
        [Bindable(true)]
        public Image MapImage
        {
            get
            {
                if (_mapImage != null)
                {
                    // Reading MapImage fills Pixels_bmp on first access, so later bound checks in
                    // GetUnderlyingHotSpot have the pixel array available whenever _mapImage is
                    // set.
                    if (Pixels_bmp == null) Pixels_bmp = BitmapImageHelper.GetPixels(this._mapImage.Source as BitmapSource);               
                    return _mapImage;
                }
                else
                    return _mapImage;
            }
            set { _mapImage = value; }
        }
        private Image _mapImage;
        #endregion

              
        #region TooltipTitle property

        public string TooltipTitle
        {
            get { return m_tooltipTitle; }
            // Writes the text to the tooltip's own ToolTip property, not its Content. HideTooltip
            // clears the same property.
            set
            {
                m_tooltipTitle = value;
                m_tooltip.ToolTip = m_tooltipTitle;
            }
        }
        private string m_tooltipTitle;
        #endregion

        #region EnableTipsOnMouseMove property
        public Boolean EnableTipsOnMouseMove
        {
            get { return m_enableOnMouseMove; }
            set { m_enableOnMouseMove = value; }
        }

        private bool m_enableOnMouseMove;
        private bool m_enableCoverColorOnMouseMove;
        private bool m_enableCoverColorOnMouseClick;
        /// <summary>
        /// Pixel grid of MapImage. Its upper bounds serve only as the limits for scaled hit-test
        /// coordinates.
        /// </summary>
        private PixelColor[,] Pixels_bmp = null;
        public Image _imageAfterConvert;
        /// <summary>
        /// The unmodified Source captured at load. Each recolor and each exit from a hot spot
        /// starts again from this image, so fills never accumulate.
        /// </summary>
        public BitmapSource _defaultBitmapSource;

        #endregion

        #region Initialize
        /// <summary>
        /// Must run before any property is used, because TooltipTitle and HideTooltip dereference
        /// m_tooltip.
        /// </summary>
        private void InitializeAsSmartPictureBox()
        {
            m_beSmart = true;
            m_tooltip = new ToolTip();

            m_tooltipTitle = "You're on";
            m_tooltip.Opacity = 0.8;
            m_tooltip.HasDropShadow = true;
            m_tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;

            this.MouseDown += new MouseButtonEventHandler(ImageMap_MouseDown);

            this.Loaded += new RoutedEventHandler(ImageMap_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(ImageMap_SizeChanged);
            
            // set the event handler on which we'll use
            // to call our own FindUnderlyingHotSpot
            this.MouseMove += new MouseEventHandler(OnMouseMoveOverControl);
            this.PreviewKeyDown += new KeyEventHandler(ImageMap_KeyDown);

        }

        #endregion

        #region Ballon Event
        public Bitmap m_bmp;

        void ImageMap_KeyDown(object sender, KeyEventArgs e)
        {
        }

        void ImageMap_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.Source != null)
            {
                // x_rate scales vertical positions (height ratio) and y_rate scales horizontal
                // ones (width ratio). For example, a source 800 high shown 400 high gives x_rate
                // 2. With ActualHeight 0, the double division yields infinity rather than
                // throwing.
                x_rate = (this.Source.Height / this.ActualHeight);
                y_rate = (this.Source.Width / this.ActualWidth);
            }
        }

        void ImageMap_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.Source != null)
                {
                    //kích thước ảnh gốc/kích thước ảnh tại control load
                    x_rate = (this.Source.Height / this.ActualHeight);
                    y_rate = (this.Source.Width / this.ActualWidth);


                    // Hit-testing reads colors from this System.Drawing copy of MapImage, not from
                    // the displayed Source.
                    m_bmp = BitmapImageHelper.ConvertBitMapImageToBitmap(this.MapImage.Source as BitmapSource);

                    BitmapSource BimapImage = this.MapImage.Source as BitmapSource;
                    Pixels_bmp = BitmapImageHelper.GetPixels(this.MapImage.Source as BitmapSource);
                    byte[] s = BitmapImageHelper.ConvertToByteArray(Pixels_bmp);
                    byte[] arrayBytes = s;
                    // The stride is PixelWidth * 4, which fits the byte array only for 32-bit
                    // formats. For example, a width of 300 gives a stride of 1200.
                    BitmapSource bitmapSource = BitmapSource.Create(BimapImage.PixelWidth, BimapImage.PixelHeight, BimapImage.DpiX, BimapImage.DpiY,
                        BimapImage.Format, BimapImage.Palette, s, BimapImage.PixelWidth * 4);
                    Image image = new Image();
                    image.Source = bitmapSource;
                    this._imageAfterConvert = image;
                    /// Create the floodfill object
                    this.floodFiller = new QueueLinearFloodFiller(this.floodFiller);
                    // The default fill color to fill with
                    this.floodFiller.FillColor = System.Drawing.Color.LightCoral;
                    _defaultBitmapSource = this.Source as BitmapSource;
                }
            }
            catch (Exception ex)
            {
                if (!DesignerProperties.GetIsInDesignMode(this))
                {
                    // Load errors are logged only at run time, so the designer can open the
                    // control without a source image.
                    ErrorLog.CatchMessage(ex);
                }
            }
        }

        public void UpdateRate()
        {
            // Source is not checked here, so callers need an image already set.
            x_rate = (this.Source.Height / this.ActualHeight);
            y_rate = (this.Source.Width / this.ActualWidth);
        }

        public System.Drawing.Color GetColor(Point p)
        {
            UpdateRate();
            // GetPixel takes (column, row), so the horizontal coordinate is scaled by the width
            // ratio y_rate and the vertical one by x_rate.
            System.Drawing.Color c = m_bmp.GetPixel((int)(p.X * y_rate), (int)(p.Y * x_rate));
            return c;
        }
        void ImageMap_MouseDown(object sender, MouseButtonEventArgs e)
        {            
            Point pt = e.GetPosition(this);
            // Passes (X, Y) into parameters named (y, x). Inside the handler, x therefore holds
            // the vertical position, matching GetUnderlyingHotSpot and x_rate.
            PrepareAndRaiseClickEvent(pt.X, pt.Y, e);
        }

        #region RenderEvent
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
        }
        protected virtual void OnClickInternal(object sender, MouseEventArgs e)
        {
        }
        #endregion
        #endregion

        #region EventHandlers
        private void OnMouseMoveOverControl(object sender, System.Windows.Input.MouseEventArgs e)
        {

            Point pt = e.GetPosition(this);
            if (m_beSmart)
            {
                PrepareAndRaiseFoundEvent(pt.X, pt.Y, e);
            }
        }
        #endregion

        /// <summary>
        /// Parameter y receives the horizontal position and x the vertical one. The order is
        /// reversed again when calling GetUnderlyingHotSpot(x, y).
        /// </summary>
        private void PrepareAndRaiseFoundEvent(double y, double x, System.Windows.Input.MouseEventArgs e)
        {
            HotSpotElement elem = GetUnderlyingHotSpot(x, y);
            if (elem == null)
            {
                // Leaving every hot spot restores the unfilled picture. It also resets old_elem to
                // null, so re-entering the same spot shows it again.
                this.Source = _defaultBitmapSource as ImageSource;
                HideTooltip();
                old_elem = elem;
                return;
            }

            HotSpotEventArgs ea = new HotSpotEventArgs();
            ea.HotSpot = elem;
            ea.mouseArg = e;
            {
                if (HotSpotFound != null)
                {
                    HotSpotFound(this, ea);
                }
            }

            if (!ea.CancelTooltip)
            {
                t2 = System.DateTime.Now;
                double s = (t2 - t1).TotalMilliseconds; //os thời gian

                // Once more than 1500 ms have passed since t1, both stamps restart from now.
                if (s > 1500)
                {
                    t1 = System.DateTime.Now;
                    t2 = System.DateTime.Now;
                }
                // Tooltip and recoloring are redone only when the hot spot changes. Moving within
                // one region does not refill it on every mouse event.
                if (!elem.Equals(old_elem))
                {
                    if (m_enableOnMouseMove) m_tooltip.IsOpen = true;

                    old_elem = elem;

                    System.Diagnostics.Debug.WriteLine(ea.HotSpot.Description);

                    
                    m_tooltip.Content= ea.HotSpot.Title;
                    m_tooltip.ClipToBounds = true;

                    if (m_enableCoverColorOnMouseMove)
                    {
                        MouseEventArgs m_e = e;

                        this.Source = _defaultBitmapSource as ImageSource;
                        // m_bmp, the map colors, drives where the fill spreads. The clone of the
                        // displayed image is the bitmap that receives the color.
                        Bitmap m_MapBitMap = m_bmp.Clone() as Bitmap;
                        Bitmap original_bitmap = (BitmapImageHelper.ConvertBitMapImageToBitmap(this.Source as BitmapSource)).Clone() as Bitmap;

                        this.floodFiller.Bitmap = new EditableBitmap(m_MapBitMap, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                        this.floodFiller.Filled_Bitmap = new EditableBitmap(original_bitmap, System.Drawing.Imaging.PixelFormat.Format32bppArgb);


                        Point pt = m_e.GetPosition(this);
                        if (this.floodFiller.Bitmap != null)
                        {
                            System.Drawing.Point pt2 = new System.Drawing.Point((int)pt.X, (int)pt.Y);
                            // Same scaling as GetColor. For example, a point at (100, 50) with
                            // y_rate 2 and x_rate 1.5 becomes (200, 75).
                            pt2.X = (int)(pt2.X * y_rate);
                            pt2.Y = (int)(pt2.Y * x_rate);
                            DoFill(pt2);

                        }


                        Bitmap src = BitmapImageHelper.ConvertBitMapImageToBitmap(this._defaultBitmapSource);
                        // The visible result comes from repainting the recorded fill positions
                        // onto a fresh copy of the default image, not from Filled_Bitmap.
                        Bitmap img = BitmapImageHelper.ChangeAPartOfBitmap2(src, this.floodFiller.FillPostionArray);
                        this.Source = BitmapImageHelper.ConvertBitMapToImageBitmap(img);
                    }
                }
                count++;
            }
            else
            {
                HideTooltip();
            }
        }

        /// <summary>
        /// Both start at 1 (no scaling) until Loaded, SizeChanged or UpdateRate sets them.
        /// </summary>
        public double x_rate = 1;
        public double y_rate = 1;

        /// <summary>
        /// Any exception from the fill is reported in a message box and not rethrown. Callers then
        /// continue with whatever FillPostionArray holds.
        /// </summary>
        private void DoFill(System.Drawing.Point pt)
        {
            try
            {

                this.floodFiller.FloodFill(pt);

            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("An exception of type '{0}' occurred when performing the fill operation.", ex.GetType().Name));
            }
        }

        /// <summary>
        /// Uses the same swapped parameter naming as PrepareAndRaiseFoundEvent. A null e is
        /// accepted, since it is only stored in the event args.
        /// </summary>
        private void PrepareAndRaiseClickEvent(double y, double x, System.Windows.Input.MouseButtonEventArgs e)
        {

            HotSpotElement elem = GetUnderlyingHotSpot(x, y);
            if (elem == null)
            {
                HideTooltip();
                return;
            }

            HotSpotEventArgs ea = new HotSpotEventArgs();
            ea.HotSpot = elem;
            ea.mouseArg = e;
            // With no subscribers, a click on a hot spot neither recolors nor notifies.
            if (HotSpotClicked != null)
            {
                if (m_enableCoverColorOnMouseClick)
                {
                    MouseEventArgs m_e = e;

                    this.Source = _defaultBitmapSource as ImageSource;
                    Bitmap m_MapBitMap = m_bmp.Clone() as Bitmap;
                    Bitmap original_bitmap = (BitmapImageHelper.ConvertBitMapImageToBitmap(this.Source as BitmapSource)).Clone() as Bitmap;

                    this.floodFiller.Bitmap = new EditableBitmap(m_MapBitMap, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    this.floodFiller.Filled_Bitmap = new EditableBitmap(original_bitmap, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                    // Rebuilds the point in (X, Y) order, because y carries the horizontal
                    // coordinate.
                    Point pt = new Point(y, x);
                    if (this.floodFiller.Bitmap != null)
                    {
                        System.Drawing.Point pt2 = new System.Drawing.Point((int)pt.X, (int)pt.Y);
                        pt2.X = (int)(pt2.X * y_rate);
                        pt2.Y = (int)(pt2.Y * x_rate);
                        DoFill(pt2);

                    }

                    Bitmap src = BitmapImageHelper.ConvertBitMapImageToBitmap(this._defaultBitmapSource);
                    // Uses ChangeAPartOfBitmap, while hover uses ChangeAPartOfBitmap2, so click
                    // and hover highlights are painted by different helpers.
                    Bitmap img = BitmapImageHelper.ChangeAPartOfBitmap(src, this.floodFiller.FillPostionArray);
                    this.Source = BitmapImageHelper.ConvertBitMapToImageBitmap(img);
                }

                HotSpotClicked(this, ea);


            }
        }

        /// <summary>
        /// Fills the region under p with a WPF color, converted channel for channel to a
        /// System.Drawing color. It does not raise HotSpotClicked.
        /// </summary>
        public void DoFloodFill(Point p, System.Windows.Media.Color fillColor)
        {
            this.floodFiller.FillColor =
                System.Drawing.Color.FromArgb(fillColor.A, fillColor.R, fillColor.G, fillColor.B);
            this.Source = _defaultBitmapSource as ImageSource;
            Bitmap _MapBitMap = m_bmp.Clone() as Bitmap;
            Bitmap original_bitmap = (BitmapImageHelper.ConvertBitMapImageToBitmap(this.Source as BitmapSource)).Clone() as Bitmap;

            this.floodFiller.Bitmap = new EditableBitmap(_MapBitMap, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            this.floodFiller.Filled_Bitmap = new EditableBitmap(original_bitmap, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            if (this.floodFiller.Bitmap != null)
            {
                System.Drawing.Point pt2 = new System.Drawing.Point();
                pt2.X = (int)(p.X * y_rate);
                pt2.Y = (int)(p.Y * x_rate);


                DoFill(pt2);

            }
            // Unlike the hover and click paths, this shows the filler's Filled_Bitmap directly.
            BitmapSource value = BitmapImageHelper.ConvertBitMapToImageBitmap(this.floodFiller.Filled_Bitmap.Bitmap);
            this.Source = value;
        }


        /// <summary>
        /// Same as the other overload, but it then runs the click path with p. If click recoloring
        /// is enabled and HotSpotClicked has handlers, that path repaints Source again, replacing
        /// the image set here.
        /// </summary>
        public void DoFloodFill(Point p, System.Drawing.Color fillColor)
        {
            this.floodFiller.FillColor = fillColor;
            this.Source = _defaultBitmapSource as ImageSource;
            Bitmap _MapBitMap = m_bmp.Clone() as Bitmap;
            Bitmap original_bitmap = (BitmapImageHelper.ConvertBitMapImageToBitmap(this.Source as BitmapSource)).Clone() as Bitmap;

            this.floodFiller.Bitmap = new EditableBitmap(_MapBitMap, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            this.floodFiller.Filled_Bitmap = new EditableBitmap(original_bitmap, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            if (this.floodFiller.Bitmap != null)
            {
                System.Drawing.Point pt2 = new System.Drawing.Point();
                pt2.X = (int)(p.X * y_rate);
                pt2.Y = (int)(p.Y * x_rate);


                DoFill(pt2);

            }
            BitmapSource value = BitmapImageHelper.ConvertBitMapToImageBitmap(this.floodFiller.Filled_Bitmap.Bitmap);
            this.Source = value;
            PrepareAndRaiseClickEvent(p.X, p.Y, null);
        }

        /// <summary>
        /// Built on Loaded. Every fill path dereferences it, so fills before the control has loaded
        /// a Source fail.
        /// </summary>
        protected FloodFill.AbstractFloodFiller floodFiller;

        /// <summary>
        /// Colors the pixels with the first index from X2 up to Y2 and the second from X1 up to Y1,
        /// both exclusive.
        /// </summary>
        private BitmapImage ToMau(BitmapImage btm, int X1, int X2, int Y1, int Y2, System.Windows.Media.Color color)
        {
            PixelColor[,] listbt = BitmapImageHelper.GetPixels(btm);
            for (int i = X1; i < Y1; i++)
                for (int j = X2; j < Y2; j++)
                {
                    listbt[j, i].SetColor(color);
                }

            // Rounds bits per row up to whole bytes. For example, width 101 at 24 bpp gives (2424
            // + 7) / 8 = 303.
            int stride = int.Parse(((btm.PixelWidth * btm.Format.BitsPerPixel + 7) / 8).ToString());

            Image image = new Image();
            image.Source = BitmapSource.Create(btm.PixelWidth, btm.PixelHeight, btm.DpiX, btm.DpiY,
                btm.Format, btm.Palette, listbt, stride);
            BitmapImage a = image.Source as BitmapImage;
            return a;
        }

        /// <summary>
        /// ham so sanh 2 mau
        /// </summary>
        /// <param name="c1">mau thu 1</param>
        /// <param name="c2">mau thu 2</param>
        /// <returns>neu 2 mau = nhau tra ve true va nguoc lai</returns>
        private bool SoSanhMau(System.Windows.Media.Color c1, System.Windows.Media.Color c2)
        {
            // Alpha is ignored, so colors differing only in transparency compare equal.
            if (c1.B == c2.B && c1.G == c2.G && c1.R == c2.R) return true;
            return false;
        }



        private System.DateTime t1;
        private System.DateTime t2;

        private Rectangle GetRectHotSpot(Point clickedPoint, System.Windows.Media.Color hotSpotColor, BitmapImage btm)
        {
            Rectangle rect = new Rectangle();

            return rect;
        }

        /// <summary>
        /// The last hot spot entered by the mouse, or null after leaving all hot spots. The hover
        /// code compares against it to detect a change of region.
        /// </summary>
        protected HotSpotElement old_elem = null;




        private HotSpotElement GetUnderlyingHotSpot(double x, double y)
        {

            // only spring into action if we're using a smart picture box
            if (!m_beSmart)
            {
                return null;
            }

            // Reading MapImage here also fills Pixels_bmp lazily.
            if ((x >= this.MapImage.Width || y >= this.MapImage.Height) || m_bmp == null)
            {
                return null;
            }

            int x_length = Pixels_bmp.GetUpperBound(0);
            int y_length = Pixels_bmp.GetUpperBound(1);

            // x is the vertical position, scaled by the height ratio x_rate. For example, 150 with
            // x_rate 2 gives row 300.
            int mp_x = (int)(x * x_rate);
            int mp_y = (int)(y * y_rate);

            //kiểm tra ktra chiều x
            if (mp_x >= x_length || mp_y >= y_length)
                return null;

            // GetPixel takes (column, row), hence mp_y comes first.
            System.Drawing.Color clr = this.m_bmp.GetPixel(mp_y, mp_x);

            // Keeps alpha in the lookup color, so FindHotSpot receives the full ARGB value.
            System.Windows.Media.Color clr_ = System.Windows.Media.Color.FromArgb(clr.A, clr.R, clr.G, clr.B);

            HotSpotElement result = HotSpots.FindHotSpot(clr_);
            return result;
        }

        private void HideTooltip()
        {
            // Clears the title written by TooltipTitle and closes the popup. The Content set on
            // hover is left as it was.
            m_tooltip.ToolTip = string.Empty;
            m_tooltip.IsOpen = false;

        }
        private int count = 0;
        /// <summary>
        /// A modal property editor that lets a designer pick a file name through an open-file
        /// dialog filtered to text files.
        /// </summary>
        internal class FilteredFileNameEditor : System.Drawing.Design.UITypeEditor
        {
            private OpenFileDialog ofd = new OpenFileDialog();

            public override System.Drawing.Design.UITypeEditorEditStyle
                GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
            {
                return System.Drawing.Design.UITypeEditorEditStyle.Modal;
            }


            public override object EditValue(System.ComponentModel.ITypeDescriptorContext context,
                IServiceProvider provider, object value)
            {
                //The value is the current file-name - so we can use it to initialize the dialog
                ofd.FileName = value.ToString();
                ofd.Filter = "Text File|*.txt|All Files|*.*";
                // ShowDialog returns a nullable bool whose HasValue is true for both OK and
                // Cancel. A cancelled dialog therefore returns FileName still preset to the
                // incoming value.
                if (ofd.ShowDialog().HasValue)
                {
                    return ofd.FileName;
                }
                return base.EditValue(context, provider, value);
            }



        }

    }

}
