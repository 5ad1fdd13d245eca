/*
 * Drives the saver form through its private timer handler and checks the figures it keeps and
 * paints. It also checks how ScreenSaver reads the command line and how the form fits a preview
 * window. All three tests set and reset ScreenSaver's static state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DraviLia;
using SpiroSaver;
using Xunit;

//The saver's state is static (the command line, the settings): one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SaverTests
{
    [Fact]
    public void SaverDrawsFiguresThatFadeAsNewOnesCome()
    {
        //At the slowest speed a new figure has the fewest points
        DraviLia.Settings.Settings.SetSetting("Speed", 1);
        DraviLia.Settings.Settings.SetSetting("Wallpaper", false);
        SpiroSaver.Program.Random = new Random(3);

        using (var saver = new SpiroSaver.SpiroSaver())
        using (Bitmap shot = new Bitmap(saver.ClientSize.Width, saver.ClientSize.Height))
        {
            saver.Show();
            // Reflection reaches the private list of figures and the private tick handler, so the
            // animation advances without waiting on a real timer.
            var rendered = (LinkedList<RenderedPart>)typeof(SpiroSaver.SpiroSaver).GetField("m_rendered", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(saver);
            MethodInfo tick = typeof(SpiroSaver.SpiroSaver).GetMethod("m_timer_Tick", BindingFlags.NonPublic | BindingFlags.Instance);

            // Each tick is followed by painting the form into shot, so after the loop shot holds
            // the frame where the third figure appeared.
            for (int i = 0; i < 20000 && rendered.Count < 3; i++)
            {
                tick.Invoke(saver, new object[] { null, EventArgs.Empty });
                saver.DrawToBitmap(shot, saver.ClientRectangle);
            }

            Assert.Equal(3, rendered.Count);
            // The assert takes First as the oldest figure, which must be more faded than the
            // newest at Last.
            Assert.True(rendered.First.Value.From.Alpha < rendered.Last.Value.From.Alpha, "older figures fade");

            var colours = new HashSet<int>();
            // Every second pixel in each direction is sampled; more than ten distinct ARGB values
            // rule out a blank or one-colour frame.
            for (int x = 0; x < shot.Width; x += 2)
                for (int y = 0; y < shot.Height; y += 2)
                    colours.Add(shot.GetPixel(x, y).ToArgb());
            Assert.True(colours.Count > 10, "figures are drawn in colours");
        }
    }

    [Fact]
    public void CommandLineChoosesTheMode()
    {
        string ran = null;
        // Clears both statics before each parse, so each assert sees only what that command line
        // set, and returns which callback ran, or null.
        Func<string[], string> parse = args =>
        {
            ran = null;
            ScreenSaver.PreviewMode = false;
            ScreenSaver.PreviewWnd = null;
            ScreenSaver.ParseCommandLine(args, "SpiroSaver", () => ran = "saver", () => ran = "settings");
            return ran;
        };

        Assert.Equal("saver", parse(new[] { "/S" }));
        Assert.False(ScreenSaver.PreviewMode);
        Assert.Equal("settings", parse(new string[0]));
        Assert.Null(ScreenSaver.PreviewWnd);
        // /c:1234 opens settings with the handle after the colon, while /p takes the handle from
        // the next argument and runs the saver in preview mode.
        Assert.Equal("settings", parse(new[] { "/c:1234" }));
        Assert.Equal(new IntPtr(1234), ScreenSaver.PreviewWnd.Handle);
        Assert.Equal("saver", parse(new[] { "/p", "5678" }));
        Assert.True(ScreenSaver.PreviewMode);
        Assert.Equal(new IntPtr(5678), ScreenSaver.PreviewWnd.Handle);
        // Restores the statics so later tests start outside preview mode.
        ScreenSaver.PreviewMode = false;
        ScreenSaver.PreviewWnd = null;
    }

    [Fact]
    public void PreviewSaverFillsThePreviewWindow()
    {
        using (Form host = new Form())
        {
            Panel preview = new Panel();
            preview.Bounds = new Rectangle(24, 24, 152, 112);
            host.Controls.Add(preview);
            host.Show();

            ScreenSaver.PreviewMode = true;
            ScreenSaver.PreviewWnd = preview;
            try
            {
                using (var saver = new SpiroSaver.SpiroSaver())
                {
                    saver.Show();
                    // DoEvents lets pending messages be handled before size and screen position
                    // are compared with the panel's.
                    Application.DoEvents();
                    Assert.Equal(preview.ClientSize, saver.ClientSize);
                    Assert.Equal(preview.PointToScreen(Point.Empty), saver.PointToScreen(Point.Empty));
                }
            }
            finally
            {
                ScreenSaver.PreviewMode = false;
                ScreenSaver.PreviewWnd = null;
            }
        }
    }
}
