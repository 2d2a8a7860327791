/*
 * Stretches an image to a given width and height, without keeping its aspect ratio, into a new
 * bitmap drawn with high-quality settings.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Utils
{
   public class ImageUtils
   {
      public static Image ResizeImage(Image image, int width, int height)
      {
         Rectangle destRect = new Rectangle(0, 0, width, height);
         // The caller owns the returned bitmap and must dispose it; the source image is left
         // unchanged.
         Bitmap destImage = new Bitmap(width, height);

         destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

         using (Graphics graphics = Graphics.FromImage(destImage))
         {
            // SourceCopy writes source pixels over the destination instead of blending them.
            graphics.CompositingMode = CompositingMode.SourceCopy;
            graphics.CompositingQuality = CompositingQuality.HighQuality;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

            using (ImageAttributes wrapMode = new ImageAttributes())
            {
               // TileFlipXY mirrors the image past its edges, so bicubic sampling does not pull in
               // a transparent border and leave a faint rim.
               wrapMode.SetWrapMode(WrapMode.TileFlipXY);
               graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
            }
         }

         return destImage;
      }
   }
}
