/*
 * Draws one glyph's outline and fill in a look picked by the event's art-style string, and builds
 * the extra shapes that glyph substitution and outline morphing use. DrawGlyphCoreByArtStyle
 * paints onto a DrawingContext. In most branches it strokes the glyph geometry with one or more
 * pens and fills it last, so later layers cover earlier ones. AttachSubGeoms walks a compiled line
 * and gives each visible glyph a substitute character's geometry, centred on that glyph. For
 * "path_morph_blend" it also stores 64 evenly spaced outline points for both the glyph and its
 * substitute, taken by SampleClosedOutline. BuildMorphedGeom turns two such equal-length point
 * arrays into one closed polygon for a mix value t.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace GalgameDorvolin {
    internal partial class Program {
        /// <summary>
        /// Picks a branch by exact match on ev.ArtStyle, and unknown styles fall to the last
        /// branch. Every thickness has a smaller value when isJp is set and is multiplied by
        /// resScale, so 2.4 at resScale 1.5 gives 3.6. Each colour's opacity argument is op times a
        /// per-layer factor. Where a branch strokes before it fills, the fill is drawn over the
        /// inner part of each stroke.
        /// </summary>
        private static void DrawGlyphCoreByArtStyle(DrawingContext dc, CompiledEvent ev, GlyphInfo g, bool isJp, double resScale, GlyphAnimState st, Color topC, Color midC, Color botC, double op) {
            ThemePalette P = ev.Theme;
            // The gradient runs top to bottom over the geometry's bounds, because (0,0)–(0,1) are
            // relative points. The middle stop sits at 0.52, just below centre. The first three
            // styles build their own gradient and leave this brush unused.
            LinearGradientBrush fillBrush = new LinearGradientBrush();
            fillBrush.StartPoint = new Point(0, 0);
            fillBrush.EndPoint = new Point(0, 1);
            fillBrush.GradientStops.Add(new GradientStop(topC, 0));
            fillBrush.GradientStops.Add(new GradientStop(midC, 0.52));
            fillBrush.GradientStops.Add(new GradientStop(botC, 1));
            if (ev.ArtStyle == "airy_halo") {
                // The top colour of the halo depends on the ink. Dark-ink palettes move toward
                // LitTop by KaraLit × 0.68, so KaraLit 0.5 gives a 34% blend. Light palettes
                // always blend halfway to white, whatever KaraLit is.
                Color c1 = WithAlpha((P.IsDarkInk ? LerpColor(P.BaseTop, P.LitTop, st.KaraLit * 0.68) : LerpColor(P.BaseTop, System.Windows.Media.Colors.White, 0.5)), op);
                Color c2 = WithAlpha(LerpColor(P.BaseBot, P.LitBot, st.KaraLit * 0.85), op);
                LinearGradientBrush halo = new LinearGradientBrush(c1, c2, 90.0);
                // The wide outer-sticker halo is stroked first. On light palettes the narrower
                // core stroke goes over it, and the fill goes on top.
                double halow = (isJp ? 4.2 : 5.6) * resScale;
                double coreThickness = (isJp ? 2.2 : 3.2) * resScale;
                Pen haloPen = new Pen(new SolidColorBrush(WithAlpha(P.OuterStickerColor, op * 0.92)), halow);
                haloPen.LineJoin = PenLineJoin.Round;
                dc.DrawGeometry(null, haloPen, g.Geom);
                if (!P.IsDarkInk) {
                    // The stroke colour shifts toward PrismCyan as KaraHit rises, by at most 42%
                    // when KaraHit is 1.
                    Color strokeColor = LerpColor(P.StrokeColor, P.PrismCyan, st.KaraHit * 0.42);
                    Pen corePen = new Pen(new SolidColorBrush(WithAlpha(strokeColor, op)), coreThickness);
                    corePen.LineJoin = PenLineJoin.Round;
                    dc.DrawGeometry(null, corePen, g.Geom);
                }
                dc.DrawGeometry(halo, null, g.Geom);
                // The sheen is a thin stroke drawn after the fill. It appears only for
                // non-Japanese glyphs with KaraHit above 0.12 and InnerSheenBoost above 0.05.
                // InnerSheenBoost only gates it; its opacity argument scales with KaraHit, so op 1
                // and KaraHit 0.5 give 0.36.
                if (!isJp && st.KaraHit > 0.12 && st.InnerSheenBoost > 0.05) {
                    Color sheenC = P.IsDarkInk ? P.LitTop : System.Windows.Media.Colors.White;
                    Pen sheen = new Pen(new SolidColorBrush(WithAlpha(sheenC, op * st.KaraHit * 0.72)), 0.95 * resScale);
                    sheen.LineJoin = PenLineJoin.Round;
                    dc.DrawGeometry(null, sheen, g.Geom);
                }
            } else if (ev.ArtStyle == "cinema_pure") {
                Color c1 = WithAlpha(LerpColor(P.BaseTop, P.LitTop, st.KaraLit * 0.75), op);
                Color c2 = WithAlpha(LerpColor(P.BaseBot, P.LitBot, st.KaraLit * 0.78), op);
                LinearGradientBrush core = new LinearGradientBrush(c1, c2, 90.0);
                // Dark-ink palettes get a thicker border in the outer-sticker colour. Light
                // palettes get a thinner border in the stroke colour.
                if (P.IsDarkInk) {
                    double borderTh = (isJp ? 2.6 : 3.6) * resScale;
                    Pen borderPen = new Pen(new SolidColorBrush(WithAlpha(P.OuterStickerColor, op * 0.88)), borderTh);
                    borderPen.LineJoin = PenLineJoin.Round;
                    dc.DrawGeometry(null, borderPen, g.Geom);
                } else {
                    double borderTh = (isJp ? 1.8 : 2.5) * resScale;
                    Pen borderPen = new Pen(new SolidColorBrush(WithAlpha(P.StrokeColor, op * 0.88)), borderTh);
                    borderPen.LineJoin = PenLineJoin.Round;
                    dc.DrawGeometry(null, borderPen, g.Geom);
                }
                dc.DrawGeometry(core, null, g.Geom);
                if (!isJp && st.KaraHit > 0.12 && st.InnerSheenBoost > 0.05) {
                    // The sheen colour depends on both the rhythm style and the ink.
                    // "twinkle_celesta" uses LitTop or a fixed colour, and every other rhythm
                    // style uses one of two other fixed colours.
                    Color sheenC = ev.RhythmStyle == "twinkle_celesta"
                        ? (P.IsDarkInk ? P.LitTop : C(255, 198, 240, 255))
                        : (P.IsDarkInk ? C(255, 186, 134, 64) : C(255, 248, 224, 166));
                    Pen sheen = new Pen(new SolidColorBrush(WithAlpha(sheenC, op * st.KaraHit * 0.68)), 0.95 * resScale);
                    sheen.LineJoin = PenLineJoin.Round;
                    dc.DrawGeometry(null, sheen, g.Geom);
                }
            } else if (ev.ArtStyle == "wafu_ink_minimal") {
                Color c1 = WithAlpha(LerpColor(P.BaseTop, P.LitTop, st.KaraLit * 0.78), op);
                Color c2 = WithAlpha(LerpColor(P.BaseBot, P.LitBot, st.KaraLit * 0.82), op);
                LinearGradientBrush core = new LinearGradientBrush(c1, c2, 90.0);
                if (P.IsDarkInk) {
                    double borderTh = (isJp ? 2.8 : 3.8) * resScale;
                    Pen borderPen = new Pen(new SolidColorBrush(WithAlpha(P.OuterStickerColor, op * 0.88)), borderTh);
                    borderPen.LineJoin = PenLineJoin.Round;
                    dc.DrawGeometry(null, borderPen, g.Geom);
                } else {
                    double borderTh = (isJp ? 2.0 : 2.6) * resScale;
                    // On light palettes the border tints toward a fixed colour by KaraHit × 0.55,
                    // so the border changes colour as the hit grows.
                    Color bc = LerpColor(P.StrokeColor, C(255, 86, 18, 30), st.KaraHit * 0.55);
                    Pen borderPen = new Pen(new SolidColorBrush(WithAlpha(bc, op * 0.88)), borderTh);
                    borderPen.LineJoin = PenLineJoin.Round;
                    dc.DrawGeometry(null, borderPen, g.Geom);
                }
                dc.DrawGeometry(core, null, g.Geom);
                if (!isJp && st.KaraHit > 0.12 && st.InnerSheenBoost > 0.05) {
                    Color sheenC = P.IsDarkInk ? C(255, 198, 52, 70) : C(255, 255, 210, 216);
                    Pen sheen = new Pen(new SolidColorBrush(WithAlpha(sheenC, op * st.KaraHit * 0.58)), 0.9 * resScale);
                    sheen.LineJoin = PenLineJoin.Round;
                    dc.DrawGeometry(null, sheen, g.Geom);
                }
            } else if (ev.ArtStyle == "pop_sticker") {
                // Draws a drop shadow offset by dx on both axes, filled and stroked with the
                // drop-plate colour at 82% of the outline width. Each PushTransform must be
                // matched by dc.Pop, or every later draw in this context stays offset.
                double dx = (isJp ? 2.4 : 3.6) * resScale;
                double outline = (isJp ? 4.6 : 7.4) * resScale;
                double inner = (isJp ? 2.1 : 3.2) * resScale;
                dc.PushTransform(new TranslateTransform(dx, dx));
                SolidColorBrush sb = new SolidColorBrush(WithAlpha(P.DropPlateColor, op * 0.88));
                Pen shadow = new Pen(sb, outline * 0.82);
                shadow.LineJoin = PenLineJoin.Round;
                dc.DrawGeometry(sb, shadow, g.Geom);
                dc.Pop();
                // The outer stroke is the widest, the inner stroke goes on top of it, and the
                // gradient fill covers both from the inside.
                Pen outer = new Pen(new SolidColorBrush(WithAlpha(P.OuterStickerColor, op)), outline);
                outer.LineJoin = PenLineJoin.Round;
                dc.DrawGeometry(null, outer, g.Geom);
                Pen innerPen = new Pen(new SolidColorBrush(WithAlpha(P.StrokeColor, op)), inner);
                innerPen.LineJoin = PenLineJoin.Round;
                dc.DrawGeometry(null, innerPen, g.Geom);
                dc.DrawGeometry(fillBrush, null, g.Geom);
            } else if (ev.ArtStyle == "sakura_storybook") {
                // Two strokes, the wider outer-sticker one first, then the fill. The same layer
                // order is used by most of the branches below.
                double w1 = (isJp ? 3.6 : 5.4) * resScale;
                double w2 = (isJp ? 2.0 : 3.0) * resScale;
                Pen p1 = new Pen(new SolidColorBrush(WithAlpha(P.OuterStickerColor, op * 0.86)), w1);
                p1.LineJoin = PenLineJoin.Round;
                dc.DrawGeometry(null, p1, g.Geom);
                Pen p2 = new Pen(new SolidColorBrush(WithAlpha(P.StrokeColor, op * 0.96)), w2);
                p2.LineJoin = PenLineJoin.Round;
                dc.DrawGeometry(null, p2, g.Geom);
                dc.DrawGeometry(fillBrush, null, g.Geom);
            } else if (ev.ArtStyle == "eclipse_obsidian") {
                double th1 = (isJp ? 3.8 : 5.4) * resScale;
                double th2 = (isJp ? 1.5 : 2.1) * resScale;
                Pen p1 = new Pen(new SolidColorBrush(WithAlpha(P.StrokeColor, op)), th1);
                p1.LineJoin = PenLineJoin.Round;
                dc.DrawGeometry(null, p1, g.Geom);
                Pen p2 = new Pen(new SolidColorBrush(WithAlpha(P.OuterStickerColor, op * 0.7)), th2);
                p2.LineJoin = PenLineJoin.Round;
                dc.DrawGeometry(null, p2, g.Geom);
                dc.DrawGeometry(fillBrush, null, g.Geom);
            } else if (ev.ArtStyle == "ribbon_banner") {
                double th = (isJp ? 2.0 : 2.8) * resScale;
                Pen p = new Pen(new SolidColorBrush(WithAlpha(P.StrokeColor, op)), th);
                p.LineJoin = PenLineJoin.Round;
                dc.DrawGeometry(null, p, g.Geom);
                dc.DrawGeometry(fillBrush, null, g.Geom);
            } else if (ev.ArtStyle == "wafu_sumi_gold") {
                double th = (isJp ? 1.8 : 2.6) * resScale;
                Pen p = new Pen(new SolidColorBrush(WithAlpha(P.StrokeColor, op * 0.92)), th);
                p.LineJoin = PenLineJoin.Round;
                dc.DrawGeometry(null, p, g.Geom);
                dc.DrawGeometry(fillBrush, null, g.Geom);
                // The gold stroke is drawn after the fill, so it sits on top of the glyph. Only
                // keyword glyphs that are not Japanese get it.
                if (!isJp && g.IsKeyword) {
                    Pen gold = new Pen(new SolidColorBrush(WithAlpha(P.OuterStickerColor, op * 0.65)), 1.3 * resScale);
                    gold.LineJoin = PenLineJoin.Round;
                    dc.DrawGeometry(null, gold, g.Geom);
                }
            } else if (ev.ArtStyle == "cyber_hud_terminal") {
                double th1 = (isJp ? 2.6 : 3.8) * resScale;
                double th2 = (isJp ? 1.0 : 1.4) * resScale;
                Pen main = new Pen(new SolidColorBrush(WithAlpha(P.StrokeColor, op)), th1);
                // Miter joins keep sharp corners, where the other styles use round joins.
                main.LineJoin = PenLineJoin.Miter;
                dc.DrawGeometry(null, main, g.Geom);
                Pen edge = new Pen(new SolidColorBrush(WithAlpha(P.OuterStickerColor, op * 0.78)), th2);
                edge.LineJoin = PenLineJoin.Miter;
                dc.DrawGeometry(null, edge, g.Geom);
                dc.DrawGeometry(fillBrush, null, g.Geom);
            } else if (ev.ArtStyle == "gothic_stained_glass") {
                double th1 = (isJp ? 4.2 : 6.0) * resScale;
                double th2 = (isJp ? 1.6 : 2.4) * resScale;
                Pen lead = new Pen(new SolidColorBrush(WithAlpha(P.StrokeColor, op)), th1);
                lead.LineJoin = PenLineJoin.Round;
                dc.DrawGeometry(null, lead, g.Geom);
                Pen glass = new Pen(new SolidColorBrush(WithAlpha(P.OuterStickerColor, op * 0.85)), th2);
                glass.LineJoin = PenLineJoin.Round;
                dc.DrawGeometry(null, glass, g.Geom);
                dc.DrawGeometry(fillBrush, null, g.Geom);
            } else if (ev.ArtStyle == "papercut_diorama") {
                double dx = (isJp ? 2.0 : 3.2) * resScale;
                double dy = (isJp ? 2.6 : 4.2) * resScale;
                // Non-Japanese outlines are thicker on dark-ink palettes (5.0) than on light ones
                // (3.8). Japanese glyphs always use 3.2. All three are multiplied by resScale.
                double outline = (isJp ? 3.2 : (P.IsDarkInk ? 5.0 : 3.8)) * resScale;
                dc.PushTransform(new TranslateTransform(dx, dy));
                Color shadowC = P.IsDarkInk ? P.DropPlateColor : P.StrokeColor;
                SolidColorBrush shadowBrush = new SolidColorBrush(WithAlpha(shadowC, op * 0.48));
                // The shadow uses one brush at 48% of op for both fill and stroke. It is shifted
                // down and right by (dx, dy), and the next line's Pop undoes that shift.
                dc.DrawGeometry(shadowBrush, new Pen(shadowBrush, outline * 0.72) { LineJoin = PenLineJoin.Round }, g.Geom);
                dc.Pop();
                Color cut = P.IsDarkInk ? P.OuterStickerColor : P.StrokeColor;
                Pen cutEdge = new Pen(new SolidColorBrush(WithAlpha(cut, op * 0.96)), outline);
                cutEdge.LineJoin = PenLineJoin.Round;
                dc.DrawGeometry(null, cutEdge, g.Geom);
                dc.DrawGeometry(fillBrush, null, g.Geom);
            } else if (ev.ArtStyle == "film_celluloid") {
                double border = (isJp ? 4.2 : 6.0) * resScale;
                double inner = (isJp ? 2.1 : 3.0) * resScale;
                Pen haze = new Pen(new SolidColorBrush(WithAlpha(P.OuterStickerColor, op * 0.34)), border);
                haze.LineJoin = PenLineJoin.Round;
                dc.DrawGeometry(null, haze, g.Geom);
                Pen core = new Pen(new SolidColorBrush(WithAlpha(P.StrokeColor, op * 0.96)), inner);
                core.LineJoin = PenLineJoin.Round;
                dc.DrawGeometry(null, core, g.Geom);
                dc.DrawGeometry(fillBrush, null, g.Geom);
            } else if (ev.ArtStyle == "risograph_zine") {
                double offset = (isJp ? 1.8 : 2.8) * resScale;
                // Two flat copies go behind the stroke: cyan shifted up and left, magenta shifted
                // down and right. Their vertical shifts differ (0.45 against 0.55 of offset), so
                // the two copies are not mirror images.
                dc.PushTransform(new TranslateTransform(-offset, -offset * 0.45));
                dc.DrawGeometry(new SolidColorBrush(WithAlpha(P.PrismCyan, op * 0.44)), null, g.Geom);
                dc.Pop();
                dc.PushTransform(new TranslateTransform(offset, offset * 0.55));
                dc.DrawGeometry(new SolidColorBrush(WithAlpha(P.PrismMagenta, op * 0.42)), null, g.Geom);
                dc.Pop();
                double th = (isJp ? 2.4 : 3.4) * resScale;
                Pen p = new Pen(new SolidColorBrush(WithAlpha(P.StrokeColor, op * 0.92)), th);
                p.LineJoin = PenLineJoin.Round;
                dc.DrawGeometry(null, p, g.Geom);
                dc.DrawGeometry(fillBrush, null, g.Geom);
            } else if (ev.ArtStyle == "wax_seal_epistolary") {
                double th1 = (isJp ? 3.8 : 5.4) * resScale;
                double th2 = (isJp ? 1.8 : 2.5) * resScale;
                Pen main = new Pen(new SolidColorBrush(WithAlpha(P.StrokeColor, op * 0.96)), th1);
                main.LineJoin = PenLineJoin.Round;
                dc.DrawGeometry(null, main, g.Geom);
                Pen edge = new Pen(new SolidColorBrush(WithAlpha(P.OuterStickerColor, op * 0.58)), th2);
                edge.LineJoin = PenLineJoin.Round;
                dc.DrawGeometry(null, edge, g.Geom);
                dc.DrawGeometry(fillBrush, null, g.Geom);
            } else if (ev.ArtStyle == "crt_vhs_retro") {
                double dx = (isJp ? 2.0 : 3.2) * resScale;
                // The colour fringes are offset only horizontally, by ±dx, with no vertical shift.
                dc.PushTransform(new TranslateTransform(-dx, 0));
                dc.DrawGeometry(new SolidColorBrush(WithAlpha(P.PrismCyan, op * 0.48)), null, g.Geom);
                dc.Pop();
                dc.PushTransform(new TranslateTransform(dx, 0));
                dc.DrawGeometry(new SolidColorBrush(WithAlpha(P.PrismMagenta, op * 0.46)), null, g.Geom);
                dc.Pop();
                double th = (isJp ? 2.6 : 3.8) * resScale;
                Pen p = new Pen(new SolidColorBrush(WithAlpha(P.StrokeColor, op * 0.96)), th);
                p.LineJoin = PenLineJoin.Round;
                dc.DrawGeometry(null, p, g.Geom);
                dc.DrawGeometry(fillBrush, null, g.Geom);
            } else if (ev.ArtStyle == "steampunk_blueprint") {
                double th = (isJp ? 2.4 : 3.4) * resScale;
                Pen main = new Pen(new SolidColorBrush(WithAlpha(P.StrokeColor, op)), th);
                main.LineJoin = PenLineJoin.Miter;
                dc.DrawGeometry(null, main, g.Geom);
                Pen annot = new Pen(new SolidColorBrush(WithAlpha(P.OuterStickerColor, op * 0.65)), 1.0 * resScale);
                annot.LineJoin = PenLineJoin.Miter;
                dc.DrawGeometry(null, annot, g.Geom);
                dc.DrawGeometry(fillBrush, null, g.Geom);
            } else if (ev.ArtStyle == "editorial_glass") {
                double th = (isJp ? 1.9 : 2.6) * resScale;
                Pen p = new Pen(new SolidColorBrush(WithAlpha(P.StrokeColor, op * 0.92)), th);
                p.LineJoin = PenLineJoin.Round;
                dc.DrawGeometry(null, p, g.Geom);
                dc.DrawGeometry(fillBrush, null, g.Geom);
            } else {
                // The fallback stroke is slightly thinner for the "center_slogan" anchor (4.2
                // against 4.8) on non-Japanese glyphs.
                double th = (isJp ? 3.2 : (ev.Anchor == "center_slogan" ? 4.2 : 4.8)) * resScale;
                Pen p = new Pen(new SolidColorBrush(WithAlpha(P.StrokeColor, op)), th);
                p.LineJoin = PenLineJoin.Round;
                dc.DrawGeometry(null, p, g.Geom);
                dc.DrawGeometry(fillBrush, null, g.Geom);
            }
        }


        // ── 形态蒸发：主字符轮廓顶点采样 ──
        private static Point[] SampleClosedOutline(Geometry geom, int nPts) {
            // Returns null for a missing geometry, for fewer than 8 requested points, or for no
            // usable figure, so callers must handle null.
            if (geom == null || nPts < 8) return null;
            // Flattening with a 0.6 absolute tolerance turns curves into straight pieces. That is
            // why the loop below reads only LineSegment and PolyLineSegment points and skips other
            // segment types.
            PathGeometry fp = geom.GetFlattenedPathGeometry(0.6, ToleranceType.Absolute);
            if (fp.Figures.Count == 0) return null;
            // Only the figure with the longest perimeter is kept. Other figures of the geometry,
            // such as holes or separate strokes, are not sampled.
            PathFigure best = null; double bestLen = -1;
            List<Point> bestPts = null;
            foreach (PathFigure fig in fp.Figures) {
                List<Point> pts = new List<Point>();
                pts.Add(fig.StartPoint);
                foreach (PathSegment seg in fig.Segments) {
                    LineSegment ls = seg as LineSegment;
                    if (ls != null) { pts.Add(ls.Point); continue; }
                    PolyLineSegment pl = seg as PolyLineSegment;
                    if (pl != null) foreach (Point p in pl.Points) pts.Add(p);
                }
                if (pts.Count < 3) continue;
                // Repeating the start point closes the loop, so the edge back to the start counts
                // in the length and can be sampled.
                pts.Add(pts[0]);
                double len = 0;
                for (int i = 1; i < pts.Count; i++) len += (pts[i]-pts[i-1]).Length;
                if (len > bestLen) { bestLen = len; best = fig; bestPts = pts; }
            }
            // A perimeter under 1 unit is treated as unusable.
            if (best == null || bestPts == null || bestLen < 1.0) return null;

            Point[] sampled = new Point[nPts];
            // The samples are spaced evenly along the perimeter. With length 128 and 64 points,
            // the gap is 2, and targets run from 0 to 126, so the start point is not repeated at
            // the end.
            double gap = bestLen / nPts;
            int j = 1; double accum = 0;
            for (int i = 0; i < nPts; i++) {
                double target = i * gap;
                // The targets only grow, so j and accum carry over from one sample to the next.
                // Here accum is the arc length up to bestPts[j-1]. The loop stops at the last
                // segment, so j stays within range even if rounding leaves target just past the
                // total.
                while (j < bestPts.Count-1) {
                    double stepLen = (bestPts[j]-bestPts[j-1]).Length;
                    if (accum + stepLen >= target) break;
                    accum += stepLen; j++;
                }
                Point p0 = bestPts[j-1];
                Point p1 = bestPts[Math.Min(j, bestPts.Count-1)];
                double segLen = (p1-p0).Length;
                // ratio is the position within the current segment, clamped to 0–1. A segment of
                // near-zero length takes its start point.
                double ratio = segLen > 1e-5 ? Clamp01((target-accum)/segLen) : 0;
                sampled[i] = new Point(Lerp(p0.X,p1.X,ratio), Lerp(p0.Y,p1.Y,ratio));
            }
            return sampled;
        }

        private static Geometry BuildMorphedGeom(Point[] a, Point[] b, double t) {
            // The two arrays must have equal length and at least 4 points, since vertices are
            // paired by index. Otherwise the method returns null.
            if (a == null || b == null || a.Length != b.Length || a.Length < 4) return null;
            StreamGeometry sg = new StreamGeometry();
            using (StreamGeometryContext ctx = sg.Open()) {
                for (int i = 0; i < a.Length; i++) {
                    Point p = new Point(Lerp(a[i].X, b[i].X, t), Lerp(a[i].Y, b[i].Y, t));
                    // The figure is begun as filled and closed, so the last vertex joins back to
                    // the first without an extra LineTo.
                    if (i == 0) ctx.BeginFigure(p, true, true);
                    else ctx.LineTo(p, true, false);
                }
            }
            // Freezing makes the geometry read-only, and it stays that way from here on.
            sg.Freeze();
            return sg;
        }

        // ── sub几何体注入 ──
        private static void AttachSubGeoms(CompiledEvent ev, CompiledLine line, string fontName, FontWeight fw, double fontSize) {
            // Does nothing when there is no line or no sub effect. ev itself is used without a
            // null check.
            if (line == null || String.IsNullOrEmpty(ev.SubFx)) return;
            string[] symBank = { "◇","〇","十","一","△","×" };
            Typeface tf = new Typeface(ResolveFontFamily(fontName), FontStyles.Normal, fw, FontStretches.Normal);
            string from = ev.SubFrom ?? "";
            List<string> fromChars = new List<string>();
            if (!String.IsNullOrEmpty(from)) {
                // Splits SubFrom by text elements, so surrogate pairs and combining sequences stay
                // whole. Whitespace elements are dropped.
                StringInfo si = new StringInfo(from);
                for (int i = 0; i < si.LengthInTextElements; i++) {
                    string ch = si.SubstringByTextElements(i, 1);
                    if (!String.IsNullOrWhiteSpace(ch)) fromChars.Add(ch);
                }
            }
            // chi counts only the glyphs that get a substitute, so spaces do not use up a
            // character. For SubFrom "ab" and glyphs x, space, y, z, the substitutes are a, b, a.
            int chi = 0;
            foreach (GlyphInfo g in line.Glyphs) {
                if (g.IsSpace || g.Geom == null) continue;
                string ch;
                // "symbol_morph_lock" always cycles through the symbol bank and ignores SubFrom.
                // Other effects use the SubFrom characters when there are any, and the bank
                // otherwise.
                if (ev.SubFx == "symbol_morph_lock") ch = symBank[chi % symBank.Length];
                else if (fromChars.Count > 0) ch = fromChars[chi % fromChars.Count];
                else ch = symBank[chi % symBank.Length];
                chi++;
                // The substitute is laid out at 94% of the line's font size. Only its geometry is
                // used, so the brush has no effect.
                FormattedText fmt = new FormattedText(ch, System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, tf, fontSize * 0.94, Brushes.White);
                Geometry gg = fmt.BuildGeometry(new Point(0,0));
                Rect gb = gg.Bounds;
                // Substitutes with empty bounds, or a width of 0.5 or less, are skipped, and that
                // glyph's SubGeom is not changed.
                if (!gb.IsEmpty && gb.Width > 0.5) {
                    PathGeometry pg = gg.GetFlattenedPathGeometry(0.5, ToleranceType.Absolute);
                    // Moves the centre of the substitute's bounds onto the glyph centre. Bounds
                    // left 2, width 20, top −5, height 30 give centre (12, 10); with glyph centre
                    // (100, 50) the offset is (88, 40).
                    pg.Transform = new TranslateTransform(g.Cx - (gb.Left + gb.Width*0.5), g.Cy - (gb.Top + gb.Height*0.5));
                    pg.Freeze();
                    g.SubGeom = pg;
                    // 预采样形态蒸发顶点
                    if (ev.SubFx == "path_morph_blend") {
                        // Both outlines are sampled with the same count, 64, so the length check
                        // in BuildMorphedGeom passes. Either result may still be null, and then
                        // BuildMorphedGeom returns null.
                        g.SubMorphPts = SampleClosedOutline(pg, 64);
                        g.MainMorphPts = SampleClosedOutline(g.Geom, 64);
                    }
                }
            }
        }
    }
}
