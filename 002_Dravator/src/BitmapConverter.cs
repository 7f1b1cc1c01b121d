using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
#if AISVINO
using AisvImage = Dravator.AisvinoPredictor.AisvImage;
#else
using AisvImage = Dravator.Predictor.AisvImage;
#endif

namespace Dravator
{
    /// <summary>
    /// Channel order applied on the way from an AisvImage to a Bitmap.
    /// </summary>
    internal enum ColorConversionCodes
    {
        NONE,
        RGB2BGR,
        RGBA2BGRA,
    }

    /// <summary>
    /// Converts between System.Drawing bitmaps and AisvImage, whose rows are tightly packed and
    /// whose colour channels are in RGB(A) order. This source is compiled into both wrappers, each
    /// with its own AisvImage type.
    /// </summary>
    internal static class BitmapConverter
    {
        /// 8 bpp indexed gives 1 channel, 24 bpp gives 3 and 32 bpp gives 4; other formats are
        /// redrawn as 24 bpp first.
        public static AisvImage ToAisvImage(Bitmap bitmap)
        {
            int channel;
            switch (bitmap.PixelFormat)
            {
                case PixelFormat.Format8bppIndexed: channel = 1; break;
                case PixelFormat.Format24bppRgb: channel = 3; break;
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppRgb:
                case PixelFormat.Format32bppPArgb: channel = 4; break;
                default:
                    using (Bitmap rgb = bitmap.Clone(new Rectangle(0, 0, bitmap.Width, bitmap.Height), PixelFormat.Format24bppRgb))
                    {
                        return ToAisvImage(rgb);
                    }
            }
            AisvImage image = new AisvImage();
            image.Width = bitmap.Width;
            image.Height = bitmap.Height;
            image.Channel = channel;
            image.Data = new byte[bitmap.Width * bitmap.Height * channel];
            int row = bitmap.Width * channel;
            BitmapData bmpData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
            try
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    Marshal.Copy(bmpData.Scan0 + y * bmpData.Stride, image.Data, y * row, row);
                }
            }
            finally
            {
                bitmap.UnlockBits(bmpData);
            }
            if (channel > 1) SwapRedBlue(image.Data, channel);
            return image;
        }

        /// NONE makes an 8 bpp grey bitmap; RGB2BGR a 24 bpp one; RGBA2BGRA a 32 bpp one.
        public static Bitmap ToBitmap(AisvImage image, ColorConversionCodes code)
        {
            PixelFormat format = code == ColorConversionCodes.NONE ? PixelFormat.Format8bppIndexed
                : code == ColorConversionCodes.RGB2BGR ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb;
            int row = image.Width * image.Channel;
            byte[] data = (byte[])image.Data.Clone();
            if (code != ColorConversionCodes.NONE) SwapRedBlue(data, image.Channel);

            Bitmap bitmap = new Bitmap(image.Width, image.Height, format);
            if (code == ColorConversionCodes.NONE)
            {
                ColorPalette palette = bitmap.Palette;
                for (int i = 0; i < 256; i++) { palette.Entries[i] = Color.FromArgb(i, i, i); }
                bitmap.Palette = palette;
            }
            BitmapData bmpData = bitmap.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, format);
            try
            {
                for (int y = 0; y < image.Height; y++)
                {
                    Marshal.Copy(data, y * row, bmpData.Scan0 + y * bmpData.Stride, row);
                }
            }
            finally
            {
                bitmap.UnlockBits(bmpData);
            }
            return bitmap;
        }

        private static void SwapRedBlue(byte[] data, int channel)
        {
            for (int i = 0; i + 2 < data.Length; i += channel)
            {
                byte red = data[i];
                data[i] = data[i + 2];
                data[i + 2] = red;
            }
        }
    }
}
