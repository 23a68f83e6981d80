/*
 * Builds the final animation state of one glyph at one moment of a timed text event by layering
 * optional effects on top of a base motion. ComputeEffectiveGlyphState gets the base state from
 * ComputeGlyphState and tones it down by motion mode, unless the preset is on its keep list or the
 * state already carries inner sheen. It then passes the state to ApplyComposableTypography, which
 * runs the exit, mid, substitution, macro, transition and rhythm layers in that fixed order. Later
 * layers read fields that earlier ones wrote, mainly MidEnergy, KaraHit and MidContourEcho. Times
 * are in seconds, and localT counts from ev.Start.
 */
using System;
using System.Web.Script.Serialization;
using System.Windows;

namespace GalgameDorvolin
{
    internal partial class Program
    {
        /// <summary>
        /// Returns st after every layer has changed it, so callers must use the returned value.
        /// Most layers raise intensities with Math.Max and multiply scales, so stacked effects add
        /// up instead of erasing each other. Some fields are assigned outright: WireFillProg,
        /// MidWireFlash, MidContourEcho, SubShowAlt, SubMorphT, and Dy and Opacity in the
        /// transition layer.
        /// </summary>
        private static Program.GlyphAnimState ApplyComposableTypography(
            Program.GlyphAnimState st, CompiledEvent ev, CompiledLine line, GlyphInfo g,
            bool isJp, double resScale, double localT, double dur, double remT)
        {
            // Fade lengths are floored at 0.28 s, so a FadeIn of 0.1 acts as 0.28 and the spans
            // derived from them below are never zero.
            double fi = Math.Max(0.28, ev.FadeIn);
            double fo = Math.Max(0.28, ev.FadeOut);

            if (!string.IsNullOrEmpty(ev.ExitFx)) {
                // The exit window lasts at least 0.36 s and is 1.38 times the fade-out. With
                // FadeOut 0.5 the window is 0.69 s, so leaveRaw is 0 at remT 0.69, 0.5 at remT
                // 0.345 and 1 at remT 0.
                double textBase = Math.Max(0.36, fo * 1.38);
                double leaveRaw = Clamp01(1.0 - remT / textBase);
                // The small threshold skips all exit work until the exit has really begun. Each
                // case lowers Opacity only through Math.Min, so an exit never brightens a glyph.
                if (leaveRaw > 0.005) {
                    double k = EaseInOutQuad(leaveRaw);
                    switch (ev.ExitFx) {
                        case "dry_brush_wind": {
                            st.Dx += 26.0 * resScale * k;
                            st.Dy -= 5.0 * resScale * k;
                            st.DefocusSpread = Math.Max(st.DefocusSpread, 6.2 * resScale * k);
                            // Opacity starts dropping once 34% of the exit has passed, while the
                            // drift and defocus run from the start of the exit.
                            st.Opacity = Math.Min(st.Opacity, 1.0 - SmoothStep(0.34, 1.0, leaveRaw));
                            break;
                        }
                        case "fluted_glass_out": {
                            st.FlutedGlassProg = Math.Max(st.FlutedGlassProg, k);
                            st.PrismOffset = Math.Max(st.PrismOffset, 3.0 * resScale * k);
                            st.Opacity = Math.Min(st.Opacity, 1.0 - SmoothStep(0.42, 1.0, leaveRaw));
                            break;
                        }
                        case "wireframe_drain": {
                            // The fill is full when the exit starts and empty once leaveRaw
                            // reaches 0.76. The glyph stays visible until 58% of the exit, so the
                            // drained outline can be seen before it fades.
                            st.WireFillProg = 1.0 - EaseInOutQuad(Clamp01(leaveRaw / 0.76));
                            st.Opacity = Math.Min(st.Opacity, 1.0 - SmoothStep(0.58, 1.0, leaveRaw));
                            break;
                        }
                        case "dof_blur_out": {
                            // Glyphs alternate by index parity. Even glyphs grow by up to 14% and
                            // odd ones shrink by the same amount, which splits neighbours into two
                            // depth planes.
                            double dir = (g.Index % 2 == 0) ? 1.0 : -1.0;
                            st.AnamorphicOvalDefocus = Math.Max(st.AnamorphicOvalDefocus, 7.6 * resScale * k);
                            st.ScaleX *= Lerp(1.0, 1.0 + 0.14 * dir, k);
                            st.ScaleY *= Lerp(1.0, 1.0 + 0.14 * dir, k);
                            st.Opacity = Math.Min(st.Opacity, 1.0 - SmoothStep(0.38, 1.0, leaveRaw));
                            break;
                        }
                        case "prism_slice_out": {
                            st.PrismSliceProg = Math.Max(st.PrismSliceProg, k * 0.96);
                            st.PrismOffset = Math.Max(st.PrismOffset, 6.4 * resScale * k);
                            st.ScaleX *= 1.0 + 0.20 * k;
                            st.Opacity = Math.Min(st.Opacity, 1.0 - SmoothStep(0.40, 1.0, leaveRaw));
                            break;
                        }
                        case "scroll_up_curtain": {
                            // The glyph rises by 1.05 line heights over the exit, using the line's
                            // own height rather than resScale.
                            st.Dy -= line.LineHeight * 1.05 * k;
                            st.Opacity = Math.Min(st.Opacity, 1.0 - SmoothStep(0.55, 1.0, leaveRaw));
                            break;
                        }
                    }
                }
            }

            // The mid layer never runs for Japanese text. An empty MidTarget selects every glyph;
            // otherwise the glyph's text must appear inside MidTarget, so a glyph with empty text
            // is never selected.
            if (!isJp && !string.IsNullOrEmpty(ev.MidFx)) {
                bool targetOk = string.IsNullOrEmpty(ev.MidTarget)
                                || (!string.IsNullOrEmpty(g.CharText) && ev.MidTarget.Contains(g.CharText));
                if (targetOk) {
                    // This is the effect length in seconds: 0.62 for the spin and 0.48 for every
                    // other mid effect.
                    double fx2 = (ev.MidFx == "leap_spin_return") ? 0.62 : 0.48;
                    double fxStart2;
                    // A negative MidTime means "unset". An explicit time is staggered by 35 ms per
                    // glyph index. Otherwise a cued glyph fires shortly after its cue starts, and
                    // an uncued glyph fires at 36% of dur plus a spread by position. For example,
                    // dur 2.0 gives a span of 0.32, so start = 0.72 + NormU × 0.32.
                    if (ev.MidTime >= 0) {
                        fxStart2 = ev.MidTime + g.Index * 0.035;
                    } else if (g.HasCue) {
                        double span = Math.Min(0.24, g.CueDur * 0.30);
                        fxStart2 = g.CueStart + span + g.CueCharU * Math.Min(0.18, g.CueDur * 0.28);
                    } else {
                        double span = Math.Min(0.32, dur * 0.20);
                        fxStart2 = dur * 0.36 + g.NormU * span;
                    }
                    // uRaw maps the effect window to 0..1, and nothing is applied outside it. env
                    // is a sine bell that peaks at 1 mid-effect; it is stored in MidEnergy for
                    // focus_spotlight and the rhythm layer to read later.
                    double uRaw = (localT - fxStart2) / fx2;
                    if (uRaw > 0 && uRaw < 1) {
                        double env = Math.Sin(Math.PI * uRaw);
                        st.MidEnergy = Math.Max(st.MidEnergy, env);
                        switch (ev.MidFx) {
                            case "leap_spin_return": {
                                double pk = Math.Pow(Math.Sin(Math.PI * uRaw), 0.78);
                                // The glyph makes one full eased turn, and its cosine narrows
                                // ScaleX. The ±0.08 clamp keeps the width from reaching zero at
                                // the quarter turns, and a negative cosine mirrors the glyph
                                // during the back half.
                                double turn = EaseInOutQuad(uRaw) * Math.PI * 2.0;
                                double cs = Math.Cos(turn);
                                if (Math.Abs(cs) < 0.08) cs = (cs >= 0 ? 0.08 : -0.08);
                                st.Dy -= 26.0 * resScale * pk;
                                st.ScaleX *= cs * (1.0 + 0.08 * pk);
                                st.ScaleY *= (1.0 + 0.08 * pk);
                                st.SkewY += Math.Sin(turn) * 7.5;
                                st.PrismOffset = Math.Max(st.PrismOffset, Math.Abs(Math.Sin(turn)) * 3.2 * resScale);
                                break;
                            }
                            case "flip_wire_return": {
                                double turn2 = EaseInOutQuad(uRaw) * Math.PI * 2.0;
                                double cs2 = Math.Cos(turn2);
                                if (Math.Abs(cs2) < 0.06) cs2 = (cs2 >= 0 ? 0.06 : -0.06);
                                // Math.Abs keeps this flip from ever mirroring the glyph, unlike
                                // leap_spin_return, and its width floor is 0.06.
                                st.ScaleX *= Math.Abs(cs2);
                                // The wire flash covers only the middle half of the effect: a sine
                                // from 0 at uRaw 0.25, to 1 at 0.5, back to 0 at 0.75.
                                st.MidWireFlash = (uRaw > 0.25 && uRaw < 0.75)
                                    ? Math.Sin(Math.PI * ((uRaw - 0.25) / 0.50)) : 0.0;
                                st.Dy -= 8.0 * resScale * env;
                                break;
                            }
                            case "prism_split_heal": {
                                st.PrismSliceProg = Math.Max(st.PrismSliceProg, env * 0.52);
                                st.PrismOffset = Math.Max(st.PrismOffset, env * 5.8 * resScale);
                                break;
                            }
                            case "weight_breath_swell": {
                                st.ScaleX *= (1.0 + 0.065 * env);
                                st.ScaleY *= (1.0 + 0.065 * env);
                                // MidContourEcho holds the effect's progress. The rhythm layer
                                // writes MidContourEcho only while it is negative, so this value
                                // takes precedence.
                                st.MidContourEcho = uRaw;
                                break;
                            }
                        }
                    }
                }
            }

            // Substitution needs the glyph's alternate geometry. Without SubSwapTime the swap
            // happens at min(36% of dur, max(0.45, fi + 0.18)); with dur 2 and fi 0.28 that is
            // min(0.72, 0.46) = 0.46 s. Each glyph index adds 45 ms.
            if (!isJp && !string.IsNullOrEmpty(ev.SubFx) && g.SubGeom != null) {
                double swapT = ev.SubSwapTime > 0.01 ? ev.SubSwapTime : Math.Min(dur * 0.36, Math.Max(0.45, fi + 0.18));
                double fireT = swapT + g.Index * 0.045;
                double fxDur = (ev.SubFx == "path_morph_blend") ? 0.44 : 0.34;
                // The window is centred on fireT, so the visible swap happens at uRaw2 = 0.5.
                double uRaw2 = (localT - (fireT - fxDur * 0.5)) / fxDur;
                // Before the window the alternate glyph is shown. After the window this layer
                // leaves SubShowAlt as it arrived.
                if (uRaw2 <= 0) st.SubShowAlt = true;
                else if (uRaw2 < 1) {
                    st.MidEnergy = Math.Max(st.MidEnergy, Math.Sin(Math.PI * uRaw2));
                    // The morph runs only when both point sets exist. Otherwise the code falls
                    // back to the flip below.
                    if (ev.SubFx == "path_morph_blend" && g.SubMorphPts != null && g.MainMorphPts != null) {
                        st.SubMorphT = EaseInOutQuad(uRaw2);
                        st.PrismOffset = Math.Max(st.PrismOffset, Math.Sin(Math.PI * uRaw2) * 2.8 * resScale);
                    } else {
                        // The flip is a half turn. The alternate shows for the first half, and
                        // ScaleX shrinks to its 0.06 floor at the midpoint, which hides the moment
                        // of the swap.
                        double cs = Math.Cos(uRaw2 * Math.PI);
                        st.SubShowAlt = uRaw2 < 0.5;
                        st.ScaleX *= Math.Max(0.06, Math.Abs(cs));
                        st.SkewY += Math.Sin(uRaw2 * Math.PI) * 8.0;
                        st.PrismOffset = Math.Max(st.PrismOffset, Math.Sin(Math.PI * uRaw2) * 3.4 * resScale);
                    }
                }
            }

            if (!string.IsNullOrEmpty(ev.MacroFx)) {
                // lineP is progress through the whole event, with dur floored at 0.5 s.
                double lineP = Clamp01(localT / Math.Max(0.5, dur));
                if (ev.MacroFx == "cinema_dolly") {
                    // The dolly zooms in by up to 3.8% and pushes glyphs outward from the line
                    // centre in proportion to NormU − 0.5. The centre glyph stays put and the edge
                    // glyphs move 4.5 × resScale.
                    double mz = Lerp(1.0, 1.038, lineP);
                    st.ScaleX *= mz;
                    st.ScaleY *= mz;
                    st.Dx += (g.NormU - 0.5) * 9.0 * resScale * lineP;
                } else if (ev.MacroFx == "focus_spotlight" && !isJp) {
                    // A glyph counts as in focus when it has a karaoke hit, mid energy, or is
                    // inside its cue window widened by 0.08 s before and 0.12 s after. foc reaches
                    // 1 at energy 0.45. Idle glyphs are dimmed to a 0.62 multiplier and blurred
                    // while foc stays under 0.6.
                    double energy = Math.Max(st.KaraHit, st.MidEnergy);
                    if (g.HasCue && localT >= g.CueStart - 0.08 && localT <= g.CueStart + g.CueDur + 0.12)
                        energy = Math.Max(energy, 1.0);
                    double foc = SmoothStep(0.0, 0.45, energy);
                    st.SpotlightMul *= Lerp(0.62, 1.0, foc);
                    if (foc < 0.6) st.DefocusSpread = Math.Max(st.DefocusSpread, (1.0 - foc) * 2.2 * resScale);
                }
            }

            if (!string.IsNullOrEmpty(ev.TransitionFx)) {
                // Both spans are floored at 0.30 s. uIn rises from 0 to 1 after the event starts,
                // and uOut rises from 0 to 1 as remT runs down to zero.
                double inSpan = Math.Max(0.30, fi * 1.15);
                double outSpan = Math.Max(0.30, fo * 1.15);
                double uIn = Clamp01(localT / inSpan);
                double uOut = Clamp01(1.0 - remT / outSpan);
                if (ev.TransitionFx == "scroll_curtain_swap") {
                    double inE = EaseOutCubic(uIn);
                    double outE = EaseInOutQuad(uOut);
                    // Dy is replaced, not added to, so any earlier vertical offset from exit or
                    // mid effects is dropped. The glyph enters from 1.12 line heights below and
                    // leaves 1.12 above. Opacity is likewise replaced.
                    st.Dy = line.LineHeight * 1.12 * (1.0 - inE) - line.LineHeight * 1.12 * outE;
                    st.Opacity = SmoothStep(0.0, 0.25, uIn) * (1.0 - SmoothStep(0.68, 1.0, uOut));
                } else if (ev.TransitionFx == "flip_rail_swap") {
                    double inE = EaseOutCubic(uIn);
                    double outE = EaseInOutQuad(uOut);
                    // The entry and exit factors multiply, so ScaleY is 0.04 at both ends of the
                    // event and 1 in between, like a card flipping on a horizontal rail.
                    double rotY = (Lerp(0.04, 1.0, inE)) * (Lerp(1.0, 0.04, outE));
                    st.ScaleY *= rotY;
                    st.Opacity = SmoothStep(0.0, 0.18, uIn) * (1.0 - SmoothStep(0.75, 1.0, uOut));
                }
            }

            if (!string.IsNullOrEmpty(ev.RhythmStyle)) {
                // Credit badges are left out of all rhythm motion.
                if (ev.Anchor != "credit_badge") {
                    string rkMain = ev.RhythmStyle;
                    string mmStyle = ev.MotionMode ?? "gentle";
                    // The amplitude is 0.36 for calm, 0.72 for gentle (also the default when
                    // MotionMode is null) and 1.05 for any other mode. Japanese text gets 48% of
                    // that.
                    double amp = (mmStyle == "calm") ? 0.36 : (mmStyle == "gentle") ? 0.72 : 1.05;
                    if (isJp) amp *= 0.48;
                    double karaGate = st.KaraHit * amp;
                    // fade damps beat pulses during roughly the first and last 0.26 s of the
                    // event.
                    double fade = SmoothStep(0.08, 0.26, localT) * SmoothStep(0.06, 0.24, remT);
                    // The karaoke part reacts to KaraHit scaled by the amplitude; anything at or
                    // under 0.02 is ignored.
                    if (karaGate > 0.02) {
                        st.MidEnergy = Math.Max(st.MidEnergy, Math.Min(1.0, karaGate));
                        double kh = Clamp01(karaGate);
                        if (rkMain == "gothic_pulse") {
                            // Squaring keeps weak hits faint. kh 0.5 gives shape 0.25, so
                            // PrismOffset is 1.7 × resScale.
                            double shape = Math.Pow(kh, 2.0);
                            st.PrismOffset = Math.Max(st.PrismOffset, 6.8 * resScale * shape);
                            st.InnerSheenBoost = Math.Max(st.InnerSheenBoost, 1.00);
                            if (!isJp) {
                                st.AnamorphicStreakOp = Math.Max(st.AnamorphicStreakOp, 0.96 * shape);
                                // This claims the contour echo only if it is still unset
                                // (negative), and makes the echo weaker as the hit gets stronger.
                                if (kh > 0.18 && st.MidContourEcho < 0) st.MidContourEcho = Clamp01(1.0 - kh * 0.86);
                            }
                        } else if (rkMain == "prism_synth") {
                            st.PrismOffset = Math.Max(st.PrismOffset, 4.4 * resScale * kh);
                            st.RainbowSheenOp = Math.Max(st.RainbowSheenOp, 0.92 * kh);
                            st.InnerSheenBoost = Math.Max(st.InnerSheenBoost, 1.00);
                        } else if (rkMain == "starsea_symphony") {
                            st.PrismOffset = Math.Max(st.PrismOffset, 4.6 * resScale * kh);
                            st.InnerSheenBoost = Math.Max(st.InnerSheenBoost, 1.00);
                            if (!isJp) {
                                st.AnamorphicStreakOp = Math.Max(st.AnamorphicStreakOp, 0.78 * kh);
                                if (kh > 0.22 && st.MidContourEcho < 0) st.MidContourEcho = Clamp01(1.0 - kh * 0.82);
                            }
                        } else if (rkMain == "wafu_taiko") {
                            st.PrismOffset = Math.Max(st.PrismOffset, 2.4 * resScale * kh);
                            st.InnerSheenBoost = Math.Max(st.InnerSheenBoost, 1.00);
                            if (!isJp && kh > 0.20 && st.MidContourEcho < 0)
                                st.MidContourEcho = Clamp01(1.0 - kh * 0.82);
                        } else if (rkMain == "twinkle_celesta") {
                            st.PrismOffset = Math.Max(st.PrismOffset, 2.9 * resScale * kh);
                            st.InnerSheenBoost = Math.Max(st.InnerSheenBoost, 1.00);
                            if (!isJp)
                                st.TwinkleGlintOp = Math.Max(st.TwinkleGlintOp, 0.90 * kh);
                        }
                    }
                    // Beat pulses need a tempo above 40 BPM. posInBar counts beats since
                    // BgmOffset. At 120 BPM a beat is 0.5 s, so with tSong 10.3 and offset 0.1,
                    // posInBar is 20.4, beatIdx is 20 and frac is 0.4.
                    if (ev.BgmBpm > 40.0 && fade > 0.02) {
                        double tSong = ev.Start + localT;
                        double beat = 60.0 / ev.BgmBpm;
                        double posInBar = (tSong - ev.BgmOffset) / beat;
                        double beatIdx = Math.Floor(posInBar);
                        double frac = posInBar - beatIdx;
                        if (frac < 0) frac += 1.0;
                        // The pulse decays within the first 1/4.8 (about 21%) of each beat. At
                        // frac 0.1 the base is 0.52, which gives a decay of about 0.21.
                        double decay = Math.Pow(Math.Max(0.0, 1.0 - frac * 4.8), 2.4);
                        // Parity uses the absolute beat index, so beats before the offset
                        // alternate too. Odd beats are weighted 0.65.
                        bool even = ((int)Math.Abs(beatIdx) % 2) == 0;
                        // nudge ranges from 0.44 to 1.0 across glyphs. Adding π per beat reverses
                        // the pattern on each beat, so different glyphs lead each pulse.
                        double nudge = 0.72 + 0.28 * Math.Cos((g.Index * 0.85) - (beatIdx * Math.PI));
                        // The beat amplitude is 0.22 for calm, 0.58 for gentle and 1.0 otherwise,
                        // separate from the karaoke amplitude above.
                        double maP = (mmStyle == "calm") ? 0.22 : (mmStyle == "gentle") ? 0.58 : 1.00;
                        double amp2 = maP * (isJp ? 0.48 : 1.0) * fade * nudge;
                        double hit = decay * amp2 * (even ? 1.0 : 0.65);
                        if (hit > 0.01) {
                            if (rkMain == "gothic_pulse") {
                                // Gothic uses a sharper pulse that ends at about 15% of the beat,
                                // and odd beats are weighted 0.48.
                                double decayD = Math.Pow(Math.Max(0.0, 1.0 - frac * 6.5), 2.8) * amp2 * (even ? 1.0 : 0.48);
                                if (decayD > 0.01) {
                                    st.InnerSheenBoost = Math.Max(st.InnerSheenBoost, 0.90 + 0.10 * decayD);
                                    if (!isJp) {
                                        st.PrismOffset = Math.Max(st.PrismOffset, (even ? 4.2 : 2.2) * resScale * decayD);
                                        if (even) st.AnamorphicStreakOp = Math.Max(st.AnamorphicStreakOp, 0.46 * decayD);
                                    }
                                }
                            } else if (rkMain == "prism_synth") {
                                st.InnerSheenBoost = Math.Max(st.InnerSheenBoost, 0.88 + 0.12 * hit);
                                if (!isJp) {
                                    st.PrismOffset = Math.Max(st.PrismOffset, (even ? 3.0 : 1.7) * resScale * hit);
                                    st.RainbowSheenOp = Math.Max(st.RainbowSheenOp, (even ? 0.56 : 0.30) * hit);
                                }
                            } else if (rkMain == "starsea_symphony") {
                                st.InnerSheenBoost = Math.Max(st.InnerSheenBoost, 0.88 + 0.12 * hit);
                                if (even && !isJp) {
                                    st.PrismOffset = Math.Max(st.PrismOffset, 2.6 * resScale * hit);
                                    st.AnamorphicStreakOp = Math.Max(st.AnamorphicStreakOp, 0.28 * hit);
                                }
                            } else if (rkMain == "wafu_taiko") {
                                st.InnerSheenBoost = Math.Max(st.InnerSheenBoost, 0.88 + 0.12 * hit);
                                if (even && !isJp) st.PrismOffset = Math.Max(st.PrismOffset, 1.8 * resScale * hit);
                            } else if (rkMain == "twinkle_celesta") {
                                st.InnerSheenBoost = Math.Max(st.InnerSheenBoost, 0.86 + 0.14 * hit);
                                if (!isJp) {
                                    st.TwinkleGlintOp = Math.Max(st.TwinkleGlintOp, (even ? 0.52 : 0.26) * hit);
                                    if (even) st.PrismOffset = Math.Max(st.PrismOffset, 1.9 * resScale * hit);
                                }
                            }
                        }
                    }
                }
            }

            return st;
        }

