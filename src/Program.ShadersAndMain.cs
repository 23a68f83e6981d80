/*
 * Applies per-element pixel effects to 4-byte-per-pixel buffers in B, G, R, A order with a row
 * stride of W*4, scanning only the element's bounds padded by a resScale-scaled margin and clamped
 * to the W x H image. The timed shaders turn localT, dur, fi and fo into enter and exit progress
 * values in 0..1 and return early when nothing would change. The two-buffer shaders copy the
 * affected rows from src into dst, read that copy, and write the result back into src, so the
 * caller reads src afterwards. The file also builds random particle seeds, reads cue lists from
 * parsed dictionaries, and holds the process entry point.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Web.Script.Serialization;
namespace GalgameDorvolin
{
    internal partial class Program
    {
 /// <summary>
 /// Recolors bright, mostly opaque pixels in place with a moving four-band palette. It scans bounds
 /// padded by 12*resScale on each side, so resScale 2 pads by 24 pixels, and clamps the range so
 /// every index stays inside buf.
 /// </summary>
 private static void ApplyLiquidChromeShader(byte[] buf, int W, int H,
            System.Windows.Rect bounds, double localT, double resScale)
        {
            int yMin = Math.Max(0, (int)Math.Floor(bounds.Top - 12 * resScale));
            int yMax = Math.Min(H - 1, (int)Math.Ceiling(bounds.Bottom + 12 * resScale));
            int xMin = Math.Max(0, (int)Math.Floor(bounds.Left - 12 * resScale));
            int xMax = Math.Min(W - 1, (int)Math.Ceiling(bounds.Right + 12 * resScale));
            int stride = W * 4;
            // Dividing by resScale keeps the wave length the same in on-screen units: at resScale
            // 1 the first term advances 0.065 radian per pixel, and at resScale 2 it advances
            // 0.0325.
            double freq1 = 0.065 / resScale;
            double freq2 = 0.095 / resScale;
            for (int y = yMin; y <= yMax; y++)
            {
                int yStride = y * stride;
                for (int x = xMin; x <= xMax; x++)
                {
                    int idx = yStride + x * 4;
                    // Pixels with alpha under 150 are left alone, which keeps soft edges at their
                    // original colour.
                    if (buf[idx + 3] < 150) continue;
                    double a = buf[idx + 3] / 255.0;
                    // lum is the plain average of the three colour bytes, and the cut-off grows
                    // with alpha; for example, a = 0.8 requires lum of at least 60.
                    int lum = (buf[idx] + buf[idx + 1] + buf[idx + 2]) / 3;
                    if (lum < 75 * a) continue; // 只给 chrome 字体刷上流体波光，避免影响轮廓、透明背景和阴影。
                    // Two travelling sinusoids summed give wave in about ±1.45. swirl maps
                    // sin(wave*2.3) into 0..1, and the threshold chain picks one of four flat
                    // colours, so the bands have hard edges instead of gradients.
                    double wave = Math.Sin(x * freq1 + y * freq2 - localT * 4.2)
                                 + 0.45 * Math.Cos(x * freq1 * 1.9 - y * freq2 * 1.4 + localT * 2.6);
                    double swirl = 0.5 + 0.5 * Math.Sin(wave * 2.3);
                    double r, g, b;
                    if (swirl > 0.78) { r = 255; g = 255; b = 255; }
                    else if (swirl > 0.42) { r = 178; g = 206; b = 236; }
                    else if (swirl > 0.18) { r = 64; g = 78; b = 108; }
                    else { r = 132; g = 228; b = 255; }
                    // Each channel is passed to Lerp with weight 0.64 toward the palette colour
                    // scaled by alpha a. Blue goes to idx and red to idx+2, and Math.Min caps the
                    // value before the byte cast.
                    buf[idx] = (byte)Math.Min(255, Math.Round(Lerp(buf[idx], b * a, 0.64)));
                    buf[idx + 1] = (byte)Math.Min(255, Math.Round(Lerp(buf[idx + 1], g * a, 0.64)));
                    buf[idx + 2] = (byte)Math.Min(255, Math.Round(Lerp(buf[idx + 2], r * a, 0.64)));
                }
            }
        }

        /// <summary>
        /// Hologram Scanline shader：按行带随机水平错位，并隔行压暗形成扫描线。
        /// </summary>
        private static void ApplyHologramScanlineShader(byte[] src, byte[] dst,
            int W, int H, System.Windows.Rect bounds, double localT, double resScale)
        {
            // The horizontal margin (24*resScale) is wider than the vertical one (16*resScale)
            // because rows are displaced sideways.
            int yMin = Math.Max(0, (int)Math.Floor(bounds.Top - 16 * resScale));
            int yMax = Math.Min(H - 1, (int)Math.Ceiling(bounds.Bottom + 16 * resScale));
            int xMin = Math.Max(0, (int)Math.Floor(bounds.Left - 24 * resScale));
            int xMax = Math.Min(W - 1, (int)Math.Ceiling(bounds.Right + 24 * resScale));
            int stride = W * 4;
            // Whole rows yMin..yMax are copied, not just xMin..xMax, so a shifted read that lands
            // outside the horizontal range still finds valid pixels in dst.
            Buffer.BlockCopy(src, yMin * stride, dst, yMin * stride, (yMax - yMin + 1) * stride);
            // frame changes 12 times per second, so each glitch pattern holds for about 83 ms and
            // then jumps.
            int frame = (int)Math.Floor(localT * 12);
            // At resScale 1 this gives 3, so every third row is a scanline. At resScale 0.5,
            // Math.Round(1.5) gives 2, and Max also keeps the step at 2 or more.
            int lineStep = Math.Max(2, (int)Math.Round(3 * resScale));
            for (int y = yMin; y <= yMax; y++)
            {
                // Rows are grouped into strips of max(4, round(7*resScale)) rows, which is 7 at
                // resScale 1, so every row in a strip shares one hash and moves together.
                int band = y / Math.Max(4, (int)Math.Round(7 * resScale));
                // The sine times a large constant, minus its floor, gives a pseudo-random value in
                // [0,1) that repeats for the same frame and band.
                double hash = Math.Sin(frame * 19.3 + band * 37.1) * 43758.5453;
                double rnd = hash - Math.Floor(hash);
                // Only rnd above 0.86 shifts a strip. The shift ranges from -9.8 to +9.8 pixels at
                // resScale 1; for example, rnd 0.90 gives -4.2, which rounds to -4, so the strip
                // samples 4 pixels to its left.
                int shift = rnd > 0.86 ? (int)Math.Round((rnd - 0.93) * 140 * resScale) : 0;
                // Scanline rows are darkened to 68%, and the other rows are brightened to 104%,
                // with 255 as the cap.
                double gain = y % lineStep == 0 ? 0.68 : 1.04;
                int rowOffset = y * stride;
                for (int x = xMin; x <= xMax; x++)
                {
                    int sx = x + shift;
                    int dstIdx = rowOffset + x * 4;
                    // When the source column falls outside the image, the destination pixel keeps
                    // its current value in src.
                    if (sx < 0 || sx >= W) continue;
                    int srcIdx = rowOffset + sx * 4;
                    // A transparent source clears the destination fully, so the gap left by a
                    // shifted strip is empty instead of holding stale colour.
                    byte srcA = dst[srcIdx + 3];
                    if (srcA == 0)
                    {
                        src[dstIdx] = 0; src[dstIdx + 1] = 0; src[dstIdx + 2] = 0; src[dstIdx + 3] = 0;
                    }
                    else
                    {
                        src[dstIdx] = (byte)Math.Min(255, Math.Round(dst[srcIdx] * gain));
                        src[dstIdx + 1] = (byte)Math.Min(255, Math.Round(dst[srcIdx + 1] * gain));
                        src[dstIdx + 2] = (byte)Math.Min(255, Math.Round(dst[srcIdx + 2] * gain));
                        src[dstIdx + 3] = srcA;
                    }
                }
            }
        }

        /// <summary>
        /// Ember Burn shader：用噪声边界把预合成文字烧出来或烧掉，燃烧边缘带火焰色。
        /// 开场从烧穿状态显形到原色；结尾从原色烧穿。
        /// extra_json.text_cues 会为每句台词做局部开场烧录，让长句逐段点燃。
        /// 该 shader 只处理本次采样到的预合成像素。
        /// </summary>
private static void ApplyEmberBurnShader(byte[] buf, int W, int H,
            System.Windows.Rect bounds, List<CueSpec> cues, double localT, double dur,
            double fi, double fo, double resScale)
        {
            // With fi 0.5 the enter window is max(0.45, 0.675) = 0.675 s, so at localT 0.3375
            // enterP is 0.5. exitP climbs from 0 to 1 over the last max(0.45, fo*1.35) seconds
            // before dur.
            double enterP = Clamp01(localT / Math.Max(0.45, fi * 1.35));
            double exitP = Clamp01(1.0 - (dur - localT) / Math.Max(0.45, fo * 1.35));
            bool hasCueReveal = false;
            // Per-cue reveals are considered only with two or more cues. hasCueReveal is set when
            // any cue started within the last max(0.48, fi*1.25) seconds, which keeps the shader
            // running in mid-event.
            if (cues != null && cues.Count > 1)
            {
                for (int ci = 0; ci < cues.Count; ci++)
                {
                    double cd = localT - cues[ci].LocalStart;
                    if (cd >= 0 && cd <= Math.Max(0.48, fi * 1.25)) { hasCueReveal = true; break; }
                }
            }
            // The event is fully revealed, not yet exiting, and no cue is mid-reveal, so buf is
            // left untouched.
            if (enterP >= 0.99 && exitP <= 0.01 && !hasCueReveal) return;

            int yMin = Math.Max(0, (int)Math.Floor(bounds.Top - 24 * resScale));
            int yMax = Math.Min(H - 1, (int)Math.Ceiling(bounds.Bottom + 24 * resScale));
            int xMin = Math.Max(0, (int)Math.Floor(bounds.Left - 24 * resScale));
            int xMax = Math.Min(W - 1, (int)Math.Ceiling(bounds.Right + 24 * resScale));
            int stride = W * 4;
            double noiseScale = 0.075 / resScale;
            // burn runs from 0 (original visible) to 1 (fully burnt), and the exit curve takes
            // over once exitP passes 0.01.
            double burn = exitP > 0.01 ? EaseInOutQuad(exitP) : (1.0 - EaseOutCubic(enterP));

            // 优先使用可选 text_cues：每句台词都有自己的开场烧录时间。
            // 没有 text_cues 时保留整段开场/结尾烧录，兼容旧事件。
            for (int y = yMin; y <= yMax; y++)
            {
                int yStride = y * stride;
                double yScaled = y * noiseScale;
                for (int x = xMin; x <= xMax; x++)
                {
                    int idx = yStride + x * 4;
                    byte origA = buf[idx + 3];
                    if (origA == 0) continue;

                    double localReveal = burn; // 0.0 原色可见，1.0 完全烧穿
                    // While not exiting, the first cue with bounds whose padded x span contains
                    // this column replaces localReveal with that cue's own progress. Later cues
                    // are ignored for that column, and columns no cue covers keep burn. A cue that
                    // has not started gives cp 0, so its column stays fully burnt.
                    if (exitP <= 0.01 && cues != null && cues.Count > 1)
                    {
                        for (int ci = 0; ci < cues.Count; ci++)
                        {
                            CueSpec cue = cues[ci];
                            if (!cue.HasBounds) continue;
                            if (x < cue.StartX - 18 * resScale || x > cue.EndX + 18 * resScale) continue;
                            double cp = Clamp01((localT - cue.LocalStart) / Math.Max(0.44, fi * 1.15));
                            localReveal = 1.0 - EaseOutCubic(cp);
                            break;
                        }
                    }

                    // A reveal of 0.005 or less leaves the pixel unchanged.
                    if (localReveal > 0.005)
                    {
                        double xScaled = x * noiseScale;
                        // The amplitudes sum to 0.26+0.15+0.09 = 0.5, so noise stays within 0..1.
                        // Only the first term moves with localT, which makes the burn edge
                        // flicker.
                        double noise = 0.5
                                       + 0.26 * Math.Sin(xScaled * 1.5 - yScaled * 1.1 + localT * 2.0) * Math.Cos(xScaled * 0.9 + yScaled * 1.6)
                                       + 0.15 * Math.Sin(xScaled * 3.4 + yScaled * 2.8)
                                       + 0.09 * Math.Cos(xScaled * 6.2 - yScaled * 5.4);
                        // horizontal runs from 0 at xMin to 1 at xMax. Weighting by (1-horizontal)
                        // raises the mask on the left, so left pixels appear first during a reveal
                        // and burn last on exit.
                        double horizontal = (x - xMin) / Math.Max(1.0, xMax - xMin);
                        double mask = Clamp01(noise * 0.65 + (1.0 - horizontal) * 0.35);
                        // For example, mask 0.55 with localReveal 0.5 gives threshold 0.05, inside
                        // the 0.14 edge band. That makes edgeT about 0.357, which picks orange,
                        // and heat about 0.643, for a blend weight of about 0.59.
                        double threshold = mask - localReveal;
                        if (threshold < 0)
                        {
                            buf[idx] = 0; buf[idx + 1] = 0; buf[idx + 2] = 0; buf[idx + 3] = 0;
                        }
                        else if (threshold < 0.14)
                        {
                            double edgeT = threshold / 0.14;
                            double heat = 1.0 - edgeT;
                            double origAlpha = origA / 255.0;
                            double outR, outG, outB;
                            // The pale yellow band sits next to the burnt-out side, orange is in
                            // the middle, and deep red is next to the intact text.
                            if (edgeT < 0.35) { outR = 255; outG = 246; outB = 190; }
                            else if (edgeT < 0.72) { outR = 255; outG = 112; outB = 22; }
                            else { outR = 215; outG = 24; outB = 46; }
                            // Alpha is scaled by SmoothStep over the first quarter of the edge
                            // band, so the pixels closest to the burnt area fade out.
                            byte outA = (byte)Math.Round(origA * SmoothStep(0.0, 0.25, edgeT));
                            double outAlpha = outA / 255.0;
                            // The original channels are rescaled by outAlpha/origAlpha to match
                            // the new alpha, then blended toward the fire colour times outAlpha
                            // with weight heat*0.92. Max(0.01) guards the division.
                            buf[idx] = (byte)Math.Min(255, Math.Round(Lerp(buf[idx] * (outAlpha / Math.Max(0.01, origAlpha)), outB * outAlpha, heat * 0.92)));
                            buf[idx + 1] = (byte)Math.Min(255, Math.Round(Lerp(buf[idx + 1] * (outAlpha / Math.Max(0.01, origAlpha)), outG * outAlpha, heat * 0.92)));
                            buf[idx + 2] = (byte)Math.Min(255, Math.Round(Lerp(buf[idx + 2] * (outAlpha / Math.Max(0.01, origAlpha)), outR * outAlpha, heat * 0.92)));
                            buf[idx + 3] = outA;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ink Dissolve shader：开场文字从墨迹边缘中显形，结尾再被墨迹吞没。
        /// 溶解边缘按 edgeTint 着色，已溶解的像素变为透明。
        /// </summary>
private static void ApplyInkDissolveShader(byte[] buf, int W, int H,
            System.Windows.Rect bounds, double localT, double dur, double fi, double fo,
            System.Windows.Media.Color edgeTint, double resScale)
        {
            // The enter window is max(0.48, fi*1.45) and the exit window is max(0.44, fo*1.35).
            // Between them the method returns without changes.
            double enterP = Clamp01(localT / Math.Max(0.48, fi * 1.45));
            double exitP = Clamp01(1.0 - (dur - localT) / Math.Max(0.44, fo * 1.35));
            if (enterP >= 0.99 && exitP <= 0.01) return;

            // 开场 scale 为 1->0，结尾为 0->1：
            // scale=1 时全部溶解，scale=0 时全部显现，
            // 与 ApplyEmberBurnShader 的烧穿程度方向相同。
            double scale = exitP > 0.01 ? EaseInOutQuad(exitP) : (1.0 - EaseOutCubic(enterP));
            int yMin = Math.Max(0, (int)Math.Floor(bounds.Top - 24 * resScale));
            int yMax = Math.Min(H - 1, (int)Math.Ceiling(bounds.Bottom + 24 * resScale));
            int xMin = Math.Max(0, (int)Math.Floor(bounds.Left - 24 * resScale));
            int xMax = Math.Min(W - 1, (int)Math.Ceiling(bounds.Right + 24 * resScale));
            int stride = W * 4;
            double noiseScale = 0.065 / resScale;
            for (int y = yMin; y <= yMax; y++)
            {
                int yStride = y * stride;
                double yScaled = y * noiseScale;
                for (int x = xMin; x <= xMax; x++)
                {
                    int idx = yStride + x * 4;
                    byte origA = buf[idx + 3];
                    if (origA == 0) continue;
                    double xScaled = x * noiseScale;
                    // The amplitudes 0.24+0.16+0.10 sum to 0.5, keeping noise in 0..1. There is no
                    // time term, so the ink pattern is fixed and only scale moves the edge across
                    // it.
                    double noise = 0.5
                                   + 0.24 * Math.Sin(xScaled * 1.3 + yScaled * 0.9) * Math.Cos(xScaled * 0.7 - yScaled * 1.4)
                                   + 0.16 * Math.Sin(xScaled * 2.9 - yScaled * 2.3 + 1.1)
                                   + 0.10 * Math.Cos(xScaled * 5.3 + yScaled * 4.7);
                    double horizontal = (x - xMin) / Math.Max(1.0, xMax - xMin);
                    // The mask gives the noise more weight (0.72) than the left-to-right ramp
                    // (0.28), so the edge is more ragged and less of a sweep than the ember burn.
                    double mask = Clamp01(noise * 0.72 + (1.0 - horizontal) * 0.28);
                    double threshold = mask - scale;
                    if (threshold < 0)
                    {
                        buf[idx] = 0; buf[idx + 1] = 0; buf[idx + 2] = 0; buf[idx + 3] = 0;
                    }
                    else if (threshold < 0.11)
                    {
                        // The edge band is 0.11 wide and alpha falls linearly with f. For example,
                        // threshold 0.055 gives f 0.5, which halves alpha, and ink 0.5, for a
                        // blend weight of 0.375 toward edgeTint scaled by the new alpha.
                        double f = threshold / 0.11;
                        double ink = 1.0 - f;
                        byte newA = (byte)Math.Round(origA * f);
                        double newAlpha = newA / 255.0;
                        buf[idx] = (byte)Math.Min(255, Math.Round(Lerp(buf[idx], edgeTint.B * newAlpha, ink * 0.75)));
                        buf[idx + 1] = (byte)Math.Min(255, Math.Round(Lerp(buf[idx + 1], edgeTint.G * newAlpha, ink * 0.75)));
                        buf[idx + 2] = (byte)Math.Min(255, Math.Round(Lerp(buf[idx + 2], edgeTint.R * newAlpha, ink * 0.75)));
                        buf[idx + 3] = newA;
                    }
                }
            }
        }

        /// <summary>
        /// Mosaic Pixelate shader：开场把碎片化文字重新拼合，结尾再次碎片化。
        /// pixel block 随时间指数变化；块内像素复用采样点。
        /// </summary>
        private static void ApplyMosaicShader(byte[] buf, int W, int H,
            System.Windows.Rect bounds, double localT, double dur, double fi, double fo, double resScale)
        {
            double enterP = Clamp01(localT / Math.Max(0.40, fi * 1.25));
            double exitP = Clamp01(1.0 - (dur - localT) / Math.Max(0.36, fo * 1.15));

            // Whichever of entering or exiting is stronger sets the intensity; for example, enterP
            // 0.5 gives 0.5^1.6, which is about 0.33.
            double intensity = Math.Max(Math.Pow(1.0 - enterP, 1.6), Math.Pow(exitP, 1.5));
            // Below 0.03 nothing changes; on entry that holds once enterP passes about 0.89.
            if (intensity < 0.03) return;

            // Block size is passed to Lerp with 2 and 18*resScale and grows with intensity. Max
            // keeps it at 2 or more, so a block is never a single pixel.
            int px = Math.Max(2, (int)Math.Round(Lerp(2, 18 * resScale, intensity)));
            // While exiting, opacity falls with EaseInCubic. While entering, it reaches its
            // SmoothStep top once enterP passes 0.35.
            double opacity = exitP > 0.01 ? (1.0 - EaseInCubic(exitP)) : SmoothStep(0.0, 0.35, enterP);

            int yMin = Math.Max(0, (int)Math.Floor(bounds.Top - 20 * resScale));
            int yMax = Math.Min(H - 1, (int)Math.Ceiling(bounds.Bottom + 20 * resScale));
            int xMin = Math.Max(0, (int)Math.Floor(bounds.Left - 20 * resScale));
            int xMax = Math.Min(W - 1, (int)Math.Ceiling(bounds.Right + 20 * resScale));
            int stride = W * 4;

            // Blocks tile from xMin and yMin. Each one samples the pixel about px/2 in, clamped to
            // yMax and xMax, and that pixel lies inside the block itself. The block is read before
            // it is overwritten and no other block covers it, so working in place is sound; for
            // example, px 10 at y 100 samples row 105.
            for (int y = yMin; y <= yMax; y += px)
            {
                int sampleY = Math.Min(yMax, y + px / 2);
                int srcOffY = sampleY * stride;
                for (int x = xMin; x <= xMax; x += px)
                {
                    int sampleX = Math.Min(xMax, x + px / 2);
                    int srcIdx = srcOffY + sampleX * 4;
                    // All four channels, alpha included, are multiplied by opacity, so the whole
                    // block fades uniformly.
                    byte srcB = (byte)Math.Round(buf[srcIdx] * opacity);
                    byte srcG = (byte)Math.Round(buf[srcIdx + 1] * opacity);
                    byte srcR = (byte)Math.Round(buf[srcIdx + 2] * opacity);
                    byte srcA = (byte)Math.Round(buf[srcIdx + 3] * opacity);

                    // The last block in each row or column is cut short at xMax or yMax instead of
                    // spilling past the padded bounds.
                    int yEnd = Math.Min(yMax, y + px - 1);
                    int xEnd = Math.Min(xMax, x + px - 1);
                    for (int by = y; by <= yEnd; by++)
                    {
                        int dstOffY = by * stride;
                        for (int bx = x; bx <= xEnd; bx++)
                        {
                            int dstIdx = dstOffY + bx * 4;
                            buf[dstIdx] = srcB;
                            buf[dstIdx + 1] = srcG;
                            buf[dstIdx + 2] = srcR;
                            buf[dstIdx + 3] = srcA;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Active Defocus shader：开场由虚到实、结尾由实到虚的离焦模糊，
        /// 没有使用透明淡入淡出，采样偏移随离焦强度变化。
        /// enterP=1/exitP=0 表示完全对焦；enterP=0/exitP=1 表示离焦最大。
        /// </summary>
        private static void ApplyDefocusRackShader(byte[] src, byte[] dst,
            int W, int H, System.Windows.Rect bounds, double localT, double dur,
            double fi, double fo, double resScale)
        {
            double enterP = Clamp01(localT / Math.Max(0.45, fi * 1.35));
            double exitP = Clamp01(1.0 - (dur - localT) / Math.Max(0.38, fo * 1.25));
            double intensity = Math.Max(Math.Pow(1.0 - enterP, 1.8), Math.Pow(exitP, 1.6));
            // For example, intensity 0.5 at resScale 1 gives 4.5, which Math.Round rounds to even,
            // giving 4 pixels.
            int offset = (int)Math.Round(intensity * 9 * resScale);
            // Below a 2-pixel offset the method returns, so the blur snaps off instead of fading
            // through a 1-pixel spread.
            if (offset < 2) return;
            int yMin = Math.Max(0, (int)Math.Floor(bounds.Top - 28 * resScale));
            int yMax = Math.Min(H - 1, (int)Math.Ceiling(bounds.Bottom + 28 * resScale));
            int xMin = Math.Max(0, (int)Math.Floor(bounds.Left - 28 * resScale));
            int xMax = Math.Min(W - 1, (int)Math.Ceiling(bounds.Right + 28 * resScale));
            int stride = W * 4;
            // 先把元素原色拷进 dst，用它做 3x3 均值源。
            Buffer.BlockCopy(src, yMin * stride, dst, yMin * stride,
                             (yMax - yMin + 1) * stride);
            // 3x3 偏移采样均值；采样坐标限制在画面范围内。
            int[] ox = new int[] { -offset, 0, offset, -offset, 0, offset, -offset, 0, offset };
            // Paired by index with ox, the nine entries form a 3x3 grid spaced offset pixels apart
            // with the centre included.
            int[] oy = new int[] { -offset, -offset, -offset, 0, 0, 0, offset, offset, offset };
            for (int y = yMin; y <= yMax; y++)
            {
                int yStride = y * stride;
                for (int x = xMin; x <= xMax; x++)
                {
                    int sumB = 0, sumG = 0, sumR = 0, sumA = 0;
                    for (int k = 0; k < 9; k++)
                    {
                        int sx = x + ox[k];
                        // Clamping repeats the border pixels of the image for samples that fall
                        // past its edges.
                        if (sx < 0) sx = 0; else if (sx >= W) sx = W - 1;
                        int sy = y + oy[k];
                        if (sy < 0) sy = 0; else if (sy >= H) sy = H - 1;
                        int si = sy * stride + sx * 4;
                        sumB += dst[si]; sumG += dst[si + 1]; sumR += dst[si + 2]; sumA += dst[si + 3];
                    }
                    int di = yStride + x * 4;
                    // Integer division truncates; for example, a sum of 1000 gives 111. Alpha is
                    // averaged too, so edges go soft and partly transparent.
                    src[di] = (byte)(sumB / 9);
                    src[di + 1] = (byte)(sumG / 9);
                    src[di + 2] = (byte)(sumR / 9);
                    src[di + 3] = (byte)(sumA / 9);
                }
            }
        }

        /// <summary>
        /// Water Ripple shader：像素按局部正弦位移轻微摇动，开场和结尾有不同摇摆相位。
        /// 不实现真实布料/流体模拟，专用于预合成文字元素的轻量水波视觉。
        /// </summary>
        private static void ApplyWaterRippleShader(byte[] src, byte[] dst,
            int W, int H, System.Windows.Rect bounds, double localT, double dur,
            double fi, double fo, double resScale)
        {
            // enterInfluence starts at 1 at localT 0 and falls to 0 by max(0.40, fi*1.15), squared
            // for a faster drop. exitInfluence rises toward 1 over the last fo*1.15 seconds.
            double enterInfluence = Math.Pow(1.0 - SmoothStep(0.0, Math.Max(0.40, fi * 1.15), localT), 2.0);
            double exitInfluence = Math.Pow(SmoothStep(Math.Max(0.0, dur - fo * 1.15), dur, localT), 2.0);
            double top = (4.2 * enterInfluence + 5.2 * exitInfluence) * resScale;
            // The lower amplitude has a base of 1.8*resScale, so rows below the text keep rippling
            // in mid-event. The upper amplitude has no base, so the text rows go still.
            double bottom = (1.8 + 2.4 * enterInfluence + 3.0 * exitInfluence) * resScale;
            int yMin = Math.Max(0, (int)Math.Floor(bounds.Top - 16 * resScale));
            // The scan reaches 56*resScale below the bounds, so the always-moving lower region is
            // included.
            int yMax = Math.Min(H - 1, (int)Math.Ceiling(bounds.Bottom + 56 * resScale));
            int xMin = Math.Max(0, (int)Math.Floor(bounds.Left - 24 * resScale));
            int xMax = Math.Min(W - 1, (int)Math.Ceiling(bounds.Right + 24 * resScale));
            // Rows below this line use the lower amplitude, the faster spatial frequency and the
            // slower phase.
            double recoveryY = bounds.Bottom + 2 * resScale;
            int stride = W * 4;
            Buffer.BlockCopy(src, yMin * stride, dst, yMin * stride, (yMax - yMin + 1) * stride);
            double freq = 0.075 / resScale;
            double phaseUp = localT * 4.2;
            double phaseDn = localT * 3.1;
            for (int y = yMin; y <= yMax; y++)
            {
                bool down = y > recoveryY;
                double amp = down ? bottom : top;
                // With an amplitude under 0.08 the row is skipped and keeps its unshifted pixels
                // in src.
                if (amp < 0.08) continue;
                double dx = amp * Math.Sin(y * (down ? freq * 1.6 : freq) + (down ? phaseDn : phaseUp));
                int rowOffset = y * stride;
                for (int x = xMin; x <= xMax; x++)
                {
                    // The horizontal sample is linearly interpolated; for example, dx 2.3 at x 10
                    // gives sx 12.3, which blends pixel 12 at 0.7 and pixel 13 at 0.3 from the
                    // same row of dst.
                    double sx = x + dx;
                    int x0 = (int)Math.Floor(sx);
                    double fx = sx - x0;
                    int x1 = x0 + 1;
                    int dstIdx = rowOffset + x * 4;
                    // If either neighbour falls outside the image, the pixel is cleared to
                    // transparent.
                    if (x0 >= 0 && x1 < W)
                    {
                        int p0 = rowOffset + x0 * 4;
                        int p1 = rowOffset + x1 * 4;
                        double w0 = 1.0 - fx;
                        src[dstIdx] = (byte)Math.Round(dst[p0] * w0 + dst[p1] * fx);
                        src[dstIdx + 1] = (byte)Math.Round(dst[p0 + 1] * w0 + dst[p1 + 1] * fx);
                        src[dstIdx + 2] = (byte)Math.Round(dst[p0 + 2] * w0 + dst[p1 + 2] * fx);
                        src[dstIdx + 3] = (byte)Math.Round(dst[p0 + 3] * w0 + dst[p1 + 3] * fx);
                    }
                    else
                    {
                        src[dstIdx] = 0; src[dstIdx + 1] = 0; src[dstIdx + 2] = 0; src[dstIdx + 3] = 0;
                    }
                }
            }
        }

/// <summary>
/// Builds count particle seeds whose value ranges depend on kind, and any unmatched kind gets the
/// last set. All values come from one NextDouble stream in initializer order, so with a seeded
/// Random, reordering fields changes every particle. A count of 0 returns an empty list, and a
/// negative count makes the List constructor throw.
/// </summary>
private static List<ParticleSeed> MakeParticles(Random rng, int count, string kind)
        {
            List<ParticleSeed> ps = new List<ParticleSeed>(count);
            for (int i = 0; i < count; i++)
            {
                ParticleSeed p;
                if (kind == "petal")
                {
                    p = new ParticleSeed {
                        SpawnU = rng.NextDouble(), OffX = (rng.NextDouble() - 0.5) * 90,
                        OffY = (rng.NextDouble() - 0.5) * 32, CtrlX = 35 + rng.NextDouble() * 55,
                        CtrlY = -28 + (rng.NextDouble() - 0.5) * 40, Vx = 78 + rng.NextDouble() * 92,
                        Vy = -38 + rng.NextDouble() * 78, Size = 6 + rng.NextDouble() * 5.6,
                        Rot0 = rng.NextDouble() * 360, RotSpeed = (rng.NextDouble() - 0.5) * 320,
                        Life = 0.95 + rng.NextDouble() * 0.65, Shape = i % 3 == 0 ? 0 : 2,
                        HueMix = rng.NextDouble()
                    };
                }
                else if (kind == "pop")
                {
                    // Pop seeds are spaced evenly instead of randomly; for example, count 4 gives
                    // 0.125, 0.375, 0.625 and 0.875. Max(1, count) guards the division.
                    p = new ParticleSeed {
                        SpawnU = (i + 0.5) / Math.Max(1, count), OffX = (rng.NextDouble() - 0.5) * 32,
                        OffY = (rng.NextDouble() - 0.5) * 26, CtrlX = (rng.NextDouble() - 0.5) * 65,
                        CtrlY = -36 - rng.NextDouble() * 32, Vx = (rng.NextDouble() - 0.5) * 115,
                        Vy = -52 - rng.NextDouble() * 48, Size = 5.2 + rng.NextDouble() * 5.8,
                        Rot0 = rng.NextDouble() * 360, RotSpeed = (rng.NextDouble() - 0.5) * 380,
                        Life = 0.72 + rng.NextDouble() * 0.45, Shape = i % 2 == 0 ? 4 : 1,
                        HueMix = rng.NextDouble()
                    };
                }
                else if (kind == "slash")
                {
                    // The angle lies within ±0.45π (±81°) of horizontal, and the x direction is
                    // flipped at random. Slash seeds leave OffX, OffY, CtrlX and CtrlY at their
                    // defaults.
                    double ang = (rng.NextDouble() - 0.5) * Math.PI * 0.9;
                    double speed = 45 + rng.NextDouble() * 95;
                    p = new ParticleSeed {
                        SpawnU = rng.NextDouble(), Vx = Math.Cos(ang) * speed * (rng.NextDouble() > 0.5 ? 1 : -1),
                        Vy = Math.Sin(ang) * speed - 24, Size = 3.6 + rng.NextDouble() * 4.4,
                        Rot0 = rng.NextDouble() * 180, RotSpeed = (rng.NextDouble() - 0.5) * 360,
                        Life = 0.42 + rng.NextDouble() * 0.35, Shape = i % 2 == 0 ? 0 : 1,
                        HueMix = rng.NextDouble()
                    };
                }
                else
                {
                    // (rng - 0.3)*85 gives Vx from -25.5 to 59.5, skewed toward positive values.
                    p = new ParticleSeed {
                        SpawnU = (i + 0.5) / Math.Max(1, count), OffX = (rng.NextDouble() - 0.5) * 24,
                        OffY = (rng.NextDouble() - 0.5) * 24, CtrlX = (rng.NextDouble() - 0.4) * 48,
                        CtrlY = -28 - rng.NextDouble() * 28, Vx = (rng.NextDouble() - 0.3) * 85,
                        Vy = -45 - rng.NextDouble() * 45, Size = 4.6 + rng.NextDouble() * 5.2,
                        Rot0 = rng.NextDouble() * 180, RotSpeed = (rng.NextDouble() - 0.5) * 240,
                        Life = 0.85 + rng.NextDouble() * 0.55, Shape = i % 3 == 2 ? 3 : 0,
                        HueMix = rng.NextDouble()
                    };
                }
                ps.Add(p);
            }
            return ps;
        }

        /// <summary>
        /// Returns an empty list when ev is null or the key is missing or null. Entries that are
        /// not dictionaries or have empty text are skipped.
        /// </summary>
        private static List<CueSpec> ParseCueList(Dictionary<string,object> ev, string key, double evStart, double evEnd)
        {
            List<CueSpec> list = new List<CueSpec>();
            if (ev == null || !ev.ContainsKey(key) || ev[key] == null) return list;
            List<object> items = ToObjList(ev[key]);
            for (int i = 0; i < items.Count; i++)
            {
                Dictionary<string,object> c = items[i] as Dictionary<string,object>;
                if (c == null) continue;
                string text = GetString(c, "text", "");
                if (string.IsNullOrEmpty(text)) continue;
                double st = GetDouble(c, "t", evStart);
                // Start times before the event are clamped to local time 0.
                double local = Math.Max(0, st - evStart);
                // The default duration runs to the event end but is at least 0.35 s; for example,
                // evEnd 5 with st 4.8 gives 0.35.
                double cdur = GetDouble(c, "dur", Math.Max(0.35, evEnd - st));
                // intensity is read first, then energy, then "normal". "soft" gives 0.65 and
                // "burst" or "strong" give 1.45, while anything else, "normal" included, reads
                // fx_boost with a default of 1.0.
                string inten = GetString(c, "intensity", GetString(c, "energy", "normal")).ToLowerInvariant();
                double boost = 1.0;
                if (inten == "soft") boost = 0.65;
                else if (inten == "burst" || inten == "strong") boost = 1.45;
                else boost = GetDouble(c, "fx_boost", 1.0);
                // Only text, start, duration and intensity are filled here.
                list.Add(new CueSpec { Text = text, LocalStart = local, Dur = cdur, Intensity = boost });
            }
            return list;
        }

        /// <summary>
        /// WPF requires the thread that creates its objects to be a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            try
            {
                // Live mode needs exactly two arguments with "--live" first, parsed as an
                // invariant-culture integer. "--live" with any other argument count falls through
                // to RunMain.
                if (args.Length == 2 && args[0] == "--live")
                {
                    return LiveBridge.Run(int.Parse(args[1], CultureInfo.InvariantCulture));
                }
                // RunMain's return value becomes the process exit code.
                return RunMain(args, null, 0);
            }
            catch (Exception ex)
            {
                // Every failure, including a bad number after --live, is reported on stderr with a
                // [DORVOLIN_ERR] prefix and exit code 2.
                Console.Error.WriteLine("[DORVOLIN_ERR] " + ex.GetType().FullName + ": " + ex.Message);
                Console.Error.WriteLine(ex.StackTrace);
                return 2;
            }
        }
    }
}
