/*
 * Renders each page of an XPS document to its own image file, in the chosen format and at a size
 * set by the quality level. The page count is reported once through TotalUpdate. After each page
 * is written, ProgressUpdate gets the number of pages saved so far, and then StopConversion is
 * asked whether to stop. The document is closed in a finally block whether the loop finishes, is
 * cancelled or throws.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Xps.Packaging;
using System.Windows.Xps;

using System.Windows.Media.Imaging;

using System.ComponentModel;


namespace EldeZa
{
    public class XpsConverter
    {
        /// <summary>
        /// The count goes in the ProgressPercentage field, so it is a page count, not a percentage.
        /// TotalUpdate uses that field the same way for the total.
        /// </summary>
        public ProgressChangedEventHandler ProgressUpdate;
        public ProgressChangedEventHandler TotalUpdate;
        /// <summary>
        /// A handler sets Cancel to true to stop after the current page; files already written are
        /// left in place.
        /// </summary>
        public CancelEventHandler StopConversion;

        public void SaveXpsPageToBitmap(string xpsFileName, string imageFolder, ImageFormat imageFormat, ImageQuality imageQuality)
        {
            XpsDocument doc = new XpsDocument(xpsFileName, FileAccess.Read);

            int i = 0;

            String fn = "";
            String file = Path.GetFileNameWithoutExtension(xpsFileName);
            // Starts as .jpg so the extension matches the JPEG encoder used as the fallback in the
            // loop.
            string ext = ".jpg";
            if (imageFormat == ImageFormat.Jpeg)
            {
                ext = ".jpg";
            }
            else if (imageFormat == ImageFormat.Png)
            {
                ext = ".png";
            }
            else if (imageFormat == ImageFormat.Gif)
            {
                ext = ".gif";
            }
            // The scale factor is 0.5 for Low, 2 for Good and 3 for Super; Normal leaves it at 1.
            double f = 1.0;

            switch (imageQuality)
            {
                case ImageQuality.Low:
                    f /= 2;
                    break;
                case ImageQuality.Good:
                    f *= 2;
                    break;
                case ImageQuality.Super:
                    f *= 3;
                    break;
            }

            try
            {
                FixedDocumentSequence fds = doc.GetFixedDocumentSequence();
                int n = fds.DocumentPaginator.PageCount;
                if (TotalUpdate != null)
                {
                    TotalUpdate(this, new ProgressChangedEventArgs(n, null));
                }

                for (int pageNumber = 0; pageNumber < n; pageNumber++)
                {
                    DocumentPage pageDocument = fds.DocumentPaginator.GetPage(pageNumber);
                    // Page sizes are in 1/96-inch units, and the DPI is scaled by the same factor
                    // so the page fills the bitmap. For example, an 816x1056 page at Good gives
                    // 1632x2112 pixels at 192 DPI; fractional sizes are truncated by the cast.
                    RenderTargetBitmap bmp = new RenderTargetBitmap((int)(pageDocument.Size.Width * f), (int)(pageDocument.Size.Height * f), 96 * f, 96 * f, System.Windows.Media.PixelFormats.Pbgra32);
                    bmp.Render(pageDocument.Visual);

                    BitmapFrame frame = BitmapFrame.Create(bmp);
                    frame.Freeze();

                    BitmapEncoder encoder = null;

                    if (imageFormat == ImageFormat.Jpeg)
                    {
                        encoder = new JpegBitmapEncoder();
                    }
                    else if (imageFormat == ImageFormat.Png)
                    {
                        encoder = new PngBitmapEncoder();
                    }
                    else if (imageFormat == ImageFormat.Gif)
                    {
                        encoder = new GifBitmapEncoder();
                    }
                    else
                    {
                        encoder = new JpegBitmapEncoder();
                    }

                    encoder.Frames.Add(frame);

                    // i starts at 0, so the first page of report.xps becomes report_0000 with the
                    // extension; D4 pads to four digits and longer numbers simply grow.
                    fn = file + String.Format("_{0:D4}", i) + ext;
                    fn = Path.Combine(imageFolder, fn);

                    // FileMode.Create overwrites any existing file with the same name.
                    using (FileStream fs = new FileStream(fn, FileMode.Create, FileAccess.Write))
                    {
                        encoder.Save(fs);
                    }

                    encoder.Frames.Remove(frame);
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    i++;

                    if (ProgressUpdate != null)
                    {
                        ProgressUpdate(this, new ProgressChangedEventArgs(i, null));
                    }

                    if (StopConversion != null)
                    {
                        CancelEventArgs args = new CancelEventArgs();
                        StopConversion(this, args);
                        if (args.Cancel)
                        {
                            // Returning here still runs the finally block, so the document is
                            // closed.
                            return;
                        }
                    }
                }
            }
            finally
            {
                doc.Close();
            }
        }

    }

    public enum ImageFormat
    {
        Jpeg,
        Png,
        Gif
    }
    public enum ImageQuality
    {
        Low,
        Normal,
        Good,
        Super
    }

}
