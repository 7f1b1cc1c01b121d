using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Dravator.Tests
{
    /// Models and images that the tests make; the native stand-ins load from the current directory.
    internal static class TestData
    {
        static TestData()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }

        public static string Model(string type, params string[] categories)
        {
            string path = Path.Combine(Path.GetTempPath(), "dravator-" + Guid.NewGuid().ToString("N") + ".ditox");
            File.WriteAllText(path, $"type={type}\nproject=TestProject\ntask=TestTask\nversion=2.1\nmode=Fast\n"
                + string.Concat(Array.ConvertAll(categories, c => "category=" + c + "\n")));
            return path;
        }

        /// A 24 bpp image filled with one colour, with rectangles of other colours.
        public static Bitmap Image(int width, int height, Color fill, params (Rectangle rect, Color color)[] parts)
        {
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(fill);
                foreach (var part in parts)
                {
                    using (var brush = new SolidBrush(part.color)) { g.FillRectangle(brush, part.rect); }
                }
            }
            return bitmap;
        }
    }
}
