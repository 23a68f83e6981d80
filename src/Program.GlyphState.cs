/*
 * Builds the animation state of one lyric glyph for one instant. ComputeGlyphState starts from a
 * GlyphAnimState whose defaults describe a glyph at rest, then derives a motion factor and the
 * karaoke lit/hit values. A chain of checks on ev.Preset follows, and the matching branch writes
 * transforms, opacity and effect-progress fields and returns at once. Time arrives as localT
 * (seconds into the event), dur, and remT (seconds left), plus fade lengths from the event; when
 * the glyph has a cue, its start, length and intensity replace the per-index stagger. A preset
 * string that matches no branch, null included, falls through to the generic stroke-write block at
 * the end.
 */
using System;

namespace GalgameDorvolin {
    internal partial class Program {
        // ─── glyph animation state ───
        class GlyphAnimState {
            /// <summary>
            /// Fields a preset leaves alone keep these defaults: full opacity, unit scale, and no
            /// offset, rotation or skew. Fields whose own comments treat a negative value as "off"
            /// default to -1, so a preset enables that effect by writing a value of 0 or more.
            /// Fields defaulting to 0 or 1 are read as amounts instead.
            /// </summary>
            public double Opacity = 1, ScaleX = 1, ScaleY = 1, Dx = 0, Dy = 0;
            public double RotZ = 0, SkewX = 0, SkewY = 0;
            /// <summary>
            /// KaraLit and KaraHit are filled before any preset branch runs, so presets can scale
            /// bounce, size and tilt by KaraHit. On the cue path KaraHit is multiplied by min(1.3,
            /// cueIntensity), so it can exceed 1 for strong cues.
            /// </summary>
            public double KaraLit = 0, KaraHit = 0;
            public double PrismOffset = 0;
            public double SliceSep = 0;
            public double ShatterProg = 0;
            /// <summary>
            /// Defaults to 1 (fully written), so presets that never touch it report a finished
            /// glyph. The stroke presets below drive it up from 0 during their appear phase.
            /// </summary>
            public double StrokeWrite = 1;     // 0..1 calligraphic write progress
            public double GlintPos = -1;       // sweep highlight position along line (0..1), <0 = none
            public double CurtainProg = -1;    // curtain progress 0..1
            public double MirrorFoldY = 1;     // vertical mirror fold, negative = inverted reflection
            public double ImpactRingProg = -1; // radial shockwave ring progress 0..1
            public double ImpactX = 0;         // shockwave center x
            public double ImpactY = 0;         // shockwave center y
            /// <summary>
            /// Written by sakura_reassemble. The early return for a cue that has not started also
            /// sets ReassembleIn to 0, alongside zero opacity.
            /// </summary>
            public double ReassembleIn = 1;    // particle convergence entrance 0..1
            public double ReassembleOut = 0;   // particle dissolve exit 0..1
            public double EchoStrength = 0;    // retained ghost-trail strength
            public double EchoDx = 0;          // ghost-trail horizontal offset
            public double EchoDy = 0;          // ghost-trail vertical offset
            public double SpotlightMul = 1;    // spotlight reveal brightness multiplier
            /// <summary>
            /// Stays at the centre value 0.5 except in hinge_drop_pendulum, which sets 0 before
            /// rotating the glyph.
            /// </summary>
            public double PivotYFrac = 0.5;    // transform pivot as glyph-height fraction
            public double DiagBlindProg = -1;  // diagonal blind shutter progress 0..1
            public double SplitFlapFold = -1;  // split-flap mechanical fold progress 0..1
            /// <summary>
            /// Presets that draw strokes override this default, with values between 0.14 and 0.48
            /// in this method.
            /// </summary>
            public double StrokeFillDelay = 0.35; // when stroke outline yields to solid fill
            public double RadicalProg = 0;     // radical disassembly/assembly progress 0..1
            /// <summary>
            /// Set only by glyph_scramble_decode, to a position in ScrambleChars computed modulo
            /// its length while the scramble phase runs.
            /// </summary>
            public int ScrambleIdx = -1;       // deterministic scramble glyph index, -1 = original glyph
            public double InterlaceProg = 0;   // multi-strip interlace progress 0..1
            public double IrisProg = -1;       // circular iris aperture progress 0..1
            public double InkBlotProg = -1;    // amorphous ink blot progress 0..1
            public double MorphCoreProg = -1;  // glowing morph core progress 0..1
            public double ExtrudeDepth = 0;    // 3D extrude/shadow depth 0..1
            public double BubbleProg = -1;     // elastic bubble pop/converge progress 0..1
            public double GhostScale = 1;      // expanded ghost/anticipation scale
            public double GhostOpacity = 0;    // expanded ghost/anticipation opacity
            public double DefocusSpread = 0;  // cinema blur/focus outward blur distance
            public double MaskSlideProg = -1; // clean mask slide progress 0..1
            public double KatanaCleaveProg = 0;
            public double CrystalFacetProg = -1;
            public double PrismSliceProg = 0;
            public double SlitIrisProg = -1;
            public double GratingInterlaceProg = 0;
            public double RainbowGratingProg = 0;
            public double GratingShutterProg = -1;
            public double RainbowSheenOp = 0;
            public double HexCrystalProg = -1;
            public double FrostThawProg = -1;
            public double TwinkleGlintOp = 0;
            public double InnerSheenBoost = 0;
            public double FlutedGlassProg = 0;
            public double WireFillProg = -1;
            public double AnamorphicOvalDefocus = 0;
            public double LuxuryRadicalProg = 0;
            public double ChiaroscuroProg = -1;
            public double AnamorphicStreakOp = 0;
            public double MidWireFlash = 0;
            public double MidContourEcho = -1;
            public bool SubShowAlt = false;
            public double SubMorphT = -1;
            public double MidEnergy = 0;
        }

        /// <summary>
        /// Allocates a new GlyphAnimState per call and shares no state between calls. Exit phases
        /// are measured from remT, so they line up with the end of the event whatever dur is.
        /// resScale multiplies fixed pixel distances; offsets derived from g.H, g.W or line
        /// geometry are used without it. isJp picks smaller karaoke bounces, a different lighting
        /// threshold in the non-cue sweep, and turns off twinkle and streak overlays in several
        /// presets.
        /// </summary>
        static GlyphAnimState ComputeGlyphState(CompiledEvent ev, CompiledLine line, GlyphInfo g,
            bool isJp, double resScale, double localT, double dur, double remT) {

            var a = new GlyphAnimState();
            double fiT = ev.FadeIn, foT = ev.FadeOut;
            // Floored at 1 so the stagger terms fiTBase * k / charCount stay finite for a line
            // with no glyphs.
            int charCount = Math.Max(1, line.Glyphs.Count);
            // NormU serves as the glyph's position along the line: karaoke thresholds,
            // centre-distance delays and side signs all compare it with 0 to 1, with 0.5 as the
            // middle.
            double normU = g.NormU;

            // Without a cue, glyphT stays equal to localT. Presets that read glyphT for cued
            // glyphs apply their own index stagger to localT in the non-cue case.
            double glyphT = localT;
            // Keeps the event's own fade-in length, because the cue branch may replace fiT.
            // Stagger steps and glint start times read fiTBase so they do not shift with cue
            // intensity.
            double fiTBase = fiT;
            // Without a cue the intensity is 1, which leaves multiplications by cueIntensity
            // (jolt, flare and breath amplitudes) unchanged.
            double cueIntensity = g.HasCue ? g.CueIntensity : 1.0;

            // Damps karaoke-driven bounce in many presets. A non-empty RhythmStyle or MotionMode
            // "calm" gives 0, which removes those terms; "gentle" gives 0.25; the eclipse_obsidian
            // and editorial_glass art styles give 0.62; everything else gives 1. RhythmStyle is
            // checked first, so it wins over MotionMode.
            double motionFinal = !string.IsNullOrEmpty(ev.RhythmStyle) ? 0.0
                : ev.MotionMode == "calm" ? 0.0
                : ev.MotionMode == "gentle" ? 0.25
                : (ev.ArtStyle == "eclipse_obsidian" || ev.ArtStyle == "editorial_glass") ? 0.62 : 1.0;

            // 卡拉OK進度（cue 優先，fallback 到 KaraStart/EndFrac）
            if (g.HasCue) {
                // cueLocalT is measured from the glyph's cue start, so all cue timing below
                // ignores where the event began.
                double cueLocalT = localT - g.CueStart;
                // Before its cue, the glyph returns invisible with ReassembleIn 0, ShatterProg 1
                // and CurtainProg 0, so presets reading those fields also draw nothing. No preset
                // branch runs in that case.
                if (cueLocalT < 0) { a.Opacity = 0; a.ReassembleIn = 0; a.ShatterProg = 1; a.CurtainProg = 0; return a; }
                // Subtracts the per-character delay inside the cue and floors the result at 0, so
                // appearance timers for cued glyphs start from zero rather than going negative.
                glyphT = Math.Max(0, cueLocalT - g.CueCharLocalDelay);
                // Strong cues shorten the fade-in. Example: fiTBase 0.5 and CueDur 1.0 give
                // max(0.18, 0.34) = 0.34, then min(0.5, 0.34) = 0.34 seconds.
                if (cueIntensity >= 1.25) {
                    fiT = Math.Min(fiTBase, Math.Max(0.18, g.CueDur * 0.34));
                } else if (cueIntensity <= 0.75) {
                    // Weak cues lengthen the fade-in to at least 0.42 seconds, but no longer than
                    // 56% of the cue. Example: fiTBase 0.3 and CueDur 1.0 give min(0.42, 0.56) =
                    // 0.42.
                    fiT = Math.Min(Math.Max(fiTBase, 0.42), g.CueDur * 0.56);
                } else {
                    // Mid-intensity cues keep fiTBase unless it exceeds max(0.24, 44% of the cue).
                    // Example: CueDur 0.4 gives max(0.24, 0.176) = 0.24.
                    fiT = Math.Min(fiTBase, Math.Max(0.24, g.CueDur * 0.44));
                }
                // The karaoke sweep crosses the cue in 90% of its duration, with a floor of 0.14
                // seconds. Example: CueDur 1.0 and cueLocalT 0.45 give cuePos 0.45 / 0.9 = 0.5.
                double cuePos = cueLocalT / Math.Max(0.14, g.CueDur * 0.9);
                double dC = cuePos - g.CueCharU;
                // dC is how far the sweep has passed this character's position inside the cue.
                // KaraLit rises as dC goes from -0.10 to 0.08, so lighting begins slightly before
                // the sweep reaches the character.
                a.KaraLit = SmoothStep(-0.10, 0.08, dC);
                // KaraHit is a Gaussian pulse centred where the sweep meets the character: at dC =
                // 0.16 the first factor is e^-1, about 0.37. The two SmoothStep factors fade it in
                // at the cue start and out in the last 0.18 seconds of the event, and intensity
                // scales it up to 1.3.
                a.KaraHit = Math.Exp(-Math.Pow(dC / 0.16, 2)) * SmoothStep(0, 0.05, cueLocalT) * SmoothStep(0, 0.18, remT) * Math.Min(1.3, cueIntensity);
            } else {
                // Non-cue fallback: the sweep runs from KaraStartFrac to KaraEndFrac of the event.
                // Example: dur 4 with fractions 0.1 and 0.9 gives startT 0.4 and endT 3.6.
                double startT = dur * ev.KaraStartFrac, endT = dur * ev.KaraEndFrac;
                // Continuing the example, localT 2.0 gives pos = 1.6 / 3.2 = 0.5. If endT is not
                // after startT, pos is 1, which treats the sweep as already finished.
                double pos = (endT > startT) ? (localT - startT) / (endT - startT) : 1.0;
                // Japanese lines light a glyph when pos reaches normU. Other lines use normU -
                // 0.04 (floored at 0), so they light slightly earlier.
                double threshold = isJp ? normU : Math.Max(0, normU - 0.04);
                double d = pos - threshold;
                a.KaraLit = SmoothStep(-0.08, 0.05, d);
                // The non-cue hit pulse is narrower (width 0.095) and fades in over the first 0.14
                // seconds of the event and out over its last 0.25 seconds.
                a.KaraHit = Math.Exp(-Math.Pow(d / 0.095, 2)) * SmoothStep(0, 0.14, localT) * SmoothStep(0, 0.25, remT);
            }

            // From here on, each branch follows the same recipe. appearT is the time since this
            // glyph's entrance began, appearU that time divided by an entrance length, exitU how
            // far into the closing window remT has come, and the eases of those two drive offsets,
            // scale and opacity. Each branch returns, so branch order only matters if two branches
            // tested the same name.
            if (ev.Preset == "ghost_echo_settle") {
                // Expanded, diffuse ghost converges into the resting glyph; exits by reverse-contracting.
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.022, fiTBase * 0.52 / charCount);
                // The entrance length for cued glyphs is tied to the adjusted fiT and bounded to
                // 0.24..0.36 seconds. Non-cue glyphs use the event fade-in with a 0.26-second
                // floor.
                double appearDur = g.HasCue ? Math.Max(0.24, Math.Min(0.36, fiT * 1.10)) : Math.Max(0.26, fiTBase * 1.05);
                double appearU = Clamp01(appearT / appearDur);
                double appearEase = EaseOutQuart(appearU);
                double exitDur = Math.Max(0.24, foT);
                // exitU grows as remT shrinks. Example: foT 0.4 gives exitDur 0.4, so remT 0.1
                // yields 1 - 0.25 = 0.75, and any remT of 0.4 or more gives a raw value of 0 or
                // below before Clamp01.
                double exitU = Clamp01(1.0 - remT / exitDur);
                double exitEase = EaseInOutQuad(exitU);

                // The glyph settles downward from 4.2 * resScale during the entrance and moves 2.6
                // * resScale the other way on exit. Both terms use resScale, so the travel scales
                // with output resolution.
                a.Dy = 4.2 * resScale * (1 - appearEase) - 2.6 * resScale * exitEase;
                double s = Lerp(1.035, 1.0, appearEase);
                a.ScaleX = s; a.ScaleY = s;
                a.Opacity = SmoothStep(0, 0.52, appearU) * (1 - exitEase);

                // The ghost follows a sine hump over the entrance. sin(pi * u^0.72) peaks where
                // u^0.72 = 0.5, at about u = 0.38, with a maximum opacity of 0.30 that fades along
                // with the exit.
                if (appearU > 0.01 && appearU < 0.96) {
                    a.GhostScale = Lerp(1.42, 1.02, appearEase);
                    a.GhostOpacity = Math.Sin(Math.PI * Math.Pow(appearU, 0.72)) * 0.30 * (1 - exitEase);
                } else if (exitU > 0.02 && exitU < 0.95) {
                    a.GhostScale = Lerp(1.02, 1.18, exitEase);
                    a.GhostOpacity = Math.Sin(Math.PI * exitU) * 0.16;
                }
                return a;
            }

            // Blur-to-focus entrance. The glyph rises from 6.5 * resScale while its defocus spread
            // clears, and exits with the opposite offset and a returning blur.
            if (ev.Preset == "cinema_blur_focus") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.020, fiTBase * 0.50 / charCount);
                double appearDur = g.HasCue ? Math.Max(0.25, Math.Min(0.38, fiT * 1.15)) : Math.Max(0.28, fiTBase * 1.10);
                double appearU = Clamp01(appearT / appearDur);
                double appearEase = EaseOutQuart(appearU);
                double exitDur = Math.Max(0.24, foT);
                double exitU = Clamp01(1.0 - remT / exitDur);
                double exitEase = EaseInCubic(exitU);

