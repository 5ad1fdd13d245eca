//Stand-in for Windows' Screen Saver dialog, which is not here: a window with a preview area the size of
//Windows' own, that starts the saver given on the command line with /p and the area's handle, and ends
//the saver when it closes. Usage: mono PreviewHost.exe SpiroSaver.exe
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace PreviewHost
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Form host = new Form();
            host.Text = "Screen Saver Settings (stand-in)";
            host.ClientSize = new Size(200, 160);

            Panel preview = new Panel();
            preview.BackColor = Color.Black;
            preview.Bounds = new Rectangle(24, 24, 152, 112);
            host.Controls.Add(preview);

            Process saver = null;
            host.Shown += delegate { saver = Process.Start(args[0], "/p " + preview.Handle); };
            host.FormClosed += delegate
            {
                if (saver != null && !saver.HasExited)
                    saver.Kill();
            };

            Application.Run(host);
        }
    }
}
