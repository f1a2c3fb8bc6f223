// Stand-in for the host's PDF writer (Rhino.FileIO.FilePdf), handing on to the served PdfSharpCore package.
// Coordinates are PDF ones: origin at the lower-left page corner, y up, in dots of the page's dpi.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using Rhino.DocObjects;
using Font = Rhino.DocObjects.Font;

namespace Rhino.FileIO
{
    public class FilePdf
    {
        readonly PdfDocument _doc = new PdfDocument();
        readonly List<double> _scale = new List<double>();

        public static FilePdf Create() { return new FilePdf(); }

        public int AddPage(int widthInDots, int heightInDots, int dotsPerInch)
        {
            double s = 72.0 / (dotsPerInch > 0 ? dotsPerInch : 72);
            var page = _doc.AddPage();
            page.Width = widthInDots * s;
            page.Height = heightInDots * s;
            _scale.Add(s);
            return _doc.PageCount;
        }

        void Draw(int pageNumber, System.Action<XGraphics, double, double> draw)
        {
            var page = _doc.Pages[pageNumber - 1];
            using (var g = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append))
                draw(g, _scale[pageNumber - 1], page.Height.Point);
        }

        static XColor ToX(Color c) { return XColor.FromArgb(c.A, c.R, c.G, c.B); }

        /// <summary>
        /// In this stub strokeColor and strokeWidth are never used, so text is only filled and gets
        /// no outline, while the host's FilePdf also strokes the text with them.
        /// </summary>
        public void DrawText(int pageNumber, string text, double x, double y, float heightPoints, Font font, Color fillColor, Color strokeColor, float strokeWidth, float angleDegrees, TextHorizontalAlignment horizontalAlignment, TextVerticalAlignment verticalAlignment)
        {
            if (string.IsNullOrEmpty(text)) return;
            Draw(pageNumber, (g, s, h) =>
            {
                var style = (font != null && font.Bold ? XFontStyle.Bold : XFontStyle.Regular) | (font != null && font.Italic ? XFontStyle.Italic : XFontStyle.Regular);
                var xfont = new XFont(font?.FamilyName ?? "Arial", heightPoints, style);
                var format = new XStringFormat
                {
                    Alignment = horizontalAlignment == TextHorizontalAlignment.Center ? XStringAlignment.Center : horizontalAlignment == TextHorizontalAlignment.Right ? XStringAlignment.Far : XStringAlignment.Near,
                    LineAlignment = verticalAlignment == TextVerticalAlignment.Top ? XLineAlignment.Near : verticalAlignment == TextVerticalAlignment.Bottom || verticalAlignment == TextVerticalAlignment.BottomOfBoundingBox ? XLineAlignment.Far : XLineAlignment.Center,
                };
                var at = new XPoint(x * s, h - y * s);
                if (angleDegrees != 0) g.RotateAtTransform(-angleDegrees, at);
                g.DrawString(text, xfont, new XSolidBrush(ToX(fillColor)), at, format);
            });
        }

        public void DrawLine(int pageNumber, PointF from, PointF to, Color strokeColor, float strokeWidth)
        {
            Draw(pageNumber, (g, s, h) => g.DrawLine(new XPen(ToX(strokeColor), strokeWidth), from.X * s, h - from.Y * s, to.X * s, h - to.Y * s));
        }

        // (left, bottom) is the lower-left corner of the picture.
        public void DrawBitmap(int pageNumber, Bitmap bitmap, float left, float bottom, float width, float height, float rotationInDegrees)
        {
            var ms = new MemoryStream();
            bitmap.Save(ms, ImageFormat.Png);
            var bytes = ms.ToArray();
            Draw(pageNumber, (g, s, h) =>
            {
                var image = XImage.FromStream(() => new MemoryStream(bytes));
                var rect = new XRect(left * s, h - (bottom + height) * s, width * s, height * s);
                if (rotationInDegrees != 0) g.RotateAtTransform(-rotationInDegrees, rect.Center);
                g.DrawImage(image, rect);
            });
        }

        public void Write(string filename) { _doc.Save(filename); }
    }
}
