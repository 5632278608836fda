/*
 * Static pass-through that hands settings and text to SmQRc.QRCode, and can also write the
 * returned bitmap to a file path.
 */
using System;
using System.Drawing;

namespace LorlaNor {
    public class QRCode {
        public static void SetData(string level, Color darkColor, Color lightColor, Bitmap icon, int iSize, int cSize, int pad) {
            SmQRc.QRCode.SetData(level, darkColor, lightColor, icon, iSize, cSize, pad);
        }

        public static Bitmap Create(string text) {

          return   SmQRc.QRCode.Create(text);
        }

        public static void Save(string text,string path) {
            // Any exception from Create or Bitmap.Save is caught and dropped, so the caller gets
            // no sign that the file was not written.
            try {
                Bitmap bitmap = Create(text);
                bitmap.Save(path);
            }
            catch (Exception) {
            }
        }
    }
}
