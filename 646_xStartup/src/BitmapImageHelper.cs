/*
 * Converts images between WPF BitmapSource and GDI+ Bitmap, unpacks and repacks BGRA bytes as a
 * row-by-column PixelColor grid, and recolors pixels through an HSL model. The bitmap-editing
 * methods first copy the input by passing it through ConvertBitMapToImageBitmap and then
 * ConvertBitMapImageToBitmap, then change that copy pixel by pixel at the FillPosition or
 * FloodFillRange coordinates they are given. A color change goes RGB_to_HSL, sets or scales one
 * component, then HSL_to_RGB, and the nested HSL class clamps each component to 0..1.
 * MakeTransparentGif saves a bitmap as GIF and rewrites the stream to mark one palette entry
 * transparent.
 */
using System.Windows.Media.Imaging;
using System.Drawing;
using System.IO;
using System.Windows.Interop;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using xStartup.FloodFill;
using System;
using System.Windows.Media;
using Color = System.Drawing.Color;
namespace xStartup
{
    public class BitmapImageHelper
    {
        /// <summary>
        /// Frees the HBITMAP that Bitmap.GetHbitmap creates; the garbage collector never releases
        /// that GDI handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
        public BitmapImageHelper()
        {
        }
        /// <summary>
        /// True when the red, green and blue bytes match; alpha is not compared, so an opaque and a
        /// fully transparent pixel with the same RGB are equal. The overloads accept any mix of WPF
        /// and GDI+ colors.
        /// </summary>
        public bool SoSanhMau(System.Windows.Media.Color c1, System.Windows.Media.Color c2)
        {
            if (c1.B == c2.B && c1.G == c2.G && c1.R == c2.R) return true;
            return false;
        }
        public bool SoSanhMau(System.Drawing.Color c1, System.Drawing.Color c2)
        {
            if (c1.B == c2.B && c1.G == c2.G && c1.R == c2.R) return true;
            return false;
        }
        public bool SoSanhMau(System.Drawing.Color c1, System.Windows.Media.Color c2)
        {
            if (c1.B == c2.B && c1.G == c2.G && c1.R == c2.R) return true;
            return false;
        }
        public bool SoSanhMau(System.Windows.Media.Color c1, System.Drawing.Color c2)
        {
            if (c1.B == c2.B && c1.G == c2.G && c1.R == c2.R) return true;
            return false;
        }

        /// <summary>
        /// Returns a [row, column] grid of the source's pixels, or null when the source is null.
        /// </summary>
        public PixelColor[,] GetPixels(BitmapSource source)
        {
             if (source != null)
            {

                // After conversion every pixel is 4 bytes in B, G, R, A order, which is the layout
                // ConvertToPixelArray reads.
                if (source.Format != PixelFormats.Bgra32)
                {
                    source = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
                }

                int width = source.PixelWidth;
                int height = source.PixelHeight;
                PixelColor[,] result;

                byte[] pixels = new byte[width * height * 4];
                // A stride of width * 4 packs the rows with no padding, so row h starts at byte h
                // * width * 4.
                source.CopyPixels(pixels, width * 4, 0);

                // 3 here means 3 + 1 = 4 bytes per pixel in ConvertToPixelArray.
                result = ConvertToPixelArray(pixels, width, height, 3);

                return result;
            }
            else return null;
        }

        public PixelColor[,] ConvertToPixelArray(byte[] arrByte, int width, int height, int layernumber)
        {
            byte O, R, G, B;   
            // Indexed [row, column]: the first dimension is height, the second width.
            PixelColor[,] pixelArray = new PixelColor[height, width];
  
            // The index (width * h + w) * (layernumber + 1) assumes rows packed with no padding;
            // for width 10, h = 2, w = 3 and layernumber 3 it is (20 + 3) * 4 = 92, so B, G, R, A
            // come from bytes 92 to 95.
            for (int h = 0; h < height; h++)
            {
                for (int w = 0; w < width; w++)
                {
                    // bgra
                    B = arrByte[width * h * (layernumber + 1) + w + w * layernumber];
                    G = arrByte[width * h * (layernumber + 1) + w + w * layernumber + 1];
                    R = arrByte[width * h * (layernumber + 1) + w + w * layernumber + 2];
                    O = arrByte[width * h * (layernumber + 1) + w + w * layernumber + 3];
                    pixelArray[h, w] = new PixelColor(B, G, R, O);
                }
            }
            return pixelArray;
        }

