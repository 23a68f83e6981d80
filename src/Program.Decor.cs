/*
 * Draws the time-animated decoration around one compiled subtitle event, reading its anchor, art
 * style, preset, theme colours and line geometry and painting strokes, shapes and particles into
 * separate bloom, main and fx drawing contexts. A single envelope, warmthT, built from the fade-in
 * and fade-out timing, scales nearly every opacity, and most effects are skipped once it is 0.02
 * or less. Cinema art styles take an early exit through RenderThemeParticles. Otherwise one
 * exclusive if/else-if chain picks at most one base decoration, and a long run of independent
 * preset and art-style blocks then stack on top. All sizes scale with resScale, and every frame is
 * computed only from localT, dur and remT, with no state carried between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace GalgameDorvolin
{
    internal partial class Program
    {
        /// <summary>装饰层与氛围粒子：按锚点、画风与预设叠加到 bloom / main / fx 各层。</summary>
        static void RenderDecorAndParticles(DrawingContext bloomDc, DrawingContext mainDc, DrawingContext fxBackDc, DrawingContext fxFrontDc, CompiledEvent ev, double canvasW, double canvasH, double resScale, double localT, double dur, double remT)
        {
            // th is read for every colour below, so all effects take their palette from the
            // event's theme.
            var th = ev.Theme;
            // warmthT is the product of an entry ramp over localT and an exit ramp over remT, so
            // it rises after the event starts and falls before it ends. Each ramp window has a
            // floor: with FadeIn 0.5 the entry window is max(0.18, 0.425) = 0.425, while FadeIn
            // 0.1 gives 0.085 and is lifted to 0.18. Almost every alpha below is multiplied by it,
            // and most blocks also require warmthT > 0.02 before drawing anything.
            double warmthT = SmoothStep(0, Math.Max(0.18, ev.FadeIn * 0.85), localT) * SmoothStep(0, Math.Max(0.18, ev.FadeOut * 0.9), remT);
            // When IsCinemaArtStyle holds, the early return below means none of the anchor, preset
            // or art-style blocks further down run for this event.
            bool cinemaFlat = IsCinemaArtStyle(ev.ArtStyle);

            // 电影画风：credit_badge 只画细竖条，其余交给主题粒子
            if (cinemaFlat)
            {
                // In cinema styles only the credit_badge anchor gets its own mark, a thin vertical
                // bar on the front fx layer; other anchors draw nothing of their own here.
                if (ev.Anchor == "credit_badge" && warmthT > 0.02)
                {
                    // growT multiplies an eased rise over the first 0.32 s of localT by an exit
                    // ramp over FadeOut, so the bar grows in, holds, and shrinks as the event
                    // ends.
                    double growT = EaseOutQuart(Clamp01(localT / 0.32)) * SmoothStep(0, ev.FadeOut, remT);
                    // At resScale 1 and full growth the bar is 46 units tall; it is 1.8·resScale
                    // wide in every state.
                    double barH = 46 * resScale * growT;
                    double barX = 36 * resScale + ev.OffX;
                    // The rectangle's top is barY − barH/2, so the bar grows out from y =
                    // 50·resScale + OffY in both directions rather than downward from a fixed top
                    // edge.
                    double barY = 50 * resScale + ev.OffY;
                    // Only airy_halo uses the theme's stroke colour here; every other cinema style
                    // uses LineMid.
                    Color accent = ev.ArtStyle == "airy_halo" ? th.StrokeColor : th.LineMid;
                    fxFrontDc.DrawRectangle(new SolidColorBrush(WithAlpha(accent, warmthT * 0.82)), null, new Rect(barX, barY - barH * 0.5, 1.8 * resScale, barH));
                }
                // The bloom layer and both fx layers go to RenderThemeParticles, and the return
                // that follows skips everything else in this method, main-layer decorations
                // included.
                RenderThemeParticles(fxBackDc, fxFrontDc, bloomDc, ev, resScale, localT, dur, remT, warmthT);
                return;
            }

            // From here one if/else-if chain draws at most one base decoration: credit_badge
            // first, then magic_circle_bloom and water_ripple presets, then several art styles,
            // then center_slogan. The order sets precedence, so an event with preset water_ripple
            // and art style crest_foil gets only the ripple. The blocks after the chain are
            // separate ifs and can all draw on the same frame.
            if (ev.Anchor == "credit_badge" && warmthT > 0.02)
            {
                // The non-cinema credit badge eases in over 0.30 s with a cubic curve instead of
                // the quartic used above, and shares the same exit ramp over FadeOut.
                double growT = EaseOutCubic(Clamp01(localT / 0.30)) * SmoothStep(0, ev.FadeOut, remT);
                if (ev.ArtStyle == "eclipse_obsidian")
                {
                    // eclipse_obsidian draws one vertical bar twice with the same brush: a
                    // 5-unit-wide copy on the bloom layer shifted 1.5 units left, then a
                    // 2.8-unit-wide copy on the main layer, both centred on barY.
                    double outerW = 54 * resScale * growT;
                    double barX = 34 * resScale + ev.OffX;
                    double barY = 52 * resScale + ev.OffY;
                    // An angle of 90 makes the gradient run vertically, from BloomWide to
                    // PeakColor, and both colours carry the full warmthT factor.
                    var bloomBr = new LinearGradientBrush(WithAlpha(th.BloomWide, warmthT), WithAlpha(th.PeakColor, warmthT), 90);
                    bloomDc.DrawRectangle(bloomBr, null, new Rect(barX - 1.5 * resScale, barY - outerW * 0.5, 5 * resScale, outerW));
                    mainDc.DrawRectangle(bloomBr, null, new Rect(barX, barY - outerW * 0.5, 2.8 * resScale, outerW));
                }
                else if (ev.ArtStyle == "pop_sticker")
                {
                    // pop_sticker builds a 595×76 plate, scaled by resScale, at the top left;
                    // unlike the sakura and default branches, this plate follows OffX and OffY.
                    var back = new Rect(22 * resScale + ev.OffX, 16 * resScale + ev.OffY, 595 * resScale, 76 * resScale);
                    // The drop plate is the same rectangle shifted 5 units right and down and is
                    // drawn first, so the sticker plate drawn next covers all but its lower-right
                    // rim.
                    mainDc.DrawRoundedRectangle(new SolidColorBrush(WithAlpha(th.DropPlateColor, warmthT * 0.30)), null, new Rect(back.X + 5 * resScale, back.Y + 5 * resScale, back.Width, back.Height), 18 * resScale, 18 * resScale);
                    var br = new LinearGradientBrush(WithAlpha(th.StrokeColor, warmthT * 0.36), WithAlpha(th.RibbonRgb, warmthT * 0.26), 15);
                    // The outline pen uses OuterStickerColor at 82% of warmthT, much stronger than
                    // the 36% and 26% fill stops, so the border reads over the faint plate.
                    mainDc.DrawRoundedRectangle(br, new Pen(new SolidColorBrush(WithAlpha(th.OuterStickerColor, warmthT * 0.82)), 2.4 * resScale), back, 18 * resScale, 18 * resScale);
                    // The particle sits 14 units in from the plate's right edge and 6 below its
                    // top; its angle argument grows by 60 per unit of localT so it keeps turning
                    // for the whole event.
                    DrawParticle(mainDc, back.Right - 14 * resScale, back.Top + 6 * resScale, 12 * resScale, localT * 60, 4, WithAlpha(th.KeywordColor, warmthT));
                }
                else if (ev.ArtStyle == "sakura_storybook")
                {
                    // StartPoint (0,0) to EndPoint (1,0) runs the gradient left to right across
                    // the plate's bounding box; the inner stops at 0.14 and 0.78 carry RibbonRgb
                    // at 26% and 18% of warmthT.
                    var br = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 0) };
                    br.GradientStops.Add(new GradientStop(C(0, 255, 240, 248), 0));
                    br.GradientStops.Add(new GradientStop(WithAlpha(th.RibbonRgb, warmthT * 0.26), 0.14));
                    br.GradientStops.Add(new GradientStop(WithAlpha(th.RibbonRgb, warmthT * 0.18), 0.78));
                    br.GradientStops.Add(new GradientStop(C(0, 255, 240, 248), 1));
                    // This plate is drawn only into bloom, ignores OffX/OffY and does not grow;
                    // only the circle drawn next scales with growT.
                    bloomDc.DrawRoundedRectangle(br, null, new Rect(16 * resScale, 14 * resScale, 600 * resScale, 80 * resScale), 28 * resScale, 28 * resScale);
                    // The circle is centred at (36, 52)·resScale with a size argument of
                    // 24·resScale·growT and a time argument running 1.4 times as fast as localT.
                    DrawMagicCircle(bloomDc, mainDc, 36 * resScale, 52 * resScale, 24 * resScale * growT, localT * 1.4, warmthT * 0.85, th, resScale);
                }
                else
                {
                    // barY here holds a byte computed from warmthT and is used in the two inner
                    // gradient stops: warmthT 0.5 gives Math.Round(43.0) = 43 and warmthT 1 gives
                    // 86.
                    var barY = (byte)Math.Round(86.0 * warmthT);
                    var br = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 0) };
                    // All four stops share RibbonRgb's channels and differ only in their first
                    // argument, 0 at both ends and barY at 0.14 and 0.82.
                    br.GradientStops.Add(new GradientStop(C(0, th.RibbonRgb.R, th.RibbonRgb.G, th.RibbonRgb.B), 0));
                    br.GradientStops.Add(new GradientStop(C(barY, th.RibbonRgb.R, th.RibbonRgb.G, th.RibbonRgb.B), 0.14));
                    br.GradientStops.Add(new GradientStop(C(barY, th.RibbonRgb.R, th.RibbonRgb.G, th.RibbonRgb.B), 0.82));
                    br.GradientStops.Add(new GradientStop(C(0, th.RibbonRgb.R, th.RibbonRgb.G, th.RibbonRgb.B), 1));
                    // The glow plate is placed at a fixed (18, 16)·resScale and does not add OffX
                    // or OffY.
                    bloomDc.DrawRoundedRectangle(br, null, new Rect(18 * resScale, 16 * resScale, 590 * resScale, 78 * resScale), 22 * resScale, 22 * resScale);
                    // The accent bar is 4 units wide and 54·resScale·growT tall, centred on y =
                    // 52·resScale, so as growT rises it extends up and down from that centre.
                    double barW = 54 * resScale * growT, barX = 32 * resScale, barY2 = 52 * resScale - barW * 0.5;
                    // This brush passes ParticleB and ParticleA without any warmthT factor, so the
                    // bar's fade comes only from its growth and the warmthT > 0.02 gate above.
                    var outerBr = new LinearGradientBrush(th.ParticleB, th.ParticleA, 90);
                    mainDc.DrawRoundedRectangle(outerBr, null, new Rect(barX, barY2, 4 * resScale, barW), 2 * resScale, 2 * resScale);
                }
            }
            // 魔法阵绽放
            else if (ev.Preset == "magic_circle_bloom" && ev.ZhLine != null && warmthT > 0.02)
            {
                // sw eases over max(0.42, 1.2·FadeIn) seconds, e.g. 0.6 s for FadeIn 0.5; the
                // magic circle's size follows it, and the 1.35 argument is the curve's extra
                // parameter.
                double sw = EaseOutBack(Clamp01(localT / Math.Max(0.42, ev.FadeIn * 1.2)), 1.35);
                // Vertical lines get a larger circle, 68 versus 54 units before resScale and sw
                // are applied.
                double size = (ev.ZhLine.IsVertical ? 68 : 54) * resScale * sw;
                // The circle is centred on ZhLine's centre and drawn at 72% of warmthT, with
                // localT passed straight through as its time.
                DrawMagicCircle(bloomDc, mainDc, ev.ZhLine.CenterX, ev.ZhLine.CenterY, size, localT, warmthT * 0.72, th, resScale);
            }
            // 水波：行下椭圆光晕 + 起伏光点
            else if (ev.Preset == "water_ripple" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The ripple's horizontal radius is 42% of the line width capped at 160·resScale:
                // a 300-unit line at resScale 1 gives 126, a 500-unit line is capped at 160. Its
                // centre sits 0.92 line heights below BaseY, and its vertical radius is a fixed
                // 12·resScale.
                double rippleW = Math.Min(ev.ZhLine.TotalWidth * 0.42, 160 * resScale), rippleY = ev.ZhLine.BaseY + ev.ZhLine.LineHeight * 0.92;
                // The radial brush goes from PeakColor at 20% of warmthT in the centre to a
                // BloomWide stop at the rim.
                var rippleBr = new RadialGradientBrush(WithAlpha(th.PeakColor, warmthT * 0.20), C(0, th.BloomWide.R, th.BloomWide.G, th.BloomWide.B));
                bloomDc.DrawEllipse(rippleBr, null, new Point(ev.ZhLine.CenterX, rippleY), rippleW, 12 * resScale);
                for (int i = 0; i < 6; i++)
                {
                    // Each of the six dots has its own phase, offset by 0.19 per index and
                    // repeating every 1/0.85 ≈ 1.18 s; sin(π·phaseT) is zero at both ends of the
                    // cycle and 1 in the middle.
                    double phaseT = (localT * 0.85 + i * 0.19) % 1.0;
                    // i·0.6180339 mod 1 spreads the indices over [0,1) without a regular pattern
                    // (0, 0.618, 0.236, 0.854, …); after subtracting 0.5 and multiplying by
                    // 1.6·rippleW, each dot lies within 0.8 of the ripple's radius from the
                    // centre.
                    double px = ev.ZhLine.CenterX + (i * 0.6180339 % 1.0 - 0.5) * rippleW * 1.6;
                    // The same sine lifts each dot up to 14·resScale above the ripple and back
                    // down, and below it also sets alpha and adds up to 1.6 units of radius.
                    double py = rippleY - Math.Sin(Math.PI * phaseT) * 14 * resScale;
                    double alpha = Math.Sin(Math.PI * phaseT) * warmthT * 0.52;
                    DrawParticle(bloomDc, px, py, (2.2 + 1.6 * Math.Sin(Math.PI * phaseT)) * resScale, 0, 3, WithAlpha(th.PeakColor, alpha));
                }
            }
            // 徽章箔金：日中两行之间的水平金线
            else if (ev.ArtStyle == "crest_foil" && ev.JpLine != null && ev.ZhLine != null && !ev.ZhLine.IsVertical && warmthT > 0.02)
            {
                // gildY is halfway between the bottom of JpLine (BaseY + LineHeight) and ZhLine's
                // BaseY. The branch needs both lines and is skipped when ZhLine is vertical.
                double gildY = (ev.JpLine.BaseY + ev.JpLine.LineHeight + ev.ZhLine.BaseY) * 0.5;
                // The gold line opens over max(0.28, 1.05·FadeIn) seconds.
                double gildSw = EaseOutCubic(Clamp01(localT / Math.Max(0.28, ev.FadeIn * 1.05)));
                // Half-width is 46% of the wider of the two lines, clamped to [150, 360]·resScale:
                // at resScale 1 a 400-unit line gives 184, a 200-unit line is raised to 150, and a
                // 900-unit line is capped at 360.
                double halfW = Math.Min(360 * resScale, Math.Max(150 * resScale, Math.Max(ev.JpLine.TotalWidth, ev.ZhLine.TotalWidth) * 0.46));
                double gildW = halfW * gildSw;
                double cx = ev.ZhLine.CenterX;
                var gildBr = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 0) };
                // The five stops are symmetric about 0.5 (LineEdge, LineMid, StarFill, LineMid,
                // LineEdge), so both halves of the line match as it opens from the centre.
                gildBr.GradientStops.Add(new GradientStop(WithAlpha(th.LineEdge, warmthT), 0));
                gildBr.GradientStops.Add(new GradientStop(WithAlpha(th.LineMid, warmthT), 0.35));
                gildBr.GradientStops.Add(new GradientStop(WithAlpha(th.StarFill, warmthT), 0.5));
                gildBr.GradientStops.Add(new GradientStop(WithAlpha(th.LineMid, warmthT), 0.65));
                gildBr.GradientStops.Add(new GradientStop(WithAlpha(th.LineEdge, warmthT), 1));
                // The rectangle spans cx ± gildW and is 2.2·resScale tall, so it grows outward
                // from ZhLine's centre as gildSw rises.
                mainDc.DrawRectangle(gildBr, null, new Rect(cx - gildW, gildY - 1.1 * resScale, gildW * 2, 2.2 * resScale));
                // The star sits where the line starts, at its centre, and turns by 42 per unit of
                // localT.
                DrawParticle(mainDc, cx, gildY, 7.6 * resScale, localT * 42, ParticleShape.Star, WithAlpha(th.StarFill, warmthT));
            }
            // 和风墨金：行尾朱色方印
            else if (ev.ArtStyle == "wafu_sumi_gold" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The seal waits 0.15 s after the event starts and then eases in over 0.30 s;
                // before 0.15 s the ratio is negative, and 1.4 is the easing's extra parameter.
                double sw = EaseOutBack(Clamp01((localT - 0.15) / 0.30), 1.4);
                double seal = 18 * resScale * sw;
                // Vertical lines put the seal centred under the column, 10 units below its total
                // height; horizontal lines put it 14 units past the line's right end, centred on
                // its vertical middle.
                double sx = ev.ZhLine.IsVertical ? ev.ZhLine.CenterX - seal * 0.5 : ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 14 * resScale;
                double sy = ev.ZhLine.IsVertical ? ev.ZhLine.BaseY + ev.ZhLine.TotalHeight + 10 * resScale : ev.ZhLine.CenterY - seal * 0.5;
                // With seal at 3 or less nothing is drawn; at resScale 1 this covers the start of
                // the ease, while 18·sw is still under 3.
                if (seal > 3)
                {
                    // The seal colour is fixed rather than taken from the theme; the fill reuses
                    // it at 18% of warmthT and the frame and inner strokes at 88%.
                    var sealColor = WithAlpha(C(255, 206, 36, 30), warmthT * 0.88);
                    var framePen = new Pen(new SolidColorBrush(sealColor), 2 * resScale);
                    mainDc.DrawRoundedRectangle(new SolidColorBrush(WithAlpha(C(255, 206, 36, 30), warmthT * 0.18)), framePen, new Rect(sx, sy, seal, seal), 2.5 * resScale, 2.5 * resScale);
                    var crossPen = new Pen(new SolidColorBrush(sealColor), 1.2 * resScale);
                    // The three inner strokes are placed as fractions of the square's side, a
                    // horizontal at 34% height, a vertical from 22% to 78% and a horizontal at
                    // 66%, so they scale with the square as sw grows.
                    mainDc.DrawLine(crossPen, new Point(sx + seal * 0.26, sy + seal * 0.34), new Point(sx + seal * 0.74, sy + seal * 0.34));
                    mainDc.DrawLine(crossPen, new Point(sx + seal * 0.5, sy + seal * 0.22), new Point(sx + seal * 0.5, sy + seal * 0.78));
                    mainDc.DrawLine(crossPen, new Point(sx + seal * 0.3, sy + seal * 0.66), new Point(sx + seal * 0.7, sy + seal * 0.66));
                }
            }
            // 赛博终端：四角 L 型取景框 + 闪烁指示点
            else if (ev.ArtStyle == "cyber_hud_terminal" && ev.ZhLine != null && warmthT > 0.02)
            {
                // Bracket arms ease in over 0.28 s, and the frame sits 16 units outside Bounds
                // horizontally and 7 units vertically.
                double sw = EaseOutCubic(Clamp01(localT / 0.28));
                double mx = 16 * resScale, my = 7 * resScale;
                double x0 = ev.Bounds.Left - mx, x1 = ev.Bounds.Right + mx, y0 = ev.Bounds.Top - my, y1 = ev.Bounds.Bottom + my;
                // Each arm is 14·resScale·sw long, the same for all four corners.
                double len = 14 * resScale * sw;
                var strokePen = new Pen(new SolidColorBrush(WithAlpha(th.LineMid, warmthT * 0.88)), 1.8 * resScale);
                var bloomPen = new Pen(new SolidColorBrush(WithAlpha(th.BloomWide, warmthT * 0.65)), 3.6 * resScale);
                // Each row is one corner's polyline: arm end, corner, other arm end, in the order
                // top-left, top-right, bottom-left, bottom-right.
                var corners = new[,] { { new Point(x0, y0 + len), new Point(x0, y0), new Point(x0 + len, y0) },
                                        { new Point(x1 - len, y0), new Point(x1, y0), new Point(x1, y0 + len) },
                                        { new Point(x0, y1 - len), new Point(x0, y1), new Point(x0 + len, y1) },
                                        { new Point(x1 - len, y1), new Point(x1, y1), new Point(x1, y1 - len) } };
                for (int i = 0; i < 4; i++)
                {
                    var g = new StreamGeometry();
                    // BeginFigure with isFilled and isClosed both false leaves an open L that is
                    // only stroked; the geometry is then frozen and stroked twice, with the wide
                    // pen on bloom and the thin pen on main.
                    using (var gc = g.Open()) { gc.BeginFigure(corners[i, 0], false, false); gc.LineTo(corners[i, 1], true, false); gc.LineTo(corners[i, 2], true, false); }
                    g.Freeze();
                    bloomDc.DrawGeometry(null, bloomPen, g);
                    mainDc.DrawGeometry(null, strokePen, g);
                }
                // flick peaks at 1 and repeats every 2π/8 ≈ 0.79 s; the dot sits 5 units outside
                // the top-right corner of the frame.
                double flick = 0.45 + 0.55 * Math.Sin(localT * 8);
                mainDc.DrawEllipse(new SolidColorBrush(WithAlpha(th.KeywordColor, warmthT * flick)), null, new Point(x1 - 5 * resScale, y0 - 5 * resScale), 2.5 * resScale, 2.5 * resScale);
            }
            // 哥特彩窗：行下引线 + 三点宝石
            else if (ev.ArtStyle == "gothic_stained_glass" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The leading eases in over 0.34 s.
                double sw = EaseOutCubic(Clamp01(localT / 0.34));
                // The rule sits 6 units below ZhLine's box; its half-width is 48% of the line
                // width capped at 320·resScale, then scaled by sw.
                double ly = ev.ZhLine.BaseY + ev.ZhLine.LineHeight + 6 * resScale;
                double lw = Math.Min(320 * resScale, ev.ZhLine.TotalWidth * 0.48) * sw;
                double cx = ev.ZhLine.CenterX;
                // Vertical lines get nothing from this branch; lw > 6 also hides the rule while
                // the ease has barely started.
                if (!ev.ZhLine.IsVertical && lw > 6)
                {
                    var ivyBr = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 0) };
                    ivyBr.GradientStops.Add(new GradientStop(WithAlpha(th.LineEdge, warmthT), 0));
                    ivyBr.GradientStops.Add(new GradientStop(WithAlpha(th.OuterStickerColor, warmthT * 0.9), 0.5));
                    ivyBr.GradientStops.Add(new GradientStop(WithAlpha(th.LineEdge, warmthT), 1));
                    mainDc.DrawRectangle(ivyBr, null, new Rect(cx - lw, ly - 0.8 * resScale, lw * 2, 1.6 * resScale));
                    // Diamonds mark the centre and both ends of the rule, so the end gems travel
                    // outward with lw; the centre one is larger (6.2 against 4).
                    DrawParticle(mainDc, cx, ly, 6.2 * resScale, 0, ParticleShape.Diamond, WithAlpha(th.OuterStickerColor, warmthT * 0.92));
                    DrawParticle(mainDc, cx - lw, ly, 4 * resScale, 0, ParticleShape.Diamond, WithAlpha(th.PeakColor, warmthT * 0.78));
                    DrawParticle(mainDc, cx + lw, ly, 4 * resScale, 0, ParticleShape.Diamond, WithAlpha(th.PeakColor, warmthT * 0.78));
                }
            }
            // 杂志玻璃：行侧竖条
            else if (ev.ArtStyle == "editorial_glass" && ev.ZhLine != null && warmthT > 0.02)
            {
                // Bar height is the full TotalHeight for vertical lines, 1.08 line heights for
                // split_ anchors and 1.55 otherwise, all scaled by an ease over 0.32 s.
                // ev.Anchor.StartsWith is called here, so Anchor must be non-null to reach this
                // line.
                double barH = (ev.ZhLine.IsVertical ? ev.ZhLine.TotalHeight : ev.Anchor.StartsWith("split_") ? ev.ZhLine.LineHeight * 1.08 : ev.ZhLine.LineHeight * 1.55) * EaseOutCubic(Clamp01(localT / 0.32));
                // These five anchors put the bar 14 units past the right end of ZhLine; every
                // other anchor puts it 16 units before StartX.
                bool rightSide = ev.Anchor == "top_right" || ev.Anchor == "bottom_right" || ev.Anchor == "vertical_right" || ev.Anchor == "split_diag" || ev.Anchor == "split_right";
                double barX = rightSide ? ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 14 * resScale : ev.ZhLine.StartX - 16 * resScale;
                // Vertical lines and split_ anchors start the bar at ZhLine.BaseY; otherwise, when
                // JpLine exists, it starts 2 units below JpLine.BaseY, and without JpLine it falls
                // back to ZhLine.BaseY.
                double barY = ev.ZhLine.IsVertical || ev.Anchor.StartsWith("split_") ? ev.ZhLine.BaseY : ev.JpLine != null ? ev.JpLine.BaseY + 2 * resScale : ev.ZhLine.BaseY;
                var barBr = new LinearGradientBrush(WithAlpha(th.LineMid, warmthT), WithAlpha(th.LineEdge, warmthT), 90);
                mainDc.DrawRoundedRectangle(barBr, null, new Rect(barX, barY, 2.6 * resScale, barH), 1.3 * resScale, 1.3 * resScale);
            }
            // 斜切横幅底板
            else if (ev.ArtStyle == "ribbon_banner" && ev.ZhLine != null && warmthT > 0.02)
            {
                // inT eases in over max(0.24, 0.9·FadeIn); 1.25 is the easing's extra parameter.
                double inT = EaseOutBack(Clamp01(localT / Math.Max(0.24, ev.FadeIn * 0.9)), 1.25);
                // outT stays at 1 while remT is at least max(0.18, 0.9·FadeOut), then falls as
                // remT shrinks toward zero, driven by EaseInCubic of the elapsed part of that
                // window.
                double outT = 1 - EaseInCubic(Clamp01(1 - remT / Math.Max(0.18, ev.FadeOut * 0.9)));
                // grow is the product of the two, so the ribbon widens on entry and narrows on
                // exit on top of warmthT's own fade.
                double grow = inT * outT;
                double padX = 28 * resScale;
                double rx = ev.Bounds.Left - padX, ry = ev.Bounds.Top - 8 * resScale;
                // Only the width grows; the height stays Bounds.Height + 16·resScale, and rx stays
                // fixed, so the band extends rightward from 28 units left of Bounds.
                double rw = (ev.Bounds.Width + padX * 2) * grow, rh = ev.Bounds.Height + 16 * resScale;
                // Widths of 4 or less draw nothing, which hides the ribbon at the very start and
                // end of its growth.
                if (rw > 4)
                {
                    // SkewTransform(−14, 0, …) shears x by −14 degrees about the ribbon's current
                    // centre, turning both the shadow and the plate into parallelograms. The Pop
                    // after the two draws must stay paired with this push, or every later draw on
                    // mainDc would be skewed too.
                    mainDc.PushTransform(new SkewTransform(-14, 0, rx + rw * 0.5, ry + rh * 0.5));
                    // The shadow rectangle is offset 5 units right and down and drawn first, so
                    // the ribbon covers most of it.
                    mainDc.DrawRectangle(new SolidColorBrush(WithAlpha(th.DropPlateColor, warmthT * 0.24)), null, new Rect(rx + 5 * resScale, ry + 5 * resScale, rw, rh));
                    var ribbonBr = new LinearGradientBrush(WithAlpha(th.StrokeColor, warmthT * 0.36), WithAlpha(th.RibbonRgb, warmthT * 0.24), 10);
                    mainDc.DrawRectangle(ribbonBr, new Pen(new SolidColorBrush(WithAlpha(th.OuterStickerColor, warmthT * 0.72)), 1.8 * resScale), new Rect(rx, ry, rw, rh));
                    mainDc.Pop();
                }
            }
            // 贴纸风：行两端弹出小贴花
            else if (ev.ArtStyle == "pop_sticker" && ev.ZhLine != null && warmthT > 0.02)
            {
                // pop starts 0.12 s in and eases over 0.3 s with a strong extra parameter of 2.1;
                // both decals' sizes scale with it.
                double pop = EaseOutBack(Clamp01((localT - 0.12) / 0.3), 2.1);
                // The decals sit 24 units beyond each end of ZhLine, the left one 8 units above
                // the centre line and the right one 6 below, turning in opposite directions at 85
                // and 95 per unit of localT.
                double lx = ev.ZhLine.StartX - 24 * resScale, rx = ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 24 * resScale;
                double cy = ev.ZhLine.CenterY;
                DrawParticle(mainDc, lx, cy - 8 * resScale, 11.5 * resScale * pop, localT * 85, 4, WithAlpha(th.KeywordColor, warmthT));
                DrawParticle(mainDc, rx, cy + 6 * resScale, 10 * resScale * pop, -localT * 95, 4, WithAlpha(th.DropPlateColor, warmthT));
            }
            // 居中标语：两侧引线 + 星点
            else if (ev.Anchor == "center_slogan" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The side rules grow over max(0.24, FadeIn) seconds, up to 78·resScale long each.
                double lineT = EaseOutCubic(Clamp01(localT / Math.Max(0.24, ev.FadeIn)));
                double cy = ev.ZhLine.CenterY;
                double lineW = 78 * resScale * lineT;
                // lx and rx leave an 18-unit gap between each rule and the ends of ZhLine.
                double lx = ev.ZhLine.StartX - 18 * resScale, rx = ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 18 * resScale;
                if (lineW > 2)
                {
                    // leftBr runs LineEdge→LineMid and rightBr LineMid→LineEdge, so on both sides
                    // LineMid lies next to the text and LineEdge at the outer end.
                    var leftBr = new LinearGradientBrush(WithAlpha(th.LineEdge, warmthT), WithAlpha(th.LineMid, warmthT), 0);
                    var rightBr = new LinearGradientBrush(WithAlpha(th.LineMid, warmthT), WithAlpha(th.LineEdge, warmthT), 0);
                    // The left rule's x is taken as lx − lineW but is floored at 20, in unscaled
                    // units, while its width stays lineW.
                    mainDc.DrawRectangle(leftBr, null, new Rect(Math.Max(20, lx - lineW), cy - 0.9 * resScale, lineW, 1.8 * resScale));
                    mainDc.DrawRectangle(rightBr, null, new Rect(rx, cy - 0.9 * resScale, lineW, 1.8 * resScale));
                    // Each star sits 3 units inside its gap, next to the rule's inner end, and the
                    // two turn in opposite directions.
                    DrawParticle(mainDc, lx + 3 * resScale, cy, 5.2 * resScale, localT * 45, ParticleShape.Star, WithAlpha(th.StarFill, warmthT));
                    DrawParticle(mainDc, rx - 3 * resScale, cy, 5.2 * resScale, -localT * 45, ParticleShape.Star, WithAlpha(th.StarFill, warmthT));
                }
            }

            // 骑士徽焰：横贯饰带 + 两端旋转宝石
            if (ev.Preset == "knight_crest_flare" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The band eases in over 0.36 s.
                double sw = EaseOutCubic(Clamp01(localT / 0.36));
                double cx = ev.ZhLine.CenterX, cy = ev.ZhLine.CenterY;
                // ribW is the line width plus 240·resScale, scaled by sw and centred on the line;
                // the same five-stop brush is drawn 5.2 units tall on bloom and 1.8 units tall on
                // main.
                double ribW = (ev.ZhLine.TotalWidth + 240 * resScale) * sw;
                var ribBr = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 0) };
                ribBr.GradientStops.Add(new GradientStop(C(0, 255, 255, 255), 0));
                ribBr.GradientStops.Add(new GradientStop(WithAlpha(th.LineMid, warmthT * 0.45), 0.28));
                ribBr.GradientStops.Add(new GradientStop(WithAlpha(th.PeakColor, warmthT * 0.88), 0.5));
                ribBr.GradientStops.Add(new GradientStop(WithAlpha(th.LineMid, warmthT * 0.45), 0.72));
                ribBr.GradientStops.Add(new GradientStop(C(0, 255, 255, 255), 1));
                bloomDc.DrawRectangle(ribBr, null, new Rect(cx - ribW * 0.5, cy - 2.6 * resScale, ribW, 5.2 * resScale));
                mainDc.DrawRectangle(ribBr, null, new Rect(cx - ribW * 0.5, cy - 0.9 * resScale, ribW, 1.8 * resScale));
                // The gem radius pulses between 8 and 14·resScale with a period of 2π/5 ≈ 1.26 s
                // and also grows with sw.
                double gemR = (11 + 3 * Math.Sin(localT * 5)) * resScale * sw;
                // Each side first draws a 1.4× BloomWide star on bloom, then the StarFill star on
                // main; the left pair turns forward and the right pair backward.
                DrawParticle(bloomDc, ev.ZhLine.StartX - 20 * resScale, cy, gemR * 1.4, localT * 30, ParticleShape.Star, WithAlpha(th.BloomWide, warmthT * 0.7));
                DrawParticle(mainDc, ev.ZhLine.StartX - 20 * resScale, cy, gemR, localT * 30, ParticleShape.Star, WithAlpha(th.StarFill, warmthT * 0.95));
                DrawParticle(bloomDc, ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 20 * resScale, cy, gemR * 1.4, -localT * 30, ParticleShape.Star, WithAlpha(th.BloomWide, warmthT * 0.7));
                DrawParticle(mainDc, ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 20 * resScale, cy, gemR, -localT * 30, ParticleShape.Star, WithAlpha(th.StarFill, warmthT * 0.95));
            }

            // 日冕冲击：同心环 + 横向金光带
            if (ev.Preset == "eclipse_corona_impact" && ev.ZhLine != null && warmthT > 0.02)
            {
                // Rings and band ease in over 0.34 s.
                double ew = EaseOutCubic(Clamp01(localT / 0.34));
                // Ring radius is 26% of the line width clamped to [46, 92]·resScale: at resScale 1
                // a 250-unit line gives 65, a 100-unit line is raised to 46.
                double rOuter = Math.Min(92 * resScale, Math.Max(46 * resScale, ev.ZhLine.TotalWidth * 0.26)) * ew;
                double cx = ev.ZhLine.CenterX, cy = ev.ZhLine.CenterY;
                var ringBloomPen = new Pen(new SolidColorBrush(WithAlpha(th.BloomWide, warmthT * 0.85)), 4 * resScale);
                var ringMainPen = new Pen(new SolidColorBrush(WithAlpha(th.PeakColor, warmthT * 0.9)), 1.6 * resScale);
                // The same ring is stroked on bloom with a 4-unit pen and on main with a 1.6-unit
                // pen.
                bloomDc.DrawEllipse(null, ringBloomPen, new Point(cx, cy), rOuter, rOuter);
                mainDc.DrawEllipse(null, ringMainPen, new Point(cx, cy), rOuter, rOuter);
                // The gold band is the line width plus 280·resScale, scaled by ew and centred on
                // the line; it is 6.4 units tall on bloom and 2.2 on main.
                double gw = (ev.ZhLine.TotalWidth + 280 * resScale) * ew;
                var goldBr = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 0) };
                goldBr.GradientStops.Add(new GradientStop(C(0, 255, 255, 255), 0));
                goldBr.GradientStops.Add(new GradientStop(WithAlpha(th.BloomWide, warmthT * 0.55), 0.3));
                goldBr.GradientStops.Add(new GradientStop(WithAlpha(th.PeakColor, warmthT * 0.92), 0.5));
                goldBr.GradientStops.Add(new GradientStop(WithAlpha(th.BloomWide, warmthT * 0.55), 0.7));
                goldBr.GradientStops.Add(new GradientStop(C(0, 255, 255, 255), 1));
                bloomDc.DrawRectangle(goldBr, null, new Rect(cx - gw * 0.5, cy - 3.2 * resScale, gw, 6.4 * resScale));
                mainDc.DrawRectangle(goldBr, null, new Rect(cx - gw * 0.5, cy - 1.1 * resScale, gw, 2.2 * resScale));
            }

            // 心电线：行下逐步画出的两拍 ECG 波形
            if (ev.Preset == "heartbeat_ecg_pulse" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The trace spans from 24 units before ZhLine to 24 units past it, 10 units below
                // the bottom of the line.
                double lx = ev.ZhLine.StartX - 24 * resScale, rx = ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 24 * resScale;
                double ecgY = ev.ZhLine.BaseY + ev.ZhLine.LineHeight + 10 * resScale;
                // ecgFrac cycles from 0 to 1.15 every 1.15/0.75 ≈ 1.53 s. While it is above 1 the
                // whole trace stays drawn and the head dot is hidden, which gives a short hold
                // before the trace restarts from the left.
                double ecgFrac = (localT * 0.75) % 1.15;
                int segs = 48;
                var geo = new StreamGeometry();
                using (var gctx = geo.Open())
                {
                    // The loop samples up to 49 points at u = s/48 and stops at the first u past
                    // ecgFrac, so the trace is revealed left to right; u = 0 never exceeds
                    // ecgFrac, so a figure is always begun before any LineTo.
                    for (int s = 0; s <= segs; s++)
                    {
                        double u = (double)s / segs;
                        if (u > ecgFrac) break;
                        double spike = 0;
                        // Each beat centre, at 0.34 and 0.72 of the width, adds its own set of
                        // bumps, and the two sets are summed.
                        foreach (double beat in new[] { 0.34, 0.72 })
                        {
                            double dx = u - beat;
                            // Five Gaussian bumps per beat with fixed offsets and widths;
                            // amplitudes are in unscaled units multiplied by resScale below, and
                            // since y grows downward the negative terms (−3, −22, −4.5) push the
                            // trace up and the positive ones (5, 9) push it down.
                            spike += -3 * Math.Exp(-Math.Pow((dx + 0.04) / 0.015, 2)) + 5 * Math.Exp(-Math.Pow((dx + 0.015) / 0.008, 2))
                                   - 22 * Math.Exp(-Math.Pow(dx / 0.009, 2)) + 9 * Math.Exp(-Math.Pow((dx - 0.016) / 0.009, 2)) - 4.5 * Math.Exp(-Math.Pow((dx - 0.055) / 0.020, 2));
                        }
                        // Lerp maps u onto lx..rx, so the sample spacing is the span divided by
                        // 48.
                        var pt = new Point(Lerp(lx, rx, u), ecgY + spike * resScale);
                        // The first sample begins an open, unfilled figure; every later one adds a
                        // stroked straight segment.
                        if (s == 0) gctx.BeginFigure(pt, false, false); else gctx.LineTo(pt, true, false);
                    }
                }
                geo.Freeze();
                // The frozen trace is stroked twice, 3.2 units wide in BloomWide on bloom and 1.5
                // units in KeywordColor on main.
                bloomDc.DrawGeometry(null, new Pen(new SolidColorBrush(WithAlpha(th.BloomWide, warmthT * 0.75)), 3.2 * resScale), geo);
                mainDc.DrawGeometry(null, new Pen(new SolidColorBrush(WithAlpha(th.KeywordColor, warmthT * 0.92)), 1.5 * resScale), geo);
                // The head dot rides on the baseline at the current reveal position, not on the
                // spike height.
                if (ecgFrac <= 1) DrawParticle(mainDc, Lerp(lx, rx, ecgFrac), ecgY, 5.2 * resScale, 0, 3, WithAlpha(th.PeakColor, warmthT));
            }

            // 胶片齿孔：左右两列孔位 + 竖边线
            if (ev.ArtStyle == "film_celluloid" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The left hole column starts 24 units before Bounds; the right column starts 16
                // units after it and, being 8 units wide, ends 24 units past Bounds, so the two
                // columns are symmetric.
                double fx0 = ev.Bounds.Left - 24 * resScale, fx1 = ev.Bounds.Right + 16 * resScale;
                double fy0 = ev.Bounds.Top - 2 * resScale, fy1 = ev.Bounds.Bottom + 2 * resScale;
                var holeFill = new SolidColorBrush(WithAlpha(th.LineMid, warmthT * 0.62));
                var strokePen = new Pen(new SolidColorBrush(WithAlpha(th.LineMid, warmthT * 0.42)), 1 * resScale);
                for (int i = 0; i < 4; i++)
                {
                    // Four holes per column at fractions 0, 1/3, 2/3 and 1 between fy0 and fy1 −
                    // 7·resScale, so the last 5.5-unit hole ends 1.5 units above fy1.
                    double py = Lerp(fy0, fy1 - 7 * resScale, i / 3.0);
                    mainDc.DrawRoundedRectangle(holeFill, null, new Rect(fx0, py, 8 * resScale, 5.5 * resScale), 1.5 * resScale, 1.5 * resScale);
                    mainDc.DrawRoundedRectangle(holeFill, null, new Rect(fx1, py, 8 * resScale, 5.5 * resScale), 1.5 * resScale, 1.5 * resScale);
                }
                // The edge lines sit 4 units outside each hole column (fx1 + 12 is 4 past the
                // right holes' outer edge at fx1 + 8) and run 3 units beyond the hole range at
                // both ends.
                mainDc.DrawLine(strokePen, new Point(fx0 - 4 * resScale, fy0 - 3 * resScale), new Point(fx0 - 4 * resScale, fy1 + 3 * resScale));
                mainDc.DrawLine(strokePen, new Point(fx1 + 12 * resScale, fy0 - 3 * resScale), new Point(fx1 + 12 * resScale, fy1 + 3 * resScale));
            }

            // 书信火漆：行下细线 + 行尾不规则火漆章
            if (ev.ArtStyle == "wax_seal_epistolary" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The seal eases in over 0.36 s with an extra parameter of 1.35.
                double sw = EaseOutBack(Clamp01(localT / 0.36), 1.35);
                // The seal is centred 22 units past Bounds' right edge, at ZhLine's vertical
                // centre.
                double sealX = ev.Bounds.Right + 22 * resScale, sealY = ev.ZhLine.CenterY;
                double radius = 13.5 * resScale * sw;
                var ribbonPen = new Pen(new SolidColorBrush(WithAlpha(th.OuterStickerColor, warmthT * 0.72)), 1.2 * resScale);
                // The ribbon runs 6 units below Bounds, from 12 units left of it to 1.15 radii
                // short of sealX, and is drawn even while the seal is still too small to show.
                mainDc.DrawLine(ribbonPen, new Point(ev.Bounds.Left - 12 * resScale, ev.Bounds.Bottom + 6 * resScale), new Point(sealX - radius * 1.15, ev.Bounds.Bottom + 6 * resScale));
                if (radius > 3)
                {
                    var sealGeo = new StreamGeometry();
                    using (var gctx = sealGeo.Open())
                    {
                        // 29 vertices at angles i·2π/28, vertex 28 repeating vertex 0's angle; the
                        // radius wobbles by 0.11·sin(5a + 0.4) + 0.06·cos(7a), so the outline
                        // stays within ±17% of radius.
                        for (int i = 0; i <= 28; i++)
                        {
                            double a = i * Math.PI * 2.0 / 28;
                            double rr = radius * (1 + 0.11 * Math.Sin(a * 5 + 0.4) + 0.06 * Math.Cos(a * 7));
                            var pt = new Point(sealX + Math.Cos(a) * rr, sealY + Math.Sin(a) * rr);
                            // The first vertex begins a filled, closed figure, so the wavy outline
                            // is closed back to its start and can take the radial fill.
                            if (i == 0) gctx.BeginFigure(pt, true, true); else gctx.LineTo(pt, true, false);
                        }
                    }
                    sealGeo.Freeze();
                    // GradientOrigin at (0.35, 0.32) moves the highlight up and left of centre;
                    // the seal colours are fixed, and only their alpha follows warmthT.
                    var sealFill = new RadialGradientBrush(WithAlpha(C(255, 212, 52, 68), warmthT * 0.94), WithAlpha(C(255, 118, 16, 30), warmthT * 0.96)) { GradientOrigin = new Point(0.35, 0.32), Center = new Point(0.5, 0.5) };
                    mainDc.DrawGeometry(sealFill, new Pen(new SolidColorBrush(WithAlpha(C(255, 76, 10, 18), warmthT * 0.85)), 1.2 * resScale), sealGeo);
                    // An inner ring at 0.64 radii and a star at 0.34 radii are drawn over the wax,
                    // both centred on the seal.
                    mainDc.DrawEllipse(null, new Pen(new SolidColorBrush(WithAlpha(C(255, 246, 206, 128), warmthT * 0.78)), 1.1 * resScale), new Point(sealX, sealY), radius * 0.64, radius * 0.64);
                    DrawParticle(mainDc, sealX, sealY, radius * 0.34, 0, ParticleShape.Star, WithAlpha(C(255, 252, 224, 152), warmthT * 0.88));
                }
            }

            // 录像带复古：对角 L 型角标 + 闪烁播放三角
            if (ev.ArtStyle == "crt_vhs_retro" && ev.ZhLine != null && warmthT > 0.02)
            {
                // Only the top-left and bottom-right corners get brackets, 18 units outside Bounds
                // horizontally and 8 vertically, each arm 11·resScale long.
                double cLeft = ev.Bounds.Left - 18 * resScale, cTop = ev.Bounds.Top - 8 * resScale;
                double cRight = ev.Bounds.Right + 18 * resScale, cBottom = ev.Bounds.Bottom + 8 * resScale;
                double bend = 11 * resScale;
                var corePen = new Pen(new SolidColorBrush(WithAlpha(th.PrismCyan, warmthT * 0.78)), 1.4 * resScale);
                mainDc.DrawLine(corePen, new Point(cLeft, cTop + bend), new Point(cLeft, cTop));
                mainDc.DrawLine(corePen, new Point(cLeft, cTop), new Point(cLeft + bend, cTop));
                mainDc.DrawLine(corePen, new Point(cRight - bend, cBottom), new Point(cRight, cBottom));
                mainDc.DrawLine(corePen, new Point(cRight, cBottom), new Point(cRight, cBottom - bend));
                // (int)(localT·2.2) is even for every other interval of 1/2.2 ≈ 0.45 s, so the
                // triangle shows for one interval and hides for the next.
                if (((int)(localT * 2.2)) % 2 == 0)
                {
                    var recGeo = new StreamGeometry();
                    using (var gctx = recGeo.Open())
                    {
                        // The triangle's left edge is vertical at rcx, 4 units right of the
                        // bracket corner and 11 units above it, and its tip points right, 1.6·ro
                        // away.
                        double rcx = cLeft + 4 * resScale, rcy = cTop - 11 * resScale, ro = 5.5 * resScale;
                        gctx.BeginFigure(new Point(rcx, rcy - ro), true, true);
                        gctx.LineTo(new Point(rcx + ro * 1.6, rcy), true, false);
                        gctx.LineTo(new Point(rcx, rcy + ro), true, false);
                    }
                    recGeo.Freeze();
                    mainDc.DrawGeometry(new SolidColorBrush(WithAlpha(th.PrismCyan, warmthT * 0.9)), null, recGeo);
                }
            }

            // 萤火夜游：明灭漂浮的光点
            if (ev.Preset == "firefly_night_drift" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The firefly box extends Bounds 65 units left and right, 35 above and 50 below
                // (ay0 + ash = Bounds.Bottom + 50·resScale).
                double ax0 = ev.Bounds.Left - 65 * resScale, asw = ev.Bounds.Width + 130 * resScale, ay0 = ev.Bounds.Top - 35 * resScale, ash = ev.Bounds.Height + 85 * resScale;
                for (int i = 0; i < 14; i++)
                {
                    // Base positions are a fixed spread inside that box (x from i·0.6180339 mod 1,
                    // y from i·0.37 mod 1), plus sine and cosine wander of up to 32 and 18 units
                    // whose speeds vary with i mod 3 and i mod 4.
                    double px = ax0 + (i * 0.6180339 % 1.0) * asw + Math.Sin(localT * (0.9 + (i % 3) * 0.3) + i * 1.7) * 32 * resScale;
                    double py = ay0 + (i * 0.37 % 1.0) * ash + Math.Cos(localT * (1.1 + (i % 4) * 0.25) + i * 2.1) * 18 * resScale;
                    // Raising a 0–1 sine to the power 2.4 keeps blink near zero for most of the
                    // cycle and makes it peak sharply.
                    double blink = Math.Pow(0.5 + 0.5 * Math.Sin(localT * (2.6 + (i % 3) * 0.7) + i * 1.9), 2.4);
                    // alpha keeps a floor of 18% of warmthT when blink is 0; the radius likewise
                    // stays at 4 units and grows to 8.5 at full blink.
                    double alpha = (0.18 + 0.82 * blink) * warmthT;
                    double rr = (4 + 4.5 * blink) * resScale;
                    // The bloom copy is 2.2 times the radius in ParticleA, the main dot 0.75 times
                    // in PeakColor.
                    DrawParticle(bloomDc, px, py, rr * 2.2, 0, 3, WithAlpha(th.ParticleA, alpha * 0.65));
                    DrawParticle(mainDc, px, py, rr * 0.75, 0, 3, WithAlpha(th.PeakColor, alpha));
                }
            }

            // 流星雨：斜向扫过的拖尾流星
            if (ev.Preset == "meteor_shower_sweep" && ev.ZhLine != null && warmthT > 0.02)
            {
                // Meteors start from a strip that begins 60 units left of Bounds and 45 above it.
                double sx0 = ev.Bounds.Left - 60 * resScale, swid = ev.Bounds.Width + 140 * resScale, sy0 = ev.Bounds.Top - 45 * resScale;
                int count = 6;
                for (int i = 0; i < count; i++)
                {
                    // Each meteor cycles over 1.25 units of t, a period of 1.25/1.15 ≈ 1.09 s; it
                    // shows only while t ≤ 0.82, so about a third of each cycle is a gap, and u
                    // rescales the visible part to 0..1.
                    double t = (localT * 1.15 + i * 0.23) % 1.25;
                    if (t > 0.82) continue;
                    double u = t / 0.82;
                    // Over its life a meteor moves 165 units right and 68 down, from an x chosen
                    // by i·0.31 mod 1 within 70% of the strip and a row set by i mod 3.
                    double px = sx0 + (i * 0.31 % 1.0) * swid * 0.7 + u * 165 * resScale;
                    double py = sy0 + (i % 3) * 16 * resScale + u * 68 * resScale;
                    double alpha = Math.Sin(Math.PI * u) * warmthT * 0.88;
                    // The trail brush runs from (1,1) to (0,0) of its bounding box, so the
                    // PeakColor end lies at the lower right, at the head, and fades along the
                    // 64×26 tail drawn up and to the left.
                    var trailBr = new LinearGradientBrush(WithAlpha(th.PeakColor, alpha), C(0, 255, 255, 255), new Point(1, 1), new Point(0, 0));
                    mainDc.DrawLine(new Pen(trailBr, 2 * resScale), new Point(px - 64 * resScale, py - 26 * resScale), new Point(px, py));
                    // The head star's size is also scaled by alpha, so it shrinks to nothing at
                    // both ends of the meteor's life.
                    DrawParticle(mainDc, px, py, 5.5 * resScale * alpha, localT * 120, ParticleShape.Star, WithAlpha(th.StarFill, alpha));
                }
            }

            // 水墨晕染：自左向右铺开的墨色底
            if (ev.Preset == "sumie_brush_wash" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The wash eases in over 0.45 s.
                double inkT = EaseOutCubic(Clamp01(localT / 0.45));
                double washX = ev.Bounds.Left - 36 * resScale;
                // It starts 36 units left of Bounds and grows rightward to Bounds.Width +
                // 72·resScale, so it ends 36 units past the right edge when fully open.
                double washW = (ev.Bounds.Width + 72 * resScale) * inkT;
                double washY = ev.ZhLine.CenterY;
                // Widths of 8 or less draw nothing, hiding the wash during the first moments of
                // the ease.
                if (washW > 8)
                {
                    var washBr = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 0) };
                    // The outer stops both use BloomWide's channels and the inner stops at 0.18
                    // and 0.78 carry 22% and 16% of warmthT, so the left side is slightly stronger
                    // than the right.
                    washBr.GradientStops.Add(new GradientStop(C(0, th.BloomWide.R, th.BloomWide.G, th.BloomWide.B), 0));
                    washBr.GradientStops.Add(new GradientStop(WithAlpha(th.BloomWide, warmthT * 0.22), 0.18));
                    washBr.GradientStops.Add(new GradientStop(WithAlpha(th.BloomWide, warmthT * 0.16), 0.78));
                    washBr.GradientStops.Add(new GradientStop(C(0, th.BloomWide.R, th.BloomWide.G, th.BloomWide.B), 1));
                    bloomDc.DrawRoundedRectangle(washBr, null, new Rect(washX, washY - 16 * resScale, washW, 32 * resScale), 16 * resScale, 16 * resScale);
                }
            }

            // 发条星盘：左侧双齿轮 + 右侧表盘与跳动指针
            if (ev.Preset == "clockwork_astrolabe" && ev.ZhLine != null && warmthT > 0.02)
            {
                // Gears and dial ease in over 0.38 s with an extra parameter of 1.25, and both
                // radii follow it.
                double gsw = EaseOutBack(Clamp01(localT / 0.38), 1.25);
                // The gear pair is centred 24 units before ZhLine's start, at the line's vertical
                // centre.
                double cx = ev.ZhLine.StartX - 24 * resScale, cy = ev.ZhLine.CenterY;
                double mainR = 26 * resScale * gsw;
                double secR = 16 * resScale * gsw;
                // mainRot advances 0.72 per unit of localT; secRot turns the other way at 1.5
                // times that rate, plus 0.25, matching the 12 and 8 teeth passed below.
                double mainRot = localT * 0.72;
                double secRot = -mainRot * 1.5 + 0.25;
                var gearPen = new Pen(new SolidColorBrush(WithAlpha(th.OuterStickerColor, warmthT * 0.72)), 1.5 * resScale);
                var thinPen = new Pen(new SolidColorBrush(WithAlpha(th.PeakColor, warmthT * 0.55)), 1 * resScale);
                // With mainR at 4 or less none of the clockwork is drawn.
                if (mainR > 4)
                {
                    mainDc.DrawGeometry(null, gearPen, MakeClockworkGear(cx, cy, mainR, mainR * 0.8, 12, mainRot));
                    mainDc.DrawEllipse(null, thinPen, new Point(cx, cy), mainR * 0.48, mainR * 0.48);
                    // The second gear is centred (1.05, 0.78)·mainR from the first, down and to
                    // the right, and is stroked with the thin pen.
                    mainDc.DrawGeometry(null, thinPen, MakeClockworkGear(cx + mainR * 1.05, cy + mainR * 0.78, secR, secR * 0.76, 8, secRot));
                    // The dial is centred 24 units past ZhLine's end, with rings at 0.92 and 0.62
                    // of mainR.
                    mainDc.DrawEllipse(null, gearPen, new Point(ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 24 * resScale, cy), mainR * 0.92, mainR * 0.92);
                    mainDc.DrawEllipse(null, thinPen, new Point(ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 24 * resScale, cy), mainR * 0.62, mainR * 0.62);
                    // The hand steps rather than sweeps: Math.Floor(2·localT) advances once every
                    // 0.5 s by π/6, starting straight up at −π/2 because y grows downward, and
                    // completes a full turn every 6 s.
                    double indicatorAngle = Math.Floor(localT * 2.0) * Math.PI / 6.0 - Math.PI / 2;
                    mainDc.DrawLine(gearPen, new Point(ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 24 * resScale, cy),
                        new Point(ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 24 * resScale + Math.Cos(indicatorAngle) * mainR * 0.78, cy + Math.Sin(indicatorAngle) * mainR * 0.78));
                }
            }

            // 蓝图标注：尺寸线 + 虚线 + 十字对位环
            if (ev.Preset == "blueprint_schematic_lock" || ev.ArtStyle == "steampunk_blueprint")
            {
                // This block runs for the blueprint preset or the steampunk art style, and still
                // needs ZhLine and warmthT > 0.02.
                if (ev.ZhLine != null && warmthT > 0.02)
                {
                    double bsw = EaseOutCubic(Clamp01(localT / 0.28));
                    double hx0 = ev.Bounds.Left - 22 * resScale, hx1 = ev.Bounds.Right + 22 * resScale;
                    double dimY = ev.Bounds.Bottom + 9 * resScale;
                    double midX = (hx0 + hx1) * 0.5;
                    // dimHalf grows from the midpoint outward, reaching half of the span from 22
                    // units left of Bounds to 22 units right of it.
                    double dimHalf = (hx1 - hx0) * 0.5 * bsw;
                    var primaryPen = new Pen(new SolidColorBrush(WithAlpha(th.LineMid, warmthT * 0.78)), 1 * resScale);
                    var dashedPen = new Pen(new SolidColorBrush(WithAlpha(th.LineMid, warmthT * 0.45)), 0.9 * resScale);
                    // WPF dash lengths are multiples of the pen thickness, so dashes and gaps are
                    // each 4 × 0.9·resScale long.
                    dashedPen.DashStyle = new DashStyle(new double[] { 4, 4 }, 0);
                    // While dimHalf is 6 or less nothing in this block is drawn, the dashed line
                    // and crosshair included.
                    if (dimHalf > 6)
                    {
                        mainDc.DrawLine(primaryPen, new Point(midX - dimHalf, dimY), new Point(midX + dimHalf, dimY));
                        // Short vertical ticks, 4 units up and down, mark both ends of the
                        // dimension line and move outward with dimHalf.
                        mainDc.DrawLine(primaryPen, new Point(midX - dimHalf, dimY - 4 * resScale), new Point(midX - dimHalf, dimY + 4 * resScale));
                        mainDc.DrawLine(primaryPen, new Point(midX + dimHalf, dimY - 4 * resScale), new Point(midX + dimHalf, dimY + 4 * resScale));
                        mainDc.DrawLine(dashedPen, new Point(hx0, ev.Bounds.Top - 6 * resScale), new Point(hx1, ev.Bounds.Top - 6 * resScale));
                        // The crosshair sits 4 units left of the dashed line's start, on its y,
                        // with a 5.5-unit ring and arms reaching 1.6 radii.
                        double cx = hx0 - 4 * resScale, cy = ev.Bounds.Top - 6 * resScale, cr = 5.5 * resScale;
                        mainDc.DrawEllipse(null, primaryPen, new Point(cx, cy), cr, cr);
                        mainDc.DrawLine(primaryPen, new Point(cx - cr * 1.6, cy), new Point(cx + cr * 1.6, cy));
                        mainDc.DrawLine(primaryPen, new Point(cx, cy - cr * 1.6), new Point(cx, cy + cr * 1.6));
                    }
                }
            }

            // 极光帷幕：三条起伏的宽光带
            if (ev.Preset == "aurora_veil_wave" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The bands span from 60 units before ZhLine to 60 units past it.
                double ax0 = ev.ZhLine.StartX - 60 * resScale, ax1 = ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 60 * resScale;
                double ay = ev.ZhLine.CenterY;
                for (int band = 0; band < 3; band++)
                {
                    var veil = new StreamGeometry();
                    using (var gctx = veil.Open())
                    {
                        for (int s = 0; s <= 24; s++)
                        {
                            double u = s / 24.0;
                            double vx = Lerp(ax0, ax1, u);
                            // Bands sit 14 units above, on, and below the line centre, each with a
                            // ±14-unit wave of 1.25 cycles across the span whose speed and phase
                            // differ per band.
                            double vy = ay + (band - 1) * 14 * resScale + Math.Sin(u * Math.PI * 2.5 + localT * (1.8 + band * 0.4) + band * 1.5) * 14 * resScale;
                            if (s == 0) gctx.BeginFigure(new Point(vx, vy), false, false); else gctx.LineTo(new Point(vx, vy), true, false);
                        }
                    }
                    veil.Freeze();
                    // The bands use BloomWide, BloomTight and PrismCyan in order, with pens 14, 11
                    // and 8 units wide, all on bloom at 34% of warmthT.
                    Color veilColor = band == 0 ? th.BloomWide : band == 1 ? th.BloomTight : th.PrismCyan;
                    bloomDc.DrawGeometry(null, new Pen(new SolidColorBrush(WithAlpha(veilColor, warmthT * 0.34)), (14 - band * 3) * resScale), veil);
                }
            }

            // 霜晶冻结：飘落的冰晶
            if (ev.Preset == "frost_crystal_freeze" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The crystal box extends Bounds 50 units left and right, 36 above and 56 below.
                double fx0 = ev.Bounds.Left - 50 * resScale, fw = ev.Bounds.Width + 100 * resScale, fy0 = ev.Bounds.Top - 36 * resScale, fh = ev.Bounds.Height + 92 * resScale;
                for (int i = 0; i < 16; i++)
                {
                    // Periods are 3, 3.6, 4.2 or 4.8 s by i mod 4, and each crystal is offset by
                    // 0.33·i s, so crystals fall at different rates and drift out of step.
                    double period = 3 + (i % 4) * 0.6;
                    double fall = (localT + i * 0.33) % period / period;
                    // Horizontal position is a fixed spread from i·0.6180339 mod 1 plus a ±14-unit
                    // sway.
                    double px = fx0 + (i * 0.6180339 % 1.0) * fw + Math.Sin(localT * 2 + i * 1.6) * 14 * resScale;
                    double py = fy0 + fall * fh;
                    // alpha follows sin(π·fall), so each crystal fades in at the top of the box
                    // and out at the bottom.
                    double alpha = Math.Sin(Math.PI * fall) * warmthT * 0.88;
                    // Sizes are 4.5, 6.5 or 8.5 units by i mod 3, and each crystal has its own
                    // angle offset of 28·i.
                    DrawParticle(mainDc, px, py, (4.5 + (i % 3) * 2) * resScale, localT * 35 + i * 28, 9, WithAlpha(th.PeakColor, alpha));
                }
            }

            // 万花筒棱镜：环绕行心的青/品红光斑
            if (ev.Preset == "kaleidoscope_prism" && ev.ZhLine != null && warmthT > 0.02)
            {
                double kcx = ev.ZhLine.CenterX, kcy = ev.ZhLine.CenterY;
                // reach is 58% of the line width, never below 140·resScale.
                double reach = Math.Max(140 * resScale, ev.ZhLine.TotalWidth * 0.58);
                for (int i = 0; i < 8; i++)
                {
                    // The eight spots are π/4 apart and rotate together at 0.42 rad per unit of
                    // localT.
                    double ang = localT * 0.42 + i * (Math.PI / 4);
                    // Horizontal orbit radius is 0.35, 0.625 or 0.9 of reach by i mod 3, while the
                    // vertical radius is fixed at 28·resScale, so the spots trace flat ellipses.
                    double orbit = (0.35 + 0.55 * ((i % 3) / 2.0)) * reach;
                    double px = kcx + Math.Cos(ang) * orbit;
                    double py = kcy + Math.Sin(ang) * (28 * resScale);
                    double rr = (14 + (i % 3) * 8) * resScale;
                    // Even indices use PrismCyan and odd ones PrismMagenta; each spot is a soft
                    // radial glow on bloom with a thin PeakColor ring at 0.72 of its radius on
                    // main.
                    Color prism = i % 2 == 0 ? th.PrismCyan : th.PrismMagenta;
                    var prismBr = new RadialGradientBrush(WithAlpha(prism, warmthT * 0.24), C(0, prism.R, prism.G, prism.B));
                    bloomDc.DrawEllipse(prismBr, null, new Point(px, py), rr, rr);
                    mainDc.DrawEllipse(null, new Pen(new SolidColorBrush(WithAlpha(th.PeakColor, warmthT * 0.34)), 1 * resScale), new Point(px, py), rr * 0.72, rr * 0.72);
                }
            }

            // 丝绒玫瑰：翻转飘落的花瓣
            if (ev.Preset == "velvet_rose_fall" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The petal box extends Bounds 55 units left and right, 36 above and 62 below.
                double vx0 = ev.Bounds.Left - 55 * resScale, vw = ev.Bounds.Width + 110 * resScale, vy0 = ev.Bounds.Top - 36 * resScale, vh = ev.Bounds.Height + 98 * resScale;
                for (int i = 0; i < 14; i++)
                {
                    // Periods of 2.8 to 4.45 s by i mod 4 and a 0.29·i s offset keep petals out of
                    // step.
                    double period = 2.8 + (i % 4) * 0.55;
                    double fall = (localT + i * 0.29) % period / period;
                    double px = vx0 + (i * 0.6180339 % 1.0) * vw + Math.Sin(localT * 2.1 + i * 1.5) * 20 * resScale;
                    double py = vy0 + fall * vh;
                    double alpha = Math.Sin(Math.PI * fall) * warmthT * 0.88;
                    // flip stays within [0.45, 1] and drives a horizontal scale about the petal's
                    // own centre, so petals narrow and widen as if turning over.
                    double flip = 0.45 + 0.55 * Math.Abs(Math.Cos(localT * 2.8 + i));
                    double size = (6 + (i % 3) * 2.2) * resScale;
                    // Every third petal uses ParticleB, the rest ParticleA.
                    Color petal = i % 3 == 0 ? th.ParticleB : th.ParticleA;
                    // The scale is pushed and popped around each single petal, so it never leaks
                    // to later draws on mainDc.
                    mainDc.PushTransform(new ScaleTransform(flip, 1, px, py));
                    DrawParticle(mainDc, px, py, size, localT * 52 + i * 35, 2, WithAlpha(petal, alpha));
                    mainDc.Pop();
                }
            }

            // 漫画冲击：每字落下时的放射速度线
            if (ev.Preset == "halftone_manga_pop" || ev.Preset == "comic_stamp_slam")
            {
                // This block runs for either manga preset, and still needs ZhLine and warmthT >
                // 0.02.
                if (ev.ZhLine != null && warmthT > 0.02)
                {
                    // impact starts as e^(−3.8·localT) and is raised to the strongest e^(−4.2·age)
                    // over cues that have started; a cue 0.2 s old gives e^(−0.84) ≈ 0.43.
                    double impact = Math.Exp(-localT * 3.8);
                    foreach (var cue in ev.ZhCues)
                    {
                        if (localT >= cue.LocalStart) impact = Math.Max(impact, Math.Exp(-(localT - cue.LocalStart) * 4.2));
                    }
                    // Below 0.12, reached about 0.5 s after the latest cue, no lines are drawn.
                    if (impact > 0.12)
                    {
                        double hcx = ev.ZhLine.CenterX, hcy = ev.ZhLine.CenterY;
                        // The rays start on an ellipse at least 95 units wide and 28 tall in
                        // radius, or 48% of the line width and 72% of its height when larger.
                        double rx = Math.Max(95 * resScale, ev.ZhLine.TotalWidth * 0.48);
                        double ry = Math.Max(28 * resScale, ev.ZhLine.LineHeight * 0.72);
                        double alpha = impact * warmthT * 0.78;
                        for (int i = 0; i < 20; i++)
                        {
                            // 20 rays π/10 apart, each nudged by 0.08·sin(3.1·i) radians.
                            double ang = i * (Math.PI / 10) + 0.08 * Math.Sin(i * 3.1);
                            // Lengths are 36, 56 or 76 units by i mod 3, and the vertical
                            // extension is shortened to 0.65 of the length.
                            double len = (36 + (i % 3) * 20) * resScale;
                            var p0 = new Point(hcx + Math.Cos(ang) * rx, hcy + Math.Sin(ang) * ry);
                            var p1 = new Point(hcx + Math.Cos(ang) * (rx + len), hcy + Math.Sin(ang) * (ry + len * 0.65));
                            // Colours alternate between KeywordColor and PeakColor, and every
                            // third ray uses the thicker 2.2-unit pen.
                            var speedPen = new Pen(new SolidColorBrush(WithAlpha(i % 2 == 0 ? th.KeywordColor : th.PeakColor, alpha)), (i % 3 == 0 ? 2.2 : 1.2) * resScale);
                            mainDc.DrawLine(speedPen, p0, p1);
                        }
                    }
                }
            }

            // 动势剪辑：上下两道反向伸缩的切线
            if (ev.Preset == "kinetic_match_cut" && ev.ZhLine != null && warmthT > 0.02)
            {
                // inT eases in over 0.34 s.
                double inT = EaseOutCubic(Clamp01(localT / 0.34));
                // outT stays at 0 until remT drops below max(0.2, FadeOut), then rises toward 1 as
                // remT reaches zero.
                double outT = EaseInCubic(Clamp01(1 - remT / Math.Max(0.2, ev.FadeOut)));
                double lx = ev.ZhLine.StartX - 28 * resScale, rx = ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 28 * resScale;
                double topY = ev.Bounds.Top - 6 * resScale, botY = ev.Bounds.Bottom + 6 * resScale;
                // The bottom line spans tailX..headX: the head sweeps left to right on entry and
                // the tail follows on exit, so the line retracts toward the right.
                double headX = Lerp(lx, rx, inT);
                double tailX = Lerp(lx, rx, outT);
                // Both lines are drawn only while the head is more than 2 units ahead of the tail.
                if (headX > tailX + 2)
                {
                    var cutPen = new Pen(new SolidColorBrush(WithAlpha(th.KeywordColor, warmthT * 0.92)), 2.2 * resScale);
                    mainDc.DrawLine(cutPen, new Point(tailX, botY), new Point(headX, botY));
                    // The top line mirrors both ends about the span, so it grows and retracts
                    // right to left.
                    mainDc.DrawLine(new Pen(new SolidColorBrush(WithAlpha(th.LineMid, warmthT * 0.65)), 1.3 * resScale), new Point(rx - (headX - lx), topY), new Point(rx - (tailX - lx), topY));
                    // The diamond marks the head only during entry, until inT reaches 0.98.
                    if (inT < 0.98) DrawParticle(mainDc, headX, botY, 6 * resScale, 45, ParticleShape.Diamond, WithAlpha(th.PeakColor, warmthT));
                }
            }

            // 音频频谱：行下跳动的柱条
            if (ev.Preset == "audio_spectrum_ribbon" && ev.ZhLine != null && warmthT > 0.02)
            {
                // 26 bars span ZhLine from its start, at least 140·resScale wide.
                int bars = 26;
                double sx0 = ev.ZhLine.StartX;
                double spanW = Math.Max(140 * resScale, ev.ZhLine.TotalWidth);
                double baseY = ev.ZhLine.BaseY + ev.ZhLine.LineHeight + 11 * resScale;
                double step = spanW / bars;
                // Each bar is 48% of its step wide, but never thinner than 2.2·resScale.
                double barW = Math.Max(2.2 * resScale, step * 0.48);
                for (int i = 0; i < bars; i++)
                {
                    double u = (i + 0.5) / bars;
                    // u is taken at bar centres, so the envelope is small at both ends but not
                    // zero: sin(π·0.5/26) ≈ 0.06 for the first bar.
                    double envelope = Math.Sin(Math.PI * u);
                    // level ranges from 0.25 to 1.0, built from two rectified waves at different
                    // speeds and opposite index drift.
                    double level = 0.25 + 0.45 * Math.Abs(Math.Sin(localT * 8.5 + i * 0.65)) + 0.3 * Math.Abs(Math.Cos(localT * 14.2 - i * 1.15));
                    // Bar height is (4 + 18·level·envelope)·resScale, so bars stand 4 to 22 units
                    // tall and grow upward from baseY.
                    double barH = (4 + 18 * level * envelope) * resScale;
                    // Colour shifts from LineMid at the left to KeywordColor at the right through
                    // u.
                    var barColor = WithAlpha(LerpColor(th.LineMid, th.KeywordColor, u), warmthT * 0.82);
                    double bx = sx0 + i * step;
                    // The bloom copy passes the already faded barColor through WithAlpha(…, 0.55)
                    // before drawing the same rectangle.
                    bloomDc.DrawRoundedRectangle(new SolidColorBrush(WithAlpha(barColor, 0.55)), null, new Rect(bx, baseY - barH, barW, barH), barW * 0.4, barW * 0.4);
                    mainDc.DrawRoundedRectangle(new SolidColorBrush(barColor), null, new Rect(bx, baseY - barH, barW, barH), barW * 0.4, barW * 0.4);
                }
            }

            // 枯笔飞白：入场时迸散的墨点
            if (ev.Preset == "calligraphy_dry_brush" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The splash runs once at entry over 0.55 s and draws only while brushT is
                // strictly between 0.02 and 0.98.
                double brushT = Clamp01(localT / 0.55);
                if (brushT > 0.02 && brushT < 0.98)
                {
                    double alpha = Math.Sin(Math.PI * brushT) * warmthT * 0.85;
                    for (int i = 0; i < 12; i++)
                    {
                        // Angles step by 0.6180339 of a full turn, so the twelve drops point in
                        // scattered directions.
                        double ang = i * 0.6180339 * Math.PI * 2;
                        // Distances are 18 to 60 units by i mod 4 and ease outward with brushT.
                        double dist = (18 + (i % 4) * 14) * resScale * EaseOutCubic(brushT);
                        // Each drop starts from a point along ZhLine chosen by i·0.29 mod 1, and
                        // its vertical travel is flattened to 0.65.
                        double px = ev.ZhLine.StartX + (i * 0.29 % 1.0) * ev.ZhLine.TotalWidth + Math.Cos(ang) * dist;
                        double py = ev.ZhLine.CenterY + Math.Sin(ang) * dist * 0.65;
                        DrawParticle(mainDc, px, py, (2.6 + (i % 3) * 1.4) * resScale, ang * 57.3, 8, WithAlpha(i % 4 == 0 ? th.ParticleB : th.ParticleA, alpha));
                    }
                }
            }

            // 放映机抖动：暖色灯晕 + 随机划痕
            if (ev.Preset == "film_projector_jitter" && ev.ZhLine != null && warmthT > 0.02)
            {
                // frame is fixed for each 1/12 s, so the scratches jump 12 times per second.
                double frame = Math.Floor(localT * 12);
                // Glow alpha oscillates between 0.06 and 0.22 of warmthT.
                double glowA = (0.14 + 0.08 * Math.Sin(localT * 3.1)) * warmthT;
                var lampBr = new RadialGradientBrush(WithAlpha(C(255, 255, 168, 72), glowA), C(0, 255, 128, 32));
                // The lamp glow is a 95×55 ellipse centred 24 units past Bounds' right edge and 8
                // above it.
                bloomDc.DrawEllipse(lampBr, null, new Point(ev.Bounds.Right + 24 * resScale, ev.Bounds.Top - 8 * resScale), 95 * resScale, 55 * resScale);
                for (int i = 0; i < 3; i++)
                {
                    // For each of three scratch slots, the fractional part of a large-multiplied
                    // sine of frame gives a value in [0,1) that stays fixed for the whole frame.
                    double h = Math.Sin(frame * 17.3 + i * 41.7) * 43758.5453;
                    double rnd = h - Math.Floor(h);
                    // Slots with rnd below 0.35 draw nothing, so each frame shows zero to three
                    // scratches.
                    if (rnd < 0.35) continue;
                    // rnd also sets the scratch's x across Bounds widened by 20 units each side.
                    double sx = ev.Bounds.Left - 20 * resScale + rnd * (ev.Bounds.Width + 40 * resScale);
                    var scratchPen = new Pen(new SolidColorBrush(WithAlpha(th.StrokeColor, warmthT * 0.42)), 0.9 * resScale);
                    // Each scratch leans 1.5 units right and runs 22 units beyond the top and
                    // bottom of Bounds.
                    mainDc.DrawLine(scratchPen, new Point(sx, ev.Bounds.Top - 22 * resScale), new Point(sx + 1.5 * resScale, ev.Bounds.Bottom + 22 * resScale));
                }
            }

            // 金箔飘散：翻转闪光的金箔
            if (ev.Preset == "gold_leaf_scatter" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The leaf box extends Bounds 55 units left and right, 36 above and 56 below.
                double gx0 = ev.Bounds.Left - 55 * resScale, gw = ev.Bounds.Width + 110 * resScale, gy0 = ev.Bounds.Top - 36 * resScale, gh = ev.Bounds.Height + 92 * resScale;
                for (int i = 0; i < 16; i++)
                {
                    double period = 2.4 + (i % 4) * 0.5;
                    double fall = (localT + i * 0.31) % period / period;
                    double px = gx0 + (i * 0.6180339 % 1.0) * gw + Math.Sin(localT * 2.5 + i * 1.4) * 18 * resScale;
                    double py = gy0 + fall * gh;
                    // turn is a cosine per leaf, and glint = |turn|³ makes leaves flash only when
                    // turn nears ±1.
                    double turn = Math.Cos(localT * (4.2 + i % 3) + i * 1.7);
                    double glint = Math.Pow(Math.Abs(turn), 3);
                    // glint raises alpha from 48% to 98% of the fall fade.
                    double alpha = Math.Sin(Math.PI * fall) * warmthT * (0.48 + 0.5 * glint);
                    // glint also tints the leaf toward a fixed pale colour, by up to 72%.
                    Color leaf = LerpColor(th.ParticleA, C(255, 255, 252, 218), glint * 0.72);
                    double size = (4.2 + (i % 3) * 1.8) * resScale;
                    // The horizontal scale is |turn| floored at 0.22, so edge-on leaves stay
                    // visible; it is pushed and popped per leaf.
                    mainDc.PushTransform(new ScaleTransform(Math.Max(0.22, Math.Abs(turn)), 1, px, py));
                    DrawParticle(mainDc, px, py, size, localT * 65 + i * 37, 7, WithAlpha(leaf, alpha));
                    mainDc.Pop();
                }
            }

            // 数字雨：下落的拖尾码点
            if (ev.Preset == "digital_matrix_rain" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The rain box extends Bounds 45 units left and right and 42 above and below.
                double dx0 = ev.Bounds.Left - 45 * resScale, dw = ev.Bounds.Width + 90 * resScale, dy0 = ev.Bounds.Top - 42 * resScale, dh = ev.Bounds.Height + 84 * resScale;
                for (int i = 0; i < 24; i++)
                {
                    // Every third streak falls faster (2.2 versus 1.4) and has a longer trail (34
                    // versus 20 units).
                    double speed = i % 3 == 0 ? 2.2 : 1.4;
                    // fall wraps at 1, so each streak drops through the box repeatedly; 0.193·i
                    // offsets the streaks from each other.
                    double fall = (localT * speed + i * 0.193) % 1.0;
                    double px = dx0 + (i * 0.6180339 % 1.0) * dw;
                    double py = dy0 + fall * dh;
                    double trail = (i % 3 == 0 ? 34 : 20) * resScale;
                    double alpha = Math.Sin(Math.PI * fall) * warmthT * 0.8;
                    // The 90-degree trail runs from a stop built from ParticleA's channels at the
                    // top to ParticleA at alpha at the bottom, where the PeakColor head dot sits.
                    var trailBr = new LinearGradientBrush(C(0, th.ParticleA.R, th.ParticleA.G, th.ParticleA.B), WithAlpha(th.ParticleA, alpha), 90);
                    mainDc.DrawRectangle(trailBr, null, new Rect(px - 0.9 * resScale, py - trail, 1.8 * resScale, trail));
                    mainDc.DrawEllipse(new SolidColorBrush(WithAlpha(th.PeakColor, alpha)), null, new Point(px, py), 1.8 * resScale, 1.8 * resScale);
                }
            }

            // 斜雨：倾斜下落的雨丝
            if (ev.Preset == "rain_streak_drop" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The rain box extends Bounds 55 units left and right and 45 above and below.
                double rx0 = ev.Bounds.Left - 55 * resScale, rw = ev.Bounds.Width + 110 * resScale, ry0 = ev.Bounds.Top - 45 * resScale, rh = ev.Bounds.Height + 90 * resScale;
                for (int i = 0; i < 22; i++)
                {
                    double speed = i % 3 == 0 ? 2.4 : 1.6;
                    double fall = (localT * speed + i * 0.173) % 1.0;
                    // The (1 − fall)·26 term moves each drop 26 units left as it falls, matching
                    // the down-left slant of its streak.
                    double px = rx0 + (i * 0.6180339 % 1.0) * rw + (1 - fall) * 26 * resScale;
                    double py = ry0 + fall * rh;
                    double len = (i % 3 == 0 ? 44 : 26) * resScale;
                    // Every third drop is faster, longer (44 versus 26), thicker and brighter (75%
                    // versus 45% of the fade).
                    double alpha = Math.Sin(Math.PI * fall) * warmthT * (i % 3 == 0 ? 0.75 : 0.45);
                    var streakPen = new Pen(new SolidColorBrush(WithAlpha(th.PeakColor, alpha)), (i % 3 == 0 ? 1.8 : 1.1) * resScale);
                    // The streak runs from (px, py) down and left by 0.28 of its length.
                    mainDc.DrawLine(streakPen, new Point(px, py), new Point(px - len * 0.28, py + len));
                }
            }

            // 黑曜画风（非 credit_badge）：行下斜向细线
            if (ev.ArtStyle == "eclipse_obsidian" && ev.Anchor != "credit_badge" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The slash eases in over 0.28 s; credit_badge is excluded because that anchor
                // already has its own obsidian bar above.
                double slashT = EaseOutCubic(Clamp01(localT / 0.28));
                // Slash length is 34% of the line width clamped to [90, 210]·resScale, then scaled
                // by slashT.
                double slashW = Math.Min(210 * resScale, Math.Max(90 * resScale, ev.ZhLine.TotalWidth * 0.34)) * slashT;
                double sx = ev.ZhLine.StartX - 10 * resScale;
                double sy = ev.ZhLine.BaseY + ev.ZhLine.LineHeight + 4 * resScale;
                // Vertical lines get no slash, and lengths of 4 or less are skipped.
                if (!ev.ZhLine.IsVertical && slashW > 4)
                {
                    var slashBr = new LinearGradientBrush(WithAlpha(th.LineMid, warmthT * 0.9), WithAlpha(th.LineEdge, warmthT), 0);
                    // The slash rises 4 units over its length, starting 10 units before ZhLine and
                    // 4 below its bottom.
                    mainDc.DrawLine(new Pen(slashBr, 2.2 * resScale), new Point(sx, sy), new Point(sx + slashW, sy - 4 * resScale));
                }
            }

            // 聚光揭示：沿行扫过的椭圆光斑
            if (ev.Preset == "spotlight_reveal" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The sweep starts at localT 0.1 and lasts max(0.8, 0.8·dur) seconds, moving from
                // −0.18 to 1.18 of the line width so it enters and leaves beyond the line's ends;
                // with dur 4 it takes 3.2 s.
                double sweep = Lerp(-0.18, 1.18, Clamp01((localT - 0.1) / Math.Max(0.8, dur * 0.8)));
                double spotX = ev.ZhLine.StartX + sweep * ev.ZhLine.TotalWidth;
                double spotY = ev.ZhLine.CenterY;
                var spotBr = new RadialGradientBrush(WithAlpha(th.PeakColor, warmthT * 0.34), C(0, 255, 255, 255));
                // The spotlight is a 95×62 radial glow on bloom at 34% of warmthT.
                bloomDc.DrawEllipse(spotBr, null, new Point(spotX, spotY), 95 * resScale, 62 * resScale);
            }

            // 星界闪电：已唱字之间的闪电弧与分叉
            if (ev.Preset == "astral_lightning_arc" && ev.ZhLine != null && warmthT > 0.02)
            {
                // flickerFrame changes 18 times per second and seeds every per-frame variation
                // below.
                int flickerFrame = (int)Math.Floor(localT * 18);
                var lit = new List<GlyphInfo>();
                // lit collects glyphs that are not spaces, have geometry, and either have no cue
                // or whose cue has started, in ZhLine's glyph order.
                foreach (var glyph in ev.ZhLine.Glyphs)
                {
                    if (glyph.IsSpace || glyph.Geom == null) continue;
                    if (glyph.HasCue && localT < glyph.CueStart) continue;
                    lit.Add(glyph);
                }
                // An arc needs two glyphs, so nothing is drawn until at least two glyphs are lit.
                if (lit.Count >= 2)
                {
                    // charge decays as e^(−2.2·localT) and is raised by each started cue's
                    // e^(−2.6·age) times its Intensity.
                    double charge = Math.Exp(-localT * 2.2);
                    foreach (var cue in ev.ZhCues)
                    {
                        if (localT >= cue.LocalStart) charge = Math.Max(charge, Math.Exp(-(localT - cue.LocalStart) * 2.6) * cue.Intensity);
                    }
                    // alpha keeps a floor of 28% of warmthT and reaches full warmthT when charge
                    // is 1.
                    double alpha = Clamp01(0.28 + 0.72 * charge) * warmthT;
                    // stride is max(1, lit.Count/4) in integer division: 9 lit glyphs give stride
                    // 2 and arcs 0→2, 2→4, 4→6, 6→8; 10 give arcs up to 8→9, the last end clamped
                    // by Math.Min; 3 give stride 1.
                    int stride = Math.Max(1, lit.Count / 4);
                    for (int i = 0; i < lit.Count - 1; i += stride)
                    {
                        var startGlyph = lit[i];
                        var endGlyph = lit[Math.Min(lit.Count - 1, i + stride)];
                        double flick = Math.Sin(flickerFrame * 13.7 + i * 5.3);
                        // Once charge has decayed below 0.25, an arc is skipped on frames where
                        // its flicker value is below −0.15, so weak arcs blink; with strong charge
                        // every arc draws.
                        if (charge < 0.25 && flick < -0.15) continue;
                        // Arcs run from 4 units above one glyph's centre to 4 units below the next
                        // chosen glyph's centre.
                        var p0 = new Point(startGlyph.Cx, startGlyph.Cy - 4 * resScale);
                        var p1 = new Point(endGlyph.Cx, endGlyph.Cy + 4 * resScale);
                        // The integer argument changes with both flickerFrame and i, so every arc
                        // varies independently from frame to frame.
                        DrawLightningBolt(bloomDc, mainDc, p0, p1, (16 + 14 * charge) * resScale, 9, flickerFrame * 31 + i * 17, 1.8 * resScale, WithAlpha(th.BloomWide, alpha * 0.88), WithAlpha(th.PeakColor, alpha * 0.96));
                        var mid = new Point((p0.X + p1.X) * 0.5, (p0.Y + p1.Y) * 0.5);
                        // The branch leaves the arc's midpoint at −0.65 or +0.65 rad, alternating
                        // by i, wobbles by up to 0.25 rad per frame, and reaches 38 units across
                        // and 32 down.
                        double branchAng = (i % 2 == 0 ? -0.65 : 0.65) + 0.25 * Math.Sin(flickerFrame * 2.1 + i);
                        var branchEnd = new Point(mid.X + Math.Cos(branchAng) * 38 * resScale, mid.Y + Math.Sin(branchAng) * 32 * resScale);
                        DrawLightningBolt(bloomDc, mainDc, mid, branchEnd, 8.5 * resScale, 5, flickerFrame * 47 + i * 29, 1 * resScale, WithAlpha(th.BloomTight, alpha * 0.65), WithAlpha(th.PeakColor, alpha * 0.78));
                    }
                }
            }

            // 魔法丝带 / 糖果折线：行下逐段画出
            if (ev.Preset == "magic_ribbon_weave" || ev.Preset == "candy_burst_web")
            {
                // Both presets share the reveal timing and position, then split below into a sine
                // ribbon or a zigzag.
                if (ev.ZhLine != null && warmthT > 0.02)
                {
                    // The reveal eases over max(0.45, 1.25·FadeIn) seconds.
                    double weaveT = EaseOutCubic(Clamp01(localT / Math.Max(0.45, ev.FadeIn * 1.25)));
                    double wx0 = ev.ZhLine.StartX - 20 * resScale, wx1 = ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 20 * resScale;
                    // The line runs from 20 units before ZhLine to 20 units past it, 5 units below
                    // its bottom.
                    double wy = ev.ZhLine.BaseY + ev.ZhLine.LineHeight + 5 * resScale;
                    if (ev.Preset == "magic_ribbon_weave")
                    {
                        var weave = new StreamGeometry();
                        int segs = 28;
                        // drawn is the number of revealed segments out of 28, never fewer than 2
                        // so the figure has at least three points; u still divides by segs, so the
                        // revealed part already has its final shape.
                        int drawn = Math.Max(2, (int)Math.Round(segs * weaveT));
                        using (var gctx = weave.Open())
                        {
                            for (int s = 0; s <= drawn; s++)
                            {
                                double u = (double)s / segs;
                                double px = Lerp(wx0, wx1, u);
                                // The sine has 1.5 periods across the span and moves with localT,
                                // so the ribbon keeps waving after it is fully drawn.
                                double py = wy + Math.Sin(u * Math.PI * 3 + localT * 3.2) * 5.5 * resScale;
                                if (s == 0) gctx.BeginFigure(new Point(px, py), false, false); else gctx.LineTo(new Point(px, py), true, false);
                            }
                        }
                        weave.Freeze();
                        bloomDc.DrawGeometry(null, new Pen(new SolidColorBrush(WithAlpha(th.BloomWide, warmthT * 0.72)), 3.8 * resScale), weave);
                        mainDc.DrawGeometry(null, new Pen(new SolidColorBrush(WithAlpha(th.LineMid, warmthT * 0.9)), 1.6 * resScale), weave);
                        for (int i = 0; i < 5; i++)
                        {
                            double u = (i + 0.5) / 5.0;
                            // Five particles sit at segment centres and each appears once weaveT
                            // passes its u.
                            if (weaveT < u) continue;
                            double px = Lerp(wx0, wx1, u);
                            double py = wy + Math.Sin(u * Math.PI * 3 + localT * 3.2) * 5.5 * resScale;
                            // Even-indexed particles use ParticleA and odd ones StarFill, each
                            // with a different shape argument.
                            DrawParticle(mainDc, px, py, 6 * resScale, localT * 70 + i * 45, i % 2 == 0 ? 2 : 0, WithAlpha(i % 2 == 0 ? th.ParticleA : th.StarFill, warmthT * 0.92));
                        }
                    }
                    else
                    {
                        // Seven knots alternate 5 units above and below wy, giving six zigzag
                        // segments.
                        int knots = 7;
                        var pts = new Point[knots];
                        for (int i = 0; i < knots; i++)
                        {
                            double u = (double)i / (knots - 1);
                            pts[i] = new Point(Lerp(wx0, wx1, u), wy + (i % 2 == 0 ? -5 : 5) * resScale);
                        }
                        var glowPen = new Pen(new SolidColorBrush(WithAlpha(th.DropPlateColor, warmthT * 0.72)), 3.2 * resScale);
                        var corePen = new Pen(new SolidColorBrush(WithAlpha(th.KeywordColor, warmthT * 0.92)), 1.8 * resScale);
                        for (int i = 0; i < knots - 1; i++)
                        {
                            // segT spreads weaveT over the six segments in turn: weaveT 0.5 gives
                            // 3 − i, so segments 0–2 are complete and segment 3 onward are
                            // skipped.
                            double segT = Clamp01(weaveT * (knots - 1) - i);
                            if (segT <= 0) continue;
                            // A partly revealed segment is drawn from its start knot to a tip
                            // interpolated by segT.
                            var tip = new Point(Lerp(pts[i].X, pts[i + 1].X, segT), Lerp(pts[i].Y, pts[i + 1].Y, segT));
                            bloomDc.DrawLine(glowPen, pts[i], tip);
                            mainDc.DrawLine(corePen, pts[i], tip);
                        }
                        // Particles sit on knots 0, 2, 4 and 6, each fading in over 0.4 of a
                        // segment starting when the reveal reaches it.
                        for (int i = 0; i < knots; i += 2)
                        {
                            double alpha = SmoothStep((double)i / (knots - 1), (i + 0.4) / (knots - 1), weaveT) * warmthT;
                            if (alpha < 0.04) continue;
                            DrawParticle(mainDc, pts[i].X, pts[i].Y, 7.6 * resScale, localT * 110 + i * 40, 4, WithAlpha(i % 4 == 0 ? th.KeywordColor : th.ParticleB, alpha));
                        }
                    }
                }
            }

            // 星海连线：星座折线 + 星点 + 周期流星
            if (ev.Preset == "starsea_constellation_weave" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The constellation reveals over max(0.55, 1.45·FadeIn) seconds.
                double starT = EaseOutCubic(Clamp01(localT / Math.Max(0.55, ev.FadeIn * 1.45)));
                double sx0 = ev.ZhLine.StartX - 24 * resScale, sx1 = ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 24 * resScale;
                double sy = ev.ZhLine.BaseY + ev.ZhLine.LineHeight + 5 * resScale;
                // Five fixed points at 0, 0.22, 0.48, 0.74 and 1 across the span, each with a
                // small vertical offset.
                var stars = new[]
                {
                    new Point(sx0, sy + 4 * resScale),
                    new Point(Lerp(sx0, sx1, 0.22), sy - 6 * resScale),
                    new Point(Lerp(sx0, sx1, 0.48), sy + 3 * resScale),
                    new Point(Lerp(sx0, sx1, 0.74), sy - 7 * resScale),
                    new Point(sx1, sy + 2 * resScale)
                };
                var glowPen = new Pen(new SolidColorBrush(WithAlpha(th.BloomWide, warmthT * 0.65)), 2.8 * resScale);
                var linkPen = new Pen(new SolidColorBrush(WithAlpha(th.LineMid, warmthT * 0.88)), 1.2 * resScale);
                double spans = stars.Length - 1;
                for (int i = 0; i < stars.Length - 1; i++)
                {
                    // segT maps starT onto the four spans the same way as the zigzag above.
                    double segT = Clamp01(starT * spans - i);
                    if (segT <= 0) continue;
                    var tip = new Point(Lerp(stars[i].X, stars[i + 1].X, segT), Lerp(stars[i].Y, stars[i + 1].Y, segT));
                    bloomDc.DrawLine(glowPen, stars[i], tip);
                    mainDc.DrawLine(linkPen, stars[i], tip);
                }
                for (int i = 0; i < stars.Length; i++)
                {
                    // Each star fades in over 0.35 of a span, starting when the reveal reaches it.
                    double alpha = SmoothStep(i / spans, (i + 0.35) / spans, starT) * warmthT;
                    if (alpha < 0.03) continue;
                    // twinkle stays within [0.72, 1] and scales both copies of the star.
                    double twinkle = 0.72 + 0.28 * Math.Sin(localT * 6.5 + i * 1.7);
                    DrawParticle(bloomDc, stars[i].X, stars[i].Y, 7.2 * resScale * twinkle, localT * 45 + i * 30, ParticleShape.Star, WithAlpha(th.BloomWide, alpha * 0.75));
                    DrawParticle(mainDc, stars[i].X, stars[i].Y, 4.6 * resScale * twinkle, localT * 45 + i * 30, ParticleShape.Star, WithAlpha(th.StarFill, alpha));
                }
                // shootT = (localT mod 2.4)/0.72, so a shooting star crosses during the first 0.72
                // s of every 2.4 s cycle; the ≥ 0 test matters only for negative localT, where C#
                // % keeps the dividend's sign.
                double shootT = localT % 2.4 / 0.72;
                if (shootT >= 0 && shootT <= 1)
                {
                    // The head crosses from 30 units before the span to 40 past it, dropping 28
                    // units.
                    double hx = Lerp(sx0 - 30 * resScale, sx1 + 40 * resScale, EaseOutCubic(shootT));
                    double hy = ev.ZhLine.BaseY - 12 * resScale + shootT * 28 * resScale;
                    double tailDx = -72 * resScale, tailDy = -11 * resScale;
                    double shootA = Math.Sin(Math.PI * shootT) * warmthT;
                    // The tail brush runs from (1,0) to (0,0), putting PeakColor at the head end
                    // of the tail drawn back 72 units left and 11 up.
                    var tailBr = new LinearGradientBrush(WithAlpha(th.PeakColor, shootA), C(0, 255, 255, 255), new Point(1, 0), new Point(0, 0));
                    var tailPen = new Pen(tailBr, 2 * resScale);
                    mainDc.DrawLine(tailPen, new Point(hx, hy), new Point(hx + tailDx, hy + tailDy));
                    DrawParticle(mainDc, hx, hy, 6.2 * resScale * shootA, localT * 120, ParticleShape.Star, WithAlpha(th.PeakColor, shootA));
                }
            }

            // 羽毛升腾：自下而上摇曳的羽毛
            if (ev.Preset == "feather_drift_ascend" && ev.ZhLine != null && warmthT > 0.02)
            {
                // Feathers rise from 36 units below Bounds through Height + 130 units, in a band
                // 65 units wider than Bounds on each side.
                double fx0 = ev.Bounds.Left - 65 * resScale, fw = ev.Bounds.Width + 130 * resScale, fBottom = ev.Bounds.Bottom + 36 * resScale, fRise = ev.Bounds.Height + 130 * resScale;
                for (int i = 0; i < 14; i++)
                {
                    // Periods of 2.6 to 4.25 s by i mod 4 and a 0.37·i s offset keep the feathers
                    // out of step.
                    double period = 2.6 + (i % 4) * 0.55;
                    double rise = (localT + i * 0.37) % period / period;
                    double sway = localT * (2.2 + (i % 3) * 0.45) + i * 1.3;
                    double px = fx0 + (i * 0.6180339 % 1.0) * fw + Math.Sin(sway) * 24 * resScale;
                    double py = fBottom - rise * fRise;
                    double alpha = Math.Sin(Math.PI * rise) * warmthT * 0.9;
                    double size = (7.2 + (i % 4) * 2.2) * resScale;
                    // Rotation starts at −18, sways ±26 with the same phase as the horizontal
                    // drift, and is offset ±12 by parity.
                    double rot = -18 + Math.Cos(sway) * 26 + (i % 2 == 0 ? 12 : -12);
                    Color feather = i % 3 == 0 ? th.ParticleB : th.ParticleA;
                    // A 1.15× BloomWide copy on bloom sits under each feather, at 45% of its
                    // alpha.
                    DrawParticle(bloomDc, px, py, size * 1.15, rot, ParticleShape.Feather, WithAlpha(th.BloomWide, alpha * 0.45));
                    DrawParticle(mainDc, px, py, size, rot, ParticleShape.Feather, WithAlpha(feather, alpha));
                }
            }

            // 暗影雾起：上浮的雾团光晕
            if (ev.Preset == "shadow_mist_emerge" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The mist is centred on ZhLine, spreading at least 120 units across and 90 down.
                double mcx = ev.ZhLine.CenterX, mcy = ev.ZhLine.CenterY;
                double spreadX = Math.Max(120 * resScale, ev.Bounds.Width * 0.72);
                double spreadY = Math.Max(90 * resScale, ev.Bounds.Height * 0.65);
                for (int i = 0; i < 6; i++)
                {
                    // Each blob drifts through one cycle every 1/0.32 ≈ 3.1 s, offset 0.17 per
                    // index.
                    double drift = (localT * 0.32 + i * 0.17) % 1.0;
                    double px = mcx + Math.Sin(drift * Math.PI * 2 + i * 1.4) * spreadX * 0.55;
                    // As drift goes from 0 to 1, py moves from 0.575·spreadY below the centre to
                    // 0.575·spreadY above it, so blobs rise.
                    double py = mcy + (0.5 - drift) * spreadY * 1.15;
                    // alpha follows sin(π·drift) and peaks at 24% of warmthT, so blobs fade in low
                    // and out high.
                    double alpha = Math.Sin(Math.PI * drift) * warmthT * 0.24;
                    var mistBr = new RadialGradientBrush(WithAlpha(th.BloomWide, alpha), C(0, th.BloomWide.R, th.BloomWide.G, th.BloomWide.B));
                    bloomDc.DrawEllipse(mistBr, null, new Point(px, py), 52 * resScale, 28 * resScale);
                }
            }

            // 棱镜细光：横扫的发丝高光 + 上下星点
            if (ev.Preset == "prism_hairline_glint" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The glint starts 0.12 s in and crosses over max(0.85, 0.55·dur) seconds, eased
                // in and out.
                double glintT = Clamp01((localT - 0.12) / Math.Max(0.85, dur * 0.55));
                double gx = Lerp(ev.Bounds.Left - 24 * resScale, ev.Bounds.Right + 24 * resScale, EaseInOutQuad(glintT));
                double gy = ev.ZhLine.CenterY;
                // glintA follows sin(π·glintT), so the glint is invisible at both ends of its
                // pass; below 0.02 nothing is drawn.
                double glintA = Math.Sin(Math.PI * glintT) * warmthT * 0.78;
                if (glintA > 0.02)
                {
                    var hairBr = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 0) };
                    hairBr.GradientStops.Add(new GradientStop(C(0, 255, 255, 255), 0));
                    hairBr.GradientStops.Add(new GradientStop(WithAlpha(th.PeakColor, glintA), 0.5));
                    hairBr.GradientStops.Add(new GradientStop(C(0, 255, 255, 255), 1));
                    // The hairline is 112 units long and centred on the moving glint.
                    mainDc.DrawRectangle(hairBr, null, new Rect(gx - 56 * resScale, gy - 0.85 * resScale, 112 * resScale, 1.7 * resScale));
                    DrawParticle(mainDc, gx, gy, 8.5 * resScale * glintA, localT * 45, ParticleShape.Star, WithAlpha(th.PeakColor, glintA));
                }
                for (int i = 0; i < 5; i++)
                {
                    double phase = (localT * 0.45 + i * 0.23) % 1.0;
                    // Five fixed stars spread across Bounds by (0.618·i + 0.11) mod 1.
                    double px = ev.Bounds.Left + ((i * 0.618 + 0.11) % 1.0) * ev.Bounds.Width;
                    // Even indices sit 12 units above Bounds, odd ones 4 units below it.
                    double py = ev.Bounds.Top - 8 * resScale + (i % 2 == 0 ? -4 * resScale : ev.Bounds.Height + 12 * resScale);
                    // Each star pulses on its own cycle of 1/0.45 ≈ 2.2 s.
                    double alpha = Math.Sin(Math.PI * phase) * warmthT * 0.65;
                    DrawParticle(mainDc, px, py, (3.2 + (i % 2) * 1.4) * resScale, localT * 30 + i * 25, ParticleShape.Star, WithAlpha(th.StarFill, alpha));
                }
            }

            // 丝绸花瓣：随风斜落的花瓣
            if (ev.Preset == "silk_petal_breeze" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The petal box extends Bounds 50 units left and right, 26 above and 30 below.
                double px0 = ev.Bounds.Left - 50 * resScale, pw = ev.Bounds.Width + 100 * resScale, py0 = ev.Bounds.Top - 26 * resScale, ph = ev.Bounds.Height + 56 * resScale;
                int pcount = 10;
                for (int i = 0; i < pcount; i++)
                {
                    // Periods of 3.2 to 5 s by i mod 4 and a 0.41·i s offset keep petals out of
                    // step.
                    double period = 3.2 + (i % 4) * 0.6;
                    double tt = (localT + i * 0.41) % period / period;
                    // (0.618·i + 0.22·tt) mod 1 carries each petal 22% of the width to the right
                    // during its fall and wraps it to the left edge if it passes the right.
                    double px = px0 + ((i * 0.618 + tt * 0.22) % 1.0) * pw;
                    double py = py0 + tt * ph + Math.Sin(localT * 2.1 + i * 1.5) * 9 * resScale;
                    double alpha = Math.Sin(Math.PI * tt) * warmthT * 0.72;
                    // Rotation swings ±28 around −24.
                    double rot = -24 + Math.Sin(localT * 1.8 + i) * 28;
                    DrawParticle(mainDc, px, py, (5 + (i % 3) * 1.8) * resScale, rot, ParticleShape.Diamond, WithAlpha(i % 2 == 0 ? th.ParticleA : th.ParticleB, alpha));
                }
            }

            // 节拍瞬闪：每字起唱 0.28s 内的高光点
            if (ev.Preset == "beat_snap_kinetic" && ev.ZhLine != null && warmthT > 0.02 && ev.ZhCues != null && ev.ZhCues.Count > 0)
            {
                // Each cue shows a star only during its first 0.28 s; cues without bounds are
                // skipped.
                for (int i = 0; i < ev.ZhCues.Count; i++)
                {
                    var cue = ev.ZhCues[i];
                    if (!cue.HasBounds) continue;
                    double cueAge = localT - cue.LocalStart;
                    if (cueAge < 0 || cueAge > 0.28) continue;
                    // pu is the fraction of that window: a cue 0.14 s old gives pu 0.5.
                    double pu = cueAge / 0.28;
                    // The star fades from 88% of warmthT toward zero as pu eases toward 1.
                    double alpha = (1 - EaseOutCubic(pu)) * warmthT * 0.88;
                    // Stars alternate left and right of the cue centre by 46% of the cue width.
                    double px = cue.CenterX + (i % 2 == 0 ? -1 : 1) * (cue.EndX - cue.StartX) * 0.46;
                    // Each star starts 14 units above the cue centre and rises 12 more as it grows
                    // from 6.5 to 10 units.
                    double py = cue.CenterY - 14 * resScale - pu * 12 * resScale;
                    DrawParticle(mainDc, px, py, (6.5 + 3.5 * pu) * resScale, pu * 65, ParticleShape.Star, WithAlpha(th.PeakColor, alpha));
                }
            }

            // 双人合唱：上下两道对称展开的细线
            if (ev.Preset == "duet_split_harmony" && ev.ZhLine != null && warmthT > 0.02)
            {
                // divHalf is at least 120 units or 82% of Bounds' width, eased over 0.45 s; the
                // rectangles below are divHalf wide, so each line reaches divHalf/2 either side of
                // centre.
                double divHalf = Math.Max(120 * resScale, ev.Bounds.Width * 0.82) * EaseOutCubic(Clamp01(localT / 0.45));
                double midX = ev.ZhLine.CenterX, divTop = ev.Bounds.Top - 5 * resScale, divBot = ev.Bounds.Bottom + 5 * resScale;
                var seamBr = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 0) };
                seamBr.GradientStops.Add(new GradientStop(C(0, 255, 255, 255), 0)); seamBr.GradientStops.Add(new GradientStop(WithAlpha(th.PrismCyan, warmthT * 0.44), 0.5)); seamBr.GradientStops.Add(new GradientStop(C(0, 255, 255, 255), 1));
                var dimBr = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 0) };
                dimBr.GradientStops.Add(new GradientStop(C(0, 255, 255, 255), 0)); dimBr.GradientStops.Add(new GradientStop(WithAlpha(th.PeakColor, warmthT * 0.4), 0.5)); dimBr.GradientStops.Add(new GradientStop(C(0, 255, 255, 255), 1));
                // The upper line uses PrismCyan at 44% and the lower line PeakColor at 40%, 5
                // units above and below Bounds.
                mainDc.DrawRectangle(seamBr, null, new Rect(midX - divHalf * 0.5, divTop, divHalf, 1.2 * resScale));
                mainDc.DrawRectangle(dimBr, null, new Rect(midX - divHalf * 0.5, divBot, divHalf, 1.2 * resScale));
            }

            // 呼吸显影：沿行移动的柔光椭圆
            if (ev.Preset == "breath_ink_reveal" && ev.ZhLine != null && warmthT > 0.02)
            {
                // The lens crosses over max(0.45, 1.4·FadeIn) seconds.
                double lensT = Clamp01(localT / Math.Max(0.45, ev.FadeIn * 1.4));
                // breath follows sin(π·lensT) up to 16% of warmthT; below 0.01 nothing is drawn.
                double breath = Math.Sin(Math.PI * lensT) * warmthT * 0.16;
                if (breath > 0.01)
                {
                    // The lens moves from Bounds' left edge to its right edge, easing out.
                    double ex = Lerp(ev.Bounds.Left, ev.Bounds.Right, EaseOutCubic(lensT));
                    var lensBr = new RadialGradientBrush(WithAlpha(th.BloomTight, breath), C(0, th.BloomTight.R, th.BloomTight.G, th.BloomTight.B));
                    bloomDc.DrawEllipse(lensBr, null, new Point(ex, ev.ZhLine.CenterY), 44 * resScale, 16 * resScale);
                }
            }

            // 刀光斩击：逐字（或整行）横扫光带 + 飞溅火花
            if (ev.Preset == "blade_split" && ev.ZhLine != null)
            {
                // With cues, each cue gets its own slash; without any, one slash crosses the whole
                // line. This block has no warmthT gate, and its stripe alpha is sin(π·u) alone.
                if (ev.ZhCues != null && ev.ZhCues.Count > 0)
                {
                    for (int i = 0; i < ev.ZhCues.Count; i++)
                    {
                        var cue = ev.ZhCues[i];
                        if (!cue.HasBounds) continue;
                        // Each cue's slash lasts 0.34 s from its LocalStart; u outside [0,1] skips
                        // it.
                        double u = (localT - cue.LocalStart) / 0.34;
                        if (u < 0 || u > 1) continue;
                        // bandH is a horizontal length here: the cue width plus 120·resScale,
                        // centred on the cue's centre.
                        double bandY = cue.CenterY, bandH = cue.EndX - cue.StartX + 120 * resScale;
                        double stay = cue.CenterX - bandH * 0.5;
                        double leadX = Lerp(stay, stay + bandH, EaseOutCubic(u));
                        // trailX follows the same ease delayed by 0.28 of u, so the stripe is the
                        // gap between two points moving the same way.
                        double trailX = Lerp(stay, stay + bandH, EaseOutCubic(Clamp01(u - 0.28)));
                        double alpha = Math.Sin(Math.PI * u);
                        var stripeBr = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 0) };
                        stripeBr.GradientStops.Add(new GradientStop(C(0, 255, 255, 255), 0));
                        stripeBr.GradientStops.Add(new GradientStop(WithAlpha(th.PeakColor, alpha), 0.72));
                        stripeBr.GradientStops.Add(new GradientStop(WithAlpha(th.BloomWide, alpha), 1));
                        // Math.Max keeps the stripe at least 1 unit wide when lead and trail are
                        // close; it is drawn 7 units tall on bloom and 2.6 on main.
                        bloomDc.DrawRectangle(stripeBr, null, new Rect(trailX, bandY - 3.5 * resScale, Math.Max(1, leadX - trailX), 7 * resScale));
                        mainDc.DrawRectangle(stripeBr, null, new Rect(trailX, bandY - 1.3 * resScale, Math.Max(1, leadX - trailX), 2.6 * resScale));
                        // The star at the lead end is scaled by alpha and turns by 180 per unit of
                        // localT plus 40 per cue.
                        DrawParticle(mainDc, leadX, bandY, 13 * resScale * alpha, localT * 180 + i * 40, ParticleShape.Star, WithAlpha(th.PeakColor, alpha));
                    }
                }
                else
                {
                    // Without cues the single slash runs 0.36 s from the start of the event across
                    // the line width plus 200·resScale, with the trail lagging by 0.25.
                    double splitT = localT / 0.36;
                    if (splitT >= 0 && splitT <= 1)
                    {
                        double bandY = ev.ZhLine.CenterY, bandH = ev.ZhLine.TotalWidth + 200 * resScale;
                        double stay = ev.ZhLine.CenterX - bandH * 0.5;
                        double leadX = Lerp(stay, stay + bandH, EaseOutCubic(splitT));
                        double trailX = Lerp(stay, stay + bandH, EaseOutCubic(Clamp01(splitT - 0.25)));
                        double alpha = Math.Sin(Math.PI * splitT);
                        var stripeBr = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 0) };
                        stripeBr.GradientStops.Add(new GradientStop(C(0, 255, 255, 255), 0));
                        stripeBr.GradientStops.Add(new GradientStop(WithAlpha(th.PeakColor, alpha), 0.72));
                        stripeBr.GradientStops.Add(new GradientStop(WithAlpha(th.BloomWide, alpha), 1));
                        bloomDc.DrawRectangle(stripeBr, null, new Rect(trailX, bandY - 3.5 * resScale, Math.Max(1, leadX - trailX), 7 * resScale));
                        mainDc.DrawRectangle(stripeBr, null, new Rect(trailX, bandY - 1.3 * resScale, Math.Max(1, leadX - trailX), 2.6 * resScale));
                        DrawParticle(mainDc, leadX, bandY, 13 * resScale * alpha, localT * 180, ParticleShape.Star, WithAlpha(th.PeakColor, alpha));
                    }
                }
                // ev.SlashSparks is iterated for every blade_split event, whichever slash path was
                // taken above.
                foreach (var sp in ev.SlashSparks)
                {
                    if (ev.ZhCues != null && ev.ZhCues.Count > 0)
                    {
                        // SpawnU picks both the cue and a position inside it: with 5 cues and
                        // SpawnU 0.47, cueIdx = (int)2.35 = 2 and u2 = 0.35. Math.Min keeps SpawnU
                        // 1 on the last cue instead of one past it.
                        int cueIdx = Math.Min(ev.ZhCues.Count - 1, (int)(sp.SpawnU * ev.ZhCues.Count));
                        var cue = ev.ZhCues[cueIdx];
                        if (!cue.HasBounds) continue;
                        double u2 = sp.SpawnU * ev.ZhCues.Count - cueIdx;
                        // The spark starts u2·0.14 s after its cue, e.g. 0.049 s for u2 0.35, and
                        // age is measured in units of its own Life.
                        double age = (localT - (cue.LocalStart + u2 * 0.14)) / sp.Life;
                        if (age < 0 || age > 1) continue;
                        // The spark leaves from u2 of the way across its cue and travels Vx·age.
                        double bx = Lerp(cue.StartX, cue.EndX, u2), x = bx + sp.Vx * age * resScale;
                        // The 26·age² term adds a downward curve on top of Vy·age, reaching 26
                        // units at the end of its life.
                        double y = cue.CenterY + sp.Vy * age * resScale + 26 * resScale * age * age;
                        double a = Math.Sin(Math.PI * age);
                        DrawParticle(mainDc, x, y, sp.Size * resScale, sp.Rot0 + sp.RotSpeed * age, sp.Shape, WithAlpha(th.PeakColor, a));
                    }
                    else
                    {
                        // Without cues a spark starts SpawnU·0.18 s into the event, from SpawnU of
                        // the way along ZhLine, with a 28-unit downward curve.
                        double g = (localT - sp.SpawnU * 0.18) / sp.Life;
                        if (g < 0 || g > 1) continue;
                        double bx = ev.ZhLine.StartX + sp.SpawnU * ev.ZhLine.TotalWidth;
                        double x = bx + sp.Vx * g * resScale, y = ev.ZhLine.CenterY + sp.Vy * g * resScale + 28 * resScale * g * g;
                        double a = Math.Sin(Math.PI * g);
                        DrawParticle(mainDc, x, y, sp.Size * resScale, sp.Rot0 + sp.RotSpeed * g, sp.Shape, WithAlpha(th.PeakColor, a));
                    }
                }
            }

            // 氛围粒子：沿二次贝塞尔路径飘散
            if (ev.AmbientParticles.Count > 0 && ev.ZhLine != null)
            {
                // The karaoke window runs from KaraStartFrac·dur to KaraEndFrac·dur.
                double karaStart = dur * ev.KaraStartFrac, karaEnd = dur * ev.KaraEndFrac;
                foreach (var p in ev.AmbientParticles)
                {
                    // petal_bloom and magic_circle_bloom spread spawns over the first max(0.4,
                    // 0.65·dur) seconds by SpawnU alone; every other preset spawns within the
                    // karaoke window, e.g. dur 4, fractions 0.1 and 0.9, SpawnU 0.5 give 0.4 +
                    // 0.5·3.2 = 2.0 s.
                    double spawn = ev.Preset == "petal_bloom" || ev.Preset == "magic_circle_bloom" ? p.SpawnU * Math.Max(0.4, dur * 0.65) : Lerp(karaStart, karaEnd, p.SpawnU);
                    double age = (localT - spawn) / p.Life;
                    // Each particle lives for p.Life seconds from its spawn and is skipped before
                    // and after.
                    if (age < 0 || age > 1) continue;
                    double inv = 1 - age;
                    // Horizontal lines start a particle SpawnU of the way along the line at its
                    // centre height; vertical lines start it SpawnU of the way down the column at
                    // its centre x; OffX and OffY are added in both cases.
                    double sx = ev.ZhLine.IsVertical ? ev.ZhLine.CenterX + p.OffX * resScale : ev.ZhLine.StartX + p.SpawnU * ev.ZhLine.TotalWidth + p.OffX * resScale;
                    double sy = ev.ZhLine.IsVertical ? ev.ZhLine.BaseY + p.SpawnU * ev.ZhLine.TotalHeight + p.OffY * resScale : ev.ZhLine.CenterY + p.OffY * resScale;
                    // Control and end points are offsets from the start, so the path moves with
                    // the line.
                    double ctrlX = sx + p.CtrlX * resScale, ctrlY = sy + p.CtrlY * resScale;
                    double endX = sx + p.Vx * resScale, endY = sy + p.Vy * resScale;
                    // Quadratic Bézier (1−t)²·P0 + 2(1−t)t·P1 + t²·P2 with t = age; at age 0.5 the
                    // point is 0.25·start + 0.5·control + 0.25·end.
                    double x = inv * inv * sx + 2 * inv * age * ctrlX + age * age * endX;
                    double y = inv * inv * sy + 2 * inv * age * ctrlY + age * age * endY;
                    // Alpha rises and falls with sin(π·age) and is cut by a ramp over the last 0.2
                    // s of remT, so particles still in flight fade as the event ends; this block
                    // uses that ramp instead of warmthT and has no warmthT gate.
                    double a = Math.Sin(Math.PI * age) * SmoothStep(0, 0.2, remT);
                    // Size grows from 0.65× at birth to 1.10× at mid-life and back.
                    double size = p.Size * resScale * (0.65 + 0.45 * Math.Sin(Math.PI * age));
                    // HueMix blends ParticleA toward ParticleB per particle.
                    var color = WithAlpha(LerpColor(th.ParticleA, th.ParticleB, p.HueMix), a * 0.92);
                    // The bloom copy is 1.35 times larger with the same rotation and shape, drawn
                    // before the main copy.
                    DrawParticle(bloomDc, x, y, size * 1.35, p.Rot0 + p.RotSpeed * age, p.Shape, WithAlpha(color, 0.65));
                    DrawParticle(mainDc, x, y, size, p.Rot0 + p.RotSpeed * age, p.Shape, color);
                }
            }
        }
    }
}
