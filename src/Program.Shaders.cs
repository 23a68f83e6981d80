/*
 * Applies animated per-pixel effects to a raster of 4 bytes per pixel whose fourth byte is alpha,
 * each effect limited to the rectangle of bounds grown by a per-effect margin and clamped to the W
 * by H image. Effects that take a single buf edit that buffer in place. Effects that take src and
 * dst first copy the affected full-width rows of src into dst, then read only from that dst
 * snapshot and write results back into src, so src is the output and a pixel already written never
 * feeds a later read. localT is time into the effect, dur its total length, fi and fo the fade-in
 * and fade-out lengths, and resScale scales every pixel distance.
 */
using System;
using System.IO.Pipes;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Threading;

namespace GalgameDorvolin
{
    internal partial class Program
    {
        /// <summary>
        /// Darkens and thins opaque pixels wherever a streaky grain value falls under a
        /// time-dependent threshold, which gives a dry-brush dropout. Colour and alpha are scaled
        /// together, in place.
        /// </summary>
        private static void ApplyDryBrushShader(byte[] buf, int W, int H, Rect bounds, double localT, double dur, double fi, double fo, double resScale)
        {
            int top = Math.Max(0, (int)Math.Floor(bounds.Top - 16.0 * resScale));
            int bottom = Math.Min(H - 1, (int)Math.Ceiling(bounds.Bottom + 16.0 * resScale));
            int left = Math.Max(0, (int)Math.Floor(bounds.Left - 16.0 * resScale));
            int right = Math.Min(W - 1, (int)Math.Ceiling(bounds.Right + 16.0 * resScale));
            int stride = W * 4;
            double edgeWavelength = 1.15 / resScale;
            double textureWavelength = 0.055 / resScale;
            // enter runs from 0 to 1 over max(0.32, fi*1.15) seconds. For example, fi 0.5 gives a
            // span of 0.575 s, so localT 0.2875 gives 0.5. exit does the same against the
            // remaining time dur - localT.
            double enter = Clamp01(localT / Math.Max(0.32, fi * 1.15));
            double exit = Clamp01(1.0 - (dur - localT) / Math.Max(0.32, fo * 1.15));
            // The threshold is a base of 0.16 plus an enter term weighted 0.34 and an exit term
            // weighted 0.46.
            double threshold = 0.16 + 0.34 * (1.0 - EaseOutCubic(enter)) + 0.46 * EaseInCubic(exit);

            for (int y = top; y <= bottom; y++)
            {
                int row = y * stride;
                // edge depends only on y, so the grain forms horizontal streaks. Its terms keep it
                // between about 0.04 and 1.0.
                double edge = 0.52 + 0.28 * Math.Sin(y * edgeWavelength * 1.9) + 0.20 * Math.Cos(y * edgeWavelength * 4.7 + 0.8);
                for (int x = left; x <= right; x++)
                {
                    int o = row + x * 4;
                    byte a = buf[o + 3];
                    // Pixels with alpha under 22 are left untouched.
                    if (a < 22) continue;
                    double tx = x * textureWavelength;
                    double grain = edge * 0.70 + (0.5 + 0.5 * Math.Sin(tx * 2.4 + y * 0.06)) * 0.30;
                    // Only pixels whose grain is under 0.54 of the threshold change. keep then
                    // runs from 0.32 up to 1.0 as grain approaches that cutoff, so the edge of the
                    // dropout is soft.
                    if (grain < threshold * 0.54)
                    {
                        double keep = Lerp(0.32, 1.0, SmoothStep(threshold * 0.15, threshold * 0.54, grain));
                        buf[o] = (byte)Math.Round(buf[o] * keep);
                        buf[o + 1] = (byte)Math.Round(buf[o + 1] * keep);
                        buf[o + 2] = (byte)Math.Round(buf[o + 2] * keep);
                        buf[o + 3] = (byte)Math.Round(a * keep);
                    }
                }
            }
        }

