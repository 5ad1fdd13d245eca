/*
 * Traces a Part into a polyline by stepping its rotation one unit per drawn point, then caches
 * that polyline as a transparent bitmap plus the offset where the bitmap belongs. Render builds
 * the points, CreateSaved draws them once, and FadePoint lowers the alpha of the cached image.
 * FadePoint does nothing until CreateSaved has run. ResetSaved disposes the bitmap so the next
 * CreateSaved redraws it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace SpiroSaver
{
    class RenderedPart
    {
        public PointF[] Points;

        public Part From;

        public Bitmap Image;
        public Point Offset;

        public void ResetSaved()
        {
            if (Image != null)
            {
                Image.Dispose();
                Image = null;
            }
        }
        public void CreateSaved()
        {
            if (Image == null)
            {
                float minX = int.MaxValue;
                float minY = int.MaxValue;

                float maxX = 0;
                float maxY = 0;

                foreach (PointF point in Points)
                {
                    minX = Math.Min(point.X, minX);
                    minY = Math.Min(point.Y, minY);

                    maxX = Math.Max(point.X, maxX);
                    maxY = Math.Max(point.Y, maxY);
                }

                // A 10-pixel margin keeps the pen width and anti-aliasing inside the bitmap. For
                // example, x values from 15.7 to 80.2 become 5 and 90 after truncation, giving a
                // width of 85.
                minX -= 10;
                minY -= 10;
                maxX += 10;
                maxY += 10;

                minX = (int)minX;
                minY = (int)minY;
                maxX = (int)maxX;
                maxY = (int)maxY;

                Offset = new Point((int)minX, (int)minY);

                Image = new Bitmap((int)(maxX - minX), (int)(maxY - minY), PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(Image))
                {
                    g.SmoothingMode = SmoothingMode.HighQuality;

                    g.Clear(Color.Transparent);

                    // Shifts drawing so (minX, minY) lands at the bitmap's top-left corner. Offset
                    // holds that shift so the image can be placed back in scene coordinates.
                    g.TranslateTransform(-minX, -minY);
                    using(Pen pen = new Pen(Color.FromArgb(From.Alpha, From.Color), From.Width))
                        g.DrawLines(pen, Points);
                }
            }
        }

        public void FadePoint()
        {
            if (Image != null)
            {
                BitmapData data = Image.LockBits(new Rectangle(0, 0, Image.Width, Image.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

                // Stride counts bytes per row, including padding, so dividing by 4 gives one int
                // per ARGB pixel over the full locked block.
                int[] buffer = new int[(data.Stride / 4) * data.Height];

                Marshal.Copy(data.Scan0, buffer, 0, buffer.Length);

                for (int i = 0; i < buffer.Length; i++)
                {
                    // Fully transparent pixels are left alone. Any other pixel loses one alpha
                    // step while the RGB bits under the 16777215 mask stay the same, so 255 calls
                    // clear an opaque pixel.
                    if ((buffer[i] >> 24) != 0)
                        buffer[i] = ((buffer[i] >> 24) - 1) << 24 | (buffer[i] & 16777215);
                }

                Marshal.Copy(buffer, 0, data.Scan0, buffer.Length);

                Image.UnlockBits(data);
            }
        }

        public static RenderedPart Render(Part part)
        {
            LinkedList<PointF> points = new LinkedList<PointF>();
            // Resetting the angles first makes every trace start from the same state. Each later
            // Rotate(1.0) advances one step per point.
            part.ResetAngles();

            for (int i = 0; i < part.Drawn; i++)
            {
                points.AddLast(part.CalcPoint(part.Location));
                part.Rotate(1.0);
            }

            RenderedPart render = new RenderedPart();
            render.Points = new PointF[points.Count];
            render.From = part;

            int j = 0;
            foreach (PointF point in points)
            {
                render.Points[j] = point;
                j++;
            }

            return render;
        }

        public static PointF LastPoint(Part part)
        {
            LinkedList<PointF> points = new LinkedList<PointF>();
            part.ResetAngles();
            
            for (int i = 0; i < part.Drawn; i++)
            {
                points.AddLast(part.CalcPoint(part.Location));
                part.Rotate(1.0);
            }

            // When Drawn is 0 the list is empty, Last is null, and reading Value throws.
            return points.Last.Value;
        }
    }
}
