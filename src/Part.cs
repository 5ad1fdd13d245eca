using System;
using System.Drawing;

namespace SpiroSaver
{
    //A chain of gears: the root is a fixed ring, each Child rolls inside its parent, and the last one carries the pen
    class Part
    {
        public Complex Location;
        public double Radius;
        public Part Child;

        //Points to draw for the whole figure; the last one closes it on the first
        public int ToDraw;
        public int Drawn;

        public int Alpha;
        public int NextAlpha;
        public int FadeAmount;
        public bool Faded;
        public Color Color;
        public float Width;

        //Where this gear stands on its parent, at the start and now
        private double m_startAngle;
        private double m_angle;
        //How far each gear moves on its parent in one step (root only)
        private double m_step;
        //Distance of the pen from the centre of the last gear
        private double m_pen;

        public void ResetAngles()
        {
            for (Part cur = Child; cur != null; cur = cur.Child)
                cur.m_angle = cur.m_startAngle;
        }

        public void Rotate(double steps)
        {
            for (Part cur = Child; cur != null; cur = cur.Child)
                cur.m_angle += steps * m_step;
        }

        public PointF CalcPoint(Complex location)
        {
            Location = location;

            //A gear that rolls inside its parent turns backwards by the ratio of the two radii
            Part cur = this;
            double turn = 0;
            for (; cur.Child != null; cur = cur.Child)
            {
                Part child = cur.Child;
                child.Location = cur.Location + Complex.FromPolar(cur.Radius - child.Radius, turn + child.m_angle);
                turn -= child.m_angle * (cur.Radius - child.Radius) / child.Radius;
            }

            return (PointF)(cur.Location + Complex.FromPolar(cur.m_pen, turn));
        }

        public static Part CreateRandom(Complex end)
        {
            Random random = Program.Random;

            Part root = new Part();
            root.Radius = 20 * Math.Pow(20, random.NextDouble());

            //Each gear is a/b of its parent; the figure closes once every gear has turned a whole number of times
            int turns = 1;
            Part cur = root;
            for (int gears = random.Next(1, 3); gears > 0; gears--)
            {
                int a, b, gearTurns;
                do
                {
                    b = random.Next(3, 10);
                    a = random.Next(1, b);
                    gearTurns = Lcm(turns, a / Gcd(a, b));
                } while (gearTurns > 12);

                turns = gearTurns;
                cur.Child = new Part();
                cur.Child.Radius = cur.Radius * a / b;
                cur.Child.m_startAngle = random.NextDouble() * Math.PI * 2;
                cur = cur.Child;
            }
            cur.m_pen = cur.Radius * (random.NextDouble() * 0.7 + 0.3);

            //About three pixels along the ring each step
            int steps = (int)Math.Ceiling(Math.PI * 2 * root.Radius / 3);
            root.m_step = Math.PI * 2 / steps;
            root.ToDraw = turns * steps + 1;
            //The pen's first point is drawn from the start, so a figure always has a line to draw
            root.Drawn = 1;

            //Place the ring so that the pen starts at end
            root.ResetAngles();
            root.CalcPoint(end - (Complex)root.CalcPoint(new Complex(0, 0)));
            return root;
        }

        private static int Gcd(int a, int b)
        {
            return b == 0 ? a : Gcd(b, a % b);
        }

        private static int Lcm(int a, int b)
        {
            return a / Gcd(a, b) * b;
        }
    }
}
