/*
 * Draws one compiled line of an event's text for one frame into three drawing layers: a separator
 * layer for the outline under the text, a bloom layer and the main layer. RenderLinePass first
 * handles effects that span the whole line: a water-surface reflection, reveal masks for the
 * cue-driven presets, neighbour interactions between glyph states, and a line-wide transition
 * clip. It then walks the glyphs in order, drawing each from the state ComputeEffectiveGlyphState
 * returned, and finally draws bars, beams, a wipe edge and a cursor on top. Per-cue progress from
 * the mask phase is kept in parallel lists, so the glyph pass and the post-effects read the same
 * cue's values by index. A glyph's Geom may be swapped for a morphed or alternate shape while it
 * is drawn, and a finally block puts it back.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace GalgameDorvolin
{
    internal partial class Program
    {
        /// <summary>
        /// localT is the time elapsed since the line began, remT the time left and dur the line's
        /// length; all fades and cue timers below are driven by these three. resScale multiplies
        /// every pixel constant, so the effects keep their proportions at any output size. isJp
        /// selects thinner strokes and turns off most ornaments, which are guarded by !isJp.
        /// </summary>
        private static void RenderLinePass(DrawingContext sepDc, DrawingContext bloomDc, DrawingContext mainDc, CompiledEvent ev, CompiledLine line, bool isJp, double resScale, double localT, double dur, double remT)
        {
            // A null line draws nothing, because every later step dereferences it.
            if (line == null) return;
            ThemePalette th = ev.Theme;
            // Japanese text uses two thirds of the non-Japanese widths for both the bloom outline
            // (4.4 vs 6.6) and the separator outline (6.8 vs 10.2).
            double bloomW = (isJp ? 4.4 : 6.6) * resScale;
            double separatorW = (isJp ? 6.8 : 10.2) * resScale;
            // The separator colour depends on IsDarkInk, so the outline behind the glyph contrasts
            // with the ink; its alpha is set again for each glyph before it is drawn.
            Color baseSeparatorColor = th.IsDarkInk ? C(235, 255, 250, 254) : C(225, 4, 6, 16);

            // ==================== 0.5 视觉平面水面物理 (Mirror / Ripple) ====================
            if (ev.Preset == "mirror_reflect" || ev.Preset == "water_ripple")
            {
                // The reflection is drawn only for horizontal, non-Japanese lines; other lines go
                // straight to the mask setup.
                if (!line.IsVertical && !isJp)
                {
                    // contentA rises over FadeIn at the start and falls over FadeOut at the end,
                    // each window at least 0.2, so the surface and the reflection fade in and out
                    // with the text instead of appearing at once.
                    double contentA = SmoothStep(0.0, Math.Max(0.2, ev.FadeIn), localT) * SmoothStep(0.0, Math.Max(0.2, ev.FadeOut), remT);
                    // The waterline sits 90% of the line height below BaseY, and every reflection
                    // is mirrored about it.
                    double surfaceY = line.BaseY + line.LineHeight * 0.9;

                    // The bright surface strip belongs only to the mirror preset, so water_ripple
                    // gets the reflection without it; the strip is also skipped once the content
                    // is nearly invisible.
                    if (ev.Preset == "mirror_reflect" && contentA > 0.02)
                    {
                        // The strip's half-width is 56% of the text width, so the strip is
                        // slightly wider than the line, but it never drops below 140 px at scale
                        // 1, which keeps it visible under short lines.
                        double halfWidth = Math.Max(140d * resScale, line.TotalWidth * 0.56);
                        // A horizontal gradient that is transparent at both ends and PeakColor in
                        // the middle, so the strip tapers off at its sides.
                        LinearGradientBrush surfaceBrush = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(1, 0) };
                        surfaceBrush.GradientStops.Add(new GradientStop(C(0, 255, 255, 255), 0.0));
                        surfaceBrush.GradientStops.Add(new GradientStop(WithAlpha(th.PeakColor, contentA * 0.85), 0.5));
                        surfaceBrush.GradientStops.Add(new GradientStop(C(0, 255, 255, 255), 1.0));
                        // The same brush draws a 4 px band on the bloom layer and a 1.8 px band on
                        // the main layer, which gives a thin line with a soft halo around it.
                        bloomDc.DrawRectangle(surfaceBrush, null, new Rect(line.CenterX - halfWidth, surfaceY - 2d * resScale, halfWidth * 2d, 4.0 * resScale));
                        mainDc.DrawRectangle(surfaceBrush, null, new Rect(line.CenterX - halfWidth, surfaceY - 0.9 * resScale, halfWidth * 2d, 1.8 * resScale));
                    }

                    // One vertical gradient, from LitMid through BloomWide to transparent, is
                    // shared by every reflected glyph and maps onto each glyph's own bounds.
                    LinearGradientBrush reflectionBrush = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(0, 1) };
                    reflectionBrush.GradientStops.Add(new GradientStop(WithAlpha(th.LitMid, contentA * 0.44), 0.0));
                    reflectionBrush.GradientStops.Add(new GradientStop(WithAlpha(th.BloomWide, contentA * 0.14), 0.6));
                    reflectionBrush.GradientStops.Add(new GradientStop(C(0, 255, 255, 255), 1.0));

                    foreach (GlyphInfo g in line.Glyphs)
                    {
                        if (g.IsSpace || g.Geom == null) continue;
                        // The state is computed here separately because the states array is only
                        // built further down; the reflection follows the glyph's current offset
                        // and scale.
                        GlyphAnimState st = ComputeEffectiveGlyphState(ev, line, g, isJp, resScale, localT, dur, remT);
                        // Glyphs below 3% opacity cast no reflection.
                        if (st.Opacity < 0.03) continue;
                        TransformGroup ttg = new TransformGroup();
                        // The negative Y scale about surfaceY mirrors the glyph below the
                        // waterline and squashes it to 72% of its height, while the X scale keeps
                        // the glyph's own scale about its centre.
                        ttg.Children.Add(new ScaleTransform(st.ScaleX, -0.72 * st.ScaleY, g.Cx, surfaceY));
                        // Vertical motion is reversed and damped to 55%, so a glyph that rises
                        // makes its reflection sink; the extra 2 px leaves a small gap below the
                        // surface.
                        ttg.Children.Add(new TranslateTransform(st.Dx, -st.Dy * 0.55 + 2.0 * resScale));
                        bloomDc.PushTransform(ttg);
                        bloomDc.DrawGeometry(reflectionBrush, null, g.Geom);
                        bloomDc.Pop();
                    }
                }
            }

            // ==================== 1. 封底分色掩码 ====================
            bool isCurtainBarSweep = ev.Preset == "curtain_bar_sweep" && !line.IsVertical;
            // The three cue-driven presets apply only to horizontal lines, so vertical lines get
            // none of the masks, bars or beams below.
            bool isBlockWipeKnockout = ev.Preset == "block_wipe_knockout" && !line.IsVertical;
            bool isHorizonLaserSplit = ev.Preset == "horizon_laser_split" && !line.IsVertical;

            // Parallel per-cue lists: entry i in each list describes the same cue, and every list
            // gets exactly one entry per cue in the mask loop.
            List<double> globalCueStarts = new List<double>();
            List<double> globalCueEnds = new List<double>();
            List<double> globalCueLocalStarts = new List<double>();
            List<double> globalCueDurs = new List<double>();

            // One clip mask per cue. A null entry means that cue's reveal has finished, and its
            // glyphs are drawn without a clip.
            List<RectangleGeometry> globalFallbackMasks = new List<RectangleGeometry>();

            // Per-cue progress kept for the post-effect pass, which draws the sweep bar, the wipe
            // block and the laser lines after all glyphs.
            List<double> curtainXs = new List<double>();
            List<double> curtainAlphas = new List<double>();
            List<double> wipeLefts = new List<double>();
            List<double> wipeRights = new List<double>();
            List<double> wipeAlphas = new List<double>();
            List<double> laserSweeps = new List<double>();
            List<double> laserBeams = new List<double>();
            List<double> laserAlphas = new List<double>();

            // This is true only when every cue of the chosen language has X bounds. The glyph pass
            // then uses each glyph's CueIndex to pick its own mask; otherwise every glyph shares
            // mask 0.
            bool allCuesHaveBounds = false;
            if (isCurtainBarSweep || isBlockWipeKnockout || isHorizonLaserSplit)
            {
                // The cue list follows the language of the line being drawn.
                List<CueSpec> cs = isJp ? ev.JpCues : ev.ZhCues;
                if (cs != null && cs.Count > 0)
                {
                    allCuesHaveBounds = true;
                    foreach (CueSpec c in cs)
                    {
                        // A single cue without bounds sends the whole line to the one-span
                        // fallback, so bounded and unbounded cues are never mixed.
                        if (!c.HasBounds) { allCuesHaveBounds = false; break; }
                    }
                    if (allCuesHaveBounds)
                    {
                        foreach (CueSpec c in cs)
                        {
                            // Each cue span is padded 10 px before and 12 px after, so the moving
                            // edge fully clears the first and last glyph; durations are floored at
                            // 0.24 so very short cues still animate.
                            globalCueStarts.Add(c.StartX - 10.0 * resScale);
                            globalCueEnds.Add(c.EndX + 12.0 * resScale);
                            globalCueLocalStarts.Add(c.LocalStart);
                            globalCueDurs.Add(Math.Max(0.24, c.Dur));
                        }
                    }
                }
                // Fallback: one span covers the whole line with 24 px of padding on the left and
                // 28 px on the right, starts at line time 0 and lasts the line's duration, at
                // least 0.35.
                if (!allCuesHaveBounds)
                {
                    globalCueStarts.Add(line.StartX - 24.0 * resScale);
                    globalCueEnds.Add(line.StartX + line.TotalWidth + 28.0 * resScale);
                    globalCueLocalStarts.Add(0.0);
                    globalCueDurs.Add(Math.Max(0.35, dur));
                }

                for (int i = 0; i < globalCueStarts.Count; i++)
                {
                    double startX = globalCueStarts[i];
                    double endX = globalCueEnds[i];
                    // cTime is the time since this cue started; a negative value means the cue has
                    // not begun yet.
                    double cTime = localT - globalCueLocalStarts[i];
                    double cDur = globalCueDurs[i];

                    // These defaults leave the bar, block and beam invisible (alpha 0) and the
                    // mask null, which means no clip, unless a preset branch below sets them.
                    RectangleGeometry mask = null;
                    double crossX = startX;
                    double supOp = 0.0;
                    double wipeLeft = startX;
                    double wipeRight = startX;
                    double wipeAlpha = 0.0;
                    double laserSweep = 0.0;
                    double laserBeam = 0.0;
                    double laserAlpha = 0.0;

                    if (isCurtainBarSweep)
                    {
                        // The sweep length is FadeIn*1.25 held within 0.28..0.38, then capped at
                        // 45% of the cue and floored at 0.24. Example: FadeIn 0.2 with a cue of
                        // 1.0 gives 0.28; with a cue of 0.4 the cap gives 0.18, which the floor
                        // raises to 0.24.
                        double sweepDur = Math.Max(0.24, Math.Min(cDur * 0.45, Math.Min(0.38, Math.Max(0.28, ev.FadeIn * 1.25))));
                        if (cTime < 0.0)
                        {
                            // Before the cue starts, its glyphs are clipped to a 0.1 px square,
                            // which hides them.
                            mask = new RectangleGeometry(new Rect(startX, line.BaseY, 0.1, 0.1));
                        }
                        else
                        {
                            double p = Clamp01(cTime / sweepDur);
                            double easeP = EaseOutCubic(p);
                            crossX = Lerp(startX, endX, easeP);
                            // The bar fades in over the first 8% of the eased progress and out
                            // over the last 14%, so it is invisible at both ends of the sweep.
                            supOp = SmoothStep(0.0, 0.08, easeP) * (1.0 - SmoothStep(0.86, 1.0, easeP));
                            // Until the sweep is done, the mask reveals everything left of the
                            // bar, with 14 px spare on the left and 48 px above and below so glyph
                            // offsets stay inside. From 0.995 on, the mask stays null and glyphs
                            // draw unclipped; Max(1) keeps the width positive.
                            if (easeP < 0.995)
                            {
                                mask = new RectangleGeometry(new Rect(startX - 14.0 * resScale, line.BaseY - 48.0 * resScale, Math.Max(1, crossX - (startX - 14.0 * resScale)), line.LineHeight + 96.0 * resScale));
                            }
                        }
                    }
                    else if (isBlockWipeKnockout)
                    {
                        // The wipe length is FadeIn*1.45 held within 0.36..0.46, capped at half
                        // the cue and floored at 0.32.
                        double wipeDur = Math.Max(0.32, Math.Min(cDur * 0.5, Math.Min(0.46, Math.Max(0.36, ev.FadeIn * 1.45))));
                        if (cTime < 0.0)
                        {
                            mask = new RectangleGeometry(new Rect(startX, line.BaseY, 0.1, 0.1));
                        }
                        else
                        {
                            double p = Clamp01(cTime / wipeDur);
                            // In the first 38% of the wipe, the block's right edge runs from start
                            // to end over text that is still hidden, because the mask remains the
                            // tiny square.
                            if (p < 0.38)
                            {
                                double ep = EaseOutCubic(p / 0.38);
                                wipeLeft = startX;
                                wipeRight = Lerp(startX, endX, ep);
                                wipeAlpha = SmoothStep(0.0, 0.12, ep);
                                mask = new RectangleGeometry(new Rect(startX, line.BaseY, 0.1, 0.1));
                            }
                            else
                            {
                                // In the remaining 62%, the block's left edge follows on a steeper
                                // ease-out with exponent 3.6, and text appears behind it. Example:
                                // p 0.69 gives (0.69-0.38)/0.62 = 0.5, so ep = 1 - 0.5^3.6 ≈ 0.92.
                                double ep = 1.0 - Math.Pow(1.0 - Clamp01((p - 0.38) / 0.62), 3.6);
                                wipeLeft = Lerp(startX, endX, ep);
                                wipeRight = endX;
                                // The block fades out over the last 14% of the second phase.
                                wipeAlpha = 1.0 - SmoothStep(0.86, 1.0, ep);
                                if (ep < 0.995)
                                {
                                    // The mask runs from 14 px left of the cue up to the block's
                                    // trailing edge; Max(0.5) keeps the width positive at the very
                                    // start of the phase.
                                    mask = new RectangleGeometry(new Rect(startX - 14.0 * resScale, line.BaseY - 48.0 * resScale, Math.Max(0.5, wipeLeft - (startX - 14.0 * resScale)), line.LineHeight + 96.0 * resScale));
                                }
                            }
                        }
                    }
                    else if (isHorizonLaserSplit)
                    {
                        // Laser timing: the beam stretches across the cue over 0.15, and the
                        // vertical split starts 0.09 into the cue, so the two movements overlap.
                        double beamDelay = 0.15;
                        double scanDelay = 0.09;
                        // The split length is FadeIn*0.95 with a floor of 0.26, capped at 40% of
                        // the cue and never below 0.24.
                        double scanDur = Math.Max(0.24, Math.Min(cDur * 0.4, Math.Max(0.26, ev.FadeIn * 0.95)));
                        if (cTime < 0.0)
                        {
                            // The hidden-start square sits on CenterY because this mask opens
                            // vertically from the middle of the line.
                            mask = new RectangleGeometry(new Rect(startX, line.CenterY, 0.1, 0.1));
                        }
                        else
                        {
                            laserBeam = EaseOutCubic(Clamp01(cTime / beamDelay));
                            double tSC = EaseOutCubic(Clamp01((cTime - scanDelay) / scanDur));
                            // The split opens to a half-height of 92% of the line height plus 16
                            // px, so the full band ends up taller than the line.
                            double targetHeight = line.LineHeight * 0.92 + 16.0 * resScale;
                            laserSweep = targetHeight * tSC;
                            // The beam's alpha rises over the first 10% of its growth and fades
                            // over the last 18% of the split.
                            laserAlpha = SmoothStep(0.0, 0.1, laserBeam) * (1.0 - SmoothStep(0.82, 1.0, tSC));
                            if (tSC < 0.995)
                            {
                                // The mask is a horizontal band centred on CenterY, 24 px wider
                                // than the cue on each side, with a height of twice laserSweep;
                                // the Max floors keep it non-empty at the start.
                                mask = new RectangleGeometry(new Rect(startX - 24.0 * resScale, line.CenterY - Math.Max(0.1, laserSweep), endX - startX + 48.0 * resScale, Math.Max(0.2, laserSweep * 2.0)));
                            }
                        }
                    }

                    // Every cue adds one entry to every list, so the indexes stay aligned even
                    // when the mask is null.
                    globalFallbackMasks.Add(mask);

                    curtainXs.Add(crossX);
                    curtainAlphas.Add(supOp);
                    wipeLefts.Add(wipeLeft);
                    wipeRights.Add(wipeRight);
                    wipeAlphas.Add(wipeAlpha);
                    laserSweeps.Add(laserSweep);
                    laserBeams.Add(laserBeam);
                    laserAlphas.Add(laserAlpha);
                }
            }

            bool isTypewriterCursorSnap = ev.Preset == "typewriter_cursor_snap" && !line.IsVertical;
            // The cursor defaults to the line start. In typewriter mode each drawn glyph
            // overwrites these values, so the cursor ends up after the last visible glyph.
            double cursorX = line.StartX;
            double cursorTop = line.BaseY;
            double cursorHeight = line.LineHeight * 0.84;

            // This stays false when no glyph reaches the normal draw, and in that case no cursor
            // is drawn.
            bool foundCursor = false;

            // Apply interaction effects and compute effective states
            int gc = line.Glyphs.Count;
            // Entries for spaces and glyphs without geometry stay null.
            GlyphAnimState[] states = new GlyphAnimState[gc];
            // All states are computed before any drawing, so the neighbour effects below can
            // adjust a glyph using the values of the glyphs around it.
            for (int i = 0; i < gc; i++)
            {
                GlyphInfo g = line.Glyphs[i];
                if (!g.IsSpace && g.Geom != null)
                    states[i] = ComputeEffectiveGlyphState(ev, line, g, isJp, resScale, localT, dur, remT);
            }

            // Interaction effects apply only to non-Japanese lines.
            if (!isJp && !string.IsNullOrEmpty(ev.InterFx))
            {
                if (ev.InterFx == "kerning_yield" || ev.InterFx == "cascade_tilt")
                {
                    // Pushes from every source glyph are summed first and added in a single pass
                    // afterwards, so a glyph between two hit glyphs receives the sum of both
                    // pushes.
                    double[] dxPush = new double[gc];
                    double[] rotPush = new double[gc];
                    for (int i = 0; i < gc; i++)
                    {
                        if (line.Glyphs[i].IsSpace || line.Glyphs[i].Geom == null) continue;
                        // A glyph acts as a source once its KaraHit or its MidEnergy reaches 0.05.
                        double hitMag = Math.Max(states[i].KaraHit, states[i].MidEnergy);
                        if (hitMag < 0.05) continue;

                        // A source affects up to two glyphs on each side: the nearest ones at full
                        // weight, the next ones at 0.42. Spaces are skipped but still take up a
                        // slot, so a glyph two slots away across a space gets the 0.42 weight.
                        for (int dist = -2; dist <= 2; dist++)
                        {
                            if (dist == 0) continue;
                            int ni = i + dist;
                            if (ni >= 0 && ni < gc && !line.Glyphs[ni].IsSpace)
                            {
                                double w = Math.Abs(dist) == 1 ? 1.0 : 0.42;
                                if (ev.InterFx == "kerning_yield")
                                {
                                    // kerning_yield moves neighbours away from the source, left
                                    // ones to the left and right ones to the right. Example at
                                    // scale 1 and hitMag 1: 7.5 px for adjacent glyphs and 3.15 px
                                    // one slot further.
                                    dxPush[ni] += Math.Sign(dist) * 7.5 * resScale * hitMag * w;
                                }
                                else
                                {
                                    // cascade_tilt rotates the neighbours instead: 5.2 for
                                    // adjacent glyphs and 2.184 for the next ones, with opposite
                                    // signs on the two sides.
                                    rotPush[ni] += Math.Sign(dist) * 5.2 * hitMag * w;
                                }
                            }
                        }
                    }
                    for (int i = 0; i < gc; i++)
                    {
                        // Null states, which belong to spaces and glyphs without geometry, are
                        // skipped; a push aimed at a non-space glyph without geometry is therefore
                        // dropped here.
                        if (states[i] == null) continue;
                        states[i].Dx += dxPush[i];
                        states[i].RotZ += rotPush[i];
                    }
                }
                else if (ev.InterFx == "hairline_bridge" && !isJp && !line.IsVertical)
                {
                    // Draws a thin connector between each pair of adjacent drawable glyphs
                    // directly on the main layer, before any glyph is drawn, so the glyphs paint
                    // over it.
                    for (int i = 0; i < gc - 1; i++)
                    {
                        GlyphInfo g1 = line.Glyphs[i];
                        GlyphInfo g2 = line.Glyphs[i + 1];
                        if (g1.IsSpace || g2.IsSpace || g1.Geom == null || g2.Geom == null) continue;

                        GlyphAnimState st1 = states[i];
                        GlyphAnimState st2 = states[i + 1];
                        // The bond is strong where the first glyph is lit and the second is not
                        // yet (KaraLit 1 and 0 give min(1, 1) = 1), or where either glyph is hit,
                        // scaled by 0.85.
                        double bondS = Math.Max(Math.Min(st1.KaraLit, 1.0 - st2.KaraLit * 0.65), Math.Max(st1.KaraHit, st2.KaraHit) * 0.85);
                        double op = bondS * Math.Min(st1.Opacity, st2.Opacity) * 0.82;
                        if (op > 0.04)
                        {
                            // The endpoints follow the glyph centres plus their animated offsets,
                            // so the bond stretches with kerning_yield-style motion from the
                            // state.
                            Point p1 = new Point(g1.Cx + st1.Dx, g1.Cy + st1.Dy);
                            Point p2 = new Point(g2.Cx + st2.Dx, g2.Cy + st2.Dy);
                            Color bondC = ev.ArtStyle == "airy_halo" ? th.PrismCyan : ev.ArtStyle == "cinema_pure" ? C(255, 248, 224, 166) : C(255, 244, 166, 178);
                            // Absolute mapping makes the gradient run from p1, in the faint
                            // colour, to p2, in white, in canvas coordinates rather than across
                            // the thin bounds of the line.
                            LinearGradientBrush bondBrush = new LinearGradientBrush(WithAlpha(bondC, op * 0.25), WithAlpha(Colors.White, op), p1, p2) { MappingMode = BrushMappingMode.Absolute };
                            mainDc.DrawLine(new Pen(bondBrush, 1.0 * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, p1, p2);

                            // A dot travels along the bond toward the more strongly hit glyph:
                            // equal hits put it in the middle, and KaraHit 0 then 1 puts it at p2.
                            double actT = Clamp01(0.5 + (st2.KaraHit - st1.KaraHit) * 0.5);
                            Point actP = new Point(Lerp(p1.X, p2.X, actT), Lerp(p1.Y, p2.Y, actT));
                            mainDc.DrawEllipse(new SolidColorBrush(WithAlpha(Colors.White, op)), null, actP, 1.7 * resScale, 1.7 * resScale);
                        }
                    }
                }
            }

            // transitionClipped records that a clip was pushed on mainDc, and on bloomDc when
            // present, which has to be popped after the glyph loop. wipeEdgeX stays at -1 when
            // there is no wipe edge to draw.
            bool transitionClipped = false;
            double wipeEdgeX = -1.0;
            double wipeEdgeAlpha = 0.0;
            if (!string.IsNullOrEmpty(ev.TransitionFx) && !line.IsVertical)
            {
                if (ev.TransitionFx == "scroll_curtain_swap")
                {
                    // scroll_curtain_swap clips both layers to the line box, widened by 48 px on
                    // each side and 4 px above and below, so anything outside that band is cut
                    // off.
                    RectangleGeometry lineClip = new RectangleGeometry(new Rect(line.StartX - 48.0 * resScale, line.BaseY - 4.0 * resScale, line.TotalWidth + 96.0 * resScale, line.LineHeight + 8.0 * resScale));
                    mainDc.PushClip(lineClip);
                    if (bloomDc != null) bloomDc.PushClip(lineClip);
                    transitionClipped = true;
                }
                else if (ev.TransitionFx == "optical_wipe_swap")
                {
                    // The wipe-in and the wipe-out each last 1.25 times their fade time, at least
                    // 0.32.
                    double wipeInDur = Math.Max(0.32, ev.FadeIn * 1.25);
                    double wipeOutDur = Math.Max(0.32, ev.FadeOut * 1.25);
                    double wipeStart = line.StartX - 24.0 * resScale;
                    double wipeEnd = line.StartX + line.TotalWidth + 24.0 * resScale;
                    // The wipe-in is checked first: on a line short enough for both windows to
                    // overlap, only the wipe-in runs.
                    if (localT < wipeInDur)
                    {
                        // The clip grows from the left up to the moving edge, and the edge glow
                        // peaks at 0.92 halfway through because it follows sin(pi*wp).
                        double wp = EaseInOutQuad(Clamp01(localT / wipeInDur));
                        wipeEdgeX = Lerp(wipeStart, wipeEnd, wp);
                        wipeEdgeAlpha = Math.Sin(Math.PI * wp) * 0.92;
                        RectangleGeometry inClip = new RectangleGeometry(new Rect(wipeStart - 10.0 * resScale, line.BaseY - 48.0 * resScale, Math.Max(0.5, wipeEdgeX - (wipeStart - 10.0 * resScale)), line.LineHeight + 96.0 * resScale));
                        mainDc.PushClip(inClip);
                        if (bloomDc != null) bloomDc.PushClip(inClip);
                        transitionClipped = true;
                    }
                    else if (remT < wipeOutDur)
                    {
                        // The out-wipe's progress rises as remT falls, and its clip keeps only
                        // what lies right of the edge, so the text vanishes from left to right.
                        double wp = EaseInOutQuad(Clamp01(1.0 - remT / wipeOutDur));
                        wipeEdgeX = Lerp(wipeStart, wipeEnd, wp);
                        wipeEdgeAlpha = Math.Sin(Math.PI * wp) * 0.92;
                        RectangleGeometry outClip = new RectangleGeometry(new Rect(wipeEdgeX, line.BaseY - 48.0 * resScale, Math.Max(0.5, wipeEnd + 10.0 * resScale - wipeEdgeX), line.LineHeight + 96.0 * resScale));
                        mainDc.PushClip(outClip);
                        if (bloomDc != null) bloomDc.PushClip(outClip);
                        transitionClipped = true;
                    }
                }
            }

            // ==================== 4. 真主渲染流 ====================
            for (int gi = 0; gi < gc; gi++)
            {
                // Main pass, one glyph at a time in line order, so later glyphs paint over earlier
                // ones on each layer.
                GlyphInfo g = line.Glyphs[gi];
                if (g.IsSpace) continue;
                if (g.Geom == null) continue;

                GlyphAnimState st = states[gi];
                // The glyph's own geometry is saved so that the finally block can restore it after
                // a morph or alternate shape has been substituted for this frame.
                Geometry currentGeom = g.Geom;

                // A non-negative SubMorphT blends the two point sets; otherwise SubShowAlt swaps
                // in the whole alternate geometry. Either way only g.Geom changes, and only for
                // this draw.
                if (st.SubMorphT >= 0.0 && g.SubMorphPts != null && g.MainMorphPts != null)
                {
                    Geometry morphed = BuildMorphedGeom(g.SubMorphPts, g.MainMorphPts, st.SubMorphT);
                    // When the morph returns null, the glyph keeps its original shape.
                    if (morphed != null) g.Geom = morphed;
                }
                else if (st.SubShowAlt && g.SubGeom != null)
                {
                    g.Geom = g.SubGeom;
                }

                // Every exit from this try, including the continue statements for the scramble and
                // radical modes, runs the finally block that restores g.Geom.
                try
                {
                    // sakura_reassemble draws petal particles for each stroke sample: flying in
                    // while ReassembleIn is below 0.99 and flying out once ReassembleOut passes
                    // 0.01. Both can run in the same frame.
                    if (ev.Preset == "sakura_reassemble" && g.StrokeSamples.Count > 0)
                    {
                        if (st.ReassembleIn < 0.99)
                        {
                            foreach (StrokeSample s in g.StrokeSamples)
                            {
                                // Each sample starts after its Delay and runs for max(0.25, 0.72 -
                                // Delay/2) of the progress. Example: a Delay of 0.2 gives a span
                                // of 0.62, so a ReassembleIn of 0.51 gives t = 0.5.
                                double t = Clamp01((st.ReassembleIn - s.Delay) / Math.Max(0.25, 0.72 - s.Delay * 0.5));
                                // Samples that have not started yet, or that have already landed,
                                // draw nothing in this pass.
                                if (t <= 0.0 || t >= 1.0) continue;
                                double e = EaseOutCubic(t);
                                double oneMinusT = 1.0 - e;
                                // Quadratic Bezier from the sample's In point, through its In
                                // control point, to its target (Tx, Ty), driven by the eased t.
                                double tx = oneMinusT * oneMinusT * s.InX + 2.0 * oneMinusT * e * s.InCtrlX + e * e * s.Tx;
                                double ty = oneMinusT * oneMinusT * s.InY + 2.0 * oneMinusT * e * s.InCtrlY + e * e * s.Ty;
                                // Particles fade in over the first 18% of their flight and out
                                // over the last 25%.
                                double fade = SmoothStep(0.0, 0.18, t) * (1.0 - SmoothStep(0.75, 1.0, t));
                                Color col = WithAlpha(LerpColor(th.ParticleA, th.ParticleB, s.HueMix), fade);
                                DrawParticle(bloomDc, tx, ty, s.Size * 1.25, s.Rot0 + s.RotSpeed * t, s.Shape, WithAlpha(col, 0.65));
                                // The main particle shrinks from 1.25 to 0.55 of its size as it
                                // lands, while the bloom copy keeps the 1.25 size.
                                DrawParticle(mainDc, tx, ty, s.Size * Lerp(1.25, 0.55, e), s.Rot0 + s.RotSpeed * t, s.Shape, col);
                            }
                        }
                        if (st.ReassembleOut > 0.01)
                        {
                            foreach (StrokeSample s in g.StrokeSamples)
                            {
                                // The outward flight starts at 0.8 of the Delay and lasts
                                // max(0.25, 0.78 - Delay/2) of the progress.
                                double t = Clamp01((st.ReassembleOut - s.Delay * 0.8) / Math.Max(0.25, 0.78 - s.Delay * 0.5));
                                if (t <= 0.0 || t >= 1.0) continue;
                                double e = EaseInOutQuad(t);
                                double oneMinusT = 1.0 - e;
                                // The particle leaves the target along a curve bent by OutCtrl and
                                // ends at the target plus OutV, growing from 0.65 to 1.25 of its
                                // size.
                                double outTx = s.Tx + s.OutVx;
                                double outTy = s.Ty + s.OutVy;
                                double tx = oneMinusT * oneMinusT * s.Tx + 2.0 * oneMinusT * e * (s.Tx + s.OutCtrlX) + e * e * outTx;
                                double ty = oneMinusT * oneMinusT * s.Ty + 2.0 * oneMinusT * e * (s.Ty + s.OutCtrlY) + e * e * outTy;
                                double fade = SmoothStep(0.0, 0.16, t) * (1.0 - SmoothStep(0.65, 1.0, t));
                                Color col = WithAlpha(LerpColor(th.ParticleA, th.PeakColor, s.HueMix), fade);
                                DrawParticle(bloomDc, tx, ty, s.Size * 1.25, s.Rot0 + s.RotSpeed * t, s.Shape, WithAlpha(col, 0.65));
                                DrawParticle(mainDc, tx, ty, s.Size * Lerp(0.65, 1.25, e), s.Rot0 + s.RotSpeed * t, s.Shape, col);
                            }
                        }
                    }

                    // The impact ring is drawn only while its progress lies within 0..1: the
                    // radius eases from 6 to 32 px and the alpha falls linearly from 0.88 to 0. A
                    // negative progress means no ring.
                    if (st.ImpactRingProg >= 0.0 && st.ImpactRingProg <= 1.0)
                    {
                        double ringR = Lerp(6.0, 32.0, EaseOutCubic(st.ImpactRingProg)) * resScale;
                        double ringAlpha = (1.0 - st.ImpactRingProg) * 0.88;
                        DrawParticle(mainDc, st.ImpactX, st.ImpactY, ringR, 0.0, 5, WithAlpha(th.PeakColor, ringAlpha));
                    }

                    // Morph core flash: from 0 to 0.46 it grows with an overshoot up to 48% of the
                    // font size, then shrinks linearly to 2 px by 0.68, where it stops. Example: u
                    // 0.57 is halfway through the shrink.
                    if (st.MorphCoreProg >= 0.0 && st.MorphCoreProg < 0.68)
                    {
                        double u = st.MorphCoreProg;
                        double size = u < 0.46 ? Lerp(3.0, line.FontSize * 0.48, EaseOutBack(u / 0.46, 1.4)) : Lerp(line.FontSize * 0.48, 2.0, (u - 0.46) / 0.22);
                        double flashAlpha = u < 0.46 ? SmoothStep(0.0, 0.18, u) : (1.0 - (u - 0.46) / 0.22);
                        // The rotation sweeps 210 degrees over the flash plus 35 degrees per glyph
                        // index, so neighbouring stars are out of phase.
                        double rot = u * 210.0 + g.Index * 35.0;
                        StreamGeometry starGeom = new StreamGeometry();
                        using (StreamGeometryContext sgc = starGeom.Open())
                        {
                            // Even-indexed glyphs get a 6-vertex polygon and odd ones a 4-vertex
                            // polygon, with the vertices evenly spaced on a circle of radius size.
                            int points = g.Index % 2 == 0 ? 6 : 4;
                            for (int i = 0; i < points; i++)
                            {
                                double a = rot * Math.PI / 180.0 + i * (2.0 * Math.PI / points);
                                Point p = new Point(g.Cx + Math.Cos(a) * size, g.Cy + Math.Sin(a) * size);
                                if (i == 0) sgc.BeginFigure(p, true, true);
                                else sgc.LineTo(p, true, false);
                            }
                        }
                        // Freezing makes the geometry read-only before it is drawn.
                        starGeom.Freeze();
                        bloomDc.DrawGeometry(new SolidColorBrush(WithAlpha(th.BloomWide, flashAlpha * 0.72)), null, starGeom);
                        mainDc.DrawGeometry(new SolidColorBrush(WithAlpha(th.PeakColor, flashAlpha * 0.88)), new Pen(new SolidColorBrush(WithAlpha(th.KeywordColor, flashAlpha)), 2.2 * resScale), starGeom);
                    }

                    // The bubble runs from 0 to 0.98: for the first 56% a bubble rises 38 px and
                    // swells, and for the rest a ring pops with six droplets.
                    if (st.BubbleProg >= 0.0 && st.BubbleProg < 0.98)
                    {
                        double u = st.BubbleProg;
                        if (u < 0.56)
                        {
                            double phaseA = EaseOutCubic(u / 0.56);
                            // A horizontal wobble of 4 px, phase-shifted by the glyph index.
                            double bx = g.Cx + Math.Sin(u * 12.0 + g.Index) * 4.0 * resScale;
                            double by = g.Cy + (1.0 - phaseA) * 38.0 * resScale;
                            // The radius grows from 0.16 to 0.48 font sizes and swells another 14%
                            // just before the pop, between u 0.42 and 0.56.
                            double r = line.FontSize * Lerp(0.16, 0.48, phaseA) * (1.0 + 0.14 * SmoothStep(0.42, 0.56, u));
                            double ga = SmoothStep(0.0, 0.15, u);
                            RadialGradientBrush rgb = new RadialGradientBrush(WithAlpha(th.PeakColor, ga * 0.16), WithAlpha(th.BloomWide, ga * 0.42));
                            bloomDc.DrawEllipse(rgb, new Pen(new SolidColorBrush(WithAlpha(th.PeakColor, ga * 0.85)), 1.8 * resScale), new Point(bx, by), r, r);
                            mainDc.DrawEllipse(null, new Pen(new SolidColorBrush(WithAlpha(th.PeakColor, ga * 0.92)), 1.6 * resScale), new Point(bx, by), r, r);
                            // A small white ellipse up and to the left of the centre serves as the
                            // bubble's highlight.
                            mainDc.DrawEllipse(new SolidColorBrush(WithAlpha(C(255, 255, 255, 255), ga * 0.9)), null, new Point(bx - r * 0.34, by - r * 0.34), r * 0.18, r * 0.11);
                        }
                        else
                        {
                            // phaseB maps u from 0.56..0.98 onto 0..1.
                            double phaseB = (u - 0.56) / 0.42;
                            double ga = 1.0 - EaseOutCubic(phaseB);
                            double pr = line.FontSize * Lerp(0.48, 0.86, EaseOutCubic(phaseB));
                            mainDc.DrawEllipse(null, new Pen(new SolidColorBrush(WithAlpha(th.PeakColor, ga * 0.8)), 1.4 * resScale), new Point(g.Cx, g.Cy), pr, pr);
                            for (int pi = 0; pi < 6; pi++)
                            {
                                // Six droplets 60 degrees apart, turned by 0.6 rad per glyph
                                // index, move out from 0.42 to 0.98 font sizes and shrink as the
                                // alpha fades.
                                double a = pi * Math.PI / 3.0 + g.Index * 0.6;
                                double d = line.FontSize * Lerp(0.42, 0.98, EaseOutCubic(phaseB));
                                double px = g.Cx + Math.Cos(a) * d, py = g.Cy + Math.Sin(a) * d;
                                mainDc.DrawEllipse(new SolidColorBrush(WithAlpha(th.PeakColor, ga)), null, new Point(px, py), 2.4 * resScale * ga, 2.4 * resScale * ga);
                            }
                        }
                    }

                    // A scramble index replaces the whole glyph with a placeholder shape centred
                    // on it, and continue skips the rest of the draw, so this glyph gets no
                    // separator, no bloom outline and no cursor update.
                    if (st.ScrambleIdx >= 0)
                    {
                        Geometry sg = GetScrambleGeom(line.FontSize, st.ScrambleIdx);
                        TranslateTransform stg = new TranslateTransform(g.Cx, g.Cy);
                        bloomDc.PushTransform(stg);
                        bloomDc.DrawGeometry(new SolidColorBrush(WithAlpha(th.BloomWide, st.Opacity * 0.85)), null, sg);
                        bloomDc.Pop();
                        mainDc.PushTransform(stg);
                        mainDc.DrawGeometry(new SolidColorBrush(WithAlpha(th.KeywordColor, st.Opacity)), new Pen(new SolidColorBrush(WithAlpha(th.StrokeColor, st.Opacity)), 2.2 * resScale), sg);
                        mainDc.Pop();
                        continue;
                    }

                    // Luxury radical split: the parts of the glyph drift apart while the progress
                    // is above 0.008. When decomposition yields no parts, the glyph falls through
                    // to the later branches.
                    if (st.LuxuryRadicalProg > 0.008)
                    {
                        // The decomposition runs once per glyph and is kept in RadicalParts for
                        // later frames; both radical branches share this cache.
                        if (g.RadicalParts == null) g.RadicalParts = DecomposeRadicals(g.Geom, g.Index);
                        if (g.RadicalParts.Count > 0)
                        {
                            double u = st.LuxuryRadicalProg;
                            // Eight directions: four along the axes, then four diagonals (0.707 is
                            // about 1/√2).
                            double[,] dirs = new double[8, 2]
                            {
                                {-1, 0}, {1, 0}, {0, -1}, {0, 1},
                                {-0.707, -0.707}, {0.707, 0.707}, {0.707, -0.707}, {-0.707, 0.707}
                            };

                            Color baseTop = WithAlpha(LerpColor(th.BaseTop, th.LitTop, st.KaraLit * 0.75), st.Opacity);
                            Color baseBot = WithAlpha(LerpColor(th.BaseBot, th.LitBot, st.KaraLit * 0.78), st.Opacity);
                            LinearGradientBrush lFill = new LinearGradientBrush(baseTop, baseBot, 90.0);
                            // airy_halo uses a thicker inner outline and adds a wider outer
                            // outline; other styles have no outer pen.
                            double outerThickness = ev.ArtStyle == "airy_halo" ? (isJp ? 2.1 : 3.0) * resScale : (isJp ? 1.8 : 2.5) * resScale;
                            Color innerPathColor = th.IsDarkInk ? th.OuterStickerColor : th.StrokeColor;
                            Pen lInner = new Pen(new SolidColorBrush(WithAlpha(innerPathColor, st.Opacity * 0.9)), outerThickness) { LineJoin = PenLineJoin.Round };
                            Pen lOuter = ev.ArtStyle == "airy_halo" ? new Pen(new SolidColorBrush(WithAlpha(th.OuterStickerColor, st.Opacity * 0.88)), (isJp ? 4.0 : 5.4) * resScale) { LineJoin = PenLineJoin.Round } : null;

                            // The white edge flash peaks at u 0.5, following sin(pi*u), and is
                            // skipped when its alpha is below 0.04.
                            double flashAlpha = Math.Sin(Math.PI * u) * st.Opacity * 0.65;
                            Pen lFlash = flashAlpha > 0.04 ? new Pen(new SolidColorBrush(WithAlpha(Colors.White, flashAlpha)), 0.95 * resScale) { LineJoin = PenLineJoin.Round } : null;

                            int i = 0;
                            foreach (RadicalPart rp in g.RadicalParts)
                            {
                                // Part i moves along direction (Index + i) mod 8, and its distance
                                // cycles through 16, 21 and 26 px with i mod 3, scaled by u.
                                // Example: Index 3, i 2, u 0.5 at scale 1 gives direction 5
                                // (down-right) and (16+10)*0.5 = 13 px.
                                int dIdx = (g.Index + i) % 8;
                                double distFactor = (16.0 + (i % 3) * 5.0) * resScale * u;
                                double ox = dirs[dIdx, 0] * distFactor;
                                double oy = dirs[dIdx, 1] * distFactor;

                                TransformGroup rTg = new TransformGroup();
                                // Parts shrink to 93% about their own centres, and the glyph's
                                // animated offset is added to their drift.
                                double scaleFactor = Lerp(1.0, 0.93, u);
                                rTg.Children.Add(new ScaleTransform(scaleFactor, scaleFactor, rp.Cx, rp.Cy));
                                rTg.Children.Add(new TranslateTransform(ox + st.Dx, oy + st.Dy));

                                mainDc.PushTransform(rTg);
                                // Parts are drawn back to front: outer outline, inner outline,
                                // gradient fill, then the flash. This mode draws on the main layer
                                // only, with no bloom or separator.
                                if (lOuter != null) mainDc.DrawGeometry(null, lOuter, rp.Geom);
                                mainDc.DrawGeometry(null, lInner, rp.Geom);
                                mainDc.DrawGeometry(lFill, null, rp.Geom);
                                if (lFlash != null) mainDc.DrawGeometry(null, lFlash, rp.Geom);
                                mainDc.Pop();
                                i++;
                            }
                            // continue skips the normal glyph draw; the finally block still runs.
                            continue;
                        }
                    }

                    // kanji_radical_bunkai starts above a progress of 0.015 and, unlike the luxury
                    // split, also draws each part onto the bloom layer.
                    if (ev.Preset == "kanji_radical_bunkai" && st.RadicalProg > 0.015)
                    {
                        if (g.RadicalParts == null) g.RadicalParts = DecomposeRadicals(g.Geom, g.Index);
                        if (g.RadicalParts.Count > 0)
                        {
                            double u = st.RadicalProg;
                            Color fillC = WithAlpha(LerpColor(th.BaseMid, th.LitMid, st.KaraLit), st.Opacity);
                            SolidColorBrush rFill = new SolidColorBrush(fillC);
                            Pen rInner = new Pen(new SolidColorBrush(WithAlpha(th.StrokeColor, st.Opacity)), (isJp ? 2.2 : 3.2) * resScale) { LineJoin = PenLineJoin.Round };
                            SolidColorBrush rBloom = new SolidColorBrush(WithAlpha(th.BloomWide, st.Opacity * 0.7));

                            foreach (RadicalPart rp in g.RadicalParts)
                            {
                                TransformGroup rTg = new TransformGroup();
                                // Each part shrinks to 72%, spins by its SpinDeg, and at full
                                // progress has travelled 108 px horizontally and 82 px vertically,
                                // scaled by its own direction.
                                double scaleFactor = Lerp(1.0, 0.72, u);
                                rTg.Children.Add(new ScaleTransform(scaleFactor, scaleFactor, rp.Cx, rp.Cy));
                                rTg.Children.Add(new RotateTransform(rp.SpinDeg * u, rp.Cx, rp.Cy));
                                rTg.Children.Add(new TranslateTransform(rp.DirX * 108.0 * resScale * u, rp.DirY * 82.0 * resScale * u));

                                bloomDc.PushTransform(rTg);
                                bloomDc.DrawGeometry(rBloom, null, rp.Geom);
                                bloomDc.Pop();

                                mainDc.PushTransform(rTg);
                                mainDc.DrawGeometry(null, rInner, rp.Geom);
                                mainDc.DrawGeometry(rFill, null, rp.Geom);
                                mainDc.Pop();
                            }
                            continue;
                        }
                    }

                    // The normal draw starts here. Nearly transparent glyphs are skipped, so they
                    // also do not move the cursor.
                    if (st.Opacity < 0.01) continue;

                    if (isTypewriterCursorSnap)
                    {
                        foundCursor = true;
                        // The cursor is placed 4 px right of this glyph; since every drawn glyph
                        // overwrites it, the last drawn glyph decides its position.
                        cursorX = g.X + g.W + 4.0 * resScale;
                        cursorTop = g.Y + g.H * 0.08;
                        // The cursor is 86% of the glyph's height but at least 82% of the font
                        // size, so short glyphs still get a full-height cursor.
                        cursorHeight = Math.Max(g.H * 0.86, line.FontSize * 0.82);
                    }

                    // tg is the glyph's animated transform; the echo, defocus, prism and extrude
                    // copies each add an extra offset on top of it.
                    TransformGroup tg = MakeGlyphTransform(g, st);

                    // The three colour stops blend from base to lit by KaraLit. Keywords then pull
                    // mid and bottom toward KeywordColor, and a hit pulls top and mid toward
                    // PeakColor.
                    Color topC = LerpColor(th.BaseTop, th.LitTop, st.KaraLit);
                    Color midC = LerpColor(th.BaseMid, th.LitMid, st.KaraLit);
                    Color botC = LerpColor(th.BaseBot, th.LitBot, st.KaraLit);

                    if (g.IsKeyword)
                    {
                        midC = LerpColor(midC, th.KeywordColor, 0.55);
                        botC = LerpColor(botC, th.KeywordColor, 0.72);
                    }
                    if (st.KaraHit > 0.05)
                    {
                        topC = LerpColor(topC, th.PeakColor, st.KaraHit * 0.85);
                        midC = LerpColor(midC, th.PeakColor, st.KaraHit * 0.7);
                    }
                    topC = WithAlpha(topC, st.Opacity);
                    midC = WithAlpha(midC, st.Opacity);
                    botC = WithAlpha(botC, st.Opacity);

                    // fullOp combines opacity and spotlight and is used for the echo copies.
                    double fullOp = st.Opacity * st.SpotlightMul;
                    topC = WithAlpha(topC, st.SpotlightMul);
                    midC = WithAlpha(midC, st.SpotlightMul);
                    botC = WithAlpha(botC, st.SpotlightMul);

                    if (st.EchoStrength > 0.08)
                    {
                        // Three echo copies are drawn farthest first, offset by 3, 2 and 1 times
                        // EchoDx/EchoDy. Their alpha factors are 0.147, 0.238 and 0.329, times
                        // EchoStrength and fullOp; odd steps are cyan and even steps magenta.
                        for (int e = 3; e >= 1; e--)
                        {
                            double frac = e / 3.0;
                            double eAlpha = fullOp * st.EchoStrength * (0.42 * (1.0 - frac * 0.65));
                            Color echoC = (e % 2 == 1) ? th.PrismCyan : th.PrismMagenta;
                            TransformGroup etg = new TransformGroup();
                            etg.Children.Add(tg);
                            etg.Children.Add(new TranslateTransform(st.EchoDx * e, st.EchoDy * e));
                            mainDc.PushTransform(etg);
                            mainDc.DrawGeometry(new SolidColorBrush(WithAlpha(echoC, eAlpha)), null, g.Geom);
                            mainDc.Pop();
                        }
                    }

                    // Cinema art styles skip the separator and bloom outlines and rely on sheen,
                    // glint and aura instead.
                    bool isCinema = IsCinemaArtStyle(ev.ArtStyle);
                    bool applyClip = false;
                    RectangleGeometry clipG = null;

                    // Only one clip applies per glyph, chosen in this order: a running MaskSlide
                    // (the glyph box padded 10 px sideways and 4 px vertically), then a running
                    // Curtain (padded 8 px all round), then the cue mask.
                    if (st.MaskSlideProg >= 0.0 && st.MaskSlideProg < 0.995)
                    {
                        double ex = 10.0 * resScale;
                        double ey = 4.0 * resScale;
                        clipG = new RectangleGeometry(new Rect(g.X - ex, g.Y - ey, g.W + ex * 2.0, g.H + ey * 2.0));
                        applyClip = true;
                    }
                    else if (st.CurtainProg >= 0.0 && st.CurtainProg < 0.995)
                    {
                        double ex = 8.0 * resScale;
                        clipG = new RectangleGeometry(new Rect(g.X - ex, g.Y - ex, g.W + ex * 2.0, g.H + ex * 2.0));
                        applyClip = true;
                    }
                    else
                    {
                        if (globalFallbackMasks.Count > 0)
                        {
                            // Multi-line isolation: select mask matching the Cue index of the active line
                            int cueIdx = (allCuesHaveBounds && g.HasCue && g.CueIndex >= 0 && g.CueIndex < globalFallbackMasks.Count) ? g.CueIndex : 0;
                            // A null mask means this cue's reveal has finished, so the glyph is
                            // drawn without a clip.
                            if (globalFallbackMasks[cueIdx] != null)
                            {
                                applyClip = true;
                                clipG = globalFallbackMasks[cueIdx];
                            }
                        }
                    }

                    // scaleStrokeSup holds the separator back while the stroke is being written,
                    // ramping from 0 at StrokeFillDelay to 1 at 0.96; glyphs with a perimeter of 1
                    // or less get 1.
                    double scaleStrokeSup = st.StrokeWrite < 0.96 && g.Perimeter > 1.0 ? SmoothStep(st.StrokeFillDelay, 0.96, st.StrokeWrite) : 1.0;

                    // The separator layer may be null and is checked here; it is also skipped for
                    // cinema styles or when it would be drawn at under 4% alpha.
                    if (!isCinema && sepDc != null && st.Opacity * scaleStrokeSup > 0.04)
                    {
                        // Japanese separators use 78% of the combined opacity, others 90%.
                        double effAlpha = st.Opacity * scaleStrokeSup * st.SpotlightMul * (isJp ? 0.78 : 0.9);
                        Color sepC = WithAlpha(baseSeparatorColor, effAlpha);
                        Pen sepPen = new Pen(new SolidColorBrush(sepC), separatorW) { LineJoin = PenLineJoin.Round };
                        SolidColorBrush sepFill = new SolidColorBrush(WithAlpha(baseSeparatorColor, effAlpha * 0.65));
                        // The clip is pushed before the transform so it stays in line coordinates;
                        // the two Pops afterwards unwind in reverse order.
                        if (applyClip) sepDc.PushClip(clipG);
                        sepDc.PushTransform(tg);
                        // DrawShatteredOrSliced receives the actual drawing as a callback, so the
                        // same glyph draw runs through its shatter or slice handling on every
                        // layer.
                        DrawShatteredOrSliced(sepDc, g, st, resScale, () =>
                        {
                            sepDc.DrawGeometry(sepFill, sepPen, g.Geom);
                        });
                        sepDc.Pop();
                        if (applyClip) sepDc.Pop();
                    }

                    if (!isCinema)
                    {
                        // The bloom shifts toward PeakColor and thickens by up to 32% as KaraHit
                        // rises. Its alpha base is 0.65 for Japanese and 0.9 otherwise, plus 0.35
                        // per unit of hit, capped at 1.
                        Color bloomC = LerpColor(th.BloomWide, th.PeakColor, st.KaraHit * 0.55);
                        bloomC = WithAlpha(bloomC, st.Opacity * Math.Min(1.0, (isJp ? 0.65 : 0.9) + 0.35 * st.KaraHit));
                        SolidColorBrush bloomBrush = new SolidColorBrush(bloomC);
                        Pen bloomPen = new Pen(bloomBrush, bloomW * (1.0 + 0.32 * st.KaraHit)) { LineJoin = PenLineJoin.Round };
                        if (applyClip) bloomDc.PushClip(clipG);
                        bloomDc.PushTransform(tg);
                        DrawShatteredOrSliced(bloomDc, g, st, resScale, () =>
                        {
                            if (st.StrokeWrite < 0.96 && g.Perimeter > 1.0)
                            {
                                // While writing, the bloom is a single dash along the outline. WPF
                                // dash lengths are in units of pen width, so
                                // Perimeter*StrokeWrite/width equals the written length, and a gap
                                // longer than the perimeter lets only one dash appear. Example:
                                // perimeter 200, width 5.61, StrokeWrite 0.5 gives a 100 px dash.
                                Pen partialBloom = new Pen(new SolidColorBrush(WithAlpha(th.PeakColor, st.Opacity)), bloomW * 0.85) { LineJoin = PenLineJoin.Round, StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, DashStyle = new DashStyle(new double[] { Math.Max(0.5, g.Perimeter * st.StrokeWrite / (bloomW * 0.85)), g.Perimeter / (bloomW * 0.85) + 30 }, 0.0) };
                                bloomDc.DrawGeometry(null, partialBloom, g.Geom);
                            }
                            else
                            {
                                bloomDc.DrawGeometry(bloomBrush, bloomPen, g.Geom);
                            }
                        });
                        bloomDc.Pop();
                        if (applyClip) bloomDc.Pop();
                    }
                    else
                    {
                        // Cinema styles get only a thin aura stroke on the bloom layer, and only
                        // for hit, non-Japanese glyphs with a sheen boost when IsDarkInk is false.
                        if (bloomDc != null && !isJp && st.InnerSheenBoost > 0.05 && st.KaraHit > 0.08 && !th.IsDarkInk)
                        {
                            double aura = st.Opacity * st.KaraHit * st.InnerSheenBoost * 0.34;
                            if (aura > 0.02)
                            {
                                Color auraC = ev.ArtStyle == "airy_halo" ? th.PrismCyan : ev.ArtStyle == "cinema_pure" ? C(255, 248, 224, 166) : C(255, 232, 92, 112);
                                Pen auraPen = new Pen(new SolidColorBrush(WithAlpha(auraC, aura)), 2.8 * resScale) { LineJoin = PenLineJoin.Round };
                                if (applyClip) bloomDc.PushClip(clipG);
                                bloomDc.PushTransform(tg);
                                DrawShatteredOrSliced(bloomDc, g, st, resScale, () =>
                                {
                                    bloomDc.DrawGeometry(null, auraPen, g.Geom);
                                });
                                bloomDc.Pop();
                                if (applyClip) bloomDc.Pop();
                            }
                        }
                    }

                    // This clip on mainDc covers the ghost, oval, defocus, prism, extrude and core
                    // draws, and is popped after the core.
                    if (applyClip) mainDc.PushClip(clipG);

                    // The ghost is an enlarged copy, scaled above 1.005 about the glyph centre and
                    // moved by the animated offset, but without the glyph transform tg.
                    if (st.GhostOpacity > 0.012 && st.GhostScale > 1.005)
                    {
                        TransformGroup gtg = new TransformGroup();
                        gtg.Children.Add(new ScaleTransform(st.GhostScale, st.GhostScale, g.Cx, g.Cy));
                        gtg.Children.Add(new TranslateTransform(st.Dx, st.Dy));
                        mainDc.PushTransform(gtg);
                        Color ghostC = ev.ArtStyle == "airy_halo" ? WithAlpha(th.BaseMid, st.GhostOpacity) : WithAlpha(th.BaseMid, st.GhostOpacity);
                        if (ev.ArtStyle == "airy_halo")
                        {
                            Pen ghostPen = new Pen(new SolidColorBrush(WithAlpha(th.StrokeColor, st.GhostOpacity * 0.72)), (isJp ? 1.4 : 2.0) * resScale) { LineJoin = PenLineJoin.Round };
                            mainDc.DrawGeometry(new SolidColorBrush(ghostC), ghostPen, g.Geom);
                        }
                        else
                        {
                            mainDc.DrawGeometry(new SolidColorBrush(ghostC), null, g.Geom);
                        }
                        mainDc.Pop();
                    }

                    // Anamorphic Oval Defocus (Vertical oval flares)
                    if (st.AnamorphicOvalDefocus > 0.35)
                    {
                        // Six faint copies spread mostly vertically, at 0.42 of the offset
                        // sideways and 1.38 or 1.72 of it up and down; the opacity reaches its
                        // 0.145 maximum once the offset is 3 px at scale 1.
                        double ovalOfs = st.AnamorphicOvalDefocus;
                        double ovalOp = st.Opacity * 0.145 * Clamp01(ovalOfs / (3.0 * resScale));
                        Color ovalCol = WithAlpha(LerpColor(th.BaseMid, th.LitMid, st.KaraLit * 0.5), ovalOp);
                        SolidColorBrush ovalBrush = new SolidColorBrush(ovalCol);
                        double[,] offsets = new double[,]
                        {
                            { -ovalOfs * 0.42, -ovalOfs * 1.38 },
                            { ovalOfs * 0.42, -ovalOfs * 1.38 },
                            { -ovalOfs * 0.42, ovalOfs * 1.38 },
                            { ovalOfs * 0.42, ovalOfs * 1.38 },
                            { 0.0, -ovalOfs * 1.72 },
                            { 0.0, ovalOfs * 1.72 }
                        };
                        for (int oi = 0; oi < 6; oi++)
                        {
                            TransformGroup ovlTg = new TransformGroup();
                            ovlTg.Children.Add(tg);
                            ovlTg.Children.Add(new TranslateTransform(offsets[oi, 0], offsets[oi, 1]));
                            mainDc.PushTransform(ovlTg);
                            mainDc.DrawGeometry(ovalBrush, null, g.Geom);
                            mainDc.Pop();
                        }
                    }

                    // Defocus Spread
                    if (st.DefocusSpread > 0.35)
                    {
                        double dfOfs = st.DefocusSpread;
                        // Four copies in a wider, flatter spread; the alpha factor reaches 0.19
                        // once the offset is 3.2 px at scale 1.
                        double dfOp = st.Opacity * 0.19 * Clamp01(dfOfs / (3.2 * resScale));
                        Color dfCol = WithAlpha(LerpColor(th.BaseMid, th.LitMid, st.KaraLit * 0.5), dfOp);
                        SolidColorBrush dfBrush = new SolidColorBrush(dfCol);
                        double[,] offsets = new double[,]
                        {
                            { -dfOfs, -dfOfs * 0.55 },
                            { dfOfs, -dfOfs * 0.55 },
                            { -dfOfs * 0.65, dfOfs * 0.75 },
                            { dfOfs * 0.65, dfOfs * 0.75 }
                        };
                        for (int dfi = 0; dfi < 4; dfi++)
                        {
                            TransformGroup dfTg = new TransformGroup();
                            dfTg.Children.Add(tg);
                            dfTg.Children.Add(new TranslateTransform(offsets[dfi, 0], offsets[dfi, 1]));
                            mainDc.PushTransform(dfTg);
                            mainDc.DrawGeometry(dfBrush, null, g.Geom);
                            mainDc.Pop();
                        }
                    }

                    // Prism split: a cyan copy is shifted up-left and a magenta copy down-right by
                    // PrismOffset, with the vertical shift at 18% of it. Cinema styles use 0.46
                    // alpha, others 0.72.
                    if (st.PrismOffset > 0.6)
                    {
                        double pAlpha = isCinema ? 0.46 : 0.72;
                        TransformGroup ctg = new TransformGroup();
                        ctg.Children.Add(tg);
                        ctg.Children.Add(new TranslateTransform(-st.PrismOffset, -st.PrismOffset * 0.18));
                        mainDc.PushTransform(ctg);
                        DrawShatteredOrSliced(mainDc, g, st, resScale, () =>
                        {
                            mainDc.DrawGeometry(new SolidColorBrush(WithAlpha(th.PrismCyan, st.Opacity * pAlpha)), null, g.Geom);
                        });
                        mainDc.Pop();
                        TransformGroup mtg = new TransformGroup();
                        mtg.Children.Add(tg);
                        mtg.Children.Add(new TranslateTransform(st.PrismOffset, st.PrismOffset * 0.18));
                        mainDc.PushTransform(mtg);
                        DrawShatteredOrSliced(mainDc, g, st, resScale, () =>
                        {
                            mainDc.DrawGeometry(new SolidColorBrush(WithAlpha(th.PrismMagenta, st.Opacity * pAlpha)), null, g.Geom);
                        });
                        mainDc.Pop();
                    }

                    if (st.ExtrudeDepth > 0.015)
                    {
                        // Eight extrusion layers are drawn deepest first so that nearer layers
                        // cover them; layer e sits e*2.5 px right and e*2.1 px down, times
                        // ExtrudeDepth. The alpha factor runs from 0.55 on the deepest layer to
                        // about 0.86 on the nearest.
                        int layers = 8;
                        for (int e = layers; e >= 1; e--)
                        {
                            double frac = (double)e / layers;
                            double ex = e * 2.5 * resScale * st.ExtrudeDepth;
                            double ey = e * 2.1 * resScale * st.ExtrudeDepth;
                            Color eColor = WithAlpha(LerpColor(th.DropPlateColor, th.StrokeColor, frac), st.Opacity * (0.9 - 0.35 * frac));
                            TransformGroup etg = new TransformGroup();
                            etg.Children.Add(tg);
                            etg.Children.Add(new TranslateTransform(ex, ey));
                            mainDc.PushTransform(etg);
                            mainDc.DrawGeometry(new SolidColorBrush(eColor), null, g.Geom);
                            mainDc.Pop();
                        }
                    }

                    // Core draw. The lambda returns early after the first mode that applies:
                    // stroke writing, a wire fill with a running slash, or chiaroscuro with a
                    // running sweep. Otherwise it draws the default fill plus the overlays.
                    mainDc.PushTransform(tg);
                    DrawShatteredOrSliced(mainDc, g, st, resScale, () =>
                    {
                        if (st.StrokeWrite < 0.96 && g.Perimeter > 1.0)
                        {
                            // While writing, the fill fades in from StrokeFillDelay to 0.96. The
                            // colours are given alpha fillAlpha/Opacity, with Opacity floored at
                            // 0.01, and fillAlpha itself is passed alongside.
                            double fillAlpha = SmoothStep(st.StrokeFillDelay, 0.96, st.StrokeWrite) * st.Opacity;
                            if (fillAlpha > 0.02)
                            {
                                DrawGlyphCoreByArtStyle(mainDc, ev, g, isJp, resScale, st, WithAlpha(topC, fillAlpha / Math.Max(0.01, st.Opacity)), WithAlpha(midC, fillAlpha / Math.Max(0.01, st.Opacity)), WithAlpha(botC, fillAlpha / Math.Max(0.01, st.Opacity)), fillAlpha);
                            }
                            double strokeW = isCinema ? (isJp ? 0.95 : 1.25) * resScale : 2.3 * resScale;
                            // Cinema writes with a thin BaseMid pen that fades as the fill
                            // arrives, other styles with a PeakColor pen; the same single-dash
                            // pattern draws only the StrokeWrite fraction of the outline.
                            Color strokeC = isCinema ? WithAlpha(th.BaseMid, st.Opacity * (1.0 - fillAlpha * 0.65)) : WithAlpha(th.PeakColor, st.Opacity);
                            Pen activeStroke = new Pen(new SolidColorBrush(strokeC), strokeW) { LineJoin = PenLineJoin.Round, StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, DashStyle = new DashStyle(new double[] { Math.Max(0.5, g.Perimeter * st.StrokeWrite / strokeW), g.Perimeter / strokeW + 30 }, 0.0) };
                            mainDc.DrawGeometry(null, activeStroke, g.Geom);
                            return;
                        }

                        // Wire fill: the outline is drawn first and fades from 0.95 to 0.25 alpha,
                        // then the fill is revealed below a slanted edge that moves upward.
                        if (st.WireFillProg >= 0.0 && st.WireFillProg < 0.995)
                        {
                            double wf = st.WireFillProg;
                            Color wireStrokeC = th.IsDarkInk ? th.BaseMid : ev.ArtStyle == "airy_halo" ? th.StrokeColor : th.BaseMid;
                            double strokeAlphaW = st.Opacity * Lerp(0.95, 0.25, wf);
                            Pen wireStroke = new Pen(new SolidColorBrush(WithAlpha(wireStrokeC, strokeAlphaW)), (isJp ? 0.9 : 1.15) * resScale) { LineJoin = PenLineJoin.Round };
                            mainDc.DrawGeometry(null, wireStroke, g.Geom);
                            // At a progress of 0.01 or less, only the outline shows and the lambda
                            // ends without drawing the fill.
                            if (wf > 0.01)
                            {
                                double slashWidth = 16.0 * resScale;
                                double skew = g.W * 0.32;
                                // slashY moves from slashWidth below the glyph at wf 0 to
                                // skew+slashWidth above it at wf 1, so the slanted edge clears the
                                // glyph at both ends; the clip polygon spans from that edge down
                                // to below the glyph.
                                double slashY = g.Y + g.H + slashWidth - (g.H + skew + slashWidth * 2.0) * wf;
                                StreamGeometry slashG = new StreamGeometry();
                                using (StreamGeometryContext sgc = slashG.Open())
                                {
                                    sgc.BeginFigure(new Point(g.X - slashWidth, slashY), true, true);
                                    // The segments are not stroked because the figure is only used
                                    // as a clip.
                                    sgc.LineTo(new Point(g.X + g.W + slashWidth, slashY + skew), false, false);
                                    sgc.LineTo(new Point(g.X + g.W + slashWidth, g.Y + g.H + slashWidth * 2.0), false, false);
                                    sgc.LineTo(new Point(g.X - slashWidth, g.Y + g.H + slashWidth * 2.0), false, false);
                                }
                                slashG.Freeze();
                                mainDc.PushClip(slashG);
                                DrawGlyphCoreByArtStyle(mainDc, ev, g, isJp, resScale, st, topC, midC, botC, st.Opacity);
                                mainDc.Pop();
                                // The white edge line is clipped to the glyph so it shows only
                                // across the ink, and it is brightest halfway through the reveal.
                                mainDc.PushClip(g.Geom);
                                double slashEdgeAlpha = Math.Sin(Math.PI * wf) * st.Opacity * 0.82;
                                mainDc.DrawLine(new Pen(new SolidColorBrush(WithAlpha(Colors.White, slashEdgeAlpha)), 1.6 * resScale), new Point(g.X - slashWidth, slashY), new Point(g.X + g.W + slashWidth, slashY + skew));
                                mainDc.Pop();
                                return;
                            }
                        }
                        else if (st.ChiaroscuroProg >= 0.0 && st.ChiaroscuroProg < 0.995)
                        {
                            double cp = st.ChiaroscuroProg;
                            // Chiaroscuro: the glyph first shows as a dim shadow version, then a
                            // slanted light region sweeps from left to right and reveals the full
                            // fill.
                            Color chiaroFill = th.IsDarkInk ? WithAlpha(th.BaseMid, st.Opacity * 0.24) : WithAlpha(th.StrokeColor, st.Opacity * 0.42);
                            Color chiaroStroke = th.IsDarkInk ? WithAlpha(th.OuterStickerColor, st.Opacity * 0.35) : WithAlpha(th.BaseMid, st.Opacity * 0.26);
                            mainDc.DrawGeometry(new SolidColorBrush(chiaroFill), new Pen(new SolidColorBrush(chiaroStroke), 0.95 * resScale), g.Geom);
                            if (cp > 0.01)
                            {
                                double strokeW = 20.0 * resScale;
                                double slantX = g.H * 0.54;
                                // boundaryX travels from strokeW left of the glyph at cp 0 to
                                // slantX+strokeW past its right edge at cp 1. The lower end of the
                                // edge sits slantX further left, so the whole glyph is lit by the
                                // end.
                                double boundaryX = g.X - strokeW + (g.W + slantX + strokeW * 2.0) * cp;
                                StreamGeometry lightG = new StreamGeometry();
                                using (StreamGeometryContext sgc = lightG.Open())
                                {
                                    sgc.BeginFigure(new Point(g.X - strokeW - slantX, g.Y - strokeW), true, true);
                                    sgc.LineTo(new Point(boundaryX, g.Y - strokeW), false, false);
                                    sgc.LineTo(new Point(boundaryX - slantX, g.Y + g.H + strokeW), false, false);
                                    sgc.LineTo(new Point(g.X - strokeW - slantX, g.Y + g.H + strokeW), false, false);
                                }
                                lightG.Freeze();
                                mainDc.PushClip(lightG);
                                DrawGlyphCoreByArtStyle(mainDc, ev, g, isJp, resScale, st, topC, midC, botC, st.Opacity);
                                mainDc.Pop();
                                mainDc.PushClip(g.Geom);
                                double edgeAlpha = Math.Sin(Math.PI * cp) * st.Opacity * 0.88;
                                mainDc.DrawLine(new Pen(new SolidColorBrush(WithAlpha(Colors.White, edgeAlpha)), 2.2 * resScale), new Point(boundaryX, g.Y - 6.0 * resScale), new Point(boundaryX - slantX, g.Y + g.H + 6.0 * resScale));
                                mainDc.Pop();
                                return;
                            }
                        }
                        else
                        {
                            // Default mode: heavy defocus thins the main fill, down to 52% of the
                            // opacity once the larger defocus offset reaches 7.4 px at scale 1;
                            // below 0.35 the full opacity is used.
                            double sheenDef = Math.Max(st.DefocusSpread, st.AnamorphicOvalDefocus);
                            double fillAlpha = sheenDef > 0.35 ? st.Opacity * Lerp(1.0, 0.52, Clamp01(sheenDef / (7.4 * resScale))) : st.Opacity;

                            // A mid wire flash replaces the fill with a thin outline for that
                            // frame.
                            if (st.MidWireFlash > 0.35)
                            {
                                Color wireFlashC = th.IsDarkInk ? th.BaseMid : ev.ArtStyle == "airy_halo" ? th.StrokeColor : th.BaseMid;
                                Pen wf = new Pen(new SolidColorBrush(WithAlpha(wireFlashC, fillAlpha)), 1.15 * resScale) { LineJoin = PenLineJoin.Round };
                                mainDc.DrawGeometry(null, wf, g.Geom);
                            }
                            else
                            {
                                DrawGlyphCoreByArtStyle(mainDc, ev, g, isJp, resScale, st, topC, midC, botC, fillAlpha);
                            }

                            // Contour echo: an outline grows from 102% to 124% of the glyph and is
                            // brightest halfway, following sin.
                            if (st.MidContourEcho >= 0.0 && st.MidContourEcho < 0.98 && !isJp)
                            {
                                double u = EaseOutCubic(st.MidContourEcho);
                                double echoOp = Math.Sin(Math.PI * st.MidContourEcho) * st.Opacity * 0.72;
                                double expScale = Lerp(1.02, 1.24, u);
                                Color echoC = ev.ArtStyle == "airy_halo" ? th.PrismCyan : ev.ArtStyle == "cinema_pure" ? C(255, 248, 224, 166) : C(255, 244, 156, 170);
                                mainDc.PushTransform(new ScaleTransform(expScale, expScale, g.Cx, g.Cy));
                                Pen echoPen = new Pen(new SolidColorBrush(WithAlpha(echoC, echoOp)), 0.95 * resScale);
                                echoPen.LineJoin = PenLineJoin.Round;
                                mainDc.DrawGeometry(null, echoPen, g.Geom);
                                mainDc.Pop();
                            }

                            if (st.AnamorphicStreakOp > 0.02 && !isJp)
                            {
                                double streakOp = st.AnamorphicStreakOp * st.Opacity * 0.82;
                                // The streak is 1.3 to 2.85 glyph widths long and drawn as a 1.4
                                // px bar through the centre, transparent at both ends and white in
                                // the middle.
                                double streakLen = g.W * (1.30 + 1.55 * st.AnamorphicStreakOp);
                                Color streakC = ev.ArtStyle == "airy_halo" ? th.PrismCyan : C(255, 248, 224, 174);
                                LinearGradientBrush streakBrush = new LinearGradientBrush
                                {
                                    StartPoint = new Point(0, 0),
                                    EndPoint = new Point(1, 0)
                                };
                                streakBrush.GradientStops.Add(new GradientStop(C(0, streakC.R, streakC.G, streakC.B), 0.0));
                                streakBrush.GradientStops.Add(new GradientStop(WithAlpha(streakC, streakOp * 0.85), 0.3));
                                streakBrush.GradientStops.Add(new GradientStop(WithAlpha(Colors.White, streakOp), 0.5));
                                streakBrush.GradientStops.Add(new GradientStop(WithAlpha(streakC, streakOp * 0.85), 0.7));
                                streakBrush.GradientStops.Add(new GradientStop(C(0, streakC.R, streakC.G, streakC.B), 1.0));
                                mainDc.DrawRectangle(streakBrush, null, new Rect(g.Cx - streakLen * 0.5, g.Cy - 0.7 * resScale, streakLen, 1.4 * resScale));
                            }

                            // The rainbow sheen fills the glyph with a horizontal spectrum, then
                            // adds white scan lines clipped to the glyph.
                            if (st.RainbowSheenOp > 0.03 && !isJp)
                            {
                                double op = st.RainbowSheenOp * fillAlpha * 0.72;
                                LinearGradientBrush rb = new LinearGradientBrush();
                                rb.StartPoint = new Point(0, 0);
                                rb.EndPoint = new Point(1, 0);
                                rb.GradientStops.Add(new GradientStop(C(0, 255, 78, 68), 0.0));
                                rb.GradientStops.Add(new GradientStop(WithAlpha(C(255, 255, 92, 66), op * 0.82), 0.18));
                                rb.GradientStops.Add(new GradientStop(WithAlpha(C(255, 255, 212, 78), op * 0.76), 0.36));
                                rb.GradientStops.Add(new GradientStop(WithAlpha(Colors.White, op * 0.94), 0.50));
                                rb.GradientStops.Add(new GradientStop(WithAlpha(C(255, 36, 222, 255), op * 0.86), 0.68));
                                rb.GradientStops.Add(new GradientStop(WithAlpha(C(255, 110, 88, 255), op * 0.78), 0.84));
                                rb.GradientStops.Add(new GradientStop(C(0, 110, 88, 255), 1.0));
                                mainDc.DrawGeometry(rb, null, g.Geom);

                                // The lines are at least 3.2 px apart, or a ninth of the glyph
                                // height if that is larger, and start half a step below the top.
                                // Example: a 45 px glyph at scale 1 gives a spacing of 5 and 9
                                // lines.
                                double lineSp = Math.Max(3.2 * resScale, g.H / 9.0);
                                SolidColorBrush lb = new SolidColorBrush(WithAlpha(Colors.White, op * 0.45));
                                mainDc.PushClip(g.Geom);
                                double ly = g.Y + lineSp * 0.5;
                                while (ly < g.Y + g.H)
                                {
                                    mainDc.DrawRectangle(lb, null, new Rect(g.X - 2.0, ly, g.W + 4.0, 0.9 * resScale));
                                    ly += lineSp;
                                }
                                mainDc.Pop();
                            }

                            if (st.TwinkleGlintOp > 0.04 && !isJp)
                            {
                                double op = Clamp01(st.TwinkleGlintOp) * fillAlpha;
                                // The glint sits up and to the right of the centre, at 34% of the
                                // width and 30% of the height.
                                double px = g.Cx + g.W * 0.34;
                                double py = g.Cy - g.H * 0.30;
                                double pr = (6.8 + 4.4 * Clamp01(st.TwinkleGlintOp)) * resScale;
                                Color starC = th.IsDarkInk
                                    ? LerpColor(th.LitTop, th.LitBot, (g.Index % 3) * 0.45)
                                    : Colors.White;
                                Color flareC = (g.Index % 2 == 0)
                                    ? C(255, 86, 214, 255)
                                    : C(255, 240, 118, 198);
                                Pen flarePen = new Pen(new SolidColorBrush(WithAlpha(flareC, op * 0.62)), 2.2 * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
                                Pen starPen = new Pen(new SolidColorBrush(WithAlpha(starC, op * 0.94)), 0.95 * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
                                // Three rays at 30, 90 and 150 degrees; the vertical middle ray is
                                // 1.15 times the radius and the others 0.88. Each ray is drawn
                                // with a wide coloured pen under a thin star pen.
                                for (int i = 0; i < 3; i++)
                                {
                                    double ang = i * Math.PI / 3.0 + Math.PI / 6.0;
                                    double len = (i == 1 ? pr * 1.15 : pr * 0.88);
                                    Point a = new Point(px - Math.Cos(ang) * len, py - Math.Sin(ang) * len);
                                    Point b = new Point(px + Math.Cos(ang) * len, py + Math.Sin(ang) * len);
                                    mainDc.DrawLine(flarePen, a, b);
                                    mainDc.DrawLine(starPen, a, b);
                                }
                                mainDc.DrawEllipse(new SolidColorBrush(WithAlpha(Colors.White, op * 0.92)), null, new Point(px, py), 1.8 * resScale, 1.8 * resScale);
                            }

                            // Cinema inner sheen needs a sheen boost and a hit. Its strength is
                            // KaraHit times the boost times the reduced fill alpha, times 0.42 for
                            // Japanese and 0.78 otherwise, and it is skipped below 0.02.
                            if (isCinema && st.InnerSheenBoost > 0.05 && st.KaraHit > 0.04)
                            {
                                double sheen = st.KaraHit * st.InnerSheenBoost * fillAlpha * (isJp ? 0.42 : 0.78);
                                if (sheen > 0.02)
                                {
                                    LinearGradientBrush sb = new LinearGradientBrush();
                                    if (ev.ArtStyle == "airy_halo")
                                    {
                                        sb.StartPoint = new Point(0, 0);
                                        sb.EndPoint = new Point(1, 0.22);
                                        Color outerC = LerpColor(th.StrokeColor, th.PrismCyan, 0.38);
                                        sb.GradientStops.Add(new GradientStop(C(0, outerC.R, outerC.G, outerC.B), 0.0));
                                        sb.GradientStops.Add(new GradientStop(WithAlpha(outerC, sheen * 0.56), 0.42));
                                        sb.GradientStops.Add(new GradientStop(WithAlpha(Colors.White, sheen * 0.92), 0.52));
                                        sb.GradientStops.Add(new GradientStop(WithAlpha(th.PrismMagenta, sheen * 0.42), 0.62));
                                        sb.GradientStops.Add(new GradientStop(C(0, outerC.R, outerC.G, outerC.B), 1.0));
                                        mainDc.DrawGeometry(sb, null, g.Geom);

                                        // airy_halo adds a horizontal hairline glint across the
                                        // glyph centre, except for weak hits and for the
                                        // twinkle_celesta rhythm style.
                                        if (!isJp && st.KaraHit > 0.16 && ev.RhythmStyle != "twinkle_celesta")
                                        {
                                            double glintOp = st.KaraHit * fillAlpha * 0.74;
                                            LinearGradientBrush hg = new LinearGradientBrush();
                                            hg.StartPoint = new Point(0, 0);
                                            hg.EndPoint = new Point(1, 0);
                                            hg.GradientStops.Add(new GradientStop(C(0, th.PrismCyan.R, th.PrismCyan.G, th.PrismCyan.B), 0.0));
                                            hg.GradientStops.Add(new GradientStop(WithAlpha(th.PrismCyan, glintOp * 0.85), 0.28));
                                            hg.GradientStops.Add(new GradientStop(WithAlpha(Colors.White, glintOp), 0.50));
                                            hg.GradientStops.Add(new GradientStop(WithAlpha(th.StrokeColor, glintOp * 0.8), 0.72));
                                            hg.GradientStops.Add(new GradientStop(C(0, th.StrokeColor.R, th.StrokeColor.G, th.StrokeColor.B), 1.0));
                                            mainDc.DrawRectangle(hg, null, new Rect(g.X - 6.0 * resScale, g.Cy - 0.65 * resScale, g.W + 12.0 * resScale, 1.3 * resScale));
                                        }
                                    }
                                    else if (ev.ArtStyle == "cinema_pure")
                                    {
                                        sb.StartPoint = new Point(0, 0);
                                        sb.EndPoint = new Point(1, 0.72);
                                        Color warmC = th.IsDarkInk ? C(255, 212, 168, 86) : C(255, 255, 224, 154);
                                        sb.GradientStops.Add(new GradientStop(C(0, warmC.R, warmC.G, warmC.B), 0.0));
                                        sb.GradientStops.Add(new GradientStop(WithAlpha(warmC, sheen * 0.76), 0.44));
                                        sb.GradientStops.Add(new GradientStop(WithAlpha(Colors.White, sheen * 0.90), 0.52));
                                        sb.GradientStops.Add(new GradientStop(WithAlpha(warmC, sheen * 0.52), 0.62));
                                        sb.GradientStops.Add(new GradientStop(C(0, warmC.R, warmC.G, warmC.B), 1.0));
                                        mainDc.DrawGeometry(sb, null, g.Geom);
                                    }
                                    else
                                    {
                                        sb.StartPoint = new Point(0, 0);
                                        sb.EndPoint = new Point(0.25, 1);
                                        Color rosC = C(255, 244, 146, 162);
                                        sb.GradientStops.Add(new GradientStop(C(0, rosC.R, rosC.G, rosC.B), 0.0));
                                        sb.GradientStops.Add(new GradientStop(WithAlpha(rosC, sheen * 0.72), 0.52));
                                        sb.GradientStops.Add(new GradientStop(C(0, rosC.R, rosC.G, rosC.B), 1.0));
                                        mainDc.DrawGeometry(sb, null, g.Geom);
                                    }
                                }
                            }

                            // Cinema glint sweep: as GlintPos goes from 0 to 1, the highlight
                            // crosses from 80 px before the line to 80 px after it. Glyphs within
                            // 95 px get a gradient that falls with the square of the distance.
                            // Example: 47.5 px away at scale 1 gives 0.25*0.46 = 0.115 times the
                            // fill alpha.
                            if (isCinema && st.InnerSheenBoost > 0.05 && !isJp && st.GlintPos >= 0.0 && st.GlintPos <= 1.0 && !line.IsVertical)
                            {
                                double gx = Lerp(line.StartX - 80.0 * resScale, line.StartX + line.TotalWidth + 80.0 * resScale, st.GlintPos);
                                double dist = Math.Abs(g.Cx - gx);
                                if (dist < 95.0 * resScale)
                                {
                                    double gop = Math.Pow(1.0 - dist / (95.0 * resScale), 2.0) * 0.46 * fillAlpha;
                                    Color glintC = ev.ArtStyle == "airy_halo" ? th.PrismCyan : ev.ArtStyle == "cinema_pure" ? (th.IsDarkInk ? C(255, 212, 168, 86) : C(255, 255, 232, 174)) : C(255, 248, 168, 178);
                                    LinearGradientBrush glb = new LinearGradientBrush();
                                    glb.StartPoint = new Point(0, 0);
                                    glb.EndPoint = new Point(1, 0.42);
                                    glb.GradientStops.Add(new GradientStop(C(0, glintC.R, glintC.G, glintC.B), 0.0));
                                    glb.GradientStops.Add(new GradientStop(WithAlpha(glintC, gop), 0.5));
                                    glb.GradientStops.Add(new GradientStop(C(0, glintC.R, glintC.G, glintC.B), 1.0));
                                    mainDc.DrawGeometry(glb, null, g.Geom);
                                }
                            }

                            // The non-cinema version reaches further (100 px past each end, a 115
                            // px radius), uses exponent 1.8 and a strength of 0.7 of Opacity
                            // rather than the reduced fill alpha.
                            if (!isCinema && !isJp && st.GlintPos >= 0.0 && st.GlintPos <= 1.0 && !line.IsVertical)
                            {
                                double gx = Lerp(line.StartX - 100.0 * resScale, line.StartX + line.TotalWidth + 100.0 * resScale, st.GlintPos);
                                double dist = Math.Abs(g.Cx - gx);
                                if (dist < 115.0 * resScale)
                                {
                                    double gop = Math.Pow(1.0 - dist / (115.0 * resScale), 1.8) * 0.7 * st.Opacity;
                                    LinearGradientBrush glb = new LinearGradientBrush();
                                    glb.StartPoint = new Point(0, 0);
                                    glb.EndPoint = new Point(1, 0.45);
                                    glb.GradientStops.Add(new GradientStop(C(0, 255, 255, 255), 0.0));
                                    glb.GradientStops.Add(new GradientStop(WithAlpha(th.PeakColor, gop), 0.5));
                                    glb.GradientStops.Add(new GradientStop(C(0, 255, 255, 255), 1.0));
                                    mainDc.DrawGeometry(glb, null, g.Geom);
                                }
                            }
                        }
                    });
                    // Pops the glyph transform first and then the clip, if one was pushed, the
                    // reverse of the push order.
                    mainDc.Pop();
                    if (applyClip) mainDc.Pop();

                    // Hit sparkle: above KaraHit 0.52 a particle appears at the glyph's upper
                    // right and grows as the hit approaches 1 (dotU 0 to 1), turning 140 per unit
                    // of localT. Skipped for cinema styles, Japanese text and the credit_badge
                    // anchor.
                    if (!isCinema && !isJp && st.KaraHit > 0.52 && ev.Anchor != "credit_badge")
                    {
                        double dotU = (st.KaraHit - 0.52) / 0.48;
                        int shape = ev.ArtStyle == "pop_sticker" ? 4 : 0;
                        double dx = g.Cx + st.Dx + g.W * 0.25, dy = g.Y + st.Dy + 2.0 * resScale;
                        DrawParticle(bloomDc, dx, dy, 11.0 * resScale * dotU, localT * 140.0 + g.Index * 25.0, shape, WithAlpha(th.BloomWide, dotU * st.Opacity));
                        DrawParticle(mainDc, dx, dy, 7.6 * resScale * dotU, localT * 140.0 + g.Index * 25.0, shape, WithAlpha(th.PeakColor, dotU * st.Opacity));
                    }
                }
                finally
                {
                    // Restores the stored geometry so the morph or alternate shape lasts only for
                    // this frame's draw.
                    g.Geom = currentGeom;
                }
            }

            // Post-Effects
            if (transitionClipped)
            {
                // Pops the transition clip pushed before the glyph loop. This comes after every
                // glyph draw, so all glyphs were clipped, and before the edge line, so the edge
                // itself is not clipped.
                mainDc.Pop();
                if (bloomDc != null) bloomDc.Pop();
                if (wipeEdgeX >= 0.0 && wipeEdgeAlpha > 0.02)
                {
                    // The wipe edge is a vertical 1.5 px line, 18% taller than the line, white in
                    // the middle and fading out at the top and bottom.
                    double edgeH = line.LineHeight * 1.18;
                    double edgeTop = line.CenterY - edgeH * 0.5;
                    Color edgeC = ev.ArtStyle == "airy_halo" ? th.PrismCyan : C(255, 248, 232, 198);
                    LinearGradientBrush edgeBrush = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(0, 1) };
                    edgeBrush.GradientStops.Add(new GradientStop(C(0, edgeC.R, edgeC.G, edgeC.B), 0.0));
                    edgeBrush.GradientStops.Add(new GradientStop(WithAlpha(Colors.White, wipeEdgeAlpha), 0.5));
                    edgeBrush.GradientStops.Add(new GradientStop(C(0, edgeC.R, edgeC.G, edgeC.B), 1.0));
                    mainDc.DrawRectangle(edgeBrush, null, new Rect(wipeEdgeX - 0.75 * resScale, edgeTop, 1.5 * resScale, edgeH));
                }
            }

            // Per-cue post effects, drawn over the glyphs; the lists are empty unless a cue preset
            // ran, in which case this loop does nothing.
            for (int i = 0; i < globalCueStarts.Count; i++)
            {
                // The wipe block is drawn only while it is visible and wider than 2 px, skewed by
                // -12 degrees about its centre.
                if (isBlockWipeKnockout && wipeAlphas[i] > 0.01 && wipeRights[i] - wipeLefts[i] > 2.0)
                {
                    double sw = wipeLefts[i]; double ex = wipeRights[i]; double oa = wipeAlphas[i];
                    double h = line.LineHeight * 1.08;
                    double cy = line.CenterY - h * 0.5;
                    Rect r = new Rect(sw, cy, ex - sw, h);
                    SkewTransform sk = new SkewTransform(-12.0, 0.0, (sw + ex) * 0.5, line.CenterY);
                    bloomDc.PushTransform(sk);
                    bloomDc.DrawRectangle(new SolidColorBrush(WithAlpha(th.BloomWide, oa * 0.80)), null, r);
                    bloomDc.Pop();
                    mainDc.PushTransform(sk);
                    mainDc.DrawRectangle(new SolidColorBrush(WithAlpha(th.KeywordColor, oa * 0.94)), new Pen(new SolidColorBrush(WithAlpha(th.PeakColor, oa)), 1.6 * resScale), r);
                    mainDc.Pop();
                }
                // Laser: the beam length grows with laserBeams. One line is drawn at the top of
                // the split and a second at the bottom once the split is more than 2 px open.
                if (isHorizonLaserSplit && laserAlphas[i] > 0.01)
                {
                    double sx = globalCueStarts[i];
                    double lw = (globalCueEnds[i] - sx) * laserBeams[i];
                    double vc = laserSweeps[i]; double ih = laserAlphas[i];
                    if (lw > 2.0)
                    {
                        double cyT = line.CenterY - vc;
                        double cyB = line.CenterY + vc;
                        SolidColorBrush bB = new SolidColorBrush(WithAlpha(th.BloomWide, ih * 0.92));
                        SolidColorBrush aC = new SolidColorBrush(WithAlpha(th.PeakColor, ih));
                        bloomDc.DrawRectangle(bB, null, new Rect(sx, cyT - 3.0 * resScale, lw, 6.0 * resScale));
                        mainDc.DrawRectangle(aC, null, new Rect(sx, cyT - 1.1 * resScale, lw, 2.2 * resScale));
                        if (vc > 2.0)
                        {
                            bloomDc.DrawRectangle(bB, null, new Rect(sx, cyB - 3.0 * resScale, lw, 6.0 * resScale));
                            mainDc.DrawRectangle(aC, null, new Rect(sx, cyB - 1.1 * resScale, lw, 2.2 * resScale));
                        }
                    }
                }
                // Curtain bar: a 3.6 px bar at the sweep position over a 9 px bloom bar that is 4
                // px taller at each end.
                if (isCurtainBarSweep && curtainAlphas[i] > 0.01)
                {
                    double barX = curtainXs[i]; double barA = curtainAlphas[i];
                    double h = line.LineHeight * 1.12; double cy = line.CenterY - h * 0.5;
                    SolidColorBrush bWB = new SolidColorBrush(WithAlpha(th.BloomWide, barA * 0.95));
                    SolidColorBrush aC = new SolidColorBrush(WithAlpha(th.PeakColor, barA));
                    bloomDc.DrawRectangle(bWB, null, new Rect(barX - 4.5 * resScale, cy - 4.0 * resScale, 9.0 * resScale, h + 8.0 * resScale));
                    mainDc.DrawRectangle(aC, null, new Rect(barX - 1.8 * resScale, cy, 3.6 * resScale, h));
                }
            }

            // The cursor is drawn only for typewriter lines with at least one drawn glyph, and it
            // fades out over FadeOut, at least 0.16.
            if (isTypewriterCursorSnap && foundCursor)
            {
                double fadeC = SmoothStep(0.0, Math.Max(0.16, ev.FadeOut), remT);
                // Blink: while sin(16.5*t) is above -0.15 the cursor is fully on, otherwise at
                // 15%, giving a period of about 0.38 with roughly 55% on-time.
                double cpTick = Math.Sin(localT * 16.5) > -0.15 ? 1.0 : 0.15;
                double finalCa = fadeC * cpTick;
                double cW = (isJp ? 3.2 : 5.2) * resScale;
                bloomDc.DrawRectangle(new SolidColorBrush(WithAlpha(th.BloomWide, finalCa * 0.85)), null, new Rect(cursorX - 2.0 * resScale, cursorTop - 2.0 * resScale, cW + 4.0 * resScale, cursorHeight + 4.0 * resScale));
                mainDc.DrawRectangle(new SolidColorBrush(WithAlpha(th.KeywordColor, finalCa)), null, new Rect(cursorX, cursorTop, cW, cursorHeight));
            }
        }
    }
}