        /// <summary>
        /// Sweeps a vertical lens band from left to right across the text on a repeating cycle. It
        /// displaces the channels by different amounts and adds a highlight.
        /// </summary>
        private static void ApplyGlassLensShader(byte[] src, byte[] dst, int W, int H, Rect bounds, double localT, double dur, double resScale)
        {
            // n repeats every 1.35/0.72 ≈ 1.875 s. The sweep uses n up to 1.05 and returns early
            // for the rest of each cycle. For example, localT 1.6 gives n 1.152, so src is left as
            // it was.
            double n = (localT * 0.72) % 1.35;
            if (n > 1.05) return;
            double width = 56.0 * resScale;
            // cx travels from one lens width left of bounds to one width right of it, so the lens
            // starts and ends outside the text. Columns cover cx ± 0.55 width, and the check on d
            // narrows this to ± 0.5 width.
            double cx = Lerp(bounds.Left - width, bounds.Right + width, Clamp01(n));
            int left = Math.Max(0, (int)Math.Floor(cx - width * 0.55));
            int right = Math.Min(W - 1, (int)Math.Ceiling(cx + width * 0.55));
            int top = Math.Max(0, (int)Math.Floor(bounds.Top - 16.0 * resScale));
            int bottom = Math.Min(H - 1, (int)Math.Ceiling(bounds.Bottom + 16.0 * resScale));
            // Returns when the clamped lens span is empty, for example when it lies wholly off the
            // image.
            if (right <= left || bottom <= top) return;
            int stride = W * 4;
            Buffer.BlockCopy(src, top * stride, dst, top * stride, (bottom - top + 1) * stride);
            for (int y = top; y <= bottom; y++)
            {
                int row = y * stride;
                for (int x = left; x <= right; x++)
                {
                    double d = (x - cx) / (width * 0.5);
                    if (Math.Abs(d) >= 1.0) continue;
                    // envelope is signed, so pixels left of centre sample further left and pixels
                    // right of centre sample further right. bright is 0.42 at the centre, dips,
                    // then rises toward 0.35 at the rim.
                    double envelope = Math.Sin(d * Math.PI * 0.5);
                    double bright = Math.Pow(1.0 - Math.Abs(d), 3.0) * 0.42 + Math.Pow(Math.Abs(d), 5.0) * 0.35;
                    // The three sample columns are displaced by 9, 6 and 2.5 times
                    // envelope·resScale, which separates the channels into fringes. Each column is
                    // clamped to the image.
                    int rxOffset = Math.Max(0, Math.Min(W - 1, x + (int)Math.Round(envelope * 9.0 * resScale)));
                    int gxOffset = Math.Max(0, Math.Min(W - 1, x + (int)Math.Round(envelope * 6.0 * resScale)));
                    int bxOffset = Math.Max(0, Math.Min(W - 1, x + (int)Math.Round(envelope * 2.5 * resScale)));
                    int ro = row + rxOffset * 4;
                    int go = row + gxOffset * 4;
                    int bo = row + bxOffset * 4;
                    int cur = row + x * 4;
                    // Output alpha is the largest of the three sampled alphas, so fringes widen
                    // the coverage. A zero here leaves the src pixel as copied.
                    byte alpha = Math.Max(dst[ro + 3], Math.Max(dst[go + 3], dst[bo + 3]));
                    if (alpha == 0) continue;
                    double a = alpha / 255.0;
                    // Byte 0 reads from the bo column, byte 1 from go and byte 2 from ro. Each
                    // gets the same highlight of 255·alpha·bright, capped at 255.
                    src[cur] = (byte)Math.Min(255.0, Math.Round(dst[bo] + 255.0 * a * bright));
                    src[cur + 1] = (byte)Math.Min(255.0, Math.Round(dst[go + 1] + 255.0 * a * bright));
                    src[cur + 2] = (byte)Math.Min(255.0, Math.Round(dst[ro + 2] + 255.0 * a * bright));
                    src[cur + 3] = alpha;
                }
            }
        }

        /// <summary>
        /// Expands a ring from the centre of bounds over 0.58 s. The ring pushes pixels outward and
        /// brightens the band it passes through.
        /// </summary>
        private static void ApplyShockwaveShader(byte[] src, byte[] dst, int W, int H, Rect bounds, double localT, double resScale)
        {
            double progress = localT / 0.58;
            // Outside progress 0.01 to 1 (localT under about 0.0058 s, or 0.58 s and later) the
            // method returns and src is unchanged.
            if (progress <= 0.01 || progress >= 1.0) return;
            double cx = bounds.Left + bounds.Width * 0.5;
            double cy = bounds.Top + bounds.Height * 0.5;
            // The ring's final radius is at least 160·resScale, or 65% of the bounds width if that
            // is larger. For example, bounds 400 wide at scale 1 gives 260.
            double maxR = Math.Max(160.0 * resScale, bounds.Width * 0.65);
            double radius = EaseOutCubic(progress) * maxR;
            double band = 34.0 * resScale;
            // Displacement strength falls linearly from 14·resScale to 0 as progress reaches 1.
            double strength = (1.0 - progress) * 14.0 * resScale;
            int top = Math.Max(0, (int)Math.Floor(bounds.Top - 28.0 * resScale));
            int bottom = Math.Min(H - 1, (int)Math.Ceiling(bounds.Bottom + 28.0 * resScale));
            int left = Math.Max(0, (int)Math.Floor(bounds.Left - 28.0 * resScale));
            int right = Math.Min(W - 1, (int)Math.Ceiling(bounds.Right + 28.0 * resScale));
            int stride = W * 4;
            Buffer.BlockCopy(src, top * stride, dst, top * stride, (bottom - top + 1) * stride);

            for (int y = top; y <= bottom; y++)
            {
                int row = y * stride;
                double dy = y - cy;
                for (int x = left; x <= right; x++)
                {
                    double dx = x - cx;
                    double dist = Math.Sqrt(dx * dx + dy * dy);
                    double ring = Math.Abs(dist - radius);
                    // Only pixels within band of the current radius change. dist < 1 excludes the
                    // centre pixel, where dx/dist would divide by zero.
                    if (ring >= band || dist < 1.0) continue;
                    // w is 1 on the ring and 0 at the band edge. Displacement and flash both use w
                    // squared.
                    double w = Math.Cos((ring / band) * Math.PI * 0.5);
                    double amp = w * w * strength;
                    // Sampling amp pixels closer to the centre moves content outward along the
                    // radius. Coordinates are clamped to the image.
                    int sx = Math.Max(0, Math.Min(W - 1, (int)Math.Round(x - (dx / dist) * amp)));
                    int sy = Math.Max(0, Math.Min(H - 1, (int)Math.Round(y - (dy / dist) * amp)));
                    int si = sy * stride + sx * 4;
                    int o = row + x * 4;
                    byte sa = dst[si + 3];
                    // A transparent sample clears the pixel completely, so the ring cuts gaps
                    // where it pulls in empty space.
                    if (sa == 0)
                    {
                        src[o] = 0;
                        src[o + 1] = 0;
                        src[o + 2] = 0;
                        src[o + 3] = 0;
                        continue;
                    }
                    // flash fades with distance from the ring and with progress, and is weighted
                    // by sample alpha. It is added to each colour byte and capped at 255.
                    double flash = w * w * (1.0 - progress) * 0.45 * (sa / 255.0);
                    src[o] = (byte)Math.Min(255.0, Math.Round(dst[si] + 255.0 * flash));
                    src[o + 1] = (byte)Math.Min(255.0, Math.Round(dst[si + 1] + 255.0 * flash));
                    src[o + 2] = (byte)Math.Min(255.0, Math.Round(dst[si + 2] + 255.0 * flash));
                    src[o + 3] = sa;
                }
            }
        }

