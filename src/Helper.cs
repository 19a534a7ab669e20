/*
 * Converts an InteropBitmap into a standalone BitmapImage by encoding it as BMP into a memory
 * stream and decoding it back, and places a window in the lower-right corner of the desktop work
 * area.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.IO;

namespace Clippy
{
    public static class Helper
    {
        /// <summary>
        /// http://stackoverflow.com/questions/12158443/how-to-convert-icon-to-bitmapsource
        /// </summary>
        public static BitmapSource ToBitmapSource(InteropBitmap oInteropBitmap)
        {
            BmpBitmapEncoder oEncoder = new BmpBitmapEncoder();

            oEncoder.Frames.Add(BitmapFrame.Create(oInteropBitmap));
            MemoryStream oMemoryStream = new MemoryStream();
            oEncoder.Save(oMemoryStream);

            //to reset stream position to make sure the Bitmap will be read from its start
            oMemoryStream.Position = 0;
            BitmapImage oBitmapImage = new BitmapImage();

            oBitmapImage.BeginInit();

            oBitmapImage.StreamSource = oMemoryStream;
            oBitmapImage.EndInit();

            return oBitmapImage;
        }
    }

    public static class WindowExtension
    {
        public static void PositionWindowAtLowerRight(this System.Windows.Window @this)
        {
            PositionWindowAtLowerRight(@this, 3);
        }

        public static void PositionWindowAtLowerRight(this System.Windows.Window @this, double Margin)
        {
            // The window's bottom-right edge sits Margin units inside the work area's bottom-right
            // corner, so with bottom 1040, height 200 and margin 3, Top is 837; the window must
            // already be laid out, since ActualHeight and ActualWidth are zero before that.
            @this.Top = SystemParameters.WorkArea.Bottom - @this.ActualHeight - Margin;
            @this.Left = SystemParameters.WorkArea.Right - @this.ActualWidth - Margin;
        }
    }
}
