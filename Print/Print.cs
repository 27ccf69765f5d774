/*
 * Renders a WPF element into a bitmap, encodes it as PNG in memory, reloads it as an image and
 * prints it through the standard print dialog. ToPrint calls RenderToBitmap first, and the PNG
 * round trip yields a BitmapImage whose pixel size sets the printed proportions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Ink;

namespace Print
{
    public class Print
    {

        //印刷メソッド(Print)
        public void ToPrint(FrameworkElement element)
        {
            BitmapSource bitmapSource = RenderToBitmap(element);
            var pngEncoder = new PngBitmapEncoder();
            pngEncoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            var bitmapImage = new BitmapImage();
            var tempStream = new MemoryStream();
            pngEncoder.Save(tempStream);
            // The image is read from the start of the stream, not from where the encoder ended.
            tempStream.Position = 0;

            //Set image
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = tempStream;
            bitmapImage.EndInit();

            //Print
            PrintDialog printDialog = new PrintDialog();
            // ShowDialog returns a nullable bool, so a cancelled or closed dialog skips printing.
            if (printDialog.ShowDialog() == true)
            {
                DrawingVisual printingVisual = new DrawingVisual();
                DrawingContext printingContext = printingVisual.RenderOpen();
                const int areaWidth = 700; //Area width of output place (プリントする領域の個々に指定した値の幅で出力される。)
                // Height keeps the image's aspect ratio at a fixed 700-unit width. For example, a
                // 1000×500 image prints 350 units high, offset 50 units from the page's top-left
                // corner.
                printingContext.DrawImage(bitmapImage, new Rect(new Point(50.0, 50.0), new Size(areaWidth, bitmapImage.Height / bitmapImage.Width * areaWidth)));
                printingContext.Close();
                printDialog.PrintVisual(printingVisual, "curve");
                tempStream.Dispose();
            }
        }

        //Convert to bitmap
        public BitmapSource RenderToBitmap(FrameworkElement target)
        {
            int width = (int)target.Width;
            int height = (int)target.Height;
            var bounds = VisualTreeHelper.GetDescendantBounds(target);
            // At 96 DPI one pixel equals one device-independent unit, so the bitmap matches the
            // element's Width and Height.
            var renderBitmap = new RenderTargetBitmap(
             width, height, 96.0, 96.0, PixelFormats.Pbgra32);
            var drawingVisual = new DrawingVisual();
            using (var drawingContext = drawingVisual.RenderOpen())
            {
                var visualBrush = new VisualBrush(target);
                // The brush paints the element's content into a rectangle the size of its
                // descendant bounds. Anything beyond the bitmap's Width and Height is cut off.
                drawingContext.DrawRectangle(visualBrush, null,
                 new Rect(new System.Windows.Point(), bounds.Size));
            }
            renderBitmap.Render(drawingVisual);
            return renderBitmap;
        }
    }
}