        /// <summary>
        /// Adds two offset, tinted copies of the glyph alpha as misregistered layers. It also
        /// applies per-pixel grain whose pattern steps six times a second.
        /// </summary>
        private static void ApplyRisographShader(byte[] src, byte[] dst, int W, int H, Rect bounds, double localT, double resScale)
        {
            int top = Math.Max(0, (int)Math.Floor(bounds.Top - 12.0 * resScale));
            int bottom = Math.Min(H - 1, (int)Math.Ceiling(bounds.Bottom + 12.0 * resScale));
            int left = Math.Max(0, (int)Math.Floor(bounds.Left - 14.0 * resScale));
            int right = Math.Min(W - 1, (int)Math.Ceiling(bounds.Right + 14.0 * resScale));
            int stride = W * 4;
            Buffer.BlockCopy(src, top * stride, dst, top * stride, (bottom - top + 1) * stride);
            // Both offsets are at least 1. At resScale 1, Math.Round gives paperOffset 2 and
            // inkOffset 1.
            int paperOffset = Math.Max(1, (int)Math.Round(2.4 * resScale));
            int inkOffset = Math.Max(1, (int)Math.Round(1.4 * resScale));
            // phase changes once every 1/6 s, so the grain holds still between steps.
            int phase = (int)Math.Floor(localT * 6.0) * 131;

            for (int y = top; y <= bottom; y++)
            {
                int row = y * stride;
                for (int x = left; x <= right; x++)
                {
                    int o = row + x * 4;
                    // The paper sample is taken up and left of the pixel, the ink sample down and
                    // right. Both are clamped to the effect region, not to the image.
                    int paper = Math.Max(left, x - paperOffset);
                    int paperY = Math.Max(top, y - inkOffset);
                    int ink = Math.Min(right, x + paperOffset);
                    int inkY = Math.Min(bottom, y + inkOffset);
                    int paperIndex = paperY * stride + paper * 4;
                    int inkIndex = inkY * stride + ink * 4;
                    byte text = dst[o + 3];
                    byte paperA = dst[paperIndex + 3];
                    byte inkA = dst[inkIndex + 3];
                    // Pixels with almost no glyph (alpha under 8) and weak neighbours (both under
                    // 30) keep their src value.
                    if (text < 8 && paperA < 30 && inkA < 30) continue;
                    // The multiplications may overflow, and unchecked makes them wrap instead of
                    // throwing. Bits 16 to 23 give 0 to 255, so noise lies between 0.80 and 1.0
                    // and scales colour and alpha.
                    int hash = unchecked(((x * 374761393) ^ (y * 668265263) ^ phase) * 1274126177);
                    double noise = 0.80 + 0.20 * (((hash >> 16) & 0xFF) / 255.0);
                    double r = dst[o] * noise;
                    double g = dst[o + 1] * noise;
                    double b = dst[o + 2] * noise;
                    double alpha = text * noise;
                    // Layer tints are added only where alpha is under 180, weighted by 1 -
                    // text/255, so they show mainly beside strokes. For example, a transparent
                    // pixel with paperA 255 and inkA 0 gets paperMask 0.42, which adds 90.3 to
                    // alpha.
                    if (text < 180)
                    {
                        double paperMask = (paperA / 255.0) * (1.0 - text / 255.0) * 0.42;
                        double inkMask = (inkA / 255.0) * (1.0 - text / 255.0) * 0.40;
                        r += 192.0 * paperMask + 86.0 * inkMask;
                        g += 178.0 * paperMask + 62.0 * inkMask;
                        b += 32.0 * paperMask + 244.0 * inkMask;
                        alpha = Math.Min(255.0, alpha + (paperMask + inkMask) * 215.0);
                    }
                    // Results are rounded and clamped to 0..255 because the tint sums can exceed a
                    // byte.
                    src[o] = (byte)Math.Min(255, Math.Max(0, (int)Math.Round(r)));
                    src[o + 1] = (byte)Math.Min(255, Math.Max(0, (int)Math.Round(g)));
                    src[o + 2] = (byte)Math.Min(255, Math.Max(0, (int)Math.Round(b)));
                    src[o + 3] = (byte)Math.Min(255, Math.Max(0, (int)Math.Round(alpha)));
                }
            }
        }

