/*
 * Static helpers on the partial Program class paint decorative light and particle shapes into WPF
 * DrawingContexts: soft discs, cross-shaped glints and flares, animated elliptical arc rings,
 * tapered wavy ribbons, crystals, petals and sparks with tails. Each helper returns early when
 * alpha or size is below a small threshold. Several helpers also take a bloom context and, when it
 * is non-null, draw a wider and fainter copy there. The glint, flare and spark helpers reuse
 * DrawOpticalBokeh for their glow. The helpers that push a transform pop it before returning, so
 * the caller's transform stack is left as it was.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace GalgameDorvolin
{
    internal partial class Program
    {
        private static void DrawOpticalBokeh(DrawingContext dc, double x, double y, double r, Color col, double alpha, bool ringStyle = false)
        {
            // Discs that would barely show are skipped. Callers pass in already scaled alphas,
            // such as 0.96 times their own alpha, so a faint caller can fall under this cut.
            if (alpha < 0.015 || r < 0.8)
            {
                return;
            }

            // The ring style raises alpha toward the 0.88 stop before the rim stop, so the edge
            // band is brighter than the middle. With alpha 0.5, the stops are 0.13 at the centre,
            // 0.17 at 0.68 and 0.39 at 0.88.
            if (ringStyle)
            {
                RadialGradientBrush rb = new RadialGradientBrush();
                rb.GradientStops.Add(new GradientStop(WithAlpha(col, alpha * 0.26), 0.0));
                rb.GradientStops.Add(new GradientStop(WithAlpha(col, alpha * 0.34), 0.68));
                rb.GradientStops.Add(new GradientStop(WithAlpha(col, alpha * 0.78), 0.88));
                rb.GradientStops.Add(new GradientStop(C(0, col.R, col.G, col.B), 1.0));
                // With no pen the ellipse is filled only, and passing r for both radii makes it a
                // circle.
                dc.DrawEllipse(rb, null, new System.Windows.Point(x, y), r, r);
                return;
            }

            // The default style puts a white core at 0.92 times alpha and fades through col at the
            // 0.32 and 0.68 stops.
            RadialGradientBrush b = new RadialGradientBrush();
            b.GradientStops.Add(new GradientStop(WithAlpha(Colors.White, alpha * 0.92), 0.0));
            b.GradientStops.Add(new GradientStop(WithAlpha(col, alpha * 0.75), 0.32));
            b.GradientStops.Add(new GradientStop(WithAlpha(col, alpha * 0.18), 0.68));
            b.GradientStops.Add(new GradientStop(C(0, col.R, col.G, col.B), 1.0));
            dc.DrawEllipse(b, null, new System.Windows.Point(x, y), r, r);
        }

        private static void DrawPinpointGlint(DrawingContext dc, double x, double y, double armLen, Color col, double alpha, double resScale)
        {
            if (alpha < 0.02 || armLen < 1.5)
            {
                return;
            }

            // 指套型微光：更窄、更不对称，避免长条星芒横切镜头
            double armW = Math.Max(0.75, 0.9 * resScale);

            // Arm thickness is at least 0.75 and otherwise 0.9 times resScale, so a resScale of 2
            // gives 1.8. The horizontal bar is 2 times armLen wide and centred on x, and its brush
            // peaks in white at the 0.50 stop.
            LinearGradientBrush hb = new LinearGradientBrush();
            hb.StartPoint = new System.Windows.Point(0, 0);
            hb.EndPoint = new System.Windows.Point(1, 0);
            hb.GradientStops.Add(new GradientStop(C(0, col.R, col.G, col.B), 0.0));
            hb.GradientStops.Add(new GradientStop(WithAlpha(col, alpha * 0.88), 0.36));
            hb.GradientStops.Add(new GradientStop(WithAlpha(Colors.White, Math.Min(1.0, alpha * 0.96)), 0.50));
            hb.GradientStops.Add(new GradientStop(WithAlpha(col, alpha * 0.88), 0.64));
            hb.GradientStops.Add(new GradientStop(C(0, col.R, col.G, col.B), 1.0));
            dc.DrawRectangle(hb, null, new Rect(x - armLen, y - armW * 0.5, armLen * 2.0, armW));

            // The vertical bar reaches only 0.88 times armLen above and below y, so it is shorter
            // than the horizontal bar.
            LinearGradientBrush vb = new LinearGradientBrush();
            vb.StartPoint = new System.Windows.Point(0, 0);
            vb.EndPoint = new System.Windows.Point(0, 1);
            vb.GradientStops.Add(new GradientStop(C(0, col.R, col.G, col.B), 0.0));
            vb.GradientStops.Add(new GradientStop(WithAlpha(col, alpha * 0.88), 0.36));
            vb.GradientStops.Add(new GradientStop(WithAlpha(Colors.White, Math.Min(1.0, alpha * 0.96)), 0.50));
            vb.GradientStops.Add(new GradientStop(WithAlpha(col, alpha * 0.88), 0.64));
            vb.GradientStops.Add(new GradientStop(C(0, col.R, col.G, col.B), 1.0));
            dc.DrawRectangle(vb, null, new Rect(x - armW * 0.5, y - armLen * 0.88, armW, armLen * 1.76));

            // The centre disc radius is the larger of 2 times resScale and 0.28 times armLen. For
            // example, armLen 20 with resScale 1 gives max(2, 5.6), which is 5.6.
            DrawOpticalBokeh(dc, x, y, Math.Max(2.0 * resScale, armLen * 0.28), col, alpha * 0.96, false);
        }

        private static void DrawAnamorphicFlare(DrawingContext dc, double x, double y, double hLen, double vLen, Color col, double alpha, double resScale)
        {
            // Only alpha gates drawing here. hLen and vLen are used as given.
            if (alpha < 0.02)
            {
                return;
            }

            double bodyW = Math.Max(0.75, 0.88 * resScale);

            LinearGradientBrush hb = new LinearGradientBrush();
            hb.StartPoint = new System.Windows.Point(0, 0);
            hb.EndPoint = new System.Windows.Point(1, 0);
            hb.GradientStops.Add(new GradientStop(C(0, col.R, col.G, col.B), 0.0));
            hb.GradientStops.Add(new GradientStop(WithAlpha(col, alpha * 0.82), 0.38));
            hb.GradientStops.Add(new GradientStop(WithAlpha(Colors.White, Math.Min(1.0, alpha * 0.96)), 0.50));
            hb.GradientStops.Add(new GradientStop(WithAlpha(col, alpha * 0.82), 0.62));
            hb.GradientStops.Add(new GradientStop(C(0, col.R, col.G, col.B), 1.0));
            // The horizontal and vertical extents come independently from hLen and vLen. The
            // vertical brush has a slightly wider and brighter colour band (stops at 0.36 and 0.64
            // with 0.86 alpha) than the horizontal one (0.38 and 0.62 with 0.82).
            dc.DrawRectangle(hb, null, new Rect(x - hLen, y - bodyW * 0.5, hLen * 2.0, bodyW));

            LinearGradientBrush vb = new LinearGradientBrush();
            vb.StartPoint = new System.Windows.Point(0, 0);
            vb.EndPoint = new System.Windows.Point(0, 1);
            vb.GradientStops.Add(new GradientStop(C(0, col.R, col.G, col.B), 0.0));
            vb.GradientStops.Add(new GradientStop(WithAlpha(col, alpha * 0.86), 0.36));
            vb.GradientStops.Add(new GradientStop(WithAlpha(Colors.White, Math.Min(1.0, alpha * 0.96)), 0.50));
            vb.GradientStops.Add(new GradientStop(WithAlpha(col, alpha * 0.86), 0.64));
            vb.GradientStops.Add(new GradientStop(C(0, col.R, col.G, col.B), 1.0));
            dc.DrawRectangle(vb, null, new Rect(x - bodyW * 0.5, y - vLen, bodyW, vLen * 2.0));

            // The centre disc size follows hLen only: it is the larger of 1.8 times resScale and
            // 0.24 times hLen.
            DrawOpticalBokeh(dc, x, y, Math.Max(1.8 * resScale, hLen * 0.24), col, alpha * 0.92, false);
        }

        /// <summary>
        /// Draws three broken rings around (cx, cy) that rotate with localT. The solid arcs go into
        /// backDc, thicker translucent copies go into bloomDc when it is given, and twelve short
        /// ticks cross the middle ring.
        /// </summary>
        private static void DrawMagicCircuitArcs(
            DrawingContext backDc,
            DrawingContext bloomDc,
            double cx,
            double cy,
            double rBase,
            double localT,
            Color col,
            double alpha,
            double resScale)
        {
            // Rings with a base radius under 12 are not drawn.
            if (alpha < 0.02 || rBase < 12.0)
            {
                return;
            }

            // These three arrays are parallel and indexed by ring. They must stay the same length,
            // because the loop is bounded by rings.Length.
            double[] rings = new double[]
            {
                rBase * 0.72,
                rBase * 0.96,
                rBase * 1.18
            };
            double[] baseSpeed = new double[]
            {
                0.42,
                -0.28,
                0.20
            };
            double[] thickness = new double[]
            {
                0.95,
                1.35,
                0.85
            };

            for (int i = 0; i < rings.Length; i++)
            {
                double ring = rings[i];
                // Each ring turns at its own rate, and the middle ring's negative rate makes it
                // turn the other way. The i times 1.1 offset keeps the rings from starting
                // aligned.
                double baseAngle = localT * baseSpeed[i] + i * 1.1;
                // Arc starts are spaced 2π divided by gapCount apart, and each arc covers
                // sectorSpan. The rest of each interval is the gap. For the middle ring the
                // spacing is about 1.571, the arc is about 1.068 and the gap is about 0.503. For
                // the other rings the spacing is about 2.094, the arc about 1.319 and the gap
                // about 0.775.
                int gapCount = (i == 1) ? 4 : 3;
                double sectorSpan = (i == 1) ? 1.0681415022205298 : 1.319468914507713;
                // The middle ring uses a stronger alpha. The bloom pen is three times thicker at
                // 0.26 times alpha, and only the main pen has round caps.
                Pen arcPen = new Pen(new SolidColorBrush(WithAlpha(col, alpha * ((i == 1) ? 0.78 : 0.54))), thickness[i] * resScale);
                arcPen.StartLineCap = PenLineCap.Round;
                arcPen.EndLineCap = PenLineCap.Round;
                Pen bloomPen = new Pen(new SolidColorBrush(WithAlpha(col, alpha * 0.26)), thickness[i] * 3.0 * resScale);

                for (int gapIdx = 0; gapIdx < gapCount; gapIdx++)
                {
                    double startAngle = baseAngle + gapIdx * (Math.PI * 2.0 / gapCount);
                    double endAngle = startAngle + sectorSpan;

                    StreamGeometry geom = new StreamGeometry();
                    using (StreamGeometryContext gc = geom.Open())
                    {
                        // Each arc is a 16-segment polyline of 17 points. Multiplying y by 0.42
                        // flattens the circle into an ellipse. The figure is open and unfilled.
                        int segs = 16;
                        for (int si = 0; si <= segs; si++)
                        {
                            double a = Lerp(startAngle, endAngle, (double)si / segs);
                            System.Windows.Point p = new System.Windows.Point(cx + Math.Cos(a) * ring, cy + Math.Sin(a) * ring * 0.42);
                            if (si == 0)
                            {
                                gc.BeginFigure(p, false, false);
                            }
                            else
                            {
                                gc.LineTo(p, true, false);
                            }
                        }
                    }
                    // The geometry is frozen before it is drawn into one or both contexts.
                    geom.Freeze();

                    // The bloom copy is drawn before the solid arc, and only when a bloom context
                    // exists.
                    if (bloomDc != null)
                    {
                        bloomDc.DrawGeometry(null, bloomPen, geom);
                    }
                    backDc.DrawGeometry(null, arcPen, geom);
                }
            }

            // The twelve ticks sit π/6 apart and span the middle ring's radius plus and minus 4
            // times resScale, using the same 0.42 squash. They turn at -0.28 times localT, which
            // matches the middle ring, and they are drawn into backDc only.
            double focusR = rings[1];
            Pen zigZagPen = new Pen(new SolidColorBrush(WithAlpha(Colors.White, alpha * 0.72)), 0.9 * resScale);
            for (int zz = 0; zz < 12; zz++)
            {
                double zzAngle = (-localT * 0.28) + zz * (Math.PI / 6.0);
                double x0 = cx + Math.Cos(zzAngle) * (focusR - 4.0 * resScale);
                double y0 = cy + Math.Sin(zzAngle) * (focusR - 4.0 * resScale) * 0.42;
                double x1 = cx + Math.Cos(zzAngle) * (focusR + 4.0 * resScale);
                double y1 = cy + Math.Sin(zzAngle) * (focusR + 4.0 * resScale) * 0.42;
                backDc.DrawLine(zigZagPen, new System.Windows.Point(x0, y0), new System.Windows.Point(x1, y1));
            }
        }

        /// <summary>
        /// Draws a wavy stroke starting at x0 across spanW, whose visible window grows and then
        /// shrinks as prog advances.
        /// </summary>
        private static void DrawTaperedRibbon(
            DrawingContext dc,
            DrawingContext bloomDc,
            double x0,
            double y0,
            double spanW,
            double ampY,
            double prog,
            Color coreCol,
            Color glowCol,
            double alpha,
            double resScale)
        {
            if (alpha < 0.02 || prog < 0.02)
            {
                return;
            }

            int segs = 36;
            // r0 is the leading end and l0 the trailing end, both as fractions of spanW. The
            // head's input reaches 1 at prog 1/1.3 (about 0.77). The tail's input starts rising at
            // prog 0.34 and reaches 1 at prog 1.
            double r0 = EaseOutCubic(Clamp01(prog * 1.3));
            double l0 = EaseInOutQuad(Clamp01((prog - 0.34) / 0.66));

            // Nothing is drawn when the window between the two ends is 0.02 or narrower.
            if (r0 <= (l0 + 0.02))
            {
                return;
            }

            // The window is split into 36 separate lines so that width and alpha can change along
            // it. The taper is sin(π times si/36), so the first segment has taper 0 (alpha 0,
            // width 0.75 times resScale). At si 18 the taper is 1, giving full alpha and width 2.8
            // times resScale.
            for (int si = 0; si < segs; si++)
            {
                double t0 = Lerp(l0, r0, (double)si / segs);
                double t1 = Lerp(l0, r0, (double)(si + 1) / segs);
                double segT = (double)si / segs;
                double taper = Math.Sin(Math.PI * segT);

                double xa = x0 + t0 * spanW;
                // y follows a sine over 1.65π of the full span. Because it depends on the span
                // position t rather than on the segment index, the wave stays fixed in place while
                // the window slides along it.
                double ya = y0 + Math.Sin(t0 * Math.PI * 1.65) * ampY;
                double xb = x0 + t1 * spanW;
                double yb = y0 + Math.Sin(t1 * Math.PI * 1.65) * ampY;
                double w = (0.75 + 2.05 * taper) * resScale;

                if (bloomDc != null)
                {
                    // The bloom line is 2.4 times wider, at 0.55 times the core alpha.
                    Pen bPen = new Pen(new SolidColorBrush(WithAlpha(glowCol, alpha * taper * 0.55)), w * 2.4);
                    bPen.StartLineCap = PenLineCap.Round;
                    bPen.EndLineCap = PenLineCap.Round;
                    bloomDc.DrawLine(bPen, new System.Windows.Point(xa, ya), new System.Windows.Point(xb, yb));
                }

                Pen cPen = new Pen(new SolidColorBrush(WithAlpha(coreCol, alpha * taper)), w);
                cPen.StartLineCap = PenLineCap.Round;
                cPen.EndLineCap = PenLineCap.Round;
                dc.DrawLine(cPen, new System.Windows.Point(xa, ya), new System.Windows.Point(xb, yb));
            }
        }

        /// <summary>
        /// The crystal is a closed, filled four-point shape. Its tips lie 1.55 times sz above and
        /// below the centre. Its side points lie 0.44 times sz times tiltScale out, offset by 0.15
        /// times sz in opposite directions, which skews the shape.
        /// </summary>
        private static void DrawMicroCrystal(DrawingContext dc, double x, double y, double sz, double rotDeg, double tiltScale, Color fillC, Color specC, double alpha)
        {
            if (alpha < 0.02 || sz < 0.8)
            {
                return;
            }

            StreamGeometry g = new StreamGeometry();
            using (StreamGeometryContext ctx = g.Open())
            {
                ctx.BeginFigure(new System.Windows.Point(x, y - sz * 1.55), true, true);
                ctx.LineTo(new System.Windows.Point(x + sz * 0.44 * tiltScale, y - sz * 0.15), false, false);
                ctx.LineTo(new System.Windows.Point(x, y + sz * 1.55), false, false);
                ctx.LineTo(new System.Windows.Point(x - sz * 0.44 * tiltScale, y + sz * 0.15), false, false);
            }
            g.Freeze();

            // The rotation is about (x, y), and the Pop below must stay paired with this push.
            dc.PushTransform(new RotateTransform(rotDeg, x, y));
            // The fill runs at 55 degrees from specC to fillC.
            LinearGradientBrush fb = new LinearGradientBrush(WithAlpha(specC, alpha), WithAlpha(fillC, alpha * 0.86), 55.0);
            dc.DrawGeometry(fb, null, g);
            dc.Pop();
        }

        // 红樱风花瓣：倾斜缩放 + 旋转，渐变填充并描边
        private static void DrawRichSakuraPetal(DrawingContext dc, double x, double y, double sz, double rotDeg, double tiltScale, Color tipC, Color baseC, double alpha)
        {
            if (alpha < 0.02 || sz < 1.2)
            {
                return;
            }

            // The horizontal scale is clamped to at least 0.28, so a small or negative tiltScale
            // cannot collapse or mirror the petal. The scale is applied before the rotation, and
            // both are about (x, y).
            TransformGroup tg = new TransformGroup();
            tg.Children.Add(new ScaleTransform(Math.Max(0.28, tiltScale), 1.0, x, y));
            tg.Children.Add(new RotateTransform(rotDeg, x, y));
            dc.PushTransform(tg);

            LinearGradientBrush pb = new LinearGradientBrush(WithAlpha(baseC, alpha), WithAlpha(tipC, alpha * 0.92), 55.0);
            // The outline width is the larger of 0.45 and 0.06 times sz, so sz 10 gives 0.6.
            Pen pen = new Pen(new SolidColorBrush(WithAlpha(tipC, alpha * 0.35)), Math.Max(0.45, sz * 0.06));
            // MakeSakuraPetal receives 0.66 times sz and 1.12 times sz.
            dc.DrawGeometry(pb, pen, MakeSakuraPetal(x, y, sz * 0.66, sz * 1.12));
            dc.Pop();
        }

        // 火星带尾巴：速度线拖影 + 光晕
        private static void DrawCurvedEmberSpark(
            DrawingContext fxDc,
            DrawingContext bloomDc,
            double x, double y,
            double vx, double vy,
            double r,
            Color coreC,
            Color glowC,
            double alpha,
            double resScale)
        {
            if (alpha < 0.02 || r < 0.5)
            {
                return;
            }

            // The tail is drawn only above 12 times resScale, which also keeps speed above zero
            // before the divisions below.
            double speed = Math.Sqrt(vx * vx + vy * vy);
            if (speed > 12.0 * resScale)
            {
                // The tail is 0.14 times speed, capped at 24 times resScale, and points against
                // the velocity. With resScale 1, speed 100 gives 14 and speed 300 is capped to 24.
                double tailLen = Math.Min(24.0 * resScale, speed * 0.14);
                double ux = vx / speed;
                double uy = vy / speed;
                System.Windows.Point tail = new System.Windows.Point(x - ux * tailLen, y - uy * tailLen);
                LinearGradientBrush tb = new LinearGradientBrush(
                    WithAlpha(glowC, alpha * 0.78),
                    C(0, glowC.R, glowC.G, glowC.B),
                    new System.Windows.Point(0, 0),
                    new System.Windows.Point(1, 1));
                // Absolute mapping makes the gradient run from the spark to the tail tip in
                // drawing coordinates, replacing the points passed to the constructor.
                tb.MappingMode = BrushMappingMode.Absolute;
                tb.StartPoint = new System.Windows.Point(x, y);
                tb.EndPoint = tail;
                fxDc.DrawLine(
                    new Pen(tb, Math.Max(0.85, r * 0.62)) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round },
                    new System.Windows.Point(x, y), tail);
            }

            // The bloom glow needs a bloom context, alpha above 0.32 and a radius of at least 1.8
            // times resScale. It is drawn at 2.2 times the radius and 0.38 times alpha.
            if (bloomDc != null && alpha > 0.32 && r >= 1.8 * resScale)
            {
                double glowR = r * 2.2;
                DrawOpticalBokeh(bloomDc, x, y, glowR, glowC, alpha * 0.38, false);
            }

            // The core disc has radius 1.45 times r, and its centre alpha is 1.05 times alpha,
            // capped at 1.
            RadialGradientBrush rb = new RadialGradientBrush();
            rb.GradientStops.Add(new GradientStop(WithAlpha(coreC, Math.Min(1.0, alpha * 1.05)), 0.0));
            rb.GradientStops.Add(new GradientStop(WithAlpha(glowC, alpha * 0.84), 0.42));
            rb.GradientStops.Add(new GradientStop(C(0, glowC.R, glowC.G, glowC.B), 1.0));
            fxDc.DrawEllipse(rb, null, new System.Windows.Point(x, y), r * 1.45, r * 1.45);
        }
    }
}
