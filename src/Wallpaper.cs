/*
 * Builds one bitmap covering all screens that reproduces the current desktop wallpaper. It asks
 * Windows for the wallpaper file path, reads the tile and style flags from the user's desktop
 * registry key, and computes the union of all screen bounds. The image is then tiled, stretched
 * per screen or centred per screen onto a canvas cleared with the desktop colour. Any exception
 * along the way is shown in a message box and yields null; otherwise the caller owns the returned
 * bitmap.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SpiroSaver
{

    public static class Wallpaper
    {

        public static Image LoadWallpaper()
        {
            Image img = null;
            try
            {
                //Load the wallpaper path
                string path = new string('\0', 250);
                // The buffer of 250 NUL characters receives the path, which is then cut at the
                // first NUL.
                DraviLia.WinAPI.SystemParametersInfo(DraviLia.WinAPI.SystemParametersInfoActions.GetDeskWallpaper, path.Length, path, 0);
                path = path.Substring(0, path.IndexOf('\0'));

                //Load appearance settings
                int TileWallpaper = 0;
                int WallpaperStyle = 0;
                RegistryKey k = Registry.CurrentUser.OpenSubKey("Control Panel\\Desktop");
                // Both values are stored as text; a missing value makes int.Parse throw, which
                // lands in the catch below.
                TileWallpaper = int.Parse((string)k.GetValue("TileWallpaper"));
                WallpaperStyle = int.Parse((string)k.GetValue("WallpaperStyle"));

                //Find the extents of the screen
                int offsetX = 0;
                int offsetY = 0;
                Rectangle bounds = default(Rectangle);
                // Offsets start at 0 and only decrease, recording how far screens reach left of or
                // above the primary origin; bounds starts as an empty rectangle at the origin, so
                // the union always includes the point (0, 0).
                foreach (Screen s in Screen.AllScreens)
                {
                    offsetX = Math.Min(offsetX, s.Bounds.X);
                    offsetY = Math.Min(offsetY, s.Bounds.Y);
                    bounds = Rectangle.Union(bounds, s.Bounds);
                }

                // The file image is disposed after drawing; the returned bitmap does not depend on
                // it.
                using (Image wallpaper = Image.FromFile(path))
                {

                    //Create an empty screen filled with the background color
                    img = new Bitmap(bounds.Width, bounds.Height);
                    using (Graphics g = Graphics.FromImage(img))
                    {
                        g.Clear(SystemColors.Desktop);

                        //Set settings for speed rather than looks
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;

                        // TileWallpaper is checked first, so tiling takes precedence over any
                        // WallpaperStyle.
                        if (TileWallpaper == 1)
                        {
                            //Tile
                            int w = 0;
                            int h = 0;
                            for (int x = 0; x < bounds.Width; x += w)
                            {
                                for (int y = 0; y < bounds.Height; y += h)
                                {
                                    // Tiles are aligned to screen coordinates rather than to the
                                    // canvas corner. With offsetX -1920 and a 1000-pixel-wide
                                    // wallpaper, x=0 maps to source column 80 and draws 920
                                    // columns, and the next step starts a whole tile at column 0.
                                    int x2 = offsetX + x;
                                    int y2 = offsetY + y;

                                    //OK, so C# doesn't like negative modulus; handle it
                                    while (x2 < 0)
                                        x2 += wallpaper.Width;
                                    while (y2 < 0)
                                        y2 += wallpaper.Height;
                                    x2 %= wallpaper.Width;
                                    y2 %= wallpaper.Height;

                                    //Draw a chunk from offset (X,Y) to (w,h)
                                    w = wallpaper.Width - x2;
                                    h = wallpaper.Height - y2;
                                    g.DrawImage(wallpaper, new Rectangle(x, y, w, h), new Rectangle(x2, y2, w, h), GraphicsUnit.Pixel);
                                }
                            }
                        }
                        else if (WallpaperStyle == 2)
                        {
                            //Stretched (separate handling for each screen)
                            foreach (Screen s in Screen.AllScreens)
                            {
                                // Screen bounds are shifted by the offsets into canvas
                                // coordinates, and the whole wallpaper is scaled into each screen.
                                g.DrawImage(wallpaper, new Rectangle(s.Bounds.X - offsetX, s.Bounds.Y - offsetY, s.Bounds.Width, s.Bounds.Height), new Rectangle(0, 0, wallpaper.Width, wallpaper.Height), GraphicsUnit.Pixel);
                            }
                        }
                        else
                        {
                            //Centered (separate handling for each screen)
                            foreach (Screen s in Screen.AllScreens)
                            {
                                // Takes a screen-sized window from the middle of the wallpaper for
                                // each screen, without scaling.
                                g.DrawImage(wallpaper, new Rectangle(s.Bounds.X - offsetX, s.Bounds.Y - offsetY, s.Bounds.Width, s.Bounds.Height), new Rectangle(wallpaper.Width / 2 - s.Bounds.Width / 2, wallpaper.Height / 2 - s.Bounds.Height / 2, s.Bounds.Width, s.Bounds.Height), GraphicsUnit.Pixel);
                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // Reports the error to the user and returns null instead of rethrowing.
                MessageBox.Show(ex.ToString());
                img = null;
            }

            return img;
        }

    }
}
