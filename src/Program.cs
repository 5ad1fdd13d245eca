/*
 * Entry point that hands the command line to DraviLia.ScreenSaver.ParseCommandLine, together with
 * the program name and two callbacks: one runs the SpiroSaver form and one opens the settings
 * dialog.
 */
using System;
using System.Drawing.Imaging;
using System.Windows.Forms;
using DraviLia.Settings;

namespace SpiroSaver
{
    internal static class Program
    {

        /// <summary>
        /// One shared random generator for the whole program, created once when the class is first
        /// used.
        /// </summary>
        public static Random Random = new Random();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread()]
        private static void Main(string[] args)
        {
            DraviLia.ScreenSaver.ParseCommandLine(args, "SpiroSaver", ShowForm, ShowSettings);
        }

        private static void ShowForm()
        {
            Application.Run(new SpiroSaver());
        }

        private static void ShowSettings()
        {
            // The static defaults are assigned before the form is constructed, and the dialog is
            // shown with PreviewWnd as its owner.
            DraviLia.Settings.SettingsForm.DefaultControlWidth = 100;

            DraviLia.Settings.SettingsForm.DefaultTitle = "Settings for Spirographs";
            DraviLia.Settings.SettingsForm frm = new DraviLia.Settings.SettingsForm();
            frm.ShowDialog(DraviLia.ScreenSaver.PreviewWnd);
        }
    }
}