        /// <summary>
        /// Dims every third row, splits channels horizontally, and adds a tracking line that jerks
        /// rows sideways as it scrolls down the region.
        /// </summary>
        private static void ApplyVhsTrackingShader(byte[] src, byte[] dst, int W, int H, Rect bounds, double localT, double resScale)
        {
            int top = Math.Max(0, (int)Math.Floor(bounds.Top - 12.0 * resScale));
            int bottom = Math.Min(H - 1, (int)Math.Ceiling(bounds.Bottom + 12.0 * resScale));
            int left = Math.Max(0, (int)Math.Floor(bounds.Left - 22.0 * resScale));
            int right = Math.Min(W - 1, (int)Math.Ceiling(bounds.Right + 22.0 * resScale));
            int stride = W * 4;
            Buffer.BlockCopy(src, top * stride, dst, top * stride, (bottom - top + 1) * stride);
            // The channel split is at least 2 px. At scale 1 it is round(3.6), which is 4.
            int offset = Math.Max(2, (int)Math.Round(3.6 * resScale));
            // trackingY runs from top toward bottom and wraps every 1/0.65 ≈ 1.54 s.
            double trackingY = top + ((localT * 0.65) % 1.0) * Math.Max(1.0, (bottom - top));

            for (int y = top; y <= bottom; y++)
            {
                double prox = Math.Abs(y - trackingY);
                // Rows within 7·resScale of the tracking line shift by a sine jitter of up to
                // 9·resScale, falling linearly to 0 at that distance. Other rows get no shift.
                double shift = prox < 7.0 * resScale
                    ? Math.Sin(y * 1.4 + localT * 38.0) * (1.0 - prox / (7.0 * resScale)) * 9.0 * resScale
                    : 0.0;
                // The test uses absolute y, so the dimmed rows stay fixed on the image while the
                // text moves.
                double scanDim = (y % 3 == 0) ? 0.84 : 1.0;
                int row = y * stride;
                int iShift = (int)Math.Round(shift);
                for (int x = left; x <= right; x++)
                {
                    int sx = Math.Max(0, Math.Min(W - 1, x + iShift));
                    int rx = Math.Max(0, Math.Min(W - 1, sx - offset));
                    int bx = Math.Max(0, Math.Min(W - 1, sx + offset));
                    int si = row + sx * 4;
                    int ri = row + rx * 4;
                    int bi = row + bx * 4;
                    // peak is the largest alpha among the three samples. Below 4 the output pixel
                    // is cleared.
                    int peak = Math.Max(dst[si + 3], Math.Max(dst[ri + 3], dst[bi + 3]));
                    int o = row + x * 4;
                    if (peak < 4)
                    {
                        src[o] = src[o + 1] = src[o + 2] = src[o + 3] = 0;
                        continue;
                    }
                    // Byte 0 blends the shifted pixel with the one offset to its right, and byte 2
                    // with the one offset to its left. Byte 1 is taken straight. All three are
                    // scaled by scanDim.
                    src[o] = (byte)Math.Min(255, Math.Round((dst[si] * 0.58 + dst[bi] * 0.42) * scanDim));
                    src[o + 1] = (byte)Math.Min(255, Math.Round(dst[si + 1] * scanDim));
                    src[o + 2] = (byte)Math.Min(255, Math.Round((dst[si + 2] * 0.55 + dst[ri + 2] * 0.45) * scanDim));
                    // On a dimmed row alpha becomes peak·0.9904, so scanlines barely reduce
                    // coverage.
                    src[o + 3] = (byte)Math.Min(255, Math.Round(peak * (0.94 + 0.06 * scanDim)));
                }
            }
        }

        /// <summary>
        /// Slides each row horizontally along a sine that travels with time, strongest while the
        /// clip enters and exits.
        /// </summary>
        private static void ApplySlitScanShader(byte[] src, byte[] dst, int W, int H, Rect bounds, double localT, double dur, double fi, double fo, double resScale)
        {
            int top = Math.Max(0, (int)Math.Floor(bounds.Top - 10.0 * resScale));
            int bottom = Math.Min(H - 1, (int)Math.Ceiling(bounds.Bottom + 10.0 * resScale));
            int left = Math.Max(0, (int)Math.Floor(bounds.Left - 36.0 * resScale));
            int right = Math.Min(W - 1, (int)Math.Ceiling(bounds.Right + 36.0 * resScale));
            int stride = W * 4;
            Buffer.BlockCopy(src, top * stride, dst, top * stride, (bottom - top + 1) * stride);
            // enter and exit are eased weights, and the larger one scales up to 24·resScale of
            // shift.
            double enter = 1.0 - EaseOutCubic(Clamp01(localT / Math.Max(0.45, fi * 1.4)));
            double exit = EaseInCubic(Clamp01(1.0 - (dur - localT) / Math.Max(0.42, fo * 1.3)));
            // breath is 0.24·sin², between 0 and 0.24, which adds up to about 2.04·resScale of
            // shift in mid-clip.
            double breath = 0.24 * Math.Sin(localT * 2.2) * Math.Sin(localT * 2.2);
            double maxShift = (24.0 * Math.Max(enter, exit) + 8.5 * breath) * resScale;
            // Below 0.8 px of maximum shift the method returns, so src stays as it was.
            if (maxShift < 0.8) return;
            double height = Math.Max(1.0, bottom - top);
            for (int y = top; y <= bottom; y++)
            {
                double v = (y - top) / height;
                // Over the region height the phase spans 2.6π, which is 1.3 wavelengths, and it
                // moves with localT.
                double shift = Math.Sin(v * Math.PI * 2.6 - localT * 5.2) * maxShift;
                int row = y * stride;
                for (int x = left; x <= right; x++)
                {
                    // Samples are taken at 1×, 0.55× and 1.35× the shift. Byte 0 mixes the main
                    // sample with the 1.35× sample, and bytes 1 and 2 mix it with the 0.55×
                    // sample, which leaves coloured trails.
                    int sx = Math.Max(0, Math.Min(W - 1, (int)Math.Round(x - shift)));
                    int rx = Math.Max(0, Math.Min(W - 1, (int)Math.Round(x - shift * 0.55)));
                    int bx = Math.Max(0, Math.Min(W - 1, (int)Math.Round(x - shift * 1.35)));
                    int si = row + sx * 4;
                    int ri = row + rx * 4;
                    int bi = row + bx * 4;
                    int o = row + x * 4;
                    // Trailing alphas count at 75% and 65%, so trails extend coverage more
                    // faintly. A peak below 4 clears the pixel.
                    int peak = Math.Max(dst[si + 3], Math.Max((int)(dst[ri + 3] * 0.75), (int)(dst[bi + 3] * 0.65)));
                    if (peak < 4)
                    {
                        src[o] = src[o + 1] = src[o + 2] = src[o + 3] = 0;
                        continue;
                    }
                    src[o] = (byte)Math.Min(255, Math.Round(dst[si] * 0.65 + dst[bi] * 0.35));
                    src[o + 1] = (byte)Math.Min(255, Math.Round(dst[si + 1] * 0.72 + dst[ri + 1] * 0.28));
                    src[o + 2] = (byte)Math.Min(255, Math.Round(dst[si + 2] * 0.62 + dst[ri + 2] * 0.38));
                    src[o + 3] = (byte)Math.Min(255, peak);
                }
            }
        }

