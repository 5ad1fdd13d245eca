/*
 * Stores a point in the plane as two doubles, with just the operations the gear code needs:
 * addition, subtraction, scaling by a real number, building from polar form, and explicit
 * conversions to and from PointF and SizeF.
 */
using System;
using System.Drawing;

namespace SpiroSaver
{
    //A point or vector in the plane
    struct Complex
    {
        private double m_x;
        private double m_y;

        public Complex(double x, double y)
        {
            m_x = x;
            m_y = y;
        }

        public static Complex FromPolar(double radius, double angle)
        {
            // The angle is in radians, so FromPolar(2, Math.PI / 2) gives about (0, 2).
            return new Complex(radius * Math.Cos(angle), radius * Math.Sin(angle));
        }

        public static Complex operator +(Complex a, Complex b)
        {
            return new Complex(a.m_x + b.m_x, a.m_y + b.m_y);
        }

        public static Complex operator -(Complex a, Complex b)
        {
            return new Complex(a.m_x - b.m_x, a.m_y - b.m_y);
        }

        /// <summary>
        /// Multiplies by a real number only; there is no complex product.
        /// </summary>
        public static Complex operator *(Complex a, double factor)
        {
            return new Complex(a.m_x * factor, a.m_y * factor);
        }

        public static explicit operator Complex(PointF from)
        {
            return new Complex(from.X, from.Y);
        }

        public static explicit operator PointF(Complex from)
        {
            // Narrowing to float can lose precision for large coordinates.
            return new PointF((float)from.m_x, (float)from.m_y);
        }

        public static explicit operator SizeF(Complex from)
        {
            return new SizeF((float)from.m_x, (float)from.m_y);
        }
    }
}
