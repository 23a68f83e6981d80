/*
 * Draws a single glyph through at most one transition effect, chosen from the progress values in
 * its GlyphAnimState. DrawShatteredOrSliced checks the effects in a fixed order, and the first
 * active one draws the glyph and returns. Each effect calls the supplied drawAction one or more
 * times, under clips and transforms pushed on the DrawingContext, to show only moving pieces,
 * bands or a growing shape of the glyph. Some effects then add a highlight whose strength follows
 * Sin(PI * progress). If no effect is active, the glyph goes to DrawSlicedOrFull with the state's
 * SliceSep.
 */
using System;
using System.Runtime;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.TextFormatting;
using System.Windows.Interop;
using System.Printing;
using System.Web.Script.Serialization;
using System.Security.Principal;

namespace GalgameDorvolin
{
    internal partial class Program
    {
        /// <summary>
        /// drawAction is expected to draw the whole glyph in its own coordinates, so every effect
        /// here controls what shows only through the clip and transform it pushes first. Every Push
        /// is matched by a Pop before the next drawAction or return, which leaves the context
        /// balanced for the caller. Two activity tests are used. Fields tested with "&gt; small
        /// threshold" count as inactive at zero. Fields tested with "&gt;= 0 &amp;&amp; &lt; 0.995"
        /// count as inactive when negative, and count as finished near 1, where control falls
        /// through to a later effect or to DrawSlicedOrFull.
        /// </summary>
        private static void DrawShatteredOrSliced(DrawingContext dc, GlyphInfo g, GlyphAnimState st, double resScale, Action drawAction)
        {
            // The katana cleave has the highest priority, so any other active progress value is
            // ignored while it runs.
            if (st.KatanaCleaveProg > 0.008)
            {
                double pk = st.KatanaCleaveProg;
                // The cut region is the glyph box grown by 28 px at scale 1. With W = 40 the width
                // is 96, cut = 19.2, and the cut line runs from Cy + 9.6 on the left to Cy - 9.6
                // on the right, a tilted slash through the centre.
                double expandCl = 28.0 * resScale;
                double Lk = g.X - expandCl;
                double Rk = g.X + g.W + expandCl;
                double Tk = g.Y - expandCl;
                double Bk = g.Y + g.H + expandCl;
                double cut = (Rk - Lk) * 0.20;
                double yCutL = g.Cy + cut * 0.5;
                double yCutR = g.Cy - cut * 0.5;
                // The two halves move apart along a fixed direction that is mostly horizontal. At
                // pk = 1 and scale 1, dab = 30, so the upper half shifts by (+27.9, -11.1) and the
                // lower half by the opposite amount.
                double dab = 30.0 * resScale * pk;
                double dxu = dab * 0.93;
                double dyu = -dab * 0.37;
                StreamGeometry geoU = new StreamGeometry();
                using (StreamGeometryContext guc = geoU.Open())
                {
                    guc.BeginFigure(new Point(Lk, Tk), true, true);
                    guc.LineTo(new Point(Rk, Tk), false, false);
                    guc.LineTo(new Point(Rk, yCutR), false, false);
                    guc.LineTo(new Point(Lk, yCutL), false, false);
                }
                geoU.Freeze();
                // The transform is pushed before the clip, so the clip polygon moves with the
                // upper half. The cut edge therefore travels with the piece instead of staying
                // fixed on screen.
                dc.PushTransform(new TranslateTransform(dxu, dyu));
                dc.PushClip(geoU);
                drawAction();
                dc.Pop();
                dc.Pop();
                StreamGeometry geoD = new StreamGeometry();
                using (StreamGeometryContext gdc = geoD.Open())
                {
                    gdc.BeginFigure(new Point(Lk, yCutL), true, true);
                    gdc.LineTo(new Point(Rk, yCutR), false, false);
                    gdc.LineTo(new Point(Rk, Bk), false, false);
                    gdc.LineTo(new Point(Lk, Bk), false, false);
                }
                geoD.Freeze();
                dc.PushTransform(new TranslateTransform(-dxu, -dyu));
                dc.PushClip(geoD);
                drawAction();
                dc.Pop();
                dc.Pop();
                // The slash highlight is drawn only while the pieces are moving. Its middle stop
                // is brightest at pk = 0.5, and both ends of the gradient fade to transparent.
                if (pk > 0.04 && pk < 0.92)
                {
                    double lineA = Math.Sin(Math.PI * pk) * 0.88;
                    LinearGradientBrush cbr = new LinearGradientBrush();
                    cbr.StartPoint = new Point(0, 1);
                    cbr.EndPoint = new Point(1, 0);
                    cbr.GradientStops.Add(new GradientStop(C(0, 255, 196, 214), 0));
                    cbr.GradientStops.Add(new GradientStop(C((Byte)(255.0 * lineA), 255, 246, 248), 0.5));
                    cbr.GradientStops.Add(new GradientStop(C(0, 255, 196, 214), 1));
                    dc.DrawLine(new Pen(cbr, 1.65 * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, new Point(g.X - 6.0 * resScale, yCutL), new Point(g.X + g.W + 6.0 * resScale, yCutR));
                }
                return;
            }
            if (st.CrystalFacetProg >= 0.0 && st.CrystalFacetProg < 0.995)
            {
                double pc = st.CrystalFacetProg;
                // The scale has a floor of 0.02 so the clip diamond never collapses to zero size
                // at the start.
                double scc = Math.Max(0.02, pc);
                double hh = (g.W * 0.78 + 16.0 * resScale) * scc;
                double vv = (g.H * 0.82 + 16.0 * resScale) * scc;
                // Bulge shifts the top and bottom points of the diamond sideways in opposite
                // directions, so early frames look skewed. At pc = 1 the bulge is 0, giving a
                // symmetric diamond of half-width 0.78W + 16 and half-height 0.82H + 16, which is
                // larger than the glyph.
                double bulge = (1.0 - pc) * 0.32;
                StreamGeometry geoC = new StreamGeometry();
                using (StreamGeometryContext gcc = geoC.Open())
                {
                    gcc.BeginFigure(new Point(g.Cx + hh * bulge, g.Cy - vv), true, true);
                    gcc.LineTo(new Point(g.Cx + hh, g.Cy - vv * 0.12), false, false);
                    gcc.LineTo(new Point(g.Cx - hh * bulge, g.Cy + vv), false, false);
                    gcc.LineTo(new Point(g.Cx - hh, g.Cy + vv * 0.12), false, false);
                }
                geoC.Freeze();
                dc.PushClip(geoC);
                drawAction();
                dc.Pop();
                // The facet outline fades in and out with the progress and is hidden near both
                // ends.
                if (pc > 0.05 && pc < 0.93)
                {
                    double ea = Math.Sin(Math.PI * pc) * 0.92;
                    dc.DrawGeometry(null, new Pen(new SolidColorBrush(C((Byte)(255.0 * ea), 255, 224, 158)), 2.1 * resScale), geoC);
                }
                return;
            }
            if (st.FlutedGlassProg > 0.008)
            {
                double pf = st.FlutedGlassProg;
                double padX = 18.0 * resScale;
                double padY = 18.0 * resScale;
                double x0f = g.X - padX;
                double wTotf = g.W + padX * 2.0;
                // The Math.Max call returns 7.2 * resScale for any positive scale, so strip count
                // depends only on the padded width. With W = 40 at scale 1, wTotf = 76, which
                // gives 11 strips of about 6.91 px. At least 4 strips are always used.
                double stripW = Math.Max(4.5 * resScale, 7.2 * resScale);
                int nStrip = Math.Max(4, (int)Math.Ceiling(wTotf / stripW));
                double stf = wTotf / nStrip;
                for (int si = 0; si < nStrip; si++)
                {
                    double cxS = x0f + si * stf;
                    // Offsets are sinusoidal in the strip index and phased by g.Index, so
                    // neighbouring glyphs ripple differently. The horizontal swing reaches 14.5 px
                    // and the vertical swing 3.2 px at pf = 1.
                    double offX = Math.Sin(si * 1.18 + g.Index * 0.72) * 14.5 * resScale * pf;
                    double offY = Math.Cos((si * 1.18 + g.Index * 0.72) * 0.75) * 3.2 * resScale * pf;
                    // Here the clip is pushed before the transform, so each strip window stays
                    // fixed while the glyph slides inside it. The extra 0.5 px overlap hides
                    // hairline seams between strips.
                    dc.PushClip(new RectangleGeometry(new Rect(cxS, g.Y - padY, stf + 0.5, g.H + padY * 2.0)));
                    dc.PushTransform(new TranslateTransform(offX, offY));
                    drawAction();
                    dc.Pop();
                    dc.Pop();
                    // A thin glint is drawn on every even strip only, while pf is in the middle of
                    // its range.
                    if (pf > 0.06 && pf < 0.94 && (si % 2 == 0))
                    {
                        double ls = Math.Sin(Math.PI * pf) * 0.38;
                        LinearGradientBrush sb = new LinearGradientBrush(C(0, 255, 255, 255), C((Byte)(255.0 * ls), 236, 248, 255), 90.0);
                        dc.DrawRectangle(sb, null, new Rect(cxS, g.Y - 4.0 * resScale, 0.9 * resScale, g.H + 8.0 * resScale));
                    }
                }
                return;
            }
            if (st.GratingInterlaceProg > 0.008)
            {
                double pg = st.GratingInterlaceProg;
                int nStrip = 8;
                double pad = 10.0 * resScale;
                double hTotal = g.H + pad * 2.0;
                double hStrip = hTotal / nStrip;
                for (int si = 0; si < nStrip; si++)
                {
                    // Each band starts 0.042 later than the one above it. At pg = 0.5 the raw
                    // value is 0.64 for band 0 and 0.346 for band 7, before Clamp01 is applied.
                    double k = Clamp01(pg * 1.28 - si * 0.042);
                    // Bands alternate direction, so the glyph tears into interleaved left and
                    // right slats up to 112 px at scale 1.
                    double dir = (si % 2 == 0) ? 1.0 : -1.0;
                    double dx = dir * 112.0 * resScale * k;
                    double yTop = g.Y - pad + si * hStrip;
                    // The clip is widened by 160 px on each side so a fully shifted band still has
                    // room to show.
                    dc.PushClip(new RectangleGeometry(new Rect(g.X - 160.0 * resScale, yTop, g.W + 320.0 * resScale, hStrip + 0.6)));
                    dc.PushTransform(new TranslateTransform(dx, 0.0));
                    drawAction();
                    dc.Pop();
                    dc.Pop();
                    if (k > 0.08 && k < 0.92)
                    {
                        // Bars are drawn on even bands plus band 3. Bands where si % 4 == 0 get
                        // the dark bar with a cyan top edge, and the rest get the light bar with
                        // an amber edge. Both fade with st.Opacity.
                        if (si % 2 == 0 || si == 3)
                        {
                            double ba = Math.Sin(Math.PI * k) * st.Opacity;
                            double barW = g.W * (0.75 + 0.85 * k);
                            double bx = g.Cx - barW * 0.5 + dx * 0.45;
                            Color bc = (si % 4 == 0) ? C((Byte)(155.0 * ba), 24, 38, 56) : C((Byte)(168.0 * ba), 238, 248, 255);
                            dc.DrawRectangle(new SolidColorBrush(bc), null, new Rect(bx, yTop + 0.5, barW, Math.Max(1.8 * resScale, hStrip * 0.56)));
                            Color glowc = (si % 4 == 0) ? C((Byte)(215.0 * ba), 0, 212, 255) : C((Byte)(205.0 * ba), 255, 182, 54);
                            dc.DrawRectangle(new SolidColorBrush(glowc), null, new Rect(bx, yTop, barW, 1.15 * resScale));
                        }
                    }
                }
                return;
            }
            if (st.RainbowGratingProg > 0.008)
            {
                double prb = st.RainbowGratingProg;
                int nRb = 10;
                double padRb = 14.0 * resScale;
                double hRb = 22.0 * resScale;
                // The width is used here, so these ten strips are vertical columns across the
                // glyph, not rows.
                double hTotalRb = g.W + padRb * 2.0;
                double hStripRb = hTotalRb / nRb;
                Color[] palRb = new Color[] { C(255, 255, 72, 68), C(255, 255, 194, 52), C(255, 246, 252, 255), C(255, 36, 218, 255), C(255, 98, 86, 255) };
                for (int si = 0; si < nRb; si++)
                {
                    // The delay grows with distance from the middle column, up to 0.14 at the
                    // edges. Central columns therefore lead and outer ones lag. With prb * 1.24,
                    // even the edge columns reach 1 before prb = 1.
                    double kRb = Clamp01(prb * 1.24 - Math.Abs(si / (nRb - 1.0) - 0.5) * 0.28);
                    double xLeft = g.X - padRb + si * hStripRb;
                    // Columns alternate up and down by up to 26 px and wobble sideways by up to 16
                    // px, phased by g.Index.
                    double dirRb = (si % 2 == 0) ? -1.0 : 1.0;
                    double dxRb = Math.Sin(si * 1.35 + g.Index * 0.6) * 16.0 * resScale * kRb;
                    double dyRb = dirRb * 26.0 * resScale * kRb;
                    dc.PushClip(new RectangleGeometry(new Rect(xLeft, g.Y - hRb * 2.0, hStripRb + 0.6, g.H + hRb * 4.0)));
                    dc.PushTransform(new TranslateTransform(dxRb, dyRb));
                    drawAction();
                    dc.Pop();
                    dc.Pop();
                    if (kRb > 0.06 && kRb < 0.94)
                    {
                        double ba = Math.Sin(Math.PI * kRb) * st.Opacity * 0.5;
                        // The five-colour palette repeats every five columns. Each stripe fades to
                        // transparent at its top and bottom.
                        Color c = palRb[si % palRb.Length];
                        LinearGradientBrush br = new LinearGradientBrush();
                        br.StartPoint = new Point(0, 0);
                        br.EndPoint = new Point(0, 1);
                        br.GradientStops.Add(new GradientStop(C(0, c.R, c.G, c.B), 0.0));
                        br.GradientStops.Add(new GradientStop(WithAlpha(c, ba), 0.5));
                        br.GradientStops.Add(new GradientStop(C(0, c.R, c.G, c.B), 1.0));
                        dc.DrawRectangle(br, null, new Rect(xLeft, g.Y - 12.0 * resScale, Math.Max(1.6 * resScale, hStripRb * 0.42), g.H + 24.0 * resScale));
                    }
                }
                return;
            }
            if (st.HexCrystalProg >= 0.0 && st.HexCrystalProg < 0.995)
            {
                // The hexagon grows on an eased curve, but the emission strength below uses the
                // raw progress.
                double ph = EaseOutCubic(Clamp01(st.HexCrystalProg));
                // At full size the circumradius is 0.68 of the glyph diagonal plus 8 px. The
                // hexagon's inner radius, about 0.59 of the diagonal, is still larger than half
                // the diagonal, so the finished hexagon contains the whole glyph box.
                double span = Math.Sqrt(g.W * g.W + g.H * g.H) * 0.68 + 8.0 * resScale;
                double rAct = Math.Max(1.0, span * ph);
                // The hexagon starts turned by 30 degrees and untwists to 0 as it grows.
                double aRot = (1.0 - ph) * (Math.PI / 6.0);
                StreamGeometry geo = new StreamGeometry();
                Point[] vh = new Point[6];
                for (int vi = 0; vi < 6; vi++)
                {
                    double ang = aRot + vi * (Math.PI / 3.0);
                    vh[vi] = new Point(g.Cx + Math.Cos(ang) * rAct, g.Cy + Math.Sin(ang) * rAct);
                }
                using (StreamGeometryContext hc = geo.Open())
                {
                    hc.BeginFigure(vh[0], true, true);
                    for (int hi = 1; hi < 6; hi++) hc.LineTo(vh[hi], false, false);
                }
                geo.Freeze();
                dc.PushClip(geo);
                drawAction();
                dc.Pop();
                double aEm = Math.Sin(Math.PI * Clamp01(st.HexCrystalProg)) * st.Opacity;
                if (aEm > 0.03)
                {
                    LinearGradientBrush em = new LinearGradientBrush(
                        WithAlpha(C(255, 76, 212, 255), aEm * 0.96),
                        WithAlpha(C(255, 228, 102, 204), aEm * 0.92),
                        30.0);
                    // The shape gets a faint fill, a gradient rim, and a thinner white line inside
                    // it.
                    dc.DrawGeometry(new SolidColorBrush(WithAlpha(C(255, 198, 240, 255), aEm * 0.16)), new Pen(em, 2.5 * resScale) { LineJoin = PenLineJoin.Miter }, geo);
                    dc.DrawGeometry(null, new Pen(new SolidColorBrush(WithAlpha(Colors.White, aEm * 0.88)), 1.0 * resScale), geo);
                    double spike = rAct * 0.42;
                    Pen edgePen = new Pen(new SolidColorBrush(WithAlpha(C(255, 118, 218, 255), aEm * 0.82)), 1.35 * resScale)
                    {
                        StartLineCap = PenLineCap.Round,
                        EndLineCap = PenLineCap.Round
                    };
                    // Each spike leaves a vertex radially outward, with a length of 42% of the
                    // current radius.
                    for (int s = 0; s < 6; s++)
                    {
                        double ang = aRot + s * (Math.PI / 3.0);
                        Point a = new Point(
                            vh[s].X + Math.Cos(ang) * spike,
                            vh[s].Y + Math.Sin(ang) * spike
                        );
                        dc.DrawLine(edgePen, vh[s], a);
                    }
                }
                return;
            }
            if (st.FrostThawProg >= 0.0 && st.FrostThawProg < 0.995)
            {
                double pt = EaseOutCubic(Clamp01(st.FrostThawProg));
                // The frosted outline of the glyph's own geometry fades from 0.86 times opacity to
                // zero as the thaw completes.
                double afterVa = st.Opacity * Lerp(0.86, 0.0, pt);
                if (afterVa > 0.02)
                {
                    Color fc = C(255, 132, 218, 255);
                    dc.DrawGeometry(null, new Pen(new SolidColorBrush(WithAlpha(fc, afterVa)), 1.15 * resScale) { LineJoin = PenLineJoin.Round }, g.Geom);
                }
                double spanRa = Math.Sqrt(g.W * g.W + g.H * g.H) * 0.7 + 8.0 * resScale;
                double rAct = Math.Max(1.0, spanRa * pt);
                StreamGeometry geoRa = new StreamGeometry();
                using (StreamGeometryContext gc = geoRa.Open())
                {
                    for (int v = 0; v < 6; v++)
                    {
                        double ang = Math.PI / 6.0 + v * (Math.PI / 3.0);
                        // Vertices alternate between 1.06 and 0.94 of the radius. Starting at 30
                        // degrees, this makes a slightly uneven hexagon instead of a regular one.
                        double rr = rAct * (v % 2 == 0 ? 1.06 : 0.94);
                        Point a = new Point(g.Cx + Math.Cos(ang) * rr, g.Cy + Math.Sin(ang) * rr);
                        if (v == 0) gc.BeginFigure(a, true, true);
                        else gc.LineTo(a, false, false);
                    }
                }
                geoRa.Freeze();
                dc.PushClip(geoRa);
                drawAction();
                dc.Pop();
                // The rim gradient peaks at mid-thaw and is skipped when its alpha is below 0.03.
                double aFg = Math.Sin(Math.PI * pt) * st.Opacity * 0.85;
                if (aFg > 0.03)
                {
                    LinearGradientBrush fg = new LinearGradientBrush(WithAlpha(C(255, 138, 232, 255), aFg), WithAlpha(C(255, 255, 198, 218), aFg), -25);
                    dc.DrawGeometry(null, new Pen(fg, 1.55 * resScale), geoRa);
                }
                return;
            }
            if (st.GratingShutterProg >= 0.0 && st.GratingShutterProg < 0.995)
            {
                double pz = st.GratingShutterProg;
                int nZip = 12;
                double pad = 10.0 * resScale;
                double h = 14.0 * resScale;
                double wTot = g.W + pad * 2.0;
                double stripW = wTot / nZip;
                Color[] pal = new Color[] { C(255, 255, 92, 74), C(255, 255, 206, 68), C(255, 255, 255, 255), C(255, 38, 224, 255), C(255, 118, 92, 255) };
                for (int si = 0; si < nZip; si++)
                {
                    // ord runs from 0 for the first column to 1 for the last. With pz * 1.48 - ord
                    // * 0.48, the last column reaches full reveal exactly at pz = 1, and the first
                    // column reaches it at about pz = 0.68.
                    double ord = si / (double)Math.Max(1, nZip - 1);
                    double kS = EaseOutCubic(Clamp01(pz * 1.48 - ord * 0.48));
                    double leftS = g.X - pad + si * stripW;
                    // Each column opens from its left edge rightwards, by its strip width times
                    // the eased progress.
                    double reveal = stripW * kS;
                    // Columns with almost no opening are skipped, so no clip of near-zero width is
                    // pushed.
                    if (reveal > 0.3)
                    {
                        dc.PushClip(new RectangleGeometry(new Rect(leftS, g.Y - h, reveal + 0.5, g.H + h * 2.0)));
                        drawAction();
                        dc.Pop();
                    }

                    if (kS > 0.04 && kS < 0.95)
                    {
                        double va = Math.Sin(Math.PI * kS) * st.Opacity * 0.72;
                        Color col = pal[si % pal.Length];
                        LinearGradientBrush br = new LinearGradientBrush();
                        br.StartPoint = new Point(0, 0);
                        br.EndPoint = new Point(0, 1);
                        br.GradientStops.Add(new GradientStop(C(0, col.R, col.G, col.B), 0.0));
                        br.GradientStops.Add(new GradientStop(WithAlpha(col, va), 0.5));
                        br.GradientStops.Add(new GradientStop(C(0, col.R, col.G, col.B), 1.0));
                        // The coloured line sits on the moving edge of the reveal, so it tracks
                        // the shutter as the column opens.
                        dc.DrawRectangle(br, null, new Rect(leftS + reveal - 0.8 * resScale, g.Y - 8.0 * resScale, 1.5 * resScale, g.H + 16.0 * resScale));
                    }
                }
                return;
            }
            if (st.PrismSliceProg > 0.008)
            {
                int nS = 3;
                double expand = 18.0 * resScale;
                double hTotal = g.H + expand * 2.0;
                double hStrip = hTotal / nS;
                // The three bands shift by different signed amounts: the middle band moves left
                // and the outer bands move right.
                double[] shPx = new double[] { 1.15, -0.85, 0.95 };
                for (int s = 0; s < nS; s++)
                {
                    // Bands start 0.055 apart. With the 1.18 factor, even the last band reaches
                    // full offset before the progress ends, which leaves the glyph split into
                    // three displaced bands.
                    double kS = Clamp01(st.PrismSliceProg * 1.18 - s * 0.055);
                    double offX = shPx[s] * 94.0 * resScale * kS;
                    double yTop = g.Y - expand + s * hStrip;
                    dc.PushClip(new RectangleGeometry(new Rect(g.X - 150.0 * resScale, yTop, g.W + 300.0 * resScale, hStrip + 0.6)));
                    dc.PushTransform(new TranslateTransform(offX, 0.0));
                    drawAction();
                    dc.Pop();
                    dc.Pop();
                    if (kS > 0.06 && kS < 0.92)
                    {
                        double ea = Math.Sin(Math.PI * kS) * 0.88;
                        LinearGradientBrush ir = new LinearGradientBrush(C(0, 62, 186, 255), C((Byte)(255.0 * ea), 220, 248, 255), 0.0);
                        // The light streak follows its band at 40% of the band's offset.
                        dc.DrawRectangle(ir, null, new Rect(g.X + offX * 0.4 - 14.0 * resScale, yTop, g.W + 28.0 * resScale, 2.0 * resScale));
                    }
                }
                return;
            }
            if (st.SlitIrisProg >= 0.0 && st.SlitIrisProg < 0.995)
            {
                double pku = st.SlitIrisProg;
                double fullH = g.H * 0.62 + 14.0 * resScale;
                // A horizontal slit opens from the centre line. At pku = 1 its half-height is
                // 0.62H + 14 px, which covers the glyph fully. The 0.4 px floor keeps the clip
                // from being empty.
                double hh = Math.Max(0.4, fullH * pku);
                double expandX = 24.0 * resScale;
                dc.PushClip(new RectangleGeometry(new Rect(g.X - expandX, g.Cy - hh, g.W + expandX * 2.0, hh * 2.0)));
                drawAction();
                dc.Pop();
                if (pku > 0.03 && pku < 0.94)
                {
                    double seam = Math.Sin(Math.PI * pku) * 0.96;
                    LinearGradientBrush sb = new LinearGradientBrush();
                    sb.StartPoint = new Point(0, 0);
                    sb.EndPoint = new Point(1, 0);
                    sb.GradientStops.Add(new GradientStop(C(0, 82, 198, 255), 0.0));
                    sb.GradientStops.Add(new GradientStop(C((Byte)(255.0 * seam), 240, 252, 255), 0.5));
                    sb.GradientStops.Add(new GradientStop(C(0, 82, 198, 255), 1.0));
                    // The same seam brush is drawn along both the top and bottom edges of the
                    // slit, centred on them.
                    dc.DrawRectangle(sb, null, new Rect(g.X - 18.0 * resScale, g.Cy - hh - 1.1 * resScale, g.W + 36.0 * resScale, 2.2 * resScale));
                    dc.DrawRectangle(sb, null, new Rect(g.X - 18.0 * resScale, g.Cy + hh - 1.1 * resScale, g.W + 36.0 * resScale, 2.2 * resScale));
                }
                return;
            }
            if (st.InterlaceProg > 0.01)
            {
                int nStrip = 6;
                double pad = 20.0 * resScale;
                double hTotal = g.H + pad * 2.0;
                double hStrip = hTotal / nStrip;
                for (int si = 0; si < nStrip; si++)
                {
                    // This works like the grating interlace with six bands, a larger 135 px swing
                    // and a 0.045 stagger, but it draws no overlay bars.
                    double k = Clamp01(st.InterlaceProg * 1.25 - si * 0.045);
                    double dir = (si % 2 == 0) ? 1.0 : -1.0;
                    double dx = dir * 135.0 * resScale * k;
                    double yTop = g.Y - pad + si * hStrip;
                    dc.PushClip(new RectangleGeometry(new Rect(g.X - 180.0 * resScale, yTop, g.W + 360.0 * resScale, hStrip + 0.8)));
                    dc.PushTransform(new TranslateTransform(dx, 0.0));
                    drawAction();
                    dc.Pop();
                    dc.Pop();
                }
                return;
            }
            if (st.IrisProg >= 0.0 && st.IrisProg < 0.995)
            {
                double spanIr = Math.Sqrt(g.W * g.W + g.H * g.H) * 0.72 + 12.0 * resScale;
                double rAct = Math.Max(1.0, spanIr * st.IrisProg);
                // The octagon turns by 0.52 radians and unwinds to 0 as it expands to 0.72 of the
                // diagonal plus 12 px.
                double aRot = (1.0 - st.IrisProg) * 0.52;
                StreamGeometry geo = new StreamGeometry();
                using (StreamGeometryContext gc = geo.Open())
                {
                    for (int v = 0; v < 8; v++)
                    {
                        double ang = aRot + v * Math.PI * 0.25;
                        Point a = new Point(g.Cx + Math.Cos(ang) * rAct, g.Cy + Math.Sin(ang) * rAct);
                        if (v == 0) gc.BeginFigure(a, true, true);
                        else gc.LineTo(a, true, false);
                    }
                }
                geo.Freeze();
                dc.PushClip(geo);
                drawAction();
                dc.Pop();
                if (st.IrisProg > 0.04 && st.IrisProg < 0.94)
                {
                    double halo = Math.Sin(Math.PI * st.IrisProg) * 0.92;
                    dc.DrawGeometry(null, new Pen(new SolidColorBrush(C((Byte)(235.0 * halo), 245, 252, 255)), 2.0 * resScale), geo);
                }
                return;
            }
            if (st.InkBlotProg >= 0.0 && st.InkBlotProg < 0.995)
            {
                double span = Math.Sqrt(g.W * g.W + g.H * g.H) * 0.78 + 14.0 * resScale;
                double rAct = Math.Max(1.0, span * st.InkBlotProg);
                // The phase depends on g.Index, so every glyph gets a different blob outline that
                // stays stable from frame to frame.
                double noisePhase = g.Index * 1.73 + 0.5;
                StreamGeometry blob = new StreamGeometry();
                int segs = 24;
                using (StreamGeometryContext ib = blob.Open())
                {
                    for (int k = 0; k < segs; k++)
                    {
                        double ang = k * (Math.PI * 2.0 / segs);
                        // The two harmonics change the radius by at most 36% either way, so points
                        // lie between 0.64 and 1.36 times rAct.
                        double wob = 1.0 + 0.22 * Math.Sin(3.0 * ang + noisePhase) + 0.14 * Math.Cos(5.0 * ang - noisePhase * 1.4);
                        double rr = rAct * wob;
                        Point pt = new Point(g.Cx + Math.Cos(ang) * rr, g.Cy + Math.Sin(ang) * rr);
                        if (k == 0) ib.BeginFigure(pt, true, true);
                        else ib.LineTo(pt, true, false);
                    }
                }
                blob.Freeze();
                dc.PushClip(blob);
                drawAction();
                dc.Pop();
                // The sparkle dots are suppressed while InnerSheenBoost is above 0.01.
                if (st.InkBlotProg > 0.06 && st.InkBlotProg < 0.88 && st.InnerSheenBoost <= 0.01)
                {
                    double sheen = Math.Sin(Math.PI * st.InkBlotProg) * 0.78;
                    SolidColorBrush sb = new SolidColorBrush(C((Byte)(220.0 * sheen), 248, 224, 152));
                    for (int s = 0; s < 3; s++)
                    {
                        // The three dots are spaced about 120 degrees apart, at 1.08, 1.20 and
                        // 1.32 times the radius, so they sit just outside the blob's average edge.
                        double ang = noisePhase + s * 2.094;
                        double rr = rAct * (1.08 + s * 0.12);
                        dc.DrawEllipse(sb, null, new Point(g.Cx + Math.Cos(ang) * rr, g.Cy + Math.Sin(ang) * rr), 2.4 * resScale, 2.4 * resScale);
                    }
                }
                return;
            }
            if (st.DiagBlindProg >= 0.0 && st.DiagBlindProg < 0.995)
            {
                double wSweep = 22.0 * resScale;
                double diag = g.H * 0.5;
                // The sweep travels the padded width plus the slant. At progress 0 the slanted
                // right edge lies entirely left of the glyph and nothing shows. At progress 1 its
                // bottom end reaches X + W + 22 px, so the whole glyph is uncovered.
                double travW = g.W + diag + wSweep * 2.0;
                double sweepTopX = g.X - wSweep + travW * st.DiagBlindProg;
                StreamGeometry geo = new StreamGeometry();
                using (StreamGeometryContext gc = geo.Open())
                {
                    gc.BeginFigure(new Point(g.X - wSweep - diag, g.Y - wSweep), true, true);
                    gc.LineTo(new Point(sweepTopX, g.Y - wSweep), false, false);
                    gc.LineTo(new Point(sweepTopX - diag, g.Y + g.H + wSweep), false, false);
                    gc.LineTo(new Point(g.X - wSweep - diag, g.Y + g.H + wSweep), false, false);
                }
                geo.Freeze();
                dc.PushClip(geo);
                drawAction();
                dc.Pop();
                if (st.DiagBlindProg > 0.02 && st.DiagBlindProg < 0.96)
                {
                    Pen edge = new Pen(new SolidColorBrush(C(220, 255, 255, 255)), 2.2 * resScale);
                    // The edge line follows the slanted front of the reveal at 85% of its slant.
                    dc.DrawLine(edge, new Point(sweepTopX, g.Y - 4.0 * resScale), new Point(sweepTopX - diag * 0.85, g.Y + g.H + 4.0 * resScale));
                }
                return;
            }
            if (st.SplitFlapFold >= 0.0 && st.SplitFlapFold < 0.995)
            {
                double midY = g.Y + g.H * 0.5;
                double pad = 26.0 * resScale;
                // The upper half down to the hinge at midY is always drawn unchanged.
                dc.PushClip(new RectangleGeometry(new Rect(g.X - pad, g.Y - pad, g.W + pad * 2.0, midY - (g.Y - pad))));
                drawAction();
                dc.Pop();
                // sc goes from -1 at fold 0 to 1 at fold 1. Negative values mirror the clipped
                // upper half below the hinge as the falling flap. Positive values show the real
                // lower half unfolding. When the flap is almost edge-on, with |sc| at or under
                // 0.04, it is skipped.
                double ang = (1.0 - st.SplitFlapFold) * Math.PI;
                double sc = Math.Cos(ang);
                if (Math.Abs(sc) > 0.04)
                {
                    // The clips below are pushed after the scale, so they are in unflipped glyph
                    // coordinates and get mirrored together with the drawing.
                    dc.PushTransform(new ScaleTransform(1.0, sc, g.Cx, midY));
                    if (sc > 0.0)
                    {
                        dc.PushClip(new RectangleGeometry(new Rect(g.X - pad, midY, g.W + pad * 2.0, g.H + pad)));
                    }
                    else
                    {
                        dc.PushClip(new RectangleGeometry(new Rect(g.X - pad, g.Y - pad, g.W + pad * 2.0, midY - (g.Y - pad))));
                    }
                    drawAction();
                    dc.Pop();
                    dc.Pop();
                }
                // A dark hinge line at midY is drawn in every frame of the fold.
                dc.DrawLine(
                    new Pen(new SolidColorBrush(C(145, 20, 20, 30)), 1.4 * resScale),
                    new Point(g.X - 2.0 * resScale, midY),
                    new Point(g.X + g.W + 2.0 * resScale, midY));
                return;
            }
            if (st.ShatterProg > 0.015)
            {
                double p = st.ShatterProg;
                double expand = 18.0 * resScale;
                double L = g.X - expand;
                double R = g.X + g.W + expand;
                double T = g.Y - expand;
                double B = g.Y + g.H + expand;
                double cx = g.Cx, cy = g.Cy;
                // Six triangles fan out from the glyph centre to the corners and edge points of
                // the box grown by 18 px. The top edge is split near 52% of its width and the
                // bottom edge near 54%.
                Point[,] bases = new Point[6, 3];
                bases[0,0] = new Point(cx, cy); bases[0,1] = new Point(L, T); bases[0,2] = new Point(R*0.52+L*0.48, T);
                bases[1,0] = new Point(cx, cy); bases[1,1] = new Point(R*0.52+L*0.48, T); bases[1,2] = new Point(R, T);
                bases[2,0] = new Point(cx, cy); bases[2,1] = new Point(R, T); bases[2,2] = new Point(R, B);
                bases[3,0] = new Point(cx, cy); bases[3,1] = new Point(R, B); bases[3,2] = new Point(L*0.46+R*0.54, B);
                bases[4,0] = new Point(cx, cy); bases[4,1] = new Point(L*0.46+R*0.54, B); bases[4,2] = new Point(L, B);
                bases[5,0] = new Point(cx, cy); bases[5,1] = new Point(L, B); bases[5,2] = new Point(L, T);
                double[] dirX = new double[] { -0.75, 0.35, 1.05, 0.45, -0.55, -1.05 };
                double[] dirY = new double[] { -0.95, -0.85, 0.15, 0.95, 0.85, -0.1 };
                double[] rot = new double[] { -68.0, 52.0, 84.0, -58.0, 72.0, -92.0 };
                double spread = 112.0 * resScale * p;
                // scLocal is the only value that uses the rotated index. For a non-negative Index,
                // the rotation is 0 or 3, so alternate glyphs swap which shards fly farther. idx %
                // 3 gives distance factors of 0.78, 1.0 or 1.22, while direction and spin come
                // from k.
                int start = g.Index * 3;
                for (int k = 0; k < 6; k++)
                {
                    int idx = (k + start) % 6;
                    double scLocal = 0.78 + 0.44 * ((idx % 3) / 2.0);
                    double dx = dirX[k] * spread * scLocal;
                    double dy = dirY[k] * spread * scLocal;
                    double ang = rot[k] * p;
                    StreamGeometry tri = new StreamGeometry();
                    using (StreamGeometryContext tc = tri.Open())
                    {
                        tc.BeginFigure(bases[k, 0], true, true);
                        tc.LineTo(bases[k, 1], false, false);
                        tc.LineTo(bases[k, 2], false, false);
                    }
                    tri.Freeze();
                    // Each shard rotates and shrinks about the centre, to 82% at p = 1, and then
                    // moves by its own offset. The clip is pushed after this group, so the
                    // triangle travels with its piece.
                    TransformGroup tg = new TransformGroup();
                    tg.Children.Add(new RotateTransform(ang, cx, cy));
                    tg.Children.Add(new ScaleTransform(1.0 - 0.18 * p, 1.0 - 0.18 * p, cx, cy));
                    tg.Children.Add(new TranslateTransform(dx, dy));
                    dc.PushTransform(tg);
                    dc.PushClip(tri);
                    drawAction();
                    dc.Pop();
                    dc.Pop();
                }
                return;
            }
            // When no effect above is active, drawing passes to the slice-separation path with the
            // state's SliceSep.
            DrawSlicedOrFull(dc, g, st.SliceSep, drawAction);
        }
    }
}
