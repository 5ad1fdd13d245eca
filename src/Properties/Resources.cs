using System.Drawing;

namespace SpiroSaver.Properties
{
    internal class Resources
    {
        //The form's icon (a blank placeholder: the art is missing)
        internal static Icon Colored_Cube
        {
            get { return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("SpiroSaver.Properties.Colored_Cube.ico")); }
        }
    }
}
