/*
 * Converts images between WPF BitmapSource and GDI+ Bitmap, turns raw BGRA bytes into per-pixel
 * arrays and back, and edits images. The edits are JPEG saving at a quality level, resizing, GIF
 * transparency patching, and recoloring or blackening pixels given as coordinate lists. The
 * coordinate-based editors first make a fresh GDI+ copy by passing the input through
 * ToBitmapSource and then ToBitmap, and change pixels one at a time with GetPixel/SetPixel. Color
 * tweaks go through HslColor: ColorToHsl maps a GDI+ color onto 0–1 hue, saturation and lightness,
 * one component is replaced or scaled and clamped, and HslToColor rebuilds an opaque RGB color.
 * The class holds no state; PixelsToBytes and ToBitmapSource show failures in a message box and
 * return null.
 */
#region using

using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

#endregion

namespace App
{
    /// <summary>
    /// Class : ImageProcessor
    /// </summary>
    public class ImageProcessor
    {
        /// <summary>
        /// Releases the GDI bitmap handle that Bitmap.GetHbitmap creates in ToBitmapSource, which
        /// the garbage collector does not free.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        public static extern bool DeleteObject(IntPtr hObject);

        ///////////////////////////////////////////////////////////////////////////////////////////////
        #region 색상
        
        /// <summary>
        /// 칼라 비교
        /// </summary>
        /// <param name="color1"></param>
        /// <param name="color2"></param>
        /// <returns></returns>
        public bool AreColorsEqual(System.Windows.Media.Color color1, System.Windows.Media.Color color2)
        {
            // Only red, green and blue are compared, so colors that differ only in alpha count as
            // equal; the three overloads below do the same across WPF and GDI+ color types.
            if ((color1.R == color2.R) && (color1.G == color2.G) && (color1.B == color2.B))
                return true;
            else
                return false;
        }

        /// <summary>
        /// 색상 비교
        /// </summary>
        /// <param name="color1"></param>
        /// <param name="color2"></param>
        /// <returns></returns>
        public bool AreColorsEqual(System.Drawing.Color color1, System.Drawing.Color color2)
        {
            if ((color1.R == color2.R) && (color1.G == color2.G) && (color1.B == color2.B))
                return true;
            else
                return false;
        }

        /// <summary>
        /// 색상 비교
        /// </summary>
        /// <param name="color1"></param>
        /// <param name="color2"></param>
        /// <returns></returns>
        public bool AreColorsEqual(System.Drawing.Color color1, System.Windows.Media.Color color2)
        {
            if ((color1.R == color2.R) && (color1.G == color2.G) && (color1.B == color2.B))
                return true;
            else
                return false;
        }

        /// <summary>
        /// 색상 비교
        /// </summary>
        /// <param name="color1"></param>
        /// <param name="color2"></param>
        /// <returns></returns>
        public bool AreColorsEqual(System.Windows.Media.Color color1, System.Drawing.Color color2)
        {
            if ((color1.R == color2.R) && (color1.G == color2.G) && (color1.B == color2.B))
                return true;
            else
                return false;
        }

        #endregion
        ///////////////////////////////////////////////////////////////////////////////////////////////
        #region 픽셀

        /// <summary>
        /// 픽셀 RGB 값을 구한다. (주의: 처리 속도가 느리다.)
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public ColorChannels[,] ToPixelArray(BitmapSource source)
        {
            if (source == null)
                return null;

            // Converting to Bgra32 fixes the layout at 4 bytes per pixel in B, G, R, A order,
            // which the stride below and the indexing in BytesToPixels rely on.
            if (source.Format != PixelFormats.Bgra32)
                source = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);

            // RGB 정보 추출하기
            int width = source.PixelWidth;      // 너비
            int height = source.PixelHeight;    // 높이

            // A stride of width * 4 means rows are packed with no padding, so row i starts at byte
            // i * width * 4.
            byte[] pixels = new byte[width * height * 4];
            source.CopyPixels(pixels, width * 4, 0);

