/*
 * Converts System.Drawing system icons into WPF image sources. Each getter saves the icon as PNG
 * into a memory stream, decodes it with a PngBitmapDecoder, and returns the first frame. Every
 * read builds a new stream and image, so callers that need the image repeatedly should keep the
 * result.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;


namespace btmsrvview
{
    public class WindowsIconContainer
    {
        /// <summary>
        /// Conversion of System.Drawing.SystemIcons.Error icon in System.Windows.Media.ImageSource specifique resource
        /// </summary>
        public static ImageSource IconError
        {
            get
            {
                System.IO.MemoryStream imgStream = new System.IO.MemoryStream();

                // The GDI bitmap is disposed once its PNG bytes are in the stream; the stream
                // itself is left to the decoder.
                using (System.Drawing.Bitmap iconBitmap = System.Drawing.SystemIcons.Error.ToBitmap())
                {
                    iconBitmap.Save(imgStream, ImageFormat.Png);
                }
                PngBitmapDecoder decoder = new System.Windows.Media.Imaging.PngBitmapDecoder(imgStream, System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.Default);

                return decoder.Frames[0];
            }
        }

        /// <summary>
        /// Conversion of System.Drawing.SystemIcons.Information icon in System.Windows.Media.ImageSource specifique resource
        /// </summary>
        public static ImageSource IconInformation
        {
            get
            {
                System.IO.MemoryStream imgStream = new System.IO.MemoryStream();

                // The information image is taken from the Asterisk system icon, so it matches
                // whatever that icon looks like on the running system.
                using (System.Drawing.Bitmap iconBitmap = System.Drawing.SystemIcons.Asterisk.ToBitmap())
                {
                    iconBitmap.Save(imgStream, ImageFormat.Png);
                }
                PngBitmapDecoder decoder = new System.Windows.Media.Imaging.PngBitmapDecoder(imgStream, System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.Default);

                return decoder.Frames[0];
            }
        }
    }
}
