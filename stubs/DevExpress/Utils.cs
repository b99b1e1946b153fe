// Stand-in for DevExpress.Utils (DevExpress is served by no registry here): appearances on plain colours.
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DevExpress.Utils
{
    public enum EditorShowMode { Default, MouseDown, MouseUp, Click }

    public class AppearanceObject
    {
        public Color ForeColor, BackColor;
    }

    public class AppearanceDefault
    {
        public Color ForeColor, BackColor;

        /// <summary>Only the plain colours are kept: the stand-in paints no border or gradient.</summary>
        public AppearanceDefault(Color foreColor, Color backColor, Color borderColor, Color backColor2, LinearGradientMode gradientMode)
        {
            ForeColor = foreColor; BackColor = backColor;
        }
    }

    public static class AppearanceHelper
    {
        public static void Apply(AppearanceObject appearance, AppearanceDefault style)
        {
            appearance.ForeColor = style.ForeColor;
            appearance.BackColor = style.BackColor;
        }
    }
}