            // The width is passed as the "Stride" argument, counted in pixels, and nByte 3 makes
            // BytesToPixels step 3 + 1 = 4 bytes per pixel; the result is indexed [row, column].
            ColorChannels[,] result = BytesToPixels(pixels, width, height, 3);

            return result;
        }

        /// <summary>
        /// 픽셀 RGB 값을 구한다. (주의: 처리 속도가 느리다.)
        /// </summary>
        /// <param name="pixels"></param>
        /// <param name="Stride"></param>
        /// <param name="height"></param>
        /// <param name="nByte"></param>
        /// <returns></returns>
        public ColorChannels[,] BytesToPixels(byte[] pixels, int Stride, int height, int nByte)
        {
            // Here Stride is the pixel count per row, not a byte count, and each pixel takes nByte
            // + 1 bytes; the buffer must hold at least height * Stride * (nByte + 1) bytes or the
            // reads run past its end.
            ColorChannels[,] result = new ColorChannels[height, Stride];

            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < Stride; j++)
                {
                    // Offset of pixel (i, j) is Stride * (nByte + 1) * i + j * (nByte + 1); with
                    // Stride 10 and nByte 3, pixel (2, 3) starts at 80 + 12 = 92, giving B at 92,
                    // G at 93, R at 94 and A at 95.
                    var B = pixels[Stride * (nByte + 1) * i + j + j * nByte + 0];
                    var G = pixels[Stride * (nByte + 1) * i + j + j * nByte + 1];
                    var R = pixels[Stride * (nByte + 1) * i + j + j * nByte + 2];
                    var A = pixels[Stride * (nByte + 1) * i + j + j * nByte + 3];

                    result[i, j] = new ColorChannels(B, G, R, A);
                }
            }
            return result;
        }

        /// <summary>
        /// 픽셀 RGB 값으로 바이트 배열을 만든다.
        /// </summary>
        /// <param name="pixels"></param>
        /// <returns></returns>
        public byte[] PixelsToBytes(ColorChannels[,] pixels)
        {
            try
            {
                // 이미지 사이즈를 구한다.
                int width = pixels.GetLength(0);
                // The first dimension is used as the outer loop and the second as the inner, so
                // bytes come out in the order of the array's own [first, second] indexing, 4 bytes
                // per element.
                int height = pixels.GetLength(1);

                // RGB 정보 추출하기
                int nByte = 4;

                // 픽셀 정보를 채운다.
                byte[] result = new byte[width * height * nByte];

                int offset = width * height;

                for (int i = 0; i < width; i++)
                {
                    for (int j = 0; j < height; j++)
                    {
                        // Each element is written as Red, Green, Blue, Alpha at offset (i * height
                        // + j) * 4; for height 5, element [1, 2] fills bytes 28 to 31.
                        result[height * nByte * i + j * nByte + 0] = pixels[i, j].Red;
                        result[height * nByte * i + j * nByte + 1] = pixels[i, j].Green;
                        result[height * nByte * i + j * nByte + 2] = pixels[i, j].Blue;
                        result[height * nByte * i + j * nByte + 3] = pixels[i, j].Alpha;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                // Any exception, including a null array, is shown to the user and the method then
                // falls through to return null.
                MessageBoxResult result = MessageBox.Show(ex.Message);
            }

            return null;
        }

        #endregion
        ///////////////////////////////////////////////////////////////////////////////////////////////
        #region 이미지 변환

        /// <summary>
        /// 이미지를 파일로 저장한다.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="image"></param>
        /// <param name="nQuality"></param>
        public void SaveBitmapWithQuality(string filename, System.Drawing.Bitmap image, long nQuality)
        {
            // Encoder parameter for image quality
            System.Drawing.Imaging.EncoderParameter qualityParam = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, nQuality);

            // Jpeg image codec
            System.Drawing.Imaging.ImageCodecInfo encoderInfo = this.GetEncoderInfo("image/jpeg");
            // A JPEG encoder is always used whatever the file name's extension; if GDI+ offers
            // none, the method returns without writing a file or raising an error.
            if (encoderInfo == null)
                return;

            System.Drawing.Imaging.EncoderParameters encoderParams = new System.Drawing.Imaging.EncoderParameters(1);
            encoderParams.Param[0] = qualityParam;

            // The single encoder parameter carries nQuality as the JPEG quality level, which GDI+
            // reads on a 0 to 100 scale.
            image.Save(filename, encoderInfo, encoderParams);
        }

        /// <summary>
        /// MIME 형식에 맞는 인코더를 찾는다.
        /// </summary>
        /// <param name="mimeType"></param>
        /// <returns></returns>
        private System.Drawing.Imaging.ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            System.Drawing.Imaging.ImageCodecInfo[] encoders;

            encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();

            for (int i = 0; i < encoders.Length; i++)
            {
                // The MIME type must match exactly, and the first matching encoder wins; null
                // means none matched.
                if (encoders[i].MimeType == mimeType)
                    return encoders[i];
            }
            return null;
        }

        /// <summary>
        /// media.imaging.BitmapSource -> Bitmap
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public System.Drawing.Bitmap ToBitmap(BitmapSource source)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BitmapEncoder encoder = new BmpBitmapEncoder();
                // Encoding to BMP in memory hands the pixels to GDI+ through a format both WPF and
                // GDI+ can read.
                encoder.Frames.Add(BitmapFrame.Create(source));
                encoder.Save(stream);

                using (System.Drawing.Bitmap temp = new System.Drawing.Bitmap(stream))
                {
                    // GDI+ needs the source stream to stay open for the life of a Bitmap loaded
                    // from it, so the pixels are copied into a new Bitmap that survives disposal
                    // of temp and the stream; the caller owns the returned bitmap.
                    System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(temp);

                    return bitmap;
                }
            }
        }

        /// <summary>
        /// Bitmap -> media.imaging.BitmapSource
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public BitmapSource ToBitmapSource(System.Drawing.Bitmap bitmap)
        {
            BitmapSource source = null;

            using (MemoryStream stream = new MemoryStream())
            {
                BitmapEncoder encoder = new BmpBitmapEncoder();

                // GetHbitmap allocates a GDI handle that has to be freed with DeleteObject after
                // the WPF bitmap is built from it.
                IntPtr imagePointer = bitmap.GetHbitmap();
                try
                {
                    source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(imagePointer, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                catch (Exception ex)
                {
                    MessageBoxResult result = MessageBox.Show(ex.Message);

                    bool isError = DeleteObject(imagePointer);
                }

                // The handle is deleted after the conversion attempt; if the conversion threw,
                // source is still null and null is returned.
                bool isOK = DeleteObject(imagePointer);
            }

            return source;
        }

        /// <summary>
        /// 지정한 위치의 채도를 변경한다.
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="colors"></param>
        /// <returns></returns>
        public System.Drawing.Bitmap AdjustStopSaturation(System.Drawing.Bitmap bitmap, Pair[] colors)
        {
            // The round trip yields a separate copy, so the loop below writes only to the copy; a
            // null colors array returns the copy unchanged.
            System.Drawing.Bitmap result = ToBitmap(ToBitmapSource(bitmap));

            if (colors != null)
            {
                foreach (var color in colors)
                {
                    System.Drawing.Color newColor = result.GetPixel(color.First, color.Second);

                    float L = newColor.GetBrightness();

                    // Each Pair is read as (x = First, y = Second); the pixel keeps its hue and
                    // lightness but its saturation becomes 0.25, and coordinates outside the
                    // bitmap make GetPixel throw.
                    newColor = SetSaturation(newColor, 0.25);

                    result.SetPixel(color.First, color.Second, newColor);
                }
            }

            return result;
        }

        /// <summary>
        /// 지정한 위치의 색조를 변경한다.
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="colors"></param>
        /// <returns></returns>
        public System.Drawing.Bitmap AdjustStopHue(System.Drawing.Bitmap bitmap, Pair[] colors)
        {
            System.Drawing.Bitmap result = ToBitmap(ToBitmapSource(bitmap));

            if (colors != null)
            {
                foreach (var color in colors)
                {
                    System.Drawing.Color newColor = result.GetPixel(color.First, color.Second);

                    float L = newColor.GetBrightness();

                    // Hue 1 is the top of the 0–1 scale, a full turn of the hue circle, so every
                    // listed pixel is moved to a red tone while saturation and lightness are kept.
                    newColor = SetHue(newColor, 1);

                    result.SetPixel(color.First, color.Second, newColor);
                }
            }

            return result;
        }

        /// <summary>
        /// 지정한 위치와 처음/마지막 줄의 범위를 검은색으로 채운다.
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="colors"></param>
        /// <returns></returns>
        public System.Drawing.Bitmap FillStopRange(System.Drawing.Bitmap bitmap, Triplet[] colors)
        {
            System.Drawing.Bitmap result = ToBitmap(ToBitmapSource(bitmap));

            // The sentinels track the smallest nonzero and the largest Third seen; a Third of
            // int.MaxValue or int.MinValue left untouched means no triplet qualified and that line
            // is skipped.
            Triplet firstLocation = new Triplet(0, 0, int.MaxValue);
            Triplet lastLocation = new Triplet(0, 0, int.MinValue);

            if (colors != null)
            {
                foreach (var color in colors)
                {
                    if (color.Third > lastLocation.Third)
                    {
                        lastLocation.First = color.First;
                        lastLocation.Second = color.Second;
                        lastLocation.Third = color.Third;
                    }

                    // A Third of 0 can become the last row but never the first, so a triplet on
                    // row 0 does not take part in the top line.
                    if (color.Third < firstLocation.Third && color.Third != 0)
                    {
                        firstLocation.First = color.First;
                        firstLocation.Second = color.Second;
                        firstLocation.Third = color.Third;
                    }

                    // Each triplet is read as a row (Third) with two x positions (First and
                    // Second), and both end pixels on that row are painted black.
                    System.Drawing.Color newColor = result.GetPixel(color.First, color.Third);

                    float L = newColor.GetBrightness();

                    newColor = System.Drawing.Color.Black;

                    result.SetPixel(color.First, color.Third, newColor);

                    result.SetPixel(color.Second, color.Third, newColor);
                }

                if (firstLocation.Third != int.MaxValue)
                {
                    // The loop stops before Second, but that end pixel was already blackened
                    // above; for triplets (2, 8, 5), (3, 9, 1) and (4, 7, 12), row 1 is filled
                    // from x 3 to 9 and row 12 from x 4 to 7.
                    for (int x = firstLocation.First; x < firstLocation.Second; x++)
                    {
                        result.SetPixel(x, firstLocation.Third, System.Drawing.Color.Black);
                    }
                }

                if (lastLocation.Third != int.MinValue)
                {
                    for (int x = lastLocation.First; x < lastLocation.Second; x++)
                    {
                        result.SetPixel(x, lastLocation.Third, System.Drawing.Color.Black);
                    }
                }
            }

            return result;
        }

        #endregion
        ///////////////////////////////////////////////////////////////////////////////////////////////
        #region 이미지 처리

        /// <summary>
        /// 이미지 크기를 변경한다.
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public System.Drawing.Bitmap ResizeBitmap(System.Drawing.Bitmap bitmap, int width, int height)
        {
            // The new bitmap is created at the requested size with GDI+ defaults, so the aspect
            // ratio is not kept; the caller owns it and the input bitmap is neither changed nor
            // disposed.
            System.Drawing.Bitmap result = new System.Drawing.Bitmap(width, height);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(result);

            try
            {
                g.DrawImage(bitmap, 0, 0, width, height);
            }
            finally
            {
                // Disposing the Graphics in finally releases it even if DrawImage throws.
                if (g != null)
                    g.Dispose();
            }

            return result;
        }

        /// <summary>
        /// GIF 이미지에서 지정한 색상을 투명색으로 설정한다.
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="targetColor"></param>
        /// <returns></returns>
        public System.Drawing.Bitmap SetGifTransparentColor(System.Drawing.Bitmap bmp, System.Drawing.Color targetColor)
        {
            byte B = targetColor.B;
            byte G = targetColor.G;
            byte R = targetColor.R;

            MemoryStream ms = new MemoryStream(); ;

            // The image is re-encoded as GIF in memory, and that byte stream is parsed and copied
            // to o, with only the transparency fields of graphic control extensions changed.
            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Gif);

            MemoryStream o = new MemoryStream((int)ms.Length);
            int length = 0;
            byte[] pattern = new byte[256];
            byte colorCount = 0;
            bool colorFound = false;
            long Offset = ms.Seek(0, SeekOrigin.Begin);

            length = ms.Read(pattern, 0, 13);
            if (!(((pattern[0] == 'G') && (pattern[1] == 'I')) && (pattern[2] == 'F')))
                return null;  // not GIF file.

            o.Write(pattern, 0, 13);
            int ColorSize = 0;
            // Byte 10 of the 13-byte header holds the global color table flag (0x80) and its size
            // bits, giving 2^(bits + 1) entries; only a 256-entry table is scanned, any other size
            // gives 0 and no entry is matched.
            if ((pattern[10] & 0x80) > 0)
            {
                ColorSize = (1 << ((pattern[10] & 0x07) + 1)) == 256 ? 256 : 0;
            }
            // 256색 팔레트 읽기
            while (ColorSize-- != 0)
            {
                ms.Read(pattern, 0, 3);
                if ((pattern[0] == R) && (pattern[1] == G) && (pattern[2] == B))
                {
                    // ColorSize has already been decremented, so 255 - ColorSize is the index of
                    // the entry just read: 0 on the first pass, 255 on the last; when several
                    // entries match, the last one wins.
                    colorCount = (byte)(255 - ColorSize);
                    colorFound = true;
                }
                o.Write(pattern, 0, 3);
            }

            bool flag = false;

            // Each pass handles one extension block, which starts with 0x21; any other byte, such
            // as an image descriptor, is copied and ends the loop.
            while (true)
            {
                byte x = (byte)ms.Read(pattern, 0, 1);
                o.Write(pattern, 0, 1);
                if (pattern[0] != 0x21) break;

                // Graphic 제어 확장?
                byte b = (byte)ms.Read(pattern, 0, 1);
                o.Write(pattern, 0, 1);
                // Label 0xF9 marks a graphic control extension, the only block type whose contents
                // are changed.
                flag = pattern[0] == 0xf9;

                while (true)
                {
                    ms.Read(pattern, 0, 1);
                    o.Write(pattern, 0, 1);
                    // Sub-blocks are a length byte followed by that many bytes, and a zero length
                    // ends the extension; a short read means a truncated stream and returns null.
                    if (pattern[0] == 0)
                        break;
                    length = pattern[0];
                    if (ms.Read(pattern, 0, length) != length)
                        return null;

                    if (flag && colorFound)
                        if (length == 4)
                        {
                            // In the 4-byte graphic control block, bit 0 of the first byte
                            // switches transparency on and byte 3 holds the transparent palette
                            // index; a GIF without such a block gets no transparency.
                            pattern[0] |= (byte)(1 << 0);
                            pattern[3] = colorCount;
                        }
                    o.Write(pattern, 0, length);
                }
            }

            // The rest of the stream is copied one byte at a time until Read returns 0.
            while (length > 0)
            {
                length = ms.Read(pattern, 0, 1);
                o.Write(pattern, 0, 1);
            }

            ms.Close();
            o.Seek(0, SeekOrigin.Begin);

            // o is left open because GDI+ reads from it for the life of the returned bitmap.
            return new System.Drawing.Bitmap(o);
        }

        #endregion
        ///////////////////////////////////////////////////////////////////////////////////////////////
        #region HLS 색상

        /// <summary>
        /// HSL 값을 색상으로 변환한다.
        /// </summary>
        /// <param name="hls"></param>
        /// <returns></returns>
        public static System.Drawing.Color HslToColor(HslColor hls)
        {
            double R, G, B;
            // Zero lightness gives black and zero saturation gives a gray of the lightness value,
            // so hue is ignored in both cases.
            if (hls.Lightness == 0.0)
            {
                R = G = B = 0.0;
            }
            else if (hls.Saturation == 0.0)
            {
                R = G = B = hls.Lightness;
            }
            else
            {
                double tmp2;
                double[] tmpclr = new double[3];

                // tmp2 is the highest channel value and tmp1 = 2L - tmp2 the lowest; since
                // HslColor clamps every component to 0–1, both stay in 0–1, and so does every
                // channel.
                if (hls.Lightness <= 0.5) tmp2 = hls.Lightness * (1.0 + hls.Saturation);
                else tmp2 = hls.Lightness + hls.Saturation - (hls.Lightness * hls.Saturation);
                double tmp1 = 2 * hls.Lightness - tmp2;
                // Red, green and blue sample the hue a third of a turn apart and are wrapped back
                // into 0–1 before the piecewise ramp is applied.
                tmpclr[0] = hls.Hue + (double)(1.0 / 3.0);
                tmpclr[1] = hls.Hue;
                tmpclr[2] = hls.Hue - (double)(1.0 / 3.0);

                for (int i = 0; i < 3; i++)
                {
                    // Pure red, H 0, S 1, L 0.5 gives tmp2 1 and tmp1 0; red at 1/3 takes tmp2 =
                    // 1, green at 0 ramps to 0, and blue at 2/3 comes out at 0, so the result is
                    // (255, 0, 0).
                    if (tmpclr[i] < 0) tmpclr[i] += 1.0;
                    if (tmpclr[i] > 1) tmpclr[i] -= 1.0;
                    if ((6.0 * tmpclr[i]) < 1.0)
                        tmpclr[i] = tmp1 + (tmp2 - tmp1) * tmpclr[i] * 6.0;
                    else if ((2.0 * tmpclr[i]) < 1.0)
                        tmpclr[i] = tmp2;
                    else if ((3.0 * tmpclr[i]) < 2.0)
                        tmpclr[i] = (tmp1 + (tmp2 - tmp1) * ((2.0 / 3.0) - tmpclr[i]) * 6.0);
                    else tmpclr[i] = tmp1;
                }

                R = tmpclr[0];
                G = tmpclr[1];
                B = tmpclr[2];
            }

            // Channels are scaled to 0–255 and truncated, not rounded, and the three-argument
            // FromArgb makes the result fully opaque, so the alpha of the source color is lost.
            return System.Drawing.Color.FromArgb((int)(255 * R), (int)(255 * G), (int)(255 * B));
        }

        public HslColor ColorToHsl(System.Drawing.Color p)
        {
            HslColor hlsp = new HslColor();
            // GetHue returns degrees from 0 up to 360, scaled here to 0–1; GDI+ brightness and
            // saturation are already in 0–1.
            hlsp.Hue = ((double)p.GetHue()) / 360.0;
            hlsp.Lightness = p.GetBrightness();
            hlsp.Saturation = p.GetSaturation();

            return hlsp;
        }

        /// <summary>
        /// 명도를 설정한다.
        /// </summary>
        /// <param name="sourceColor"></param>
        /// <param name="newLuminanceFactor"></param>
        /// <returns></returns>
        public System.Drawing.Color SetLightness(System.Drawing.Color sourceColor, double newLuminanceFactor)
        {
            HslColor hlsp = new HslColor();
            hlsp = ColorToHsl(sourceColor);
            // The new value is clamped to 0–1 by HslColor; 1 gives white and 0 gives black
            // whatever the hue.
            hlsp.Lightness = newLuminanceFactor;

            return HslToColor(hlsp);
        }

        /// <summary>
        /// 명도에 배율을 곱한다.
        /// </summary>
        /// <param name="sourceColor"></param>
        /// <param name="newLuminanceFactor"></param>
        /// <returns></returns>
        public System.Drawing.Color ScaleLightness(System.Drawing.Color sourceColor, double newLuminanceFactor)
        {
            HslColor hlsp = new HslColor();
            hlsp = ColorToHsl(sourceColor);
            // The product is clamped, so lightness 0.6 scaled by 2 becomes 1.0, which gives white.
            hlsp.Lightness *= newLuminanceFactor;

            return HslToColor(hlsp);
        }

        /// <summary>
        /// 색조를 설정한다.
        /// </summary>
        /// <param name="sourceColor"></param>
        /// <param name="newLuminanceFactor"></param>
        /// <returns></returns>
        public System.Drawing.Color SetHue(System.Drawing.Color sourceColor, double newLuminanceFactor)
        {
            HslColor hlsp = new HslColor();
            hlsp = ColorToHsl(sourceColor);
            // Despite the parameter name, the value is a hue on the 0–1 scale, where 0 and 1 are
            // both red.
            hlsp.Hue = newLuminanceFactor;
            return HslToColor(hlsp);
        }

        /// <summary>
        /// 색조에 배율을 곱한다.
        /// </summary>
        /// <param name="sourceColor"></param>
        /// <param name="newLuminanceFactor"></param>
        /// <returns></returns>
        public System.Drawing.Color ScaleHue(System.Drawing.Color sourceColor, double newLuminanceFactor)
        {
            HslColor hlsp = new HslColor();
            hlsp = ColorToHsl(sourceColor);

            // Scaling does not wrap around the hue circle: hue 0.8 times 1.5 is clamped to 1.0
            // instead of wrapping to 0.2.
            hlsp.Hue *= newLuminanceFactor;

            return HslToColor(hlsp);
        }

        /// <summary>
        /// 채도를 설정한다.
        /// </summary>
        /// <param name="sourceColor"></param>
        /// <param name="newLuminanceFactor"></param>
        /// <returns></returns>
        public System.Drawing.Color SetSaturation(System.Drawing.Color sourceColor, double newLuminanceFactor)
        {
            HslColor hlsp = new HslColor();
            hlsp = ColorToHsl(sourceColor);
            // Saturation 0 turns the color into a gray of its own lightness; values above 1 are
            // clamped.
            hlsp.Saturation = newLuminanceFactor;

            return HslToColor(hlsp);
        }

        /// <summary>
        /// 채도에 배율을 곱한다.
        /// </summary>
        /// <param name="sourceColor"></param>
        /// <param name="newLuminanceFactor"></param>
        /// <returns></returns>
        public System.Drawing.Color ScaleSaturation(System.Drawing.Color sourceColor, double newLuminanceFactor)
        {
            HslColor hlsp = new HslColor();
            hlsp = ColorToHsl(sourceColor);

            // A factor below 1 fades the color toward gray and a factor above 1 strengthens it
            // until it is clamped at 1.
            hlsp.Saturation *= newLuminanceFactor;

            return HslToColor(hlsp);
        }

        /// <summary>
        /// HSL 색상 값 (각 값은 0 ~ 1 범위)
        /// </summary>
        public class HslColor
        {
            private double hue;
            private double saturation;
            private double lightness;

            /// <summary>
            /// A new instance is all zeros, which HslToColor turns into black.
            /// </summary>
            public HslColor()
            {
                hue = 0.0;
                saturation = 0.0;
                lightness = 0.0;
            }

            public double Hue
            {
                get { return hue; }
                set
                {
                    hue = value;
                    // Each setter clamps to 0–1, so out-of-range results of scaling are cut at the
                    // edges rather than wrapped or rejected.
                    hue = hue > 1.0 ? 1.0 : (hue < 0.0 ? 0.0 : hue);
                }
            }

            public double Saturation
            {
                get { return saturation; }
                set
                {
                    saturation = value;
                    saturation = saturation > 1.0 ? 1.0 : (saturation < 0.0 ? 0.0 : saturation);
                }
            }

            public double Lightness
            {
                get { return lightness; }
                set
                {
                    lightness = value;
                    lightness = lightness > 1.0 ? 1.0 : (lightness < 0.0 ? 0.0 : lightness);
                }
            }
        }

        #endregion
    }
}
