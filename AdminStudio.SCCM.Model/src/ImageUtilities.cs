using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace AdminStudio.Util
{
    /// <summary>
    /// Turns GDI+ images into WPF image sources.
    /// </summary>
    public static class ImageUtilities
    {
        /// <summary>
        /// Encodes the bitmap as PNG and decodes it into a frozen BitmapImage, so the result keeps
        /// transparency, owns its pixels (the stream is closed) and can be shared across threads.
        /// </summary>
        public static BitmapImage ConvertBitmapToBitmapImage(Bitmap bitmap)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                stream.Position = 0;

                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