        /// <summary>
        /// Sweeps a soft glowing band rightward across the text and adds light to opaque pixels in
        /// place. Alpha is not changed.
        /// </summary>
        private static void ApplyFilmBurnShader(byte[] buf, int W, int H, Rect bounds, double localT, double dur, double resScale)
        {
            int top = Math.Max(0, (int)Math.Floor(bounds.Top - 10.0 * resScale));
            int bottom = Math.Min(H - 1, (int)Math.Ceiling(bounds.Bottom + 10.0 * resScale));
            int left = Math.Max(0, (int)Math.Floor(bounds.Left - 14.0 * resScale));
            int right = Math.Min(W - 1, (int)Math.Ceiling(bounds.Right + 14.0 * resScale));
            int stride = W * 4;
            double width = Math.Max(1.0, right - left);
            double height = Math.Max(1.0, bottom - top);
            // The position fraction cycles through 0 to 1.15 every 1.15/0.42 ≈ 2.74 s, starting at
            // 0.18 when localT is 0. Fractions above 1 put the centre past the right edge, which
            // leaves a gap between passes.
            double cx = left + ((localT * 0.42 + 0.18) % 1.15) * width;
            double lineWidth = width * 0.34;

            for (int y = top; y <= bottom; y++)
            {
                int row = y * stride;
                double yn = (y - top) / height;
                for (int x = left; x <= right; x++)
                {
                    int o = row + x * 4;
                    byte a = buf[o + 3];
                    // Pixels with alpha under 32 are unchanged.
                    if (a < 32) continue;
                    double ta = a / 255.0;
                    double xx = x - cx;
                    // jitter bends the band by up to 18·resScale px, varying with row position and
                    // time.
                    double jitter = Math.Sin(yn * 4.5 + localT * 3.0) * 18.0 * resScale;
                    double d = Math.Abs(xx + jitter) / Math.Max(1.0, lineWidth);
                    if (d >= 1.0) continue;
                    // At the band centre line is 0.74, so bytes 0, 1 and 2 gain 52.6, 124.3 and
                    // 188.7 times the alpha fraction. Byte 0 uses line squared, so it falls off
                    // fastest.
                    double line = Math.Pow(1.0 - d, 2.1) * 0.74;
                    double r = 96.0 * line * line * ta;
                    double g = 168.0 * line * ta;
                    double b = 255.0 * line * ta;
                    buf[o] = (byte)Math.Min(255, (int)Math.Round(buf[o] + r));
                    buf[o + 1] = (byte)Math.Min(255, (int)Math.Round(buf[o + 1] + g));
                    buf[o + 2] = (byte)Math.Min(255, (int)Math.Round(buf[o + 2] + b));
                }
            }
        }

