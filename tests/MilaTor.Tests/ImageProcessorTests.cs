/*
 * Checks that ImageProcessor.CutForCustom writes a JPEG of the expected size from a blank PNG,
 * given either by path or by stream.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Ixnenor.NORMELOR.MilaTor;
using Xunit;

namespace MilaTor.Tests
{
    public class ImageProcessorTests
    {
        static string Picture(int width, int height)
        {
            // The size is part of the file name, so each size reuses one temporary file.
            string file = Path.Combine(Path.GetTempPath(), "milatorcut" + width + "x" + height + ".png");
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                bitmap.Save(file, ImageFormat.Png);
            }
            return file;
        }

        static void AssertJpeg(string file, int width, int height)
        {
            using (Image image = Image.FromFile(file))
            {
                Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
                Assert.Equal(new Size(width, height), image.Size);
            }
        }

        [Fact]
        public void CutsOrScalesAPictureToAJpeg()
        {
            string picture = Picture(1000, 500);
            string cut = Path.Combine(Path.GetTempPath(), "milatorcut.jpg");
            ImageProcessor.CutForCustom(picture, cut, 100, 100, 80);
            AssertJpeg(cut, 100, 100);
            // Cutting again onto the target file, which now exists, must give the same result.
            ImageProcessor.CutForCustom(picture, cut, 100, 100, 80);
            AssertJpeg(cut, 100, 100);

            ImageProcessor.CutForCustom(picture, cut, 200, 100, 80);
            AssertJpeg(cut, 200, 100);

            using (Stream small = File.OpenRead(Picture(60, 40)))
            {
                ImageProcessor.CutForCustom(small, cut, 100, 100, 80);
            }
            // The 60x40 picture already fits inside 100x100, and the test expects it to keep its
            // size rather than be scaled up.
            AssertJpeg(cut, 60, 40);
        }
    }
}
