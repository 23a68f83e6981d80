/*
 * Lays out a line of text glyph by glyph for WPF effects, either as a horizontal row or a vertical
 * column. CompileTextLine splits the text into text elements, sets each element's box, builds
 * frozen outline geometry and its perimeter, and can fill random stroke samples taken from a small
 * raster of each glyph. BindCuesToLine then maps timed cues onto runs of glyphs and writes each
 * cue's screen bounds back onto the cue. The remaining helpers read values out of deserialized
 * dictionaries, build frozen star, petal and feather shapes, and draw a jittered lightning stroke
 * onto a glow layer and a core layer.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace GalgameDorvolin
{
    internal partial class Program
    {
        /// <summary>
        /// Returns the laid-out width of the whole string, counting trailing whitespace.
        /// CompileTextLine takes the difference between successive prefix widths as each element's
        /// advance, so kerning against the previous character is included.
        /// </summary>
        private static double MeasurePrefixWidth(string s, Typeface tf, double fontSize)
        {
            if (string.IsNullOrEmpty(s)) return 0.0;
            FormattedText ft = new FormattedText(s, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, tf, fontSize, Brushes.White);
            return ft.WidthIncludingTrailingWhitespace;
        }

        /// <summary>
        /// Flattens the geometry to straight segments at an absolute tolerance of 0.45 and sums
        /// their Euclidean lengths over every figure, including inner contours such as glyph holes.
        /// For example, a closed 10×10 square gives 40. Null or empty geometry gives 0.
        /// </summary>
        private static double ComputeGeometryPerimeter(Geometry g)
        {
            if (g == null || g.IsEmpty()) return 0.0;
            PathGeometry pg = g.GetFlattenedPathGeometry(0.45, ToleranceType.Absolute);
            double total = 0.0;
            foreach (PathFigure fig in pg.Figures)
            {
                Point cur = fig.StartPoint;
                foreach (PathSegment seg in fig.Segments)
                {
                    // Flattening yields line segments, so only polyline and single-line segments
                    // are measured; any other segment type adds nothing and leaves the current
                    // point unchanged.
                    PolyLineSegment pl = seg as PolyLineSegment;
                    if (pl != null)
                    {
                        foreach (Point p in pl.Points)
                        {
                            double dx = p.X - cur.X;
                            double dy = p.Y - cur.Y;
                            total += Math.Sqrt(dx * dx + dy * dy);
                            cur = p;
                        }
                        continue;
                    }
                    LineSegment ln = seg as LineSegment;
                    if (ln != null)
                    {
                        double dx = ln.Point.X - cur.X;
                        double dy = ln.Point.Y - cur.Y;
                        total += Math.Sqrt(dx * dx + dy * dy);
                        cur = ln.Point;
                    }
                }
                // Closed figures get an extra edge from the last point back to the start; a closed
                // figure running from (0,0) to (3,4) adds 5 more on the way back.
                if (fig.IsClosed)
                {
                    double dx = fig.StartPoint.X - cur.X;
                    double dy = fig.StartPoint.Y - cur.Y;
                    total += Math.Sqrt(dx * dx + dy * dy);
                }
            }
            return total;
        }

        /// <summary>
        /// Rasterizes the glyph into a small bitmap and keeps grid pixels with alpha above 90 as
        /// candidate points in layout coordinates. It shuffles them and appends up to maxSamples
        /// StrokeSample entries, each with a random curved entry path and exit velocity scaled by
        /// resScale. Samples are appended to gi.StrokeSamples, which is never cleared here; an
        /// early return adds nothing.
        /// </summary>
        private static void SampleGlyphStrokePixels(GlyphInfo gi, Random rng, int maxSamples, double resScale, bool isPetalStyle)
        {
            if (gi.Geom == null || gi.Geom.IsEmpty()) return;
            Rect b = gi.Geom.Bounds;
            if (b.Width < 1 || b.Height < 1) return;

            // The bitmap is the glyph bounds plus a 2 px margin on each side, clamped to 8..96 px;
            // a larger glyph is scaled down to fit, and the mapping below undoes the +2 shift and
            // the scale.
            int tw = Math.Max(8, Math.Min(96, (int)Math.Ceiling(b.Width) + 4));
            int th = Math.Max(8, Math.Min(96, (int)Math.Ceiling(b.Height) + 4));
            // The scale is at most 1, so glyphs are only shrunk. For example, a width of 150 gives
            // tw = 96 and sx = 92/150 ≈ 0.61, and a width of 20 gives tw = 24 and sx = 1. A width
            // of 2 is padded to the 8 px minimum and still has sx = 1.
            double sx = Math.Min(1.0, (tw - 4) / b.Width), sy = Math.Min(1.0, (th - 4) / b.Height);
            // At 96 DPI one bitmap pixel equals one layout unit before scaling. Pbgra32 stores 4
            // bytes per pixel with alpha as the fourth byte, which the loop below reads.
            RenderTargetBitmap bmp = new RenderTargetBitmap(tw, th, 96.0, 96.0, PixelFormats.Pbgra32);
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                // Scales the geometry, then shifts it so the bounds' top-left corner lands at
                // (2,2) in the bitmap.
                dc.PushTransform(new MatrixTransform(sx, 0, 0, sy, -b.X * sx + 2, -b.Y * sy + 2));
                dc.DrawGeometry(Brushes.White, null, gi.Geom);
                dc.Pop();
            }
            bmp.Render(dv);
            byte[] pixels = new byte[tw * th * 4];
            bmp.CopyPixels(pixels, tw * 4, 0);

            List<Point> cand = new List<Point>();
            // 提高笔画像素采样率，使飞散细胞小色块在笔画内部均匀铺满
            int step = Math.Max(1, (int)Math.Round(Math.Sqrt(tw * th / 260.0)));
            for (int y = 0; y < th; y += step)
            {
                int row = y * tw * 4;
                for (int x = 0; x < tw; x += step)
                {
                    byte a = pixels[row + x * 4 + 3];
                    // Alpha above 90 drops faint antialiased edge pixels. The point is mapped back
                    // with (x − 2)/sx + b.X, which inverts the transform used for drawing.
                    if (a > 90)
                        cand.Add(new Point(b.X + (x - 2) / sx, b.Y + (y - 2) / sy));
                }
            }
            if (cand.Count == 0) return;

            // This Fisher–Yates shuffle driven by the caller's Random makes the first maxSamples
            // candidates a uniform random subset. The same Random state gives the same subset.
            for (int i = cand.Count - 1; i > 0; i--)
            {
                int j = rng.Next(i + 1);
                Point t = cand[i]; cand[i] = cand[j]; cand[j] = t;
            }

            int total = Math.Min(maxSamples, cand.Count);
            for (int ki = 0; ki < total; ki++)
            {
                Point src = cand[ki];
                // The entry angle spans [−1.35π, 0.05π), so with WPF's downward y most entry
                // points start above the target point. Their distance from it is 85–230 units
                // times resScale.
                double inAng = (rng.NextDouble() - 0.5) * Math.PI * 1.4 - Math.PI * 0.65;
                double inLen = (85.0 + rng.NextDouble() * 145.0) * resScale;
                double inX = src.X + Math.Cos(inAng) * inLen;
                double inY = src.Y + Math.Sin(inAng) * inLen;

                // The entry curve's control point sits at the midpoint, shifted up to ±45 sideways
                // and raised 30–85 upward (y decreases), so the path arcs over.
                double inCx = (inX + src.X) * 0.5 + (rng.NextDouble() - 0.5) * 90.0 * resScale;
                double inCy = (inY + src.Y) * 0.5 - (30.0 + rng.NextDouble() * 55.0) * resScale;

                // The exit velocity always points right (65–200) and up: vy runs from about −103
                // to −8, each times resScale.
                double outVx = (65.0 + rng.NextDouble() * 135.0) * resScale;
                double outVy = (-65.0 + (rng.NextDouble() - 0.4) * 95.0) * resScale;

                // Shape follows the sample index and not the RNG. In petal style every fourth
                // sample gets 0 and the rest get 2; otherwise every third sample gets 1 and the
                // rest get 0. Delay is 0–0.3.
                gi.StrokeSamples.Add(new StrokeSample
                {
                    Tx = src.X,
                    Ty = src.Y,
                    InX = inX,
                    InY = inY,
                    InCtrlX = inCx,
                    InCtrlY = inCy,
                    OutVx = outVx,
                    OutVy = outVy,
                    OutCtrlX = outVx * 0.45 + (rng.NextDouble() - 0.5) * 45.0 * resScale,
                    OutCtrlY = outVy * 0.55 - 35.0 * resScale,
                    Size = (3.6 + rng.NextDouble() * 4.4) * resScale,
                    Rot0 = rng.NextDouble() * 360.0,
                    RotSpeed = (rng.NextDouble() - 0.5) * 420.0,
                    HueMix = rng.NextDouble(),
                    Shape = isPetalStyle ? (ki % 4 == 0 ? 0 : 2) : (ki % 3 == 0 ? 1 : 0),
                    Delay = rng.NextDouble() * 0.3
                });
            }
        }

        /// <summary>
        /// Compares a whole text element with a fixed set of dashes, ellipsis, corner brackets,
        /// parentheses and wave dashes. A glyph for which this returns true is rotated 90° about
        /// its centre in vertical layout.
        /// </summary>
        private static bool ShouldRotateVert(string ch)
        {
            return ch == "ー" || ch == "—" || ch == "―" || ch == "─" || ch == "…" ||
                   ch == "「" || ch == "」" || ch == "『" || ch == "』" || ch == "（" || ch == "）" ||
                   ch == "(" || ch == ")" || ch == "〜" || ch == "～";
        }

        /// <summary>
        /// Joins the CharText of the non-space glyphs into one source string and keeps their glyph
        /// indices. Each cue's text, with whitespace elements removed, is searched for ordinally,
        /// and every glyph whose start offset falls inside the match is stamped with that cue's
        /// timing. Cues are processed in list order, and a later cue overwrites the fields of
        /// glyphs it shares with an earlier one.
        /// </summary>
        private static void BindCuesToLine(CompiledLine line, string rawText, List<CueSpec> cues)
        {
            // When it returns early, no glyph or cue is modified, so HasBounds stays as it was on
            // every cue.
            if (line == null || cues == null || cues.Count == 0 || line.Glyphs.Count == 0) return;

            List<int> visibleGlyphs = new List<int>();
            StringBuilder sourceBuilder = new StringBuilder();
            for (int i = 0; i < line.Glyphs.Count; i++)
            {
                // Both sides drop whitespace, so a cue still matches when its spacing differs from
                // the line's spacing.
                if (!line.Glyphs[i].IsSpace)
                {
                    visibleGlyphs.Add(i);
                    sourceBuilder.Append(line.Glyphs[i].CharText);
                }
            }
            string source = sourceBuilder.ToString();
            int searchFrom = 0;

            for (int ci = 0; ci < cues.Count; ci++)
            {
                CueSpec cue = cues[ci];
                if (string.IsNullOrEmpty(cue.Text)) continue;

                StringBuilder cueBuilder = new StringBuilder();
                TextElementEnumerator te = StringInfo.GetTextElementEnumerator(cue.Text);
                while (te.MoveNext())
                {
                    string el = te.GetTextElement();
                    if (!string.IsNullOrWhiteSpace(el)) cueBuilder.Append(el);
                }
                string needle = cueBuilder.ToString();
                if (string.IsNullOrEmpty(needle)) continue;

                // Searching from the end of the previous match binds repeated phrases to
                // successive occurrences: with source "ABAB" and two "AB" cues, the matches are at
                // 0 and then 2. If nothing is found after that point, the search restarts from the
                // beginning, which covers a cue that occurs earlier in the text.
                int pos = source.IndexOf(needle, searchFrom, StringComparison.Ordinal);
                if (pos < 0) pos = source.IndexOf(needle, StringComparison.Ordinal);
                if (pos < 0) continue;

                List<int> selected = new List<int>();
                int offset = 0;
                int endPos = pos + needle.Length;
                // offset is the start of each glyph within the source string. A glyph is selected
                // when that start lies in [pos, endPos).
                for (int vi = 0; vi < visibleGlyphs.Count; vi++)
                {
                    int glyphIdx = visibleGlyphs[vi];
                    int len = line.Glyphs[glyphIdx].CharText.Length;
                    if (offset >= pos && offset < endPos) selected.Add(glyphIdx);
                    offset += len;
                }
                searchFrom = endPos;

                int nSel = selected.Count;
                if (nSel == 0) continue;

                // Durations below 0.22 are raised to 0.22, and an intensity of 0.05 or less is
                // treated as 1.0.
                double cueDur = Math.Max(0.22, cue.Dur);
                double intensity = cue.Intensity <= 0.05 ? 1.0 : cue.Intensity;

                double stagger;
                // Stagger is the delay added per glyph, and stronger cues get shorter delays. For
                // example, with cueDur 1.0, five glyphs and intensity 1, the formula gives 0.34/5
                // = 0.068, which is capped at 0.042, so the last glyph starts 0.168 in.
                if (intensity >= 1.25) stagger = Math.Min(0.022, cueDur * 0.20 / nSel);
                else if (intensity <= 0.75) stagger = Math.Min(0.068, cueDur * 0.45 / nSel);
                else stagger = Math.Min(0.042, cueDur * 0.34 / nSel);

                // The ±1e9 sentinels are always replaced, because nSel is at least 1 at this
                // point.
                double miX = 1e9, maxX = -1e9, cySum = 0.0;
                for (int si = 0; si < nSel; si++)
                {
                    GlyphInfo gInfo = line.Glyphs[selected[si]];
                    gInfo.HasCue = true;
                    gInfo.CueIndex = ci;
                    gInfo.CueStart = cue.LocalStart;
                    gInfo.CueDur = cueDur;
                    gInfo.CueCharLocalDelay = si * stagger;
                    // CueCharU runs from 0 on the first selected glyph to 1 on the last; a single
                    // glyph gets 0.
                    gInfo.CueCharU = nSel > 1 ? (double)si / (nSel - 1) : 0.0;
                    gInfo.CueIntensity = intensity;

                    if (gInfo.X < miX) miX = gInfo.X;
                    if (gInfo.X + gInfo.W > maxX) maxX = gInfo.X + gInfo.W;
                    cySum += gInfo.Cy;
                }

                // The cue's horizontal span covers its glyphs' boxes, and CenterY is the mean of
                // their vertical centres.
                cue.StartX = miX;
                cue.EndX = maxX;
                cue.CenterX = (miX + maxX) * 0.5;
                cue.CenterY = cySum / nSel;
                cue.HasBounds = true;
            }
        }

        /// <summary>
        /// Returns null for empty text. Vertical mode stacks elements with a fixed advance from the
        /// anchor. Horizontal mode measures advances first, adds gaps around the keyword, then
        /// places glyphs according to alignMode. Every non-space glyph gets frozen geometry and its
        /// perimeter, plus stroke samples when requested (28 per glyph when vertical, 32 when
        /// horizontal), and cues are bound last.
        /// </summary>
        private static CompiledLine CompileTextLine(string text, string fontName, double fontSize, FontWeight weight,
            bool isVertical, string alignMode, double anchorX, double anchorY, double extraTracking,
            string highlightWord, bool needStrokeSamples, Random sampleRng, double resScale, bool isPetalStyle,
            List<CueSpec> cues, bool allowKeywordScale = true)
        {
            if (string.IsNullOrEmpty(text)) return null;
            Typeface tf = new Typeface(ResolveFontFamily(fontName), FontStyles.Normal, weight, FontStretches.Normal);
            FormattedText ft = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, tf, fontSize, Brushes.White);
            // The height of the whole line, measured once, serves as the base glyph height in both
            // modes.
            double metricLineHeight = ft.Height;

            // Splitting by text element keeps surrogate pairs and combining sequences together as
            // one glyph.
            List<string> chars = new List<string>();
            TextElementEnumerator te = StringInfo.GetTextElementEnumerator(text);
            while (te.MoveNext())
            {
                chars.Add(te.GetTextElement());
            }

            bool[] keywordFlags = new bool[chars.Count];
            // Only the first ordinal occurrence of highlightWord is used. Elements whose start
            // offset falls inside it are flagged, so in "ABCD" with "BC", elements 1 and 2 are
            // flagged.
            if (allowKeywordScale && !string.IsNullOrEmpty(highlightWord))
            {
                int kwPos = text.IndexOf(highlightWord, StringComparison.Ordinal);
                if (kwPos >= 0)
                {
                    int offset = 0;
                    for (int ci = 0; ci < chars.Count; ci++)
                    {
                        if (offset >= kwPos && offset < kwPos + highlightWord.Length) keywordFlags[ci] = true;
                        offset += chars[ci].Length;
                    }
                }
            }

            // Only non-whitespace elements count here. NormU is (running index + 0.5)/charCount,
            // so four glyphs get 0.125, 0.375, 0.625 and 0.875, and a single glyph gets 0.5.
            int charCount = 0;
            for (int i = 0; i < chars.Count; i++)
            {
                if (!string.IsNullOrWhiteSpace(chars[i])) charCount++;
            }

            CompiledLine cline = new CompiledLine { IsVertical = isVertical, FontSize = fontSize, LineHeight = metricLineHeight };

            if (isVertical)
            {
                // At fontSize 40 with no tracking the advance is 44.8. totalH is only a first
                // estimate.
                double yAdvance = fontSize * 1.12 + extraTracking;
                double totalH = chars.Count * yAdvance;
                double anchorY2 = anchorY;
                double anchorX2 = anchorX;

                cline.TotalWidth = fontSize * 1.18;
                cline.TotalHeight = totalH;
                cline.StartX = anchorX2;
                cline.BaseY = anchorY2;
                cline.CenterX = anchorX2 + fontSize * 0.5;
                cline.CenterY = anchorY2 + totalH * 0.5;

                int runningCharIdx = 0;
                double curY = anchorY2;
                for (int ci = 0; ci < chars.Count; ci++)
                {
                    string ch = chars[ci];
                    bool isSpace = string.IsNullOrWhiteSpace(ch);
                    bool isKeyword = keywordFlags[ci];
                    bool rotateB = ShouldRotateVert(ch);

                    // Keyword glyphs are 1.18× wider and taller, and spaces take 0.55 of the
                    // advance. At fontSize 40 a space is 24.64 tall and a keyword 52.864.
                    double charGlyphWidth = isKeyword ? fontSize * 1.18 : fontSize;
                    double glyphH = isSpace ? yAdvance * 0.55 : (isKeyword ? yAdvance * 1.18 : yAdvance);

                    GlyphInfo gi = new GlyphInfo
                    {
                        CharText = ch, IsSpace = isSpace, IsKeyword = isKeyword,
                        Rotate90InVert = rotateB, X = anchorX2, Y = curY,
                        W = charGlyphWidth, H = glyphH,
                        Cx = anchorX2 + fontSize * 0.5, Cy = curY + glyphH * 0.5,
                        Index = ci, CueIntensity = 1.0,
                        NormU = charCount > 1 ? (runningCharIdx + 0.5) / charCount : 0.5
                    };

                    if (!isSpace)
                    {
                        // The glyph's em size is its box width, so keywords come out larger. It is
                        // centred horizontally in a fontSize-wide column, so a keyword overhangs
                        // to the left, and centred vertically in its own cell.
                        FormattedText fGlyphGeo = new FormattedText(ch, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, tf, charGlyphWidth, Brushes.White);
                        double px0 = anchorX2 + (fontSize - fGlyphGeo.Width) * 0.5;
                        double py0 = curY + (glyphH - fGlyphGeo.Height) * 0.5;
                        Geometry rawG = fGlyphGeo.BuildGeometry(new Point(px0, py0));
                        // The rotation is about the glyph centre computed above, so the rotated
                        // glyph stays in its slot.
                        if (gi.Rotate90InVert)
                        {
                            RotateTransform rt = new RotateTransform(90, gi.Cx, gi.Cy);
                            PathGeometry pg = rawG.GetFlattenedPathGeometry();
                            pg.Transform = rt;
                            rawG = pg;
                        }
                        rawG.Freeze();
                        gi.Geom = rawG;
                        gi.Perimeter = ComputeGeometryPerimeter(rawG);
                        if (needStrokeSamples) SampleGlyphStrokePixels(gi, sampleRng, 28, resScale, isPetalStyle);
                        runningCharIdx++;
                    }
                    cline.Glyphs.Add(gi);
                    curY += glyphH;
                }

                // 在竖写布局全部就绪后重新校准总高与垂直中心
                cline.TotalHeight = curY - anchorY2;
                cline.CenterY = anchorY2 + cline.TotalHeight * 0.5;

                BindCuesToLine(cline, text, cues);
                return cline;
            }

            // The first pass computes every advance and gap, because right and centre alignment
            // need the total width before any glyph is placed.
            double[] advances = new double[chars.Count];
            List<double> leadW = new List<double>();
            List<double> trailW = new List<double>();
            List<double> flexW = new List<double>();
            double prevPrefixW = 0.0;
            StringBuilder prefix = new StringBuilder();
            double totalWPrev = 0;
            double highlightGap = 5.5 * resScale;

            for (int idx = 0; idx < chars.Count; idx++)
            {
                bool isK = keywordFlags[idx];
                bool pre = idx > 0 && keywordFlags[idx - 1];
                bool post = idx + 1 < chars.Count && keywordFlags[idx + 1];

                double flexV = isK ? fontSize * 1.2 : fontSize;
                flexW.Add(flexV);

                prefix.Append(chars[idx]);
                double prefixW = MeasurePrefixWidth(prefix.ToString(), tf, fontSize);
                // Each advance is the growth in prefix width, clamped at 0 and scaled for
                // keywords. For example, if prefix widths go from 10 to 21, the second element
                // advances 11, or 13.2 when it is a keyword (flexV/fontSize = 1.2).
                double curW = Math.Max(0.0, prefixW - prevPrefixW) * (flexV / fontSize);

                // A gap of 5.5×resScale goes before the first keyword element when a non-space
                // precedes it, and after the last keyword element when a non-space follows it.
                double lw = isK && !pre && idx > 0 && !string.IsNullOrWhiteSpace(chars[idx - 1]) ? highlightGap : 0.0;
                double tw2 = isK && !post && idx + 1 < chars.Count && !string.IsNullOrWhiteSpace(chars[idx + 1]) ? highlightGap : 0.0;

                advances[idx] = curW;
                leadW.Add(lw);
                trailW.Add(tw2);
                prevPrefixW = prefixW;

                // Tracking counts only between elements, so the last element adds none to the
                // total width.
                totalWPrev += lw + curW + tw2 + (idx < chars.Count - 1 ? extraTracking : 0.0);
            }

            double startX;
            // Any value other than "left" or "right" centres the line. For example, a width of 200
            // at anchor 500 starts at 400.
            if (alignMode == "left") startX = anchorX;
            else if (alignMode == "right") startX = anchorX - totalWPrev;
            else startX = anchorX - totalWPrev * 0.5;

            cline.TotalWidth = totalWPrev;
            cline.TotalHeight = metricLineHeight;
            cline.StartX = startX;
            cline.BaseY = anchorY;
            cline.CenterX = startX + totalWPrev * 0.5;
            cline.CenterY = anchorY + metricLineHeight * 0.52;

            double cursor = startX;
            int runningCharIdx2 = 0;
            for (int ri = 0; ri < chars.Count; ri++)
            {
                cursor += leadW[ri];

                string ch = chars[ri];
                double flexV = flexW[ri];
                double metricW = advances[ri];
                bool isKey = keywordFlags[ri];
                bool isSp = string.IsNullOrWhiteSpace(ch);

                // Keywords are raised by 0.24 of their extra size: at fontSize 40, flexV is 48 and
                // the offset is −1.92.
                double yOffset = isKey ? -((flexV) - fontSize) * 0.24 : 0.0;

                GlyphInfo glyph = new GlyphInfo
                {
                    CharText = ch, IsSpace = isSp, IsKeyword = isKey,
                    X = cursor, Y = anchorY + yOffset,
                    W = metricW,
                    H = metricLineHeight * (flexV / fontSize),
                    Cx = cursor + metricW * 0.5,
                    Cy = anchorY + yOffset + metricLineHeight * (flexV / fontSize) * 0.52,
                    Index = ri, CueIntensity = 1.0,
                    NormU = charCount > 1 ? (runningCharIdx2 + 0.5) / charCount : 0.5
                };

                if (!isSp)
                {
                    FormattedText fGlyphGeo = new FormattedText(ch, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, tf, flexV, Brushes.White);
                    // The outline's top-left sits at the cursor and the raised top, built at the
                    // enlarged em size so its geometry matches the scaled advance and height.
                    Geometry gRaw = fGlyphGeo.BuildGeometry(new Point(cursor, anchorY + yOffset));
                    gRaw.Freeze();
                    glyph.Geom = gRaw;
                    glyph.Perimeter = ComputeGeometryPerimeter(gRaw);
                    if (needStrokeSamples) SampleGlyphStrokePixels(glyph, sampleRng, 32, resScale, isPetalStyle);
                    runningCharIdx2++;
                }

                cline.Glyphs.Add(glyph);
                // The cursor moves by the measured advance, the trailing gap and the tracking,
                // which mirrors the totals summed in the first pass.
                cursor += metricW + trailW[ri] + extraTracking;
            }

            BindCuesToLine(cline, text, cues);
            return cline;
        }

        /// <summary>
        /// Returns the default for a null dictionary, a missing key or a null value. Anything else
        /// is converted with the invariant culture, so the string "1.5" parses as 1.5 whatever the
        /// system locale.
        /// </summary>
        private static double GetDouble(Dictionary<string, object> d, string k, double defVal)
        {
            if (d == null || !d.ContainsKey(k) || d[k] == null) return defVal;
            return Convert.ToDouble(d[k], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Uses the same fallback rules as GetDouble, converting the value to text with the
        /// invariant culture.
        /// </summary>
        private static string GetString(Dictionary<string, object> d, string k, string defVal)
        {
            if (d == null || !d.ContainsKey(k) || d[k] == null) return defVal;
            return Convert.ToString(d[k], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Copies the items of any enumerable except a string into a new list. A string, a
        /// non-enumerable or null gives an empty list, never null.
        /// </summary>
        private static List<object> ToObjList(object val)
        {
            List<object> res = new List<object>();
            System.Collections.IEnumerable iterator = val as System.Collections.IEnumerable;
            if (iterator != null && !(val is string))
            {
                foreach (object item in iterator)
                {
                    res.Add(item);
                }
            }
            return res;
        }

        /// <summary>
        /// Builds a filled, closed eight-vertex outline starting at the top and running clockwise:
        /// the tips are r out along the axes, and the diagonal notches sit at (±inner, ±inner).
        /// With r = 10 and a ratio of 0.3, the notches are at (3,3), about 4.24 from the centre.
        /// </summary>
        private static StreamGeometry MakeFourPointStar(double cx, double cy, double r, double innerRatio)
        {
            double inner = r * innerRatio;
            StreamGeometry sg = new StreamGeometry();
            using (StreamGeometryContext ctx = sg.Open())
            {
                ctx.BeginFigure(new Point(cx, cy - r), true, true);
                ctx.LineTo(new Point(cx + inner, cy - inner), false, false);
                ctx.LineTo(new Point(cx + r, cy), false, false);
                ctx.LineTo(new Point(cx + inner, cy + inner), false, false);
                ctx.LineTo(new Point(cx, cy + r), false, false);
                ctx.LineTo(new Point(cx - inner, cy + inner), false, false);
                ctx.LineTo(new Point(cx - r, cy), false, false);
                ctx.LineTo(new Point(cx - inner, cy - inner), false, false);
            }
            sg.Freeze();
            return sg;
        }

        /// <summary>
        /// Places 10 vertices 36° apart starting straight up, alternating between radius r and
        /// 0.44r, which gives a filled five-point star.
        /// </summary>
        private static StreamGeometry MakeFivePointStar(double cx, double cy, double r)
        {
            double inner = r * 0.44;
            StreamGeometry sg = new StreamGeometry();
            using (StreamGeometryContext ctx = sg.Open())
            {
                for (int i = 0; i < 10; i++)
                {
                    double ang = -Math.PI * 0.5 + i * Math.PI / 5;
                    double rr = (i % 2 == 0) ? r : inner;
                    Point pt = new Point(cx + Math.Cos(ang) * rr, cy + Math.Sin(ang) * rr);
                    if (i == 0) ctx.BeginFigure(pt, true, true);
                    else ctx.LineTo(pt, false, false);
                }
            }
            sg.Freeze();
            return sg;
        }

        /// <summary>
        /// Builds a shape mirrored about x = cx. The rounded bottom tip is at cy + ry, each side
        /// curves up to a top lobe at cx ± 0.28rx, and the outline dips to a notch at cy − 0.66ry
        /// between the lobes.
        /// </summary>
        private static StreamGeometry MakeSakuraPetal(double cx, double cy, double rx, double ry)
        {
            StreamGeometry sg = new StreamGeometry();
            using (StreamGeometryContext ctx = sg.Open())
            {
                ctx.BeginFigure(new Point(cx, cy + ry), true, true);
                ctx.BezierTo(new Point(cx + rx * 1.15, cy + ry * 0.35), new Point(cx + rx * 0.95, cy - ry * 0.72), new Point(cx + rx * 0.28, cy - ry), false, false);
                ctx.LineTo(new Point(cx, cy - ry * 0.66), false, false);
                ctx.LineTo(new Point(cx - rx * 0.28, cy - ry), false, false);
                ctx.BezierTo(new Point(cx - rx * 0.95, cy - ry * 0.72), new Point(cx - rx * 1.15, cy + ry * 0.35), new Point(cx, cy + ry), false, false);
            }
            sg.Freeze();
            return sg;
        }

        /// <summary>
        /// Builds a closed outline from top = cy − 0.55len to bottom = cy + 0.45len, widened by
        /// halfW. Each side has a straight inward step that cuts a notch partway down.
        /// </summary>
        private static StreamGeometry MakeFeather(double cx, double cy, double len, double halfW)
        {
            StreamGeometry sg = new StreamGeometry();
            using (StreamGeometryContext ctx = sg.Open())
            {
                double top = cy - len * 0.55;
                double bottom = cy + len * 0.45;
                ctx.BeginFigure(new Point(cx + halfW * 0.15, top), true, true);
                ctx.BezierTo(new Point(cx + halfW * 1.18, cy - len * 0.24), new Point(cx + halfW * 1.05, cy + len * 0.02), new Point(cx + halfW * 0.55, cy + len * 0.06), false, false);
                ctx.LineTo(new Point(cx + halfW * 0.92, cy + len * 0.12), false, false);
                ctx.BezierTo(new Point(cx + halfW * 0.85, cy + len * 0.28), new Point(cx + halfW * 0.35, bottom - len * 0.06), new Point(cx - halfW * 0.05, bottom), false, false);
                ctx.BezierTo(new Point(cx - halfW * 0.62, bottom - len * 0.1), new Point(cx - halfW * 0.95, cy + len * 0.08), new Point(cx - halfW * 0.45, cy - len * 0.02), false, false);
                ctx.LineTo(new Point(cx - halfW * 0.88, cy - len * 0.1), false, false);
                ctx.BezierTo(new Point(cx - halfW * 0.82, cy - len * 0.34), new Point(cx - halfW * 0.32, top + len * 0.06), new Point(cx + halfW * 0.15, top), false, false);
            }
            sg.Freeze();
            return sg;
        }

        /// <summary>
        /// 绘制闪电：传入 DrawingContext 的光晕层与主体层
        /// </summary>
        private static void DrawLightningBolt(DrawingContext bloomDc, DrawingContext mainDc, Point p0, Point p1, double jitter, int segs, int seed, double width, Color glowC, Color coreC)
        {
            // Builds segs + 1 points along p0→p1, pushed sideways along the unit normal. The
            // sin(πt) envelope is zero at both ends, so the stroke always starts at p0 and ends at
            // p1, and the sideways offset peaks at up to ±jitter in the middle.
            List<Point> pts = new List<Point>(segs + 1);
            double dx = p1.X - p0.X;
            double dy = p1.Y - p0.Y;
            double len = Math.Sqrt(dx * dx + dy * dy);
            // Strokes shorter than 2 units draw nothing.
            if (len < 2) return;
            double nx = -dy / len;
            double ny = dx / len;
            for (int i = 0; i <= segs; i++)
            {
                double t = (double)i / segs;
                double env = Math.Sin(Math.PI * t);
                // Takes the fractional part of a scaled sine, giving a value in [−1, 1) that
                // depends only on i and seed, so the same seed always redraws the same bolt.
                double rnd = Math.Sin(i * 12.9898 + seed * 78.233) * 43758.5453;
                double rr = (rnd - Math.Floor(rnd)) * 2 - 1;
                double off = rr * jitter * env;
                pts.Add(new Point(p0.X + dx * t + nx * off, p0.Y + dy * t + ny * off));
            }
            StreamGeometry geo = new StreamGeometry();
            using (StreamGeometryContext ctx = geo.Open())
            {
                // The figure is open and unfilled, with every segment stroked, so only the pens
                // below render it.
                ctx.BeginFigure(pts[0], false, false);
                for (int i = 1; i < pts.Count; i++) ctx.LineTo(pts[i], true, false);
            }
            geo.Freeze();

            // The glow pen is 2.8× the core width and goes to the bloom layer, while the core pen
            // goes to the main layer. Both use the same geometry with round joins and caps.
            Pen penGlow = new Pen(new SolidColorBrush(glowC), width * 2.8) { LineJoin = PenLineJoin.Round, StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
            Pen penCore = new Pen(new SolidColorBrush(coreC), width) { LineJoin = PenLineJoin.Round, StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };

            bloomDc.DrawGeometry(null, penGlow, geo);
            mainDc.DrawGeometry(null, penCore, geo);
        }
    }
}
