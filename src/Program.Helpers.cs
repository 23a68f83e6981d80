using System;
using System.Windows;
using System.Windows.Media;

namespace GalgameDorvolin
{
    internal partial class Program
    {
        // ===== 颜色与缓动 =====
        private static Color C(byte a, byte r, byte g, byte b)
        {
            return Color.FromArgb(a, r, g, b);
        }

        /// <summary>
        /// Multiplies the colour's own alpha by a, clamped to 0..1, so a transparent colour stays
        /// transparent.
        /// </summary>
        private static Color WithAlpha(Color c, double a)
        {
            return Color.FromArgb((byte)Math.Round(c.A * Clamp01(a)), c.R, c.G, c.B);
        }

        private static double Clamp01(double v)
        {
            return v < 0 ? 0 : v > 1 ? 1 : v;
        }

        // Not clamped: t outside 0..1 overshoots.
        private static double Lerp(double a, double b, double t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// Clamped Hermite ramp from edge0 to edge1. Equal edges give a step: 0 below, 1 at or
        /// above.
        /// </summary>
        private static double SmoothStep(double edge0, double edge1, double x)
        {
            if (edge1 == edge0) return x < edge0 ? 0 : 1;
            double t = Clamp01((x - edge0) / (edge1 - edge0));
            return t * t * (3 - 2 * t);
        }

        private static double EaseOutCubic(double t)
        {
            double u = 1 - t;
            return 1 - u * u * u;
        }

        private static double EaseInCubic(double t)
        {
            return t * t * t;
        }

        private static double EaseInOutQuad(double t)
        {
            return t < 0.5 ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
        }

        private static double EaseOutQuart(double t)
        {
            double u = 1 - t;
            return 1 - u * u * u * u;
        }

        private static double EaseOutElastic(double t)
        {
            if (t <= 0) return 0;
            if (t >= 1) return 1;
            return Math.Pow(2, -10 * t) * Math.Sin((t * 10 - 0.75) * (2 * Math.PI / 3)) + 1;
        }

        // s is the overshoot; larger values swing further past 1 before settling.
        private static double EaseOutBack(double t, double s)
        {
            double u = t - 1;
            return 1 + (s + 1) * u * u * u + s * u * u;
        }

        // t is clamped to 0..1 on all four channels.
        private static Color LerpColor(Color a, Color b, double t)
        {
            t = Clamp01(t);
            return Color.FromArgb((byte)Math.Round(Lerp(a.A, b.A, t)), (byte)Math.Round(Lerp(a.R, b.R, t)),
                (byte)Math.Round(Lerp(a.G, b.G, t)), (byte)Math.Round(Lerp(a.B, b.B, t)));
        }

        // DrawParticle takes the shape as an int.
        private static class ParticleShape
        {
            public const int Star = 0, Diamond = 1, Feather = 6;
        }

        private static bool IsCinemaArtStyle(string s)
        {
            return s == "cinema_pure" || s == "airy_halo" || s == "wafu_ink_minimal";
        }

        // ===== 字体 =====
        /// <summary>
        /// Takes the weight names WPF knows, and def for an empty or unknown value.
        /// </summary>
        private static FontWeight ParseFontWeight(string s, FontWeight def)
        {
            if (string.IsNullOrWhiteSpace(s)) return def;
            try { return (FontWeight)new FontWeightConverter().ConvertFromInvariantString(s.Trim()); }
            catch (FormatException) { return def; }
            catch (ArgumentException) { return def; }
        }

        private static FontFamily ResolveFontFamily(string name)
        {
            return new FontFamily(name);
        }
    }
}
