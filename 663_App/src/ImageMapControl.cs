/*
 * Turns a WPF Image into an image map. A separate color-coded map bitmap is sampled under the
 * pointer, and the pixel's ARGB color is looked up in HotSpots to find the hot spot. On load the
 * map image becomes a System.Drawing bitmap and the display-to-map scale factors are computed;
 * mouse moves and clicks convert the pointer through those factors, update one shared tooltip and
 * raise the HotSpot events. With cover-color display on, the fill layer traces the hot spot on the
 * map and FindBounds reduces the filled cells to a box. That box on a copy of the original picture
 * is then either redrawn with glow and bevel or replaced by hoverBitmap or clickBitmap pixels, and
 * the result becomes Source; sourceImage holds the untouched picture and is put back before each
 * redraw.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SysImage = System.Windows.Controls.Image;
using SysWin = System.Windows;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;

namespace App
{
    /// <summary>
    /// The displayed picture is this.Source, while hot spots are read from MapImage, whose pixels
    /// are matched to control positions only through the ratio of the map size to ActualWidth and
    /// ActualHeight.
    /// </summary>
    public class ImageMapControl : SysWin.Controls.Image
    {
        // 顯示Hot Spot說明的Tooltip
        public ToolTip tooltip;

        // Hot Spot定義用的Bitmap
        public System.Drawing.Bitmap mapBitmap;

        // Mouse移到Hot Spot時覆蓋用的Bitmap
        public System.Drawing.Bitmap hoverBitmap;

        // Click Hot Spot時覆蓋用的Bitmap
        public System.Drawing.Bitmap clickBitmap;

        // 元件是否已初始化
        private bool m_ControlLoaded;

        /// <summary>
        /// Interval set to 200 ms in InitializeImageMap; started right after a double-click event
        /// is raised.
        /// </summary>
        private DispatcherTimer m_ToolTipTimerShow;

        // 上次更新的時間
        private DateTime m_LastShowTime;

        // 目前的時間
        private DateTime m_CurrentTime;

        /// <summary>
        /// Backing field of MapImage, the image whose pixel colors define the hot spots.
        /// </summary>
        private SysImage m_MapImage;

        /// <summary>
        /// Backing field of EnableTipsOnMouseMove; when true the tooltip is opened as soon as the
        /// pointer enters a new hot spot.
        /// </summary>
        private bool m_EnableTipsOnMouseOver;

        // 疊在上面的Image
        public SysImage OverlayImage;

        // 原始影像
        public BitmapSource sourceImage;

        // 繪製Hot Spot範圍的Class
        protected BitmapRenderer layer;

        // 最後一次顯示的Hot Spot
        protected ColorItem currentHotSpot;

        // 自創的Bitmap繪製Class
        private ImageProcessor m_Bitmap = new ImageProcessor();

        // 放大倍率
        private int m_Zoom = 1;

        // 放大倍率
        public double scaleX = 1;

        // 放大倍率
        public double scaleY = 1;

        // 是否以自訂的Bitmap顯示Hot Spot
        public bool useCustomHover = true;

        // 是否執行Double Click的動作
        private bool m_EnableDoubleClickAction = false;

        // Hot Spot定義點的集合
        private ColorItemCollection m_HotSpots = new ColorItemCollection();

        // MouseMove的次數
        private int m_MouseMoveCount = 0;

        // 超過1.5秒後是否已更新
        public bool refreshed = false;

        // 設定ToolTip上的Title顯示值
        private string m_TooltipTitle;

        /// <summary>
        /// ImageMap的建構函式
        /// </summary>
        public ImageMapControl()
        {
            // Marks the control loaded and hooks the mouse, load and size handlers before any
            // event can arrive.
            InitializeImageMap();           // 自已屬性的初始化
            m_LastShowTime = DateTime.Now;
        }

        /// <summary>
        /// Points DefaultStyleKey at ImageMapControl so WPF looks up a style keyed to this type
        /// instead of Image's.
        /// </summary>
        static ImageMapControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata
            (typeof(ImageMapControl),
            new FrameworkPropertyMetadata(typeof(ImageMapControl)));
        }

        #region Event Handler Part Creators

        // Hot Spot Found
        public event EventHandler<ColorSelectionEventArgs> HotSpotFound;

        // Hot Spot Not Found
        public event EventHandler<ColorSelectionEventArgs> HotSpotNotFound;

        // Hot Spot Clicked
        public event EventHandler<ColorSelectionEventArgs> HotSpotClicked;

        // Hot Spot Double Clicked
        public event EventHandler<ColorSelectionEventArgs> HotSpotDoubleClicked;

        #endregion

        #region Properties

        // Image
        [
        Editor("System.Windows.Forms.ImageEditorIndex, System.Design",
            typeof(System.Drawing.Design.UITypeEditor)),
        Bindable(true),
        Category("Appearance"),
        Description("The image associated with the control")
        ]
        public SysImage MapImage
        {
            // Both branches return the stored field, so the result is null until a map image is
            // assigned.
            get
            {
                if (m_MapImage != null)
                {
                    return m_MapImage as SysImage;
                }

                return m_MapImage;
            }
            set
            {
                // Assigning does not rebuild mapBitmap; call ScaleSourceImage and UpdateScale
                // afterwards if the map changes after load.
                m_MapImage = value;
            }
        }

        // Tooltip Title的顯示文字
        public string TooltipTitle
        {
            get
            {
                return m_TooltipTitle;
            }
            set
            {
                m_TooltipTitle = value;
                // Sets the attached ToolTip of the tooltip object itself to the title; the text
                // shown on hover is tooltip.Content, which comes from hot-spot descriptions.
                ToolTipService.SetToolTip(tooltip, m_TooltipTitle);
            }
        }

        // 剛Mouse移到上面時，是否要顯示Tip
        public bool EnableTipsOnMouseMove
        {
            get
            {
                return m_EnableTipsOnMouseOver;
            }
            set
            {
                m_EnableTipsOnMouseOver = value;
            }
        }

        // Hot Spot定義點的集合
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ColorItemCollection HotSpots
        {
            get
            {
                // There is no setter, so hot spots are added to this collection in place;
                // HotSpotFromXAndY searches it by the map pixel's color.
                return m_HotSpots;
            }
        }

        // Image Map之Hot Spot的Display方式是否為Cover Color
        private bool m_EnableCoverColorOnMouseMove = false;
        /// <summary>
        /// When true, moving onto a new hot spot redraws the picture with that hot spot
        /// highlighted.
        /// </summary>
        public bool IsEnableCoverColorOnMouseMove
        {
            get
            {
                return m_EnableCoverColorOnMouseMove;
            }
            set
            {
                m_EnableCoverColorOnMouseMove = value;
            }
        }

        // Image Map之Hot Spot的Display方式是否為Cover Color
        private bool m_EnableCoverColorOnMouseClick = false;
        /// <summary>
        /// When true, clicking a hot spot redraws it with the click highlight, but only if
        /// HotSpotClicked or HotSpotDoubleClicked has a subscriber.
        /// </summary>
        public bool IsEnableCoverColorOnMouseClick
        {
            get
            {
                return m_EnableCoverColorOnMouseClick;
            }
            set
            {
                m_EnableCoverColorOnMouseClick = value;
            }
        }
        #endregion

        #region Private Methods

        // 初始化自身屬性
        private void InitializeImageMap()
        {
            // Set here, not in the Loaded handler, so mouse handling is live from construction;
            // hit tests still return null until mapBitmap exists.
            m_ControlLoaded = true;
            tooltip = new ToolTip();
            m_TooltipTitle = "Information";
            m_ToolTipTimerShow = new DispatcherTimer();
            // TimeSpan(days, hours, minutes, seconds, milliseconds), so this is 200 ms.
            m_ToolTipTimerShow.Interval = new System.TimeSpan(0, 0, 0, 0, 200);
            tooltip.Opacity = 0.8;
            // StaysOpen keeps the tooltip up until ClearTooltipContent closes it; MousePoint
            // placement puts it at the pointer.
            tooltip.StaysOpen = true;
            tooltip.Placement = PlacementMode.MousePoint;
            this.IsHitTestVisible = true;

            // Handlers are registered last, after the tooltip and timer they use have been
            // created.
            this.AddHandler(ImageMapControl.MouseDownEvent, new MouseButtonEventHandler(this.ImageMap_MouseDown));
            this.AddHandler(ImageMapControl.LoadedEvent, new RoutedEventHandler(this.ImageMap_Loaded));
            this.AddHandler(ImageMapControl.SizeChangedEvent, new SizeChangedEventHandler(this.ImageMap_SizeChanged));
            this.AddHandler(ImageMapControl.MouseMoveEvent, new MouseEventHandler(this.OnMouseMoveOverControl));
        }

        /// <summary>
        /// Rebuilds mapBitmap from MapImage.Source without touching scaleX or scaleY, so
        /// UpdateScale must follow; does nothing when MapImage or its Source is null.
        /// </summary>
        public void ScaleSourceImage()
        {
            // Hot Spot定義的Bitmap
            if (MapImage != null && MapImage.Source != null)
            {
                mapBitmap = m_Bitmap.ToBitmap(MapImage.Source as BitmapSource);
                // Integer division by m_Zoom: with 1 the size is unchanged, with 2 an 801-pixel
                // width becomes 400.
                mapBitmap = m_Bitmap.ResizeBitmap(mapBitmap, mapBitmap.Width / m_Zoom, mapBitmap.Height / m_Zoom);
            }
        }

        /// <summary>
        /// 當Image改變時被呼叫
        /// </summary>
        private void ImageMap_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the scale factors in step with the rendered size, since every pointer-to-map
            // conversion multiplies by them.
            UpdateScale();
        }

        /// <summary>
        /// 當Image載入元件時被呼叫
        /// </summary>
        private void ImageMap_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The test is on this.Source, but the map is built from MapImage.Source, so
                // MapImage must also be set by load time or the exception is caught below.
                if (this.Source != null)
                {
                    // Hot Spot定義的Bitmap
                    mapBitmap = m_Bitmap.ToBitmap(MapImage.Source as BitmapSource);
                    mapBitmap = m_Bitmap.ResizeBitmap(mapBitmap, mapBitmap.Width / m_Zoom, mapBitmap.Height / m_Zoom);

                    // X,Y方向的擴大比率
                    scaleX = mapBitmap.Height / this.ActualHeight;
                    // ActualHeight and ActualWidth are known by Loaded; UpdateScale repeats the
                    // same formulas for later size changes.
                    scaleY = mapBitmap.Width / this.ActualWidth;

                    // Captured once; every later highlight starts from this BitmapSource.
                    sourceImage = this.Source as BitmapSource;
                }

                // Wraps the previous layer, which is null on the first load; red stays the fill
                // color until ShowHighlightAt changes it.
                layer = new ScanlineFillEffect(layer);
                layer.ForeColor = System.Drawing.Color.Red;
            }
            catch (Exception ex)
            {
                // Outside the designer, setup failures are shown in a message box and swallowed,
                // which can leave mapBitmap, sourceImage or layer unset.
                if (!DesignerProperties.GetIsInDesignMode(this))
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// 設定幾何屬性
        /// </summary>
        public void UpdateScale()
        {
            // With no map bitmap the factors keep their previous values, 1 initially.
            if (mapBitmap != null)
            {
                scaleX = mapBitmap.Height / this.ActualHeight;
                scaleY = mapBitmap.Width / this.ActualWidth;
            }
        }

        /// <summary>
        /// 取得Hot Spot定義Bitmap上的顏色
        /// </summary>
        /// <param name="current">目前所在的位置</param>
        /// <returns>該位置的顏色</returns>
        public System.Drawing.Color GetColorAt(Point current)
        {
            // Refreshes scaling first, then maps X through scaleY and Y through scaleX; needs
            // mapBitmap, and GetPixel throws ArgumentOutOfRangeException for a point outside the
            // bitmap.
            UpdateScale();
            System.Drawing.Color c = mapBitmap.GetPixel(
                 (int)(current.X * scaleY),
                 (int)(current.Y * scaleX));
            return c;
        }

        /// <summary>
        /// 處理MouseDown事件
        /// </summary>
        private void ImageMap_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Position relative to this control, the space the scale factors convert from.
            Point mouseLocation = e.GetPosition(this);
            OnClickOverControl(mouseLocation.X, mouseLocation.Y, e);
        }

        /// <summary>
        /// 覆寫OnRenderSizeChanged函式
        /// </summary>
        /// <param name="sizeInfo">異動資訊</param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Only defers to the base class; scale updates are done in ImageMap_SizeChanged.
            base.OnRenderSizeChanged(sizeInfo);
        }

        /// <summary>
        /// 當滑鼠再移到Hot Spot定義點時
        /// </summary>
        /// <param name="sender">引發此事件的物件</param>
        /// <param name="e">事件參數</param>
        protected virtual void OnClickInternal(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// 當滑鼠再移到Hot Spot定義點時
        /// </summary>
        /// <param name="sender">引發此事件的物件</param>
        /// <param name="e">事件參數</param>
        private void OnMouseMoveOverControl(object sender, MouseEventArgs e)
        {
            Point mouseLocation = e.GetPosition(this);
            // The position is only used once the control is marked loaded.
            if (m_ControlLoaded)
            {
                OnMouseMoveOverControl(mouseLocation.X, mouseLocation.Y, e);
            }
        }

        /// <summary>
        /// Works on a hot spot only when the pointer enters it: it updates the tooltip, optionally
        /// redraws the picture and raises HotSpotFound, while moves inside the same hot spot leave
        /// the picture alone.
        /// </summary>
        private void OnMouseMoveOverControl(double x, double y, MouseEventArgs args)
        {
            // 取出Hot Spot定義
            ColorItem hotSpot = HotSpotFromXAndY(y, x);

            if (hotSpot == null)
            {
                // 找不到Hot Spot定義點

                // 回存原始影像
                this.Source = sourceImage;

                // 將Tooltip的內容清除
                ClearTooltipContent();

                currentHotSpot = hotSpot;
                refreshed = false;
            }
            else
            {
                // 找到Hot Spot定義點

                // 建立EventArgs
                ColorSelectionEventArgs e = new ColorSelectionEventArgs();
                e.Item = hotSpot;
                e.MouseArgs = args;

                if (!e.IsSelected)
                {
                    // 超過1.5秒時重設時間
                    m_CurrentTime = DateTime.Now;
                    // Example: reset at t and now t+1600 ms gives 1600 > 1500, so both times move
                    // to now and refreshed becomes true.
                    TimeSpan elapsed = m_CurrentTime - m_LastShowTime;
                    double elapsedMs = elapsed.TotalMilliseconds;
                    if (elapsedMs > 1500)
                    {
                        m_LastShowTime = DateTime.Now;
                        m_CurrentTime = DateTime.Now;
                        refreshed = true;
                    }

                    // Moves inside the same hot spot skip this block and take the else branch.
                    if (!hotSpot.Equals(currentHotSpot))
                    {
                        if (m_EnableTipsOnMouseOver)
                        {
                            tooltip.IsOpen = true;
                        }

                        // 記錄目前的Hot Spot
                        currentHotSpot = hotSpot;

                        // 顯示在Tooltip
                        tooltip.Content = hotSpot.Description;

                        // 顯示Tooltip
                        ToolTipService.SetIsEnabled(tooltip, true);

                        if (m_EnableCoverColorOnMouseMove)
                        {
                            MouseEventArgs mouseArgs = args;
                            // The original is restored first so the copy taken next carries no
                            // earlier highlight.
                            this.Source = sourceImage;

                            System.Drawing.Bitmap bmpSource = m_Bitmap.ToBitmap(this.Source as BitmapSource).Clone() as System.Drawing.Bitmap;
                            // Primary wraps the map the fill is traced on; secondary wraps a fresh
                            // copy of the picture.
                            layer.PrimaryInfo = new StridedBitmap(mapBitmap, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                            layer.SecondaryInfo = new StridedBitmap(bmpSource, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                            Point position = mouseArgs.GetPosition(this);
                            if (layer.PrimaryInfo != null)
                            {
                                // Converts control coordinates to map pixels: (100, 50) with both
                                // factors 2 gives (200, 100).
                                System.Drawing.Point realPointer = new System.Drawing.Point((int)position.X, (int)position.Y);
                                realPointer.X = (int)(realPointer.X * scaleY);
                                realPointer.Y = (int)(realPointer.Y * scaleX);
                                OnCoverColorHotSpot(realPointer);
                            }

                            // The box is in map pixels times m_Zoom; an empty Cells array makes
                            // Min inside FindBounds throw InvalidOperationException.
                            PixelBounds hotSpotRange = FindBounds(layer.Cells);
                            e.Selection = hotSpotRange;

                            System.Drawing.Bitmap bmp;
                            if (!useCustomHover)
                            {
                                bmp = HighlightRegion(bmpSource, hotSpotRange.Top, hotSpotRange.Bottom, hotSpotRange.Left, hotSpotRange.Right);
                            }
                            else
                            {
                                bmp = ApplyOverlay(bmpSource, hoverBitmap, hotSpotRange.Top, hotSpotRange.Bottom, hotSpotRange.Left, hotSpotRange.Right);
                                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp);
                                // Hot spots with a non-empty Command get a marker near the box's
                                // top-left corner: a gray 12-by-10 ellipse at +5 and a red one at
                                // +8, so the red sits 3 pixels lower-right.
                                if (hotSpot != null && !string.IsNullOrEmpty(hotSpot.Command.ToString()))
                                {
                                    // 有Command的Hot Spot加上標記
                                    g.FillEllipse(new System.Drawing.SolidBrush(System.Drawing.Color.Gray), hotSpotRange.Left + 5, hotSpotRange.Top + 5, 12, 10);
                                    g.FillEllipse(new System.Drawing.SolidBrush(System.Drawing.Color.Red), hotSpotRange.Left + 8, hotSpotRange.Top + 8, 12, 10);
                                }
                                g.Dispose();
                            }

                            // The composite becomes Source, then the temporary bitmaps and both
                            // layer wrappers are disposed.
                            this.Source = m_Bitmap.ToBitmapSource(bmp);
                            bmp.Dispose();
                            bmpSource.Dispose();
                            layer.PrimaryInfo.Dispose();
                            layer.SecondaryInfo.Dispose();
                        }

                        // 觸發Hot Spot Found事件
                        if (HotSpotFound != null)
                        {
                            // Raised only on entering a new hot spot, after any redraw;
                            // e.Selection holds the box when cover color is on.
                            HotSpotFound(this, e);
                        }
                    }
                    else
                    {
                        // For moves within the same hot spot every side of the selection is set to
                        // -1, and no event is raised.
                        e.Selection.Top = -1;
                        e.Selection.Bottom = -1;
                        e.Selection.Left = -1;
                        e.Selection.Right = -1;
                    }

                    m_MouseMoveCount++;
                }
                else
                {
                    // Reached when the new event args report IsSelected; the tooltip is hidden
                    // instead.
                    ClearTooltipContent();
                }

                // Runs a full collection, waits for finalizers, then collects again to reclaim
                // what the finalizers released; this happens after every move over a hot spot.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }

        private void OnCoverColorHotSpot(System.Drawing.Point realPointer)
        {
            try
            {
                // Errors from the fill are shown in a message box and not rethrown, so callers go
                // on to FindBounds with whatever Cells holds.
                layer.Draw(realPointer);
            }
            catch (Exception e)
            {
                MessageBoxResult r = MessageBox.Show(string.Concat("Error: ", e.Message));
            }
        }

        /// <summary>
        /// Called with null args from ShowHighlightAt, hence the null check when reading the
        /// position.
        /// </summary>
        private void OnClickOverControl(double x, double y, MouseButtonEventArgs args)
        {
            // 取出Hot Spot定義
            ColorItem hotSpot = HotSpotFromXAndY(y, x);

            if (hotSpot == null)
            {
                // 找不到Hot Spot定義點

                // 將Tooltip的內容清除
                ClearTooltipContent();
            }
            else
            {
                // 找到Hot Spot定義點

                // 建立EventArgs
                ColorSelectionEventArgs e = new ColorSelectionEventArgs();
                e.Item = hotSpot;
                e.MouseArgs = args;

                // With no click subscriber a click does nothing, not even the highlight.
                if (HotSpotClicked != null || HotSpotDoubleClicked != null)
                {
                    if (m_EnableCoverColorOnMouseClick)
                    {
                        MouseEventArgs mouseArgs = args;
                        this.Source = sourceImage;

                        System.Drawing.Bitmap bmpSource = m_Bitmap.ToBitmap(this.Source as BitmapSource).Clone() as System.Drawing.Bitmap;
                        layer.PrimaryInfo = new StridedBitmap(mapBitmap, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                        layer.SecondaryInfo = new StridedBitmap(bmpSource, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                        // Without mouse args the passed control coordinates are used, the same
                        // space GetPosition returns.
                        Point position = mouseArgs != null ? mouseArgs.GetPosition(this) : new Point(x, y);
                        if (layer.PrimaryInfo != null)
                        {
                            System.Drawing.Point realPointer = new System.Drawing.Point((int)position.X, (int)position.Y);
                            realPointer.X = (int)(realPointer.X * scaleY);
                            realPointer.Y = (int)(realPointer.Y * scaleX);
                            OnCoverColorHotSpot(realPointer);
                        }

                        PixelBounds hotSpotRange = FindBounds(layer.Cells);

                        System.Drawing.Bitmap bmp;
                        if (!useCustomHover)
                        {
                            // Clicks use the raised variant and clickBitmap instead of
                            // hoverBitmap, and draw no command marker.
                            bmp = HighlightRegionRaised(bmpSource, hotSpotRange.Top, hotSpotRange.Bottom, hotSpotRange.Left, hotSpotRange.Right);
                        }
                        else
                        {
                            bmp = ApplyOverlay(bmpSource, clickBitmap, hotSpotRange.Top, hotSpotRange.Bottom, hotSpotRange.Left, hotSpotRange.Right);
                        }

                        this.Source = m_Bitmap.ToBitmapSource(bmp);
                        bmp.Dispose();
                        bmpSource.Dispose();
                        layer.PrimaryInfo.Dispose();
                        layer.SecondaryInfo.Dispose();
                    }

                    if (m_EnableDoubleClickAction)
                    {
                        // Cleared before raising so one double click fires the event once; the
                        // timer starts afterwards.
                        m_EnableDoubleClickAction = false;

                        // 觸發Hot Spot Double Clicked事件
                        if (HotSpotDoubleClicked != null)
                        {
                            HotSpotDoubleClicked(this, e);
                        }

                        // 啟動Timer: Start Here
                        m_ToolTipTimerShow.Start();
                    }
                    else if (HotSpotClicked != null)
                    {
                        // 觸發Hot Spot Clicked事件
                        HotSpotClicked(this, e);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the hot spot at a control position with a WPF color, keeping alpha, and shows the
        /// secondary bitmap that Draw filled; unlike the hover path it traces a clone of mapBitmap
        /// and skips FindBounds.
        /// </summary>
        public void ShowHighlightAt(Point position, Color color)
        {
            // ForeColor stays changed for later hover and click fills.
            layer.ForeColor = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
            this.Source = sourceImage;

            System.Drawing.Bitmap bmpMap = mapBitmap.Clone() as System.Drawing.Bitmap;
            System.Drawing.Bitmap bmpSource = m_Bitmap.ToBitmap(this.Source as BitmapSource).Clone() as System.Drawing.Bitmap;
            layer.PrimaryInfo = new StridedBitmap(bmpMap, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            layer.SecondaryInfo = new StridedBitmap(bmpSource, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            if (layer.PrimaryInfo != null)
            {
                System.Drawing.Point p = new System.Drawing.Point();
                p.X = (int)(position.X * scaleY);
                p.Y = (int)(position.Y * scaleX);
                OnCoverColorHotSpot(p);
            }

            // The displayed result is the picture copy after Draw has run on it.
            BitmapSource bmpSrc = m_Bitmap.ToBitmapSource(layer.SecondaryInfo.Image);
            this.Source = bmpSrc;
        }

        /// <summary>
        /// Same fill as the WPF-color overload, then runs click handling at the same position with
        /// null mouse args so click highlight and events can follow.
        /// </summary>
        public void ShowHighlightAt(Point position, System.Drawing.Color color)
        {
            layer.ForeColor = color;
            this.Source = sourceImage;

            System.Drawing.Bitmap bmpMap = mapBitmap.Clone() as System.Drawing.Bitmap;
            System.Drawing.Bitmap bmpSource = m_Bitmap.ToBitmap(this.Source as BitmapSource).Clone() as System.Drawing.Bitmap;
            layer.PrimaryInfo = new StridedBitmap(bmpMap, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            layer.SecondaryInfo = new StridedBitmap(bmpSource, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            if (layer.PrimaryInfo != null)
            {
                System.Drawing.Point p = new System.Drawing.Point();
                p.X = (int)(position.X * scaleY);
                p.Y = (int)(position.Y * scaleX);
                OnCoverColorHotSpot(p);
            }

            BitmapSource bmpSrc = m_Bitmap.ToBitmapSource(layer.SecondaryInfo.Image);
            this.Source = bmpSrc;

            // With cover color on click enabled, this replaces the fill just shown, because
            // OnClickOverControl restores sourceImage before drawing.
            OnClickOverControl(position.X, position.Y, null);
        }

        // 將Hot Spot範圍以自訂的Bitmap覆蓋
        private System.Drawing.Bitmap ApplyOverlay(System.Drawing.Bitmap source, System.Drawing.Bitmap overlay, int top, int bottom, int left, int right)
        {
            // A null source or overlay shows a message box and returns a 1x1 bitmap that the
            // caller then displays.
            if (source == null || overlay == null)
            {
                MessageBoxResult r = MessageBox.Show("The hot spot image is not set.");
                return new System.Drawing.Bitmap(1, 1);
            }

            BitmapSource bitmapSource = m_Bitmap.ToBitmapSource(source);
            System.Drawing.Bitmap result = m_Bitmap.ToBitmap(bitmapSource);

            // The box grows by m_Zoom * 2 on each side and is clamped to the picture: left 10,
            // right 50 in a 60-wide image gives columns 8 to 51, and right 59 clamps the end to
            // 60.
            int margin = m_Zoom * 2;
            int startX = left - margin > 0 ? left - margin : 0;
            int endX = right + margin < source.Width ? right + margin : source.Width;
            int startY = top - margin > 0 ? top - margin : 0;
            int endY = bottom + margin < source.Height ? bottom + margin : source.Height;

            for (int i = startX; i < endX; i++)
            {
                for (int j = startY; j < endY; j++)
                {
                    // Overlay pixels replace result pixels one for one at the same coordinates.
                    System.Drawing.Color c = overlay.GetPixel(i, j);
                    result.SetPixel(i, j, c);
                }
            }

            return result;
        }

        // 將Hot Spot範圍加上外光暈及斜角效果
        private System.Drawing.Bitmap HighlightRegion(System.Drawing.Bitmap source, int top, int bottom, int left, int right)
        {
            BitmapSource bitmapSource = m_Bitmap.ToBitmapSource(source);
            System.Drawing.Bitmap result = m_Bitmap.ToBitmap(bitmapSource);
            // Right and Bottom are inclusive maxima, so the last column and row are left out, and
            // a one-pixel hot spot gives 0 and no change.
            int width = right - left;
            int height = bottom - top;

            if (width > 0 && height > 0)
            {
                System.Drawing.Bitmap region = new System.Drawing.Bitmap(width, height);
                for (int i = 0; i < width; i++)
                {
                    for (int j = 0; j < height; j++)
                    {
                        region.SetPixel(i, j, System.Drawing.Color.FromArgb(255, 255, 255, 255));
                    }
                }

                for (int i = 0; i < width; i++)
                {
                    for (int j = 0; j < height; j++)
                    {
                        // Copies the box out of the source picture.
                        region.SetPixel(i, j, source.GetPixel(i + left, j + top));
                    }
                }

                OuterGlowBitmapEffect glow = new OuterGlowBitmapEffect();
                glow.GlowColor = Color.FromArgb(255, 255, 255, 255);
                glow.GlowSize = 1;
                // Glow and bevel come from WPF BitmapEffect classes, each applied through a round
                // trip to BitmapSource and back.
                region = m_Bitmap.ToBitmap(glow.GetOutput(new BitmapEffectInput(m_Bitmap.ToBitmapSource(region))));

                BevelBitmapEffect bevel = new BevelBitmapEffect();
                bevel.BevelWidth = 1;
                region = m_Bitmap.ToBitmap(bevel.GetOutput(new BitmapEffectInput(m_Bitmap.ToBitmapSource(region))));

                for (int i = 0; i < region.Width; i++)
                {
                    for (int j = 0; j < region.Height; j++)
                    {
                        if (i + left - 1 >= 0 && j + top - 1 >= 0)
                        {
                            // The region is written back one pixel up and left of the box,
                            // skipping negative targets at the top and left edges.
                            result.SetPixel(i + left - 1, j + top - 1, region.GetPixel(i, j));
                        }
                    }
                }
            }

            return result;
        }

        // 將Hot Spot範圍加上外光暈及反向斜角效果
        private System.Drawing.Bitmap HighlightRegionRaised(System.Drawing.Bitmap source, int top, int bottom, int left, int right)
        {
            BitmapSource bitmapSource = m_Bitmap.ToBitmapSource(source);
            System.Drawing.Bitmap result = m_Bitmap.ToBitmap(bitmapSource);
            int width = right - left;
            int height = bottom - top;

            // An empty or inverted box returns the unmodified picture.
            if (width <= 0 || height <= 0)
            {
                return result;
            }

            System.Drawing.Bitmap region = new System.Drawing.Bitmap(width, height);
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    region.SetPixel(i, j, System.Drawing.Color.FromArgb(255, 255, 255, 255));
                }
            }

            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    region.SetPixel(i, j, source.GetPixel(i + left, j + top));
                }
            }

            OuterGlowBitmapEffect glow = new OuterGlowBitmapEffect();
            glow.GlowColor = Color.FromArgb(255, 255, 255, 255);
            glow.GlowSize = 1.5;
            region = m_Bitmap.ToBitmap(glow.GetOutput(new BitmapEffectInput(m_Bitmap.ToBitmapSource(region))));

            BevelBitmapEffect bevel = new BevelBitmapEffect();
            bevel.BevelWidth = 1.5;
            // Adding 180 degrees to the default light angle lights the bevel from the opposite
            // side to the hover bevel.
            bevel.LightAngle = bevel.LightAngle + 180;
            region = m_Bitmap.ToBitmap(bevel.GetOutput(new BitmapEffectInput(m_Bitmap.ToBitmapSource(region))));

            for (int i = 0; i < region.Width; i++)
            {
                for (int j = 0; j < region.Height; j++)
                {
                    if (i + left - 2 >= 0 && j + top - 2 >= 0)
                    {
                        // Shifted two pixels up and left, again skipping negative targets.
                        result.SetPixel(i + left - 2, j + top - 2, region.GetPixel(i, j));
                    }
                }
            }

            return result;
        }

        // 求出Hot Spot所佔的範圍
        private PixelBounds FindBounds(Pair[] cells)
        {
            PixelBounds bounds = default(PixelBounds);
            // First is taken as X and Second as Y; cells (3,7), (10,2) and (5,9) with zoom 1 give
            // Left 3, Right 10, Top 2, Bottom 9.
            int minFirst = cells.Min(cell => cell.First);
            int minSecond = cells.Min(cell => cell.Second);
            int maxFirst = cells.Max(cell => cell.First);
            int maxSecond = cells.Max(cell => cell.Second);
            bounds.Left = minFirst * m_Zoom;
            bounds.Right = maxFirst * m_Zoom;
            bounds.Top = minSecond * m_Zoom;
            bounds.Bottom = maxSecond * m_Zoom;
            return bounds;
        }

        // 依座標取出Hot Spot定義
        private ColorItem HotSpotFromXAndY(double y, double x)
        {
            if (!m_ControlLoaded)
            {
                return null;
            }

            // MapImage must be non-null here; an unset Width or Height is NaN, so those
            // comparisons are false and do not reject the point.
            if (y >= MapImage.Height || x >= MapImage.Width || mapBitmap == null)
            {
                return null;
            }

            int width = mapBitmap.Width;
            int height = mapBitmap.Height;
            // The row uses the vertical ratio scaleX and the column the horizontal ratio scaleY.
            int row = (int)(y * scaleX);
            int column = (int)(x * scaleY);
            // Non-short-circuit | evaluates both tests; either out of range means no hot spot.
            if (row >= height | column >= width)
            {
                return null;
            }

            System.Drawing.Color pixel = mapBitmap.GetPixel(column, row);
            // The map pixel is converted with its alpha to a WPF Color and handed to
            // HotSpots.FindColor.
            Color color = Color.FromArgb(pixel.A, pixel.R, pixel.G, pixel.B);
            return HotSpots.FindColor(color);
        }

        // 將Tooltip的內容清除
        private void ClearTooltipContent()
        {
            // Clears the attached ToolTip that TooltipTitle set and closes the popup;
            // tooltip.Content keeps the last description until another hot spot replaces it.
            ToolTipService.SetToolTip(tooltip, string.Empty);
            tooltip.IsOpen = false;
        }
        #endregion

        /// <summary>
        /// Box in picture pixels: Left and Right from the minimum and maximum X of the filled
        /// cells, Top and Bottom from Y, all inclusive and multiplied by m_Zoom.
        /// </summary>
        public struct PixelBounds
        {
            public int Top;
            public int Left;
            public int Bottom;
            public int Right;
        }
    }
}