        /// <summary>
        /// syvario mang pixel 2 chieu thanh byte bgra   
        /// </summary>
        public byte[] ConvertToByteArray(PixelColor[,] pixelArray)
        {
            // Inverse of ConvertToPixelArray with a fixed 4 bytes per pixel; a null grid or a null
            // element throws, and that exception ends in a message box and a null result.
            try
            {
                var height = pixelArray.GetLength(0);
                var width = pixelArray.GetLength(1);
                int layernumber = 4;
                // For a 2 by 3 grid this gives 2 * 3 * 4 = 24 bytes.
                int length = height * width * layernumber;
                byte[] byteArray = new byte[length];

                for (var h = 0; h < height; h++)
                {
                    for (var w = 0; w < width; w++)
                    {
                        byteArray[width * h * layernumber + w * layernumber] = pixelArray[h, w].Blue;
                        byteArray[width * h * layernumber + w * layernumber + 1] = pixelArray[h, w].Green;
                        byteArray[width * h * layernumber + w * layernumber + 2] = pixelArray[h, w].Red;
                        byteArray[width * h * layernumber + w * layernumber + 3] = pixelArray[h, w].Alpha;
                    }
                   
                }
                return byteArray;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
                       return null;
            }
        }

        /// <summary>
        /// luu ảnh 
        /// </summary>
        public void saveJpeg(string path, Bitmap img, long quality)
        {
            EncoderParameter qualityParam = new EncoderParameter(Encoder.Quality, quality);
            // The encoder is chosen by exact MIME type match against the string this call returns.
            ImageCodecInfo jpegCodec = this.getEncoderInfo(dm.fendafen.Systems.xSysVar.c7a4b5715b81b4d35c09c39a7fb8dc246.v("FMVS0rtJfHRZAbB3TxXg6A=="));

            // With no matching encoder the method returns without writing anything to path.
            if (jpegCodec == null) return;

            // Quality is the only encoder parameter passed to Save.
            EncoderParameters encoderParams = new EncoderParameters(1);
            encoderParams.Param[0] = qualityParam;

            img.Save(path, jpegCodec, encoderParams);
        }

        /// <summary>
        /// tạo encoder
        /// </summary>
        private ImageCodecInfo getEncoderInfo(string mimeType)
        {
            var encoders = ImageCodecInfo.GetImageEncoders();
            for (int i = 0; i < encoders.Length; i++)
            {
                if (encoders[i].MimeType == mimeType)
                    return encoders[i];
            }
            // Null means no installed GDI+ encoder reports that MIME type.
            return null;
        }

        /// <summary>
        /// syvario tu bitmapimaging sang bitmap
        /// </summary>
        public Bitmap ConvertBitMapImageToBitmap(BitmapSource bitmapSource)
        {
            // The BitmapSource is encoded as BMP in memory, then read back as a GDI+ Bitmap.
            using (MemoryStream outStream = new MemoryStream())
            {

                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapSource));
                enc.Save(outStream);