        /// <summary>
        /// Blends every pixel with a hashed nearby neighbour. A moving sheen band widens the
        /// scatter, strengthens the mix and adds near-white.
        /// </summary>
        private static void ApplyFrostedGlassShader(byte[] src, byte[] dst, int W, int H, Rect bounds, double localT, double resScale)
        {
            int top = Math.Max(0, (int)Math.Floor(bounds.Top - 10.0 * resScale));
            int bottom = Math.Min(H - 1, (int)Math.Ceiling(bounds.Bottom + 10.0 * resScale));
            int left = Math.Max(0, (int)Math.Floor(bounds.Left - 10.0 * resScale));
            int right = Math.Min(W - 1, (int)Math.Ceiling(bounds.Right + 10.0 * resScale));
            int stride = W * 4;
            Buffer.BlockCopy(src, top * stride, dst, top * stride, (bottom - top + 1) * stride);
            // sheen runs from -0.15 to 1.15 of the region width and repeats every 1.3/0.55 ≈ 2.36
            // s, so the band enters and leaves outside the region.
            double sheen = (localT * 0.55) % 1.3 - 0.15;
            double spanX = Math.Max(1.0, right - left);

            for (int y = top; y <= bottom; y++)
            {
                int row = y * stride;
                for (int x = left; x <= right; x++)
                {
                    int o = row + x * 4;
                    double u = (x - left) / spanX;
                    // band is a Gaussian with scale 0.22. It is 1 at the sheen centre and about
                    // 0.37 at 0.22 away.
                    double band = Math.Exp(-Math.Pow((u - sheen) / 0.22, 2.0));
                    double radius = (0.45 + 1.15 * band) * resScale;
                    // The hash is fixed per pixel. Its low 4 bits set ox and the next 4 set oy,
                    // each mapped to -radius..+radius. The scatter is therefore static, but larger
                    // inside the band: radius runs from 0.45 to 1.6 times resScale.
                    int hash = unchecked(x * 73856093 ^ y * 19349663) & 255;
                    int ox = (int)Math.Round((((hash & 15) / 15.0) - 0.5) * 2.0 * radius);
                    int oy = (int)Math.Round((((hash >> 4 & 15) / 15.0) - 0.5) * 2.0 * radius);
                    int nx = Math.Max(0, Math.Min(W - 1, x + ox));
                    int ny = Math.Max(0, Math.Min(H - 1, y + oy));
                    int ni = ny * stride + nx * 4;
                    byte srcA = dst[ni + 3];
                    // If the neighbour is nearly transparent, the pixel keeps its src value.
                    if (srcA < 4) continue;
                    double mix = 0.32 + 0.46 * band;
                    double whiteMask = band * 0.30 * (srcA / 255.0);
                    src[o] = (byte)Math.Min(255, (int)Math.Round(Lerp(dst[o], dst[ni], mix) + 255.0 * whiteMask));
                    src[o + 1] = (byte)Math.Min(255, (int)Math.Round(Lerp(dst[o + 1], dst[ni + 1], mix) + 252.0 * whiteMask));
                    src[o + 2] = (byte)Math.Min(255, (int)Math.Round(Lerp(dst[o + 2], dst[ni + 2], mix) + 240.0 * whiteMask));
                    // Alpha never drops below the pixel's own snapshot alpha.
                    src[o + 3] = (byte)Math.Max(dst[o + 3], Math.Round(srcA * (0.92 + 0.08 * band)));
                }
            }
        }

        /// <summary>
        /// Smears opaque pixels downward by a per-column length, mainly during fade-out. A slight
        /// sag also appears once 0.55 s has passed.
        /// </summary>
        private static void ApplyMeltingDripShader(byte[] src, byte[] dst, int W, int H, Rect bounds, double localT, double dur, double fo, double resScale)
        {
            double fadeOut = Clamp01(1.0 - (dur - localT) / Math.Max(0.42, fo * 1.45));
            // hold rises from 0 at localT 0.55 toward at most 0.18. Dividing by max(1, dur) makes
            // the rise slower for longer clips.
            double hold = Clamp01((localT - 0.55) / Math.Max(1.0, dur)) * 0.18;
            double amount = Math.Max(hold, EaseInCubic(fadeOut));
            // Returns while amount is under 0.02, for example before 0.55 s when no fade-out has
            // started.
            if (amount < 0.02) return;
            int top = Math.Max(0, (int)Math.Floor(bounds.Top - 8.0 * resScale));
            // The region reaches 54·resScale below bounds, which makes room for the longest drip
            // of 52·resScale.
            int bottom = Math.Min(H - 1, (int)Math.Ceiling(bounds.Bottom + 54.0 * resScale));
            int left = Math.Max(0, (int)Math.Floor(bounds.Left - 12.0 * resScale));
            int right = Math.Min(W - 1, (int)Math.Ceiling(bounds.Right + 12.0 * resScale));
            int stride = W * 4;
            Buffer.BlockCopy(src, top * stride, dst, top * stride, (bottom - top + 1) * stride);
            for (int x = left; x <= right; x++)
            {
                // wave ranges from about -0.30 to 1.0 across columns. Where it is not positive,
                // drip rounds below 1 and the column is skipped.
                double wave = 0.35 + 0.40 * Math.Sin(x * 0.16 / resScale) + 0.25 * Math.Cos(x * 0.37 / resScale + 1.2);
                // For example, amount 0.5, wave 1 and scale 1 give a drip of 26 px.
                int drip = (int)Math.Round(amount * wave * 52.0 * resScale);
                if (drip < 1) continue;
                for (int y = bottom; y >= top; y--)
                {
                    int sy = y - drip;
                    int o = y * stride + x * 4;
                    if (sy < top || sy > bottom) continue;
                    int si = sy * stride + x * 4;
                    // Reads come from the dst snapshot, so the row order cannot feed a drip into
                    // itself. A pixel is overwritten only by a more opaque one above it, so glyphs
                    // stretch into transparent space without being erased.
                    if (dst[si + 3] <= dst[o + 3]) continue;
                    // fade is 0.92 while there is no fade-out, then darkens linearly to 0.65 at
                    // full fade-out. It is applied to all four bytes.
                    double fade = fadeOut <= 0.02 ? 0.92 : 1.0 - 0.35 * fadeOut;
                    src[o] = (byte)Math.Round(dst[si] * fade);
                    src[o + 1] = (byte)Math.Round(dst[si + 1] * fade);
                    src[o + 2] = (byte)Math.Round(dst[si + 2] * fade);
                    src[o + 3] = (byte)Math.Round(dst[si + 3] * fade);
                }
            }
        }

