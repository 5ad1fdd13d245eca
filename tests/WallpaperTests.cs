/*
 * Writes the wallpaper entries Windows keeps under Control Panel\Desktop, then checks that
 * Wallpaper.LoadWallpaper returns the image stretched to the primary screen or tiled across it.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using SpiroSaver;
using Xunit;

public class WallpaperTests
{
    //Sets the desktop as Windows keeps it, then loads it; an error box is closed, to fail rather than hang
    static Bitmap Load(string path, string style, string tile)
    {
        RegistryKey desktop = Registry.CurrentUser.CreateSubKey(@"Control Panel\Desktop");
        desktop.SetValue("Wallpaper", path);
        desktop.SetValue("WallpaperStyle", style);
        desktop.SetValue("TileWallpaper", tile);
        desktop.Flush();

        // A Windows Forms timer only fires while messages are pumped, as inside a modal box's
        // loop; after five seconds it closes any modal form.
        using (Timer guard = new Timer())
        {
            guard.Interval = 5000;
            guard.Tick += delegate
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    box.Close();
            };
            guard.Start();
            return (Bitmap)Wallpaper.LoadWallpaper();
        }
    }

    [Fact]
    public void LoadWallpaperStretchesAndTilesTheDesktopWallpaper()
    {
        string path = Path.Combine(Path.GetTempPath(), "spirosaver-wallpaper.png");
        using (Bitmap wallpaper = new Bitmap(64, 48))
        {
            for (int x = 0; x < 64; x++)
                for (int y = 0; y < 48; y++)
                    wallpaper.SetPixel(x, y, Color.FromArgb(255, x / 16 * 80, y / 16 * 100, x % 16 * 16 + y % 16));
            wallpaper.Save(path, ImageFormat.Png);

            Size screen = Screen.PrimaryScreen.Bounds.Size;
            using (Bitmap stretched = Load(path, "2", "0"))
            {
                Assert.NotNull(stretched);
                Assert.Equal(screen, stretched.Size);
                //The 16-pixel blocks of the wallpaper (red and green) land scaled to the screen
                foreach (Point block in new[] { new Point(0, 0), new Point(3, 2), new Point(2, 1) })
                {
                    // Samples each block's centre scaled to the screen and compares only red and
                    // green, which are the same across a block.
                    Color colour = stretched.GetPixel((block.X * 16 + 8) * screen.Width / 64, (block.Y * 16 + 8) * screen.Height / 48);
                    Assert.Equal(new[] { block.X * 80, block.Y * 100 }, new int[] { colour.R, colour.G });
                }
            }

            using (Bitmap tiled = Load(path, "0", "1"))
            {
                Assert.NotNull(tiled);
                // A tiled image repeats every 64 by 48 pixels, so screen point (70,50) must match
                // wallpaper pixel (6,2).
                foreach (Point p in new[] { new Point(0, 0), new Point(70, 50), new Point(333, 222), new Point(screen.Width - 1, screen.Height - 1) })
                    Assert.Equal(wallpaper.GetPixel(p.X % 64, p.Y % 48), tiled.GetPixel(p.X, p.Y));
            }
        }
    }
}
