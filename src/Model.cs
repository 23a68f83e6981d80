/*
 * Plain data holders with public fields and no behaviour. A CompiledEvent carries timing, style
 * strings, two cue lists, three particle-seed lists, a ThemePalette and two CompiledLine objects.
 * Each line holds GlyphInfo entries, and each glyph holds StrokeSample and RadicalPart lists.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Web.Script.Serialization;

namespace GalgameDorvolin {
    public class StrokeSample {
        public double Tx, Ty, InX, InY, InCtrlX, InCtrlY, OutVx, OutVy, OutCtrlX, OutCtrlY;
        public double Size, Rot0, RotSpeed, HueMix, Delay;
        public int Shape;
    }

    public class CueSpec {
        /// <summary>
        /// HasBounds defaults to false, and the four position fields default to zero.
        /// </summary>
        public string Text; public double LocalStart, Dur; public double Intensity;
        public double StartX, EndX, CenterX, CenterY; public bool HasBounds;
    }
    
    public class GlyphInfo {
        public string CharText; public bool IsSpace, Rotate90InVert, IsKeyword;
        public Geometry Geom; public double Perimeter, X, Y, W, H, Cx, Cy, NormU;
        public int Index; public bool HasCue; public int CueIndex; public double CueStart, CueDur, CueCharLocalDelay, CueCharU, CueIntensity;
        /// <summary>
        /// StrokeSamples starts as an empty list, so callers can add to it directly. RadicalParts,
        /// SubGeom and both morph point arrays stay null until assigned.
        /// </summary>
        public List<StrokeSample> StrokeSamples = new List<StrokeSample>();
        public List<RadicalPart> RadicalParts; public Geometry SubGeom; 
        public Point[] SubMorphPts; public Point[] MainMorphPts;
    }
    
    public class RadicalPart { public PathGeometry Geom; public double Cx, Cy, DirX, DirY, SpinDeg; }
    public class ParticleSeed { public double SpawnU, OffX, OffY, Vx, Vy, CtrlX, CtrlY, Size, Rot0, RotSpeed, Life; public int Shape; public double HueMix; }
    public class CompiledLine { public bool IsVertical; public double TotalWidth, TotalHeight, StartX, BaseY, CenterX, CenterY, FontSize, LineHeight; public List<GlyphInfo> Glyphs = new List<GlyphInfo>(); }

    public class ThemePalette {
        public bool IsDarkInk;
        /// <summary>
        /// Color is a struct, so any member never assigned keeps all channels at zero, which is
        /// fully transparent black.
        /// </summary>
        public Color BaseTop, BaseMid, BaseBot, LitTop, LitMid, LitBot, PeakColor, StrokeColor, OuterStickerColor, DropPlateColor, KeywordColor, BloomWide, BloomTight, LineMid, LineEdge, StarFill, ParticleA, ParticleB, RibbonRgb, PrismCyan, PrismMagenta;
    }

    public class CompiledEvent {
        public int Idx; public double Start, End, FadeIn, FadeOut, KaraStartFrac, KaraEndFrac;
        /// <summary>
        /// Each new event gets its own empty JpCues and ZhCues lists.
        /// </summary>
        public List<CueSpec> JpCues = new List<CueSpec>(), ZhCues = new List<CueSpec>();
        public string Anchor, ArtStyle, ThemeName, Preset, MotionMode;
        public string ExitFx, MidFx, MidTarget, SubFx, SubFrom, InterFx, MacroFx, TransitionFx;
        public double MidTime, SubSwapTime;
        public double BgmBpm, BgmOffset; public string RhythmStyle;
        /// <summary>
        /// All three seed lists start empty, and each event owns separate instances.
        /// </summary>
        public List<ParticleSeed> AmbientParticles = new List<ParticleSeed>(), ExitParticles = new List<ParticleSeed>(), SlashSparks = new List<ParticleSeed>();
        public string ParticleTheme; public double ParticleDensity;
        /// <summary>
        /// Theme stays null until assigned, so readers must check it before using palette colours.
        /// </summary>
        public ThemePalette Theme; public double CustomY, TiltDeg, OffX, OffY; public string HighlightWord;
        /// <summary>
        /// Both lines default to null, which also covers an event with only one language.
        /// </summary>
        public CompiledLine JpLine, ZhLine;
        /// <summary>
        /// Bounds defaults to a zero-size Rect at the origin, which is not the same as Rect.Empty.
        /// </summary>
        public Rect Bounds;
    }
}
