/*
 * Scales an image to an exact width and height and saves it as JPEG. A source that already fits
 * within the bounds is re-saved at its own size; a source with the target's aspect ratio is scaled
 * straight into a white-cleared target bitmap. Otherwise the longer side is centre-cropped to the
 * target ratio in a first bitmap, which is then scaled into the target bitmap and saved with the
 * given quality. The file overload only opens a stream and passes it to the stream overload.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Text;

namespace Ixnenor.NORMELOR.MilaTor
{
    public class ImageProcessor
    {
        /// <summary>
        ///截图或缩放图片,用于自定义系统截取条码大图
        /// </summary>
        /// <param name="fromFile">图片文件</param>
        /// <param name="fileSaveUrl">保存图片路径</param>
        /// <param name="maxWidth">转换auto:自动获取width，可以保留原图最大宽度</param>
        /// <param name="maxHeight">转换auto:自动获取height，可以保留原图最大高度</param>
        /// <param name="quality">图片质量</param>
        public static void CutForCustom(string fromFile, string fileSaveUrl, int maxWidth, int maxHeight, int quality)
        {
            // FileMode.Open throws if the file does not exist; the stream stays open until the
            // inner call returns, since the image is read from it.
            using (System.IO.FileStream fs = new System.IO.FileStream(fromFile, System.IO.FileMode.Open))
            {
                CutForCustom(fs, fileSaveUrl, maxWidth, maxHeight, quality);
            }
        }

        public static void CutForCustom(System.IO.Stream fromFile, string fileSaveUrl, int maxWidth, int maxHeight, int quality)
        {
            // The second argument turns on use of the image's embedded color management data.
            using (System.Drawing.Image initImage = System.Drawing.Image.FromStream(fromFile, true))//Form Image(original artwork)
            {
                // Both sides within bounds, e.g. 300x200 with bounds 400x400: saved at its own
                // size, and the quality argument is not applied on this path.
                if (initImage.Width <= maxWidth && initImage.Height <= maxHeight)
                {
                    initImage.Save(fileSaveUrl, System.Drawing.Imaging.ImageFormat.Jpeg);//original artwork is smallen, no need to do cut
                    return;
                }

                // Ratios are compared by exact double equality; 800x600 and 400x300 both give 4/3
                // and take the direct-scale branch.
                double
                    new_size = (double)maxWidth / (double)maxHeight,
                    ini_size = (double)initImage.Width / (double)initImage.Height;
                if (new_size == ini_size)//new_size equals ini_size
                {
                    // Saved with default JPEG settings, not with the quality argument.
                    Image newImage = new Bitmap(maxWidth, maxHeight);
                    Graphics g = Graphics.FromImage(newImage);
                    g.InterpolationMode = InterpolationMode.High;
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.Clear(Color.White);
                    g.DrawImage(initImage, new System.Drawing.Rectangle(0, 0, maxWidth, maxHeight), new System.Drawing.Rectangle(0, 0, initImage.Width, initImage.Height), GraphicsUnit.Pixel);
                    newImage.Save(fileSaveUrl, ImageFormat.Jpeg);
                    g.Dispose();
                    newImage.Dispose();
                }
                else
                {
                    Image cutImage = null;
                    Graphics g = null;
                    System.Drawing.Rectangle oriRect = new System.Drawing.Rectangle(0, 0, 0, 0);
                    System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(0, 0, 0, 0);
                    // Target ratio wider than the source: keep the full width and crop the height.
                    // Example: source 1000x1000, target 400x200 (ratio 2) gives a 1000x500 cut
                    // taken from Y = 250.
                    if (new_size > ini_size)
                    {
                        cutImage = new Bitmap(initImage.Width, (int)Math.Floor(initImage.Width / new_size));
                        g = Graphics.FromImage(cutImage);
                        oriRect.X = 0;
                        oriRect.Y = (int)Math.Floor((initImage.Height - initImage.Width / new_size) / 2);
                        oriRect.Width = initImage.Width;
                        oriRect.Height = (int)Math.Floor(initImage.Width / new_size);

                        destRect.X = 0;
                        destRect.Y = 0;
                        destRect.Width = initImage.Width;
                        destRect.Height = (int)Math.Floor(initImage.Width / new_size);
                    }
                    else
                    {
                        // Target ratio narrower than the source: keep the full height and crop the
                        // width. Example: source 1000x500, target 300x300 (ratio 1) gives a
                        // 500x500 cut taken from X = 250.
                        cutImage = new Bitmap((int)Math.Floor(initImage.Height * new_size), initImage.Height);
                        g = Graphics.FromImage(cutImage);
                        oriRect.X = (int)Math.Floor((initImage.Width - initImage.Height * new_size) / 2);
                        oriRect.Y = 0;
                        oriRect.Width = (int)Math.Floor(initImage.Height * new_size);
                        oriRect.Height = initImage.Height;

                        destRect.X = 0;
                        destRect.Y = 0;
                        destRect.Width = (int)Math.Floor(initImage.Height * new_size);
                        destRect.Height = initImage.Height;
                    }
                    //init g
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    //cut artwork
                    g.DrawImage(initImage, destRect, oriRect, GraphicsUnit.Pixel);
                    //init zoomImage
                    Image zoomImage = new Bitmap(maxWidth, maxHeight);
                    Graphics graphic = Graphics.FromImage(zoomImage);
                    graphic.InterpolationMode = InterpolationMode.High;
                    graphic.SmoothingMode = SmoothingMode.HighQuality;
                    graphic.Clear(Color.White);
                    //zoom image
                    graphic.DrawImage(cutImage, new System.Drawing.Rectangle(0, 0, maxWidth, maxHeight), new System.Drawing.Rectangle(0, 0, cutImage.Width, cutImage.Height), GraphicsUnit.Pixel);

                    ImageCodecInfo[] codecInfos = ImageCodecInfo.GetImageEncoders();
                    ImageCodecInfo iciinfo = null;
                    // The JPEG encoder, as in the other branches; if none matches, iciinfo stays null.
                    foreach (ImageCodecInfo info in codecInfos)
                    {
                        if (info.MimeType == "image/jpeg")
                        {
                            iciinfo = info;
                        }
                    }
                    EncoderParameters parmts = new EncoderParameters(1);
                    // Quality goes in as a long, the type the Quality encoder parameter takes;
                    // JPEG quality is on a 0 to 100 scale.
                    parmts.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);

                    zoomImage.Save(fileSaveUrl, iciinfo, parmts);
                    graphic.Dispose();
                    zoomImage.Dispose();
                    g.Dispose();
                    cutImage.Dispose();
                }
            }
        }
    }
}
