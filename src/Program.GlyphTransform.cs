/*
 * Builds the WPF transform chain for one glyph from its animation state, and draws a glyph either
 * whole or as two halves pulled apart. MakeGlyphTransform adds only the transforms whose values
 * stray past a small tolerance from identity, in the order fold, scale, skew, rotation,
 * translation. DrawSlicedOrFull invokes the supplied draw action once, or twice under paired
 * transform and clip pushes.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace GalgameDorvolin {
    partial class Program {

        private static TransformGroup MakeGlyphTransform(GlyphInfo g, GlyphAnimState st) {
            var group = new TransformGroup();
            // Scale, skew and rotation pivot at this height; PivotYFrac 0.5 puts it mid-glyph.
            double py = g.Y + g.H * st.PivotYFrac;

            // Mirror fold band (horizontal crease collapsing)
            if (Math.Abs(st.MirrorFoldY - 1.0) > 0.002) {
                double bandY = g.Y + g.H * 0.88;
                // Keeps the sign but clamps magnitude to at least 0.04, so -0.01 becomes -0.04 and
                // the glyph never collapses to zero height.
                double bandSy = Math.Abs(st.MirrorFoldY) < 0.04 ? (st.MirrorFoldY < 0 ? -0.04 : 0.04) : st.MirrorFoldY;
                group.Children.Add(new ScaleTransform(1.0, bandSy, g.Cx, bandY));
            }

            // Scale
            if (Math.Abs(st.ScaleX - 1.0) > 0.001 || Math.Abs(st.ScaleY - 1.0) > 0.001)
                group.Children.Add(new ScaleTransform(st.ScaleX, st.ScaleY, g.Cx, py));

            // Skew
            if (Math.Abs(st.SkewX) > 0.05 || Math.Abs(st.SkewY) > 0.05)
                group.Children.Add(new SkewTransform(st.SkewX, st.SkewY, g.Cx, py));

            // Rotation
            if (Math.Abs(st.RotZ) > 0.05)
                group.Children.Add(new RotateTransform(st.RotZ, g.Cx, py));

            // Translation (always last)
            if (Math.Abs(st.Dx) > 0.05 || Math.Abs(st.Dy) > 0.05)
                group.Children.Add(new TranslateTransform(st.Dx, st.Dy));

            return group;
        }

        private static void DrawSlicedOrFull(DrawingContext dc, GlyphInfo g, double sliceSep, Action drawAction) {
            // Separations under 0.45 draw once with no clipping.
            if (sliceSep < 0.45) {
                drawAction();
                return;
            }

            double splitY = g.Y + g.H * 0.50;

            // Top half
            dc.PushTransform(new TranslateTransform(sliceSep, -sliceSep * 0.22));
            // The clip pads the glyph by 70 on the top and sides, and ends at splitY, where the
            // bottom clip starts.
            dc.PushClip(new RectangleGeometry(new Rect(g.X - 70, g.Y - 70, g.W + 140, splitY - (g.Y - 70))));
            drawAction();
            // Pops undo the clip, then the transform, in reverse push order.
            dc.Pop();
            dc.Pop();

            // Bottom half
            dc.PushTransform(new TranslateTransform(-sliceSep, sliceSep * 0.22));
            dc.PushClip(new RectangleGeometry(new Rect(g.X - 70, splitY, g.W + 140, g.H + 90)));
            drawAction();
            dc.Pop();
            dc.Pop();
        }
    }
}
