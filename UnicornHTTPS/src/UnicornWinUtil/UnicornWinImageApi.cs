/*
 * Turns the icon associated with a file into a WPF image source. The icon is extracted on the
 * calling thread, but the bitmap is built inside the application dispatcher's Invoke, so it is
 * created on the UI thread. Any error is written to the console and yields null.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace UnicornWinUtil
{
    public static class UnicornWinImageApi
    {
        public static ImageSource GetIconImageFromFile(string filePath)
        {
            System.Drawing.Icon icon = null;
            BitmapSource result = null;
            try
            {
                icon = System.Drawing.Icon.ExtractAssociatedIcon(filePath);

                System.Windows.Application.Current.Dispatcher.Invoke(() => {
                    // The rectangle spans the whole icon, so the full image is copied.
                    result = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, new System.Windows.Int32Rect(0, 0, icon.Width, icon.Height), BitmapSizeOptions.FromEmptyOptions());
                });                               
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
            finally
            {
                // The bitmap is a copy, so the icon and its handle can go.
                icon?.Dispose();
            }

            return result;
        }

    }
}
