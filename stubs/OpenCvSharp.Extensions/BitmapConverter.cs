// Stand-in for OpenCvSharp's Bitmap helpers, not the real package: only ToMat, handing on to
// OpenCvSharp4's Mat.
using System.Drawing;
using System.Drawing.Imaging;

namespace OpenCvSharp.Extensions
{
    public static class BitmapConverter
    {
        /// A copy of the bitmap's pixels: 8 bpp gives CV_8UC1, 24 bpp CV_8UC3 (BGR) and 32 bpp
        /// CV_8UC4 (BGRA).
        public static Mat ToMat(Bitmap bitmap)
        {
            MatType type;
            switch (bitmap.PixelFormat)
            {
                case PixelFormat.Format8bppIndexed: type = MatType.CV_8UC1; break;
                case PixelFormat.Format24bppRgb: type = MatType.CV_8UC3; break;
                default: type = MatType.CV_8UC4; break;
            }
            PixelFormat format = type == MatType.CV_8UC4 ? PixelFormat.Format32bppArgb : bitmap.PixelFormat;
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, format);
            try
            {
                using (Mat wrap = Mat.FromPixelData(bitmap.Height, bitmap.Width, type, data.Scan0, data.Stride))
                {
                    return wrap.Clone();
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }
    }
}