                a.Dy = 6.5 * resScale * (1 - appearEase) - 4.2 * resScale * exitEase;
                // When appearEase is 0 the spread term is 6.8 * resScale, and the 1.35 power makes
                // it fall away faster than the ease itself. The exit term contributes up to 5.2 *
                // resScale when exitEase reaches 1.
                a.DefocusSpread = (6.8 * Math.Pow(1 - appearEase, 1.35) + 5.2 * Math.Pow(exitEase, 1.25)) * resScale;
                a.Opacity = SmoothStep(0, 0.60, appearU) * (1 - exitEase);
                return a;
            }

            // Slides through a mask. MaskSlideProg follows the entrance ease, and the glyph
            // travels from 14.5 * resScale, the largest rise among these soft presets.
            if (ev.Preset == "mask_slide_clean") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.018, fiTBase * 0.45 / charCount);
                double appearDur = g.HasCue ? Math.Max(0.22, Math.Min(0.32, fiT * 0.98)) : Math.Max(0.24, fiTBase * 0.95);
                double appearU = Clamp01(appearT / appearDur);
                double appearEase = EaseOutQuart(appearU);
                double exitDur = Math.Max(0.22, foT);
                double exitU = Clamp01(1.0 - remT / exitDur);
                double exitEase = EaseInOutQuad(exitU);

                // MaskSlideProg is the only non-default effect field this preset writes; the rest
                // of the state keeps its resting defaults.
                a.MaskSlideProg = appearEase;
                a.Dy = 14.5 * resScale * (1 - appearEase) - 3.0 * resScale * exitEase;
                a.Opacity = SmoothStep(0, 0.34, appearU) * (1 - exitEase);
                return a;
            }

            // Stroke-write entrance. A longer appear window (at least 0.34 seconds without a cue)
            // gives the stroke time to draw before the glyph settles.
            if (ev.Preset == "refined_stroke_write") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.028, fiTBase * 0.65 / charCount);
                double appearDur = g.HasCue ? Math.Max(0.28, Math.Min(0.46, fiT * 1.30)) : Math.Max(0.34, fiTBase * 1.25);
                double appearU = Clamp01(appearT / appearDur);
                double appearEase = EaseOutCubic(appearU);
                double exitDur = Math.Max(0.26, foT);
                double exitU = Clamp01(1.0 - remT / exitDur);
                double exitEase = EaseInOutQuad(exitU);

                a.StrokeWrite = appearEase;
                // 0.20 hands the outline over to the solid fill earlier than the 0.35 default.
                a.StrokeFillDelay = 0.20;
                a.Dy = 3.0 * resScale * (1 - appearEase) - 2.0 * resScale * exitEase;
                // Opacity reaches full within the first 16% of the entrance, so the drawing stroke
                // is visible almost from the start.
                a.Opacity = SmoothStep(0, 0.16, appearU) * (1 - exitEase);
                return a;
            }

            // Ink-bleed write. An ink blot, stroke drawing, shrink from 1.14 scale and sheen
            // combine on entry; the exit drifts sideways and blurs.
            if (ev.Preset == "wafu_ink_bleed_write") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.022, fiTBase * 0.52 / charCount);
                double appearDur = g.HasCue ? Math.Max(0.24, Math.Min(0.36, fiT * 1.15)) : Math.Max(0.30, fiTBase * 1.15);
                double appearU = Clamp01(appearT / appearDur);
                double appearEase = EaseOutQuart(appearU);
                double exitDur = Math.Max(0.28, foT * 1.18);
                double exitU = Clamp01(1.0 - remT / exitDur);
                double exitEase = EaseInOutQuad(exitU);

                a.InkBlotProg = appearEase;
                // The stroke finishes at appearU = 1 / 1.42, about 0.70, ahead of the blot ease.
                a.StrokeWrite = Clamp01(appearU * 1.42);
                a.StrokeFillDelay = 0.14;
                double s = Lerp(1.14, 1.0, appearEase) * (1 + 0.032 * motionFinal * a.KaraHit);
                a.ScaleX = s; a.ScaleY = s;
                // The karaoke hop is multiplied by motionFinal, so calm or rhythm events lose it
                // while keeping the entrance and exit travel.
                a.Dy = 6.0 * resScale * (1 - appearEase) - (isJp ? 1.5 : 2.8) * motionFinal * resScale * a.KaraHit
                    - 5.5 * resScale * exitEase;
                // The exit moves the glyph 22 * resScale sideways while DefocusSpread grows, so it
                // leaves as a smear rather than a fade in place.
                a.Dx = 22.0 * resScale * exitEase;
                a.DefocusSpread = 5.4 * resScale * exitEase;
                a.InnerSheenBoost = 0.94;
                // The glint sweep starts 0.25 seconds into the event and lasts max(0.75, 0.52 *
                // dur). Example: dur 3 gives a 1.56-second span, so at localT 1.03 GlintPos is
                // 0.5.
                a.GlintPos = Clamp01((localT - 0.25) / Math.Max(0.75, dur * 0.52));
                // The exit SmoothStep starts at exitU 0.32, so the glyph stays fully opaque for
                // the first third of the closing window while it drifts.
                a.Opacity = SmoothStep(0, 0.18, appearU) * (1 - SmoothStep(0.32, 1.0, exitU));
                return a;
            }

            // Katana cleave. The cleave effect is fully open at the start, closes during the
            // entrance and reopens on exit, while the scale settles from 1.10.
            if (ev.Preset == "wafu_katana_cleave") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.018, fiTBase * 0.44 / charCount);
                double appearDur = g.HasCue ? Math.Max(0.22, Math.Min(0.32, fiT * 1.08)) : Math.Max(0.28, fiTBase * 1.08);
                double appearU = Clamp01(appearT / appearDur);
                double appearEase = EaseOutQuart(appearU);
                double exitDur = Math.Max(0.26, foT * 1.18);
                double exitU = Clamp01(1.0 - remT / exitDur);
                double exitEase = EaseInOutQuad(exitU);

                // The max of the two terms keeps the cleave at 1 - appearEase on entry and lets
                // the exit reopen it to at most 0.92, never quite a full cut.
                a.KatanaCleaveProg = Math.Max(1 - appearEase, exitEase * 0.92);
                double s = Lerp(1.10, 1.0, appearEase) * (1 + 0.038 * motionFinal * a.KaraHit);
                a.ScaleX = s; a.ScaleY = s;
                a.Dy = -(isJp ? 1.5 : 3.0) * motionFinal * resScale * a.KaraHit;
                a.InnerSheenBoost = 0.98;
                a.GlintPos = Clamp01((localT - 0.22) / Math.Max(0.72, dur * 0.50));
                a.Opacity = SmoothStep(0, 0.16, appearU) * (1 - SmoothStep(0.34, 1.0, exitU));
                return a;
            }

            // Vertical brush writing. It has the slowest stroke entrance of the wafu group (at
            // least 0.44 seconds without a cue) and ghost trails on entry and exit.
            if (ev.Preset == "wafu_tategaki_brush") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.032, fiTBase * 0.68 / charCount);
                double appearDur = g.HasCue ? Math.Max(0.38, Math.Min(0.52, fiT * 1.45)) : Math.Max(0.44, fiTBase * 1.38);
                double appearU = Clamp01(appearT / appearDur);
                double appearEase = EaseOutCubic(appearU);
                double exitDur = Math.Max(0.36, foT * 1.32);
                double exitU = Clamp01(1.0 - remT / exitDur);
                double exitEase = EaseInOutQuad(exitU);

                a.StrokeWrite = appearEase;
                a.StrokeFillDelay = 0.15;
                a.Dy = 4.5 * resScale * (1 - appearEase) - 5.5 * resScale * exitEase;
                // Same ghost windows as ghost_echo_settle but stronger: the entrance peak is 0.34,
                // and the exit ghost reaches 0.24 at scale 1.24.
                if (appearU > 0.02 && appearU < 0.95) {
                    a.GhostScale = Lerp(1.42, 1.01, appearEase);
                    a.GhostOpacity = Math.Sin(Math.PI * Math.Pow(appearU, 0.72)) * 0.34 * (1 - exitEase);
                } else if (exitU > 0.04 && exitU < 0.94) {
                    a.GhostScale = Lerp(1.01, 1.24, exitEase);
                    a.GhostOpacity = Math.Sin(Math.PI * exitU) * 0.24;
                }
                a.InnerSheenBoost = 0.88;
                a.GlintPos = Clamp01((localT - 0.38) / Math.Max(0.85, dur * 0.55));
                a.Opacity = SmoothStep(0, 0.16, appearU) * (1 - SmoothStep(0.34, 1.0, exitU));
                return a;
            }

            // Hex crystal refraction. The glyph arrives offset, enlarged and blurred with a prism
            // split, settles, then shifts and blurs again on exit.
            if (ev.Preset == "ona_hex_crystal_refract") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.018, fiTBase * 0.42 / charCount);
                double appearDur = g.HasCue ? Math.Max(0.28, Math.Min(0.38, fiT * 1.24)) : Math.Max(0.32, fiTBase * 1.24);
                double appearU = Clamp01(appearT / appearDur);
                // Inline quintic ease-out, fast at first. Example: appearU 0.5 gives 1 - 0.5^5 =
                // 0.96875, so the glyph is nearly settled halfway through its window.
                double appearQ = 1 - Math.Pow(1 - appearU, 5);
                double exitDur = Math.Max(0.24, foT * 1.12);
                double exitU = Clamp01(1.0 - remT / exitDur);
                double exitQ = EaseInCubic(exitU);
                // Cued glyphs after the first in their cue start farther away (34 versus 14,
                // scaled by resScale). This only affects the entrance term; the value is zero once
                // appearQ reaches 1.
                double prismSign = (g.HasCue && g.CueIndex > 0) ? 34.0 * (1 - appearQ) : 14.0 * (1 - appearQ);

                // HexCrystalProg follows the entrance until exitU passes 0.03, then switches to 1
                // - exitQ. At that point exitQ is near zero, so the handover is close to
                // continuous.
                a.HexCrystalProg = exitU > 0.03 ? 1 - exitQ : appearQ;
                a.Dx = (prismSign + 16.0 * exitQ) * resScale;
                a.Dy = (-12.0 * (1 - appearQ) + 8.0 * exitQ) * resScale;
                double s = Lerp(1.22, 1.0, appearQ) * Lerp(1.0, 0.94, exitQ);
                a.ScaleX = s; a.ScaleY = s;
                a.DefocusSpread = (4.8 * Math.Pow(1 - appearQ, 1.3) + 5.0 * exitQ) * resScale;
                a.PrismOffset = (11.5 * (1 - appearQ) + 7.5 * exitQ) * resScale;
                // Twinkle is skipped for Japanese lines. Math.Max against the current value keeps
                // the largest of any twinkle contributions.
                if (!isJp && appearU > 0.05 && appearU < 0.93) {
                    a.TwinkleGlintOp = Math.Max(a.TwinkleGlintOp, Math.Sin(Math.PI * appearU) * 1.0);
                }
                a.InnerSheenBoost = 1.0;
                a.GlintPos = Clamp01((localT - 0.16) / Math.Max(0.65, dur * 0.48));
                a.Opacity = SmoothStep(0, 0.12, appearU) * (1 - SmoothStep(0.30, 1.0, exitU));
                return a;
            }

            // Star coalesce. Glyphs converge from positions spread along the line, shrink from
            // 1.42 scale and defocus, with a ghost and twinkle on entry.
            if (ev.Preset == "ona_twinkle_star_coalesce") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.018, fiTBase * 0.42 / charCount);
                double appearDur = g.HasCue ? Math.Max(0.28, Math.Min(0.38, fiT * 1.24)) : Math.Max(0.32, fiTBase * 1.24);
                double appearU = Clamp01(appearT / appearDur);
                double appearQ = 1 - Math.Pow(1 - appearU, 5);
                double exitDur = Math.Max(0.26, foT * 1.15);
                double exitU = Clamp01(1.0 - remT / exitDur);
                double exitQ = EaseInOutQuad(exitU);
                // scatter maps NormU 0..1 to -1..1. A glyph at NormU 0 therefore starts 52 *
                // resScale to the negative side, and a centre glyph starts in place horizontally.
                double scatter = (g.NormU - 0.5) * 2.0;

                // Cued glyphs after the first ignore scatter and all start 38 * resScale to the
                // positive side.
                a.Dx = ((g.HasCue && g.CueIndex > 0) ? 38.0 * (1 - appearQ) : scatter * 52.0 * (1 - appearQ)) * resScale;
                a.Dy = (-14.0 * (1 - appearQ) - 8.0 * exitQ) * resScale;
                double s = Lerp(1.42, 1.0, appearQ) * Lerp(1.0, 1.08, exitQ);
                a.ScaleX = s; a.ScaleY = s;
                if (appearU > 0.02 && appearU < 0.94) {
                    a.GhostScale = Lerp(1.48, 1.01, appearQ);
                    a.GhostOpacity = Math.Sin(Math.PI * Math.Pow(appearU, 0.72)) * 0.44 * (1 - exitQ);
                }
                a.DefocusSpread = (9.2 * Math.Pow(1 - appearQ, 1.28) + 8.0 * Math.Pow(exitQ, 1.15)) * resScale;
                a.PrismOffset = (9.0 * (1 - appearQ) + 6.5 * exitQ) * resScale;
                if (!isJp && appearU > 0.04 && appearU < 0.94) {
                    a.TwinkleGlintOp = Math.Max(a.TwinkleGlintOp, Math.Sin(Math.PI * appearU) * 1.0);
                } else if (!isJp && exitU > 0.06 && exitU < 0.90) {
                    a.TwinkleGlintOp = Math.Max(a.TwinkleGlintOp, Math.Sin(Math.PI * exitU) * 0.65);
                }
                a.InnerSheenBoost = 1.0;
                a.GlintPos = Clamp01((localT - 0.16) / Math.Max(0.65, dur * 0.48));
                a.Opacity = SmoothStep(0, 0.15, appearU) * (1 - SmoothStep(0.32, 1.0, exitU));
                return a;
            }

            // Frost thaw bloom. The glyph grows from 0.84 scale and rises into place from 14 *
            // resScale, while FrostThawProg tracks the thaw.
            if (ev.Preset == "ona_frost_thaw_bloom") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.018, fiTBase * 0.44 / charCount);
                double appearDur = g.HasCue ? Math.Max(0.28, Math.Min(0.38, fiT * 1.24)) : Math.Max(0.32, fiTBase * 1.24);
                double appearU = Clamp01(appearT / appearDur);
                double appearQ = 1 - Math.Pow(1 - appearU, 4.5);
                double exitDur = Math.Max(0.26, foT * 1.15);
                double exitU = Clamp01(1.0 - remT / exitDur);
                double exitQ = EaseInCubic(exitU);

                // As in the hex crystal preset, the progress flips from the entrance ease to 1 -
                // exitQ once exitU passes 0.03.
                a.FrostThawProg = exitU > 0.03 ? (1 - exitQ) : appearQ;
                a.Dx = ((g.HasCue && g.CueIndex > 0) ? 22.0 * (1 - appearQ) : 0.0) * resScale;
                a.Dy = (14.0 * (1 - appearQ) - 10.0 * exitQ) * resScale;
                // This preset grows into place from 0.84 scale and expands slightly on exit (up to
                // 1.06), the reverse of the crystal presets that shrink in.
                double s = Lerp(0.84, 1.0, appearQ) * Lerp(1.0, 1.06, exitQ);
                a.ScaleX = s; a.ScaleY = s;
                a.DefocusSpread = (5.4 * Math.Pow(1 - appearQ, 1.25) + 7.2 * exitQ) * resScale;
                a.PrismOffset = (8.0 * (1 - appearQ) + 6.0 * exitQ) * resScale;
                if (!isJp && appearU > 0.08 && appearU < 0.92) {
                    a.TwinkleGlintOp = Math.Max(a.TwinkleGlintOp, Math.Sin(Math.PI * appearU) * 0.88);
                }
                a.InnerSheenBoost = 1.0;
                a.GlintPos = Clamp01((localT - 0.16) / Math.Max(0.65, dur * 0.48));
                a.Opacity = SmoothStep(0, 0.14, appearU) * (1 - SmoothStep(0.30, 1.0, exitU));
                return a;
            }

            // Cinema kerning focus. Glyphs start spread wide from the line centre and very large
            // and blurred, then pull in to their places; the exit spreads them out again.
            if (ev.Preset == "exs_cinema_kerning_focus") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.018, fiTBase * 0.42 / charCount);
                double appearDur = g.HasCue ? Math.Max(0.28, Math.Min(0.38, fiT * 1.25)) : Math.Max(0.32, fiTBase * 1.25);
                double appearU = Clamp01(appearT / appearDur);
                double appearQ = 1 - Math.Pow(1 - appearU, 5);
                double exitDur = Math.Max(0.26, foT * 1.15);
                double exitU = Clamp01(1.0 - remT / exitDur);
                double exitQ = EaseInCubic(exitU);
                double spread = (g.NormU - 0.5) * 2.0;

                // The offset grows with distance from the centre. Example: NormU 0.75 gives spread
                // 0.5, so at appearQ 0 the glyph starts 72.5 * resScale out, and a centre glyph
                // does not move horizontally.
                a.Dx = spread * (145.0 * (1 - appearQ) + 86.0 * exitQ) * resScale;
                a.Dy = 0;
                double s = Lerp(1.56, 1.0, appearQ) * Lerp(1.0, 0.88, exitQ);
                a.ScaleX = s; a.ScaleY = s;
                a.DefocusSpread = (14.5 * Math.Pow(1 - appearQ, 1.25) + 11.0 * Math.Pow(exitQ, 1.2)) * resScale;
                a.PrismOffset = (14.0 * (1 - appearQ) + 11.0 * exitQ) * resScale;
                if (!isJp && appearU > 0.04 && appearU < 0.92) {
                    a.AnamorphicStreakOp = Math.Max(a.AnamorphicStreakOp, Math.Sin(Math.PI * appearU) * 0.95);
                }
                a.InnerSheenBoost = 1.0;
                a.GlintPos = Clamp01((localT - 0.18) / Math.Max(0.65, dur * 0.48));
                a.Opacity = SmoothStep(0, 0.16, appearU) * (1 - SmoothStep(0.30, 1.0, exitU));
                return a;
            }

            // Crystal facet assembly. The glyph starts at 2.05 scale with a heavy prism split and
            // settles to 1; on exit it grows toward 1.24 while the facets dissolve.
            if (ev.Preset == "exs_crystal_facet_assemble") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.018, fiTBase * 0.42 / charCount);
                double appearDur = g.HasCue ? Math.Max(0.28, Math.Min(0.36, fiT * 1.22)) : Math.Max(0.32, fiTBase * 1.22);
                double appearU = Clamp01(appearT / appearDur);
                double appearQ = 1 - Math.Pow(1 - appearU, 5);
                double exitDur = Math.Max(0.26, foT * 1.15);
                double exitU = Clamp01(1.0 - remT / exitDur);
                double exitQ = EaseInCubic(exitU);

                a.CrystalFacetProg = exitU > 0.04 ? 1 - exitQ : appearQ;
                a.PrismOffset = (18.0 * (1 - appearQ) + 13.0 * exitQ) * resScale;
                // The exit grows the glyph again rather than shrinking it. Example: exitQ 0.5
                // gives 1.12 scale once the entrance has finished.
                double s = Lerp(2.05, 1.0, appearQ) * Lerp(1.0, 1.24, exitQ);
                a.ScaleX = s; a.ScaleY = s;
                a.Dy = -26.0 * resScale * (1 - appearQ);
                a.DefocusSpread = (8.5 * (1 - appearQ) + 7.5 * exitQ) * resScale;
                // For non-Japanese lines in the middle of the entrance, a streak and a contour
                // echo run together. MidContourEcho follows appearU there and stays at -1 (off)
                // otherwise.
                if (!isJp && appearU > 0.05 && appearU < 0.92) {
                    a.AnamorphicStreakOp = Math.Max(a.AnamorphicStreakOp, Math.Sin(Math.PI * appearU) * 1.0);
                    a.MidContourEcho = Clamp01(appearU);
                }
                a.InnerSheenBoost = 1.0;
                a.GlintPos = Clamp01((localT - 0.16) / Math.Max(0.65, dur * 0.46));
                a.Opacity = SmoothStep(0, 0.14, appearU) * (1 - SmoothStep(0.32, 1.0, exitU));
                return a;
            }

            // Gothic 3-D unfold. The glyph opens from a sliver (ScaleX 0.04) with skew, tilt and a
            // diagonal approach, and closes back to a sliver (0.06) on exit.
            if (ev.Preset == "exs_gothic_3d_unfold") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.020, fiTBase * 0.46 / charCount);
                double appearDur = g.HasCue ? Math.Max(0.30, Math.Min(0.40, fiT * 1.28)) : Math.Max(0.34, fiTBase * 1.28);
                double appearU = Clamp01(appearT / appearDur);
                double appearQ = 1 - Math.Pow(1 - appearU, 5);
                double exitDur = Math.Max(0.26, foT * 1.15);
                double exitU = Clamp01(1.0 - remT / exitDur);
                double exitQ = EaseInCubic(exitU);
                // sideSign alternates with index parity: even glyphs get +1, odd glyphs -1. It
                // sets the direction of tilt and of exit drift.
                double sideSign = g.Index % 2 == 0 ? 1.0 : -1.0;
                // Cued glyphs after the first all approach from the positive side. Others approach
                // from their parity side.
                double appearSign = (g.HasCue && g.CueIndex > 0) ? 1.0 : sideSign;

                // With the exit factor, the horizontal scale runs 0.04 to 1 on entry and 1 to 0.06
                // on exit, which reads as a flat panel turning edge-on.
                a.ScaleX = Lerp(0.04, 1.0, appearQ) * Lerp(1.0, 0.06, exitQ);
                a.ScaleY = Lerp(1.24, 1.0, appearQ) * Lerp(1.0, 0.90, exitQ);
                a.SkewY = -28.0 * (1 - appearQ) + 24.0 * exitQ;
                a.RotZ = 16.0 * sideSign * (1 - appearQ) - 12.0 * sideSign * exitQ;
                a.Dx = (appearSign * 100.0 * (1 - appearQ) + sideSign * 58.0 * exitQ) * resScale;
                a.Dy = (-56.0 * (1 - appearQ) - 34.0 * exitQ) * resScale;
                if (appearU > 0.02 && appearU < 0.94) {
                    a.GhostScale = Lerp(1.52, 1.01, appearQ);
                    a.GhostOpacity = Math.Sin(Math.PI * Math.Pow(appearU, 0.70)) * 0.56 * (1 - exitQ);
                }
                a.DefocusSpread = (7.2 * Math.Pow(1 - appearQ, 1.25) + 6.0 * exitQ) * resScale;
                a.PrismOffset = (13.5 * (1 - appearQ) + 9.5 * exitQ) * resScale;
                a.InnerSheenBoost = 1.0;
                a.GlintPos = Clamp01((localT - 0.18) / Math.Max(0.65, dur * 0.48));
                a.Opacity = SmoothStep(0, 0.16, appearU) * (1 - SmoothStep(0.32, 1.0, exitU));
                return a;
            }

            // Prism slice. The glyph stays still and unscaled; only grating interlace, prism
            // offset and rainbow sheen change over time.
            if (ev.Preset == "bsus_prism_refract_slice") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.018, fiTBase * 0.44 / charCount);
                double appearDur = g.HasCue ? Math.Max(0.32, Math.Min(0.42, fiT * 1.32)) : Math.Max(0.36, fiTBase * 1.30);
                double appearU = Clamp01(appearT / appearDur);
                double appearEase = EaseOutQuart(appearU);
                double exitDur = Math.Max(0.30, foT * 1.25);
                double exitU = Clamp01(1.0 - remT / exitDur);
                double exitEase = EaseInCubic(exitU);

                // The grating starts fully on, clears as the entrance completes, and returns with
                // the exit ease.
                a.GratingInterlaceProg = Math.Max(1 - appearEase, exitEase);
                a.PrismOffset = (9.5 * (1 - appearEase) + 8.5 * exitEase) * resScale;
                // Scale and offsets are written back to neutral explicitly, so this preset adds no
                // motion even when KaraHit is high.
                a.ScaleX = 1.0; a.ScaleY = 1.0;
                a.Dx = 0.0; a.Dy = 0.0;
                // The sheen follows sin(pi * appearU), peaking at 0.85 halfway through the
                // entrance and back to 0 when it finishes.
                a.RainbowSheenOp = Math.Max(a.RainbowSheenOp, Math.Sin(Math.PI * appearU) * 0.85);
                a.InnerSheenBoost = 1.0;
                a.GlintPos = Clamp01((localT - 0.18) / Math.Max(0.68, dur * 0.48));
                a.Opacity = SmoothStep(0, 0.14, appearU) * (1 - SmoothStep(0.34, 1.0, exitU));
                return a;
            }

            // Optical shutter glide. It is the same as the prism slice apart from using the
            // rainbow grating with added defocus, a slower entrance and a stronger sheen peak of
            // 0.95.
            if (ev.Preset == "bsus_optical_shutter_glide") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.020, fiTBase * 0.46 / charCount);
                double appearDur = g.HasCue ? Math.Max(0.34, Math.Min(0.44, fiT * 1.35)) : Math.Max(0.38, fiTBase * 1.32);
                double appearU = Clamp01(appearT / appearDur);
                double appearEase = EaseOutQuart(appearU);
                double exitDur = Math.Max(0.30, foT * 1.25);
                double exitU = Clamp01(1.0 - remT / exitDur);
                double exitEase = EaseInCubic(exitU);

                a.RainbowGratingProg = Math.Max(1 - appearEase, exitEase);
                a.DefocusSpread = (5.8 * Math.Pow(1 - appearEase, 1.30) + 5.2 * exitEase) * resScale;
                a.PrismOffset = (10.5 * (1 - appearEase) + 8.5 * exitEase) * resScale;
                a.ScaleX = 1.0; a.ScaleY = 1.0;
                a.Dx = 0.0; a.Dy = 0.0;
                a.RainbowSheenOp = Math.Max(a.RainbowSheenOp, Math.Sin(Math.PI * appearU) * 0.95);
                a.InnerSheenBoost = 1.0;
                a.GlintPos = Clamp01((localT - 0.18) / Math.Max(0.68, dur * 0.48));
                a.Opacity = SmoothStep(0, 0.15, appearU) * (1 - SmoothStep(0.34, 1.0, exitU));
                return a;
            }

            // Horizon iris reveal. The grating shutter opens with the entrance ease and, once
            // exitU passes 0.04, closes as 1 - exitEase.
            if (ev.Preset == "bsus_horizon_iris_reveal") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.018, fiTBase * 0.44 / charCount);
                double appearDur = g.HasCue ? Math.Max(0.34, Math.Min(0.44, fiT * 1.35)) : Math.Max(0.38, fiTBase * 1.32);
                double appearU = Clamp01(appearT / appearDur);
                double appearEase = EaseOutQuart(appearU);
                double exitDur = Math.Max(0.30, foT * 1.25);
                double exitU = Clamp01(1.0 - remT / exitDur);
                double exitEase = EaseInCubic(exitU);

                a.GratingShutterProg = exitU > 0.04 ? 1 - exitEase : appearEase;
                a.PrismOffset = (8.5 * (1 - appearEase) + 7.5 * exitEase) * resScale;
                a.ScaleX = 1.0; a.ScaleY = 1.0;
                a.Dx = 0.0; a.Dy = 0.0;
                a.RainbowSheenOp = Math.Max(a.RainbowSheenOp, Math.Sin(Math.PI * appearU) * 0.92);
                a.InnerSheenBoost = 1.0;
                a.GlintPos = Clamp01((localT - 0.18) / Math.Max(0.68, dur * 0.48));
                // Opacity holds through 36% of the closing window before fading, slightly longer
                // than the other two grating presets.
                a.Opacity = SmoothStep(0, 0.12, appearU) * (1 - SmoothStep(0.36, 1.0, exitU));
                return a;
            }

            // Fluted glass. Glyphs slide in from the sides of the line through a glass-flute
            // distortion that clears, and slide outward again on exit.
            if (ev.Preset == "lux_fluted_glass_refract") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.022, fiTBase * 0.52 / charCount);
                double appearDur = g.HasCue ? Math.Max(0.40, Math.Min(0.54, fiT * 1.48)) : Math.Max(0.46, fiTBase * 1.42);
                double appearU = Clamp01(appearT / appearDur);
                double appearQ = 1 - Math.Pow(1 - appearU, 4.0);
                double exitDur = Math.Max(0.38, foT * 1.42);
                double exitU = Clamp01(1.0 - remT / exitDur);
                double exitQ = EaseInOutQuad(exitU);

                a.FlutedGlassProg = Math.Max(1 - appearQ, exitQ);
                // Part of the prism split follows the karaoke hit; for Japanese lines that part is
                // cut to 35%.
                a.PrismOffset = (2.8 * (1 - appearQ) + 3.2 * exitQ + 1.8 * a.KaraHit * (isJp ? 0.35 : 1.0)) * resScale;
                // This sideSign is continuous, not ±1: NormU 0 gives -1, 0.5 gives 0 and 1 gives
                // +1. Middle glyphs therefore barely move sideways.
                double sideSign = (g.NormU - 0.5) * 2.0;
                a.Dx = sideSign * (16.0 * (1 - appearQ) + 12.0 * exitQ) * resScale;
                a.Dy = (4.0 * (1 - appearQ) - (isJp ? 1.2 : 2.2) * a.KaraHit) * resScale;
                a.InnerSheenBoost = 0.92;
                a.GlintPos = Clamp01((localT - 0.36) / Math.Max(0.9, dur * 0.58));
                a.Opacity = SmoothStep(0, 0.22, appearU) * (1 - SmoothStep(0.42, 1.0, exitU));
                return a;
            }

            // Wireframe ink fill. The glyph outline appears first, then ink fills it; on exit the
            // fill drains before the opacity fade takes over.
            if (ev.Preset == "lux_wireframe_ink_fill") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.024, fiTBase * 0.55 / charCount);
                double appearDur = g.HasCue ? Math.Max(0.40, Math.Min(0.54, fiT * 1.48)) : Math.Max(0.46, fiTBase * 1.44);
                double appearU = Clamp01(appearT / appearDur);
                double appearEase = EaseOutCubic(appearU);
                double exitDur = Math.Max(0.36, foT * 1.38);
                double exitU = Clamp01(1.0 - remT / exitDur);
                // The fill waits until 16% of the entrance and then spans the remaining 84%.
                // Example: appearU 0.58 gives (0.58 - 0.16) / 0.84 = 0.5 before easing.
                double fillZ = EaseOutCubic(Clamp01((appearU - 0.16) / 0.84));
                // The drain completes at 78% of the closing window. Example: exitU 0.39 gives an
                // eased input of 0.5.
                double vanishZ = 1.0 - EaseInOutQuad(Clamp01(exitU / 0.78));

                // WireFillProg switches from the fill value to the drain value once exitU passes
                // 0.02.
                a.WireFillProg = exitU > 0.02 ? vanishZ : fillZ;
                double s = Lerp(1.06, 1.0, appearEase) * (1 + 0.026 * a.KaraHit);
                a.ScaleX = s; a.ScaleY = s;
                a.Dy = 3.5 * resScale * (1 - appearEase) - (isJp ? 1.2 : 2.2) * resScale * a.KaraHit;
                a.InnerSheenBoost = 0.90;
                a.GlintPos = Clamp01((localT - 0.38) / Math.Max(0.9, dur * 0.56));
                // Opacity holds until exitU 0.58, so most of the drain can be seen before the
                // glyph fades.
                a.Opacity = SmoothStep(0, 0.16, appearU) * (1 - SmoothStep(0.58, 1.0, exitU));
                return a;
            }

            // Depth-of-field rack. Each glyph gets a fixed depth from a six-entry table and starts
            // defocused and scaled by that depth, then racks into focus; the exit pushes it out of
            // focus again.
            if (ev.Preset == "lux_dof_parallax_rack") {
                double[] rack = { -0.95, 0.45, -0.35, 0.88, -0.68, 0.22 };
                // The depth cycles with index. Example: glyph 7 takes rack[7 % 6] = rack[1] =
                // 0.45, so glyphs 1, 7 and 13 share a depth.
                double focusDepth = rack[g.Index % rack.Length];
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.018, fiTBase * 0.44 / charCount);
                double appearDur = g.HasCue ? Math.Max(0.42, Math.Min(0.56, fiT * 1.54)) : Math.Max(0.48, fiTBase * 1.48);
                double appearU = Clamp01(appearT / appearDur);
                double appearQ = 1 - Math.Pow(1 - appearU, 4.2);
                double exitDur = Math.Max(0.38, foT * 1.42);
                double exitU = Clamp01(1.0 - remT / exitDur);
                double exitQ = EaseInOutQuad(exitU);
                // Distance from focus starts at |depth * 1.15| and reaches 0 as appearQ reaches 1.
                // Example: depth 0.45 starts at 0.5175, giving 7.8 * 0.5175, about 4.04 *
                // resScale, of oval defocus.
                double focusDist = Math.Abs(Lerp(focusDepth * 1.15, 0.0, appearQ));
                // The target of ±1.05 takes its sign from the depth, but the absolute value makes
                // recoverDist 1.05 * exitQ for every depth.
                double recoverDist = Math.Abs(Lerp(0.0, focusDepth >= 0 ? 1.05 : -1.05, exitQ));

                a.AnamorphicOvalDefocus = (7.8 * focusDist + 7.2 * recoverDist) * resScale;
                // Negative depths start enlarged and positive ones reduced. Example: depth -0.95
                // starts at 1.152, depth 0.88 at about 0.859.
                double depthScale = Lerp(1.0 - focusDepth * 0.16, 1.0, appearQ);
                double recoverScale = Lerp(1.0, 1.0 + focusDepth * 0.14, exitQ);
                double s = depthScale * recoverScale * (1 + 0.028 * a.KaraHit);
                a.ScaleX = s; a.ScaleY = s;
                a.Dx = focusDepth * (14.0 * (1 - appearQ) - 12.0 * exitQ) * resScale;
                // A small, continuous vertical sway (0.65 * resScale), phased by glyph index, runs
                // for the whole event alongside the karaoke hop.
                a.Dy = (Math.Sin(localT * 1.4 + g.Index * 1.1) * 0.65 - (isJp ? 1.0 : 2.0) * a.KaraHit) * resScale;
                a.InnerSheenBoost = 0.92;
                a.GlintPos = Clamp01((localT - 0.36) / Math.Max(0.9, dur * 0.56));
                a.Opacity = SmoothStep(0, 0.26, appearU) * (1 - SmoothStep(0.40, 1.0, exitU));
                return a;
            }

            // Radical docking. The radical effect is fully apart at the start and docks as the
            // entrance completes. Motion is limited to a small karaoke scale and hop.
            if (ev.Preset == "lux_radical_precision_dock") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.022, fiTBase * 0.50 / charCount);
                double appearDur = g.HasCue ? Math.Max(0.38, Math.Min(0.50, fiT * 1.44)) : Math.Max(0.44, fiTBase * 1.38);
                double appearU = Clamp01(appearT / appearDur);
                double appearQ = 1 - Math.Pow(1 - appearU, 5);
                double exitDur = Math.Max(0.34, foT * 1.35);
                double exitU = Clamp01(1.0 - remT / exitDur);
                double exitQ = EaseInOutQuad(exitU);

                // The exit reopens the radical effect only to 0.85. The entrance value 1 - appearQ
                // dominates until the glyph has docked.
                a.LuxuryRadicalProg = Math.Max(1 - appearQ, exitQ * 0.85);
                double s = 1 + 0.028 * a.KaraHit;
                a.ScaleX = s; a.ScaleY = s;
                a.Dy = -(isJp ? 1.2 : 2.4) * resScale * a.KaraHit;
                a.InnerSheenBoost = 0.9;
                a.GlintPos = Clamp01((localT - 0.34) / Math.Max(0.85, dur * 0.54));
                a.Opacity = SmoothStep(0, 0.20, appearU) * (1 - SmoothStep(0.42, 1.0, exitU));
                return a;
            }

            // Chiaroscuro light cut. The light-cut effect opens with the entrance and closes as 1
            // - exitQ once exitU passes 0.03, while the glyph drifts slightly sideways.
            if (ev.Preset == "lux_chiaroscuro_light_cut") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.022, fiTBase * 0.52 / charCount);
                double appearDur = g.HasCue ? Math.Max(0.38, Math.Min(0.52, fiT * 1.46)) : Math.Max(0.44, fiTBase * 1.40);
                double appearU = Clamp01(appearT / appearDur);
                double appearQ = EaseOutCubic(appearU);
                double exitDur = Math.Max(0.36, foT * 1.38);
                double exitU = Clamp01(1.0 - remT / exitDur);
                double exitQ = EaseInOutQuad(exitU);

                a.ChiaroscuroProg = exitU > 0.03 ? (1 - exitQ) : appearQ;
                a.Dx = -6.0 * resScale * (1 - appearQ) + 8.0 * resScale * exitQ;
                a.Dy = -(isJp ? 1.2 : 2.2) * resScale * a.KaraHit;
                double s = 1 + 0.026 * a.KaraHit;
                a.ScaleX = s; a.ScaleY = s;
                a.InnerSheenBoost = 0.94;
                a.GlintPos = Clamp01((localT - 0.36) / Math.Max(0.88, dur * 0.56));
                // Opacity waits until exitU 0.52, so the light closes visibly before the glyph
                // fades.
                a.Opacity = SmoothStep(0, 0.16, appearU) * (1 - SmoothStep(0.52, 1.0, exitU));
                return a;
            }

            // Anamorphic slit focus. The glyph starts stretched wide and flattened (2.25 × 0.76),
            // settles to normal, then stretches again on exit (up to 1.95 × 0.82), with a streak
            // accompanying both phases.
            if (ev.Preset == "lux_anamorphic_slit_focus") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.018, fiTBase * 0.44 / charCount);
                double appearDur = g.HasCue ? Math.Max(0.38, Math.Min(0.50, fiT * 1.44)) : Math.Max(0.42, fiTBase * 1.38);
                double appearU = Clamp01(appearT / appearDur);
                double appearQ = 1 - Math.Pow(1 - appearU, 5);
                double exitDur = Math.Max(0.34, foT * 1.36);
                double exitU = Clamp01(1.0 - remT / exitDur);
                double exitQ = EaseInOutQuad(exitU);

                // The entrance and exit factors multiply, and the karaoke hit scales both axes
                // alike on top of them.
                a.ScaleX = Lerp(2.25, 1.0, appearQ) * Lerp(1.0, 1.95, exitQ) * (1 + 0.028 * a.KaraHit);
                a.ScaleY = Lerp(0.76, 1.0, appearQ) * Lerp(1.0, 0.82, exitQ) * (1 + 0.028 * a.KaraHit);
                a.PrismOffset = (4.2 * (1 - appearQ) + 4.8 * exitQ + 2.2 * a.KaraHit * (isJp ? 0.35 : 1.0)) * resScale;
                // The entrance streak is damped by (1 - 0.65 * appearQ), so it peaks before the
                // middle of the entrance. The exit streak peaks at 0.85 halfway through the
                // closing window.
                a.AnamorphicStreakOp = Math.Max(Math.Sin(Math.PI * appearU) * (1 - appearQ * 0.65), Math.Sin(Math.PI * exitU) * 0.85);
                a.Dy = -(isJp ? 1.2 : 2.2) * resScale * a.KaraHit;
                a.InnerSheenBoost = 0.96;
                a.GlintPos = Clamp01((localT - 0.32) / Math.Max(0.85, dur * 0.54));
                a.Opacity = SmoothStep(0, 0.20, appearU) * (1 - SmoothStep(0.40, 1.0, exitU));
                return a;
            }


            // ─── Preset appear/exit ───

            if (ev.Preset == "crest_reveal") {
                // Crest reveal ignores per-glyph stagger and cues for its entrance. It starts 0.10
                // seconds into the event and runs over at least 0.18 seconds.
                double appearU = Clamp01((localT - 0.10) / Math.Max(0.18, fiTBase));
                double appEase = EaseOutBack(appearU, 1.25);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.14, foT));
                // The glyph enters from 30 * resScale on the negative side and leaves 14 *
                // resScale toward the positive side.
                a.Dx = -30.0 * resScale * (1 - appEase) + 14.0 * resScale * EaseInCubic(exitU);
                a.Opacity = SmoothStep(0, 0.35, appearU) * (1 - EaseInCubic(exitU));
                a.GlintPos = Clamp01((localT - 0.4) / 0.85);
                // Overwrites the karaoke values computed above: the glyph is treated as fully lit
                // with no hit pulse, whatever the cue or sweep says.
                a.KaraLit = 1.0; a.KaraHit = 0.0;
                return a;
            }
            // Lightning arc. The glyph jolts and flickers on a stepped clock during its entrance,
            // settles with a karaoke hop, and gains prism split on exit.
            if (ev.Preset == "astral_lightning_arc") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.026, fiTBase * 0.70 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.20, fiT * 0.92));
                double appearQ = EaseOutCubic(appearU);
                // flash counts 18 steps per second, so the jolt direction and the flicker decision
                // hold steady within each 1/18-second step.
                double flash = Math.Floor(localT * 18.0);
                double nervous = 1.0;
                // Flicker runs only in the first 72% of the entrance. A step whose sine falls at
                // or below -0.25 drops the glyph's opacity to 24%.
                if (appearU < 0.72) {
                    double cut = Math.Sin(flash * 17.3 + g.Index * 4.1);
                    nervous = cut > -0.25 ? 1.0 : 0.24;
                }
                // The jolt amplitude shrinks to zero as appearQ reaches 1 and is multiplied by
                // cueIntensity, so strong cues shake harder.
                double jolt = (1 - appearQ) * 4.5 * resScale * cueIntensity;
                a.Dx = Math.Sin(flash * 23.1 + g.Index * 1.9) * jolt;
                a.Dy = Math.Cos(flash * 19.7 + g.Index * 2.7) * jolt - (isJp ? 4.5 : 7.0) * motionFinal * resScale * a.KaraHit;
                a.ScaleX = Lerp(1.18, 1.0, EaseOutBack(appearU, 1.35)) * (1 + 0.11 * motionFinal * a.KaraHit);
                a.ScaleY = Lerp(0.86, 1.0, EaseOutBack(appearU, 1.35)) * (1 + 0.11 * motionFinal * a.KaraHit);
                a.PrismOffset = (10.0 * (1 - appearQ) + 4.5 * a.KaraHit) * resScale;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.20, foT));
                double exitE = EaseInCubic(exitU);
                a.Opacity = SmoothStep(0, 0.16, appearU) * nervous * (1 - exitE);
                if (exitE > 0.01) {
                    a.PrismOffset = a.PrismOffset + 12.0 * resScale * exitE;
                }
                a.GlintPos = Clamp01((localT - fiTBase * 0.70) / Math.Max(0.85, dur * 0.48));
                return a;
            }
            // Shared weave branch for three presets, separated by inline name checks.
            // candy_burst_web uses a stronger ease, starts from the opposite side with a squash,
            // and tilts by parity; magic_ribbon_weave adds a continuous wave.
            if (ev.Preset == "starsea_constellation_weave" || ev.Preset == "magic_ribbon_weave" || ev.Preset == "candy_burst_web") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.032, fiTBase * 0.80 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.26, fiT * 1.02));
                double appearQ = EaseOutCubic(appearU);
                // The second argument to EaseOutBack is 1.85 for candy_burst_web and 1.35 for the
                // other two.
                double appearBack = EaseOutBack(appearU, ev.Preset == "candy_burst_web" ? 1.85 : 1.35);
                a.StrokeWrite = Clamp01(appearU * 1.35);
                // Only magic_ribbon_weave gets this 2.5 * resScale sine drift; the other two get
                // 0.
                double weaveWave = ev.Preset == "magic_ribbon_weave" ? Math.Sin(localT * 3.8 + g.Index * 0.7) * 2.5 * resScale : 0;
                a.Dy = (ev.Preset == "candy_burst_web" ? -16.0 : 14.0) * resScale * (1 - appearBack)
                     + weaveWave
                     - (isJp ? 5.0 : 8.0) * motionFinal * resScale * a.KaraHit;
                a.Dx = -10.0 * resScale * (1 - appearQ);
                // candy_burst_web tilts even glyphs -12° and odd +12° at the start, and tilts them
                // the opposite way on karaoke hits. The other presets get no rotation.
                a.RotZ = ev.Preset == "candy_burst_web"
                    ? ((g.Index % 2 == 0 ? -12.0 : 12.0) * (1 - appearQ) + (g.Index % 2 == 0 ? 7.0 : -7.0) * a.KaraHit)
                    : 0;
                a.ScaleX = Lerp(ev.Preset == "candy_burst_web" ? 0.62 : 0.78, 1.0, appearBack) * (1 + 0.14 * motionFinal * a.KaraHit);
                a.ScaleY = Lerp(ev.Preset == "candy_burst_web" ? 1.32 : 0.78, 1.0, appearBack) * (1 + 0.14 * motionFinal * a.KaraHit);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.24, foT));
                double exitE = EaseInCubic(exitU);
                a.Dy = a.Dy - 12.0 * resScale * exitE;
                a.Opacity = SmoothStep(0, 0.28, appearU) * (1 - exitE);
                a.GlintPos = Clamp01((localT - fiTBase * 0.65) / Math.Max(0.85, dur * 0.50));
                return a;
            }
            // Feather drift. Glyphs float in from a diagonal with a gentle bob and tilt, then
            // drift away diagonally with a staggered exit.
            if (ev.Preset == "feather_drift_ascend") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.045, fiTBase * 0.90 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.42, fiT * 1.25));
                double appearQ = EaseOutCubic(appearU);
                // With a rhythm style, the floating bob, the sway and the karaoke scale boost are
                // all removed, leaving only the entrance and exit paths.
                bool hasRhythm = !string.IsNullOrEmpty(ev.RhythmStyle);
                double floatY = hasRhythm ? 0.0 : Math.Sin(localT * 2.6 + g.Index * 0.85) * 2.8 * resScale;
                double floatX = hasRhythm ? 0.0 : Math.Cos(localT * 2.1 + g.Index * 0.7) * 1.8 * resScale;
                a.Dy = 26 * resScale * (1 - appearQ) + floatY - (isJp ? 4.5 : 7.0) * motionFinal * resScale * a.KaraHit;
                a.Dx = -14 * resScale * (1 - appearQ) + floatX;
                a.RotZ = -8 * (1 - appearQ) + (hasRhythm ? 0 : Math.Sin(localT * 2.1 + g.Index * 0.7) * 1.6);
                a.ScaleX = Lerp(0.88, 1.0, appearQ) * (hasRhythm ? 1.0 : 1.0 + 0.09 * a.KaraHit);
                a.ScaleY = a.ScaleX;
                // The exit is staggered by index from the start of the fade-out window. Example:
                // foT 0.5 with 10 glyphs gives min(0.032, 0.0275) = 0.0275 seconds per glyph.
                double exitStart = Math.Min(0.032, foT * 0.55 / charCount);
                // Continuing the example: glyph 4 is offset by 0.11 seconds, so at remT 0.2 exitU
                // = (0.5 - 0.2 - 0.11) / max(0.26, 0.425), about 0.447.
                double exitU = Clamp01((foT - remT - g.Index * exitStart) / Math.Max(0.26, foT * 0.85));
                double exitQ = EaseInOutQuad(exitU);
                a.Dy = a.Dy - 36 * resScale * exitQ;
                a.Dx = a.Dx + 18 * resScale * exitQ;
                a.RotZ = a.RotZ + 7.5 * exitQ;
                a.Opacity = SmoothStep(0, 0.55, appearU) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - fiTBase * 0.80) / Math.Max(0.95, dur * 0.52));
                return a;
            }
            // Shadow mist emerge. The glyph rises out of a vertical stretch (1.14) while breathing
            // gently, and sinks away on exit.
            if (ev.Preset == "shadow_mist_emerge") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.038, fiTBase * 0.85 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.36, fiT * 1.15));
                double appearQ = EaseOutCubic(appearU);
                bool hasRhythm = !string.IsNullOrEmpty(ev.RhythmStyle);
                // The breathing bob and the sideways sway on the next lines both drop to zero when
                // a rhythm style is set.
                double breathY = hasRhythm ? 0.0 : Math.Sin(localT * 5.2 + g.Index * 1.1) * 1.6 * resScale;
                a.Dy = 18 * resScale * (1 - appearQ) + breathY - (isJp ? 4.0 : 6.0) * motionFinal * resScale * a.KaraHit;
                a.Dx = hasRhythm ? 0.0 : Math.Cos(localT * 4.1 + g.Index * 0.9) * 1.2 * resScale;
                a.ScaleX = Lerp(0.90, 1.0, appearQ) * (hasRhythm ? 1.0 : 1.0 + 0.09 * a.KaraHit);
                a.ScaleY = Lerp(1.14, 1.0, appearQ) * (hasRhythm ? 1.0 : 1.0 + 0.09 * a.KaraHit);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.26, foT));
                double exitE = EaseInCubic(exitU);
                a.Dy = a.Dy - 18 * resScale * exitE;
                a.Opacity = SmoothStep(0, 0.52, appearU) * (1 - exitE);
                a.GlintPos = Clamp01((localT - fiTBase * 0.75) / Math.Max(0.85, dur * 0.48));
                return a;
            }
            if (ev.Preset == "knight_crest_flare") {
                // The entrance is delayed by distance from the line centre instead of by index.
                // Edge glyphs (normU 0 or 1) start 0.10 seconds after a centre glyph.
                double appearT = g.HasCue ? glyphT : localT - Math.Abs(normU - 0.5) * 0.20;
                double appearU = Clamp01(appearT / Math.Max(0.24, fiT * 0.95));
                double appearQ = EaseOutBack(appearU, 1.32);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.24, foT));
                double exitQ = EaseInCubic(exitU);
                a.StrokeWrite = Clamp01(appearU * 1.45);
                // The pop scale settles from 1.22 and adds up to 14% more on karaoke hits,
                // whatever motionFinal is.
                double pop = Lerp(1.22, 1.0, appearQ) * (1 + 0.14 * a.KaraHit);
                a.ScaleX = pop;
                a.ScaleY = pop;
                a.Dy = 10 * resScale * (1 - appearQ) - (isJp ? 5.5 : 8.5) * motionFinal * resScale * a.KaraHit - 10 * resScale * exitQ;
                a.Opacity = SmoothStep(0, 0.25, appearU) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - 0.20) / Math.Max(0.85, dur * 0.50));
                return a;
            }
            if (ev.Preset == "quartet_ribbon_glide") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.030, fiTBase * 0.78 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.28, fiT * 1.08));
                double appearQ = EaseOutCubic(appearU);
                // Wave weight is largest mid-line. Clamping normU to 0.06..0.94 keeps the end
                // glyphs at sin(0.06 * pi), about 0.19, instead of zero.
                double wave = Math.Sin(Math.PI * Math.Max(0.06, Math.Min(0.94, normU)));
                // The snap travels along the line because its phase subtracts normU * 4.0. Glyphs
                // further right reach the same phase later.
                double snap = Math.Sin(localT * 4.2 - normU * 4.0) * 3.8 * resScale * wave;
                a.Dx = -28 * resScale * (1 - appearQ);
                a.Dy = (1 - appearQ) * 18 * resScale * wave + snap - (isJp ? 5.5 : 8.5) * motionFinal * resScale * a.KaraHit;
                // The continuous tilt follows the cosine of the same travelling phase, and karaoke
                // hits add ±6° by index parity.
                a.RotZ = Math.Cos(localT * 4.2 - normU * 4.0) * 4.5 + (g.Index % 2 == 0 ? 6.0 : -6.0) * a.KaraHit;
                a.ScaleX = Lerp(0.84, 1.0, EaseOutBack(appearU, 1.25)) * (1 + 0.13 * a.KaraHit);
                a.ScaleY = a.ScaleX;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.24, foT));
                double exitQ = EaseInCubic(exitU);
                a.Dx = a.Dx + 26 * resScale * exitQ;
                a.Dy = a.Dy - 12 * resScale * wave * exitQ;
                a.Opacity = SmoothStep(0, 0.30, appearU) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - fiTBase * 0.70) / Math.Max(0.85, dur * 0.48));
                return a;
            }
            // Dry-brush calligraphy. The stroke writes while the glyph settles from a wide, flat
            // shape (1.22 × 0.86); the exit is an opacity fade with no movement.
            if (ev.Preset == "calligraphy_dry_brush") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.045, fiTBase * 0.85 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.24, fiT * 0.92));
                double appearQ = EaseOutCubic(appearU);
                a.StrokeWrite = Clamp01(appearU * 1.45);
                a.ScaleX = Lerp(1.22, 1.0, appearQ) * (1 + 0.10 * a.KaraHit);
                a.ScaleY = Lerp(0.86, 1.0, appearQ) * (1 + 0.10 * a.KaraHit);
                a.Dy = -12 * resScale * (1 - appearQ) - (isJp ? 4.0 : 6.0) * motionFinal * resScale * a.KaraHit;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.28, foT));
                double exitQ = EaseInCubic(exitU);
                a.Opacity = SmoothStep(0, 0.24, appearU) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - fiTBase * 0.70) / Math.Max(0.85, dur * 0.48));
                return a;
            }
            if (ev.Preset == "film_projector_jitter") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.036, fiTBase * 0.80 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.32, fiT * 1.08));
                double appearQ = EaseOutCubic(appearU);
                // frame steps 12 times per second, so the jitter and flicker change once per step,
                // like film frames.
                double frame = Math.Floor(localT * 12.0);
                double jitterX = Math.Sin(frame * 19.3 + g.Index * 0.4) * 1.45 * resScale;
                double jitterY = Math.Cos(frame * 27.1 + g.Index * 0.3) * 1.35 * resScale;
                // The flicker multiplies opacity by a value between 0.76 and 1.0 that changes per
                // frame and is the same for all glyphs at a given time.
                double flicker = 0.88 + 0.12 * Math.Sin(frame * 13.7);
                a.Dx = jitterX;
                a.Dy = jitterY + 8 * resScale * (1 - appearQ) - (isJp ? 3.5 : 5.5) * motionFinal * resScale * a.KaraHit;
                // The frame-stepped tilt is at most 0.45°. It is independent of the entrance, so
                // it continues for the whole event.
                a.RotZ = Math.Sin(frame * 11.3) * 0.45;
                a.ScaleX = 1.0 + 0.08 * a.KaraHit;
                a.ScaleY = a.ScaleX;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.28, foT));
                a.Opacity = SmoothStep(0, 0.45, appearU) * flicker * (1 - EaseInCubic(exitU));
                return a;
            }
            // Gold leaf scatter. The glyph rises into place with a continuous bob and a growing
            // scale, and lifts 22 * resScale on exit.
            if (ev.Preset == "gold_leaf_scatter") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.038, fiTBase * 0.85 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.36, fiT * 1.15));
                double appearQ = EaseOutCubic(appearU);
                a.Dy = 16 * resScale * (1 - appearQ) + Math.Sin(localT * 2.8 + g.Index * 0.7) * 2.0 * resScale - (isJp ? 4.5 : 7.0) * motionFinal * resScale * a.KaraHit;
                a.ScaleX = Lerp(0.88, 1.0, appearQ) * (1 + 0.11 * a.KaraHit);
                a.ScaleY = a.ScaleX;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.30, foT));
                double exitQ = EaseInCubic(exitU);
                a.Dy = a.Dy - 22 * resScale * exitQ;
                a.Opacity = SmoothStep(0, 0.42, appearU) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - fiTBase * 0.50) / Math.Max(0.75, dur * 0.45));
                return a;
            }
            // Liquid mercury. The glyph starts wide and flat and settles; on exit it spreads wider
            // (×1.22) and flatter (×0.72) as it fades.
            if (ev.Preset == "liquid_mercury_chrome") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.030, fiTBase * 0.75 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.30, fiT * 1.05));
                double appearQ = EaseOutBack(appearU, 1.35);
                a.ScaleX = Lerp(1.26, 1.0, appearQ) * (1 + 0.12 * a.KaraHit);
                a.ScaleY = Lerp(0.76, 1.0, appearQ) * (1 + 0.12 * a.KaraHit);
                a.Dy = 14 * resScale * (1 - appearQ) - (isJp ? 5.0 : 7.5) * motionFinal * resScale * a.KaraHit;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.26, foT));
                double exitQ = EaseInCubic(exitU);
                // The exit factors multiply the entrance-and-karaoke scale already set, so a
                // karaoke hit during the exit still shows.
                a.ScaleX = a.ScaleX * Lerp(1.0, 1.22, exitQ);
                a.ScaleY = a.ScaleY * Lerp(1.0, 0.72, exitQ);
                a.Opacity = SmoothStep(0, 0.32, appearU) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - fiTBase * 0.50) / Math.Max(0.80, dur * 0.48));
                return a;
            }
            // Hologram glitch. The glyph slides in with a prism split, and opacity is gated on a
            // 12-step-per-second clock.
            if (ev.Preset == "hologram_scanline_glitch") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.024, fiTBase * 0.65 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.22, fiT * 0.9));
                double appearQ = EaseOutCubic(appearU);
                double scanline = Math.Floor(localT * 12.0);
                // When the sine for this glyph and step falls to -0.65 or below, opacity drops to
                // 62% for that step.
                double glitchGate = Math.Sin(scanline * 23.1 + g.Index * 1.7) > -0.65 ? 1.0 : 0.62;
                a.Dx = -18 * resScale * (1 - appearQ);
                a.Dy = -(isJp ? 4.5 : 7.0) * motionFinal * resScale * a.KaraHit;
                a.PrismOffset = (8.5 * (1 - appearQ) + 3.5 * a.KaraHit) * resScale;
                a.ScaleX = Lerp(1.18, 1.0, appearQ) * (1 + 0.10 * a.KaraHit);
                a.ScaleY = 1.0 + 0.10 * a.KaraHit;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.20, foT));
                double exitQ = EaseInCubic(exitU);
                // The exit prism boost is added only once exitQ exceeds 0.01.
                if (exitQ > 0.01) {
                    a.PrismOffset = a.PrismOffset + 14 * resScale * exitQ;
                }
                a.Opacity = SmoothStep(0, 0.22, appearU) * glitchGate * (1 - exitQ);
                return a;
            }
            // Matrix rain. The glyph falls into place behind a curtain mask, starting almost a
            // full glyph height away, and continues past on exit.
            if (ev.Preset == "digital_matrix_rain") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.028, fiTBase * 0.80 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.24, fiT * 0.95));
                double appearQ = EaseOutCubic(appearU);
                a.CurtainProg = appearQ;
                // The entrance offset is proportional to the glyph height g.H rather than
                // resScale, so larger glyphs fall further.
                a.Dy = -g.H * 0.95 * (1 - appearQ) - (isJp ? 4.5 : 7.0) * motionFinal * resScale * a.KaraHit;
                a.ScaleY = Lerp(1.24, 1.0, appearQ) * (1 + 0.11 * a.KaraHit);
                a.ScaleX = 1.0 + 0.11 * a.KaraHit;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.22, foT));
                double exitQ = EaseInCubic(exitU);
                a.Dy = a.Dy + 26 * resScale * exitQ;
                a.Opacity = SmoothStep(0, 0.28, appearU) * (1 - exitQ);
                return a;
            }
            // Cloth-ribbon fold. The horizontal scale and vertical skew follow a fold angle that
            // opens during the entrance and keeps rippling along the line afterward.
            if (ev.Preset == "ribbon_fold_cloth") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.036, fiTBase * 0.85 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.32, fiT * 1.12));
                double appearQ = EaseOutCubic(appearU);
                double wave = Math.Sin(localT * 3.6 - normU * 5.2);
                double curve = Math.Cos(localT * 3.6 - normU * 5.2);
                // The fold phase starts at 0.44 * pi and closes to 0, plus a ripple of ±0.14
                // radians that travels along the line with normU.
                double phase = (1 - appearQ) * Math.PI * 0.44 + curve * 0.14;
                // Example at appearQ 0: a phase of about 1.382 gives cos ≈ 0.187; with the ripple
                // it ranges from about 0.05 to 0.32. The 0.14 floor keeps the glyph from
                // collapsing to a line.
                a.ScaleX = Math.Max(0.14, Math.Cos(phase)) * (1 + 0.12 * a.KaraHit);
                a.ScaleY = Lerp(1.16, 1.0, appearQ) * (1 + 0.12 * a.KaraHit);
                a.SkewY = Math.Sin(phase) * 14.0;
                a.Dy = wave * 5.0 * resScale + 14 * resScale * (1 - appearQ) - (isJp ? 5.0 : 7.5) * motionFinal * resScale * a.KaraHit;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.28, foT));
                double exitQ = EaseInCubic(exitU);
                // The exit narrows the glyph to at least 10% of its current width and skews it
                // further, but only once exitQ exceeds 0.01.
                if (exitQ > 0.01) {
                    a.ScaleX = a.ScaleX * Math.Max(0.10, 1.0 - 0.85 * exitQ);
                    a.SkewY = a.SkewY - 16.0 * exitQ;
                }
                a.Opacity = SmoothStep(0, 0.30, appearU) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - fiTBase * 0.50) / Math.Max(0.80, dur * 0.45));
                return a;
            }
            if (ev.Preset == "kaleidoscope_prism") {
                // Kaleidoscope. Glyphs bloom outward from the centre of the line, with the delay,
                // the rotation sign and the prism split all tied to position.
                double posSpan = Math.Abs(normU - 0.5) * 2.0;
                // The delay grows with distance from the centre: an edge glyph starts fiTBase *
                // 0.5 seconds after the centre glyph.
                double appearT = g.HasCue ? glyphT : localT - posSpan * fiTBase * 0.5;
                double appearU = Clamp01(appearT / Math.Max(0.30, fiT * 1.08));
                double appearQ = EaseOutBack(appearU, 1.45);
                double appearC = EaseOutCubic(appearU);
                a.ScaleX = Lerp(0.55, 1.0, appearQ) * (1 + 0.14 * a.KaraHit);
                a.ScaleY = a.ScaleX;
                // Glyphs in the left half (normU < 0.5) rotate in from -28° and those in the right
                // half from +28°, over a small continuous wobble.
                a.RotZ = (1 - appearC) * ((normU < 0.5 ? -28.0 : 28.0)) + Math.Sin(localT * 2.5 + g.Index) * 2.5;
                // The constant 2.5 term keeps a permanent prism split of 2.5 * resScale after the
                // entrance.
                a.PrismOffset = (14.0 * (1 - appearC) + 5.5 * a.KaraHit + 2.5) * resScale;
                a.Dy = -(isJp ? 5.0 : 8.0) * motionFinal * resScale * a.KaraHit;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.26, foT));
                double exitQ = EaseInCubic(exitU);
                a.RotZ = a.RotZ + (normU < 0.5 ? -24.0 : 24.0) * exitQ;
                a.PrismOffset = a.PrismOffset + 18.0 * resScale * exitQ;
                a.Opacity = SmoothStep(0, 0.30, appearU) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - fiTBase * 0.60) / Math.Max(0.85, dur * 0.48));
                return a;
            }
            // Velvet rose fall. Glyphs drift down into place with a sway and a slight tilt, and
            // fall 28 * resScale further on exit.
            if (ev.Preset == "velvet_rose_fall") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.042, fiTBase * 0.85 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.38, fiT * 1.15));
                double appearQ = EaseOutCubic(appearU);
                a.Dy = -18 * resScale * (1 - appearQ) + Math.Sin(localT * 2.4 + g.Index * 0.8) * 2.2 * resScale - (isJp ? 4.5 : 7.0) * motionFinal * resScale * a.KaraHit;
                a.RotZ = -6 * (1 - appearQ) + Math.Cos(localT * 2.0 + g.Index) * 1.8;
                a.ScaleX = Lerp(0.90, 1.0, appearQ) * (1 + 0.11 * a.KaraHit);
                a.ScaleY = a.ScaleX;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.32, foT));
                double exitQ = EaseInCubic(exitU);
                a.Dy = a.Dy + 28 * resScale * exitQ;
                a.Opacity = SmoothStep(0, 0.42, appearU) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - fiTBase * 0.60) / Math.Max(0.85, dur * 0.50));
                return a;
            }
            // Manga pop. The glyph bursts in from a tall, narrow shape with a strong ease and
            // skew, and flattens out wide on exit.
            if (ev.Preset == "halftone_manga_pop") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.022, fiTBase * 0.60 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.18, fiT * 0.82));
                // 2.05 is the strongest EaseOutBack parameter in this method, used with a short
                // entrance of at least 0.18 seconds.
                double appearQ = EaseOutBack(appearU, 2.05);
                a.ScaleX = Lerp(0.42, 1.0, appearQ) * (1 + 0.18 * a.KaraHit);
                a.ScaleY = Lerp(1.42, 1.0, appearQ) * (1 + 0.18 * a.KaraHit);
                a.SkewX = -10.0 * (1 - EaseOutCubic(appearU)) + (g.Index % 2 == 0 ? 5.5 : -5.5) * a.KaraHit;
                a.Dy = -(isJp ? 6.0 : 9.5) * motionFinal * resScale * a.KaraHit;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.18, foT));
                double exitQ = EaseInCubic(exitU);
                a.ScaleX = a.ScaleX * Lerp(1.0, 1.32, exitQ);
                a.ScaleY = a.ScaleY * Lerp(1.0, 0.55, exitQ);
                a.Opacity = SmoothStep(0, 0.18, appearU) * (1 - exitQ);
                return a;
            }
            // Match cut. A curtain reveal combined with a sideways slide and skew on entry; the
            // exit continues the slide and skew further.
            if (ev.Preset == "kinetic_match_cut") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.020, fiTBase * 0.55 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.20, fiT * 0.85));
                double appearQ = EaseOutCubic(appearU);
                a.CurtainProg = appearQ;
                a.Dx = -36 * resScale * (1 - appearQ);
                a.SkewX = -18 * (1 - appearQ);
                a.Dy = -(isJp ? 5.0 : 8.0) * motionFinal * resScale * a.KaraHit;
                a.ScaleX = Lerp(1.24, 1.0, appearQ) * (1 + 0.13 * a.KaraHit);
                a.ScaleY = 1.0 + 0.13 * a.KaraHit;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.18, foT));
                double exitQ = EaseInCubic(exitU);
                a.Dx = a.Dx + 44 * resScale * exitQ;
                a.SkewX = a.SkewX - 22 * exitQ;
                a.Opacity = SmoothStep(0, 0.15, appearU) * (1 - exitQ);
                return a;
            }
            // Audio spectrum. The glyph breathes in a sharp, periodic pulse whose size is set by
            // cue intensity, on top of a springy entrance.
            if (ev.Preset == "audio_spectrum_ribbon") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.026, fiTBase * 0.70 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.24, fiT * 0.92));
                double appearQ = EaseOutBack(appearU, 1.55);
                // Only the positive half of each sine cycle counts, and the fourth power sharpens
                // it into a short spike. 10.5 rad/s gives a period of about 0.6 seconds and a peak
                // of 0.08 × intensity.
                double breath = Math.Pow(Math.Max(0.0, Math.Sin(localT * 10.5 - g.Index * 0.55)), 4.0) * 0.08 * cueIntensity;
                a.ScaleX = Lerp(0.82, 1.0, appearQ) * (1 + breath + 0.14 * a.KaraHit);
                // The vertical scale uses 1.4 × breath, so the pulse stretches the glyph more in
                // height than in width.
                a.ScaleY = Lerp(0.65, 1.0, appearQ) * (1 + breath * 1.4 + 0.14 * a.KaraHit);
                a.Dy = 14 * resScale * (1 - appearQ) - breath * 24 * resScale - (isJp ? 5.0 : 8.0) * motionFinal * resScale * a.KaraHit;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.22, foT));
                a.Opacity = SmoothStep(0, 0.25, appearU) * (1 - EaseInCubic(exitU));
                a.GlintPos = Clamp01((localT - fiTBase * 0.60) / Math.Max(0.80, dur * 0.45));
                return a;
            }
            // Stamp slam. The glyph drops in from oversized, undershoots, then settles, with a
            // tilt by parity and an impact ring at the moment of contact.
            if (ev.Preset == "comic_stamp_slam") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.025, fiTBase * 0.60 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.22, fiT * 0.80));
                double stampScale;
                // The first 52% of the entrance shrinks quadratically from 2.15 to 0.86. Example:
                // appearU 0.26 gives p = 0.5 and 2.15 - 1.29 × 0.25 = 1.8275.
                if (appearU < 0.52) {
                    double p = appearU / 0.52;
                    stampScale = Lerp(2.15, 0.86, p * p);
                } else {
                    // The remaining 48% recovers from 0.86 to 1 using EaseOutBack with parameter
                    // 1.8.
                    double p = (appearU - 0.52) / 0.48;
                    stampScale = Lerp(0.86, 1.0, EaseOutBack(p, 1.8));
                }
                a.ScaleX = stampScale * (1 + 0.16 * a.KaraHit);
                a.ScaleY = stampScale * (1 + 0.16 * a.KaraHit);
                a.RotZ = (g.Index % 2 == 0 ? -9.0 : 9.0) * (1 - EaseOutCubic(appearU)) + (g.Index % 2 == 0 ? 6.0 : -6.0) * a.KaraHit;
                a.Dy = -(isJp ? 5.5 : 9.0) * motionFinal * resScale * a.KaraHit;
                // The ring runs from appearU 0.46 to 0.90, remapped to 0..1, and is centred on the
                // glyph centre g.Cx, g.Cy.
                if (appearU > 0.46 && appearU < 0.90) {
                    a.ImpactRingProg = (appearU - 0.46) / 0.44;
                    a.ImpactX = g.Cx;
                    a.ImpactY = g.Cy;
                }
                double exitU = Clamp01(1.0 - remT / Math.Max(0.18, foT));
                double exitQ = EaseInCubic(exitU);
                a.ScaleX = a.ScaleX * Lerp(1.0, 0.55, exitQ);
                a.ScaleY = a.ScaleY * Lerp(1.0, 0.55, exitQ);
                a.Opacity = SmoothStep(0, 0.14, appearU) * (1 - exitQ);
                return a;
            }
            // Astrolabe clockwork. The glyph grows in with a parity tilt, plus a small clicking
            // scale pulse twice per second.
            if (ev.Preset == "clockwork_astrolabe") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.032, fiTBase * 0.78 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.28, fiT * 1.02));
                double appearQ = EaseOutBack(appearU, 1.38);
                // tick is the fractional part of localT × 2. It restarts every half second, and
                // clickSnap decays from 5% right after each restart.
                double tick = (localT * 2.0) % 1.0;
                // Example: tick 0.1 gives e^-1.2 × 0.05, about 0.015, so the click is nearly gone
                // a tenth of a tick later.
                double clickSnap = Math.Exp(-tick * 12.0) * 0.05;
                a.ScaleX = Lerp(0.74, 1.0, appearQ) * (1 + clickSnap + 0.12 * a.KaraHit);
                a.ScaleY = a.ScaleX;
                a.RotZ = (1 - EaseOutCubic(appearU)) * (g.Index % 2 == 0 ? -14.0 : 14.0);
                a.Dy = -(isJp ? 4.5 : 7.0) * motionFinal * resScale * a.KaraHit;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.26, foT));
                a.Opacity = SmoothStep(0, 0.28, appearU) * (1 - EaseInCubic(exitU));
                a.GlintPos = Clamp01((localT - fiTBase * 0.60) / Math.Max(0.85, dur * 0.48));
                return a;
            }
            // Blueprint lock. A quick SmoothStep slide from 24 * resScale on the positive side on
            // entry, and a slide 20 * resScale to the negative side on exit.
            if (ev.Preset == "blueprint_schematic_lock") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.022, fiTBase * 0.62 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.16, fiT * 0.72));
                double appearQ = SmoothStep(0, 1, appearU);
                a.Dx = 24 * resScale * (1 - appearQ);
                a.Dy = -(isJp ? 4 : 6) * motionFinal * resScale * a.KaraHit;
                a.ScaleX = 1.0 + 0.09 * a.KaraHit;
                a.ScaleY = a.ScaleX;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.18, foT));
                a.Dx = a.Dx - 20 * resScale * EaseInCubic(exitU);
                a.Opacity = SmoothStep(0, 0.16, appearU) * (1 - EaseInCubic(exitU));
                return a;
            }
            // Aurora veil. The glyph rises from a vertical stretch on a ripple that travels along
            // the line, and lifts away with a symmetric exit ease.
            if (ev.Preset == "aurora_veil_wave") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.042, fiTBase * 0.88 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.38, fiT * 1.18));
                double appearQ = EaseOutCubic(appearU);
                // The ripple phase subtracts normU × 4.5, so the wave travels along the line at
                // 2.8 rad/s with a 4.2 * resScale amplitude.
                double ripple = Math.Sin(localT * 2.8 - normU * 4.5) * 4.2 * resScale;
                a.Dy = 20 * resScale * (1 - appearQ) + ripple - (isJp ? 4.5 : 7.0) * motionFinal * resScale * a.KaraHit;
                a.ScaleX = Lerp(0.86, 1.0, appearQ) * (1 + 0.11 * a.KaraHit);
                a.ScaleY = Lerp(1.14, 1.0, appearQ) * (1 + 0.11 * a.KaraHit);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.34, foT));
                double exitQ = EaseInOutQuad(exitU);
                a.Dy = a.Dy - 20 * resScale * exitQ;
                a.Opacity = SmoothStep(0, 0.45, appearU) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - fiTBase * 0.60) / Math.Max(0.90, dur * 0.50));
                return a;
            }
            // Frost freeze. The glyph shrinks into place from 1.12 scale while drifting 8 *
            // resScale; the exit is an opacity fade only.
            if (ev.Preset == "frost_crystal_freeze") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.032, fiTBase * 0.80 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.32, fiT * 1.08));
                double appearQ = EaseOutCubic(appearU);
                a.ScaleX = Lerp(1.12, 1.0, appearQ) * (1 + 0.11 * a.KaraHit);
                a.ScaleY = a.ScaleX;
                a.Dy = -8 * resScale * (1 - appearQ) - (isJp ? 4.0 : 6.5) * motionFinal * resScale * a.KaraHit;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.30, foT));
                a.Opacity = SmoothStep(0, 0.34, appearU) * (1 - EaseInCubic(exitU));
                a.GlintPos = Clamp01((localT - fiTBase * 0.50) / Math.Max(0.80, dur * 0.48));
                return a;
            }
            // Shared branch for water caustics and heat mirage. The mirage rises from 16 *
            // resScale with a faster 6 rad/s wave; the caustic comes from -10 * resScale with a
            // 3.4 rad/s wave.
            if (ev.Preset == "caustic_water_light" || ev.Preset == "heat_mirage_rise") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.032, fiTBase * 0.80 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.34, fiT * 1.12));
                double appearQ = EaseOutCubic(appearU);
                double wave = Math.Sin(localT * (ev.Preset == "heat_mirage_rise" ? 6.0 : 3.4) + g.Index * 0.85) * 2.4 * resScale;
                a.Dy = (ev.Preset == "heat_mirage_rise" ? 16.0 : -10.0) * resScale * (1 - appearQ) + wave - (isJp ? 4.5 : 7.0) * motionFinal * resScale * a.KaraHit;
                a.ScaleX = 1.0 + 0.11 * a.KaraHit;
                a.ScaleY = a.ScaleX;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.28, foT));
                a.Opacity = SmoothStep(0, 0.40, appearU) * (1 - EaseInCubic(exitU));
                a.GlintPos = Clamp01((localT - fiTBase * 0.60) / Math.Max(0.85, dur * 0.48));
                return a;
            }
            // Mincho snap. It uses fixed 0.11-second entrance and 0.12-second exit windows
            // regardless of the event fades, and no per-glyph stagger.
            if (ev.Preset == "eva_mincho_snap") {
                // For cued glyphs this measures from the cue start without the per-character delay
                // in glyphT, so every glyph in a cue snaps together.
                double appearT = g.HasCue ? localT - g.CueStart : localT;
                double appearU = Clamp01(appearT / 0.11);
                double appearQ = EaseOutCubic(appearU);
                // The resting shape stays condensed: ScaleX settles at 0.9 and ScaleY at 1.1, not
                // at 1.
                a.ScaleX = Lerp(0.82, 0.9, appearQ) * (1 + 0.10 * a.KaraHit);
                a.ScaleY = Lerp(1.22, 1.1, appearQ) * (1 + 0.10 * a.KaraHit);
                a.Dy = -(isJp ? 3.5 : 5.5) * motionFinal * resScale * a.KaraHit;
                double exitU = Clamp01(1.0 - remT / 0.12);
                a.Opacity = SmoothStep(0, 0.25, appearU) * (1 - EaseInCubic(exitU));
                return a;
            }
            // Pop-up book. The glyph unfolds through MirrorFoldY from 0.06 to 1 with a parity
            // skew, and folds back flat on exit.
            if (ev.Preset == "papercut_popup_book") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.036, fiTBase * 0.85 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.32, fiT * 1.08));
                double appearQ = EaseOutBack(appearU, 1.55);
                a.MirrorFoldY = Lerp(0.06, 1.0, appearQ);
                a.SkewX = (1 - EaseOutCubic(appearU)) * (g.Index % 2 == 0 ? -14.0 : 14.0);
                a.Dy = -(isJp ? 5.0 : 8.0) * motionFinal * resScale * a.KaraHit;
                a.ScaleX = 1.0 + 0.12 * a.KaraHit;
                a.ScaleY = 1.0 + 0.12 * a.KaraHit;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.24, foT));
                double exitQ = EaseInCubic(exitU);
                // Once exitQ exceeds 0.01, the exit fold replaces the entrance value outright
                // instead of multiplying it.
                if (exitQ > 0.01) {
                    a.MirrorFoldY = Lerp(1.0, 0.05, exitQ);
                }
                a.Opacity = SmoothStep(0, 0.22, appearU) * (1 - exitQ);
                return a;
            }
            // Cipher decode. Each glyph gets a fixed pseudo-random start offset, flickers with a
            // prism split while decoding, and snaps to its plain form at 75% of decode progress.
            if (ev.Preset == "cipher_decode_snap") {
                // This depends only on g.Index, so the same glyph gets the same offset on every
                // frame and every run.
                double randStart = Math.Sin(g.Index * 78.233 + 19.1) * 43758.5453;
                // Subtracting the floor leaves the fractional part, in [0, 1). The stagger is that
                // fraction of min(0.32, fiTBase × 0.85) seconds.
                double rndFrac = randStart - Math.Floor(randStart);
                double decodeStart = g.HasCue ? glyphT : localT - rndFrac * Math.Min(0.32, fiTBase * 0.85);
                double decodeU = Clamp01(decodeStart / Math.Max(0.18, fiT * 0.72));
                double flash = Math.Floor(localT * 14.0);
                // The gate is decided 14 times per second. Before decodeU reaches 0.75, a step
                // whose sine is at or below -0.10 shows the glyph at 15% opacity.
                double shutter = decodeU < 0.75 ? (Math.Sin(flash * 17.7 + g.Index * 5.1) > -0.10 ? 1.0 : 0.15) : 1.0;
                // The prism offset, the stretched scale and the gate switch off together at
                // decodeU 0.75, which produces the visible snap.
                a.PrismOffset = (decodeU < 0.75 ? 9.0 : 0.0) * resScale + 3.5 * a.KaraHit * resScale;
                a.ScaleX = (decodeU < 0.75 ? 1.15 : 1.0) * (1 + 0.10 * a.KaraHit);
                a.ScaleY = (decodeU < 0.75 ? 0.86 : 1.0) * (1 + 0.10 * a.KaraHit);
                a.Dy = -(isJp ? 4.0 : 6.5) * motionFinal * resScale * a.KaraHit;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.18, foT));
                double exitQ = EaseInCubic(exitU);
                a.Opacity = SmoothStep(0, 0.15, decodeU) * shutter * (1 - exitQ);
                return a;
            }
            // Magnetic orbit. Glyphs spiral in from points on an orbit around their rest position,
            // spinning by parity, and are flung outward along the same angle on exit.
            if (ev.Preset == "magnetic_orbit_snap") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.028, fiTBase * 0.75 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.34, fiT * 1.12));
                double appearQ = EaseOutBack(appearU, 1.32);
                double appearLin = EaseOutCubic(appearU);
                // The base angle steps by 2.39996 radians per index, which spreads neighbouring
                // glyphs around the circle. A further 1.8 radians unwinds during the entrance.
                double orbitAngle = g.Index * 2.39996 + (1 - appearLin) * 1.8;
                // The radius falls with a 1.45 power as the glyph arrives. Example: appearLin 0.5
                // gives 0.5^1.45 ≈ 0.366, so about 42 * resScale from rest.
                double orbitR = 115 * resScale * Math.Pow(1 - appearLin, 1.45);
                a.Dx = Math.Cos(orbitAngle) * orbitR;
                // The vertical orbit component is squashed to 62%, making the path an ellipse.
                a.Dy = Math.Sin(orbitAngle) * orbitR * 0.62 - (isJp ? 5.0 : 8.0) * motionFinal * resScale * a.KaraHit;
                a.RotZ = (1 - appearLin) * (g.Index % 2 == 0 ? -42.0 : 42.0);
                a.ScaleX = Lerp(0.48, 1.0, appearQ) * (1 + 0.13 * a.KaraHit);
                a.ScaleY = a.ScaleX;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.24, foT));
                double exitQ = EaseInCubic(exitU);
                // The exit fling continues outward along the final orbit angle and is added only
                // once exitQ exceeds 0.01.
                if (exitQ > 0.01) {
                    a.Dx = a.Dx + Math.Cos(orbitAngle) * 90 * resScale * exitQ;
                    a.Dy = a.Dy + Math.Sin(orbitAngle) * 60 * resScale * exitQ;
                }
                a.Opacity = SmoothStep(0, 0.28, appearU) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - fiTBase * 0.60) / Math.Max(0.85, dur * 0.48));
                return a;
            }
            // Calm fade. A plain opacity fade with a small 4 * resScale settle and no scale
            // change, glint aside.
            if (ev.Preset == "calm_fade") {
                // pure fade, zero shake, near-zero spatial offset
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.022, fiTBase * 0.55 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.30, fiT));
                double exitU   = Clamp01(1.0 - remT / Math.Max(0.28, foT));
                a.Dy = 4.0 * resScale * (1 - EaseOutCubic(appearU));
                a.ScaleX = 1.0; a.ScaleY = 1.0;
                // Opacity takes 72% of the entrance to come in and leaves with a symmetric
                // InOutQuad ease.
                a.Opacity = SmoothStep(0, 0.72, appearU) * (1 - EaseInOutQuad(exitU));
                a.GlintPos = Clamp01((localT - fiTBase * 0.50) / Math.Max(0.95, dur * 0.55));
                return a;
            }
            // Shared branch for five subtle presets. They share timing and glint, and an inner
            // chain picks each one's offset and opacity.
            if (ev.Preset == "breath_ink_reveal" || ev.Preset == "prism_hairline_glint" ||
                ev.Preset == "silk_petal_breeze" || ev.Preset == "beat_snap_kinetic" ||
                ev.Preset == "duet_split_harmony") {
                // beat_snap_kinetic uses a tighter stagger (cap 0.014 seconds, factor 0.35) and,
                // on the next line, a shorter minimum entrance of 0.14 seconds.
                double appearT = g.HasCue ? glyphT : localT -
                    g.Index * (ev.Preset == "beat_snap_kinetic" ? Math.Min(0.014, fiTBase * 0.35 / charCount) : Math.Min(0.024, fiTBase * 0.58 / charCount));
                double appearU = Clamp01(appearT / Math.Max(ev.Preset == "beat_snap_kinetic" ? 0.14 : 0.28, fiT));
                double exitU = Clamp01(1.0 - remT / Math.Max(0.24, foT));
                double appSm = EaseOutCubic(appearU);
                double exSm = EaseInOutQuad(exitU);
                if (ev.Preset == "breath_ink_reveal") {
                    a.Dx = -5.5 * resScale * (1 - appSm);
                    a.Dy = 2.5 * resScale * (1 - appSm);
                    a.Opacity = SmoothStep(0, 0.78, appearU) * (1 - exSm);
                } else if (ev.Preset == "prism_hairline_glint") {
                    a.Dy = 4.5 * resScale * (1 - appSm);
                    a.Opacity = SmoothStep(0, 0.65, appearU) * (1 - exSm);
                } else if (ev.Preset == "silk_petal_breeze") {
                    a.Dy = 3.2 * resScale * (1 - appSm);
                    a.Opacity = SmoothStep(0, 0.72, appearU) * (1 - exSm);
                } else if (ev.Preset == "beat_snap_kinetic") {
                    // Exponential ease-out. At appearU 1 the formula gives 1 - 2^-10 ≈ 0.999, so
                    // that case is pinned to 1 to remove the leftover offset.
                    double arr = appearU >= 1 ? 1.0 : 1.0 - Math.Pow(2, -10.0 * appearU);
                    a.Dy = -9.5 * resScale * (1 - arr);
                    // The beat snap scales 8% larger during arrival and adds 6.5% on karaoke hits.
                    double scl = 1.0 + 0.08 * (1 - arr) + 0.065 * a.KaraHit;
                    a.ScaleX = scl; a.ScaleY = scl;
                    a.Opacity = SmoothStep(0, 0.22, appearU) * (1 - EaseInCubic(exitU));
                } else { // duet_split_harmony
                    // duet_split_harmony alternates by parity: even glyphs come from the negative
                    // side, odd glyphs from the positive side.
                    double sgn = g.Index % 2 == 0 ? -1 : 1;
                    a.Dx = sgn * 4.0 * resScale * (1 - appSm);
                    a.Opacity = SmoothStep(0, 0.70, appearU) * (1 - exSm);
                }
                a.GlintPos = Clamp01((localT - fiTBase * 0.42) / Math.Max(0.75, dur * 0.52));
                return a;
            }
            // Fly-in presets. Start times are spread along the line by position instead of a
            // stagger step, and horizontal flight runs on its own short timer.
            if (ev.Preset == "highspeed_fly_in" || ev.Preset == "tumble_arc_fly_in") {
                double startT;
                if (g.HasCue) {
                    // Cued glyphs spread over min(72% of the cue, max(0.18, cue - 0.14)) seconds.
                    // Example: CueDur 1 gives min(0.72, 0.86) = 0.72; CueDur 0.3 gives min(0.216,
                    // 0.18) = 0.18.
                    double playDur = Math.Min(g.CueDur * 0.72, Math.Max(0.18, g.CueDur - 0.14));
                    startT = g.CueStart + g.CueCharU * playDur;
                } else {
                    // Without a cue the spread is min(54% of dur, 0.072 s per glyph). Example: dur
                    // 4 with 10 glyphs gives 0.72, so a glyph at normU 0.5 starts at 0.36 seconds.
                    double playDur = Math.Min(dur * 0.54, charCount * 0.072);
                    startT = normU * playDur;
                }
                double appearT = localT - startT;
                // The horizontal flight lasts a fixed 0.26 seconds (0.40 for tumble), separate
                // from the fade-based appearU that drives the arc and flip.
                double appearXU = ev.Preset == "tumble_arc_fly_in" ? 0.40 : 0.26;
                double xU = Clamp01(appearT / appearXU);
                double xEase = 1.0 - Math.Pow(1.0 - xU, 4.0);
                double appearU = Clamp01(appearT / Math.Max(0.22, fiT));
                double appearQ = EaseOutCubic(appearU);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.22, foT));
                double exitQ = EaseInCubic(exitU);
                if (ev.Preset == "highspeed_fly_in") {
                    // The high-speed flight starts 300 * resScale away (250 for Japanese) and
                    // overshoots 34 * resScale the other way on exit.
                    double flightDist = (isJp ? 250.0 : 300.0) * resScale;
                    a.Dx = flightDist * (1.0 - xEase) - 34 * resScale * exitQ;
                    a.Dy = 0;
                    a.ScaleX = Lerp(1.20, 1.0, xEase);
                    a.ScaleY = Lerp(0.92, 1.0, xEase);
                    a.SkewX = -9.5 * (1.0 - xEase);
                    // A ghost trail 15 * resScale behind fades with the flight, and only while xU
                    // is between 0.02 and 0.94.
                    if (xU > 0.02 && xU < 0.94) {
                        a.EchoStrength = 0.52 * (1.0 - xEase);
                        a.EchoDx = 15 * resScale;
                        a.EchoDy = 0;
                    }
                    a.Opacity = SmoothStep(0, 0.24, xU) * (1 - exitQ);
                } else {
                    // The tumble combines sideways flight, an arc of height 62 (46 for Japanese) ×
                    // resScale, an extra hop over the flight, and a parity spin.
                    double flightDistX = (isJp ? 200.0 : 240.0) * resScale;
                    double arcHeight = (isJp ? 46.0 : 62.0) * resScale;
                    double sideSign = g.Index % 2 == 0 ? 1.0 : -1.0;
                    a.Dx = flightDistX * (1.0 - xEase) + 18 * resScale * exitQ;
                    a.Dy = -arcHeight * (1.0 - appearQ) - 22 * resScale * Math.Sin(Math.PI * xU) - 22 * resScale * exitQ;
                    double phase = (1.0 - appearQ) * Math.PI * 1.0;
                    // The width follows |cos| of a half turn, like a card flipping. Example:
                    // appearQ 0.5 gives phase pi/2, so ScaleX = 0.22, and appearQ 0 or 1 gives
                    // full width.
                    a.ScaleX = 0.22 + 0.78 * Math.Abs(Math.Cos(phase));
                    a.ScaleY = Lerp(0.84, 1.0, appearQ);
                    a.RotZ = sideSign * 36.0 * (1.0 - appearQ) + sideSign * 14.0 * exitQ;
                    a.Opacity = SmoothStep(0, 0.26, xU) * (1 - exitQ);
                }
                a.GlintPos = Clamp01((localT - fiTBase * 0.40) / Math.Max(0.75, dur * 0.52));
                return a;
            }
            // A slight extra scale for strong cues only. It applies when KaraHit > 0.05 and the
            // glyph's cue intensity is at least 1.25. Example: KaraHit 1.3 gives 1 + 0.045 × 1.3 =
            // 1.0585; otherwise it is 1. Presets below use it as their scale base.
            double kerningBoost = a.KaraHit > 0.05 && g.HasCue && g.CueIntensity >= 1.25 ? 1.0 + 0.045 * a.KaraHit : 1.0;
            // Kerning collapse. Glyphs start spread outward from the line centre and collapse into
            // place; on exit they spread out again a little.
            if (ev.Preset == "kerning_collapse_in") {
                // Cued glyphs measure from the cue start without the per-character delay, so a
                // whole cue collapses together.
                double appearT = g.HasCue ? localT - g.CueStart : localT;
                double appearU = Clamp01(appearT / Math.Max(0.32, Math.Min(0.46, fiT * 1.35)));
                double appearEase = 1.0 - Math.Pow(1.0 - appearU, 4.0);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.26, foT));
                double exitQ = EaseInCubic(exitU);
                // baseX is the glyph centre's offset from the line centre. Example: 100 px gives a
                // starting extra offset of 135 px and an exit drift of up to 36 px; a centred
                // glyph does not move.
                double baseX = g.Cx - line.CenterX;
                a.Dx = baseX * 1.35 * (1.0 - appearEase) + baseX * 0.36 * exitQ;
                a.Dy = 0;
                a.ScaleX = Lerp(0.93, 1.0, appearEase) * kerningBoost;
                a.ScaleY = Lerp(0.93, 1.0, appearEase) * kerningBoost;
                a.Opacity = SmoothStep(0, 0.35, appearU) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - 0.28) / Math.Max(0.75, dur * 0.52));
                return a;
            }
            // Centre bloom fan. Glyphs spread out from the line centre, the outer ones later and
            // from further in, with rotation and growth.
            if (ev.Preset == "center_bloom_fan") {
                // Cued glyphs use their position within the cue rather than within the line. The
                // same choice sets glyphSign on the next line.
                double posFromCenter = g.HasCue ? Math.Abs(g.CueCharU - 0.5) * 2.0 : Math.Abs(normU - 0.5) * 2.0;
                double glyphSign = (g.HasCue ? g.CueCharU : normU) < 0.5 ? -1.0 : 1.0;
                // The per-distance delay is fiT × 0.65 bounded to 0.10..0.22 seconds. Example: fiT
                // 0.1 gives 0.10 and fiT 0.5 gives 0.22.
                double delayFactor = Math.Min(0.22, Math.Max(0.10, fiT * 0.65));
                double lt = g.HasCue ? localT - g.CueStart : localT;
                double adjLt = lt - posFromCenter * delayFactor;
                double appearU = Clamp01(adjLt / Math.Max(0.24, Math.Min(0.36, fiT * 1.02)));
                double appearEaseX = EaseOutBack(appearU, 1.24);
                double appearEaseY = EaseOutCubic(appearU);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.24, foT));
                double exitQ = EaseInCubic(exitU);
                // Left-half glyphs (sign -1) get a positive Dx and right-half glyphs a negative
                // one, so each starts displaced toward the centre, further for outer glyphs.
                a.Dx = -glyphSign * (24.0 + 32.0 * posFromCenter) * resScale * (1.0 - appearEaseY);
                a.Dy = 14.0 * posFromCenter * resScale * (1.0 - appearEaseY);
                a.RotZ = -glyphSign * (10.0 + 18.0 * posFromCenter) * (1.0 - appearEaseY);
                a.ScaleX = Lerp(0.62, 1.0, appearEaseX) * kerningBoost;
                a.ScaleY = Lerp(0.62, 1.0, appearEaseX) * kerningBoost;
                a.Opacity = SmoothStep(0, 0.26, appearU) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - 0.24) / Math.Max(0.75, dur * 0.50));
                return a;
            }
            // Stroke draw. The outline writes on with an InOutQuad ease, and the fill appears late
            // (delay 0.48).
            if (ev.Preset == "stroke_draw_calligraphy") {
                // Without a cue, start times spread over min(34% of dur, 0.052 s per glyph).
                // Example: dur 4 with 10 glyphs gives 0.52, so the last glyph (normU 1) starts at
                // 0.52 seconds.
                double startT = g.HasCue
                    ? g.CueStart + g.CueCharU * Math.Min(g.CueDur * 0.42, Math.Min(0.36, Math.Max(0.08, g.CueDur - 0.22)))
                    : normU * Math.Min(dur * 0.34, charCount * 0.052);
                double appearT = localT - startT;
                double appearDur = Math.Max(0.28, Math.Min(0.40, fiT * 1.15));
                double appearU = Clamp01(appearT / appearDur);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.26, foT));
                double exitQ = EaseInCubic(exitU);
                a.StrokeWrite = EaseInOutQuad(appearU);
                a.StrokeFillDelay = 0.48;
                // Opacity is nearly full by 6% of the entrance, so the stroke drawing is what the
                // viewer sees.
                a.Opacity = SmoothStep(0, 0.06, appearU) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - appearDur * 0.65) / Math.Max(0.75, dur * 0.52));
                return a;
            }
            // Curtain bar sweep. No entrance motion is computed here; the glyph is visible from
            // the start and slides 18 * resScale to the negative side as it fades out.
            if (ev.Preset == "curtain_bar_sweep") {
                double exitU = Clamp01(1.0 - remT / Math.Max(0.22, foT));
                double exitQ = EaseInCubic(exitU);
                a.Dx = -18.0 * resScale * exitQ;
                a.ScaleX = kerningBoost;
                a.ScaleY = kerningBoost;
                a.Opacity = 1.0 - exitQ;
                a.GlintPos = Clamp01((localT - 0.28) / Math.Max(0.75, dur * 0.50));
                return a;
            }
            // Diagonal blind. DiagBlindProg follows the entrance ease while the glyph slides 10 *
            // resScale into place.
            if (ev.Preset == "diagonal_blind_slice") {
                double startT = g.HasCue
                    ? g.CueStart + g.CueCharU * Math.Min(g.CueDur * 0.38, Math.Min(0.30, Math.Max(0.08, g.CueDur - 0.18)))
                    : normU * Math.Min(dur * 0.30, charCount * 0.045);
                double appearT = localT - startT;
                double appearU = Clamp01(appearT / Math.Max(0.22, Math.Min(0.30, fiT * 0.92)));
                double exitU = Clamp01(1.0 - remT / Math.Max(0.22, foT));
                double exitQ = EaseInCubic(exitU);
                a.DiagBlindProg = EaseOutCubic(appearU);
                a.Dx = 10.0 * resScale * (1.0 - a.DiagBlindProg);
                a.ScaleX = kerningBoost;
                a.ScaleY = kerningBoost;
                // Opacity is a hard switch, 0 or 1, once appearU passes 0.001. This leaves the
                // blind progress to do the revealing.
                a.Opacity = (appearU > 0.001 ? 1.0 : 0.0) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - 0.28) / Math.Max(0.75, dur * 0.50));
                return a;
            }
            // Typewriter. Each glyph appears instantly at its spread start time and has a brief
            // size pop.
            if (ev.Preset == "typewriter_cursor_snap") {
                double startT = g.HasCue
                    ? g.CueStart + g.CueCharU * Math.Min(g.CueDur * 0.52, Math.Min(0.45, Math.Max(0.08, g.CueDur - 0.12)))
                    : normU * Math.Min(dur * 0.40, charCount * 0.058);
                double appearT = localT - startT;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.18, foT));
                a.Opacity = (appearT >= 0.0 ? 1.0 : 0.0) * (1 - EaseInCubic(exitU));
                // For the first 0.08 seconds after its start the glyph is drawn at 1.06 scale;
                // after that the defaults apply. This preset does not use kerningBoost.
                if (appearT >= 0.0 && appearT < 0.08) {
                    a.ScaleX = 1.06;
                    a.ScaleY = 1.06;
                }
                return a;
            }
            // Alternating gate merge. Even and odd glyphs slide in from opposite vertical sides
            // behind a half curtain, and leave toward the opposite side.
            if (ev.Preset == "alternating_gate_merge") {
                double startT = g.HasCue
                    ? g.CueStart + g.CueCharU * Math.Min(g.CueDur * 0.38, Math.Min(0.28, Math.Max(0.08, g.CueDur - 0.16)))
                    : normU * Math.Min(dur * 0.30, charCount * 0.045);
                double appearT = localT - startT;
                double appearU = Clamp01(appearT / Math.Max(0.22, Math.Min(0.28, fiT * 0.88)));
                double appearQ = 1.0 - Math.Pow(1.0 - appearU, 4.0);
                double sideSign = g.Index % 2 == 0 ? -1.0 : 1.0;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.22, foT));
                double exitQ = EaseInCubic(exitU);
                // The curtain is set to 0.5 while the glyph is moving and to -1 (off) once it has
                // settled and the exit has not begun.
                a.CurtainProg = (appearU < 0.995 || exitQ > 0.005) ? 0.5 : -1.0;
                // Distances are in glyph heights, not resScale. Even glyphs start 1.15 × H on the
                // negative side and exit 1.08 × H toward the positive side; odd glyphs mirror
                // this.
                a.Dy = sideSign * (g.H * 1.15) * (1.0 - appearQ) - sideSign * (g.H * 1.08) * exitQ;
                a.ScaleX = kerningBoost;
                a.ScaleY = kerningBoost;
                // Opacity holds until exitU 0.85, so the glyph is nearly at its exit position
                // before it fades.
                a.Opacity = SmoothStep(0, 0.10, appearU) * (1 - SmoothStep(0.85, 1.0, exitU));
                a.GlintPos = Clamp01((localT - 0.28) / Math.Max(0.75, dur * 0.50));
                return a;
            }
            // Split-flap. SplitFlapFold follows the entrance ease, and opacity jumps in during the
            // first 8% of the entrance.
            if (ev.Preset == "split_flap_clock") {
                double startT = g.HasCue
                    ? g.CueStart + g.CueCharU * Math.Min(g.CueDur * 0.40, Math.Min(0.32, Math.Max(0.08, g.CueDur - 0.18)))
                    : normU * Math.Min(dur * 0.32, charCount * 0.052);
                double appearT = localT - startT;
                double appearU = Clamp01(appearT / Math.Max(0.24, Math.Min(0.32, fiT * 0.96)));
                double exitU = Clamp01(1.0 - remT / Math.Max(0.22, foT));
                double exitQ = EaseInCubic(exitU);
                a.SplitFlapFold = EaseOutCubic(appearU);
                a.ScaleX = kerningBoost;
                a.ScaleY = kerningBoost;
                a.Opacity = SmoothStep(0, 0.08, appearU) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - 0.30) / Math.Max(0.75, dur * 0.50));
                return a;
            }
            // Hinge drop. The glyph is pivoted at PivotYFrac 0 and swings on a damped pendulum
            // after its start time, with a quick height squash and drop.
            if (ev.Preset == "hinge_drop_pendulum") {
                double startT = g.HasCue
                    ? g.CueStart + g.CueCharU * Math.Min(g.CueDur * 0.38, Math.Min(0.32, Math.Max(0.08, g.CueDur - 0.20)))
                    : normU * Math.Min(dur * 0.32, charCount * 0.052);
                double appearT = localT - startT;
                double appearU = Clamp01(appearT / Math.Max(0.38, Math.Min(0.48, fiT * 1.45)));
                double exitU = Clamp01(1.0 - remT / Math.Max(0.24, foT));
                double exitQ = EaseInCubic(exitU);
                // Moves the transform pivot from the default 0.5 to 0, the end of the glyph the
                // swing hangs from.
                a.PivotYFrac = 0.0;
                if (appearT > 0.0) {
                    double sideSign = g.Index % 2 == 0 ? -1.0 : 1.0;
                    // Damped oscillation: at appearT 0 it is 1 (66°). At pi / 13.5 ≈ 0.233 seconds
                    // it is cos(pi) × e^-1.49 ≈ -0.225, about 15° to the other side.
                    double pendulum = Math.Cos(appearT * 13.5) * Math.Exp(-appearT * 6.4);
                    a.RotZ = sideSign * 66.0 * pendulum;
                    a.ScaleY = Lerp(0.62, 1.0, EaseOutCubic(Clamp01(appearT / 0.14)));
                } else {
                    // Before the start time the glyph is held at -66°, independent of parity.
                    a.RotZ = -66.0;
                }
                // The drop settles in 0.14 seconds. The exit moves the glyph 22 * resScale.
                a.Dy = -14.0 * resScale * (1.0 - EaseOutCubic(Clamp01(appearT / 0.14))) + 22.0 * resScale * exitQ;
                a.Opacity = SmoothStep(0, 0.10, appearU) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - 0.32) / Math.Max(0.75, dur * 0.50));
                return a;
            }
            // Z slam. The glyph drops in from 2.45 scale toward the viewer, drifting from outside
            // its final spot, with a prism split and an impact ring at touchdown.
            if (ev.Preset == "depth_z_slam_in") {
                double startT = g.HasCue
                    ? g.CueStart + g.CueCharU * Math.Min(g.CueDur * 0.36, Math.Min(0.28, Math.Max(0.08, g.CueDur - 0.16)))
                    : normU * Math.Min(dur * 0.28, charCount * 0.044);
                double appearT = localT - startT;
                double appearU = Clamp01(appearT / Math.Max(0.20, Math.Min(0.26, fiT * 0.80)));
                double appearQ = 1.0 - Math.Pow(1.0 - appearU, 4.0);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.22, foT));
                double exitQ = EaseInCubic(exitU);
                double zScale = Lerp(2.45, 1.0, appearQ);
                // The horizontal drift is 34% of the glyph's offset from the line centre, so
                // glyphs converge slightly toward their places as they land.
                double driftX = (g.Cx - line.CenterX) * 0.34 * (1.0 - appearQ);
                a.Dx = driftX;
                a.Dy = -16.0 * resScale * (1.0 - appearQ);
                a.ScaleX = zScale * Lerp(1.0, 0.78, exitQ) * kerningBoost;
                a.ScaleY = zScale * Lerp(1.0, 0.78, exitQ) * kerningBoost;
                a.PrismOffset = 11.0 * (1.0 - appearQ) * resScale;
                // The ring runs over appearU 0.65..0.98, remapped to 0..1 and centred on the
                // glyph.
                if (appearU > 0.65 && appearU < 0.98) {
                    a.ImpactRingProg = (appearU - 0.65) / 0.33;
                    a.ImpactX = g.Cx;
                    a.ImpactY = g.Cy;
                }
                a.Opacity = SmoothStep(0, 0.20, appearU) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - 0.26) / Math.Max(0.75, dur * 0.50));
                return a;
            }
            // Whip pan. A large horizontal slide (480 * resScale in, 380 out) with stretch, skew
            // and a motion echo.
            if (ev.Preset == "whip_pan_snap") {
                double appearT = g.HasCue ? localT - g.CueStart : localT;
                double appearU = Clamp01(appearT / Math.Max(0.24, Math.Min(0.32, fiT * 0.96)));
                double appearQ = EaseOutBack(appearU, 1.28);
                double appearLin = 1.0 - Math.Pow(1.0 - appearU, 3.4);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.20, foT));
                double exitQ = EaseInCubic(exitU);
                a.Dx = 480.0 * resScale * (1.0 - appearQ) - 380.0 * resScale * exitQ;
                // The width stretch uses the faster appearLin ease while Dx uses appearQ, so the
                // glyph narrows back before it stops moving.
                a.ScaleX = Lerp(1.85, 1.0, appearLin) * Lerp(1.0, 1.55, exitQ) * kerningBoost;
                a.ScaleY = Lerp(0.75, 1.0, appearLin) * Lerp(1.0, 0.8, exitQ) * kerningBoost;
                a.SkewX = -24.0 * (1.0 - appearLin) + 20.0 * exitQ;
                // The echo runs while appearU < 0.9 or once exitQ > 0.05. Its strength is the
                // larger of the entrance and exit terms, and its offset is 28 * resScale on entry,
                // 24 on exit.
                if (appearU < 0.9 || exitQ > 0.05) {
                    a.EchoStrength = Math.Max(0.8 * (1.0 - appearLin), 0.7 * exitQ);
                    a.EchoDx = (exitQ > 0.05 ? 24.0 : 28.0) * resScale;
                }
                a.Opacity = SmoothStep(0, 0.12, appearU) * (1 - SmoothStep(0.65, 1.0, exitU));
                a.GlintPos = Clamp01((localT - 0.26) / Math.Max(0.70, dur * 0.48));
                return a;
            }
            // 3-D scatter converge. Glyphs fly in from scattered points at varying radii and
            // depths and scatter again on exit.
            if (ev.Preset == "scatter_converge_3d") {
                double appearT = g.HasCue ? localT - g.CueStart : localT;
                double appearU = Clamp01(appearT / Math.Max(0.30, Math.Min(0.40, fiT * 1.18)));
                double appearQ = 1.0 - Math.Pow(1.0 - appearU, 4.0);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.26, foT));
                double exitQ = EaseInCubic(exitU);
                // The angle steps by 2.399963 radians per index plus 0.55, so neighbouring glyphs
                // come from well-separated directions.
                double seed = g.Index * 2.399963 + 0.55;
                // The radius takes one of five steps from (Index × 37) % 5, which is integer
                // arithmetic. Example: index 1 gives 37 % 5 = 2, so 88 + 25 = 113 * resScale;
                // index 2 gives 4, so 138.
                double radius = (88.0 + 50.0 * ((g.Index * 37) % 5) / 4.0) * resScale;
                // Even glyphs start enlarged (1.5) as if near the viewer, odd glyphs shrunk (0.48)
                // as if far away.
                double zBias = g.Index % 2 == 0 ? 1.5 : 0.48;
                a.Dx = Math.Cos(seed) * radius * (1.0 - appearQ) + Math.Cos(seed + 0.6) * radius * 0.50 * exitQ;
                a.Dy = Math.Sin(seed) * radius * 0.54 * (1.0 - appearQ) + Math.Sin(seed + 0.6) * radius * 0.32 * exitQ;
                a.ScaleX = Lerp(zBias, 1.0, appearQ) * kerningBoost;
                a.ScaleY = a.ScaleX;
                a.RotZ = (g.Index % 2 == 0 ? 24.0 : -24.0) * (1.0 - appearQ);
                a.Opacity = SmoothStep(0, 0.30, appearU) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - 0.32) / Math.Max(0.75, dur * 0.52));
                return a;
            }
            // Radical breakdown. RadicalProg starts apart and assembles during the entrance, with
            // an impact ring as it locks.
            if (ev.Preset == "kanji_radical_bunkai") {
                double startT = g.HasCue
                    ? g.CueStart + g.CueCharU * Math.Min(g.CueDur * 0.38, Math.Min(0.30, Math.Max(0.08, g.CueDur - 0.18)))
                    : normU * Math.Min(dur * 0.30, charCount * 0.046);
                double appearT = localT - startT;
                double appearU = Clamp01(appearT / Math.Max(0.28, Math.Min(0.36, fiT * 1.08)));
                double appearQ = 1.0 - Math.Pow(1.0 - appearU, 3.8);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.24, foT));
                double exitQ = EaseInCubic(exitU);
                // The exit only takes the radicals 92% apart again. The entrance value dominates
                // until assembly completes.
                a.RadicalProg = Math.Max(1.0 - appearQ, exitQ * 0.92);
                a.ScaleX = kerningBoost;
                a.ScaleY = kerningBoost;
                a.Opacity = SmoothStep(0, 0.16, appearU) * (1 - SmoothStep(0.55, 1.0, exitU));
                // The ring fires over appearU 0.78..0.98, remapped to 0..1.
                if (appearU > 0.78 && appearU < 0.98) {
                    a.ImpactRingProg = (appearU - 0.78) / 0.20;
                    a.ImpactX = g.Cx;
                    a.ImpactY = g.Cy;
                }
                a.GlintPos = Clamp01((localT - 0.32) / Math.Max(0.75, dur * 0.50));
                return a;
            }
            // Block wipe knockout. Like curtain_bar_sweep, no entrance is computed here; the exit
            // slides 22 * resScale and fades.
            if (ev.Preset == "block_wipe_knockout") {
                double exitU = Clamp01(1.0 - remT / Math.Max(0.22, foT));
                double exitQ = EaseInCubic(exitU);
                a.Dx = -22.0 * resScale * exitQ;
                a.ScaleX = kerningBoost;
                a.ScaleY = kerningBoost;
                a.Opacity = 1.0 - exitQ;
                a.GlintPos = Clamp01((localT - 0.34) / Math.Max(0.75, dur * 0.50));
                return a;
            }
            // Scramble decode. Each glyph is hidden, then shows cycling scramble characters for
            // 0.18 seconds, then reveals its real glyph with a scale pop.
            if (ev.Preset == "glyph_scramble_decode") {
                // Reveal times include a 0.09-second lead. Example without a cue: dur 4 with 10
                // glyphs gives min(1.44, 0.56) = 0.56, so at normU 0.5 the reveal is at 0.09 +
                // 0.28 = 0.37 seconds.
                double startT = g.HasCue
                    ? g.CueStart + 0.09 + g.CueCharU * Math.Min(g.CueDur * 0.44, Math.Min(0.38, Math.Max(0.10, g.CueDur - 0.14)))
                    : 0.09 + normU * Math.Min(dur * 0.36, charCount * 0.056);
                double revealT = startT;
                // The scramble begins 0.18 seconds before the reveal, but not before the cue start
                // (or 0 without a cue). Continuing the example, it starts at 0.19 seconds.
                double appearStart = Math.Max(g.HasCue ? g.CueStart : 0.0, revealT - 0.18);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.20, foT));
                double exitQ = EaseInCubic(exitU);
                // The early return leaves every other field at its default, including ScrambleIdx
                // -1.
                if (localT < appearStart) {
                    a.Opacity = 0;
                    return a;
                }
                if (localT < revealT) {
                    // 20 scramble steps per second. Without a cue, appearStart is at least 0, so
                    // the step count is non-negative and the modulo index below stays in range.
                    int scrambleFps = (int)Math.Floor(localT * 20.0);
                    // The index mixes step and glyph index so neighbouring glyphs show different
                    // characters; it repeats with the length of ScrambleChars.
                    a.ScrambleIdx = (scrambleFps * 7 + g.Index * 5 + 3) % ScrambleChars.Length;
                    a.Opacity = 0.94;
                    a.PrismOffset = 3.0 * resScale;
                    return a;
                }
                double dt = localT - revealT;
                // For 0.09 seconds after the reveal the scale falls linearly from 1.12 to 1, after
                // which kerningBoost takes over.
                if (dt < 0.09) {
                    a.ScaleX = Lerp(1.12, 1.0, dt / 0.09);
                    a.ScaleY = a.ScaleX;
                } else {
                    a.ScaleX = kerningBoost;
                    a.ScaleY = kerningBoost;
                }
                a.Opacity = 1.0 - exitQ;
                a.GlintPos = Clamp01((localT - revealT) / Math.Max(0.70, dur * 0.45));
                return a;
            }
            // Strip interlace. InterlaceProg starts fully split, clears with the entrance, and
            // returns on exit; opacity holds until exitU 0.60.
            if (ev.Preset == "multi_strip_interlace") {
                double startT = g.HasCue
                    ? g.CueStart + g.CueCharU * Math.Min(g.CueDur * 0.38, Math.Min(0.30, Math.Max(0.08, g.CueDur - 0.18)))
                    : normU * Math.Min(dur * 0.30, charCount * 0.046);
                double appearT = localT - startT;
                double appearU = Clamp01(appearT / Math.Max(0.24, Math.Min(0.32, fiT * 0.98)));
                double appearQ = 1.0 - Math.Pow(1.0 - appearU, 3.6);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.22, foT));
                double exitQ = EaseInCubic(exitU);
                a.InterlaceProg = Math.Max(1.0 - appearQ, exitQ);
                a.ScaleX = kerningBoost;
                a.ScaleY = kerningBoost;
                a.Opacity = SmoothStep(0, 0.16, appearU) * (1 - SmoothStep(0.60, 1.0, exitU));
                a.GlintPos = Clamp01((localT - 0.30) / Math.Max(0.75, dur * 0.50));
                return a;
            }
            // Iris aperture. The iris opens with the entrance ease and closes as 1 - exitQ once
            // exitU passes 0.01.
            if (ev.Preset == "iris_aperture_open") {
                double startT = g.HasCue
                    ? g.CueStart + g.CueCharU * Math.Min(g.CueDur * 0.38, Math.Min(0.30, Math.Max(0.08, g.CueDur - 0.18)))
                    : normU * Math.Min(dur * 0.30, charCount * 0.048);
                double appearT = localT - startT;
                double appearU = Clamp01(appearT / Math.Max(0.24, Math.Min(0.32, fiT * 0.98)));
                double exitU = Clamp01(1.0 - remT / Math.Max(0.22, foT));
                double exitQ = EaseInCubic(exitU);
                a.IrisProg = exitU > 0.01 ? (1.0 - exitQ) : EaseOutCubic(appearU);
                a.ScaleX = kerningBoost;
                a.ScaleY = kerningBoost;
                // Opacity switches on once appearU passes 0.001 and fades only in the last part of
                // the closing window (from exitU 0.82), so the iris does most of the work.
                a.Opacity = (appearU > 0.001 ? 1.0 : 0.0) * (1 - SmoothStep(0.82, 1.0, exitU));
                a.GlintPos = Clamp01((localT - 0.30) / Math.Max(0.75, dur * 0.50));
                return a;
            }
            // Ink blot bloom. InkBlotProg follows the entrance ease, with opacity reaching full by
            // 10% of the entrance.
            if (ev.Preset == "ink_blot_bloom") {
                double startT = g.HasCue
                    ? g.CueStart + g.CueCharU * Math.Min(g.CueDur * 0.38, Math.Min(0.32, Math.Max(0.08, g.CueDur - 0.20)))
                    : normU * Math.Min(dur * 0.32, charCount * 0.050);
                double appearT = localT - startT;
                double appearU = Clamp01(appearT / Math.Max(0.26, Math.Min(0.36, fiT * 1.08)));
                double exitU = Clamp01(1.0 - remT / Math.Max(0.24, foT));
                double exitQ = EaseInCubic(exitU);
                a.InkBlotProg = EaseOutCubic(appearU);
                a.ScaleX = kerningBoost;
                a.ScaleY = kerningBoost;
                a.Opacity = SmoothStep(0.00, 0.10, appearU) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - 0.32) / Math.Max(0.75, dur * 0.50));
                return a;
            }
            // Horizon laser split. The glyph is visible from the start at kerningBoost scale, and
            // only the exit fade is computed here.
            if (ev.Preset == "horizon_laser_split") {
                double exitU = Clamp01(1.0 - remT / Math.Max(0.22, foT));
                a.ScaleX = kerningBoost;
                a.ScaleY = kerningBoost;
                a.Opacity = 1.0 - EaseInCubic(exitU);
                a.GlintPos = Clamp01((localT - 0.30) / Math.Max(0.75, dur * 0.50));
                return a;
            }
            // Shape morph birth. A glowing core grows first; the glyph is born at 30% of the
            // entrance with a scale pop and an impact ring.
            if (ev.Preset == "shape_morph_birth") {
                double startT = g.HasCue
                    ? g.CueStart + g.CueCharU * Math.Min(g.CueDur * 0.38, Math.Min(0.30, Math.Max(0.08, g.CueDur - 0.20)))
                    : normU * Math.Min(dur * 0.30, charCount * 0.048);
                double appearT = localT - startT;
                double appearU = Clamp01(appearT / Math.Max(0.28, Math.Min(0.36, fiT * 1.10)));
                double exitU = Clamp01(1.0 - remT / Math.Max(0.22, foT));
                double exitQ = EaseInCubic(exitU);
                // MorphCoreProg runs with appearU from the start time until 99%, and is -1 (off)
                // before the start and after.
                a.MorphCoreProg = appearT >= 0.0 && appearU < 0.99 ? appearU : -1.0;
                // For the first 30% of the entrance only the core is reported; the glyph itself is
                // transparent.
                if (appearU < 0.30) {
                    a.Opacity = 0;
                    return a;
                }
                // glyphU rescales the rest of the entrance (0.30..1) onto 0..1. Example: appearU
                // 0.65 gives 0.5.
                double glyphU = Clamp01((appearU - 0.30) / 0.70);
                double birthEase = EaseOutBack(glyphU, 1.38);
                a.ScaleX = Lerp(0.64, 1.0, birthEase) * kerningBoost;
                a.ScaleY = a.ScaleX;
                a.Opacity = SmoothStep(0.00, 0.20, glyphU) * (1 - exitQ);
                // The ring spans the first 55% of the glyph's own progress, starting just after
                // glyphU 0.02.
                if (glyphU > 0.02 && glyphU < 0.55) {
                    a.ImpactRingProg = glyphU / 0.55;
                    a.ImpactX = g.Cx;
                    a.ImpactY = g.Cy;
                }
                a.GlintPos = Clamp01((localT - 0.30) / Math.Max(0.75, dur * 0.50));
                return a;
            }
            // Extrude shadow unfold. The extrude depth and a diagonal offset shrink together
            // during the entrance, and part of the depth returns on exit.
            if (ev.Preset == "extrude_shadow_unfold") {
                double startT = g.HasCue
                    ? g.CueStart + g.CueCharU * Math.Min(g.CueDur * 0.36, Math.Min(0.28, Math.Max(0.08, g.CueDur - 0.18)))
                    : normU * Math.Min(dur * 0.28, charCount * 0.046);
                double appearT = localT - startT;
                double appearU = Clamp01(appearT / Math.Max(0.26, Math.Min(0.34, fiT * 1.05)));
                double appearQ = 1.0 - Math.Pow(1.0 - appearU, 3.6);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.22, foT));
                double exitQ = EaseInCubic(exitU);
                // Depth starts at 1 and returns to at most 0.85 on exit. The Dx and Dy offsets
                // below are tied to it, so the glyph appears to sink back along the extrusion.
                double depth = Math.Max(1.0 - appearQ, exitQ * 0.85);
                a.ExtrudeDepth = depth;
                a.Dx = 13.0 * resScale * depth;
                a.Dy = 11.0 * resScale * depth;
                a.ScaleX = kerningBoost;
                a.ScaleY = kerningBoost;
                a.Opacity = SmoothStep(0, 0.16, appearU) * (1 - SmoothStep(0.65, 1.0, exitU));
                a.GlintPos = Clamp01((localT - 0.30) / Math.Max(0.75, dur * 0.50));
                return a;
            }
            // Bubble pop. As in shape_morph_birth, BubbleProg runs during the entrance and the
            // glyph appears later, here at 34%, with a smaller scale pop and no ring.
            if (ev.Preset == "bubble_pop_coalesce") {
                double startT = g.HasCue
                    ? g.CueStart + g.CueCharU * Math.Min(g.CueDur * 0.38, Math.Min(0.32, Math.Max(0.08, g.CueDur - 0.20)))
                    : normU * Math.Min(dur * 0.30, charCount * 0.050);
                double appearT = localT - startT;
                double appearDur = Math.Max(0.32, Math.Min(0.40, fiT * 1.18));
                double appearU = Clamp01(appearT / appearDur);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.22, foT));
                double exitQ = EaseInCubic(exitU);
                // The bubble is -1 (off) before the start and after 99% of the entrance, so it is
                // gone once the glyph has settled.
                a.BubbleProg = appearT >= 0.0 && appearU < 0.99 ? appearU : -1.0;
                if (appearU < 0.34) {
                    a.Opacity = 0;
                    return a;
                }
                double glyphU = Clamp01((appearU - 0.34) / 0.66);
                double birthEase = EaseOutBack(glyphU, 1.32);
                a.ScaleX = Lerp(0.74, 1.0, birthEase) * kerningBoost;
                a.ScaleY = a.ScaleX;
                a.Opacity = SmoothStep(0.00, 0.22, glyphU) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - 0.34) / Math.Max(0.75, dur * 0.50));
                return a;
            }
            // Shared branch for five print, tape and film presets. slit_scan_warp slides and
            // stretches, vhs_tape_tracking jumps sideways, and the rest rise with a scale settle.
            if (ev.Preset == "risograph_ink_misprint" || ev.Preset == "vhs_tape_tracking" ||
                ev.Preset == "slit_scan_warp" || ev.Preset == "film_burn_lightleak" || ev.Preset == "frosted_glass_refract") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.032, fiTBase * 0.80 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.28, fiT * 1.04));
                double appearQ = EaseOutCubic(appearU);
                // The exit window is 12% longer than foT, with a 0.30-second floor.
                double exitU = Clamp01(1.0 - remT / Math.Max(0.30, foT * 1.12));
                double exitQ = EaseInCubic(exitU);
                if (ev.Preset == "slit_scan_warp") {
                    a.Dx = -34.0 * resScale * (1 - appearQ) + 28.0 * resScale * exitQ;
                    a.ScaleX = Lerp(1.32, 1.0, appearQ) * (1.0 + 0.14 * a.KaraHit);
                    a.ScaleY = Lerp(0.84, 1.0, appearQ) * (1.0 + 0.08 * a.KaraHit);
                } else if (ev.Preset == "vhs_tape_tracking") {
                    // On a given 1/18-second step a glyph jumps 2.8 * resScale when its sine
                    // exceeds 0.86. This is a small share of steps, and it shifts the glyph
                    // without moving it back gradually.
                    double tape = Math.Sin(Math.Floor(localT * 18.0) * 19.3 + g.Index) > 0.86 ? 2.8 * resScale : 0;
                    a.Dx = tape;
                    a.Dy = 8.0 * resScale * (1 - appearQ) - (isJp ? 4.0 : 6.0) * motionFinal * resScale * a.KaraHit;
                    a.ScaleX = 1.0 + 0.10 * a.KaraHit;
                    a.ScaleY = a.ScaleX;
                } else {
                    a.Dy = 12.0 * resScale * (1 - appearQ) - (isJp ? 4.5 : 6.8) * motionFinal * resScale * a.KaraHit;
                    a.ScaleX = Lerp(0.94, 1.0, EaseOutBack(appearU, 1.25)) * (1.0 + 0.11 * a.KaraHit);
                    a.ScaleY = a.ScaleX;
                }
                a.Opacity = SmoothStep(0, 0.28, appearU) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - fiTBase * 0.45) / Math.Max(0.80, dur * 0.48));
                return a;
            }
            // Shared branch for lens, shockwave and drip. shockwave_pulse_ring starts enlarged
            // (1.28) with no vertical travel; melting_drip_ink keeps full opacity until exitU
            // 0.65.
            if (ev.Preset == "glass_lens_sweep" || ev.Preset == "shockwave_pulse_ring" ||
                ev.Preset == "melting_drip_ink") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.030, fiTBase * 0.78 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.28, fiT * 1.02));
                double appearQ = EaseOutCubic(appearU);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.32, foT * 1.15));
                double exitQ = EaseInCubic(exitU);
                // The scale starts at 1.28 for the shockwave and 0.92 for the others, eased toward
                // 1.
                a.ScaleX = Lerp(ev.Preset == "shockwave_pulse_ring" ? 1.28 : 0.92, 1.0,
                    EaseOutBack(appearU, 1.35)) * (1.0 + 0.12 * a.KaraHit);
                a.ScaleY = a.ScaleX;
                a.Dy = (ev.Preset == "shockwave_pulse_ring" ? 0.0 : 12.0 * resScale * (1 - appearQ))
                    - (isJp ? 4.5 : 7.0) * motionFinal * resScale * a.KaraHit;
                a.Opacity = SmoothStep(0, 0.30, appearU) * (ev.Preset == "melting_drip_ink" ?
                    (1 - SmoothStep(0.65, 1.0, exitU)) : (1 - exitQ));
                a.GlintPos = Clamp01((localT - fiTBase * 0.50) / Math.Max(0.85, dur * 0.48));
                return a;
            }
            // Shared branch for heartbeat, firefly, meteor and sumi-e. Each adds its own term: a
            // scale pulse, a sway, or a diagonal entry.
            if (ev.Preset == "heartbeat_ecg_pulse" || ev.Preset == "firefly_night_drift" ||
                ev.Preset == "meteor_shower_sweep" || ev.Preset == "sumie_brush_wash") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.036, fiTBase * 0.85 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.32, fiT * 1.08));
                double appearQ = EaseOutCubic(appearU);
                // The heartbeat phase repeats every 0.8 seconds (localT × 1.25). A narrow Gaussian
                // at phase 0.15 adds up to 10% scale. Example: localT 0.12 gives phase 0.15 and
                // the full 0.10.
                double pulse = ev.Preset == "heartbeat_ecg_pulse"
                    ? Math.Exp(-Math.Pow((((localT * 1.25) % 1.0) - 0.15) / 0.055, 2)) * 0.10
                    : 0.0;
                // Firefly and sumi-e share a 2.6 * resScale sway phased by index; the other two
                // get none.
                double drift = ev.Preset == "firefly_night_drift" || ev.Preset == "sumie_brush_wash"
                    ? Math.Sin(localT * 2.5 + g.Index * 0.75) * 2.6 * resScale : 0.0;
                // Only the meteor shower moves sideways; it also enters from the opposite vertical
                // side (-18 versus 14).
                a.Dx = ev.Preset == "meteor_shower_sweep" ? 26.0 * resScale * (1 - appearQ) : 0.0;
                a.Dy = (ev.Preset == "meteor_shower_sweep" ? -18.0 : 14.0) * resScale * (1 - appearQ)
                    + drift - (isJp ? 4.5 : 7.0) * motionFinal * resScale * a.KaraHit;
                a.ScaleX = (1 + pulse) * (1 + 0.11 * a.KaraHit);
                a.ScaleY = a.ScaleX;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.28, foT));
                a.Opacity = SmoothStep(0, 0.36, appearU) * (1 - EaseInCubic(exitU));
                a.GlintPos = Clamp01((localT - fiTBase * 0.50) / Math.Max(0.85, dur * 0.48));
                return a;
            }
            // Sakura reassembly. Particle convergence (ReassembleIn) and dissolve (ReassembleOut)
            // run on their own windows, and the solid glyph appears only late in convergence and
            // fades early in dissolve.
            if (ev.Preset == "sakura_reassemble") {
                // The resolve windows have a 0.55-second floor and stretch with the fades.
                // Example: fiT 0.3 gives max(0.55, 0.42) = 0.55.
                double appearResolve = Math.Max(0.55, fiT * 1.4);
                double exitResolve = Math.Max(0.55, foT * 1.45);
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.028, appearResolve * 0.42 / charCount);
                // Continuing the example, convergence lasts max(0.30, 0.55 × 0.72) = 0.396
                // seconds.
                double appearU = Clamp01(appearT / Math.Max(0.30, appearResolve * 0.72));
                a.ReassembleIn = appearU;
                double exitStep = Math.Min(0.025, exitResolve * 0.40 / charCount);
                // The dissolve is staggered by index from the start of the exit resolve window,
                // like the staggered exits elsewhere, with its own step of up to 0.025 seconds.
                double exitU = Clamp01((exitResolve - remT - g.Index * exitStep) / Math.Max(0.28, exitResolve * 0.72));
                a.ReassembleOut = exitU;
                // The glyph solidifies between 54% and 96% of convergence, so the particles are on
                // screen alone for roughly half of it.
                double mat = SmoothStep(0.54, 0.96, appearU);
                // The solid glyph fades over the first half of the dissolve, between exitU 0.04
                // and 0.52.
                double hold = 1.0 - SmoothStep(0.04, 0.52, exitU);
                a.Opacity = mat * hold;
                double settle = Lerp(1.12, 1.0, EaseOutCubic(SmoothStep(0.54, 1.0, appearU)));
                a.ScaleX = settle;
                a.ScaleY = settle;
                a.Dy = Math.Sin(localT * 3.4 + g.Index * 0.7) * 2.0 * resScale - (isJp ? 6.5 : 9.5) * resScale * a.KaraHit;
                a.RotZ = (g.Index % 2 == 0 ? 5.5 : -5.5) * a.KaraHit;
                a.ScaleX = a.ScaleX * (1 + 0.14 * a.KaraHit);
                a.ScaleY = a.ScaleY * (1 + 0.14 * a.KaraHit);
                a.GlintPos = Clamp01((localT - appearResolve) / Math.Max(0.8, dur * 0.45));
                return a;
            }
            // Domino push. Glyphs are pushed in one after another along the writing direction with
            // squash and an impact ring, then knocked away in order near the end of the event.
            if (ev.Preset == "domino_push") {
                // The total push spread is min(36% of dur, max(0.45, 0.055 s per glyph)). Example:
                // dur 4 with 10 glyphs gives min(1.44, 0.55) = 0.55.
                double gap = Math.Min(dur * 0.36, Math.Max(0.45, charCount * 0.055));
                double glyphGap = gap / Math.Max(1, charCount);
                double appearT = g.HasCue ? glyphT : localT - g.Index * glyphGap;
                // Continuing the example, glyphGap is 0.055 seconds and, without a cue, each push
                // lasts max(0.16, 0.132) = 0.16 seconds.
                double appearDur = g.HasCue ? Math.Max(0.18, fiT * 0.85) : Math.Max(0.16, glyphGap * 2.4);
                double appearU = Clamp01(appearT / appearDur);
                double pushEase = EaseOutCubic(appearU);
                // The push distance is 1.45 glyph lengths in the writing direction: glyph height
                // for vertical lines, the larger of glyph width and font size otherwise.
                double pushDist = (line.IsVertical ? g.H : Math.Max(g.W, line.FontSize)) * 1.45;
                if (line.IsVertical) {
                    a.Dy = -pushDist * (1 - pushEase);
                } else {
                    a.Dx = -pushDist * (1 - pushEase);
                }
                // During the push the glyph first stretches along its path, then squashes as it
                // settles (the Gaussian around appearU 0.72), and the skew unwinds linearly.
                if (appearU > 0.0 && appearU < 1.0) {
                    double impact = Math.Sin(Math.PI * appearU);
                    double settle = Math.Exp(-Math.Pow((appearU - 0.72) / 0.22, 2));
                    a.ScaleX = (1 + 0.22 * impact * (1 - appearU)) * (1 - 0.30 * settle);
                    a.ScaleY = (1 - 0.14 * impact * (1 - appearU)) * (1 + 0.34 * settle);
                    a.SkewX = -16 * (1 - appearU);
                }
                // The ring is placed at the glyph's leading edge, g.X for horizontal lines and g.Y
                // for vertical ones, over appearU 0.55..0.98.
                if (appearU > 0.55 && appearU < 0.98) {
                    a.ImpactRingProg = (appearU - 0.55) / 0.43;
                    a.ImpactX = line.IsVertical ? g.Cx : g.X;
                    a.ImpactY = line.IsVertical ? g.Y : g.Cy;
                }
                a.Dx = a.Dx + 4.5 * resScale * Math.Sin(Math.PI * a.KaraHit);
                a.Dy = a.Dy - (isJp ? 7.0 : 10.5) * resScale * a.KaraHit;
                a.RotZ = (g.Index % 2 == 0 ? 8.5 : -8.5) * a.KaraHit;
                a.ScaleX = a.ScaleX * (1 + 0.16 * a.KaraHit);
                a.ScaleY = a.ScaleY * (1 + 0.16 * a.KaraHit);

                double exitDur = Math.Max(0.32, foT * 1.2);
                // Unlike most exits, this one is scheduled from dur rather than remT: it begins
                // exitDur before the event ends, then staggers by up to 55% of exitDur across the
                // line.
                double globalExitStart = dur - exitDur;
                double exitStart = globalExitStart + g.Index * ((exitDur * 0.55) / Math.Max(1, charCount));
                double exitU = Clamp01((localT - exitStart) / Math.Max(0.14, exitDur * 0.48));
                double exitEase = EaseInCubic(exitU);
                if (line.IsVertical) {
                    a.Dy = a.Dy + 70 * resScale * exitEase;
                } else {
                    a.Dx = a.Dx + 85 * resScale * exitEase;
                }
                a.RotZ = a.RotZ + 24 * exitEase;
                a.SkewX = a.SkewX + -18 * exitEase;
                a.Opacity = SmoothStep(0, 0.18, appearU) * (1 - exitEase);
                a.GlintPos = Clamp01((localT - gap) / Math.Max(0.75, dur * 0.45));
                return a;
            }
            // Sky drop bounce. The glyph falls from 148 * resScale, bounces twice with squash, and
            // sinks away with a tilt on a staggered exit.
            if (ev.Preset == "sky_drop_bounce") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.042, fiTBase * 0.95 / charCount);
                double appearDur = Math.Max(0.48, fiT * 1.35);
                double appearU = Clamp01(appearT / appearDur);
                double dropH = 148.0 * resScale;
                double appearY = 0;
                double sx = 1, sy = 1;
                // The fall takes the first 48% of the entrance. The height follows 1 - fall², so
                // the drop speeds up, and the glyph stretches taller as it falls.
                if (appearU < 0.48) {
                    double fall = appearU / 0.48;
                    appearY = -dropH * (1 - fall * fall);
                    sy = 1 + 0.36 * fall;
                    sx = 1 - 0.22 * fall;
                } else if (appearU < 0.78) {
                    double bounce = (appearU - 0.48) / 0.30;
                    // 4b(1 - b) peaks at 1 when b is 0.5, so the first bounce rises 0.24 × 148 ≈
                    // 35.5 * resScale; the impact squash peaks at landing and decays.
                    appearY = -dropH * 0.24 * 4 * bounce * (1 - bounce);
                    double impact = Math.Exp(-Math.Pow(bounce / 0.20, 2));
                    sx = 1 + 0.40 * impact;
                    sy = 1 - 0.34 * impact;
                    // The landing ring is drawn at 88% of the glyph height, near its base, for the
                    // first 65% of the first bounce.
                    if (bounce < 0.65) {
                        a.ImpactRingProg = bounce / 0.65;
                        a.ImpactX = g.Cx;
                        a.ImpactY = g.Y + g.H * 0.88;
                    }
                } else if (appearU < 0.96) {
                    // The second bounce spans 0.78..0.96 and rises 0.075 × 148 ≈ 11.1 * resScale.
                    // After 0.96 the glyph rests with zero offset and unit scale.
                    double bounce2 = (appearU - 0.78) / 0.18;
                    appearY = -dropH * 0.075 * 4 * bounce2 * (1 - bounce2);
                    double impact2 = Math.Exp(-Math.Pow(bounce2 / 0.24, 2));
                    sx = 1 + 0.18 * impact2;
                    sy = 1 - 0.16 * impact2;
                }
                a.Dy = appearY - (isJp ? 7.5 : 11.5) * resScale * a.KaraHit;
                a.ScaleX = sx * (1 + 0.18 * a.KaraHit);
                a.ScaleY = sy * (1 + 0.18 * a.KaraHit);
                a.RotZ = (g.Index % 2 == 0 ? -14.0 : 14.0) * (1 - EaseOutCubic(Clamp01(appearU / 0.52)))
                    + (g.Index % 2 == 0 ? 9.0 : -9.0) * a.KaraHit;

                // The staggered exit follows the fallback pattern, sinking 48 * resScale and
                // tilting ±20° by parity.
                double exitStart = Math.Min(0.022, foT * 0.55 / charCount);
                double exitU = Clamp01((foT - remT - g.Index * exitStart) / Math.Max(0.14, foT * 0.75));
                double exitEase = EaseInCubic(exitU);
                a.Dy = a.Dy + 48 * resScale * exitEase;
                a.RotZ = a.RotZ + (g.Index % 2 == 0 ? 20.0 : -20.0) * exitEase;
                a.Opacity = SmoothStep(0, 0.15, appearU) * (1 - exitEase);
                a.GlintPos = Clamp01((localT - appearDur * 0.80) / Math.Max(0.8, dur * 0.45));
                return a;
            }
            // Mirror reflect. MirrorFoldY flips from -0.85 (inverted reflection) to 1 during the
            // entrance, and back toward -0.60 on a staggered exit.
            if (ev.Preset == "mirror_reflect") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.032, fiTBase * 0.80 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.26, fiT * 1.10));
                double appearQ = EaseOutBack(appearU, 1.35);
                a.MirrorFoldY = Lerp(-0.85, 1.0, appearQ);
                double exitStart = Math.Min(0.024, foT * 0.55 / charCount);
                double exitU = Clamp01((foT - remT - g.Index * exitStart) / Math.Max(0.18, foT * 0.80));
                double exitQ = EaseInCubic(exitU);
                // Once the exit has started the entrance value is replaced, so a late entrance
                // ease does not fight the exit.
                if (exitQ > 0.001) {
                    a.MirrorFoldY = Lerp(1.0, -0.60, exitQ);
                }
                a.Dy = -(isJp ? 6.0 : 9.0) * resScale * a.KaraHit;
                a.ScaleX = 1.0 + 0.14 * a.KaraHit;
                a.ScaleY = 1.0 + 0.14 * a.KaraHit;
                a.Opacity = SmoothStep(0, 0.25, appearU) * (1 - exitQ);
                a.GlintPos = Clamp01((localT - fiTBase * 0.80) / Math.Max(0.85, dur * 0.48));
                return a;
            }
            // Water ripple. The whole line fades in over max(0.35, 1.2 × fiTBase) with no stagger
            // or cue timing, and every glyph bobs on a 4.5 rad/s wave phased by index.
            if (ev.Preset == "water_ripple") {
                double appearU = Clamp01(localT / Math.Max(0.35, fiTBase * 1.2));
                double exitU = Clamp01(1.0 - remT / Math.Max(0.32, foT * 1.15));
                a.Opacity = SmoothStep(0, 0.85, appearU) * (1 - EaseInCubic(exitU));
                a.Dy = Math.Sin(localT * 4.5 + g.Index * 0.8) * 3.0 * resScale
                    - (isJp ? 6.0 : 8.5) * resScale * a.KaraHit;
                a.ScaleX = 1.0 + 0.12 * a.KaraHit;
                a.ScaleY = 1.0 + 0.12 * a.KaraHit;
                a.GlintPos = Clamp01((localT - fiTBase * 0.70) / Math.Max(0.9, dur * 0.50));
                return a;
            }
            // Orbit spin. Glyphs swing in along a large circle below the line, rotating as they
            // come, and spin away along it on a staggered exit. This branch ignores cues.
            if (ev.Preset == "orbit_spin") {
                double step = Math.Min(0.030, fiTBase * 0.75 / charCount);
                double appearT = localT - g.Index * step;
                double appearDur = Math.Max(0.34, fiTBase * 1.25);
                double appearU = Clamp01(appearT / appearDur);
                double appear = EaseOutCubic(appearU);
                double startAngle = 0.24;
                // The final angle varies slightly with position: normU 0 gives -0.12 radians. The
                // entrance starts 1.15 radians further back, about -1.27 radians for that glyph.
                double posAngle = (normU - 0.5) * startAngle;
                double angle = Lerp(posAngle - 1.15, posAngle, appear);
                // The radius is at least 220 * resScale or 62% of the line width. Example: a 500
                // px line at resScale 1 gives 310.
                double orbitR = Math.Max(220.0 * resScale, line.TotalWidth * 0.62);
                double targetX = g.Cx;
                double targetY = g.Cy;
                // The circle's centre is orbitR beyond the line centre, so at angle 0 the orbit
                // point is the line centre itself.
                double orbitX = line.CenterX + Math.Sin(angle) * orbitR;
                double orbitY = line.CenterY + orbitR - Math.Cos(angle) * orbitR;
                // Even at appear 1, Dx keeps 28% of the horizontal gap between orbit point and
                // glyph centre, and Dy keeps the full vertical gap.
                a.Dx = (orbitX - targetX) * (1.0 - 0.72 * appear);
                a.Dy = (orbitY - targetY) - (isJp ? 7.0 : 11.0) * resScale * a.KaraHit;
                a.RotZ = angle * 180.0 / Math.PI * Lerp(1.4, 0.65, appear)
                    + (g.Index % 2 == 0 ? 7.5 : -7.5) * a.KaraHit;
                a.ScaleX = Lerp(0.55, 1.0, EaseOutBack(appearU, 1.5)) * (1 + 0.16 * a.KaraHit);
                a.ScaleY = a.ScaleX;
                double exitStep = Math.Min(0.020, foT * 0.50 / charCount);
                double exitU = Clamp01((foT - remT - g.Index * exitStep) / Math.Max(0.16, foT * 0.75));
                double exitEase = EaseInCubic(exitU);
                // The exit moves the glyph further around the circle by up to 0.95 radians and
                // adds an extra 22 * resScale, and only once exitEase exceeds 0.001.
                if (exitEase > 0.001) {
                    double exitAngle = posAngle + 0.95 * exitEase;
                    a.Dx = a.Dx + Math.Sin(exitAngle) * 140 * resScale * exitEase;
                    a.Dy = a.Dy - ((1.0 - Math.Cos(exitAngle)) * 95 * resScale * exitEase + 22 * resScale * exitEase);
                    a.RotZ = a.RotZ + 45 * exitEase;
                }
                a.Opacity = SmoothStep(0, 0.28, appearU) * (1 - exitEase);
                a.GlintPos = Clamp01((localT - fiTBase * 0.85) / Math.Max(0.8, dur * 0.45));
                return a;
            }
            // Chromatic prism. The glyph snaps in with a large colour split and slice separation
            // that collapse, and both reopen strongly on exit.
            if (ev.Preset == "prism_chromatic") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.022, fiTBase * 0.65 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.20, fiT * 0.85));
                double appearEase = EaseOutBack(appearU, 1.8);
                double chromaEase = EaseOutCubic(appearU);
                // The split decays with a 1.6 power of the remaining ease, so most of it is gone
                // before the glyph settles; karaoke hits add 7.5 * resScale.
                a.PrismOffset = (22 * Math.Pow(1.0 - chromaEase, 1.6) + 7.5 * a.KaraHit) * resScale;
                a.SliceSep = 12 * Math.Pow(1.0 - chromaEase, 2.0) * resScale;
                a.ScaleX = Lerp(1.42, 1.0, appearEase) * (1 + 0.18 * a.KaraHit);
                a.ScaleY = Lerp(0.62, 1.0, appearEase) * (1 + 0.18 * a.KaraHit);
                a.Dy = -(isJp ? 7.5 : 11.5) * motionFinal * resScale * a.KaraHit;
                a.SkewX = -16 * (1.0 - chromaEase) + (g.Index % 2 == 0 ? 7.0 : -7.0) * a.KaraHit;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.18, foT));
                double exitEase = EaseInCubic(exitU);
                if (exitEase > 0.001) {
                    a.PrismOffset = a.PrismOffset + 24 * resScale * exitEase;
                    a.SliceSep = a.SliceSep + 22 * resScale * exitEase;
                    a.SkewX = a.SkewX + -24 * exitEase;
                }
                a.Opacity = SmoothStep(0, 0.25, appearU) * (1 - exitEase);
                return a;
            }
            // Curtain reveal. The mask follows the entrance ease while the glyph slides in across
            // it, and on a staggered exit the curtain closes as the glyph slides out the other
            // way.
            if (ev.Preset == "curtain_reveal") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.030, fiTBase * 0.80 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.22, fiT * 0.95));
                double appearEase = EaseOutCubic(appearU);
                a.CurtainProg = appearEase;
                // Vertical lines slide in from 1.15 glyph widths on the negative X side;
                // horizontal lines rise from 1.12 glyph heights.
                if (line.IsVertical) {
                    a.Dx = -g.W * 1.15 * (1.0 - appearEase);
                } else {
                    a.Dy = g.H * 1.12 * (1.0 - appearEase);
                }
                a.Dy = a.Dy - (isJp ? 5.5 : 8.5) * motionFinal * resScale * a.KaraHit;
                a.ScaleX = 1.0 + 0.13 * a.KaraHit;
                a.ScaleY = 1.0 + 0.13 * a.KaraHit;
                double exitStart = Math.Min(0.022, foT * 0.55 / charCount);
                double exitU = Clamp01((foT - remT - g.Index * exitStart) / Math.Max(0.16, foT * 0.75));
                double exitEase = EaseInCubic(exitU);
                if (exitEase > 0.001) {
                    a.CurtainProg = 1.0 - exitEase;
                    if (line.IsVertical) {
                        a.Dx = a.Dx + g.W * 1.15 * exitEase;
                    } else {
                        a.Dy = a.Dy - g.H * 1.12 * exitEase;
                    }
                }
                // Opacity reaches full by 12% of the entrance and fades only after exitU 0.82,
                // leaving the reveal to the curtain.
                a.Opacity = SmoothStep(0, 0.12, appearU) * (1 - SmoothStep(0.82, 1.0, exitU));
                a.GlintPos = Clamp01((localT - fiTBase * 0.80) / Math.Max(0.85, dur * 0.45));
                return a;
            }
            // Magic circle bloom. Glyphs grow from 0.35 scale outward from the line centre with a
            // stroke write and rotation by half, and swell 25% on exit.
            if (ev.Preset == "magic_circle_bloom") {
                // posFromCenter is 0 at the middle and 1 at either end. The next line turns it
                // into a delay of up to fiTBase × 0.55 seconds.
                double posFromCenter = Math.Abs(normU - 0.5) * 2.0;
                double appearT = g.HasCue ? glyphT : localT - posFromCenter * fiTBase * 0.55;
                double appearU = Clamp01(appearT / Math.Max(0.24, fiT));
                double appearQ = EaseOutBack(appearU, 1.65);
                a.StrokeWrite = Clamp01(appearU * 1.45);
                a.ScaleX = Lerp(0.35, 1.0, appearQ) * (1 + 0.15 * a.KaraHit);
                a.ScaleY = Lerp(0.35, 1.0, appearQ) * (1 + 0.15 * a.KaraHit);
                a.RotZ = (1 - EaseOutCubic(appearU)) * (normU < 0.5 ? -22.0 : 22.0) + (g.Index % 2 == 0 ? 7.0 : -7.0) * a.KaraHit;
                a.Dy = -(isJp ? 6.0 : 9.0) * motionFinal * resScale * a.KaraHit
                    + Math.Sin(localT * 3.8 + g.Index * 0.6) * 1.8 * resScale;
                double exitU = Clamp01(1.0 - remT / Math.Max(0.22, foT));
                double exitEase = EaseInCubic(exitU);
                a.ScaleX = a.ScaleX * (1 + 0.25 * exitEase);
                a.ScaleY = a.ScaleY * (1 + 0.25 * exitEase);
                a.Opacity = SmoothStep(0, 0.30, appearU) * (1 - exitEase);
                a.GlintPos = Clamp01((localT - fiTBase * 0.70) / Math.Max(0.85, dur * 0.48));
                return a;
            }
            // Shared branch for origami, petal and chorus. A fold angle drives width and skew, and
            // there is a parity tilt, a stroke write and a staggered exit; chorus_radiance adds
            // slice separation on exit.
            if (ev.Preset == "origami_fold" || ev.Preset == "petal_bloom" || ev.Preset == "chorus_radiance") {
                bool isSakura = ev.Preset == "petal_bloom";
                // petal_bloom delays glyphs by distance from the centre (up to min(0.24, 0.65 ×
                // fiTBase)); the other two use an index stagger.
                double lineStart = isSakura
                    ? Math.Abs(normU - 0.5) * 2.0 * Math.Min(0.24, fiTBase * 0.65)
                    : g.Index * Math.Min(0.028, fiTBase * 0.78 / charCount);
                double appearT = g.HasCue ? glyphT : localT - lineStart;
                double appearU = Clamp01(appearT / Math.Max(0.22, fiT * 0.95));
                double appearQ = EaseOutCubic(appearU);
                double bloomEase = EaseOutBack(appearU, 1.75);
                // The fold angle closes from 0.46 * pi to 0.
                double phaseAngle = (1.0 - appearQ) * Math.PI * 0.46;
                // At the start, cos(0.46 * pi) ≈ 0.125. Times a scale starting at 0.62 that gives
                // about 0.078, which the 0.08 floor lifts.
                a.ScaleX = Math.Max(0.08, Math.Cos(phaseAngle) * Lerp(0.62, 1.0, bloomEase));
                a.ScaleY = Lerp(1.28, 1.0, bloomEase);
                // Only origami_fold flips the skew for odd glyphs, producing alternating folds.
                a.SkewY = Math.Sin(phaseAngle) * 13.0 * (ev.Preset == "origami_fold" && g.Index % 2 == 1 ? -1.0 : 1.0);
                a.RotZ = (1 - appearQ) * (g.Index % 2 == 0 ? -18.0 : 16.0);
                a.Dy = 16 * resScale * (1 - bloomEase) - (isJp ? 7.0 : 10.5) * motionFinal * resScale * a.KaraHit;
                a.StrokeWrite = Clamp01(appearU * 1.45);
                a.ScaleX = a.ScaleX * (1 + (isJp ? 0.13 : 0.18) * a.KaraHit);
                a.ScaleY = a.ScaleY * (1 + (isJp ? 0.13 : 0.18) * a.KaraHit);
                a.RotZ = a.RotZ + (g.Index % 2 == 0 ? 9.0 : -9.0) * Math.Sin(Math.PI * a.KaraHit);
                double exitStep = Math.Min(0.022, foT * 0.55 / charCount);
                double exitU = Clamp01((foT - remT - g.Index * exitStep) / Math.Max(0.14, foT * 0.75));
                double exitEase = EaseInCubic(exitU);
                if (ev.Preset == "chorus_radiance") {
                    a.SliceSep = 16.0 * resScale * exitEase;
                }
                a.Dy = a.Dy - 15.0 * resScale * exitEase;
                a.RotZ = a.RotZ + (g.Index % 2 == 0 ? -15.0 : 15.0) * exitEase;
                a.Opacity = SmoothStep(0, 0.26, appearU) * (1 - exitEase);
                a.GlintPos = Clamp01((localT - fiTBase * 0.70) / Math.Max(0.85, dur * 0.50));
                return a;
            }
            // Shared branch for jelly wave and bounce spin. The two presets produce the same
            // state: an elastic stretch entrance, a travelling wobble in height and scale, and a
            // staggered shrinking exit.
            if (ev.Preset == "jelly_wave" || ev.Preset == "pop_bounce_spin") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.026, fiTBase * 0.75 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.24, fiT * 0.95));
                double appearQ = EaseOutElastic(appearU);
                double flow = EaseOutCubic(appearU);
                double sideSign = g.Index % 2 == 0 ? 1.0 : -1.0;
                double wavePhase = localT * 6.8 - g.Index * 0.65;
                double wavY = Math.Sin(wavePhase) * 4.2 * resScale;
                // The wobble scale term is opposite in the two axes (+wavSc in width, -wavSc in
                // height), giving a squash-and-stretch of up to 8%.
                double wavSc = Math.Cos(wavePhase) * 0.08;
                a.ScaleX = Math.Max(0.08, Lerp(0.22, 1.0, appearQ)) * (1 + wavSc) * (1 + 0.18 * a.KaraHit);
                a.ScaleY = Math.Max(0.08, Lerp(1.45, 1.0, appearQ)) * (1 - wavSc) * (1 + 0.18 * a.KaraHit);
                a.Dy = 20 * resScale * sideSign * (1 - flow) + wavY
                    - (isJp ? 8.0 : 11.5) * motionFinal * resScale * a.KaraHit;
                a.RotZ = 24 * sideSign * (1 - flow) + Math.Cos(wavePhase) * 5.0 + 12.0 * sideSign * Math.Sin(Math.PI * a.KaraHit);
                double exitStep = Math.Min(0.018, foT * 0.55 / charCount);
                double exitU = Clamp01((foT - remT - g.Index * exitStep) / Math.Max(0.12, foT * 0.75));
                double exitEase = EaseInCubic(exitU);
                a.Dy = a.Dy - 18 * resScale * exitEase;
                a.Dx = a.Dx + 12 * resScale * sideSign * exitEase;
                a.RotZ = a.RotZ + (sideSign * 30) * exitEase;
                // The exit shrinks both axes to at least 5% of the current scale.
                a.ScaleX = a.ScaleX * Math.Max(0.05, 1.0 - 0.55 * exitEase);
                a.ScaleY = a.ScaleY * Math.Max(0.05, 1.0 - 0.55 * exitEase);
                a.Opacity = SmoothStep(0, 0.22, appearU) * (1 - exitEase);
                a.GlintPos = Clamp01((localT - fiTBase * 0.65) / Math.Max(0.75, dur * 0.48));
                return a;
            }
            // Blade split. Slice separation closes from a cue-scaled amount on entry and reopens
            // on exit; without a cue the karaoke fields are replaced by a fixed early flash.
            if (ev.Preset == "blade_split") {
                double appearT = g.HasCue ? localT - g.CueStart : localT;
                // Cued glyphs use the adjusted fiT and measure from the cue start without the
                // per-character delay; uncued glyphs use fiTBase.
                double appearDur = g.HasCue ? Math.Max(0.18, fiT) : Math.Max(0.20, fiTBase);
                double appearU = Clamp01(appearT / appearDur);
                double appearEase = EaseOutCubic(appearU);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.18, foT));
                double exitEase = EaseInCubic(exitU);
                // The entrance split is 20 × cueIntensity * resScale and decays with a 1.8 power;
                // the exit adds up to 16 * resScale.
                a.SliceSep = (20 * cueIntensity * Math.Pow(1.0 - appearEase, 1.8) + 16 * exitEase) * resScale;
                a.RotZ = ((g.Index % 2 == 0 ? 1 : -1) * 5 * exitEase);
                a.Dy = -8 * resScale * exitEase - (isJp ? 4.5 : 7.0) * motionFinal * resScale * a.KaraHit;
                a.ScaleX = 1 + 0.12 * a.KaraHit;
                a.ScaleY = 1 + 0.12 * a.KaraHit;
                // Opacity and stroke progress use appearT in seconds: the glyph fades in over 0.14
                // seconds and the stroke completes at 0.20 seconds, whatever the fade settings.
                a.Opacity = SmoothStep(0, 0.14, appearT) * (1 - exitEase);
                a.StrokeWrite = Clamp01(appearT / 0.20);
                // These values are assigned after Dy and scale have already read the earlier
                // KaraHit, so the override changes only the karaoke fields returned.
                if (!g.HasCue) {
                    a.KaraLit = SmoothStep(0.06, 0.38, localT);
                    // The replacement hit is a Gaussian peaking at 0.18 seconds into the event,
                    // with width 0.16.
                    a.KaraHit = Math.Exp(-Math.Pow((localT - 0.18) / 0.16, 2));
                }
                a.GlintPos = Clamp01((localT - 0.25) / Math.Min(1.0, dur * 0.55));
                return a;
            }
            // Split surge. Even and odd glyphs surge in from opposite vertical sides with skew and
            // stroke write, then slide, skew and split on a staggered exit.
            if (ev.Preset == "split_surge") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.028, fiTBase * 0.65 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.18, fiT * 0.85));
                double appearQ = EaseOutBack(appearU, 1.85);
                double appearLin = EaseOutCubic(appearU);
                double sideSign = g.Index % 2 == 0 ? -1.0 : 1.0;
                a.Dy = sideSign * 24 * resScale * (1 - appearQ) - (isJp ? 7.0 : 9.5) * resScale * a.KaraHit;
                a.Dx = -14 * resScale * (1 - appearLin);
                a.SkewX = -22 * (1 - appearLin) - 7.0 * a.KaraHit;
                a.ScaleX = Lerp(0.75, 1.0, appearQ) * (1 + 0.14 * a.KaraHit);
                a.ScaleY = Lerp(1.25, 1.0, appearQ) * (1 + 0.14 * a.KaraHit);
                a.RotZ = sideSign * 7.5 * a.KaraHit;
                a.StrokeWrite = Clamp01(appearU * 1.35);
                double exitStep = Math.Min(0.020, foT * 0.50 / charCount);
                double exitU = Clamp01((foT - remT - g.Index * exitStep) / Math.Max(0.14, foT * 0.75));
                double exitEase = EaseInCubic(exitU);
                a.Dx = a.Dx + 24 * resScale * exitEase;
                a.SkewX = a.SkewX + -18 * exitEase;
                a.SliceSep = 11 * resScale * exitEase;
                a.Opacity = SmoothStep(0, 0.30, appearU) * (1 - exitEase);
                a.GlintPos = Clamp01((localT - fiTBase * 0.90) / Math.Max(0.7, dur * 0.48));
                return a;
            }
            // Slot reel. The glyph spins through a masked window while the entrance runs, then
            // drops into place; the mask is removed once settled and restored on exit.
            if (ev.Preset == "slot_reel") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.036, fiTBase * 0.90 / charCount);
                double appearDur = Math.Max(0.30, fiT * 1.10);
                double appearU = Clamp01(appearT / appearDur);
                double appearEase = EaseOutBack(appearU, 1.45);
                // spinTurns unwinds from 2.4 to 0. Its fractional part repeats, so the glyph wraps
                // through the window a little over twice.
                double spinTurns = (1.0 - appearEase) * 2.4;
                double reelPhase = (spinTurns - Math.Floor(spinTurns));
                a.CurtainProg = 0.5;
                // While appearU < 0.72 the offset is (phase - 0.5) × 1.7 glyph heights. Example:
                // at the start the phase is 0.4, so Dy = -0.17 × H.
                if (appearU < 0.72) {
                    a.Dy = (reelPhase - 0.5) * g.H * 1.70;
                    a.ScaleY = 1.28;
                    a.ScaleX = 0.88;
                } else {
                    a.Dy = (1 - appearEase) * g.H * 1.25;
                    a.ScaleX = 1;
                    a.ScaleY = Lerp(1.18, 1.0, SmoothStep(0.72, 1.0, appearU));
                }
                a.Dy = a.Dy - (isJp ? 6.5 : 10.5) * resScale * a.KaraHit;
                a.ScaleX = a.ScaleX * (1 + 0.16 * a.KaraHit);
                a.ScaleY = a.ScaleY * (1 + 0.16 * a.KaraHit);
                double exitStep = Math.Min(0.022, foT * 0.50 / charCount);
                double exitU = Clamp01((foT - remT - g.Index * exitStep) / Math.Max(0.14, foT * 0.75));
                double exitEase = EaseInCubic(exitU);
                if (exitEase > 0.001) {
                    a.Dy = a.Dy - g.H * 1.35 * exitEase;
                }
                a.Opacity = SmoothStep(0, 0.10, appearU) * (1 - SmoothStep(0.82, 1.0, exitU));
                // The curtain is turned off (-1) once the entrance is at least 99% done and the
                // exit has not begun; otherwise it stays at 0.5.
                if (appearU >= 0.99 && exitEase <= 0.001) {
                    a.CurtainProg = -1.0;
                }
                return a;
            }
            // Elastic string. The whole line twangs like a plucked string from the start of the
            // event: the middle moves most, and the motion dies out within about a second.
            if (ev.Preset == "elastic_rubber_string") {
                // release weights the vertical stretch by position: 1 at the centre, about 0.25 at
                // the clamped ends (normU 0.08 or 0.92).
                double release = Math.Sin(Math.PI * Math.Max(0.08, Math.Min(0.92, normU)));
                // tension runs from +1 at normU 0 to -1 at normU 1, so the two halves tilt in
                // opposite directions.
                double tension = Math.Cos(Math.PI * normU);
                // Damped oscillation on localT: 1 at 0 seconds, about -0.2 at 0.5 seconds (cos 9.5
                // × e^-1.6), and about 0.04 in size by 1 second.
                double twang = Math.Cos(localT * 19.0) * Math.Exp(-localT * 3.2);
                double stretch = 52 * resScale * release * twang;
                a.Dy = stretch - (isJp ? 8.5 : 13.0) * resScale * a.KaraHit;
                a.RotZ = tension * twang * 26.0 + (g.Index % 2 == 0 ? 9.5 : -9.5) * a.KaraHit;
                a.ScaleX = (1 + 0.16 * Math.Abs(twang)) * (1 + 0.20 * a.KaraHit);
                a.ScaleY = (1 - 0.12 * Math.Abs(twang)) * (1 + 0.20 * a.KaraHit);
                // The echo shows while |twang| exceeds 0.18, trailing at 28% of the stretch in the
                // opposite direction.
                if (Math.Abs(twang) > 0.18) {
                    a.EchoStrength = Math.Min(1.0, Math.Abs(twang) * 1.2);
                    a.EchoDy = -stretch * 0.28;
                }
                double exitU = Clamp01(1.0 - remT / Math.Max(0.22, foT));
                double exitEase = EaseInCubic(exitU);
                a.Dy = a.Dy - 36.0 * resScale * release * exitEase;
                // Opacity uses localT directly, with no stagger or cue delay, so the line appears
                // together over 0.2 seconds.
                a.Opacity = SmoothStep(0, 0.20, localT) * (1 - exitEase);
                a.GlintPos = Clamp01((localT - 0.35) / Math.Max(0.8, dur * 0.48));
                return a;
            }
            // Neon pulse. The glyph flickers while entering, slides in from 38 * resScale with an
            // echo trail, and karaoke hits re-trigger the echo.
            if (ev.Preset == "stroke_neon_pulse") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.028, fiTBase * 0.72 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.24, fiT * 0.95));
                double appearQ = EaseOutBack(appearU, 1.85);
                double appearLin = EaseOutCubic(appearU);
                double flickerGate = 1.0;
                // Flicker runs only in the first 70% of the entrance, at 58 rad/s per glyph. A
                // reading at or below -0.15 drops opacity to 22%.
                if (appearU < 0.70) {
                    double flicker = Math.Sin(localT * 58.0 + g.Index * 3.7);
                    flickerGate = flicker > -0.15 ? 1.0 : 0.22;
                }
                a.Dx = -38 * resScale * (1 - appearQ);
                a.Dy = -(isJp ? 8.5 : 13.5) * resScale * a.KaraHit;
                a.ScaleX = Lerp(1.32, 1.0, appearLin) * (1 + 0.22 * a.KaraHit);
                a.ScaleY = Lerp(0.76, 1.0, appearLin) * (1 + 0.22 * a.KaraHit);
                a.RotZ = (g.Index % 2 == 0 ? 10.0 : -10.0) * a.KaraHit;
                // The echo comes from both the unfinished entrance and karaoke hits. It is written
                // only when the total exceeds 0.12, and its strength is that total passed through
                // Clamp01.
                double glitch = (1.0 - appearLin) + a.KaraHit * 0.85;
                if (glitch > 0.12) {
                    a.EchoStrength = Clamp01(glitch);
                    a.EchoDx = -12 * resScale * (1 - appearLin);
                    a.EchoDy = 7.5 * resScale * a.KaraHit;
                }
                double exitU = Clamp01(1.0 - remT / Math.Max(0.22, foT));
                double exitEase = EaseInCubic(exitU);
                if (exitEase > 0.01) {
                    a.Dx = a.Dx + 42 * resScale * exitEase;
                    // On exit the echo strength becomes at least exitEase and its offset changes
                    // to the exit value.
                    a.EchoStrength = Math.Max(a.EchoStrength, exitEase);
                    a.EchoDx = -14 * resScale * exitEase;
                }
                a.Opacity = SmoothStep(0, 0.18, appearU) * flickerGate * (1 - exitEase);
                a.PrismOffset = (8 * (1 - appearLin) + 5 * a.KaraHit) * resScale;
                return a;
            }
            // Spotlight. A light spot sweeps across the line; glyphs near it are brighter, larger
            // and raised, and the glint follows the spot.
            if (ev.Preset == "spotlight_reveal") {
                double appearU = g.HasCue ? glyphT : localT;
                double revealU = Clamp01(appearU / Math.Max(0.30, fiT));
                double exitU = Clamp01(1.0 - remT / Math.Max(0.28, foT));
                // The spot travels from -0.18 to 1.18 in normU, starting at 0.10 seconds and
                // taking max(0.8, 0.8 × dur). Example: dur 4 puts it at 0.5 when localT is 1.7.
                double spotX = Lerp(-0.18, 1.18, Clamp01((localT - 0.10) / Math.Max(0.8, dur * 0.80)));
                double dist = Math.Abs(normU - spotX);
                // Gaussian falloff of width 0.24 in normU: a glyph 0.24 away gets e^-1 ≈ 0.37 of
                // the light.
                double lit = Math.Exp(-Math.Pow(dist / 0.24, 2));
                // Brightness never falls below 36%. Lit karaoke glyphs keep at least 72% of full
                // light even after the spot has passed.
                a.SpotlightMul = Lerp(0.36, 1.0, Math.Max(lit, a.KaraLit * 0.72));
                a.Dy = (1 - EaseOutCubic(revealU)) * 10 * resScale - (isJp ? 5.5 : 8.5) * resScale * Math.Max(lit * 0.6, a.KaraHit);
                a.ScaleX = 1 + 0.12 * lit;
                a.ScaleY = 1 + 0.12 * lit;
                a.Opacity = SmoothStep(0, 0.65, revealU) * (1 - EaseInCubic(exitU));
                a.GlintPos = Clamp01(spotX);
                return a;
            }
            // Glass shatter. ShatterProg is high while shards converge in and again as they break
            // out, with a staggered exit timed from its own window.
            if (ev.Preset == "glass_shatter_voronoi") {
                double appearDur = Math.Max(0.32, fiT * 1.18);
                double exitDur = Math.Max(0.36, foT * 1.22);
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.025, appearDur * 0.45 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.20, appearDur * 0.72));
                // The exit stagger is min(0.020, 40% of the exit window / glyph count) per index,
                // counted from exitDur before the end.
                double exitU = Clamp01((exitDur - remT - g.Index * Math.Min(0.020, exitDur * 0.40 / charCount)) / Math.Max(0.22, exitDur * 0.72));
                double incoming = Math.Pow(1.0 - EaseOutCubic(appearU), 1.4);
                double outgoing = Math.Pow(EaseInCubic(exitU), 1.25);
                // Taking the max lets whichever phase is active drive the shards. Between them
                // both terms are 0, assuming the eases used stay within 0..1.
                a.ShatterProg = Math.Max(incoming, outgoing);
                a.Opacity = SmoothStep(0, 0.20, appearU) * (1 - SmoothStep(0.62, 1.0, exitU));
                a.Dy = -(isJp ? 5.0 : 8.0) * motionFinal * resScale * a.KaraHit;
                a.ScaleX = 1 + 0.14 * motionFinal * a.KaraHit;
                a.ScaleY = 1 + 0.14 * motionFinal * a.KaraHit;
                a.PrismOffset = (incoming * 10 * cueIntensity + outgoing * 12.0 + a.KaraHit * 4.5) * resScale;
                a.GlintPos = Clamp01((localT - appearDur * 0.7) / Math.Max(0.8, dur * 0.48));
                return a;
            }
            // Rain streak. The glyph falls into place behind a curtain from most of a glyph height
            // away, drifting diagonally, and continues falling on exit.
            if (ev.Preset == "rain_streak_drop") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.032, fiTBase * 0.85 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.26, fiT * 1.05));
                double appearEase = EaseOutCubic(appearU);
                a.CurtainProg = appearEase;
                a.Dy = -g.H * 0.85 * (1.0 - appearEase) - (isJp ? 4.5 : 7.0) * motionFinal * resScale * a.KaraHit;
                a.Dx = 14 * resScale * (1.0 - appearEase);
                a.ScaleY = Lerp(1.28, 1.0, appearEase) * (1 + 0.11 * motionFinal * a.KaraHit);
                a.ScaleX = Lerp(0.84, 1.0, appearEase) * (1 + 0.11 * motionFinal * a.KaraHit);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.26, foT));
                double exitEase = EaseInCubic(exitU);
                a.Dy = a.Dy + 28 * resScale * exitEase;
                a.Dx = a.Dx - 10 * resScale * exitEase;
                a.Opacity = SmoothStep(0, 0.35, appearU) * (1 - exitEase);
                a.GlintPos = Clamp01((localT - fiTBase * 0.70) / Math.Max(0.85, dur * 0.5));
                return a;
            }
            // Eclipse corona impact. A fast, decaying flare shake and prism split scale with cue
            // intensity as the glyph shrinks into place.
            if (ev.Preset == "eclipse_corona_impact") {
                double appearT = g.HasCue ? glyphT : localT;
                double appearU = Clamp01(appearT / Math.Max(0.24, fiT * 0.95));
                double appearQ = EaseOutBack(appearU, 1.38);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.28, foT));
                double exitEase = EaseInCubic(exitU);
                // The flare amplitude starts at 5.2 × intensity * resScale and decays as e^-7t.
                // After 0.5 seconds about 3% remains.
                double flare = Math.Exp(-appearT * 7.0) * 5.2 * cueIntensity * resScale;
                a.Dx = Math.Sin(localT * 95.0 + g.Index * 2.1) * flare;
                a.Dy = Math.Cos(localT * 82.0 + g.Index * 1.7) * flare - (isJp ? 5.0 : 8.0) * motionFinal * resScale * a.KaraHit;
                double scale = Lerp(1.0 + 0.34 * cueIntensity, 1.0, appearQ) * (1 + 0.13 * a.KaraHit);
                a.ScaleX = scale;
                a.ScaleY = scale;
                a.PrismOffset = (10.0 * cueIntensity * (1 - EaseOutCubic(appearU)) + 5.0 * a.KaraHit) * resScale;
                a.Opacity = SmoothStep(0, 0.22, appearU) * (1 - exitEase);
                a.GlintPos = Clamp01((localT - 0.20) / Math.Max(0.85, dur * 0.50));
                return a;
            }
            // Shared branch for burn, ink dissolve, mosaic and radial zoom. radial_zoom_blur zooms
            // in and out; the other three only move when cued.
            if (ev.Preset == "ember_burn_paper" || ev.Preset == "liquid_ink_dissolve" ||
                ev.Preset == "mosaic_pixelize" || ev.Preset == "radial_zoom_blur") {
                double appearT = g.HasCue ? glyphT : localT;
                double appearU = Clamp01(appearT / Math.Max(0.32, fiT * 1.15));
                double exitU = Clamp01(1.0 - remT / Math.Max(0.36, foT * 1.2));
                double appearQ = EaseOutCubic(appearU);
                double exitQ = EaseInCubic(exitU);
                if (ev.Preset == "radial_zoom_blur") {
                    double zoom = Lerp(1.36, 1.0, appearQ) * Lerp(1.0, 0.82, exitQ);
                    a.ScaleX = zoom * (1 + 0.12 * a.KaraHit);
                    a.ScaleY = zoom * (1 + 0.12 * a.KaraHit);
                    a.Opacity = SmoothStep(0, 0.45, appearU) * (1 - exitQ);
                } else {
                    // Without a cue these three show at full opacity from the start with no
                    // entrance motion; with a cue they fade in over 48% of the entrance and rise 8
                    // * resScale.
                    a.Opacity = g.HasCue ? SmoothStep(0, 0.48, appearU) : 1.0;
                    a.Dy = (g.HasCue ? 8 * resScale * (1 - appearQ) : 0) - (isJp ? 4.5 : 7.0) * motionFinal * resScale * a.KaraHit;
                    a.ScaleX = (g.HasCue ? Lerp(0.92, 1.0, appearQ) : 1.0) * (1 + 0.11 * motionFinal * a.KaraHit);
                    a.ScaleY = a.ScaleX;
                }
                a.GlintPos = Clamp01((localT - fiTBase * 0.85) / Math.Max(0.85, dur * 0.46));
                return a;
            }
            // Eclipse sweep. Glyphs open from the centre outward with a stroke write, and the exit
            // pulse starts at the ends of the line and reaches the centre last.
            if (ev.Preset == "silverio_eclipse_sweep") {
                double posV = Math.Abs(normU - 0.5) * 2.0;
                double appearT = g.HasCue ? glyphT : localT - posV * Math.Min(0.24, fiTBase * 0.85);
                double appearU = Clamp01(appearT / Math.Max(0.24, fiT * 1.02));
                double appearQ = EaseOutQuart(appearU);
                // The exit progress subtracts (1 - posV) × 0.16. A centre glyph therefore lags
                // 0.16 behind an end glyph, which has no offset.
                double pulseU = Clamp01(1.0 - remT / Math.Max(0.24, foT) - (1.0 - posV) * 0.16);
                double pulseQ = EaseInOutQuad(pulseU);
                a.StrokeWrite = EaseOutCubic(Clamp01(appearU * 1.48));
                a.StrokeFillDelay = 0.24;
                double settle = Lerp(1.26, 1.0, appearQ) * Lerp(1.0, 0.9, pulseQ);
                a.ScaleX = settle;
                a.ScaleY = settle;
                a.Dx = (normU - 0.5) * 46.0 * resScale * (1.0 - appearQ) + (normU - 0.5) * 18.0 * resScale * pulseQ;
                a.Dy = -12.0 * resScale * (1.0 - appearQ) - 10.0 * resScale * pulseQ;
                a.PrismOffset = ((1.0 - appearQ) * 11.0 + pulseQ * 7.0) * resScale;
                a.Opacity = SmoothStep(0, 0.22, appearU) * (1 - pulseQ);
                a.InnerSheenBoost = 0.82;
                a.GlintPos = Clamp01((localT - 0.16) / Math.Max(0.82, dur * 0.50));
                return a;
            }
            // Crest convergence. Even and odd glyphs converge vertically from opposite sides,
            // slightly spread horizontally, with a stroke write and a mild exit shrink.
            if (ev.Preset == "uq_crest_convergence") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.024, fiTBase * 0.72 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.24, fiT * 0.96));
                double appearQ = EaseOutQuart(appearU);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.24, foT));
                double exitQ = EaseInOutQuad(exitU);
                double sideSign = g.Index % 2 == 0 ? -1.0 : 1.0;
                a.Dy = sideSign * 13.0 * resScale * (1.0 - appearQ);
                a.Dx = (normU - 0.5) * 18.0 * resScale * (1.0 - appearQ);
                a.StrokeWrite = EaseOutCubic(Clamp01(appearU * 1.48));
                a.StrokeFillDelay = 0.22;
                a.ScaleX = Lerp(1.08, 1.0, appearQ) * Lerp(1.0, 0.96, exitQ);
                a.ScaleY = Lerp(0.92, 1.0, appearQ) * Lerp(1.0, 0.96, exitQ);
                a.Opacity = SmoothStep(0, 0.22, appearU) * (1 - exitQ);
                a.InnerSheenBoost = 0.68;
                a.GlintPos = Clamp01((localT - 0.16) / Math.Max(0.8, dur * 0.50));
                return a;
            }
            // Lace arc swing. The glyph swings in by parity with a small rotation and a hop, and
            // rises on exit.
            if (ev.Preset == "mahoroba_lace_arc_swing") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.028, fiTBase * 0.80 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.28, fiT * 1.08));
                double appearQ = EaseOutBack(appearU, 1.24);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.24, foT));
                double exitQ = EaseInOutQuad(exitU);
                double sideSign = g.Index % 2 == 0 ? -1.0 : 1.0;
                double angle = (1.0 - appearQ) * sideSign * 15.0;
                a.RotZ = angle;
                // The hop is a sine over the entrance, at most 3.5 * resScale at its midpoint.
                a.Dy = (1.0 - appearQ) * 12.0 * resScale - Math.Sin(appearU * Math.PI) * 3.5 * resScale - exitQ * 10.0 * resScale;
                a.Dx = (1.0 - appearQ) * sideSign * 10.0 * resScale;
                a.ScaleX = Lerp(0.86, 1.0, appearQ);
                a.ScaleY = Lerp(0.86, 1.0, appearQ);
                a.Opacity = SmoothStep(0, 0.28, appearU) * (1 - exitQ);
                a.InnerSheenBoost = 0.62;
                a.GlintPos = Clamp01((localT - 0.18) / Math.Max(0.85, dur * 0.52));
                return a;
            }
            // Beat snap bounce. The glyph snaps from wide and flat (1.24 × 0.76) to normal, and
            // exits narrower and taller.
            if (ev.Preset == "panical_beat_snap_bounce") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.020, fiTBase * 0.68 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.20, fiT * 0.90));
                double appearQ = EaseOutBack(appearU, 1.55);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.20, foT));
                double exitQ = EaseInCubic(exitU);
                a.ScaleX = Lerp(1.24, 1.0, appearQ) * Lerp(1.0, 0.86, exitQ);
                a.ScaleY = Lerp(0.76, 1.0, appearQ) * Lerp(1.0, 1.16, exitQ);
                a.Dy = -16.0 * resScale * (1.0 - appearQ) - 12.0 * resScale * exitQ;
                // The parity tilt reaches zero by appearU = 1 / 1.2 ≈ 0.83, before the scale has
                // finished easing.
                a.RotZ = (g.Index % 2 == 0 ? -9.5 : 9.5) * (1.0 - Clamp01(appearU * 1.2));
                a.Opacity = SmoothStep(0, 0.20, appearU) * (1 - exitQ);
                a.InnerSheenBoost = 0.58;
                a.GlintPos = Clamp01((localT - 0.14) / Math.Max(0.72, dur * 0.48));
                return a;
            }
            // Ruler lock-in. A sideways slide with skew and a light prism split, mirrored on exit.
            if (ev.Preset == "hhg_ruler_lock_in") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.018, fiTBase * 0.65 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.18, fiT * 0.85));
                double appearQ = EaseOutQuart(appearU);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.20, foT));
                double exitQ = EaseInCubic(exitU);
                a.Dx = 34.0 * resScale * (1.0 - appearQ) - 22.0 * resScale * exitQ;
                a.SkewX = -11.0 * (1.0 - appearQ) + 8.0 * exitQ;
                a.PrismOffset = ((1.0 - appearQ) * 6.0 + exitQ * 5.0) * resScale;
                a.Opacity = SmoothStep(0, 0.18, appearU) * (1 - exitQ);
                a.InnerSheenBoost = 0.66;
                a.GlintPos = Clamp01((localT - 0.14) / Math.Max(0.75, dur * 0.50));
                return a;
            }
            // Frost condense. A stroke write with a mild blur that clears, and a small 5% shrink
            // into place.
            if (ev.Preset == "ama1pe_frost_condense") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.032, fiTBase * 0.82 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.32, fiT * 1.15));
                double appearQ = EaseOutQuart(appearU);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.28, foT));
                double exitQ = EaseInOutQuad(exitU);
                a.StrokeWrite = EaseOutCubic(Clamp01(appearU * 1.38));
                a.StrokeFillDelay = 0.30;
                a.DefocusSpread = ((1.0 - appearQ) * 2.2 + exitQ * 2.6) * resScale;
                a.ScaleX = Lerp(1.05, 1.0, appearQ);
                a.ScaleY = a.ScaleX;
                a.Opacity = SmoothStep(0, 0.34, appearU) * (1 - exitQ);
                a.InnerSheenBoost = 0.64;
                a.GlintPos = Clamp01((localT - 0.22) / Math.Max(0.95, dur * 0.55));
                return a;
            }
            // Brush ink flow. A curtain-masked stroke write with a small vertical settle and the
            // opposite drift on exit.
            if (ev.Preset == "ama1plus_brush_ink_flow") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.034, fiTBase * 0.85 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.32, fiT * 1.12));
                double appearQ = EaseOutCubic(appearU);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.28, foT));
                double exitQ = EaseInOutQuad(exitU);
                a.CurtainProg = appearQ;
                a.Dy = -9.0 * resScale * (1.0 - appearQ) + 8.0 * resScale * exitQ;
                a.StrokeWrite = EaseOutCubic(Clamp01(appearU * 1.32));
                a.StrokeFillDelay = 0.20;
                a.Opacity = SmoothStep(0, 0.32, appearU) * (1 - exitQ);
                a.InnerSheenBoost = 0.62;
                a.GlintPos = Clamp01((localT - 0.20) / Math.Max(0.95, dur * 0.54));
                return a;
            }
            // Breath mist clear. The glyph slides in sideways out of a light blur, and exits the
            // other way into blur.
            if (ev.Preset == "amass_breath_mist_clear") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.028, fiTBase * 0.80 / charCount);
                double appearU = Clamp01(appearT / Math.Max(0.30, fiT * 1.08));
                double appearQ = EaseOutQuart(appearU);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.26, foT));
                double exitQ = EaseInOutQuad(exitU);
                a.DefocusSpread = ((1.0 - appearQ) * 3.4 + exitQ * 3.0) * resScale;
                a.Dx = -12.0 * resScale * (1.0 - appearQ) + 10.0 * resScale * exitQ;
                a.Opacity = SmoothStep(0, 0.36, appearU) * (1 - exitQ);
                a.InnerSheenBoost = 0.58;
                a.GlintPos = Clamp01((localT - 0.20) / Math.Max(0.9, dur * 0.52));
                return a;
            }
            // Bokeh coalesce. Glyphs sharpen from the centre outward while growing into place.
            if (ev.Preset == "amassp_bokeh_coalesce") {
                // Not doubled, so posV tops out at 0.5. The edge delay is half of min(0.24, 0.85 ×
                // fiTBase).
                double posV = Math.Abs(normU - 0.5);
                double appearT = g.HasCue ? glyphT : localT - posV * Math.Min(0.24, fiTBase * 0.85);
                double appearU = Clamp01(appearT / Math.Max(0.34, fiT * 1.15));
                double appearQ = EaseOutQuart(appearU);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.28, foT));
                double exitQ = EaseInOutQuad(exitU);
                a.DefocusSpread = ((1.0 - appearQ) * 3.6 + exitQ * 2.8) * resScale;
                a.ScaleX = Lerp(0.92, 1.0, appearQ) * Lerp(1.0, 1.04, exitQ);
                a.ScaleY = a.ScaleX;
                a.Dy = 7.0 * resScale * (1.0 - appearQ);
                a.Opacity = SmoothStep(0, 0.38, appearU) * (1 - exitQ);
                a.InnerSheenBoost = 0.66;
                a.GlintPos = Clamp01((localT - 0.24) / Math.Max(0.95, dur * 0.55));
                return a;
            }
            // Thread unveil. A slow stroke write with a long fill delay (0.44) and a diagonal
            // drift in and out.
            if (ev.Preset == "kgs_papilio_thread_unveil") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.028, fiTBase * 0.78 / charCount);
                // The entrance resolve is 1.45 × fiT with a 0.42-second floor, longer than most
                // presets here.
                double appearResolve = Math.Max(0.42, fiT * 1.45);
                double appearU = Clamp01(appearT / Math.Max(0.30, appearResolve));
                double appearQ = EaseOutQuart(appearU);
                double exitResolve = Math.Max(0.32, foT * 1.15);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.30, exitResolve));
                double exitQ = EaseInOutQuad(exitU);
                a.StrokeWrite = EaseOutCubic(Clamp01(appearU * 1.12));
                a.StrokeFillDelay = 0.44;
                a.Dx = -36.0 * resScale * (1.0 - appearQ) + 34.0 * resScale * exitQ;
                a.Dy = 24.0 * resScale * (1.0 - appearQ) - 18.0 * resScale * exitQ;
                a.RotZ = -5.5 * (1.0 - appearQ) + 4.0 * exitQ;
                a.ScaleX = Lerp(0.92, 1.0, appearQ);
                a.ScaleY = Lerp(1.06, 1.0, appearQ);
                a.DefocusSpread = ((1.0 - appearQ) * 3.8 + exitQ * 5.2) * resScale;
                a.Opacity = SmoothStep(0, 0.22, appearU) * (1 - exitQ);
                a.InnerSheenBoost = 0.78;
                a.GlintPos = Clamp01((localT - 0.16) / Math.Max(0.8, dur * 0.50));
                return a;
            }
            // Film memory drift. A large blurred rise into place with frame-stepped film jitter
            // and gate flicker, reversed on exit.
            if (ev.Preset == "kgs_film_memory_drift") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.026, fiTBase * 0.76 / charCount);
                double appearResolve = Math.Max(0.46, fiT * 1.50);
                double appearU = Clamp01(appearT / Math.Max(0.34, appearResolve));
                double appearQ = EaseOutQuart(appearU);
                double exitResolve = Math.Max(0.36, foT * 1.25);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.32, exitResolve));
                double exitQ = EaseInOutQuad(exitU);
                double frame = Math.Floor(localT * 12.0);
                // The jitter is multiplied by appearQ × (1 - exitQ), so it is zero at the start
                // and end and full while the glyph is at rest.
                double filmJitterY = Math.Sin(frame * 1.93 + g.Index * 0.55) * 2.0 * resScale * appearQ * (1.0 - exitQ);
                double filmJitterX = Math.Cos(frame * 2.67) * 1.1 * resScale * appearQ * (1.0 - exitQ);
                // The gate multiplies opacity by 0.84..1.0, changing once per 1/12-second frame
                // with a small per-glyph phase.
                double gate = 0.84 + 0.16 * (0.5 + 0.5 * Math.Sin(frame * 3.17 + g.Index * 0.15));
                a.DefocusSpread = (12.5 * Math.Pow(1.0 - appearQ, 1.25) + 11.0 * Math.Pow(exitQ, 1.2)) * resScale;
                a.Dy = -34.0 * resScale * (1.0 - appearQ) + filmJitterY + 26.0 * resScale * exitQ;
                a.Dx = filmJitterX;
                a.ScaleY = Lerp(1.18, 1.0, appearQ) * Lerp(1.0, 1.12, exitQ);
                a.ScaleX = Lerp(0.95, 1.0, appearQ);
                a.PrismOffset = ((1.0 - appearQ) * 5.8 + exitQ * 5.2 + Math.Abs(Math.Sin(frame * 1.3)) * 1.4) * resScale;
                a.Opacity = SmoothStep(0, 0.28, appearU) * (1 - exitQ) * gate;
                a.InnerSheenBoost = 0.68;
                a.GlintPos = Clamp01((localT - 0.18) / Math.Max(0.85, dur * 0.52));
                return a;
            }
            // Swallowtail wing. Glyphs open like wings from narrow slivers, skewed outward by
            // half, and fold back narrower on exit.
            if (ev.Preset == "kgs_swallowtail_wing_open") {
                double posFar = Math.Abs(normU - 0.5);
                double appearT = g.HasCue ? glyphT : localT - posFar * Math.Min(0.24, fiTBase * 0.85);
                double appearResolve = Math.Max(0.42, fiT * 1.40);
                double appearU = Clamp01(appearT / Math.Max(0.30, appearResolve));
                double appearQ = EaseOutQuart(appearU);
                double exitResolve = Math.Max(0.32, foT * 1.15);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.30, exitResolve));
                double exitQ = EaseInOutQuad(exitU);
                // The side is set by the half of the line the glyph sits in. The offset term below
                // uses -sideSign, so each glyph starts displaced toward the centre.
                double sideSign = normU < 0.5 ? -1.0 : 1.0;
                a.ScaleX = Lerp(0.12, 1.0, appearQ) * Lerp(1.0, 0.42, exitQ);
                a.ScaleY = Lerp(1.16, 1.0, appearQ) * Lerp(1.0, 1.08, exitQ);
                a.SkewY = sideSign * 20.0 * (1.0 - appearQ) - sideSign * 14.0 * exitQ;
                a.Dx = -sideSign * 30.0 * resScale * (1.0 - appearQ) + sideSign * 24.0 * resScale * exitQ;
                a.Dy = 26.0 * resScale * (1.0 - appearQ) - 24.0 * resScale * exitQ;
                a.PrismOffset = ((1.0 - appearQ) * 7.2 + exitQ * 5.6) * resScale;
                a.DefocusSpread = ((1.0 - appearQ) * 3.4 + exitQ * 4.2) * resScale;
                a.Opacity = SmoothStep(0, 0.22, appearU) * (1 - exitQ);
                a.InnerSheenBoost = 0.86;
                a.GlintPos = Clamp01((localT - 0.14) / Math.Max(0.75, dur * 0.48));
                return a;
            }
            // Album page turn. The glyph turns in from a thin slice with skew, writing its stroke,
            // and turns back thin on exit.
            if (ev.Preset == "kgsed_album_page_turn") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.028, fiTBase * 0.72 / charCount);
                double appearResolve = Math.Max(0.32, fiT * 1.38);
                double appearU = Clamp01(appearT / Math.Max(0.26, appearResolve));
                double appearQ = EaseOutQuart(appearU);
                double exitResolve = Math.Max(0.34, foT * 1.20);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.30, exitResolve));
                double exitQ = EaseInOutQuad(exitU);
                a.StrokeWrite = EaseOutCubic(Clamp01(appearU * 1.24));
                // Short fades (fiTBase at most 0.24) use an earlier fill delay of 0.24 instead of
                // 0.36.
                a.StrokeFillDelay = fiTBase <= 0.24 ? 0.24 : 0.36;
                a.ScaleX = Lerp(0.10, 1.0, appearQ) * Lerp(1.0, 0.28, exitQ);
                a.ScaleY = Lerp(1.06, 1.0, appearQ);
                a.SkewY = -12.0 * (1.0 - appearQ) + 9.0 * exitQ;
                a.Dy = -22.0 * resScale * (1.0 - appearQ) + 20.0 * resScale * exitQ;
                // The entrance side depends on orientation: +14 * resScale for vertical lines, -18
                // * resScale for horizontal ones.
                a.Dx = (line.IsVertical ? 14.0 : -18.0) * resScale * (1.0 - appearQ);
                a.DefocusSpread = ((1.0 - appearQ) * 4.2 + exitQ * 5.6) * resScale;
                a.Opacity = SmoothStep(0, 0.20, appearU) * (1 - exitQ);
                a.InnerSheenBoost = 0.80;
                a.GlintPos = Clamp01((localT - 0.14) / Math.Max(0.85, dur * 0.54));
                return a;
            }
            // Eyelid focus. The glyph opens vertically from 8% height out of a heavy blur, like an
            // eye opening, and closes back to 16% height on exit.
            if (ev.Preset == "kgsed_eyelid_focus_bloom") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.026, fiTBase * 0.72 / charCount);
                double appearResolve = Math.Max(0.38, fiT * 1.45);
                double appearU = Clamp01(appearT / Math.Max(0.28, appearResolve));
                double appearQ = EaseOutQuart(appearU);
                double exitResolve = Math.Max(0.36, foT * 1.25);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.30, exitResolve));
                double exitQ = EaseInOutQuad(exitU);
                a.ScaleY = Lerp(0.08, 1.0, appearQ) * Lerp(1.0, 0.16, exitQ);
                a.ScaleX = Lerp(1.10, 1.0, appearQ) * Lerp(1.0, 1.06, exitQ);
                a.DefocusSpread = (10.5 * Math.Pow(1.0 - appearQ, 1.2) + 8.8 * Math.Pow(exitQ, 1.15)) * resScale;
                a.PrismOffset = ((1.0 - appearQ) * 4.8 + exitQ * 4.4) * resScale;
                a.Dy = -12.0 * resScale * (1.0 - appearQ) + 10.0 * resScale * exitQ;
                a.Opacity = SmoothStep(0, 0.24, appearU) * (1 - exitQ);
                a.InnerSheenBoost = 0.84;
                a.GlintPos = Clamp01((localT - 0.16) / Math.Max(0.82, dur * 0.50));
                return a;
            }
            // Sakura constellation. A diagonal drift in from alternating sides with tilt, blur and
            // prism split, and drift away on exit.
            if (ev.Preset == "kgsed_sakura_constellation_drift") {
                double appearT = g.HasCue ? glyphT : localT - g.Index * Math.Min(0.030, fiTBase * 0.78 / charCount);
                double appearResolve = Math.Max(0.42, fiT * 1.48);
                double appearU = Clamp01(appearT / Math.Max(0.32, appearResolve));
                double appearQ = EaseOutQuart(appearU);
                double exitResolve = Math.Max(0.38, foT * 1.28);
                double exitU = Clamp01(1.0 - remT / Math.Max(0.30, exitResolve));
                double exitQ = EaseInOutQuad(exitU);
                double sideSign = g.Index % 2 == 0 ? 1.0 : -1.0;
                a.Dx = 28.0 * sideSign * resScale * (1.0 - appearQ) - 34.0 * resScale * exitQ;
                a.Dy = -26.0 * resScale * (1.0 - appearQ) - 22.0 * resScale * exitQ;
                a.RotZ = 8.5 * sideSign * (1.0 - appearQ) - 8.0 * exitQ;
                a.ScaleX = Lerp(0.78, 1.0, appearQ) * Lerp(1.0, 0.88, exitQ);
                a.ScaleY = Lerp(0.78, 1.0, appearQ) * Lerp(1.0, 0.88, exitQ);
                a.PrismOffset = ((1.0 - appearQ) * 5.4 + exitQ * 4.8) * resScale;
                a.DefocusSpread = ((1.0 - appearQ) * 4.8 + exitQ * 6.4) * resScale;
                a.Opacity = SmoothStep(0, 0.22, appearU) * (1 - exitQ);
                a.InnerSheenBoost = 0.86;
                a.GlintPos = Clamp01((localT - 0.14) / Math.Max(0.8, dur * 0.50));
                return a;
            }
            // fallback generic stroke write
            {
            // Fallback for unmatched presets. It uses only the index stagger on fiTBase and
            // ignores cue timing for the entrance, though KaraHit from the cue path still applies.
            double localSt = localT - g.Index * Math.Min(0.032, fiTBase * 0.85 / charCount);
            double appearU = Clamp01(localSt / Math.Max(0.24, fiTBase * 0.95));
            // The strong 1.85 ease drives the vertical drop and the squash from 0.7 × 1.28 to
            // normal; the cubic ease drives the rotation.
            double appearQ = EaseOutBack(appearU, 1.85);
            double appearLin = EaseOutCubic(appearU);
            // The stroke is complete at appearU = 1 / 1.45 ≈ 0.69, before the glyph has settled.
            a.StrokeWrite = Clamp01(appearU * 1.45);  // stroke写入進度
            a.Dy = 22 * resScale * (1 - appearQ) - (isJp ? 8 : 12) * resScale * a.KaraHit;
            a.RotZ = -15 * (1 - appearLin) + (g.Index % 2 == 0 ? 9 : -9) * a.KaraHit;
            a.ScaleX = Lerp(0.7, 1.0, appearQ) * (1 + (isJp ? 0.14 : 0.20) * a.KaraHit);
            a.ScaleY = Lerp(1.28, 1.0, appearQ) * (1 + (isJp ? 0.14 : 0.20) * a.KaraHit);
            // A staggered exit like feather_drift. Example: foT 0.4 with 8 glyphs gives min(0.022,
            // 0.0275) = 0.022 seconds per index.
            double exitStart  = Math.Min(0.022, foT * 0.55 / charCount);
            // Continuing the example: glyph 3 at remT 0.1 gives (0.4 - 0.1 - 0.066) / max(0.14,
            // 0.3) = 0.78.
            double exitU2     = Clamp01((foT - remT - g.Index * exitStart) / Math.Max(0.14, foT * 0.75));
            double exitQ2     = EaseInCubic(exitU2);
            a.Dy = a.Dy - 14 * resScale * exitQ2;
            a.RotZ = a.RotZ + 8 * exitQ2;
            a.Opacity = SmoothStep(0, 0.28, appearU) * (1 - exitQ2);
            a.GlintPos = Clamp01((localT - fiTBase * 0.85) / Math.Max(0.9, dur * 0.52));
            return a;
            }
        }
    }
}
