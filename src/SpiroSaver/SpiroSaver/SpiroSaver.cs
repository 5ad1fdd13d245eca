/*
 * A Windows Forms screen saver that animates spirograph-style curves with a timer-driven state
 * machine. Each 50 ms timer tick runs the handler for the current state, and TickSpin advances the
 * curve being drawn or, once all are finished, picks a new random one. The FadeOutGears,
 * FadeOutSpiros and FadeInGears states then hide the old gears, dim older curves and reveal the
 * new gears before spinning resumes. Curves move from m_next into m_parts while active, then into
 * m_rendered as cached images. Paint reads the shared alpha fields and lists, and the tick
 * handlers invalidate only the screen areas they change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DraviLia;


namespace SpiroSaver
{
    public partial class SpiroSaver : Form
    {
        /// <summary>
        /// Curves that are still being drawn or whose gears are still shown, oldest first; the
        /// front entry leaves only once it is fully drawn and marked Faded.
        /// </summary>
        LinkedList<Part> m_parts = new LinkedList<Part>();
        /// <summary>
        /// Finished curves kept as cached renders, oldest first, capped at 50 by TickSpin.
        /// </summary>
        LinkedList<RenderedPart> m_rendered = new LinkedList<RenderedPart>();

        DrawStates m_state = DrawStates.SpinSpiro;

        /// <summary>
        /// The newly created curve while its gears fade in; TickSpin moves it into m_parts on the
        /// next SpinSpiro tick.
        /// </summary>
        Part m_next;
        /// <summary>
        /// m_alphaIn is the gear opacity for m_next and m_alphaOut the gear opacity for m_parts;
        /// each steps by 8 per tick, so a full fade takes 32 ticks (255, 247, ... 7, 0).
        /// </summary>
        int m_alphaIn;
        int m_alphaOut = 255;

        int m_speed = DraviLia.Settings.Settings.SettingSpeed;

        Image m_wallpaper;

        ScreenSaver m_saver;

        public SpiroSaver()
        {
            InitializeComponent();
            m_saver = new ScreenSaver(this);

            // The wallpaper is loaded only when the setting is on and not in preview mode;
            // otherwise Paint clears to black.
            if (DraviLia.Settings.Settings.SettingWallpaper && !ScreenSaver.PreviewMode)
                m_wallpaper = Wallpaper.LoadWallpaper();

            // Any exception from loading the icon is swallowed, so the form keeps its default
            // icon.
            try
            {
                this.Icon = global::SpiroSaver.Properties.Resources.Colored_Cube;
            }
            catch
            {
            }
        }

        private void SpiroSaver_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            if (m_wallpaper == null)
                g.Clear(Color.Black);
            else
                g.DrawImage(m_wallpaper, 0, 0);

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            // Finished curves are painted from their cached images rather than recomputed each
            // frame.
            foreach (var part in m_rendered)
            {
                part.CreateSaved();

                g.DrawImage(part.Image, part.Offset);
            }

            foreach (Part part in m_parts)
                DrawSpiro(g, part, m_alphaOut);

            if (m_next != null)
                DrawSpiro(g, m_next, m_alphaIn);

            // While spinning, active gears are painted again at full opacity over the faded pass
            // above.
            if (m_state == DrawStates.SpinSpiro)
            {
                foreach (Part part in m_parts)
                    DrawSpiro(g, part, 255);
            }
        }

        /// <summary>
        /// Source parts of every active and rendered curve, excluding m_next; TickSpin uses it to
        /// lower every older curve's target alpha.
        /// </summary>
        IEnumerable<Part> AllParts
        {
            get
            {
                foreach (Part part in m_parts)
                    yield return part;

                foreach (var part in m_rendered)
                    yield return part.From;
            }
        }

        /// <summary>
        /// The curve uses the part's own Alpha unless it is m_next, which fades in with the passed
        /// alpha; the gray gears and the 8x8 dot at the pen's end point always use the passed
        /// alpha.
        /// </summary>
        private void DrawSpiro(Graphics g, Part part, int alpha)
        {
            var render = RenderedPart.Render(part);
            Complex end = (Complex)render.Points[render.Points.Length - 1];

            if (part != m_next)
            {
                using (Pen concretePen = new Pen(Color.FromArgb(part.Alpha, part.Color), part.Width))
                    g.DrawLines(concretePen, render.Points);
            }
            else
            {
                using (Pen fadingPen = new Pen(Color.FromArgb(alpha, part.Color), part.Width))
                    g.DrawLines(fadingPen, render.Points);
            }

            using (Pen gearPen = new Pen(Color.FromArgb(alpha, 128, 128, 128), 2))
            using (Brush gearBrush = new SolidBrush(Color.FromArgb(alpha, 128, 128, 128)))
            {
                // One circle per gear, walking the Child chain from the outer part inward.
                for (Part cur = part; cur != null; cur = cur.Child)
                    g.DrawEllipse(gearPen, new RectangleF((PointF)(cur.Location - new Complex(cur.Radius, cur.Radius)), (SizeF)(new Complex(cur.Radius, cur.Radius) * 2)));

                g.FillEllipse(gearBrush, new RectangleF((PointF)(end - new Complex(4,4)), new SizeF(8, 8)));
            }
        }

        private void m_timer_Tick(object sender, EventArgs e)
        {
            DrawStates prevState = DrawStates.Invalid;

            // Handlers run again whenever one changes the state, so transitions take effect in the
            // same tick; the loop ends once a handler leaves the state unchanged.
            while (prevState != m_state)
            {
                prevState = m_state;

                switch (m_state)
                {
                    case DrawStates.SpinSpiro:
                        TickSpin();
                        break;

                    case DrawStates.FadeOutGears:
                        TickFadeOut();
                        break;

                    case DrawStates.FadeInGears:
                        TickFadeIn();
                        break;

                    case DrawStates.FadeOutSpiros:
                        TickFadeOutAll();
                        break;
                }
            }
        }

        void TickSpin()
        {

            // Runs on the first SpinSpiro tick after a fade-in, moving the new curve into the
            // active list.
            if (m_next != null)
            {
                m_parts.AddLast(m_next);
                m_next = null;

                // Retire finished and faded curves from the front into cached renders.
                while (m_parts.Count > 0 && m_parts.First.Value.ToDraw <= m_parts.First.Value.Drawn && m_parts.First.Value.Faded)
                {
                    m_rendered.AddLast(RenderedPart.Render(m_parts.First.Value));
                    Invalidate(m_parts.First.Value);
                    m_parts.RemoveFirst();
                }
            }

            Part next = null;

            foreach (Part part in m_parts)
            {
                if (part.ToDraw > part.Drawn)
                {
                    next = part;
                    break;
                }
            }

            if (next == null)
            {
                // Keeps end points at least 10% of the smaller client dimension from the edges;
                // for 800x600 the border is 60, so x falls in 60..740 and y in 60..540.
                double radBorder = Math.Min(ClientSize.Width * 0.1, ClientSize.Height * 0.1);

                // Up to 100 tries to find a curve whose padded rectangle fits the client area;
                // after 100 failures the last try is kept anyway.
                for (int i = 0; i < 100; i++)
                {
                    Complex end = new Complex(
                        (ClientSize.Width - radBorder * 2) * Program.Random.NextDouble() + radBorder,
                        (ClientSize.Height - radBorder * 2) * Program.Random.NextDouble() + radBorder);

                    // Only on the first try, with a 25% chance, the new curve continues from where
                    // the previous curve ended, if that point is on screen.
                    if (Program.Random.NextDouble() > 0.75 && i == 0)
                    {
                        if (m_parts.Count > 0)
                        {
                            var render = RenderedPart.Render(m_parts.Last.Value);
                            Complex prevEnd = (Complex)render.Points[render.Points.Length - 1];

                            if (new RectangleF(new PointF(0, 0), ClientSize).Contains((PointF)prevEnd))
                                end = prevEnd;
                        }
                        else if (m_rendered.Count > 0)
                        {
                            Complex prevEnd = (Complex)m_rendered.Last.Value.Points[m_rendered.Last.Value.Points.Length - 1];

                            if (new RectangleF(new PointF(0, 0), ClientSize).Contains((PointF)prevEnd))
                                end = prevEnd;
                        }
                    }

                    next = Part.CreateRandom(end);

                    if (new Rectangle(0, 0, ClientSize.Width, ClientSize.Height).Contains(GetPartRect(next)))
                        break;
                }

                next.Color = (Color)(ColorD)new ColorHSL(Program.Random.NextDouble() * 360, 1, 1);

                next.Width = (float)(Program.Random.NextDouble() * 4 + 2);

                if (ScreenSaver.PreviewMode)
                    next.Width = 1;

                next.FadeAmount = Program.Random.Next(16, 26);

                next.Alpha = 255;
                next.NextAlpha = 255;
                
                // With nothing on screen there are no old gears to hide, so the fade-out is
                // skipped.
                if (m_rendered.Count == 0 && m_parts.Count == 0)
                {
                    m_state = DrawStates.FadeInGears;
                    m_alphaIn = 255;
                    m_alphaOut = 0;
                }
                else
                {
                    m_state = DrawStates.FadeOutGears;
                    m_alphaIn = 0;
                    m_alphaOut = 255;
                }

                m_next = next;

                // Each new curve lowers every older curve's target alpha by that curve's
                // FadeAmount (16 to 25), so a curve reaches zero after 11 to 16 newer curves.
                foreach (Part part in AllParts)
                    part.NextAlpha = Math.Max(0, part.NextAlpha - part.FadeAmount);
            }

            next.Drawn += m_speed;
            Invalidate(next);

            // Drop cached curves that have faded to zero, then trim the oldest down to 50 entries.
            if (m_rendered.Count > 0)
            {
                while (m_rendered.First.Value.From.Alpha <= 0)
                {
                    Invalidate(m_rendered.First.Value.From);
                    m_rendered.RemoveFirst();
                }

                while (m_rendered.Count > 50)
                {
                    Invalidate(m_rendered.First.Value.From);
                    m_rendered.RemoveFirst();
                }
            }
        }

        /// <summary>
        /// Steps each cached curve's Alpha down by 1 per call until it reaches its NextAlpha
        /// target; the state stays here until none needs to change.
        /// </summary>
        void TickFadeOutAll()
        {
            bool alives = false;

            foreach (RenderedPart part in m_rendered)
            {
                if (part.From.Alpha > part.From.NextAlpha)
                {
                    alives = true;
                    part.From.Alpha--;
                    part.FadePoint();
                    Invalidate(part.From);
                }
            }

            if (!alives)
                m_state = DrawStates.FadeInGears;
        }

        void TickFadeIn()
        {
            m_alphaIn = Math.Min(m_alphaIn + 8, 255);
            if (m_next != null)
            {
                Invalidate(m_next);
                // The new curve keeps drawing while its gears fade in.
                m_next.Drawn += DraviLia.Settings.Settings.SettingSpeed;
            }

            if (m_rendered.Count > 0)
                Invalidate(m_rendered.Last.Value.From);
            if (m_parts.Count > 0)
                Invalidate(m_parts.Last.Value);

            if (m_alphaIn == 255)
                m_state = DrawStates.SpinSpiro;
        }

        void TickFadeOut()
        {
            m_alphaOut = Math.Max(m_alphaOut - 8, 0);
            Invalidate(m_next);

            if (m_rendered.Count > 0)
                Invalidate(m_rendered.Last.Value.From);
            if (m_parts.Count > 0)
            {
                // The last curve keeps drawing while the old gears fade out; at zero it is marked
                // Faded so TickSpin can later retire it.
                m_parts.Last.Value.Drawn += DraviLia.Settings.Settings.SettingSpeed;
                Invalidate(m_parts.Last.Value);
            }

            if (m_alphaOut == 0)
            {
                if (m_parts.Count > 0)
                    m_parts.Last.Value.Faded = true;

                m_state = DrawStates.FadeOutSpiros;
            }
        }

        void Invalidate(Part part)
        {
            this.Invalidate(GetPartRect(part));
        }

        /// <summary>
        /// The part's bounding square grown by 10 pixels on each side; Location (100,100) with
        /// Radius 40 gives (50,50) sized 100x100.
        /// </summary>
        static Rectangle GetPartRect(Part part)
        {
            return Rectangle.Truncate(new RectangleF((PointF)(part.Location - new Complex(part.Radius + 10, part.Radius + 10)), (SizeF)new Complex(part.Radius * 2 + 20, part.Radius * 2 + 20)));
        }
    }
}
