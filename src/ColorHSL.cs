/*
 * Holds an alpha, hue, saturation and lightness quadruple and turns it into a ColorD, either
 * through ConvertToColorD or through the implicit conversion that calls it. The conversion wraps
 * hue into one full turn and splits the wheel into six 60-degree sectors. It fills the red, green
 * and blue channels from L, a floor value and one rising or falling ramp, then clamps each channel
 * to [0, 1]. Equality compares all four components exactly, and the hash code combines the same
 * four so that equal values hash alike.
 */
using System;
using System.Diagnostics;

namespace DraviLia
{
    [DebuggerDisplay(@"\{AHSL = ({A}, {H}, {S}, {L})\}"), System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
    public struct ColorHSL
    {

        #region "Code"

        public override string ToString()
        {
            return string.Format("ColorHSL [A={0}, H={1}, S={2}, L={3}]", A, H, S, L);
        }

        //'A'lpha represents the transparency component in an ARGB tuple falls in the closed interval [0.0, 1.0]
        private double m_A;
        public double A
        {
            get { return m_A; }
        }
        //'H'ue represents the hue component in degrees; it is wrapped into [0, 360) on conversion
        private double m_H;
        public double H
        {
            get { return m_H; }
        }
        //'S'aturation represents the saturation component in an ARGB tuple and is in the closed interval [0.0, 1.0]
        private double m_S;
        public double S
        {
            get { return m_S; }
        }
        //'L'ightness represents the luminance component in an ARGB tuple and is in the closed interval [0.0, 1.0]
        private double m_L;
        public double L
        {
            get { return m_L; }
        }

        /// <summary>
        /// Alpha defaults to 1, fully opaque; the other components are stored as given, without
        /// wrapping or clamping.
        /// </summary>
        public ColorHSL(double H, double S, double L)
        {

            m_A = 1;
            m_H = H;
            m_S = S;
            m_L = L;

        }

        public ColorHSL(double A, double H, double S, double L)
        {

            m_A = A;
            m_H = H;
            m_S = S;
            m_L = L;

        }

        public ColorD ConvertToColorD()
        {
            double hue = H;
            // Each pass adds or subtracts one full turn, so -30 becomes 330 and 720 becomes 0; the
            // stored H itself is never changed.
            while (hue < 0) { hue += 360; }
            while (hue >= 360) { hue -= 360; }

            double r = 0;
            double g = 0;
            double b = 0;

            //If the color is black, there is no reason to go on
            if (L <= 0)
            {
                r = g = b = 0;
            }
            else if (S <= 0)
            {
                // Zero or negative saturation gives a grey whose three channels all equal L.
                r = g = b = L;
            }
            else
            {
                // L becomes the largest channel and CMin the smallest; IntermediateValue is how
                // far the hue lies into its 60-degree sector, and Falling and Rising move between
                // L and CMin across it. For H=90, S=0.5, L=0.8: Position 1.5, Sector 1, fraction
                // 0.5, CMin 0.4, Falling and Rising both 0.6, so sector 1 gives r=0.6, g=0.8,
                // b=0.4.
                double Position = hue / 60.0;
                int Sector = (int)Math.Floor(Position);
                double IntermediateValue = Position - Sector;
                double CMin = L * (1 - S);
                double Falling = L * (1 - (S * IntermediateValue));
                double Rising = L * (1 - (S * (1 - IntermediateValue)));
                switch (Sector)
                {
                    case 0:
                        r = L;
                        g = Rising;
                        b = CMin;
                        break;
                    case 1:
                        r = Falling;
                        g = L;
                        b = CMin;
                        break;
                    case 2:
                        r = CMin;
                        g = L;
                        b = Rising;
                        break;
                    case 3:
                        r = CMin;
                        g = Falling;
                        b = L;
                        break;
                    case 4:
                        r = Rising;
                        g = CMin;
                        b = L;
                        break;
                    // Sector -1 shares the formulas of sector 5, and sector 6 those of sector 0,
                    // so a position landing just outside 0 to 6 is treated as the neighbouring
                    // sector across the wrap point.
                    case 5:
                    case -1:
                        r = L;
                        g = CMin;
                        b = Falling;
                        break;
                    case 6:
                        r = L;
                        g = Rising;
                        b = CMin;
                        break;
                    // Any other sector value falls back to the same grey used for zero saturation.
                    default:
                        r = g = b = L;
                        break;
                }
            }

            // Each channel is clamped to [0, 1] before building the ColorD; alpha is passed
            // through unclamped.
            return ColorD.FromRGB(A, InRange(r, 0, 1), InRange(g, 0, 1), InRange(b, 0, 1));

        }

        public static implicit operator ColorD(ColorHSL from)
        {
            return from.ConvertToColorD();
        }


        public static bool operator ==(ColorHSL value1, ColorHSL value2)
        {
            // The non-short-circuit & evaluates all four comparisons; with double ==, a NaN
            // component makes two otherwise identical values compare unequal.
            return value1.A == value2.A & value1.H == value2.H & value1.S == value2.S & value1.L == value2.L;
        }


        public override bool Equals(object obj)
        {
            if (obj is ColorHSL)
            {
                return ((ColorHSL)obj) == this;
            }
            else
            {
                // Any other object is handed to the base value-type comparison.
                return base.Equals(obj);
            }
        }
        public override int GetHashCode()
        {
            // XOR of the four component hashes keeps equal values hashing equally, as Equals and
            // == require.
            return A.GetHashCode() ^ H.GetHashCode() ^ S.GetHashCode() ^ L.GetHashCode();
        }


        public static bool operator !=(ColorHSL value1, ColorHSL value2)
        {
            return !(value1 == value2);
        }

        #endregion

        #region "Utility"

        /// <summary>
        /// Clamps value to [min, max]; a NaN compares false both times and is returned unchanged.
        /// </summary>
        private static double InRange(double value, double min, double max)
        {
            if (value > max)
            {
                return max;
            }
            if (value < min)
            {
                return min;
            }
            return value;
        }

        #endregion

    }

}
