/*
 * Checks that figures from Part.CreateRandom start at the given point, close on themselves, move
 * the pen and stay inside their fixed ring, and that ColorHSL maps each hue sector onto the
 * expected RGB colour.
 */
using System;
using System.Drawing;
using DraviLia;
using SpiroSaver;
using Xunit;

public class RulesTests
{
    [Fact]
    public void FigureStartsAtEndClosesAfterToDrawAndStaysInsideItsRing()
    {
        // A fixed seed makes the fifty figures the same on every run.
        SpiroSaver.Program.Random = new Random(5);
        for (int i = 0; i < 50; i++)
        {
            Part part = Part.CreateRandom(new Complex(500, 400));
            part.Drawn = part.ToDraw;
            PointF[] points = RenderedPart.Render(part).Points;
            PointF centre = (PointF)part.Location;

            Assert.Equal(500, points[0].X, 2);
            Assert.Equal(400, points[0].Y, 2);
            // The last of the ToDraw points closes the figure, so it must round to the first.
            Assert.Equal(points[0].X, points[points.Length - 1].X, 0);
            Assert.Equal(points[0].Y, points[points.Length - 1].Y, 0);
            Assert.True(Distance(points[0], points[points.Length / 2]) > 0.5 || Distance(points[0], points[points.Length / 3]) > 0.5, "the pen moves");
            foreach (PointF point in points)
                Assert.True(Distance(point, centre) <= part.Radius + 0.01, "pen inside the ring");
        }
    }

    static double Distance(PointF a, PointF b)
    {
        return Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
    }

    [Theory]
    [InlineData(0, 255, 0, 0)]
    [InlineData(30, 255, 128, 0)]
    [InlineData(90, 128, 255, 0)]
    [InlineData(150, 0, 255, 128)]
    [InlineData(210, 0, 128, 255)]
    [InlineData(270, 128, 0, 255)]
    [InlineData(330, 255, 0, 128)]
    [InlineData(-30, 255, 0, 128)]
    [InlineData(390, 255, 128, 0)]
    public void ColorHSLConvertsEachHueSector(double hue, int r, int g, int b)
    {
        // Hues -30 and 390 expect the colours of 330 and 30, so hue wraps around 360.
        Color color = (Color)(ColorD)new ColorHSL(hue, 1, 1);
        Assert.Equal(Color.FromArgb(255, r, g, b), color);
    }
}
