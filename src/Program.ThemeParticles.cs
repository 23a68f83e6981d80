/*
 * Draws the per-frame particle and ornament effects for one subtitle event into three drawing
 * layers: a back effects layer, a front effects layer and a bloom layer. The effect is chosen by
 * the event's ParticleTheme string. RenderThemeParticles normalises and aliases that name first.
 * For the sennagi, exs and bsusvier families it then emits short sparks from each glyph's stroke
 * samples as the karaoke timing reaches them, plus a farewell burst near the event's end. Unless
 * the envelope opacity is nearly zero, it then draws an ambient layer chosen by the name's prefix
 * and exact value. Every position and opacity is computed from the event, the particle index and
 * the time arguments, with no state kept between calls, so repeated calls with the same inputs
 * place particles identically.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows;
using System.Web.Script.Serialization;

namespace GalgameDorvolin {
    internal partial class Program {
        /// <summary>
        /// fxBackDc and fxFrontDc receive the main particles, usually split by index so that about
        /// one particle in three sits in front. bloomDc receives wider or brighter duplicates of
        /// selected shapes. localT is the time into the event, dur its length and remT the time
        /// still left, all on the same clock as the cue start times. envOp scales only the ambient
        /// layer, not the glyph sparks. resScale multiplies every offset, radius and pen width.
        /// </summary>
        private static void RenderThemeParticles(DrawingContext fxBackDc, DrawingContext fxFrontDc, DrawingContext bloomDc,
        CompiledEvent ev, double resScale, double localT, double dur, double remT, double envOp) {
    // A null theme becomes "none". Trimming and lower-casing let every later comparison use exact
    // lower-case literals, so a theme written with stray spaces or capitals still matches.
    string th = (ev.ParticleTheme ?? "none").Trim().ToLowerInvariant();
    // Stops before anything is drawn when the theme is off, when there is no ZhLine (many branches
    // below read its glyphs or its centre), or when the density is at or below 0.01.
    if (th == "none" || string.IsNullOrEmpty(th) || ev.ZhLine == null || ev.ParticleDensity <= 0.01) return;

    ThemePalette pal = ev.Theme;
    // The density was only checked against 0.01 above, so it is clamped here to 0.3..1.6 before it
    // scales any count. A density of 0.1 still yields round(24 * 0.3) = 7 sennagi embers, and a
    // density of 5 yields round(24 * 1.6) = 38.
    double density = Math.Max(0.3, Math.Min(1.6, ev.ParticleDensity));
    // cx, cy, cw and chh form the ambient emission box. It is the event bounds widened by 48 on
    // each side and extended 30 above and 32 below, all times resScale. At resScale 1, bounds
    // starting at 100 and 400 wide become cx = 52 and cw = 496.
    double cx = ev.Bounds.Left - 48 * resScale, cw = ev.Bounds.Width + 96 * resScale;
    double cy = ev.Bounds.Top - 30 * resScale, chh = ev.Bounds.Height + 62 * resScale;

    // The seed depends only on the event index. Each line therefore gets its own fixed scatter
    // offsets that stay identical from frame to frame; index 2 gives 2 * 97 + 13 = 207.
    int seed = ev.Idx * 97 + 13;
    // Older theme names are rewritten to their current names. Only one rewrite can apply, because
    // the checks form a single else-if chain. Every target name begins with one of the three
    // prefixes tested next, so aliased themes also get the per-glyph sparks.
    if (th == "crimson_ember_ash") th = "sennagi_shrine_embers";
    else if (th == "crimson_ember_katana") th = "sennagi_katana_slash";
    else if (th == "crimson_sakura_mist") th = "sennagi_sakura_climax";
    else if (th == "golden_rune_motes" || th == "exs_arcane_sparks") th = "exs_crimson_crystal";
    else if (th == "golden_rune_climax" || th == "exs_climax_ribbon") th = "exs_twin_clash_finale";
    else if (th == "prism_sky_bokeh" || th == "bsusvier_prism_stardust") th = "bsusvier_prism_shards";
    else if (th == "bsusvier_sakura_prism") th = "bsusvier_sakura_light";
    else if (th == "prism_sky_meteor" || th == "bsusvier_meteor_climax") th = "bsusvier_rune_resonance";
    // These flags decide both the spark style in the per-glyph loop and which ambient branch runs
    // later. A name with one of these prefixes but no specific match below still gets that
    // family's default colours and shapes.
    bool isSennagi = th.StartsWith("sennagi_");
    bool isExs = th.StartsWith("exs_");
    bool isBsusvier = th.StartsWith("bsusvier_");

    // Per-glyph sparks exist only for these three families. They never read envOp; they fade
    // through their own life curve and through remT instead.
    if (isSennagi || isExs || isBsusvier) {
        // These lines turn the karaoke start and end fractions into times on the event clock.
        // Glyphs without a cue are placed between these two times by their NormU position.
        double startSp = dur * ev.KaraStartFrac;
        double endSp = dur * ev.KaraEndFrac;
        // This is the length of the farewell window before the end. It is never shorter than 0.56
        // and otherwise equals 2.1 times FadeOut, so a FadeOut of 0.4 gives 0.84.
        double emitWindow = Math.Max(0.56, ev.FadeOut * 2.1);

        foreach (GlyphInfo gi in ev.ZhLine.Glyphs) {
            // Spaces and glyphs with no stroke samples emit nothing, because sparks start from the
            // sample positions.
            if (gi.IsSpace || gi.StrokeSamples == null || gi.StrokeSamples.Count == 0) continue;
            // A cued glyph activates after its cue starts, offset by its place within the cue
            // across at most 0.72 or 78% of the cue length. For example, CueStart 1.0, CueCharU
            // 0.5 and CueDur 0.6 give 1.0 + 0.5 * min(0.72, 0.468) = 1.234. Uncued glyphs
            // interpolate across the karaoke window instead.
            double activateTime = gi.HasCue ? gi.CueStart + gi.CueCharU * Math.Min(0.72, gi.CueDur * 0.78) : Lerp(startSp, endSp, gi.NormU);
            // At most round(6 * density) samples per glyph are used, taken from the front of the
            // list, and never more than the glyph has. Density 1 gives 6, the 0.3 floor gives 2
            // and the 1.6 ceiling gives 10.
            int sampleCount = Math.Min(gi.StrokeSamples.Count, (int)Math.Round(6 * density));

            for (int sIdx = 0; sIdx < sampleCount; sIdx++) {
                StrokeSample s = gi.StrokeSamples[sIdx];
                // Each sample starts later by its own Delay, compressed to 55%. Sparks along a
                // stroke therefore leave in sequence rather than all at once.
                double sampleActTime = activateTime + s.Delay * 0.55;
                // Lifetimes cycle through 1.05, 1.37 and 1.69 by sample index, so neighbouring
                // sparks do not vanish at the same moment.
                double sparkLife = 1.05 + (sIdx % 3) * 0.32;
                double lt = localT - sampleActTime;
                // Outside its life window a sample draws no regular spark. The loop still
                // continues, because the farewell burst below is checked for every sample whether
                // or not its spark is alive.
                if (lt >= 0 && lt <= sparkLife) {
                    double sp = lt / sparkLife;
                    double ease = EaseOutCubic(sp);
                    // lifeOp rises over the first 14% of the spark's life and falls from 52% to
                    // the end. The last factor also pulls it down over the final 0.16 of the
                    // event, so sparks that are still alive then fade rather than stopping
                    // abruptly.
                    double lifeOp = SmoothStep(0, 0.14, sp) * (1 - SmoothStep(0.52, 1.0, sp)) * SmoothStep(0, 0.16, remT);
                    // These are two wobble terms with different frequencies and per-glyph,
                    // per-sample phases. Only the sennagi path uses them, scaled by sp so the
                    // wobble grows as the spark travels. The exs path builds its own bob, and
                    // bsusvier streaks have none.
                    double sinF1 = Math.Sin(sp * Math.PI * 2.1 + gi.Index * 1.3 + sIdx * 2.7) * 14 * resScale;
                    double cosF1 = Math.Cos(sp * Math.PI * 1.7 + sIdx * 1.9) * 8 * resScale;

                    double exTx = 0, exTy = 0, glowW = 0, glowH = 0;
                    // Sennagi sparks drift right and upward; negative y is up in WPF coordinates.
                    // The sp^0.85 term makes the rise quicker early on than a linear one. At
                    // resScale 1, sample 0 ends its life 28 right and 48 up from its stroke point,
                    // before wobble.
                    if (isSennagi) {
                        exTx = (28 + (sIdx % 4) * 18) * resScale * ease + sinF1 * sp;
                        exTy = -(48 + (sIdx % 3) * 26) * resScale * Math.Pow(sp, 0.85) + cosF1 * 0.5 * sp;
                        glowW = 42 * resScale; glowH = -65 * resScale;
                    } else if (isExs) {
                        // Exs sparks spread out radially. driftF steps by 2.39996 radians, about
                        // 137.5 degrees, per sample, so successive samples head in well-separated
                        // directions. The vertical component is squashed to 72%, and a small sine
                        // bob of up to 4 is added.
                        double driftF = gi.Index * 1.37 + sIdx * 2.39996;
                        double driftR = (10 + (sIdx % 4) * 9) * resScale * ease;
                        exTx = Math.Cos(driftF) * driftR;
                        exTy = Math.Sin(driftF) * driftR * 0.72 + Math.Sin(sp * Math.PI * 2 + sIdx) * 4 * resScale;
                        glowW = Math.Cos(driftF) * 16 * resScale; glowH = Math.Sin(driftF) * 12 * resScale;
                    } else {
                        // Bsusvier sparks streak to the right by 62, 90, 118 or 146 according to
                        // sIdx % 4. They spread vertically by -5, 0 or +5 according to sIdx % 3.
                        exTx = (62 + (sIdx % 4) * 28) * resScale * EaseOutQuart(sp);
                        exTy = ((sIdx % 3) - 1) * 5 * resScale * ease;
                        glowW = 95 * resScale; glowH = 0;
                    }
                    // The final spark position is the stroke sample's own point plus the family
                    // displacement. Sparks therefore always start on the glyph outline.
                    double sx = s.Tx + exTx, sy = s.Ty + exTy;
                    // Samples 0, 3, 6 and so on go to the front layer and the rest to the back,
                    // giving depth. Many of the ambient loops below reuse the same one-in-three
                    // rule.
                    DrawingContext particleDc = (sIdx % 3 == 0) ? fxFrontDc : fxBackDc;
                    // Sennagi sub-themes differ only in colours and sizes. moon_wisps uses a white
                    // core with cool blue tints, star_embers uses golden tints, and any other
                    // sennagi theme uses warm orange-red. Even and odd samples alternate between
                    // the two tints.
                    if (isSennagi) {
                        if (th == "sennagi_moon_wisps") DrawCurvedEmberSpark(particleDc, bloomDc, sx, sy, glowW, glowH, (1.5 + (sIdx % 3) * 0.65) * resScale, Colors.White, (sIdx % 2 == 0) ? C(255, 118, 224, 255) : C(255, 178, 212, 255), lifeOp * 0.88, resScale);
                        else if (th == "sennagi_star_embers") DrawCurvedEmberSpark(particleDc, bloomDc, sx, sy, glowW, glowH, (1.6 + (sIdx % 3) * 0.75) * resScale, C(255, 255, 250, 224), (sIdx % 2 == 0) ? C(255, 255, 198, 92) : C(255, 255, 142, 68), lifeOp * 0.92, resScale);
                        else DrawCurvedEmberSpark(particleDc, bloomDc, sx, sy, glowW, glowH, (1.6 + (sIdx % 3) * 0.72) * resScale, C(255, 255, 244, 212), (sIdx % 2 == 0) ? C(255, 252, 102, 62) : C(255, 255, 174, 88), lifeOp * 0.9, resScale);
                    } else if (isExs) {
                        // azure_motes draws flares only. Other exs themes draw spinning
                        // micro-crystals on even samples and warm flares on odd ones. Every colour
                        // here switches to a darker variant when pal.IsDarkInk is set.
                        if (th == "exs_azure_motes") DrawAnamorphicFlare(particleDc, sx, sy, 3.6 * resScale, 8.5 * resScale, pal.IsDarkInk ? C(255, 42, 134, 214) : C(255, 124, 208, 255), lifeOp * 0.88, resScale);
                        else if (sIdx % 2 == 0) {
                            // The rotation argument grows with localT at 48 per unit plus a
                            // per-sample offset. The next argument pulses between 0.42 and 1.0
                            // through the absolute cosine.
                            DrawMicroCrystal(particleDc, sx, sy, (3.2 + (sIdx % 3) * 1.1) * resScale, localT * 48 + sIdx * 42, 0.42 + 0.58 * Math.Abs(Math.Cos(localT * 3.8 + sIdx * 1.4)), pal.IsDarkInk ? C(255, 186, 36, 62) : C(255, 242, 88, 112), pal.IsDarkInk ? C(255, 246, 172, 184) : C(255, 255, 232, 224), lifeOp * 0.88);
                        } else {
                            DrawAnamorphicFlare(particleDc, sx, sy, 3.8 * resScale, 9.5 * resScale, pal.IsDarkInk ? C(255, 176, 124, 38) : C(255, 252, 222, 146), lifeOp * 0.86, resScale);
                        }
                    } else {
                        // Petal colours are used for the sakura_light theme, or whenever the
                        // event's ThemeName is airy_sakura_rose, whatever the particle theme is.
                        bool petals = (th == "bsusvier_sakura_light" || ev.ThemeName == "airy_sakura_rose");
                        Color col = petals ? ((sIdx % 2 == 0) ? C(255, 224, 82, 128) : C(255, 252, 146, 184)) : ((sIdx % 2 == 0) ? C(255, 32, 148, 236) : C(255, 42, 198, 244));
                        // Without petals, even samples become a short dash trailing left of the
                        // spark, with a white dot at its head. Odd samples, and every sample in
                        // petal mode, become micro-crystals instead.
                        if (!petals && sIdx % 2 == 0) {
                            double dashLen = (18 + (sIdx % 3) * 12) * resScale;
                            // The gradient uses absolute coordinates, running from a fully
                            // transparent copy of the colour at the tail to the faded colour at
                            // the head, so the dash fades out behind the spark. dashLen is 18, 30
                            // or 42 according to sIdx % 3.
                            var tg = new LinearGradientBrush(C(0, col.R, col.G, col.B), WithAlpha(col, lifeOp * 0.88), new Point(sx - dashLen, sy), new Point(sx, sy)) { MappingMode = BrushMappingMode.Absolute };
                            particleDc.DrawLine(new Pen(tg, 1.35 * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, new Point(sx - dashLen, sy), new Point(sx, sy));
                            DrawOpticalBokeh(particleDc, sx, sy, 1.6 * resScale, Colors.White, lifeOp * 0.9);
                        } else {
                            DrawMicroCrystal(particleDc, sx, sy, (3.0 + (sIdx % 2) * 1.2) * resScale, localT * 48 + sIdx * 35, 0.45 + 0.55 * Math.Abs(Math.Cos(localT * 3.6 + sIdx * 1.3)), col, Colors.White, lifeOp * 0.88);
                        }
                    }
                }

                // This is the farewell burst. Once remT enters the emit window, the first four
                // samples of each glyph fling one more particle out from their stroke point on the
                // front layer, whether or not their regular spark is still alive.
                if (remT <= emitWindow && sIdx < 4) {
                    // deathLag is the burst's own progress. It is delayed per sample by Delay *
                    // 0.35 and stretched over the window minus 0.10, with at least 0.28. For
                    // example, emitWindow 0.84, remT 0.4 and Delay 0.2 give (0.84 - 0.4 - 0.07) /
                    // 0.74 = 0.5.
                    double deathLag = Clamp01((emitWindow - remT - s.Delay * 0.35) / Math.Max(0.28, emitWindow - 0.10));
                    // The open bounds skip the burst at its very start and very end, where its
                    // opacity curve is near zero anyway.
                    if (deathLag > 0.01 && deathLag < 0.99) {
                        double dt = EaseOutCubic(deathLag);
                        double dOp = SmoothStep(0, 0.16, deathLag) * (1 - SmoothStep(0.55, 1, deathLag));
                        // Each family repeats its own motion idea. Sennagi moves up and right. Exs
                        // moves outward along an angle fixed per glyph and sample. Bsusvier slides
                        // right as a dash in the palette's StrokeColor that shrinks to 60% of 24
                        // as dt reaches 1.
                        if (isSennagi) {
                            double dx = s.Tx + (32 + (sIdx % 3) * 22) * resScale * dt;
                            double dy = s.Ty - (34 + (sIdx % 3) * 18) * resScale * dt;
                            Color col = (th == "sennagi_moon_wisps") ? C(255, 124, 222, 255) : C(255, 252, 122, 74);
                            DrawCurvedEmberSpark(fxFrontDc, bloomDc, dx, dy, 35 * resScale, -42 * resScale, (1.4 + (sIdx % 2) * 0.55) * resScale, Colors.White, col, dOp * 0.84, resScale);
                        } else if (isExs) {
                            double df = gi.Index * 1.7 + sIdx * 2.1;
                            double dx = s.Tx + Math.Cos(df) * 32 * resScale * dt;
                            double dy = s.Ty + Math.Sin(df) * 22 * resScale * dt;
                            Color col = pal.IsDarkInk ? C(255, 186, 42, 66) : C(255, 248, 212, 146);
                            DrawMicroCrystal(fxFrontDc, dx, dy, 3.2 * resScale, localT * 75 + sIdx * 40, 0.65, col, Colors.White, dOp * 0.84);
                        } else {
                            double dx = s.Tx + (52 + (sIdx % 3) * 24) * resScale * dt;
                            double dy = s.Ty;
                            double dashLen = 24 * resScale * (1 - dt * 0.4);
                            var tg = new LinearGradientBrush(C(0, pal.StrokeColor.R, pal.StrokeColor.G, pal.StrokeColor.B), WithAlpha(pal.StrokeColor, dOp * 0.86), new Point(dx - dashLen, dy), new Point(dx, dy)) { MappingMode = BrushMappingMode.Absolute };
                            fxFrontDc.DrawLine(new Pen(tg, 1.3 * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, new Point(dx - dashLen, dy), new Point(dx, dy));
                        }
                    }
                }
            }
        }
    }

    // The glyph sparks have already been drawn at this point. The ambient effects below take their
    // opacity from envOp, so this single check skips all of them when it is nearly zero.
    if (envOp < 0.015) return;
    if (isSennagi) {
        // The number of ambient sennagi embers scales with the clamped density, giving 24 at
        // density 1.
        int embers = (int)Math.Round(24 * density);
        for (int i = 0; i < embers; i++) {
            // hu and hv are fixed per-particle scatter values. Multiplying the index by a constant
            // fraction and keeping the fractional part spreads particles evenly over 0..1, and the
            // seed term shifts the pattern for each event. hu picks the horizontal slot and hv the
            // phase.
            double hu = (i * 0.6180339887 + seed * 0.137) % 1.0;
            double hv = (i * 0.3819660113 + seed * 0.293) % 1.0;
            double cycle = 2.2 + (i % 4) * 0.55;
            // t is the particle's place in its own repeating cycle, running from 0 to just under
            // 1. hv * cycle offsets each start so the particles do not launch together. For i = 1
            // (cycle 2.75), hv = 0.5 and localT = 1.0: (1.0 + 1.375) % 2.75 / 2.75 = 0.864.
            double t = (localT + hv * cycle) % cycle / cycle;
            double sway = Math.Sin(localT * (1.2 + (i % 3) * 0.38) + i * 2.1) * 22 * resScale + t * 26 * resScale;
            double px = cx + hu * cw + sway;
            // Embers start 16 below the box bottom and rise chh + 64 over one cycle, ending 48
            // above the box top. They therefore appear and disappear outside the text area.
            double py = cy + chh + 16 * resScale - t * (chh + 64 * resScale);
            double flicker = 0.55 + 0.45 * Math.Sin(localT * (3.6 + (i % 3) * 1.0) + i * 1.7);
            // sin(pi * t) is zero at both ends of the cycle, which hides the jump when t wraps
            // back to 0. Since flicker spans 0.1..1.0, the peak opacity stays between 0.538 and
            // 0.88 of envOp.
            double op = Math.Sin(Math.PI * t) * envOp * (0.5 + 0.38 * flicker);
            var particleDc = (i % 3 == 0) ? fxFrontDc : fxBackDc;
            // moon_wisps replaces the whole ember mix: every fourth particle is a soft back-layer
            // bokeh and the rest are curved sparks. Other sennagi themes branch on i % 5: 4 gives
            // ash flakes, 0 a glow bokeh, and 1 to 3 embers.
            if (th == "sennagi_moon_wisps") {
                Color wisp = (i % 2 == 0) ? C(255, 108, 218, 255) : C(255, 198, 234, 255);
                if (i % 4 == 0) DrawOpticalBokeh(fxBackDc, px, py, (6.5 + (i % 3) * 3) * resScale, wisp, op * 0.45, true);
                else DrawCurvedEmberSpark(particleDc, bloomDc, px, py, 26 * resScale, -48 * resScale, (1.8 + (i % 3) * 0.8) * resScale, Colors.White, wisp, op * 0.88, resScale);
            } else if (i % 5 == 4) {
                Color ash = C(255, 228, 126, 118);
                double ashR = (2.6 + (i % 3) * 1.0) * resScale;
                // The rotation is pushed around the particle's own centre, so the flattened
                // ellipse spins in place. The Pop straight after the draw is required; otherwise
                // the rotation would carry over to every later draw on this context.
                particleDc.PushTransform(new RotateTransform(localT * 42 + i * 47, px, py));
                particleDc.DrawEllipse(new SolidColorBrush(WithAlpha(ash, op * 0.65)), null, new Point(px, py), ashR * 1.55, ashR * 0.48);
                particleDc.Pop();
            } else if (i % 5 == 0) {
                // star_embers shifts the glows and embers to gold. Any other sennagi theme keeps
                // orange-red.
                Color glow = th == "sennagi_star_embers" ? C(255, 255, 206, 118) : C(255, 246, 128, 92);
                DrawOpticalBokeh(fxBackDc, px, py, (8 + (i % 3) * 4) * resScale, glow, op * 0.34);
            } else {
                Color ember = th == "sennagi_star_embers" ? ((i % 2 == 0) ? C(255, 255, 206, 98) : C(255, 255, 154, 72)) : ((i % 2 == 0) ? C(255, 248, 96, 58) : C(255, 255, 186, 102));
                DrawCurvedEmberSpark(particleDc, bloomDc, px, py, 28 * resScale, -58 * resScale, (1.9 + (i % 3) * 0.9) * resScale, C(255, 255, 248, 220), ember, op * 0.9, resScale);
            }
        }
        // The katana slash adds two sweeps across the line. They are timed at the first two
        // Chinese cue starts, or at 0 and 45% of dur when there are fewer than two cues.
        if (th == "sennagi_katana_slash") {
            double[] cutStarts = (ev.ZhCues == null || ev.ZhCues.Count < 2) ? new double[] { 0, dur * 0.45 } : new double[] { ev.ZhCues[0].LocalStart, ev.ZhCues[1].LocalStart };
            for (int ci = 0; ci < cutStarts.Length; ci++) {
                double age = localT - cutStarts[ci];
                // Each sweep lasts 0.62 from its start and draws nothing before or after that
                // window.
                if (age < 0 || age > 0.62) continue;
                double life = age / 0.62;
                double peak = Math.Sin(Math.PI * life) * 0.94;
                double travel = cw * 1.15;
                // The head races ahead with a quartic ease. The tail only starts once life passes
                // 0.28 and then catches up over the remaining 0.72. Both travel from 18 left of cx
                // to 115% of the box width beyond cx, so the streak opens, stretches and closes.
                double head = Lerp(cx - 18 * resScale, cx + travel, EaseOutQuart(life));
                double tail = Lerp(cx - 18 * resScale, cx + travel, EaseOutCubic(Clamp01((life - 0.28) / 0.72)));
                double cutY = ev.ZhLine.CenterY;
                // Skips the moments when head and tail are within 2 units of each other, where the
                // band would have almost no width.
                if (head > tail + 2) {
                    // This brush keeps the default relative mapping, so its gradient spans
                    // whichever rectangle it fills: transparent at the tail, pink at 75%, and near
                    // white at the head. The same brush fills a 7.2-high bloom band and a 2.2-high
                    // core centred on the line.
                    var slash = new LinearGradientBrush { StartPoint = new System.Windows.Point(0,0), EndPoint = new System.Windows.Point(1,0) };
                    slash.GradientStops.Add(new GradientStop(C(0,255,86,148),0)); slash.GradientStops.Add(new GradientStop(WithAlpha(C(255,255,96,158),peak*0.72),0.75)); slash.GradientStops.Add(new GradientStop(WithAlpha(Colors.White,peak*0.9),1));
                    bloomDc.DrawRectangle(slash,null,new System.Windows.Rect(tail,cutY - 3.6 * resScale,head-tail,7.2 * resScale));
                    fxFrontDc.DrawRectangle(slash,null,new System.Windows.Rect(tail,cutY - 1.1 * resScale,head-tail,2.2 * resScale));
                    DrawPinpointGlint(fxFrontDc,head,cutY,14*resScale*peak,C(255,255,212,232),peak,resScale);
                }
            }
        } else if (th == "sennagi_sakura_climax") {
            // Sakura climax adds falling petals. They enter 18 above the box, fall chh + 54 per
            // cycle and drift up to 58 left with a sine sway. Their phase is offset by i * 0.31
            // rather than by a scatter value.
            int petals = (int)Math.Round(20 * density);
            for (int i = 0; i < petals; i++) {
                double hu = (i * 0.7548776 + seed * 0.19) % 1.0;
                double cycle = 2.6 + (i % 4) * 0.55;
                double t = (localT + i * 0.31) % cycle / cycle;
                double px = cx + cw * 0.15 + hu * cw * 0.95 + Math.Sin(localT * 1.7 + i * 1.9) * 28 * resScale - t * 58 * resScale;
                double py = cy - 18 * resScale + t * (chh + 54 * resScale);
                double op = Math.Sin(Math.PI * t) * envOp * (i % 3 == 0 ? 0.88 : 0.72);
                double ang = 0.36 + 0.64 * Math.Abs(Math.Cos(localT * 2.2 + i * 1.3));
                double size = (6.2 + (i % 4) * 2.4) * resScale;
                var particleDc = (i % 3 == 0) ? fxFrontDc : fxBackDc;
                DrawRichSakuraPetal(particleDc, px, py, size, localT * 42 + i * 52, ang, C(255, 236, 118, 158), C(255, 255, 244, 248), op);
            }
        }
    } else if (isExs) {
        // These are the exs ambient motes. azure_motes falls from above the box, while every other
        // exs theme rises from below.
        int motes = (int)Math.Round(26 * density);
        for (int i = 0; i < motes; i++) {
            double hu = (i * 0.6180339887 + seed * 0.211) % 1.0;
            double hv = (i * 0.4142135623 + seed * 0.173) % 1.0;
            double cycle = 2.5 + (i % 4) * 0.55;
            double t = (localT + hv * cycle) % cycle / cycle;
            double px = cx + hu * cw + Math.Sin(localT * 0.95 + i * 1.8) * 18 * resScale + t * 14 * resScale;
            // Falling motes start 10 above the box and travel chh + 46. Rising motes start 12
            // below the box and travel chh + 48.
            double py = th == "exs_azure_motes" ? cy - 10 * resScale + t * (chh + 46 * resScale) : cy + chh + 12 * resScale - t * (chh + 48 * resScale);
            double op = Math.Sin(Math.PI * t) * envOp;
            var particleDc = (i % 3 == 0) ? fxFrontDc : fxBackDc;
            // azure_motes picks shapes by i % 3: 0 gives a large back-layer bokeh, 1 a pinpoint
            // glint and 2 a small bokeh. Other exs themes use i % 4: 3 gives red micro-crystals, 0
            // gold back-layer bokeh, 1 pulsing flares and 2 curved sparks.
            if (th == "exs_azure_motes") {
                Color azure = pal.IsDarkInk ? C(255, 42, 134, 214) : C(255, 128, 212, 255);
                if (i % 3 == 0) DrawOpticalBokeh(fxBackDc, px, py, (6 + (i % 3) * 3) * resScale, azure, op * 0.48, true);
                else if (i % 3 == 1) DrawPinpointGlint(particleDc, px, py, (6.2 + (i % 3) * 2.4) * resScale, azure, op * 0.86, resScale);
                else DrawOpticalBokeh(particleDc, px, py, (2.2 + (i % 3) * 0.9) * resScale, azure, op * 0.8);
            } else if (i % 4 == 3) {
                double r = (4.2 + (i % 3) * 1.5) * resScale;
                Color hotRed = pal.IsDarkInk ? C(255, 186, 36, 62) : C(255, 242, 82, 108);
                Color hotCore = pal.IsDarkInk ? C(255, 248, 178, 188) : C(255, 255, 236, 224);
                double ang = 0.42 + 0.58 * Math.Abs(Math.Cos(localT * 3.2 + i * 1.5));
                DrawMicroCrystal(particleDc, px, py, r, localT * 34 + i * 41, ang, hotRed, hotCore, op * 0.82);
            } else if (i % 4 == 0) {
                Color gold = pal.IsDarkInk ? C(255, 182, 132, 48) : C(255, 248, 220, 152);
                DrawOpticalBokeh(fxBackDc, px, py, (7 + (i % 3) * 3.8) * resScale, gold, op * 0.46, true);
            } else if (i % 4 == 1) {
                Color flare = pal.IsDarkInk ? C(255, 174, 122, 36) : C(255, 255, 226, 154);
                double pulse = 0.55 + 0.45 * Math.Sin(localT * (4.4 + i % 3) + i * 2.1);
                double r = (6 + (i % 3) * 2.6) * resScale;
                DrawAnamorphicFlare(particleDc, px, py, r * 0.72, r * 1.65, flare, op * 0.88 * pulse, resScale);
            } else {
                Color flare = pal.IsDarkInk ? C(255, 186, 132, 44) : C(255, 255, 234, 178);
                DrawCurvedEmberSpark(particleDc, bloomDc, px, py, 18 * resScale, -34 * resScale, (1.8 + (i % 3) * 0.8) * resScale, Colors.White, flare, op * 0.85, resScale);
            }
        }
        if (th == "exs_twin_clash_finale") {
            // collide ramps from 0 to 1 over 68% of dur, but never faster than over 1.6, and it
            // scales the central flare so the clash builds. With dur 4 the ramp takes 2.72.
            double collide = Clamp01(localT / Math.Max(1.6, dur * 0.68));
            double cxx = ev.ZhLine.CenterX, cyy = ev.ZhLine.CenterY;
            double bw = cw * 0.56;
            Color blue = pal.IsDarkInk ? C(255, 36, 124, 212) : C(255, 92, 194, 255);
            Color red = pal.IsDarkInk ? C(255, 198, 52, 66) : C(255, 255, 118, 96);
            // Five ribbon pairs repeat with a period of about 1.05 (localT * 0.95), each offset by
            // 0.21. Blue heads run from the box's left edge to the line centre and red heads from
            // the right edge. Each ribbon's tail sits 78 behind its head but never beyond the box
            // edge.
            for (int r = 0; r < 5; r++) {
                double rp = (localT * 0.95 + r * 0.21) % 1.0;
                double re = EaseOutCubic(rp);
                double rOp = Math.Sin(Math.PI * rp) * envOp * 0.86;
                // drift spreads the five ribbons vertically by -20, -10, 0, 10 and 20 at their
                // tails and narrows this to a fifth at the head, so they converge on the centre.
                // The red ribbons use the negated drift to mirror the blue ones.
                double drift = (r - 2) * 10 * resScale;
                double bhx = Lerp(cx, cxx, re), tlx = Math.Max(cx, bhx - 78 * resScale);
                // Each ribbon is drawn twice with one absolute-mapped brush that is transparent at
                // the tail: 5.2 wide on the bloom layer and 1.5 wide on the front layer.
                var ribbon = new LinearGradientBrush(C(0, blue.R, blue.G, blue.B), WithAlpha(blue, rOp), new Point(tlx, cyy + drift), new Point(bhx, cyy + drift * 0.2)) { MappingMode = BrushMappingMode.Absolute };
                bloomDc.DrawLine(new Pen(ribbon, 5.2 * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, new Point(tlx, cyy + drift), new Point(bhx, cyy + drift * 0.2));
                fxFrontDc.DrawLine(new Pen(ribbon, 1.5 * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, new Point(tlx, cyy + drift), new Point(bhx, cyy + drift * 0.2));
                double rhx = Lerp(cx + cw, cxx, re), tlx2 = Math.Min(cx + cw, rhx + 78 * resScale);
                var ribbon2 = new LinearGradientBrush(C(0, red.R, red.G, red.B), WithAlpha(red, rOp), new Point(tlx2, cyy - drift), new Point(rhx, cyy - drift * 0.2)) { MappingMode = BrushMappingMode.Absolute };
                bloomDc.DrawLine(new Pen(ribbon2, 5.2 * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, new Point(tlx2, cyy - drift), new Point(rhx, cyy - drift * 0.2));
                fxFrontDc.DrawLine(new Pen(ribbon2, 1.5 * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, new Point(tlx2, cyy - drift), new Point(rhx, cyy - drift * 0.2));
            }
            // Fourteen crystals burst from the line centre. 0.4487989505128276 is 2 pi / 14, so
            // the angles cover a full circle. The radius eases out to 85% of bw, and the height is
            // squashed to 34% to hug the text line.
            for (int s = 0; s < 14; s++) {
                double sp = (localT * 0.72 + s * 0.17) % 1.0;
                double a = s * 0.4487989505128276 + 0.3;
                double rr = EaseOutCubic(sp) * bw * 0.85;
                double sx = cxx + Math.Cos(a) * rr, sy = cyy + Math.Sin(a) * rr * 0.34;
                double sOp = Math.Sin(Math.PI * sp) * envOp * 0.82;
                DrawMicroCrystal(fxFrontDc, sx, sy, (3.8 + (s % 3) * 1.4) * resScale, localT * 60 + s * 35, 0.65, s % 2 == 0 ? red : blue, Colors.White, sOp);
            }
            double glow = 0.55 + 0.45 * Math.Sin(localT * 3.8);
            DrawAnamorphicFlare(fxFrontDc, cxx, cyy, 48 * resScale * collide, 18 * resScale * collide, red, envOp * 0.65 * glow, resScale);
        }
    } else if (isBsusvier) {
        // In the bsusvier ambient layer, rune_resonance uses 32 particles per unit of density and
        // other themes use 24. sakura_light also adds petals after this loop, and rune_resonance
        // adds the rune circle.
        bool lightPetalMode = th == "bsusvier_sakura_light";
        bool runeMode = th == "bsusvier_rune_resonance";
        int count = (int)Math.Round((runeMode ? 32 : 24) * density);
        for (int i = 0; i < count; i++) {
            double hu = (i * 0.6180339887 + seed * 0.163) % 1.0;
            double hv = (i * 0.3141592653 + seed * 0.251) % 1.0;
            double cycle = 2.1 + (i % 4) * 0.55;
            double t = (localT + hv * cycle) % cycle / cycle;
            // Particles drift right by 36 in petal mode or 54 otherwise over one cycle. The base
            // height (i * 0.43 + 0.08) % 0.88 keeps them in the upper 88% of the box before drift.
            // They then sink 34 in petal mode or rise 38 otherwise.
            double px = cx + hu * cw + t * (lightPetalMode ? 36 : 54) * resScale;
            double py = cy + ((i * 0.43 + 0.08) % 0.88) * chh + t * (lightPetalMode ? 34 : -38) * resScale;
            double op = Math.Sin(Math.PI * t) * envOp;
            var particleDc = (i % 3 == 0) ? fxFrontDc : fxBackDc;
            // In petal mode the colours alternate between two pinks. Otherwise every third
            // particle takes the palette StrokeColor and the rest take one of two blues.
            Color bCol = lightPetalMode ? ((i % 2 == 0) ? C(255, 224, 78, 124) : C(255, 248, 138, 174)) :
                (i % 3 == 0 ? pal.StrokeColor : (i % 3 == 1 ? C(255, 28, 178, 244) : C(255, 76, 118, 232)));

            // Shapes are chosen by i % 4. In petal mode only 0 has its own branch, so indices 1 to
            // 3 all become curved sparks in pink.
            if (i % 4 == 0) {
                double rect = (4 + (i % 3) * 2.2) * resScale;
                double rectLen = (34 + (i % 4) * 14) * resScale;
                var rainbowH = new Color[] { C(255, 255, 86, 72), C(255, 255, 206, 68), C(255, 38, 222, 255), C(255, 114, 92, 255) }[i % 4];
                // The vertical bar is transparent at both ends and peaks at 48% of op in its
                // middle, always on the back layer. The default relative mapping makes the
                // gradient follow each rectangle.
                var dashT = new LinearGradientBrush { StartPoint = new System.Windows.Point(0, 0), EndPoint = new System.Windows.Point(0, 1) };
                dashT.GradientStops.Add(new GradientStop(C(0, rainbowH.R, rainbowH.G, rainbowH.B), 0));
                dashT.GradientStops.Add(new GradientStop(WithAlpha(rainbowH, op * 0.48), 0.5));
                dashT.GradientStops.Add(new GradientStop(C(0, rainbowH.R, rainbowH.G, rainbowH.B), 1));
                fxBackDc.DrawRectangle(dashT, null, new System.Windows.Rect(px - rect * 0.5, py - rectLen * 0.5, rect, rectLen));
            } else if (!lightPetalMode && i % 4 == 1) {
                double dashLen = (26 + (i % 4) * 14) * resScale;
                double dash = (1.6 + (i % 2) * 1.1) * resScale;
                // Horizontal dashes peak at 62% of op in their centre. When i % 8 is 1 the dash is
                // dark; otherwise it is pale.
                Color cCol = (i % 8 == 1) ? C(255, 26, 42, 64) : C(255, 220, 246, 255);
                var dashH = new LinearGradientBrush { StartPoint = new System.Windows.Point(0, 0), EndPoint = new System.Windows.Point(1, 0) };
                dashH.GradientStops.Add(new GradientStop(C(0, cCol.R, cCol.G, cCol.B), 0));
                dashH.GradientStops.Add(new GradientStop(WithAlpha(cCol, op * 0.62), 0.5));
                dashH.GradientStops.Add(new GradientStop(C(0, cCol.R, cCol.G, cCol.B), 1));
                fxBackDc.DrawRectangle(dashH, null, new System.Windows.Rect(px - dashLen * 0.5, py, dashLen, dash));
            } else if (!lightPetalMode && i % 4 == 2) {
                // A streak 24, 38 or 52 long runs from lower left up to the particle, transparent
                // at its lower end, with a small white dot at the top.
                double fwd = (24 + (i % 3) * 14) * resScale;
                System.Windows.Point a = new System.Windows.Point(px, py);
                System.Windows.Point b = new System.Windows.Point(px - fwd, py + fwd * 0.52);
                var dt = new LinearGradientBrush(C(0, bCol.R, bCol.G, bCol.B), WithAlpha(bCol, op * 0.88), b, a) { MappingMode = BrushMappingMode.Absolute };
                particleDc.DrawLine(new Pen(dt, 1.35 * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, b, a);
                DrawOpticalBokeh(particleDc, px, py, 2 * resScale, Colors.White, op * 0.9);
            } else {
                DrawCurvedEmberSpark(particleDc, bloomDc, px, py, 44 * resScale, -28 * resScale, (1.6 + (i % 3) * 0.7) * resScale, Colors.White, bCol, op * 0.86, resScale);
            }
        }

        // sakura_light adds falling petals with their phase offset by k * 0.33. They enter 14
        // above the box and drift 38 right per cycle.
        if (lightPetalMode) {
            int petals = (int)Math.Round(18 * density);
            for (int k = 0; k < petals; k++) {
                double hu = (k * 0.7548776 + seed * 0.23) % 1.0;
                double pCycle = 2.7 + (k % 4) * 0.5;
                double pt = (localT + k * 0.33) % pCycle / pCycle;
                double px = cx + hu * cw + Math.Sin(localT * 1.6 + k * 2.1) * 24 * resScale + pt * 38 * resScale;
                double py = cy - 14 * resScale + pt * (chh + 44 * resScale);
                double op = Math.Sin(Math.PI * pt) * envOp * 0.86;
                double ang = 0.38 + 0.62 * Math.Abs(Math.Cos(localT * 2.1 + k * 1.5));
                double size = (5.8 + (k % 3) * 2.2) * resScale;
                var particleDc = (k % 3 == 0) ? fxFrontDc : fxBackDc;
                DrawRichSakuraPetal(particleDc, px, py, size, localT * 38 + k * 48, ang, C(255, 226, 74, 122), C(255, 255, 236, 244), op);
            }
        }

        if (runeMode) {
            // The rune circle opens over the first 0.55. Its radius is 42% of the box width,
            // capped at 195 * resScale, then scaled by the eased progress.
            double infuseProg = EaseOutQuart(Clamp01(localT / 0.55));
            double runeR = Math.Min(cw * 0.42, 195 * resScale) * infuseProg;
            DrawMagicCircuitArcs(fxBackDc, bloomDc, ev.ZhLine.CenterX, ev.ZhLine.CenterY, runeR, localT, C(255, 48, 166, 246), envOp * 0.72, resScale);
            int runes = 8;
            // Eight vertical rune strokes rise from below the box in fixed horizontal slots, each
            // cycling with a period of about 1.18 (localT * 0.85). topY lies 38 below the head,
            // and the gradient runs from transparent blue at the bottom to white at the head.
            for (int r = 0; r < runes; r++) {
                double hu = (localT * 0.85 + r * 0.19) % 1.0;
                double px = cx + ((r * 0.6180339) + 0.12) % 0.86 * cw;
                double py = cy + chh + 10 * resScale - EaseOutCubic(hu) * (chh + 54 * resScale);
                double topY = py + 38 * resScale;
                double op = Math.Sin(Math.PI * hu) * envOp * 0.82;
                var runeG = new LinearGradientBrush(C(0, 56, 178, 255), WithAlpha(Colors.White, op), new Point(px, topY), new Point(px, py)) { MappingMode = BrushMappingMode.Absolute };
                fxFrontDc.DrawLine(new Pen(runeG, 1.45 * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, new Point(px, topY), new Point(px, py));
            }
        }
    } else {
        // The remaining families have no per-glyph sparks; each sub-theme draws only its ambient
        // effect. A theme matching none of the names below draws nothing here.
        if (th.StartsWith("ona_")) {
            bool iridescent = th == "ona_illumination_bokeh";
            bool snowStar = th == "ona_first_snow_prism";
            // illumination_bokeh and first_snow_prism each set their own count, cycle and motion.
            // Any other ona_ theme uses the default count of 20, the 3.2-based cycle and the
            // horizontal drift path.
            int orbCount = (int)Math.Round((iridescent ? 24 : snowStar ? 26 : 20) * density);
            for (int i = 0; i < orbCount; i++) {
                double hu = (i * 0.6180339887 + seed * 0.173) % 1.0;
                double hv = (i * 0.3819660113 + seed * 0.291) % 1.0;
                double cycle = snowStar ? 2.8 + (i % 4) * 0.55 : 3.2 + (i % 4) * 0.65;
                double t = (localT + hv * cycle) % cycle / cycle;
                double op = Math.Sin(Math.PI * t) * envOp;
                // Particles that would be nearly invisible are skipped before any geometry is
                // built for them.
                if (op < 0.02) continue;
                double px, py;
                if (snowStar) {
                    px = cx + hu * cw + Math.Sin(localT * 1.4 + i * 1.9) * 14 * resScale - t * 28 * resScale;
                    py = cy - 18 * resScale + t * (chh + 42 * resScale);
                } else if (iridescent) {
                    px = cx + hu * cw + Math.Sin(localT * 0.8 + i * 2.3) * 10 * resScale;
                    py = cy - 8 * resScale + ((i * 0.47 + 0.06) % 0.92) * (chh + 16 * resScale) - t * 12 * resScale;
                } else {
                    // The default mode wraps the horizontal slot with % 1.0. A particle drifting
                    // past the right edge of the box reappears at the left, moving 14% of the
                    // width per cycle.
                    px = cx + (hu + t * 0.14) % 1.0 * cw;
                    py = cy - 10 * resScale + ((i * 0.41 + 0.09) % 0.9) * (chh + 20 * resScale) + Math.Sin(localT * 1.2 + i) * 7 * resScale;
                }
                var crystalDc = (i % 3 == 0) ? fxFrontDc : fxBackDc;
                Color crystalColor = (i % 3 == 0) ? pal.ParticleA : (i % 3 == 1) ? pal.ParticleB : (pal.IsDarkInk ? C(255, 126, 98, 226) : C(255, 255, 255, 255));
                double pulse = 0.62 + 0.38 * Math.Sin(localT * 4.4 + i * 1.7);
                // Iridescent mode draws hexagons for two particles in three; the third falls to
                // the line-cross branch below. Each hexagon uses six points on a circle of radius
                // R, rotated per particle by i * 0.18, and always goes to the back layer.
                if (iridescent && i % 3 != 2) {
                    double R = (7.5 + (i % 4) * 3.8) * resScale;
                    var poly = new StreamGeometry();
                    using (var pc = poly.Open()) {
                        for (int k = 0; k < 6; k++) {
                            double ang = k * Math.PI / 3 + i * 0.18;
                            var p = new System.Windows.Point(px + Math.Cos(ang) * R, py + Math.Sin(ang) * R);
                            if (k == 0) pc.BeginFigure(p, true, true); else pc.LineTo(p, false, false);
                        }
                    }
                    // Freezing makes the finished geometry immutable before it is handed to the
                    // drawing context; each geometry branch below does the same.
                    poly.Freeze();
                    fxBackDc.DrawGeometry(new SolidColorBrush(WithAlpha(crystalColor, op * pulse * 0.14)),
                        new Pen(new SolidColorBrush(WithAlpha(crystalColor, op * pulse * 0.56)), 1.05 * resScale), poly);
                } else if (snowStar && i % 2 == 0) {
                    // Snow-star mode draws a spinning six-point shape on even indices. Its height
                    // is squashed by flatten, between 0.45 and 1, to suggest tilting. Odd indices
                    // fall through to the line crosses.
                    double R = (4.6 + (i % 3) * 2.4) * resScale;
                    double ang = localT * 0.65 * (i % 2 == 0 ? 1 : -1) + i * 0.9;
                    double flatten = 0.45 + 0.55 * Math.Abs(Math.Cos(localT * 1.3 + i));
                    var star = new StreamGeometry();
                    using (var sc = star.Open()) {
                        for (int k = 0; k < 6; k++) {
                            double a = ang + k * Math.PI / 3;
                            var p = new System.Windows.Point(px + Math.Cos(a) * R, py + Math.Sin(a) * R * flatten);
                            if (k == 0) sc.BeginFigure(p, true, true); else sc.LineTo(p, false, false);
                        }
                    }
                    star.Freeze();
                    crystalDc.DrawGeometry(new SolidColorBrush(WithAlpha(Colors.White, op * pulse * 0.22)),
                        new Pen(new SolidColorBrush(WithAlpha(crystalColor, op * pulse * 0.78)), 1.0 * resScale), star);
                } else {
                    // Three lines through the centre at 60-degree steps form a six-armed cross. L
                    // is 4.8, 6.9 or 9.0 according to i % 3, so the white centre dot appears only
                    // when i % 3 is 1 or 2, where L exceeds 5.8.
                    double L = (4.8 + (i % 3) * 2.1) * resScale;
                    double ang = i * 0.52 + localT * 0.22;
                    var pen = new Pen(new SolidColorBrush(WithAlpha(crystalColor, op * pulse * 0.84)), 1.05 * resScale) {
                        StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
                    for (int k = 0; k < 3; k++) {
                        double a2 = ang + k * Math.PI / 3;
                        double dx = Math.Cos(a2) * L, dy = Math.Sin(a2) * L;
                        crystalDc.DrawLine(pen, new Point(px - dx, py - dy), new Point(px + dx, py + dy));
                    }
                    if (L > 5.8 * resScale)
                        crystalDc.DrawEllipse(new SolidColorBrush(WithAlpha(Colors.White, op * pulse * 0.85)), null, new Point(px, py), 1.4 * resScale, 1.4 * resScale);
                }
            }
        } else if (th.StartsWith("silverio_")) {
            // silverio themes centre most of their shapes on the Chinese line's centre point.
            double midX = ev.ZhLine.CenterX, midY = ev.ZhLine.CenterY;
            if (th == "silverio_eclipse_corona") {
                // The corona opens over 0.42. Its radius is 24% of the line width clamped to
                // 42..86 times resScale. A 400-wide line at resScale 1 gives 96, which is clamped
                // to 86.
                double openProg = EaseOutQuart(Clamp01(localT / 0.42));
                double halo = Math.Min(86 * resScale, Math.Max(42 * resScale, ev.ZhLine.TotalWidth * 0.24)) * openProg;
                double ringOp = pal.IsDarkInk ? 0.62 : 0.82;
                bloomDc.DrawEllipse(null, new Pen(new SolidColorBrush(WithAlpha(pal.BloomWide, envOp * ringOp * 0.85)), 4.2 * resScale), new Point(midX, midY), halo, halo);
                fxBackDc.DrawEllipse(null, new Pen(new SolidColorBrush(WithAlpha(pal.PeakColor, envOp * ringOp)), 1.35 * resScale), new Point(midX, midY), halo, halo);
                // Six short marks sit 3 outside the halo. Each is a straight chord from angle a to
                // a + sw, where sw wobbles between 0.18 and 0.38 radians, and the whole set
                // rotates slowly with localT.
                for (int i = 0; i < 6; i++) {
                    double a = i * (Math.PI / 3) + localT * 0.42;
                    double sw = 0.28 + 0.1 * Math.Sin(localT * 2.4 + i);
                    var p1 = new System.Windows.Point(midX + Math.Cos(a) * (halo + 3 * resScale), midY + Math.Sin(a) * (halo + 3 * resScale));
                    var p2 = new System.Windows.Point(midX + Math.Cos(a + sw) * (halo + 3 * resScale), midY + Math.Sin(a + sw) * (halo + 3 * resScale));
                    fxBackDc.DrawLine(new Pen(new SolidColorBrush(WithAlpha(pal.ParticleA, envOp * 0.72)), 1.6 * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, p1, p2);
                }
                // The horizontal eclipse band grows with the same opening progress to the line
                // width plus 240. Its five-stop gradient is transparent at both ends and brightest
                // in the centre.
                double eq = (ev.ZhLine.TotalWidth + 240 * resScale) * openProg;
                var eclipseLine = new LinearGradientBrush { StartPoint = new System.Windows.Point(0, 0), EndPoint = new System.Windows.Point(1, 0) };
                eclipseLine.GradientStops.Add(new GradientStop(C(0, pal.PeakColor.R, pal.PeakColor.G, pal.PeakColor.B), 0));
                eclipseLine.GradientStops.Add(new GradientStop(WithAlpha(pal.LineMid, envOp * 0.45), 0.3));
                eclipseLine.GradientStops.Add(new GradientStop(WithAlpha(pal.PeakColor, envOp * 0.84), 0.5));
                eclipseLine.GradientStops.Add(new GradientStop(WithAlpha(pal.LineMid, envOp * 0.45), 0.7));
                eclipseLine.GradientStops.Add(new GradientStop(C(0, pal.PeakColor.R, pal.PeakColor.G, pal.PeakColor.B), 1));
                bloomDc.DrawRectangle(eclipseLine, null, new System.Windows.Rect(midX - eq * 0.5, midY - 2.4 * resScale, eq, 4.8 * resScale));
                fxBackDc.DrawRectangle(eclipseLine, null, new System.Windows.Rect(midX - eq * 0.5, midY - 0.85 * resScale, eq, 1.7 * resScale));
                // Motes orbit on an ellipse 1.45 times as wide and 0.62 times as tall as a
                // halo-sized circle, evenly spaced by 2 pi / motes. The 0.3 density floor keeps
                // motes at 4 or more, so that division never has a zero divisor.
                int motes = (int)Math.Round(12 * density);
                for (int i = 0; i < motes; i++) {
                    double lt = (localT * 0.45 + i * 0.13) % 1.0;
                    double aa = i * (6.283185307179586 / motes) + localT * 0.75;
                    double rr = halo * (0.94 + 0.36 * lt);
                    double mx = midX + Math.Cos(aa) * rr * 1.45, my = midY + Math.Sin(aa) * rr * 0.62;
                    double mOp = Math.Sin(Math.PI * lt) * envOp * 0.82;
                    DrawOpticalBokeh(fxFrontDc, mx, my, (1.8 + (i % 3) * 0.8) * resScale, (i % 2 == 0) ? pal.ParticleA : pal.PeakColor, mOp);
                }
            } else if (th == "silverio_starsea_constellation") {
                // The constellation draws in over max(0.5, FadeIn * 1.45). Its five points span
                // from 28 left to 28 right of the line just under its baseline, alternating
                // slightly up and down.
                double actProg = EaseOutCubic(Clamp01(localT / Math.Max(0.5, ev.FadeIn * 1.45)));
                double lx = ev.ZhLine.StartX - 28 * resScale, rx = ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 28 * resScale;
                double ly = ev.ZhLine.BaseY + ev.ZhLine.LineHeight + 6 * resScale;
                var pts = new System.Windows.Point[] { new System.Windows.Point(lx, ly + 3*resScale), new System.Windows.Point(Lerp(lx,rx,0.23),ly-7*resScale),
                    new System.Windows.Point(Lerp(lx,rx,0.5),ly+4*resScale), new System.Windows.Point(Lerp(lx,rx,0.76),ly-8*resScale), new System.Windows.Point(rx,ly+2*resScale) };
                var lineP = new Pen(new SolidColorBrush(WithAlpha(pal.BloomWide, envOp * 0.58)), 2.4 * resScale);
                var lineW = new Pen(new SolidColorBrush(WithAlpha(pal.LineMid, envOp * 0.86)), 1.15 * resScale);
                double segs = pts.Length - 1;
                for (int j = 0; j < pts.Length - 1; j++) {
                    // Each segment j fills by actProg * 4 - j, so the segments draw in order. At
                    // actProg 0.6 the product is 2.4: segments 0 and 1 are complete, segment 2 is
                    // 40% drawn and segment 3 has not started.
                    double seg = Clamp01(actProg * segs - j);
                    if (seg <= 0) continue;
                    var toPt = new System.Windows.Point(Lerp(pts[j].X, pts[j + 1].X, seg), Lerp(pts[j].Y, pts[j + 1].Y, seg));
                    bloomDc.DrawLine(lineP, pts[j], toPt); fxBackDc.DrawLine(lineW, pts[j], toPt);
                }
                for (int j = 0; j < pts.Length; j++) {
                    // A star's opacity ramps over the progress span from its own point to 35% into
                    // the next segment's share. It is skipped while that opacity is below 0.03.
                    double op = SmoothStep(j / segs, (j + 0.35) / segs, actProg) * envOp;
                    if (op < 0.03) continue;
                    double pulse = 0.7 + 0.3 * Math.Sin(localT * 6 + j * 1.9);
                    DrawParticle(bloomDc, pts[j].X, pts[j].Y, 6.8 * resScale * pulse, localT * 38 + j*28, ParticleShape.Star, WithAlpha(pal.BloomWide, op*0.7));
                    DrawParticle(fxFrontDc, pts[j].X, pts[j].Y, 4.4 * resScale * pulse, localT * 38 + j*28, ParticleShape.Star, WithAlpha(pal.StarFill, op));
                }
                // A meteor runs during the first 0.68 of every 2.2 period. For the remaining 1.52,
                // meteorLt exceeds 1 and nothing is drawn.
                double span = 2.2, meteorLt = localT % span / 0.68;
                if (meteorLt >= 0 && meteorLt <= 1) {
                    double mx = Lerp(lx - 24 * resScale, rx + 36 * resScale, EaseOutCubic(meteorLt));
                    double my = ev.ZhLine.BaseY - 12 * resScale + meteorLt * 26 * resScale;
                    double mOp = Math.Sin(Math.PI * meteorLt) * envOp * 0.92;
                    var mGrad = new LinearGradientBrush(WithAlpha(pal.PeakColor, mOp), C(0, pal.PeakColor.R, pal.PeakColor.G, pal.PeakColor.B), new Point(mx, my), new Point(mx - 68 * resScale, my - 10 * resScale)) { MappingMode = BrushMappingMode.Absolute };
                    fxFrontDc.DrawLine(new Pen(mGrad, 1.8 * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, new Point(mx, my), new Point(mx - 68 * resScale, my - 10 * resScale));
                    DrawParticle(fxFrontDc, mx, my, 5.8 * resScale * mOp, localT*110, ParticleShape.Star, WithAlpha(pal.PeakColor, mOp));
                }
                // Background stars sit at fixed scatter positions, rise 14 per cycle and twinkle
                // through a separate sine.
                int n = (int)Math.Round(12 * density);
                for (int i = 0; i < n; i++) {
                    double lt = (localT * 0.38 + i * 0.17) % 1.0;
                    double px = cx + ((i * 0.6180339 + 0.09) % 1.0) * cw, py = cy + ((i * 0.371 + 0.11) % 1.0) * chh - lt * 14 * resScale;
                    double twink = 0.5 + 0.5 * Math.Sin(localT * 5.2 + i * 2.3);
                    DrawParticle(fxBackDc, px, py, (2.6 + (i % 3) * 1.1) * resScale, i*22, ParticleShape.Star, WithAlpha(pal.StarFill, Math.Sin(Math.PI*lt)*envOp*0.72*twink));
                }
            } else if (th == "silverio_voronoi_shards") {
                int shardCnt = (int)Math.Round(18 * density);
                // Shards burst outward at the start, as impactDecay falls from 1 at rate 2.8. They
                // spread again near the end as relax rises once remT drops under max(0.32, FadeOut
                // * 1.4). With FadeOut 0.5 that window is 0.7, and at remT 0.35 the ramp input is
                // 0.5.
                double impactDecay = Math.Exp(-localT * 2.8);
                double relax = SmoothStep(0, 1.0, 1 - remT / Math.Max(0.32, ev.FadeOut * 1.4));
                for (int i = 0; i < shardCnt; i++) {
                    double hu = (i * 0.6180339887 + seed * 0.13) % 1.0, hv = (i * 0.3819660113 + seed * 0.29) % 1.0;
                    double ang = hu * Math.PI * 2;
                    // With relax at 0, the distance factor is 1.4 at the start (0.55 + 0.85) and
                    // settles toward 0.55 later. It reaches 1.5 once relax is 1. The positions are
                    // spread 1.85 times wider and 0.58 times as tall around the line centre.
                    double dist = (28 + hv * 76) * resScale * (0.55 + 0.85 * impactDecay + 0.95 * relax);
                    double cxh = midX + Math.Cos(ang) * dist * 1.85;
                    double cyh = midY + Math.Sin(ang) * dist * 0.58 + Math.Sin(localT * 2.1 + i) * 4.5 * resScale;
                    double sOp = envOp * (0.45 + 0.45 * Math.Max(impactDecay, relax));
                    double r = (4 + (i % 4) * 1.6) * resScale;
                    double ph = 0.38 + 0.62 * Math.Abs(Math.Cos(localT * 2.8 + i * 1.7));
                    Color sc = (i % 2 == 0) ? pal.ParticleA : pal.ParticleB;
                    Color sc2 = pal.IsDarkInk ? pal.BaseTop : Colors.White;
                    DrawMicroCrystal((i % 3 == 0) ? fxFrontDc : fxBackDc, cxh, cyh, r, localT * 48 + i * 41, ph, sc, sc2, sOp);
                }
            } else if (th == "silverio_shadow_mist") {
                // The mist spans a half-size of at least 130 by 78 times resScale, or more when
                // the bounds are large.
                double halfW = Math.Max(130 * resScale, ev.Bounds.Width * 0.78), halfH = Math.Max(78 * resScale, ev.Bounds.Height * 0.72);
                for (int i = 0; i < 7; i++) {
                    double lt = (localT * 0.28 + i * 0.15) % 1.0;
                    // Seven soft ellipses rise through the text from below the line centre to
                    // above it, swaying sideways. The radial brush fades from the faded bloom
                    // colour at the centre to transparent at the edge.
                    double mx = midX + Math.Sin(lt * Math.PI * 2 + i * 1.3) * halfW * 0.52, my = midY + (0.45 - lt) * halfH * 1.05;
                    double mOp = Math.Sin(Math.PI * lt) * envOp * 0.24;
                    var mistG = new RadialGradientBrush(WithAlpha(pal.BloomWide, mOp), C(0, pal.BloomWide.R, pal.BloomWide.G, pal.BloomWide.B));
                    fxBackDc.DrawEllipse(mistG, null, new Point(mx, my), 56 * resScale, 24 * resScale);
                }
                for (int i = 0; i < (int)Math.Round(10 * density); i++) {
                    double lt = (localT * 0.42 + i * 0.19) % 1.0;
                    double px = cx + ((i * 0.6180339 + 0.08) % 1.0) * cw + Math.Sin(localT * 2.2 + i) * 14 * resScale, py = cy + chh - lt * (chh + 26 * resScale);
                    double op = Math.Sin(Math.PI * lt) * envOp * 0.65;
                    DrawOpticalBokeh(fxFrontDc, px, py, (2.2 + (i % 3) * 1.1) * resScale, pal.ParticleA, op, true);
                }
            } else if (th == "silverio_ember_burn") {
                // Burning embers rise from 14 below the box to 54 above it, with pow(lt, 0.86)
                // making the climb quicker early, while drifting 72 right. One in four is a
                // crystal and the rest are curved sparks, split between layers by even and odd
                // index.
                int embers = (int)Math.Round(28 * density);
                for (int i = 0; i < embers; i++) {
                    double lifeCycle = 1.55 + (i % 4) * 0.38;
                    double lt = (localT + i * 0.23) % lifeCycle / lifeCycle;
                    double px = cx + ((i * 0.6180339 + seed * 0.11) % 1.0) * cw + lt * 72 * resScale + Math.Sin(localT * 3.4 + i) * 11 * resScale;
                    double py = cy + chh + 14 * resScale - Math.Pow(lt, 0.86) * (chh + 68 * resScale);
                    double life = Math.Sin(Math.PI * lt) * envOp * 0.94;
                    var targetDc = (i % 2 == 0) ? fxFrontDc : fxBackDc;
                    if (i % 4 == 0) {
                        double ph = 0.35 + 0.65 * Math.Abs(Math.Cos(localT * 3.8 + i));
                        DrawMicroCrystal(targetDc, px, py, (3.4 + (i % 3) * 1.2) * resScale, localT * 75 + i * 33, ph, pal.ParticleB, pal.PeakColor, life * 0.86);
                    } else DrawCurvedEmberSpark(targetDc, bloomDc, px, py, 56 * resScale, -64 * resScale, (2 + (i % 3) * 0.85) * resScale, pal.PeakColor, (i % 2 == 0) ? pal.ParticleA : pal.ParticleB, life, resScale);
                }
            } else if (th == "silverio_astral_lightning") {
                // hitIdx changes 18 times per unit of localT. It feeds the integer argument of
                // every bolt and the branch and end directions below, so these change in steps
                // rather than smoothly.
                int hitIdx = (int)Math.Floor(localT * 18);
                var activeGlyphs = new List<GlyphInfo>();
                // Only glyphs that are not spaces, have a Geom, and, if cued, whose cue has
                // started take part. The arcs therefore spread along the line as it is sung.
                foreach (GlyphInfo gi in ev.ZhLine.Glyphs)
                    if (!gi.IsSpace && gi.Geom != null && !(gi.HasCue && localT < gi.CueStart))
                        activeGlyphs.Add(gi);
                // At least two active glyphs are needed to draw any arc between them.
                if (activeGlyphs.Count >= 2) {
                    // energy decays from the event start and is lifted again by each cue that has
                    // started. That lift is scaled by the cue's Intensity and decays at rate 2
                    // from the cue's own start, and the largest value wins.
                    double energy = Math.Exp(-localT * 1.8);
                    if (ev.ZhCues != null)
                        foreach (CueSpec cue in ev.ZhCues)
                            if (localT >= cue.LocalStart) energy = Math.Max(energy, Math.Exp(-(localT - cue.LocalStart) * 2.0) * cue.Intensity);
                    double flicker = Clamp01(0.62 + 0.38 * energy) * envOp;
                    Color arcBlue = pal.IsDarkInk ? C(255, 112, 64, 212) : C(255, 172, 96, 255);
                    Color arcCore = pal.IsDarkInk ? C(255, 62, 28, 128) : C(255, 252, 246, 255);
                    // stride splits the active glyphs into about three spans. With 7 glyphs the
                    // stride is 2 and arcs join 0-2, 2-4 and 4-6. With 2 glyphs the stride is 1
                    // and one arc joins them. The tail index is clamped to the last glyph.
                    int stride = Math.Max(1, activeGlyphs.Count / 3);
                    for (int i = 0; i < activeGlyphs.Count - 1; i += stride) {
                        GlyphInfo head = activeGlyphs[i], tail = activeGlyphs[Math.Min(activeGlyphs.Count - 1, i + stride)];
                        var from = new System.Windows.Point(head.Cx, head.Cy - 5 * resScale);
                        var to = new System.Windows.Point(tail.Cx, tail.Cy + 5 * resScale);
                        DrawLightningBolt(bloomDc, fxFrontDc, from, to, (16 + 14 * energy) * resScale, 10, hitIdx * 31 + i * 17, 1.85 * resScale,
                            WithAlpha(arcBlue, flicker * 0.92), WithAlpha(arcCore, flicker));
                        var mid = new System.Windows.Point((from.X + to.X) * 0.5, (from.Y + to.Y) * 0.5);
                        // Each main arc gets a branch from its midpoint, pointing to alternate
                        // sides at about -0.72 or +0.72 radians plus a wobble that changes with
                        // hitIdx. The branch reaches at most 44 across and 34 vertically.
                        double side = (i % 2 == 0 ? -0.72 : 0.72) + 0.28 * Math.Sin(hitIdx * 2.1 + i);
                        var branch = new System.Windows.Point(mid.X + Math.Cos(side) * 44 * resScale, mid.Y + Math.Sin(side) * 34 * resScale);
                        DrawLightningBolt(bloomDc, fxFrontDc, mid, branch, 9 * resScale, 6, hitIdx * 47 + i * 29, 1.15 * resScale,
                            WithAlpha(arcBlue, flicker * 0.76), WithAlpha(arcCore, flicker * 0.9));
                    }
                    // Two short bolts shoot outward past the first and last active glyphs. Their
                    // ends flip up and down with the parity of hitIdx.
                    GlyphInfo first = activeGlyphs[0], last = activeGlyphs[activeGlyphs.Count - 1];
                    DrawLightningBolt(bloomDc, fxFrontDc, new System.Windows.Point(first.Cx - 12 * resScale, first.Cy),
                        new System.Windows.Point(first.Cx - 54 * resScale, first.Cy + (hitIdx % 2 == 0 ? -14 : 12) * resScale), 9 * resScale, 5, hitIdx * 19 + 7, 1.1 * resScale,
                        WithAlpha(arcBlue, flicker * 0.72), WithAlpha(arcCore, flicker * 0.88));
                    DrawLightningBolt(bloomDc, fxFrontDc, new System.Windows.Point(last.Cx + 12 * resScale, last.Cy),
                        new System.Windows.Point(last.Cx + 54 * resScale, last.Cy + (hitIdx % 2 == 0 ? 14 : -12) * resScale), 9 * resScale, 5, hitIdx * 23 + 11, 1.1 * resScale,
                        WithAlpha(arcBlue, flicker * 0.72), WithAlpha(arcCore, flicker * 0.88));
                }
            } else if (th == "silverio_rain_streaks") {
                int streaks = (int)Math.Round(34 * density);
                // Rain uses a wider box than the other themes: 85 beyond each side and 52 above
                // and below the bounds.
                double safeL = ev.Bounds.Left - 85 * resScale, safeW = ev.Bounds.Width + 170 * resScale;
                double safeT = ev.Bounds.Top - 52 * resScale, safeH = ev.Bounds.Height + 104 * resScale;
                for (int i = 0; i < streaks; i++) {
                    // Every third streak is a glitch streak, faster, longer and brighter, which
                    // also gets a bloom copy and a splash ring.
                    bool glitch = (i % 3 == 0); double speed = glitch ? 2.35 : 1.55;
                    double lt = (localT * speed + i * 0.173) % 1.0;
                    // Each streak falls the full height of its box per cycle while its x offset
                    // shrinks from 32 to 0. The segment itself leans left by 28% of its length.
                    double px = safeL + ((i * 0.6180339) % 1.0) * safeW + (1 - lt) * 32 * resScale;
                    double py = safeT + lt * safeH;
                    double len = (glitch ? 48 : 28) * resScale, life = Math.Sin(Math.PI * lt) * envOp * (glitch ? 0.88 : 0.56);
                    System.Windows.Point p1 = new System.Windows.Point(px, py), p2 = new System.Windows.Point(px - len * 0.28, py + len);
                    Color colMain = pal.IsDarkInk ? C(255, 42, 86, 152) : C(255, 224, 248, 255), colEdge = pal.IsDarkInk ? C(255, 84, 132, 198) : C(255, 72, 184, 255);
                    var rg = new LinearGradientBrush(C(0, colEdge.R, colEdge.G, colEdge.B), WithAlpha(colMain, life), p1, p2) { MappingMode = BrushMappingMode.Absolute };
                    if (glitch) bloomDc.DrawLine(new Pen(new SolidColorBrush(WithAlpha(colEdge, life * 0.55)), 3.2 * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, p1, p2);
                    ((glitch) ? fxFrontDc : fxBackDc).DrawLine(new Pen(rg, (glitch?1.85:1.1) * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, p1, p2);
                    // In the last 28% of its fall, a glitch streak draws a flat ring at the bottom
                    // of the bounds under its lower end. The ring's radius grows from 5 to 18 as
                    // it fades out.
                    if (glitch && lt > 0.72) {
                        double fade = (lt - 0.72) / 0.28, rr = (5 + fade * 13) * resScale, ry = rr * 0.28;
                        fxFrontDc.DrawEllipse(null, new Pen(new SolidColorBrush(WithAlpha(colEdge, (1-fade)*envOp*0.68)), 1.05 * resScale), new Point(p2.X, ev.Bounds.Bottom + 4*resScale), rr, ry);
                    }
                }
            } else if (th == "silverio_white_feathers") {
                // Feathers rise from 42 below the bounds over the bounds height plus 148. A sine
                // sways them and its cosine tilts them. Each feather is drawn first as a
                // 1.14-times bloom copy in the back colour, then in the front colour.
                int feathers = (int)Math.Round(18 * density);
                double baseL = ev.Bounds.Left - 78 * resScale, baseW = ev.Bounds.Width + 156 * resScale;
                double baseY = ev.Bounds.Bottom + 42 * resScale, flH = ev.Bounds.Height + 148 * resScale;
                for (int i = 0; i < feathers; i++) {
                    double cycle = 2.5 + (i % 4) * 0.52; double lt = (localT + i * 0.37) % cycle / cycle;
                    double sw = localT * (2.1 + (i % 3) * 0.42) + i * 1.3;
                    double px = baseL + ((i * 0.6180339) % 1.0) * baseW + Math.Sin(sw) * 26 * resScale, py = baseY - lt * flH;
                    double op = Math.Sin(Math.PI * lt) * envOp * 0.94;
                    double sz = (8.6 + (i % 4) * 2.4) * resScale, rot = -18 + Math.Cos(sw) * 26 + ((i % 2 == 0) ? 12 : -12);
                    Color font = pal.IsDarkInk ? ((i % 3 == 0) ? C(255, 76, 102, 148) : C(255, 128, 150, 188)) : ((i % 3 == 0) ? pal.ParticleB : Colors.White);
                    Color back = pal.IsDarkInk ? C(255, 36, 52, 86) : pal.BloomWide;
                    var bfDc = (i % 3 == 0) ? fxFrontDc : fxBackDc;
                    DrawParticle(bloomDc, px, py, sz * 1.14, rot, ParticleShape.Feather, WithAlpha(back, op * (pal.IsDarkInk ? 0.52 : 0.44)));
                    DrawParticle(bfDc, px, py, sz, rot, ParticleShape.Feather, WithAlpha(font, op));
                }
            }
        } else if (th.StartsWith("uq_")) {
            double midUqX = ev.ZhLine.CenterX, midUqY = ev.ZhLine.CenterY;
            if (th == "uq_knight_crest_flare") {
                // The crest band opens over 0.38 to the line width plus 210. Its gradient peaks at
                // PeakColor in the middle and is transparent at both ends.
                double crestProg = EaseOutQuart(Clamp01(localT / 0.38));
                double crestW = (ev.ZhLine.TotalWidth + 210 * resScale) * crestProg;
                var crestGrad = new LinearGradientBrush { StartPoint = new System.Windows.Point(0, 0), EndPoint = new System.Windows.Point(1, 0) };
                crestGrad.GradientStops.Add(new GradientStop(C(0, pal.LineMid.R, pal.LineMid.G, pal.LineMid.B), 0));
                crestGrad.GradientStops.Add(new GradientStop(WithAlpha(pal.LineMid, envOp * 0.45), 0.25));
                crestGrad.GradientStops.Add(new GradientStop(WithAlpha(pal.PeakColor, envOp * 0.85), 0.5));
                crestGrad.GradientStops.Add(new GradientStop(WithAlpha(pal.LineMid, envOp * 0.45), 0.75));
                crestGrad.GradientStops.Add(new GradientStop(C(0, pal.LineMid.R, pal.LineMid.G, pal.LineMid.B), 1));
                bloomDc.DrawRectangle(crestGrad, null, new System.Windows.Rect(midUqX - crestW * 0.5, midUqY - 2 * resScale, crestW, 4 * resScale));
                fxBackDc.DrawRectangle(crestGrad, null, new System.Windows.Rect(midUqX - crestW * 0.5, midUqY - 0.75 * resScale, crestW, 1.5 * resScale));
                // Stars 22 beyond each end of the line pulse between 7.6 and 12.4 times resScale,
                // scaled by crestProg, and spin in opposite directions.
                double pulse = (10 + 2.4 * Math.Sin(localT * 4.5)) * resScale * crestProg;
                double leftX = ev.ZhLine.StartX - 22 * resScale, rightX = ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 22 * resScale;
                DrawParticle(bloomDc, leftX, midUqY, pulse * 1.35, localT * 26, ParticleShape.Star, WithAlpha(pal.BloomWide, envOp * 0.68));
                DrawParticle(fxFrontDc, leftX, midUqY, pulse, localT * 26, ParticleShape.Star, WithAlpha(pal.StarFill, envOp * 0.94));
                DrawParticle(bloomDc, rightX, midUqY, pulse * 1.35, -localT * 26, ParticleShape.Star, WithAlpha(pal.BloomWide, envOp * 0.68));
                DrawParticle(fxFrontDc, rightX, midUqY, pulse, -localT * 26, ParticleShape.Star, WithAlpha(pal.StarFill, envOp * 0.94));
                // Flares sit at fixed positions within the top 75% of the box height and fade in
                // and out on their own cycles.
                int n = (int)Math.Round(10 * density);
                for (int i = 0; i < n; i++) {
                    double lt = (localT * 0.48 + i * 0.19) % 1.0;
                    double px = cx + ((i * 0.6180339 + 0.07) % 1.0) * cw, py = cy + ((i * 0.37 + 0.15) % 0.75) * chh;
                    double op = Math.Sin(Math.PI * lt) * envOp * 0.78;
                    DrawAnamorphicFlare(fxBackDc, px, py, (7 + (i % 3) * 2.5) * resScale, (7 + (i % 3) * 2.5) * resScale, (i % 2 == 0) ? pal.ParticleA : pal.ParticleB, op, resScale);
                }
            } else if (th == "uq_quartet_ribbon_arc") {
                // Four ribbon colours, one per arc, with a darker set for dark ink.
                Color[] ribC = pal.IsDarkInk ? new Color[] { C(255, 42, 92, 178), C(255, 168, 118, 36), C(255, 174, 52, 98), C(255, 112, 62, 168) } : new Color[] { C(255, 96, 186, 255), C(255, 255, 218, 118), C(255, 255, 118, 168), C(255, 188, 134, 255) };
                double unfold = EaseOutCubic(Clamp01(localT / 0.45));
                double arcL = ev.ZhLine.StartX - 30 * resScale, arcR = ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 30 * resScale;
                for (int arc = 0; arc < 4; arc++) {
                    var sg = new System.Windows.Media.StreamGeometry();
                    // Each arc draws up to draw of its 28 samples, but u is measured against all
                    // 28, so the ribbon extends left to right as unfold grows. Unfold 0.5 gives 14
                    // samples, reaching the middle. Math.Max keeps at least two segments.
                    int samples = 28; int draw = Math.Max(2, (int)Math.Round(samples * unfold));
                    // Arcs are stacked 2.8 apart below the line and wave at different speeds and
                    // amplitudes, so they do not move in step.
                    double lift = ev.ZhLine.BaseY + ev.ZhLine.LineHeight + (2 + arc * 2.8) * resScale;
                    using (var sc = sg.Open()) {
                        for (int s = 0; s <= draw; s++) {
                            double u = (double)s / samples;
                            double px = Lerp(arcL, arcR, u);
                            double py = lift + Math.Sin(u * Math.PI * 2.5 + localT * (2.2 + arc * 0.35) + arc * 1.4) * (4.2 + arc * 0.8) * resScale;
                            if (s == 0) sc.BeginFigure(new System.Windows.Point(px, py), false, false);
                            else sc.LineTo(new System.Windows.Point(px, py), true, false);
                        }
                    }
                    sg.Freeze();
                    fxBackDc.DrawGeometry(null, new Pen(new SolidColorBrush(WithAlpha(ribC[arc], envOp * 0.68)), 1.05 * resScale), sg);
                }
            } else if (th == "uq_duel_sword_sparks") {
                int shards = (int)Math.Round(18 * density);
                // A crossed flash of two lines, each 184 wide at resScale 1, appears only during
                // the first 0.34 and peaks halfway through it.
                double clashT = Clamp01(localT / 0.34);
                if (clashT < 1) {
                    double flashOp = Math.Sin(Math.PI * clashT) * envOp * 0.9;
                    double r = 92 * resScale;
                    System.Windows.Point p1 = new System.Windows.Point(midUqX - r, midUqY - r * 0.42), p2 = new System.Windows.Point(midUqX + r, midUqY + r * 0.42);
                    System.Windows.Point p3 = new System.Windows.Point(midUqX + r, midUqY - r * 0.42), p4 = new System.Windows.Point(midUqX - r, midUqY + r * 0.42);
                    fxFrontDc.DrawLine(new Pen(new SolidColorBrush(WithAlpha(pal.PeakColor, flashOp)), 1.8 * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, p1, p2);
                    fxFrontDc.DrawLine(new Pen(new SolidColorBrush(WithAlpha(pal.ParticleB, flashOp * 0.85)), 1.4 * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, p3, p4);
                }
                for (int i = 0; i < shards; i++) {
                    double cycle = 1.35 + (i % 3) * 0.35, lt = (localT + i * 0.19) % cycle / cycle;
                    int dir = (i % 2 == 0) ? 1 : -1;
                    double tilt = (i % 4 < 2) ? -0.45 : 0.45;
                    // Multiplication and % share a precedence level and run left to right, so this
                    // is ((i * 0.6180339) % 1.0) * TotalWidth: a fixed position along the line.
                    double px = ev.ZhLine.StartX + i * 0.6180339 % 1.0 * ev.ZhLine.TotalWidth;
                    double py = midUqY + (i % 3 - 1) * 10 * resScale;
                    // Sparks alternate flying right and left by dir, tilted up for i % 4 below 2
                    // and down otherwise. They travel 54, 76 or 98, with a tail 18 behind the
                    // head.
                    double travel = EaseOutCubic(lt) * (54 + (i % 3) * 22) * resScale;
                    double sx = px + dir * travel, sy = py + tilt * travel;
                    double op = Math.Sin(Math.PI * lt) * envOp * 0.88;
                    var tail = new System.Windows.Point(sx - dir * 18 * resScale, sy - tilt * 18 * resScale);
                    var sparkGrad = new LinearGradientBrush(C(0, pal.ParticleB.R, pal.ParticleB.G, pal.ParticleB.B), WithAlpha(i % 2 == 0 ? pal.ParticleB : pal.ParticleA, op), tail, new System.Windows.Point(sx, sy)) { MappingMode = BrushMappingMode.Absolute };
                    fxFrontDc.DrawLine(new Pen(sparkGrad, 1.4 * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, tail, new System.Windows.Point(sx, sy));
                }
            }
        } else if (th.StartsWith("mahoroba_")) {
            double midXm = ev.ZhLine.CenterX, midYm = ev.ZhLine.CenterY;
            if (th == "mahoroba_magic_circle") {
                // The magic circle opens over 0.45 with a radius of 1.18 line heights clamped to
                // 40..64 times resScale. The radius > 6 test is in unscaled units and skips only
                // the very start of the opening.
                double prog = EaseOutQuart(Clamp01(localT / 0.45));
                double radius = Math.Min(64 * resScale, Math.Max(40 * resScale, ev.ZhLine.LineHeight * 1.18)) * prog;
                if (radius > 6) {
                    var ringPen = new Pen(new SolidColorBrush(WithAlpha(pal.LineMid, envOp * 0.68)), 1.15 * resScale);
                    // The dash offset moves with localT, so the dashes crawl around the outer
                    // ring.
                    var arcPen = new Pen(new SolidColorBrush(WithAlpha(pal.ParticleA, envOp * 0.72)), 1.0 * resScale) { DashStyle = new DashStyle(new double[] { 3.5, 4.5 }, localT * 8) };
                    fxBackDc.DrawEllipse(null, ringPen, new Point(midXm, midYm), radius, radius);
                    fxBackDc.DrawEllipse(null, arcPen, new Point(midXm, midYm), radius * 1.18, radius * 1.18);
                    // Two triangles rotating at opposite speeds, the second offset by 60 degrees,
                    // overlap into a six-pointed figure. Each is closed and stroked but not
                    // filled.
                    for (int i = 0; i < 2; i++) {
                        var tri = new System.Windows.Media.StreamGeometry();
                        double baseAngle = localT * (i == 0 ? 0.55 : -0.45) + i * (Math.PI / 3);
                        using (var sc = tri.Open()) {
                            for (int k = 0; k < 3; k++) {
                                double ang = baseAngle + k * (2 * Math.PI / 3);
                                var pt = new System.Windows.Point(midXm + Math.Cos(ang) * radius * 0.88, midYm + Math.Sin(ang) * radius * 0.88);
                                if (k == 0) sc.BeginFigure(pt, false, true); else sc.LineTo(pt, true, false);
                            }
                        }
                        tri.Freeze();
                        fxBackDc.DrawGeometry(null, new Pen(new SolidColorBrush(WithAlpha(pal.ParticleB, envOp * 0.56)), 0.95 * resScale), tri);
                    }
                }
                int motes = (int)Math.Round(12 * density);
                // Motes alternate between small rings and stars, rising 16 per cycle from fixed
                // slots in the top 80% of the box.
                for (int i = 0; i < motes; i++) {
                    double lt = (localT * 0.42 + i * 0.17) % 1.0;
                    double px = cx + ((i * 0.6180339 + 0.08) % 1.0) * cw + Math.Sin(localT * 1.8 + i) * 14 * resScale;
                    double py = cy + ((i * 0.371 + 0.12) % 0.8) * chh - lt * 16 * resScale;
                    double op = Math.Sin(Math.PI * lt) * envOp * 0.78;
                    if (i % 2 == 0) fxFrontDc.DrawEllipse(null, new Pen(new SolidColorBrush(WithAlpha(pal.ParticleA, op)), 1.0 * resScale), new Point(px, py), (3.5 + (i % 3) * 1.4) * resScale, (3.5 + (i % 3) * 1.4) * resScale);
                    else DrawParticle(fxFrontDc, px, py, (4.2 + (i % 2) * 1.6) * resScale, localT * 52 + i * 35, ParticleShape.Star, WithAlpha(pal.StarFill, op));
                }
            } else if (th == "mahoroba_fairy_ribbon") {
                // Two ribbons of opposite phase unfold left to right under the line over 0.48; the
                // first is the thicker one.
                double unfold = EaseOutCubic(Clamp01(localT / 0.48));
                double lx = ev.ZhLine.StartX - 24 * resScale, rx = ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 24 * resScale;
                double by = ev.ZhLine.BaseY + ev.ZhLine.LineHeight + 5 * resScale;
                for (int i = 0; i < 2; i++) {
                    var sg = new System.Windows.Media.StreamGeometry(); int samples = 28; int draw = Math.Max(2, (int)Math.Round(samples * unfold));
                    using (var sc = sg.Open()) {
                        for (int s = 0; s <= draw; s++) {
                            double u = (double)s / samples; double px = Lerp(lx, rx, u);
                            double py = by + Math.Sin(u * Math.PI * 3 + localT * 2.8 + i * Math.PI) * 5 * resScale;
                            if (s == 0) sc.BeginFigure(new System.Windows.Point(px, py), false, false); else sc.LineTo(new System.Windows.Point(px, py), true, false);
                        }
                    }
                    sg.Freeze();
                    fxBackDc.DrawGeometry(null, new Pen(new SolidColorBrush(WithAlpha(i == 0 ? pal.ParticleA : pal.ParticleB, envOp * 0.78)), (i == 0 ? 1.45 : 1.0) * resScale), sg);
                }
                // Six markers sit at the centres of six equal slices and appear once unfold
                // reaches their slot. Their y uses the first ribbon's phase, so they ride on that
                // ribbon, alternating petals and stars.
                int petals = 6;
                for (int i = 0; i < petals; i++) {
                    double u = (i + 0.5) / petals; if (unfold < u) continue;
                    double px = Lerp(lx, rx, u); double py = by + Math.Sin(u * Math.PI * 3 + localT * 2.8) * 5 * resScale;
                    if (i % 2 == 0) DrawRichSakuraPetal(fxFrontDc, px, py, 5.2 * resScale, localT * 45 + i * 40, 0.72, pal.ParticleA, Colors.White, envOp * 0.88);
                    else DrawParticle(fxFrontDc, px, py, 4.4 * resScale, localT * 60 + i * 30, ParticleShape.Star, WithAlpha(pal.StarFill, envOp * 0.9));
                }
            } else if (th == "mahoroba_sunlit_petals") {
                // Sunlit petals fall from 12 above the box to 26 below it. Every fourth is a large
                // back-layer bokeh instead of a petal.
                int petals = (int)Math.Round(14 * density);
                for (int i = 0; i < petals; i++) {
                    double cycle = 2.8 + (i % 4) * 0.55, t = (localT + i * 0.31) % cycle / cycle;
                    double px = cx + ((i * 0.7548776 + seed * 0.17) % 1.0) * cw + Math.Sin(localT * 1.5 + i * 2.0) * 20 * resScale + t * 28 * resScale;
                    double py = cy - 12 * resScale + t * (chh + 38 * resScale);
                    double op = Math.Sin(Math.PI * t) * envOp * 0.86;
                    if (i % 4 == 0) DrawOpticalBokeh(fxBackDc, px, py, (6 + (i % 3) * 2.5) * resScale, pal.ParticleB, op * 0.42, true);
                    else DrawRichSakuraPetal((i % 3 == 0) ? fxFrontDc : fxBackDc, px, py, (5.4 + (i % 3) * 1.8) * resScale, localT * 34 + i * 52, 0.45 + 0.55 * Math.Abs(Math.Cos(localT * 1.9 + i)), pal.ParticleA, C(255, 255, 248, 240), op);
                }
            }
        } else if (th.StartsWith("panical_")) {
            double midPy = ev.ZhLine.CenterY;
            if (th == "panical_confetti_stars") {
                Color[] cols = new Color[] { C(255,255,108,168), C(255,255,218,72), C(255,86,234,178), C(255,108,194,255) };
                int shards = (int)Math.Round(18*density);
                for (int i = 0; i < shards; i++) {
                    // Confetti bursts from fixed points along the line out to 34..76 at angle ang.
                    // The vertical spread is squashed to 0.68 and a gravity drop of lt^2 * 18 is
                    // added. One in three is a diamond and the others are micro-crystals.
                    double cycle = 1.45 + (i%3)*0.35, lt = (localT + i*0.21) % cycle / cycle;
                    double ang = (i*0.6180339 % 1.0) * Math.PI * 2;
                    double baseX = ev.ZhLine.StartX + ((i*0.381966)%1.0)*ev.ZhLine.TotalWidth;
                    double baseY = midPy;
                    double rr = EaseOutCubic(lt) * (34 + (i%4)*14) * resScale;
                    double sx = baseX + Math.Cos(ang)*rr, sy = baseY + Math.Sin(ang)*rr*0.68 + lt*lt*18*resScale;
                    double op = Math.Sin(Math.PI*lt)*envOp*0.9;
                    Color col = cols[i%cols.Length];
                    var targetDc = (i%2==0)?fxFrontDc:fxBackDc;
                    if (i%3==0) DrawParticle(targetDc, sx, sy, (5.2 + (i%3)*1.4)*resScale, localT*95 + i*44, ParticleShape.Diamond, WithAlpha(col, op));
                    else DrawMicroCrystal(targetDc, sx, sy, (3.8 + (i%3)*1.2)*resScale, localT*120 + i*31, 0.4 + 0.6*Math.Abs(Math.Cos(localT*4.2+i)), col, Colors.White, op);
                }
            } else if (th == "panical_zigzag_sparks") {
                // The zigzag unfolds over 0.38 along nine points that alternate 4.5 above and 4.5
                // below a baseline just under the line.
                double zigUnfold = EaseOutCubic(Clamp01(localT / 0.38));
                double lx = ev.ZhLine.StartX - 18*resScale, rx = ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 18*resScale;
                double by = ev.ZhLine.BaseY + ev.ZhLine.LineHeight + 5*resScale;
                int samples = 9; var pts = new System.Windows.Point[samples];
                for (int i=0;i<samples;i++) pts[i] = new System.Windows.Point(Lerp(lx,rx,(double)i/(samples-1)), by + (i%2==0 ? -4.5 : 4.5)*resScale);
                var zig = new Pen(new SolidColorBrush(WithAlpha(pal.LineMid, envOp*0.85)), 1.35*resScale) { LineJoin = PenLineJoin.Miter };
                for (int i=0;i<samples-1;i++) {
                    // As with the constellation, zigUnfold * 8 - i gives each segment its drawn
                    // fraction, so segments fill in order.
                    double seg = Clamp01(zigUnfold*(samples-1)-i);
                    if (seg <= 0) continue;
                    fxBackDc.DrawLine(zig, pts[i], new System.Windows.Point(Lerp(pts[i].X,pts[i+1].X,seg), Lerp(pts[i].Y,pts[i+1].Y,seg)));
                }
                // Diamonds use only the even points 0, 2, 4, 6 and 8. Their opacity ramps as the
                // zigzag reaches them, and they are skipped at 0.04 or less. Points 0, 4 and 8 use
                // ParticleB, and points 2 and 6 use ParticleA.
                for (int i=0;i<samples;i+=2) {
                    double op = SmoothStep((double)i/(samples-1), (i+0.35)/(samples-1), zigUnfold)*envOp;
                    if (op <= 0.04) continue;
                    DrawParticle(fxFrontDc, pts[i].X, pts[i].Y, 5.4*resScale, localT*100+i*42, ParticleShape.Diamond, WithAlpha(i%4==0?pal.ParticleB:pal.ParticleA, op));
                }
            }
        } else if (th.StartsWith("hhg_")) {
            double midHx = ev.ZhLine.CenterX, midHy = ev.ZhLine.CenterY;
            if (th == "hhg_diamond_ticks") {
                // The underline grows to headX over 0.36. The tick count is one per 34 of width,
                // at least 5: an rx - lx of 400 gives round(11.76) = 12 intervals and 13 diamonds.
                double unfold = EaseOutQuart(Clamp01(localT / 0.36));
                double lx = ev.ZhLine.StartX - 18*resScale, rx = ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 18*resScale;
                double by = ev.ZhLine.BaseY + ev.ZhLine.LineHeight + 5*resScale;
                double headX = Lerp(lx, rx, unfold);
                fxBackDc.DrawLine(new Pen(new SolidColorBrush(WithAlpha(pal.LineMid, envOp * 0.62)), 0.95*resScale), new System.Windows.Point(lx,by), new System.Windows.Point(headX,by));
                int ticks = Math.Max(5, (int)Math.Round((rx-lx)/(34*resScale)));
                var tickPen = new Pen(new SolidColorBrush(WithAlpha(pal.ParticleA, envOp*0.82)), 1.05*resScale);
                for (int i = 0; i <= ticks; i++) {
                    // The loop can stop at the first tick past unfold because u only grows with i.
                    double u = (double)i/ticks; if (u>unfold) break;
                    double tx = Lerp(lx,rx,u), r = 3.2*resScale;
                    var sg = new System.Windows.Media.StreamGeometry();
                    using (var sc = sg.Open()) {
                        sc.BeginFigure(new System.Windows.Point(tx,by-r),false,true);
                        sc.LineTo(new System.Windows.Point(tx+r,by),true,false);
                        sc.LineTo(new System.Windows.Point(tx,by+r),true,false);
                        sc.LineTo(new System.Windows.Point(tx-r,by),true,false);
                    }
                    sg.Freeze(); fxFrontDc.DrawGeometry(null,tickPen,sg);
                }
                // A short vertical scan mark sweeps across the underline once about every 1.18.
                double scanU = (localT*0.85)%1.0, scanX = Lerp(lx,rx,scanU);
                fxFrontDc.DrawLine(new Pen(new SolidColorBrush(WithAlpha(pal.ParticleB, envOp*0.92)), 1.4*resScale), new System.Windows.Point(scanX,by-6.5*resScale), new System.Windows.Point(scanX,by+6.5*resScale));
            } else if (th == "hhg_speed_vectors") {
                // Speed vectors sweep right to left, from 45 past the line's right end to 55
                // before its start, shrinking to 55% of their length. The gradient is opaque at
                // the leading left end and transparent at the right-hand tail.
                int vectors = (int)Math.Round(16 * density);
                for (int i = 0; i < vectors; i++) {
                    double cycle = 0.85 + (i % 3) * 0.25; double lt = (localT + i * 0.13) % cycle / cycle;
                    double py = ev.ZhLine.BaseY + ((i*0.6180339)%1.0)*ev.ZhLine.LineHeight;
                    double px = Lerp(ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 45*resScale, ev.ZhLine.StartX - 55*resScale, EaseOutCubic(lt));
                    double len = (26 + (i%4)*16)*resScale*(1-lt*0.45), op = Math.Sin(Math.PI*lt)*envOp*0.8;
                    Color col = (i%2==0)?pal.ParticleA:pal.ParticleB;
                    var vg = new LinearGradientBrush(WithAlpha(col,op), C(0,col.R,col.G,col.B), new System.Windows.Point(px,py), new System.Windows.Point(px+len,py)) { MappingMode=BrushMappingMode.Absolute };
                    ((i%3==0)?fxFrontDc:fxBackDc).DrawLine(new Pen(vg,(i%3==0?1.45:0.95)*resScale) { StartLineCap=PenLineCap.Round, EndLineCap=PenLineCap.Round }, new System.Windows.Point(px,py), new System.Windows.Point(px+len,py));
                }
            } else if (th == "hhg_moon_gear_arcs") {
                double prog = EaseOutQuart(Clamp01(localT / 0.45));
                // The opening matches the magic circle, but the radius is 1.15 line heights
                // clamped to 36..68. The two dashed rings crawl in opposite directions through
                // their dash offsets.
                double radius = Math.Min(68 * resScale, Math.Max(36 * resScale, ev.ZhLine.LineHeight * 1.15)) * prog;
                if (radius > 6) {
                    var ringPen = new Pen(new SolidColorBrush(WithAlpha(pal.ParticleA, envOp*0.62)), 1.0*resScale) { DashStyle=new DashStyle(new double[]{6,4,1.5,4},localT*12) };
                    var tickPen = new Pen(new SolidColorBrush(WithAlpha(pal.ParticleB, envOp*0.48)), 0.9*resScale) { DashStyle=new DashStyle(new double[]{2,5},-localT*10) };
                    fxBackDc.DrawEllipse(null, ringPen, new Point(midHx,midHy), radius, radius);
                    fxBackDc.DrawEllipse(null, tickPen, new Point(midHx,midHy), radius*1.24, radius*1.24);
                    var spoke = new Pen(new SolidColorBrush(WithAlpha(pal.PeakColor, envOp*0.78)), 1.05*resScale);
                    // Four spokes 90 degrees apart run from 0.9 to 1.32 of the radius and rotate
                    // slowly.
                    for (int i=0;i<4;i++) {
                        double ang = i*Math.PI/2 + localT*0.32;
                        fxFrontDc.DrawLine(spoke, new System.Windows.Point(midHx+Math.Cos(ang)*radius*0.9, midHy+Math.Sin(ang)*radius*0.9), new System.Windows.Point(midHx+Math.Cos(ang)*radius*1.32, midHy+Math.Sin(ang)*radius*1.32));
                    }
                }
            }
        } else if (th.StartsWith("ama1pe_")) {
            if (th == "ama1pe_hex_snowflakes") {
                // Snowflakes fall from 12 above the box to 28 below it, each rotating at its own
                // speed. Every one of the six arms carries two barbs at 60% of its length, 0.68
                // radians to either side and 34% of the radius long.
                int flakes = (int)Math.Round(16 * density);
                for (int i = 0; i < flakes; i++) {
                    double cycle = 3.2 + (i % 4) * 0.65, lt = (localT + i * 0.33) % cycle / cycle;
                    double px = cx + ((i * 0.6180339 + seed * 0.13) % 1.0) * cw + Math.Sin(localT * 1.4 + i * 1.9) * 18 * resScale;
                    double py = cy - 12 * resScale + lt * (chh + 40 * resScale);
                    double op = Math.Sin(Math.PI * lt) * envOp * 0.88;
                    double r = (5.2 + (i % 4) * 1.8) * resScale;
                    double rot = localT * (0.45 + (i % 3) * 0.18) + i * 0.7;
                    Color col = pal.IsDarkInk ? ((i % 2 == 0) ? pal.ParticleA : pal.ParticleB) : ((i % 2 == 0) ? Colors.White : pal.ParticleA);
                    var pen = new Pen(new SolidColorBrush(WithAlpha(col, op)), 0.92 * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
                    DrawingContext fdc = (i % 3 == 0) ? fxFrontDc : fxBackDc;
                    for (int k = 0; k < 6; k++) {
                        double ang = rot + k * Math.PI / 3.0;
                        double ca = Math.Cos(ang), sa = Math.Sin(ang);
                        var tip = new Point(px + ca * r, py + sa * r);
                        fdc.DrawLine(pen, new Point(px, py), tip);
                        double fx = px + ca * r * 0.6, fy = py + sa * r * 0.6;
                        double fr = r * 0.34;
                        fdc.DrawLine(pen, new Point(fx, fy), new Point(fx + Math.Cos(ang + 0.68) * fr, fy + Math.Sin(ang + 0.68) * fr));
                        fdc.DrawLine(pen, new Point(fx, fy), new Point(fx + Math.Cos(ang - 0.68) * fr, fy + Math.Sin(ang - 0.68) * fr));
                    }
                }
            } else if (th == "ama1pe_breath_frost") {
                // Frost hexagons rise from the box bottom to 26 above its top, outlined at 85% and
                // filled at 22% of their opacity.
                int breaths = (int)Math.Round(12 * density);
                for (int i = 0; i < breaths; i++) {
                    double lt = (localT * 0.36 + i * 0.19) % 1.0;
                    double px = cx + ((i * 0.6180339 + 0.08) % 1.0) * cw + Math.Sin(localT * 1.5 + i) * 16 * resScale;
                    double py = cy + chh - lt * (chh + 26 * resScale);
                    double op = Math.Sin(Math.PI * lt) * envOp * 0.65;
                    double r = (4.8 + (i % 4) * 2.0) * resScale;
                    var sg = new System.Windows.Media.StreamGeometry();
                    double phase = localT * 0.35 + i;
                    using (var sc = sg.Open()) {
                        for (int k = 0; k < 6; k++) {
                            double ang = phase + k * Math.PI / 3.0;
                            var tip = new Point(px + Math.Cos(ang) * r, py + Math.Sin(ang) * r);
                            if (k == 0) sc.BeginFigure(tip, false, true);
                            else sc.LineTo(tip, true, false);
                        }
                    }
                    sg.Freeze();
                    fxBackDc.DrawGeometry(new SolidColorBrush(WithAlpha(pal.ParticleA, op * 0.22)),
                        new Pen(new SolidColorBrush(WithAlpha(pal.ParticleA, op * 0.85)), 0.9 * resScale), sg);
                }
            }
        } else if (th.StartsWith("ama1plus_")) {
            if (th == "ama1plus_senko_hanabi") {
                // Three sparkler bursts share a 1.65 cycle, offset by 0.55 each. Each lasts 0.85
                // and is then silent for 0.8. They sit at 18%, 52% and 86% of the line width,
                // alternately above and below its centre.
                int bursts = 3;
                for (int bi = 0; bi < bursts; bi++) {
                    double cycle = 1.65;
                    double bt = (localT + bi * 0.55) % cycle;
                    double prog = bt / 0.85;
                    if (prog > 1.0) continue;
                    double ease = EaseOutCubic(prog);
                    double op = SmoothStep(0, 0.12, prog) * (1 - SmoothStep(0.55, 1.0, prog)) * envOp * 0.90;
                    double ox = ev.ZhLine.StartX + ev.ZhLine.TotalWidth * (0.18 + bi * 0.34);
                    double oy = ev.ZhLine.CenterY + ((bi % 2 == 0) ? -10 : 12) * resScale;
                    int rays = 14;
                    for (int r = 0; r < rays; r++) {
                        double ray = r * (6.283185307179586 / rays) + bi * 0.4;
                        // Each of the 14 rays runs from 55% to 100% of its eased radius. The outer
                        // end sags 8 * prog^2 and the inner end half that, so the rays droop as
                        // they spread. Even rays gain a short barb after 25% progress.
                        double rr = (22 + (r % 3) * 9) * resScale * ease;
                        double trail = rr * 0.55;
                        var px2 = new Point(ox + Math.Cos(ray) * trail, oy + Math.Sin(ray) * trail + 8 * resScale * prog * prog * 0.5);
                        var py2 = new Point(ox + Math.Cos(ray) * rr, oy + Math.Sin(ray) * rr + 8 * resScale * prog * prog);
                        fxFrontDc.DrawLine(new Pen(new SolidColorBrush(WithAlpha((r%2==0)?pal.ParticleA:pal.ParticleB, op)), 1.05 * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, px2, py2);
                        if (r % 2 == 0 && prog > 0.25) {
                            fxFrontDc.DrawLine(new Pen(new SolidColorBrush(WithAlpha(pal.PeakColor, op * 0.85)), 0.85 * resScale), py2,
                                new Point(py2.X + Math.Cos(ray + 0.55) * 6.5 * resScale, py2.Y + Math.Sin(ray + 0.55) * 6.5 * resScale));
                        }
                    }
                }
                int motes = (int)Math.Round(10 * density);
                for (int i = 0; i < motes; i++) {
                    double lt = (localT * 0.42 + i * 0.23) % 1.0;
                    double px = cx + ((i * 0.6180339) % 1.0) * cw + Math.Sin(localT * 2.0 + i * 1.7) * 20 * resScale;
                    double py = cy + ((i * 0.37 + 0.14) % 0.78) * chh + Math.Cos(localT * 1.6 + i) * 12 * resScale;
                    // twinkle is 0.35 plus 0.65 times a squared sine, so it stays within 0.35..1
                    // and never goes negative.
                    double twinkle = 0.35 + 0.65 * Math.Sin(localT * 4.2 + i * 2.1) * Math.Sin(localT * 4.2 + i * 2.1);
                    DrawOpticalBokeh(fxFrontDc, px, py, (2.6 + (i % 3) * 0.9) * resScale, pal.ParticleA, Math.Sin(Math.PI * lt) * envOp * 0.88 * twinkle);
                }
            } else if (th == "ama1plus_gold_leaf_drift") {
                int leaves = (int)Math.Round(16 * density);
                for (int i = 0; i < leaves; i++) {
                    double cycle = 2.6 + (i % 4) * 0.5, lt = (localT + i * 0.29) % cycle / cycle;
                    double px = cx + ((i * 0.6180339 + 0.05) % 1.0) * cw + Math.Sin(localT * 1.7 + i * 2.1) * 18 * resScale + lt * 22 * resScale;
                    double py = cy - 10 * resScale + lt * (chh + 34 * resScale);
                    double op = Math.Sin(Math.PI * lt) * envOp * 0.88;
                    double flip = Math.Abs(Math.Cos(localT * 2.6 + i * 1.4));
                    double size = (4.2 + (i % 3) * 1.6) * resScale;
                    Color leafC = pal.IsDarkInk ? ((flip > 0.65) ? C(255, 206, 152, 54) : C(255, 168, 114, 34)) : ((flip > 0.65) ? C(255, 255, 244, 186) : pal.ParticleA);
                    // Each leaf is squashed vertically by flip, never below 0.22, and then
                    // rotated, both about its centre. The colour switches to the brighter face
                    // when flip exceeds 0.65, and the pushed transform is popped right after the
                    // draw.
                    var tg = new TransformGroup();
                    tg.Children.Add(new ScaleTransform(1.0, Math.Max(0.22, flip), px, py));
                    tg.Children.Add(new RotateTransform(localT * 38 + i * 47, px, py));
                    var targetDc = (i % 3 == 0) ? fxFrontDc : fxBackDc;
                    targetDc.PushTransform(tg);
                    targetDc.DrawRectangle(new SolidColorBrush(WithAlpha(leafC, op)), null, new System.Windows.Rect(px - size * 0.5, py - size * 0.45, size, size * 0.9));
                    targetDc.Pop();
                }
            } else if (th == "ama1plus_bridal_camellia") {
                // Camellia petals fall like the other petal themes. One in three is a deep red
                // front-layer petal and the rest are pale.
                int petals = (int)Math.Round(16 * density);
                for (int i = 0; i < petals; i++) {
                    double cycle = 2.9 + (i % 4) * 0.52, lt = (localT + i * 0.31) % cycle / cycle;
                    double px = cx + ((i * 0.7548776) % 1.0) * cw + Math.Sin(localT * 1.5 + i * 2.2) * 22 * resScale;
                    double py = cy - 12 * resScale + lt * (chh + 40 * resScale);
                    double op = Math.Sin(Math.PI * lt) * envOp * 0.90;
                    double rot = localT * 32 + i * 44;
                    double faceness = 0.4 + 0.6 * Math.Abs(Math.Cos(localT * 1.9 + i * 1.4));
                    Color petalC = (i % 3 == 0) ? C(255, 208, 68, 66) : C(255, 188, 174, 168);
                    Color coreC = (i % 3 == 0) ? C(255, 255, 224, 220) : C(255, 255, 252, 248);
                    DrawRichSakuraPetal((i % 3 == 0) ? fxFrontDc : fxBackDc, px, py, (6 + (i % 3) * 2.0) * resScale, rot, faceness, petalC, coreC, op);
                }
            }
        } else if (th.StartsWith("amass_")) {
            if (th == "amass_heartbeat_ecg") {
                // The trace spans from 24 before the line to 24 after it, 8 below the line's
                // bottom edge.
                double pulseL = ev.ZhLine.StartX - 24 * resScale, pulseR = ev.ZhLine.StartX + ev.ZhLine.TotalWidth + 24 * resScale;
                double pulseY = ev.ZhLine.BaseY + ev.ZhLine.LineHeight + 8 * resScale;
                // A periodic sweep makes the heartbeat visibly return across the vocal.
                double head = (localT * 0.68) % 1.12;
                int samples = 52;
                var ecg = new System.Windows.Media.StreamGeometry();
                using (var sc = ecg.Open()) {
                    for (int s = 0; s <= samples; s++) {
                        double u = (double)s / samples;
                        // Points stop at head, so the trace grows left to right. While head is
                        // between 1.0 and 1.12, every point is drawn and the dot below is hidden,
                        // holding the full trace briefly before the sweep restarts.
                        if (u > head) break;
                        double spike = 0;
                        foreach (double center in new double[] { 0.32, 0.70 }) {
                            double d = u - center;
                            // Each beat, at 0.32 and 0.70 of the width, is the sum of five
                            // Gaussian bumps at small offsets. Negative values move the point up,
                            // so the -16.5 term at the centre makes the tall upward spike.
                            spike += -2.4 * Math.Exp(-Math.Pow((d + 0.040) / 0.015, 2)) + 4.0 * Math.Exp(-Math.Pow((d + 0.015) / 0.008, 2)) - 16.5 * Math.Exp(-Math.Pow(d / 0.009, 2)) + 7.2 * Math.Exp(-Math.Pow((d - 0.016) / 0.009, 2)) - 3.5 * Math.Exp(-Math.Pow((d - 0.055) / 0.020, 2));
                        }
                        var point = new System.Windows.Point(Lerp(pulseL, pulseR, u), pulseY + spike * resScale);
                        if (s == 0) sc.BeginFigure(point, false, false); else sc.LineTo(point, true, false);
                    }
                }
                ecg.Freeze();
                // The trace is drawn twice: 2.6 wide on the bloom layer and 1.25 wide on the front
                // layer.
                bloomDc.DrawGeometry(null, new Pen(new SolidColorBrush(WithAlpha(pal.BloomWide, envOp * 0.55)), 2.6 * resScale), ecg);
                fxFrontDc.DrawGeometry(null, new Pen(new SolidColorBrush(WithAlpha(pal.LineMid, envOp * 0.9)), 1.25 * resScale), ecg);
                if (head <= 1.0) {
                    DrawOpticalBokeh(fxFrontDc, Lerp(pulseL, pulseR, head), pulseY, 3.6 * resScale, pal.PeakColor, envOp * 0.92);
                }
            } else if (th == "amass_warm_snow_motes") {
                // Warm snow motes fall 28 past the box while drifting 34 right, taking ParticleA,
                // ParticleB or a third colour by i % 3.
                int motes = (int)Math.Round(18 * density);
                for (int i = 0; i < motes; i++) {
                    double cycle = 2.4 + (i % 4) * 0.55;
                    double lt = (localT + i * 0.27) % cycle / cycle;
                    double px = cx + ((i * 0.6180339) % 1.0) * cw + lt * 34 * resScale;
                    double py = cy - 8 * resScale + lt * (chh + 28 * resScale) + Math.Sin(localT * 2.1 + i) * 7 * resScale;
                    double op = Math.Sin(Math.PI * lt) * envOp * 0.80;
                    Color moteC = (i % 3 == 0) ? pal.ParticleA : (i % 3 == 1) ? pal.ParticleB : (pal.IsDarkInk ? pal.BaseMid : Colors.White);
                    DrawOpticalBokeh((i % 3 == 0) ? fxFrontDc : fxBackDc, px, py, (2.2 + (i % 4) * 1.1) * resScale, moteC, op, i % 2 == 0);
                }
            } else if (th == "amass_aurora_veil") {
                // Nine vertical bands sit evenly across the box, swaying and stretching. Each is
                // transparent at top and bottom, with its middle opacity between 0.04 and 0.24 of
                // envOp, and always on the back layer.
                int bands = 9;
                for (int i = 0; i < bands; i++) {
                    double phase = (i + 0.5) / bands;
                    double sx = Lerp(cx + 16 * resScale, cx + cw - 16 * resScale, phase) + Math.Sin(localT * 1.4 + i * 0.9) * 10 * resScale;
                    double h = (44 + 18 * Math.Sin(localT * 2.1 + i * 1.3)) * resScale;
                    double top = ev.ZhLine.CenterY - h * 0.55;
                    double bandOp = (0.14 + 0.10 * Math.Sin(localT * 1.8 + i)) * envOp;
                    Color bandC = (i % 2 == 0) ? pal.ParticleA : pal.ParticleB;
                    var bandGrad = new LinearGradientBrush { StartPoint = new System.Windows.Point(0, 0), EndPoint = new System.Windows.Point(0, 1) };
                    bandGrad.GradientStops.Add(new GradientStop(C(0, bandC.R, bandC.G, bandC.B), 0));
                    bandGrad.GradientStops.Add(new GradientStop(WithAlpha(bandC, bandOp), 0.5));
                    bandGrad.GradientStops.Add(new GradientStop(C(0, bandC.R, bandC.G, bandC.B), 1));
                    fxBackDc.DrawRectangle(bandGrad, null, new System.Windows.Rect(sx - 7 * resScale, top, 14 * resScale, h));
                }
            }
        } else if (th.StartsWith("amassp_")) {
            if (th == "amassp_lantern_bokeh") {
                Color[] lanternC = pal.IsDarkInk ? new Color[] {
                    C(255, 206, 72, 92), C(255, 214, 128, 56), C(255, 174, 86, 134)
                } : new Color[] {
                    C(255, 255, 114, 92), C(255, 255, 192, 98), C(255, 255, 134, 168)
                };
                // Lanterns rise from 8 below the box to 26 above it, large and faint, cycling
                // through three warm colours.
                int lanterns = (int)Math.Round(15 * density);
                for (int i = 0; i < lanterns; i++) {
                    double cycle = 3.0 + (i % 4) * 0.6, lt = (localT + i * 0.31) % cycle / cycle;
                    double px = cx + ((i * 0.6180339 + 0.04) % 1.0) * cw + Math.Sin(localT * 1.2 + i * 1.8) * 14 * resScale;
                    double py = cy + chh + 8 * resScale - lt * (chh + 34 * resScale);
                    double r = (5.5 + (i % 5) * 3.0) * resScale;
                    double op = Math.Sin(Math.PI * lt) * envOp * ((i % 3 == 0) ? 0.42 : 0.3);
                    DrawOpticalBokeh(fxBackDc, px, py, r, lanternC[i % lanternC.Length], op, true);
                }
            } else if (th == "amassp_velvet_roses") {
                // Velvet rose petals fall like the camellia, alternating two reds with matching
                // cores.
                int petals = (int)Math.Round(16 * density);
                for (int i = 0; i < petals; i++) {
                    double cycle = 2.8 + (i % 4) * 0.55, lt = (localT + i * 0.29) % cycle / cycle;
                    double px = cx + ((i * 0.7548776) % 1.0) * cw + Math.Sin(localT * 1.6 + i * 2.1) * 20 * resScale;
                    double py = cy - 12 * resScale + lt * (chh + 40 * resScale);
                    double op = Math.Sin(Math.PI * lt) * envOp * 0.88;
                    double faceness = 0.36 + 0.64 * Math.Abs(Math.Cos(localT * 2.2 + i * 1.3));
                    Color petalC = (i % 2 == 0) ? C(255, 198, 42, 78) : C(255, 224, 96, 128);
                    Color coreC = (i % 2 == 0) ? C(255, 255, 168, 186) : C(255, 255, 228, 234);
                    DrawRichSakuraPetal((i % 3 == 0) ? fxFrontDc : fxBackDc, px, py, (6.2 + (i % 3) * 2.0) * resScale, localT * 36 + i * 51, faceness, petalC, coreC, op);
                }
            } else if (th == "amassp_clover_confetti") {
                // Four fixed paper colours, picked by index.
                Color[] paperC = new Color[] {
                    C(255, 224, 92, 134), C(255, 72, 174, 162), C(255, 238, 168, 92), C(255, 152, 118, 206)
                };
                int clovers = (int)Math.Round(14 * density);
                for (int i = 0; i < clovers; i++) {
                    double cycle = 2.6 + (i % 4) * 0.5, lt = (localT + i * 0.33) % cycle / cycle;
                    double px = cx + ((i * 0.6180339 + 0.06) % 1.0) * cw + Math.Sin(localT * 1.8 + i * 1.9) * 18 * resScale;
                    double py = cy - 10 * resScale + lt * (chh + 38 * resScale);
                    double op = Math.Sin(Math.PI * lt) * envOp * 0.86;
                    Color col = paperC[i % paperC.Length];
                    var targetDc = (i % 3 == 0) ? fxFrontDc : fxBackDc;
                    // Even indices draw a four-lobed clover from four circles at 0.72 r around the
                    // centre, rotated as one. Odd indices draw a paper strip squashed by faceness
                    // (at least 0.24) and rotated. Each pushed transform is popped before the next
                    // particle.
                    if (i % 2 == 0) {
                        double r = (3.0 + (i % 3) * 0.9) * resScale;
                        double rot = localT * 34 + i * 40;
                        var tg = new TransformGroup();
                        tg.Children.Add(new RotateTransform(rot, px, py));
                        targetDc.PushTransform(tg);
                        var leafBrush = new SolidColorBrush(WithAlpha(col, op));
                        for (int k = 0; k < 4; k++) {
                            double ang = k * Math.PI / 2.0;
                            targetDc.DrawEllipse(leafBrush, null, new Point(px + Math.Cos(ang) * r * 0.72, py + Math.Sin(ang) * r * 0.72), r * 0.62, r * 0.62);
                        }
                        targetDc.Pop();
                    } else {
                        double faceness = Math.Max(0.24, Math.Abs(Math.Cos(localT * 3.2 + i)));
                        var tg = new TransformGroup();
                        tg.Children.Add(new ScaleTransform(1.0, faceness, px, py));
                        tg.Children.Add(new RotateTransform(localT * 52 + i * 33, px, py));
                        targetDc.PushTransform(tg);
                        targetDc.DrawRoundedRectangle(new SolidColorBrush(WithAlpha(col, op * 0.85)), null, new System.Windows.Rect(px - 4.8 * resScale, py - 1.6 * resScale, 9.6 * resScale, 3.2 * resScale), 1.0, 1.0);
                        targetDc.Pop();
                    }
                }
            }
        } else if (th.StartsWith("kgs_")) {
            if (th == "kgs_hydrangea_breeze") {
                // limit is the drawn fraction of the breeze line. It reaches 1 after max(0.95, 62%
                // of dur) and starts 0.06 ahead, so part of the line is visible from the first
                // frame.
                double limit = Clamp01((localT + 0.06) / Math.Max(0.95, dur * 0.62));
                // The breeze dims by up to 30% as localT moves from 76% of dur to the end.
                double breezeOp = envOp * 0.64 * (1 - 0.30 * SmoothStep(0.76, 1.0, localT / Math.Max(0.5, dur)));
                if (breezeOp > 0.02) {
                    var sg = new System.Windows.Media.StreamGeometry();
                    double tipX = cx, tipY = ev.ZhLine.CenterY;
                    using (var sc = sg.Open()) {
                        int samples = 32; int draw = Math.Max(2, (int)Math.Round(samples * limit));
                        double x0 = cx - 28 * resScale, width = cw + 56 * resScale, laneY = ev.ZhLine.CenterY + ev.ZhLine.LineHeight * 0.46;
                        for (int s = 0; s <= draw; s++) {
                            double u = (double)s / samples;
                            double px = x0 + width * u;
                            double py = laneY + Math.Sin(u * Math.PI * 2.2 - localT * 1.1) * 9.5 * resScale;
                            if (s == 0) sc.BeginFigure(new System.Windows.Point(px, py), false, false);
                            else sc.LineTo(new System.Windows.Point(px, py), true, true);
                            // tipX and tipY track the last point drawn. The bokeh sits there while
                            // the line is still growing (limit under 0.98).
                            tipX = px; tipY = py;
                        }
                    }
                    sg.Freeze();
                    var grad = new LinearGradientBrush { StartPoint = new System.Windows.Point(0, .5), EndPoint = new System.Windows.Point(1, .5) };
                    Color bc = pal.IsDarkInk ? C(255, 28, 86, 146) : C(255, 228, 246, 255);
                    grad.GradientStops.Add(new GradientStop(C(0, bc.R, bc.G, bc.B), 0));
                    grad.GradientStops.Add(new GradientStop(WithAlpha(bc, breezeOp), .2));
                    grad.GradientStops.Add(new GradientStop(WithAlpha(bc, breezeOp * 0.95), .85));
                    grad.GradientStops.Add(new GradientStop(C(0, bc.R, bc.G, bc.B), 1));
                    fxBackDc.DrawGeometry(null, new Pen(grad, 1.55 * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, sg);
                    if (limit < 0.98) DrawOpticalBokeh(fxFrontDc, tipX, tipY, 4.4 * resScale, pal.IsDarkInk ? C(255, 198, 138, 28) : C(255, 255, 244, 198), breezeOp * 0.9);
                }
                // Hydrangea florets cross left to right. Each is four ellipses around a white
                // centre, squashed and rotated inside one pushed transform.
                Color[] blue = pal.IsDarkInk ? new Color[] { C(255, 52, 112, 196), C(255, 108, 92, 192), C(255, 48, 138, 184) } : new Color[] { C(255, 142, 206, 255), C(255, 188, 174, 255), C(255, 168, 228, 252) };
                int petals = (int)Math.Round(15 * density);
                for (int i = 0; i < petals; i++) {
                    double cycle = 3 + (i % 4) * .6, lt = (localT + i * .35) % cycle / cycle;
                    double px = cx - 22 * resScale + lt * (cw + 44 * resScale), py = cy + ((i * .6180339 + .06) % .9) * chh + Math.Sin(localT * 2 + i * 2.1) * 13 * resScale;
                    double op = Math.Sin(Math.PI * lt) * envOp * (i % 3 == 0 ? .82 : .64);
                    if (op <= .03) continue;
                    double r = (4.4 + (i % 3) * 1.25) * resScale, faceness = .48 + .52 * Math.Abs(Math.Cos(localT * 1.9 + i * 1.4)), rot = localT * 28 + i * 47;
                    var targetDc = (i % 4 == 0) ? fxFrontDc : fxBackDc;
                    var petalTransform = new TransformGroup();
                    petalTransform.Children.Add(new ScaleTransform(1.0, faceness, px, py));
                    petalTransform.Children.Add(new RotateTransform(rot, px, py));
                    targetDc.PushTransform(petalTransform);
                    var petalB = new SolidColorBrush(WithAlpha(blue[i % blue.Length], op));
                    for (int k = 0; k < 4; k++) {
                        double a = k * Math.PI / 2;
                        targetDc.DrawEllipse(petalB, null, new Point(px + Math.Cos(a) * r * .76, py + Math.Sin(a) * r * .76), r * .66, r * .48);
                    }
                    targetDc.DrawEllipse(new SolidColorBrush(WithAlpha(Colors.White, op * .92)), null, new Point(px, py), r * .25, r * .25);
                    targetDc.Pop();
                }
            } else if (th == "kgs_sepia_film_motes") {
                // frame counts steps of 1/12, so every scratch and speck position below is
                // re-rolled 12 times per unit of localT, giving a flickering look.
                double frame = Math.Floor(localT * 12);
                for (int band = 0; band < 3; band++) {
                    // The sine of a frame-dependent value, times a large number and reduced with %
                    // 1, gives a fraction that changes unpredictably with each frame and band. The
                    // third band is dark and the other two pale.
                    double x = cx - 10 * resScale + (Math.Abs(Math.Sin(frame * (.91 + band * .37) + band * 31.7) * 14321.9) % 1) * (cw + 20 * resScale);
                    double op = envOp * (band == 0 ? .46 : .30) * (.65 + .35 * Math.Sin(frame * 2.1 + band));
                    var grad = new LinearGradientBrush { StartPoint = new System.Windows.Point(0, 0), EndPoint = new System.Windows.Point(0, 1) };
                    var c = band == 2 ? C(255, 86, 48, 24) : C(255, 250, 228, 188);
                    grad.GradientStops.Add(new GradientStop(C(0, c.R, c.G, c.B), 0)); grad.GradientStops.Add(new GradientStop(WithAlpha(c, op), .35));
                    grad.GradientStops.Add(new GradientStop(WithAlpha(c, op * .9), .7)); grad.GradientStops.Add(new GradientStop(C(0, c.R, c.G, c.B), 1));
                    fxFrontDc.DrawLine(new Pen(grad, (.95 + (band == 0 ? .35 : 0)) * resScale), new Point(x, cy - 28 * resScale), new Point(x + (band - 1) * 2.5 * resScale, cy + chh + 28 * resScale));
                }
                int specks = (int)Math.Round(16 * density);
                for (int i = 0; i < specks; i++) {
                    // Specks use the same per-frame fractions. For i % 4, 0 gives a large faint
                    // bokeh, 1 a short scratch at an angle taken from hu, and 2 or 3 a small dot.
                    double hu = Math.Abs(Math.Sin(frame * 1.73 + i * 12.9898) * 43758.5453) % 1, hv = Math.Abs(Math.Sin(frame * 2.17 + i * 78.233) * 19341.123) % 1;
                    double px = cx - 16 * resScale + hu * (cw + 32 * resScale);
                    double py = cy - 12 * resScale + hv * (chh + 24 * resScale);
                    double op = envOp * (0.36 + 0.36 * (i % 3 / 2.0));
                    if (i % 4 == 0) DrawOpticalBokeh(fxBackDc, px, py, (7.5 + i % 3 * 4) * resScale, C(255, 232, 162, 92), op * .56);
                    else if (i % 4 == 1) {
                        double len = (9 + i % 4 * 3.8) * resScale, ang = hu * 6.28;
                        fxFrontDc.DrawLine(new Pen(new SolidColorBrush(WithAlpha(C(255, 250, 226, 188), op * .74)), 1.05 * resScale), new Point(px, py), new Point(px + Math.Cos(ang) * len, py + Math.Sin(ang) * len));
                    }
                    else fxFrontDc.DrawEllipse(new SolidColorBrush(WithAlpha(C(255, 255, 236, 198), op * .8)), null, new Point(px, py), (1.7 + i % 2 * .7) * resScale, (1.7 + i % 2 * .7) * resScale);
                }
            } else if (th == "kgs_golden_papilio") {
                Color wing = pal.IsDarkInk ? C(255, 198, 132, 20) : C(255, 255, 208, 72);
                Color filament = pal.IsDarkInk ? C(255, 228, 174, 48) : C(255, 255, 246, 202);
                // At least four butterflies are drawn regardless of density, each crossing the box
                // left to right along a wave.
                int count = Math.Max(4, (int)Math.Round(7 * density));
                for (int i = 0; i < count; i++) {
                    double cycle = 3.4 + (i % 3) * .7, lt = (localT + i * .62) % cycle / cycle;
                    double x = cx - 18 * resScale + lt * (cw + 36 * resScale), wave = Math.Sin(lt * Math.PI * 2.5 + i * 1.7);
                    double y = cy + ((.16 + .68 * ((i * .6180339) % 1.0)) * chh) + wave * 20 * resScale;
                    // faceness flaps quickly between 0.22 and 1 and scales the wing width,
                    // producing wingbeats.
                    double faceness = .22 + .78 * Math.Abs(Math.Cos(localT * (7.2 + i % 3 * 1.2) + i * 1.9));
                    double op = Math.Sin(Math.PI * lt) * envOp * .92;
                    if (op <= .03) continue;
                    double span = (8.4 + (i % 3) * 2.1) * resScale, rot = Math.Cos(lt * Math.PI * 2.5 + i * 1.7) * 20 - 12;
                    var targetDc = (i % 2 == 0) ? fxFrontDc : fxBackDc;
                    var transform = new TransformGroup();
                    transform.Children.Add(new RotateTransform(rot, x, y));
                    targetDc.PushTransform(transform);
                    var hindWing = new StreamGeometry();
                    using (var sc = hindWing.Open()) {
                        // side values of -1 and +1 build mirrored wings in one geometry. Each wing
                        // is a closed, filled figure made of two curves and a line back toward the
                        // body.
                        for (int side = -1; side <= 1; side += 2) {
                            double s = side * faceness;
                            sc.BeginFigure(new System.Windows.Point(x, y - span * .12), true, true);
                            sc.BezierTo(new System.Windows.Point(x + s * span * .78, y - span * 1.20), new System.Windows.Point(x + s * span * 1.44, y - span * .56), new System.Windows.Point(x + s * span * .98, y + span * .16), true, true);
                            sc.BezierTo(new System.Windows.Point(x + s * span * .86, y + span * .76), new System.Windows.Point(x + s * span * .56, y + span * 1.24), new System.Windows.Point(x + s * span * .26, y + span * .84), true, true);
                            sc.LineTo(new System.Windows.Point(x, y + span * .36), true, true);
                        }
                    }
                    hindWing.Freeze();
                    // With an angle of 90 degrees, the Color, Color, angle constructor runs the
                    // gradient vertically, from the filament colour at the top to the wing colour
                    // at the bottom.
                    var wingBrush = new LinearGradientBrush(WithAlpha(filament, op), WithAlpha(wing, op * .94), 90);
                    targetDc.DrawGeometry(wingBrush, new Pen(new SolidColorBrush(WithAlpha(Colors.White, op * .58)), .75 * resScale), hindWing);
                    targetDc.Pop();
                    // Four trail dots follow each butterfly at earlier points on its path, 0.042
                    // apart, fading and shrinking. Dots that would fall before the path start are
                    // skipped. They are drawn after Pop, so the wing rotation does not affect
                    // them.
                    for (int j = 1; j <= 4; j++) {
                        double a = lt - j * .042; if (a <= .02) continue;
                        double ax = cx - 18 * resScale + a * (cw + 36 * resScale), ay = cy + ((.16 + .68 * ((i * .6180339) % 1.0)) * chh) + Math.Sin(a * Math.PI * 2.5 + i * 1.7) * 20 * resScale + (j - 2) * 3.4 * resScale;
                        fxBackDc.DrawEllipse(new SolidColorBrush(WithAlpha(filament, op * (.64 - j * .13))), null, new Point(ax, ay), (2.1 - j * .32) * resScale, (2.1 - j * .32) * resScale);
                    }
                }
            }
        } else if (th.StartsWith("kgsed_")) {
            if (th == "kgsed_album_dust_rails") {
                double settle = EaseOutCubic(Clamp01(localT / Math.Max(0.55, dur * 0.24)));
                double railOp = envOp * 0.56;
                if (railOp > .02) {
                    // The rail sits just left of the box for the vertical_left anchor and just
                    // right of it otherwise. It grows downward over max(0.55, 24% of dur).
                    double rx = ev.Anchor == "vertical_left" ? cx - 10 * resScale : cx + cw + 10 * resScale, top = cy - 6 * resScale;
                    double bottom = top + (chh + 12 * resScale) * settle;
                    var grad = new LinearGradientBrush { StartPoint = new System.Windows.Point(0, 0), EndPoint = new System.Windows.Point(0, 1) };
                    grad.GradientStops.Add(new GradientStop(C(0, pal.LineMid.R, pal.LineMid.G, pal.LineMid.B), 0));
                    grad.GradientStops.Add(new GradientStop(WithAlpha(pal.LineMid, railOp), .14));
                    grad.GradientStops.Add(new GradientStop(WithAlpha(pal.LineMid, railOp * .9), .86));
                    grad.GradientStops.Add(new GradientStop(C(0, pal.LineMid.R, pal.LineMid.G, pal.LineMid.B), 1));
                    fxBackDc.DrawLine(new Pen(grad, 1.35 * resScale), new Point(rx, top), new Point(rx, bottom));
                }
                // Dust motes re-roll per frame like the sepia specks. For i % 4, 0 gives a bokeh,
                // 1 a short vertical tick and 2 or 3 a dot.
                double frame = Math.Floor(localT * 12);
                int motes = (int)Math.Round(12 * density);
                for (int i = 0; i < motes; i++) {
                    double hu = Math.Abs(Math.Sin(frame * 1.41 + i * 17.31) * 31415.9 % 1) , hv = Math.Abs(Math.Sin(frame * 1.93 + i * 43.17) * 27182.8 % 1);
                    double x = cx - 12 * resScale + hu * (cw + 24 * resScale), y = cy - 8 * resScale + hv * (chh + 16 * resScale);
                    double op = envOp * (0.34 + 0.34 * (i % 3 / 2.0));
                    if (i % 4 == 0) DrawOpticalBokeh(fxBackDc, x, y, (5.8 + (i % 3) * 2.6) * resScale, pal.ParticleB, op * .44, false);
                    else if (i % 4 == 1) {
                        double span = (10 + (i % 3) * 4.5) * resScale;
                        fxFrontDc.DrawLine(new Pen(new SolidColorBrush(WithAlpha(pal.ParticleA, op * .42)), .85 * resScale), new Point(x, y - span * .5), new Point(x, y + span * .5));
                    } else fxFrontDc.DrawEllipse(new SolidColorBrush(WithAlpha(pal.ParticleA, op * .62)), null, new Point(x, y), (1.35 + i % 2 * .55) * resScale, (1.35 + i % 2 * .55) * resScale);
                }
            } else if (th == "kgsed_seasonal_sunmotes") {
                // Sun motes fall from 12 above the box to 12 below it. Every third is a large
                // bokeh. The others are small ellipses, squashed by aspect and rotated in a pushed
                // transform, and they go to the front layer only when i % 4 is 1.
                int count = (int)Math.Round(14 * density);
                for (int i = 0; i < count; i++) {
                    double cycle = 3.2 + (i % 4) * .65, lt = (localT + i * .43) % cycle / cycle;
                    double x = cx - 14 * resScale + ((i * .6180339) + .08) % .92 * (cw + 28 * resScale) + Math.Sin(lt * Math.PI * 2 + i) * 10 * resScale;
                    double y = cy - 12 * resScale + lt * (chh + 24 * resScale);
                    double op = Math.Sin(Math.PI * lt) * envOp * (i % 3 == 0 ? .68 : .48);
                    if (op <= .03) continue;
                    Color pollen = i % 2 == 0 ? pal.ParticleA : pal.ParticleB;
                    if (i % 3 == 0) DrawOpticalBokeh(fxBackDc, x, y, (6.2 + (i % 3) * 2.8) * resScale, pollen, op * .56, false);
                    else {
                        double r = (3.6 + (i % 3) * 1.1) * resScale, rot = localT * 34 + i * 53;
                        double aspect = .35 + .65 * Math.Abs(Math.Cos(localT * 2.1 + i * 1.3));
                        var transform = new TransformGroup();
                        transform.Children.Add(new ScaleTransform(1.0, aspect, x, y));
                        transform.Children.Add(new RotateTransform(rot, x, y));
                        var targetTransformDc = (i % 4 == 1) ? fxFrontDc : fxBackDc;
                        targetTransformDc.PushTransform(transform);
                        targetTransformDc.DrawEllipse(new SolidColorBrush(WithAlpha(pollen, op * .72)), null, new Point(x, y), r * 1.15, r * .52);
                        targetTransformDc.Pop();
                    }
                }
            } else if (th == "kgsed_rain_glass_threads") {
                // drift = -285 gives a slant of -0.285, so each thread leans left as it falls. Its
                // start also shifts by 0.16 of that slant per unit of y below cy. A 20-long thread
                // ends 5.7 to the left of its start.
                int count = (int)Math.Round(18 * density), drift = -285;
                for (int i = 0; i < count; i++) {
                    double cycle = .85 + (i % 4) * .18, lt = (localT + i * .29) % cycle / cycle;
                    double x = cx - 8 * resScale + ((i * .6180339 + .05) % .94) * (cw + 18 * resScale), y = cy - 18 * resScale + lt * (chh + 36 * resScale);
                    double sx = x + (y - cy) * (drift / 1000.0) * .16, len = (20 + (i % 3) * 9) * resScale;
                    double op = Math.Sin(Math.PI * lt) * envOp * (i % 3 == 0 ? .62 : .40);
                    if (op <= .03) continue;
                    var targetDc = (i % 3 == 0) ? fxFrontDc : fxBackDc;
                    Color thread = i % 2 == 0 ? pal.ParticleA : C(255, 224, 236, 246);
                    targetDc.DrawLine(new Pen(new SolidColorBrush(WithAlpha(thread, op)), (0.95 + (i % 2) * 0.35) * resScale), new Point(sx, y), new Point(sx + drift / 1000.0 * len, y + len));
                }
            } else if (th == "kgsed_constellation_sakura") {
                // On light ink, a six-node vertical constellation grows down the left side of the
                // text. Dark ink gets drifting petals instead.
                if (!pal.IsDarkInk) {
                    int n = 6; var xs = new double[n]; var ys = new double[n]; double spread = EaseOutCubic(Clamp01(localT / Math.Max(0.9, dur * 0.48)));
                    double x0 = ev.Anchor == "vertical_left" ? cx - 10 * resScale : cx - 14 * resScale;
                    double[] offsets = new double[] { -2, 7, -5, 5, -6, 3 };
                    for (int i = 0; i < n; i++) {
                        double u = (double)i / (n - 1); xs[i] = x0 + offsets[i % offsets.Length] * resScale;
                        // Nodes are spaced evenly downward from 14 below the box top across at
                        // least 40 units. The offsets list gives them a slight zigzag.
                        ys[i] = cy + 14 * resScale + u * Math.Max(40, chh - 28 * resScale);
                    }
                    double drawn = spread * (n - 1);
                    for (int i = 0; i < n - 1; i++) { double seg = Clamp01(drawn - i); if (seg <= .01) continue;
                        double nx = Lerp(xs[i], xs[i + 1], seg), ny = Lerp(ys[i], ys[i + 1], seg);
                        fxBackDc.DrawLine(new Pen(new SolidColorBrush(WithAlpha(pal.ParticleA, envOp * .34)), .85 * resScale), new Point(xs[i], ys[i]), new Point(nx, ny));
                    }
                    // A node appears 0.65 ahead of the segment that reaches it and grows with
                    // nodeState. It is a four-point star with inner points at 28% of r, plus a
                    // faint bokeh.
                    for (int i = 0; i < n; i++) { double nodeState = Clamp01(drawn - i + .65); if (nodeState <= .02) continue;
                        double pulse = .62 + .38 * Math.Sin(localT * 3.8 + i * 1.9), r = (2.4 + (i % 3) * .8) * resScale * nodeState;
                        Color petal = i % 2 == 0 ? pal.ParticleA : pal.ParticleB;
                        var star = new StreamGeometry();
                        using (var sc = star.Open()) {
                            double span = r * .28;
                            sc.BeginFigure(new Point(xs[i], ys[i] - r), true, true);
                            sc.LineTo(new Point(xs[i] + span, ys[i] - span), true, true);
                            sc.LineTo(new Point(xs[i] + r, ys[i]), true, true);
                            sc.LineTo(new Point(xs[i] + span, ys[i] + span), true, true);
                            sc.LineTo(new Point(xs[i], ys[i] + r), true, true);
                            sc.LineTo(new Point(xs[i] - span, ys[i] + span), true, true);
                            sc.LineTo(new Point(xs[i] - r, ys[i]), true, true);
                            sc.LineTo(new Point(xs[i] - span, ys[i] - span), true, true);
                        }
                        star.Freeze();
                        fxBackDc.DrawGeometry(new SolidColorBrush(WithAlpha(petal, envOp * pulse * .82)), null, star);
                        DrawOpticalBokeh(fxBackDc, xs[i], ys[i], r * 1.6, petal, envOp * pulse * .22);
                    }
                } else {
                    int petals = (int)Math.Round(15 * density);
                    for (int i = 0; i < petals; i++) {
                        double cycle = 3 + (i % 4) * .55, lt = (localT + i * .37) % cycle / cycle;
                        // Dark-ink petals cross right to left, from 24 past the right edge to 28
                        // before the left edge. Each is a notched petal shape, squashed and
                        // rotated inside a pushed transform.
                        double x = cx + cw + 24 * resScale - lt * (cw + 52 * resScale);
                        double y = cy - 10 * resScale + ((i * .6180339 + lt * .42) % 1.0) * (chh + 20 * resScale) + Math.Sin(localT * 2.2 + i * 1.7) * 14 * resScale;
                        double op = Math.Sin(Math.PI * lt) * envOp * (i % 3 == 0 ? .84 : .64);
                        if (op <= .03) continue;
                        double r = (5.2 + (i % 3) * 1.5) * resScale, rot = localT * 42 + i * 61;
                        double faceness = .38 + .62 * Math.Abs(Math.Cos(localT * 2.4 + i * 1.3));
                        var targetDc = (i % 3 == 0) ? fxFrontDc : fxBackDc;
                        var transform = new TransformGroup();
                        transform.Children.Add(new ScaleTransform(1.0, faceness, x, y));
                        transform.Children.Add(new RotateTransform(rot, x, y));
                        targetDc.PushTransform(transform);
                        var s = new StreamGeometry();
                        using (var sc = s.Open()) {
                            sc.BeginFigure(new Point(x, y + r * .72), true, true);
                            sc.BezierTo(new Point(x - r * .86, y + r * .16), new Point(x - r * .68, y - r * .78), new Point(x - r * .16, y - r * .62), true, true);
                            sc.LineTo(new Point(x, y - r * .36), true, true);
                            sc.LineTo(new Point(x + r * .16, y - r * .62), true, true);
                            sc.BezierTo(new Point(x + r * .68, y - r * .78), new Point(x + r * .86, y + r * .16), new Point(x, y + r * .72), true, true);
                        }
                        s.Freeze();
                        Color petal = i % 2 == 0 ? pal.ParticleA : pal.ParticleB;
                        targetDc.DrawGeometry(new SolidColorBrush(WithAlpha(petal, op)), new Pen(new SolidColorBrush(WithAlpha(Colors.White, op * .55)), .65 * resScale), s);
                        targetDc.Pop();
                    }
                }
            }
        } else if (th == "hanabi_filament_bloom") {
            Color[] colors = new Color[] {
                C(255, 244, 102, 76), C(255, 252, 212, 82), C(255, 92, 232, 222), C(255, 236, 104, 198)
            };
            // Four one-shot fireworks sit at fixed fractions of the line width and fixed offsets
            // from its centre. They start at 0, 0.55, 1.05 and 1.45 and last 1.35 each, so after
            // localT 2.8 none of them draws.
            double[] ux = new double[] { .22, .78, .48, .86 }, uy = new double[] { -14, -8, 10, 14 }, start = new double[] { 0, .55, 1.05, 1.45 };
            for (int b = 0; b < 4; b++) {
                double t = Clamp01((localT - start[b]) / 1.35);
                if (t <= .01 || t >= .99) continue;
                double ease = EaseOutCubic(t), op = SmoothStep(0, .10, t) * (1 - SmoothStep(.58, 1, t)) * envOp * .92;
                double ox = ev.ZhLine.StartX + ev.ZhLine.TotalWidth * ux[b], oy = ev.ZhLine.CenterY + uy[b] * resScale;
                int rays = 26;
                for (int r = 0; r < rays; r++) {
                    double ang = r * (Math.PI * 2 / rays) + (r % 2) * .08 + b * .3;
                    double rr = (42 + (r % 3) * 16) * resScale, rr0 = rr * ease;
                    // A ray's inner end only starts following after ease passes 0.36, so early
                    // rays are solid from the centre. The outer end drops 15 * t^2 and the inner
                    // end only 8 * t^2, so rays bend downward. A white bokeh caps each tip until t
                    // reaches 0.74.
                    double trail = rr * Math.Max(0, ease - .36), gravity = 15 * resScale * t * t;
                    double bend = 8 * resScale * t * t;
                    Point p0 = new Point(ox + Math.Cos(ang) * trail, oy + Math.Sin(ang) * trail + bend);
                    Point p1 = new Point(ox + Math.Cos(ang) * rr0, oy + Math.Sin(ang) * rr0 + gravity);
                    fxFrontDc.DrawLine(new Pen(new SolidColorBrush(WithAlpha(colors[b], op)), 1.0 * resScale + (r % 2) * .45 * resScale) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round }, p0, p1);
                    if (t < .74) DrawOpticalBokeh(fxFrontDc, p1.X, p1.Y, 2.0 * resScale, Colors.White, op * .9);
                }
            }
        }
    }
}
    }
}