        /// <summary>
        /// Spreads crack lines from left to right over strongly opaque pixels and tints them toward
        /// pale values, in place.
        /// </summary>
        private static void ApplyFrostFreezeShader(byte[] buf, int W, int H, Rect bounds, double localT, double dur, double fi, double resScale)
        {
            int top = Math.Max(0, (int)Math.Floor(bounds.Top - 10.0 * resScale));
            int bottom = Math.Min(H - 1, (int)Math.Ceiling(bounds.Bottom + 10.0 * resScale));
            int left = Math.Max(0, (int)Math.Floor(bounds.Left - 10.0 * resScale));
            int right = Math.Min(W - 1, (int)Math.Ceiling(bounds.Right + 10.0 * resScale));
            int stride = W * 4;
            // The freeze front takes max(0.75, min(1.6, dur*0.55)) seconds. For example, dur 2
            // gives 1.1 s and dur 5 gives 1.6 s.
            double freeze = EaseOutCubic(Clamp01(localT / Math.Max(0.75, Math.Min(1.6, dur * 0.55))));
            double cell = 0.24 / resScale;

            for (int y = top; y <= bottom; y++)
            {
                int row = y * stride;
                for (int x = left; x <= right; x++)
                {
                    int o = row + x * 4;
                    byte a = buf[o + 3];
                    // Only pixels with alpha of 120 or more are affected.
                    if (a < 120) continue;
                    double hh = a / 255.0;
                    double fx = x * cell;
                    double fy = y * cell;
                    // crack lies in 0..1, the product of two oriented waves in scaled coordinates.
                    // Only values above 0.58 frost.
                    double crack = Math.Abs(Math.Sin(fx * 1.4 + fy * 1.2) * Math.Cos(fx * 1.1 - fy * 1.7));
                    double edge = (x - left) / Math.Max(1.0, right - left);
                    // edge runs from 0 at the left of the region to 1 at the right. A pixel frosts
                    // once edge is within freeze + crack·0.16, so strong crack points run slightly
                    // ahead of the front.
                    if (edge > freeze + crack * 0.16 || crack <= 0.58) continue;
                    double amount = SmoothStep(0.58, 0.92, crack) * 0.68;
                    // The targets are 255, 246 and 224 scaled by the alpha fraction hh, blended in
                    // by up to 0.68. Alpha is unchanged.
                    buf[o] = (byte)Math.Min(255.0, Math.Round(Lerp(buf[o], 255.0 * hh, amount)));
                    buf[o + 1] = (byte)Math.Min(255.0, Math.Round(Lerp(buf[o + 1], 246.0 * hh, amount)));
                    buf[o + 2] = (byte)Math.Min(255.0, Math.Round(Lerp(buf[o + 2], 224.0 * hh, amount)));
                }
            }
        }

        /// <summary>
        /// Wobbles rows sideways by a pixel or so and brightens the text with moving interference
        /// lines.
        /// </summary>
        private static void ApplyCausticLightShader(byte[] src, byte[] dst, int W, int H, Rect bounds, double localT, double resScale)
        {
            int top = Math.Max(0, (int)Math.Floor(bounds.Top - 16.0 * resScale));
            int bottom = Math.Min(H - 1, (int)Math.Ceiling(bounds.Bottom + 16.0 * resScale));
            int left = Math.Max(0, (int)Math.Floor(bounds.Left - 16.0 * resScale));
            int right = Math.Min(W - 1, (int)Math.Ceiling(bounds.Right + 16.0 * resScale));
            int stride = W * 4;
            Buffer.BlockCopy(src, top * stride, dst, top * stride, (bottom - top + 1) * stride);
            double wave = 0.085 / resScale;

            for (int y = top; y <= bottom; y++)
            {
                int row = y * stride;
                // ripple is an integer offset per row. At resScale 1, 0.85·sin rounds to -1, 0 or
                // 1.
                int ripple = (int)Math.Round(Math.Sin(y * wave * 1.4 + localT * 3.8) * 0.85 * resScale);
                for (int x = left; x <= right; x++)
                {
                    int sx = Math.Max(0, Math.Min(W - 1, x + ripple));
                    int srcIdx = y * stride + sx * 4;
                    int o = row + x * 4;
                    byte a = dst[srcIdx + 3];
                    // A transparent sample gives a cleared output pixel.
                    if (a == 0)
                    {
                        src[o] = src[o + 1] = src[o + 2] = src[o + 3] = 0;
                        continue;
                    }
                    double ta = a / 255.0;
                    double px = x * wave;
                    double py = y * wave;
                    // caustic lies in 0..2. mask is nonzero only below 1/0.85 ≈ 1.18 and reaches
                    // 0.65 where the two waves cancel, so the highlights form thin lines.
                    double caustic = Math.Abs(Math.Sin(px * 1.3 + py * 0.9 + localT * 2.4) + Math.Cos(px * 0.8 - py * 1.5 - localT * 1.9));
                    double mask = Math.Pow(Math.Max(0.0, 1.0 - caustic * 0.85), 3.0) * 0.65;
                    src[o] = (byte)Math.Min(255.0, Math.Round(dst[srcIdx] + 255.0 * ta * mask));
                    src[o + 1] = (byte)Math.Min(255.0, Math.Round(dst[srcIdx + 1] + 248.0 * ta * mask));
                    src[o + 2] = (byte)Math.Min(255.0, Math.Round(dst[srcIdx + 2] + 198.0 * ta * mask));
                    // Alpha is copied from the shifted sample.
                    src[o + 3] = a;
                }
            }
        }

