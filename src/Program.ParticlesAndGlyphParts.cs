/*
 * Draws small animated effects into WPF drawing contexts and builds the shapes they need.
 * DrawParticle turns an integer shape code, a colour and a rotation into one shape.
 * DrawMagicCircle builds a ring figure from a time value `t`: the outer ring and two
 * counter-rotating triangles go to both the bloom and main contexts, and the dashed ring, inner
 * ring and six orbiting star particles go to the main one only. GetScrambleGeom keeps centred
 * glyph outlines in a static cache keyed by rounded font size. DecomposeRadicals splits a glyph
 * outline into groups of nested figures and gives each group a scatter direction and spin.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace GalgameDorvolin
{
    #region Program

    internal partial class Program
    {
        #region 关键粒子特效
        /// <summary>
        /// Any code that matches no branch, named or literal, falls through to the soft radial dot
        /// at the end.
        /// </summary>
        private static void DrawParticle(DrawingContext dc, double x, double y, double size, double rotDeg, int shape, Color col)
        {
            // Nearly transparent (alpha below 4) or sub-0.6 sized particles are skipped; returning
            // before PushTransform keeps the later Pop balanced.
            if (col.A < 4 || size < 0.6) return;
            var b = new SolidColorBrush(col);
            var g = new TransformGroup();
            // The rotation pivots on the particle's own centre, so the shape spins in place rather
            // than orbiting the origin.
            g.Children.Add(new RotateTransform(rotDeg, x, y));
            dc.PushTransform(g);
            // Star and Diamond both call MakeFourPointStar and differ only in the size scale (1.0
            // versus 0.9) and the last argument (0.24 versus 0.45).
            if (shape == ParticleShape.Star) dc.DrawGeometry(b, null, MakeFourPointStar(x, y, size, 0.24));
            else if (shape == ParticleShape.Diamond) dc.DrawGeometry(b, null, MakeFourPointStar(x, y, size * 0.9, 0.45));
            else if (shape == 2) dc.DrawGeometry(b, null, MakeSakuraPetal(x, y, size * 0.75, size * 1.2));
            else if (shape == 4) dc.DrawGeometry(b, null, MakeFivePointStar(x, y, size));
            else if (shape == 5) dc.DrawEllipse(null, new Pen(b, Math.Max(1.0, size * 0.14)), new Point(x, y), size, size * 0.42);
            else if (shape == ParticleShape.Feather)
            {
                var geom = MakeFeather(x, y, size * 2.55, size * 0.64);
                // The outline alpha follows the particle alpha, so a fully opaque particle gets an
                // outline factor of 255/255 × 0.55 = 0.55.
                var stroke = new Pen(new SolidColorBrush(WithAlpha(C(255, 118, 86, 138), col.A / 255.0 * 0.55)), Math.Max(0.8, size * 0.08));
                dc.DrawGeometry(b, stroke, geom);
                var midRib = new Pen(new SolidColorBrush(WithAlpha(Colors.White, col.A / 255.0 * 0.85)), Math.Max(0.9, size * 0.09));
                // The white rib runs from 1.15·size above the centre to 1.35·size below it,
                // leaning slightly so it crosses the feather at an angle.
                dc.DrawLine(midRib, new Point(x + size * 0.06, y - size * 1.15), new Point(x - size * 0.04, y + size * 1.35));
            }
            else if (shape == 7)
            {
                // Shape 7 is a closed, filled quadrilateral with uneven corners and unstroked
                // edges; the geometry is frozen before it is drawn.
                var geom = new StreamGeometry();
                using (var sg = geom.Open())
                {
                    sg.BeginFigure(new Point(x - size * 0.9, y - size * 0.65), true, true);
                    sg.LineTo(new Point(x + size * 0.78, y - size * 0.85), false, false);
                    sg.LineTo(new Point(x + size * 0.95, y + size * 0.58), false, false);
                    sg.LineTo(new Point(x - size * 0.52, y + size * 0.88), false, false);
                }
                geom.Freeze();
                dc.DrawGeometry(b, null, geom);
            }
            else if (shape == 8)
            {
                var geom = new StreamGeometry();
                using (var sg = geom.Open())
                {
                    // Shape 8 uses two mirrored cubic Béziers that run from a point 1.15·size
                    // above the centre down to 0.95·size below it and back, giving a drop outline
                    // that is symmetric about x.
                    sg.BeginFigure(new Point(x, y - size * 1.15), true, true);
                    sg.BezierTo(new Point(x + size * 0.95, y - size * 0.2), new Point(x + size * 0.85, y + size * 0.95), new Point(x, y + size * 0.95), false, false);
                    sg.BezierTo(new Point(x - size * 0.85, y + size * 0.95), new Point(x - size * 0.95, y - size * 0.2), new Point(x, y - size * 1.15), false, false);
                }
                geom.Freeze();
                dc.DrawGeometry(b, null, geom);
            }
            else if (shape == 9)
            {
                var str = new Pen(b, Math.Max(0.9, size * 0.16))
                {
                    StartLineCap = PenLineCap.Round,
                    EndLineCap = PenLineCap.Round
                };
                // Three lines at 0°, 60° and 120°, each 2·size long through the centre, form a
                // six-spoke asterisk with rounded ends.
                for (int k = 0; k < 3; k++)
                {
                    double a = k * Math.PI / 3.0;
                    double dx = Math.Cos(a) * size;
                    double dy = Math.Sin(a) * size;
                    dc.DrawLine(str, new Point(x - dx, y - dy), new Point(x + dx, y + dy));
                }
            }
            else
            {
                // The gradient fades from the particle colour at the centre to the same RGB at
                // zero alpha at the rim, giving a soft dot.
                var rg = new RadialGradientBrush(col, Color.FromArgb(0, col.R, col.G, col.B));
                dc.DrawEllipse(rg, null, new Point(x, y), size, size);
            }
            // Pops the single transform pushed above; every drawing branch reaches this line.
            dc.Pop();
        }
        #endregion

        #region 魔法阵绘制

        /// <summary>
        /// Each tooth uses four vertices: phases 1 and 2 sit on rOuter and phases 0 and 3 on
        /// rInner, which gives flat-topped teeth. For example, teeth = 8 gives 32 points spaced
        /// 11.25° apart, starting at rotRad.
        /// </summary>
        private static StreamGeometry MakeClockworkGear(double cx, double cy, double rOuter, double rInner, int teeth, double rotRad)
        {
            var g = new StreamGeometry();
            using (var ctx = g.Open())
            {
                int pts = teeth * 4; // 高密度折线避免齿宽变化导致方向突变
                for (int s = 0; s < pts; s++)
                {
                    double ang = rotRad + s * Math.PI * 2.0 / pts;
                    int ph = s % 4;
                    double r = (ph == 1 || ph == 2) ? rOuter : rInner;
                    Point pt = new Point(cx + Math.Cos(ang) * r, cy + Math.Sin(ang) * r);
                    // The figure is closed but not filled, and every segment is stroked, so the
                    // result is an outline only.
                    if (s == 0) ctx.BeginFigure(pt, false, true);
                    else ctx.LineTo(pt, true, false);
                }
            }
            g.Freeze();
            return g;
        }

        private static void DrawMagicCircle(DrawingContext bloomDc, DrawingContext mainDc, double cx, double cy, double radius, double t, double op, ThemePalette th, double resScale)
        {
            // Very faint (op below 0.02) or tiny (radius below 4) circles are skipped; op scales
            // every colour's alpha and resScale scales every pen width.
            if (op < 0.02 || radius < 4.0) return;
            Color kLine = WithAlpha(th.LineMid, op * 0.72);
            Color kStar = WithAlpha(th.StarFill, op * 0.85);
            var pThin = new Pen(new SolidColorBrush(kLine), 1.8 * resScale);
            var pStar = new Pen(new SolidColorBrush(kStar), 1.2 * resScale);
            var pDash = new Pen(new SolidColorBrush(kLine), 2.2 * resScale)
            {
                DashStyle = new DashStyle(new double[] { 2.0, 2.5 }, t * 3.0)
            };
            // 环
            bloomDc.DrawEllipse(null, pThin, new Point(cx, cy), radius, radius);
            // Only the outer ring is also sent to the bloom context; the dashed ring at
            // 0.86·radius and the plain ring at 0.72·radius are drawn on the main context only.
            mainDc.DrawEllipse(null, pThin, new Point(cx, cy), radius, radius);
            mainDc.DrawEllipse(null, pDash, new Point(cx, cy), radius * 0.86, radius * 0.86);
            mainDc.DrawEllipse(null, pStar, new Point(cx, cy), radius * 0.72, radius * 0.72);

            // 两个三角形
            for (int k = 0; k < 2; k++)
            {
                // The first triangle turns at +0.65 rad per unit of t and the second at −0.55,
                // offset by 60°. At t = 0 they form a six-pointed star inscribed in the
                // 0.72·radius ring.
                double rot = k == 0 ? t * 0.65 : -t * 0.55 + Math.PI / 3.0;
                double tr = radius * 0.72;
                var tr3 = new StreamGeometry();
                using (var c = tr3.Open())
                {
                    for (int v = 0; v < 3; v++)
                    {
                        double a = rot + v * Math.PI * 2.0 / 3.0;
                        var pt = new Point(cx + Math.Cos(a) * tr, cy + Math.Sin(a) * tr);
                        if (v == 0) c.BeginFigure(pt, false, true);
                        else c.LineTo(pt, true, false);
                    }
                }
                tr3.Freeze();
                bloomDc.DrawGeometry(null, pStar, tr3);
                mainDc.DrawGeometry(null, pStar, tr3);
            }

            // 游动小光点
            for (int k = 0; k < 6; k++)
            {
                // Six dots spaced 60° apart orbit at 0.8 rad per unit of t on the dashed ring's
                // radius, and each spins 90° per unit of t.
                double a = t * 0.8 + k * (Math.PI * 2.0 / 6.0);
                DrawParticle(mainDc, cx + Math.Cos(a) * radius * 0.86, cy + Math.Sin(a) * radius * 0.86, 4.5 * resScale, t * 90.0, ParticleShape.Star, kStar);
            }
        }
        #endregion

        #region 乱码字形特效

        // Scramble 后备字池缓存
        private static readonly Dictionary<int, List<Geometry>> ScramblePoolCache = new Dictionary<int, List<Geometry>>();
        /// <summary>
        /// Pool entries are built in this array's order, so an index picks the same character for
        /// every font size.
        /// </summary>
        private static readonly string[] ScrambleChars = {
            "0","1","X","A","F","#","Ψ","Ω","Δ","Ξ","カ","タ","ナ","ハ","マ","░","▓","┼","╬","+"};

        private static Geometry GetScrambleGeom(double fontSize, int idx)
        {
            // The cache key is the font size rounded and clamped to at least 10, so 9.4 maps to 10
            // and 23.6 to 24; each distinct key builds and keeps its own pool.
            int fs = Math.Max(10, (int)Math.Round(fontSize));
            List<Geometry> pool;
            if (!ScramblePoolCache.TryGetValue(fs, out pool))
            {
                pool = new List<Geometry>();
                var tf = new Typeface(ResolveFontFamily("Yu Gothic"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);
                for (int k = 0; k < ScrambleChars.Length; k++)
                {
                    var ft = new FormattedText(ScrambleChars[k], CultureInfo.InvariantCulture, FlowDirection.LeftToRight, tf, fs * 0.92, Brushes.White);
                    Geometry g = ft.BuildGeometry(new Point(0, 0));
                    Rect gb = g.Bounds;
                    if (!gb.IsEmpty && gb.Width > 0.5)
                    {
                        var pg = g.GetFlattenedPathGeometry(0.5, ToleranceType.Absolute);
                        // Shifting the bounds centre to the origin lets callers place a glyph by
                        // translating to where its centre should go.
                        pg.Transform = new TranslateTransform(-(gb.Left + gb.Width * 0.5), -(gb.Top + gb.Height * 0.5));
                        pg.Freeze();
                        pool.Add(pg);
                    }
                    else
                    {
                        // A glyph with empty or very narrow bounds is replaced by a centred
                        // 0.5×0.7·fs rectangle. This keeps exactly one pool entry per character.
                        var rectFallback = new RectangleGeometry(new Rect(-fs * 0.25, -fs * 0.35, fs * 0.5, fs * 0.7));
                        rectFallback.Freeze();
                        pool.Add(rectFallback);
                    }
                }
                ScramblePoolCache[fs] = pool;
            }
            // The double modulo keeps negative indices in range: with 20 entries, idx = −3 gives
            // −3 % 20 = −3, then (−3 + 20) % 20 = 17.
            return pool[((idx % pool.Count) + pool.Count) % pool.Count];
        }

        /// <summary>
        /// 把字形外轮廓拆成若干连通部件（偏旁）。
        /// 返回每部件的 Geometry 及其包围盒中心（相对字形包围盒中心的偏移）。
        /// </summary>

        private static List<RadicalPart> DecomposeRadicals(Geometry geom, int glyphSeed)
        {
            var list = new List<RadicalPart>();
            // A null geometry, or one that flattens to no figures, yields an empty list.
            if (geom == null) return list;
            // Flattening at 0.65 tolerance turns curves into polylines, so per-figure bounds and
            // cloned figures hold only line segments.
            var flat = geom.GetFlattenedPathGeometry(0.65, ToleranceType.Absolute);
            int n = flat.Figures.Count;
            if (n == 0) return list;

            // 每个 Figure 的包围盒（用于判断包含关系：如“口”被“木”包住）
            Rect[] bounds = new Rect[n];
            for (int i = 0; i < n; i++)
            {
                // Each figure is wrapped in its own PathGeometry only to read that figure's
                // bounds.
                var pg = new PathGeometry();
                pg.Figures.Add(flat.Figures[i].Clone());
                bounds[i] = pg.Bounds;
            }

            // 并查集：覆盖/包含的 Figure 归为同一偏旁
            int[] par = new int[n];
            for (int i = 0; i < n; i++) par[i] = i;
            Func<int, int> F = null;
            F = delegate (int x)
            {
                // Path halving: each step points a node at its grandparent, which keeps the trees
                // shallow for later finds.
                while (par[x] != x) { par[x] = par[par[x]]; x = par[x]; }
                return x;
            };
            for (int i = 0; i < n; i++)
                for (int j = i + 1; j < n; j++)
                {
                    Rect a = bounds[i], b = bounds[j];
                    if (a.IsEmpty || b.IsEmpty) continue;
                    // Two figures merge only when one bounding box fully contains the other; boxes
                    // that only overlap stay separate. Merging is transitive, so if A holds B and
                    // B holds C, all three become one group.
                    bool contain = a.Contains(b) || b.Contains(a);
                    if (!contain) continue;   // 只按包含关系合并，避免把写在一起的怜/欣误判为一体
                    int ra = F(i), rb = F(j);
                    // The root of i is attached under the root of j; after this loop, F(i) gives
                    // each figure's group key.
                    if (ra != rb) par[ra] = rb;
                }

            // 按根归组
            var groups = new Dictionary<int, List<int>>();
            for (int i = 0; i < n; i++)
            {
                int r = F(i);
                if (!groups.ContainsKey(r)) groups[r] = new List<int>();
                groups[r].Add(i);
            }

            // 为每组重建一个 PathGeometry（EvenOdd 保持孔洞镂空）
            int gIdx = 0;
            // gIdx follows the order in which the dictionary enumerates groups, and that index
            // drives the direction, magnitude and spin below.
            foreach (var kv in groups)
            {
                var pg = new PathGeometry();
                pg.FillRule = FillRule.EvenOdd;
                foreach (int fi in kv.Value)
                {
                    pg.Figures.Add(flat.Figures[fi].Clone());
                }
                pg.Freeze();
                Rect b = pg.Bounds;
                // 黄金角方向的飞散方向：保证不同部件飘向不同方位且分布均匀
                double ang = (glyphSeed * 13 + gIdx * 5) * 2.399963 + 0.42;
                // For non-negative inputs the remainder is 0 to 4, so magB is one of 0.72, 0.86,
                // 1.00, 1.14 or 1.28.
                double magB = 0.72 + 0.56 * (((glyphSeed * 7 + gIdx * 11) % 5) / 4.0);
                // The spin sign flips with the parity of gIdx + glyphSeed. (gIdx·3) % 4 cycles 0,
                // 3, 2, 1, so the magnitudes cycle through 36°, 74°, about 61.3° and about 48.7°.
                // Cx and Cy come from the group's bounds, or 0 when those are empty.
                list.Add(new RadicalPart
                {
                    Geom = pg,
                    Cx = b.IsEmpty ? 0 : b.Left + b.Width * 0.5,
                    Cy = b.IsEmpty ? 0 : b.Top + b.Height * 0.5,
                    DirX = Math.Cos(ang) * magB,
                    DirY = Math.Sin(ang) * magB,
                    SpinDeg = ((gIdx + glyphSeed) % 2 == 0 ? 1.0 : -1.0) * (36.0 + 38.0 * ((gIdx * 3 % 4) / 3.0))
                });
                gIdx++;
            }
            return list;
        }

        #endregion
    }

    #endregion
}