                using (System.Drawing.Bitmap streamImage = new System.Drawing.Bitmap(outStream))
                {
                    // GDI+ needs the stream of a stream-loaded Bitmap kept open for its whole
                    // lifetime, so the pixels are copied into a new Bitmap that stays valid after
                    // both the stream and streamImage are disposed.
                    System.Drawing.Bitmap newImage = new System.Drawing.Bitmap(streamImage);
                    return newImage;
                }
            }
        }

        public BitmapSource ConvertBitMapToImageBitmap(Bitmap bitmap)
        {
            BitmapSource myBitmapSource = null;


            using (MemoryStream outStream = new MemoryStream())
            {
                // GetHbitmap creates a separate GDI bitmap that must be freed with DeleteObject
                // once the BitmapSource has been made.
                IntPtr myBitmapPtr = bitmap.GetHbitmap();


                try
                {
                    // Empty source rect and empty size options take the whole bitmap at its own
                    // size.
                    myBitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                           myBitmapPtr, IntPtr.Zero, System.Windows.Int32Rect.Empty,
                           BitmapSizeOptions.FromEmptyOptions());

                }
                catch (Exception e)
                {
                    // On failure the error is shown and the method returns null.
                    System.Windows.MessageBoxResult show_notice = System.Windows.MessageBox.Show(e.Message);
                    bool myresult_de = DeleteObject(myBitmapPtr);
                }
                bool myresult = DeleteObject(myBitmapPtr);
            }
            return myBitmapSource;
        }

        public Bitmap ChangeAPartOfBitmap(System.Drawing.Bitmap bitmapSource, FloodFill.FillPosition[] arrChangePosition)
        {
            // The round trip through both converters gives a new Bitmap, so the edits below leave
            // the caller's bitmap unchanged.
            Bitmap bsource = ConvertBitMapImageToBitmap( ConvertBitMapToImageBitmap (bitmapSource));

            if (arrChangePosition != null)
            {

                // Each position keeps its hue and lightness but gets saturation 0.25. A position
                // outside the bitmap makes GetPixel throw.
                foreach (FillPosition pos in arrChangePosition)
                {
                    Color c = bsource.GetPixel(pos.X, pos.Y);
                    c = SetSaturation(c, 0.25);
                    bsource.SetPixel(pos.X, pos.Y, c);
                }

                return bsource;
            }
            // A null position array returns the unchanged copy.
            return bsource;
        }

        public Bitmap ChangeAPartOfBitmap2(System.Drawing.Bitmap bitmapSource, FloodFill.FillPosition[] arrChangePosition)
        {
            Bitmap bsource = ConvertBitMapImageToBitmap(ConvertBitMapToImageBitmap(bitmapSource));

            if (arrChangePosition != null)
            {

                foreach (FillPosition pos in arrChangePosition)
                {
                    Color c = bsource.GetPixel(pos.X, pos.Y);
                    // Hue is stored as 0..1, so 1 is 360 degrees, the same hue as 0: HSL_to_RGB
                    // then sets red to the higher bound and green and blue to the lower one,
                    // giving a red tone at the pixel's saturation and lightness.
                    c = SetHue(c, 1);

                    bsource.SetPixel(pos.X, pos.Y, c);
                }

                return bsource;
            }
            return bsource;
        }

        public Bitmap ChangeBorderOfBitmap2(Bitmap bitmapSource, FloodFillRange[] arrChangePosition)
        {
            Bitmap bsource = ConvertBitMapImageToBitmap(ConvertBitMapToImageBitmap(bitmapSource));
            // Int32.MaxValue and Int32.MinValue are "nothing found yet" markers for the lowest and
            // highest row, checked after the loop.
            FloodFillRange lower = new FloodFillRange(0, 0, Int32.MaxValue);
            FloodFillRange highter = new FloodFillRange(0, 0, Int32.MinValue);
            if (arrChangePosition != null)
            {

                foreach (FloodFillRange pos in arrChangePosition)
                {


                    // Strict comparison keeps the first range met on the highest row.
                    if (pos.Y > highter.Y)
                    {
                        highter.StartX = pos.StartX;
                        highter.EndX = pos.EndX;
                        highter.Y = pos.Y;


                    }
                    // Ranges on row 0 are never taken as the lowest row.
                    if (pos.Y < lower.Y && pos.Y != 0)
                    {
                        lower.StartX = pos.StartX;
                        lower.EndX = pos.EndX;
                        lower.Y = pos.Y;
                    }
                    Color c = bsource.GetPixel(pos.StartX, pos.Y   );
                    c = Color.Red;
                    // Both ends of every range are painted red, which outlines the left and right
                    // edges of the filled area.
                    bsource.SetPixel(pos.StartX, pos.Y, c);
                    bsource.SetPixel(pos.EndX,   pos.Y, c);
                }

                // The top and bottom ranges are then drawn as full red lines from StartX up to
                // EndX - 1; their EndX pixel is already red from the loop.
                if (lower.Y != Int32.MaxValue)
                {
                    for (int i = lower.StartX; i < lower.EndX; i++)
                        bsource.SetPixel(i, lower.Y, Color.Red);
                }
                if (highter.Y != Int32.MinValue)
                {
                    for (int i =highter.StartX; i < highter.EndX; i++)
                        bsource.SetPixel(i, highter.Y, Color.Red);
                }

                return bsource;
            }
            return bsource;
        }

        #region resize bitmap
        public Bitmap ResizeBitmap(Bitmap b, int nWidth, int nHeight)
        {
            // The new Bitmap uses the default 32-bit ARGB format; the source is scaled with
            // default Graphics settings and stays owned by the caller.
            Bitmap result = new Bitmap( nWidth, nHeight);
            using (Graphics g = Graphics.FromImage((System.Drawing.Image)result))
            {
                g.DrawImage(b, 0, 0, nWidth, nHeight);
            }
            return result;
        }

        #endregion

        public Bitmap MakeTransparentGif(System.Drawing.Bitmap bitmap, System.Drawing.Color color)
        {
            byte r, g, b; //color
            r = color.R;
            g = color.G;
            b = color.B;
            // The bitmap goes through the GDI+ GIF encoder first, and its bytes are then copied to
            // memoryStreamOut with only the transparency fields changed.
            MemoryStream memoryStreamIn = new MemoryStream();
            bitmap.Save(memoryStreamIn, System.Drawing.Imaging.ImageFormat.Gif);
            MemoryStream memoryStreamOut = new MemoryStream((int)memoryStreamIn.Length);

            int n = 0;                          // bytes read/count
            byte[] byBuffer = new byte[256];    // scratch buffer
            byte byLen;                         // # bytes in sub-block
            byte byTrans = 0;                   // Index of transparent color
            long dt = memoryStreamIn.Seek(0, System.IO.SeekOrigin.Begin);

            // The 13 bytes are the GIF header and logical screen descriptor.
            n = memoryStreamIn.Read(byBuffer, 0, 13);

            if (byBuffer[0] != 0x47 || byBuffer[1] != 0x49 || byBuffer[2] != 0x46)
            {
                return null;  // must be "GIF"
            }

            memoryStreamOut.Write(byBuffer, 0, 13);

            int colorCount = 0;

            // Bit 0x80 of the descriptor's packed byte says a global color table follows, and its
            // low 3 bits n give 2^(n+1) entries; only a 256-entry table is walked here, otherwise
            // colorCount stays 0.
            if ((byBuffer[10] & 0x80) > 0)
            {
              colorCount = (1 << ((byBuffer[10] & 0x07) + 1) == 256 ? 256 : 0);
            }

            while (colorCount-- > 0)
            {
                n = memoryStreamIn.Read(byBuffer, 0, 3);

                if ((byBuffer[0] == r) && (byBuffer[1] == g) && (byBuffer[2] == b))
                {
                    // colorCount is already decremented, so the first entry gives 255 - 255 = 0
                    // and the last gives 255 - 0 = 255. A later match overwrites an earlier one,
                    // and with no match the index stays 0.
                    byTrans = (byte)(255 - colorCount);
                }

                memoryStreamOut.Write(byBuffer, 0, 3);
            }

            bool fGraphicControl = false;  // Previous block is graphic ext

            while (true)
            {
                // 0x21 starts an extension block; the first other byte, normally the image
                // descriptor, ends the walk and the rest is copied unchanged.
                n = memoryStreamIn.Read(byBuffer, 0, 1);
                memoryStreamOut.Write(byBuffer, 0, 1);

                // Only extension blocks are walked through
                if (byBuffer[0] != 0x21)
                {
                    break;
                }

                n = memoryStreamIn.Read(byBuffer, 0, 1);
                memoryStreamOut.Write(byBuffer, 0, 1);

                // 0xF9 is the Graphic Control Extension label, whose 4-byte data block holds the
                // transparency settings.
                fGraphicControl = byBuffer[0] == 0xf9;

                while (true)
                {
                    n = memoryStreamIn.Read(byBuffer, 0, 1);
                    memoryStreamOut.Write(byBuffer, 0, 1);

                    // Read through all blocks until 0 length block is found
                    if (byBuffer[0] == 0)
                    {
                        break;
                    }

                    byLen = byBuffer[0];
                    // Sub-blocks are a length byte followed by that many data bytes; a short read
                    // means a truncated stream and gives null.
                    n = memoryStreamIn.Read(byBuffer, 0, byLen);

                    if (n != byLen)
                    {
                        return null;
                    }

                    //  Make update if this sub-block is after 
                    // "Graphic Control extension"
                    if (fGraphicControl)
                    {
                        if (byLen == 4)
                        {
                            // Bit 0 of the first byte turns on the transparent color flag, and
                            // byte 3 is the palette index drawn as transparent.
                            byBuffer[0] |= 0x01;
                            byBuffer[3] = byTrans;
                        }
                    }

                    memoryStreamOut.Write(byBuffer, 0, byLen);
                }
            }


            // Copies the image data and trailer byte by byte until Read returns 0.
            while (n > 0)
            {
                n = memoryStreamIn.Read(byBuffer, 0, 1);
                memoryStreamOut.Write(byBuffer, 0, 1);
            }
            memoryStreamIn.Close();
            memoryStreamOut.Flush();


            // The returned Bitmap reads from memoryStreamOut, so that stream is left open.
            return new Bitmap(memoryStreamOut);
        }

        #region HA_FLOOD Brightness

        /// <summary>
        /// Hue, saturation and lightness each stored in 0..1; hue 0.5 means 180 degrees.
        /// </summary>
        public class HSL
        {
            private double _h;
            private double _s;
            private double _l;

            public HSL()
            {
                _h = 0d;
                _s = 0d;
                _l = 0d;

            }

            public double H
            {
                get { return _h; }
                set
                {
                    _h = value;
                    // Out-of-range input is clamped rather than rejected: 1.4 becomes 1 and -0.2
                    // becomes 0.
                    _h = (_h > 1) ? 1 : (_h < 0) ? 0 : _h;
                }
            }

            public double S
            {
                get { return _s; }
                set
                {
                    _s = value;
                    _s = (_s > 1) ? 1 : (_s < 0) ? 0 : _s;
                }
            }

            public double L
            {
                get { return _l; }
                set
                {
                    _l = value;
                    _l = (_l > 1) ? 1 : (_l < 0) ? 0 : _l;
                }
            }
        }

        /// <summary>
        /// L 0 gives black and S 0 a gray of level L; otherwise the usual two-bound HSL conversion
        /// runs. Example H 0, S 1, L 0.5: temp2 = 0.5 * 2 = 1 and temp1 = 0; red's hue 1/3 falls in
        /// the second band (1.0), green's 0 gives temp1 + 0 = 0, blue's -1/3 wraps to 2/3 and gives
        /// temp1 = 0, so the result is (255, 0, 0).
        /// </summary>
        public static Color HSL_to_RGB(BitmapImageHelper.HSL hsl)
        {
            double r = 0.0d, g = 0.0d, b = 0.0d;
            double temp1 = 0, temp2 = 0;

            if (hsl.L == 0)
            {
                r = g = b = 0;
            }
            else
            {
                if (hsl.S == 0)
                {
                    r = g = b = hsl.L;
                }
                else
                {
                    temp2 = ((hsl.L <= 0.5) ? hsl.L * (1.0 + hsl.S) :
                        hsl.L + hsl.S - (hsl.L * hsl.S));
                    temp1 = 2.0 * hsl.L - temp2;

                    // Red, green and blue sample the hue shifted by +1/3, 0 and -1/3, each wrapped
                    // back into 0..1 below.
                    double[,] RGB = new double[3, 1] {
						{ (hsl.H + (1.0d / 3.0d)) },
						{ hsl.H }, 
						{ hsl.H - (1.0d / 3.0d) }   };

                    double[] Clr = new double[3];

                    for (int i = 0; i < 3; i++)
                    {
                        if (RGB[i, 0] < 0)
                            RGB[i, 0] += 1.0;
                        if (RGB[i, 0] > 1)
                            RGB[i, 0] -= 1.0;

                        if (6 * RGB[i, 0] < 1)
                            Clr[i] = temp1 + (temp2 - temp1) * RGB[i, 0] * 6;
                        else if (2 * RGB[i, 0] < 1)
                            Clr[i] = temp2;
                        else if (3 * RGB[i, 0] < 2)
                            Clr[i] = (temp1 + (temp2 - temp1) * ((2.0d / 3.0d) - RGB[i, 0]) * 6);
                        else
                            Clr[i] = temp1;
                    }
                    r = Clr[0];
                    g = Clr[1];
                    b = Clr[2];
                }
            }

            // Channels are scaled by 255 and truncated; FromArgb with three values makes the
            // result fully opaque, so any alpha of the input is lost.
            return (Color.FromArgb((int)(255 * r), (int)(255 * g), (int)(255 * b)));
        }

        public BitmapImageHelper.HSL RGB_to_HSL(Color c)
        {
            BitmapImageHelper.HSL hsl = new BitmapImageHelper.HSL();

            // GetHue returns 0..360 degrees; dividing by 360 matches the 0..1 range of HSL.H.
            hsl.H = c.GetHue() / 360d;// we store hue as 0-1 as opposed to 0-360 
            hsl.L = c.GetBrightness();
            hsl.S = c.GetSaturation();

            return hsl;
        }

        /// <summary>
        /// The Set methods replace one component, and the Modify methods multiply it, clamped to
        /// 0..1 by HSL; ModifyBrightness(c, 2) on lightness 0.7 gives 1, which is white.
        /// </summary>
        public Color SetBrightness(Color c, double brightness)
        {
            HSL hsl = RGB_to_HSL(c);
            hsl.L = brightness;
            return HSL_to_RGB(hsl);
        }

        public Color ModifyBrightness(Color c, double brightness)
        {
            HSL hsl = RGB_to_HSL(c);
            hsl.L *= brightness;
            return HSL_to_RGB(hsl);
        }

        public Color SetHue(Color c, double Hue)
        {
            HSL hsl = RGB_to_HSL(c);
            hsl.H = Hue;
            return HSL_to_RGB(hsl);
        }

        public Color ModifyHue(Color c, double Hue)
        {
            HSL hsl = RGB_to_HSL(c);
            hsl.H *= Hue;
            return HSL_to_RGB(hsl);
        }

        public Color SetSaturation(Color c, double Saturation)
        {
            HSL hsl = RGB_to_HSL(c);
            hsl.S = Saturation;
            return HSL_to_RGB(hsl);
        }

        public Color ModifySaturation(Color c, double Saturation)
        {
            HSL hsl = RGB_to_HSL(c);
            hsl.S *= Saturation;
            return HSL_to_RGB(hsl);
        }

        #endregion
    }
}
