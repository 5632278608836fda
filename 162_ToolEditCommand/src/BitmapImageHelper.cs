using System;
using System.Drawing;
using System.IO;
using System.Windows.Media.Imaging;

namespace ToolEditCommand
{
    /// <summary>
    /// Converts the process pictures between GDI+ Bitmap (read from ImageProcess, sampled with
    /// GetPixel) and the WPF BitmapSource the MainView images show.
    /// </summary>
    public static class BitmapImageHelper
    {
        /// <summary>Frees the GDI handle that Bitmap.GetHbitmap creates.</summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public static BitmapSource ConvertBitMapToImageBitmap(Bitmap bitmap)
        {
            IntPtr hBitmap = bitmap.GetHbitmap();
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }

        /// <summary>Encodes the source to an in-memory BMP and builds a GDI+ Bitmap from it; the caller owns the result.</summary>
        public static Bitmap ConvertBitMapImageToBitmap(BitmapSource bitmapSource)
        {
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapSource));
                enc.Save(outStream);
                using (Bitmap fromStream = new Bitmap(outStream))
                    return new Bitmap(fromStream);
            }
        }
    }
}