        /// <summary>
        /// This is the entry point. It combines the preset's base motion with the event's motion
        /// mode, then always finishes through ApplyComposableTypography.
        /// </summary>
        private static Program.GlyphAnimState ComputeEffectiveGlyphState(
            CompiledEvent ev, CompiledLine line, GlyphInfo g, bool isJp, double resScale, double localT, double dur, double remT)
        {
            Program.GlyphAnimState st = ComputeGlyphState(ev, line, g, isJp, resScale, localT, dur, remT);
            string mm = ev.MotionMode ?? "gentle";
            string pr = ev.Preset ?? "";
            // Listed presets keep their base motion in calm and gentle modes. Only the karaoke hit
            // is changed: it is cleared in calm mode and cut to 35% in gentle mode.
            bool keepsBaseMotion = pr == "wafu_ink_bleed_write" || pr == "wafu_katana_cleave" || pr == "wafu_tategaki_brush"
                || pr == "exs_cinema_kerning_focus" || pr == "exs_crystal_facet_assemble" || pr == "exs_gothic_3d_unfold"
                || pr == "bsus_prism_refract_slice" || pr == "bsus_optical_shutter_glide" || pr == "bsus_horizon_iris_reveal"
                || pr == "lux_fluted_glass_refract" || pr == "lux_wireframe_ink_fill" || pr == "lux_dof_parallax_rack"
                || pr == "lux_radical_precision_dock" || pr == "lux_chiaroscuro_light_cut" || pr == "lux_anamorphic_slit_focus"
                || pr == "silverio_eclipse_sweep" || pr == "glass_shatter_voronoi" || pr == "rain_streak_drop"
                || pr == "feather_drift_ascend" || pr == "astral_lightning_arc" || pr == "starsea_constellation_weave"
                || pr == "shadow_mist_emerge" || pr == "ember_burn_paper" || pr == "eclipse_corona_impact"
                || pr == "knight_crest_flare" || pr == "duet_split_harmony" || pr == "magic_circle_bloom"
                || pr == "magic_ribbon_weave" || pr == "sakura_reassemble" || pr == "silk_petal_breeze"
                || pr == "uq_crest_convergence" || pr == "mahoroba_lace_arc_swing"
                || pr == "panical_beat_snap_bounce" || pr == "hhg_ruler_lock_in"
                || pr == "ama1pe_frost_condense" || pr == "ama1plus_brush_ink_flow" || pr == "amass_breath_mist_clear"
                || pr == "amassp_bokeh_coalesce" || pr == "kgs_papilio_thread_unveil" || pr == "kgs_film_memory_drift"
                || pr == "kgs_swallowtail_wing_open" || pr == "kgsed_album_page_turn" || pr == "kgsed_eyelid_focus_bloom"
                || pr == "kgsed_sakura_constellation_drift" || pr == "frost_crystal_freeze" || pr == "glass_lens_sweep"
                || pr == "firefly_night_drift" || pr == "gold_leaf_scatter" || pr == "calligraphy_dry_brush"
                || pr == "sumie_brush_wash" || pr == "heartbeat_ecg_pulse" || pr == "ribbon_fold_cloth"
                || pr == "aurora_veil_wave" || pr == "velvet_rose_fall" || pr == "kaleidoscope_prism"
                || pr == "meteor_shower_sweep" || pr == "blade_split" || pr == "quartet_ribbon_glide"
                || pr == "domino_push" || pr == "sky_drop_bounce" || pr == "slot_reel"
                || pr == "elastic_rubber_string" || pr == "candy_burst_web" || pr == "blueprint_schematic_lock"
                || pr == "ghost_echo_settle" || pr == "cinema_blur_focus" || pr == "mask_slide_clean"
                || pr == "refined_stroke_write" || pr == "highspeed_fly_in" || pr == "tumble_arc_fly_in"
                || pr == "kerning_collapse_in" || pr == "center_bloom_fan" || pr == "stroke_draw_calligraphy"
                || pr == "curtain_bar_sweep" || pr == "diagonal_blind_slice" || pr == "typewriter_cursor_snap"
                || pr == "alternating_gate_merge" || pr == "split_flap_clock" || pr == "hinge_drop_pendulum"
                || pr == "depth_z_slam_in" || pr == "whip_pan_snap" || pr == "scatter_converge_3d"
                || pr == "kanji_radical_bunkai" || pr == "block_wipe_knockout" || pr == "glyph_scramble_decode"
                || pr == "multi_strip_interlace" || pr == "iris_aperture_open" || pr == "ink_blot_bloom"
                || pr == "horizon_laser_split" || pr == "shape_morph_birth" || pr == "extrude_shadow_unfold"
                || pr == "bubble_pop_coalesce";
            // A base state that already has inner sheen skips motion-mode handling completely, so
            // its motion and KaraHit stay at full strength.
            if (st.InnerSheenBoost > 0.01) {
                return ApplyComposableTypography(st, ev, line, g, isJp, resScale, localT, dur, remT);
            }
            // In calm mode, unlisted presets lose their base motion and get a small rise instead:
            // 4.2 × resScale below rest, settling over fi. Timing runs from the cue start when the
            // glyph has a cue, so with fi 0.28 and tt 0.14, uu is 0.5.
            if (mm == "calm") {
                if (keepsBaseMotion) {
                    st.KaraHit = 0.0;
                    return ApplyComposableTypography(st, ev, line, g, isJp, resScale, localT, dur, remT);
                }
                double tt = g.HasCue ? (localT - g.CueStart) : localT;
                double fi = Math.Max(0.28, ev.FadeIn);
                double fo = Math.Max(0.28, ev.FadeOut);
                double uu = Clamp01(tt / fi);
                double ds = Clamp01(1.0 - remT / fo);
                st.Dx = 0;
                st.Dy = 4.2 * resScale * (1.0 - EaseOutCubic(uu));
                st.ScaleX = 1.0;
                st.ScaleY = 1.0;
                st.RotZ = 0;
                st.SkewX = 0;
                st.EchoStrength = 0;
                st.Opacity = SmoothStep(0.0, 0.72, uu) * (1.0 - EaseInOutQuad(ds));
            } else if (mm == "gentle") {
                if (keepsBaseMotion) {
                    st.KaraHit *= 0.35;
                    return ApplyComposableTypography(st, ev, line, g, isJp, resScale, localT, dur, remT);
                }
                // In gentle mode, offsets drop to 30–35% and scale deviations to 28%, so a ScaleX
                // of 1.2 becomes 1.056. Any other mode string keeps the base motion unchanged.
                st.Dx *= 0.35;
                st.Dy *= 0.30;
                st.ScaleX = 1.0 + (st.ScaleX - 1.0) * 0.28;
                st.ScaleY = 1.0 + (st.ScaleY - 1.0) * 0.28;
                st.RotZ *= 0.25;
                st.SkewX *= 0.30;
            }
            // Calm and gentle results for unlisted presets, and all other modes, meet here for the
            // shared effect layers.
            return ApplyComposableTypography(st, ev, line, g, isJp, resScale, localT, dur, remT);
        }
    }
}