        /// <summary>
        /// Shifts each row sideways on a sine that moves with time, more strongly toward the top of
        /// the text.
        /// </summary>
        private static void ApplyHeatMirageShader(byte[] src, byte[] dst, int W, int H, Rect bounds, double localT, double resScale)
        {
            int top = Math.Max(0, (int)Math.Floor(bounds.Top - 16.0 * resScale));
            int bottom = Math.Min(H - 1, (int)Math.Ceiling(bounds.Bottom + 16.0 * resScale));
            int left = Math.Max(0, (int)Math.Floor(bounds.Left - 20.0 * resScale));
            int right = Math.Min(W - 1, (int)Math.Ceiling(bounds.Right + 20.0 * resScale));
            int stride = W * 4;
            Buffer.BlockCopy(src, top * stride, dst, top * stride, (bottom - top + 1) * stride);
            double height = Math.Max(1.0, bounds.Height);
            double wavelength = 0.16 / resScale;
            for (int y = top; y <= bottom; y++)
            {
                // n is 1 at and above bounds.Top and 0 at and below bounds.Bottom. Amplitude is
                // therefore 4.4·resScale at the top and 1.2·resScale at the bottom.
                double n = 1.0 - Clamp01((y - bounds.Top) / height);
                double amp = (1.2 + 3.2 * n) * resScale;
                double shift = amp * Math.Sin(y * wavelength + localT * 12.5);
                int row = y * stride;
                for (int x = left; x <= right; x++)
                {
                    // Every pixel in the region, transparent ones included, is replaced by its
                    // shifted sample. The sample column is clamped to the image.
                    int sx = Math.Max(0, Math.Min(W - 1, x + (int)Math.Round(shift)));
                    int srcIdx = y * stride + sx * 4;
                    int o = row + x * 4;
                    src[o] = dst[srcIdx];
                    src[o + 1] = dst[srcIdx + 1];
                    src[o + 2] = dst[srcIdx + 2];
                    src[o + 3] = dst[srcIdx + 3];
                }
            }
        }

        /// <summary>
        /// Overlays a dot screen on the lower part of bright opaque text, in place, with dots
        /// growing toward the bottom.
        /// </summary>
        private static void ApplyHalftoneMangaShader(byte[] buf, int W, int H, Rect bounds, double resScale)
        {
            // This effect has no margin, only bounds clamped to the image.
            int top = Math.Max(0, (int)Math.Floor(bounds.Top));
            int bottom = Math.Min(H - 1, (int)Math.Ceiling(bounds.Bottom));
            int left = Math.Max(0, (int)Math.Floor(bounds.Left));
            int right = Math.Min(W - 1, (int)Math.Ceiling(bounds.Right));
            int stride = W * 4;
            // Dot spacing is never below 4 px.
            double spacing = Math.Max(4.0, 5.5 * resScale);
            double height = Math.Max(1.0, bounds.Height);
            for (int y = top; y <= bottom; y++)
            {
                double n = (y - bounds.Top) / height;
                // Rows in the top 38% of bounds are left untouched.
                if (n < 0.38) continue;
                int row = y * stride;
                // The dot radius reaches up to 0.42·spacing near 96% of the height. maxR holds the
                // squared radius for the distance test.
                double amount = spacing * 0.42 * SmoothStep(0.38, 0.96, n);
                double maxR = amount * amount;
                for (int x = left; x <= right; x++)
                {
                    int o = row + x * 4;
                    byte a = buf[o + 3];
                    // Only pixels with alpha of 180 or more and an integer-averaged colour of 95
                    // or more get dots.
                    if (a < 180) continue;
                    int luma = (buf[o] + buf[o + 1] + buf[o + 2]) / 3;
                    if (luma < 95) continue;
                    // Mixing the coordinates shears the grid. x + y*0.5 is never negative here, so
                    // dx's remainder stays non-negative. y - x*0.5 can be negative, and the C# %
                    // operator keeps the sign, so dy is folded into 0..spacing before it is
                    // centred.
                    double dx = ((x + y * 0.5) % spacing) - spacing * 0.5;
                    double dy = ((y - x * 0.5) % spacing);
                    if (dy < 0.0) dy += spacing;
                    dy -= spacing * 0.5;
                    if (dx * dx + dy * dy >= maxR) continue;
                    // Inside a dot, bytes 0, 1 and 2 are scaled by 0.68, 0.62 and 0.92. Alpha
                    // stays the same.
                    buf[o] = (byte)Math.Round(buf[o] * 0.68);
                    buf[o + 1] = (byte)Math.Round(buf[o + 1] * 0.62);
                    buf[o + 2] = (byte)Math.Round(Math.Min(255.0, buf[o + 2] * 0.92));
                }
            }
        }
    }
}
