using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace App
{


    public class StridedBitmap : IDisposable
    {

        private Bitmap bitmap;
        private int stride;
        private int bytesPerPixel;
        private PinnedBuffer buffer;
        private StridedBitmap parent; // If this is a sub-image segment, the parent bitmap

        // This is the offset in bytes where the "data" begins in the original bitmap.
        private int offset;

        private bool disposed = false;


        /// <summary>
        /// Copies the source by drawing it into a new buffer-backed bitmap, converting to
        /// pixelFormat on the way.
        /// </summary>
        public StridedBitmap(Bitmap source, PixelFormat pixelFormat)
            : this(source.Width, source.Height, pixelFormat)
        {

            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap);

            graphics.DrawImage(source,
                new System.Drawing.Rectangle(0, 0, source.Width, source.Height));



            graphics.Dispose();
        }

        //오버로딩 모든 조건을 가쳐서 만든 생성자
        public StridedBitmap(Bitmap source, PixelFormat pixelFormat,
            int width, int height)
            : this(width, height, pixelFormat)
        {
            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap);
            graphics.DrawImage(source, 0, 0, width, height);
            graphics.Dispose();
        }

        //오버로딩
        public StridedBitmap(Bitmap source) : this(source, source.PixelFormat)
        {

        }

        public StridedBitmap(int width, int height,
            PixelFormat pixelFormat)
        {

            bytesPerPixel = System.Drawing.Image.GetPixelFormatSize(pixelFormat) / 8;
            stride = width * bytesPerPixel;

            // GDI+ requires each row to begin on a 4-byte boundary, e.g. width 3 at 3 bytes per
            // pixel is 9 bytes, padded to 12.
            int remainder = stride % 4;  // Avoid slow memory access
            stride = stride + (remainder == 0 ? 0 : 4 - remainder);
            //표준으로 행 간격은 항상 4바이트의 경계에 위치 (비트맵 참조)


            buffer = new PinnedBuffer(stride * height);

            // The bitmap draws straight into the pinned buffer, so the buffer must outlive it and
            // PixelData reflects drawing through Image.
            bitmap = new Bitmap(width, height, stride,
                pixelFormat, buffer.Address);
        }

        protected StridedBitmap(StridedBitmap source,
            Rectangle subRect)
        {
            parent = source;
            bytesPerPixel = source.bytesPerPixel;

            buffer = source.buffer;
            // Each view holds a reference on the shared buffer, released in Dispose2, so the
            // parent can be disposed while views still read the memory.
            buffer.AddRef();   //metadata reference count

            stride = source.stride;


            try
            {
            // Offsets add up through nested views, so a view of a view still points into the root
            // buffer; the rectangle is not checked against the parent's bounds.
            offset = source.offset +
                (int)(stride * subRect.Y) +
                (int)(subRect.X * bytesPerPixel);

            // The view keeps the parent's stride so each row steps over the full parent row while
            // showing only the subrect width.
            bitmap = new Bitmap((int)subRect.Width, (int)subRect.Height,
                stride, source.bitmap.PixelFormat,
                new IntPtr(buffer.Address.ToInt64() + offset));
            }
            finally
            {
                // If creating the Bitmap throws, the reference taken above is dropped again so the
                // buffer is not kept alive by a view that never existed.
                if (bitmap == null)
                {
                    buffer.Release();    //metadata reference count
                }
                
 
            }
        }




        //----------------------------------------------------------------
        // Property Setters/Getters
        //----------------------------------------------------------------
        /// <summary>
        /// The number of bytes per pixel.
        /// </summary>
        public int BytesPerPixel
        {
            get { return bytesPerPixel; }
        }

        /// <summary>
        /// The width of one row of pixels in bytes. This is also called the stride.
        /// </summary>
        public int Stride
        {
            get { return stride; }
        }

        /// <summary>
        /// The <see cref="Bitmap"/> instance managed.
        /// </summary>
        public Bitmap Image
        {
            get { return bitmap; }
            set { bitmap = value; }

        }

        /// <summary>
        /// The raw pixeldata.
        /// </summary>
        public byte[] PixelData
        {
            get { return buffer.Data; }
        }

        /// <summary>
        /// The parent bitmap in case this instance is a subimage created by CreateSubView.
        /// </summary>
        public StridedBitmap Parent
        {
            get { return parent; }
        }

        public IntPtr BufferAddress
        {
            get
            {
                return buffer.Address;

            }
        }


        /// <summary>
        /// Returns a StridedBitmap of the part of the Bitmap controlled by the current StridedBitmap.
        /// </summary>
        /// <param name="subRect">A rectangle inside the bounds of the current StridedBitmap.</param>
        /// <returns></returns>
        public StridedBitmap CreateSubView(Rectangle subRect)
        {
            if (disposed) throw new InvalidOperationException("Cannot CutOut Disposed Bitmap");
            return new StridedBitmap(this, subRect);
        }

        public int Offset
        {
            get { return offset; }
        }

        public bool IsDisposed
        {
            get { return disposed; }
        }

        public void Dispose()
        {
            Dispose2(true);
        }

        protected void Dispose2(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            
            // The bitmap is disposed before the buffer is released so GDI+ never holds a pointer
            // into freed memory.
            bitmap.Dispose();

                buffer.Release();

            // The flag makes repeated Dispose calls no-ops so the buffer reference is released
            // only once.
            disposed = true;


            if (disposing)
            {
                parent = null;
                bitmap = null;
            }


        }

    }
}
