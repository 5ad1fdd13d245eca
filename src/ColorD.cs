/*
 * Stores a color as four unclamped doubles and turns it into a System.Drawing.Color only on
 * explicit conversion, where each component is clamped to [0, 1] and scaled to a byte.
 */
using System;
using System.Drawing;

namespace DraviLia
{
    //An ARGB color whose components fall in the closed interval [0.0, 1.0]
    public struct ColorD
    {
        private double m_A;
        private double m_R;
        private double m_G;
        private double m_B;

        /// <summary>
        /// Takes alpha first, in the same order as Color.FromArgb.
        /// </summary>
        public static ColorD FromRGB(double A, double R, double G, double B)
        {
            ColorD ret = new ColorD();
            ret.m_A = A;
            ret.m_R = R;
            ret.m_G = G;
            ret.m_B = B;
            return ret;
        }

        public static explicit operator Color(ColorD from)
        {
            return Color.FromArgb(ToByte(from.m_A), ToByte(from.m_R), ToByte(from.m_G), ToByte(from.m_B));
        }

        private static int ToByte(double value)
        {
            // Clamps before scaling, so 1.3 gives 255 and -0.2 gives 0; 0.5 gives 127.5, which
            // Math.Round's default to-even rounding takes to 128.
            return (int)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
        }
    }
}
